/*
 * Runs a two-player cannon duel as a turn action. When either player is human it builds two ships,
 * eight cannons, ten pooled cannonballs, catchers and a sea plane around a docked HUD camera. It
 * then steps through tutorial, countdown, play, a short delay and a result popup; when both
 * players are AI it picks a winner at random and goes straight to the result. OnUpdate dispatches
 * on the state each frame until Done, while GUI callbacks and cannonball hits move the state on or
 * lower health. OnFinished settles the outcome, and OnCompleted removes what OnActivate built.
 */
using System.Collections.Generic;
using UnityEngine;
using System;

public class CannonDuelMiniGame : TurnAction
{
    /// <summary>
    /// Tuning read from GameSettings: activeTime becomes each cannon's fuse time during play, and
    /// aiBase and aiScale set the per-frame firing threshold for AI sides in UpdateGamePlay.
    /// </summary>
    [System.Serializable]
    public class Setting
    {
        public float activeTime;
        public float aiBase;
        public float aiScale;
    }

    /// <summary>
    /// Phases in the order they run when a human plays; the all-AI path jumps from activation
    /// straight to Result. OnUpdate reports completion only in Done.
    /// </summary>
    enum State
    {
        Tutorial,
        CountDown,
        GamePlay,
        ResultDelay,
        Result,
        LogEvent,
        Done
    }

    static readonly string kVOTutorial = "vo_bb_duel_sea_tutorial";
    static readonly string kTutorialMusic = "muz_cards_charsel";
    static readonly string kGameMusic = "muz_pvp_theme";
    /// <summary>
    /// Both sides start at this health and each hit removes one, so a side needs eight hits to win;
    /// the duel ends as soon as either side reaches zero.
    /// </summary>
    static readonly int kMaxHealth = 8;

    /// <summary>
    /// Handles of the last music and voice clips played; OnFinished fades them out over 3 s and 1
    /// s.
    /// </summary>
    AudioObject music, vo;

    /// <summary>
    /// The constructor capacities double as counts: OnActivate fills cannons up to its capacity of
    /// 8 (indices 0-3 on the left ship, 4-7 on the right) and the cannonball pool up to 10.
    /// </summary>
    List<Cannon> cannons = new List<Cannon>(8);
    List<CannonBall> cannonBalls = new List<CannonBall>(10);
    List<GameObject> ships = new List<GameObject>();
    List<GameObject> catchers = new List<GameObject>();
    GameObject cameraDock;
    GameObject seaObject;
    /// <summary>
    /// HUD camera field of view saved before it is narrowed to 18, and put back in OnCompleted.
    /// </summary>
    float defaultHUDFOV;

    /// <summary>
    /// Seconds spent in ResultDelay, counted up to 2.
    /// </summary>
    float endOfGameWaitTimer;
    State state;
    /// <summary>
    /// Indices into GamePlayManager.Players; A fires the left cannons and B the right ones.
    /// </summary>
    int playerA = -1, playerB = -1;

    int playerHealthA = kMaxHealth;
    int playerHealthB = kMaxHealth;
    /// <summary>
    /// Next pool slot to fire; it advances modulo the pool size after every shot, wrapping from 9
    /// back to 0.
    /// </summary>
    int cannonBallIndex;
    /// <summary>
    /// Player A's treasure count at activation, compared in OnFinished to tell whether the duel
    /// itself brought A up to the winning total.
    /// </summary>
    int playerATreasureBeforeDuel;
    /// <summary>
    /// Step of the looping tutorial demo in OnTutorial; steps 3 and 6 idle until OnTap advances
    /// them.
    /// </summary>
    int tutorialState;
    float tutorialTimer;

    public CannonDuelMiniGame(int playerA, int playerB)
    {
        this.playerA = playerA;
        this.playerB = playerB;
    }

    /// <summary>
    /// Returns the two player indices, the same values the constructor takes.
    /// </summary>
    public override object[] GetInitParams()
    {
        return new object[] { playerA, playerB };
    }

