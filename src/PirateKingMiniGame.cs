/*
 * Runs a player's fight against the pirate king as a turn action. For an AI player, OnActivate
 * settles the fight at once with a random roll and jumps to Finish. For a human, it builds the
 * stage, gold piles, projectile and a touch area, and OnUpdate then steps a State machine each
 * frame. The GUI callbacks (OnReadyPressed, OnCountDownFinished, OnCloseDialog) and the projectile
 * callbacks (OnHit, OnMiss) move that machine along. GameContext carries the attempt count, the
 * king's speed modifier and each gold pile's health from one fight to the next: OnCompleted writes
 * them and OnActivate reads them.
 */
using System.Collections.Generic;
using UnityEngine;

public class PirateKingMiniGame : TurnAction
{
    #region Types

    /// <summary>
    /// Tuning values, read through GameSettings.PirateKingMiniGameSetting.
    /// </summary>
    [System.Serializable]
    public class Setting
    {
        /// <summary>
        /// Multiplied into the stored speed modifier each time the fight completes, so with 0.9 the
        /// modifier goes 1.0, 0.9, 0.81 over three fights.
        /// </summary>
        public float pirateKingSlowDown = 0.9f;
        public float pirateKingSpeedTweak = 0.7f;
        public float pirateKingDuckTime = 1.0f;
        /// <summary>
        /// Throw speed when the aimed end point lies in front of z = -1. The tutorial's
        /// demonstration throw also uses it.
        /// </summary>
        public float projectileSpeedClose = 2.0f;
        /// <summary>
        /// Throw speed when the aimed end point has z of -1 or more.
        /// </summary>
        public float projectileSpeedFar = 2.8f;
        /// <summary>
        /// Seconds to wait after a miss before the next projectile spawns.
        /// </summary>
        public float projectileSpawnDelay = 0.75f;
        /// <summary>
        /// Chance that an AI player wins. The AI loses when Random.value exceeds this value, so
        /// 0.25 gives about one win in four.
        /// </summary>
        public float aiWinOdds = 0.25f;
    }

    #endregion

    #region Private Fields

    /// <summary>
    /// Flipped on every miss, so the taunt plays on every second miss.
    /// </summary>
    private bool voTaunt;
    /// <summary>
    /// Makes sure the loss taunt is started at most once per fight.
    /// </summary>
    private bool voLosePlayed;
    private PirateKingStage stage;
    private List<GoldPile> goldPiles;
    private PirateKing pirateKing;
    private Projectile projectile;
    /// <summary>
    /// Seconds of play left. It only counts down in GamePlay and is clamped at 0 before it is shown
    /// and logged.
    /// </summary>
    private float gameTimer = 30;
    /// <summary>
    /// Seconds between the end of play and the result screen. The AI loss path cuts it to 0.1.
    /// </summary>
    private float finishTimer = 2;
    private State state;
    /// <summary>
    /// Index into GamePlayManager.Players, given by the constructor.
    /// </summary>
    private int playerID = -1;
    /// <summary>
    /// Square in GUI coordinates (y grows downward) where a touch must lie to count as a throw.
    /// Built once in OnActivate from the projectile dock.
    /// </summary>
    private Rect touchRect;
    private float tutorialTimer;
    /// <summary>
    /// Zero means a projectile may spawn now. A positive value counts down after a miss, and
    /// float.MaxValue parks it after a hit.
    /// </summary>
    private float projectileSpawnTimer;
    /// <summary>
    /// Tutorial demo step: 0 spawns, 1 waits before the swipe hint, 2 waits for the swipe, 3 waits
    /// after the throw.
    /// </summary>
    private int tutorialState;

    private readonly string kVOTutorial = "vo_bb_boss_tutorial";
    private readonly string kTutorialMusic = "muz_cards_charsel";
    private readonly string kGameMusic = "muz_boss_theme";
    private readonly string kEndMusic = "muz_menu_theme";
    /// <summary>
    /// Lifts points on the king's route into throw targets and into the aiming plane.
    /// </summary>
    private readonly Vector3 kProjectileOffset = new Vector3(0, 0.05f, 0.1f);
    /// <summary>
    /// Colour passed to the timer display.
    /// </summary>
    private Color pirateKingColor = new Color(0.376f, 0.219f, 0.074f);

    #endregion

    #region Public Methods

    /// <summary>
    /// Only stores the player index; all scene setup waits for OnActivate.
    /// </summary>
    public PirateKingMiniGame(int playerID)
    {
        this.playerID = playerID;
    }

    /// <summary>
    /// Returns the constructor argument, so the action can be rebuilt with the same player.
    /// </summary>
    public override object[] GetInitParams()
    {
        return new object[]
        {
            playerID
        };
    }

    #endregion

    #region Protected Methods

