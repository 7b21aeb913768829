/*
 * A tap-to-shoot treasure mini-game: the player taps flying bats to kill them and must not tap
 * parrots, which cost health. Its overrides split the work: Initialize builds every bat, parrot
 * and cave prop up front, OnTutorial and OnTap step a small tutorial state machine, and OnGamePlay
 * handles taps and spawning each frame. OnFinish, OnLogEvent and CleanUp then wind the game down.
 * The shared counters batCount and health decide both IsGameFinished and IsPlayerWinner. For AI
 * players, InitializeAI sets those counters directly from a weighted random roll, so the outcome
 * is known without play.
 */
using UnityEngine;
using System.Collections.Generic;

public class BatMiniGame : TreasureMiniGame
{
	[System.Serializable]
	public class Setting
	{
		public int numBatsTotal;
		public int numBatsActive;

		public float batSpeedMin;
		public float batSpeedMax;
		public float batScaleMin;
		public float batScaleMax;

		public int numParrotsTotal;
		public int numParrotsActive;

		public float parrotSpeedMin;
		public float parrotSpeedMax;
		public float parrotScaleMin;
		public float parrotScaleMax;
	}
	
	/// <summary>
	/// Each parrot tap removes one health point and the game ends at zero, so three parrot hits
	/// lose.
	/// </summary>
	private static readonly int kMaxHealth = 3;
	private static readonly string kTutorialMusic = "muz_cards_charsel";
	private static readonly string kGameMusic = "muz_land_theme";
	private readonly string kVOTutorial = "vo_bb_treasure_bat_tutorial";

	private Setting gameSetting;
	
	private GameObject caveObject;
	private GameObject cross;

	/// <summary>
	/// Filled once in Initialize and walked forward by batIndex, so each pooled bat is spawned at
	/// most once during play.
	/// </summary>
	private List<Bat> bats = new List<Bat>();
	private float tutorialTimer;
	private float spawnTimer;

	/// <summary>
	/// Tutorial steps: 0 shows the props and points at the first bat, 1 waits for a tap, 2 points
	/// at the second bat, 3 waits, and 4 counts down tutorialTimer before looping back to 0.
	/// </summary>
	private int tutorialState = 0;
	private int batIndex;
	/// <summary>
	/// batsActive counts bats currently spawned, while batCount counts kills; only batCount is
	/// compared with numBatsTotal to decide the result.
	/// </summary>
	private int batsActive;
	private int batCount;

	private int parrotIndex;
	private int parrotsActive;
	private int parrotCount;

	private List<Parrot> parrots = new List<Parrot>();

	private int health = kMaxHealth;

	public BatMiniGame(int playerID, int treasureID, int difficulty)
		: base(playerID, treasureID, difficulty, "$BatInstruction", 15f)
	{
		// Clamps the difficulty to the last settings entry. For example, difficulty 5 with three
		// entries uses index 2.
		int index = Mathf.Min(difficulty, MonoSingleton<GameSettings>.Instance.BatMiniGameSettings.Length - 1);
		gameSetting = MonoSingleton<GameSettings>.Instance.BatMiniGameSettings[index];
	}

	public override object[] GetInitParams()
	{
		return new object[] { playerID, treasureID, difficulty };
	}
	
	protected sealed override void Initialize()
	{
		// OnTutorial reads bats[0], bats[1] and parrots[0], so any setting used here needs at
		// least two bats and one parrot.
		for (int i = 0; i < gameSetting.numBatsTotal; i++)
		{
			var bat = MonoSingleton<PropManager>.Instance.CreateProp("Bat", Vector3.zero, Quaternion.identity);
			bats.Add(bat.GetComponent<Bat>());
		}

		for (int i = 0; i < gameSetting.numParrotsTotal; i++)
		{
			var parrot = MonoSingleton<PropManager>.Instance.CreateProp("Parrot", Vector3.zero, Quaternion.identity);
			parrots.Add(parrot.GetComponent<Parrot>());
		}

		caveObject = MonoSingleton<PropManager>.Instance.CreateProp("CavePlane", new Vector3(0f, 0f, 8f), Quaternion.identity);
		
		AudioController.Play(kTutorialMusic);
		AudioController.Play(kVOTutorial);
		MonoSingleton<PauseButton>.Instance.ShowWooden();

		MonoSingleton<LightManager>.Instance.EnableLight(LightManager.State.BatMiniGame);
	}

