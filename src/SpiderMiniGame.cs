using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Treasure mini-game where spiders drop toward the player and taps knock them back; each spider
/// that lands costs one health, and the game ends at zero health.
/// </summary>
public class SpiderMiniGame : TreasureMiniGame
{
	//inner classes
	[System.Serializable]
	public class Setting
	{
		public int		numSpiders;		//number of spiders to spawn
		public int		spiderHP;		//hit points of spider
		public float 	spawnZoneMin;	//x-position left boundary
		public float	spawnZoneMax;	//x-position right boundary
		public float	spawnDelayMin;	//time between spawning spiders
		public float	spawnDelayMax;	//time between spawning spiders
		public float	dropSpeed;		//speed spider is moving towards you
		public float	retractDist;	//distance spider travels when retracting
	}

	//member variables
	static readonly int kMaxHealth = 3;

	static readonly Vector3 kSpiderPositionMin = new Vector3(-1.2f, 1.5f, 0.0f);
	static readonly Vector3 kSpiderPositionMax = new Vector3( 1.2f, 1.5f, 0.0f);

	static readonly string kVOTutorial		= "vo_bb_treasure_spider_tutorial";
	static readonly string kTutorialMusic	= "muz_cards_charsel";
	static readonly string kGameMusic		= "muz_land_theme";

	private List<Spider> spiders 				= new List<Spider>();
	private List<GameObject> touchEffects 		= new List<GameObject>(10);

	private int health 							= kMaxHealth;
	private GameObject jungleObject;
	private float tutorialTimer;
	private int touchIndex;
	private Setting gameSetting;
	private int tutorialState;
		
	public SpiderMiniGame(int playerID, int treasureID, int difficulty) : base(playerID, treasureID, difficulty, "$SpiderInstruction", 15.0f)
	{
		// Difficulties past the end of the settings array reuse the last entry.
		int index = Mathf.Min(difficulty, MonoSingleton<GameSettings>.Instance.SpiderMiniGameSettings.Length - 1);
		gameSetting = MonoSingleton<GameSettings>.Instance.SpiderMiniGameSettings[index];
	}

	public override object[] GetInitParams() { return new object[3]{playerID, treasureID, difficulty}; }

	protected sealed override void Initialize()
	{
		//create spider(s)
		for (int i = 0; i < gameSetting.numSpiders; i++)
		{
			var spiderProp = MonoSingleton<PropManager>.Instance.CreateProp("Spider", new Vector3(0.0f, 1.5f, 0.0f), Quaternion.identity);
			spiders.Add(spiderProp.GetComponent<Spider>());
		}
		
		//pre-allocate touch effect slots for tap events
		for (int i = 0; i < touchEffects.Capacity; i++)
		{
			touchEffects.Add(null);
		}

		//create the jungle plane model
		jungleObject = MonoSingleton<PropManager>.Instance.CreateProp("JunglePlane", new Vector3(0.0f, 0.0f, 8.0f), Quaternion.identity);

		//play the intro music
		AudioController.Play(kTutorialMusic);
		AudioController.Play(kVOTutorial);

		//throw up pause button and push everything up
		MonoSingleton<PauseButton>.Instance.ShowWooden();

		MonoSingleton<LightManager>.Instance.EnableLight(LightManager.State.SpiderMiniGame);
	}

	protected sealed override void InitializeAI()
	{
		float winOddsBase = MonoSingleton<GameSettings>.Instance.AITreasureSettings.winOddsBase;
		float winOddsScale = MonoSingleton<GameSettings>.Instance.AITreasureSettings.winOddsScale;
		int maxTreasure = 0;
		int winningPlayerID = MonoSingleton<GamePlayManager>.Instance.GetWinningPlayerID();
		
		if (winningPlayerID != -1) {
			maxTreasure = MonoSingleton<GamePlayManager>.Instance.Players[winningPlayerID].TreasureCollected;
		}

		// Example: base 0.3, scale 0.1 and a leader holding 2 treasures give odds 0.5, so a roll
		// above 0.5 makes the AI lose at once.
		float aiWinOdds = winOddsBase + (winOddsScale * maxTreasure);
		float diceRoll = UnityEngine.Random.value;
		
		//in success, AI will die on last spider
		health = (diceRoll > aiWinOdds) ? 0 : kMaxHealth;
		DebugLog.Print("diceRoll = {0};  aiWinOdds = {1}", diceRoll.ToString(), aiWinOdds.ToString());
	}

