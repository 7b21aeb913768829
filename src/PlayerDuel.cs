/*
 * Duel intro panel for two players: Show fills slot 0 and slot 1 with instantiated avatar cards
 * and their treasure rows, replays every tween and the panel animation, and hides the HUD widgets.
 * The panel closes when the confirmation button is released or, when both players are AI, after
 * AIShortCut sets a flag that Update acts on. Both paths run Close, which invokes the stored
 * callback, after which Hide destroys the cards. OnCardSmoke and OnCardSmokeDestroy create and
 * remove a pop effect under CardSmokeParent and must run in that order.
 */
using UnityEngine;
using System.Collections.Generic;

public class PlayerDuel : MonoSingleton<PlayerDuel>
{
    // Player cards.
    public List<GameObject> playerCards;
    public string NoTreasureName;
    public List<string> playerTreasureNames;
    public List<GameObject> playerTreasureParentObject;
    public List<GameObject> playerCardParents;



    // Objects with animations to be played.
    public Animation PanelAnimation;
    public GameObject CardSmokeParent;
    GameObject CardSmoke;
    public UIButton ConfirmationButton;
    /// <summary>
    /// Set by AIShortCut and cleared by Show; Update closes the panel while it is true.
    /// </summary>
    private bool shutdown;


    // Local types.

    private class Player
    {
        public GameObject playerCard = null;                       // player card
        /// <summary>
        /// Four slots, matching the children named Treasure 1 to Treasure 4 that AddPlayer looks
        /// up.
        /// </summary>
        public UISprite[] tresureSprites = new UISprite[4];         // player treasure sprites.
    }

    // On confirm call.
    private System.Action callConfirm = null;

    // Players
    private int PlayerAID;
    private int PlayerBID;

    private List<Player> DuelPlayers = new List<Player>(2);

    //======== UNITY API.
    void Awake()
    {

        DuelPlayers = new List<Player>(2);
        // Make sure instance is created.
        DoesInstanceExist();
        NGUITools.SetActive(gameObject, false);
    }

    void Start()
    {
        UIEventListener.Get(ConfirmationButton.gameObject).onPress += Confirm;
    }

    void Update()
    {
        // Nothing happens outside gameplay or during loading, so a pending AI shutdown waits until
        // both conditions clear.
        if (MonoSingletonAuto<GameStateManager>.Instance.CurrentState != GameStateManager.State.GamePlay ||
            MonoSingletonAuto<GameStateManager>.Instance.Loading)
        {
            return;
        }


        if (shutdown)
        {
            Close();
        }
    }

    //======== CLASS API.

    //
    // Shows the panel.
    //
    public void Show(int PlayerAID, int PlayerBID, System.Action onConfirm)
    {
        NGUITools.SetActive(gameObject, true);

        // this shut down is for the AI.
        if ( MonoSingleton<GamePlayManager>.Instance.Players[PlayerAID].IsAI &&
             MonoSingleton<GamePlayManager>.Instance.Players[PlayerBID].IsAI)
        {
            // With two AI players no one can press confirm, so the button is hidden and closing
            // depends on AIShortCut.
            NGUITools.SetActive(ConfirmationButton.gameObject, false);
        }
        else
        {
            NGUITools.SetActive(ConfirmationButton.gameObject, true);
        }

        // Store players.
        callConfirm = onConfirm;

        // Kept for AIShortCut, which checks again whether both players are AI.
        this.PlayerAID = PlayerAID;
        this.PlayerBID = PlayerBID;

        // AddPlayer uses DuelPlayers.Count as its slot index, so clearing first puts A in slot 0
        // and B in slot 1.
        DuelPlayers.Clear();
        AddPlayer(PlayerAID);
        AddPlayer(PlayerBID);

        // Act out animation.
        PlayStartAnimation();

        shutdown = false;

        MonoSingleton<PauseButton>.Instance.Hide();
        MonoSingleton<MovesLeft>.Instance.Hide();
    }

    //
    // Hides the panel.
    //
    public void Hide()
    {
        foreach (Player p in DuelPlayers)
        {
            // Detached first because Destroy takes effect only at the end of the frame, and until
            // then the card would still sit under its slot.
            p.playerCard.transform.parent = null;
            Destroy(p.playerCard.gameObject);
        }
        DuelPlayers.Clear();
        NGUITools.SetActive(gameObject, false);
    }

