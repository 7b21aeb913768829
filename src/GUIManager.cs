/*
 * Fronts the HUD panels. Each Show or Hide forwards to a panel singleton only when that singleton
 * exists, so a scene without that panel skips the call; the finger-hint methods go to TutorialHand
 * directly. It also owns a dark plane prop whose alpha fades between zero and its material's
 * original alpha. FadeIn and FadeOut only set the direction, and Update moves the fade each frame.
 */
using UnityEngine;

public sealed class GUIManager : MonoSingleton<GUIManager>
{
	GameObject darkPlane;
	Material darkPlaneMaterial;
	Color darkPlaneColor;

	float fade;
	bool fadeIn;

	public float kFadeTime = 1f;

	void Awake()
	{
		// The plane is created at z 5 and released in OnDestroy through PropManager.
		darkPlane = MonoSingleton<PropManager>.Instance.CreateProp("DarkPlane", new Vector3(0, 0, 5), Quaternion.identity);
		
		darkPlaneMaterial = darkPlane.GetComponentInChildren<Renderer>().material;
		// The material's own colour is kept as the full-strength target. Every alpha written is
		// that alpha times fade, starting invisible at fade 0.
		darkPlaneColor = darkPlaneMaterial.color;
		fade = 0f;
		darkPlaneMaterial.color = new Color(darkPlaneColor.r, darkPlaneColor.g, darkPlaneColor.b, darkPlaneColor.a * fade);
    }

	void Update()
	{
		if (fadeIn && fade < 1f)
		{
			//if dark plane not currently visible, turn it on before starting the fade
			if (fade <= 0f)
				Helper.SetVisible(darkPlane, true);
			
			// fade moves by 1/kFadeTime per second: with kFadeTime 1 a full fade takes one second,
			// and with 0.5 it takes half a second.
			fade += Time.deltaTime * (1f / kFadeTime);
			if (fade >= 1f) fade = 1f;
			
			darkPlaneMaterial.color = new Color(darkPlaneColor.r,  darkPlaneColor.g, darkPlaneColor.b, darkPlaneColor.a * fade);			
		}
		else if (!fadeIn && fade > 0f)
		{
			// Fading out mirrors fading in. The plane is hidden only once fade reaches 0, so a
			// FadeIn mid-fade resumes from the current value.
			fade -= Time.deltaTime * (1f / kFadeTime);
			
			//if we're done fading out, turn off the dark plane
			if (fade <= 0f)
			{
				fade = 0f;
				Helper.SetVisible(darkPlane, false);
			}

			darkPlaneMaterial.color = new Color(darkPlaneColor.r,  darkPlaneColor.g, darkPlaneColor.b, darkPlaneColor.a * fade);
		}
	}

	void OnDestroy()
	{
		// This avoids calling into a PropManager that no longer exists.
		if (MonoSingleton<PropManager>.DoesInstanceExist())
			MonoSingleton<PropManager>.Instance.DestroyProp(darkPlane);
	}

	//Ready Prompt
	public void ShowReadyPrompt(System.Action onReady)
	{
		// The ReadyPromptPanel check gates both paths. An AI player gets an AINotification that
		// calls onReady after about two seconds; a human gets the ready panel.
		if (MonoSingleton<ReadyPromptPanel>.DoesInstanceExist())
		{
			Player player = MonoSingleton<GamePlayManager>.Instance.GetCurrentPlayer();
			if (player.IsAI)
			{
				MonoSingleton<AINotification>.Instance.Show(player.AvatarID, "$AITurn0", "$AITurn1", onReady);
			}
			else
			{
				MonoSingleton<ReadyPromptPanel>.Instance.Show(onReady);
			}
		}
	}

	public void HideReadyPrompt()
	{
		if (MonoSingleton<ReadyPromptPanel>.DoesInstanceExist())
			MonoSingleton<ReadyPromptPanel>.Instance.Hide();
	}

	//Countdown in HUD
	public void ShowCountDown(System.Action onFinished)
	{
		if (MonoSingleton<CountDown>.DoesInstanceExist())
			MonoSingleton<CountDown>.Instance.Show(onFinished);
	}

	public void HideCountDown()
	{
		if (MonoSingleton<CountDown>.DoesInstanceExist())
			MonoSingleton<CountDown>.Instance.Hide();
	}

	public void ShowTutorial(string instruction, System.Action onReady)
	{
		if (MonoSingleton<MiniGameTutorial>.DoesInstanceExist())
			MonoSingleton<MiniGameTutorial>.Instance.Show(instruction, onReady);
	}

