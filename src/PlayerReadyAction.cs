/*
 * Flies the camera in to face the active player, waits for the player to accept a ready prompt,
 * and then swings the camera back out above the player. OnActivate records the camera's starting
 * pose and takes control of the camera through Override. OnUpdate advances the state machine
 * ZoomIn → Idle → ZoomOut → Done. The prompt's OnReady callback is the only way out of Idle. One
 * lerp field drives both zooms from 0 to 1; OnReady resets it and replaces the start and target
 * poses. OnCompleted hands the camera back, centres it on the player and turns poking off.
 */
using UnityEngine;

public class PlayerReadyAction : TurnAction
{
	private enum State
	{
		ZoomIn,
		Idle,
		ZoomOut,
		Done
	}

	private readonly string[] kVoPrompt = new string[]
	{
        "vo_bb_turnprompt_alex",
        "vo_bb_turnprompt_emma",
        "vo_bb_turnprompt_finn",
        "vo_bb_turnprompt_rusty",
        "vo_bb_turnprompt_skully"
    };

	private readonly string[] kVoFirst = new string[]
	{
        "vo_bb_gofirst_alex",
        "vo_bb_gofirst_emma",
        "vo_bb_gofirst_finn",
        "vo_bb_gofirst_rusty",
        "vo_bb_gofirst_skully"
    };

	private PlayerReadyAction.State state;

	private AudioObject sfxObject;

	/// <summary>
	/// A point 10% further from the world origin than the player, on the same line. Used as the
	/// focus while zooming in.
	/// </summary>
	private Vector3 lookAtPosition;

	private Vector3 startPosition;

	private Vector3 targetPosition;

	private Quaternion startRotation;

	private Quaternion targetRotation;

	private float lerp;

	private int playerA;

	public PlayerReadyAction(int playerID)
	{
		this.playerA = playerID;
	}

	public override object[] GetInitParams()
	{
		return new object[]
		{
			this.playerA
		};
	}

	protected override void OnActivate()
	{
		Player player = MonoSingleton<GamePlayManager>.Instance.Players[this.playerA];
		player.AllowPoke = true;
		player.Wave();
		this.startPosition = MonoSingleton<CameraController>.Instance.myTransform.position;
		this.startRotation = MonoSingleton<CameraController>.Instance.myTransform.rotation;
		// In the player's local space this is 0.5 up and 1.8 forward, so the camera ends up in
		// front of the player's face.
		Vector3 eyeOffset = new Vector3(0f, 0.5f, 1.8f);
		this.lookAtPosition = player.myTransform.position * 1.1f;
		this.targetPosition = player.myTransform.TransformPoint(eyeOffset);
		// Not used by the zoom-in, which builds its own look rotation each frame. OnReady
		// overwrites it before the zoom-out reads it.
		this.targetRotation = Quaternion.LookRotation(this.lookAtPosition - this.targetPosition, player.myTransform.up);
		MonoSingleton<CameraController>.Instance.Override = true;
		this.state = PlayerReadyAction.State.ZoomIn;
		MonoSingleton<PauseButton>.Instance.Show();
		MonoSingleton<GUIManager>.Instance.ShowMovesLeft(false);
		MonoSingleton<GUIManager>.Instance.ShowPlayerInfo();
	}

	protected override bool OnUpdate()
	{
		switch (this.state)
		{
		case PlayerReadyAction.State.ZoomIn:
			this.UpdateZoomIn();
			break;
		case PlayerReadyAction.State.Idle:
			break;
		case PlayerReadyAction.State.ZoomOut:
			this.UpdateZoomOut();
			break;
		}
		return this.state == PlayerReadyAction.State.Done;
	}

	protected override void OnCompleted()
	{
		MonoSingleton<GamePlayManager>.Instance.Players[this.playerA].AllowPoke = false;
		MonoSingleton<CameraController>.Instance.Override = false;
		MonoSingleton<CameraController>.Instance.SetTarget(MonoSingleton<GamePlayManager>.Instance.Players[this.playerA].myTransform.position, false);
		MonoSingleton<GUIManager>.Instance.HideReadyPrompt();
	}