    /// <summary>
    /// Builds the scene only when at least one player is human: the HUD camera is docked to an
    /// empty object at z = -20 with field of view 18, then two Ship props are made, the first
    /// flipped 180 degrees about Z.
    /// </summary>
    protected override void OnActivate()
    {
        var gm = MonoSingleton<GamePlayManager>.Instance;
        var player1 = gm.Players[playerA];
        var player2 = gm.Players[playerB];

        playerATreasureBeforeDuel = player1.TreasureCollected;

        if (!player1.IsAI || !player2.IsAI)
        {
            cameraDock = new GameObject("CameraDock");
            cameraDock.transform.position = new Vector3(0f, 0f, -20f);
            MonoSingleton<HUDCamera>.Instance.Dock(cameraDock.transform);
            defaultHUDFOV = MonoSingleton<HUDCamera>.Instance.myCamera.fov;
            MonoSingleton<HUDCamera>.Instance.myCamera.fov = 18f;

            ships.Add(MonoSingleton<PropManager>.Instance.CreateProp("Ship", Vector3.zero, Quaternion.AngleAxis(180f, Vector3.forward)));
            ships.Add(MonoSingleton<PropManager>.Instance.CreateProp("Ship", Vector3.zero, Quaternion.identity));

            for (int i = 0; i < cannons.Capacity; i++)
            {
                var left = i < cannons.Capacity / 2;
                // Cannons sit at x = -3 (left, i < 4) or x = 3, spaced 1.66 apart downward from y
                // = 2.5 with a 0.1 outward nudge; for example i = 2 gives (-3, 2.5 - 3.32 - 0.1,
                // 4) = (-3, -0.92, 4) and i = 5 gives (3, 0.94, 4).
                var pos = new Vector3((left) ? -3f : 3f, 2.5f - 1.66f * (i % (cannons.Capacity / 2)) + ((left) ? -0.1f : 0.1f), 4f);
                // Left cannons turn -90 degrees and right ones 90 about Z, so their local up axis,
                // which FireCannon uses as the shot direction, points across toward the other
                // ship.
                var rot = Quaternion.AngleAxis((i < cannons.Capacity / 2) ? -90f : 90f, Vector3.forward);
                var cannon = MonoSingleton<PropManager>.Instance.CreateProp("Cannon", pos, rot);
                var cannonLogic = cannon.GetComponent<Cannon>();
                // Each cannon is parented to the first child of its side's ship so it moves with
                // that ship.
                cannonLogic.myTransform.parent = ships[(left) ? 0 : 1].transform.GetChild(0).transform;
                cannons.Add(cannonLogic);
                cannons[i].myFuseTime = MonoSingleton<GameSettings>.Instance.CannonDuelMiniGameSetting.activeTime;
            }

            for (int i = 0; i < cannonBalls.Capacity; i++)
            {
                var cannonBall = MonoSingleton<PropManager>.Instance.CreateProp("CannonBall", Vector3.zero, Quaternion.identity);
                cannonBalls.Add(cannonBall.GetComponent<CannonBall>());
                // Pooled balls start hidden and are reused by index rather than created per shot.
                Helper.SetVisible(cannonBall, false);
            }

            catchers.Add(MonoSingleton<PropManager>.Instance.CreateProp("CannonBallCatcher", new Vector3(-4f, 0f, 4f), Quaternion.identity));
            catchers.Add(MonoSingleton<PropManager>.Instance.CreateProp("CannonBallCatcher", new Vector3(4f, 0f, 4f), Quaternion.identity));

            seaObject = MonoSingleton<PropManager>.Instance.CreateProp("SeaPlane", new Vector3(0f, 0f, 8f), Quaternion.identity);
            // Play waits in Tutorial until the start button calls OnStartPressed.
            state = State.Tutorial;

            MonoSingleton<GUIManager>.Instance.HidePlayerInfo();
            MonoSingleton<MovesLeft>.Instance.Hide();
            MonoSingleton<PauseButton>.Instance.ShowWooden();

            int avatarA = MonoSingleton<GamePlayManager>.Instance.Players[playerA].AvatarID;
            int avatarB = MonoSingleton<GamePlayManager>.Instance.Players[playerB].AvatarID;
            MonoSingleton<GUIManager>.Instance.ShowPlayerHealth(avatarA, kMaxHealth, avatarB, kMaxHealth, kMaxHealth);
            MonoSingleton<GUIManager>.Instance.ShowTutorial("$CannonDuelInstruction", OnStartPressed);

            music = AudioController.Play(kTutorialMusic);
            vo = AudioController.Play(kVOTutorial);
            AudioController.StopMusic();
            MonoSingleton<LightManager>.Instance.EnableLight(LightManager.State.CannonDuelMiniGame);
            // Forces normal speed for the duel; OnCompleted sets the AI or default scale
            // afterwards.
            Time.timeScale = 1f;
        }
        else
        {
            // Just randomly pick a winner w/o firing off any cannon.
            if (UnityEngine.Random.value > 0.5f)
            {
                // Zeroing one side's health is all the result code needs, since the winner is
                // everywhere read as A when playerHealthA > 0.
                playerHealthA = 0;
            }
            else
            {
                playerHealthB = 0;
            }

            music = AudioController.Play("muz_duel_end");
            vo = AudioController.Play("vo_bb_duel_end");
            // The popup calls OnFinished when it is done, and the Result state waits for it
            // without doing anything.
            MonoSingleton<PlayerDuelWin>.Instance.Show(playerA, playerB, playerHealthA > 0, OnFinished);
            state = State.Result;
        }
    }

