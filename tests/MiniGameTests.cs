/*
 * Each test registers the gameplay scene, installs prop factories, starts a game and confirms the
 * ready prompt. It then queues mini-game actions in its set-up and, once the intro is over, hands
 * the turn to player 0 or 3. Human games are played by polling loops inside Engine.RunUntil, which
 * find active props and turn their world positions into touches through the HUD camera; computer
 * games are forced by setting the base win odds to 1 or 0. Results are checked on the player, the
 * treasure list, the stats and the achievement percentages read back after a save. Every test
 * rewrites the game field and the GameSettings singleton.
 */
using System;
using System.Linq;
using UnityEngine;
using Xunit;

/// <summary>
/// The treasure mini-games (bat, kraken, spider, whale) as a turn queues them: a human plays the
/// tutorial, the countdown and the game through Input; a computer player's game is decided by the
/// odds in GameSettings; TreasureMiniGame applies the result to the player and the treasures.
/// </summary>
public class MiniGameTests : EngineTest
{
    /// <summary>
    /// Set by Start; Human and Computer are players 0 and 3 of this game.
    /// </summary>
    GamePlayManager game;
    Player Human { get { return game.Players[0]; } }
    Player Computer { get { return game.Players[3]; } }

    /// <summary>
    /// Adds a one-second clip under each name and returns the Animation, so the caller can index a
    /// clip it has just added.
    /// </summary>
    static Animation Clips(Animation a, params string[] names)
    {
        foreach (string n in names) a.AddClip(new AnimationClip { length = 1f }, n);
        return a;
    }

    /// <summary>The props the mini-games create, as their prefabs hold them.</summary>
    static void Props()
    {
        // Each factory builds its prefab when that prop name is asked for, adding the named clips,
        // components and positions set here.
        var props = GamePlayScene.Props;
        props["Bat"] = () => Scene.Prefab<Bat>("Bat", b => Clips(b.myAnimation, "bat_fly"));
        props["Parrot"] = () => Scene.Prefab<Parrot>("Parrot", p => Clips(p.myAnimation, "bat_fly"));
        props["Kraken"] = () => Scene.Prefab<Kraken>("Kraken", k => k.myTransform = k.transform);
        props["Tentacle"] = () => Scene.Prefab<Tentacle>("Tentacle", t =>
        {
            // The hit clip fires an Invoke event at 0.3 s, and an AnimEvent is added on the same
            // object as the Animation.
            Clips(t.myAnimation, "idle_slow", "idle_fast", "hit", "retreat")["hit"].clip.AddEvent(new AnimationEvent { time = 0.3f, functionName = "Invoke" });
            t.myAnimation.gameObject.AddComponent<AnimEvent>();
            // Colliders are spaced 0.4 apart up the tentacle so each has its own position; the
            // kraken test swipes from collider 1.
            for (int i = 0; i < t.myColliders.Length; i++) t.myColliders[i].transform.localPosition = new Vector3(0, 0.4f * i, 0);
        });
        props["Spider"] = () => Scene.Prefab<Spider>("Spider", s => Clips(s.myAnimation, "spider_idle", "spider_hit"));
        props["Whale"] = () => Scene.Prefab<Whale>("Whale", w => w.gameObject.AddComponent<Animator>().AddClip(new AnimationClip { length = 2f }, "Whale Attack"));
        props["WhaleStage"] = () => Scene.Prefab<WhaleStage>("WhaleStage", s =>
        {
            // The dock sits 10 up, looking straight down. The whale spawns at x -6 and the
            // obstacles at x 6, in the two lanes z -2 and z 2, which the steering test switches
            // between.
            s.cameraDock.position = new Vector3(0, 10, 0);
            s.cameraDock.rotation = Quaternion.Euler(90, 0, 0);
            s.whaleSpawnPoint.position = new Vector3(-6, 0, 0);
            s.obstacleSpawnPoints[0].position = new Vector3(6, 0, -2);
            s.obstacleSpawnPoints[1].position = new Vector3(6, 0, 2);
        });
        // C# gives each foreach iteration a fresh variable, so each factory builds under its own
        // name.
        foreach (string name in new[] { "Obstacle", "Obstacle_Raft" })
            props[name] = () => Scene.Prefab<Obstacle>(name, o =>
            {
                // The physics simulation does not move a kinematic body; the box collider is made
                // half a unit on each side.
                o.gameObject.AddComponent<Rigidbody>().isKinematic = true;
                ((BoxCollider)o.myCollider).size = Vector3.one * 0.5f;
            });
    }

