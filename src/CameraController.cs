/*
 * Orbits a camera around the world origin, with one mode chosen in Update by priority: a slerp
 * toward a target direction at fixed radius, a timed move to a look-at pose, or free touch and
 * mouse control; Override suspends all of them. Update detects when gestures start and end, and
 * LateUpdate applies zoom as a field-of-view change, drag rotation, or a decaying flick spin.
 * LateUpdate then fires the registered callback every frame, even under Override. SetTarget and
 * SetLookAt start transitions and cancel any gesture or spin in progress. Position and rotation
 * persist through SaveLoadManager.
 */
using UnityEngine;
using System;

public sealed class CameraController : MonoSingleton<CameraController>, ISaveLoadAgent
{
	/// <summary>
	/// Orbit radius for SetTarget; Update also uses it in the rate at which the target slerp
	/// advances.
	/// </summary>
	public static readonly float kDistance = 5f;
	/// <summary>
	/// Field-of-view limits that LateUpdate clamps zoom to.
	/// </summary>
	public static readonly float kMinFOV = 20f;
	public static readonly float kMaxFOV = 50f;

	private bool hasTarget = false;
	private bool scroll = false;
	private bool zoom = false;

	public Camera myCamera;
	public Transform myTransform;
	private Vector3 startPosition;
	private Vector3 endPosition;
	private Vector3 lookAtPosition;
	private Vector3 lookAtUp;
	/// <summary>
	/// Progress of the current transition: arc length from 0 to slerpDistance in target mode, and a
	/// fraction from 0 to 1 in look-at mode.
	/// </summary>
	private float slerp = 0f;
	private float slerpDistance = 0f;
	Vector3 lastZoomPosition;
	float lastPinchDistance = 0f;
	Vector3 lastScrollPosition;
	Vector3 spinAxis;
	/// <summary>
	/// Flick spin strength; LateUpdate rotates by 50 times this each frame while it decays.
	/// </summary>
	float spinForce = 0f;
	private Action onCameraChange;
	
	public int FileID() { return 1; }

	/// <summary>
	/// Rotation is stored as raw quaternion components and rebuilt from the same four keys in Load.
	/// </summary>
	public void Save()
	{
		Singleton<SaveLoadManager>.Instance.Write("camPosX", myTransform.position.x);
		Singleton<SaveLoadManager>.Instance.Write("camPosY", myTransform.position.y);
		Singleton<SaveLoadManager>.Instance.Write("camPosZ", myTransform.position.z);

		Singleton<SaveLoadManager>.Instance.Write("camRotX", myTransform.rotation.x);
		Singleton<SaveLoadManager>.Instance.Write("camRotY", myTransform.rotation.y);
		Singleton<SaveLoadManager>.Instance.Write("camRotZ", myTransform.rotation.z);
		Singleton<SaveLoadManager>.Instance.Write("camRotW", myTransform.rotation.w);
	}

	public void Load()
	{
		// Current values serve as read defaults, so a missing key leaves that component unchanged.
		Vector3 defaultPosition = myTransform.position;

		float camPosX = Singleton<SaveLoadManager>.Instance.Read("camPosX", defaultPosition.x);
		float camPosY = Singleton<SaveLoadManager>.Instance.Read("camPosY", defaultPosition.y);
		float camPosZ = Singleton<SaveLoadManager>.Instance.Read("camPosZ", defaultPosition.z);
		myTransform.position = new Vector3(camPosX, camPosY, camPosZ);

		Quaternion defaultRotation = myTransform.rotation;

		float camRotX = Singleton<SaveLoadManager>.Instance.Read("camRotX", defaultRotation.x);
		float camRotY = Singleton<SaveLoadManager>.Instance.Read("camRotY", defaultRotation.y);
		float camRotZ = Singleton<SaveLoadManager>.Instance.Read("camRotZ", defaultRotation.z);
		float camRotW = Singleton<SaveLoadManager>.Instance.Read("camRotW", defaultRotation.w);
		myTransform.rotation = new Quaternion(camRotX, camRotY, camRotZ, camRotW);
	}
	
	public bool LookAt { get; private set; }
	public bool Override { get; set; }
	public bool FreeCamera { get; set; }
	
