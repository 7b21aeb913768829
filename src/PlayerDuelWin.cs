/*
 * Duel result panel: Show builds two cards with treasure rows, sets the winner's label colour and
 * bust sprite by avatar, works out whether one treasure moves from loser to winner, and starts
 * every tween and the panel animation. The GamePlayManager counts change at once in
 * SetupTreasureTransfer, but the displayed rows keep the old counts until TakeTreasure and
 * GiveTreasure redraw each side with its smoke effect and sound. While visible, Update counts
 * time, and after DisplayTime seconds CloseScreen invokes the callback, removes any effects and
 * calls Hide. ShowRays and ShowStars switch on the win decorations that Show turned off.
 */
using UnityEngine;
using System.Collections.Generic;

public class PlayerDuelWin : MonoSingleton<PlayerDuelWin>
{
    // Player cards.
    public List<GameObject> playerCards;
    public string NoTreasureName;
    public List<string> playerTreasureNames;
    public List<string> playerBustsNames;
    public List<GameObject> playerTreasureParentObject;
    public List<GameObject> playerCardParents;

    // Player win label colors.
    public List<Color> playerTextColor;

    // Components to animate.
    public UILabel PlayerWinsLabel;
    public UISprite PlayerWinsUISprite;
    public GameObject CircularRaysOfWin;
    public GameObject StarsOfGloryObject;

    // On confirm call.
    private System.Action callConfirm = null;

    // Local types.

    private float DisplayTime = 6f;             // Amount of seconds to display screen.

    private class Dueler
    {
        public int PlayerID;                                        // Player ID in GamePlayManager list.
        public GameObject playerCard = null;                       // player card
        public UISprite[] treasureSprites = new UISprite[4];        // player treasure sprites.
    }

    // Local state variables.
    private List<Dueler> DuelPlayers = new List<Dueler>(2);
    private bool visible = false;                               // is window visible
    private float timer = 0.0f;                                 // general purpose timer

    // Players
    private int winnerIndex;

    /// <summary>
    /// True only when SetupTreasureTransfer moved a treasure; TakeTreasure and GiveTreasure do
    /// nothing otherwise.
    /// </summary>
    private bool DoTransfer;

    /// <summary>
    /// CloseScreen removes these effects only when they have been created.
    /// </summary>
    private GameObject TakeTreasureFx;
    private GameObject GiveTreasureFx;

    /// <summary>
    /// Set by SetupTreasureTransfer to the sprite slots that lose and gain a treasure, where the
    /// effect methods place their smoke.
    /// </summary>
    private GameObject TakeTreasureFxParent;
    private GameObject GiveTreasureFxParent;

    //======== UNITY API.
    void Awake()
    {

        // Make sure instance is created.
        DoesInstanceExist();
        NGUITools.SetActive(gameObject, false);
    }

    void Start()
    {
        PlayerWinsLabel.text = MonoSingleton<StringTableManager>.Instance.GetText("$Wins");
    }

    void Update()
    {
        if (MonoSingletonAuto<GameStateManager>.Instance.CurrentState != GameStateManager.State.GamePlay ||
            MonoSingletonAuto<GameStateManager>.Instance.Loading)
        {
            return;
        }

        // Increment timer and check if we need to hide the window due to timeout.
        if (visible)
        {
            // The check comes before the increment, so the screen closes on the first frame that
            // starts with timer at or above DisplayTime; Hide then sets visible false, which stops
            // the count.
            if (timer >= DisplayTime)
            {
                CloseScreen();
            }
            timer += Time.deltaTime;
        }
    }

    //======== CLASS API.

    //
    // Shows the panel.
    //
    public void Show(int PlayerAID, int PlayerBID, bool PlayerAWon, System.Action onConfirm)
    {
        // The HUD widgets are hidden only when the current player is AI.
        if (MonoSingleton<GamePlayManager>.Instance.Players[MonoSingleton<GamePlayManager>.Instance.CurrentPlayerID].IsAI)
        {
            MonoSingleton<PlayerInfo>.Instance.Hide();
            MonoSingleton<MovesLeft>.Instance.Hide();
            MonoSingleton<PauseButton>.Instance.Hide();
        }

        //this is for tweening smoke treasure fx
        this.winnerIndex = PlayerAWon ? 0 : 1;


        NGUITools.SetActive(gameObject, true);

        // Store players.
        callConfirm = onConfirm;

        DuelPlayers.Clear();
        // Order matters: A gets index 0 and B index 1, as winnerIndex expects.
        AddPlayer(PlayerAID);
        AddPlayer(PlayerBID);

        // Setup content for the players.
        SetWinningPlayerBox( PlayerAWon ? PlayerAID : PlayerBID );

        // Needs the two Duelers from AddPlayer, since it reads their PlayerIDs and treasure
        // sprites, and needs winnerIndex, set above.
        SetupTreasureTransfer(PlayerAID, PlayerBID);

        NGUITools.SetActive(StarsOfGloryObject, false);
        NGUITools.SetActive(CircularRaysOfWin, false);

        // Act out animation.
        PlayStartAnimation();

        // Resetting timer restarts the 6 second display for each Show.
        timer = 0.0f;
        visible = true;
    }