    /// <summary>One human and three computer players in play, the intro skipped; in the player's
    /// turn the set-up queues the mini-games.</summary>
    void Start(int player, Action setUp)
    {
        GamePlayScene.Register();
        Props();
        game = GamePlayScene.Start(1);
        // Waits up to 5 s for the ready prompt; setUp runs after the prompt is confirmed and
        // before the intro has ended.
        Assert.True(Engine.RunUntil(() => ReadyPromptPanel.Instance.gameObject.activeSelf, 5));
        World.Press(ReadyPromptPanel.Instance.ConfirmationButton);
        setUp();
        Assert.True(Engine.RunUntil(() => game.CurrentPlayerID == -1, 1)); // the intro is over
        // Sets the turn to the chosen player directly rather than waiting for the turn order to
        // reach it.
        game.CurrentPlayerID = player;
    }

    static GameSettings Settings { get { return GameSettings.Instance; } }

    /// <summary>
    /// Sets the computer's base odds of winning; the tests use only 1 and 0, so each computer
    /// game's result is fixed.
    /// </summary>
    static void Odds(float win) { Settings.AITreasureSettings.winOddsBase = win; }

    static void Tutorial()
    {
        Assert.True(Engine.RunUntil(() => World.Shown(MiniGameTutorial.Instance), 5));
        Engine.Run(2f);
        World.Press(MiniGameTutorial.Instance.readyButton);
    }

    /// <summary>A frame with a finger on each point, in the phase given.</summary>
    static void Fingers(TouchPhase phase, params Vector3[] world)
    {
        // Each point becomes its own finger, numbered by its index and converted to screen
        // coordinates, and the frame is stepped once. The touches are not cleared afterwards.
        Camera camera = HUDCamera.Instance.myCamera;
        Input.SetTouches(world.Select((p, i) => new Touch { fingerId = i, position = camera.WorldToScreenPoint(p), phase = phase }).ToArray());
        Engine.Step();
    }

    static void Tap(params Vector3[] world)
    {
        Fingers(TouchPhase.Began, world);
        Fingers(TouchPhase.Ended, world);
    }

    /// <summary>
    /// Unity's FindObjectsOfType cast to T, which returns only active objects of that type.
    /// </summary>
    static T[] All<T>() where T : Component { return UnityEngine.Object.FindObjectsOfType(typeof(T)).Cast<T>().ToArray(); }

    /// <summary>The computer player's result notice, first line.</summary>
    static string Notice()
    {
        // Reads the notice's first label while it is showing, then waits for it to close, so that
        // a second call reads the next notice rather than this one.
        Assert.True(Engine.RunUntil(() => World.Shown(AINotification.Instance), 5));
        string line = AINotification.Instance.notificationLabel0.text;
        Assert.True(Engine.RunUntil(() => !World.Shown(AINotification.Instance), 5));
        return line;
    }

    static void Close(Component dialog, UIButton button)
    {
        // Allows up to 25 s for the dialog, so a game left unplayed can run out before the close
        // button is pressed.
        Assert.True(Engine.RunUntil(() => World.Shown(dialog), 25));
        World.Press(button);
    }

    static float Achievement(string id)
    {
        // Saves slot 0 first so the stored percentage for id includes the game just played; the
        // read gives 0 when nothing is stored.
        SaveLoadManager.Instance.Save(0);
        return SaveLoadManager.Instance.Read(id + "Percent", 0f);
    }

    static int Stat(StatsManager.Field field) { return Singleton<StatsManager>.Instance.Get(field); }

    static BatMiniGame.Setting[] Bats(int parrots)
    {
        // One level with four bats, two active at a time, and the given number of parrots, one
        // active. Minimum and maximum speed and scale are equal, so every bat and parrot moves and
        // sizes alike on every run.
        return new[] { new BatMiniGame.Setting { numBatsTotal = 4, numBatsActive = 2, batSpeedMin = 1, batSpeedMax = 1, batScaleMin = 0.5f, batScaleMax = 0.5f,
            numParrotsTotal = parrots, numParrotsActive = 1, parrotSpeedMin = 1, parrotSpeedMax = 1, parrotScaleMin = 0.5f, parrotScaleMax = 0.5f } };
    }

