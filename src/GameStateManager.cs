/*
 * A singleton that starts global services in Awake and switches the game between front end and
 * gameplay. ChangeState records the target state, then runs a coroutine. The coroutine loads a
 * base scene plus its additive scenes, applies the sound options and unloads unused assets.
 * Loading stays true for the whole switch.
 */
using UnityEngine;
using System.Collections;
using System;

public sealed class GameStateManager : MonoSingletonAuto<GameStateManager>
{
	#region ENUM

    public enum State
	{
		Invalid = 0x00,
		FrontEnd = 0x01,
		GamePlay = 0x02
	}

	public enum SaveFile
	{
		Profile = 0x00,
		Progress = 0x01
	}

	#endregion

	#region Static

	static readonly int kInitialVersion = 1;
	public static readonly int kVersion = kInitialVersion;
	/// <summary>
	/// Indexed by SaveFile values: Profile 0 is profile.dat and Progress 1 is save.dat.
	/// </summary>
	public static readonly string[] kSaveFileNames = new string[]{ "profile.dat", "save.dat" };

	#endregion

    public State CurrentState { get; set; }
	public bool Loading { get; set; }
	
	public bool ShowLoadingScreen;
    
		void Awake()
	{
		Application.targetFrameRate = 30;
		CurrentState = State.Invalid;
		Loading = false;

		if(!SessionManager.DoesInstanceExist()) { SessionManager.CreateInstance(); }
		if(!EventTracker.DoesInstanceExist()) { EventTracker.CreateInstance(); }

		Encryptor.Initialize();

		//Initislize Global Singletons
		SaveLoadManager.Instance.Initialize(kSaveFileNames, kVersion);
		Options.Instance.Initialize();
		StatsManager.Instance.Initialize(); //hmm had to be after saveloadmanager to work
		SocialManager.Instance.Initialize();

		// The profile loads only if its file already exists; otherwise nothing is loaded here.
		if(SaveLoadManager.Instance.DoesSaveFileExist((int)SaveFile.Profile))
		{
			SaveLoadManager.Instance.Load((int)SaveFile.Profile);
		}
	}

    #region Scene

    public void ChangeState(State state)
    {
        // Asking for the current state or Invalid does nothing. CurrentState is set before
        // loading, so it shows the target while Loading is true.
        if ((CurrentState == state) || (state == GameStateManager.State.Invalid))
        {
            return;
        }
        
        CurrentState = state;
        StartCoroutine(LoadCoroutine());
    }

    private IEnumerator LoadCoroutine()
    {
		Loading = true;

		Array.Clear(Input.touches,0, Input.touches.Length); // in case the player pressed skip on a video, when transitioning, don't let the game pass through the event

		// The screen is shown only when the flag is set, but it is hidden at the end either way.
		if(ShowLoadingScreen){ LoadingScreen.Instance.visible = true; }

		switch (CurrentState)
        {
            case State.FrontEnd:

				// The base scene replaces the current scene, so additive scenes must come after
				// it.
				yield return StartCoroutine(LoadScene("FrontEnd"));
				yield return StartCoroutine(LoadSceneAdditive("FrontEndAudio"));

				TransferSoundSettings();

				// clear the GameContext to start fresh on the next try.
				GameContext.Instance.Clear();
                break;
            case State.GamePlay:

				yield return StartCoroutine(LoadScene("GamePlay"));
				yield return StartCoroutine(LoadSceneAdditive("GamePlayAudio"));
				yield return StartCoroutine(LoadSceneAdditive("HUD"));
				TransferSoundSettings();

                break;
        }

		Resources.UnloadUnusedAssets();

		LoadingScreen.Instance.visible = false;
		Loading = false;
    }
		
	private IEnumerator LoadScene(string name)
	{
		// Unused assets are released both before and after the level loads.
		Resources.UnloadUnusedAssets();
		
		float mark = Time.realtimeSinceStartup;
		DebugLog.Print(">>>>>Loading " + name + " @" + mark);
		
		yield return Application.LoadLevelAsync(name);

		float delta = Time.realtimeSinceStartup - mark;
		DebugLog.Print(">>>>>Done Loading: took " + delta);

		Resources.UnloadUnusedAssets();
	}

	private IEnumerator LoadSceneAdditive(string name)
	{
		float mark = Time.realtimeSinceStartup;
		DebugLog.Print(">>>>>Loading " + name + " @" + mark);
		
		yield return Application.LoadLevelAdditiveAsync(name);

		float delta = Time.realtimeSinceStartup - mark;
		DebugLog.Print(">>>>>Done Loading: took " + delta);
	}

	private void TransferSoundSettings()
	{
		// An enabled option gives volume 1; a disabled one gives 0.001.
		AudioController.SetCategoryVolume("_MUSIC", Options.Instance.MusicEnabled ? 1f : 0.001f);
		AudioController.SetCategoryVolume("_SFX", Options.Instance.SFXEnabled ? 1f : 0.001f);
	}
	
    #endregion
}
