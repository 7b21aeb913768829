/*
 * Plays a try-again sequence. Show activates the screen, restarts every tween under it and its
 * panel animation, and keeps the back and front panels hidden. ShowPanel reveals those panels and
 * flags the next Update to hide the health bar, timer and pause button. When the panel animation
 * stops playing, Update calls Hide, which runs the completion callback and deactivates the screen.
 */
using System;
using UnityEngine;
public class TryAgainScreen : MonoSingleton<TryAgainScreen>
{
	public GameObject backPanel;
	
	public GameObject frontPanel;
	
	public Animation PanelAnimation;
	
	public UILabel tryAgainLabel0;
	
	public UILabel tryAgainLabel1;
	
	public UILabel bbBeatyouLabel;
	
	private Action callComplete;
	
	private bool doHideGUI;
	private void Start()
	{
		this.tryAgainLabel0.text = MonoSingleton<StringTableManager>.Instance.GetText("$TryAgain0");
		this.tryAgainLabel1.text = MonoSingleton<StringTableManager>.Instance.GetText("$TryAgain1");
		this.bbBeatyouLabel.text = MonoSingleton<StringTableManager>.Instance.GetText("$BBBeatYou");
	}
	private void Awake()
	{
		MonoSingleton<TryAgainScreen>.DoesInstanceExist();
		NGUITools.SetActive(base.gameObject, false);
	}
	private void Update()
	{
		if (this.PanelAnimation != null && !this.PanelAnimation.isPlaying)
		{
			this.Hide();
		}
		// The flag is cleared after one call, so the other GUI is hidden once per ShowPanel.
		if (this.doHideGUI)
		{
			this.HideGUI();
			this.doHideGUI = false;
		}
	}
	private void PlayStartAnimation()
	{
        // Passing true includes inactive children, so tweens under the hidden panels restart too.
        foreach (Transform child in base.gameObject.GetComponentsInChildren<Transform>(true))
        {
            UITweener tweener = child.GetComponent<UITweener>();
            if (tweener != null)
            {
                tweener.Reset();
                tweener.Play(true);
            }

        }
		this.PanelAnimation.Rewind();
		this.PanelAnimation.Play();
	}
	public void Show(Action onComplete)
	{
		this.doHideGUI = false;
		// Active first, as an inactive object plays no animation.
		NGUITools.SetActive(base.gameObject, true);
		this.PlayStartAnimation();
		this.callComplete = onComplete;
		NGUITools.SetActive(this.backPanel, false);
		NGUITools.SetActive(this.frontPanel, false);
	}
	private void HideGUI()
	{
		MonoSingleton<BillHealth>.Instance.Hide();
		MonoSingleton<GUIManager>.Instance.HideTimer();
		MonoSingleton<PauseButton>.Instance.Hide();
	}
	private void ShowPanel()
	{
		this.doHideGUI = true;
		NGUITools.SetActive(this.backPanel, true);
		NGUITools.SetActive(this.frontPanel, true);
	}
	private void EOA()
	{
	}
	public void Hide()
	{
		if (this.callComplete != null)
		{
			this.callComplete();
		}
		NGUITools.SetActive(base.gameObject, false);
	}
}
