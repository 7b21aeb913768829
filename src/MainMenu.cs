/*
 * Drives the main menu. It wires the play and settings buttons, hides the trailer and social
 * buttons, starts the fade-in and the menu music, and asks for the trailer file when the game is
 * in its front-end state. Play offers to resume when a progress save exists and otherwise moves to
 * the player-count screen. Resuming sets a context flag and switches straight to gameplay.
 */
using UnityEngine;

public class MainMenu : BaseScreen {
	//======================================== CONSTANTS
	private static readonly string kTrailerURLFile = "trailer.txt";

	//======================================== EXPOSED FIELDS
	public GameObject			playButton;
	public GameObject			settingsButton;
	public GameObject			socialButton;
	public GameObject 			trailerButton;
	public UISlicedSprite		fadeIn;

	//======================================== FIELDS
	private bool				playMusic;
	private string 				trailerURL = "www.studio.example";

	//======================================== MONOBEHAVIOUR
	void Start () {
		// Set button actions
		UIEventListener.Get(playButton).onPress += PlayGame;
		UIEventListener.Get(settingsButton).onPress += OnSettings;

		// Disable buttons that might show up naturally
		NGUITools.SetActive(trailerButton, false);
		NGUITools.SetActive(socialButton, false);

		// Start fading in
		fadeIn.enabled = true;

		// Download Trailer URL
		if (MonoSingletonAuto<GameStateManager>.Instance.CurrentState == GameStateManager.State.FrontEnd) {
			MonoSingletonAuto<ContentManager>.Instance.DownloadOrReadCached (kTrailerURLFile, null, OnProcessFile, null);
		}
	}

	void Update () {
		// The flag starts the menu theme once, on the first frame the AudioController instance
		// exists.
		if (!playMusic && SingletonMonoBehaviour<AudioController>.DoesInstanceExist()) {
			// Play Music
			AudioController.Play("muz_menu_theme");

			playMusic = true;
		}
	}

	//======================================== FUNCTIONS
	private void PlayGame (GameObject go, bool state){
		if(!state) {
			// The start-button prompt from OnEnter is faded out over 0.1 seconds before the button
			// sound plays.
			if (AudioController.IsPlaying("vo_bb_game_startbutton"))
				AudioController.Stop("vo_bb_game_startbutton", 0.1f);

			if (Singleton<SaveLoadManager>.Instance.DoesSaveFileExist((int)GameStateManager.SaveFile.Progress)) {
				AudioController.Play("FE_fx_button_general");
				AudioController.Play("vo_bb_restoregame");
				// The dialog calls OnResume or OnNewGame; OnNewGame goes to the same screen as the
				// path taken when there is no save.
				MonoSingleton<ResumeGame>.Instance.Show(OnResume, OnNewGame);
			} else {
				AudioController.Play("FE_fx_button_general");
				NumberOfPlayersScreen();
			}
		}
	}
	
	//======================================== RESUME DIALOG BUTTONS
	private void OnResume () {
		AudioController.Play("FE_fx_button_general");
		// loadSavedGame is set to 1 in the shared GameContext before the state change, so it is
		// already set when gameplay starts.
		Singleton<GameContext>.Instance.Set("loadSavedGame", 1);
		MonoSingletonAuto<GameStateManager>.Instance.ChangeState(GameStateManager.State.GamePlay);
	}
	
	private void OnNewGame () {
		AudioController.Play("FE_fx_button_general");
		NumberOfPlayersScreen();
	}
	
	private void OnSettings(GameObject go, bool state){
		if(!state){
			AudioController.Play("FE_fx_button_general");
			MonoSingleton<FrontEndManager>.Instance.loadScreen(FrontEndState.Settings);
		}
	}
	
	private void OnSocial(GameObject go, bool state){
		if(!state){
			MonoSingletonAuto<SocialManager>.Instance.ShowAchievements();
		}
	}

	private void OnTrailer (GameObject go, bool state) {
		if (!state) {
			Application.OpenURL(trailerURL);
		}
	}

	/// <summary>
	/// loadScreen records the main menu in the history, so back on the next screen returns here.
	/// </summary>
	private void NumberOfPlayersScreen () {
		MonoSingleton<FrontEndManager>.Instance.loadScreen(FrontEndState.SelectNumberOfPlayers);

		// Stop the start sound if currently playing
		AudioController.Stop("vo_bb_restoregame");
	}

	//======================================== INHERITED
	public override void OnEnter () {
		AudioController.Play("vo_bb_game_startbutton");
	}

	public override void OnExit () {
		AudioController.Stop("vo_bb_restoregame", 0.1f);
		AudioController.Stop("vo_bb_game_startbutton", 0.1f);
	}

	private bool OnProcessFile(byte[] contents, int version){
		try {
			// The whole file is decoded as UTF-8 and becomes the trailer URL; on an exception the
			// warning is logged and the previous value is kept.
			trailerURL = System.Text.Encoding.UTF8.GetString(contents);
			DebugLog.Print("URL: " + trailerURL, new object[0]);
		}
		catch(System.Exception ex) {
			DebugLog.Warning("Exception parsing {0} version {1}. {2}", new object[] { kTrailerURLFile, version.ToString(), ex.Message });
		}
		
		// True is returned even when decoding failed.
		return true;
	}
}
