using UnityEngine;

public class SpinAnimation : MonoBehaviour
{
    public float speed = 1.0f;
    
    Transform myTransform;

    // Use this for initialization
    void Awake()
    {
        myTransform = transform;
    }

	// Update is called once per frame
	void Update()
	{
		// Turns around the object's own up axis at speed times elapsed time each frame.
		myTransform.RotateAround(myTransform.up, speed * Time.deltaTime);
	}
}
