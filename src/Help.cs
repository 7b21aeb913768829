/*
 * Manages a help panel that starts hidden. Start runs on first activation and subscribes the close
 * button; releasing that button stops the pause voice line, plays a click and hides the panel.
 */
using UnityEngine;

public class Help : MonoSingleton<Help>

{
	public GameObject CloseButton;

	void Start()
	{
		UIEventListener.Get(CloseButton).onPress += onClose;
	}

	void Awake()
	{
		DoesInstanceExist();
		NGUITools.SetActive(gameObject, false);
	}

	void Update()
	{
	}

	public void Show()
	{
		NGUITools.SetActive(gameObject, true);
	}

	private void onClose(GameObject go, bool state)
	{
		if (!state)
		{
			AudioController.Stop("pause_vo");
			AudioController.Play("pause_button_click");
			Hide();
		}
	}

	public void Hide()
	{
		NGUITools.SetActive(gameObject, false);
	}
}
