/*
 * Keeps one Confirmation, which RegisterDialog moves to z -500 and hides. Confirmation needs
 * RegisterDialog to have run first, and passes OnDialogClosed so that IsDialogVisible stays true
 * until either button closes the dialog.
 */
using UnityEngine;
using System;

public class DialogManager : MonoSingletonAuto<DialogManager>
{
	private Confirmation dialog;
	public bool IsDialogVisible { get; private set; }

	private DialogManager()
	{
		IsDialogVisible = false;
	}

	void OnDialogClosed()
	{
		IsDialogVisible = false;
	}
	
	public void RegisterDialog(GameObject dialogObject)
	{
		dialog = dialogObject.GetComponent<Confirmation>();
		dialog.transform.localPosition = new Vector3(0.0f,0.0f,-500.0f);
		NGUITools.SetActive(dialogObject, false);
	}

	public void DestroyDialog()
	{
		dialog = null;
	}

	public void Confirmation(string dialogMessage, string confirmLabel, Action onConfirm, Action onCancel)
	{
		dialog.Show(dialogMessage, confirmLabel, onConfirm, onCancel, OnDialogClosed);
		IsDialogVisible = true;
	}
}