    protected sealed override void OnActivate()
    {
        // Stop any remaining VOs
        AudioController.Stop("vo_bb_4chests_first");
        AudioController.Stop("vo_bb_4chests_others");
        AudioController.Stop("vo_bb_4chests_repeat");

        // The counter is raised before play starts, so later checks for a value of 1 mean this is
        // the first attempt.
        int pirateKingAttempt = Singleton<GameContext>.Instance.Get("pirateKingAttempt", 0);

        Singleton<GameContext>.Instance.Set("pirateKingAttempt", pirateKingAttempt + 1);
        MonoSingleton<GamePlayManager>.Instance.Players[this.playerID].HasFacedKing = true;

        GameObject pirateKingGO = MonoSingleton<PropManager>.Instance.CreateProp("PirateKing", Vector3.zero, Quaternion.identity);

        this.pirateKing = pirateKingGO.GetComponent<PirateKing>();
        // Kept hidden through the tutorial and countdown; OnCountDownFinished shows it.
        Helper.SetVisible(this.pirateKing.gameObject, false);

        MonoSingleton<PlayerHealth>.Instance.Hide();

        // An AI player gets no stage, piles or projectile; only the king prop exists, and its
        // health fixes the outcome read by IsPlayerWinner.
        if (MonoSingleton<GamePlayManager>.Instance.Players[this.playerID].IsAI)
        {
            float diceRoll = Random.value;

            if (diceRoll > MonoSingleton<GameSettings>.Instance.PirateKingMiniGameSetting.aiWinOdds)
            {
                // A loss reaches its result almost at once, while a win keeps the default 2-second
                // delay.
                this.finishTimer = 0.1f;
                this.pirateKing.Health = 3; // A must to make sure player lose
            }
            else
            {
                this.pirateKing.Health = 0; // A must to make sure player win
            }

            DebugLog.Print("diceRoll = {0};  aiWinOdds = {1}", diceRoll.ToString(), MonoSingleton<GameSettings>.Instance.PirateKingMiniGameSetting.aiWinOdds.ToString());

            // The AI loss simulates the king raiding: two random picks among the stage's piles,
            // each losing 1 health if it still has any. The same pile can be picked twice, and
            // piles that are missing (-1) or empty (0) are left alone.
            for (int i = 0; i < 2; i++)
            {
                // Integer Random.Range excludes its maximum, so the index runs from 0 to count -
                // 1. If the count was never stored, both bounds are 0 and Unity returns index 0.
                int goldPileIndex = Random.Range(0, Singleton<GameContext>.Instance.Get("numGoldPiles", 0));
                int goldPileHealth = Singleton<GameContext>.Instance.Get("goldPileHealth" + goldPileIndex, -1);

                if (goldPileHealth > 0)
                {
                    Singleton<GameContext>.Instance.Set("goldPileHealth" + goldPileIndex, goldPileHealth - 1);
                }
            }

            this.state = State.Finish;
        }
        else
        {
            // Human path: build the stage and everything the throws need.
            GameObject stageGO = MonoSingleton<PropManager>.Instance.CreateProp("PirateKingStage", Vector3.zero, Quaternion.identity);

            this.stage = stageGO.GetComponent<PirateKingStage>();

            MonoSingleton<HUDCamera>.Instance.Dock(this.stage.cameraDock);

            int numGoldPiles = this.stage.goldPiles.Length;

            // This is stored for other code to read, the king raid loop above among it.
            Singleton<GameContext>.Instance.Set("numGoldPiles", numGoldPiles);
            // List positions match stage.goldPiles positions; GeneratePath and OnCompleted rely on
            // this.
            this.goldPiles = new List<GoldPile>(numGoldPiles);

            for (int i = 0; i < numGoldPiles; i++)
            {
                GameObject pileGO = MonoSingleton<PropManager>.Instance.CreateProp("GoldPile" + i, this.stage.goldPiles[i].position, Quaternion.identity);
                GoldPile pile = pileGO.GetComponent<GoldPile>();
                // Gives -1 when no health has been stored yet, for example before the first fight;
                // Initialize receives it unchanged.
                int health = Singleton<GameContext>.Instance.Get("goldPileHealth" + i, -1);

                pile.Initialize(health);
                this.goldPiles.Add(pile);
            }

            GameObject projectileGO = MonoSingleton<PropManager>.Instance.CreateProp("Projectile", Vector3.zero, Quaternion.identity);

            this.projectile = projectileGO.GetComponent<Projectile>();
            this.projectile.Setup(this.stage.ground);

            // The touch area is centred on where the projectile dock appears on screen.
            Vector3 screenPoint = MonoSingleton<HUDCamera>.Instance.myCamera.WorldToScreenPoint(stage.projectileDock.position);
            // WorldToScreenPoint measures y from the bottom, and the rect is in GUI space measured
            // from the top, hence the flip.
            Vector2 touchPos = new Vector2(screenPoint.x, Screen.height - screenPoint.y);
            float left = touchPos.x - Screen.width * 0.1f;
            float top = touchPos.y - Screen.width * 0.1f;

            // Both sides use the screen width, so the area is square. For example, on a
            // 1000-pixel-wide screen with the dock at (500, 300), the rect starts at (400, 200)
            // and is 200 by 200.
            this.touchRect = new Rect(left, top, Screen.width * 0.2f, Screen.width * 0.2f);

            AudioController.Play(this.kTutorialMusic);
            AudioController.Play(this.kVOTutorial);

            // The tutorial demo loops until OnReadyPressed moves to CountDown.
            this.state = State.Tutorial;

            MonoSingleton<MovesLeft>.Instance.Hide();
            MonoSingleton<GUIManager>.Instance.HidePlayerInfo();
            MonoSingleton<GUIManager>.Instance.ShowTutorial("$PirateKingInstruction", OnReadyPressed);
            MonoSingleton<PauseButton>.Instance.ShowWooden();

            MonoSingleton<LightManager>.Instance.EnableLight(LightManager.State.PirateKingMiniGame);

            AudioController.StopMusic();
        }
    }

