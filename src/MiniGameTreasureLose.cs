using UnityEngine;

/// <summary>
/// Result panel for a human who lost a treasure mini-game to the monster. Its close button calls
/// the caller back once.
/// </summary>
public class MiniGameTreasureLose : MonoSingleton<MiniGameTreasureLose>
{
	public UIButton closeButton;

	public GameObject lostTreasureMessage;
	public GameObject monsterWonMessage;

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
	/// lostTreasure: true when the player dropped one of the treasures they carried. monsterWon:
	/// the monster beat the player (every caller passes true).
	/// </summary>
	public void Show(bool lostTreasure, bool monsterWon, System.Action onClose)
	{
		NGUITools.SetActive(gameObject, true);
		NGUITools.SetActive(lostTreasureMessage, lostTreasure);
		NGUITools.SetActive(monsterWonMessage, monsterWon);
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
