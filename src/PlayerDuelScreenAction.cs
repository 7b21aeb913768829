/// <summary>
/// Shows a duel screen for two players unless both are AI, in which case the action finishes at
/// once. When shown, it plays the duel intro music and, if playerB has collected any treasure, a
/// voice line chosen by playerB's AvatarID. The GUI calls OnReady when the screen is dismissed, and
/// OnUpdate then reports the action as finished. OnCompleted hides the indicators and the duel
/// screen, fades the music out over 0.2 seconds and stops any voice line. Player info is hidden on
/// both paths.
/// </summary>
public class PlayerDuelScreenAction : TurnAction
{
	private enum State
	{
		Idle,
		Done
	}

	private PlayerDuelScreenAction.State state;

	private AudioObject vo;

	/// <summary>
	/// Indexed by AvatarID, so only IDs 0 to 4 have a voice line; any other ID throws
	/// IndexOutOfRangeException.
	/// </summary>
	private readonly string[] kVoPrompt = new string[]
	{
        "vo_bb_monster_alex",
        "vo_bb_monster_emma",
        "vo_bb_monster_finn",
        "vo_bb_monster_rusty",
        "vo_bb_monster_skully"
    };

	private int playerA = -1;

	private int playerB = -1;

	public PlayerDuelScreenAction(int playerA, int playerB)
	{
		this.playerA = playerA;
		this.playerB = playerB;
	}

	/// <summary>
	/// Returns the constructor arguments in constructor order.
	/// </summary>
	public override object[] GetInitParams()
	{
		return new object[]
		{
			this.playerA,
			this.playerB
		};
	}

	protected override void OnActivate()
	{
		if (!MonoSingleton<GamePlayManager>.Instance.Players[this.playerA].IsAI || !MonoSingleton<GamePlayManager>.Instance.Players[this.playerB].IsAI)
		{
			MonoSingleton<GUIManager>.Instance.ShowPlayerDuel(this.playerA, this.playerB, this.OnReady);
			AudioController.Play("muz_duel_intro");
			if (MonoSingleton<GamePlayManager>.Instance.Players[this.playerB].TreasureCollected > 0)
			{
				this.vo = AudioController.Play(this.kVoPrompt[MonoSingleton<GamePlayManager>.Instance.Players[this.playerB].AvatarID]);
			}
			this.state = PlayerDuelScreenAction.State.Idle;
		}
		else
		{
			this.state = PlayerDuelScreenAction.State.Done;
		}
		MonoSingleton<GUIManager>.Instance.HidePlayerInfo();
	}

	protected override bool OnUpdate()
	{
		return this.state == PlayerDuelScreenAction.State.Done;
	}

	protected override void OnCompleted()
	{
		MonoSingleton<GamePlayManager>.Instance.HideIndicators();
		MonoSingleton<GUIManager>.Instance.HidePlayerDuel();
		AudioController.Stop("muz_duel_intro", 0.2f);
		// Stays null when playerB had no treasure, or when both players were AI.
		if (this.vo != null)
		{
			this.vo.Stop();
		}
	}

	private void OnReady()
	{
		this.state = PlayerDuelScreenAction.State.Done;
	}
}