    /// <summary>
    /// Runs the current state's handler once per frame and reports completion only in Done. Result
    /// waits for OnCloseDialog, and BackToFrontEnd waits for the game-state change.
    /// </summary>
    protected sealed override bool OnUpdate()
    {
        switch (this.state)
        {
            case State.Tutorial:
                UpdateTutorial();
                break;
            case State.CountDown:
                UpdateCountDown();
                break;
            case State.GamePlay:
                UpdateGamePlay();
                break;
            case State.Finish:
                UpdateFinish();
                break;
            case State.Result:
                UpdateResult();
                break;
            case State.LogEvent:
                UpdateLogEvent();
                break;
            case State.BackToFrontEnd:
                break;
        }

        return this.state == State.Done;
    }

    /// <summary>
    /// Undoes what OnActivate set up and slows the king for the next fight.
    /// </summary>
    protected sealed override void OnCompleted()
    {
        float prevSpeedModifier = Singleton<GameContext>.Instance.Get("pirateKingSpeedModifier", 1.0f);

        Singleton<GameContext>.Instance.Set("pirateKingSpeedModifier", prevSpeedModifier * MonoSingleton<GameSettings>.Instance.PirateKingMiniGameSetting.pirateKingSlowDown);

        MonoSingleton<PropManager>.Instance.DestroyProp(this.pirateKing.gameObject);

        // Only the human path created the stage, piles and projectile, so only that path tears
        // them down.
        if (!MonoSingleton<GamePlayManager>.Instance.Players[this.playerID].IsAI)
        {
            MonoSingleton<HUDCamera>.Instance.Dock(null);

            for (int i = 0; i < this.stage.goldPiles.Length; i++)
            {
                // Stores each pile's health for the next OnActivate and for the AI raid loop to
                // read.
                Singleton<GameContext>.Instance.Set("goldPileHealth" + i, this.goldPiles[i].GetHealth());

                MonoSingleton<PropManager>.Instance.DestroyProp(this.goldPiles[i].gameObject);
            }

            MonoSingleton<PropManager>.Instance.DestroyProp(this.stage.gameObject);
            MonoSingleton<PropManager>.Instance.DestroyProp(this.projectile.gameObject);

            MonoSingleton<PauseButton>.Instance.Hide();
            MonoSingleton<BillHealth>.Instance.Hide();
        }

        MonoSingleton<GUIManager>.Instance.ShowPlayerInfo();
        MonoSingleton<GUIManager>.Instance.HideTutorial();
        MonoSingleton<GUIManager>.Instance.HideTimer();
        MonoSingleton<GUIManager>.Instance.HideCountDown();
        MonoSingleton<GUIManager>.Instance.HideFingerSwipe();

        MonoSingleton<LightManager>.Instance.EnableLight(LightManager.State.Default);

        AudioController.Stop(this.kTutorialMusic);
        AudioController.Stop(this.kGameMusic);
        AudioController.Stop(this.kEndMusic);
    }

    #endregion

    #region Private Methods