    //
    // Creates the card and treasure display for the given player of the game manager.
    //
    private void AddPlayer( int PlayerID)
    {
        // The avatar ID indexes playerCards and playerTreasureNames, so both lists need an entry
        // for every avatar.
        int kindId = MonoSingleton<GamePlayManager>.Instance.Players[PlayerID].AvatarID;

        Player player = new Player();

        GameObject playerCard = (GameObject)Instantiate(playerCards[kindId], playerCardParents[DuelPlayers.Count].transform.position, playerCardParents[DuelPlayers.Count].transform.rotation);
        playerCard.transform.parent = playerCardParents[DuelPlayers.Count].transform;

        Helper.ChangeLayer(playerCard, "UI 2D");
        
        // Get material and make a copy.
        Material cardMaterial = playerCard.GetComponentInChildren<Renderer>().materials[0];
        // Reading materials gives this renderer its own material instances, so the shader swap and
        // the grey tint of 0.47 on each channel affect only this card.
        cardMaterial.shader = Shader.Find("Mobile/Transparent/Vertex Color");
        cardMaterial.color = new Color(0.47f, 0.47f, 0.47f);

        player.playerCard = playerCard;

        // Get player treasures.
        int TreasureCount = MonoSingleton<GamePlayManager>.Instance.Players[PlayerID].TreasureCollected;
        for (int j = 0; j < player.tresureSprites.Length; j++)
        {
            player.tresureSprites[j] = playerTreasureParentObject[DuelPlayers.Count].transform.FindChild("Treasure " + (j + 1).ToString()).GetComponent<UISprite>();
            // For example, with 2 treasures, Treasure 1 and 2 show the avatar's treasure sprite
            // and Treasure 3 and 4 show NoTreasureName.
            player.tresureSprites[j].spriteName = j < TreasureCount ? playerTreasureNames[kindId] : NoTreasureName;
        }

        // Add to players.
        DuelPlayers.Add(player);

    }

    private void PlayStartAnimation()
    {
        Transform[] allChildren = gameObject.GetComponentsInChildren<Transform>(true);
        foreach (Transform child in allChildren)
        {
            UITweener tween = child.GetComponent<UITweener>();
            if (tween != null)
            {
                // Each tween is reset before playing forward so a second Show replays it from the
                // start.
                tween.Reset();
                tween.Play(true);
            }
        }

        Animation animation = gameObject.GetComponent<Animation>();
        if (animation != null)
        {
            animation.Rewind();
            animation.Play();
        }
    }

    //
    // OnPress Handler
    //
    void Confirm(GameObject go, bool state)
    {
        if (!state)
        {
            Close();
        }
    }

    public void OnCardSmoke()
    {
        CardSmoke = MonoSingleton<VFXManager>.Instance.CreateHUDEffect("Smoke_Return_Pop", CardSmokeParent.transform.position, CardSmokeParent.transform.rotation);
        CardSmoke.transform.parent = CardSmokeParent.transform;
        Helper.ActivateParticleSystems(CardSmoke, true);
    }
    public void OnCardSmokeDestroy()
    {
        Helper.ActivateParticleSystems(CardSmoke, false);
        CardSmoke.transform.parent = null;
        MonoSingleton<VFXManager>.Instance.DestroyEffect(CardSmoke);
    }

    //
    // Close the panel via user interaction via confirm button.
    //
    private void Close()
    {
        // The callback runs before Hide, while the cards still exist.
        if (callConfirm != null)
        {
            callConfirm.Invoke();
        }
        Hide();
    }

    public void AIShortCut()
    {
        if (MonoSingleton<GamePlayManager>.Instance.Players[PlayerAID].IsAI &&
            MonoSingleton<GamePlayManager>.Instance.Players[PlayerBID].IsAI)
        {
            shutdown = true;
        }        
    }

    public void TakeTreasure()
    {
    }

    public void GiveTreasure()
    {
    }

    public void ShowRays()
    {
    }

    public void ShowStars()
    {
    }
}