    /// <summary>
    /// Tutorial, CountDown and Result are only left through callbacks; the other states advance
    /// themselves in their update methods.
    /// </summary>
    protected override bool OnUpdate()
    {
        switch (state)
        {
            case State.Tutorial:
                OnTutorial();
                break;
            case State.CountDown:
                UpdateCountDown();
                break;
            case State.GamePlay:
                UpdateGamePlay();
                break;
            case State.ResultDelay:
                UpdateResultDelay();
                break;
            case State.Result:
                UpdateResult();
                break;
            case State.LogEvent:
                UpdateLogEvent();
                break;
        }

        return state == State.Done;
    }

    /// <summary>
    /// Undoes OnActivate's scene setup under the same human-present test, so the all-AI path, which
    /// built nothing, skips it; the music playlist and time scale are restored in both cases.
    /// </summary>
    protected override void OnCompleted()
    {
        var gm = MonoSingleton<GamePlayManager>.Instance;
        var player1 = gm.Players[playerA];
        var player2 = gm.Players[playerB];

        if (!player1.IsAI || !player2.IsAI)
        {
            MonoSingleton<HUDCamera>.Instance.Dock(null);
            MonoSingleton<HUDCamera>.Instance.myCamera.fov = defaultHUDFOV;
            GameObject.Destroy(cameraDock);

            foreach (var cannon in cannons)
            {
                MonoSingleton<PropManager>.Instance.DestroyProp(cannon.gameObject);
            }

            foreach (var cannonBall in cannonBalls)
            {
                MonoSingleton<PropManager>.Instance.DestroyProp(cannonBall.gameObject);
            }

            foreach (var ship in ships)
            {
                MonoSingleton<PropManager>.Instance.DestroyProp(ship);
            }

            foreach (var catcher in catchers)
            {
                MonoSingleton<PropManager>.Instance.DestroyProp(catcher);
            }

            MonoSingleton<PropManager>.Instance.DestroyProp(seaObject);
            MonoSingleton<GUIManager>.Instance.HideTutorial();
            MonoSingleton<GUIManager>.Instance.HidePlayerHealth();
            MonoSingleton<GUIManager>.Instance.HideCountDown();
            MonoSingleton<GUIManager>.Instance.HideFingerTap();

            AudioController.Stop(kGameMusic);
            AudioController.Stop(kTutorialMusic);
            AudioController.Stop(kVOTutorial);
            MonoSingleton<LightManager>.Instance.EnableLight(LightManager.State.Default);
        }

        AudioController.PlayMusicPlaylist();

        // This has to be from CannonDuelMiniGame. If it's from
        // GamePlayManager then it's possible the player gained
        // AI status after the game ended (when a player is eliminated).
        Time.timeScale = (player1.IsAI) ? GamePlayManager.kAITimeScale : GamePlayManager.kDefaultTimeScale;
    }


