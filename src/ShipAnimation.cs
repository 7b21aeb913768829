/*
 * Rocks the object around its starting local pose: a tilt about its up axis and a shift along its
 * forward axis.
 */
using UnityEngine;

public class ShipAnimation : MonoBehaviour
{
	public float tiltAngle = 5.0f;
	public float shiftOffset = 0.1f;
	public float speed = 1.0f;

	private Transform myTransform;
	private Vector3 defaultPosition;
	private Quaternion defaultRotation;
	private float timer;

	void Awake()
	{
		myTransform = transform;

		defaultPosition = myTransform.localPosition;
		defaultRotation = myTransform.localRotation;

		// A random start phase between 0 and 1 keeps ships out of step.
		timer = Random.value;
	}

	void Update()
	{
		timer += Time.deltaTime * speed;

		float angle = tiltAngle * Mathf.Sin(timer*Mathf.PI*2.0f);
		// At 1.7π instead of 2π, the shift drifts out of phase with the tilt.
		float shift = shiftOffset * Mathf.Sin(timer*Mathf.PI*1.7f);
		
		myTransform.localPosition = defaultPosition + (myTransform.forward * shift);
		myTransform.localRotation = defaultRotation * Quaternion.AngleAxis(angle, myTransform.up);
	}
}
