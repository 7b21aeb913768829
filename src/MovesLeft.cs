using UnityEngine;

/// <summary>
/// HUD widget for the current player's moves; with the count shown it displays the roll
/// ("diceRoll" in GameContext) less the steps already added to GamePlayManager.Path.
/// </summary>
public class MovesLeft : MonoSingleton<MovesLeft>
{
	public UILabel countLabel;

	private bool showCount;

	void Awake()
	{
		DoesInstanceExist();
		NGUITools.SetActive(gameObject, false);
	}

	void Update()
	{
		// The path changes with every tap while it is selected, so the count is refreshed each frame.
		if (showCount)
		{
			Refresh();
		}
	}

	public void Show(bool showCount)
	{
		this.showCount = showCount;
		NGUITools.SetActive(gameObject, true);
		NGUITools.SetActive(countLabel.gameObject, showCount);
		if (showCount)
		{
			Refresh();
		}
	}

	public void Hide()
	{
		showCount = false;
		NGUITools.SetActive(gameObject, false);
	}

	private void Refresh()
	{
		// Path[0] is the player's own cell while a path is selected, so the steps taken are
		// Path.Count - 1.
		int steps = Mathf.Max(MonoSingleton<GamePlayManager>.Instance.Path.Count - 1, 0);
		int moves = Mathf.Max(Singleton<GameContext>.Instance.Get("diceRoll", 1) - steps, 0);
		countLabel.text = moves.ToString();
	}
}
