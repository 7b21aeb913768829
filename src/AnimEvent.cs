/*
 * Holds one Action that Invoke calls when set; a later Register replaces it.
 */
using UnityEngine;
using System;

public class AnimEvent : MonoBehaviour
{
	private Action action;

	public void Register(Action action)
	{
		this.action = action;
	}

	public void Invoke()
	{
		if (action != null)
		{
			action();
		}
	}
}