    /// <summary>
    /// Loops a demo with left cannon 2 and right cannon 5, both given a 6 s fuse. Wait times of 1.5
    /// s and 3 s are set, and after 2 s a finger prompt appears on cannon 2. The tap fires it, half
    /// a second later the prompt moves to cannon 5, and half a second after that tap the loop
    /// restarts at step 0. Fuse and damage sounds are stopped every frame.
    /// </summary>
    protected void OnTutorial()
    {
        AudioController.Stop("fx_cannon_fuse");
        AudioController.Stop("fx_cannon_damage");

        var cannon1 = cannons[2];
        var cannon2 = cannons[5];
        cannon1.myFuseTime = 6f;
        cannon2.myFuseTime = 6f;

        if (tutorialState == 0)
        {
            cannon1.SetWaitTime(1.5f);
            cannon2.SetWaitTime(3f);
            tutorialTimer = 2f;
            tutorialState = 1;
        }
        else if (tutorialState == 1)
        {
            tutorialTimer -= Time.deltaTime;
            if (tutorialTimer <= 0f)
            {
                tutorialState = 2;
            }
        }
        else if (tutorialState == 2)
        {
            var pos = cannon1.myCollider.transform.position;
            // The world position is mapped through viewport space from the HUD camera to the NGUI
            // camera, giving the screen point where the tap prompt is drawn.
            var viewportPos = MonoSingleton<HUDCamera>.Instance.myCamera.WorldToViewportPoint(pos);
            var targetPos = MonoSingleton<NGUICamera>.Instance.myCamera.ViewportToScreenPoint(viewportPos);
            MonoSingleton<GUIManager>.Instance.ShowFingerTap(targetPos, OnTap, true);
            tutorialState = 3;
        }
        else if (tutorialState == 4)
        {
            tutorialTimer -= Time.deltaTime;
            if (tutorialTimer <= 0f)
            {
                tutorialState = 5;
            }
        }
        else if (tutorialState == 5)
        {
            var pos = cannon2.myCollider.bounds.center;
            var viewportPos = MonoSingleton<HUDCamera>.Instance.myCamera.WorldToViewportPoint(pos);
            var targetPos = MonoSingleton<NGUICamera>.Instance.myCamera.ViewportToScreenPoint(viewportPos);
            MonoSingleton<GUIManager>.Instance.ShowFingerTap(targetPos, OnTap, false);
            tutorialState = 6;
        }
        else if (tutorialState == 7)
        {
            tutorialTimer -= Time.deltaTime;
            if (tutorialTimer <= 0f)
            {
                tutorialState = 0;
            }
        }
    }

    /// <summary>
    /// Tap callback for the finger prompt; only steps 3 and 6 react, firing cannon 2 or cannon 5,
    /// so a tap at any other step does nothing.
    /// </summary>
    void OnTap()
    {
        var cannon = cannons[0];
        if (tutorialState == 3)
        {
            cannon = cannons[2];
        }
        else if (tutorialState == 6)
        {
            cannon = cannons[5];
        }

        if (tutorialState == 3 || tutorialState == 6)
        {
            cannon.Fire();
            var posOffset = cannon.myTransform.up * 1.1f;
            posOffset.z-=1;
            Action action = DamagePlayerA;
            // Damage goes to the side opposite the firing cannon: a cannon at negative x belongs
            // to A and damages B. Tutorial hits change nothing because the damage methods act only
            // in GamePlay.
            if(cannon.myTransform.position.x < 0f)
            {
                action = DamagePlayerB;
            }
            cannonBalls[cannonBallIndex].Fire(
                cannon.myTransform.position + posOffset,
                cannon.myTransform.up * 5f,
                action
            );
            cannonBallIndex = (cannonBallIndex + 1) % cannonBalls.Count;
        }

        if (tutorialState == 3)
        {
            // Cannon 2 gets a new 2.5 s wait while the demo pauses 0.5 s before moving on to
            // cannon 5.
            cannon.SetWaitTime(2.5f);
            tutorialTimer = 0.5f;
            tutorialState = 4;
        }
        else if (tutorialState == 6)
        {
            cannon.SetWaitTime(3f);
            tutorialTimer = 0.5f;
            tutorialState = 7;
        }
    }

