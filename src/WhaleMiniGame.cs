/*
 * Implements the TreasureMiniGame hooks for a dodging game: the ship follows a helm object that
 * the player drags along the lane axis, while pooled barrels and rafts spawn at timed intervals
 * and move toward negative x. Each obstacle hit costs one of three health points, a whale bite
 * sets health to zero, and the game is won if health is still above zero when the 15-second timer
 * runs out. Initialize builds the scene and pools, OnTutorial loops a swipe demo until Ready is
 * pressed, OnStart arms the whale, OnGamePlay spawns and steers, and CleanUp destroys what
 * Initialize made. AI players get only a random roll in InitializeAI.
 */
using UnityEngine;
using System.Collections.Generic;
using System;
using System.Linq;

/// <summary>
/// Whaling minigame
/// </summary>
public class WhaleMiniGame : TreasureMiniGame
{
    private static readonly string kTutorialMusic = "muz_cards_charsel";
    private static readonly string kGameMusic = "muz_sea_theme";
    /// <summary>
    /// Full health; obstacle hits lower health by one and the GUI shows it out of this maximum.
    /// </summary>
    private static readonly int kMaxHealth = 3;
    /// <summary>
    /// Pool sizes; every prop is made in Initialize and reused, so at most 20 barrels and 5 rafts
    /// are in use at once.
    /// </summary>
    private static readonly int kMaxObstacles = 20;
    private static readonly int kMaxRafts = 5;

    /// <summary>
    /// Per-difficulty tuning, picked by the constructor from GameSettings.WhaleMiniGameSettings.
    /// </summary>
    [Serializable]
    public class Setting
    {
        /// <summary>
        /// Passed to the whale in OnStart.
        /// </summary>
        public float whaleReactionTime;
        /// <summary>
        /// Bounds given to Random.Range for the seconds between spawn attempts.
        /// </summary>
        public float obstacleSpawnTimerMin;
        public float obstacleSpawnTimerMax;
        /// <summary>
        /// Obstacle speed along negative x.
        /// </summary>
        public float obstacleSpeed;
        /// <summary>
        /// Roughly the chance that a spawn targets the ship's current lane; otherwise one of the
        /// five lanes is picked at random, which may still be the ship's.
        /// </summary>
        public float playerLaneChance;
        /// <summary>
        /// Chance that a spawn asks for a raft instead of a barrel.
        /// </summary>
        public float raftProbability;
    }
    private Setting gameSetting;

    /// <summary>
    /// The whale bite effect.
    /// </summary>
    private GameObject whaleBiteEffect;

    /// <summary>
    /// Barrel and raft pools, each filled by Initialize and walked round-robin by obstacleIndex and
    /// raftIndex.
    /// </summary>
    private List<Obstacle> obstacles = new List<Obstacle>();
    private List<Obstacle> rafts = new List<Obstacle>();

    // Tutorial vars
    private Vector3 fingerStart;
    /// <summary>
    /// Ends of the current demo swipe in world space; the helm is also slid between them.
    /// </summary>
    private Vector3 fingerEnd;
    /// <summary>
    /// Counts down one second per tutorial step.
    /// </summary>
    private float tutorialTimer;
    private readonly string kVOTutorial = "vo_bb_treasure_whaling_tutorial";

    private WhaleStage stage;
    private Whale whale;
    private Ship ship;
    private Transform helm;
    /// <summary>
    /// Starts at 0, so the first spawn attempt happens on the first play frame.
    /// </summary>
    private float spawnTimer;
    private Camera gameCamera;

    /// <summary>
    /// Overwritten by InitializeAI for AI players, who therefore win with 3 or lose with 0.
    /// </summary>
    private int health = kMaxHealth;
    /// <summary>
    /// Tutorial demo step, 0 to 5, wrapping back to 0.
    /// </summary>
    private int tutorialState = 0;
    private int obstacleIndex = 0;
    private int raftIndex = 0;
    /// <summary>
    /// True while a drag that began right of the left fifth of the screen is held.
    /// </summary>
    private bool steer = false;
    /// <summary>
    /// Set only by OnWhaleBite; decides the logged cause of death.
    /// </summary>
    private bool whaleBite = false;