	void Awake()
	{
		// Paired with Unregister in OnDestroy.
		Singleton<SaveLoadManager>.Instance.Register(this);
		
		myCamera = camera;
		myTransform = transform;
		
		LookAt = false;
		Override = false;
		FreeCamera = false;
	}

	void OnDestroy()
	{
		Singleton<SaveLoadManager>.Instance.Unregister(this);
	}
	
	void Update()
	{
		if (!Override)
		{
			if (hasTarget)
			{
				// Arc length grows about 15.7 units per second; a half turn (dot -1) gives
				// slerpDistance of pi times 5, about 15.7, so it lasts about one second.
				slerp += Mathf.PI * kDistance * Time.deltaTime;
				if (slerp >= slerpDistance)
				{
					slerp = slerpDistance;
					hasTarget = false;
				}
	
				myTransform.position = Vector3.Slerp(startPosition, endPosition, slerp / slerpDistance);
				// Faces the origin and keeps the current up vector.
				myTransform.rotation = Quaternion.LookRotation(-myTransform.position, myTransform.up);
			}
			else if (LookAt)
			{
				// The look-at move lasts 1/0.75, about 1.33 seconds.
				slerp += Time.deltaTime * 0.75f;
				if (slerp >= 1f)
				{
					slerp = 1f;
					LookAt = false;
				}
				
				myTransform.position = Vector3.Slerp(startPosition, endPosition, slerp);
				
				Quaternion destRotation = Quaternion.LookRotation(lookAtPosition - myTransform.position, lookAtUp);
				// Squaring the progress eases the turn, and at slerp 1 it lands exactly on
				// destRotation.
				myTransform.rotation = Quaternion.Slerp(myTransform.rotation, destRotation, slerp * slerp);
			}
			else if (FreeCamera)
			{
				if (!zoom)
				{
					if (Input.touchCount == 2 && Input.GetTouch(1).phase == TouchPhase.Began)
					{
						// Scroll is cleared so the first finger's drag stops rotating once a pinch
						// begins.
						zoom = true;
						scroll = false;
						spinForce = 0f;
						lastPinchDistance = Vector3.Distance(Input.GetTouch(0).position, Input.GetTouch(1).position);
					}
					else if (Input.GetMouseButtonDown(2))
					{
						// Middle-mouse zoom tracks vertical mouse motion from this point.
						zoom = true;
						spinForce = 0f;
						lastZoomPosition = InputManager.Instance.TouchPosition();
					}
				}
				else if (zoom && !Input.GetMouseButton(2) && Input.touchCount < 2)
				{
					// Zoom ends only when neither the middle button nor two touches remain.
					zoom = false;
				}
	
				if (!scroll && InputManager.Instance.TouchBegan())
				{
					scroll = true;
					spinForce = 0f;
					
					Vector3 position = InputManager.Instance.TouchPosition();
					Vector3 screenPoint = new Vector3(position.x, position.y, myCamera.nearClipPlane);
					
					// Drag positions are world points on the near plane, compared as directions
					// from the origin.
					lastScrollPosition = myCamera.ScreenToWorldPoint(screenPoint);
				}
				else if (scroll && InputManager.Instance.TouchReleased())
				{
					scroll = false;
					
					Vector3 position = InputManager.Instance.TouchPosition();
					Vector3 screenPoint = new Vector3(position.x, position.y, myCamera.nearClipPlane);
					
					Vector3 scrollPosition = myCamera.ScreenToWorldPoint(screenPoint);
					
					// lastScrollPosition is refreshed in LateUpdate, so this angle covers roughly
					// the last frame's motion and sets the flick strength.
					float angle = Vector3.Angle(scrollPosition, lastScrollPosition);
					if (angle > 0.0001f)
					{
						Vector3 axis = Vector3.Cross(scrollPosition, lastScrollPosition);
						// A near-zero cross product means nearly parallel vectors with no usable
						// axis.
						if (axis.sqrMagnitude > 0.0001f)
						{
							spinAxis = axis;
							spinForce = angle * 0.3f;
						}
					}
				}
			}
		} // !override
	}

