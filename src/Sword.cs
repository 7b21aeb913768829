/*
 * Drives a sword model through idle, attack, hit and clash animations, choosing clips by each
 * State value's position in the Animation component's clip list. Attack, hit or clash can only
 * start while the sword is idle. Update then follows the clip time to switch the trail on and off
 * and to shake the HUD camera. It also spawns a spark effect and, for an attack only, fires the
 * onHit callback once. The sword returns to idle 0.2 seconds before the clip ends.
 */
using UnityEngine;
using System.Collections.Generic;

public class Sword : MonoBehaviour
{
	enum State
	{
		Idle,
		Attack,
		Hit,
		Clash,
	}

	// Editor pointers
	public Animation myAnimation;
	public Transform myTransform;
	public Transform myModelTransform;
	public TrailRenderer myTrailRenderer;

	// VFX
	GameObject vfxObject;

	// Animations
	List<string> animations;

	// State machine
	State state;
	bool playVFX;
	System.Action onHit;

	void Awake()
	{
		// Grab all animation clips
		animations = new List<string>();
		// The clip order must match the State enum, because ChangeState and Update index this list
		// by state number: 0 idle, 1 attack, 2 hit, 3 clash.
		foreach (AnimationState anim in myAnimation)
		{
			animations.Add(anim.name);
		}

		ChangeState(State.Idle);
	}

	void Update()
	{
		switch (state)
		{
			case State.Idle:
				break;
			case State.Attack:
				float attackAnimLength = myAnimation[animations[(int)State.Attack]].length;
				float attackAnimTime = myAnimation[animations[(int)State.Attack]].time;
				// The checks run from the latest time to the earliest, so only one branch applies
				// per frame. At 1.0 seconds, for example, only the spark branch can match, and
				// playVFX stops it from repeating.
				if (attackAnimTime > attackAnimLength - 0.2f)
				{
					ChangeState(State.Idle);
				}
				else if (attackAnimTime > 1.3f)
				{
					myTrailRenderer.enabled = false;
				}
				else if (attackAnimTime > 0.92f && !playVFX)
				{
					playVFX = true;
					MonoSingleton<HUDCamera>.Instance.Shake(0.3f);
					// The previous spark is destroyed first, so each sword holds at most one
					// effect.
					MonoSingleton<VFXManager>.Instance.DestroyEffect(vfxObject);
					vfxObject = MonoSingleton<VFXManager>.Instance.CreateUIEffect("Spark_Sword_Clash", myModelTransform.position, Quaternion.identity);

					// Trigger attack
					if (onHit != null)
					{
						onHit();
						onHit = null;	// Trigger once
					}
				}
				else if (attackAnimTime > 0.5f)
				{
					myTrailRenderer.enabled = true;
				}
				break;
			case State.Hit:
				float hitAnimLength = myAnimation[animations[(int)State.Hit]].length;
				float hitAnimTime = myAnimation[animations[(int)State.Hit]].time;
				if (hitAnimTime > hitAnimLength - 0.2f)
				{
					ChangeState(State.Idle);
				}
				break;
			case State.Clash:
				float clashAnimLength = myAnimation[animations[(int)State.Clash]].length;
				float clashAnimTime = myAnimation[animations[(int)State.Clash]].time;
				if (clashAnimTime > clashAnimLength - 0.2f)
				{
					ChangeState(State.Idle);
				}
				else if (clashAnimTime > 1.3f)
				{
					myTrailRenderer.enabled = false;
				}
				else if (clashAnimTime > 1f && !playVFX)
				{
					playVFX = true;
					MonoSingleton<HUDCamera>.Instance.Shake(0.3f);
					MonoSingleton<VFXManager>.Instance.DestroyEffect(vfxObject);
					vfxObject = MonoSingleton<VFXManager>.Instance.CreateUIEffect("Spark_Sword_Clash", myTransform.position, Quaternion.identity);
				}
				else if (clashAnimTime > 0.5f)
				{
					myTrailRenderer.enabled = true;
				}
				break;
		}
	}

	void OnDestroy()
	{
		if (MonoSingleton<VFXManager>.DoesInstanceExist()) MonoSingleton<VFXManager>.Instance.DestroyEffect(vfxObject);
	}

	void ChangeState(State nextState)
	{
		state = nextState;
		// Clearing playVFX on every state change lets the next swing or clash spark again.
		playVFX = false;
		myAnimation.CrossFade(animations[(int)state]);
	}

	public bool IsReady()
	{
		return state == State.Idle;
	}

	// External callers

	public void Swing(System.Action onHit)
	{
		// A swing made while busy is ignored, and its callback is dropped rather than stored.
		if (state == State.Idle)
		{
			ChangeState(State.Attack);
			this.onHit = onHit;
		}
	}

	public void Hit()
	{
		if (state == State.Idle)
		{
			ChangeState(State.Hit);
		}
	}

	public void Clash()
	{
		if (state == State.Idle)
		{
			ChangeState(State.Clash);
		}
	}
}
