/*
 * Moves the current player along GamePlayManager.Path one cell at a time while the camera flies
 * with them, then triggers whatever waits at the destination. OnActivate plans the camera path,
 * OnUpdate runs ZoomIn, MovePlayer, an optional DuelPose and Wait until Done, and OnCompleted
 * tears down effects. The shared Path list is consumed as the player advances, and reaching
 * another player's cell stops the walk for a duel. Follow-up actions are queued for treasure,
 * cards, portals or duels, and keepCameraOverride records whether the camera stays under override
 * for them.
 */
using System;
using UnityEngine;

using DataTable = System.Collections.Hashtable;
using DataValue = System.Object;

public class MovePlayerAction : TurnAction
{
    private enum State
    {
        ZoomIn,
        MovePlayer,
        DuelPose,
        Wait,
        Done
    }

    /// <summary>
    /// The card spray effect, set only by CheckCard; UpdateWait holds Done until its particles
    /// finish.
    /// </summary>
    private GameObject vfxObject;
    private MovePlayerAction.State state;
    private float lerp = 0f;
    private float lerpSpeed;
    /// <summary>
    /// Length in seconds of the Wait state's first phase; CheckPortal shortens it to 1.
    /// </summary>
    private float waitTime = 2f;
    /// <summary>
    /// Set when a queued follow-up needs the camera override kept on after this action completes.
    /// </summary>
    private bool keepCameraOverride = false;
    private int playerID = -1;
    private int duelPlayerID = -1;
    /// <summary>
    /// firstPosition and lastPosition are the ends of the current camera Slerp. They serve the walk
    /// first and are then replaced for the duel shot.
    /// </summary>
    private Vector3 startPosition;
    private Vector3 firstPosition;
    private Vector3 lastPosition;
    private Quaternion startRotation;
    private Quaternion firstRotation;
    /// <summary>
    /// The clip started for treasure or card spray, stopped in OnCompleted.
    /// </summary>
    private AudioObject music;

    public MovePlayerAction()
    {
    }

    public override object[] GetInitParams()
    {
        // There are no constructor arguments to record.
        return null;
    }

    protected override void OnActivate()
    {
        this.playerID = GamePlayManager.Instance.CurrentPlayerID;
        PauseButton.Instance.Show();
        Planet.Instance.ClearHighlight();
        Planet.Instance.HighlightPlayer(this.playerID);
        Planet.Instance.HighlightPath(GamePlayManager.Instance.Path);
        Transform camTransform = CameraController.Instance.myTransform;
        this.startPosition = camTransform.position;
        this.startRotation = camTransform.rotation;
        // Path[0] is the cell the player stands on, and the last entry is the destination.
        int cellID = GamePlayManager.Instance.Path[0];
        int lastCellID = GamePlayManager.Instance.Path[GamePlayManager.Instance.Path.Count - 1];
        Cell firstCell = Planet.Instance.GetCell(cellID);
        Cell lastCell = Planet.Instance.GetCell(lastCellID);
        Quaternion lastToFirst = Quaternion.FromToRotation(lastCell.center, firstCell.center);
        // The camera target over the destination lies two units out along the cell's direction
        // from the origin, then three units along a tangent perpendicular to the camera's right
        // axis.
        this.lastPosition = lastCell.center.normalized * 2f - Vector3.Cross(-lastCell.center, camTransform.right).normalized * 3f;
        // Rotating by lastToFirst carries the same framing to the start cell, so the walk's Slerp
        // runs between matching views of the start and the end.
        this.firstPosition = lastToFirst * this.lastPosition;
        Player currentPlayer = GamePlayManager.Instance.GetCurrentPlayer();
        // Looks at the player and uses the camera's own position as up, so the view stays upright
        // relative to the origin.
        this.firstRotation = Quaternion.LookRotation(currentPlayer.myTransform.position - this.firstPosition, this.firstPosition);
        // The start cell is freed and dropped from Path, leaving only the steps still to walk.
        Planet.Instance.SetCellWalkable(GamePlayManager.Instance.Path[0], true);
        GamePlayManager.Instance.Path.RemoveAt(0);
        // Spreads the camera glide over the steps. With 4 steps left, lerp gains 0.25 per second
        // and finishes in about 4 seconds.
        this.lerpSpeed = 1f / GamePlayManager.Instance.Path.Count;
        this.state = MovePlayerAction.State.ZoomIn;
        // Override is switched on unconditionally; OnCompleted switches it off unless
        // keepCameraOverride was set.
        CameraController.Instance.Override = true;
        GUIManager.Instance.ShowMovesLeft(false);
    }

