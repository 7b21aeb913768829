using UnityEngine;

/// <summary>
/// Result panel for a human who won a treasure mini-game: either the treasure was won or, with
/// no treasure at stake, only the monster was beaten. Its close button calls the caller back once.
/// </summary>
public class MiniGameTreasureWin : MonoSingleton<MiniGameTreasureWin>
{
	public UIButton closeButton;

	public GameObject wonTreasureMessage;
	public GameObject beatMonsterMessage;

	private System.Action callClose;

	void Awake()
	{
		DoesInstanceExist();
		NGUITools.SetActive(gameObject, false);
	}

	void Start()
	{
		UIEventListener.Get(closeButton.gameObject).onPress += OnClose;
	}

	/// <summary>
	/// wonTreasure: true when a treasure was at stake and the player collected it, false when the
	/// player only beat the monster.
	/// </summary>
	public void Show(bool wonTreasure, System.Action onClose)
	{
		NGUITools.SetActive(gameObject, true);
		NGUITools.SetActive(wonTreasureMessage, wonTreasure);
		NGUITools.SetActive(beatMonsterMessage, !wonTreasure);
		callClose = onClose;
	}

	private void Hide()
	{
		callClose = null;
		NGUITools.SetActive(gameObject, false);
	}

	private void OnClose(GameObject go, bool state)
	{
		// Acts on release; the mini-game stays in its result state until this callback runs.
		if (!state && callClose != null)
		{
			System.Action onClose = callClose;
			Hide();
			AudioController.Play("fx_button_general");
			onClose();
		}
	}
}
