/*
 * Caches its own collider and transform on wake so other scripts can read them.
 */
using UnityEngine;

public class Avatar : MonoBehaviour
{
	public Collider myCollider;
	public Transform myTransform;

	void Awake()
	{
		myCollider = collider;
		myTransform = transform;
	}
}
