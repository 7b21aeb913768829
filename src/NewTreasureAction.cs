/*
 * Spawns a new treasure on a cell that Planet chooses for land or sea, after first moving the
 * camera there. OnUpdate runs MoveCamera and then MakeTreasure, each lasting one second, and
 * OnCompleted destroys the smoke effect.
 */
using System;
using UnityEngine;

using DataTable = System.Collections.Hashtable;
using DataValue = System.Object;

public class NewTreasureAction : TurnAction
{
    private enum State
    {
        MoveCamera,
        MakeTreasure,
        Done
    }

    private GameObject vfxObject;
    private NewTreasureAction.State state;
    private Cell newCell;
    private float timer;
    private bool land;

    public NewTreasureAction(bool land)
    {
        this.land = land;
    }

    public override object[] GetInitParams()
    {
        return new object[1] { this.land };
    }

    protected override void OnActivate()
    {
        this.state = NewTreasureAction.State.MoveCamera;
        this.newCell = Planet.Instance.GetGood4TreasureLandCell(this.land);
        PauseButton.Instance.Show();
    }

    protected override bool OnUpdate()
    {
        switch (this.state)
        {
            case NewTreasureAction.State.MoveCamera:
                this.UpdateMoveCamera();
                break;
            case NewTreasureAction.State.MakeTreasure:
                this.UpdateMakeTreasure();
                break;
        }
        return this.state == NewTreasureAction.State.Done;
    }

    protected override void OnCompleted()
    {
        VFXManager.Instance.DestroyEffect(this.vfxObject);
    }

    private void UpdateMoveCamera()
    {
        // timer starts at zero, so each state's first frame does its one-off work and sets a
        // one-second countdown. Resetting timer to zero before switching lets the next state begin
        // the same way.
        if (this.timer <= 0f)
        {
            CameraController.Instance.SetTarget(this.newCell.center, true);
            this.timer = 1f;
        }
        else
        {
            this.timer -= Time.deltaTime;
            if (this.timer > 0f)
                return;
            this.timer = 0f;
            this.state = NewTreasureAction.State.MakeTreasure;
        }
    }

    private void UpdateMakeTreasure()
    {
        if (this.timer <= 0f)
        {
            GameObject treasureObject = GamePlayManager.Instance.SpawnTreasure(this.newCell).gameObject;
            Vector3 position = treasureObject.transform.position;
            Quaternion rotation = treasureObject.transform.rotation;
            this.vfxObject = VFXManager.Instance.CreateWorldEffect("Smoke", position, rotation);
            // The sound follows the chosen cell's water flag rather than the land value passed in.
            AudioController.Play(!this.newCell.water ? "fx_treasure_spawn_land" : "fx_treasure_spawn_sea");
            this.timer = 1f;
        }
        else
        {
            this.timer -= Time.deltaTime;
            if (this.timer > 0f)
                return;
            this.timer = 0f;
            // The smoke effect keeps running after Done until OnCompleted destroys it.
            this.state = NewTreasureAction.State.Done;
        }
    }
}
