/// <summary>
/// Makes a player's token vanish or reappear in a puff of smoke, then waits a fixed time before
/// finishing. hideMe chooses the branch. A timer of zero means the effect has not been triggered
/// yet, so the first update plays the animation and sound and sets the timer: 0.75 seconds to hide,
/// 1 second to show. Later updates count the timer down, clamp it at zero and mark the action Done.
/// Showing also plays the character's sad voice line when the context value "pirateKingAttempt" is
/// above 1.
/// </summary>
public class PoofCharacterAction : TurnAction
{
	private enum State
	{
		HideAvatar,
		ShowAvatar,
		Done
	}

	private PoofCharacterAction.State state;

	private float timer;

	private int playerID;

	private bool hideMe;

	public PoofCharacterAction(int playerID, bool hideMe)
	{
		this.playerID = playerID;
		this.hideMe = hideMe;
	}

	public override object[] GetInitParams()
	{
		return new object[]
		{
			this.playerID,
			this.hideMe
		};
	}

	protected override void OnActivate()
	{
		if (this.hideMe)
		{
			this.state = PoofCharacterAction.State.HideAvatar;
		}
		else
		{
			this.state = PoofCharacterAction.State.ShowAvatar;
		}
		MonoSingleton<PauseButton>.Instance.Show();
		// Zeroing the timer makes the first update trigger the effect rather than count down.
		this.timer = 0f;
	}

	protected override bool OnUpdate()
	{
		switch (this.state)
		{
		case PoofCharacterAction.State.HideAvatar:
			this.UpdateHideAvatar();
			break;
		case PoofCharacterAction.State.ShowAvatar:
			this.UpdateShowAvatar();
			break;
		}
		return this.state == PoofCharacterAction.State.Done;
	}

	protected override void OnCompleted()
	{
	}

	private void UpdateHideAvatar()
	{
		if (this.timer <= 0f)
		{
			Player player = MonoSingleton<GamePlayManager>.Instance.Players[this.playerID];
			player.Hide("Smoke");
			AudioController.Play("fx_token_disappear");
			this.timer = 0.75f;
		}
		else
		{
			this.timer -= UnityEngine.Time.deltaTime;
			if (this.timer <= 0f)
			{
				this.timer = 0f;
				this.state = PoofCharacterAction.State.Done;
			}
		}
	}

	private void UpdateShowAvatar()
	{
		if (this.timer <= 0f)
		{
			Player player = MonoSingleton<GamePlayManager>.Instance.Players[this.playerID];
			player.Show("Smoke_Return_Pop");
			AudioController.Play("fx_token_athome");
			// Missing values default to 0, so the sad line plays only from 2 upward.
			if (Singleton<GameContext>.Instance.Get("pirateKingAttempt", 0) > 1)
			{
                AudioController.Play(MonoSingleton<GameSettings>.Instance.Characters[player.AvatarID].voSad);
			}
			this.timer = 1f;
		}
		else
		{
			this.timer -= UnityEngine.Time.deltaTime;
			if (this.timer <= 0f)
			{
				this.timer = 0f;
				this.state = PoofCharacterAction.State.Done;
			}
		}
	}
}
