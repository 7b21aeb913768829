/*
 * Asks how many human players will play. Each number button opens a confirmation dialog.
 * Confirming stores the count in GameContext as numPlayers and loads character selection, which
 * reads it back. Back returns to the previous screen.
 */
using UnityEngine;
using System.Collections.Generic;

public class NumberOfPlayers : BaseScreen{
	//======================================== CONSTANTS
	private readonly string[] _voSelect = new string [] {"vo_bb_1pirate", "vo_bb_2pirates", "vo_bb_3pirates", "vo_bb_4pirates"};

	//======================================== EXPOSED FIELDS
	public UILabel NumPlayersLabel;
	public List<UIButton> numButtons;
	public UIButton backButton;

	//======================================== FIELDS
	private int workingPlayerCount;

	//======================================== MONOBEHAVIOUR
	// Use this for initialization
	void Start(){
		foreach (UIButton numButton in numButtons){
			UIEventListener.Get(numButton.gameObject).onPress += SetNumberOfPlayers;
		}
		UIEventListener.Get(backButton.gameObject).onPress += BackScreen;

		NumPlayersLabel.text = MonoSingleton<StringTableManager>.Instance.GetText("$NumberOfPlayers");
	}

	//======================================== FUNCTIONS
	private void SetNumberOfPlayers(GameObject go, bool state){
		if (!state){
			// The count comes from the button's name after its first seven characters, so a button
			// named player_3 gives 3; a name whose rest is not an integer makes int.Parse throw.
			workingPlayerCount = int.Parse(go.name.Substring(7));
			AudioController.Play("FE_fx_button_general");
			// Counts 1 to 4 map to entries 0 to 3; any other count is out of range.
			AudioController.Play(_voSelect[workingPlayerCount-1]);
			string message = workingPlayerCount.ToString();
			message += " ";
			message += MonoSingleton<StringTableManager>.Instance.GetText(workingPlayerCount > 1 ? "$players" : "$player");
			// No cancel callback is passed, so only confirming reaches NextScreen and stores the
			// count.
			MonoSingletonAuto<DialogManager>.Instance.Confirmation(message, "$OK", NextScreen, null);
		}
	}
	
	void NextScreen(){
		AudioController.Play("FE_fx_button_general");
		Singleton<GameContext>.Instance.Set("numPlayers", workingPlayerCount);
		MonoSingleton<FrontEndManager>.Instance.loadScreen(FrontEndState.CharacterSelection);
	}
	
	void BackScreen (GameObject go, bool state){
		if(!state){
			AudioController.Play("FE_fx_button_general");
			MonoSingleton<FrontEndManager>.Instance.PreviousScreen();
		}
	}

	//======================================== INHERITED
	public override void OnEnter () {
		AudioController.Play("vo_bb_playerselect_0");
	}

	public override void OnExit () {
		AudioController.Stop("vo_bb_playerselect_0", 0.1f);
	}
}