    public WhaleMiniGame(int playerID, int treasureID, int difficulty)
        : base(playerID, treasureID, difficulty, "$WhaleInstruction", 15.0f)
    {
        // Difficulty above the last settings entry uses the last one; e.g. difficulty 4 with three
        // entries reads index 2.
        int index = Mathf.Min(difficulty, MonoSingleton<GameSettings>.Instance.WhaleMiniGameSettings.Length - 1);
        gameSetting = MonoSingleton<GameSettings>.Instance.WhaleMiniGameSettings[index];
    }

    /// <summary>
    /// Returns the three constructor arguments in constructor order.
    /// </summary>
    public override object[] GetInitParams()
    {
        return new object[] {
            playerID,
            treasureID,
            difficulty
        };
    }

    protected sealed override void Initialize()
    {
        GameObject stageProp = MonoSingleton<PropManager>.Instance.CreateProp("WhaleStage", Vector3.zero, Quaternion.identity);
        stage = stageProp.GetComponent<WhaleStage>();

        // A camera on the stage prefab replaces the HUD camera; otherwise the HUD camera is docked
        // to the stage. CleanUp reverses whichever branch is taken, and gameCamera is the one used
        // for screen and ray math.
        if (stage.cameraDock.camera != null)
        {
            stage.cameraDock.camera.enabled = true;
            MonoSingleton<HUDCamera>.Instance.myCamera.enabled = false;

            gameCamera = stage.cameraDock.camera;
        }
        else
        {
            MonoSingleton<HUDCamera>.Instance.Dock(stage.cameraDock);

            gameCamera = MonoSingleton<HUDCamera>.Instance.myCamera;
        }

        // Pools are created once, at the origin; spawning later places and moves them.
        for (int i = 0; i < kMaxObstacles; ++i)
        {
            GameObject newProp = MonoSingleton<PropManager>.Instance.CreateProp("Obstacle",
                                                                                Vector3.zero,
                                                                                Quaternion.identity);

            obstacles.Add(newProp.GetComponent<Obstacle>());
        }
        for (int i = 0; i < kMaxRafts; ++i)
        {
            GameObject newProp = MonoSingleton<PropManager>.Instance.CreateProp("Obstacle_Raft",
                                                                                Vector3.zero,
                                                                                Quaternion.identity);

            newProp.GetComponent<Obstacle>().barrel = false;
            rafts.Add(newProp.GetComponent<Obstacle>());
        }
   
        GameObject whaleProp = MonoSingleton<PropManager>.Instance.CreateProp("Whale",
                                      stage.whaleSpawnPoint.position,
                                      stage.whaleSpawnPoint.rotation);

        whale = whaleProp.GetComponent<Whale>();

        // Spawn helm 
        GameObject helmProp = MonoSingleton<PropManager>.Instance.CreateProp("Helm", 
                                    stage.shipSpawnPoint.position, 
                                    Quaternion.identity);

        helm = helmProp.transform;

        // Spawn ship
        Player player = MonoSingleton<GamePlayManager>.Instance.Players[playerID];
        GameObject shipAvatar = MonoSingleton<GameSettings>.Instance.Characters[player.AvatarID].seaAvatar;
        GameObject shipProp = (GameObject)GameObject.Instantiate(shipAvatar,
                                                                 stage.shipSpawnPoint.position,
                                                                 stage.shipSpawnPoint.rotation);
        // The Ship component is added to the avatar instance, and Steer aims it at the helm, which
        // starts on the ship's spawn point.
        ship = shipProp.AddComponent<Ship>();
        ship.Steer(helm.position);

        AudioController.Play(kTutorialMusic);

        AudioController.Play(kVOTutorial);
        MonoSingleton<PauseButton>.Instance.Show();
        MonoSingleton<LightManager>.Instance.EnableLight(LightManager.State.WhaleMiniGame);
    }

    protected sealed override void InitializeAI()
    {
        float winOddsBase = MonoSingleton<GameSettings>.Instance.AITreasureSettings.winOddsBase;
        float winOddsScale = MonoSingleton<GameSettings>.Instance.AITreasureSettings.winOddsScale;
        int winningPlayerTreasure = 0;

        // No leading player (-1) counts as zero treasures.
        int winningPlayer = MonoSingleton<GamePlayManager>.Instance.GetWinningPlayerID();
        if (winningPlayer != -1)
        {
            winningPlayerTreasure = MonoSingleton<GamePlayManager>.Instance.Players[winningPlayer].TreasureCollected;
        }

        // AI odds grow with the leader's treasure count: base 0.3, scale 0.1 and a leader holding
        // 2 give 0.5; a roll of 0.7 then sets health 0, a loss, while 0.4 keeps full health.
        float aiWinOdds = winOddsBase + winOddsScale * winningPlayerTreasure;

        float diceRoll = UnityEngine.Random.value;
        health = (diceRoll > aiWinOdds ? 0 : kMaxHealth);

        DebugLog.Print("diceRoll = {0};  aiWinOdds = {1}", diceRoll.ToString(), aiWinOdds.ToString());
    }

