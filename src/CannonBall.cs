/*
 * Moves a cannon ball in a straight line for up to two seconds after Fire, then hides it when that
 * time runs out. When it touches a collider tagged CannonBallCatcher, it hides and plays an
 * explosion, a sound and a camera shake. It then calls the hit callback once. A new Fire is
 * ignored while a ball is still in flight.
 */
using UnityEngine;
using System;

public class CannonBall : MonoBehaviour
{
	public Collider myCollider;
	public Transform myTransform;

	GameObject vfxObject;

	Vector3 velocity;
	float lifetime;
	Action onHitCallback;

	bool alive;

	void Awake()
	{
		myCollider = GetComponentInChildren<Collider>();
		myTransform = transform;

		alive = false;
		Helper.SetVisible(gameObject, alive);
	}

	void Update()
	{
		if(alive)
		{
			// Velocity is in units per second.
			myTransform.position += velocity * Time.deltaTime;

			lifetime -= Time.deltaTime;

			if(lifetime <= 0.0f)
			{
				alive = false;
				Helper.SetVisible(gameObject, alive);
			}
		}
	}

	void OnTriggerEnter(Collider collider)
	{
		// The alive check keeps a hidden ball from triggering a second hit.
		if(alive && collider.CompareTag("CannonBallCatcher"))
		{
			Kill();

			MonoSingleton<VFXManager>.Instance.DestroyEffect(vfxObject);
			vfxObject = MonoSingleton<VFXManager>.Instance.CreateUIEffect("Explosion_Cannons", myTransform.position - Vector3.forward, Quaternion.identity);

			AudioController.Play("fx_cannon_damage");
			MonoSingleton<HUDCamera>.Instance.Shake(0.2f);

			if(onHitCallback != null)
			{
				onHitCallback();
				// Clearing the callback after the call means one Fire produces at most one hit
				// callback.
				onHitCallback = null;
			}
		}
	}

	void OnDestroy()
	{
		if(MonoSingleton<VFXManager>.DoesInstanceExist())
		{
			MonoSingleton<VFXManager>.Instance.DestroyEffect(vfxObject);
		}

		onHitCallback = null;
	}

	public void Fire(Vector3 pos, Vector3 vel, Action onHit)
	{
		if(!alive)
		{
			myTransform.position = pos;
			velocity = vel;

			alive = true;
			Helper.SetVisible(gameObject, alive);

			// When the lifetime runs out, the ball is hidden without calling onHit.
			lifetime = 2.0f;

			MonoSingleton<VFXManager>.Instance.DestroyEffect(vfxObject);
			// The flash is rotated so its left axis points along the flight direction.
			vfxObject = MonoSingleton<VFXManager>.Instance.CreateUIEffect("Muzzle_Flash_Cannon", pos, Quaternion.FromToRotation(Vector3.left, vel));
			AudioController.Play("fx_cannon_fire");

			onHitCallback = onHit;
		}
	}

	public void Kill()
	{
		alive = false;
		Helper.SetVisible(gameObject, alive);
	}

	public bool IsActive()
	{
		return alive;
	}
}
