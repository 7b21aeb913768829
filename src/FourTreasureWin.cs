/*
 * Plays the panel that celebrates finding all four treasures, optionally opening with the
 * beat-the-monster banner. Show records the callback and the player's king history, resets which
 * elements are visible, and restarts every child tween and the panel Animation. The private step
 * methods swap element groups, open chests, play voice lines or request closing through flags.
 * Update acts on those flags and closes once the animation stops or doClose is set, invoking the
 * callback before Hide.
 */
using UnityEngine;
using System.Collections.Generic;
using System;

public class FourTreasureWin : MonoSingleton<FourTreasureWin>
{
	public UILabel YouWonFourTreasuresLabel0;
	public UILabel YouWonFourTreasuresLabel1;
	public UILabel youBeatTheMonsterLabel;
	public UILabel theSunkenCityLabel0;
	public UILabel theSunkenCityLabel1;

	public GameObject WonTreasurePanel;
	public Animation PanelAnimation;

	public List<GameObject> sequence1Elements;
	public List<GameObject> sequence2Elements;

	public List<UISprite> treasureChests;
	public List<GameObject> treasureChestsParents;
	public List<GameObject> mapPieces;

	public ParticleSystem pirateSmoke;
	public GameObject pirateSmokeParent;

    static string treasureOpen = "Treasure_Chest_Open" ;

	System.Action callConfirm;

	bool PlayingForTreasure,
	     doClose,
	     HasFacedKing,
	     doHideGUI,
	     FirstTimePlayingKing = true;
	

	void Awake()
	{
		DoesInstanceExist();
        NGUITools.SetActive(gameObject, false);
	}

	void Start()
	{
		YouWonFourTreasuresLabel0.text = MonoSingleton<StringTableManager>.Instance.GetText("$FoundAllTreasure0");
		YouWonFourTreasuresLabel1.text = MonoSingleton<StringTableManager>.Instance.GetText("$FoundAllTreasure1");
		youBeatTheMonsterLabel.text	   = MonoSingleton<StringTableManager>.Instance.GetText("$BeatTheMonster");
		theSunkenCityLabel0.text = MonoSingleton<StringTableManager>.Instance.GetText("$theSunkenCity0");
		theSunkenCityLabel1.text = MonoSingleton<StringTableManager>.Instance.GetText("$theSunkenCity1");
	}

	void Update()
	{
		// This parses as (animation present and stopped) or doClose, so with a null PanelAnimation
		// the panel still closes through doClose.
		if (PanelAnimation != null && !PanelAnimation.isPlaying || doClose)
			Close();

		if (doHideGUI)
		{
			HideGUI();
			doHideGUI = false;
		}
	}

	public void Show(System.Action onConfirm)
	{
		Show (false, onConfirm);
	}
	
	public void Show(bool ShowBeatMonsterScreen, System.Action onConfirm)
	{
		callConfirm = onConfirm;
		doClose = false;
		HasFacedKing = MonoSingleton<GamePlayManager>.Instance.Players [MonoSingleton<GamePlayManager>.Instance.CurrentPlayerID].HasFacedKing;
		// A stored pirateKingAttempt of 0 marks this as the first time against the king.
		FirstTimePlayingKing = Singleton<GameContext>.Instance.Get("pirateKingAttempt", 0) == 0 ? true : false;

		youBeatTheMonsterLabel.effectColor = MonoSingleton<GameSettings>.Instance.Characters[MonoSingleton<GamePlayManager>.Instance.GetCurrentPlayer().AvatarID].color;

		ResetPanel();
		PlayStartAnimation();
		
		if (!ShowBeatMonsterScreen)
		{
			youBeatTheMonsterLabel.gameObject.SetActive (false);
			// PlayStartAnimation has just rewound the clip, so this starts it 3 seconds in once
			// the banner is hidden.
			PanelAnimation["FourTreasureWinPirateKing"].time = 3;
		}
	}