    /// <summary>
    /// Demonstration loop: spawn, wait 1 second, show the swipe hint, wait for OnSwipe, throw, wait
    /// 2 seconds, repeat.
    /// </summary>
    private void UpdateTutorial()
    {
        // Stopped every tutorial frame so these effect clips stay silent while the demo spawns
        // projectiles.
        AudioController.Stop("fx_projectile_appear");
        AudioController.Stop("fx_pop");

        if (this.tutorialState == 0)
        {
            this.projectile.Spawn(this.stage.projectileDock.position);
            this.tutorialTimer = 1.0f;
            this.tutorialState = 1;
        }
        else if (this.tutorialState == 1)
        {
            this.tutorialTimer -= Time.deltaTime;

            if (this.tutorialTimer <= 0.0f)
            {
                // Goes through viewport space so the dock's position from the HUD camera lands in
                // the screen space of the camera the finger hint is drawn with.
                Vector3 gesturePos = MonoSingleton<HUDCamera>.Instance.myCamera.WorldToViewportPoint(this.stage.projectileDock.position);
                Vector3 screenPos = MonoSingleton<NGUICamera>.Instance.myCamera.ViewportToScreenPoint(gesturePos);
                // The hint drags upward by a fifth of the screen height, for example 144 pixels on
                // a 720-pixel screen.
                Vector3 endPos = screenPos + new Vector3(0.0f, Screen.height * 0.2f, 0.0f);

                MonoSingleton<GUIManager>.Instance.ShowFingerSwipe(screenPos, endPos, OnSwipe);

                // Stays in step 2 until OnSwipe runs.
                this.tutorialState = 2;
            }
        }
        else if (this.tutorialState == 3)
        {
            this.tutorialTimer -= Time.deltaTime;

            if (this.tutorialTimer <= 0.0f)
            {
                // Back to step 0, which spawns a new projectile on the next frame.
                this.tutorialState = 0;
            }
        }
    }

    /// <summary>
    /// Finger-hint callback. It only acts in step 2, so further callbacks cannot throw again.
    /// </summary>
    private void OnSwipe()
    {
        if (this.tutorialState == 2)
        {
            Vector3 endPos = this.stage.lowerPath[0].position + this.kProjectileOffset;
            // X is zeroed so the demo throw lands on the centre line, level with the first point
            // of the lower path.
            endPos.x = 0;

            // No hit or miss callbacks are given, so the demo throw leaves the spawn timer and
            // taunts untouched.
            this.projectile.Throw(MonoSingleton<GameSettings>.Instance.PirateKingMiniGameSetting.projectileSpeedClose, endPos, null, null);
            this.tutorialTimer = 2.0f;
            this.tutorialState = 3;
        }
    }

    /// <summary>
    /// Nothing to do per frame; the countdown's callback, OnCountDownFinished, leaves this state.
    /// </summary>
    private void UpdateCountDown()
    {
    }

    /// <summary>
    /// Per-frame play: timer, king movement, projectile respawn and reading throws from touches.
    /// </summary>
    private void UpdateGamePlay()
    {
        this.gameTimer -= Time.deltaTime;

        // Play ends on timeout or when the king's health reaches 0.
        if (this.gameTimer <= 0 || this.IsGameFinished())
        {
            if (this.gameTimer < 0)
            {
                this.gameTimer = 0;
            }

            this.state = State.Finish;
        }
        else
        {
            // Each time the king finishes a route he gets a new one. A missing projectile is also
            // respawned here, which is the only way back after a hit.
            if (this.pirateKing.AtDestination())
            {
                this.pirateKing.SetPath(GeneratePath());

                if (!this.projectile.IsActive())
                {
                    this.projectile.Spawn(this.stage.projectileDock.position);
                }
            }

            if (!this.projectile.IsActive())
            {
                // After a miss this counts the delay down. At MaxValue after a hit it effectively
                // never runs out.
                if (this.projectileSpawnTimer > 0.0f)
                {
                    this.projectileSpawnTimer -= Time.deltaTime;

                    if (this.projectileSpawnTimer <= 0.0f)
                    {
                        // Clamped so the next frame takes the spawn branch.
                        this.projectileSpawnTimer = 0.0f;
                    }
                }
                else
                {
                    this.projectile.Spawn(this.stage.projectileDock.position);
                }
            }
            else if (!this.projectile.IsThrown())
            {
                // Only touches inside touchRect are read, and a projectile that is already thrown
                // ignores input.
                List<int> touchIDs = MonoSingleton<InputManager>.Instance.GetTouchIDs(this.touchRect);

                foreach (int id in touchIDs)
                {
                    Vector3 firstGestureSample = MonoSingleton<InputManager>.Instance.GetGesture(id).FirstSample;
                    Ray ray = MonoSingleton<HUDCamera>.Instance.myCamera.ScreenPointToRay(firstGestureSample);
                    Vector3 swipe;

                    if (MonoSingleton<InputManager>.Instance.GetSwipe(id, out swipe))
                    {
                        // Only swipes whose direction has an upward part above 0.2 throw; sideways
                        // and downward swipes are ignored.
                        if (Vector3.Normalize(swipe).y > 0.2f)
                        {
                            Vector3 refPos = MonoSingleton<HUDCamera>.Instance.myCamera.WorldToScreenPoint(this.stage.projectileDock.position);
                            // The swipe, added to the dock's screen position, gives the screen
                            // point being aimed at.
                            Vector3 screenPos = refPos + swipe;

                            ray = MonoSingleton<HUDCamera>.Instance.myCamera.ScreenPointToRay(screenPos);

                            Vector3 planeP1 = this.pirateKing.myTransform.position + this.kProjectileOffset - Vector3.right;
                            Vector3 planeP2 = this.pirateKing.myTransform.position + this.kProjectileOffset + Vector3.right;
                            Vector3 planeP3 = this.stage.projectileDock.position;
                            // The plane passes through the dock and a horizontal line at the
                            // king's lifted position, so the aim ray meets the surface the throw
                            // travels along.
                            Plane plane = new Plane(planeP1, planeP2, planeP3);

                            float hitDist;

                            plane.Raycast(ray, out hitDist);

                            // Ray origin
                            Vector3 rayOrigin = this.stage.projectileDock.position;

                            Vector3 rayEnd = ray.GetPoint(hitDist);
                            Plane kingPlane = new Plane(-Vector3.forward, this.pirateKing.myTransform.position);
                            Vector3 projection = Helper.ProjectPointOnPlane(kingPlane, rayOrigin);
                            Vector3 rayDir = Vector3.Normalize(rayEnd - rayOrigin);
                            // Scales the unit direction so the end point reaches the king's depth:
                            // distance to the king plane divided by the direction's forward part.
                            // For example, a distance of 4 and a dot product of 0.8 give t = 5.
                            float t = (projection - rayOrigin).magnitude / Vector3.Dot(rayDir, Vector3.forward);

                            Vector3 endPoint = rayOrigin + rayDir * t;
                            float projectileSpeed;

                            if (endPoint.z < -1.0f)
                            {
                                projectileSpeed = MonoSingleton<GameSettings>.Instance.PirateKingMiniGameSetting.projectileSpeedClose;
                            }
                            else
                            {
                                projectileSpeed = MonoSingleton<GameSettings>.Instance.PirateKingMiniGameSetting.projectileSpeedFar;
                            }

                            // OnHit and OnMiss decide when the next projectile appears.
                            this.projectile.Throw(projectileSpeed, endPoint, this.OnHit, this.OnMiss);

                            AudioController.Play("fx_bossbattle_player_throw");
                            // Clearing the gesture stops the same swipe throwing again; the break
                            // allows one throw per frame.
                            MonoSingleton<InputManager>.Instance.ClearGesture(id);
                            break;
                        }
                    }
                }
            }
        }

        // Runs every frame, including the frame that switches to Finish.
        MonoSingleton<GUIManager>.Instance.ShowTimer(this.gameTimer, this.pirateKingColor);
    }

