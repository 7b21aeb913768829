/*
 * Flies a bird between random points inside the visible screen area. Spawn sets the scale and
 * speed range and places the bird on its first waypoint. Because that waypoint equals its
 * position, the first Update at once picks a new one and a speed between minSpeed and maxSpeed.
 * From then on it moves with a small vertical bob until within about 0.22 units of the target
 * (squared distance 0.05). Pause parks a flying bird without losing it, and Kill hides it behind a
 * smoke effect.
 */
using UnityEngine;

public class Parrot : MonoBehaviour
{
	public Animation myAnimation;
	public Collider myCollider;
	public Transform myTransform;
	public string flyAnimationName = "bat_fly";
	private GameObject vfxObject;
	
	private Vector3 offset;
	private Vector3 position;
	private Vector3 wayPoint;
	private Vector3 velocity;
	private float minSpeed = 1.0f;
	private float maxSpeed = 1.0f;
	private float timer;
	
	private bool alive;
	private bool paused;
	
	private readonly float kScreenBorderX = 0.05f;
	private readonly float kScreenBorderY = 0.1f;
	
	void Awake()
	{
		myAnimation = GetComponentInChildren<Animation>();
		myCollider = GetComponentInChildren<Collider>();
		myTransform = transform;
		
		myAnimation[flyAnimationName].normalizedTime = Random.value;
		
		Helper.SetVisible(gameObject, false);
	}
	
	void Update()
	{
		if(alive == true)
		{
			if(Vector3.SqrMagnitude(wayPoint - position) < 0.05f)
			{
				wayPoint = GetNextWayPoint();
				velocity = (wayPoint - position).normalized * Random.Range(minSpeed, maxSpeed);
			}
			else
			{
				// The bob runs 3 × minSpeed cycles per second at 0.1 units height, so minSpeed 1
				// gives three bobs a second.
				timer += Time.deltaTime * minSpeed * 3.0f;
				
				position += (velocity * Time.deltaTime);
				offset = Vector3.up * Mathf.Sin(timer * Mathf.PI * 2.0f) * 0.1f;
				myTransform.position = position + offset;				
			}
		}
	}
	
	void OnDestroy()
	{
		if(MonoSingleton<VFXManager>.DoesInstanceExist() == true)
		{
			MonoSingleton<VFXManager>.Instance.DestroyEffect(vfxObject);
		}
	}
	
	Vector3 GetNextWayPoint()
	{
		// Insets the screen by 5% horizontally and 10% vertically. On a 1000 × 600 screen, x
		// ranges from 50 to 950 and y from 60 to 540 pixels.
		float borderMinX = Screen.width * kScreenBorderX;
		float borderMaxX = Screen.width * (1.0f - kScreenBorderX);
		float borderMinY = Screen.height * kScreenBorderY;
		float borderMaxY = Screen.height * (1.0f - kScreenBorderY);
		float distanceZ = MonoSingleton<HUDCamera>.Instance.myTransform.position.z;
		
		// The camera's negated z is used as the depth, and the returned point's z is forced to 0.
		Vector3 minimumViewport = MonoSingleton<HUDCamera>.Instance.myCamera.ScreenToWorldPoint(new Vector3(borderMinX, borderMinY, -distanceZ));
		Vector3 maximumViewport = MonoSingleton<HUDCamera>.Instance.myCamera.ScreenToWorldPoint(new Vector3(borderMaxX, borderMaxY, -distanceZ));
		
		return new Vector3(Random.Range(minimumViewport.x, maximumViewport.x), Random.Range(minimumViewport.y, maximumViewport.y), 0.0f);
	}
	
	/// <summary>
	/// Places and reveals the bird but sets neither alive nor the position that Update moves from.
	/// </summary>
	public void Show(Vector3 position)
	{
		wayPoint = position;
		myTransform.position = position;
		Helper.SetVisible(gameObject, true);
	}
	
	public void Spawn(float minSpeed, float maxSpeed, float scale)
	{
		if(alive == false)
		{
			wayPoint = GetNextWayPoint();
			position = wayPoint;
			myTransform.position = wayPoint;
			
			myTransform.localScale = new Vector3(scale, scale, scale);
			
			Helper.SetVisible(gameObject, true);
			
			alive = true;
			
			this.minSpeed = minSpeed;
			this.maxSpeed = maxSpeed;
		}
	}
	
	public void Kill()
	{
		Helper.SetVisible(gameObject, false);
		
		alive = false;
		
		MonoSingleton<VFXManager>.Instance.DestroyEffect(vfxObject);
		vfxObject = MonoSingleton<VFXManager>.Instance.CreateUIEffect("Smoke", myTransform.position, Quaternion.identity);
	}
	
	/// <summary>
	/// Unpausing brings back only a bird that was flying when paused, not one never spawned or killed.
	/// </summary>
	public void Pause(bool pause)
	{
		// Pause(true) turns alive into paused, and Pause(false) turns it back.
		bool flying = alive || paused;
		paused = pause && flying;
		alive = !pause && flying;
	}
	
	public bool IsActive()
	{
		return alive;
	}
}
