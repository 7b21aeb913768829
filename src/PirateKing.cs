/*
 * Moves the boss along a list of waypoints and reacts to hits. SetPath snaps him to the first
 * point, faces him toward the second and starts on the rest. Update does nothing once
 * atDestination is set, and sets it when the list empties. While running he turns in place until
 * he faces the next point, then slides to it, and each point he reaches starts a duck before the
 * next leg. Hit lowers Health and shows it, then either sends him to the final point after a hit
 * reaction or ends in Lose.
 */
using UnityEngine;
using System.Collections.Generic;

public class PirateKing : MonoBehaviour
{
	public Animator myAnimator;
	public Collider myCollider;
	public Transform myTransform;
	
	private enum State
	{
		Idle = 0,
		Run,
		Duck,
		Hit,
		Lose,
	}
	private State state;
	
	public int Health { get; set; }
	
	private List<Vector3> path;
	private Vector3 lastPosition;
	private float lerp;
	private float distance;
	private float duckTimer;
	
	private float moveSpeed = 2.0f;
	private float turnSpeed = 360.0f;
	private float speedModifier = 1.0f;
	private GameObject vfxObject;
	
	private bool atDestination = true;
	
	void Awake()
	{
		myAnimator = GetComponentInChildren<Animator>();
		myCollider = collider;
		myTransform = transform;
		
		Health = 3;
		
		// The speed modifier comes from the game context with a default of 1. It scales turning,
		// movement and animation speed.
		speedModifier =  Singleton<GameContext>.Instance.Get("pirateKingSpeedModifier", 1.0f);
		state = State.Run;
		myAnimator.SetBool("IsMoving", true);
		myAnimator.SetFloat("Speed", speedModifier * MonoSingleton<GameSettings>.Instance.PirateKingMiniGameSetting.pirateKingSpeedTweak);
	}
	
	void OnDestroy()
	{
		if(MonoSingleton<VFXManager>.DoesInstanceExist() == true)
		{
			MonoSingleton<VFXManager>.Instance.DestroyEffect(vfxObject);
		}
	}
	
	void Update()
	{
		if(atDestination == false)
		{
			if((path == null) || (path.Count <= 0))
			{
				myAnimator.SetBool("IsMoving", false);
				atDestination = true;
			}
			else
			{
				switch(state)
				{
				case State.Run:
					UpdateRun();
					break;
				case State.Duck:
					UpdateDuck();
					break;
				case State.Hit:
					UpdateHit();
					break;
				case State.Lose:
					// do nothing and just sit
					break;
				}
			}
		}
	}
	
	void UpdateRun()
	{
		Vector3 destination = path[0];
		Vector3 direction = destination - myTransform.position;
		direction.y = 0.0f;
		
		// Arrival means being within 0.1 units horizontally, since y is zeroed above.
		if(direction.sqrMagnitude > 0.01f)
		{
			Vector3 normal = direction.normalized;
			
			// He turns in place until within about 8 degrees of the heading (dot 0.99), and only
			// moves after that.
			if(Vector3.Dot(myTransform.forward, normal) < 0.99f)
			{
				Quaternion targetRotation = Quaternion.LookRotation(normal, myTransform.up);
				Vector3 eulers = targetRotation.eulerAngles;
				// Turn direction comes from comparing yaw angles in degrees, and forward snaps to
				// the heading once within about 14 degrees (dot 0.97).
				if(eulers.y > myTransform.rotation.eulerAngles.y)
				{
					myTransform.Rotate(myTransform.up, turnSpeed * speedModifier * Time.deltaTime);
				}
				else
				{
					myTransform.Rotate(myTransform.up, -turnSpeed * speedModifier * Time.deltaTime);
				}
				
				if(Vector3.Dot(myTransform.forward, normal) >= 0.97f)
				{
					myTransform.forward = normal;
				}
			}
			else
			{
				// Lerp counts world units travelled. With moveSpeed 2, modifier 1, tweak 1 and a
				// 4-unit leg, lerp / distance reaches 1 after two seconds.
				lerp += Time.deltaTime * moveSpeed * speedModifier * MonoSingleton<GameSettings>.Instance.PirateKingMiniGameSetting.pirateKingSpeedTweak;
				
				if(lerp >= distance)
				{
					lerp = distance;
				}
				myTransform.position = Vector3.Lerp(lastPosition, path[0], lerp / distance);
			}
		}
		else
		{
			path.RemoveAt(0);
			
			if(path.Count > 0)
			{
				lastPosition = myTransform.position;
				lerp = 0.0f;
				distance = Vector3.Distance(myTransform.position, path[0]);
				
				myAnimator.SetBool("Duck", true);
				duckTimer = MonoSingleton<GameSettings>.Instance.PirateKingMiniGameSetting.pirateKingDuckTime;
				state = State.Duck;
			}
		}
	}
	
