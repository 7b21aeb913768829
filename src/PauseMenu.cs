/*
 * Pause overlay: Show localizes the four button labels, pauses gameplay through GamePlayManager,
 * starts the pause voice-over and activates the panel, while Hide or the cancel button undoes the
 * pause and deactivates it. Each button reacts on release, stops the voice-over and plays a click
 * before acting. The exit button goes through a confirmation dialog whose callback unpauses and
 * switches the game state to the front end.
 */
using UnityEngine;

public class PauseMenu : MonoSingleton<PauseMenu>
{
    public UILabel pauseLabel;

    public UILabel helpButtonLabel;
    public UILabel settingsButtonLabel;
    public UILabel creditsButtonLabel;
    public UILabel exitButtonLabel;

    public UIButton helpButton;
    public UIButton settingsButton;
    public UIButton creditsButton;
    public UIButton exitButton;
    public UIButton cancelButton;

    private void Awake()
    {
        // Make sure instance is created.
        DoesInstanceExist();
    }

    private void Start()
    {
        // The panel starts hidden and only Show makes it visible.
        NGUITools.SetActive(gameObject, false);

        UIEventListener.Get(cancelButton.gameObject).onPress += OnCancel;
        UIEventListener.Get(helpButton.gameObject).onPress += OnHelp;
        UIEventListener.Get(settingsButton.gameObject).onPress += OnSettings;
        UIEventListener.Get(creditsButton.gameObject).onPress += OnCredits;
        UIEventListener.Get(exitButton.gameObject).onPress += OnExit;
    }

    public void Show()
    {
        // Labels are fetched from the string table on every Show, so the text follows whatever the
        // table holds at that moment.
        helpButtonLabel.text = MonoSingleton<StringTableManager>.Instance.GetText("$Help");
        settingsButtonLabel.text = MonoSingleton<StringTableManager>.Instance.GetText("$Settings");
        creditsButtonLabel.text = MonoSingleton<StringTableManager>.Instance.GetText("$Credits");
        exitButtonLabel.text = MonoSingleton<StringTableManager>.Instance.GetText("$Exit");

        MonoSingleton<GamePlayManager>.Instance.PauseGame(true);
        AudioController.Play("pause_vo");
        NGUITools.SetActive(gameObject, true);
    }

    public void Hide()
    {
        AudioController.Play("pause_button_click");
        MonoSingleton<GamePlayManager>.Instance.PauseGame(false);
        NGUITools.SetActive(gameObject, false);
    }

    private void OnHelp(GameObject go, bool state)
    {
        // onPress passes true when the press starts and false on release, and the action runs only
        // on release.
        if (!state)
        {
            AudioController.Stop("pause_vo");
            AudioController.Play("pause_button_click");
            // Go to Help menu.
            MonoSingleton<Help>.Instance.Show();
        }
    }

    private void OnSettings(GameObject go, bool state)
    {
        if (!state)
        {
            AudioController.Stop("pause_vo");
            AudioController.Play("pause_button_click");
            // Go to Settings menu.
            MonoSingleton<SettingsMenu>.Instance.Show();
        }
    }

    private void OnCredits(GameObject go, bool state)
    {
        if (!state)
        {
            AudioController.Stop("pause_vo");
            AudioController.Play("pause_button_click");

            MonoSingleton<Credits>.Instance.Show();
        }
    }

    private void OnExit(GameObject go, bool state)
    {
        if (!state)
        {
            AudioController.Stop("pause_vo");
            AudioController.Play("pause_button_click");
            // Gameplay stays paused while the dialog is open; only OnExitConfirmed, passed as the
            // confirm callback, leaves the game, and null is given for the other callback.
            MonoSingletonAuto<DialogManager>.Instance.Confirmation("$DoYouWantToExit", "$Yes", OnExitConfirmed, null);
        }
    }

    private void OnCancel(GameObject go, bool state)
    {
        if (!state)
        {
            AudioController.Stop("pause_vo");
            AudioController.Play("pause_button_click");
            // Go back to Game.
            Hide();
        }
    }

    private void OnExitConfirmed()
    {
        AudioController.Play("pause_button_click");
        // Unpausing before the state change means the front end is not entered with the pause
        // still set in GamePlayManager.
        MonoSingleton<GamePlayManager>.Instance.PauseGame(false);
        MonoSingletonAuto<GameStateManager>.Instance.ChangeState(GameStateManager.State.FrontEnd);
    }

}
