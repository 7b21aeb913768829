/*
 * Plays the opening tutorial voice-over while stepping the camera through four players and then
 * four treasures, and then orbits until the speech ends. OnUpdate advances a timer that starts
 * once the audio plays and calls one handler per State; each handler acts and moves on once the
 * timer passes its entry in kTriggerTime. The player states set GamePlayManager.CurrentPlayerID
 * and refresh the player info panel, so the panel follows the camera. Finishing or skipping leads
 * to OnCompleted, which hides the prompts and highlights, clears the current player and hands the
 * camera back.
 */
using System;
using UnityEngine;

public class IntroTutorialAction : TurnAction
{
	private enum State
	{
		StartAudio,
		PlayerA,
		PlayerB,
		PlayerC,
		PlayerD,
		LookAtTreasureA,
		LookAtTreasureB,
		LookAtTreasureC,
		LookAtTreasureD,
		WaitForAudioFinish,
		Done
	}

	private AudioObject sfxObject;

	private IntroTutorialAction.State state;

	private float timer;

	/// <summary>
	/// Hand-over times in seconds from the start of the voice-over; the state with enum value n
	/// checks index n+1. Players 0 to 3 are shown from 0, 2, 4 and 6 s, treasures 0 to 3 from 8, 9,
	/// 10 and 11 s, and the orbit begins after 12 s.
	/// </summary>
	private readonly float[] kTriggerTime = new float[]
	{
		0f,
		0f,
		2f,
		4f,
		6f,
		8f,
		9f,
		10f,
		11f,
		12f,
		0f
	};

	private readonly string kVOName = "vo_bb_startspeech";

	public IntroTutorialAction()
	{
	}

	/// <summary>
	/// Returns null because the constructor takes no arguments.
	/// </summary>
	public override object[] GetInitParams()
	{
		return null;
	}

	protected override void OnActivate()
	{
		this.state = IntroTutorialAction.State.StartAudio;
		MonoSingleton<PauseButton>.Instance.Hide();
	}

	protected override bool OnUpdate()
	{
		// Holding the timer at zero until the voice-over starts makes every trigger time and the
		// 1.5 s skip delay count from the start of the audio.
		if (this.state != IntroTutorialAction.State.StartAudio)
		{
			this.timer += Time.deltaTime;
		}
		if (this.timer > 1.5f)
		{
			// Called on every update after that point, with OnSkip as the callback.
			MonoSingleton<ReadyPromptPanel>.Instance.Show("$Skip", new Action(this.OnSkip));
		}
		switch (this.state)
		{
		case IntroTutorialAction.State.StartAudio:
			this.UpdateStartAudio();
			break;
		case IntroTutorialAction.State.PlayerA:
			this.UpdatePlayerA();
			break;
		case IntroTutorialAction.State.PlayerB:
			this.UpdatePlayerB();
			break;
		case IntroTutorialAction.State.PlayerC:
			this.UpdatePlayerC();
			break;
		case IntroTutorialAction.State.PlayerD:
			this.UpdatePlayerD();
			break;
		case IntroTutorialAction.State.LookAtTreasureA:
			// Called on every update while in this state, not just once on entry.
			MonoSingleton<PlayerInfo>.Instance.HighlightAllPlayers(true);
			this.UpdateLookAtTreasureA();
			break;
		case IntroTutorialAction.State.LookAtTreasureB:
			this.UpdateLookAtTreasureB();
			break;
		case IntroTutorialAction.State.LookAtTreasureC:
			this.UpdateLookAtTreasureC();
			break;
		case IntroTutorialAction.State.LookAtTreasureD:
			this.UpdateLookAtTreasureD();
			break;
		case IntroTutorialAction.State.WaitForAudioFinish:
			this.UpdateWaitForAudioFinish();
			break;
		}
		return this.state == IntroTutorialAction.State.Done;
	}

	protected override void OnCompleted()
	{
		MonoSingleton<ReadyPromptPanel>.Instance.Hide();
		MonoSingleton<PlayerInfo>.Instance.HighlightAllPlayers(false);
		MonoSingleton<MaxHelp>.Instance.Hide();
		MonoSingleton<PauseButton>.Instance.Show();
		// Resets the current player that the player states set, so no player stays selected after
		// the tutorial or a skip.
		MonoSingleton<GamePlayManager>.Instance.CurrentPlayerID = -1;
		AudioController.Stop(this.kVOName);
		MonoSingleton<CameraController>.Instance.Override = false;
	}

	private void UpdateStartAudio()
	{
		if (SingletonMonoBehaviour<AudioController>.DoesInstanceExist() && this.sfxObject == null)
		{
			this.sfxObject = AudioController.Play(this.kVOName);
			// Players and Treasures must each hold at least four entries, since indexes 0 to 3 are
			// read without checks.
			Player player = MonoSingleton<GamePlayManager>.Instance.Players[0];
			MonoSingleton<GamePlayManager>.Instance.CurrentPlayerID = 0;
			MonoSingleton<GUIManager>.Instance.ShowPlayerInfo();
			MonoSingleton<MaxHelp>.Instance.Show(this.sfxObject, MaxHelp.Sequence.Tutorial);
			// The eye sits 1 unit up and 1.8 units forward in the player's local space, and the
			// look point is the player's position pushed 10% further from the world origin, so a
			// player at (0, 10, 0) gives (0, 11, 0).
			Vector3 eye = player.myTransform.TransformPoint(new Vector3(0f, 1f, 1.8f));
			Vector3 position = player.myTransform.position * 1.1f;
			MonoSingleton<CameraController>.Instance.SetLookAt(eye, position, player.myTransform.up, true);
			// State names lag the players shown: PlayerA is the state during which player 0 is on
			// screen, and it switches to player 1 after 2 s.
			this.state = IntroTutorialAction.State.PlayerA;
		}
	}

