/*
 * Shows heart meters for player health, either one meter for a single player (meter 0) or a pair
 * side by side (meters 1 and 2), and Show never leaves both layouts on at once. Awake caches each
 * meter's bust sprite and eight heart sprites by child name, then hides every meter. Show and Hide
 * switch meters on and off and record visibility in a flag.
 */
using UnityEngine;
using System.Collections.Generic;
public sealed class PlayerHealth : MonoSingleton<PlayerHealth>
{
	/// <summary>
	/// Cached sprite references for one meter object, filled once in Awake; heartSprites has a
	/// fixed length of eight, so at most eight hearts can be drawn.
	/// </summary>
	private class HealthMeter
	{
		public UISprite playerBust;
		
		public UISprite[] heartSprites = new UISprite[8];
		
		public int maxHealth;
	}
	/// <summary>
	/// Bust sprite names, indexed by avatar ID in ShowMeter.
	/// </summary>
	public string[] kPlayerBustNames;
	public GameObject[] healthMeterObjects;
	
	public string heartEmpty;
	
	public string heartFill;
	
	private List<PlayerHealth.HealthMeter> healthMeters;
	
	private bool visible;
	private void Awake()
	{
		this.healthMeters = new List<PlayerHealth.HealthMeter>(3);
		for (int i = 0; i < this.healthMeterObjects.Length; i++)
		{
			PlayerHealth.HealthMeter healthMeter = new PlayerHealth.HealthMeter();
			healthMeter.playerBust = this.healthMeterObjects[i].transform.FindChild("PlayerBust").GetComponent<UISprite>();
			for (int j = 0; j < healthMeter.heartSprites.Length; j++)
			{
				// Each meter object needs children named "PlayerBust" and "Heart 1" to "Heart 8"
				// with UISprite components.
				healthMeter.heartSprites[j] = this.healthMeterObjects[i].transform.FindChild("Heart " + (j + 1).ToString()).GetComponent<UISprite>();
			}
			healthMeter.maxHealth = 0;
			this.healthMeters.Add(healthMeter);
		}
		MonoSingleton<PlayerHealth>.DoesInstanceExist();
		this.Hide();
	}
	private void Update()
	{
		if (MonoSingletonAuto<GameStateManager>.Instance.CurrentState != GameStateManager.State.GamePlay || MonoSingletonAuto<GameStateManager>.Instance.Loading)
		{
			return;
		}
		if (this.visible)
		{
		}
	}
	private void ShowMeter(int index, int avatarID, int health, int healthMax)
	{
		NGUITools.SetActive(this.healthMeterObjects[index], true);
		this.healthMeters[index].playerBust.spriteName = this.kPlayerBustNames[avatarID];
		this.healthMeters[index].playerBust.MakePixelPerfect();
		for (int i = 0; i < this.healthMeters[index].heartSprites.Length; i++)
		{
			// Hearts past healthMax are disabled; the rest are filled below health and empty from
			// health up. Example: health 3 and healthMax 5 give three full hearts, two empty
			// hearts and three disabled ones.
			if (i < healthMax)
			{
				this.healthMeters[index].heartSprites[i].enabled = true;
				this.healthMeters[index].heartSprites[i].spriteName = ((i >= health) ? this.heartEmpty : this.heartFill);
			}
			else
			{
				this.healthMeters[index].heartSprites[i].enabled = false;
			}
		}
	}
	private void HideMeter(int index)
	{
		NGUITools.SetActive(this.healthMeterObjects[index], false);
	}
	public void Show(int avatarID, int health, int healthMax)
	{
		this.visible = true;
		this.ShowMeter(0, avatarID, health, healthMax);
		this.HideMeter(1);
		this.HideMeter(2);
	}
	public void Show(int avatarIDA, int healthA, int avatarIDB, int healthB, int healthMax)
	{
		this.visible = true;
		this.HideMeter(0);
		this.ShowMeter(1, avatarIDA, healthA, healthMax);
		this.ShowMeter(2, avatarIDB, healthB, healthMax);
	}
	public void Hide()
	{
		this.visible = false;
		this.HideMeter(0);
		this.HideMeter(1);
		this.HideMeter(2);
	}
}