	protected sealed override void OnTutorial()
	{
		//NOTE: OnTap() is fired before all of the if-statements are evaluated --> requires explicit delay

		//tap left spider after delay
		if (tutorialState == 0)
		{
			spiders[0].SetDrop(0.9f);
			tutorialTimer = 1.0f;
			tutorialState = 1;
		}
		else if (tutorialState == 1)
		{
			tutorialTimer -= Time.deltaTime;
			if (tutorialTimer <= 0.0f) {
				tutorialState = 2;
			}
		}
		else if (tutorialState == 2)
		{
			// The spider's collider center is projected through the HUD camera's viewport into
			// NGUI screen space so the finger icon lands on the spider.
			Vector3 wp = spiders[0].myCollider.bounds.center;
			Vector3 vp = MonoSingleton<HUDCamera>.Instance.myCamera.WorldToViewportPoint(wp);
			Vector3 sp = MonoSingleton<NGUICamera>.Instance.myCamera.ViewportToScreenPoint(vp);
			MonoSingleton<GUIManager>.Instance.ShowFingerTap(sp, OnTap);
			tutorialState = 3;
		}
		else if (tutorialState == 4)
		{
			tutorialTimer -= Time.deltaTime;
			if (tutorialTimer <= 0.0f) {
				tutorialState = 5;
			}
		}
		else if (tutorialState == 5)
		{
			Vector3 wp = spiders[0].myCollider.bounds.center;
			Vector3 vp = MonoSingleton<HUDCamera>.Instance.myCamera.WorldToViewportPoint(wp);
			Vector3 sp = MonoSingleton<NGUICamera>.Instance.myCamera.ViewportToScreenPoint(vp);
			MonoSingleton<GUIManager>.Instance.ShowFingerTap(sp, OnTap);
			tutorialState = 6;
		}
		else if (tutorialState == 7)
		{
			tutorialTimer -= Time.deltaTime;
			if (tutorialTimer <= 0.0f) {
				tutorialState = 8;
			}
		}
		else if (tutorialState == 8) {

			Vector3 wp = spiders[0].myCollider.bounds.center;
			Vector3 vp = MonoSingleton<HUDCamera>.Instance.myCamera.WorldToViewportPoint(wp);
			Vector3 sp = MonoSingleton<NGUICamera>.Instance.myCamera.ViewportToScreenPoint(vp);
			MonoSingleton<GUIManager>.Instance.ShowFingerTap(sp, OnTap);
			tutorialState = 9;
		}
		else if (tutorialState == 10) {

			tutorialTimer -= Time.deltaTime;
			// In the last second of the wait the spider is deactivated every frame before the loop
			// restarts.
			if (tutorialTimer <= 1.0f) {
				//deactivate spider to ensure it's EXACTLY back to it's spawn position
				spiders[0].Activate(false);
			}

			if (tutorialTimer <= 0.0f) {
				tutorialState = 0;
			}
		}
	}

	private void OnTap()
	{
		if (tutorialState == 3)
		{
			spiders[0].SetDrop(0.8f);
			spiders[0].Hit();
			tutorialTimer = 1.0f;
			tutorialState = 4;
		}
		else if (tutorialState == 6)
		{
			spiders[0].SetDrop(0.7f);
			spiders[0].Hit();
			tutorialTimer = 1.0f;
			tutorialState = 7;
		}
		else if (tutorialState == 9)
		{
			spiders[0].SetDrop(0.0f);
			spiders[0].Hit();
			tutorialTimer = 2.0f;		//wait longer before starting actual spawn pattern
			tutorialState = 10;
		}
	}