	private void UpdatePlayerA()
	{
		if (this.timer > this.kTriggerTime[2])
		{
			Player player = MonoSingleton<GamePlayManager>.Instance.Players[1];
			MonoSingleton<GamePlayManager>.Instance.CurrentPlayerID = 1;
			MonoSingleton<GUIManager>.Instance.ShowPlayerInfo();
			Vector3 eye = player.myTransform.TransformPoint(new Vector3(0f, 1f, 1.8f));
			Vector3 position = player.myTransform.position * 1.1f;
			MonoSingleton<CameraController>.Instance.SetLookAt(eye, position, player.myTransform.up, true);
			this.state = IntroTutorialAction.State.PlayerB;
		}
	}

	private void UpdatePlayerB()
	{
		if (this.timer > this.kTriggerTime[3])
		{
			Player player = MonoSingleton<GamePlayManager>.Instance.Players[2];
			MonoSingleton<GamePlayManager>.Instance.CurrentPlayerID = 2;
			MonoSingleton<GUIManager>.Instance.ShowPlayerInfo();
			Vector3 eye = player.myTransform.TransformPoint(new Vector3(0f, 1f, 1.8f));
			Vector3 position = player.myTransform.position * 1.1f;
			MonoSingleton<CameraController>.Instance.SetLookAt(eye, position, player.myTransform.up, true);
			this.state = IntroTutorialAction.State.PlayerC;
		}
	}

	private void UpdatePlayerC()
	{
		if (this.timer > this.kTriggerTime[4])
		{
			Player player = MonoSingleton<GamePlayManager>.Instance.Players[3];
			MonoSingleton<GamePlayManager>.Instance.CurrentPlayerID = 3;
			MonoSingleton<GUIManager>.Instance.ShowPlayerInfo();
			Vector3 eye = player.myTransform.TransformPoint(new Vector3(0f, 1f, 1.8f));
			Vector3 position = player.myTransform.position * 1.1f;
			MonoSingleton<CameraController>.Instance.SetLookAt(eye, position, player.myTransform.up, true);
			this.state = IntroTutorialAction.State.PlayerD;
		}
	}

	private void UpdatePlayerD()
	{
		if (this.timer > this.kTriggerTime[5])
		{
			// The current player is reset to -1 and the panel refreshed before the camera moves on
			// to the treasures.
			MonoSingleton<GamePlayManager>.Instance.CurrentPlayerID = -1;
			MonoSingleton<GUIManager>.Instance.ShowPlayerInfo();
			Treasure treasure = MonoSingleton<GamePlayManager>.Instance.Treasures[0];
			MonoSingleton<CameraController>.Instance.SetTarget(treasure.transform.position, true);
			this.state = IntroTutorialAction.State.LookAtTreasureA;
		}
	}

	private void UpdateLookAtTreasureA()
	{
		if (this.timer > this.kTriggerTime[6])
		{
			Treasure treasure = MonoSingleton<GamePlayManager>.Instance.Treasures[1];
			MonoSingleton<CameraController>.Instance.SetTarget(treasure.transform.position, true);
			this.state = IntroTutorialAction.State.LookAtTreasureB;
		}
	}

	private void UpdateLookAtTreasureB()
	{
		if (this.timer > this.kTriggerTime[7])
		{
			Treasure treasure = MonoSingleton<GamePlayManager>.Instance.Treasures[2];
			MonoSingleton<CameraController>.Instance.SetTarget(treasure.transform.position, true);
			this.state = IntroTutorialAction.State.LookAtTreasureC;
		}
	}

	private void UpdateLookAtTreasureC()
	{
		if (this.timer > this.kTriggerTime[8])
		{
			Treasure treasure = MonoSingleton<GamePlayManager>.Instance.Treasures[3];
			MonoSingleton<CameraController>.Instance.SetTarget(treasure.transform.position, true);
			this.state = IntroTutorialAction.State.LookAtTreasureD;
		}
	}

	/// <summary>
	/// Only waits for the 12 s mark; the camera stays on the last treasure until then.
	/// </summary>
	private void UpdateLookAtTreasureD()
	{
		if (this.timer > this.kTriggerTime[9])
		{
			this.state = IntroTutorialAction.State.WaitForAudioFinish;
		}
	}

	private void UpdateWaitForAudioFinish()
	{
		// Set on every frame of this state; OnCompleted clears it.
		MonoSingleton<CameraController>.Instance.Override = true;
		// Turns the camera 0.1 degrees per frame around the world origin about its own up axis;
		// the step is per frame, so the orbit speed follows the frame rate.
		MonoSingleton<CameraController>.Instance.myTransform.RotateAround(Vector3.zero, MonoSingleton<CameraController>.Instance.myTransform.up, -0.1f);
		// sfxObject is non-null here because UpdateStartAudio set it before the timer began; the
		// clip must be past its length and neither playing nor paused.
		if (this.timer > this.sfxObject.clipLength && !this.sfxObject.IsPlaying() && !this.sfxObject.IsPaused())
		{
			MonoSingleton<PlayerInfo>.Instance.HighlightAllPlayers(false);
			this.state = IntroTutorialAction.State.Done;
			DebugLog.Print("Achievement: Aye Aye Capt'n Max");
			// Reported only on this path; OnSkip reaches Done without it.
			MonoSingletonAuto<SocialManager>.Instance.ReportAchievement(SocialManager.ID.IntroTut, 1, 1);
		}
	}

	/// <summary>
	/// Skip callback; it only sets Done, leaving cleanup to OnCompleted.
	/// </summary>
	private void OnSkip()
	{
		this.state = IntroTutorialAction.State.Done;
	}
}
