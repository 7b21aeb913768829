// Stand-in for the NGUI library: widgets keep their text, sprite and colour (nothing is drawn);
// UIEventListener passes OnPress and OnClick messages to its delegates; a tween runs for its
// duration in the frame loop, then calls onFinished.
using System.Collections.Generic;
using UnityEngine;

public static class NGUITools
{
    public static void SetActive(GameObject go, bool state)
    {
        if (go != null) go.SetActive(state);
    }

    /// <summary>A copy of the prefab (or a new object) under the parent, on its layer.</summary>
    public static GameObject AddChild(GameObject parent, GameObject prefab)
    {
        GameObject go = prefab != null ? (GameObject)Object.Instantiate(prefab) : new GameObject("New Game Object");
        if (parent != null)
        {
            Transform t = go.transform;
            t.parent = parent.transform;
            t.localPosition = Vector3.zero;
            t.localRotation = Quaternion.identity;
            t.localScale = Vector3.one;
            go.layer = parent.layer;
        }
        return go;
    }
}

public class UIWidget : MonoBehaviour
{
    public Color color = Color.white;

    public Transform cachedTransform { get { return transform; } }

    public float alpha
    {
        get { return color.a; }
        set { Color c = color; c.a = value; color = c; }
    }

    public bool visible { get { return enabled && gameObject.activeInHierarchy && color.a > 0; } }

    /// <summary>
    /// Does nothing here; in NGUI it snaps the widget's position and sets its size to the pixel
    /// size of its sprite or texture.
    /// </summary>
    public virtual void MakePixelPerfect() { }
}

public class UILabel : UIWidget
{
    public string text = "";
    public Color effectColor = Color.black;
}

public class UISprite : UIWidget
{
    public string spriteName = "";
}

public class UISlicedSprite : UISprite { }

public class UIButton : MonoBehaviour
{
    /// <summary>
    /// Only a field here; in NGUI setting isEnabled also turns the button's collider on or off and
    /// changes its colour state.
    /// </summary>
    public bool isEnabled = true;
}

public class UIEventListener : MonoBehaviour
{
    public delegate void VoidDelegate(GameObject go);
    public delegate void BoolDelegate(GameObject go, bool state);

    public VoidDelegate onClick;
    public BoolDelegate onPress;

    void OnClick() { if (onClick != null) onClick(gameObject); }
    void OnPress(bool isPressed) { if (onPress != null) onPress(gameObject, isPressed); }

    public static UIEventListener Get(GameObject go)
    {
        UIEventListener listener = go.GetComponent<UIEventListener>();
        return listener != null ? listener : go.AddComponent<UIEventListener>();
    }
}

/// <summary>Keeps a widget at a side of the screen; with no renderer there is nothing to place.</summary>
public class UIAnchor : MonoBehaviour
{
    void Update() { }
}

public class UIScrollBar : MonoBehaviour
{
    public float scrollValue;
}

public class UIPanelAlpha : MonoBehaviour
{
    public float alpha = 1f;
    public bool disableCollidersOnFade;
}

public class UIRoot : MonoBehaviour
{
    public static List<UIRoot> list = new List<UIRoot>();
    public int manualHeight = 720;

    void OnEnable() { list.Add(this); }
    void OnDisable() { list.Remove(this); }
}

public abstract class UITweener : MonoBehaviour
{
    public enum Style { Once, Loop, PingPong }

    public delegate void OnFinished(UITweener tween);

    public float duration = 1f;
    public Style style = Style.Once;
    public bool ignoreTimeScale = true;
    public OnFinished onFinished;

    float factor;
    int direction = 1;

    /// <summary>Back to the start of the current direction.</summary>
    public void Reset()
    {
        factor = direction > 0 ? 0f : 1f;
        Sample(factor);
    }

    public void Play(bool forward)
    {
        direction = forward ? 1 : -1;
        enabled = true;
    }

    void Update()
    {
        // With ignoreTimeScale the step is the fixed frame step of the loop; NGUI instead uses the
        // real time that passed since the last frame.
        float delta = ignoreTimeScale ? Engine.FrameStep : Time.deltaTime;
        factor += (duration > 0 ? delta / duration : 1f) * direction;
        if (style == Style.Loop && factor > 1f) factor -= 1f;
        else if (style == Style.PingPong && (factor > 1f || factor < 0f))
        {
            factor = Mathf.Clamp01(factor);
            direction = -direction;
        }
        bool finished = style == Style.Once && (factor >= 1f || factor <= 0f);
        factor = Mathf.Clamp01(factor);
        Sample(factor);
        if (finished)
        {
            enabled = false;
            if (onFinished != null) onFinished(this);
        }
    }

    protected abstract void Sample(float f);
}

public class TweenAlpha : UITweener
{
    public float from = 1f;
    public float to = 1f;
    public float alpha { get; private set; } = 1f;

    protected override void Sample(float f)
    {
        alpha = Mathf.Lerp(from, to, f);
        UIWidget w = GetComponent<UIWidget>();
        if (w != null) w.alpha = alpha;
    }
}

public class TweenScale : UITweener
{
    public Vector3 from = Vector3.one;
    public Vector3 to = Vector3.one;

    public Vector3 scale { get { return transform.localScale; } set { transform.localScale = value; } }

    protected override void Sample(float f) { scale = Vector3.Lerp(from, to, f); }
}

public class TweenRotation : UITweener
{
    public Vector3 from;
    public Vector3 to;

    public Quaternion rotation { get { return transform.localRotation; } set { transform.localRotation = value; } }

    protected override void Sample(float f) { rotation = Quaternion.Slerp(Quaternion.Euler(from), Quaternion.Euler(to), f); }
}