    /// <summary>
    /// Runs every frame of CountDown: it gives the two tutorial cannons zero wait and the
    /// configured fuse again, and kills any ball still flying so demo shots cannot land once play
    /// starts.
    /// </summary>
    void UpdateCountDown()
    {
        cannons[2].SetWaitTime(0f);
        cannons[2].myFuseTime = MonoSingleton<GameSettings>.Instance.CannonDuelMiniGameSetting.activeTime;
        cannons[5].SetWaitTime(0f);
        cannons[5].myFuseTime = MonoSingleton<GameSettings>.Instance.CannonDuelMiniGameSetting.activeTime;
        foreach (var cannonBall in cannonBalls)
        {
            cannonBall.Kill();
        }

        MonoSingleton<GUIManager>.Instance.HideFingerTap();
    }

    /// <summary>
    /// The ball starts 1.1 units along the cannon's up axis and 1 unit lower on z, flies at 5 units
    /// along up, and on a hit damages the side opposite the cannon. The cannon is then given a
    /// random wait of 1.5 to 5 s.
    /// </summary>
    void FireCannon(Cannon cannon)
    {
        cannon.Fire();
        var posOffset = cannon.myTransform.up * 1.1f;
        posOffset.z-=1;
        Action onHit = () =>
        {
            DamagePlayerA();
        };
        if(cannon.myTransform.position.x < 0f)
        {
            onHit = () =>
            {
                DamagePlayerB();
            };
        }

        cannonBalls[cannonBallIndex].Fire(
            cannon.myTransform.position + posOffset,
            cannon.myTransform.up * 5f,
            onHit
        );
        cannonBallIndex = (cannonBallIndex + 1) % cannonBalls.Count;
        cannon.SetWaitTime(UnityEngine.Random.Range(1.5f, 5f));
    }

    /// <summary>
    /// Each frame handles human taps, then AI shots, then the end check. Each tap becomes a ray
    /// from the HUD camera, tested against every active cannon's collider within 50 units; a hit
    /// fires that cannon only if the ball at the current pool slot is not still in flight,
    /// otherwise the shot is dropped.
    /// </summary>
    void UpdateGamePlay()
    {
        var screenSpaceTaps = MonoSingleton<InputManager>.Instance.TapPositions();
        foreach (var screenSpaceTap in screenSpaceTaps)
        {
            var ray = MonoSingleton<HUDCamera>.Instance.myCamera.ScreenPointToRay(screenSpaceTap);
            foreach (var cannon in cannons)
            {
                if (cannon.IsActive())
                {
                    RaycastHit result = new RaycastHit();
                    if (cannon.myCollider.Raycast(ray, out result, 50f))
                    {
                        if (!cannonBalls[cannonBallIndex].IsActive())
                        {
                            FireCannon(cannon);
                        }
                    }
                }
            }
        }

        // An AI side tests its active cannons in order and fires the first whose random roll beats
        // aiBase - aiScale * opponent treasures. With aiBase 0.95 and aiScale 0.05, an opponent
        // holding 3 treasures lowers the threshold to 0.8, so each active cannon has about a 20%
        // chance per frame. The loop breaks on the first passing cannon even when the pool slot is
        // busy and nothing fires.
        float aiBase = MonoSingleton<GameSettings>.Instance.CannonDuelMiniGameSetting.aiBase;
        float aiScale = MonoSingleton<GameSettings>.Instance.CannonDuelMiniGameSetting.aiScale;
        if (MonoSingleton<GamePlayManager>.Instance.Players[playerA].IsAI)
        {
            // Player A's AI uses only left cannons 0-3.
            for (int i = 0; i < 4; ++i)
            {
                var cannon = cannons[i];
                if (cannon.IsActive() &&
                    (UnityEngine.Random.value > aiBase - aiScale * MonoSingleton<GamePlayManager>.Instance.Players[playerB].TreasureCollected))
                {
                    if (!cannonBalls[cannonBallIndex].IsActive())
                    {
                        FireCannon(cannon);
                    }

                    break;
                }
            }
        }

        if (MonoSingleton<GamePlayManager>.Instance.Players[playerB].IsAI)
        {
            // Player B's AI uses only right cannons 4-7.
            for (int i = 4; i < 8; ++i)
            {
                var cannon = cannons[i];
                if (cannon.IsActive() &&
                    (UnityEngine.Random.value > aiBase - aiScale * MonoSingleton<GamePlayManager>.Instance.Players[playerA].TreasureCollected))
                {
                    if (!cannonBalls[cannonBallIndex].IsActive())
                    {
                        FireCannon(cannon);
                    }

                    break;
                }
            }
        }

        // Once either side is out of health, all cannons get zero wait and every ball is killed,
        // and the state moves to ResultDelay with the end music and voice.
        if (playerHealthA <= 0 || playerHealthB <= 0)
        {
            foreach (var cannon in cannons)
            {
                cannon.SetWaitTime(0f);
            }

            foreach (var cannonBall in cannonBalls)
            {
                cannonBall.Kill();
            }

            state = State.ResultDelay;

            AudioController.Stop("fx_cannon_fuse");
            AudioController.Stop("fx_cannon_fire");
            AudioController.Stop(kGameMusic);
            AudioController.Play("fx_cannon_damage");
            music = AudioController.Play("muz_duel_end");
            vo = AudioController.Play("vo_bb_duel_end");
        }
    }

