/*
 * Builds and refreshes one info panel per player slot, showing which player is active, how many
 * treasure chests each holds and who leads. The panels are created on the first Update that runs
 * during non-loading gameplay, because each one picks its prefab from that player's AvatarID. Show
 * restyles all panels and may run before they exist; in that case the visible flag makes Update
 * repeat it once they are built. Pressing a panel while the camera is free pans the camera to that
 * player.
 */
using UnityEngine;
using System.Collections.Generic;
public sealed class PlayerInfo : MonoSingleton<PlayerInfo>
{
	/// <summary>
	/// Per-player references found in the instantiated prefab, plus the last treasure count shown,
	/// which Show compares with the current count to choose which chest to animate.
	/// </summary>
	private class InfoPanel
	{
		public GameObject gameObject;
		
		public TweenScale playerBustParent;
		
		public UIPanelAlpha panelAlpha;
		
		public int PreviousTreasureCount;
		
		public UISprite leadingStar;
		
		public UITreasureChest[] chestSprites = new UITreasureChest[4];
	}
	
	public GameObject[] infoPanelPrefabs;
	
	private List<PlayerInfo.InfoPanel> infoPanels;
	
	private bool visible;
	
	private bool initialized;
	
	/// <summary>
	/// When set, every panel gets the active styling, not just the current player's.
	/// </summary>
	private bool highlightAllPlayers;
	
	private readonly Vector3 kScaleInactive = new Vector3(0.9f, 0.9f, 0.9f);
	
	private readonly float kAlphaActive = 1f;
	
