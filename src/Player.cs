/*
 * Drives one player's token on a spherical planet of cells, showing it as a pirate on land or a
 * ship on water. A small state machine in Update moves the token between cells, turns it for a
 * duel, or scales it down and up. Whenever the token leaves or reaches a cell, cell occupancy is
 * written to the Planet through SetCellWalkable. The class also holds game statistics and a
 * five-slot ring of per-turn event flags for other code to read. Initialize must run before any
 * movement, because it creates both avatars and places the token.
 */
using UnityEngine;
using System;

public sealed class Player : MonoBehaviour
{
	/// <summary>
	/// These are flag values, so one turn can record several events in one slot; DrawCard plus Duel
	/// gives 5.
	/// </summary>
	[Flags]
	public enum Events
	{
		None		= 0,
		DrawCard	= 1 << 0,
		MiniGame	= 1 << 1,
		Duel		= 1 << 2,
	}

	/// <summary>
	/// Update runs only the handler for the current state. MoveTo, DoDuelPose, Shrink and Grow set
	/// the state, and each handler except Idle returns to Idle when it finishes.
	/// </summary>
	private enum State
	{
		Idle,
		Moving,
		Turning,
		Shrinking,
		Growing,
	}

	public Transform myTransform;
	public SphereCollider myCollider;
	public PlayerAnimator myAnimator;

	public int AvatarID { get; private set; }
	public int CellID { get; private set; }

	public int TreasureCollected { get; set; }
	public int CardsDrawn { get; set; }
	public int TeleportsUsed { get; set; }
	public int MiniGamesWon { get; set; }
	public int CannonDuels { get; set; }
	public int CannonDuelsWon { get; set; }
	public int CannonWinStreak { get; set; }
	public int SwordDuels { get; set; }
	public int SwordDuelsWon { get; set; }
	public int SwordWinStreak { get; set; }

	public int DuelsPlayed
	{
		get { return CannonDuels + SwordDuels; }
	}

	public int DuelsWon
	{
		get { return CannonDuelsWon + SwordDuelsWon; }
	}

	public int DuelsWinStreak
	{
		get { return CannonWinStreak + SwordWinStreak; }
	}

	public bool IsAI { get; set; }
	public bool IsMoving { get { return state == State.Moving; } }
	public bool AllowPoke { get; set; }

	public bool HasFacedKing { get; set; }
	public bool HasTouchedLand { get; set; }

	/// <summary>
	/// This is a ring indexed by EventIndex. OnNewTurn advances the index and clears that slot, and
	/// TriggeredEvent sets flags in the current slot.
	/// </summary>
	public Events[] EventHistory { get; set; }
	public int EventIndex { get; set; }

	private GameObject pirateObject;
	private GameObject shipObject;
	private GameObject vfxIdle;
	private GameObject vfxMoving;
	private GameObject vfxTransition;
	private Quaternion startRotation;
	private State state;
	/// <summary>
	/// Shared progress value: it runs 0 to 1 while moving, turning or growing, and 1 down to 0
	/// while shrinking.
	/// </summary>
	private float lerp;
	private float waitTimer;
	private int nextCellID;
	/// <summary>
	/// checkTransition makes the land/water check run once per step, and reachedTreasure ends a
	/// step at its midpoint.
	/// </summary>
	private bool checkTransition;
	private bool reachedTreasure;

	void Awake()
	{
		AvatarID = 0;
		// CellID stays -1 until Initialize places the token.
		CellID = -1;

		TreasureCollected = 0;
		CardsDrawn = 0;
		TeleportsUsed = 0;
		MiniGamesWon = 0;
		CannonDuels = 0;
		CannonDuelsWon = 0;
		CannonWinStreak = 0;
		SwordDuels = 0;
		SwordDuelsWon = 0;
		SwordWinStreak = 0;

		IsAI = false;
		AllowPoke = false;

		HasFacedKing = false;
		HasTouchedLand = false;

		EventHistory = new Events[5];
		EventIndex = 0;

		myTransform = transform;
		// The SphereCollider is added before PlayerAnimator, so that component's Awake, which runs
		// inside AddComponent, finds the collider.
		myCollider = gameObject.AddComponent<SphereCollider>();
		myCollider.center = new Vector3(0.0f, 0.15f, 0.0f);
		myCollider.radius = 0.15f;

		myAnimator = gameObject.AddComponent<PlayerAnimator>();

		state = State.Idle;
	}

