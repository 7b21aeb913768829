/*
 * Runs a treasure mini game in which kraken tentacles reach toward the player, who swipes them
 * away. Initialize spawns the props and starts the tutorial audio. OnTutorial and the OnSwipe
 * callback step a looping two-tentacle swipe demonstration through tutorialState, and
 * OnTutorialEnd then shows the health bar. During play, OnGamePlay makes random ready tentacles
 * reach and tests touches against their colliders, and each hit a tentacle reports through the
 * callback given in OnStart costs one health. The health field links every stage: it ends the game
 * at zero, decides the winner, and InitializeAI presets it from a dice roll for an AI player.
 */
using System;
using System.Collections.Generic;

using UnityEngine;
using Random = UnityEngine.Random;

using DataTable = System.Collections.Hashtable;
using DataValue = System.Object;

public class KrakenMiniGame : TreasureMiniGame
{
    /// <summary>
    /// Per-difficulty tuning read from GameSettings. numTentacles must not exceed six, the length
    /// of the position and rotation tables, and the tutorial needs at least two tentacles.
    /// </summary>
    [Serializable]
    public class Setting
    {
        public int numTentacles;
        /// <summary>
        /// Passed to every tentacle in Setup at the start of play; OnFinish resets it to zero.
        /// </summary>
        public float idleBlendWeight;
        /// <summary>
        /// Scales how fast reachTimer drains, so a value of 2 halves the real pause between
        /// reaches.
        /// </summary>
        public float speedMultiplier;
    }

    /// <summary>
    /// Health for a fresh game and the maximum shown on the health bar, so three hits end the game.
    /// </summary>
    static readonly int kMaxHealth = 3;

    static readonly string kTutorialMusic = "muz_cards_charsel";
    static readonly string kGameMusic = "muz_sea_theme";

    readonly string kVOTutorial = "vo_bb_treasure_kraken_tutorial";

    /// <summary>
    /// Tentacle spawn points come in pairs mirrored across x, so a smaller tentacle count uses the
    /// innermost slots first. Index i pairs with kTentacleRotations[i].
    /// </summary>
    readonly Vector3[] kTentaclePositions = new Vector3[]
    {
        new Vector3(-0.5f, -1.2f, 0.0f),
        new Vector3(0.5f, -1.2f, 0.0f),
        new Vector3(-1.4f, -0.8f, 0.0f),
        new Vector3(1.4f, -0.8f, 0.0f),
        new Vector3(-2.0f, -0.3f, 0.0f),
        new Vector3(2.0f, -0.3f, 0.0f)
    };

    /// <summary>
    /// Roll about the view axis for each slot, with its sign mirrored like the position's x and
    /// growing from 5 to 60 degrees toward the outer slots. A tentacle's up axis from this roll is
    /// also the reverse of the swipe direction the game checks.
    /// </summary>
    readonly Quaternion[] kTentacleRotations = new Quaternion[] 
    {
        Quaternion.AngleAxis(-5, Vector3.forward),
        Quaternion.AngleAxis(5, Vector3.forward),
        Quaternion.AngleAxis(-30, Vector3.forward),
        Quaternion.AngleAxis(30, Vector3.forward),
        Quaternion.AngleAxis(-60, Vector3.forward),
        Quaternion.AngleAxis(60, Vector3.forward)
    };

    Setting gameSetting;

    Kraken kraken;
    List<Tentacle> tentacles = new List<Tentacle>();
    GameObject shipRailingObject;
    GameObject stormObject;

    /// <summary>
    /// Holds one trail effect per active touch ID. OnGamePlay creates it on the touch's first frame
    /// and destroys it once the ID is no longer reported.
    /// </summary>
    Dictionary<int, GameObject> fingerTrails = new Dictionary<int, GameObject>();

    /// <summary>
    /// Starts full; for an AI player, InitializeAI overwrites it with 0 or kMaxHealth.
    /// </summary>
    int health = kMaxHealth;
    float tutorialTimer = 0;
    /// <summary>
    /// Because it starts at zero, the first gameplay frame launches a reach at once.
    /// </summary>
    float reachTimer = 0;
    /// <summary>
    /// Step of the tutorial loop. States 3 and 6 wait for OnSwipe, and OnTutorial advances every
    /// other step.
    /// </summary>
    int tutorialState = 0;

