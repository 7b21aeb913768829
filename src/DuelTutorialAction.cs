/*
 * Runs a timed camera sequence for the duel tutorial while a voice-over plays. OnActivate takes
 * over the camera and records its field of view, OnUpdate advances a timer and calls one handler
 * per State, and each handler moves the state on once the timer passes its entry in kTriggerTime.
 * The handlers share zoom, lerp and the start and end positions, so a pan set up in one state is
 * played by the next, and each zoom state starts from the value the previous one left. The
 * sequence ends when the voice-over finishes or the player skips, and OnCompleted restores the
 * pause button, field of view, camera control and focus on playerA.
 */
using System;
using UnityEngine;

public class DuelTutorialAction : TurnAction
{
	private enum State
	{
		StartAudio,
		LookAtPlayer,
		ZoomOut,
		FindTarget,
		ZoomInTarget,
		ZoomOutTarget,
		FindPlayer,
		ZoomIn,
		WaitForAudioFinish,
		Done
	}

	private AudioObject sfxObject;

	private DuelTutorialAction.State state;

	private Vector3 startPosition;

	private Vector3 endPosition;

	private float timer;

	private float defaultFOV;

	private float zoom;

	private float lerp;

	private int playerA;

	private int playerB;

	/// <summary>
	/// Seconds after the voice-over starts at which each state hands over; the handler for the
	/// state with enum value n checks index n+1, so LookAtPlayer leaves after 1 s, ZoomOut after 3
	/// s and ZoomIn after 16 s.
	/// </summary>
	private readonly float[] kTriggerTime = new float[]
	{
		0f,
		0f,
		1f,
		3f,
		5f,
		11f,
		12f,
		14f,
		16f,
		0f
	};

	private readonly string kVOName = "vo_bb_tutorial_duel_1";

	/// <summary>
	/// playerA and playerB are indexes into GamePlayManager.Players, read when the pans are set up
	/// and again in OnCompleted.
	/// </summary>
	public DuelTutorialAction(int playerA, int playerB)
	{
		this.playerA = playerA;
		this.playerB = playerB;
	}

	/// <summary>
	/// Returns the constructor arguments in the same order.
	/// </summary>
	public override object[] GetInitParams()
	{
		return new object[]
		{
			this.playerA,
			this.playerB
		};
	}

	protected override void OnActivate()
	{
		this.state = DuelTutorialAction.State.StartAudio;
		MonoSingleton<PauseButton>.Instance.Hide();
		MonoSingleton<CameraController>.Instance.Override = true;
		// Saved so UpdateZoomOut and UpdateZoomIn can blend from and back to it, and so
		// OnCompleted can restore it.
		this.defaultFOV = MonoSingleton<CameraController>.Instance.gameObject.camera.fieldOfView;
	}

	protected override bool OnUpdate()
	{
		// The timer stays at zero until the voice-over has started, so every trigger time and the
		// 1.5 s skip delay count from the start of the audio.
		if (this.state != DuelTutorialAction.State.StartAudio)
		{
			this.timer += Time.deltaTime;
		}
		// Show is called on every update once the timer passes 1.5 s, with OnSkip as its callback.
		if (this.timer > 1.5f)
		{
			MonoSingleton<ReadyPromptPanel>.Instance.Show("$Skip", new Action(this.OnSkip));
		}
		switch (this.state)
		{
		case DuelTutorialAction.State.StartAudio:
			this.UpdateStartAudio();
			break;
		case DuelTutorialAction.State.LookAtPlayer:
			this.UpdateLookAtPlayer();
			break;
		case DuelTutorialAction.State.ZoomOut:
			this.UpdateZoomOut();
			break;
		case DuelTutorialAction.State.FindTarget:
			this.UpdateFindTarget();
			break;
		case DuelTutorialAction.State.ZoomInTarget:
			this.UpdateZoomInTarget();
			break;
		case DuelTutorialAction.State.ZoomOutTarget:
			this.UpdateZoomOutTarget();
			break;
		case DuelTutorialAction.State.FindPlayer:
			this.UpdateFindPlayer();
			break;
		case DuelTutorialAction.State.ZoomIn:
			this.UpdateZoomIn();
			break;
		case DuelTutorialAction.State.WaitForAudioFinish:
			this.UpdateWaitForAudioFinish();
			break;
		}
		// Skipping sets Done directly, so the action can end in any state; OnCompleted then undoes
		// any partial zoom or pan.
		return this.state == DuelTutorialAction.State.Done;
	}

	protected override void OnCompleted()
	{
		MonoSingleton<ReadyPromptPanel>.Instance.Hide();
		MonoSingleton<MaxHelp>.Instance.Hide();
		MonoSingleton<PauseButton>.Instance.Show();
		AudioController.Stop(this.kVOName);
		Player player = MonoSingleton<GamePlayManager>.Instance.Players[this.playerA];
		MonoSingleton<CameraController>.Instance.gameObject.camera.fieldOfView = this.defaultFOV;
		MonoSingleton<CameraController>.Instance.Override = false;
		MonoSingleton<CameraController>.Instance.SetTarget(player.myTransform.position, false);
	}

	private void UpdateStartAudio()
	{
		// Retried each frame until the AudioController exists; the sfxObject check keeps the clip
		// from being started twice.
		if (SingletonMonoBehaviour<AudioController>.DoesInstanceExist() && this.sfxObject == null)
		{
			this.sfxObject = AudioController.Play(this.kVOName);
			MonoSingleton<MaxHelp>.Instance.Show(this.sfxObject, MaxHelp.Sequence.LongBlaBla);
			this.state = DuelTutorialAction.State.LookAtPlayer;
		}
	}

