/*
 * Target picker shown to the current player: Show gathers the avatar, index and treasure count of
 * every other player, builds three cards with their treasure displays and enters Select mode. In
 * Update, an AI current player picks the human opponent with the most treasure, while a human
 * picks by touching a card, found by raycasting from the HUD camera against each card's collider.
 * Either way the chosen card's scale tween starts, PlayerSelectedID is set and that opponent's
 * angry voice plays. Exit mode then waits about 3.2 seconds before calling the completion callback
 * and Hide, which destroys the cards and clears the gathered lists.
 */
using UnityEngine;
using System.Collections.Generic;

public class PlayerDuelSelect : MonoSingleton<PlayerDuelSelect>
{
    // Player cards.
    public List<GameObject> playerCards;
    public List<string> playerTreasureNames;
    public List<GameObject> playerTreasureParentObject;
    public List<TweenScale> playerTreasureParentAnimationObject;
    public List<GameObject> playerCardParents;

    /// <summary>
    /// Holds a GamePlayManager player index, not a slot index, and stays -1 until a choice is made.
    /// </summary>
    public int PlayerSelectedID = -1;//-1 means player didnt pick right

    // Local types.

    private class DuelPlayer
    {
        public GameObject PlayerCard;                       // player card
        public int AvatarID;//This is the character
        public GameObject TreasureParent;

        public string PlayerTreasureName;

        public Collider myCollider;

        public void SetTreasuresCount(int TreasureCount )
        {
            TreasureParent.SetActive(true);
            // Decremented so that 0 treasures becomes -1 and skips the renaming; any count of 1 or
            // more renames every sprite under the parent, including inactive ones.
            TreasureCount--;
            if (TreasureCount > -1)
            {
                UISprite[] allChildren = TreasureParent.GetComponentsInChildren<UISprite>(true);
                foreach (UISprite sprite in allChildren)
                {
                    sprite.spriteName = PlayerTreasureName;
                }
            }
        }
    }

    private enum Mode 
    {
        Select,
        Exit
    }

    // On confirm call.
    private System.Action callComplete = null;

    // Players
    private List<int> AvatarIDs = new List<int>();
    private List<int> PlayerIDs = new List<int>();
    private List<int> AvatarTreasureCounts = new List<int>();

    private List<DuelPlayer> DuelPlayers = new List<DuelPlayer>();
    private Mode state;
    private float timer;

    //======== UNITY API.
    void Awake()
    {
        // Make sure instance is created.
        DoesInstanceExist();
        NGUITools.SetActive(gameObject, false);
    }

    private void updatePlayers()
    {
        // Exactly three slots are filled, so Show must have gathered at least three other players
        // and every parallel list needs three entries.
        for (int i = 0; i < 3; i++)
        {
            DuelPlayer player = new DuelPlayer();
            player.AvatarID = AvatarIDs[i];
            player.TreasureParent = playerTreasureParentObject[i];

            //some reset
            playerTreasureParentAnimationObject[i].Reset();
            // The selection tween is reset and disabled so no card appears chosen until Update
            // enables one.
            playerTreasureParentAnimationObject[i].enabled = false;
            GameObject playerCard = (GameObject)Instantiate(playerCards[AvatarIDs[i]], playerCardParents[i].transform.position, playerCardParents[i].transform.rotation);
            playerCard.transform.parent = playerCardParents[i].transform;
            // Cards here are shrunk to 80 percent of the prefab scale.
            playerCard.transform.localScale = playerCard.transform.localScale*0.8f;
            Helper.ChangeLayer(playerCard, "UI 2D");
            player.PlayerCard = playerCard;
            // The raycast in Update tests this collider, taken from the first child of the card's
            // first child.
            player.myCollider = playerCard.transform.GetChild(0).transform.GetChild(0).collider;

            player.PlayerTreasureName = playerTreasureNames[player.AvatarID];

            //for the player number i, we need to have the corresponding number of treasure sprites
            for (int j = 0; j < playerTreasureParentObject[i].transform.childCount; j++)
            {
                playerTreasureParentObject[i].transform.GetChild(j).gameObject.SetActive(false);
            }
            // Only the child matching the count stays active: for 3 treasures, child 2 is shown
            // and the others stay hidden, and with 0 none is shown.
            if (AvatarTreasureCounts[i] > 0)
                playerTreasureParentObject[i].transform.GetChild(AvatarTreasureCounts[i]-1).gameObject.SetActive(true);

            player.SetTreasuresCount(AvatarTreasureCounts[i]);

            // Add to players.
            DuelPlayers.Add(player);

        }
        

    }