    public KrakenMiniGame (int playerID, int treasureID, int difficulty) 
        : base(playerID, treasureID, difficulty, "$KrakenInstruction", 15)
    {
        // Difficulty above the last configured setting uses the hardest one.
        int index = Mathf.Min(difficulty, GameSettings.Instance.KrakenMiniGameSettings.Length - 1);
        // For example, with three settings a difficulty of 5 clamps to index 2.
        gameSetting = GameSettings.Instance.KrakenMiniGameSettings[index];
    }

    public override object[] GetInitParams()
    {
        // The same values, in the constructor's parameter order.
        return new object[3] { playerID, treasureID, difficulty };
    }

    protected override sealed void Initialize()
    {
        for (int i = 0; i < gameSetting.numTentacles; ++i)
        {
            GameObject tentacleObject = PropManager.Instance.CreateProp("Tentacle", kTentaclePositions[i], 
                                                    kTentacleRotations[i]);
            tentacles.Add(tentacleObject.GetComponent<Tentacle>());
        }
        
        GameObject krakenObject = PropManager.Instance.CreateProp("Kraken", Vector3.zero, 
                                                        Quaternion.identity);
        kraken = krakenObject.GetComponent<Kraken>();

        // The railing is placed at the HUD camera's own position.
        shipRailingObject = PropManager.Instance.CreateProp("ShipRailing", 
                                                        HUDCamera.Instance.myTransform.position,
                                                        Quaternion.identity);
        stormObject = PropManager.Instance.CreateProp("StormPlane", new Vector3(0.0f, 0.0f, 8.0f),
                                                        Quaternion.identity);
                                                        
        // The tutorial music plays until OnStart swaps it for the game theme. OnTutorialEnd checks
        // the voice line before counting the tutorial as finished.
        AudioController.Play(kTutorialMusic);
        AudioController.Play(kVOTutorial);
        PauseButton.Instance.ShowWooden();
        LightManager.Instance.EnableLight(LightManager.State.KrakenMiniGame);
    }
    
    protected override sealed void InitializeAI()
    {
        // Compute AI odds based on current treasure collected
        float winOddsBase = GameSettings.Instance.AITreasureSettings.winOddsBase;
        float winOddsScale = GameSettings.Instance.AITreasureSettings.winOddsScale;
        
        int collectedTreasure = 0;
        int winnerID = GamePlayManager.Instance.GetWinningPlayerID();
        if (winnerID != -1)
            collectedTreasure = GamePlayManager.Instance.Players[winnerID].TreasureCollected;

        // The odds grow linearly with the leading player's treasure. For example, a base of 0.3
        // and a scale of 0.1 with 2 treasures give 0.5; when winnerID is -1, collectedTreasure
        // stays 0 and only the base is used.
        float aiWinOdds = (winOddsBase + (winOddsScale * collectedTreasure));

        // In this mini game, the dice roll decides the remaining health
        float diceRoll = Random.value;
        // A roll at or below the odds keeps full health, so the AI wins. A higher roll sets health
        // to 0, so IsGameFinished ends the game as a loss. With odds of 0.5, a roll of 0.7 gives
        // 0.
        health = diceRoll > aiWinOdds ? 0 : kMaxHealth;
        DebugLog.Print("diceRoll = {0};  aiWinOdds = {1}", diceRoll.ToString(), aiWinOdds.ToString());
    }

