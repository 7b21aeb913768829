/*
 * Flies a bat between random waypoints inside a bordered region of the HUD camera's view, bobbing
 * it up and down as it goes. Spawn places the bat at its first waypoint, sets its speed range and
 * starts flight. Update steers toward the current waypoint and picks a new one on arrival. Kill
 * hides the bat and leaves a smoke effect, and Pause suspends or resumes flight through the alive
 * and paused flags.
 */
using UnityEngine;

public class Bat : MonoBehaviour
{
	public Animation myAnimation;
	public Collider myCollider;
	public Transform myTransform;
	public string flyAnimationName = "bat_fly";

	/// <summary>
	/// These are the fractions of screen width and height kept clear on each side. On a
	/// 1000-pixel-wide screen, 0.05 leaves waypoints between x = 50 and x = 950.
	/// </summary>
	readonly float kScreenBorderX = 0.05f;
	readonly float kScreenBorderY = 0.1f;

	GameObject vfxObject;
	Vector3 offset;
	Vector3 position;
	Vector3 wayPoint;
	Vector3 velocity;
	float minSpeed = 1.0f;
	float maxSpeed = 1.0f;
	float timer;

	bool alive;
	bool paused;

	void Awake()
	{
		myAnimation = GetComponentInChildren<Animation>();
		myCollider = GetComponentInChildren<Collider>();
		myTransform = transform;

		// Starting the fly animation at a random point keeps several bats from flapping in step.
		myAnimation[flyAnimationName].normalizedTime = Random.value;
		Helper.SetVisible(gameObject, false);
	}

	void Update()
	{
		if(alive)
		{
			// A squared distance under 0.05 means the bat is within about 0.22 units of the
			// waypoint.
			if(Vector3.SqrMagnitude(wayPoint - position) < 0.05f)
			{
				wayPoint = GetNextWayPoint();
				velocity = (wayPoint - position).normalized * Random.Range(minSpeed, maxSpeed);
			}
			else
			{
				// The bob phase advances three cycles per second for each unit of minSpeed. With
				// minSpeed 1, the sine completes one cycle every third of a second.
				timer += Time.deltaTime * minSpeed * 3.0f;
				position += velocity * Time.deltaTime;

				// The bob is added only to the drawn position, not to the path position, so it
				// never builds up along the flight.
				offset = Vector3.up * Mathf.Sin(timer * Mathf.PI * 2.0f) * 0.1f;
				myTransform.position = position + offset;
			}
		}
	}

	void OnDestroy()
	{
		if(MonoSingleton<VFXManager>.DoesInstanceExist())
		{
			MonoSingleton<VFXManager>.Instance.DestroyEffect(vfxObject);
		}
	}

	Vector3 GetNextWayPoint()
	{
		float minX = Screen.width * kScreenBorderX;
		float maxX = Screen.width * (1.0f - kScreenBorderX);
		float minY = Screen.height * kScreenBorderY;
		float maxY = Screen.height * (1.0f - kScreenBorderY);

		float distance = MonoSingleton<HUDCamera>.Instance.myTransform.position.z;

		Vector3 minPos = MonoSingleton<HUDCamera>.Instance.myCamera.ScreenToWorldPoint(new Vector3(minX, minY, -distance));
		Vector3 maxPos = MonoSingleton<HUDCamera>.Instance.myCamera.ScreenToWorldPoint(new Vector3(maxX, maxY, -distance));

		// Depth is random between 0 and 1, so bats differ slightly in z.
		return new Vector3(
			Random.Range(minPos.x, maxPos.x),
			Random.Range(minPos.y, maxPos.y),
			Random.Range(0.0f, 1.0f));
	}

	/// <summary>
	/// Places and shows the bat without setting alive, so Update leaves it where it is.
	/// </summary>
	public void Show(Vector3 position)
	{
		wayPoint = position;
		myTransform.position = position;
		Helper.SetVisible(gameObject, true);
	}

	public void Spawn(float minSpeed, float maxSpeed, float scale)
	{
		if(!alive)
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

	public void Pause(bool pause)
	{
		// Unpausing brings back only a bat that was flying when paused.
		bool flying = alive || paused;
		// A bat that was never spawned has both flags false, so neither pause nor unpause changes
		// anything.
		paused = pause && flying;
		alive = !pause && flying;
	}

	public bool IsActive()
	{
		return alive;
	}
}