	public void HideTutorial()
	{
		if (MonoSingleton<MiniGameTutorial>.DoesInstanceExist())
			MonoSingleton<MiniGameTutorial>.Instance.Hide();
	}
	//Player Info
	public void ShowPlayerInfo()
	{
		if (MonoSingleton<PlayerInfo>.DoesInstanceExist())
			MonoSingleton<PlayerInfo>.Instance.Show();
	}

	public void HidePlayerInfo()
	{
		if (MonoSingleton<PlayerInfo>.DoesInstanceExist())
			MonoSingleton<PlayerInfo>.Instance.Hide();
	}

	public void ShowMovesLeft(bool showCount)
	{
		if (MonoSingleton<MovesLeft>.DoesInstanceExist())
			MonoSingleton<MovesLeft>.Instance.Show(showCount);
	}

	public void HideMovesLeft()
	{
		if (MonoSingleton<MovesLeft>.DoesInstanceExist())
			MonoSingleton<MovesLeft>.Instance.Hide();
	}

	//Player Health
	//show player Xmark at given health
	public void ShowPlayerHealth(int avatarID, int health, int healthMax)
	{
		if (MonoSingleton<PlayerHealth>.DoesInstanceExist())
			MonoSingleton<PlayerHealth>.Instance.Show(avatarID, health, healthMax);
	}

	//show Xmark difference between Player A and B
	public void ShowPlayerHealth(int avatarIDA, int healthA, int avatarIDB, int healthB, int healthMax)
	{
		if (MonoSingleton<PlayerHealth>.DoesInstanceExist())
			MonoSingleton<PlayerHealth>.Instance.Show(avatarIDA, healthA, avatarIDB, healthB, healthMax);
	}

	public void HidePlayerHealth()
	{
		if (MonoSingleton<PlayerHealth>.DoesInstanceExist())
			MonoSingleton<PlayerHealth>.Instance.Hide();
	}

	//Player Duel
	public void ShowPlayerDuel(int playerA, int playerB, System.Action OnReady)
	{
		if (MonoSingleton<PlayerDuel>.DoesInstanceExist())
			MonoSingleton<PlayerDuel>.Instance.Show(playerA, playerB, OnReady);
	}

	public void HidePlayerDuel()
	{
		if (MonoSingleton<PlayerDuel>.DoesInstanceExist())
			MonoSingleton<PlayerDuel>.Instance.Hide();
	}


	//Timer in HUD
	public void ShowTimer(float time)
	{
		if (MonoSingleton<Timer>.DoesInstanceExist())
		{
			// With no colour given, the timer takes the current player's character colour.
			Color color =
				MonoSingleton<GameSettings>.Instance.Characters[MonoSingleton<GamePlayManager>.Instance.GetCurrentPlayer().AvatarID].color;
			MonoSingleton<Timer>.Instance.Show(time, color);
		}
	}

	public void ShowTimer(float time, Color color)
	{
		if (MonoSingleton<Timer>.DoesInstanceExist())
			MonoSingleton<Timer>.Instance.Show(time, color);
	}

	public void HideTimer()
	{
		if (MonoSingleton<Timer>.DoesInstanceExist())
			MonoSingleton<Timer>.Instance.Hide();
	}	

	public void ShowFingerTap(Vector3 tapPosition, System.Action onTap, bool leftHand)
	{
		MonoSingleton<TutorialHand>.Instance.ShowTap(tapPosition, onTap, leftHand);
	}

	public void ShowFingerTap(Vector3 tapPosition, System.Action onTap)
	{
		// The two-argument overload defaults leftHand to true.
		MonoSingleton<TutorialHand>.Instance.ShowTap(tapPosition, onTap, true);
	}

	public void HideFingerTap()
	{
		MonoSingleton<TutorialHand>.Instance.Hide();
	}

	public void ShowFingerSwipe(Vector3 startPosition, Vector3 endPosition, System.Action onSwipe)
	{
		MonoSingleton<TutorialHand>.Instance.ShowSwipe(startPosition, endPosition, onSwipe);
	}

	public void HideFingerSwipe()
	{
		// Swipe and tap hints share TutorialHand's single Hide.
		MonoSingleton<TutorialHand>.Instance.Hide();
	}

	public void FadeIn()
	{
		// Only the direction changes and Update does the fading, so calling again mid-fade just
		// reverses from the current value.
		fadeIn = true;
	}

	public void FadeOut()
	{
		fadeIn = false;
	}
}