	protected sealed override void InitializeAI()
	{
		float aiOdds = MonoSingleton<GameSettings>.Instance.AITreasureSettings.winOddsBase;
		float aiOddsScale = MonoSingleton<GameSettings>.Instance.AITreasureSettings.winOddsScale;
		int aiWins = 0;
		int winnerID = MonoSingleton<GamePlayManager>.Instance.GetWinningPlayerID();
		if (winnerID != -1)
		{
			aiWins = MonoSingleton<GamePlayManager>.Instance.Players[winnerID].TreasureCollected;
		}
		
		// The AI's win chance grows linearly with the treasure held by the leading player. For
		// example, a base of 0.3, a scale of 0.1 and a leader holding 2 gives 0.5. A winnerID of
		// -1 leaves aiWins at 0, giving the base odds.
		float aiWinOdds = aiOdds + aiOddsScale * aiWins;
		float diceRoll = UnityEngine.Random.value;
		// Random.value lies in [0, 1], so odds of 1 or more always win and odds of 0 or less
		// always lose.
		if (diceRoll < aiWinOdds)
		{
			// Instant win
			batCount = gameSetting.numBatsTotal;
			health = kMaxHealth;
		}
		else
		{
			// Instant lose
			batCount = 0;
			health = 0;
		}

		DebugLog.Print("diceRoll = {0};  aiWinOdds = {1}", diceRoll.ToString(), aiWinOdds.ToString());
	}

	protected sealed override void OnTutorial()
	{
		if (tutorialState == 0)
		{
			// Stage 1
			bats[0].Show(new Vector3(-0.6f, 0f, 0f));
			bats[1].Show(new Vector3(0.6f, 0f, 0f));
			parrots[0].Show(new Vector3(0f, 0f, 0f));
			
			// Maps the bat's world position through the HUD camera's viewport into the NGUI
			// camera's screen space, so the finger hint sits over the bat.
			var viewportPos = MonoSingleton<HUDCamera>.Instance.myCamera.WorldToViewportPoint(bats[0].myTransform.position);
			var screenPos = MonoSingleton<NGUICamera>.Instance.myCamera.ViewportToScreenPoint(viewportPos);
			MonoSingleton<GUIManager>.Instance.ShowFingerTap(screenPos, OnTap);
			
			// Moving straight to state 1 keeps the hint from being shown again on every later
			// call; only OnTap advances the tutorial from here.
			tutorialState = 1;
		}
		else if (tutorialState == 2)
		{
			var viewportPos = MonoSingleton<HUDCamera>.Instance.myCamera.WorldToViewportPoint(bats[1].myTransform.position);
			var screenPos = MonoSingleton<NGUICamera>.Instance.myCamera.ViewportToScreenPoint(viewportPos);
			MonoSingleton<GUIManager>.Instance.ShowFingerTap(screenPos, OnTap);
			
			tutorialState = 3;
		}
		else if (tutorialState == 4)
		{
			tutorialTimer -= Time.deltaTime;
			if (tutorialTimer <= 0f)
			{
				// Returning to 0 replays the whole demonstration after a one-second pause.
				tutorialState = 0;
			}
		}
	}
	
	private void OnTap()
	{
		// Callback for the finger hint. Taps arriving in any state other than 1 or 3 are ignored.
		if (tutorialState == 1)
		{
			bats[0].Kill();
			tutorialState = 2;
		}
		else if (tutorialState == 3)
		{
			bats[1].Kill();
			tutorialTimer = 1f;
			tutorialState = 4;
		}
	}

