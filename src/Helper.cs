using UnityEngine;
using System;

public static class Helper {
    public static void SetVisible(GameObject gameObject, bool visible) {
		// Only renderers are toggled; the objects stay active and their scripts keep running.
		// Inactive children are not included.
		Renderer[] renderers = gameObject.GetComponentsInChildren<Renderer>();
		foreach(Renderer renderer in renderers) {
			renderer.enabled = visible;
		}
	}
	
	public static void ActivateParticleSystems(GameObject gameObject, bool activate) {
		ParticleSystem[] particleSystems = gameObject.GetComponentsInChildren<ParticleSystem>();
		foreach(ParticleSystem ps in particleSystems) {
			if(activate) {
				ps.Play();
			}
			else {
				ps.Stop();
			}
		}
	}

	/* 
	 * Check if a flag has been set.
	 */
	public static bool HasFlag<T>(Enum type, T value) {
	    // Unboxing to int requires enums backed by int, otherwise it throws InvalidCastException.
	    // Returns true when every bit of value is set in type; a value of 0 always gives true.
	    return (((int)((object)type) & (int)((object)value)) == (int)((object)value));
	}
	
	/* 
	 * Get the location of a point projected on a plane.
	 */
	public static Vector3 ProjectPointOnPlane(Plane plane, Vector3 point) {
		float distance = plane.GetDistanceToPoint(point);
		// The distance is signed, so points on either side of the plane land on it.
		Vector3 projectedPoint = point - plane.normal * distance;
		return projectedPoint;
	}
	
    /// <summary>
    /// Changes the layer.
    /// </summary>
    /// <param name='gameObject'>
    /// Game object.
    /// </param>
    /// <param name='layerName'>
    /// Layer name.
    /// </param>
	public static void ChangeLayer(GameObject gameObject, string layerName) {
		// Passing true includes inactive children. NameToLayer returns -1 for an undefined layer
		// name.
		Transform[] transforms = gameObject.GetComponentsInChildren<Transform>(true);

		int layer = LayerMask.NameToLayer(layerName);

		foreach(Transform transform in transforms) {
			transform.gameObject.layer = layer;
		}
	}	

	/// <summary>
	/// Helper to handle conversion between screen & NGUI spaces.
	/// This is used typically during world space to screen space conversion.
	/// </summary>
	/// <param name="screenPosition">Screen position.</param>
	/// <returns>Position in NGUI space.</returns>
	public static Vector3 ScreenSpaceToNGUISpace(Vector3 screenPosition) {
		// Moves the origin to the screen centre and scales to the first UIRoot's manualHeight, so
		// UIRoot.list must not be empty. For example, manualHeight 720 on a 2560x1440 screen gives
		// a factor of 0.5, and the screen point (2560, 1440) becomes (640, 360).
		float scalingFactor = (float)UIRoot.list[0].manualHeight / (float)Screen.height;
		float x = (screenPosition.x - Screen.width * 0.5f) * scalingFactor;
		float y = (screenPosition.y - Screen.height * 0.5f) * scalingFactor;

		return new Vector3(x, y, 0.0f);
	}
}
