/*
 * A modal yes/no dialog. Show fills both labels from the string table, sizes the box, stores three
 * callbacks and activates the object. Releasing either button clears the callbacks, hides the
 * dialog, then runs the close callback followed by the chosen action.
 */
using UnityEngine;
using System;

public class Confirmation : MonoBehaviour
{
	public UILabel DialogTextLabel;
	public UILabel ConfirmationTextLabel;
	public UIButton ConfirmationButton;
	public UIButton CancelButton;
	public UISlicedSprite ConfirmationBox;

	Action callConfirm = null;
	Action callCancel = null;
	Action callOnDialogClosed = null;

	/// <summary>
	/// Both buttons react through onPress, so each handler gets a state flag and must filter for
	/// the release.
	/// </summary>
	void Start()
	{
		UIEventListener.Get(ConfirmationButton.gameObject).onPress += OnConfirm;
		UIEventListener.Get(CancelButton.gameObject).onPress += OnCancel;
	}

	public void Show(string dialogMessage, string confirmLabel, Action onConfirm, Action onCancel, Action onDialogClosed)
	{
		NGUITools.SetActive(gameObject, true);

		DialogTextLabel.text = MonoSingleton<StringTableManager>.Instance.GetText(dialogMessage);
		ConfirmationTextLabel.text = MonoSingleton<StringTableManager>.Instance.GetText(confirmLabel);

		// A message containing a line break gets the taller of the two fixed box sizes.
		if (DialogTextLabel.text.Contains("\n"))
		{
			ConfirmationBox.cachedTransform.localScale = new Vector3(370.12f, 203.3261f, 0.0f);
		}
		else
		{
			ConfirmationBox.cachedTransform.localScale = new Vector3(330.0f, 165.0f, 0.0f);
		}

		// Asking each anchor to run Update now lets it reposition against the resized box without
		// waiting for its own update.
		UIAnchor[] anchors = GetComponentsInChildren<UIAnchor>();
		foreach (UIAnchor anchor in anchors)
		{
			anchor.SendMessage("Update", SendMessageOptions.DontRequireReceiver);
		}

		callConfirm = onConfirm;
		callCancel = onCancel;
		callOnDialogClosed = onDialogClosed;
	}

	void OnConfirm(GameObject go, bool state)
	{
		// Only a release (state false) acts. Clearing the fields means a further release before
		// the next Show fires nothing.
		if (state == false)
		{
			// Closes before the callbacks run, so the callback may show the next dialog.
			Action call = callConfirm, closed = callOnDialogClosed;
			callConfirm = null;
			callCancel = null;
			callOnDialogClosed = null;

			NGUITools.SetActive(gameObject, false);

			// The close callback runs before the action, so DialogManager's IsDialogVisible is
			// already false when the action runs, and it ends up true if the action opens a new
			// dialog.
			if (closed != null)
			{
				closed();
			}

			if (call != null)
			{
				call();
			}
		}
	}

	void OnCancel(GameObject go, bool state)
	{
		if (state == false)
		{
			// Closes before the callbacks run, so the callback may show the next dialog.
			Action call = callCancel, closed = callOnDialogClosed;
			callConfirm = null;
			callCancel = null;
			callOnDialogClosed = null;

			NGUITools.SetActive(gameObject, false);

			if (closed != null)
			{
				closed();
			}

			if (call != null)
			{
				call();
			}
		}
	}
}