	void LateUpdate()
	{
		if (!Override)
		{
			if (zoom)
			{
				float distance = 0f;
				if (Input.touchCount == 2)
				{
					float pinchDistance = Vector3.Distance(Input.GetTouch(0).position, Input.GetTouch(1).position);
	        		// Scaling by 600/Screen.height evens out screen sizes: on a 1200-pixel-tall
	        		// screen, spreading fingers 100 pixels gives 50, which cuts the field of view
	        		// by 5.
	        		distance = (pinchDistance - lastPinchDistance) * (600f / Screen.height);
	        		lastPinchDistance = pinchDistance;
				}
				else
				{
					Vector3 zoomPosition = InputManager.Instance.TouchPosition();
        			// Moving the mouse down 20 pixels gives 20 and lowers the field of view by 2,
        			// zooming in.
        			distance = lastZoomPosition.y - zoomPosition.y;
        			lastZoomPosition = zoomPosition;
				}
				
				myCamera.fieldOfView -= distance * 0.1f;
		        myCamera.fieldOfView = Mathf.Clamp(myCamera.fieldOfView, kMinFOV, kMaxFOV);
			}
			else if (scroll)
			{
				Vector3 position = InputManager.Instance.TouchPosition();
				Vector3 screenPoint = new Vector3(position.x, position.y, myCamera.nearClipPlane);
				
				Vector3 scrollPosition = myCamera.ScreenToWorldPoint(screenPoint);
				
				float angle = Vector3.Angle(scrollPosition, lastScrollPosition);
				if (angle > 0f)
				{
					Vector3 axis = Vector3.Cross(scrollPosition, lastScrollPosition );
					if (axis.sqrMagnitude > 0.0001f)
					{
						// Vector3.Angle is in degrees; the multiplier of 50 amplifies the small
						// angles between near-plane points.
						myTransform.RotateAround(Vector3.zero, axis, angle * 50f);
						
						// Measuring again after rotating makes the next frame compare against the
						// moved camera.
						lastScrollPosition = myCamera.ScreenToWorldPoint(screenPoint);
					}
				}
				else
				{
					lastScrollPosition = scrollPosition;
				}
			}
			else if (spinForce > 0.001f)
			{
				myTransform.RotateAround(Vector3.zero, spinAxis, spinForce * 50f);
				// Multiplying by 0.1 to the power of deltaTime leaves 10% per second at any frame
				// rate.
				spinForce *= Mathf.Pow(0.1f, Time.deltaTime);
			}
		} // !override

		if (onCameraChange != null)
		{
			onCameraChange();
		}
	}

	public void SetTarget(Vector3 target, bool lerp)
	{
		Vector3 nCurrent = myTransform.position.normalized;
		Vector3 nTarget = target.normalized;
		
		float dot = Vector3.Dot(nCurrent, nTarget);
		// A dot of 1 means the camera already points that way, so nothing moves.
		if (dot < 1f)
		{
			if (lerp)
			{
				startPosition = myTransform.position;
				endPosition = nTarget * kDistance;
				slerp = 0f;
				// Arc length on the radius-5 sphere; a perpendicular target (dot 0) gives about
				// 7.85, taking about half a second.
				slerpDistance = Mathf.Acos(dot) * kDistance;
				hasTarget = true;
			}
			else
			{
				myTransform.position = nTarget * kDistance;
				myTransform.rotation = Quaternion.LookRotation(-myTransform.position, myTransform.up);
				hasTarget = false;
			}
		}
		else
		{
			hasTarget = false;
		}
		
		// Starting a target cancels look-at, gestures and spin.
		LookAt = false;
		scroll = false;
		zoom = false;
		spinForce = 0f;
	}

	public void SetLookAt(Vector3 position, Vector3 target, Vector3 up, bool lerp)
	{
		if (lerp)
		{
			startPosition = MonoSingleton<CameraController>.Instance.myTransform.position;
			endPosition = position;
			lookAtPosition = target;
			lookAtUp = up;
			slerp = 0f;
			LookAt = true;
		}
		else
		{
			myTransform.position = position;
			myTransform.rotation = Quaternion.LookRotation(target - position, up);
			LookAt = false;
		}
		
		hasTarget = false;
		scroll = false;
		zoom = false;
		spinForce = 0f;
	}

	public void RegisterCallback(Action onCameraChange)
	{
		// Replaces any earlier callback.
		this.onCameraChange = onCameraChange;
	}
}
