/*
 * Tests the in-game HUD by running the engine's simulated clock. Each test starts a gameplay scene
 * or builds one component, advances time with Engine.Step, Run or RunUntil, and feeds touches
 * through Input.SetTouches and buttons through World.Press. It then checks what World.Shown
 * reports, Time.timeScale and, through reflection, private fields. Within a test the order of
 * steps matters, because each press or run changes the shared singletons that the next assertion
 * reads.
 */
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine;
using Xunit;

public class HudTests : EngineTest
{
    /// <summary>
    /// Reads a non-public instance field by name through reflection. Only fields declared on the
    /// object's own runtime type are found, and a wrong name makes GetField return null, so
    /// GetValue then throws.
    /// </summary>
    static object Field(object o, string name)
    {
        return o.GetType().GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(o);
    }

    /// <summary>
    /// Asks whether the input manager accepts a touch. One began touch is set for the query and
    /// cleared straight after, so the fake touch does not carry into later frames.
    /// </summary>
    static bool InputOn()
    {
        Input.SetTouches(new Touch { phase = TouchPhase.Began });
        bool on = InputManager.Instance.TouchBegan();
        Input.SetTouches();
        return on;
    }

    [Fact]
    public void PauseButtonPausesCancelResumesConfirmedExitLeavesForTheFrontEnd()
    {
        GamePlayManager game = GamePlayScene.Start(1);
        // Waits up to 30 s for the turn to reach player 0 with the pause button showing; this wait
        // is not asserted, but the asserted wait on the next line catches a stall.
        Engine.RunUntil(() => World.Shown(PauseButton.Instance) && game.CurrentPlayerID == 0, 30f);
        // Paused mid-spin, the wheel keeps its speed.
        Assert.True(Engine.RunUntil(() => World.Shown(ReadyPromptPanel.Instance), 5f));
        World.Press(ReadyPromptPanel.Instance.ConfirmationButton);
        Spinner spinner = null;
        Assert.True(Engine.RunUntil(() => (spinner = (Spinner)Object.FindObjectOfType(typeof(Spinner))) != null, 5f));
        Engine.Run(1f);
        // Touches are given in screen coordinates, so the spin button's world position is
        // converted through the HUD camera.
        Vector3 at = HUDCamera.Instance.myCamera.WorldToScreenPoint(spinner.button.transform.position);
        foreach (TouchPhase phase in new[] { TouchPhase.Began, TouchPhase.Ended })
        {
            Input.SetTouches(new Touch { position = at, phase = phase });
            Engine.Step();
        }
        Engine.Run(0.5f);
        World.Press(PauseButton.Instance.pauseButton);
        // Read right after pausing; with timeScale at 0, the 3 s run below must leave exactly this
        // value, hence the exact float comparison.
        float speed = (float)Field(spinner, "rotationSpeed");
        Assert.True(speed > 10f);
        Engine.Run(3f);
        Assert.Equal(speed, (float)Field(spinner, "rotationSpeed"));
        Assert.True(World.Shown(PauseMenu.Instance));
        Assert.Equal(0f, Time.timeScale);
        Assert.False(InputOn());

        // Cancel undoes all three effects of pausing: the menu is hidden, the time scale is back
        // to 1 and touches are accepted again.
        World.Press(PauseMenu.Instance.cancelButton);
        Assert.False(World.Shown(PauseMenu.Instance));
        Assert.Equal(1f, Time.timeScale);
        Assert.True(InputOn());

        World.Press(PauseButton.Instance.pauseButton);
        // Exit alone does not resume time; the time scale stays at 0 until the confirmation dialog
        // is answered.
        World.Press(PauseMenu.Instance.exitButton);
        Assert.Equal(0f, Time.timeScale);
        World.Press(((Confirmation)Object.FindObjectOfType(typeof(Confirmation))).ConfirmationButton);
        Engine.RunUntil(() => !GameStateManager.Instance.Loading, 5f);
        Assert.Equal(GameStateManager.State.FrontEnd, GameStateManager.Instance.CurrentState);
        Assert.Equal(1f, Time.timeScale);
    }

    [Fact]
    public void QueuedPoofActionLoadsBackFromASave()
    {
        GamePlayScene.Start(1).QueueAction(new PoofCharacterAction(2, true));
        Singleton<SaveLoadManager>.Instance.Save(1);
        // Starting again from the save rebuilds the manager, and its private turnActions queue
        // must hold the restored action.
        var queue = (Queue<TurnAction>)Field(GamePlayScene.Start(1, loadSavedGame: true), "turnActions");
        PoofCharacterAction poof = queue.OfType<PoofCharacterAction>().Single();
        // Both values are boxed, so Assert.Equal compares them with Equals: player 2 and the
        // hideMe flag must both survive the save and load.
        Assert.Equal(2, Field(poof, "playerID"));
        Assert.Equal(true, Field(poof, "hideMe"));
    }

