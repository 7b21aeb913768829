using UnityEngine;

/// <summary>
/// This class gives access to a singleton component that already exists in the scene.
/// </summary>
/// <typeparam name="T"></typeparam>
public abstract class MonoSingleton<T> : MonoBehaviour where T : MonoSingleton<T> {
    private static T _instance;

    public static T Instance {
        get {
            if (_instance == null) {
                // Searches the scene once and caches the result. It never creates a component;
                // with none present it returns null and logs a warning.
                _instance = FindObjectOfType(typeof(T)) as T;
    
                if (_instance == null) {
                    DebugLog.Warning("Singleton {0} not found!", typeof(T).ToString());
                }
            }
            return _instance;
        }
    }

    private void OnDestroy() {
        // Cleared so the next access searches again instead of returning the destroyed object.
        _instance = null;
    }

    private void OnApplicationQuit() {
        _instance = null;
    }

    public static bool DoesInstanceExist() {
        // Goes through Instance, so it searches and logs a warning when none exists.
        return Instance != null;
    }
}
