/*
 * Runs one treasure minigame as a turn action, stepping a state machine each frame through
 * tutorial, countdown, play, a finish delay, the result dialog and event logging. A treasureID of
 * -1 instead runs a game with no treasure at stake. A subclass supplies the game itself through
 * the abstract hooks, each called from its matching state. Human players go through the tutorial
 * screen, whose Ready callback starts the countdown, and the countdown's own callback starts play.
 * AI players skip to Finish after InitializeAI. After the finish delay the outcome updates the
 * player's treasures, queues follow-up actions and opens a dialog whose close callback moves on to
 * logging and Done.
 */
using UnityEngine;

/// <summary>
/// Minigame base class.
/// </summary>
public abstract class TreasureMiniGame : TurnAction
{
    /// <summary>
    /// Minigame states.
    /// </summary>
    protected enum State
    {
        /// <summary>
        /// Play normally moves down this list in order, though AI turns start at Finish. Done has
        /// no case in OnUpdate, because reaching it just makes OnUpdate return true.
        /// </summary>
        Tutorial,   /// < Tutorial 
        CountDown,  /// < CountDown
        GamePlay,   /// < GamePlay
        Finish,     /// < Finish
        Result,      /// < Result
        LogEvent,   /// < LogEvent
        Done        /// Done < Done & exit
    };

    /// <summary>
    /// Minigame current state.
    /// </summary>
    private State       state;

    /// <summary>
    /// Instruction text for minigame start.
    /// </summary>
    private string      instruction;

    /// <summary>
    /// The game timer.
    ///  Can be overriden by EndGame()
    /// </summary>
    protected float gameTimer;

    /// <summary>
    /// Initialize game.
    /// </summary>
    protected abstract void Initialize();

    /// <summary>
    /// Initialize Character AI .
    /// </summary>
    protected abstract void InitializeAI();

    /// <summary>
    /// Updates tutorial.
    /// </summary>
    protected abstract void OnTutorial();

    /// <summary>
    /// Callback when tutorial ends.
    /// </summary>
    protected abstract void OnTutorialEnd();

    /// <summary>
    /// Callback when game starts.
    /// </summary>
    protected abstract void OnStart();

    /// <summary>
    /// Updates minigame.
    ///  Set gameTimer to 0 to end game
    /// </summary>
    protected abstract void OnGamePlay();

    /// <summary>
    /// Callback when game ends.
    /// </summary>
    protected abstract void OnFinish();

    /// <summary>
    /// Callback we want to Log data out.
    /// </summary>
    protected abstract void OnLogEvent();

    /// <summary>
    /// Cleans up minigame.
    /// </summary>
    protected abstract void CleanUp();

    /// <summary>
    /// Determines whether if game is finished
    /// </summary>
    /// <returns>true if player meet ending condition</returns>
    protected abstract bool IsGameFinished();

    /// <summary>
    /// Determines if player score satisfy minigame winning condition
    /// </summary>
    /// <returns>true if player win</returns>
    protected abstract bool IsPlayerWinner();

    /// <summary>
    /// Voice clips for a won treasure that does not make the player Pirate King; the clip for the
    /// player's nth treasure is read at index n - 1.
    /// </summary>
    private readonly string[] kVoTreasureWin = new string[] {
            "vo_bb_treasure_win_1",
            "vo_bb_treasure_win_2",
            "vo_bb_treasure_win_3",
            "vo_bb_4chests_1"
    };

    /// <summary>
    /// The finish timer.
    ///  Delay before analyzing game result
    /// </summary>
    private float finishTimer = 2.5f;

    /// <summary>
    /// Index into GamePlayManager.Players; the -1 defaults are replaced by the constructor.
    /// </summary>
    protected int playerID = -1;
    /// <summary>
    /// When -1, UpdateFinish takes the branches that create or remove no treasure from a treasure
    /// slot.
    /// </summary>
    protected int treasureID = -1;
    /// <summary>
    /// Only stored here; subclasses read it, for example to pick their tuning.
    /// </summary>
    protected int difficulty = -1;

    /// <summary>
    /// gameTime seeds gameTimer, which UpdateGamePlay counts down in seconds; instruction is the
    /// text shown on the tutorial screen for human players.
    /// </summary>
    public TreasureMiniGame(int playerID, int treasureID, int difficulty, string instruction, float gameTime)
    {
        this.playerID = playerID;
        this.treasureID = treasureID;
        this.difficulty = difficulty;
        this.instruction = instruction;
        this.gameTimer = gameTime;
    }