	protected sealed override void OnTutorialEnd()
	{
		// The tutorial only counts as finished when sound is on and the voice-over has run to the
		// end.
		if (Singleton<Options>.Instance.SFXEnabled && !AudioController.IsPlaying(kVOTutorial))
		{
			Singleton<StatsManager>.Instance.Increment(StatsManager.Field.FinishedSpiderTutorial, 1);

			//report Scholar of the Seas achievement progress
			int numTutorialDone = 0;
			numTutorialDone += (Singleton<StatsManager>.Instance.Get(StatsManager.Field.FinishedBatTutorial) > 0)? 1 : 0;
			numTutorialDone += (Singleton<StatsManager>.Instance.Get(StatsManager.Field.FinishedKrakenTutorial) > 0)? 1 : 0;
			numTutorialDone += (Singleton<StatsManager>.Instance.Get(StatsManager.Field.FinishedSpiderTutorial) > 0)? 1 : 0;
			numTutorialDone += (Singleton<StatsManager>.Instance.Get(StatsManager.Field.FinishedWhaleTutorial) > 0)? 1 : 0;
			numTutorialDone += (Singleton<StatsManager>.Instance.Get(StatsManager.Field.FinishedCannondTutorial) > 0)? 1 : 0;
			numTutorialDone += (Singleton<StatsManager>.Instance.Get(StatsManager.Field.FinishedSwordTutorial) > 0)? 1 : 0;
			numTutorialDone += (Singleton<StatsManager>.Instance.Get(StatsManager.Field.FinishedPirateKingTutorial) > 0)? 1 : 0;

			DebugLog.Print("Achievement: Scholar of the Seas {0}/{1}", numTutorialDone, 7);
			MonoSingletonAuto<SocialManager>.Instance.ReportAchievement(SocialManager.ID.MiniGameTut, numTutorialDone, 7);
		}

		// Resets the spider pose left by the tutorial before real play starts.
		spiders[0].SetDrop(0.0f);
		MonoSingleton<GUIManager>.Instance.HideFingerTap();
		AudioController.Stop(kVOTutorial);

		// Shown here with the health possibly already set by InitializeAI.
		MonoSingleton<GUIManager>.Instance.ShowPlayerHealth(MonoSingleton<GamePlayManager>.Instance.Players[playerID].AvatarID, health, kMaxHealth);
	}

	protected override void OnStart()
	{
		//position spiders accross the entire game board
		for (int i = 0; i < spiders.Count; i++)
		{
			// Spreads spiders evenly from x = -1.2 to 1.2; with 3 spiders t is 0, 0.5 and 1. A
			// single spider takes the middle.
			float t = (spiders.Count > 1) ? i / (spiders.Count - 1.0f) : 0.5f;
			Vector3 position = Vector3.Lerp(kSpiderPositionMin, kSpiderPositionMax, t);

			spiders[i].Setup(gameSetting, OnHit);
			spiders[i].SetSpawnPosition(position);
			spiders[i].Activate(true);
		}

		//play the minigame music
		AudioController.Stop(kTutorialMusic);
		AudioController.Play(kGameMusic);
	}
		
	protected override void OnGamePlay()
	{
		var taps = MonoSingleton<InputManager>.Instance.TapPositions();
		foreach (var tap in taps)
		{
			AudioController.Play("fx_slash");	//fires for every tap (even in miss case)

			//register tap-event on spider
			var ray = MonoSingleton<HUDCamera>.Instance.myCamera.ScreenPointToRay(tap);
			foreach (var spider in spiders)
			{
				if (spider.IsActive())
				{
					var hit = new RaycastHit();
					// Ray length of 10 units from the HUD camera.
					if (spider.myCollider.Raycast(ray, out hit, 10.0f))
					{
						spider.Hit();

						//create one instance of touch effect
						var pos = spider.myTransform.position;
						// Frees the oldest effect in this slot before reusing it, so at most ten
						// touch effects exist at once.
						MonoSingleton<VFXManager>.Instance.DestroyEffect(touchEffects[touchIndex]);
						touchEffects[touchIndex] = MonoSingleton<VFXManager>.Instance.CreateUIEffect("Spider_Touch", pos, Quaternion.identity);
						touchIndex = (touchIndex + 1) % touchEffects.Capacity;

						// The first active spider hit along the list order takes the tap, even if
						// another overlaps it.
						break;	//handle one spider per tap only
					}
				}
			}
		}
	}
		
