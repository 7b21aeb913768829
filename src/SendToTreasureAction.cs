/// <summary>
/// Turn action that hides the player's token, sweeps the camera around the planet to the closest
/// reachable treasure, drops the token there and queues the treasure mini-game.
/// </summary>
public class SendToTreasureAction : TurnAction
{
	//member variables
	enum State
	{
		HideAvatar,
		MoveCamera,	//camera moves to new position.
		ShowAvatar,
		Done
	}

	private State state;
	private UnityEngine.Vector3 startPosition, endPosition; //camera movement
	private UnityEngine.Quaternion startRotation, endRotation; //camera movement
	private float timer;
	private int playerID;
	private int treasureID;

	public SendToTreasureAction(int playerID) : base() { this.playerID = playerID; }
	public override object[] GetInitParams() { return new object[1]{playerID}; }

	protected override void OnActivate()
	{
		//NOTE: when this action gets activated, it's at the src position
		state = State.HideAvatar;

		//enable the pause button
		MonoSingleton<PauseButton>.Instance.Show();

		//take the camera from the controller until OnCompleted; the sweep sets its transform
		MonoSingleton<CameraController>.Instance.Override = true;

		//determine which treasure is closest to player
		int shortestPath = int.MaxValue;
		var player = MonoSingleton<GamePlayManager>.Instance.Players[playerID];

		for (int i = 0; i < MonoSingleton<GamePlayManager>.Instance.Treasures.Count; ++i)
		{
			var treasure = MonoSingleton<GamePlayManager>.Instance.Treasures[i];
			var path = MonoSingleton<Planet>.Instance.FindPath(player.CellID, treasure.CellID, -1);

			// Treasures with no path are skipped; if none is reachable treasureID keeps its
			// previous value (zero on a fresh action). Ties keep the earlier index.
			if (path != null && path.Count < shortestPath)
			{
				shortestPath = path.Count;
				treasureID = i;
			}
		}
	}

	protected override bool OnUpdate()
	{
		switch (state)
		{
		case State.HideAvatar:	UpdateHideAvatar();	break;
		case State.MoveCamera:	UpdateMoveCamera();	break;
		case State.ShowAvatar:	UpdateShowAvatar();	break;
		}

		return (state == State.Done);
	}

	protected override void OnCompleted()
	{
		//restore default camera
		MonoSingleton<CameraController>.Instance.Override = false;
	}

	private void UpdateHideAvatar()
	{
		//wait until avatar disappears from the source cell
		if (timer <= 0.0f)
		{
			var player = MonoSingleton<GamePlayManager>.Instance.Players[playerID];
			player.Hide("Smoke");
			AudioController.Play("fx_token_disappear");

			//init timer wait
			timer = 0.75f;
		}
		else
		{
			timer -= UnityEngine.Time.deltaTime;

			if (timer <= 0.0f)
			{
				// Reset to zero so the move state can count up from zero as the slerp fraction.
				timer = 0.0f;
				state = State.MoveCamera;

				//set up camera movement
				startPosition = MonoSingleton<CameraController>.Instance.myTransform.position;
				startRotation = MonoSingleton<CameraController>.Instance.myTransform.rotation;

				//get rotation of camera around planet center
				var player = MonoSingleton<GamePlayManager>.Instance.Players[playerID];
				var treasure = MonoSingleton<GamePlayManager>.Instance.Treasures[treasureID];
				var srcCell = MonoSingleton<Planet>.Instance.GetCell(player.CellID);
				var dstCell = MonoSingleton<Planet>.Instance.GetCell(treasure.CellID);
				// Rotation taking the source cell center to the destination cell center about the
				// planet origin; applying it to the camera pose keeps the same framing over the
				// new cell.
				var deltaRotation = UnityEngine.Quaternion.FromToRotation(srcCell.center, dstCell.center);
				endPosition = deltaRotation * startPosition;
				endRotation = deltaRotation * startRotation;
			}
		}
	}

	private void UpdateMoveCamera()
	{
		timer += UnityEngine.Time.deltaTime;

		// The elapsed time is used directly as the interpolation fraction, so the move lasts one
		// second. Snapping to the end pose covers the overshoot of the last frame.
		if (timer >= 1.0f)//NOTE: camera move takes 1 second
		{
			timer = 0.0f;
			state = State.ShowAvatar;
			MonoSingleton<CameraController>.Instance.myTransform.position = endPosition;
			MonoSingleton<CameraController>.Instance.myTransform.rotation = endRotation;
		}
		else
		{
			// Slerp keeps the camera at a constant distance from the planet center, where Lerp
			// would cut through the globe.
			var camPosition = UnityEngine.Vector3.Slerp(startPosition, endPosition, timer);
			var camRotation = UnityEngine.Quaternion.Slerp(startRotation, endRotation, timer);
			MonoSingleton<CameraController>.Instance.myTransform.position = camPosition;
			MonoSingleton<CameraController>.Instance.myTransform.rotation = camRotation;
		}
	}

	private void UpdateShowAvatar()
	{
		var player = MonoSingleton<GamePlayManager>.Instance.Players[playerID];
		var treasure = MonoSingleton<GamePlayManager>.Instance.Treasures[treasureID];

		//wait until avatar lands on the treasure
		if (timer <= 0.0f)
		{
			player.SendTo(treasure.CellID, "Smoke_Return_Pop");
			AudioController.Play("fx_token_athome");

			//init timer wait
			timer = 1.8f;
		}
		else
		{
			timer -= UnityEngine.Time.deltaTime;

			if (timer <= 0.0f)
			{
				timer = 0.0f;
				state = State.Done;

				//queue treasure mini-game
				MonoSingleton<GamePlayManager>.Instance.QueueTreasureMiniGame(playerID, treasureID, player.TreasureCollected);
			}
		}
	}
}