    /// <summary>
    /// Counts finishTimer down, then settles the result once and moves to Result to wait for the
    /// dialog's OnCloseDialog.
    /// </summary>
    private void UpdateFinish()
    {
        // Called on every Finish frame.
        AudioController.Stop(this.kGameMusic, 1.0f);

        if (this.finishTimer > 0.0f)
        {
            this.finishTimer -= Time.deltaTime;

            if (this.finishTimer <= 0.0f)
            {
                Player player = MonoSingleton<GamePlayManager>.Instance.Players[this.playerID];

                if (IsPlayerWinner())
                {
                    if (!player.IsAI)
                    {
                        DebugLog.Print("Achievement: Ruler of the Seas!");
                        MonoSingletonAuto<SocialManager>.Instance.ReportAchievement(SocialManager.ID.BillDefeat, 1, 1);

                        // Equals 1 only on the first attempt, because OnActivate raises the
                        // counter before play.
                        if (Singleton<GameContext>.Instance.Get("pirateKingAttempt", 0) == 1)   // First attempt
                        {
                            DebugLog.Print("Achievement: Blow the Man Down");
                            MonoSingletonAuto<SocialManager>.Instance.ReportAchievement(SocialManager.ID.BillDefeat1st, 1, 1);
                        }

                        // Falls back to kMaxPlayers when no player count is stored.
                        int numberOfPlayers = Singleton<GameContext>.Instance.Get("numPlayers", GamePlayManager.kMaxPlayers);

                        if (numberOfPlayers == 1)
                        {
                            DebugLog.Print("Achievement: Goin' it Solo");
                            MonoSingletonAuto<SocialManager>.Instance.ReportAchievement(SocialManager.ID.Player1, 1, 1);
                        }

                        else if (numberOfPlayers == 2)
                        {
                            DebugLog.Print("Achievement: Me 'n me Matey");
                            MonoSingletonAuto<SocialManager>.Instance.ReportAchievement(SocialManager.ID.Player2, 1, 1);
                        }

                        else if (numberOfPlayers == 3)
                        {
                            DebugLog.Print("Achievement: Three's a Crew");
                            MonoSingletonAuto<SocialManager>.Instance.ReportAchievement(SocialManager.ID.Player3, 1, 1);
                        }

                        else if (numberOfPlayers == 4)
                        {
                            DebugLog.Print("Achievement: Pirate Party!");
                            MonoSingletonAuto<SocialManager>.Instance.ReportAchievement(SocialManager.ID.Player4, 1, 1);
                        }

                        // Shipmate Win achievements
                        if (player.AvatarID == 0)
                        {
                            DebugLog.Print("Achievement: First Mate Alex");
                            MonoSingletonAuto<SocialManager>.Instance.ReportAchievement(SocialManager.ID.AlexWin, 1, 1);
                        }

                        else if (player.AvatarID == 1)
                        {
                            DebugLog.Print("Achievement: Sailing Master Emma");
                            MonoSingletonAuto<SocialManager>.Instance.ReportAchievement(SocialManager.ID.EmmaWin, 1, 1);
                        }

                        else if (player.AvatarID == 2)
                        {
                            DebugLog.Print("Achievement: Swabbie Finn");
                            MonoSingletonAuto<SocialManager>.Instance.ReportAchievement(SocialManager.ID.FinnWin, 1, 1);

                            if (!player.HasTouchedLand)
                            {
                                DebugLog.Print("Achievement: Sail the Seven Seas");
                                MonoSingletonAuto<SocialManager>.Instance.ReportAchievement(SocialManager.ID.FinnSkill, 1, 1);
                            }
                        }

                        else if (player.AvatarID == 3)
                        {
                            DebugLog.Print("Achievement: Boatswain Rusty");
                            MonoSingletonAuto<SocialManager>.Instance.ReportAchievement(SocialManager.ID.RustyWin, 1, 1);
                        }

                        else if (player.AvatarID == 4)
                        {
                            DebugLog.Print("Achievement: Quartermaster Skully");
                            MonoSingletonAuto<SocialManager>.Instance.ReportAchievement(SocialManager.ID.SkullyWin, 1, 1);
                        }

                        // Mini-game explicit win achievements
                        if (player.DuelsWon <= 0)
                        {
                            DebugLog.Print("Achievement: Monster Hunter!");
                            MonoSingletonAuto<SocialManager>.Instance.ReportAchievement(SocialManager.ID.WinGameMonster, 1, 1);
                        }

                        else if (player.MiniGamesWon <= 0)
                        {
                            DebugLog.Print("Achievement: Swashbucklin' Scoundrel");
                            MonoSingletonAuto<SocialManager>.Instance.ReportAchievement(SocialManager.ID.WinGameDuel, 1, 1);
                        }
                    }

                    // Runs on any win, AI or human.
                    Singleton<SaveLoadManager>.Instance.DeleteSaveFile(1);

                    AudioController.Play("muz_mg_win");
                    AudioController.Play("muz_endgame");
                    AudioController.Play("vo_bb_win_endgame");
                    MonoSingleton<GameWin>.Instance.Show(OnCloseDialog);
                }
                else
                {
                    if (!this.voLosePlayed)
                    {
                        if (!AudioController.IsPlaying("vo_boss_taunt"))
                        {
                            AudioController.Play("vo_boss_taunt");
                        }

                        this.voLosePlayed = true;
                    }

                    AudioController.Play("muz_mg_lose");
                    AudioController.Play("vo_bb_boss_lose");

                    if (player.IsAI)
                    {
                        // AI players get a notification, and human players get the try-again
                        // screen; both call OnCloseDialog.
                        MonoSingleton<AINotification>.Instance.Show(player.AvatarID, "$BaracleBillBeatsAI0", "$BaracleBillBeatsAI1", OnCloseDialog);
                    }
                    else
                    {
                        MonoSingleton<TryAgainScreen>.Instance.Show(OnCloseDialog);
                    }

                    AudioController.PlayMusicPlaylist();

                    if (Singleton<GameContext>.Instance.Get("pirateKingAttempt", 0) == 1)   // First attempt
                    {
                        // Queued actions run after this one: a catch-up line on a first loss, then
                        // the player's character is removed.
                        MonoSingleton<GamePlayManager>.Instance.QueueAction(new AudioAction("vo_bb_tutorial_catchup"));
                    }

                    MonoSingleton<GamePlayManager>.Instance.QueueAction(new PoofCharacterAction(this.playerID, false));

                    // Two new treasures are added only while fewer than 9 exist.
                    if (MonoSingleton<GamePlayManager>.Instance.Treasures.Count < 9)
                    {
                        MonoSingleton<GamePlayManager>.Instance.QueueAction(new NewTreasureAction(true));
                        MonoSingleton<GamePlayManager>.Instance.QueueAction(new NewTreasureAction(false));
                    }
                }

                // The result branch runs once, because Result does nothing per frame.
                this.state = State.Result;
            }
        }
    }