    protected override bool OnUpdate()
    {
        switch (this.state)
        {
            case MovePlayerAction.State.ZoomIn:
                this.UpdateZoomIn();
                break;
            case MovePlayerAction.State.MovePlayer:
                this.UpdateMovePlayer();
                break;
            case MovePlayerAction.State.DuelPose:
                this.UpdateDuelPose();
                break;
            case MovePlayerAction.State.Wait:
                this.UpdateWait();
                break;
        }
        // Done has no case of its own; reaching it ends the action.
        return this.state == MovePlayerAction.State.Done;
    }

    protected override void OnCompleted()
    {
        if (this.music != null)
            this.music.Stop();
        Planet.Instance.ClearHighlight();
        VFXManager.Instance.DestroyEffect(this.vfxObject);
        // Leaving the override on hands the camera to the queued follow-up, which also keeps the
        // indicators shown.
        if (this.keepCameraOverride)
            return;
        CameraController.Instance.Override = false;
        GamePlayManager.Instance.HideIndicators();
    }

    private void UpdateZoomIn()
    {
        // lerp grows by raw seconds, so the zoom lasts one second before snapping exactly to the
        // start view.
        this.lerp += Time.deltaTime;
        if (this.lerp >= 1f)
        {
            CameraController.Instance.myTransform.position = this.firstPosition;
            CameraController.Instance.myTransform.rotation = this.firstRotation;
            // The walking animation starts when the zoom ends and is stopped at a duel or at the
            // destination.
            GamePlayManager.Instance.GetCurrentPlayer().myAnimator.SetBool("IsMoving", true);
            this.lerp = 0f;
            this.state = MovePlayerAction.State.MovePlayer;
        }
        else
        {
            CameraController.Instance.myTransform.position = Vector3.Slerp(this.startPosition, this.firstPosition, this.lerp);
            CameraController.Instance.myTransform.rotation = Quaternion.Slerp(this.startRotation, this.firstRotation, this.lerp);
        }
    }