	void UpdateDuck()
	{
		duckTimer -= Time.deltaTime;
		
		if(duckTimer <= 0.0f)
		{
			duckTimer = 0.0f;
			
			state = State.Run;
			myAnimator.SetBool("IsMoving", true);
			myAnimator.SetBool("Duck", false);
			
			myAnimator.SetFloat("Speed", speedModifier);
		}
	}
	
	void UpdateHit()
	{
		// Hit stays set until the animator reports the Hit Reaction state, so the reaction has
		// begun before the bool is cleared. Running resumes once the animator has left that state.
		if(myAnimator.GetBool("Hit") == true)
		{
			if(myAnimator.GetCurrentAnimatorStateInfo(0).nameHash == Animator.StringToHash("Base Layer.Hit Reaction"))
			{
				myAnimator.SetBool("Hit", false);
			}
		}
		else
		{
			if(myAnimator.GetCurrentAnimatorStateInfo(0).nameHash != Animator.StringToHash("Base Layer.Hit Reaction"))
			{
				state = State.Run;
				myAnimator.SetBool("IsMoving", true);
				myAnimator.SetBool("Duck", false);
				
				// As after ducking, the animation speed follows the speed modifier.
				myAnimator.SetFloat("Speed", speedModifier);
			}
		}
	}

	/// <summary>
	/// Needs at least two points. The list is stored by reference, not copied, and points are
	/// removed from it as they are reached.
	/// </summary>
	public void SetPath(List<Vector3> path)
	{
		this.path = path;
		myTransform.position = path[0];
		myTransform.forward = path[1] - path[0];
		path.RemoveAt(0);
		lastPosition = myTransform.position;
		lerp = 0.0f;
		distance = Vector3.Distance(myTransform.position, path[0]);
		
		atDestination = false;
	}
	
	public bool AtDestination()
	{
		return atDestination;
	}

	public void Hit(Vector3 position)
	{
		// Health starts at 3 in Awake, so the first two hits give reactions and the third gives
		// Lose.
		Health--;
		MonoSingleton<BillHealth>.Instance.Show(Health);
		
		MonoSingleton<VFXManager>.Instance.DestroyEffect(vfxObject);
		vfxObject = MonoSingleton<VFXManager>.Instance.CreateUIEffect("Hit_Pirate_King", position, Quaternion.identity);
		
		myTransform.forward = -Vector3.forward;
		if(Health > 0)
		{
			// Leaves only the final point. With four points left, three are removed and he heads
			// straight for the last one.
			path.RemoveRange(0, path.Count - 1);
			lastPosition = myTransform.position;
			lerp = 0.0f;
			distance = Vector3.Distance(myTransform.position, path[0]);
			
			myAnimator.SetBool("Hit", true);
			AudioController.Play("fx_boss_hit");
			AudioController.Play("vo_boss_hit");
			
			state = State.Hit;
		}
		else if(Health <= 0)
		{
			myTransform.forward = -Vector3.forward;
			
			myAnimator.SetBool("Lose", true);
			AudioController.Play("fx_boss_hit");
			AudioController.Play("vo_boss_finalgasp");
			
			state = State.Lose;
		}
	}
}