    [Fact]
    public void MovesLeftCountsTheRollLessThePathAndMaxHelpShowsThenHides()
    {
        GamePlayManager game = GamePlayScene.Start(1);
        // The label is worked out from the diceRoll value in the game context and the path; with a
        // roll of 3 and these two cells it reads 2.
        Singleton<GameContext>.Instance.Set("diceRoll", 3);
        game.Path.AddRange(new[] { 150, 151 });
        MovesLeft.Instance.Show(true);
        Assert.Equal("2", MovesLeft.Instance.countLabel.text);
        game.Path.Add(152);
        // A cell is added without calling Show again, and one frame is enough for the label to
        // drop to 1, so the count follows the path while shown.
        Engine.Step();
        Assert.Equal("1", MovesLeft.Instance.countLabel.text);
        MovesLeft.Instance.Hide();
        Assert.False(World.Shown(MovesLeft.Instance));

        MaxHelp.Instance.Show(null, MaxHelp.Sequence.ShortBlaBla);
        Assert.True(World.Shown(MaxHelp.Instance));
        MaxHelp.Instance.Hide();
        Assert.False(World.Shown(MaxHelp.Instance));
        // Left alone, Max leaves once his voice-over has finished (after the intro's turn with him).
        Assert.True(Engine.RunUntil(() => game.CurrentPlayerID == 0, 1f));
        // Registers a 2 s clip so Play returns audio of a known length; Max must still be showing
        // at 1.5 s and be gone by 2.5 s.
        AudioController.Instance.AudioItems.Add(new AudioItem { Name = "vo_bb_spinprompt", clipLength = 2f });
        MaxHelp.Instance.Show(AudioController.Play("vo_bb_spinprompt"), MaxHelp.Sequence.ShortBlaBla);
        Engine.Run(1.5f);
        Assert.True(World.Shown(MaxHelp.Instance));
        Engine.Run(1f);
        Assert.False(World.Shown(MaxHelp.Instance));
    }

    [Fact]
    public void TheHudCameraDockedThenUndockedIsBackInItsPlaceUnderItsRoot()
    {
        var root = new GameObject("HUD");
        root.transform.position = new Vector3(1, 2, 3);
        root.transform.rotation = Quaternion.Euler(0, 90, 0);
        // The camera is made under a root at (1,2,3) turned 90° about y, so its local (0,0,-5)
        // becomes world (-4,2,3); that pose is the one docking must not lose.
        HUDCamera hud = Scene.Make<HUDCamera>(root, c => c.transform.localPosition = new Vector3(0, 0, -5));
        Vector3 at = hud.transform.position;
        Quaternion facing = hud.transform.rotation;
        var dock = new GameObject("CameraDock");
        dock.transform.position = new Vector3(0, 10, 0);
        dock.transform.rotation = Quaternion.Euler(90, 0, 0);
        // Docking moves the camera to a dock 10 up, facing down. Docking to null must restore the
        // saved world pose, within small tolerances for float drift from reparenting.
        hud.Dock(dock.transform);
        hud.Dock(null);
        Assert.True(Vector3.Distance(at, hud.transform.position) < 1e-3f);
        Assert.True(Quaternion.Angle(facing, hud.transform.rotation) < 0.1f);
    }

    [Fact]
    public void AWarningDuringACornerFlashTakesTheCornersAndPulses()
    {
        ScreenFx fx = Scene.Make<ScreenFx>(null, f => f.gradedCorners.ForEach(c => c.gameObject.AddComponent<UIAnchor>()));
        // One spider's attack flashes the corners; another's warning comes while the flash fades.
        fx.ShowCornerFlash(Color.red, 0.2f);
        Engine.Step();
        var warning = new Color(0.2f, 0.2f, 0.5f);
        fx.ShowPingPongFade(warning);
        Assert.True(fx.attackWarningDriver.enabled);
        Assert.All(fx.gradedCorners, c => Assert.Equal(warning.b, c.color.b));
        Engine.Run(0.4f);
        // At 0.4 s, past the flash's 0.2 s, the effect must still be showing: the warning's pulse,
        // not the flash, now holds the corners.
        Assert.True(World.Shown(fx));
    }

    /// <summary>
    /// Checks that the panel is up, presses its button once, and expects the counter read through
    /// calls to be exactly 1, with the panel hidden. The counter is read after the press, so it
    /// sees the update.
    /// </summary>
    static void ClosesOnceOnRelease(Component panel, Component button, System.Func<int> calls)
    {
        Assert.True(World.Shown(panel));
        World.Press(button);
        Assert.Equal(1, calls());
        Assert.False(World.Shown(panel));
    }

    [Fact]
    public void MiniGamePanelsShowTheirMessageAndCallBackOnceOnRelease()
    {
        GamePlayScene.Start(1);
        int ready = 0, won = 0, lost = 0;
        MiniGameTutorial tutorial = MiniGameTutorial.Instance;
        tutorial.Show("$BatInstruction", () => ready++);
        Assert.Equal("$BatInstruction", tutorial.instructionLabel.text);
        ClosesOnceOnRelease(tutorial, tutorial.readyButton, () => ready);

        MiniGameTreasureWin win = MiniGameTreasureWin.Instance;
        win.Show(false, () => won++);
        Assert.True(win.beatMonsterMessage.activeSelf && !win.wonTreasureMessage.activeSelf);
        ClosesOnceOnRelease(win, win.closeButton, () => won);

        MiniGameTreasureLose lose = MiniGameTreasureLose.Instance;
        lose.Show(true, true, () => lost++);
        Assert.True(lose.lostTreasureMessage.activeSelf && lose.monsterWonMessage.activeSelf);
        ClosesOnceOnRelease(lose, lose.closeButton, () => lost);
    }

    [Fact]
    public void FingerHintShownFromTheLastOnesCallbackPlaysInTurn()
    {
        GamePlayScene.Start(1);
        int swiped = 0;
        // The swipe hint is started from inside the tap hint's finish callback, so two hints play
        // one after the other through the same hand.
        GUIManager.Instance.ShowFingerTap(Vector3.zero,
            () => GUIManager.Instance.ShowFingerSwipe(Vector3.zero, new Vector3(100, 0, 0), () => swiped++));
        // At 1.5 s the hand is still showing; by 2.5 s the swipe has finished, its callback has
        // run exactly once and the hand is gone.
        Engine.Run(1.5f);
        Assert.True(World.Shown(TutorialHand.Instance));
        Engine.Run(1f);
        Assert.Equal(1, swiped);
        Assert.False(World.Shown(TutorialHand.Instance));
    }
}
