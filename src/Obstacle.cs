/*
 * Moves a pooled hazard across the play area until something hits it. Spawn places the object,
 * sets its velocity and stores a hit callback. Update moves it, animates the model and kills it
 * once x falls below -10. OnTriggerEnter explodes it on a catcher or on the player, and calls the
 * callback only for the player.
 */
using UnityEngine;

public class Obstacle : MonoBehaviour
{
	public Collider myCollider;
	public Transform myTransform;
	public Transform myModelTransform;
	public bool barrel = true;
	private GameObject vfxObject;
	
	private Vector3 velocity;
	private bool alive;
	private System.Action onHitCallback;
	
	void Awake()
	{
		myCollider = GetComponentInChildren<Collider>();
		myTransform = transform;
		myModelTransform = myCollider.transform;
		alive = false;
		Helper.SetVisible(gameObject, alive);
	}
	
	void Update()
	{
		if(alive == true)
		{
			myTransform.position += (velocity * Time.deltaTime);
			
			if(barrel == true)
			{
				// Barrels bob ±0.1 units with a period of about 3.14 seconds and tumble slowly,
				// while other models only sway.
				myModelTransform.localPosition = Vector3.up * Mathf.Sin(Time.time * 2.0f) * 0.1f;
				myModelTransform.Rotate(Mathf.Cos(Time.time) * Time.deltaTime * 2.0f, Time.deltaTime * 20.0f, Mathf.Sin(Time.time) * Time.deltaTime * 2.0f);
			}
			else
			{
				myModelTransform.Rotate(Mathf.Sin(Time.time) * Time.deltaTime * 0.1f, 0.0f, Mathf.Sin(Time.time) * Time.deltaTime * 0.1f);
			}
			
			if(myTransform.position.x < -10.0f)
			{
				Kill();
			}
		}
	}
	
	void OnTriggerEnter(Collider collider)
	{
		if(alive == true)
		{
			if(collider.CompareTag("ProjectileCatcher") == true)
			{
				Kill();
				
				MonoSingleton<VFXManager>.Instance.DestroyEffect(vfxObject);
				vfxObject = MonoSingleton<VFXManager>.Instance.CreateUIEffect("Barrel_Explosion", myTransform.position, Quaternion.identity);
				AudioController.Play("fx_seamonster_shipdamaged");
				MonoSingleton<HUDCamera>.Instance.Shake(0.1f);
				
				// A catcher hit drops the callback without calling it.
				onHitCallback = null;
			}
			else if(collider.CompareTag("Player") == true)
			{
				Kill();
				
				MonoSingleton<VFXManager>.Instance.DestroyEffect(vfxObject);
				vfxObject = MonoSingleton<VFXManager>.Instance.CreateUIEffect("Barrel_Explosion", myTransform.position, Quaternion.identity);
				AudioController.Play("fx_seamonster_shipdamaged");
				MonoSingleton<HUDCamera>.Instance.Shake(0.2f);
				
				if(onHitCallback != null)
				{
					// The callback is cleared before it runs, so a Spawn made inside it keeps its
					// new callback instead of having it wiped afterwards.
					System.Action onHit = onHitCallback;
					onHitCallback = null;	// just incase spawn is called from callback
					onHit();
				}
			}
		}
	}
	
	void OnDestroy()
	{
		if(MonoSingleton<VFXManager>.DoesInstanceExist() == true)
		{
			MonoSingleton<VFXManager>.Instance.DestroyEffect(vfxObject);
		}
		
		onHitCallback = null;
	}

	/// <summary>
	/// Calls made while the obstacle is alive are ignored, so it keeps its position, velocity and
	/// callback.
	/// </summary>
	public void Spawn(Vector3 pos, Vector3 vel, System.Action onHit)
	{
		if(alive == false)
		{
			myTransform.position = pos;
			velocity = vel;
			alive = true;
			Helper.SetVisible(gameObject, alive);
			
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
