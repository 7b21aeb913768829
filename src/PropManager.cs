/*
 * Spawns prop prefabs by name under this object. The first prefab whose name equals type is used,
 * and an unknown name logs an error and returns null.
 */
using UnityEngine;

public sealed class PropManager : MonoSingleton<PropManager>
{
    public GameObject[] props;

    private Transform myTransform;

    void Awake()
    {
        myTransform = transform;
    }

    public GameObject CreateProp(string type, Vector3 position, Quaternion rotation)
    {
        foreach (GameObject prefab in props)
        {
            if (prefab.name.CompareTo(type) == 0)
            {
                var go = (GameObject)Instantiate(prefab, position, rotation);
                go.transform.parent = myTransform;
                return go;
            }
        }

        DebugLog.Error("Prop \"{0}\" not found!", new object[] { type });
        return null;
    }

    public void DestroyProp(GameObject go)
    {
        if (go != null)
        {
            // Unparenting removes the prop from this hierarchy at once, because Destroy takes
            // effect only at the end of the frame.
            go.transform.parent = null;
            Destroy(go);
        }

    }
}
