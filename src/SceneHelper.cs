using UnityEngine;

/// <summary>
/// Removes itself on Start; gameState is only read as an inspector value before that.
/// </summary>
public class SceneHelper : MonoBehaviour {

    public GameStateManager.State gameState;

	// Use this for initialization
	void Start ()
    {
        Destroy(this.gameObject);
	}
}
