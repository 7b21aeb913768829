/*
 * Scrolls the credits by real time while the screen is shown, and goes back a screen when the back
 * button is released; OnEnter resets the scroll bar and the timer.
 */
using UnityEngine;

/// <summary> Shows credits in the frontend </summary>
public class CreditsFE : BaseScreen {
    public GameObject backButton;

    public UIScrollBar scrollBar;

    private float lastFrameTime;

	// Use this for initialization
	void Start () {
        UIEventListener.Get(backButton).onPress += new UIEventListener.BoolDelegate(BackScreen);
	}
	
	// Update is called once per frame
	void Update () {
        // Zero marks the first frame after OnEnter, which only records the clock, so time spent
        // away from this screen is never scrolled.
        if (lastFrameTime <= 0f) {
            lastFrameTime = Time.realtimeSinceStartup;
        } else {
            float currTime = Time.realtimeSinceStartup;
            float elapsed = currTime - lastFrameTime;
            // Real time ignores Time.timeScale; at 0.01 per second, 100 seconds move the value
            // from 0 to 1.
            scrollBar.scrollValue += elapsed * 0.01f;
            lastFrameTime = currTime;
        }
	}

    private void BackScreen(GameObject go, bool state)
    {
        if (!state)
        {
            AudioController.Play("FE_fx_button_general");
            MonoSingleton<FrontEndManager>.Instance.PreviousScreen();
        }
    }

    public override void OnEnter()
    {
        scrollBar.scrollValue = 0f;
        lastFrameTime = 0f;
    }

    public override void OnExit()
    {
    }
}
