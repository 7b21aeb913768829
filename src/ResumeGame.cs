/*
 * Asks whether to resume a saved game, with one callback for resume and one for a new game, both
 * stored by Show. Releasing either button runs its callback if one is set and then hides the
 * panel. Hide clears both callbacks, so neither can fire again until the next Show.
 */
using System;
using UnityEngine;
public class ResumeGame : MonoSingleton<ResumeGame>
{
	public UILabel saveGameFoundLabel;
	
	public UILabel doYouWishToResumeGameLabel;
	
	public UIButton resumeButton;
	
	public UIButton newGameButton;
	
	private Action callResume;
	
	private Action callNewGame;
	private void Awake()
	{
		MonoSingleton<ResumeGame>.DoesInstanceExist();
		NGUITools.SetActive(base.gameObject, false);
	}
	private void Start()
	{
		this.saveGameFoundLabel.text = MonoSingleton<StringTableManager>.Instance.GetText("$SaveGameFound");
		this.doYouWishToResumeGameLabel.text = MonoSingleton<StringTableManager>.Instance.GetText("$DoYouWishToResumeGame");
		UIEventListener.Get(this.resumeButton.gameObject).onPress += new UIEventListener.BoolDelegate(this.onResume);
		UIEventListener.Get(this.newGameButton.gameObject).onPress += new UIEventListener.BoolDelegate(this.onNewGame);
	}
	public void Show(Action onResume, Action onNewGame)
	{
		this.callResume = onResume;
		this.callNewGame = onNewGame;
		NGUITools.SetActive(base.gameObject, true);
		base.transform.localPosition = new Vector3(0f, 0f, -500f);
	}
	public void Hide()
	{
		this.callResume = null;
		this.callNewGame = null;
		NGUITools.SetActive(base.gameObject, false);
	}
	private void onResume(GameObject go, bool state)
	{
		// Reacts on release only; a null callback is skipped, but the panel still hides.
		if (!state)
		{
			if (this.callResume != null)
			{
				this.callResume();
			}
			this.Hide();
		}
	}
	private void onNewGame(GameObject go, bool state)
	{
		if (!state)
		{
			if (this.callNewGame != null)
			{
				this.callNewGame();
			}
			this.Hide();
		}
	}
}