    private void UpdateResult()
    {
    }

    /// <summary>
    /// Runs for one frame: logs the fight, then either ends the action or leaves for the front end.
    /// </summary>
    private void UpdateLogEvent()
    {
        // One dictionary is reused; each event clears it first.
        Dictionary<string, string> eventData = new Dictionary<string, string>();
        Player player = MonoSingleton<GamePlayManager>.Instance.Players[this.playerID];

        if (!player.IsAI)
        {
            int pirateKingAttempt = Singleton<GameContext>.Instance.Get("pirateKingAttempt", 0);

            eventData.Clear();
            eventData.Add("GameID", Singleton<StatsManager>.Instance.Get(StatsManager.Field.GamesPlayed).ToString());
            eventData.Add("PirateKingAttempt", pirateKingAttempt.ToString());
            eventData.Add("BillHealth", this.pirateKing.Health.ToString());
            eventData.Add("Win", IsPlayerWinner().ToString());
            eventData.Add("GameTimer", gameTimer.ToString());

            for (int i = 0; i < this.stage.goldPiles.Length; i++)
            {
                eventData.Add("GoldPileHealth" + i, this.goldPiles[i].GetHealth().ToString());
            }

            MonoSingletonAuto<EventTracker>.Instance.LogEvent(this.GetType().ToString(), eventData);
        }

        // The end-of-game event is logged for any winner, AI included.
        if (IsPlayerWinner())
        {
            eventData.Clear();
            eventData.Add("GameID", Singleton<StatsManager>.Instance.Get(StatsManager.Field.GamesPlayed).ToString());
            eventData.Add("NumPlayers", Singleton<GameContext>.Instance.Get("numPlayers", GamePlayManager.kMaxPlayers).ToString());
            eventData.Add("Winner", this.playerID.ToString());
            eventData.Add("TotalGameTime", Time.time.ToString());

            // Covers every one of the kMaxPlayers slots, whatever the stored player count.
            for (int i = 0; i < GamePlayManager.kMaxPlayers; i++)
            {
                string s = i.ToString();
                Player p = MonoSingleton<GamePlayManager>.Instance.Players[i];
                eventData.Add("Player" + s, MonoSingleton<GameSettings>.Instance.Characters[p.AvatarID].name);
                eventData.Add("Human" + s, (!p.IsAI).ToString());
                eventData.Add("TreasureCollected" + s, p.TreasureCollected.ToString());
                eventData.Add("CardsDrawn" + s, p.CardsDrawn.ToString());
                eventData.Add("TeleportsUsed" + s, p.TeleportsUsed.ToString());
                eventData.Add("CannonDuels" + s, p.CannonDuels.ToString());
                eventData.Add("CannonDuelsWon" + s, p.CannonDuelsWon.ToString());
                eventData.Add("SwordDuels" + s, p.SwordDuels.ToString());
                eventData.Add("SwordDuelsWon" + s, p.SwordDuelsWon.ToString());
            }

            MonoSingletonAuto<EventTracker>.Instance.LogEvent("EndGame", eventData);

            // A win saves slot 0 and parks in BackToFrontEnd, where OnUpdate never reports done;
            // the game-state change takes over from there.
            Singleton<SaveLoadManager>.Instance.Save(0);
            this.state = State.BackToFrontEnd;
            MonoSingletonAuto<GameStateManager>.Instance.ChangeState(GameStateManager.State.FrontEnd);
        }
        else
        {
            // A loss ends the action so play continues with the queued actions.
            this.state = State.Done;
        }
    }

