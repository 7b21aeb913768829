/*
 * Runs a pooled ball through Inactive, Idle and Active. Spawn works only when Inactive and shows
 * the ball at a point as Idle. Throw works only when Idle and starts an arc toward a target that
 * lasts distance over speed seconds. In flight the throw ends one of four ways: hitting a catcher
 * (where a gold pile takes a hit) or reaching the target both call onMiss, hitting the pirate king
 * calls onHit, and outliving the three-second lifetime calls onMiss without the miss effect. Each
 * frame a downward ray onto the ground collider places and fades the shadow.
 */
using UnityEngine;

public class Projectile : MonoBehaviour
{
	public Collider myCollider;
	public Transform myTransform;
	public Transform ballShadow;
	
	private Collider groundCollider;
	
	public enum State
	{
		Inactive = 0,
		Idle,
		Active,
	}
	private State state;
	
	private GameObject vfxObject;
	
	private float lifetime;
	
	private float timer = 1.0f;
	private float totalTime = 1.0f;
	private Vector3 startPosition;
	private Vector3 endPosition;
	
	private System.Action onHit;
	private System.Action onMiss;
	
	void Awake()
	{
		myCollider = GetComponentInChildren<Collider>();
		myTransform = transform;
		startPosition = myTransform.position;
		
		state = State.Inactive;
		Helper.SetVisible(gameObject, false);
	}
	
	void Update()
	{
		switch(state)
		{
		case State.Inactive:
			break;
		case State.Idle:
			break;
		case State.Active:
			timer += Time.deltaTime;
			if(timer > totalTime)
			{
				timer = totalTime;
				
				MonoSingleton<VFXManager>.Instance.DestroyEffect(vfxObject);
				vfxObject = MonoSingleton<VFXManager>.Instance.CreateUIEffect("Ball_Miss", myTransform.position, Quaternion.identity);  
				AudioController.Play("fx_bossbattle_coin_hit");
				
				state = State.Inactive;
				Helper.SetVisible(gameObject, false);
				
				if(onMiss != null)
				{
					onMiss();
					onMiss = null;
					onHit = null; // just incase bad code
				}
			}
			else
			{
				float ratio = timer / totalTime;
				Vector3 position = Vector3.Lerp(startPosition, endPosition, ratio);
				// The arc peaks at the midpoint. With equal start and end heights, it rises 0.15
				// units there.
				position.y += Mathf.Sin(Mathf.PI * ratio) * (0.15f + (endPosition.y - startPosition.y));
				myTransform.position = position;
			}
			
			// Spins about the axis across the flight direction, with a step that grows as timer
			// grows.
			Vector3 axisOfRotation = Vector3.Cross(Vector3.up, (endPosition - startPosition));
			myTransform.RotateAround(axisOfRotation, timer * 0.4f);
			
			// Lifetime only matters for slow throws. A distance of 5 at speed 1 needs 5 seconds,
			// so the ball stops at 3 seconds instead.
			lifetime -= Time.deltaTime;
			if(lifetime <= 0.0f)
			{
				state = State.Inactive;
				Helper.SetVisible(gameObject, false);
				
				MonoSingleton<VFXManager>.Instance.DestroyEffect(vfxObject);
				
				if(onMiss != null)
				{
					onMiss();
					onMiss = null;
					onHit = null; // just incase bad code
				}
			}
			break;
		}

		// shadow
		Ray ray = new Ray(myTransform.position, -Vector3.up);
		RaycastHit hit = new RaycastHit();
		// Setup must supply the ground collider before the first Update, because this step runs in
		// every state. The shadow follows the ball only within 1 unit above the ground.
		if(groundCollider.Raycast(ray, out hit, 1.0f) == true)
		{
			ballShadow.position = hit.point + (Vector3.up * 0.01f);
			ballShadow.rotation = Quaternion.identity;
			
			Color color = ballShadow.renderer.material.color;
			// Shadow alpha is 1 at either end of the flight and 0.3 at its midpoint. While Idle,
			// timer equals totalTime, so alpha stays at 1.
			color.a = 1.0f - Mathf.Sin((timer / totalTime) * Mathf.PI) * 0.7f;
			ballShadow.renderer.material.color = color;
		}
	}
	
	void OnTriggerEnter(Collider collider)
	{
		if(state == State.Active)
		{
			if(collider.CompareTag("ProjectileCatcher") == true)
			{
				GoldPile goldPile = collider.GetComponent<GoldPile>();
				if(goldPile != null)
				{
					goldPile.Hit(myTransform.position);
				}
				
				state = State.Inactive;
				Helper.SetVisible(gameObject, false);
				
				if(onMiss != null)
				{
					onMiss();
					onMiss = null;
					onHit = null; // just incase bad code
				}
			}
			else if(collider.CompareTag("PirateKing") == true)
			{
				PirateKing pirateKing = collider.GetComponent<PirateKing>();
				if(pirateKing != null)
				{
					pirateKing.Hit(myTransform.position);
				}
				
				state = State.Inactive;
				Helper.SetVisible(gameObject, false);
			
				if(onHit != null)
				{
					onHit();
					onHit = null;
					onMiss = null; // just incase bad code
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
		
		onHit = null;
	}
	
	public void Setup(Collider ground)
	{
		groundCollider = ground;
	}
	
	public void Spawn(Vector3 pos)
	{
		if(state == State.Inactive)
		{
			myTransform.position = pos;
			myTransform.rotation = Quaternion.identity;
			timer = 1.0f;
			totalTime = 1.0f;
			state = State.Idle;
			Helper.SetVisible(gameObject, true);
			
			MonoSingleton<VFXManager>.Instance.DestroyEffect(vfxObject);
			vfxObject = MonoSingleton<VFXManager>.Instance.CreateUIEffect("Ball_Appear", myTransform.position, Quaternion.identity);
			
			AudioController.Play("fx_projectile_appear");
			AudioController.Play("fx_pop");
		}
	}
	
	public void Throw(float speed, Vector3 target, System.Action onHit, System.Action onMiss)
	{
		if(state == State.Idle)
		{
			startPosition = myTransform.position;
			endPosition = target;
			timer = 0.0f;
			// A 6-unit throw at speed 4 takes 1.5 seconds.
			totalTime = (endPosition - startPosition).magnitude / speed;
			lifetime = 3.0f;
			state = State.Active;
			
			this.onHit = onHit;
			this.onMiss = onMiss;
		}
	}
	
	public bool IsActive()
	{
		return (state != State.Inactive);
	}
	
	public bool IsThrown()
	{
		return (state == State.Active);
	}
}