    [Theory]
    [InlineData(true)]
    [InlineData(false)]
    public void BatsAllTappedWinTheTreasureAndANewOneIsQueued(bool sound)
    {
        Treasure prize = null;
        Start(0, () =>
        {
            Options.Instance.SFXEnabled = sound;
            Settings.BatMiniGameSettings = Bats(1);
            game.DestroyTreasure(3);
            prize = game.Treasures[1];
            game.QueueAction(new BatMiniGame(0, 1, 0));
        });
        Tutorial();
        // Each poll taps the centre of the first active bat's collider, until the win dialog shows
        // or 25 s pass.
        Assert.True(Engine.RunUntil(() =>
        {
            Bat bat = All<Bat>().FirstOrDefault(b => b.IsActive());
            if (bat != null) Tap(bat.myCollider.bounds.center);
            return World.Shown(MiniGameTreasureWin.Instance);
        }, 25));

        Assert.True(MiniGameTreasureWin.Instance.wonTreasureMessage.activeSelf);
        Assert.Equal(1, Human.TreasureCollected);
        Assert.Equal(1, Human.MiniGamesWon);
        // Winning also moves the human onto the prize's cell, and the prize leaves the treasure
        // list.
        Assert.Equal(prize.CellID, Human.CellID);
        Assert.DoesNotContain(prize, game.Treasures);
        // All four bats of the setting must be counted as kills.
        Assert.Equal(4, Stat(StatsManager.Field.BatKills));
        Assert.Equal(sound ? 1 : 0, Stat(StatsManager.Field.FinishedBatTutorial)); // counted only with sound on
        Assert.Equal(400f / 75, Achievement("BatsLow"), 3);

        World.Press(MiniGameTreasureWin.Instance.closeButton);
        // Winning took the prize out of the list, and closing the dialog adds a new treasure,
        // which this count of 3 checks.
        Assert.True(Engine.RunUntil(() => game.Treasures.Count == 3, 5));
        Assert.Empty(All<Bat>());
    }

    [Fact]
    public void ParrotsTappedTakeTheHealthAndTheTreasureAtStakeRespawns()
    {
        Treasure prize = null;
        Start(0, () =>
        {
            Settings.BatMiniGameSettings = Bats(3);
            prize = game.Treasures[2];
            game.QueueAction(new BatMiniGame(0, 2, 0));
        });
        Tutorial();
        Assert.True(Engine.RunUntil(() =>
        {
            // Tapping parrots instead of bats must end the game in a loss.
            Parrot parrot = All<Parrot>().FirstOrDefault(p => p.IsActive());
            if (parrot != null) Tap(parrot.myCollider.bounds.center);
            return World.Shown(MiniGameTreasureLose.Instance);
        }, 12)); // before the 15 s of play run out

        Assert.False(MiniGameTreasureLose.Instance.lostTreasureMessage.activeSelf);
        Assert.True(MiniGameTreasureLose.Instance.monsterWonMessage.activeSelf);
        Assert.Equal(0, Human.TreasureCollected);
        Assert.DoesNotContain(prize, game.Treasures);
        World.Press(MiniGameTreasureLose.Instance.closeButton);
        // The prize at stake leaves the list on a loss, and closing brings the count back to 4.
        // The new treasure, taken as the last entry, must be on land exactly when the prize was.
        Assert.True(Engine.RunUntil(() => game.Treasures.Count == 4, 5));
        Assert.Equal(Planet.Instance.IsLand(prize.CellID), Planet.Instance.IsLand(game.Treasures[3].CellID));
    }

    [Fact]
    public void ComputerBatGamesFollowTheOdds()
    {
        Treasure prize = null;
        Start(3, () =>
        {
            Settings.BatMiniGameSettings = Bats(1);
            Odds(1);
            prize = game.Treasures[0];
            game.QueueAction(new BatMiniGame(3, 0, 0));
            // Both games are queued at once for player 3, and the odds are switched to 0 between
            // the two notices.
            game.QueueAction(new BatMiniGame(3, -1, 2));
        });
        Assert.Equal("$AIWinsTreasure0", Notice());
        Assert.Equal(1, Computer.TreasureCollected);
        Assert.DoesNotContain(prize, game.Treasures);
        Odds(0);

        Assert.Equal("$AILostTreasure0", Notice());
        Assert.Equal(0, Computer.TreasureCollected);
        // After the lost game the computer carries nothing, a treasure lies on the prize's old
        // cell again, and the computer is sent back to its hideout.
        Assert.Contains(game.Treasures, t => t.CellID == prize.CellID);
        Assert.True(Engine.RunUntil(() => Computer.CellID == GamePlayScene.Hideouts[3], 10));
    }

