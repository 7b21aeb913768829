/*
 * Builds and draws from a weighted pool of board-game cards for a player, then applies the drawn
 * card's effect. ShouldPlayerDrawCard is the entry point: it decides between a duel-only pool and
 * a normal pool and fills cardPool and totalWeight, which DrawCard then samples. ActivateCard acts
 * on the drawn card's type by writing GameContext values and queuing actions on GamePlayManager.
 * The pool and its total weight persist through the SaveLoadManager hooks, so a saved game resumes
 * with the same draw odds.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public sealed class CardManager : MonoSingleton<CardManager>, ISaveLoadAgent
{
    /// <summary>
    /// Holds CardType values in cardList order; DrawCard maps each back into cardList by its
    /// numeric value, so cardList entries are expected to sit at the index of their type.
    /// </summary>
    private List<CardType> cardPool = new List<CardType>();
    [Serializable]
    public class CardData
    {
        public CardType type;
        public Material material;
        public string VOName;
        public string AiVoName;
        /// <summary>
        /// Indexed by the player's TreasureCollected, so it needs one entry per possible treasure
        /// count.
        /// </summary>
        public float[] weight;
    }

    public List<CardData> cardList;

    /// <summary>
    /// Sum of the pooled cards' weights for the drawing player, matching what DrawCard subtracts.
    /// </summary>
    private float totalWeight;

    public int FileID()
    {
        return 1;
    }

    public void Save()
    {
        // The count is written first so Load knows how many numbered keys to read back.
        Singleton<SaveLoadManager>.Instance.Write("cardPoolCount", cardPool.Count);

        for (int i = 0; i < cardPool.Count; i++)
        {
            Singleton<SaveLoadManager>.Instance.Write("cardPool" + i.ToString(), (int)cardPool[i]);
        }
        Singleton<SaveLoadManager>.Instance.Write("totalWeight", totalWeight);
    }

    public void Load()
    {
        // Cleared first so a repeated Load replaces the pool rather than appending to it; missing
        // keys default to an empty pool and zero weight.
        cardPool.Clear();
        int numberOfCards = Singleton<SaveLoadManager>.Instance.Read("cardPoolCount", 0);
        for (int i = 0; i < numberOfCards; i++)
        {
            cardPool.Add((CardType)Singleton<SaveLoadManager>.Instance.Read("cardPool" + i.ToString(), 0));
        }
        totalWeight = Singleton<SaveLoadManager>.Instance.Read("totalWeight", 0f);
        
    }

    void Awake()
    {
        // Paired with the Unregister in OnDestroy so the save system holds this agent only while
        // it exists.
        Singleton<SaveLoadManager>.Instance.Register(this);
    }

    void OnDestroy()
    {
        Singleton<SaveLoadManager>.Instance.Unregister(this);
    }

    bool ShouldDuel(int playerID)
    {
        bool shouldDuel = true;

        if (GamePlayManager.Instance.Round <= 2)
        {
            shouldDuel = false;
        }

        if (shouldDuel)
        {
            // No duel is offered if any player has a Duel event at offset 0 or -1.
            for (int i = 0; i < GamePlayManager.kMaxPlayers; ++i)
            {
                Player player = GamePlayManager.Instance.Players[i];
                if (player.HasEvent(0, Player.Events.Duel)
                    || player.HasEvent(-1, Player.Events.Duel))
                {
                    shouldDuel = false;
                    break;
                }
            }
        }

        if (shouldDuel)
        {
            Player player = GamePlayManager.Instance.Players[playerID];
            int treasure = player.TreasureCollected;
            // Fewer treasures make a duel likelier: 0 treasures gives 1.0, so it always passes; 3
            // gives 0.4; 5 gives 0, which passes only if Random.value is exactly 0.
            float probability = (5 - treasure) * 0.2f;

            if (UnityEngine.Random.value > probability)
            {
                shouldDuel = false;
            }
        }

        return shouldDuel;
    }

    bool ShouldGetSupercard(int playerID)
    {
        bool value = true;
        // Set to 1 by ActivateCard's SuperCard case, so the supercard is offered at most once per
        // game context.
        bool supercardGiven = Singleton<GameContext>.Instance.Get("supercardGiven", 0) == 1;

        // It is never offered before round 5.
        if(supercardGiven || GamePlayManager.Instance.Round < 5)
        {
            value = false;
        }

        // It goes only to the losing player, and only when that player is human.
        if(playerID != GetLosingPlayerID() || GamePlayManager.Instance.Players[playerID].IsAI)
        {
            value = false;
        }
        return value;
    }

    int GetLosingPlayerID()
    {
        // Starts at the seat after the current player and visits every seat once in turn order;
        // for 4 players with current player 1 that is 2, 3, 0, 1.
        int id = (GamePlayManager.Instance.CurrentPlayerID + 1) % GamePlayManager.kMaxPlayers;
        int losingPlayerID = -1;
        // Starting at 0 means only a player with zero treasure can be picked; if nobody qualifies
        // the result is -1. Because of <=, a tie goes to the last tied seat visited.
        int losingTreasure = 0;

        if(id != -1)
        {
            for (int i = 0; i < GamePlayManager.kMaxPlayers; i++)
            {
                if(GamePlayManager.Instance.Players[id].TreasureCollected <= losingTreasure)
                {
                    losingTreasure = GamePlayManager.Instance.Players[id].TreasureCollected;
                    losingPlayerID = id;
                }
                
                id = (id + 1) % GamePlayManager.kMaxPlayers;
            }
        }
        return losingPlayerID;
    }

    bool ShouldDrawCard(int playerID)
    {
        Player player = GamePlayManager.Instance.Players[playerID];

        // A draw is refused only when a DrawCard event sits at offset -1.
        return !player.HasEvent(-1, Player.Events.DrawCard);
    }
    public void GenerateCardPool(int playerID, bool duel)
    {
        cardPool.Clear();
        // Both are reset so a new pool never inherits weight from the previous one.
        totalWeight = 0;

        Player player = GamePlayManager.Instance.Players[playerID];
        List<CardType> enableList = new List<CardType>();

        // A duel pool holds PlayerDuel alone, so the draw is certain to be a duel.
        if (duel)
        {
            enableList.Add(CardType.PlayerDuel);
        }
        else
        {

            for (int i = 0; i < (int)CardType.Max; ++i)
            {
                // supercard should only appear when conditions are true
                if(i == (int)CardType.SuperCard)
                {
                    if(ShouldGetSupercard(playerID))
                    {
                        enableList.Add((CardType)i);
                    }
                }
                else
                {
                    enableList.Add((CardType)i);
                }
            }
        }


        foreach (var card in cardList)
        {
            if(enableList.Contains(card.type))
            {
                cardPool.Add(card.type);
                // Example: a player holding 2 treasures adds weight[2] of each enabled card.
                totalWeight += card.weight[player.TreasureCollected];
                DebugLog.Print("cardPool:{0} (w:{1})", card.type.ToString(), card.weight[player.TreasureCollected].ToString());
            }
        }

    }

    public bool ShouldPlayerDrawCard(int playerID)
    {
        Player player = GamePlayManager.Instance.Players[playerID];

        bool shouldDrawCard = false;

        // Any event at offset 0 blocks drawing. A duel takes priority over a normal draw, and each
        // branch rebuilds the pool DrawCard will use.
        if (!player.HasAnyEvent(0))
        {
            if (ShouldDuel(playerID))
            {
                shouldDrawCard = true;
                GenerateCardPool(playerID, true);
            }
            else if (ShouldDrawCard(playerID))
            {
                shouldDrawCard = true;
                GenerateCardPool(playerID, false);
            }
        }

        return shouldDrawCard;
    }


    public void DrawCard(Card card)
    {
        // Picks a point in [0, totalWeight] and walks the pool subtracting each card's weight
        // until the remainder goes negative. Example: weights 2, 3, 5 and n = 4 gives 4-2=2,
        // 2-3=-1, so the second card is drawn. A point at the very top, where the remainder stays
        // at zero or above after every weight, takes the last pooled card.
        float n = UnityEngine.Random.value * totalWeight;
        Player player = GamePlayManager.Instance.GetCurrentPlayer();


        int i = -1;
        // A zero total weight, or Random.value of exactly 0, takes the first pooled card.
        if (n <= 0) { i = 0; }
        else
        {
            while (n >= 0f && i < cardPool.Count - 1)
            {
                i++;
                n -= cardList[(int)cardPool[i]].weight[player.TreasureCollected];
            }
        }

        card.Type = cardList[(int)cardPool[i]].type;
        // The materials array is copied, edited and assigned back, because changing an element of
        // the returned array alone would not reach the renderer.
        var mats = card.myRenderer.materials;
        mats[0] = cardList[(int)cardPool[i]].material;
        card.myRenderer.materials = mats;
    }

    public void ActivateCard(Card card)
    {
        int playerID = GamePlayManager.Instance.CurrentPlayerID;
        Player player = GamePlayManager.Instance.GetCurrentPlayer();
        switch (card.Type)
        {
            case CardType.MovementPlusOne:
                // Each fixed-move card stores its step count under diceRoll and queues path
                // selection ahead of movement.
                Singleton<GameContext>.Instance.Set("diceRoll", 1);
                GamePlayManager.Instance.QueueAction(new SelectPathAction());
                GamePlayManager.Instance.QueueAction(new MovePlayerAction());
                break;
            case CardType.MovementPlusTwo:
                Singleton<GameContext>.Instance.Set("diceRoll", 2);
                GamePlayManager.Instance.QueueAction(new SelectPathAction());
                GamePlayManager.Instance.QueueAction(new MovePlayerAction());
                break;
            case CardType.MovementPlusThree:
                Singleton<GameContext>.Instance.Set("diceRoll", 3);
                GamePlayManager.Instance.QueueAction(new SelectPathAction());
                GamePlayManager.Instance.QueueAction(new MovePlayerAction());
                break;
            case CardType.MovementPlusFour:
                Singleton<GameContext>.Instance.Set("diceRoll", 4);
                GamePlayManager.Instance.QueueAction(new SelectPathAction());
                GamePlayManager.Instance.QueueAction(new MovePlayerAction());
                break;
            case CardType.MovementSpinAgain:
                // Spinning again queues a fresh spin followed by its move analysis instead of a
                // fixed step count.
                GamePlayManager.Instance.QueueAction(new SpinnerMiniGame());
                GamePlayManager.Instance.QueueAction(new AnalyseMoveAction());
                break;
            case CardType.MovementBackToBase:
                // One treasure is taken before the player is sent to the hideout.
                player.TreasureCollected -= 1;
                GamePlayManager.Instance.QueueAction(new SendToHideoutAction(playerID));
                break;
            case CardType.MovementClosestTreasure:
                GamePlayManager.Instance.QueueAction(new SendToTreasureAction(playerID));
                break;
            case CardType.MonsterAttack:
                // Difficulty rises with treasure: 2 treasures gives a level 3 monster.
                var monsterDifficulty = player.TreasureCollected + 1;
                GamePlayManager.Instance.QueueTreasureMiniGame(playerID, -1, monsterDifficulty);
                break;
            case CardType.PlayerDuel:
                GamePlayManager.Instance.QueueAction(new SelectTargetAction());
                break;
            case CardType.SuperCard:
                // Moves 9 steps, and marks the card as given.
                Singleton<GameContext>.Instance.Set("diceRoll", 9);
                Singleton<GameContext>.Instance.Set("supercardGiven", 1);
                GamePlayManager.Instance.QueueAction(new SelectPathAction());
                GamePlayManager.Instance.QueueAction(new MovePlayerAction());
                break;
            default: break;
        }
    }
}
