/*
 * Spawns visual-effect prefabs by name under this object and moves every part of each onto the
 * world, 3D UI or 2D HUD layer. Awake resolves the three layer names to indices once. The three
 * Create methods differ only in the layer index they pass to CreateEffectInternal.
 */
using UnityEngine;

public sealed class VFXManager : MonoSingleton<VFXManager>
{
    public GameObject placeholder;
    public GameObject[] VFX;

    private Transform myTransform;

    public string worldLayer = "Default";
    /// <summary>
    /// Holds the result of LayerMask.NameToLayer, which is -1 when no layer has the given name.
    /// Changing a name field after Awake does not update its index.
    /// </summary>
    private int worldLayerIndex;

    public string UILayer = "UI 3D";
    private int uiLayerIndex;

    public string HUDLayer = "UI 2D";
    private int hudLayerIndex;

    void Awake()
    {
        myTransform = transform;
        worldLayerIndex = LayerMask.NameToLayer(worldLayer);
        uiLayerIndex = LayerMask.NameToLayer(UILayer);
        hudLayerIndex = LayerMask.NameToLayer(HUDLayer);
    }

    public GameObject CreateWorldEffect(string type, Vector3 position, Quaternion rotation)
    {
        return CreateEffectInternal(type, worldLayerIndex, position, rotation);
    }

    public GameObject CreateUIEffect(string type, Vector3 position, Quaternion rotation)
    {
        return CreateEffectInternal(type, uiLayerIndex, position, rotation);
    }

    public GameObject CreateHUDEffect(string type, Vector3 position, Quaternion rotation)
    {
        return CreateEffectInternal(type, hudLayerIndex, position, rotation);
    }

    public void DestroyEffect(GameObject go)
    {
        if (go != null)
        {
            // Unparenting removes the effect from this hierarchy at once, because Destroy takes
            // effect only at the end of the frame.
            go.transform.parent = null;
            Destroy(go);
        }
    }

    private GameObject CreateEffectInternal(string type, int layer, Vector3 position, Quaternion rotation)
    {
        GameObject effect = null;

        foreach (GameObject prefab in VFX)
        {
            if (prefab.name.CompareTo(type) == 0)
            {
                effect = (GameObject)Instantiate(prefab, position, rotation);
                break;
            }
        }

        // An unknown type still yields an object: callers get a placeholder instance instead of
        // null, and a warning is logged.
        if (effect == null)
        {
            DebugLog.Warning("VFX \"{0}\" not found! Using placeholder.", new object[] { type });
            effect = (GameObject)Instantiate(placeholder, position, rotation);
        }

        // set all of the game objects layers
        var transforms = effect.GetComponentsInChildren<Transform>(true);
        // Passing true includes inactive children as well as the root transform, so the whole
        // effect hierarchy ends up on the chosen layer.
        foreach (Transform child in transforms)
        {
            child.gameObject.layer = layer;
        }

        effect.transform.parent = myTransform;

        return effect;
    }
}
