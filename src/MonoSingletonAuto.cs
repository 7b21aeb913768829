using UnityEngine;

/// <summary>
/// This class is used to create singletons via script at a specific time during execution.
/// Use this class for singletons created in scripts that wish to survive level loads.
/// </summary>
/// <typeparam name="T"></typeparam>
public abstract class MonoSingletonAuto<T> : MonoBehaviour where T : MonoSingletonAuto<T> {
    private static T _instance;

    public static T Instance {
        get {
            if (_instance == null) {
                _instance = FindObjectOfType(typeof(T)) as T;
    
                if (_instance == null) { 
                    // Instantiate singleton.
                    var singletonObject = new GameObject("_" + typeof(T).ToString());		
                    _instance = singletonObject.AddComponent<T>();
                    DontDestroyOnLoad(singletonObject);
                }
            }
            return _instance;
        }
    }

    public static void CreateInstance() {
        if(_instance == null) {
            // Reading Instance forces the search or creation; the id itself is unused.
            Instance.GetInstanceID();
        }
    }
    
    public static bool DoesInstanceExist() {
        // Unlike Instance, this neither searches nor creates. It returns false until Instance has
        // been read, even if a component is in the scene.
        return _instance != null;
    }
}
