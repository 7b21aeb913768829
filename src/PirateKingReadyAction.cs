/// <summary>
/// Shows the pre-fight intro to a human player before the pirate king fight and holds the turn
/// until it ends; for an AI player the action finishes at once. With announce set, a player who has
/// never faced the king gets the ready screen, while a returning player hears a repeat line over
/// the intro. Without announce, the intro plays with a first or later line chosen by the stored
/// attempt count, and Bill waits until none of the three lines is playing. OnCompleted hides the
/// intro and stops all six voice clips.
/// </summary>
public class PirateKingReadyAction : TurnAction
{
    #region Private Fields

    /// <summary>
    /// Defaults to Announce, so the ready-screen path also sits in Announce. HasFacedKing is false
    /// there, so only OnCloseDialog can end it.
    /// </summary>
    private State state;
    private int playerID;
    private bool announce;

    #endregion

    #region Public Methods

    public PirateKingReadyAction(int playerID, bool announce)
    {
        this.playerID = playerID;
        this.announce = announce;
    }

    public override object[] GetInitParams()
    {
        return new object[]
        {
            playerID,
            announce
        };
    }

    #endregion

    #region Protected Methods

    protected override void OnActivate()
    {
        Player player = MonoSingleton<GamePlayManager>.Instance.Players[this.playerID];

        if (!player.IsAI)
        {
            if (this.announce)
            {
                if (!player.HasFacedKing)
                {
                    MonoSingleton<GamePlayManager>.Instance.PirateKingReadyScreen(this.playerID, false, OnCloseDialog);
                }
                else
                {
                    AudioController.Play("vo_bb_4chests_repeat");
                    MonoSingleton<PirateKingIntro>.Instance.Show(null);

                    this.state = State.Announce;
                }
            }
            else
            {
                if (!player.HasFacedKing)
                {
                    MonoSingleton<PirateKingIntro>.Instance.Show(null);

                    // The attempt count stays 0 until the fight's OnActivate first raises it.
                    if (Singleton<GameContext>.Instance.Get("pirateKingAttempt", 0) == 0)
                    {
                        AudioController.Play("vo_boss_first");
                    }
                    else
                    {
                        AudioController.Play("vo_boss_others");
                    }
                }
                else if (!player.IsAI)
                {
                    AudioController.Play("vo_boss_repeat");
                }

                this.state = State.Bill;
            }
        }
        else
        {
            this.state = State.Done;
        }
    }

    protected override bool OnUpdate()
    {
        switch (this.state)
        {
            case State.Announce:
                UpdateAnnounce();
                break;
            case State.Bill:
                UpdateBill();
                break;
        }

        return this.state == State.Done;
    }

    private void UpdateAnnounce()
    {
        if (MonoSingleton<GamePlayManager>.Instance.Players[this.playerID].HasFacedKing && !AudioController.IsPlaying("vo_bb_4chests_repeat"))
        {
            this.state = State.Done;
        }
    }

    private void UpdateBill()
    {
        if (!AudioController.IsPlaying("vo_boss_first") && !AudioController.IsPlaying("vo_boss_others") && !AudioController.IsPlaying("vo_boss_repeat"))
        {
            this.state = State.Done;
        }
    }

    private void OnCloseDialog()
    {
        this.state = State.Done;
    }

    protected override void OnCompleted()
    {
        MonoSingleton<PirateKingIntro>.Instance.Hide();

        AudioController.Stop("vo_bb_4chests_first");
        AudioController.Stop("vo_bb_4chests_others");
        AudioController.Stop("vo_bb_4chests_repeat");

        AudioController.Stop("vo_boss_first");
        AudioController.Stop("vo_boss_others");
        AudioController.Stop("vo_boss_repeat");
    }

    #endregion

    #region Protected/Private Enums

    private enum State
    {
        Announce,
        Bill,
        Done
    }

    #endregion
}