    protected override sealed void OnTutorial()
    {
        if (tutorialState == 0)
        {
            // Both demo tentacles reach to 0.84, and the 2-second pause that follows lets them
            // rise before the first swipe hint.
            tentacles[0].Activate(true);
            tentacles[0].Reach(0.84f);
            tentacles[1].Activate(true);
            tentacles[1].Reach(0.84f);
            tutorialTimer = 2.0f;
            tutorialState = 1;
        }
        else if (tutorialState == 1)
        {
            tutorialTimer -= Time.deltaTime;
            if (tutorialTimer <= 0.0f)
                tutorialState = 2;
        }
        else if (tutorialState == 2)
        {
            // Show swipe instruction on first tentacle
            Vector3 pos = tentacles[0].myColliders[1].bounds.center;  // Collider 1 is the center collider
            Vector3 up = tentacles[0].myTransform.up;
            Vector3 viewPos = HUDCamera.Instance.myCamera.WorldToViewportPoint(pos);
            // The hint ends half a unit against the tentacle's up axis, the same -up direction
            // OnGamePlay requires from a real swipe.
            Vector3 viewPosEnd = HUDCamera.Instance.myCamera.WorldToViewportPoint(pos - (up * 0.5f));

            // Convert from HUD camera viewport to NGUI screen coordinates
            Vector3 screenPoint = NGUICamera.Instance.myCamera.ViewportToScreenPoint(viewPos);
            Vector3 screenPointEnd = NGUICamera.Instance.myCamera.ViewportToScreenPoint(viewPosEnd);

            // Show instruction for the first run
            GUIManager.Instance.ShowFingerSwipe(screenPoint, screenPointEnd, OnSwipe);
            // State 3 does nothing in OnTutorial. Only OnSwipe, given to ShowFingerSwipe as its
            // callback, moves it on.
            tutorialState = 3;
        }
        else if (tutorialState == 4)
        {
            // One-second pause that OnSwipe sets after the first swipe.
            tutorialTimer -= Time.deltaTime;
            if (tutorialTimer <= 0.0f)
                tutorialState = 5;
        }
        else if (tutorialState == 5)
        {
            // Show swipe instruction on second tentacle
            Vector3 pos = tentacles[1].myColliders[1].bounds.center;  // Collider 1 is the center collider
            Vector3 up = tentacles[1].myTransform.up;
            Vector3 viewPos = HUDCamera.Instance.myCamera.WorldToViewportPoint(pos);
            Vector3 viewPosEnd = HUDCamera.Instance.myCamera.WorldToViewportPoint(pos - (up * 0.5f));

            // Convert from HUD camera viewport to NGUI screen coordinates
            Vector3 screenPoint = NGUICamera.Instance.myCamera.ViewportToScreenPoint(viewPos);
            Vector3 screenPointEnd = NGUICamera.Instance.myCamera.ViewportToScreenPoint(viewPosEnd);

            // Same hint on the second tentacle; state 6 again waits for OnSwipe.
            GUIManager.Instance.ShowFingerSwipe(screenPoint, screenPointEnd, OnSwipe);
            tutorialState = 6;
        }
        // Repeat from instruction on first tentacle
        else if (tutorialState == 7)
        {
            // After the 3-second pause set by OnSwipe, the loop returns to state 0, which
            // reactivates both tentacles and repeats the demonstration.
            tutorialTimer -= Time.deltaTime;
            if (tutorialTimer <= 0.0f)
                tutorialState = 0;
        }
    }

    /// <summary>
    /// Calls outside states 3 and 6 are ignored, so a late or repeated callback cannot skip a step.
    /// Each accepted swipe deactivates the tentacle just shown and starts the next pause.
    /// </summary>
    void OnSwipe()
    {
        if (tutorialState == 3)
        {
            tentacles[0].Activate(false);
            tutorialTimer = 1.0f;
            tutorialState = 4;
        }
        else if (tutorialState == 6)
        {
            tentacles[1].Activate(false);
            tutorialTimer = 3.0f;
            tutorialState = 7;
        }
    }
    protected override sealed void OnTutorialEnd()
    {
        // The tutorial counts as finished only when sound effects are on and the tutorial voice
        // line has stopped playing.
        if (Singleton<Options>.Instance.SFXEnabled && !AudioController.IsPlaying(kVOTutorial))
        {
            Singleton<StatsManager>.Instance.Increment(StatsManager.Field.FinishedKrakenTutorial, 1);
            
            // Counts how many of the seven mini game tutorials have a nonzero finish count, so
            // repeating one tutorial adds nothing. For example, finishing Kraken and Bat gives 2
            // of 7.
            int value = 0;
            value += Singleton<StatsManager>.Instance.Get(StatsManager.Field.FinishedBatTutorial) > 0 ? 1 : 0;
            value += Singleton<StatsManager>.Instance.Get(StatsManager.Field.FinishedKrakenTutorial) > 0 ? 1 : 0;
            value += Singleton<StatsManager>.Instance.Get(StatsManager.Field.FinishedSpiderTutorial) > 0 ? 1 : 0;
            value += Singleton<StatsManager>.Instance.Get(StatsManager.Field.FinishedWhaleTutorial) > 0 ? 1 : 0;
            value += Singleton<StatsManager>.Instance.Get(StatsManager.Field.FinishedCannondTutorial) > 0 ? 1 : 0;
            value += Singleton<StatsManager>.Instance.Get(StatsManager.Field.FinishedSwordTutorial) > 0 ? 1 : 0;
            value += Singleton<StatsManager>.Instance.Get(StatsManager.Field.FinishedPirateKingTutorial) > 0 ? 1 : 0;
            
            DebugLog.Print("Achievement: Scholar of the Seas {0}/{1}", value, 7);
            SocialManager.Instance.ReportAchievement(SocialManager.ID.MiniGameTut, value, 7);
        }
        
        // Deactivate tentacle to enable swiping
        tentacles[0].Activate(false);
        tentacles[1].Activate(false);
        GUIManager.Instance.HideFingerSwipe();
        AudioController.Stop(kVOTutorial);

        // Health is first shown here, after InitializeAI may have changed it.
        GUIManager.Instance.ShowPlayerHealth(GamePlayManager.Instance.Players[playerID].AvatarID, health, kMaxHealth);
    }