	private void UpdateZoomIn()
	{
		// Starts the pan sound only once per zoom, and only when an audio controller exists.
		if (SingletonMonoBehaviour<AudioController>.DoesInstanceExist() && this.sfxObject == null)
		{
			this.sfxObject = AudioController.Play("fx_camera_pan_1.2sec");
		}
		// lerp starts at 0, so at 0.75 per second the zoom-in takes about 1.33 seconds.
		this.lerp += Time.deltaTime * 0.75f;
		// After the clamp, the pose code below still runs with lerp at 1, so the camera lands
		// exactly on the target.
		if (this.lerp >= 1f)
		{
			this.lerp = 1f;
			MonoSingleton<GUIManager>.Instance.ShowReadyPrompt(new System.Action(this.OnReady));
			// Only player 0 in round 1 hears the go-first line. Every other case gets the turn
			// prompt. Both tables are indexed by AvatarID.
			if (MonoSingleton<GamePlayManager>.Instance.Round == 1 && this.playerA == 0)
			{
				AudioController.Play(this.kVoFirst[MonoSingleton<GamePlayManager>.Instance.Players[this.playerA].AvatarID]);
			}
			else
			{
				AudioController.Play(this.kVoPrompt[MonoSingleton<GamePlayManager>.Instance.Players[this.playerA].AvatarID]);
			}
			this.state = PlayerReadyAction.State.Idle;
		}
		MonoSingleton<CameraController>.Instance.myTransform.position = Vector3.Slerp(this.startPosition, this.targetPosition, this.lerp);
        Quaternion lookRotation = Quaternion.LookRotation(this.lookAtPosition - MonoSingleton<CameraController>.Instance.myTransform.position, MonoSingleton<CameraController>.Instance.myTransform.position);
		// Blends from the current rotation with t = lerp², which eases in. For example, lerp 0.5
		// gives t 0.25, and lerp 1 reaches the look rotation exactly.
		MonoSingleton<CameraController>.Instance.myTransform.rotation = Quaternion.Slerp(MonoSingleton<CameraController>.Instance.myTransform.rotation, lookRotation, this.lerp * this.lerp);
	}

	private void UpdateZoomOut()
	{
		// At 2 per second from the reset to 0, the zoom-out lasts about 0.5 seconds.
		this.lerp += Time.deltaTime * 2f;
		if (this.lerp >= 1f)
		{
			this.lerp = 1f;
			this.state = PlayerReadyAction.State.Done;
		}
		// Vector3.Slerp rotates the direction and interpolates the length, so the camera travels
		// in an arc around the origin rather than in a straight line.
		MonoSingleton<CameraController>.Instance.myTransform.position = Vector3.Slerp(this.startPosition, this.targetPosition, this.lerp);
		MonoSingleton<CameraController>.Instance.myTransform.rotation = Quaternion.Slerp(this.startRotation, this.targetRotation, this.lerp);
	}

	private void OnReady()
	{
		// The zoom-out starts from wherever the zoom-in left the camera.
		this.startPosition = MonoSingleton<CameraController>.Instance.myTransform.position;
		this.startRotation = MonoSingleton<CameraController>.Instance.myTransform.rotation;
		Player player = MonoSingleton<GamePlayManager>.Instance.Players[this.playerA];
		// Puts the camera on the line from the origin through the player, at
		// CameraController.kDistance from the origin.
		this.targetPosition = Vector3.Normalize(player.myTransform.position) * CameraController.kDistance;
		// Faces the origin, using the player's backward direction as up.
		this.targetRotation = Quaternion.LookRotation(-player.myTransform.position, -player.myTransform.forward);
		this.lerp = 0f;
		this.sfxObject = AudioController.Play("fx_camera_pan_1.2sec");
		this.state = PlayerReadyAction.State.ZoomOut;
	}
}