    /// <summary>
    /// Waits 2 s of game time after the final hit, then hides the health bars and pause button and
    /// shows the win popup, with A as winner when A still has health.
    /// </summary>
    void UpdateResultDelay()
    {
        if (endOfGameWaitTimer < 2f)
        {
            endOfGameWaitTimer += Time.deltaTime;
        }
        else
        {
            MonoSingleton<GUIManager>.Instance.HidePlayerHealth();
            MonoSingleton<PauseButton>.Instance.Hide();
            MonoSingleton<PlayerDuelWin>.Instance.Show(playerA, playerB, playerHealthA > 0, OnFinished);
            state = State.Result;

        }
    }

    void UpdateResult()
    {
        // Waiting for the popup to do its thing. Nothing to do here.
    }

    /// <summary>
    /// Logs the duel to EventTracker only when both players are human, then ends the action; the
    /// Winner entry is A's index when A has health left, otherwise B's.
    /// </summary>
    void UpdateLogEvent()
    {
        var gm = MonoSingleton<GamePlayManager>.Instance;
        var player1 = gm.Players[playerA];
        var player2 = gm.Players[playerB];

        if (!player1.IsAI && !player2.IsAI)
        {
            var log = new Dictionary<string, string>();
            log.Add("GameID", Singleton<StatsManager>.Instance.Get(StatsManager.Field.GamesPlayed).ToString());
            log.Add("Challenger", playerA.ToString());
            log.Add("ChallengerName", MonoSingleton<GameSettings>.Instance.Characters[player1.AvatarID].name);
            log.Add("ChallengerHuman", (!player1.IsAI).ToString());
            log.Add("ChallengerHealth", playerHealthA.ToString());
            log.Add("Defender", playerB.ToString());
            log.Add("DefenderName", MonoSingleton<GameSettings>.Instance.Characters[player2.AvatarID].name);
            log.Add("DefenderHuman", (!player2.IsAI).ToString());
            log.Add("DefenderHealth", playerHealthB.ToString());
            log.Add("Winner", ((playerHealthA > 0) ? playerA : playerB).ToString());

            MonoSingletonAuto<EventTracker>.Instance.LogEvent(GetType().ToString(), log);
        }

        state = State.Done;
    }

