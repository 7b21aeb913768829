/*
 * Lets the current player pick a duel opponent and queues the duel. OnActivate shows the selection
 * screen with OnOpponentSelected as its callback. That callback queues the duel screen and then a
 * sword duel if the opponent stands on land, or a cannon duel otherwise, and marks the action Done
 * so OnCompleted hides the screen and fades the music.
 */
using UnityEngine;

public class SelectTargetAction : TurnAction
{
	State state;
	
	public override object[] GetInitParams() { return null; }
	
	protected override void OnActivate()
	{
		this.state = State.Selection;
		PlayerDuelSelect.Instance.Show(this.OnOpponentSelected);
		AudioController.Play("muz_cards_charsel");

		// The announcer line differs for AI and human selectors.
		if (GamePlayManager.Instance.Players[GamePlayManager.Instance.CurrentPlayerID].IsAI == true) {
			AudioController.Play("vo_bb_carddraw_duel_ai");
		} else {
			AudioController.Play("vo_bb_carddraw_duel");
		}

		GUIManager.Instance.HidePlayerInfo();
		GUIManager.Instance.FadeIn();
	}
	
	protected override bool OnUpdate()
	{
		return (this.state == State.Done);
	}
	
	void OnOpponentSelected()
	{
		int playerID = GamePlayManager.Instance.CurrentPlayerID;
		int otherPlayerID = PlayerDuelSelect.Instance.PlayerSelectedID;
		Player player = GamePlayManager.Instance.GetCurrentPlayer();
		Player otherPlayer = GamePlayManager.Instance.Players[otherPlayerID];
		
		// The duel screen is queued before the mini-game, so it runs first.
		GamePlayManager.Instance.QueueAction(new PlayerDuelScreenAction(playerID, otherPlayerID));
		if (Planet.Instance.IsLand(otherPlayer.CellID) == true) {
			GamePlayManager.Instance.QueueAction(new SwordDuelMiniGame(playerID, otherPlayerID));
		} else {
			GamePlayManager.Instance.QueueAction(new CannonDuelMiniGame(playerID, otherPlayerID));
		}
		
		player.TriggeredEvent(Player.Events.Duel);
		this.state = State.Done;
	}
	
	enum State
	{
		Selection,
		Done
	}
	
	protected override void OnCompleted()
	{
		PlayerDuelSelect.Instance.Hide();
		AudioController.Stop("muz_cards_charsel", 0.5f);

		GUIManager.Instance.FadeOut();
	}
}
