/*
 * Keeps the object on the far side of the world origin from the camera, at its starting distance,
 * facing away from the origin.
 */
using UnityEngine;

public class GlobeGlow : MonoBehaviour
{
	private Transform myTransform;
	private float distance;

	void Awake()
	{
		myTransform = transform;
		distance = myTransform.position.magnitude;

		CameraController.Instance.RegisterCallback(Update);
	}

	void Update()
	{
		// For example, distance 10 and camera at (0,0,5) give (0,0,-10).
		Vector3 newPosition = CameraController.Instance.myTransform.position.normalized * (-distance);
		Quaternion newRotation = Quaternion.LookRotation(newPosition);

		myTransform.position = newPosition;
		myTransform.rotation = newRotation;
	}
}
