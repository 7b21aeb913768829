/*
 * Registers this GameObject as the shared dialog at start, and clears it on destroy if the manager
 * exists.
 */
using UnityEngine;

public class DialogLoad : MonoBehaviour
{
	// Use this for initialization
	void Start()
	{
		DialogManager.Instance.RegisterDialog(base.gameObject);
	}

	private void OnDestroy()
	{
		if (DialogManager.DoesInstanceExist())
		{
			DialogManager.Instance.DestroyDialog();
		}
	}
}
