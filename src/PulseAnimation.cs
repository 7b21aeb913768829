/*
 * Scales the object uniformly between minScale and maxScale, repeating every 1/speed seconds.
 */
using UnityEngine;

public class PulseAnimation : MonoBehaviour
{
    public float maxScale = 1.0f;
    public float minScale = 0.0f;
	public float speed = 1.0f;
	
	private Transform myTransform;
	private float timer;
	
	void Awake()
	{
		myTransform = transform;
	}
	
	void Update()
	{
		timer += Time.deltaTime;
		// With speed 1, at 0.5 s the sine is 1, giving maxScale.
		float scale = minScale + ((maxScale-minScale) * Mathf.Abs(Mathf.Sin(timer*speed*Mathf.PI)));

		myTransform.localScale = new Vector3(scale, scale, scale);
	}
}