    protected override void OnStart()
    {
        kraken.ChangeState(Kraken.State.Active);
        foreach (Tentacle tentacle in tentacles)
        {
            // Giving OnHit only now means hits cost health only from the start of play; OnFinish
            // clears the callback again.
            tentacle.Setup(OnHit, gameSetting.idleBlendWeight);
            tentacle.Activate(true);
        }
    
        AudioController.Stop(kTutorialMusic);
        AudioController.Play(kGameMusic);
        AudioController.Play("fx_seamonster_loop");
    }

    protected override void OnGamePlay()
    {
        if (reachTimer <= 0.0f)
        {
            // The integer Random.Range excludes its maximum, so the index stays inside the list.
            // If the chosen tentacle is not ready, the timer stays at or below zero and another is
            // tried next frame.
            int index = Random.Range(0, tentacles.Count);
            if (tentacles[index].IsReady())
            {
                tentacles[index].Reach(Random.Range(0.2f, 0.4f));
                reachTimer = Random.Range(.1f, .5f);
            }
        }
        else
        {
            // For example, a 0.4 timer with a multiplier of 2 lasts 0.2 real seconds.
            reachTimer -= Time.deltaTime * gameSetting.speedMultiplier;
        }

        // Update inputs
        List<int> touchIds = InputManager.Instance.GetTouchIDs(new Rect(0.0f, 0.0f, Screen.width, Screen.height));
        
        foreach (int id in touchIds)
        {
            Vector3 point = InputManager.Instance.GetGesture(id).FirstSample;
            // The ray uses the gesture's first sample, so a swipe counts on the tentacle where it
            // began.
            Ray targetRay = HUDCamera.Instance.myCamera.ScreenPointToRay(point);
            
            // Hack: check which tentacle was clicked
            foreach (Tentacle tentacle in tentacles)
            {
                if (tentacle.IsReady())
                {
                    RaycastHit hit = new RaycastHit();
                    foreach (Collider collider in tentacle.myColliders)
                    {
                        // A touch counts only when its starting ray hits one of the tentacle's
                        // colliders within 10 units and its gesture is a swipe along the
                        // tentacle's -up axis. The tentacle then gets Reach(-1.0f) instead of a
                        // positive reach.
                        if (collider.Raycast(targetRay, out hit, 10.0f) && 
                            InputManager.Instance.HasSwiped(id, -tentacle.myTransform.up))
                        {
                            AudioController.Play("fx_seamonster_injured");
                            tentacle.Reach(-1.0f);
                            // The break ends only the collider loop, so one touch may strike
                            // several ready tentacles.
                            break;
                        }
                    }
                }
            }

            // Cache the finger trail
            GameObject fingerTrail;
            // A trail and its slash sound are created once per touch ID; later frames only move
            // the trail.
            if (!fingerTrails.TryGetValue(id, out fingerTrail))
            {
                fingerTrail = VFXManager.Instance.CreateUIEffect("Swipe_Trail", Vector3.zero, 
                                                        Quaternion.identity);
                fingerTrails[id] = fingerTrail;
                AudioController.Play("fx_slash");
            }

            float depth = HUDCamera.Instance.myTransform.position.z;
            Vector3 touchPoint = InputManager.Instance.GetGesture(id).LastSample;

            // ScreenToWorldPoint reads z as a distance in front of the camera. With the HUD camera
            // at z = -10 the offset is 9.5, so the trail sits 9.5 units from the camera.
            Vector3 offset = new Vector3(0, 0, -(depth + 0.5f));
            Vector3 newPosition = HUDCamera.Instance.myCamera.ScreenToWorldPoint(touchPoint + offset);
            fingerTrail.transform.position = newPosition;
        }

        // Destroy old finger trails
        List<int> ids = new List<int>(fingerTrails.Keys);
        foreach (int id in ids)
        {
            if (!touchIds.Contains(id))
            {
                VFXManager.Instance.DestroyEffect(fingerTrails[id]);
                fingerTrails.Remove(id);
            }
        }
    }