    static KrakenMiniGame.Setting[] Krakens()
    {
        // Two levels, with 2 and 3 tentacles, an idle blend weight of 0.5 and a speed multiplier
        // of 1.
        return new[] { 2, 3 }.Select(n => new KrakenMiniGame.Setting { numTentacles = n, idleBlendWeight = 0.5f, speedMultiplier = 1 }).ToArray();
    }

    [Fact]
    public void TentaclesSwipedAwayBeatTheKraken()
    {
        Start(0, () =>
        {
            Settings.KrakenMiniGameSettings = Krakens();
            game.QueueAction(new KrakenMiniGame(0, -1, 1));
        });
        Tutorial();
        Assert.True(Engine.RunUntil(() =>
        {
            // Each poll swipes every ready tentacle at once, over three frames: a finger goes down
            // on the centre of collider 1, moves one unit against the tentacle's up direction, and
            // is released there.
            Tentacle[] ready = All<Tentacle>().Where(t => t.IsReady()).ToArray();
            Vector3[] ends = ready.Select(t => t.myColliders[1].bounds.center - t.myTransform.up).ToArray();
            Fingers(TouchPhase.Began, ready.Select(t => t.myColliders[1].bounds.center).ToArray());
            Fingers(TouchPhase.Moved, ends);
            Fingers(TouchPhase.Ended, ends);
            return World.Shown(MiniGameTreasureWin.Instance);
        }, 25));

        Assert.True(MiniGameTreasureWin.Instance.beatMonsterMessage.activeSelf);
        Assert.Equal(0, Human.TreasureCollected);
        Assert.Equal(1, Stat(StatsManager.Field.DefeatKraken));
        Assert.Equal(10f, Achievement("KrakenLow"), 3);
        World.Press(MiniGameTreasureWin.Instance.closeButton);
        // Closing the dialog must remove every tentacle within a second.
        Assert.True(Engine.RunUntil(() => All<Tentacle>().Length == 0, 1));
    }

    [Fact]
    public void TentaclesLeftAloneSinkTheShipAndTheCarriedTreasureIsDropped()
    {
        Start(0, () =>
        {
            Settings.KrakenMiniGameSettings = Krakens();
            Human.TreasureCollected = 1;
            Human.SendTo(100, "");
            game.QueueAction(new KrakenMiniGame(0, -1, 2));
        });
        Tutorial();
        // Right after the tutorial, this game has three tentacles up.
        Assert.Equal(3, All<Tentacle>().Length);
        Close(MiniGameTreasureLose.Instance, MiniGameTreasureLose.Instance.closeButton);
        Assert.True(MiniGameTreasureLose.Instance.lostTreasureMessage.activeSelf);
        Assert.Equal(0, Human.TreasureCollected);
        // The lost treasure is dropped on cell 100, where SendTo put the human, and the human is
        // then sent to hideout 0.
        Assert.Contains(game.Treasures, t => t.CellID == 100);
        Assert.True(Engine.RunUntil(() => Human.CellID == GamePlayScene.Hideouts[0], 10));
    }

    [Fact]
    public void ComputerKrakenGamesFollowTheOdds()
    {
        Treasure prize = null;
        Start(3, () =>
        {
            Settings.KrakenMiniGameSettings = Krakens();
            Odds(1);
            prize = game.Treasures[0];
            game.QueueAction(new KrakenMiniGame(3, -1, 1));
            game.QueueAction(new KrakenMiniGame(3, 0, 0));
        });
        // Beating the monster with no treasure gives its own notice. The second game is lost,
        // still takes Treasures[0] out, and a replacement restores the count of 4.
        Assert.Equal("$AIBeatTheMonster0", Notice());
        Odds(0);
        Assert.Equal("$MonsterBeatAI0", Notice());
        Assert.Equal(0, Computer.TreasureCollected);
        Assert.DoesNotContain(prize, game.Treasures);
        Assert.True(Engine.RunUntil(() => game.Treasures.Count == 4, 5));
    }