    private void UpdateMovePlayer()
    {
        Player currentPlayer = GamePlayManager.Instance.GetCurrentPlayer();
        // New decisions are made only between steps, once the player has finished moving.
        if (!currentPlayer.IsMoving)
        {
            if (GamePlayManager.Instance.Path.Count > 0)
            {
                bool foundTreasure = false;
                for (int index = 0; index < GamePlayManager.Instance.Treasures.Count; ++index)
                {
                    // A treasure on the next cell triggers only the notice and the music: the
                    // player still steps onto it, and the duel check is skipped.
                    if (GamePlayManager.Instance.Treasures[index].CellID == GamePlayManager.Instance.Path[0])
                    {
                        if (!currentPlayer.IsAI)
                            AINotification.Instance.Show(currentPlayer.AvatarID, "$FoundTreasure0", "$FoundTreasure1", null);
                        this.music = AudioController.Play("muz_treasure_intro");
                        foundTreasure = true;
                        break;
                    }
                }
                bool startedDuel = false;
                if (!foundTreasure)
                {
                    for (int index = 0; index < GamePlayManager.Instance.Players.Count; ++index)
                    {
                        Player player = GamePlayManager.Instance.Players[index];
                        // Any other player already on the next cell starts a duel instead of a
                        // step, and Path[0] is left in place.
                        if (index != this.playerID && player.CellID == GamePlayManager.Instance.Path[0])
                        {
                            this.duelPlayerID = index;
                            GamePlayManager.Instance.GetCurrentPlayer().myAnimator.SetBool("IsMoving", false);
                            AudioController.Play(GameSettings.Instance.Characters[currentPlayer.AvatarID].voYes);
                            currentPlayer.DoDuelPose(player.CellID);
                            player.DoDuelPose(currentPlayer.CellID);
                            Vector3 direction = player.myTransform.position - currentPlayer.myTransform.position;
                            Vector3 midPoint = currentPlayer.myTransform.position + direction * 0.5f;
                            // The duel camera goes three units out over the two players' midpoint
                            // and is tilted 50 degrees about the line joining them.
                            Vector3 cameraPoint = midPoint.normalized * 3f;
                            Quaternion cameraTilt = Quaternion.AngleAxis(-50f, direction);
                            this.firstPosition = CameraController.Instance.myTransform.position;
                            this.lastPosition = cameraTilt * cameraPoint;
                            // The speed falls with distance, so the move lasts a third of its
                            // length in seconds. For example, a 1.5-unit move gives a speed of 2
                            // and takes half a second.
                            this.lerpSpeed = 1f / (this.firstPosition - this.lastPosition).magnitude;
                            this.lerpSpeed *= 3f;
                            this.lerp = 0f;
                            this.state = MovePlayerAction.State.DuelPose;
                            startedDuel = true;
                            break;
                        }
                    }
                }
                if (!startedDuel)
                {
                    // MoveTo starts the step and the cell is removed, so Path shrinks by one per
                    // step.
                    currentPlayer.MoveTo(GamePlayManager.Instance.Path[0]);
                    GamePlayManager.Instance.Path.RemoveAt(0);
                }
            }
            else
            {
                GamePlayManager.Instance.GetCurrentPlayer().myAnimator.SetBool("IsMoving", false);
                // The short-circuit runs at most one outcome, checking in order treasure, card,
                // then portal.
                if (!this.CheckTreasure() && !this.CheckCard())
                    this.CheckPortal();
                this.state = MovePlayerAction.State.Wait;
            }
        }
        // The camera glides on every frame, including the one where the state changed. lerp is
        // clamped at 1 so the camera then rests on lastPosition while still turning to follow the
        // player.
        if (this.lerp < 1f)
        {
            this.lerp += Time.deltaTime * this.lerpSpeed;
            if (this.lerp >= 1f)
                this.lerp = 1f;
        }
        // Vector3.Slerp also interpolates length, so the camera arcs around the origin instead of
        // cutting straight between the two views.
        Vector3 position = Vector3.Slerp(this.firstPosition, this.lastPosition, this.lerp);
        Quaternion rotation = Quaternion.LookRotation(currentPlayer.myTransform.position - position, position);
        CameraController.Instance.myTransform.position = position;
        CameraController.Instance.myTransform.rotation = rotation;
    }