    protected override sealed void OnFinish()
    {
        // Clearing the callback stops further hits from changing health after the result is
        // decided.
        foreach (Tentacle tentacle in tentacles)
        {
            tentacle.Setup(null, 0.0f);
            tentacle.Activate(false);
        }

        Player player = GamePlayManager.Instance.Players[playerID];

        // The kraken's Lose and Win states are from the monster's side, the reverse of the
        // player's result.
        if (IsPlayerWinner())
        {
            if (!player.IsAI)
            {
                // Report achievement
                int krakensDefeated = Singleton<StatsManager>.Instance.Increment(StatsManager.Field.DefeatKraken, 1);
                DebugLog.Print("Achievement: Kraken Hackin' {0}/{1}", krakensDefeated, 10);
                SocialManager.Instance.ReportAchievement(SocialManager.ID.KrakenLow, krakensDefeated, 10);
                DebugLog.Print("Achievement: Kraken Whackin' {0}/{1}", krakensDefeated, 25);
                SocialManager.Instance.ReportAchievement(SocialManager.ID.KrakenHigh, krakensDefeated, 25);
            }
            kraken.ChangeState(Kraken.State.Lose);
            AudioController.Play(GameSettings.Instance.Characters[player.AvatarID].voHappy);
        }
        else
        {
            kraken.ChangeState(Kraken.State.Win);
            AudioController.Play(GameSettings.Instance.Characters[player.AvatarID].voSad);
        }
        AudioController.Stop("fx_seamonster_loop");
        AudioController.Stop(kGameMusic, 2.5f);
    }

    protected sealed override void OnLogEvent()
    {
        Player player = GamePlayManager.Instance.Players[playerID];

        // Only games played by humans are logged, under the runtime class name.
        if(!player.IsAI)
        {
            Dictionary<string, string> logParms = new Dictionary<string, string>();

            logParms.Add("GameID", Singleton<StatsManager>.Instance.Get(StatsManager.Field.GamesPlayed).ToString());
            logParms.Add("Difficulty", difficulty.ToString());
            logParms.Add("Win", IsPlayerWinner().ToString());
            logParms.Add("GameTimer", gameTimer.ToString());
            logParms.Add("PlayerHealth", health.ToString());

            EventTracker.Instance.LogEvent(GetType().ToString(), logParms);
        }
    }

    protected override sealed void CleanUp()
    {

        // Destroys the props Initialize spawned and any remaining finger trails, restores the
        // default light, and stops the music and voice line.
        foreach (Tentacle tentacle in tentacles)
            PropManager.Instance.DestroyProp(tentacle.gameObject);

        PropManager.Instance.DestroyProp(kraken.gameObject);
        PropManager.Instance.DestroyProp(shipRailingObject);
        PropManager.Instance.DestroyProp(stormObject);

        GUIManager.Instance.HidePlayerHealth();
        GUIManager.Instance.HideFingerSwipe();

        foreach (KeyValuePair<int, GameObject> entry in fingerTrails)
            VFXManager.Instance.DestroyEffect(entry.Value);

        LightManager.Instance.EnableLight(LightManager.State.Default);
     
        AudioController.Stop(kGameMusic);
        AudioController.Stop(kTutorialMusic);
        AudioController.Stop(kVOTutorial);
    }

    protected override sealed bool IsGameFinished()
    {
        // Both the end check and the winner check read health. A game that ends at zero health is
        // a loss, and one that ends with health left is a win.
        return health <= 0;
    }

    protected override sealed bool IsPlayerWinner()
    {
        return health > 0;
    }

    void OnHit()
    {
        // Each hit costs one health and refreshes the health bar; reaching zero ends the game
        // through IsGameFinished.
        --health;

        HUDCamera.Instance.Shake(0.2f);
        GUIManager.Instance.ShowPlayerHealth(GamePlayManager.Instance.Players[playerID].AvatarID, health, kMaxHealth);
        AudioController.Play("fx_seamonster_shipdamaged");
    }
}
