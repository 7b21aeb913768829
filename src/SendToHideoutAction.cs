/*
 * Sends a player token back to its hideout in three timed phases driven by OnUpdate: the token
 * vanishes in smoke, the camera swings to the hideout over one second, and the token reappears
 * there. A single timer serves all phases; each phase leaves it at 0, which the next phase takes
 * as its start signal. The camera override is held for the whole action and released in
 * OnCompleted.
 */
using UnityEngine;

public class SendToHideoutAction : TurnAction
{
	State state;
	
	Vector3 startPosition;
	Vector3 endPosition;
	
	Quaternion startRotation;
	Quaternion endRotation;
	
	float timer;
	
	int playerID = -1;
	/// <summary>
	/// -1 means no second player; otherwise the camera swing starts from the midpoint between both
	/// players' cells.
	/// </summary>
	int otherID = -1;
	
	public SendToHideoutAction(int playerID)
	{
		this.playerID = playerID;
	}

	public SendToHideoutAction(int playerID, int otherID)
	{
		this.playerID = playerID;
		this.otherID = otherID;
	}
	
	public override object[] GetInitParams()
	{
		object[] initParams = { this.playerID, this.otherID };
		return initParams;
	}
	
	protected override void OnActivate()
	{
		CameraController.Instance.Override = true;
		
		PauseButton.Instance.Show();
		this.state = State.HideAvatar;
	}
	
	protected override bool OnUpdate()
	{
		switch (this.state) {
		case State.HideAvatar: this.UpdateHideAvatar(); break;
		case State.MoveCamera: this.UpdateMoveCamera(); break;
		case State.ShowAvatar: this.UpdateShowAvatar(); break;
		}
		
		return (this.state == State.Done);
	}
	
	protected override void OnCompleted()
	{
		CameraController.Instance.Override = false;
	}
	
	void UpdateHideAvatar()
	{
		// timer starts at 0, so the first frame hides the token, then 0.75 seconds pass before the
		// camera moves.
		if (this.timer <= 0.0f) {
			Player player = GamePlayManager.Instance.Players[this.playerID];
			player.Hide("Smoke");
			AudioController.Play("fx_token_disappear");
			this.timer = 0.75f;
		} else {
			this.timer -= Time.deltaTime;
			if (this.timer <= 0.0f) {
				this.timer = 0.0f;
				this.state = State.MoveCamera;
				this.startPosition = CameraController.Instance.myTransform.position;
				this.startRotation = CameraController.Instance.myTransform.rotation;
				Player player = GamePlayManager.Instance.Players[this.playerID];
				Cell playerCell = Planet.Instance.GetCell(player.CellID);
				Cell hideoutCell = Planet.Instance.GetCell(GameSettings.Instance.HideoutLocations[this.playerID]);

				Vector3 startCenter = playerCell.center;
				Vector3 hideoutCenter = hideoutCell.center;
				
				if (this.otherID != -1) {
					Player otherPlayer = GamePlayManager.Instance.Players[this.otherID];
					Cell otherPlayerCell = Planet.Instance.GetCell(otherPlayer.CellID);
					startCenter = 0.5f * (startCenter + otherPlayerCell.center);
				}

				// The rotation that carries the start centre direction onto the hideout centre is
				// applied to both the camera's position and its orientation, so the camera keeps
				// its framing relative to the planet while moving to the hideout.
				Quaternion qDiff = Quaternion.FromToRotation(startCenter, hideoutCenter);
				this.endPosition = qDiff * this.startPosition;
				this.endRotation = qDiff * this.startRotation;
			}
		}
	}
	
	void UpdateMoveCamera()
	{
		this.timer += Time.deltaTime;
		if (this.timer >= 1.0f) {
			this.timer = 0.0f;
			this.state = State.ShowAvatar;
			CameraController.Instance.myTransform.position = this.endPosition;
			CameraController.Instance.myTransform.rotation = this.endRotation;
		} else {
			// timer runs from 0 to 1 over one second and is used directly as the interpolation
			// fraction; at 1 the end pose is set exactly.
			Vector3 pos = Vector3.Slerp(this.startPosition, this.endPosition, this.timer);
			Quaternion rot = Quaternion.Slerp(this.startRotation, this.endRotation, this.timer);
			CameraController.Instance.myTransform.position = pos;
			CameraController.Instance.myTransform.rotation = rot;
		}
	}
	
	void UpdateShowAvatar()
	{
		if (this.timer <= 0.0f) {
			Player player = GamePlayManager.Instance.Players[this.playerID];
			// The token is placed at its hideout only after the camera has arrived, then one more
			// second passes before Done.
			player.SendTo(GameSettings.Instance.HideoutLocations[this.playerID], "Smoke_Return_Pop");
			AudioController.Play("fx_token_athome");
			AudioController.Play(GameSettings.Instance.Characters[player.AvatarID].voSad);

			this.timer = 1.0f;
		} else {
			this.timer -= Time.deltaTime;
			if (this.timer <= 0.0f) {
				this.timer = 0.0f;
				this.state = State.Done;
			}
		}
	}
	
	enum State
	{
		HideAvatar,
		MoveCamera,
		ShowAvatar,
		Done
	}
}
