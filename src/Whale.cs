/*
 * Runs a whale that waits for its target to sit inside the kill volume and attacks after a
 * reaction delay. It bites if the target is still inside 0.8 seconds into the attack clip. Setup
 * supplies the target, the delay and the bite callback, and moves the whale from Inactive to Idle.
 * A miss goes to Fail, which waits for the animator's idle state and then refills the timer. A hit
 * fires the callback once and stays in Succeed. Retreat disables the kill volume and sets the
 * animator's Lose flag.
 */
using UnityEngine;

public class Whale : MonoBehaviour
{
	public enum State
	{
		Inactive,
		Idle,
		Attacking,
		Bite,
		Succeed,
		Fail,
		Retreat,
	}

	public Collider killVolume;
	public ParticleSystem vfxWaterSprout;

	Animator myAnimator;
	Transform myTransform;
	Transform targetTransform;
	State state;
	float reactionTime;
	float reactionTimer;
	float waterSproutTimer;
	bool sfxRoar;
	System.Action onBite;
	readonly float kRoarThreshold = 0.8f;

	void Awake()
	{
		myAnimator		= GetComponentInChildren<Animator>();
		myTransform		= transform;
		state			= State.Inactive;
	}

	void Update()
	{
		switch (state)
		{
			case State.Idle: UpdateIdle(); break;
			case State.Attacking: UpdateAttacking(); break;
			case State.Bite: UpdateBite(); break;
			case State.Succeed: UpdateSucceed(); break;
			case State.Fail: UpdateFail(); break;
			case State.Retreat: UpdateRetreat(); break;
		}

		// Constraint to the same z-axis as target
		if(targetTransform != null)
		{
			Vector3 newPos = myTransform.position;
			newPos.z = targetTransform.position.z;
			myTransform.position =  newPos;
		}

		// Timer for WaterSprout
		waterSproutTimer -= Time.deltaTime;
		// The sprout switches every 3 seconds. The timer starts at zero, so the sprout starts on
		// the first frame. The blowhole sound only starts while idle.
		if (waterSproutTimer <= 0f)
		{
			waterSproutTimer = 3f;

			if (vfxWaterSprout.isPlaying)
            {
                vfxWaterSprout.Stop();
                if (AudioController.IsPlaying("fx_whale_blowhole"))
                    AudioController.Stop("fx_whale_blowhole", 0.5f);
			}
			else
            {
                vfxWaterSprout.Play();
                if (state == State.Idle)
                    AudioController.Play("fx_whale_blowhole");
			}
		}
	}

	void UpdateIdle()
	{
		if(killVolume.bounds.Contains(targetTransform.position))
		{
			// The timer drains while the target is inside and refills up to reactionTime while it
			// is outside. For example, with reactionTime 2, 1.5 seconds inside and then 0.5
			// outside leave 1.0.
			if(reactionTimer > 0f)
			{
				reactionTimer -= Time.deltaTime;
				if(reactionTimer <= 0f)
				{
					myAnimator.SetBool("Attack", true);

                    AudioController.Play("fx_whale_attack");
                    state = State.Attacking;
				}
			}

			// The red fade is requested on every frame the target stays inside.
			MonoSingleton<ScreenFx>.Instance.ShowPingPongFade(new Color(1f, 0.27f, 0.221f));
		}
		else
		{
			if(reactionTimer < reactionTime)
			{
				reactionTimer += Time.deltaTime;
				if(reactionTimer > reactionTime)
				{
					reactionTimer = reactionTime;
				}
			}

			MonoSingleton<ScreenFx>.Instance.Hide();
		}

		// Roar
		if(GetFloat("Roar") >= kRoarThreshold)
        {
            if(!sfxRoar)
            {
                AudioController.Play("fx_whale_bellow");
                sfxRoar = true;
            }
		}
		else
		{
			sfxRoar = false;
		}
	}

	void UpdateAttacking()
	{
		AnimatorStateInfo animInfo = myAnimator.GetCurrentAnimatorStateInfo(0);
		// The bite timing is only checked once the animator reports the attack state.
		if(animInfo.nameHash == Animator.StringToHash("Base Layer.Whale Attack"))
		{
			// Elapsed seconds in the clip, so the bite comes 0.8s into
			// the attack.
			float elapsedTime = animInfo.normalizedTime * animInfo.length;
			if(elapsedTime > 0.8f)
			{
				state = State.Bite;
			}
		}
	}

	void UpdateBite()
	{
		// The bite is checked once. With the volume disabled by Retreat, the bite always misses.
		if (killVolume.enabled && killVolume.bounds.Contains(targetTransform.position))
		{
			myAnimator.SetBool("AttackSucceed", true);
			state = State.Succeed;
            AudioController.Play("fx_whale_gulp");

            if (onBite != null)
			{
				onBite();
				onBite = null;	// Trigger once
			}
		}
		else
		{
			state = State.Fail;
		}
	}

	void UpdateSucceed()
	{
	}

	void UpdateFail()
	{
		AnimatorStateInfo animInfo = myAnimator.GetCurrentAnimatorStateInfo(0);
		if(animInfo.nameHash == Animator.StringToHash("Base Layer.Attack Fail"))
		{
			// Attack is cleared while the fail clip plays. Once the idle state is reported, the
			// timer is refilled and the whale watches again.
			myAnimator.SetBool("Attack", false);
		}
		else if(animInfo.nameHash == Animator.StringToHash("Base Layer.Whale Idle"))
		{
			reactionTimer = reactionTime;
			state = State.Idle;
		}
	}

	void UpdateRetreat()
	{
	}

	public void Setup(Transform target, float reactionTime, System.Action onBite)
	{
		this.targetTransform = target;
		this.reactionTime = reactionTime;
		this.reactionTimer = reactionTime;
		this.onBite = onBite;
		this.state = State.Idle;
	}

	public void Retreat()
	{
		state = State.Retreat;
		killVolume.enabled = false;
		myAnimator.SetBool("Attack", false);
		myAnimator.SetBool("AttackSucceed", false);
		myAnimator.SetBool("Lose", true);

		// Clear Kill Q
		MonoSingleton<ScreenFx>.Instance.Hide();
	}

	public float GetFloat(string name)
	{
		float value = 0f;
		// Returns 0 when there is no animator or it is disabled.
		if(myAnimator != null && myAnimator.enabled)
		{
			value = myAnimator.GetFloat(name);
		}
		return value;
	}
}