    protected sealed override void OnTutorial()
    {
        // Two-swipe demo: steps 0 and 3 show a finger swipe from the helm to 2 units behind or
        // ahead of the ship's spawn point on z, steps 1 and 4 slide the helm along it over one
        // second, steps 2 and 5 hold one second, and step 5 restarts at 0, so the demo repeats
        // until Ready is pressed.
        if (tutorialState == 0)
        {
            fingerStart = helm.position;
            fingerEnd = stage.shipSpawnPoint.position + new Vector3(0, 0, -2);

            Vector3 fingerScreenStart = gameCamera.WorldToScreenPoint(fingerStart);
            Vector3 fingerScreenEnd = gameCamera.WorldToScreenPoint(fingerEnd);

            MonoSingleton<GUIManager>.Instance.ShowFingerSwipe(fingerScreenStart, fingerScreenEnd, null);

            tutorialTimer = 1.0f;
            tutorialState = 1;
        }
        else if (tutorialState == 1)
        {
            tutorialTimer -= Time.deltaTime;

            if (tutorialTimer <= 0)
            {
                // Snaps to the end, since the last Lerp frame stops short of it, then steers the
                // ship there.
                helm.position = fingerEnd;
                ship.Steer(helm.position);

                tutorialTimer = 1.0f;
                tutorialState = 2;
            }
            else
            {
                // tutorialTimer runs from 1 to 0, so 1 - tutorialTimer goes from 0 to 1; with 0.25
                // s left the helm is three quarters of the way.
                helm.position = Vector3.Lerp(fingerStart, fingerEnd, 1.0f - tutorialTimer);
            }
        }
        else if (tutorialState == 2)
        {
            tutorialTimer -= Time.deltaTime;

            if (tutorialTimer <= 0)
            {
                tutorialState = 3;
            }
        }
        else if (tutorialState == 3)
        {
            fingerStart = helm.position;
            fingerEnd = stage.shipSpawnPoint.position + new Vector3(0, 0, 2);

            Vector3 fingerScreenStart = gameCamera.WorldToScreenPoint(fingerStart);
            Vector3 fingerScreenEnd = gameCamera.WorldToScreenPoint(fingerEnd);

            MonoSingleton<GUIManager>.Instance.ShowFingerSwipe(fingerScreenStart, fingerScreenEnd, null);

            tutorialTimer = 1.0f;
            tutorialState = 4; 
        }
        else if (tutorialState == 4)
        {
            tutorialTimer -= Time.deltaTime;

            if (tutorialTimer <= 0)
            {
                helm.position = fingerEnd;
                ship.Steer(helm.position);

                tutorialTimer = 1.0f;
                tutorialState = 5; 
            }
            else
            {
                helm.position = Vector3.Lerp(fingerStart, fingerEnd, 1.0f - tutorialTimer);
            }
        }
        else if (tutorialState == 5)
        {
            tutorialTimer -= Time.deltaTime;
            if(tutorialTimer <= 0)
            {
                tutorialState = 0;
            }
        }
    }