    private void Update()
    {
        if (MonoSingletonAuto<GameStateManager>.Instance.CurrentState != GameStateManager.State.GamePlay ||
            MonoSingletonAuto<GameStateManager>.Instance.Loading)
        {
            return;
        }

        switch (state)
        {
            case Mode.Select:
                // The AI check comes before touch handling, so on an AI turn touches are ignored
                // and the choice is made on the first frame in Select mode.
                if (MonoSingleton<GamePlayManager>.Instance.GetCurrentPlayer().IsAI)
                {
                    int targetIndex = 0;
                    int maxTreasure = -1;
                    for (int i = 0; i < DuelPlayers.Count; i++)
                    {
                        Player opponent = MonoSingleton<GamePlayManager>.Instance.Players[PlayerIDs[i]];
                        if (opponent.IsAI)
                            continue;
                        // Strict comparison keeps the earlier slot on ties and AI opponents are
                        // skipped; with 2 for a human, 4 for an AI and 3 for a human, slot 2 is
                        // chosen. If every opponent is AI, slot 0 is kept.
                        if (opponent.TreasureCollected > maxTreasure)
                        {                                    
                            targetIndex = i;
                            maxTreasure = opponent.TreasureCollected;
                        }
                    }

                    // choose character!
                    DuelPlayers[targetIndex].PlayerCard.transform.parent.GetComponent<TweenScale>().enabled = true;
                    PlayerSelectedID = PlayerIDs[targetIndex];
                    AudioController.Play(MonoSingleton<GameSettings>.Instance.Characters[DuelPlayers[targetIndex].AvatarID].voAngry);
                    state = Mode.Exit;
                    break;
                }
                if (MonoSingleton<InputManager>.Instance.TouchBegan())
                {
                    
                    Vector3 touchPos = MonoSingleton<InputManager>.Instance.TouchPosition();
                    Ray ray = MonoSingleton<HUDCamera>.Instance.myCamera.ScreenPointToRay(touchPos);
                    RaycastHit hit = new RaycastHit();
                    // Cleared on each new touch; if no collider is hit within 10 units it stays -1
                    // and the mode stays Select for the next touch.
                    PlayerSelectedID = -1;
                    for (int i = 0; i < DuelPlayers.Count; i++)
                    {
                        if (DuelPlayers[i].myCollider.Raycast(ray, out hit, 10f))
                        {
                            DuelPlayers[i].PlayerCard.transform.parent.GetComponent<TweenScale>().enabled = true;
                            PlayerSelectedID = PlayerIDs[i];
                            AudioController.Play(MonoSingleton<GameSettings>.Instance.Characters[DuelPlayers[i].AvatarID].voAngry);
                            state = Mode.Exit;                            
                            break;
                        }
                    }
                }

                break;
            case Mode.Exit:
                // timer counts up from 0, set in Show, so the callback fires on the first frame
                // after more than 3.2 seconds have passed.
                if (timer <= 3.2f)
                {
                    timer += Time.deltaTime;
                }
                else
                {
                    // callComplete is called without a null check, so Show needs a non-null
                    // callback.
                    callComplete();
                    Hide();
                }
                break;
        }
    }

    //======== CLASS API.

    //
    // Shows the panel.
    //
    public void Show(System.Action onComplete)
    {
        MonoSingleton<PauseButton>.Instance.Hide();
        MonoSingleton<MovesLeft>.Instance.Hide();
        MonoSingleton<PlayerInfo>.Instance.Hide();

        int CurrentplayerID = MonoSingleton<GamePlayManager>.Instance.CurrentPlayerID;//number of loser 
        for (int i = 0; i < MonoSingleton<GamePlayManager>.Instance.Players.Count; i++)
        {
            if (i != CurrentplayerID)
            {
                // The lists are appended to, not replaced; they start empty only because Hide
                // clears them.
                AvatarIDs.Add(MonoSingleton<GamePlayManager>.Instance.Players[i].AvatarID);
                PlayerIDs.Add(i);
                AvatarTreasureCounts.Add(MonoSingleton<GamePlayManager>.Instance.Players[i].TreasureCollected);
            }
        }

        updatePlayers();
        
        // Store callback.
        callComplete = onComplete;

        // Reset timer
        PlayerSelectedID = -1;
        timer = 0.0f;
        // state and timer are reset here so each Show starts in Select with a fresh 3.2 second
        // wait.
        state = Mode.Select;
        NGUITools.SetActive(gameObject, true);

    }

    //
    // Hides the panel.
    //
    public void Hide()
    {
        foreach (DuelPlayer p in DuelPlayers)
        {
            p.PlayerCard.transform.parent = null;
            Destroy(p.PlayerCard);
        }
        DuelPlayers.Clear();
        AvatarIDs.Clear();
        PlayerIDs.Clear();
        AvatarTreasureCounts.Clear();
        NGUITools.SetActive(gameObject, false);
    }

}
