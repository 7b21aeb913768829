/*
 * Holds the music and sound-effect switches. Once Initialize registers the class with
 * SaveLoadManager, it saves and loads them in the profile file as 1 or 0.
 */
using UnityEngine;

public sealed class Options : Singleton<Options>, ISaveLoadAgent {
	public int FileID () {
		return (int)GameStateManager.SaveFile.Profile;
	}

	public void Save () {
		// Sound options
		Singleton<SaveLoadManager>.Instance.Write("musicEnabled", MusicEnabled ? 1 : 0);
		Singleton<SaveLoadManager>.Instance.Write("sfxEnabled", SFXEnabled ? 1 : 0);
	}

	public void Load () {
		// Sound options
		MusicEnabled = Singleton<SaveLoadManager>.Instance.Read("musicEnabled", 1) == 1;
		SFXEnabled = Singleton<SaveLoadManager>.Instance.Read("sfxEnabled", 1) == 1;
	}

	//======================================== PROPERTIES
	public bool MusicEnabled { get; set; }
	public bool SFXEnabled { get; set; }

	//======================================== INHERITED
	public void Initialize() {
		Singleton<SaveLoadManager>.Instance.Register(this);

		// default options
		MusicEnabled = true;
		SFXEnabled = true;
	}
}
