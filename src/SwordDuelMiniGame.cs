/*
 * Runs a two-player sword duel as a turn action, driven by a state machine that OnUpdate steps
 * once per frame. When either player is human, OnActivate builds swords, swipe arrows, check and
 * cross markers and a backdrop, then loops a tutorial until the start button leads into a
 * countdown. Each round then shows one random arrow per side and reads a swipe from that player's
 * half of the screen, or runs an AI timer. It marks who succeeded and swings or clashes the
 * swords, and each one-sided hit removes one health. When both players are AI, the loser is drawn
 * at random and the result screen appears at once. The result screen's callback OnFinished queues
 * follow-up actions and updates the duel counters, LogEvent then reaches Done, and OnCompleted
 * removes the props and restores audio, lighting and time scale.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

public class SwordDuelMiniGame : TurnAction {

    private static readonly string kVOTutorial = "vo_bb_duel_land_tutorial";
    private static readonly string kTutorialMusic = "muz_cards_charsel";
    private static readonly string kGameMusic = "muz_pvp_theme";
    /// <summary>
    /// Starting health for both sides, and also the bar maximum passed to ShowPlayerHealth; each
    /// one-sided hit removes one, so a side falls after five unanswered hits.
    /// </summary>
    private static readonly int kMaxHealth = 5;

    /// <summary>
    /// Tuning that UpdateSwipe reads from GameSettings for an AI player's one-second reaction
    /// timer, which drains at deltaTime × (aiBaseReactionTime + aiScaleReactionTime × the
    /// opponent's treasure), so more opposing treasure makes the AI answer faster.
    /// </summary>
    [System.Serializable]
    public class Setting {
        public float aiBaseReactionTime;
        public float aiScaleReactionTime;
    }
    /// <summary>
    /// Tutorial and CountDown are left through GUI callbacks (OnStartPressed, OnCountDownFinished),
    /// and Result through OnFinished or OnCloseDialog; Swipe, Evaluate and Attack cycle once per
    /// round on the shared timer.
    /// </summary>
    private enum State {
        Tutorial,
        CountDown,
        Swipe,
        Evaluate,
        Attack,
        Result,        
        LogEvent,
        Done
    }
    /// <summary>
    /// playerA is the challenger and playerB the defender, both indices into
    /// GamePlayManager.Players; GetInitParams hands back the same pair.
    /// </summary>
    public SwordDuelMiniGame(int playerA, int playerB) {
        this.playerA = playerA;
        this.playerB = playerB;
    }
    public override object[] GetInitParams() {
        return new object[]{playerA, playerB};
    }
    protected override void OnActivate() {
        Player a = MonoSingleton<GamePlayManager>.Instance.Players[playerA];
        Player b = MonoSingleton<GamePlayManager>.Instance.Players[playerB];
        // Snapshot of the challenger's treasure, compared in OnFinished to tell whether the count
        // crossed kMinTreasuresToWin while this duel ran.
        playerATreasureBeforeDuel = a.TreasureCollected;
        // The props and UI below are created only when at least one player is human; OnCompleted
        // tests the same condition before destroying them, because otherwise the lists stay empty.
        if (!a.IsAI || !b.IsAI) {
            // Index 0 of each list belongs to playerA and index 1 to playerB: sword 0 swings into
            // DamagePlayerB, A's markers sit at x = -1 and B's at x = +1.
            GameObject swordA = MonoSingleton<PropManager>.Instance.CreateProp("Sword", new Vector3(0f, 0f, 2.5f), Quaternion.AngleAxis(-90f, Vector3.forward));
            swords.Add (swordA.GetComponent<Sword>());
            GameObject swordB = MonoSingleton<PropManager>.Instance.CreateProp("Sword", new Vector3(0f, 0f, 2.5f), Quaternion.AngleAxis(90f, Vector3.forward));
            swords.Add (swordB.GetComponent<Sword>());

            swipeTargets.Add(MonoSingleton<PropManager>.Instance.CreateProp("SwipeIndicator", new Vector3(-1f, 0f, 0.5f), Quaternion.identity));
            swipeTargets.Add(MonoSingleton<PropManager>.Instance.CreateProp("SwipeIndicator", new Vector3(1f, 0f, 0.5f), Quaternion.identity)); 
            foreach(GameObject it in swipeTargets) {
                Helper.SetVisible(it, false);
            }

            checks.Add(MonoSingleton<PropManager>.Instance.CreateProp("Check", new Vector3(-1f, 0f, 0.5f), Quaternion.AngleAxis(-90f, Vector3.forward)));
            checks.Add(MonoSingleton<PropManager>.Instance.CreateProp("Check", new Vector3(1f, 0f, 0.5f), Quaternion.AngleAxis(90f, Vector3.forward)));
            foreach(GameObject it in checks) {
                Helper.SetVisible(it, false);
            }

            crosses.Add(MonoSingleton<PropManager>.Instance.CreateProp("Cross", new Vector3(-1f, 0f, 0.5f), Quaternion.AngleAxis(-90f, Vector3.forward)));
            crosses.Add(MonoSingleton<PropManager>.Instance.CreateProp("Cross", new Vector3(1f, 0f, 0.5f), Quaternion.AngleAxis(90f, Vector3.forward)));
            foreach(GameObject it in crosses) {
                Helper.SetVisible(it, false);
            }

            beachObject = MonoSingleton<PropManager>.Instance.CreateProp("BeachPlane", new Vector3(0f, 0f, 8f), Quaternion.identity);

            state = State.Tutorial;
            
            MonoSingleton<GUIManager>.Instance.HidePlayerInfo();
            MonoSingleton<MovesLeft>.Instance.Hide();
            MonoSingleton<PauseButton>.Instance.ShowWooden();
            int avatarA = a.AvatarID;
            int avatarB = b.AvatarID;
            MonoSingleton<GUIManager>.Instance.ShowPlayerHealth(avatarA, kMaxHealth, avatarB, kMaxHealth, kMaxHealth);
            // OnStartPressed runs when the tutorial panel is dismissed, and it is the only way out
            // of the Tutorial state.
            MonoSingleton<GUIManager>.Instance.ShowTutorial("$SwordDuelInstruction", OnStartPressed);

            music = AudioController.Play(kTutorialMusic);
            vo = AudioController.Play (kVOTutorial);
            AudioController.StopMusic();
            MonoSingleton<LightManager>.Instance.EnableLight(LightManager.State.SwordDuelMiniGame);
            // Forces normal speed for a duel that a human plays; OnCompleted later sets the scale
            // from whether the challenger is AI.
            Time.timeScale = 1f;
        } else {
            // Both players are AI, so one side is zeroed at random (A loses when Random.value
            // exceeds 0.5); from here on playerHealthA > 0 names the winner for the result screen,
            // OnFinished and the log.
            if (UnityEngine.Random.value > 0.5) {
                playerHealthA = 0;
            } else {
                playerHealthB = 0;
            }

            music = AudioController.Play ("muz_duel_end");
            vo = AudioController.Play("vo_bb_duel_end");
            
            MonoSingleton<PlayerDuelWin>.Instance.Show(playerA, playerB, playerHealthA > 0, OnFinished);

            // Result does nothing per frame; OnFinished, called by the result screen, moves the
            // duel on.
            state = State.Result;
        }
    }
    /// <summary>
    /// Dispatches to the current phase and reports completion only in Done; Done has no case, so
    /// nothing runs once LogEvent has set it.
    /// </summary>
    protected override bool OnUpdate() {
        switch (state) {
            case State.Tutorial:
                OnTutorial();
                break;
            case State.CountDown:
                UpdateCountDown();
                break;
            case State.Swipe:
                UpdateSwipe();
                break;
            case State.Evaluate:
                UpdateEvaluate();
                break;
            case State.Attack:
                UpdateAttack();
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
    protected override void OnCompleted() {        
        Player challenger = MonoSingleton<GamePlayManager>.Instance.Players[playerA];
        Player defender = MonoSingleton<GamePlayManager>.Instance.Players[playerB];
        // Mirrors the test in OnActivate, so the fixed indices 0 and 1 below only touch props that
        // were actually created.
        if (!challenger.IsAI || !defender.IsAI) {

            foreach(Sword sword in swords) {
                MonoSingleton<PropManager>.Instance.DestroyProp(sword.gameObject);                
            }

            MonoSingleton<PropManager>.Instance.DestroyProp(swipeTargets[0]);
            MonoSingleton<PropManager>.Instance.DestroyProp(swipeTargets[1]);
            MonoSingleton<PropManager>.Instance.DestroyProp(checks[0]);
            MonoSingleton<PropManager>.Instance.DestroyProp(checks[1]);
            MonoSingleton<PropManager>.Instance.DestroyProp (crosses[0]);
            MonoSingleton<PropManager>.Instance.DestroyProp(crosses[1]);
            MonoSingleton<PropManager>.Instance.DestroyProp (beachObject);

            MonoSingleton<GUIManager>.Instance.HidePlayerHealth();
            MonoSingleton<GUIManager>.Instance.HideCountDown();
            MonoSingleton<LightManager>.Instance.EnableLight(LightManager.State.Default);
            MonoSingleton<GUIManager>.Instance.HideFingerTap();

            AudioController.Stop(kGameMusic);
            AudioController.Stop(kTutorialMusic);
            AudioController.Stop(kVOTutorial);
            AudioController.PlayMusicPlaylist();
        }

        // Runs for every duel, including an all-AI one, and picks the scale from the challenger
        // alone.
        Time.timeScale = challenger.IsAI ? GamePlayManager.kAITimeScale : GamePlayManager.kDefaultTimeScale;
    }

    /// <summary>
    /// Looping demonstration driven by tutorialState and tutorialTimer: place both arrows (A's
    /// pointing up, B's down), wait 2 s, show a finger-swipe hint over A's arrow and wait at step 3
    /// for OnSwipe. After 0.5 s it marks A with a check and B with a cross for 1 s, swings A's
    /// sword, and after 2 s starts again from step 0, repeating until OnStartPressed switches the
    /// state to CountDown.
    /// </summary>
    protected void OnTutorial() {
        if (tutorialState == 0) {
            float challengerAngle = 0f;
            Quaternion quatA = Quaternion.AngleAxis(challengerAngle, Vector3.forward);

            swipeTargets[0].transform.rotation = quatA;
            // Rotating up by the arrow's angle gives the direction a swipe must follow; angle 0
            // gives (0, 1, 0), and B's extra 180 degrees gives (0, -1, 0).
            swipeDirectionA = quatA * Vector3.up;

            Quaternion quatB = Quaternion.AngleAxis(challengerAngle + 180, Vector3.forward);

            swipeTargets[1].transform.rotation = quatB;
            swipeDirectionB = quatB * Vector3.up;
            Helper.SetVisible(swipeTargets[0], true);
            Helper.SetVisible(swipeTargets[1], true);
            tutorialTimer = 2f;
            tutorialState = 1;
        } else if (tutorialState == 1) {
            tutorialTimer -= Time.deltaTime;
            if (tutorialTimer <= 0f) {
                tutorialState = 2;
            }
        } else if (tutorialState == 2) {            
            Vector3 swipeSource = swipeTargets[0].transform.position;
            Vector3 swipeDirection = swipeTargets[0].transform.up;
            // The hint runs from 0.7 units behind to 0.8 units ahead of A's arrow along its up
            // axis; each point goes from world space through the HUD camera's viewport into the
            // NGUI camera's screen space, where the finger hint is drawn.
            Vector3 fromViewport = MonoSingleton<HUDCamera>.Instance.myCamera.WorldToViewportPoint(swipeSource - swipeDirection * 0.7f);
            Vector3 toViewport = MonoSingleton<HUDCamera>.Instance.myCamera.WorldToViewportPoint(swipeSource + swipeDirection * 0.8f);
            
            Vector3 from = MonoSingleton<NGUICamera>.Instance.myCamera.ViewportToScreenPoint(fromViewport);
            Vector3 to = MonoSingleton<NGUICamera>.Instance.myCamera.ViewportToScreenPoint(toViewport);

            MonoSingleton<GUIManager>.Instance.ShowFingerSwipe(from, to, OnSwipe);

            // Step 3 has no branch in this method; only OnSwipe moves past it.
            tutorialState = 3;
        } else if (tutorialState == 4) {
            tutorialTimer -= Time.deltaTime;
            if (tutorialTimer <= 0f) {                
                tutorialState = 5;
            }
        } else if (tutorialState == 5) {
            Helper.SetVisible(checks[0], true);
            Helper.SetVisible(crosses[1], true);
            tutorialState = 6;
            tutorialTimer = 1f;
        } else if (tutorialState == 6) {
            tutorialTimer -= Time.deltaTime;
            if (tutorialTimer <= 0f) {
                Helper.SetVisible(checks[0], false);
                Helper.SetVisible(crosses[1], false);
                tutorialState = 7;
            }
        } else if (tutorialState == 7) {
            // The state is still Tutorial, so DamagePlayerB only plays B's hit reaction and no
            // health is lost.
            swords[0].Swing(DamagePlayerB);
            tutorialState = 8;
            tutorialTimer = 2f;
        } else if (tutorialState == 8) {
            tutorialTimer -= Time.deltaTime;
            if (tutorialTimer <= 0f) {
                tutorialState = 0;
            }
        }
    }

    /// <summary>
    /// Callback from the finger-swipe hint; it is ignored unless the tutorial is waiting at step 3,
    /// so a call at any other step cannot skip ahead.
    /// </summary>
    private void OnSwipe() {
        if (tutorialState == 3) {
            Helper.SetVisible(swipeTargets[0], false);
            Helper.SetVisible(swipeTargets[1], false);
            tutorialTimer = 0.5f;
            tutorialState = 4;
        }
    }

    /// <summary>
    /// Runs every frame of the countdown to clear whatever the looping tutorial was showing when it
    /// was interrupted; leaving CountDown is up to OnCountDownFinished.
    /// </summary>
    private void UpdateCountDown() {
        Helper.SetVisible(swipeTargets[0], false);
        Helper.SetVisible(swipeTargets[1], false);
        Helper.SetVisible(checks[0], false);
        Helper.SetVisible(checks[1], false);
        Helper.SetVisible(crosses[0], false);
        Helper.SetVisible(crosses[1], false);
        MonoSingleton<GUIManager>.Instance.HideFingerSwipe();

    }

    /// <summary>
    /// A new round starts whenever timer is at or below zero: the field starts at 0, and
    /// UpdateAttack resets it before coming back. A round then waits, with no time limit for a
    /// human side, until at least one side succeeds.
    /// </summary>
    private void UpdateSwipe() {
        if (timer <= 0f) {
            // Random.Range with integer bounds returns 0 to 7, so each arrow points in one of
            // eight 45-degree steps; B's arrow gets an extra 180 degrees, so the same roll faces
            // the other way for the opposite player.
            float challengerAngle = UnityEngine.Random.Range(0,8) * 45f;
            Quaternion quatA = Quaternion.AngleAxis(challengerAngle, Vector3.forward);

            swipeTargets[0].transform.rotation = quatA;
            swipeDirectionA = quatA * Vector3.up;

            challengerAngle = UnityEngine.Random.Range(0,8) * 45f;
            Quaternion quatB = Quaternion.AngleAxis(challengerAngle + 180, Vector3.forward);

            swipeTargets[1].transform.rotation = quatB;
            swipeDirectionB = quatB * Vector3.up;
            Helper.SetVisible(swipeTargets[0], true);
            Helper.SetVisible(swipeTargets[1], true);
            successA = false;
            successB = false;
            // For an AI side this one-second timer is its reaction clock; human input never
            // changes it.
            timer = 1f;
        } else {
            if (MonoSingleton<GamePlayManager>.Instance.Players[playerA].IsAI) {
                float aiReactionTime = MonoSingleton<GameSettings>.Instance.SwordDuelMiniGameSetting.aiBaseReactionTime;
                float aiScaleReactionTime = MonoSingleton<GameSettings>.Instance.SwordDuelMiniGameSetting.aiScaleReactionTime;
                // Example: base 1, scale 0.5 and 2 opposing treasures drain the timer at 2 per
                // second, so the AI succeeds after 0.5 s. Both AI branches drain this same timer.
                timer -= Time.deltaTime * (aiReactionTime + aiScaleReactionTime * MonoSingleton<GamePlayManager>.Instance.Players[playerB].TreasureCollected);
                if (timer <= 0) {
                    successA = true;
                    AudioController.Play("fx_slash");
                }
            } else {
                // Only touches in the left half of the screen count for A; Screen.width/2 is
                // integer division.
                List<int> ids = MonoSingleton<InputManager>.Instance.GetTouchIDs(new Rect(0, 0, Screen.width/2, Screen.height));
            
                foreach(int id in ids) {
                    if (MonoSingleton<InputManager>.Instance.HasSwiped(id, swipeDirectionA)) {
                        AudioController.Play("fx_slash");
                        successA = true;
                        break;
                    }
                }
            }

            if (MonoSingleton<GamePlayManager>.Instance.Players[playerB].IsAI) {
                float aiReactionTime = MonoSingleton<GameSettings>.Instance.SwordDuelMiniGameSetting.aiBaseReactionTime;
                float aiScaleReactionTime = MonoSingleton<GameSettings>.Instance.SwordDuelMiniGameSetting.aiScaleReactionTime;
                timer -= Time.deltaTime * (aiReactionTime + aiScaleReactionTime * MonoSingleton<GamePlayManager>.Instance.Players[playerA].TreasureCollected);
                if (timer <= 0) {
                    successB = true;
                    AudioController.Play("fx_slash");
                }
            } else {
                // B reads the right half of the screen, where its arrow sits.
                List<int> ids = MonoSingleton<InputManager>.Instance.GetTouchIDs(new Rect(Screen.width/2, 0, Screen.width/2, Screen.height));
            
                foreach(int id in ids) {
                    if (MonoSingleton<InputManager>.Instance.HasSwiped(id, swipeDirectionB)) {
                        AudioController.Play("fx_slash");
                        successB = true;
                        break;
                    }                        
                }
            }
            // Both flags can be set in the same frame, and UpdateEvaluate turns that into a clash;
            // timer goes to 0 so that the first frame of UpdateEvaluate shows the markers.
            if (successA || successB) {
                Helper.SetVisible(swipeTargets[0], false);
                Helper.SetVisible(swipeTargets[1], false);
                timer = 0f;
                state = State.Evaluate;
            }
        }
    }

    /// <summary>
    /// Works in two steps: at timer &lt;= 0 it shows a check or a cross for each side and starts a
    /// one-second timer; when that timer runs out it hides them and starts the attack.
    /// </summary>
    private void UpdateEvaluate() {
        if (timer <= 0) {
            if (successA) {
                Helper.SetVisible(checks[0], true);
            } else {
                Helper.SetVisible(crosses[0], true);
            }
            if (successB) {
                Helper.SetVisible(checks[1], true);
            } else {
                Helper.SetVisible(crosses[1], true);
            }
            timer = 1f;
        } else {
            timer -= Time.deltaTime;
            if (timer <= 0) {
                Helper.SetVisible(checks[0], false);
                Helper.SetVisible(crosses[0], false);
                Helper.SetVisible(checks[1], false);
                Helper.SetVisible(crosses[1], false);

                AudioController.Play("fx_sword_slash");
                AudioController.Play("fx_sword_clang");
                // If both sides succeed neither is damaged, and a single success gives exactly one
                // hit; at least one flag is always set on entry, so one of these branches runs.
                if (successA && successB) {
                    swords[0].Clash();
                    swords[1].Clash();                    
                } else if (successA) {
                    swords[0].Swing(DamagePlayerB);
                } else if (successB) {
                    swords[1].Swing(DamagePlayerA);
                }
                timer = 0f;
                // DamagePlayerA and DamagePlayerB lower health only while the state is Attack.
                state = State.Attack;
            }
        }
    }

    /// <summary>
    /// Waits until both swords report IsReady, then either ends the duel when a side has no health
    /// left, or sets timer to 0 and returns to Swipe for a new round.
    /// </summary>
    private void UpdateAttack() {
        if (swords[0].IsReady() && swords[1].IsReady()) {
            if (playerHealthA <= 0 || playerHealthB <= 0) {
                state = State.Result;
                AudioController.Stop(kGameMusic);
                AudioController.Stop(kTutorialMusic);
                AudioController.Play("fx_cannon_damage");
                music = AudioController.Play ("muz_duel_end");
                vo = AudioController.Play("vo_bb_duel_end");
                MonoSingleton<GUIManager>.Instance.HidePlayerHealth();
                Player challenger = MonoSingleton<GamePlayManager>.Instance.Players[playerA];
                Player defender = MonoSingleton<GamePlayManager>.Instance.Players[playerB];

                // With two AI players an AI notification naming the winner's avatar is shown;
                // otherwise the pause button is hidden and the duel-win screen appears. Both call
                // OnFinished when they close.
                if (challenger.IsAI && defender.IsAI) {
                    MonoSingleton<AINotification>.Instance.Show(playerHealthA > 0 ? challenger.AvatarID : defender.AvatarID, "$AIWinsDuel0", "$AIWinsDuel1", OnFinished);
                } else {
                    MonoSingleton<PauseButton>.Instance.Hide();
                    MonoSingleton<PlayerDuelWin>.Instance.Show(playerA, playerB, playerHealthA > 0, OnFinished);
                }
            } else {
                timer = 0f;
                state = State.Swipe;
            }
        }
    }

    /// <summary>
    /// Idle: the Result state is left only through OnFinished or OnCloseDialog.
    /// </summary>
    private void UpdateResult() {
    
    }

    /// <summary>
    /// Logs the outcome only when both players are human, then sets Done in the same frame, so this
    /// state lasts one update.
    /// </summary>
    private void UpdateLogEvent() {
        Player challenger = MonoSingleton<GamePlayManager>.Instance.Players[playerA];
        Player defender = MonoSingleton<GamePlayManager>.Instance.Players[playerB];
        if (!challenger.IsAI && !defender.IsAI) {

            Dictionary<string,string> parameters = new Dictionary<string, string>();
            
            // GameID is the current GamesPlayed stat value, and Winner uses the same playerHealthA
            // > 0 test as OnFinished.
            parameters.Add ("GameID", Singleton<StatsManager>.Instance.Get(StatsManager.Field.GamesPlayed).ToString());
            parameters.Add ("Challenger", playerA.ToString());
            parameters.Add ("ChallengerName", MonoSingleton<GameSettings>.Instance.Characters[challenger.AvatarID].name);
            parameters.Add ("ChallengerHuman", (!challenger.IsAI).ToString());
            parameters.Add ("ChallengerHealth", playerHealthA.ToString());
            parameters.Add ("Defender", playerB.ToString());
            parameters.Add ("DefenderName", MonoSingleton<GameSettings>.Instance.Characters[defender.AvatarID].name);
            parameters.Add ("DefenderHuman", (!defender.IsAI).ToString());
            parameters.Add ("DefenderHealth", playerHealthB.ToString());
            parameters.Add ("Winner", (playerHealthA > 0 ? playerA : playerB).ToString());
            MonoSingletonAuto<EventTracker>.Instance.LogEvent(GetType().ToString(),parameters);

        }
        state = State.Done;
    }

    /// <summary>
    /// Dismissing the tutorial counts as finishing it only when sound effects are on and the
    /// tutorial voice-over is no longer playing; either way it stops the voice-over and starts the
    /// countdown.
    /// </summary>
    private void OnStartPressed() {
        if (Singleton<Options>.Instance.SFXEnabled && !AudioController.IsPlaying(kVOTutorial)){
            Singleton<StatsManager>.Instance.Increment(StatsManager.Field.FinishedSwordTutorial, 1);
            // Counts each of the seven tutorial stats that is above zero; the sword stat was just
            // incremented, so it always counts here. Example: bat and sword finished gives 2,
            // reported as 2 of 7.
            int tuts = 0;
            tuts += Singleton<StatsManager>.Instance.Get(StatsManager.Field.FinishedBatTutorial) > 0 ? 1:0;
            tuts += Singleton<StatsManager>.Instance.Get(StatsManager.Field.FinishedKrakenTutorial) > 0 ? 1:0;
            tuts += Singleton<StatsManager>.Instance.Get(StatsManager.Field.FinishedSpiderTutorial) > 0 ? 1:0;
            tuts += Singleton<StatsManager>.Instance.Get(StatsManager.Field.FinishedWhaleTutorial) > 0 ? 1:0;
            tuts += Singleton<StatsManager>.Instance.Get(StatsManager.Field.FinishedCannondTutorial) > 0 ? 1:0;
            tuts += Singleton<StatsManager>.Instance.Get(StatsManager.Field.FinishedSwordTutorial) > 0 ? 1:0;
            tuts += Singleton<StatsManager>.Instance.Get(StatsManager.Field.FinishedPirateKingTutorial) > 0 ? 1:0;
            const int MAX_TUTORIALS = 7;
            DebugLog.Print("Achievement: Scholar of the Seas {0}/{1}", tuts, MAX_TUTORIALS);
            MonoSingletonAuto<SocialManager>.Instance.ReportAchievement(SocialManager.ID.MiniGameTut, tuts, MAX_TUTORIALS);
        }
        AudioController.Stop(kVOTutorial);
        
        state = State.CountDown;
        MonoSingleton<GUIManager>.Instance.ShowCountDown(OnCountDownFinished);
    }

    /// <summary>
    /// Callback from ShowCountDown; as the first round begins it switches from the tutorial track
    /// to the game track.
    /// </summary>
    private void OnCountDownFinished() {
        state = State.Swipe;
        AudioController.Stop(kTutorialMusic);
        music = AudioController.Play(kGameMusic);
    }
    
    /// <summary>
    /// Called when the result screen closes. It either queues the pirate-king sequence and waits
    /// for OnCloseDialog, or goes straight to LogEvent; then it queues sending the loser to the
    /// hideout, stops the audio, and updates both players' duel counts and streaks.
    /// </summary>
    private void OnFinished() {
        MonoSingleton<PauseButton>.Instance.Hide();
        Player challenger = MonoSingleton<GamePlayManager>.Instance.Players[playerA];
        Player defender = MonoSingleton<GamePlayManager>.Instance.Players[playerB];

        // Fires only if the challenger was below kMinTreasuresToWin when the duel began and is at
        // or above it now; the three pirate-king actions are queued before the hideout action
        // below.
        if(playerATreasureBeforeDuel < GamePlayManager.kMinTreasuresToWin && challenger.TreasureCollected >= GamePlayManager.kMinTreasuresToWin) {
            MonoSingleton<GamePlayManager>.Instance.QueueAction(new PoofCharacterAction(playerA, true));
            MonoSingleton<GamePlayManager>.Instance.QueueAction(new PirateKingReadyAction(playerA, false));
            MonoSingleton<GamePlayManager>.Instance.QueueAction(new PirateKingMiniGame(playerA));
            MonoSingleton<GamePlayManager>.Instance.PirateKingReadyScreen(playerA, false, OnCloseDialog);
        } else {
            state = State.LogEvent;
        }

        // The loser is the side with no health left; SendToHideoutAction receives the loser first
        // and the winner second.
        Player winner;
        if (playerHealthA > 0) {
            MonoSingleton<GamePlayManager>.Instance.QueueAction(new SendToHideoutAction(playerB, playerA));
            winner = challenger;
        } else {
            MonoSingleton<GamePlayManager>.Instance.QueueAction(new SendToHideoutAction(playerA, playerB));
            winner = defender;
        }
        if (music != null) {
            music.Stop(3f);
        }
        if (vo != null) {
            vo.Stop(1f);
        }
        
        challenger.SwordDuels++;
        defender.SwordDuels++;

        // A win extends the winner's sword streak and zeroes the loser's.
        if (playerHealthA > 0) {
            challenger.SwordDuelsWon++;
            challenger.SwordWinStreak++;
            defender.SwordWinStreak = 0;
        } else {
            defender.SwordDuelsWon++;
            defender.SwordWinStreak++;
            challenger.SwordWinStreak = 0;
        }
        
        // Only a human winner advances the duels-won stat, which is reported against 15.
        if (!winner.IsAI) {
            int wonCount = Singleton<StatsManager>.Instance.Increment(StatsManager.Field.DuelsWon, 1);
            const int MAX_DUELS = 15;
            DebugLog.Print("Achievement: Privateer {0}/{1}", wonCount, MAX_DUELS);
            MonoSingletonAuto<SocialManager>.Instance.ReportAchievement(SocialManager.ID.Duels, wonCount, MAX_DUELS);
            
            // The test is == 3, so it fires on the win that brings the streak to exactly 3 and not
            // on later wins in the same streak.
            if (winner.AvatarID == 3 && winner.SwordWinStreak == 3) {
                DebugLog.Print ("Achievement: Swingin' Swords");
                MonoSingletonAuto<SocialManager>.Instance.ReportAchievement(SocialManager.ID.RustySkill, 1, 1);
            }
            if (winner.AvatarID == 1 && winner.DuelsWinStreak == 3) {
                DebugLog.Print ("Achievement: Swashbucklin' Sister");
                MonoSingletonAuto<SocialManager>.Instance.ReportAchievement(SocialManager.ID.EmmaSkill, 1, 1);
            }
        }
    }

    /// <summary>
    /// Swing callback from swords[1]. Health drops and the bars refresh only in the Attack state,
    /// while swords[0], the struck side's sword, always plays its hit reaction.
    /// </summary>
    private void DamagePlayerA() {
        if (state == State.Attack) {
            playerHealthA--;
            int avatarA = MonoSingleton<GamePlayManager>.Instance.Players[playerA].AvatarID;
            int avatarB = MonoSingleton<GamePlayManager>.Instance.Players[playerB].AvatarID;
            MonoSingleton<GUIManager>.Instance.ShowPlayerHealth(avatarA, playerHealthA, avatarB, playerHealthB, kMaxHealth);
        }
        swords[0].Hit();
    }

    /// <summary>
    /// Mirror of DamagePlayerA for swords[0]'s swing: it lowers B's health only in Attack and
    /// always plays the hit on swords[1], which is all the tutorial swing produces.
    /// </summary>
    private void DamagePlayerB() {
        if (state == State.Attack) {
            playerHealthB--;
            int avatarA = MonoSingleton<GamePlayManager>.Instance.Players[playerA].AvatarID;
            int avatarB = MonoSingleton<GamePlayManager>.Instance.Players[playerB].AvatarID;
            MonoSingleton<GUIManager>.Instance.ShowPlayerHealth(avatarA, playerHealthA, avatarB, playerHealthB, kMaxHealth);
        }
        swords[1].Hit();
    }

    /// <summary>
    /// Callback from the pirate-king ready screen opened in OnFinished; it takes the place of
    /// OnFinished's direct move to LogEvent.
    /// </summary>
    private void OnCloseDialog() {
        state = State.LogEvent;
    }


    private int playerA = -1;
    private int playerB = -1;
    /// <summary>
    /// Starts as Tutorial, the first enum member; the all-AI path in OnActivate sets Result
    /// instead.
    /// </summary>
    private State state;
    /// <summary>
    /// Shared by Swipe (round start and AI reaction), Evaluate (how long the markers show) and
    /// Attack; each phase expects it at 0 on entry.
    /// </summary>
    private float timer;
    private Vector3 swipeDirectionA;
    private Vector3 swipeDirectionB;
    private List<Sword> swords = new List<Sword>();
    private List<GameObject> swipeTargets = new List<GameObject>();
    private List<GameObject> checks = new List<GameObject>();
    private List<GameObject> crosses = new List<GameObject>();
    private AudioObject music;
    private AudioObject vo;
    private GameObject beachObject;
    private int playerHealthA = kMaxHealth;
    private int playerHealthB = kMaxHealth;
    private int playerATreasureBeforeDuel = 0;
    /// <summary>
    /// Per-round results set in UpdateSwipe and cleared when the next round's arrows appear.
    /// </summary>
    private bool successA = false;
    private bool successB = false;

    /// <summary>
    /// Step of the looping tutorial, from 0 to 8, advanced by OnTutorial and by OnSwipe.
    /// </summary>
    private int tutorialState = 0;
    private float tutorialTimer = 0;
}
