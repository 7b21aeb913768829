/*
 * Shows the settings screen. Start fills the labels from the string table, wires the music, sound,
 * rules, credits and back buttons, and draws the toggle icons. Each toggle flips its flag in
 * Options, sets the matching audio category volume and redraws its on and off icons. Rules and
 * credits load their screens on top of this one.
 */
using UnityEngine;

public class Settings : BaseScreen {
	//======================================== EXPOSED FIELDS
	public UILabel SettingLabel;
	public UILabel MusicLabel;
	public UILabel SoundLabel;
	public UILabel RulesLabel;
	public UILabel CreditsLabel;
	public UISprite MusicOn;
	public UISprite MusicOff;
	public UISprite SoundOn;
	public UISprite SoundOff;
	public GameObject MusicToggleButton;
	public GameObject SoundToggleButton;
	public GameObject RulesButton;
	public GameObject CreditsButton;
	public GameObject BackButton;
	
	//======================================== MONOBEHAVIOUR
	void Start () {
		SettingLabel.text = MonoSingleton<StringTableManager>.Instance.GetText("$Settings");
		MusicLabel.text = MonoSingleton<StringTableManager>.Instance.GetText("$Music");
		SoundLabel.text = MonoSingleton<StringTableManager>.Instance.GetText("$Sound");
		RulesLabel.text = MonoSingleton<StringTableManager>.Instance.GetText("$Help");
		CreditsLabel.text = MonoSingleton<StringTableManager>.Instance.GetText("$Credits");
		UIEventListener.Get(SoundToggleButton).onPress += onSoundToggle;
		UIEventListener.Get(MusicToggleButton).onPress += onMusicToggle;
		UIEventListener.Get(RulesButton).onPress += onRules;
		UIEventListener.Get(CreditsButton).onPress += onCredits;
		UIEventListener.Get(BackButton).onPress += BackScreen;
		// The icons start from the current Options values rather than from their state in the
		// scene.
		UpdateSoundIcons();
		UpdateMusicIcons();
	}

	//======================================== FUNCTIONS
	void onMusicToggle (GameObject go, bool state) {
		if (!state)
		{
			Singleton<Options>.Instance.MusicEnabled = !Singleton<Options>.Instance.MusicEnabled;
			// Off sets the _MUSIC category to 0.001 rather than 0, and on sets it to 1.0.
			AudioController.SetCategoryVolume("_MUSIC", Singleton<Options>.Instance.MusicEnabled ? 1.0f : 0.001f);
			AudioController.Play("FE_fx_button_general");
			UpdateMusicIcons();
		}
	}
	
	void onSoundToggle (GameObject go, bool state) {
		if (!state)
		{
			Singleton<Options>.Instance.SFXEnabled = !Singleton<Options>.Instance.SFXEnabled;
			// This follows the same steps as the music toggle, applied to the _SFX category.
			AudioController.SetCategoryVolume("_SFX", Singleton<Options>.Instance.SFXEnabled ? 1.0f : 0.001f);
			AudioController.Play("FE_fx_button_general");
			UpdateSoundIcons();
		}
	}
	
	void UpdateSoundIcons () {
		// Exactly one of the two sprites is enabled, chosen by the flag.
		SoundOn.enabled = Singleton<Options>.Instance.SFXEnabled;
		SoundOff.enabled = !Singleton<Options>.Instance.SFXEnabled;
	}
	
	void UpdateMusicIcons () {
		MusicOn.enabled = Singleton<Options>.Instance.MusicEnabled;
		MusicOff.enabled = !Singleton<Options>.Instance.MusicEnabled;
	}
	
	void BackScreen (GameObject go, bool state){
		if (!state){
			AudioController.Play("FE_fx_button_general");
			MonoSingleton<FrontEndManager>.Instance.PreviousScreen();
		}
	}
	
	void onRules (GameObject go, bool state){
		if (!state){
			AudioController.Play("FE_fx_button_general");
			// loadScreen pushes Settings onto the history, so back on the rules or credits screen
			// returns here.
			MonoSingleton<FrontEndManager>.Instance.loadScreen(FrontEndState.Rules);
		}
	}

	void onCredits (GameObject go, bool state){
		if (!state){
			AudioController.Play("FE_fx_button_general");
			MonoSingleton<FrontEndManager>.Instance.loadScreen(FrontEndState.Credits);
		}
	}

	//======================================== INHERITED
	public override void OnEnter () {
		// Start runs only once, so the icons are redrawn on every entry to match Options as it is
		// now.
		UpdateSoundIcons();
		UpdateMusicIcons();
	}

	public override void OnExit () {
	}
}