    /// <summary>
    /// Start button callback from the tutorial screen. The tutorial-finished stat and achievement
    /// progress are recorded only when sound effects are on and the tutorial voice has already
    /// ended; in every case the voice is stopped and the countdown begins.
    /// </summary>
    void OnStartPressed()
    {
        if (Singleton<Options>.Instance.SFXEnabled)
        {
            // Don't start game until VO finished.
            if (!AudioController.IsPlaying(kVOTutorial))
            {
                Singleton<StatsManager>.Instance.Increment(StatsManager.Field.FinishedCannondTutorial, 1);

                // Counts how many of the seven mini-game tutorials have a nonzero finished stat;
                // with this one and two others done it reports 3/7.
                int kFullCount = 7;
                int finishCount = 0;
                finishCount += (Singleton<StatsManager>.Instance.Get(StatsManager.Field.FinishedBatTutorial) > 0) ? 1 : 0;
                finishCount += (Singleton<StatsManager>.Instance.Get(StatsManager.Field.FinishedKrakenTutorial) > 0) ? 1 : 0;
                finishCount += (Singleton<StatsManager>.Instance.Get(StatsManager.Field.FinishedSpiderTutorial) > 0) ? 1 : 0;
                finishCount += (Singleton<StatsManager>.Instance.Get(StatsManager.Field.FinishedWhaleTutorial) > 0) ? 1 : 0;
                finishCount += (Singleton<StatsManager>.Instance.Get(StatsManager.Field.FinishedCannondTutorial) > 0) ? 1 : 0;
                finishCount += (Singleton<StatsManager>.Instance.Get(StatsManager.Field.FinishedSwordTutorial) > 0) ? 1 : 0;
                finishCount += (Singleton<StatsManager>.Instance.Get(StatsManager.Field.FinishedPirateKingTutorial) > 0) ? 1 : 0;
                DebugLog.Print("Achievement: Scholar of the Seas {0}/{1}", finishCount, kFullCount);
                MonoSingletonAuto<SocialManager>.Instance.ReportAchievement(SocialManager.ID.MiniGameTut, finishCount, kFullCount);
            }
        }

        AudioController.Stop(kVOTutorial);
        state = State.CountDown;
        MonoSingleton<GUIManager>.Instance.ShowCountDown(OnCountDownFinished);
    }

    /// <summary>
    /// Starts play: it swaps the tutorial music for the game theme and gives every cannon its first
    /// wait time.
    /// </summary>
    void OnCountDownFinished()
    {
        state = State.GamePlay;
        AudioController.Stop(kTutorialMusic);
        music = AudioController.Play(kGameMusic);

        // Four random base times of 0.5 to 4 s each pair one left cannon with one right cannon (0
        // with 7, 1 with 5, 2 with 4, 3 with 6), with the left one always 0.2 s sooner; with a
        // base of 1.0, cannon 1 waits 0.8 s and cannon 5 waits 1.0 s.
        float[] baseTimes = new float[4];
        for (int ii = 0; ii < cannons.Count / 2; ++ii)
        {
            baseTimes[ii] = UnityEngine.Random.Range(0.5f, 4f);
        }

        cannons[0].SetWaitTime(baseTimes[0]);
        cannons[7].SetWaitTime(baseTimes[0] + 0.2f);
        cannons[1].SetWaitTime(baseTimes[1] - 0.2f);
        cannons[5].SetWaitTime(baseTimes[1]);
        cannons[2].SetWaitTime(baseTimes[2]);
        cannons[4].SetWaitTime(baseTimes[2] + 0.2f);
        cannons[3].SetWaitTime(baseTimes[3] - 0.2f);
        cannons[6].SetWaitTime(baseTimes[3]);
    }

