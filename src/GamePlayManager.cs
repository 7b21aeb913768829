/*
 * Runs the turn loop of a four-seat board game played on the cells of a planet. A FIFO queue of
 * TurnAction objects is drained one step per frame in Update, and whenever it empties NextPlayer
 * moves to the next seat and enqueues that turn's actions. Treasures and duel, card and portal
 * indicators are created as scene objects, and their cell ids are kept in lists so the board can
 * be rebuilt. Save writes the round, per-seat stats, board lists, shared context values and the
 * pending queue as flat key/value entries. Load reads the same keys back and rebuilds queued
 * actions by reflection. Start must create the four Player components before it asks for file 1 to
 * load, because Load indexes Players by seat.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;

public sealed class GamePlayManager : MonoSingleton<GamePlayManager>, ISaveLoadAgent
{
    /// <summary>
    /// Prefab used by SpawnTreasure when Planet reports the cell as land; seaTreasureObject is used
    /// for every other cell.
    /// </summary>
    public GameObject       landTreasureObject;
    public GameObject       seaTreasureObject;
    
    /// <summary>
    /// Set once the music playlist has been started in Update, so the playlist is started only once
    /// for this manager.
    /// </summary>
    private bool            playMusic;
    /// <summary>
    /// Which minigame was queued last on land, and on sea in the next field. Both are seeded
    /// randomly in Awake and read by QueueTreasureMiniGame to make a repeat less likely.
    /// </summary>
    private bool            lastLandGameSpiders;
    private bool            lastSeaGameKraken;

    /// <summary>
    /// Pending turn steps. The head is updated every frame until it reports finished. The whole
    /// queue is saved, so a reload resumes at the head.
    /// </summary>
    private Queue<TurnAction> turnActions = new Queue<TurnAction>();

    /// <summary>
    /// Scene objects made by ShowDuelIcon, ShowCard and ShowPortal. These objects are not saved;
    /// only their cell ids in the location lists are.
    /// </summary>
    private List<GameObject> indicators = new List<GameObject>();

    // PROPERTIES ==============================================================

    public int CurrentPlayerID { get; set; }
    /// <summary>
    /// Starts at 1 in Awake and rises by one each time NextPlayer wraps from the last seat back to
    /// seat 0.
    /// </summary>
    public int Round { get; private set; }

    public List<Player> Players { get; set; }
    public List<Treasure> Treasures { get; set; }
    /// <summary>
    /// Saved and restored as plain ints. Load appends to it, so it depends on Awake having created
    /// an empty list.
    /// </summary>
    public List<int> Path { get; set; }

    /// <summary>
    /// Cell ids of the shown indicators, in creation order. Load replays each id through the
    /// matching Show method, which adds the id again, so these lists must be empty when Load runs.
    /// </summary>
    public List<int> DuelLocations { get; private set; }
    public List<int> CardLocations { get; private set; }
    public List<int> PortalLocations { get; private set; }
    
    public bool Paused { get; private set; }
    
    /// <summary>
    /// The game always has four seats. Seats beyond the chosen number of human players are filled
    /// by AI.
    /// </summary>
    public static readonly int   kMaxPlayers = 4;
    /// <summary>
    /// Used only as the default treasure count in Load and to split the fallback cells there.
    /// </summary>
    public static readonly int   kMinTreasuresSpawned = 3;
    /// <summary>
    /// NextPlayer checks this count to switch a turn from the normal spinner sequence to the Pirate
    /// King sequence.
    /// </summary>
    public static readonly int   kMinTreasuresToWin = 4;

    public static readonly float kDefaultTimeScale = 1.0f;
    /// <summary>
    /// Time scale used during AI turns, so AI turns play 1.5 times faster.
    /// </summary>
    public static readonly float kAITimeScale = 1.5f;

    /// <summary>
    /// Identifies the game-state file; Start loads file 1 and Update saves file 1.
    /// </summary>
    public int FileID()
    {
      return 1;
    }

    /// <summary>
    /// Each list is written as a count key followed by indexed keys, for example "path0", "path1".
    /// Load reads the count first to know how many indexed keys to fetch.
    /// </summary>
    public void Save()
    {
      Singleton<SaveLoadManager>.Instance.Write("round", this.Round);

      Singleton<SaveLoadManager>.Instance.Write("numPlayers", Singleton<GameContext>.Instance.Get("numPlayers", 1));
      // All four seats are written whatever numPlayers is. Seat 2's cell, for example, goes to
      // "playerCellID2".
      for (int i = 0; i < GamePlayManager.kMaxPlayers; ++i)
      {
        string iString = i.ToString();

        Player player = this.Players[i];
        Singleton<SaveLoadManager>.Instance.Write("playerAvatarID" + iString, player.AvatarID);
        Singleton<SaveLoadManager>.Instance.Write("playerCellID" + iString, player.CellID);
        Singleton<SaveLoadManager>.Instance.Write("playerTreasureCollected" + iString, player.TreasureCollected);
        Singleton<SaveLoadManager>.Instance.Write("playerCardsDrawn" + iString, player.CardsDrawn);
        Singleton<SaveLoadManager>.Instance.Write("playerTeleportsUsed" + iString, player.TeleportsUsed);
        Singleton<SaveLoadManager>.Instance.Write("playerMiniGamesWon" + iString, player.MiniGamesWon);
        Singleton<SaveLoadManager>.Instance.Write("playerCannonDuels" + iString, player.CannonDuels);
        Singleton<SaveLoadManager>.Instance.Write("playerCannonDuelsWon" + iString, player.CannonDuelsWon);
        Singleton<SaveLoadManager>.Instance.Write("playerCannonWinStreak" + iString, player.CannonWinStreak);
        Singleton<SaveLoadManager>.Instance.Write("playerSwordDuels" + iString, player.SwordDuels);
        Singleton<SaveLoadManager>.Instance.Write("playerSwordDuelsWon" + iString, player.SwordDuelsWon);
        Singleton<SaveLoadManager>.Instance.Write("playerSwordWinStreak" + iString, player.SwordWinStreak);
        // Bools are stored as 1 or 0, because Load treats only 1 as true.
        Singleton<SaveLoadManager>.Instance.Write("playerIsAI" + iString, (player.IsAI) ? 1 : 0);
        Singleton<SaveLoadManager>.Instance.Write("hasFacedKing" + iString, (player.HasFacedKing) ? 1 : 0);
        Singleton<SaveLoadManager>.Instance.Write("hasTouchedLand" + iString, (player.HasTouchedLand) ? 1 : 0);
        // Load fills the existing EventHistory array without resizing it, so the saved length must
        // fit the array a fresh Player has.
        Singleton<SaveLoadManager>.Instance.Write("numEvents" + iString, Players[i].EventHistory.Length);
        for (int e = 0; e < Players[i].EventHistory.Length; ++e)
        {
          // Each event is stored as its enum's integer value.
          Singleton<SaveLoadManager>.Instance.Write("playerEventHistory" + iString + "_" + e.ToString(), (int)Players[i].EventHistory[e]);
        }
        Singleton<SaveLoadManager>.Instance.Write("playerEventIndex" + iString, Players[i].EventIndex);
      }
      
      Singleton<SaveLoadManager>.Instance.Write("numTreasures", Treasures.Count);
      for (int i = 0; i < Treasures.Count; ++i)
      {
        Singleton<SaveLoadManager>.Instance.Write("treasureCellID" + i.ToString(), Treasures[i].CellID);
      }
      
      Singleton<SaveLoadManager>.Instance.Write("pathLength", Path.Count);
      for (int i = 0; i < Path.Count; ++i)
      {
        Singleton<SaveLoadManager>.Instance.Write("path" + i.ToString(), Path[i]);
      }
      
      Singleton<SaveLoadManager>.Instance.Write("duelLocations", DuelLocations.Count);
      for (int i = 0; i < DuelLocations.Count; ++i)
      {
        Singleton<SaveLoadManager>.Instance.Write("duelLocation" + i.ToString(), DuelLocations[i]);
      }

      Singleton<SaveLoadManager>.Instance.Write("cardLocations", CardLocations.Count);
      for (int i = 0; i < CardLocations.Count; ++i)
      {
        Singleton<SaveLoadManager>.Instance.Write("cardLocation" + i.ToString(), CardLocations[i]);
      }

      Singleton<SaveLoadManager>.Instance.Write("portalLocations", PortalLocations.Count);
      for (int i = 0; i < PortalLocations.Count; ++i)
      {
        Singleton<SaveLoadManager>.Instance.Write("portalLocation" + i.ToString(), PortalLocations[i]);
      }

      Singleton<SaveLoadManager>.Instance.Write("currentPlayer", this.CurrentPlayerID);
      Singleton<SaveLoadManager>.Instance.Write("diceRoll", Singleton<GameContext>.Instance.Get("diceRoll", 1));
      
      Singleton<SaveLoadManager>.Instance.Write("triggeredDuelTutorial", Singleton<GameContext>.Instance.Get("triggeredDuelTutorial", 0));
      Singleton<SaveLoadManager>.Instance.Write("supercardGiven", Singleton<GameContext>.Instance.Get("supercardGiven", 0));
      Singleton<SaveLoadManager>.Instance.Write("pirateKingAttempt", Singleton<GameContext>.Instance.Get("pirateKingAttempt", 0));
      Singleton<SaveLoadManager>.Instance.Write("pirateKingSpeedModifier", Singleton<GameContext>.Instance.Get("pirateKingSpeedModifier", 1.0f));

      // Gold pile healths are copied verbatim from GameContext under the same key names, so Load
      // can set them back without any mapping.
      int pileCount = Singleton<GameContext>.Instance.Get("numGoldPiles", 0);
      Singleton<SaveLoadManager>.Instance.Write("numGoldPiles", pileCount);
      for (int p = 0; p < pileCount; ++p)
      {
        string key = "goldPileHealth" + p.ToString();
        Singleton<SaveLoadManager>.Instance.Write(key, Singleton<GameContext>.Instance.Get(key, 0));
      }

      // ToArray keeps queue order with the head first, so "turnAction0" is the action that resumes
      // first.
      TurnAction[] actionsArray = turnActions.ToArray();
      Singleton<SaveLoadManager>.Instance.Write("numActions", actionsArray.Length);
      for (int i = 0; i < actionsArray.Length; ++i)
      {
        // Format: the type name, then, if there are init params, '^' and each param as value, '<',
        // type name, ','. An action with params {2} becomes "Name^2<System.Int32,". Values must
        // not contain '^', '<' or ',' because Load splits on those characters.
        string actionType = actionsArray[i].GetType().ToString();
        object[] initParams = actionsArray[i].GetInitParams();
        // A null result writes the bare type name, which makes Load call the parameterless
        // constructor.
        if (initParams != null)
        {
          // Append the init parameters
          actionType += '^';
          for (int p = 0; p < initParams.Length; ++p)
          {
            actionType += initParams[p].ToString();

            // Append the parameter type, so we can parse it
            actionType += '<';
            actionType += initParams[p].GetType().ToString();

            actionType += ',';
          }
        }
        Singleton<SaveLoadManager>.Instance.Write("turnAction" + i.ToString(), actionType);
      }
    }

    /// <summary>
    /// Every read has a default that matches a fresh game, such as avatar equal to the seat index
    /// and the seat's hideout cell. Players must already hold four entries.
    /// </summary>
    public void Load()
    {
      this.Round = Singleton<SaveLoadManager>.Instance.Read("round", 1);

      Singleton<GameContext>.Instance.Set("numPlayers", Singleton<SaveLoadManager>.Instance.Read("numPlayers", 1));
      for (int i = 0; i < GamePlayManager.kMaxPlayers; ++i)
      {
        string iString = i.ToString();
        int avatarID = Singleton<SaveLoadManager>.Instance.Read("playerAvatarID" + iString, i);
        int cellID = Singleton<SaveLoadManager>.Instance.Read("playerCellID" + iString, MonoSingleton<GameSettings>.Instance.HideoutLocations[i]);

        // Sets the start tile before Initialize, the same order Start uses for a new game.
        MonoSingleton<Planet>.Instance.SetStartTile(i, MonoSingleton<GameSettings>.Instance.Characters[avatarID].tileStart);
        Players[i].Initialize(avatarID, cellID);
        Players[i].TreasureCollected = Singleton<SaveLoadManager>.Instance.Read("playerTreasureCollected" + iString, 0);
        Players[i].CardsDrawn = Singleton<SaveLoadManager>.Instance.Read("playerCardsDrawn" + iString, 0);
        Players[i].TeleportsUsed = Singleton<SaveLoadManager>.Instance.Read("playerTeleportsUsed" + iString, 0);
        Players[i].MiniGamesWon = Singleton<SaveLoadManager>.Instance.Read("playerMiniGamesWon" + iString, 0);
        Players[i].CannonDuels = Singleton<SaveLoadManager>.Instance.Read("playerCannonDuels" + iString, 0);
        Players[i].CannonDuelsWon = Singleton<SaveLoadManager>.Instance.Read("playerCannonDuelsWon" + iString, 0);
        Players[i].CannonWinStreak = Singleton<SaveLoadManager>.Instance.Read("playerCannonWinStreak" + iString, 0);
        Players[i].SwordDuels = Singleton<SaveLoadManager>.Instance.Read("playerSwordDuels" + iString, 0);
        Players[i].SwordDuelsWon = Singleton<SaveLoadManager>.Instance.Read("playerSwordDuelsWon" + iString, 0);
        Players[i].SwordWinStreak = Singleton<SaveLoadManager>.Instance.Read("playerSwordWinStreak" + iString, 0);
        Players[i].IsAI = Singleton<SaveLoadManager>.Instance.Read("playerIsAI" + iString, 0) == 1;
        Players[i].HasFacedKing = Singleton<SaveLoadManager>.Instance.Read("hasFacedKing" + iString, 0) == 1;
        Players[i].HasTouchedLand = Singleton<SaveLoadManager>.Instance.Read("hasTouchedLand" + iString, 0) == 1;

        int numEvents = Singleton<SaveLoadManager>.Instance.Read("numEvents" + iString, 0);
        // Writes the saved events into the existing array by index.
        for (int e = 0; e < numEvents; ++e)
        {
          Players[i].EventHistory[e] = (Player.Events)Singleton<SaveLoadManager>.Instance.Read("playerEventHistory" + iString + "_" + e.ToString(), 0);
        }
        Players[i].EventIndex = Singleton<SaveLoadManager>.Instance.Read("playerEventIndex" + iString, 0);
      }
      
      // If the count key is missing, three treasures are restored.
      int numTreasures = Singleton<SaveLoadManager>.Instance.Read("numTreasures", kMinTreasuresSpawned);
      for (int i = 0; i < numTreasures; ++i)
      {
        // A missing key yields -1. When GetCell returns null for the id, the block below picks a
        // replacement cell.
        int cellID = Singleton<SaveLoadManager>.Instance.Read("treasureCellID" + i.ToString(), -1);
        
        Cell cell = MonoSingleton<Planet>.Instance.GetCell(cellID);
        if (cell == null)
        {
          DebugLog.Error("Invalid treasure location in save file!");
          // Just give them a starting treasure at one of the 'good' locations
          cell = MonoSingleton<Planet>.Instance.GetGood4TreasureLandCell(i < kMinTreasuresSpawned / 2);
        }
        
        // SpawnTreasure appends to Treasures, so the treasure indices match the saved order.
        SpawnTreasure(cell);
      }
      
      int pathLength = Singleton<SaveLoadManager>.Instance.Read("pathLength", 0);
      for (int i = 0; i < pathLength; ++i)
      {
        Path.Add(Singleton<SaveLoadManager>.Instance.Read("path" + i.ToString(), 0));
      }
      
      int duelLocations = Singleton<SaveLoadManager>.Instance.Read("duelLocations", 0);
      for (int i = 0; i < duelLocations; ++i)
      {
        Cell cell = MonoSingleton<Planet>.Instance.GetCell(Singleton<SaveLoadManager>.Instance.Read("duelLocation" + i.ToString(), 0));
        // ShowDuelIcon adds the id back into DuelLocations as well as creating the icon.
        ShowDuelIcon(cell);
      }

      int cardLocations = Singleton<SaveLoadManager>.Instance.Read("cardLocations", 0);
      for (int i = 0; i < cardLocations; ++i)
      {
        Cell cell = MonoSingleton<Planet>.Instance.GetCell(Singleton<SaveLoadManager>.Instance.Read("cardLocation" + i.ToString(), 0));
        ShowCard(cell);
      }

      int portalLocations = Singleton<SaveLoadManager>.Instance.Read("portalLocations", 0);
      for (int i = 0; i < portalLocations; ++i)
      {
        Cell cell = MonoSingleton<Planet>.Instance.GetCell(Singleton<SaveLoadManager>.Instance.Read("portalLocation" + i.ToString(), 0));
        ShowPortal(cell);
      }

      // -1 is the "no seat active yet" value that Awake sets, so the default time scale applies in
      // that case.
      this.CurrentPlayerID = Singleton<SaveLoadManager>.Instance.Read("currentPlayer", 0);
      if (this.CurrentPlayerID == -1)
      {
        Time.timeScale = kDefaultTimeScale;
      }
      else
      {
        // Restores the faster AI speed if the turn was saved during an AI seat.
        Time.timeScale = Players[this.CurrentPlayerID].IsAI ? kAITimeScale : kDefaultTimeScale;
      }
      Singleton<GameContext>.Instance.Set("diceRoll", Singleton<SaveLoadManager>.Instance.Read("diceRoll", 1));
      
      Singleton<GameContext>.Instance.Set("triggeredDuelTutorial", Singleton<SaveLoadManager>.Instance.Read("triggeredDuelTutorial", 0));
      Singleton<GameContext>.Instance.Set("supercardGiven", Singleton<SaveLoadManager>.Instance.Read("supercardGiven", 0));
      Singleton<GameContext>.Instance.Set("pirateKingAttempt", Singleton<SaveLoadManager>.Instance.Read("pirateKingAttempt", 0));
      Singleton<GameContext>.Instance.Set("pirateKingSpeedModifier", Singleton<SaveLoadManager>.Instance.Read("pirateKingSpeedModifier", 1.0f));

      int pileCount = Singleton<SaveLoadManager>.Instance.Read("numGoldPiles", 0);
      Singleton<GameContext>.Instance.Set("numGoldPiles", pileCount);
      for (int p = 0; p < pileCount; ++p)
      {
        string key = "goldPileHealth" + p.ToString();
        Singleton<GameContext>.Instance.Set(key, Singleton<SaveLoadManager>.Instance.Read(key, 0));
      }

      int numActions = Singleton<SaveLoadManager>.Instance.Read("numActions", 0);
      for (int i = 0; i < numActions; ++i)
      {
        string actionType = Singleton<SaveLoadManager>.Instance.Read("turnAction" + i.ToString(), string.Empty);

        // Initialize with any parameters
        string[] splits = actionType.Split('^');
        if (splits.Length > 1)
        {
          List<object> initParams = new List<object>();

          // The trailing comma leaves an empty final token. That token has no '<' and is skipped
          // below.
          string[] parsedParams = splits[1].Split(',');
          for (int p = 0; p < parsedParams.Length; ++p)
          {
            // "2<System.Int32" splits into "2" and "System.Int32", which matches
            // typeof(int).ToString().
            string[] splitParams = parsedParams[p].Split('<');
            if (splitParams.Length > 1)
            {
              // The split params have the "variable, type" pair.
              if (typeof(int).ToString() == splitParams[1])
              {
                initParams.Add(int.Parse(splitParams[0]));
              }
              else if (typeof(float).ToString() == splitParams[1])
              {
                initParams.Add(float.Parse(splitParams[0]));
              }
              else if (typeof(bool).ToString() == splitParams[1])
              {
                initParams.Add(bool.Parse(splitParams[0]));
              }
              else if (typeof(string).ToString() == splitParams[1])
              {
                initParams.Add(splitParams[0]);
              }
              else
              {
                // The unsupported value is logged and dropped, so the constructor receives fewer
                // arguments than were saved.
                DebugLog.Error("Parsing of type " + splitParams[1] + " not supported!");
              }
            }
          }

          object[] parameters = initParams.ToArray();
          // The type is resolved from its saved name, and Activator picks the constructor that
          // matches the parsed argument types in order.
          turnActions.Enqueue((TurnAction)Activator.CreateInstance(Type.GetType(splits[0]), parameters));
        }
        else
        {
          turnActions.Enqueue((TurnAction)Activator.CreateInstance(Type.GetType(actionType)));
        }
      }
    }

    /// <summary>
    /// Sets empty state and registers for save/load. Players are created later, in Start.
    /// </summary>
    private void Awake()
    {
      Singleton<SaveLoadManager>.Instance.Register(this);

      // Initialize players and cells
      CurrentPlayerID = -1;
      Round = 1;
      Players = new List<Player>(kMaxPlayers);
      Treasures = new List<Treasure>();
      Path = new List<int>();
      DuelLocations = new List<int>();
      CardLocations = new List<int>();
      PortalLocations = new List<int>();

      Paused = false;

      // Each flag starts true with probability 0.5.
      lastLandGameSpiders = UnityEngine.Random.value > 0.5f;
      lastSeaGameKraken = UnityEngine.Random.value > 0.5f;
    }

    private void OnDestroy()
    {
      Singleton<SaveLoadManager>.Instance.Unregister(this);
    }

    /// <summary>
    /// If the state is not GamePlay here, the method returns before any Player objects are created.
    /// </summary>
    private void Start()
    {
      // Don't start until the gameplay state is ready
      if (MonoSingletonAuto<GameStateManager>.Instance.CurrentState != GameStateManager.State.GamePlay) return;

      for (int i = 0; i < kMaxPlayers; ++i)
      {
        // Each Player lives on its own child object under this manager.
        GameObject playerObject = new GameObject("Player_" + i);
        playerObject.transform.parent = transform;
        Player player = playerObject.AddComponent<Player>();
        Players.Add(player);
      }

      // A loadSavedGame value of 1 restores file 1; any other value starts a new game.
      if (Singleton<GameContext>.Instance.Get("loadSavedGame", 0) == 1)
      {
        Singleton<SaveLoadManager>.Instance.Load(1);
      }
      else
      {
        // Defaults to four, meaning all seats are human.
        int numHumanPlayers = Singleton<GameContext>.Instance.Get("numPlayers", kMaxPlayers);
        for (int i = 0; i < kMaxPlayers; i++)
        {
          int avatarID = Singleton<GameContext>.Instance.Get("avatarID" + i, i);
          int cellID = MonoSingleton<GameSettings>.Instance.HideoutLocations[i];

          MonoSingleton<Planet>.Instance.SetStartTile(i, MonoSingleton<GameSettings>.Instance.Characters[avatarID].tileStart);
          Players[i].Initialize(avatarID, cellID);
          
          // With numPlayers 2, seats 0 and 1 are human and seats 2 and 3 are AI.
          Players[i].IsAI = (i >= numHumanPlayers);
        }
        
        for (int i = 0; i < kMaxPlayers; ++i)
        {
          // Four treasures are placed, and the argument alternates by seat parity: true for seats
          // 0 and 2, false for seats 1 and 3.
          Cell TreasureLandingCell = MonoSingleton<Planet>.Instance.GetGood4TreasureLandCell((i % 2 == 0) ? true : false);
          SpawnTreasure(TreasureLandingCell);
        }

        // The first action of a new game. The queue is non-empty, so Update runs it before any
        // NextPlayer call.
        turnActions.Enqueue(new IntroTutorialAction());

        Singleton<StatsManager>.Instance.Increment(StatsManager.Field.GamesPlayed, 1);

        // The analytics game id is the GamesPlayed count right after it has been incremented.
        Dictionary<string, string> headers = new Dictionary<string, string>();
        headers.Add("GameID", Singleton<StatsManager>.Instance.Get(StatsManager.Field.GamesPlayed).ToString());
        headers.Add("NumPlayers", numHumanPlayers.ToString());
        for (int i = 0; i < kMaxPlayers; ++i)
        {
          headers.Add("Player" + i, MonoSingleton<GameSettings>.Instance.Characters[Players[i].AvatarID].name);
          headers.Add("Human" + i, (!Players[i].IsAI).ToString());
        }
        MonoSingletonAuto<EventTracker>.Instance.LogEvent("NewGame", headers);
      }
    }

    private void Update()
    {
      // Don't start until the gameplay state is ready
      if (MonoSingletonAuto<GameStateManager>.Instance.CurrentState != GameStateManager.State.GamePlay ||
          MonoSingletonAuto<GameStateManager>.Instance.Loading) return;

      // Waits until an AudioController exists, then starts the playlist a single time.
      if (!playMusic && SingletonMonoBehaviour<AudioController>.DoesInstanceExist())
      {
        AudioController.PlayMusicPlaylist();
        playMusic = true;
      }

      if (turnActions.Count > 0)
      {
        TurnAction action = turnActions.Peek();
        // Only the head action runs. A finished head is dequeued before saving, so the saved queue
        // starts at the next pending step.
        if (action.IsFinished())
        {
          turnActions.Dequeue();

          Singleton<SaveLoadManager>.Instance.Save(0); // User settings
          Singleton<SaveLoadManager>.Instance.Save(1); // Game state

          // Runs after every finished action, once the game has been saved.
          Resources.UnloadUnusedAssets();
        }
        else 
        {
          // Assumption: If 'action' is not finished, then it will be the starting point
          // if the game was loaded from a save.
          action.Update();
        }
      }
      else
      {
        // An empty queue means the turn is over, so the next seat's actions are enqueued and run
        // from the next frame.
        NextPlayer();
      }
    }

    /// <summary>
    /// Advances the seat and queues that seat's turn. From seat 3 the seat wraps to 0 and Round
    /// goes, for example, from 1 to 2.
    /// </summary>
    private void NextPlayer()
    {
      ++CurrentPlayerID;
      if (CurrentPlayerID >= kMaxPlayers)
      {
        CurrentPlayerID = 0;
        Round++;
      }

      Players[CurrentPlayerID].OnNewTurn();
      
      Time.timeScale = Players[CurrentPlayerID].IsAI ? kAITimeScale : kDefaultTimeScale;

      MonoSingleton<Planet>.Instance.HighlightPlayer(CurrentPlayerID);

      turnActions.Enqueue(new PlayerReadyAction(CurrentPlayerID));

      // A seat holding at least four treasures gets the Pirate King sequence instead of the
      // spinner and move analysis.
      if (Players[CurrentPlayerID].TreasureCollected >= kMinTreasuresToWin)
      {
        turnActions.Enqueue(new PirateKingReadyAction(CurrentPlayerID, true));
        turnActions.Enqueue(new PoofCharacterAction(CurrentPlayerID, true));
        turnActions.Enqueue(new PirateKingReadyAction(CurrentPlayerID, false));
        turnActions.Enqueue(new PirateKingMiniGame(CurrentPlayerID));
      }
      else 
      {
        turnActions.Enqueue(new SpinnerMiniGame());
        turnActions.Enqueue(new AnalyseMoveAction());
      }
    }
    
    /// <summary>
    /// Marks the cell occupied, builds a holder with a Treasure component, and attaches a land or
    /// sea prefab instance as its child. The returned Treasure is also appended to Treasures.
    /// </summary>
    public Treasure SpawnTreasure(Cell cell)
    {
      MonoSingleton<Planet>.Instance.SetCellEmpty(cell.id, false);
      
      GameObject treasureHolder = new GameObject("Treasure");
      treasureHolder.transform.parent = transform;
      Treasure treasure = treasureHolder.AddComponent<Treasure>();
      Treasures.Add(treasure);
      
      GameObject treasureObject = (GameObject)Instantiate((MonoSingleton<Planet>.Instance.IsLand(cell.id) ? landTreasureObject : seaTreasureObject));
      treasure.treasureObject = treasureObject;
      treasureObject.transform.parent = treasureHolder.transform;
      
      Vector3 up = Vector3.up;
      // FromToRotation turns up onto the direction of cell.center, so newRot * up is the unit
      // vector toward the cell. The treasure sits at distance 1 from the origin, facing outward.
      Quaternion newRot = Quaternion.FromToRotation(up, cell.center);
      treasure.transform.position = newRot * up;
      treasure.transform.rotation = newRot;
      treasure.CellID = cell.id;
      
      return treasure;
    }
    
    /// <summary>
    /// treasureID is a list index. Removing one entry shifts later indices down, so removing index
    /// 1 from [A, B, C] leaves C at index 1.
    /// </summary>
    public void DestroyTreasure(int treasureID)
    {
      Treasure treasure = Treasures[treasureID];
      
      // Frees the cell so it reads as empty again.
      MonoSingleton<Planet>.Instance.SetCellEmpty(treasure.CellID, true);
      
      Treasures.RemoveAt(treasureID);
      Destroy(treasure.gameObject);
    }
    
    public void ShowDuelIcon(Cell cell)
    {
      DuelLocations.Add(cell.id);
      
      // Pushes the icon out along the cell's direction to 1.5 times the cell center's distance;
      // ShowCard uses 1.1.
      Vector3 pos = cell.center * 1.5f;
      Quaternion rot = Quaternion.FromToRotation(Vector3.up, pos);
      
      GameObject prop = MonoSingleton<PropManager>.Instance.CreateProp("DuelIcon", pos, rot);
      indicators.Add(prop);
    }

    public void ShowCard(Cell cell)
    {
      CardLocations.Add(cell.id);

      Vector3 pos = cell.center * 1.1f;
      Quaternion rot = Quaternion.FromToRotation(Vector3.up, pos);
      
      GameObject prop = MonoSingleton<PropManager>.Instance.CreateProp("CardIcon", pos, rot);
      indicators.Add(prop);
    }

    public void ShowPortal(Cell cell)
    {
      PortalLocations.Add(cell.id);

      Vector3 pos = cell.center;
      Quaternion rot = new Quaternion();
      // Forward follows cell.direction and up points out from the planet. The extra -90° turn
      // about that outward axis sets the portal's final heading.
      rot.SetLookRotation(cell.direction, pos);
      rot = Quaternion.AngleAxis(-90.0f, pos) * rot;

      // Cells with six sides get the hex portal; any other side count gets the pentagon portal.
      string prefabName = (cell.sides == 6) ? "Portal_Hex" : "Portal_Pent";
      indicators.Add(MonoSingleton<VFXManager>.Instance.CreateWorldEffect(prefabName, pos, rot));
    }
    
    public void HideCards()
    {
      // Matches are collected first and removed in a second loop, because removing from a List
      // inside its own foreach throws.
      List<GameObject> toDelete = new List<GameObject>();

      foreach (GameObject indicator in indicators)
      {
        // Only props tagged "CardIcon" are removed; CardLocations is cleared too, so a later save
        // does not recreate them.
        if (indicator.CompareTag("CardIcon"))
        {
          toDelete.Add(indicator);
        }
      }

      foreach (GameObject indicator in toDelete)
      {
        indicators.Remove(indicator);
        Destroy(indicator);
      }
      CardLocations.Clear();
    }

    /// <summary>
    /// Destroys every indicator and clears all three location lists, so a save made afterwards
    /// restores no indicators.
    /// </summary>
    public void HideIndicators()
    {
      for (int i = 0; i < indicators.Count; ++i)
      {
        Destroy(indicators[i]);
      }
      indicators.Clear();
      
      MonoSingleton<GamePlayManager>.Instance.DuelLocations.Clear();
      MonoSingleton<GamePlayManager>.Instance.CardLocations.Clear();
      MonoSingleton<GamePlayManager>.Instance.PortalLocations.Clear();
    }

    /// <summary>
    /// Appends to the tail, so the new action runs after everything already pending.
    /// </summary>
    public void QueueAction(TurnAction newAction)
    {
      turnActions.Enqueue(newAction);
    }

    /// <summary>
    /// Land or sea is decided by the player's current cell. A repeat of the last game happens only
    /// when randomizer &lt; 0.2, and a switch happens otherwise. If the last land game was bats and
    /// randomizer is 0.5, spiders are queued; if it was spiders and randomizer is 0.5, bats are
    /// queued.
    /// </summary>
    public void QueueTreasureMiniGame(int playerID, int treasureID, int difficulty)
    {
      Player player = Players[playerID];

      // Run a randomizer on the kind of minigame
      float randomizer = UnityEngine.Random.value;
      if (MonoSingleton<Planet>.Instance.IsLand(player.CellID))
      {
        if ((!lastLandGameSpiders && randomizer >= 0.2f) || (lastLandGameSpiders && randomizer < 0.2f))
        {
          turnActions.Enqueue(new SpiderMiniGame(playerID, treasureID, difficulty));
          DebugLog.Print("Next Game: Spiders!  Randomizer = " + randomizer);
          lastLandGameSpiders = true;
        }
        else
        {
          turnActions.Enqueue(new BatMiniGame(playerID, treasureID, difficulty));
          lastLandGameSpiders = false;
          DebugLog.Print("Next Game: Bats!  Randomizer = " + randomizer);
        }
      }
      else
      {
        if ((!lastSeaGameKraken && randomizer >= 0.2f) || (lastSeaGameKraken && randomizer < 0.2f))
        {
          turnActions.Enqueue(new KrakenMiniGame(playerID, treasureID, difficulty));
          lastSeaGameKraken = true;
          DebugLog.Print("Next Game: Kraken!  Randomizer = " + randomizer);
        }
        else
        {
          turnActions.Enqueue(new WhaleMiniGame(playerID, treasureID, difficulty));
          lastSeaGameKraken = false;
          DebugLog.Print("Next Game: Whale!  Randomizer = " + randomizer);
        }
      }

      // Records the minigame in the player's event history once either game is queued.
      player.TriggeredEvent(Player.Events.MiniGame);
    }
    
    /// <summary>
    /// Call only while a seat is active; at -1 the list index is out of range.
    /// </summary>
    public Player GetCurrentPlayer()
    {
      return Players[CurrentPlayerID];
    }
    
    /// <summary>
    /// Scans the four seats starting at the current one. The strict &gt; means a tie goes to the
    /// seat reached first from the current seat: with current seat 2 and seats 2 and 0 both at 3
    /// treasures, seat 2 wins. Returns -1 when nobody has any treasure or no seat is active.
    /// </summary>
    public int GetWinningPlayerID()
    {
      int currentPlayer = CurrentPlayerID;
      int winningPlayer = -1;
      int maxTreasures = 0;
      
      // CurrentPlayerID is -1 at game over
      if (currentPlayer != -1)
      {
        for (int i = 0; i < kMaxPlayers; ++i)
        {
          if (Players[currentPlayer].TreasureCollected > maxTreasures)
          {
            maxTreasures = Players[currentPlayer].TreasureCollected;
            winningPlayer = currentPlayer;
          }
          
          currentPlayer = (currentPlayer + 1) % kMaxPlayers;
        }
      }
      
      return winningPlayer;
    }
    
    public void PauseGame(bool pause)
    {
      Paused = pause;
      if (pause)
      {
        MonoSingleton<InputManager>.Instance.Disable();
        
        // A time scale of 0 freezes time-scaled updates. Only the "Pause" audio category keeps
        // playing while music and effects are paused.
        Time.timeScale = 0.0f;

        AudioController.PauseCategory("_MUSIC");
        AudioController.PauseCategory("_SFX");
        AudioController.UnpauseCategory("Pause");
      }
      else
      {
        MonoSingleton<InputManager>.Instance.Enable();
        
        // Restore timescale
        if (CurrentPlayerID == -1)
        {
          Time.timeScale = kDefaultTimeScale;
        }
        else
        {
          Time.timeScale = Players[CurrentPlayerID].IsAI ? kAITimeScale : kDefaultTimeScale;
        }

        AudioController.UnpauseCategory("_MUSIC");
        AudioController.UnpauseCategory("_SFX");
      }
    }

    /// <summary>
    /// AI seats get a voice line and a notification; human seats get the four-treasure screen. Both
    /// paths pass onComplete to the screen they show.
    /// </summary>
    public void PirateKingReadyScreen(int playerID, bool treasureMiniGame, Action onComplete)
    {
      if (Players[playerID].IsAI)
      {
        AudioController.Play("vo_bb_4chests_repeat");
        int avatarID = Players[playerID].AvatarID;

        MonoSingleton<AINotification>.Instance.Show(avatarID, "$AIFoundAllTreasure0", "$AIFoundAllTreasure1", onComplete);
      }
      else
      {
        MonoSingleton<FourTreasureWin>.Instance.Show(treasureMiniGame, onComplete);
      }
    }
}