    protected sealed override void OnTutorialEnd()
    {
        // The tutorial counts as finished only with sound effects on and its voice-over no longer
        // playing when Ready is pressed.
        if (Singleton<Options>.Instance.SFXEnabled)
        {
            if(!AudioController.IsPlaying(kVOTutorial))
            {
                Singleton<StatsManager>.Instance.Increment(StatsManager.Field.FinishedWhaleTutorial, 1);
            
                // Counts how many of the seven minigame tutorials have a nonzero stat; e.g. three
                // finished reports 3 of 7 for the achievement.
                int achievementValue = 0;
                achievementValue += Singleton<StatsManager>.Instance.Get(StatsManager.Field.FinishedBatTutorial) > 0 ? 1 : 0;
                achievementValue += Singleton<StatsManager>.Instance.Get(StatsManager.Field.FinishedKrakenTutorial) > 0 ? 1 : 0;
                achievementValue += Singleton<StatsManager>.Instance.Get(StatsManager.Field.FinishedSpiderTutorial) > 0 ? 1 : 0;
                achievementValue += Singleton<StatsManager>.Instance.Get(StatsManager.Field.FinishedWhaleTutorial) > 0 ? 1 : 0;
                achievementValue += Singleton<StatsManager>.Instance.Get(StatsManager.Field.FinishedCannondTutorial) > 0 ? 1 : 0;
                achievementValue += Singleton<StatsManager>.Instance.Get(StatsManager.Field.FinishedSwordTutorial) > 0 ? 1 : 0;
                achievementValue += Singleton<StatsManager>.Instance.Get(StatsManager.Field.FinishedPirateKingTutorial) > 0 ? 1 : 0;
                
                const int maxMGTutorial = 7;
         
                DebugLog.Print("Achievement: Scholar of the Seas {0}/{1}",
                                 achievementValue,
                                 maxMGTutorial);

                MonoSingletonAuto<SocialManager>.Instance.ReportAchievement(SocialManager.ID.MiniGameTut,
                                                                            achievementValue,
                                                                            maxMGTutorial);
            }
        }

        // Set helm back to ship
        helm.position = stage.shipSpawnPoint.position;
        // Play starts with the ship aimed at its spawn point, wherever the demo left the helm.
        ship.Steer(helm.position);

        MonoSingleton<GUIManager>.Instance.HideFingerSwipe();

        AudioController.Stop(kVOTutorial);

        // Health appears only now, after the tutorial.
        MonoSingleton<GUIManager>.Instance.ShowPlayerHealth(
                                                            MonoSingleton<GamePlayManager>.Instance.Players[playerID].AvatarID,
                                                            health, kMaxHealth);
    }

    protected override void OnStart()
    {
        // The whale gets the ship's transform, its reaction time from the settings and OnWhaleBite
        // as its callback.
        whale.Setup(ship.myTransform, gameSetting.whaleReactionTime, OnWhaleBite);

        AudioController.Stop(kTutorialMusic);
        AudioController.Play(kGameMusic);

        AudioController.Play("fx_ships_wake");
    }

    protected override void OnGamePlay()
    {
        spawnTimer -= Time.deltaTime;
        if(spawnTimer <= 0.0f)
        {
            spawnTimer = UnityEngine.Random.Range(gameSetting.obstacleSpawnTimerMin, gameSetting.obstacleSpawnTimerMax);

            // A spawn needs a free slot at the current index of either pool; if both are busy
            // nothing spawns until the next timer expiry.
            if (!obstacles[obstacleIndex].IsActive() || !rafts[raftIndex].IsActive())
            {
                Vector3 position1 = stage.obstacleSpawnPoints[0].position;
                Vector3 position2 = stage.obstacleSpawnPoints[1].position;

                // Lane 0 to 4 from the ship's z between the two spawn points: points at z -4 and 4
                // with the ship at z 1 give 5/8 * 5 = 3.125, lane 3, and t 0.75 places the
                // obstacle at z 2. A ship exactly on the second point gives lane 5 and t 1.25,
                // which Vector3.Lerp clamps to that point.
                int playerLane = Mathf.FloorToInt((ship.myTransform.position.z - position1.z) / (position2.z - position1.z) * 5);
                int lane = UnityEngine.Random.value > gameSetting.playerLaneChance ? UnityEngine.Random.Range(0, 5) : playerLane;
                float t = 0.25f * lane;

                Vector3 position = Vector3.Lerp(position1, position2, t);
                Vector3 velocity = -Vector3.right * gameSetting.obstacleSpeed;


                bool isRaft = UnityEngine.Random.value < gameSetting.raftProbability;
                // A raft that was rolled but is still in use falls back to a barrel, and a barrel
                // still in use gives way to a raft.
                if ((isRaft || obstacles[obstacleIndex].IsActive()) && !rafts[raftIndex].IsActive())
                {
                    rafts[raftIndex].Spawn(position, velocity, OnObstacleHitPlayer);
                    // Only the index of the pool that was used advances, wrapping at the pool
                    // size.
                    raftIndex = (raftIndex + 1) % rafts.Count;
                }
                else
                {
                    obstacles[obstacleIndex].Spawn(position, velocity, OnObstacleHitPlayer);
                    obstacleIndex = (obstacleIndex + 1) % obstacles.Count;
                }  
            }
        }

        if (!steer)
        {
            if (MonoSingleton<InputManager>.Instance.TouchBegan())
            {
                Vector3 fingerPos = MonoSingleton<InputManager>.Instance.TouchPosition();

                // Ignore touches on the left side of screen
                if (fingerPos.x > Screen.width * 0.2f)
                {
                    steer = true;
                }
            }
        }
        else if (MonoSingleton<InputManager>.Instance.TouchReleased())
        {
            steer = false;
        }
        else
        {
            // While the drag is held, the finger is projected onto the y = 0 plane; the hit point
            // sets the helm, with z clamped between the two spawn points and x kept at or above
            // -0.8, and the ship steers toward it.
            Vector3 fingerPosition = MonoSingleton<InputManager>.Instance.TouchPosition();

            Ray ray = gameCamera.ScreenPointToRay(fingerPosition);

            float rayLength = 0.0f;
            Plane groundPlane = new Plane(Vector3.up, 0);
            if (groundPlane.Raycast(ray, out rayLength))
            {
                Vector3 rayTarget = ray.GetPoint(rayLength);

                float zPos = Mathf.Clamp(rayTarget.z, stage.obstacleSpawnPoints[0].position.z, stage.obstacleSpawnPoints[1].position.z);
                float xPos = Mathf.Max(rayTarget.x, -0.8f);

                helm.position = new Vector3(xPos, rayTarget.y, zPos);
                ship.Steer(helm.position);
            }

            // Started only when not already playing, so a held drag does not restart the sound
            // every frame.
            if (!AudioController.IsPlaying("fx_ship_steer"))
            {
                AudioController.Play("fx_ship_steer");
            }
        }
    }
    
