using UnityEngine;

/// <summary>
/// In-game pause button; its release opens the pause menu, which pauses the game itself.
/// ShowWooden shows the same button with the wooden art used in the mini-games and duels.
/// </summary>
public class PauseButton : MonoSingleton<PauseButton>
{
	public UIButton pauseButton;

	public GameObject normalArt;
	public GameObject woodenArt;

	void Awake()
	{
		DoesInstanceExist();
		NGUITools.SetActive(gameObject, false);
	}

	void Start()
	{
		UIEventListener.Get(pauseButton.gameObject).onPress += OnPause;
	}

	public void Show()
	{
		NGUITools.SetActive(gameObject, true);
		NGUITools.SetActive(normalArt, true);
		NGUITools.SetActive(woodenArt, false);
	}

	public void ShowWooden()
	{
		NGUITools.SetActive(gameObject, true);
		NGUITools.SetActive(normalArt, false);
		NGUITools.SetActive(woodenArt, true);
	}

	public void Hide()
	{
		NGUITools.SetActive(gameObject, false);
	}

	private void OnPause(GameObject go, bool state)
	{
		// Acts on release, not press.
		if (!state)
		{
			AudioController.Play("pause_button_click");
			// PauseMenu.Show pauses the game (GamePlayManager.PauseGame(true)) and its ways out
			// resume it, so nothing else is called here.
			MonoSingleton<PauseMenu>.Instance.Show();
		}
	}
}