	/// <summary>
	/// Returns the panel to its opening state: second-sequence elements, the treasure panel and all
	/// map pieces are hidden, while first-sequence elements, the root and the banner are shown.
	/// </summary>
	void ResetPanel()
	{
		foreach (GameObject seq in sequence2Elements)
		{
			NGUITools.SetActive(seq, false);
		}

		foreach(GameObject seq in sequence1Elements)
		{
			NGUITools.SetActive(seq, true);
		}
		NGUITools.SetActive(gameObject, true);
		youBeatTheMonsterLabel.gameObject.SetActive (true);
		NGUITools.SetActive (WonTreasurePanel, false);

		foreach(GameObject seq in mapPieces)
		{
			NGUITools.SetActive(seq, false);
		}
	}

	void PlayStartAnimation()
	{
		// The true argument includes inactive children, so tweens on currently hidden elements are
		// reset as well.
		Transform[] children = gameObject.GetComponentsInChildren<Transform>(true);
		foreach (Transform child in children)
		{
			UITweener tween = child.GetComponent<UITweener>();
			if (tween != null)
			{
				tween.Reset();
				tween.Play(true);
				tween.enabled = true;
			}
		}

		PanelAnimation.Rewind();
		PanelAnimation.Play();
	}

	void ShowTreasurePanel()
	{
		doHideGUI = true;
		NGUITools.SetActive (WonTreasurePanel, true);
	}

	void ShowSunkenCity()
	{
		foreach(GameObject seq in sequence1Elements)
		{
			NGUITools.SetActive(seq, false);
		}

		foreach (GameObject seq in sequence2Elements)
		{
			NGUITools.SetActive(seq, true);
		}
	}

	void PlayKingVO_First()
	{
		// A first attempt with no king encounter plays the first line, and any player who has
		// faced the king gets the repeat line. Otherwise nothing plays, leaving that case to
		// PlayKingVO_NotFirst.
		if (FirstTimePlayingKing && !HasFacedKing) { AudioController.Play("vo_bb_4chests_first"); }
		else if (HasFacedKing)					   { AudioController.Play ("vo_bb_4chests_repeat"); }
	}

	void PlayKingVO_NotFirst()
	{
		if (!FirstTimePlayingKing && !HasFacedKing) { AudioController.Play("vo_bb_4chests_others"); }
	}

	void ReWonTreasures()
	{
		// Closes early only for a player who has already faced the king.
		if (HasFacedKing) doClose=true;
	}

	void EarlyEnd()
	{
		// Closes early on any attempt after the first, that is, when pirateKingAttempt was
		// nonzero.
		if (!FirstTimePlayingKing) doClose=true;
	}

	void HideGUI()
	{
		MonoSingleton<GUIManager>.Instance.HidePlayerHealth();
		MonoSingleton<GUIManager>.Instance.HideTimer();
		MonoSingleton<PauseButton>.Instance.Hide();
		MonoSingleton<MovesLeft>.Instance.Hide();
		MonoSingleton<PlayerInfo>.Instance.Hide();
	}

	void ShowMap(int index)
	{
		// The smoke goes to the chest's local x and y, with z pulled to -500. The index must be
		// valid in treasureChests, treasureChestsParents and mapPieces alike.
		Vector3 pos = new Vector3(treasureChestsParents[index].transform.localPosition.x,treasureChestsParents[index].transform.localPosition.y,-500);

		pirateSmokeParent.transform.localPosition=pos;
		pirateSmokeParent.transform.localScale = new Vector3(0.4f,0.4f,0.4f);
		pirateSmoke.Simulate(0);
		pirateSmoke.Play();

		treasureChests[index].spriteName = treasureOpen;
		NGUITools.SetActive(mapPieces[index], true);
	}

	public void Hide()
	{
		// Clearing the callback means a Hide from outside discards it instead of invoking it.
		callConfirm = null;
		NGUITools.SetActive(gameObject, false);
	}

	void Close()
	{
		if (callConfirm != null)
			callConfirm();

		Hide();
	}
	
	void EOA() { doClose=true; }
}