	protected sealed override void OnFinish()
	{
		var player = MonoSingleton<GamePlayManager>.Instance.Players[playerID];
		bool playerWon = IsPlayerWinner();

		foreach (var spider in spiders)
		{
			if (playerWon)
			{
				//deactivate spiders
				spider.Activate(false);
				//NOTE: this call re-attaches all child game objects to their default pivot points
				//      losing the player WILL leave them wherever their last point along the drop-path was
				spider.SetDrop(0.0f);
			}
			else
			{
				//let spider taunt since it just won
				spider.Taunt();
			}
		}

		if (playerWon)
		{
			if (!player.IsAI)
			{
				// Both achievements read the same defeat count, with goals of 10 and 25.
				int numDefeated = Singleton<StatsManager>.Instance.Increment(StatsManager.Field.DefeatSpider, 1);
				DebugLog.Print("Achievement: Squishin' Spiders " + numDefeated + "/10");
				MonoSingletonAuto<SocialManager>.Instance.ReportAchievement(SocialManager.ID.SpidersLow, numDefeated, 10);

				DebugLog.Print("Achievement: Swattin' Spiders " + numDefeated + "/25");
				MonoSingletonAuto<SocialManager>.Instance.ReportAchievement(SocialManager.ID.SpidersHigh, numDefeated, 25);
			}

			AudioController.Play(MonoSingleton<GameSettings>.Instance.Characters[player.AvatarID].voHappy);
			// Only the win path fades the slow-drop and retract loops; on a loss the spiders keep
			// taunting.
			AudioController.Stop("fx_spider_downslow_loop", 2.5f);
			AudioController.Stop("fx_spider_up_loop", 2.5f);
			AudioController.Stop("fx_spider_downfast_loop", 2.5f);
		}
		else
		{
			AudioController.Play(MonoSingleton<GameSettings>.Instance.Characters[player.AvatarID].voSad);
			AudioController.Stop("fx_spider_downfast_loop", 2.5f);
		}

		//fade out some of game music after winner is announced
		AudioController.Stop(kGameMusic, 3.0f);
	}
		
	protected sealed override void OnLogEvent()
	{
		var player = MonoSingleton<GamePlayManager>.Instance.Players[playerID];

		if (!player.IsAI)
		{
			var customData = new Dictionary<string, string>();
			customData.Add("GameID", Singleton<StatsManager>.Instance.Get(StatsManager.Field.GamesPlayed).ToString());
			customData.Add("Difficulty", difficulty.ToString());
			customData.Add("Win", IsPlayerWinner().ToString());
			customData.Add("GameTimer", gameTimer.ToString());
			customData.Add("PlayerHealth", health.ToString());

			//log mini game event
			MonoSingletonAuto<EventTracker>.Instance.LogEvent(this.GetType().ToString(), customData);
		}
	}
		
	protected sealed override void CleanUp()
	{
		foreach (var spider in spiders)
		{
			MonoSingleton<PropManager>.Instance.DestroyProp(spider.gameObject);
		}

		foreach (var effect in touchEffects)
		{
			MonoSingleton<VFXManager>.Instance.DestroyEffect(effect);
		}

		//destroy jungle tile model
		MonoSingleton<PropManager>.Instance.DestroyProp(jungleObject);

		MonoSingleton<GUIManager>.Instance.HidePlayerHealth();
		MonoSingleton<GUIManager>.Instance.HideFingerTap();
		MonoSingleton<LightManager>.Instance.EnableLight(LightManager.State.Default);

		//stop spider audio
		AudioController.Stop("fx_spider_downslow_loop");
		AudioController.Stop("fx_spider_downfast_loop");
		AudioController.Stop("fx_spider_up_loop");

		//stop any left-over audio
		AudioController.Stop(kGameMusic);
		AudioController.Stop(kTutorialMusic);
		AudioController.Stop(kVOTutorial);
	}

	/// <summary>
	/// The game has no win condition of its own here; a win depends on health still being above
	/// zero when the base class stops the game, such as on its 15 second timer.
	/// </summary>
	protected sealed override bool IsGameFinished() { return health <= 0; }
	protected sealed override bool IsPlayerWinner() { return health > 0; }

	/// <summary>
	/// Spiders call this when they reach the player, so health is tracked in one place for all
	/// spiders.
	/// </summary>
	private void OnHit()
	{
		//NOTE: routed OnHit event to handle health changes in mini-game rather than spider

		//change player health
		health--;

		//shake camera
		MonoSingleton<HUDCamera>.Instance.Shake(0.2f);
		MonoSingleton<GUIManager>.Instance.ShowPlayerHealth(MonoSingleton<GamePlayManager>.Instance.Players[playerID].AvatarID, health, kMaxHealth);
	}
}
