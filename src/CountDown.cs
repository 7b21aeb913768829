/*
 * Runs a 3-2-1 countdown with a ding for each number and a go sound at the end, then invokes a
 * one-shot callback. Show resets the timer and the flags. Update advances only while the countdown
 * is visible, in gameplay and not loading, so the count freezes otherwise. The countDown list
 * needs at least three entries, which are shown from index 2 down to 0.
 */
using UnityEngine;
using System.Collections.Generic;
public class CountDown : MonoSingleton<CountDown>
{
	public List<TweenScale> countDown;

	private float countDownTimer = 3.0f;
    private bool sfx3Played = false;
    private bool sfx2Played = false;
    private bool sfx1Played = false;

	private bool visible;
	private System.Action onFinished;

	void Awake()
	{
		DoesInstanceExist();
        Hide();
	}

	void Update()
	{
		if (MonoSingletonAuto<GameStateManager>.Instance.CurrentState != GameStateManager.State.GamePlay) return;
		if (MonoSingletonAuto<GameStateManager>.Instance.Loading) return;

        if (visible)
        {
            countDownTimer -= Time.deltaTime;
            // The first frame after Show already drops below 3.0, so the "3" appears at once. The
            // else-if chain handles at most one stage per frame, so a long frame that crosses two
            // thresholds shows the later stage on the next frame.
            if (countDownTimer <= 3.0f && !sfx3Played)
            {
                NGUITools.SetActive(countDown[2].gameObject, true);
                AudioController.Play("fx_countdown_ding");
                sfx3Played = true;
            }
            else if (countDownTimer <= 2.0f && !sfx2Played)
            {
                NGUITools.SetActive(countDown[2].gameObject, false);
                NGUITools.SetActive(countDown[1].gameObject, true);
                AudioController.Play("fx_countdown_ding");
                sfx2Played = true;
            }
            else if (countDownTimer <= 1.0f && !sfx1Played)
            {
                NGUITools.SetActive(countDown[1].gameObject, false);
                NGUITools.SetActive(countDown[0].gameObject, true);
                AudioController.Play("fx_countdown_ding");
                sfx1Played = true;
            }
            else if (countDownTimer <= 0.0f)
            {
                NGUITools.SetActive(countDown[0].gameObject, false);
                AudioController.Play("fx_countdown_go");
                // Turning visible off ends the sequence; the next Show restarts it from 3.0.
                visible = false;
                if (onFinished != null)
                {
                    onFinished();
                    onFinished = null;
                }
            }
        }
	}

    public void Show(System.Action onFinished)
	{
		countDownTimer = 3.0f;
        sfx3Played = false;
        sfx2Played = false;
        sfx1Played = false;

		visible = true;

		this.onFinished = onFinished;
	}

	public void Hide()
	{
		visible = false;

		foreach (TweenScale tween in countDown)
		{
			tween.Reset();
			NGUITools.SetActive(tween.gameObject, false);
		}
	}
}
