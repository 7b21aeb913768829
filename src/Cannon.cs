/*
 * Runs a cannon's fuse cycle. A countdown set by SetWaitTime leads to a burning fuse with a spark
 * effect and fuse sound, then to a burnout smoke and a new random countdown. IsActive reports true
 * only while the fuse burns. Effects are parented to the cannon and handed back to the VFX manager
 * when replaced, reset or destroyed. Fire only plays the cannon's animation.
 */
using UnityEngine;

public class Cannon : MonoBehaviour
{
	public Animation myAnimation;
	public Collider myCollider;
	public Transform myTransform;
	public float myFuseTime = 1.5f;

	float burnTime;
	float waitTime;

	bool alive;

	GameObject vfxObject;
	AudioObject fuse;

	void Awake()
	{
		myAnimation = GetComponentInChildren<Animation>();
		myCollider = GetComponentInChildren<Collider>();
		myTransform = transform;

		waitTime = 0.0f;
		burnTime = 0.0f;
		fuse = null;

		alive = false;
	}

	void Update()
	{
		// waitTime starts at 0, so nothing happens until SetWaitTime gives a positive countdown.
		if(waitTime > 0.0f)
		{
			waitTime -= Time.deltaTime;

			if(waitTime <= 0.0f)
			{
				waitTime = 0.0f;
				alive = true;

				// Create the effect
				Vector3 position = myTransform.position + myTransform.up * -0.5f + myTransform.forward * -0.9f;
				Quaternion rotation = myTransform.rotation;

				// The burnout smoke of the last cycle is still held here.
				MonoSingleton<VFXManager>.Instance.DestroyEffect(vfxObject);
				vfxObject = MonoSingleton<VFXManager>.Instance.CreateUIEffect("Spark", position, rotation);
				vfxObject.transform.parent = myTransform;

				// The fuse sound starts only when none is held, so repeated cycles don't stack it.
				if(fuse == null)
				{
					fuse = AudioController.Play("fx_cannon_fuse");
				}
			}
		}
		else
		{
			// With the default 1.5-second fuse, the cannon stays active for about 1.5 seconds
			// after the countdown ends.
			if(burnTime < myFuseTime && alive)
			{
				burnTime += Time.deltaTime;

				if(burnTime >= myFuseTime)
				{
					// Return new time
					SetWaitTime(Random.Range(1.5f, 6.0f));

					// Create the effect
					Vector3 position = myTransform.position + myTransform.up * -0.5f + myTransform.forward * -0.9f;
					Quaternion rotation = myTransform.rotation;

					// This smoke is created after SetWaitTime, so the reset there removes the
					// spark but not the smoke.
					vfxObject = MonoSingleton<VFXManager>.Instance.CreateUIEffect("Smoke_Fuse_Burnout", position, rotation);
					vfxObject.transform.parent = myTransform;
				}
			}
		}
	}

	void OnDestroy()
	{
		if(MonoSingleton<VFXManager>.DoesInstanceExist() && vfxObject != null)
		{
			vfxObject.transform.parent = null;	// Do this because vfx spark may be destroyed by the cannon ball
			MonoSingleton<VFXManager>.Instance.DestroyEffect(vfxObject);
		}

		if(fuse != null)
		{
			fuse.Stop();
		}
	}

	public void Fire()
	{
		myAnimation.Play();
	}

	/// <summary>
	/// Restarts the cycle by clearing the burn, deactivating the cannon and removing any held
	/// effect. The fuse sound is stopped only when an effect was held.
	/// </summary>
	public void SetWaitTime(float time)
	{
		waitTime = time;
		burnTime = 0.0f;

		alive = false;

		if(vfxObject != null)
		{
			vfxObject.transform.parent = null;
			MonoSingleton<VFXManager>.Instance.DestroyEffect(vfxObject);
			vfxObject = null;

			if(fuse != null)
			{
				fuse.Stop();
				fuse = null;
			}
		}
	}

	public bool IsActive()
	{
		return alive;
	}
}
