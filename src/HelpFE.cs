using UnityEngine;

public class HelpFE : BaseScreen {
	//======================================== EXPOSED FIELDS
	public UIButton		BackButton;

	//======================================== MONOBEHAVIOUR
	// Use this for initialization
	void Start () {
		// Only a release (state false) leaves the screen.
		UIEventListener.Get(BackButton.gameObject).onPress += BackScreen;
	}

	/// <summary> Behavior to run every frame </summary>
	void Update () {
	}

	//======================================== FUNCTIONS
	void BackScreen (GameObject go, bool state){
		if(!state){
			AudioController.Play("FE_fx_button_general");
			MonoSingleton<FrontEndManager>.Instance.PreviousScreen();
		}
	}

	//======================================== INHERITED
	public override void OnEnter () {
	}

	public override void OnExit () {
	}
}