	void Update()
	{
		switch(state)
		{
			case State.Idle:		UpdateIdle();		break;
			case State.Moving:		UpdateMoving();		break;
			case State.Turning:		UpdateTurning();	break;
			case State.Shrinking:	UpdateShrinking();	break;
			case State.Growing:		UpdateGrowing();	break;
		}
	}

	/// <summary>
	/// The wake effect is made at most once while idle. MoveTo, SendTo and DoDuelPose destroy it,
	/// so it is recreated at the token's new spot.
	/// </summary>
	void UpdateIdle()
	{
		// Play water effects if over water
		if(!MonoSingleton<Planet>.Instance.IsLand(CellID))
		{
			if(vfxIdle == null)
			{
				vfxIdle = MonoSingleton<VFXManager>.Instance.CreateWorldEffect("Water_Wake_Idle", myTransform.position, myTransform.rotation);
			}
		}
	}

	void UpdateMoving()
	{
		// A step takes one second, because lerp advances by delta time with no speed factor.
		lerp += Time.deltaTime;

		if(lerp >= 1.0f)
		{
			lerp = 1.0f;
		}

		// Check for land/water transition
		if(lerp >= 0.5f)
		{
			// The swap between pirate and ship happens at the midpoint of a step, and only when
			// the step crosses between land and water.
			if(checkTransition == false)
			{
				if((MonoSingleton<Planet>.Instance.IsLand(nextCellID) && MonoSingleton<Planet>.Instance.IsLand(CellID) == false) ||
				   (MonoSingleton<Planet>.Instance.IsLand(nextCellID) == false && MonoSingleton<Planet>.Instance.IsLand(CellID)))
				{
					if(MonoSingleton<Planet>.Instance.IsLand(nextCellID))
					{
						ShowCharacter(true);

						if(AudioController.IsPlaying("fx_token_boatmove_loop"))
						{
							AudioController.Stop("fx_token_boatmove_loop", 0.75f);
						}

						// HasTouchedLand becomes true only when the landing cell's playerID is -1.
						HasTouchedLand = MonoSingleton<Planet>.Instance.GetCell(nextCellID).playerID == -1;
					}
					else
					{
						ShowShip(true);
					}
				}

				checkTransition = true;
			}

			// Check if we reached the treasure
			if(reachedTreasure == false)
			{
				foreach(Treasure treasure in MonoSingleton<GamePlayManager>.Instance.Treasures)
				{
					if(treasure.CellID == nextCellID)
					{
						// Pinning lerp at 0.5 makes the step finish this frame, leaving the token
						// at the midpoint between the two cells.
						lerp = 0.5f;
						reachedTreasure = true;

						myAnimator.SetBool("Treasure", true);
						break;
					}
				}
			}
		}

		// Play water effects if in the middle of water
		if(MonoSingleton<Planet>.Instance.IsLand(CellID) == false)
		{
			if(vfxMoving == null)
			{
				vfxMoving = MonoSingleton<VFXManager>.Instance.CreateWorldEffect("Water_Ship_Wake", myTransform.position, myTransform.rotation);

				AudioController.Play("fx_token_boatmove_loop");
			}
		}

		// Update movement lerping
		Cell currentCell = MonoSingleton<Planet>.Instance.GetCell(CellID);
		Cell nextCell = MonoSingleton<Planet>.Instance.GetCell(nextCellID);

		Vector3 currentVector = currentCell.center;
		Vector3 nextVector = nextCell.center;

		// Slerping the two cell centres and normalizing keeps the token on the unit sphere. The
		// interpolated direction also serves as the up vector for the facing.
		Vector3 finalDirection = Vector3.Slerp(currentVector, nextVector, lerp);

		Quaternion finalRotation = Quaternion.identity;
		finalRotation.SetLookRotation(nextVector - currentVector, finalDirection);

		myTransform.position = finalDirection.normalized;
		// Slerping from the current rotation by a growing lerp eases the turn, and it reaches the
		// target exactly at lerp 1.
		myTransform.rotation = Quaternion.Slerp(myTransform.rotation, finalRotation, lerp);

		if(lerp >= 1.0f || reachedTreasure)
		{
			// The old cell is freed, unless another player still stands on it, and the new one
			// blocked before CellID changes, because both calls need the old id.
			MonoSingleton<Planet>.Instance.SetCellWalkable(CellID, !MonoSingleton<GamePlayManager>.Instance.Players.Exists(p => p != this && p.CellID == CellID));
			MonoSingleton<Planet>.Instance.SetCellWalkable(nextCellID, false);

			CellID = nextCellID;

			lerp = 0.0f;
			checkTransition = false;
			reachedTreasure = false;

			state = State.Idle;

			MonoSingleton<VFXManager>.Instance.DestroyEffect(vfxMoving);
			// The next water step plays the loop again with its wake.
			AudioController.Stop("fx_token_boatmove_loop", 0.75f);
		}
	}