    /// <summary>
    /// Called by the base class only from UpdateGamePlay, so AI turns never reach it. The helm is
    /// hidden and the outcome shown: the whale retreats on a win, the ship loses control on a loss.
    /// </summary>
    protected sealed override void OnFinish()
    {
        Helper.SetVisible(helm.gameObject, false);

        Player player = MonoSingleton<GamePlayManager>.Instance.Players[playerID];

        if (IsPlayerWinner())
        {
            if (!player.IsAI)
            {
                // Increment returns the new count, reported as progress toward the 10-win and
                // 25-win whale achievements.
                int numDefeatWhale = Singleton<StatsManager>.Instance.Increment(StatsManager.Field.DefeatWhale, 1);
               
                DebugLog.Print("Achievement: Whalin' Sailin'",
                                 numDefeatWhale,
                                 10);

                MonoSingletonAuto<SocialManager>.Instance.ReportAchievement(SocialManager.ID.WhaleLow,
                                                                            numDefeatWhale,
                                                                            10);
               
                DebugLog.Print("Achievement: Call me Ishmael",
                                 numDefeatWhale,
                                 25);

                MonoSingletonAuto<SocialManager>.Instance.ReportAchievement(SocialManager.ID.WhaleHigh,
                                                                            numDefeatWhale,
                                                                            25);
            }

            whale.Retreat();

            AudioController.Play("fx_whale_loses");
            AudioController.Play(MonoSingleton<GameSettings>.Instance.Characters[player.AvatarID].voHappy);
        }
        else
        {
            ship.LoseControl();

            AudioController.Play(MonoSingleton<GameSettings>.Instance.Characters[player.AvatarID].voSad);
        }

        AudioController.Stop("fx_ships_wake");
        AudioController.Stop(kGameMusic, 2.5f);
    }

    /// <summary>
    /// AI turns reach here too through the result dialog, so only human games are logged.
    /// </summary>
    protected sealed override void OnLogEvent()
    {
        Player player = MonoSingleton<GamePlayManager>.Instance.Players[playerID];

        if (!player.IsAI)
        {
            Dictionary<string, string> eventData = new Dictionary<string, string>();

            eventData.Add("GameID", Singleton<StatsManager>.Instance.Get(StatsManager.Field.GamesPlayed).ToString());
            eventData.Add("Difficulty", difficulty.ToString());
            eventData.Add("Win", IsPlayerWinner().ToString());
            // Time left on the clock, 0 when it ran out, since the base class clamps it.
            eventData.Add("GameTimer", gameTimer.ToString());
            eventData.Add("PlayerHealth", health.ToString());
            // Cause of death is None on a win, Whale if OnWhaleBite ran, otherwise Obstacle.
            eventData.Add("CauseOfDeath", IsPlayerWinner() ? "None" : whaleBite ? "Whale" : "Obstacle");

            MonoSingletonAuto<EventTracker>.Instance.LogEvent(this.GetType().ToString(), eventData);
        }  
    }