	protected sealed override void OnTutorialEnd()
	{
		// The tutorial counts as finished only when sound is on and the voice-over has played out.
		// The achievement then reports how many of the seven tutorial stats are above zero.
		if (Singleton<Options>.Instance.SFXEnabled && !AudioController.IsPlaying(kVOTutorial))
		{
			Singleton<StatsManager>.Instance.Increment(StatsManager.Field.FinishedBatTutorial, 1);
			int count = 0;
			count += Singleton<StatsManager>.Instance.Get(StatsManager.Field.FinishedBatTutorial) > 0 ? 1 : 0;
			count += Singleton<StatsManager>.Instance.Get(StatsManager.Field.FinishedKrakenTutorial) > 0 ? 1 : 0;
			count += Singleton<StatsManager>.Instance.Get(StatsManager.Field.FinishedSpiderTutorial) > 0 ? 1 : 0;
			count += Singleton<StatsManager>.Instance.Get(StatsManager.Field.FinishedWhaleTutorial) > 0 ? 1 : 0;
			count += Singleton<StatsManager>.Instance.Get(StatsManager.Field.FinishedCannondTutorial) > 0 ? 1 : 0;
			count += Singleton<StatsManager>.Instance.Get(StatsManager.Field.FinishedSwordTutorial) > 0 ? 1 : 0;
			count += Singleton<StatsManager>.Instance.Get(StatsManager.Field.FinishedPirateKingTutorial) > 0 ? 1 : 0;
			DebugLog.Print("Achievement: Scholar of the Seas {0}/{1}", count, 7);
			MonoSingletonAuto<SocialManager>.Instance.ReportAchievement(
				SocialManager.ID.MiniGameTut, count, 7);
		}
		bats[0].Kill();
		bats[1].Kill();
		parrots[0].Kill();

		MonoSingleton<GUIManager>.Instance.HideFingerTap();

		AudioController.Stop(kVOTutorial);

		// Need to refresh the health because the skull icon has been covered
		MonoSingleton<GUIManager>.Instance.ShowPlayerHealth(MonoSingleton<GamePlayManager>.Instance.Players[playerID].AvatarID, health, kMaxHealth);
	}
	
	protected override void OnStart()
	{
		AudioController.Stop(kTutorialMusic);
		AudioController.Play(kGameMusic);
		AudioController.Play("fx_bat_loop");
	}
	
	protected override void OnGamePlay()
	{
		// Each tap is tested against parrots first, so a tap covering both a parrot and a bat hits
		// only the parrot and costs health. Each tap kills at most one creature, within a ray
		// length of 10.
		var taps = MonoSingleton<InputManager>.Instance.TapPositions();
		foreach (var tap in taps)
		{
			bool hitSomething = false;
			var ray = MonoSingleton<HUDCamera>.Instance.myCamera.ScreenPointToRay(tap);
			foreach (var parrot in parrots)
			{
				if (parrot.IsActive())
				{
					RaycastHit hit = new RaycastHit();
					if (parrot.myCollider.Raycast(ray, out hit, 10f))
					{
						AudioController.Play("fx_parrot_squak");
						parrot.Kill();
						parrotCount++;
						parrotsActive--;

						// Deduct health
						health--;
						MonoSingleton<HUDCamera>.Instance.Shake(0.2f);
						MonoSingleton<GUIManager>.Instance.ShowPlayerHealth(MonoSingleton<GamePlayManager>.Instance.Players[playerID].AvatarID, health, kMaxHealth);

						hitSomething = true;
						break;
					}
				}
			}
			if (hitSomething)
				continue;
			
			foreach (var bat in bats)
			{
				if (bat.IsActive())
				{
					RaycastHit hit = new RaycastHit();
					if (bat.myCollider.Raycast(ray, out hit, 10f))
					{
						AudioController.Play("fx_bat_hit");
						bat.Kill();
						batCount++;
						batsActive--;

						// Increment returns the lifetime kill total, which is reported against
						// both the 75-kill and the 200-kill achievements.
						var totalBatKills = Singleton<StatsManager>.Instance.Increment(StatsManager.Field.BatKills, 1);
						DebugLog.Print("Achievement: Goin' Batty {0}/{1}", totalBatKills, 75);
						MonoSingletonAuto<SocialManager>.Instance.ReportAchievement(
							SocialManager.ID.BatsLow, totalBatKills, 75);
						DebugLog.Print("Achievement: Bashin' Bats {0}/{1}", totalBatKills, 200);
						MonoSingletonAuto<SocialManager>.Instance.ReportAchievement(
							SocialManager.ID.BatsHigh, totalBatKills, 200);
						
						break;
					}
				}
			}
		}
		
		// At most one creature spawns per frame. A bat spawns when the timer has run out and a
		// slot is free, and a bat spawn resets the timer to 0.1–0.3 seconds. spawnTimer only
		// counts down in frames where neither a bat nor a parrot is eligible to spawn.
		if (spawnTimer <= 0f && batIndex < gameSetting.numBatsTotal && batsActive < gameSetting.numBatsActive)
		{
			// If the bat at batIndex is still active, this frame spawns nothing and the timer is
			// not decremented.
			if (!bats[batIndex].IsActive())
			{
				float scale = UnityEngine.Random.Range(gameSetting.batScaleMin, gameSetting.batScaleMax);
				// The post-increment spawns the current bat and then advances the index; once
				// batIndex reaches numBatsTotal, no more bats appear.
				bats[batIndex++].Spawn(gameSetting.batSpeedMin, gameSetting.batSpeedMax, scale);
				batsActive++;

				spawnTimer = UnityEngine.Random.Range(0.1f, 0.3f);
			}
		}
		else if (parrotIndex < gameSetting.numParrotsTotal && parrotsActive < gameSetting.numParrotsActive)
		{
			if (!parrots[parrotIndex].IsActive())
			{
				float scale = UnityEngine.Random.Range(gameSetting.parrotScaleMin, gameSetting.parrotScaleMax);
				parrots[parrotIndex++].Spawn(gameSetting.parrotSpeedMin, gameSetting.parrotSpeedMax, scale);
				parrotsActive++;
			}
		}
		else
		{
			spawnTimer -= Time.deltaTime;
		}
	}
	
