/*
 * Runs the card draw turn action: three card props are created in front of the HUD camera, filled
 * by CardManager, and brought in one after another. One card is picked by a tap or, for an AI
 * player, at random. The chosen card shows its reveal, glow and voice for three seconds, then
 * exits, and CardManager activates it once the exit finishes, which ends the action. OnCompleted
 * removes the props and effects and restores the GUI, lighting and camera override.
 */
using System.Collections.Generic;
using UnityEngine;

public class CardMiniGame : TurnAction
{
    /// <summary>
    /// Prefab names indexed by card slot 0-2, left to right.
    /// </summary>
    readonly string[] kCardPrefabs = {
        "CardLeft",
        "CardCenter",
        "CardRight"
    };

    // Kraken needs special handling with that VO so we can't use the card's VO name.
    readonly string[] kVoPrompt = {
        "vo_bb_monster_alex",
        "vo_bb_monster_emma",
        "vo_bb_monster_finn",
        "vo_bb_monster_rusty",
        "vo_bb_monster_skully",
    };

    /// <summary>
    /// Selection marker and reveal glow; in ShowCard, cardGlowEffect being null means the reveal
    /// animation has not finished yet.
    /// </summary>
    GameObject cardSelectEffect;
    GameObject cardGlowEffect;
    List<Card> cards = new List<Card>(3);
    State state;
    /// <summary>
    /// Index of the chosen card, -1 until one is picked.
    /// </summary>
    int selected = -1;
    /// <summary>
    /// Seconds since the action began during TransitionIn, then reset to 0 at selection and reused
    /// for the 3 s reveal in ShowCard.
    /// </summary>
    float timer;
    bool voPlayed;
    /// <summary>
    /// Set when a MovementClosestTreasure card is drawn and written to CameraController.Override in
    /// OnCompleted, so the override is cleared for every other card.
    /// </summary>
    bool keepCameraOverride;

    enum State
    {
        TransitionIn,
        Selection,
        ShowCard,
        TransitionOut
    }

    public CardMiniGame()
    {
    }

    /// <summary>
    /// The constructor takes no arguments, so there are none to return.
    /// </summary>
    public override object[] GetInitParams()
    {
        return null;
    }

    protected override void OnActivate()
    {
        for (int ii = 0; ii < cards.Capacity; ++ii)
        {
            // Each card is spawned 2 units along world z from the HUD camera position, then handed
            // to CardManager to be filled.
            var hudPos = MonoSingleton<HUDCamera>.Instance.myTransform.position + new Vector3(0f, 0f, 2f);
            var rot = Quaternion.identity;
            var card = MonoSingleton<PropManager>.Instance.CreateProp(kCardPrefabs[ii], hudPos, rot);
            cards.Add(card.GetComponentInChildren<Card>());

            MonoSingleton<CardManager>.Instance.DrawCard(cards[ii]);
        }

        state = State.TransitionIn;
        MonoSingleton<GUIManager>.Instance.HidePlayerInfo();
        MonoSingleton<GUIManager>.Instance.FadeIn();

        var vo = MonoSingleton<GamePlayManager>.Instance.GetCurrentPlayer().IsAI ? "vo_bb_carddraw_ai" : "vo_bb_carddraw";
        AudioController.Play(vo);
        MonoSingleton<LightManager>.Instance.EnableLight(LightManager.State.CardMiniGame);
        MonoSingleton<PauseButton>.Instance.Show();
    }