    /// <summary>
    /// Picks the upper or lower path at random. The ends of each path are always kept, and an inner
    /// point is kept only while its gold pile has health: upper points 1 to 3 match piles 2 to 4,
    /// and lower points 1 and 2 match piles 0 and 1. This needs at least 5 upper points, 4 lower
    /// points and 5 piles.
    /// </summary>
    private List<Vector3> GeneratePath()
    {
        List<Vector3> waypoints = new List<Vector3>();

        if (Random.value > 0.5f)
        {
            int k = 0;

            waypoints.Add(this.stage.upperPath[k++].position);

            for (int j = 2; j <= 4; j++)
            {
                if (this.goldPiles[j].GetHealth() > 0)
                {
                    waypoints.Add(this.stage.upperPath[k].position);
                }

                k++;
            }

            waypoints.Add(this.stage.upperPath[k].position);
        }
        else
        {
            int k = 0;

            waypoints.Add(this.stage.lowerPath[k++].position);

            for (int j = 0; j <= 1; j++)
            {
                if (this.goldPiles[j].GetHealth() > 0)
                {
                    waypoints.Add(this.stage.lowerPath[k].position);
                }

                k++;
            }

            waypoints.Add(this.stage.lowerPath[k].position);
        }

        List<Vector3> route = new List<Vector3>();

        // Two waypoints means every pile on that side is empty, so the king walks from one end to
        // the other in a random direction.
        if (waypoints.Count == 2)
        {
            if (Random.value > 0.5f)
            {
                route.Add(waypoints[0]);
                route.Add(waypoints[1]);
            }
            else
            {
                route.Add(waypoints[1]);
                route.Add(waypoints[0]);
            }
        }
        else
        {
            // Integer Random.Range excludes its maximum, so the stop count and each drawn index
            // both lie between 1 and count - 2. Repeated draws are dropped; for example, with 5
            // waypoints, draws of 2 and 2 give the route start, 2, end.
            int numStops = Random.Range(1, waypoints.Count - 1);
            // Start and end are drawn separately and may be the same end, so the king can return
            // to where he began.
            int start = Random.value > 0.5f ? 0 : waypoints.Count - 1;
            int end = Random.value > 0.5f ? 0 : waypoints.Count - 1;
            List<int> indices = new List<int>();

            indices.Add(start);

            for (int i = 0; i < numStops; i++)
            {
                int index = Random.Range(1, waypoints.Count - 1);

                if (!indices.Contains(index))
                {
                    indices.Add(index);
                }
            }

            indices.Add(end);

            foreach (int i in indices)
            {
                route.Add(waypoints[i]);
            }
        }

        return route;
    }