    /// <summary>
    /// AI players skip tutorial, countdown and play, going straight to Finish, so InitializeAI must
    /// set whatever IsPlayerWinner reads. Humans get the tutorial screen with OnReadyPressed as its
    /// callback, and Initialize builds the game scene.
    /// </summary>
    protected sealed override void OnActivate()
    {
        if (MonoSingleton<GamePlayManager>.Instance.Players[playerID].IsAI)
        {
            state = State.Finish;
            InitializeAI();
        }
        else
        {
            state = State.Tutorial;
            MonoSingleton<GUIManager>.Instance.ShowTutorial(instruction, OnReadyPressed);
            MonoSingleton<GUIManager>.Instance.HidePlayerInfo();
            MonoSingleton<MovesLeft>.Instance.Hide();
            Initialize();

            // Stop board music
            AudioController.StopMusic();
        }
    }
    
    /// <summary>
    /// Runs the handler for the current state once per frame and reports completion to TurnAction
    /// once a handler has moved state to Done.
    /// </summary>
    protected sealed override bool OnUpdate()
    {
        switch (state)
        {
        case State.Tutorial:  UpdateTutorial();   break;
        case State.CountDown: UpdateCountDown();  break;
        case State.GamePlay:  UpdateGamePlay();   break;
        case State.Finish:    UpdateFinish();     break;
        case State.Result:    UpdateResult();     break;
        case State.LogEvent:  UpdateLogEvent();   break;
        }

        return (state == State.Done);
    }

    /// <summary>
    /// CleanUp runs for humans only, matching OnActivate, where Initialize runs only for them; the
    /// GUI hiding below runs for both.
    /// </summary>
    protected sealed override void OnCompleted()
    {
        // Remove when finished
        if (!MonoSingleton<GamePlayManager>.Instance.Players[playerID].IsAI)
        {
            // Call mini game cleanup
            CleanUp();

            // switch music
            AudioController.PlayMusicPlaylist();
        }

        MonoSingleton<GUIManager>.Instance.HideTutorial();
        MonoSingleton<GUIManager>.Instance.HideTimer();
        MonoSingleton<PlayerHealth>.Instance.Hide();
        MonoSingleton<GUIManager>.Instance.HideCountDown();
    }

    private void UpdateTutorial()
    {
        OnTutorial();
    }
    
    private void UpdateCountDown()
    {
        // Callback is called by CountDown itself
    }

    private void UpdateGamePlay()
    {
        // The timer is decremented before the end check, so the frame that crosses zero is the
        // last; e.g. 0.01 s left and a 0.02 s frame gives -0.01, which is clamped to 0 before
        // being shown and logged.
        gameTimer -= Time.deltaTime;

        if (gameTimer <= 0 || IsGameFinished())
        {
            // Low pass filter
            if (gameTimer < 0)
            {
                gameTimer = 0;
            }

            // State changes before OnFinish runs, so any GetState check made during or after
            // OnFinish already sees Finish.
            state = State.Finish;

            // Play finish sfx
            if (gameTimer <= 0)
            {
                // The go sound marks time running out only, not an early finish through
                // IsGameFinished.
                AudioController.Play("fx_countdown_go");
            }

            OnFinish();
        }
        else
        {
            OnGamePlay();
        }

        // Shown every frame, including the finishing one, so the display ends on the clamped
        // value.
        MonoSingleton<GUIManager>.Instance.ShowTimer(gameTimer);
    }