    static SpiderMiniGame.Setting[] Spiders(int count = 3)
    {
        return new[] { new SpiderMiniGame.Setting { numSpiders = count, spiderHP = 2, spawnZoneMin = 0.2f, spawnZoneMax = 0.4f,
            spawnDelayMin = 0.5f, spawnDelayMax = 1f, dropSpeed = 0.3f, retractDist = 0.3f } };
    }

    [Theory]
    [InlineData(3)]
    [InlineData(1)]
    public void SpidersTappedBackWinTheTreasure(int spiders)
    {
        Start(0, () =>
        {
            Settings.SpiderMiniGameSettings = Spiders(spiders);
            game.QueueAction(new SpiderMiniGame(0, 0, 0));
        });
        Tutorial();
        Assert.True(Engine.RunUntil(() =>
        {
            Spider[] active = All<Spider>().Where(sp => sp.IsActive()).ToArray();
            // Every active spider must be within the HUD camera's view horizontally, with a
            // viewport x from 0 to 1.
            Assert.All(active, sp => Assert.InRange(HUDCamera.Instance.myCamera.WorldToViewportPoint(sp.myTransform.position).x, 0f, 1f));
            // All active spiders are tapped in the same frames, one finger each, and the polls
            // repeat until the win dialog shows.
            Tap(active.Select(sp => sp.myCollider.bounds.center).ToArray());
            return World.Shown(MiniGameTreasureWin.Instance);
        }, 25));

        Assert.True(MiniGameTreasureWin.Instance.wonTreasureMessage.activeSelf);
        Assert.Equal(1, Human.TreasureCollected);
        Assert.Equal(1, Stat(StatsManager.Field.DefeatSpider));
        Assert.Equal(10f, Achievement("SpidersLow"), 3);
    }

    [Fact]
    public void SpidersLeftToDropBeatThePlayerAtTheHideout()
    {
        Start(0, () =>
        {
            Settings.SpiderMiniGameSettings = Spiders();
            Human.TreasureCollected = 1;
            game.QueueAction(new SpiderMiniGame(0, -1, 2));
        });
        Tutorial();
        Close(MiniGameTreasureLose.Instance, MiniGameTreasureLose.Instance.closeButton);
        Assert.False(MiniGameTreasureLose.Instance.lostTreasureMessage.activeSelf);
        // This loss leaves the carried treasure with the player and adds nothing to the list of 4.
        Assert.Equal(1, Human.TreasureCollected);
        Assert.Equal(4, game.Treasures.Count);
    }

    [Fact]
    public void ComputerSpiderGamesFollowTheOdds()
    {
        Start(3, () =>
        {
            Settings.SpiderMiniGameSettings = Spiders();
            Odds(0);
            Computer.TreasureCollected = 3;
            // The first game is lost at odds 0 and the computer keeps its 3 treasures; the second
            // is won at odds 1 and brings it to 4 with the found-all notice.
            game.QueueAction(new SpiderMiniGame(3, -1, 4));
            game.QueueAction(new SpiderMiniGame(3, 0, 3));
        });
        Assert.Equal("$MonsterBeatAI0", Notice());
        Assert.Equal(3, Computer.TreasureCollected);
        Odds(1);
        Assert.Equal("$AIFoundAllTreasure0", Notice());
        Assert.Equal(4, Computer.TreasureCollected);
    }

    /// <summary>Whale settings; for a human, the ship prefab as the game's ship prefabs hold it.</summary>
    static void Whales(Player human = null)
    {
        // One level with a fixed 2.5 s between obstacles, so the obstacle timing is the same on
        // every run.
        Settings.WhaleMiniGameSettings = new[] { new WhaleMiniGame.Setting { whaleReactionTime = 1, obstacleSpawnTimerMin = 2.5f,
            obstacleSpawnTimerMax = 2.5f, obstacleSpeed = 3, playerLaneChance = 1, raftProbability = 0.5f } };
        if (human == null) return;
        // The ship prefab of the human's avatar is tagged Player and given Animation and Animator
        // components.
        GameObject ship = Settings.Characters[human.AvatarID].seaAvatar;
        ship.tag = "Player";
        ship.AddComponent<Animation>();
        ship.AddComponent<Animator>();
    }