    //
    // Hides the panel.
    //
    public void Hide()
    {
        foreach (Dueler dl in DuelPlayers)
        {
            dl.playerCard.transform.parent = null;
            // The card's own material copy, made in AddPlayer, goes with it.
            Destroy(dl.playerCard.GetComponentInChildren<Renderer>().material);
            Destroy(dl.playerCard.gameObject);
        }
        DuelPlayers.Clear();
        visible = false;
        NGUITools.SetActive(gameObject, false);
    }

    private void AddPlayer(int PlayerID)
    {
        int kindId = MonoSingleton<GamePlayManager>.Instance.Players[PlayerID].AvatarID;

        Dueler player = new Dueler();

        player.PlayerID = PlayerID;

        // DuelPlayers.Count picks the slot, so the first added player takes slot 0 and the second
        // slot 1.
        GameObject playerCard = (GameObject)Instantiate(playerCards[kindId], playerCardParents[DuelPlayers.Count].transform.position, playerCardParents[DuelPlayers.Count].transform.rotation);
        playerCard.transform.parent = playerCardParents[DuelPlayers.Count].transform;

        Helper.ChangeLayer(playerCard, "UI 2D");

        // Get material and make a copy.
        Material cardMaterial = playerCard.GetComponentInChildren<Renderer>().materials[0];
        // The grey tint is 0.47 on each colour channel, applied to this card's own material
        // instance.
        cardMaterial.shader = Shader.Find("Mobile/Transparent/Vertex Color");
        cardMaterial.color = new Color(0.47f, 0.47f, 0.47f);

        player.playerCard = playerCard;

        // Get player treasures.
        int TreasureCount = MonoSingleton<GamePlayManager>.Instance.Players[PlayerID].TreasureCollected;
        for (int j = 0; j < player.treasureSprites.Length; j++)
        {
            player.treasureSprites[j] = playerTreasureParentObject[DuelPlayers.Count].transform.FindChild("Treasure " + (j + 1).ToString()).GetComponent<UISprite>();
            player.treasureSprites[j].spriteName = j < TreasureCount ? playerTreasureNames[kindId] : NoTreasureName;
        }

        // Add to players.
        DuelPlayers.Add(player);

    }

    private void SetWinningPlayerBox(int winnerPlayerID)
    {
        int kindId = MonoSingleton<GamePlayManager>.Instance.Players[winnerPlayerID].AvatarID;
        // The avatar ID indexes playerTextColor and playerBustsNames, so both need an entry for
        // every avatar; MakePixelPerfect resizes the sprite to its new image.
        PlayerWinsLabel.color = playerTextColor[kindId];
        PlayerWinsUISprite.spriteName = playerBustsNames[kindId];
        PlayerWinsUISprite.MakePixelPerfect();
    }