    private void UpdateDuelPose()
    {
        Player player = GamePlayManager.Instance.Players[this.playerID];
        Player opponent = GamePlayManager.Instance.Players[this.duelPlayerID];
        this.lerp += Time.deltaTime * this.lerpSpeed;
        // When the camera arrives, the duel screen is queued before the mini game. The opponent's
        // cell chooses swords on land and cannons otherwise.
        if (this.lerp >= 1f)
        {
            this.lerp = 1f;
            GamePlayManager.Instance.QueueAction(new PlayerDuelScreenAction(this.playerID, this.duelPlayerID));
            if (Planet.Instance.IsLand(opponent.CellID))
                GamePlayManager.Instance.QueueAction(new SwordDuelMiniGame(this.playerID, this.duelPlayerID));
            else
                GamePlayManager.Instance.QueueAction(new CannonDuelMiniGame(this.playerID, this.duelPlayerID));
            player.TriggeredEvent(Player.Events.Duel);
            AudioController.Play(GameSettings.Instance.Characters[opponent.AvatarID].voYes);
            // The queued duel actions need the camera override kept on.
            this.keepCameraOverride = true;
            this.state = MovePlayerAction.State.Wait;
        }
        Vector3 position = Vector3.Slerp(this.firstPosition, this.lastPosition, this.lerp);
        // Aims at 1.1 times the players' midpoint, slightly farther from the origin than the point
        // between them.
        Quaternion rotation = Quaternion.LookRotation(((player.myTransform.position + opponent.myTransform.position) * 0.55f) - position, position);
        CameraController.Instance.myTransform.position = position;
        CameraController.Instance.myTransform.rotation = rotation;
    }

    private void UpdateWait()
    {
        // Waits in two phases. waitTime counts down first, returning on the frame it expires;
        // later frames then wait for any card spray particles to finish before Done.
        if (this.waitTime > 0f)
        {
            this.waitTime -= Time.deltaTime;
            if (this.waitTime > 0f)
                return;
            this.waitTime = 0f;
        }
        else
        {
            if (this.vfxObject != null && this.vfxObject.GetComponentInChildren<ParticleSystem>().IsAlive())
                return;
            this.state = MovePlayerAction.State.Done;
        }
    }

    private bool CheckTreasure()
    {
        Player currentPlayer = GamePlayManager.Instance.GetCurrentPlayer();
        for (int treasureIndex = 0; treasureIndex < GamePlayManager.Instance.Treasures.Count; ++treasureIndex)
        {
            Treasure treasure = GamePlayManager.Instance.Treasures[treasureIndex];
            if (treasure.CellID == currentPlayer.CellID)
            {
                // The first treasure on the player's cell is used; its index is passed on with the
                // player's TreasureCollected count.
                GamePlayManager.Instance.QueueTreasureMiniGame(this.playerID, treasureIndex, currentPlayer.TreasureCollected);
                return true;
            }
        }
        return false;
    }

    private bool CheckCard()
    {
        Player currentPlayer = GamePlayManager.Instance.GetCurrentPlayer();
        int count = GamePlayManager.Instance.CardLocations.Count;
        for (int index = 0; index < count; ++index)
        {
            if (currentPlayer.CellID == GamePlayManager.Instance.CardLocations[index])
            {
                GamePlayManager.Instance.QueueAction(new CardMiniGame());
                currentPlayer.TriggeredEvent(Player.Events.DrawCard);
                Cell cell = Planet.Instance.GetCell(currentPlayer.CellID);
                Vector3 center = cell.center;
                Quaternion rotation = new Quaternion();
                // Orients the spray so its up axis points from the origin through the cell's
                // centre.
                rotation.SetFromToRotation(Vector3.up, center);
                this.vfxObject = VFXManager.Instance.CreateWorldEffect("Card_Spray", center, rotation);
                this.music = AudioController.Play("fx_card_spray");
                GamePlayManager.Instance.HideCards();
                // The card mini game needs the camera override kept on.
                this.keepCameraOverride = true;
                return true;
            }
        }
        return false;
    }

    private bool CheckPortal()
    {
        Player currentPlayer = GamePlayManager.Instance.GetCurrentPlayer();
        int cellId = currentPlayer.CellID;
        int count = GamePlayManager.Instance.PortalLocations.Count;
        for (int index = 0; index < count; ++index)
        {
            if (cellId == GamePlayManager.Instance.PortalLocations[index])
            {
                GamePlayManager.Instance.QueueAction(new TeleportPlayerAction(this.playerID));
                this.keepCameraOverride = true;
                // Shortens the first Wait phase to one second before the queued teleport.
                this.waitTime = 1f;
                return true;
            }
        }
        return false;
    }
}