    protected override bool OnUpdate()
    {
        bool isDone = false;

        switch (state)
        {
            // Over the first second, the else-if chain checks the later cards first, so card 0
            // enters on the first frame, card 1 after 0.333 s and card 2 after 0.666 s. At most
            // one card enters per frame, and IsActive keeps each card from entering twice.
            case State.TransitionIn:
                {
                    timer += Time.deltaTime;
                    if (timer >= 1f)
                    {
                        state = State.Selection;
                    }
                    else if (timer >= 0.666f && !cards[2].IsActive())
                    {
                        cards[2].ChangeState(Card.State.Enter);
                        AudioController.Play("fx_card_flip");
                    }
                    else if (timer >= 0.333f && !cards[1].IsActive())
                    {
                        cards[1].ChangeState(Card.State.Enter);
                        AudioController.Play("fx_card_flip");
                    }
                    else if (!cards[0].IsActive())
                    {
                        cards[0].ChangeState(Card.State.Enter);
                        AudioController.Play("fx_card_flip");
                    }
                    break;
                }
            case State.Selection:
                {
                    // AI doesn't need to wait for a tap.
                    if (MonoSingleton<GamePlayManager>.Instance.GetCurrentPlayer().IsAI)
                    {
                        // Random.Range with integers excludes the upper bound, giving 0, 1 or 2;
                        // the AI picks on the first Selection frame.
                        selected = Random.Range(0, cards.Count);
                        cardSelectEffect = MonoSingleton<VFXManager>.Instance.CreateUIEffect("Card_Select", cards[selected].myTransform.position, Quaternion.identity);
                    }
                    else if (MonoSingleton<InputManager>.Instance.TouchBegan())
                    {
                        var tapPos = MonoSingleton<InputManager>.Instance.TouchPosition();
                        var ray = MonoSingleton<HUDCamera>.Instance.myCamera.ScreenPointToRay(tapPos);
                        RaycastHit hit = new RaycastHit();
                        for (int ii = 0; ii < cards.Count; ++ii)
                        {
                            // The first card whose collider the tap ray hits within 10 units is
                            // chosen; a tap that misses every card leaves selected at -1, and
                            // selection keeps waiting.
                            if (cards[ii].myCollider.Raycast(ray, out hit, 10f))
                            {
                                cardSelectEffect = MonoSingleton<VFXManager>.Instance.CreateUIEffect("Card_Select", hit.point, Quaternion.identity);
                                selected = ii;
                                break;
                            }
                        }
                    }

                    // The chosen card plays Choose and the other two play Exit.
                    if (selected != -1)
                    {
                        for (int ii = 0; ii < cards.Count; ++ii)
                        {
                            if (ii == selected)
                            {
                                cards[ii].ChangeState(Card.State.Choose);
                            }
                            else
                            {
                                cards[ii].ChangeState(Card.State.Exit);
                            }
                        }
                        state = State.ShowCard;
                        timer = 0f;
                        AudioController.Play("fx_select_card");
                        AudioController.Play("fx_card_reveal");
                    }
                    break;
                }
            case State.ShowCard:
                {
                    // First phase: wait for the Choose animation, then idle the card and add a
                    // rainbow glow for a SuperCard or a plain glow otherwise.
                    if (cardGlowEffect == null)
                    {
                        if (cards[selected].IsDone())
                        {
                            cards[selected].ChangeState(Card.State.ChooseIdle);

                            if (cards[selected].Type == CardType.SuperCard)
                            {
                                cardGlowEffect = MonoSingleton<VFXManager>.Instance.CreateUIEffect("Card_Glow_Rainbow", new Vector3(0f, 0f, 0f), Quaternion.identity);

                                // Use this opportunity to unlock that achievement.
                                DebugLog.Print("Achievement: Globe Trottin'");
                                MonoSingletonAuto<SocialManager>.Instance.ReportAchievement(SocialManager.ID.Move9, 1, 1);
                            }
                            else
                            {
                                cardGlowEffect = MonoSingleton<VFXManager>.Instance.CreateUIEffect("Card_Glow", new Vector3(0f, 0f, 0f), Quaternion.identity);

                                if (cards[selected].Type == CardType.MovementClosestTreasure)
                                {
                                    keepCameraOverride = true;
                                }
                            }

                            MonoSingleton<VFXManager>.Instance.DestroyEffect(cardSelectEffect);
                        }
                    }
                    else
                    {
                        // Second phase: after 3 s the card exits and TransitionOut starts; the
                        // voice lines play once, on the first frame of this phase.
                        timer += Time.deltaTime;
                        if (timer > 3f)
                        {
                            cards[selected].ChangeState(Card.State.ChooseExit);
                            MonoSingleton<VFXManager>.Instance.DestroyEffect(cardGlowEffect);

                            state = State.TransitionOut;
                        }

                        if (!voPlayed)
                        {
                            var player = MonoSingleton<GamePlayManager>.Instance.GetCurrentPlayer();
                            // AI and human players get different voice names from the card's
                            // CardManager entry.
                            var voName = player.IsAI ? MonoSingleton<CardManager>.Instance.cardList[(int)cards[selected].Type].AiVoName : MonoSingleton<CardManager>.Instance.cardList[(int)cards[selected].Type].VOName;
                            AudioController.Play(voName);

                            if (cards[selected].Type == CardType.MonsterAttack)
                            {
                                // The monster prompt, chosen by avatar ID, plays only when the
                                // player holds at least one treasure.
                                if (player.TreasureCollected > 0)
                                {
                                    AudioController.Play(kVoPrompt[player.AvatarID]);
                                }
                            }
                            else if (cards[selected].Type == CardType.SuperCard)
                            {
                                AudioController.Play(MonoSingleton<GameSettings>.Instance.Characters[player.AvatarID].voHappy);
                            }

                            voPlayed = true;
                        }
                    }

                    break;
                }
            case State.TransitionOut:
                {
                    // The card is activated only after its exit animation finishes, and that frame
                    // ends the action.
                    if (cards[selected].IsDone())
                    {
                        MonoSingleton<CardManager>.Instance.ActivateCard(cards[selected]);
                        isDone = true;
                    }
                    break;
                }
        }

        return isDone;
    }

    protected override void OnCompleted()
    {
        // Counts the draw for the current player before the props are destroyed.
        MonoSingleton<GamePlayManager>.Instance.GetCurrentPlayer().CardsDrawn++;
        foreach (var card in cards)
        {
            MonoSingleton<PropManager>.Instance.DestroyProp(card.gameObject);
        }

        MonoSingleton<VFXManager>.Instance.DestroyEffect(cardSelectEffect);
        MonoSingleton<VFXManager>.Instance.DestroyEffect(cardGlowEffect);

        MonoSingleton<CameraController>.Instance.Override = keepCameraOverride;

        MonoSingleton<GamePlayManager>.Instance.HideIndicators();
        MonoSingleton<GUIManager>.Instance.FadeOut();
        MonoSingleton<GUIManager>.Instance.ShowPlayerInfo();
        MonoSingleton<LightManager>.Instance.EnableLight(LightManager.State.Default);
    }
}
