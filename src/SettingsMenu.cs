/*
 * A settings popup with music and sound toggles and a cancel button. Show fills the localized
 * labels and syncs the on/off icons from Options before activating. Each toggle flips its Options
 * flag, sets the matching audio category's volume, plays a click and refreshes its icons. Every
 * button acts on release.
 */
using UnityEngine;
public class SettingsMenu : MonoSingleton<SettingsMenu>
{
	public UILabel SettingLabel;
	
	public UILabel MusicLabel;
	
	public UILabel SoundLabel;
	
	public UISprite MusicOn;
	
	public UISprite MusicOff;
	
	public UISprite SoundOn;
	
	public UISprite SoundOff;
	
	public GameObject MusicToggleButton;
	
	public GameObject SoundToggleButton;
	
	public GameObject CancelButton;
	private void Start()
	{
		NGUITools.SetActive(base.gameObject, false);
		UIEventListener.Get(this.CancelButton).onPress += new UIEventListener.BoolDelegate(this.onCancel);
		UIEventListener.Get(this.MusicToggleButton).onPress += new UIEventListener.BoolDelegate(this.onMusicToggle);
		UIEventListener.Get(this.SoundToggleButton).onPress += new UIEventListener.BoolDelegate(this.onSoundToggle);
	}
	private void Awake()
	{
		MonoSingleton<SettingsMenu>.DoesInstanceExist();
	}
	public void Show()
	{
		this.MusicLabel.text = MonoSingleton<StringTableManager>.Instance.GetText("$Music");
		this.SoundLabel.text = MonoSingleton<StringTableManager>.Instance.GetText("$Sound");
		this.UpdateSoundIcons();
		this.UpdateMusicIcons();
		NGUITools.SetActive(base.gameObject, true);
	}
	public void Hide()
	{
		NGUITools.SetActive(base.gameObject, false);
	}
	private void onMusicToggle(GameObject go, bool state)
	{
		if (!state)
		{
			Singleton<Options>.Instance.MusicEnabled = !Singleton<Options>.Instance.MusicEnabled;
			// Disabled music maps to a volume of 0.001 rather than 0; enabled music maps to 1.
			AudioController.SetCategoryVolume("_MUSIC", (!Singleton<Options>.Instance.MusicEnabled) ? 0.001f : 1f);
			AudioController.Play("pause_button_click");
			this.UpdateMusicIcons();
		}
	}
	private void onSoundToggle(GameObject go, bool state)
	{
		if (!state)
		{
			Singleton<Options>.Instance.SFXEnabled = !Singleton<Options>.Instance.SFXEnabled;
			AudioController.SetCategoryVolume("_SFX", (!Singleton<Options>.Instance.SFXEnabled) ? 0.001f : 1f);
			AudioController.Play("pause_button_click");
			this.UpdateSoundIcons();
		}
	}
	private void onCancel(GameObject go, bool state)
	{
		if (!state)
		{
			AudioController.Play("pause_button_click");
			this.Hide();
		}
	}
	private void UpdateSoundIcons()
	{
		// The on and off icons stay mutually exclusive because both come from the single Options
		// flag.
		this.SoundOn.enabled = Singleton<Options>.Instance.SFXEnabled;
		this.SoundOff.enabled = !Singleton<Options>.Instance.SFXEnabled;
	}
	private void UpdateMusicIcons()
	{
		this.MusicOn.enabled = Singleton<Options>.Instance.MusicEnabled;
		this.MusicOff.enabled = !Singleton<Options>.Instance.MusicEnabled;
	}
}