    /// <summary>
    /// Stops the timed respawn; the next projectile only appears when the king reaches his
    /// destination.
    /// </summary>
    private void OnHit()
    {
        this.projectileSpawnTimer = float.MaxValue;
    }

    private void OnMiss()
    {
        // A miss brings the next projectile after the configured delay.
        this.projectileSpawnTimer = MonoSingleton<GameSettings>.Instance.PirateKingMiniGameSetting.projectileSpawnDelay;

        if (this.voTaunt)
        {
            AudioController.Play("vo_boss_taunt");

            this.voTaunt = false;
        }
        else
        {
            this.voTaunt = true;
        }
    }

    /// <summary>
    /// Ready-button callback: ends the tutorial, starts the countdown, and counts the tutorial only
    /// if the player heard it through.
    /// </summary>
    private void OnReadyPressed()
    {
        // The tutorial counts only with sound effects on and the tutorial voice-over already
        // finished.
        if ((Singleton<Options>.Instance.SFXEnabled) && !AudioController.IsPlaying(this.kVOTutorial))
        {
            Singleton<StatsManager>.Instance.Increment(StatsManager.Field.FinishedPirateKingTutorial, 1);

            int score = 0;

            // Score is how many of the seven tutorials have been finished at least once. It is at
            // least 1, because this one was just counted.
            score += Singleton<StatsManager>.Instance.Get(StatsManager.Field.FinishedBatTutorial) > 0 ? 1 : 0;
            score += Singleton<StatsManager>.Instance.Get(StatsManager.Field.FinishedKrakenTutorial) > 0 ? 1 : 0;
            score += Singleton<StatsManager>.Instance.Get(StatsManager.Field.FinishedSpiderTutorial) > 0 ? 1 : 0;
            score += Singleton<StatsManager>.Instance.Get(StatsManager.Field.FinishedWhaleTutorial) > 0 ? 1 : 0;
            score += Singleton<StatsManager>.Instance.Get(StatsManager.Field.FinishedCannondTutorial) > 0 ? 1 : 0;
            score += Singleton<StatsManager>.Instance.Get(StatsManager.Field.FinishedSwordTutorial) > 0 ? 1 : 0;
            score += Singleton<StatsManager>.Instance.Get(StatsManager.Field.FinishedPirateKingTutorial) > 0 ? 1 : 0;

            DebugLog.Print("Achievement: Scholar of the Seas {0}/{1}", score, 7);
            MonoSingletonAuto<SocialManager>.Instance.ReportAchievement(SocialManager.ID.MiniGameTut, score, 7);
        }

        AudioController.Stop(this.kVOTutorial);

        this.state = State.CountDown;
        MonoSingleton<GUIManager>.Instance.HideFingerSwipe();
        MonoSingleton<GUIManager>.Instance.ShowCountDown(OnCountDownFinished);
        MonoSingleton<BillHealth>.Instance.Show(this.pirateKing.Health);
        // Spawned now so a projectile is waiting when play begins.
        this.projectile.Spawn(this.stage.projectileDock.position);
    }

    /// <summary>
    /// Countdown callback: starts play and shows the king at the first point of the lower path.
    /// </summary>
    private void OnCountDownFinished()
    {
        this.state = State.GamePlay;

        AudioController.Play(this.kGameMusic);
        AudioController.Stop(this.kTutorialMusic);

        Helper.SetVisible(this.pirateKing.gameObject, true);
        // The king starts at the first point of the lower path; UpdateGamePlay gives him a route
        // whenever he is at his destination.
        this.pirateKing.myTransform.position = this.stage.lowerPath[0].position;
    }

    /// <summary>
    /// Called by every result dialog and notification to move on to logging.
    /// </summary>
    private void OnCloseDialog()
    {
        this.state = State.LogEvent;
    }

    private bool IsGameFinished()
    {
        return this.pirateKing.Health <= 0;
    }

    private bool IsPlayerWinner()
    {
        // For AI players the health set in OnActivate decides this: 3 loses and 0 wins.
        return this.pirateKing.Health <= 0;
    }

    #endregion

    #region Protected/Private Enums

    /// <summary>
    /// Done is the only state in which OnUpdate reports the action finished.
    /// </summary>
    private enum State
    {
        Tutorial,
        CountDown,
        GamePlay,
        Finish,
        Result,
        LogEvent,
        BackToFrontEnd,
        Done
    }

    #endregion
}