    /// <summary>
    /// Waits finishTimer (2.5 s) after play ends, then decides the outcome once: state becomes
    /// Result at once, so this block does not repeat. The outcome branches below open a dialog or
    /// notification whose close callback, OnCloseDialog, moves the game on to logging.
    /// </summary>
    private void UpdateFinish()
    {
        finishTimer -= Time.deltaTime;

        if (finishTimer <= 0)
        {
            state = State.Result;

            Player player = MonoSingleton<GamePlayManager>.Instance.Players[playerID];

            if (IsPlayerWinner())
            {
                if (treasureID != -1)
                {
                    AudioController.Play("muz_mg_win");

                    player.MiniGamesWon++;
                    player.TreasureCollected++;

                    Treasure treasure = MonoSingleton<GamePlayManager>.Instance.Treasures[treasureID];

                    // The cell is read before DestroyTreasure removes the treasure, and the player
                    // is then sent to that cell.
                    int cellID = treasure.CellID;
                    MonoSingleton<GamePlayManager>.Instance.DestroyTreasure(treasureID);

                    // Send player on top of hideout
                    player.SendTo(cellID, "Smoke_Return_Pop");

                    // Reaching exactly kMinTreasuresToWin queues the Pirate King sequence; staying
                    // below it plays the clip for this treasure and shows the win dialog.
                    if (player.TreasureCollected > GamePlayManager.kMinTreasuresToWin)
                    {
                        DebugLog.Error("Player {0} has more than {1} treasures!", playerID.ToString(), GamePlayManager.kMinTreasuresToWin);
                    }
                    else if(player.TreasureCollected == GamePlayManager.kMinTreasuresToWin)
                    {
                        // Pirate King
                        MonoSingleton<GamePlayManager>.Instance.QueueAction(new PoofCharacterAction(playerID, true));
                        // Queued in this order: the character poof, the ready action, then the
                        // Pirate King minigame, while the ready screen is shown now with
                        // OnCloseDialog.
                        MonoSingleton<GamePlayManager>.Instance.QueueAction(new PirateKingReadyAction(playerID, false));
                        MonoSingleton<GamePlayManager>.Instance.QueueAction(new PirateKingMiniGame(playerID));
                        MonoSingleton<GamePlayManager>.Instance.PirateKingReadyScreen(playerID, true, OnCloseDialog);
                    }
                    else
                    {
                        AudioController.Play(kVoTreasureWin[player.TreasureCollected - 1]);

                        if (player.IsAI)
                        {
                            MonoSingleton<AINotification>.Instance.Show(player.AvatarID, "$AIWinsTreasure0", "$AIWinsTreasure1", OnCloseDialog);
                        }
                        else
                        {
                            MonoSingleton<MiniGameTreasureWin>.Instance.Show(true, OnCloseDialog);
                        }
                    }

                    // Spawn new treasure if treasures are low
                    if (MonoSingleton<GamePlayManager>.Instance.Treasures.Count < GamePlayManager.kMinTreasuresSpawned)
                    {
                        // Counts the remaining treasures on land; the flag for NewTreasureAction,
                        // which the loss branch fills from IsLand, is true when land treasures are
                        // below kMinTreasuresSpawned / 2, integer division, so 5 gives 2.
                        int totalLandTreasures = 0;

                        // Find number of treasures on land
                        foreach (Treasure remainingTreasure in MonoSingleton<GamePlayManager>.Instance.Treasures)
                        {
                            if(MonoSingleton<Planet>.Instance.IsLand(remainingTreasure.CellID))
                                totalLandTreasures ++;
                        }

                        int landTreasures = GamePlayManager.kMinTreasuresSpawned / 2;

                        MonoSingleton<GamePlayManager>.Instance.QueueAction(new NewTreasureAction(totalLandTreasures < landTreasures));
                    }
                }
                else
                {
                    // Won with no treasure at stake: only audio and a dialog, with no change to
                    // the player's counts.
                    AudioController.Play("vo_bb_monster_win");

                    if (player.IsAI)
                    {
                        MonoSingleton<AINotification>.Instance.Show(player.AvatarID, "$AIBeatTheMonster0", "$AIBeatTheMonster1", OnCloseDialog);
                    }
                    else
                    {
                        MonoSingleton<MiniGameTreasureWin>.Instance.Show(false, OnCloseDialog);
                    }
                }
            }
            else
            {
                // Lost: the branch depends on whether a treasure was at stake, where the player
                // stands and what they hold.
                AudioController.Play("muz_mg_lose");

                if (treasureID != -1)
                {
                    // The lost treasure is removed and a replacement queued, on land if the cell
                    // it stood on was land.
                    Treasure treasure = MonoSingleton<GamePlayManager>.Instance.Treasures[treasureID];
                    int cellID = treasure.CellID;
                    MonoSingleton<GamePlayManager>.Instance.DestroyTreasure(treasureID);
                    MonoSingleton<GamePlayManager>.Instance.QueueAction(new NewTreasureAction(MonoSingleton<Planet>.Instance.IsLand(cellID)));

                    // Send player back to where they were
                    player.SendTo(cellID, "Smoke_Return_Pop");

                    AudioController.Play("vo_bb_treasure_lose");

                    if (player.IsAI)
                    {
                        MonoSingleton<AINotification>.Instance.Show(player.AvatarID, "$MonsterBeatAI0", "$MonsterBeatAI1", OnCloseDialog);
                    }
                    else
                    {
                        MonoSingleton<MiniGameTreasureLose>.Instance.Show(false, true, OnCloseDialog);
                    }
                }
                else if(MonoSingleton<Planet>.Instance.GetCell(player.CellID).playerID == playerID)
                {
                    // On player's hideout
                    if (player.IsAI)
                    {
                        // Losing on a cell owned by this player costs nothing beyond the dialog.
                        MonoSingleton<AINotification>.Instance.Show(player.AvatarID, "$MonsterBeatAI0", "$MonsterBeatAI1", OnCloseDialog);
                    }
                    else
                    {
                        MonoSingleton<MiniGameTreasureLose>.Instance.Show(false, true, OnCloseDialog);
                    }
                }
                else if (player.TreasureCollected > 0)
                {
                    // Losing elsewhere while holding treasure drops one: the count goes down, a
                    // treasure spawns on the player's current cell, and the player is queued back
                    // to the hideout; e.g. 2 held becomes 1.
                    player.TreasureCollected --;

                    Cell cell = MonoSingleton<Planet>.Instance.GetCell(player.CellID);
                    MonoSingleton<GamePlayManager>.Instance.SpawnTreasure(cell);

                    AudioController.Play("vo_bb_monster_lose");

                    if (player.IsAI)
                    {
                        MonoSingleton<AINotification>.Instance.Show(player.AvatarID, "$AILostTreasure0", "$AILostTreasure1", OnCloseDialog);
                    }
                    else
                    {
                        MonoSingleton<MiniGameTreasureLose>.Instance.Show(true, true, OnCloseDialog);
                    }

                    MonoSingleton<GamePlayManager>.Instance.QueueAction(new SendToHideoutAction(playerID));
                }
                else
                {
                    // Losing elsewhere with no treasure only sends the player back to the hideout.
                    AudioController.Play("vo_bb_monster_lose_notreas");

                    if (player.IsAI)
                    {
                        MonoSingleton<AINotification>.Instance.Show(player.AvatarID, "$MonsterBeatAI0", "$MonsterBeatAI1", OnCloseDialog);
                    }
                    else
                    {
                        MonoSingleton<MiniGameTreasureLose>.Instance.Show(false, true, OnCloseDialog);
                    }
                 
                    MonoSingleton<GamePlayManager>.Instance.QueueAction(new SendToHideoutAction(playerID));
                }
            }
        }
    }