    /// <summary>
    /// Win popup callback. If the duel raised A from below kMinTreasuresToWin to exactly that
    /// count, the pirate-king actions are queued, the ready screen is shown, and LogEvent starts
    /// only when that dialog closes; otherwise LogEvent starts at once. A hideout action is queued
    /// either way with the losing index first.
    /// </summary>
    void OnFinished()
    {
        MonoSingleton<PauseButton>.Instance.Hide();

        var gm = MonoSingleton<GamePlayManager>.Instance;
        var player1 = gm.Players[playerA];
        var player2 = gm.Players[playerB];
        if (playerATreasureBeforeDuel < GamePlayManager.kMinTreasuresToWin &&
            player1.TreasureCollected == GamePlayManager.kMinTreasuresToWin)
        {
            MonoSingleton<GamePlayManager>.Instance.QueueAction(new PoofCharacterAction(playerA, true));
            MonoSingleton<GamePlayManager>.Instance.QueueAction(new PirateKingReadyAction(playerA, false));
            MonoSingleton<GamePlayManager>.Instance.QueueAction(new PirateKingMiniGame(playerA));

            MonoSingleton<GamePlayManager>.Instance.PirateKingReadyScreen(playerA, false, OnCloseDialog);
        }
        else
        {
            state = State.LogEvent;
        }

        var winner = (playerHealthA > 0) ? MonoSingleton<GamePlayManager>.Instance.Players[playerA] : MonoSingleton<GamePlayManager>.Instance.Players[playerB];

        if (playerHealthA > 0)
        {
            MonoSingleton<GamePlayManager>.Instance.QueueAction(new SendToHideoutAction(playerB, playerA));
        }
        else
        {
            MonoSingleton<GamePlayManager>.Instance.QueueAction(new SendToHideoutAction(playerA, playerB));
        }

        if (music != null)
        {
            music.Stop(3f);
        }

        if (vo != null)
        {
            vo.Stop(1f);
        }

        // Both players' duel counts rise; the winner's win count and streak rise and the loser's
        // cannon streak resets to 0.
        player1.CannonDuels++;
        player2.CannonDuels++;

        if (playerHealthA > 0)
        {
            player1.CannonDuelsWon++;
            player1.CannonWinStreak++;
            player2.CannonWinStreak = 0;
        }
        else
        {
            player2.CannonDuelsWon++;
            player2.CannonWinStreak++;
            player1.CannonWinStreak = 0;
        }

        // Update achievements.
        if (!winner.IsAI)
        {
            // Increment returns the new total, which is reported as progress toward 15 wins.
            int wonCount = Singleton<StatsManager>.Instance.Increment(StatsManager.Field.DuelsWon, 1);
            DebugLog.Print("Achievement: Privateer {0}/{1}", wonCount, 15);
            MonoSingletonAuto<SocialManager>.Instance.ReportAchievement(SocialManager.ID.Duels, wonCount, 15);

            // Fires only when the streak is exactly 3, counting the win just added above.
            if (winner.AvatarID == 0 && winner.CannonWinStreak == 3)
            {
                DebugLog.Print("Achievement: Creakin' Cannons");
                MonoSingletonAuto<SocialManager>.Instance.ReportAchievement(SocialManager.ID.AlexSkill, 1, 1);
            }

            if (winner.AvatarID == 1 && winner.DuelsWinStreak == 3)
            {
                DebugLog.Print("Achievement: Swashbucklin' Sister");
                MonoSingletonAuto<SocialManager>.Instance.ReportAchievement(SocialManager.ID.EmmaSkill, 1, 1);
            }
        }
    }

    /// <summary>
    /// Hit callback for balls from right cannons. Health drops only during GamePlay, so tutorial
    /// shots and hits after the duel ends do nothing, and the health display is refreshed with both
    /// values.
    /// </summary>
    void DamagePlayerA()
    {
        if (state == State.GamePlay)
        {
            playerHealthA--;
            int avatarA = MonoSingleton<GamePlayManager>.Instance.Players[playerA].AvatarID;
            int avatarB = MonoSingleton<GamePlayManager>.Instance.Players[playerB].AvatarID;
            MonoSingleton<GUIManager>.Instance.ShowPlayerHealth(avatarA, playerHealthA, avatarB, playerHealthB, kMaxHealth);
        }
    }

    /// <summary>
    /// Hit callback for balls from left cannons, lowering B's health under the same GamePlay-only
    /// rule.
    /// </summary>
    void DamagePlayerB()
    {
        if (state == State.GamePlay)
        {
            playerHealthB--;
            int avatarA = MonoSingleton<GamePlayManager>.Instance.Players[playerA].AvatarID;
            int avatarB = MonoSingleton<GamePlayManager>.Instance.Players[playerB].AvatarID;
            MonoSingleton<GUIManager>.Instance.ShowPlayerHealth(avatarA, playerHealthA, avatarB, playerHealthB, kMaxHealth);
        }
    }

    /// <summary>
    /// Callback of the pirate-king ready screen; it moves on to logging.
    /// </summary>
    void OnCloseDialog()
    {
        state = State.LogEvent;
    }
}