    /// <summary>
    /// Undoes Initialize: the camera branch matches the one taken there, every pooled and scene
    /// prop is destroyed, lighting goes back to Default and the game's music and sounds are
    /// stopped.
    /// </summary>
    protected sealed override void CleanUp()
    {
        if (stage.cameraDock.camera != null)
        {
            stage.cameraDock.camera.enabled = false;
            MonoSingleton<HUDCamera>.Instance.myCamera.enabled = true;
        }
        else
        {
            MonoSingleton<HUDCamera>.Instance.Dock(null);
        }

        foreach(Obstacle obstacle in obstacles)
        {
            MonoSingleton<PropManager>.Instance.DestroyProp(obstacle.gameObject);
        }

        foreach (Obstacle raft in rafts)
        {
            MonoSingleton<PropManager>.Instance.DestroyProp(raft.gameObject);
        }

        MonoSingleton<PropManager>.Instance.DestroyProp(stage.gameObject);
        MonoSingleton<PropManager>.Instance.DestroyProp(whale.gameObject);
        MonoSingleton<PropManager>.Instance.DestroyProp(helm.gameObject);
        MonoSingleton<PropManager>.Instance.DestroyProp(ship.gameObject);

        MonoSingleton<VFXManager>.Instance.DestroyEffect(whaleBiteEffect);
        
        MonoSingleton<GUIManager>.Instance.HidePlayerHealth();

        MonoSingleton<GUIManager>.Instance.HideFingerSwipe();

        MonoSingleton<LightManager>.Instance.EnableLight(LightManager.State.Default);

        AudioController.Stop(kGameMusic);
        AudioController.Stop(kTutorialMusic);
        AudioController.Stop(kVOTutorial);
        AudioController.Stop("fx_ships_wake");
    }

    protected sealed override bool IsGameFinished()
    {
        // Health at 0, from obstacles or the bite, ends play before the timer runs out.
        return health <= 0;
    }

    protected sealed override bool IsPlayerWinner()
    {
        // Reaching the end of the timer with health 1 to 3 is a win.
        return health > 0;
    }

    /// <summary>
    /// Hits count only during GamePlay, so obstacles still moving after the finish cost nothing;
    /// e.g. health 1 drops to 0 and the next UpdateGamePlay ends the game.
    /// </summary>
    private void OnObstacleHitPlayer()
    {
        // If game has not finished and obstacle has hit player
        if (GetState() == State.GamePlay)
        {
            health--;

            ship.OnHit();

            MonoSingleton<GUIManager>.Instance.ShowPlayerHealth(
                                                                MonoSingleton<GamePlayManager>.Instance.Players[playerID].AvatarID,
                                                                health, 
                                                                kMaxHealth);
        }
    }

    private void OnWhaleBite()
    {
        // A bite ends the game whatever health was left, through IsGameFinished on the next play
        // frame, and whaleBite makes it the logged cause.
        health = 0;
        whaleBite = true;

        MonoSingleton<ScreenFx>.Instance.Hide();

        Helper.SetVisible(ship.gameObject, false);

        MonoSingleton<GUIManager>.Instance.ShowPlayerHealth(
                                                            MonoSingleton<GamePlayManager>.Instance.Players[playerID].AvatarID,
                                                            health, kMaxHealth);

        // The effect is kept so CleanUp can destroy it.
        whaleBiteEffect = MonoSingleton<VFXManager>.Instance.CreateUIEffect("Big_Whale_Splash", ship.myTransform.position, Quaternion.identity);

        // Increment returns the new count, reported as progress toward the three-bite achievement.
        int numEatenByWhale = Singleton<StatsManager>.Instance.Increment(StatsManager.Field.EatenByWhale, 1);
      
        DebugLog.Print("Achievement: Inhalin' Whalin'",
                         numEatenByWhale,
                         3);

        MonoSingletonAuto<SocialManager>.Instance.ReportAchievement(SocialManager.ID.WhaleEat,
                                                                    numEatenByWhale,
                                                                    3);
    }
}
