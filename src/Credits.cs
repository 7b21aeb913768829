/*
 * Auto-scrolls the credits by 0.01 of scrollValue per real second, timed with realtimeSinceStartup
 * so Time.timeScale has no effect. Show rewinds to the top and clears lastFrameTime, so the first
 * Update only records a timestamp instead of jumping by the whole time the panel was hidden.
 */
using UnityEngine;

public class Credits : MonoSingleton<Credits>

{
	public GameObject closeButton;
	public UIScrollBar scrollBar;

	float lastFrameTime = 0;

	void Awake()
	{
		DoesInstanceExist();
		NGUITools.SetActive(gameObject, false);
	}

	void Start()
	{

		UIEventListener.Get(closeButton).onPress += onClose;
    }
	void Update()
	{
		if (lastFrameTime <= 0)
		{
			lastFrameTime = Time.realtimeSinceStartup;
			return;
		}

		float thisFrameTime = Time.realtimeSinceStartup;
		float deltaTime = thisFrameTime - lastFrameTime;

		scrollBar.scrollValue += deltaTime * 0.01f;

		lastFrameTime = thisFrameTime;
	}

	public void Show()
	{
		NGUITools.SetActive(gameObject, true);

		scrollBar.scrollValue = 0;
		lastFrameTime = 0;
	}

	private void onClose(GameObject go, bool state)
	{
		if (!state)
		{
			AudioController.Stop("pause_vo");
			AudioController.Play("pause_button_click");
			Hide();
		}
	}

	public void Hide()
	{
		NGUITools.SetActive(gameObject, false);
	}
}