    [Fact]
    public void SteeringClearOfTheBarrelsWinsTheTreasure()
    {
        Start(0, () =>
        {
            Whales(Human);
            game.QueueAction(new WhaleMiniGame(0, 0, 0));
        });
        Tutorial();
        Ship ship = All<Ship>().Single();
        Assert.True(Engine.RunUntil(() =>
        {
            Vector3 at = ship.myTransform.position;
            // An obstacle is a threat when it is active, within 0.8 of the ship's z, and between
            // 0.5 below and 3 above the ship's x. The finger then goes to the other lane: z -2
            // when the ship is above 0, else z 2. The phase is Began when no touch is set yet and
            // Moved otherwise, so one finger steers throughout.
            if (All<Obstacle>().Any(o => o.IsActive() && Mathf.Abs(o.myTransform.position.z - at.z) < 0.8f
                                    && o.myTransform.position.x > at.x - 0.5f && o.myTransform.position.x < at.x + 3))
                Fingers(Input.touchCount == 0 ? TouchPhase.Began : TouchPhase.Moved, new Vector3(0, 0, at.z > 0 ? -2 : 2));
            else Engine.Step();
            return World.Shown(MiniGameTreasureWin.Instance);
        }, 25));

        Assert.Equal(1, Human.TreasureCollected);
        Assert.Equal(1, Stat(StatsManager.Field.DefeatWhale));
        Assert.Equal(10f, Achievement("WhaleLow"), 3);
        World.Press(MiniGameTreasureWin.Instance.closeButton);
        // Closing must remove the ship within a second.
        Assert.True(Engine.RunUntil(() => All<Ship>().Length == 0, 1));
    }

    [Fact]
    public void BarrelsRammingTheShipSendThePlayerHome()
    {
        Start(0, () =>
        {
            Whales(Human);
            // The human is moved to cell 100 first, so the final wait shows that the loss sends
            // the human back to hideout 0.
            Human.SendTo(100, "");
            game.QueueAction(new WhaleMiniGame(0, -1, 1));
        });
        Tutorial();
        Close(MiniGameTreasureLose.Instance, MiniGameTreasureLose.Instance.closeButton);
        Assert.True(MiniGameTreasureLose.Instance.monsterWonMessage.activeSelf);
        Assert.True(Engine.RunUntil(() => Human.CellID == GamePlayScene.Hideouts[0], 10));
    }

    [Fact]
    public void TheWhaleBitesAShipInReachAndThePlayerIsEaten()
    {
        Start(0, () =>
        {
            Whales(Human);
            game.QueueAction(new WhaleMiniGame(0, -1, 1));
        });
        Tutorial();
        Whale whale = All<Whale>().Single();
        ((BoxCollider)whale.killVolume).size = new Vector3(20, 1, 1); // its jaws reach the ship, 6 ahead
        Animator animator = whale.GetComponentInChildren<Animator>();
        // The animator controller's part: the attack state plays once the whale attacks.
        Assert.True(Engine.RunUntil(() => animator.GetBool("Attack"), 10));
        // Plays by hand the attack state whose clip Props registered.
        animator.Play("Whale Attack");
        Close(MiniGameTreasureLose.Instance, MiniGameTreasureLose.Instance.closeButton);
        Assert.True(MiniGameTreasureLose.Instance.monsterWonMessage.activeSelf);
        Assert.Equal(1, Stat(StatsManager.Field.EatenByWhale));
        Assert.Equal(100f / 3, Achievement("WhaleEat"), 3);
    }

    [Fact]
    public void ComputerWhaleGamesFollowTheOdds()
    {
        Start(3, () =>
        {
            Whales();
            Odds(0);
            // Starting from cell 100, the computer must be back at hideout 3 within 10 s once both
            // games have played.
            Computer.SendTo(100, "");
            game.QueueAction(new WhaleMiniGame(3, -1, 1));
            game.QueueAction(new WhaleMiniGame(3, 0, 0));
        });
        Assert.Equal("$MonsterBeatAI0", Notice());
        Odds(1);
        Assert.Equal("$AIWinsTreasure0", Notice());
        Assert.Equal(1, Computer.TreasureCollected);
        Assert.True(Engine.RunUntil(() => Computer.CellID == GamePlayScene.Hideouts[3], 10));
    }
}