	void UpdateTurning()
	{
		// With turnSpeed 3, the turn completes in about a third of a second. After 7 seconds, the
		// duel pose is dropped and the state returns to Idle.
		float turnSpeed = 3.0f;
		float maxWaitTime = 7.0f;

		lerp += Time.deltaTime * turnSpeed;

		if(lerp >= 1.0f)
		{
			lerp = 1.0f;
		}

		// Same as update moving, except it starts from current rotation and finishes where the player is turning to
		waitTimer += Time.deltaTime;

		if(waitTimer > maxWaitTime)
		{
			state = State.Idle;
			myAnimator.SetBool("Duel", false);
		}

		Cell currentCell = MonoSingleton<Planet>.Instance.GetCell(CellID);
		Cell nextCell = MonoSingleton<Planet>.Instance.GetCell(nextCellID);

		Vector3 currentVector = currentCell.center;
		Vector3 nextVector = nextCell.center;

		Quaternion finalRotation = Quaternion.identity;
		finalRotation.SetLookRotation(nextVector - currentVector, currentVector);

		// On water, the facing is turned a further 30 degrees around the cell centre's direction.
		if(MonoSingleton<Planet>.Instance.IsLand(CellID) == false)
		{
			finalRotation = Quaternion.AngleAxis(30.0f, currentVector) * finalRotation;
		}

		myTransform.rotation = Quaternion.Slerp(startRotation, finalRotation, lerp);
	}

	void UpdateShrinking()
	{
		// At 0.5 per second, shrinking and growing each take two seconds.
		lerp -= Time.deltaTime * 0.5f;

		if(lerp <= 0.0f)
		{
			lerp = 0.0f;
			state = State.Idle;
		}

		// sin(lerp·π/2) eases the scale, so lerp 0.5 gives about 0.71. The spin rate of
		// 3000·(1−lerp) degrees per second is fastest when the token is smallest.
		float scale = Mathf.Sin(lerp * Mathf.PI * 0.5f);

		myTransform.localScale = new Vector3(scale, scale, scale);
		myTransform.Rotate(Vector3.up, 3000.0f * (1.0f - lerp) * Time.deltaTime);
	}

	void UpdateGrowing()
	{
		lerp += Time.deltaTime * 0.5f;

		if(lerp >= 1.0f)
		{
			lerp = 1.0f;
			state = State.Idle;
		}

		float scale = Mathf.Sin(lerp * Mathf.PI * 0.5f);

		myTransform.localScale = new Vector3(scale, scale, scale);
		myTransform.Rotate(Vector3.up, 3000.0f * (1.0f - lerp) * Time.deltaTime);
	}

