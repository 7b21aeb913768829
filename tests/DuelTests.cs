using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine;
using Xunit;

public class DuelTests : EngineTest
{
    /// <summary>A prop with a box collider (tagged, a trigger if asked), a model and the component.</summary>
    public static GameObject Body<T>(string name, Vector3 size, string tag = "Untagged", bool trigger = false) where T : Component
    {
        GameObject p = Engine.Prefab(name);
        p.tag = tag;
        BoxCollider box = p.AddComponent<BoxCollider>();
        box.size = size;
        box.isTrigger = trigger;
        World.Child(p, "model").AddComponent<MeshRenderer>();
        p.AddComponent<T>();
        return p;
    }

    static void DuelProps()
    {
        GamePlayScene.Props["Sword"] = () => Scene.Prefab<Sword>("Sword", s =>
        {
            float[] lengths = { 1f, 1.5f, 0.5f, 1.5f }; // idle, attack, hit, clash
            for (int i = 0; i < lengths.Length; i++) s.myAnimation.AddClip(new AnimationClip { length = lengths[i] }, "sword" + i);
        });
        GamePlayScene.Props["Cannon"] = () => Scene.Prefab<Cannon>("Cannon");
        GamePlayScene.Props["CannonBall"] = () => Body<CannonBall>("CannonBall", Vector3.one * 0.4f, trigger: true);
        GamePlayScene.Props["CannonBallCatcher"] = () => Body<Transform>("CannonBallCatcher", new Vector3(1, 8, 4), "CannonBallCatcher");
    }

