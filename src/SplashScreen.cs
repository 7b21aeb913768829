/*
 * Shows the splash logo for three seconds, or until the next button is released, then fades it out
 * and loads the main menu. The sound waits for the AudioController instance. FadeOut sets the
 * timer and the flag so that Update does nothing more.
 */
using UnityEngine;

public class SplashScreen : BaseScreen {
	//======================================== EXPOSED FIELDS
	public GameObject 		slantLogo;
	public GameObject 		nextButton;

	//======================================== FIELDS
	private float			timer = 3.0f;
	private TweenAlpha		tween;
	private bool			sfxPlayed;

	//======================================== MONOBEHAVIOUR
	// Use this for initialization
	void Start(){
		tween = slantLogo.GetComponent<TweenAlpha>();
		UIEventListener.Get(nextButton).onPress += OnPressed;
	}

	void Update() {
		if (!sfxPlayed && SingletonMonoBehaviour<AudioController>.DoesInstanceExist()) {
			AudioController.Play("splashscreen");
			sfxPlayed = true;
		}

		if (timer > 0.0f) {
			timer -= Time.deltaTime;

			if (timer <= 0.0f) {
				// Done with the splash image, show the main menu
				FadeOut();
			}
		}
	}

	//======================================== INHERITED
	public override void OnEnter () {
		timer = 3.0f;
		sfxPlayed = false;
	}

	public override void OnExit () {
	}

	void OnPressed(GameObject go, bool state){
		// Presses made before the AudioController exists are ignored.
		if(!state && SingletonMonoBehaviour<AudioController>.DoesInstanceExist()){
			FadeOut();
		}
	}
	
	private void FadeOut() {
		// Removing the handler keeps a second press from starting the fade again.
		UIEventListener.Get(nextButton).onPress -= OnPressed;
		
		timer = 0.0f;
		sfxPlayed = true;
		tween.Reset();
		tween.enabled = true;
		// The main menu loads only when the alpha tween finishes.
		tween.onFinished += (UITweener t) => {
			MonoSingleton<FrontEndManager>.Instance.loadScreen(FrontEndState.MainMenu);
		};
		if (SingletonMonoBehaviour<AudioController>.DoesInstanceExist())
			AudioController.Stop("splashscreen", 2.2f);
	}
}
