using UnityEngine;

/// <summary>
/// Mini-game instruction panel with a ready button; the release calls the caller's callback once
/// and hides the panel.
/// </summary>
public class MiniGameTutorial : MonoSingleton<MiniGameTutorial>
{
	public UIButton readyButton;

	public UILabel instructionLabel;

	private System.Action callReady;

	void Awake()
	{
		DoesInstanceExist();
		NGUITools.SetActive(gameObject, false);
	}

	void Start()
	{
		UIEventListener.Get(readyButton.gameObject).onPress += OnReady;
	}

	public void Show(string instruction, System.Action onReady)
	{
		NGUITools.SetActive(gameObject, true);
		// instruction is a string table key such as "$BatInstruction".
		instructionLabel.text = MonoSingleton<StringTableManager>.Instance.GetText(instruction);
		callReady = onReady;
	}

	public void Hide()
	{
		callReady = null;
		NGUITools.SetActive(gameObject, false);
	}

	private void OnReady(GameObject go, bool state)
	{
		// Acts on release. The panel hides before the callback runs, since the mini-games go
		// straight on to the countdown and some never hide the tutorial themselves.
		if (!state && callReady != null)
		{
			System.Action onReady = callReady;
			Hide();
			AudioController.Play("fx_button_general");
			onReady();
		}
	}
}
