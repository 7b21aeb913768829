using UnityEngine;


/// <summary>
/// Camera used for anchoring purposes.
/// First create an object that will represent the top-left corner of the camera's viewport,
/// and another one that will represent the bottom-right corner. Then simply attach this script
/// to the camera and drag these corners to the appropriate slots.
/// </summary>

[AddComponentMenu("NGUI/UI/Viewport Camera")]
[RequireComponent(typeof(Camera))]
[ExecuteInEditMode]
public class UIViewport : MonoBehaviour
{
	/// <summary>
	/// Camera whose projection converts the two corner markers to screen points; Start falls back
	/// to the main camera.
	/// </summary>
	public Camera sourceCamera;
	public Transform topLeft;
	public Transform bottomRight;
	public float fullSize = 1f;

	Camera mCam;

	void Start ()
	{
		mCam = camera;
		if (sourceCamera == null) sourceCamera = Camera.main;
	}

	/// <summary>
	/// Screen y grows upward, so the bottom-right marker gives the rect's y origin and the top-left
	/// marker the top edge.
	/// </summary>
	void LateUpdate ()
	{
		if (topLeft != null && bottomRight != null)
		{
			Vector3 tl = sourceCamera.WorldToScreenPoint(topLeft.position);
			Vector3 br = sourceCamera.WorldToScreenPoint(bottomRight.position);

			Rect rect = new Rect(tl.x / Screen.width, br.y / Screen.height,
				(br.x - tl.x) / Screen.width, (tl.y - br.y) / Screen.height);

			// Scaling orthographic size by the rect height keeps content at the same on-screen
			// scale as the viewport shrinks.
			float height = fullSize * rect.height;

			// Properties are only assigned when their values differ.
			if (rect != mCam.rect) mCam.rect = rect;
			if (mCam.orthographicSize != height) mCam.orthographicSize = height;
		}
	}
}
