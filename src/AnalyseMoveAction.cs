/*
 * Finds what the current player can reach with this turn's dice roll, marks any targets it finds,
 * places a card and a portal on random nearby cells, and then queues the follow-up actions. Free
 * treasures and other players count as targets. The static flags record which kinds of target
 * turned up. They stay set until Reset, which the constructor calls, so each new instance clears
 * them. Every reachable path is collected in one cell list, which keeps the card and the portal
 * off cells already on a route. The duel tutorial, if queued, goes before path selection and
 * movement.
 */
using UnityEngine;
using System.Collections.Generic;

public class AnalyseMoveAction : TurnAction
{
	public static bool leaderInRange;

	public static bool portalInRange;
	public static bool cardsInRange;
	public static bool treasuresInRange;
	public static bool duelInRange = false;

	public AnalyseMoveAction()
	{
		Reset();
	}

	public override object[] GetInitParams()
	{
		return null;
	}

	protected override void OnActivate()
	{
		// Analyze the path list for treasures, extra cards, events
		Player player = MonoSingleton<GamePlayManager>.Instance.GetCurrentPlayer();
		int currentPlayerID = MonoSingleton<GamePlayManager>.Instance.CurrentPlayerID;


		int diceRoll = Singleton<GameContext>.Instance.Get("diceRoll", 1);
		// Card and portal placement never goes further than two steps. A roll of 5 gives 2, and a
		// roll of 1 gives 1. The roll defaults to 1 when the context has no value.
		int eventRange = Mathf.Min(diceRoll, 2);

		// Get list of cells this user can reach
		List<int> cellList = new List<int>();

		// Check gameplay data for the locations of...
		//	* Treasures
		for(int i = 0; i < MonoSingleton<GamePlayManager>.Instance.Treasures.Count; i++)
		{
			Treasure treasure = MonoSingleton<GamePlayManager>.Instance.Treasures[i];
			Cell treasure_cell = MonoSingleton<Planet>.Instance.GetCell(treasure.CellID);
			// Only treasures on a cell whose playerID is -1 are considered. A null path means the
			// treasure is skipped.
			if(treasure_cell.playerID == -1)
			{
				List<int> path = MonoSingleton<Planet>.Instance.FindPath(player.CellID, treasure.CellID, diceRoll);
				if(path != null)
				{
					treasuresInRange = true;
					cellList.AddRange(path);
				}
			}
		}

		//	* Enimies
		int aquiredPlayerId = -1;
		for(int i = 0; i < GamePlayManager.kMaxPlayers; i++)
		{
			if(i != currentPlayerID)
			{
				Player otherPlayer = MonoSingleton<GamePlayManager>.Instance.Players[i];
				Cell otherPlayer_cell = MonoSingleton<Planet>.Instance.GetCell(otherPlayer.CellID);
				if(otherPlayer_cell.playerID == -1)
				{
					List<int> path = MonoSingleton<Planet>.Instance.FindPath(player.CellID, otherPlayer.CellID, diceRoll);
					if(path != null)
					{
						// Each reachable player gets a duel icon, and their path cells are added
						// to the cell list, just as with treasures.
						MonoSingleton<GamePlayManager>.Instance.ShowDuelIcon(otherPlayer_cell);
						duelInRange = true;
						// Or-ing keeps the flag true once any reachable player is the one
						// GetWinningPlayerID returns.
						leaderInRange |= i == MonoSingleton<GamePlayManager>.Instance.GetWinningPlayerID();
						cellList.AddRange(path);

						// Only the lowest-indexed reachable opponent is kept for the duel
						// tutorial.
						if(aquiredPlayerId == -1)
						{
							aquiredPlayerId = i;
						}
					}
				}
			}
		}

		//	* Cards
		if(MonoSingleton<CardManager>.Instance.ShouldPlayerDrawCard(currentPlayerID))
		{
			Cell card_cell = null;
			// Keeps drawing random cells until one is not on a path already found; if there is no
			// free cell near, or none turns up in 1000 draws, no card is shown.
			for(int tries = 0; card_cell == null && tries < 1000; tries++)
			{
				Cell _card_cell = MonoSingleton<Planet>.Instance.GetRandomWalkableEmptyNeighbor(player.CellID, eventRange);
				if(_card_cell != null && !cellList.Contains(_card_cell.id))
				{
					card_cell = _card_cell;
					// The card is shown even without a path. The path only decides cardsInRange
					// and whether its cells are added to the list.
					List<int> path = MonoSingleton<Planet>.Instance.FindPath(player.CellID, _card_cell.id, eventRange);
					if(path != null)
					{
						cardsInRange = true;
						cellList.AddRange(path);
					}
				}
			}
			if(card_cell != null)
			{
				MonoSingleton<GamePlayManager>.Instance.ShowCard(card_cell);
			}
		}

		//	* Fortune event
		if(MonoSingleton<GamePlayManager>.Instance.Round > 1)
		{
			// Starts from round 2. Unlike the card, there is no path check, so portalInRange is
			// set as soon as a free cell is drawn. The portal cell is not added to the cell list.
			Cell fortune_cell = null;
			for(int tries = 0; fortune_cell == null && tries < 1000; tries++)
			{
				Cell _fortune_cell = MonoSingleton<Planet>.Instance.GetRandomWalkableEmptyNeighbor(player.CellID, eventRange);
				if(_fortune_cell != null && !cellList.Contains(_fortune_cell.id))
				{
					portalInRange = true;
					fortune_cell = _fortune_cell;
				}
			}

			if(fortune_cell != null)
			{
				MonoSingleton<GamePlayManager>.Instance.ShowPortal(fortune_cell);
			}
		}

		bool triggeredDuelTutorial =  Singleton<GameContext>.Instance.Get("triggeredDuelTutorial", 0) == 1;
		// The tutorial runs once per game context and only for a human player. The flag is set
		// before queuing, so it cannot be queued twice.
		if(aquiredPlayerId != -1 && !player.IsAI && !triggeredDuelTutorial)
		{
			Singleton<GameContext>.Instance.Set("triggeredDuelTutorial", 1);
			MonoSingleton<GamePlayManager>.Instance.QueueAction(new DuelTutorialAction(currentPlayerID, aquiredPlayerId));
		}

		// These are queued after any tutorial, so path selection and then movement follow it.
		MonoSingleton<GamePlayManager>.Instance.QueueAction(new SelectPathAction());
		MonoSingleton<GamePlayManager>.Instance.QueueAction(new MovePlayerAction());
	}

	protected override bool OnUpdate()
	{
		// All of the work happens in OnActivate, so there is nothing to wait for here.
		return true;
	}

	protected override void OnCompleted()
	{
	}

	public static void Reset()
	{
		duelInRange = false;
		leaderInRange = false;
		portalInRange = false;
		cardsInRange = false;
		treasuresInRange = false;
	}
}
