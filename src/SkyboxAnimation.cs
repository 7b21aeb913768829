using UnityEngine;

public class SkyboxAnimation : MonoBehaviour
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
        // Turns around the camera's up axis, so the sky drifts the same way on screen whatever the
        // camera orientation.
        Vector3 rotationAxis = CameraController.Instance.myTransform.up;
        myTransform.RotateAround(rotationAxis, speed * Time.deltaTime);
    }
}