	protected sealed override void OnFinish()
	{
        // The avatar selects which character's happy or sad voice line plays.
        var avatarID = MonoSingleton<GamePlayManager>.Instance.Players[playerID].AvatarID;
		foreach (var bat in bats)
		{
			// Freezes every pooled creature so the final scene holds still.
			bat.Pause(true);
		}
		foreach (var parrot in parrots)
		{
			parrot.Pause(true);
		}

		if (IsPlayerWinner())
		{
			AudioController.Play(MonoSingleton<GameSettings>.Instance.Characters[avatarID].voHappy);
		}
		else
		{
			AudioController.Play(MonoSingleton<GameSettings>.Instance.Characters[avatarID].voSad);
		}
		
		AudioController.Stop("fx_bat_loop", 2.5f);
		AudioController.Stop(kGameMusic, 3f);
	}

	protected sealed override void OnLogEvent()
	{
		Player player = MonoSingleton<GamePlayManager>.Instance.Players[playerID];
		// Only human players are logged. BatsRemaining is numBatsTotal minus batCount, so an
		// instant AI win would report 0.
		if (!player.IsAI)
		{
			var eventData = new Dictionary<string, string>();
			eventData.Add("GameID", Singleton<StatsManager>.Instance.Get(StatsManager.Field.GamesPlayed).ToString());
			eventData.Add("Difficulty", difficulty.ToString());
			eventData.Add("Win", IsPlayerWinner().ToString());
			eventData.Add("GameTimer", gameTimer.ToString());
			eventData.Add("PlayerHealth", health.ToString());
			eventData.Add("BatsRemaining", (gameSetting.numBatsTotal - batCount).ToString());
			MonoSingletonAuto<EventTracker>.Instance.LogEvent(GetType().ToString(), eventData);
		}
	}

	protected sealed override void CleanUp()
	{
		// Destroys every pooled prop, including ones never spawned, restores the default lighting
		// and stops all three tracks whichever phase was reached.
		foreach (var bat in bats)
		{
			MonoSingleton<PropManager>.Instance.DestroyProp(bat.gameObject);
		}
		foreach (var parrot in parrots)
		{
			MonoSingleton<PropManager>.Instance.DestroyProp(parrot.gameObject);
		}

		MonoSingleton<PropManager>.Instance.DestroyProp(caveObject);

		MonoSingleton<GUIManager>.Instance.HidePlayerHealth();
		MonoSingleton<GUIManager>.Instance.HideFingerTap();

		MonoSingleton<LightManager>.Instance.EnableLight(LightManager.State.Default);

		AudioController.Stop(kGameMusic);
		AudioController.Stop(kTutorialMusic);
		AudioController.Stop(kVOTutorial);
	}

	protected sealed override bool IsGameFinished()
	{
		// The game ends when every bat is killed or health is gone, but only the bat count decides
		// the winner. A game ended by health is always a loss.
		return (batCount >= gameSetting.numBatsTotal) || (health <= 0);
	}
	protected sealed override bool IsPlayerWinner()
	{
		return batCount >= gameSetting.numBatsTotal;
	}
}
