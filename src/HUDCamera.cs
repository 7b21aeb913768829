/*
 * Shakes and re-parents the HUD camera. Shake sets a timer, and each unpaused frame Update offsets
 * the camera from initialPosition by a random amount in [0, remaining time] on each axis. So
 * Shake(0.5) starts with offsets up to 0.5 that shrink to zero after half a second, then snaps
 * back. Dock attaches the camera to a target or, given null, restores the parent and the world
 * pose captured in Awake.
 */
using UnityEngine;

public sealed class HUDCamera : MonoSingleton<HUDCamera>
{
	public Camera myCamera { get; private set; }
	public Transform myTransform { get; private set; }
	
	Transform defaultParent;
	Vector3 defaultPosition;
	Quaternion defaultRotation;
	
	Vector3 initialPosition;
	
	float shakeTimer;
	
	void Awake()
	{
		myCamera	= GetComponent<Camera>();
		myTransform = transform;
		
		defaultParent	= myTransform.parent;
		defaultPosition = myTransform.position;
		defaultRotation = myTransform.rotation;
		
		initialPosition = myTransform.position;
		
		shakeTimer = 0f;
	}
	
	void Update()
	{
		if (shakeTimer > 0f && !MonoSingleton<GamePlayManager>.Instance.Paused)
		{	
			float x = Random.Range(0f, shakeTimer);		
			float y = Random.Range(0f, shakeTimer);
			float z = Random.Range(0f, shakeTimer);
			
			myTransform.position = initialPosition + new Vector3(x, y, z);
			
			shakeTimer -= Time.deltaTime;
			
			if (shakeTimer <= 0f)
			{
				shakeTimer = 0f;
				myTransform.position = initialPosition;
			}
		}
	}
	
	public void Shake(float shake)
	{
		shakeTimer = shake;
	}

	public void Dock(Transform target)
	{
		if (target != null)
		{
			myTransform.parent = target;
			myTransform.localPosition = Vector3.zero;
			myTransform.localRotation = Quaternion.identity;
			
			// The shake centre follows the dock point.
			initialPosition = target.position;
		}
		else
		{
			myTransform.parent 		  = defaultParent;
			// defaultPosition and defaultRotation were captured in world space and are restored there.
			myTransform.position = defaultPosition;
			myTransform.rotation = defaultRotation;
		
			initialPosition = defaultPosition;
		}
	}
}
