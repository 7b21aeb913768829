/*
 * Moves a tentacle between a rest point 1.6 units below where it was placed and that placed
 * position, using a lerp value from 0 to 1. Activate(true) enters the Reach state. Each
 * Reach(amount) call then adds to a target that the lerp eases toward. When the lerp passes
 * kAttackPoint, the hit clip plays; the tentacle then retracts and goes back to Reach with a blend
 * of slow and fast idles. The hit moment comes from an AnimEvent in the children, which spawns a
 * splat and calls the action given to Setup. A Reach call with zero or less retreats early.
 */
using UnityEngine;
using System.Collections.Generic;

public class Tentacle : MonoBehaviour
{
	enum Anims
	{
		IdleSlow,
		IdleFast,
		Hit,
		Retreat,
	}

	enum State
	{
		Inactive,
		Reach,
		Attack,
		Retract,
	}

	// Editor pointers
	public Animation myAnimation;
	public Collider[] myColliders;
	public Transform myTransform;

	// Animations
	List<string> animations;

	// Effects
	GameObject splatEffect;

	// State machine
	State state;
	Vector3 attackPosition;
	Vector3 restPosition;
	float reach;
	float lerp;
	float idleBlendWeight;
	/// <summary>
	/// Once this point is passed, lerp and reach are both set to 1.0.
	/// </summary>
	readonly float kAttackPoint = 0.99f;
	System.Action onHitCallback;

	void Awake()
	{
		myAnimation		= GetComponentInChildren<Animation>();
		myColliders	= GetComponentsInChildren<Collider>();
		myTransform		= transform;

		// Grab all animation clips
		animations = new List<string>();
		// The clip order must match Anims: IdleSlow, IdleFast, Hit, Retreat.
		foreach (AnimationState anim in myAnimation)
		{
			animations.Add(anim.name);
		}

		attackPosition = myTransform.position;
		// The rest point is along the tentacle's own up axis, and the tentacle starts there.
		restPosition = myTransform.position - (myTransform.up * 1.6f);
		myTransform.position = restPosition;

		AnimEvent animEvent = GetComponentInChildren<AnimEvent>();
		if(animEvent != null)
		{
			animEvent.Register(OnHit);
		}

		state = State.Inactive;
	}

	void OnDestroy()
	{
		if (MonoSingleton<VFXManager>.DoesInstanceExist()) MonoSingleton<VFXManager>.Instance.DestroyEffect(splatEffect);
	}

	void Update()
	{
		switch (state)
		{
			case State.Inactive:
				UpdateInactive();
				break;
			case State.Reach:
				UpdateReach();
				break;
			case State.Attack:
				UpdateAttack();
				break;
			case State.Retract:
				UpdateRetract();
				break;
		}
	}

	void UpdateInactive()
	{
		// While inactive, reach counts down by one per second and lerp follows it. A reach of 0.5,
		// for example, returns to rest in half a second.
		if (reach > 0f)
		{
			reach -= Time.deltaTime;

			if (reach <= 0f)
			{
				reach = 0f;
			}
		}
		lerp = reach;

		myTransform.position = Vector3.Lerp(restPosition, attackPosition, lerp);
	}

	void UpdateReach()
	{
		// Each frame lerp closes deltaTime of the gap to reach. For example, lerp 0.5, reach 1.5
		// and deltaTime 0.02 give 0.52. Reach must build past 0.99 or the attack never starts.
		lerp = Mathf.Lerp(lerp, reach, Time.deltaTime);

		if (lerp >= kAttackPoint)
		{
			lerp = kAttackPoint + 0.01f;
			reach = kAttackPoint + 0.01f;
			state = State.Attack;
			myAnimation.CrossFade(animations[(int)Anims.Hit]);
		}
		// After the snap to 1.0 above, this leaves lerp at 1.0.
		lerp = Mathf.Lerp(lerp, reach, Time.deltaTime);

		myTransform.position = Vector3.Lerp(restPosition, attackPosition, lerp);
	}

	void UpdateAttack()
	{
		float attackAnimLength = myAnimation[animations[(int)Anims.Hit]].length;
		if (myAnimation[animations[(int)Anims.Hit]].time > attackAnimLength - 0.2f)
		{
			state = State.Retract;
			myAnimation.CrossFade(animations[(int)Anims.Retreat]);
		}
	}

	void UpdateRetract()
	{
		// Retracting runs at one unit per second, so from 1.0 it takes about a second. Reach is
		// then zero, so new Reach calls are needed for the next attack.
		lerp -= Time.deltaTime;
		if(lerp <= 0f)
		{
			lerp = 0f;
			reach = 0f;
			state = State.Reach;

			// Blending animation between slow and fast idles
			float t = Mathf.Clamp01(idleBlendWeight);
			myAnimation.Stop();
			myAnimation.Blend(animations[(int)Anims.IdleSlow], t);
			myAnimation.Blend(animations[(int)Anims.IdleFast], 1f - t);
		}

		myTransform.position = Vector3.Lerp(restPosition, attackPosition, lerp);
	}

	void OnHit()
	{
		MonoSingleton<VFXManager>.Instance.DestroyEffect(splatEffect);
		// This needs at least two colliders among the children.
		splatEffect = MonoSingleton<VFXManager>.Instance.CreateUIEffect("Water_Hit_Splat", myColliders[1].bounds.center, myTransform.rotation);

		if(onHitCallback != null)
		{
			onHitCallback();
		}
	}

	// External

	public void Setup(System.Action onHit, float idleBlendWeight)
	{
		this.idleBlendWeight = idleBlendWeight;
		this.onHitCallback = onHit;
	}

	public void Activate(bool on)
	{
		if (on)
		{
			state = State.Reach;

			// Blending animation between slow and fast idles
			float t = Mathf.Clamp01(idleBlendWeight);
			myAnimation.Stop();
			myAnimation.Blend(animations[(int)Anims.IdleSlow], t);
			myAnimation.Blend(animations[(int)Anims.IdleFast], 1f - t);
		}
		else
		{
			state = State.Inactive;
			myAnimation.CrossFade(animations[(int)Anims.Retreat]);
		}
	}

	public void Reach(float amount)
	{
		if (state == State.Reach)
		{
			if (amount > 0f)
			{
				// Amounts add up across calls, so several small calls can push reach past the
				// attack point.
				reach += amount;
			}
			else
			{
				state = State.Retract;
				myAnimation.CrossFade(animations[(int)Anims.Retreat]);
			}
		}
	}

	public bool IsReady()
	{
		return state == State.Reach;
	}

	public bool IsAboutToAttack()
	{
		// Reports the tentacle as close once it is more than 80% of the way out.
		return state == State.Reach && lerp > 0.8f;
	}
}
