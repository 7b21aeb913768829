/*
 * Draws a row of heart sprites. Show marks the first `health` hearts as filled and the rest as
 * empty, so health 2 on four hearts gives filled, filled, empty, empty. Update only checks the
 * game state and changes nothing.
 */
using UnityEngine;
using System.Collections.Generic;

public sealed class BillHealth : MonoSingleton<BillHealth>
{
	public List<UISprite> healthMeterHearts;
	
	public string heartEmpty;
	public string heartFill;

	private bool visible;

	void Awake()
	{
		DoesInstanceExist();
		Hide();
	}

	void Update()
	{
		if (MonoSingletonAuto<GameStateManager>.Instance.CurrentState != GameStateManager.State.GamePlay) return;
		if (MonoSingletonAuto<GameStateManager>.Instance.Loading) return;
	}

	public void Show(int health)
	{
		visible = true;
		NGUITools.SetActive(gameObject, true);

		for (int i = 0; i < healthMeterHearts.Count; i++)
		{
			healthMeterHearts[i].enabled = true;
			healthMeterHearts[i].spriteName = i < health ? heartFill : heartEmpty;
		}
	}

	public void Hide()
	{
		visible = false;
		NGUITools.SetActive(gameObject, false);
	}
}