    /// <summary>Starts play with the given humans and the turn of player 0, away from home, holding only
    /// the actions given; players 0 and 1 have a treasure each.</summary>
    public static GamePlayManager Turn(int humans, params TurnAction[] actions)
    {
        if (!Engine.Scenes.ContainsKey("GamePlay")) GamePlayScene.Register();
        DuelProps();
        GamePlayManager game = GamePlayScene.Start(humans);
        var queue = (Queue<TurnAction>)typeof(GamePlayManager).GetField("turnActions", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(game);
        queue.Clear();
        foreach (TurnAction a in actions) queue.Enqueue(a);
        game.CurrentPlayerID = 0;
        game.Players[0].TreasureCollected = game.Players[1].TreasureCollected = 1;
        game.Players[0].SendTo(Free(land: true).id, null);
        return game;
    }

    /// <summary>A random free cell that is no hideout, so that a loser sent home from it has a way to go.</summary>
    static Cell Free(bool land)
    {
        Cell cell;
        do cell = land ? Planet.Instance.GetRandomLandEmptyCell() : Planet.Instance.GetRandomWaterEmptyCell();
        while (GamePlayScene.Hideouts.Contains(cell.id));
        return cell;
    }

    /// <summary>Player 1 on a free cell on land or at sea, player 0 beside it (on no hideout) with the path onto it.</summary>
    static void Meet(GamePlayManager game, bool land)
    {
        Cell cell = Free(land);
        int from = cell.n.Take(cell.sides).First(n => Planet.Instance.GetCell(n).walkable && Planet.Instance.GetCell(n).empty
            && !GamePlayScene.Hideouts.Contains(n));
        game.Players[1].SendTo(cell.id, null);
        game.Players[0].SendTo(from, null);
        game.Path = new List<int> { from, cell.id };
    }

    /// <summary>A finger down at one point and, the next frame, moved to another, then lifted.</summary>
    public static void Touch(Vector2 from, Vector2 to)
    {
        Input.SetTouches(new Touch { position = from, phase = TouchPhase.Began });
        Engine.Step();
        Input.SetTouches(new Touch { position = to, phase = TouchPhase.Moved, deltaTime = Time.deltaTime });
        Engine.Step();
        Input.SetTouches(new Touch { position = to, phase = TouchPhase.Ended });
        Engine.Step();
    }

    /// <summary>The duel win screen moves the loser's treasure to the winner, then the loser goes back to its hideout.</summary>
    static int Loser(GamePlayManager game)
    {
        Assert.True(Engine.RunUntil(() => World.Shown(PlayerDuelWin.Instance), 30f));
        int loser = game.Players[0].TreasureCollected == 0 ? 0 : 1;
        Assert.Equal(new[] { 0, 2 }, new[] { loser, 1 - loser }.Select(p => game.Players[p].TreasureCollected));
        Assert.True(Engine.RunUntil(() => game.Players[loser].CellID == GamePlayScene.Hideouts[loser], 20f));
        return loser;
    }

    [Fact]
    public void ComputersMeetingOnLandFightASwordDuelWithARandomWinner()
    {
        GamePlayManager game = Turn(0, new MovePlayerAction());
        Meet(game, land: true);

        // The duel screen, shown before a duel with a human, never shows before the win screen.
        Assert.True(Engine.RunUntil(() => World.Shown(PlayerDuel.Instance) || World.Shown(PlayerDuelWin.Instance), 30f));
        Assert.False(World.Shown(PlayerDuel.Instance));
        int loser = Loser(game);
        Assert.Equal(1, game.Players[1 - loser].SwordDuelsWon);
        Assert.Equal(1, game.Players[loser].SwordDuels);
    }

    [Fact]
    public void AComputersDuelCardPicksATargetAtSeaForACannonDuelWithARandomWinner()
    {
        GamePlayManager game = Turn(0, new CardMiniGame());
        CardManager.Instance.GenerateCardPool(0, true);
        game.Players[1].SendTo(Free(land: false).id, null);

        Assert.True(Engine.RunUntil(() => World.Shown(PlayerDuelSelect.Instance), 10f));
        int loser = Loser(game);
        Assert.Equal(1, PlayerDuelSelect.Instance.PlayerSelectedID);
        Assert.Equal(1, game.Players[1 - loser].CannonDuelsWon);
        Assert.Equal(1, game.Players[loser].CannonDuels);
    }

    [Fact]
    public void HumansSwipeOnTheirHalvesOfTheScreenUntilASwordHasTakenAllHealth()
    {
        GamePlayManager game = Turn(2, new SelectTargetAction());
        game.Players[1].SendTo(Free(land: true).id, null);
        PlayerDuelSelect select = PlayerDuelSelect.Instance;
        for (int i = 0; i < 3; i++) select.playerCardParents[i].transform.position = new Vector3(2f * i - 2f, 0, 5);
        Assert.True(Engine.RunUntil(() => World.Shown(select), 5f));
        Vector3 card = HUDCamera.Instance.myCamera.WorldToScreenPoint(select.playerCardParents[0].transform.position);
        Touch(card, card);
        Assert.Equal(1, select.PlayerSelectedID);
        Assert.True(Engine.RunUntil(() => World.Shown(PlayerDuel.Instance), 5f));
        World.Press(PlayerDuel.Instance.ConfirmationButton);
        Assert.True(Engine.RunUntil(() => World.Shown(MiniGameTutorial.Instance), 5f));
        World.Press(MiniGameTutorial.Instance.readyButton);

        Transform[] arrows = PropManager.Instance.transform.Cast<Transform>().Where(t => t.name.StartsWith("SwipeIndicator")).OrderBy(t => t.position.x).ToArray();
        Engine.Run(3.5f);
        foreach (int side in new[] { 1, 0, 0, 0, 0, 0 })
        {
            Renderer shown = arrows[side].GetComponentInChildren<Renderer>();
            Assert.True(Engine.RunUntil(() => shown.enabled, 5f));
            Vector3 way = arrows[side].rotation * Vector3.up * 200f;
            var start = new Vector2(side == 0 ? 250 : 770, 384);
            Touch(start, start + new Vector2(way.x, way.y));
            Assert.False(shown.enabled);
        }
        Assert.Equal(1, Loser(game));
    }

    [Fact]
    public void HumansMeetingAtSeaTapLitCannonsUntilAShipHasTakenAllHealth()
    {
        GamePlayManager game = Turn(2, new MovePlayerAction());
        GameSettings.Instance.CannonDuelMiniGameSetting.activeTime = 1f; // the right cannons' fuses burn out
        Meet(game, land: false);
        Assert.True(Engine.RunUntil(() => World.Shown(PlayerDuel.Instance), 20f));
        World.Press(PlayerDuel.Instance.ConfirmationButton);
        Assert.True(Engine.RunUntil(() => World.Shown(MiniGameTutorial.Instance), 5f));
        World.Press(MiniGameTutorial.Instance.readyButton);
        Engine.Run(3.5f);

        Camera camera = HUDCamera.Instance.myCamera;
        while (!World.Shown(PlayerDuelWin.Instance))
        {
            Assert.True(Time.time < 100f);
            Cannon[] cannons = Object.FindObjectsOfType(typeof(Cannon)).Cast<Cannon>().ToArray();
            // A cannon holds one effect at a time: its spark, or the smoke of a fuse burnt out.
            Assert.All(cannons, c => Assert.True(c.GetComponentsInChildren<ParticleSystem>().Length <= 1));
            Cannon lit = cannons.FirstOrDefault(c => c.IsActive() && c.transform.position.x < 0);
            if (lit == null) { Engine.Step(); continue; }
            Vector3 at = camera.WorldToScreenPoint(lit.myCollider.bounds.center);
            Touch(at, at);
        }
        Assert.Equal(1, Loser(game));
    }
}