    private void PlayStartAnimation()
    {
        Transform[] allChildren = gameObject.GetComponentsInChildren<Transform>(true);
        foreach (Transform child in allChildren)
        {
            UITweener tween = child.GetComponent<UITweener>();
            if (tween != null)
            {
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

    private void SetupTreasureTransfer(int PlayerAID, int PlayerBID)
    {

        // Transfer treasures;
        Player loser = MonoSingleton<GamePlayManager>.Instance.Players[DuelPlayers[1-winnerIndex].PlayerID];
        Player winner = MonoSingleton<GamePlayManager>.Instance.Players[DuelPlayers[winnerIndex].PlayerID];

        DoTransfer = false;

        // A transfer needs the loser to hold at least one treasure and the winner to be below
        // GamePlayManager.kMinTreasuresToWin.
        if (loser.TreasureCollected >= 1 && winner.TreasureCollected < GamePlayManager.kMinTreasuresToWin)
        {
            DoTransfer = true;

            loser.TreasureCollected--;
            winner.TreasureCollected++;

            // Worked example: loser 2 and winner 1 become 1 and 2, so the take effect goes on
            // loser sprite index 1, the slot just emptied, and the give effect on winner sprite
            // index 1, the slot just filled.
            TakeTreasureFxParent = DuelPlayers[1 - winnerIndex].treasureSprites[loser.TreasureCollected].gameObject;
            GiveTreasureFxParent = DuelPlayers[winnerIndex].treasureSprites[winner.TreasureCollected-1].gameObject;                
        }

    }

    private void TakeTreasure()
    {
        // Nothing in this class calls TakeTreasure or GiveTreasure; when they run, each side's row
        // is redrawn from the count already changed by SetupTreasureTransfer.
        if (DoTransfer)
        {
            AudioController.Play("fx_HUD_treasure_disappear");
            DoTakeTreasureFx();
            UpdateTreasures(1 - winnerIndex);
        }
    }

    private void GiveTreasure()
    {
        if (DoTransfer)
        {
            AudioController.Play("fx_HUD_treasure_appear");
            DoGiveTreasureFx();
            UpdateTreasures(winnerIndex);
        }
    }



    private void UpdateTreasures(int duelerIndex)
    {
        Dueler player = DuelPlayers[duelerIndex];

        // Redraws from the live GamePlayManager count with the same rule AddPlayer uses: slots
        // below the count show the avatar's treasure and the rest show NoTreasureName.
        int TreasureCount = MonoSingleton<GamePlayManager>.Instance.Players[player.PlayerID].TreasureCollected;
        int kindId = MonoSingleton<GamePlayManager>.Instance.Players[player.PlayerID].AvatarID;

        for (int j = 0; j < player.treasureSprites.Length; j++)
        {
            player.treasureSprites[j].spriteName = j < TreasureCount ? playerTreasureNames[kindId] : NoTreasureName;
        }
    }


    //
    // Close the panel once the display time is over.
    //
    private void CloseScreen()
    {
        // Call the closing callback if any.
        if (callConfirm != null)
        {
            // The callback runs before the effects and cards are removed.
            callConfirm.Invoke();
        }

        if (TakeTreasureFx != null)
        {
            Helper.ActivateParticleSystems(TakeTreasureFx, false);
            TakeTreasureFx.transform.parent = null;
            MonoSingleton<VFXManager>.Instance.DestroyEffect(TakeTreasureFx);
        }

        if (GiveTreasureFx != null)
        {
            Helper.ActivateParticleSystems(GiveTreasureFx, false);
            GiveTreasureFx.transform.parent = null;
            MonoSingleton<VFXManager>.Instance.DestroyEffect(GiveTreasureFx);
        }

        NGUITools.SetActive(StarsOfGloryObject, false);
        Hide();
    }

    // Do fx stuff.
    public void DoTakeTreasureFx()
    {
        TakeTreasureFx = MonoSingleton<VFXManager>.Instance.CreateHUDEffect("Smoke", TakeTreasureFxParent.transform.position, TakeTreasureFxParent.transform.rotation);
        TakeTreasureFx.transform.parent = TakeTreasureFxParent.transform;
        // The effect keeps the sprite's origin in x and y with a fixed local z offset of -25,
        // replacing the world position given at creation.
        TakeTreasureFx.transform.localPosition = new Vector3(0, 0, -25);
        Helper.ActivateParticleSystems(TakeTreasureFx, true);
    }

    public void DoGiveTreasureFx()
    {
        GiveTreasureFx = MonoSingleton<VFXManager>.Instance.CreateHUDEffect("Smoke", GiveTreasureFxParent.transform.position, GiveTreasureFxParent.transform.rotation);
        GiveTreasureFx.transform.parent = GiveTreasureFxParent.transform;
        GiveTreasureFx.transform.localPosition = new Vector3(0, 0, -25);
        Helper.ActivateParticleSystems(GiveTreasureFx, true);

        // The winner's avatar is found through its Dueler's PlayerID, and its happy voice plays
        // together with the give effect.
        int winnerAvatarID = MonoSingleton<GamePlayManager>.Instance.Players[DuelPlayers[winnerIndex].PlayerID].AvatarID;
        AudioController.Play(MonoSingleton<GameSettings>.Instance.Characters[winnerAvatarID].voHappy);
    }

    public void ShowRays()
    {
        NGUITools.SetActive(CircularRaysOfWin, true);
    }

    public void ShowStars()
    {
        NGUITools.SetActive(StarsOfGloryObject, true);
    }

    public void AIShortCut()
    {
    }

    public void OnCardSmoke()
    {
    }
    public void OnCardSmokeDestroy()
    {
    }
}
