/*
 * Teleports a player to a random walkable, empty cell near its current one, or back to the same
 * cell if none is found, and animates the trip. OnActivate fixes the destination, opens the portal
 * and shrinks the player. OnUpdate then steps through timed phases: 2 s of hiding with a departure
 * effect, a 1 s pause, a 1 s camera pan, then 3 s after the player is sent to the destination and
 * grown. The camera controller stays overridden for the whole sequence and is released in
 * OnCompleted, which also updates the teleport counters.
 */
using UnityEngine;

public class TeleportPlayerAction : TurnAction {

    public TeleportPlayerAction(int playerID) {
        this.playerID = playerID;
    }

    public override object[] GetInitParams() {
        return new object[]{playerID};
    }

    protected override void OnActivate() {
        Player player = MonoSingleton<GamePlayManager>.Instance.Players[playerID];
        // Casts from above the player down towards the planet's centre, to find the cell under the
        // player. This assumes the planet is centred at the origin.
        Ray ray = new Ray(player.myTransform.position * 2, -player.myTransform.position.normalized);
        Cell currentCell = MonoSingleton<Planet>.Instance.GetCell(ray);
        // The destination is fixed here, before any animation, so the camera pan and SendTo both
        // use the same cell; with no free cell near, the player comes back up where it stands.
        Cell teleportCell = MonoSingleton<Planet>.Instance.GetRandomWalkableEmptyNeighbor(currentCell.id, 3) ?? currentCell;
        this.destination = teleportCell.id;

        MonoSingleton<GamePlayManager>.Instance.ShowPortal(teleportCell);

        player.Shrink();

        state = State.HideAvatar;
        timer = 0f;

        AudioController.Play ("fx_teleport_down");
        AudioController.Play ("vo_bb_teleport");

        MonoSingleton<PauseButton>.Instance.Show();
        MonoSingleton<MovesLeft>.Instance.Show(false);
        
        // Stops the camera controller from driving the camera while UpdateMoveCamera writes its
        // transform; OnCompleted clears the flag.
        MonoSingleton<CameraController>.Instance.Override = true;
    }

    protected override bool OnUpdate() {        
        switch (state) {
            case State.HideAvatar: 
                UpdateHideAvatar();
                break;
            case State.Wait:
            	UpdateWait();
                break;
            case State.MoveCamera:
                UpdateMoveCamera();
                break;
            case State.ShowAvatar:
            	UpdateShowAvatar();
				break;
        }

        return state == State.Done;
    }

    protected override void OnCompleted() {
        Player player = MonoSingleton<GamePlayManager>.Instance.Players[playerID];
        player.TeleportsUsed++;
        if (!player.IsAI) {
            int teleports = Singleton<StatsManager>.Instance.Increment(StatsManager.Field.TeleportsUsed, 1);
            const int MAX_TELEPORTS = 25;
            DebugLog.Print("Achievement: Magical Compass {0}/{1}", teleports, MAX_TELEPORTS);
            MonoSingletonAuto<SocialManager>.Instance.ReportAchievement(SocialManager.ID.Teleporter, teleports, MAX_TELEPORTS);
            
            // The test is == 3, so this reports only on that player's third teleport.
            if (player.AvatarID == 4 && player.TeleportsUsed == 3) {
                DebugLog.Print ("Achievement: Travelin' in Style");
                MonoSingletonAuto<SocialManager>.Instance.ReportAchievement(SocialManager.ID.SkullySkill, 1, 1);
            }
        }
        MonoSingleton<VFXManager>.Instance.DestroyEffect(hidePlayerEffect);
        MonoSingleton<GamePlayManager>.Instance.HideIndicators();

        MonoSingleton<CameraController>.Instance.Override = false;
    }

    /// <summary>
    /// The departure effect is spawned once, on the first frame past 1.5 s; after that
    /// hidePlayerEffect is non-null, so the else branch takes over until 2 s, when the camera pan
    /// is planned.
    /// </summary>
    private void UpdateHideAvatar() {
        timer += Time.deltaTime;        
        if (timer > 1.5f && hidePlayerEffect == null) {
            Player player = MonoSingleton<GamePlayManager>.Instance.Players[playerID];
            Cell playerCell = MonoSingleton<Planet>.Instance.GetCell(player.CellID);
            Vector3 center = playerCell.center;
            
            Quaternion rotation = new Quaternion();
            // Aligns the effect's up axis with the direction of the cell centre from the origin.
            rotation.SetFromToRotation(Vector3.up, center);
            
            hidePlayerEffect = MonoSingleton<VFXManager>.Instance.CreateWorldEffect("Teleport_Depart", center, rotation);
        } else if (timer >= 2f) {
            state = State.Wait;
            timer = 0f; 
            startPosition = MonoSingleton<CameraController>.Instance.myTransform.position;
            startRotation = MonoSingleton<CameraController>.Instance.myTransform.rotation;
            
            Player player = MonoSingleton<GamePlayManager>.Instance.Players[playerID];
            Cell playerCell = MonoSingleton<Planet>.Instance.GetCell(player.CellID);
            Cell destinationCell = MonoSingleton<Planet>.Instance.GetCell(destination);
            // The rotation that carries the player's cell centre onto the destination's centre,
            // applied to the camera about the origin, gives the camera the same view of the
            // destination that it now has of the player.
            Quaternion deltaRotation = Quaternion.FromToRotation(playerCell.center, destinationCell.center);
            endPosition = (deltaRotation * startPosition);
            endRotation = (deltaRotation * startRotation);
        }
    }

    private void UpdateWait() {
        timer += Time.deltaTime;
        if (timer >= 1f) {
            state = State.MoveCamera;
            timer = 0f;
            AudioController.Play ("fx_camera_pan_1.2sec");
        }
    }

    private void UpdateMoveCamera() {
        timer += Time.deltaTime;
        // Past one second the end pose is set exactly, because the last interpolated frame may
        // stop short of it.
        if (timer >= 1f) {
            MonoSingleton<CameraController>.Instance.myTransform.position = endPosition;
            MonoSingleton<CameraController>.Instance.myTransform.rotation = endRotation;
            state = State.ShowAvatar;
            timer = 0f;
            AudioController.Play ("fx_teleport_up");
            Player player = MonoSingleton<GamePlayManager>.Instance.Players[playerID];
            // The player is moved only now, once the camera has arrived.
            player.SendTo(destination,"Teleport_Arrive");
            player.Grow();
        } else {
            // timer runs from 0 to 1 over one second and serves directly as the blend factor;
            // Vector3.Slerp moves the camera along an arc around the origin.
            Vector3 position = Vector3.Slerp (startPosition, endPosition, timer);
            Quaternion rotation = Quaternion.Slerp(startRotation, endRotation, timer);
            
            MonoSingleton<CameraController>.Instance.myTransform.position = position;
            MonoSingleton<CameraController>.Instance.myTransform.rotation = rotation;
        }
    }

    private void UpdateShowAvatar() {
        timer += Time.deltaTime;
        if (timer >= 3f) {
            state = State.Done;
        }
    }


    private enum State {
        HideAvatar,
        Wait,
        MoveCamera,
        ShowAvatar,
        Done
    }

    private int playerID = -1;
    /// <summary>
    /// Cell id fixed in OnActivate and used by both the camera plan and SendTo.
    /// </summary>
    private int destination = -1;
    private GameObject hidePlayerEffect = null;
    private State state = State.HideAvatar;
    private Vector3 startPosition;
    private Vector3 endPosition;
    Quaternion startRotation;
    Quaternion endRotation;
    private float timer = 0f;
}