	private void UpdateLookAtPlayer()
	{
		if (this.timer > this.kTriggerTime[2])
		{
			Player player = MonoSingleton<GamePlayManager>.Instance.Players[this.playerA];
			Player opponent = MonoSingleton<GamePlayManager>.Instance.Players[this.playerB];
			this.startPosition = MonoSingleton<CameraController>.Instance.myTransform.position;
			// The target is the current camera position shifted by the opponent's unit direction
			// times 1.4 minus playerA's position; UpdateFindTarget moves toward it.
			this.endPosition = this.startPosition + (opponent.myTransform.position.normalized * 1.4f - player.myTransform.position);
			this.lerp = 0f;
			this.state = DuelTutorialAction.State.ZoomOut;
		}
	}

	private void UpdateZoomOut()
	{
		if (this.timer > this.kTriggerTime[3])
		{
			this.state = DuelTutorialAction.State.FindTarget;
		}
		if (this.zoom < 1f)
		{
			this.zoom += Time.deltaTime;
			if (this.zoom >= 1f)
			{
				this.zoom = 1f;
			}
		}
		// Blends over one second from the saved field of view to 35; with a default of 60 and zoom
		// 0.5 this gives 60 + (35 - 60) * 0.5 = 47.5.
		MonoSingleton<CameraController>.Instance.gameObject.camera.fieldOfView = this.defaultFOV + (35f - this.defaultFOV) * this.zoom;
	}

	private void UpdateFindTarget()
	{
		if (this.timer > this.kTriggerTime[4])
		{
			this.state = DuelTutorialAction.State.ZoomInTarget;
		}
		if (this.lerp < 1f)
		{
			// Half a unit per second, so the pan takes 2 s, matching the gap between trigger times
			// 3 and 5.
			this.lerp += Time.deltaTime * 0.5f;
			if (this.lerp >= 1f)
			{
				this.lerp = 1f;
			}
		}
		// Slerp treats both positions as vectors from the world origin, so the camera swings
		// around the origin rather than moving in a straight line.
		MonoSingleton<CameraController>.Instance.myTransform.position = Vector3.Slerp(this.startPosition, this.endPosition, this.lerp);
	}

	private void UpdateZoomInTarget()
	{
		if (this.timer > this.kTriggerTime[5])
		{
			this.state = DuelTutorialAction.State.ZoomOutTarget;
		}
		if (this.zoom > 0f)
		{
			this.zoom -= Time.deltaTime;
			if (this.zoom <= 0f)
			{
				this.zoom = 0f;
			}
		}
		// Maps zoom 1 to 35, the value ZoomOut ended on, and zoom 0 to 15, so the narrowing
		// continues without a jump.
		MonoSingleton<CameraController>.Instance.gameObject.camera.fieldOfView = 15f + 20f * this.zoom;
	}

	private void UpdateZoomOutTarget()
	{
		if (this.timer > this.kTriggerTime[6])
		{
			Player player = MonoSingleton<GamePlayManager>.Instance.Players[this.playerA];
			Player opponent = MonoSingleton<GamePlayManager>.Instance.Players[this.playerB];
			this.startPosition = MonoSingleton<CameraController>.Instance.myTransform.position;
			// The offset is the exact negation of the one used in UpdateLookAtPlayer, so this pan
			// runs back the other way.
			this.endPosition = this.startPosition + (player.myTransform.position - opponent.myTransform.position.normalized * 1.4f);
			this.lerp = 0f;
			this.state = DuelTutorialAction.State.FindPlayer;
		}
		if (this.zoom < 1f)
		{
			this.zoom += Time.deltaTime;
			if (this.zoom >= 1f)
			{
				this.zoom = 1f;
			}
		}
		MonoSingleton<CameraController>.Instance.gameObject.camera.fieldOfView = 15f + 20f * this.zoom;
	}

	private void UpdateFindPlayer()
	{
		if (this.timer > this.kTriggerTime[7])
		{
			this.state = DuelTutorialAction.State.ZoomIn;
		}
		if (this.lerp < 1f)
		{
			this.lerp += Time.deltaTime * 0.5f;
			if (this.lerp >= 1f)
			{
				this.lerp = 1f;
			}
		}
		MonoSingleton<CameraController>.Instance.myTransform.position = Vector3.Slerp(this.startPosition, this.endPosition, this.lerp);
	}

	private void UpdateZoomIn()
	{
		if (this.timer > this.kTriggerTime[8])
		{
			this.state = DuelTutorialAction.State.WaitForAudioFinish;
		}
		if (this.zoom > 0f)
		{
			this.zoom -= Time.deltaTime;
			if (this.zoom <= 0f)
			{
				this.zoom = 0f;
			}
		}
		// Returns the field of view from 35 to the saved default over one second, the reverse of
		// UpdateZoomOut.
		MonoSingleton<CameraController>.Instance.gameObject.camera.fieldOfView = this.defaultFOV + (35f - this.defaultFOV) * this.zoom;
	}

	private void UpdateWaitForAudioFinish()
	{
		// sfxObject is non-null here because this state is reachable only after UpdateStartAudio
		// set it; the clip must be past its length and neither playing nor paused.
		if (this.timer > this.sfxObject.clipLength && !this.sfxObject.IsPlaying() && !this.sfxObject.IsPaused())
		{
			this.state = DuelTutorialAction.State.Done;
			DebugLog.Print("Achievement: En Garde Max!");
			// Reported only on this path; skipping reaches Done without it.
			MonoSingletonAuto<SocialManager>.Instance.ReportAchievement(SocialManager.ID.DuelTut, 1, 1);
		}
	}

	/// <summary>
	/// Only sets Done, leaving all cleanup to OnCompleted.
	/// </summary>
	private void OnSkip()
	{
		this.state = DuelTutorialAction.State.Done;
	}
}
