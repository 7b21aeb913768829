/*
 * A confirmation prompt that shows a localized label and stores a callback. When its button is
 * released it runs the callback, plays a click, clears the callback and hides itself.
 */
using System;
using UnityEngine;
public class ReadyPromptPanel : MonoSingleton<ReadyPromptPanel>
{
	public UIButton ConfirmationButton;
	
	public UILabel ConfirmationLabel;
	
	private Action callConfirm;
	private void Awake()
	{
		MonoSingleton<ReadyPromptPanel>.DoesInstanceExist();
		NGUITools.SetActive(base.gameObject, false);
	}
	private void Start()
	{
		UIEventListener.Get(this.ConfirmationButton.gameObject).onPress += new UIEventListener.BoolDelegate(this.Confirm);
	}
	private void Update()
	{
		if (MonoSingletonAuto<GameStateManager>.Instance.CurrentState != GameStateManager.State.GamePlay || MonoSingletonAuto<GameStateManager>.Instance.Loading)
		{
			return;
		}
	}
	public void Show(Action onConfirm)
	{
		// Uses the "$Ready" string-table key as the label.
		this.Show("$Ready", onConfirm);
	}
	public void Show(string Label, Action onConfirm)
	{
		NGUITools.SetActive(base.gameObject, true);
		this.ConfirmationLabel.text = MonoSingleton<StringTableManager>.Instance.GetText(Label);
		this.callConfirm = onConfirm;
	}
	public void Hide()
	{
		this.callConfirm = null;
		NGUITools.SetActive(base.gameObject, false);
	}
	private void Confirm(GameObject go, bool state)
	{
		// onPress fires with true on press and false on release, so the action runs on release.
		if (!state)
		{
			this.callConfirm();
			AudioController.Play("fx_button_general");
			this.Hide();
		}
	}
}