	private readonly float kAlphaInactive = 0.5f;
	private void Awake()
	{
		// Capacity, not Count, sets how many panels Update builds, so kMaxPlayers panels are made.
		this.infoPanels = new List<PlayerInfo.InfoPanel>(GamePlayManager.kMaxPlayers);
	}
	private void Start()
	{
		MonoSingleton<PlayerInfo>.DoesInstanceExist();
		this.Show();
	}
	private void Update()
	{
		if (MonoSingletonAuto<GameStateManager>.Instance.CurrentState != GameStateManager.State.GamePlay || MonoSingletonAuto<GameStateManager>.Instance.Loading)
		{
			return;
		}
		if (!this.initialized)
		{
			for (int i = 0; i < this.infoPanels.Capacity; i++)
			{
				this.infoPanels.Add(new PlayerInfo.InfoPanel());
				this.infoPanels[i].gameObject = NGUITools.AddChild(base.gameObject, this.infoPanelPrefabs[MonoSingleton<GamePlayManager>.Instance.Players[i].AvatarID]);
				// Panels stack downward 130 units apart: y is 195 for slot 0, 65 for slot 1 and
				// -65 for slot 2.
				this.infoPanels[i].gameObject.transform.localPosition = new Vector3(-80f, 195f - 130f * (float)i, -1f);
				this.infoPanels[i].gameObject.transform.localScale = this.kScaleInactive;
				this.infoPanels[i].panelAlpha = this.infoPanels[i].gameObject.GetComponentInChildren<UIPanelAlpha>();
				this.infoPanels[i].playerBustParent = this.infoPanels[i].gameObject.GetComponentInChildren<TweenScale>();
				this.infoPanels[i].panelAlpha.alpha = this.kAlphaInactive;
				this.infoPanels[i].panelAlpha.disableCollidersOnFade = false;
				this.infoPanels[i].PreviousTreasureCount = 0;
				// The leading star sits under the bust's TweenScale object and starts hidden.
				this.infoPanels[i].leadingStar = this.infoPanels[i].playerBustParent.transform.FindChild("WinningStar").gameObject.GetComponent<UISprite>();
				this.infoPanels[i].leadingStar.enabled = false;
				for (int j = 0; j < 4; j++)
				{
					Transform chestTransform = this.infoPanels[i].gameObject.transform.FindChild("Chest " + (j + 1).ToString());
					this.infoPanels[i].chestSprites[j] = chestTransform.GetComponent<UITreasureChest>();
					this.infoPanels[i].chestSprites[j].visible = false;
				}
				// Pressing a panel passes that panel's root object to LocatePlayer, which matches
				// it against infoPanels to find the player index.
				UIEventListener.Get(this.infoPanels[i].gameObject).onPress += new UIEventListener.BoolDelegate(this.LocatePlayer);
			}
			this.initialized = true;
			if (this.visible)
			{
				this.Show();
			}
		}
	}
	public void Show()
	{
		this.visible = true;
		NGUITools.SetActive(base.gameObject, true);
		if (this.initialized)
		{
			for (int i = 0; i < this.infoPanels.Count; i++)
			{
				// Active panels enable the bust's TweenScale and move forward to z -10 at full
				// alpha. Inactive ones stop the tween, go back to the 0.9 scale and sit at z 0 at
				// half alpha.
				if (i == MonoSingleton<GamePlayManager>.Instance.CurrentPlayerID || this.highlightAllPlayers)
				{
					this.infoPanels[i].playerBustParent.enabled = true;
					Vector3 localPosition = this.infoPanels[i].playerBustParent.transform.localPosition;
					localPosition.z = -10f;
					this.infoPanels[i].playerBustParent.transform.localPosition = localPosition;
					this.infoPanels[i].panelAlpha.alpha = this.kAlphaActive;
				}
				else
				{
					this.infoPanels[i].playerBustParent.enabled = false;
					this.infoPanels[i].gameObject.transform.localScale = this.kScaleInactive;
					Vector3 localPosition = this.infoPanels[i].playerBustParent.transform.localPosition;
					localPosition.z = 0f;
					this.infoPanels[i].playerBustParent.transform.localPosition = localPosition;
					this.infoPanels[i].panelAlpha.alpha = this.kAlphaInactive;
				}
				this.infoPanels[i].leadingStar.enabled = false;
				int treasureCollected = MonoSingleton<GamePlayManager>.Instance.Players[i].TreasureCollected;
				// Only the chest for the changed count animates. Going from 1 to 2 plays the show
				// animation on chest index 1; going from 2 to 1 plays the hide effect on chest
				// index 1. The loop below then sets every chest's visible flag from the current
				// count.
				if (this.infoPanels[i].PreviousTreasureCount < treasureCollected)
				{
					this.infoPanels[i].PreviousTreasureCount = treasureCollected;
					this.infoPanels[i].chestSprites[treasureCollected - 1].ShowTreasure();
				}
				else if (this.infoPanels[i].PreviousTreasureCount > treasureCollected)
				{
					this.infoPanels[i].PreviousTreasureCount = treasureCollected;
					this.infoPanels[i].chestSprites[treasureCollected].HideTreasure();
				}
				for (int j = 0; j < 4; j++)
				{
					this.infoPanels[i].chestSprites[j].visible = (j < treasureCollected);
				}
			}
			if (MonoSingleton<GamePlayManager>.DoesInstanceExist())
			{
				// A result of -1 means there is no leader, so no star is shown; any other ID
				// indexes infoPanels directly.
				int winningPlayerID = MonoSingleton<GamePlayManager>.Instance.GetWinningPlayerID();
				if (winningPlayerID != -1)
				{
					this.infoPanels[winningPlayerID].leadingStar.enabled = true;
				}
			}
		}
	}
	public void Hide()
	{
		this.visible = false;
		NGUITools.SetActive(base.gameObject, false);
	}
	public void HighlightAllPlayers(bool highlight)
	{
		this.highlightAllPlayers = highlight;
		this.Show();
	}
	private void LocatePlayer(GameObject go, bool pressed)
	{
		// Acts on press-down only, and only while the camera is in free mode; the pan and button
		// sounds play even when no panel matches.
		if (pressed && MonoSingleton<CameraController>.Instance.FreeCamera)
		{
			for (int i = 0; i < this.infoPanels.Count; i++)
			{
				if (this.infoPanels[i].gameObject == go)
				{
					Player player = MonoSingleton<GamePlayManager>.Instance.Players[i];
					MonoSingleton<CameraController>.Instance.SetTarget(player.myTransform.position, true);
					AudioController.Play(MonoSingleton<GameSettings>.Instance.Characters[player.AvatarID].voYes, 1f, 0.5f);
					break;
				}
			}
			AudioController.Play("fx_camera_pan_1.2sec");
			AudioController.Play("fx_button_general");
		}
	}
}