    /// <summary>
    /// Nothing happens in Result; the dialog opened by UpdateFinish calls OnCloseDialog, which
    /// moves on to LogEvent.
    /// </summary>
    private void UpdateResult()
    {
    }

    /// <summary>
    /// Runs for one frame: logs and sets Done, so OnUpdate returns true in the same frame.
    /// </summary>
    private void UpdateLogEvent()
    {
        // Log info about the game
        OnLogEvent();

        state = State.Done;
    }
    
    /// <summary>
    /// Tutorial screen callback: enters CountDown, lets the subclass tidy the tutorial, starts the
    /// GUI countdown with OnCountDownFinished and shows the full timer before play.
    /// </summary>
    private void OnReadyPressed()
    {
        state = State.CountDown;

        // Disable tutorial
        OnTutorialEnd();

        MonoSingleton<GUIManager>.Instance.ShowCountDown(OnCountDownFinished);

        MonoSingleton<GUIManager>.Instance.ShowTimer(gameTimer);
    }

    /// <summary>
    /// Countdown callback: from here UpdateGamePlay runs each frame.
    /// </summary>
    private void OnCountDownFinished()
    {
        state = State.GamePlay;

        OnStart();
    }

    /// <summary>
    /// Dialog close callback for every outcome in UpdateFinish, moving the game from Result to
    /// logging.
    /// </summary>
    private void OnCloseDialog()
    {
        MonoSingleton<GUIManager>.Instance.HidePlayerHealth();

        state = State.LogEvent;
    }

    /// <summary>
    /// Lets subclasses tell which state they are in, for example to ignore hits once play has
    /// ended.
    /// </summary>
    protected State GetState()
    {
        return state;
    }
}