	/// <summary>
	/// playEffects is true only for a step across the shore. SendTo and Show pass false, so they
	/// play no splash or sound.
	/// </summary>
	void ShowCharacter(bool playEffects)
	{
		Helper.SetVisible(pirateObject, true);
		Helper.SetVisible(shipObject, false);

		myAnimator.EnableCharacter();

		if(playEffects)
		{
			MonoSingleton<VFXManager>.Instance.DestroyEffect(vfxMoving);
			MonoSingleton<VFXManager>.Instance.DestroyEffect(vfxTransition);
			vfxTransition = MonoSingleton<VFXManager>.Instance.CreateWorldEffect("Smoke_Disembark", myTransform.position, myTransform.rotation);

			AudioController.Play("fx_token_transition");
		}
	}

	void ShowShip(bool playEffects)
	{
		Helper.SetVisible(pirateObject, false);
		Helper.SetVisible(shipObject, true);

		myAnimator.EnableShip();

		if(playEffects)
		{
			MonoSingleton<VFXManager>.Instance.DestroyEffect(vfxMoving);
			MonoSingleton<VFXManager>.Instance.DestroyEffect(vfxTransition);
			vfxTransition = MonoSingleton<VFXManager>.Instance.CreateWorldEffect("Water_Splash_Embark", myTransform.position, myTransform.rotation);

			AudioController.Play("fx_token_transition");
		}
	}

	/// <summary>
	/// avatarID indexes GameSettings Characters. Both avatars are parented to the token and their
	/// animators registered before SendTo chooses which one to show.
	/// </summary>
	public void Initialize(int avatarID, int cellID)
	{
		AvatarID = avatarID;

		pirateObject = (GameObject)Instantiate(MonoSingleton<GameSettings>.Instance.Characters[avatarID].landAvatar);
		pirateObject.transform.parent = myTransform;

		myAnimator.RegisterCharacter(pirateObject);

		shipObject = (GameObject)Instantiate(MonoSingleton<GameSettings>.Instance.Characters[avatarID].seaAvatar);
		shipObject.transform.parent = myTransform;

		myAnimator.RegisterShip(shipObject);

		SendTo(cellID, null);
	}

	public void Show(string vfxName)
	{
		// Show as pirate on land and as ship on water
		if(MonoSingleton<Planet>.Instance.IsLand(CellID))
		{
			ShowCharacter(false);
		}
		else
		{
			ShowShip(false);
		}

		// A null or empty vfxName skips the effect.
		if(!String.IsNullOrEmpty(vfxName))
		{
			MonoSingleton<VFXManager>.Instance.DestroyEffect(vfxTransition);
			vfxTransition = MonoSingleton<VFXManager>.Instance.CreateWorldEffect(vfxName, myTransform.position, myTransform.rotation);
		}
	}

	public void Hide(string vfxName)
	{
		Helper.SetVisible(pirateObject, false);
		Helper.SetVisible(shipObject, false);

		if(!String.IsNullOrEmpty(vfxName))
		{
			MonoSingleton<VFXManager>.Instance.DestroyEffect(vfxTransition);
			vfxTransition = MonoSingleton<VFXManager>.Instance.CreateWorldEffect(vfxName, myTransform.position, myTransform.rotation);
		}
	}

	/// <summary>
	/// Only starts the step; UpdateMoving changes CellID and cell walkability when the step ends.
	/// </summary>
	public void MoveTo(int nextCellID)
	{
		state = State.Moving;
		lerp = 0.0f;
		checkTransition = false;
		reachedTreasure = false;

		this.nextCellID = nextCellID;

		MonoSingleton<VFXManager>.Instance.DestroyEffect(vfxIdle);
	}

