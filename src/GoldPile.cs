/*
 * Lowers a gold pile as its health drops. Awake fixes the top, lowest-alive and hidden positions
 * from the collider's half-height. Initialize and Hit set a new end position from health, and
 * Update glides from the start position to it. At zero health the pile sinks to the hidden
 * position and its collider is turned off.
 */
using UnityEngine;

public class GoldPile : MonoBehaviour
{
	public Collider myCollider;
	public Transform myTransform;
	
	public int healthMax;

	private GameObject vfxObject;
	private Vector3 maxPosition;
	private Vector3 minPosition;
	private Vector3 inactivePosition;
	private Vector3 startPosition;
	private Vector3 endPosition;
	private int health;
	
	private float lerpSpeed = 1.0f;
	private float lerp = 1.0f;
	void Awake()
	{
		myCollider = collider;
		myTransform = transform;
	
		maxPosition = myTransform.position;
		// The lowest alive point sits 0.1 × half-height × healthMax below the top. With
		// half-height 1 and healthMax 5 that is 0.5 below, and health 3 rests 0.2 below the top.
		minPosition = myTransform.position - (myTransform.up * 0.1f * myCollider.bounds.extents.y * healthMax);
		inactivePosition = myTransform.position - (myTransform.up * myCollider.bounds.extents.y);
		
		startPosition = myTransform.position;
		endPosition = myTransform.position;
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
		lerp += (Time.deltaTime * lerpSpeed);
		if(lerp >= 1.0f)
		{
			lerp = 1.0f;
		}
		myTransform.position = Vector3.Lerp(startPosition, endPosition, lerp);
	}
	
	public void Initialize(int hp)
	{
		// A negative hp means full health.
		if(hp >= 0)
		{
			health = hp;
		}
		else
		{
			health = healthMax;
		}
		
		if(health <= 0)
		{
			endPosition = inactivePosition;
			myCollider.enabled = false;
		}
		else
		{
			float ratio = 1.0f * health / healthMax;
			endPosition = Vector3.Lerp(minPosition, maxPosition, ratio);
		}
		
		// With lerp at 1, the next Update places the pile at endPosition without a glide.
		lerp = 1.0f;
		
		myCollider.enabled = (health > 0);
	}
	
	public void Hit(Vector3 position)
	{
		if(health > 0)
		{
			health--;
			
			MonoSingleton<VFXManager>.Instance.DestroyEffect(vfxObject);
			vfxObject = MonoSingleton<VFXManager>.Instance.CreateUIEffect("Hit_Gold_Coin", position, Quaternion.identity);
			
			AudioController.Play("fx_bossbattle_coin_hit");
			
			if(health <= 0)
			{
				endPosition = inactivePosition;
				myCollider.enabled = false;
				
				lerpSpeed = 1.0f;
			}
			else
			{
				float ratio = 1.0f * health / healthMax;
				endPosition = Vector3.Lerp(minPosition, maxPosition, ratio);
				
				lerpSpeed = 2.0f;
			}
			startPosition = myTransform.position;
			lerp = 0.0f;
		}
	}
	
	public int GetHealth()
	{
		return health;
	}
}