	public void SendTo(int nextCellID, string vfxName)
	{
		bool treasure = false;

		foreach(Treasure t in MonoSingleton<GamePlayManager>.Instance.Treasures)
		{
			if(t.CellID == nextCellID)
			{
				treasure = true;
				break;
			}
		}

		Cell nextCell = MonoSingleton<Planet>.Instance.GetCell(nextCellID);

		Vector3 position = Vector3.up;

		// The rotation maps up onto the cell centre's direction, so rotation * up lands on the
		// unit sphere above the cell.
		Quaternion rotation = Quaternion.FromToRotation(position, nextCell.center);

		if(treasure)
		{
			// A treasure on the target cell shifts the token 0.15 units along its local −z.
			position += new Vector3(0.0f, 0.0f, -0.15f);
		}

		myTransform.position = rotation * position;
		myTransform.rotation = rotation;

		// Set walkable state
		bool walkable = true;

		// This uses the same rule as the end of a step: the old cell stays blocked while another
		// player is on it.
		foreach(Player player in MonoSingleton<GamePlayManager>.Instance.Players)
		{
			if(player != this && player.CellID == CellID)
			{
				walkable = false;
				break;
			}
		}

		MonoSingleton<Planet>.Instance.SetCellWalkable(CellID, walkable);
		MonoSingleton<VFXManager>.Instance.DestroyEffect(vfxIdle);

		MonoSingleton<Planet>.Instance.SetCellWalkable(nextCellID, false);
		CellID = nextCellID;

		if(MonoSingleton<Planet>.Instance.IsLand(nextCellID))
		{
			ShowCharacter(false);
			HasTouchedLand = MonoSingleton<Planet>.Instance.GetCell(nextCellID).playerID == -1;
		}
		else
		{
			ShowShip(false);
		}

		if(!String.IsNullOrEmpty(vfxName))
		{
			MonoSingleton<VFXManager>.Instance.DestroyEffect(vfxTransition);
			vfxTransition = MonoSingleton<VFXManager>.Instance.CreateWorldEffect(vfxName, myTransform.position, myTransform.rotation);
		}

		if(treasure)
		{
			myAnimator.SetBool("Treasure", true);
		}
	}

	/// <summary>
	/// Here nextCellID is the cell to face, not the cell to move to, because Turning never changes
	/// CellID.
	/// </summary>
	public void DoDuelPose(int cellID)
	{
		state = State.Turning;
		startRotation = myTransform.rotation;
		lerp = 0.0f;
		waitTimer = 0.0f;
		nextCellID = cellID;

		myAnimator.SetBool("Duel", true);

		MonoSingleton<VFXManager>.Instance.DestroyEffect(vfxIdle);
	}

	public void Wave()
	{
		myAnimator.Wave();
	}

	public void Shrink()
	{
		state = State.Shrinking;
		lerp = 1.0f;
	}

	public void Grow()
	{
		state = State.Growing;
		lerp = 0.0f;
	}

	public void OnNewTurn()
	{
		// Example: with five slots and EventIndex 4, the index wraps to 0 and that slot is
		// cleared, dropping the oldest turn.
		EventIndex = (EventIndex + 1) % EventHistory.Length;
		EventHistory[EventIndex] = Events.None;
	}

	public void TriggeredEvent(Events evt)
	{
		EventHistory[EventIndex] |= evt;
	}

	/// <summary>
	/// Index 0 is the current turn and -1 the turn before. With EventIndex 1, index -3 gives -2,
	/// which wraps to slot 3. A positive index reads the current slot, and any index down to -5
	/// stays in range.
	/// </summary>
	public bool HasAnyEvent(int index)
	{
		int i = EventIndex;

		if(index <= 0)
		{
			i += index;

			if(i < 0)
			{
				i += EventHistory.Length;
			}
		}

		return (EventHistory[i] != Events.None);
	}

	/// <summary>
	/// Uses the same slot lookup as HasAnyEvent, then tests only the given flags.
	/// </summary>
	public bool HasEvent(int index, Events evt)
	{
		int i = EventIndex;

		if(index <= 0)
		{
			i += index;

			if(i < 0)
			{
				i += EventHistory.Length;
			}
		}

		return Helper.HasFlag<Events>(EventHistory[i], evt);
	}
}
