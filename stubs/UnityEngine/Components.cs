// Stand-in for Unity's built-in components: Camera (perspective and orthographic projection from
// Screen), colliders with ray casts and world bounds, Rigidbody (for trigger contacts), renderers,
// materials, meshes, particles, Animation (a clip plays for its length and fires its events) and
// Animator (parameters and the current state, with the time since it was played).
// Nothing is drawn.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public class Camera : Behaviour
    {
        public float fieldOfView { get; set; } = 60f;
        public float fov { get { return fieldOfView; } set { fieldOfView = value; } }
        public float nearClipPlane { get; set; } = 0.3f;
        public bool orthographic { get; set; }
        public float orthographicSize { get; set; } = 5f;
        public Rect rect { get; set; } = new Rect(0, 0, 1, 1);
        public float depth { get; set; }

        public static Camera main
        {
            get
            {
                return (Camera)FindObjectsOfType(typeof(Camera)).FirstOrDefault(c => ((Camera)c).enabled && ((Camera)c).CompareTag("MainCamera"));
            }
        }

        public float aspect { get { return Screen.height == 0 ? 1 : Screen.width * rect.width / (Screen.height * rect.height); } }

        float HalfHeight(float depth)
        {
            return orthographic ? orthographicSize : depth * (float)Math.Tan(fieldOfView * 0.5f * Mathf.Deg2Rad);
        }

        public Vector3 WorldToViewportPoint(Vector3 p)
        {
            Vector3 l = Quaternion.Inverse(transform.rotation) * (p - transform.position);
            float h = HalfHeight(l.z), w = h * aspect;
            if (h == 0) return new Vector3(0.5f, 0.5f, l.z);
            return new Vector3(0.5f + l.x / w * 0.5f, 0.5f + l.y / h * 0.5f, l.z);
        }

        public Vector3 ViewportToWorldPoint(Vector3 v)
        {
            float h = HalfHeight(v.z), w = h * aspect;
            var l = new Vector3((v.x - 0.5f) * 2 * w, (v.y - 0.5f) * 2 * h, v.z);
            return transform.position + transform.rotation * l;
        }

        public Vector3 ViewportToScreenPoint(Vector3 v)
        {
            return new Vector3((rect.x + v.x * rect.width) * Screen.width, (rect.y + v.y * rect.height) * Screen.height, v.z);
        }

        public Vector3 ScreenToViewportPoint(Vector3 s)
        {
            return new Vector3((s.x / Screen.width - rect.x) / rect.width, (s.y / Screen.height - rect.y) / rect.height, s.z);
        }

        public Vector3 WorldToScreenPoint(Vector3 p) { return ViewportToScreenPoint(WorldToViewportPoint(p)); }

        public Vector3 ScreenToWorldPoint(Vector3 s) { return ViewportToWorldPoint(ScreenToViewportPoint(s)); }

        public Ray ScreenPointToRay(Vector3 s)
        {
            Vector3 v = ScreenToViewportPoint(s);
            Vector3 near = ViewportToWorldPoint(new Vector3(v.x, v.y, nearClipPlane));
            Vector3 far = ViewportToWorldPoint(new Vector3(v.x, v.y, nearClipPlane + 1));
            return new Ray(near, far - near);
        }
    }

    public class Collider : Component
    {
        public bool enabled { get; set; } = true;
        public bool isTrigger { get; set; }

        public virtual Bounds bounds { get { return new Bounds(transform.position, Vector3.zero); } }

        public Rigidbody attachedRigidbody
        {
            get
            {
                for (Transform t = transform; t != null; t = t.parent)
                    if (t.GetComponent<Rigidbody>() is Rigidbody r) return r;
                return null;
            }
        }

        public bool Raycast(Ray ray, out RaycastHit hitInfo, float distance)
        {
            hitInfo = new RaycastHit();
            if (!enabled || !gameObject.activeInHierarchy) return false;
            if (!Hit(ray, out float t, out Vector3 normal) || t > distance) return false;
            hitInfo = new RaycastHit { point = ray.GetPoint(t), normal = normal, distance = t, collider = this };
            return true;
        }

        internal virtual bool Hit(Ray ray, out float t, out Vector3 normal)
        {
            return HitBox(ray, new Vector3(0, 0, 0), Vector3.zero, out t, out normal);
        }

        /// <summary>Ray against a box given in this object's local space.</summary>
        internal bool HitBox(Ray ray, Vector3 center, Vector3 size, out float t, out Vector3 normal)
        {
            t = 0; normal = Vector3.zero;
            Vector3 o = transform.InverseTransformPoint(ray.origin);
            Vector3 d = transform.InverseTransformPoint(ray.origin + ray.direction) - o;
            float tmin = float.NegativeInfinity, tmax = float.PositiveInfinity;
            int axis = 0; float sign = 1;
            for (int i = 0; i < 3; i++)
            {
                float min = center[i] - size[i] / 2, max = center[i] + size[i] / 2;
                if (Math.Abs(d[i]) < 1e-9f)
                {
                    if (o[i] < min || o[i] > max) return false;
                    continue;
                }
                float t1 = (min - o[i]) / d[i], t2 = (max - o[i]) / d[i];
                float s = -1;
                if (t1 > t2) { float x = t1; t1 = t2; t2 = x; s = 1; }
                if (t1 > tmin) { tmin = t1; axis = i; sign = s; }
                tmax = Math.Min(tmax, t2);
                if (tmin > tmax) return false;
            }
            if (tmax < 0) return false;
            // A ray that starts inside the box takes the point where it leaves (tmax) as its hit;
            // Unity's physics ray casts report no hit on a collider they start inside.
            float tl = tmin >= 0 ? tmin : tmax;
            Vector3 local = o + d * tl;
            Vector3 n = Vector3.zero; n[axis] = sign;
            normal = transform.TransformDirection(n).normalized;
            t = Vector3.Distance(ray.origin, transform.TransformPoint(local));
            return true;
        }

        internal Bounds WorldBounds(Vector3 center, Vector3 size)
        {
            var b = new Bounds(transform.TransformPoint(center), Vector3.zero);
            for (int i = 0; i < 8; i++)
            {
                var corner = new Vector3((i & 1) == 0 ? -0.5f : 0.5f, (i & 2) == 0 ? -0.5f : 0.5f, (i & 4) == 0 ? -0.5f : 0.5f);
                b.Encapsulate(transform.TransformPoint(center + Vector3.Scale(corner, size)));
            }
            return b;
        }
    }

    /// <summary>Physics body: here only what it does for triggers, taking the contacts of the
    /// colliders under it.</summary>
    public class Rigidbody : Component
    {
        public bool isKinematic { get; set; }
    }

    public class BoxCollider : Collider
    {
        public Vector3 center { get; set; } = Vector3.zero;
        public Vector3 size { get; set; } = Vector3.one;
        public override Bounds bounds { get { return WorldBounds(center, size); } }
        internal override bool Hit(Ray ray, out float t, out Vector3 normal) { return HitBox(ray, center, size, out t, out normal); }
    }

    public class SphereCollider : Collider
    {
        public Vector3 center { get; set; } = Vector3.zero;
        public float radius { get; set; } = 0.5f;

        float WorldRadius { get { Vector3 s = transform.lossyScale; return radius * Math.Max(Math.Abs(s.x), Math.Max(Math.Abs(s.y), Math.Abs(s.z))); } }

        public override Bounds bounds { get { return new Bounds(transform.TransformPoint(center), Vector3.one * 2 * WorldRadius); } }

        internal override bool Hit(Ray ray, out float t, out Vector3 normal)
        {
            Vector3 c = transform.TransformPoint(center);
            float r = WorldRadius;
            Vector3 oc = ray.origin - c;
            float b = Vector3.Dot(oc, ray.direction), q = oc.sqrMagnitude - r * r;
            float disc = b * b - q;
            t = 0; normal = Vector3.zero;
            if (disc < 0) return false;
            float sq = (float)Math.Sqrt(disc);
            t = -b - sq;
            // As with boxes, a ray from inside the sphere hits its far side here, where Unity
            // reports no hit.
            if (t < 0) t = -b + sq;
            if (t < 0) return false;
            normal = (ray.GetPoint(t) - c).normalized;
            return true;
        }
    }

    /// <summary>Hits the front faces of its mesh's triangles (clockwise seen from the ray), as engine queries skip back faces.</summary>
    public class MeshCollider : Collider
    {
        public Mesh sharedMesh { get; set; }

        public override Bounds bounds
        {
            get
            {
                if (sharedMesh == null || sharedMesh.vertices.Length == 0) return base.bounds;
                var b = new Bounds(transform.TransformPoint(sharedMesh.vertices[0]), Vector3.zero);
                foreach (Vector3 v in sharedMesh.vertices) b.Encapsulate(transform.TransformPoint(v));
                return b;
            }
        }

        internal override bool Hit(Ray ray, out float t, out Vector3 normal)
        {
            t = float.MaxValue; normal = Vector3.zero;
            if (sharedMesh == null) return false;
            Vector3[] v = sharedMesh.vertices; int[] tri = sharedMesh.triangles;
            bool hit = false;
            for (int i = 0; i + 2 < tri.Length; i += 3)
            {
                Vector3 a = transform.TransformPoint(v[tri[i]]), b = transform.TransformPoint(v[tri[i + 1]]), c = transform.TransformPoint(v[tri[i + 2]]);
                Vector3 e1 = b - a, e2 = c - a, p = Vector3.Cross(ray.direction, e2);
                float det = Vector3.Dot(e1, p);
                if (det < 1e-9f) continue;
                Vector3 s = ray.origin - a;
                float u = Vector3.Dot(s, p) / det;
                if (u < 0 || u > 1) continue;
                Vector3 q = Vector3.Cross(s, e1);
                float w = Vector3.Dot(ray.direction, q) / det;
                if (w < 0 || u + w > 1) continue;
                float d = Vector3.Dot(e2, q) / det;
                if (d >= 0 && d < t) { t = d; normal = Vector3.Cross(e1, e2).normalized; hit = true; }
            }
            return hit;
        }
    }

    public class Shader : Object
    {
        /// <summary>
        /// Any name gives a new shader and never null; Unity returns null for a shader it cannot
        /// find.
        /// </summary>
        public static Shader Find(string name) { return new Shader { name = name }; }
    }

    public class Texture : Object
    {
        public int width { get; set; }
        public int height { get; set; }
    }

    public class Texture2D : Texture
    {
        public Texture2D(int width, int height) { this.width = width; this.height = height; }
    }

    public class Material : Object
    {
        public Material(Shader shader) { this.shader = shader; }
        public Material(Material source) { shader = source.shader; color = source.color; mainTexture = source.mainTexture; mainTextureOffset = source.mainTextureOffset; name = source.name; }
        public Shader shader { get; set; }
        public Color color { get; set; } = Color.white;
        public Texture mainTexture { get; set; }
        public Vector2 mainTextureOffset { get; set; }
    }

    public class Renderer : Component
    {
        Material[] shared = { new Material((Shader)null) };
        bool instanced;

        public bool enabled { get; set; } = true;
        /// <summary>
        /// A box of zero size at the object's position here; Unity's renderer bounds enclose the
        /// whole rendered object in world space.
        /// </summary>
        public Bounds bounds { get { return new Bounds(transform.position, Vector3.zero); } }

        /// <summary>Like Unity, the first read gives this renderer its own copies of the materials.</summary>
        public Material[] materials
        {
            get
            {
                if (!instanced) { shared = shared.Select(m => m == null ? null : new Material(m)).ToArray(); instanced = true; }
                return shared;
            }
            set { shared = value; instanced = true; }
        }

        public Material material
        {
            get { return materials.Length > 0 ? materials[0] : null; }
            set { materials = new[] { value }; }
        }

        internal override void OnCloned() { shared = (Material[])shared.Clone(); instanced = false; }
    }

    public class MeshRenderer : Renderer { }

    public class TrailRenderer : Renderer
    {
        public float time { get; set; } = 5f;
    }

    public class Mesh : Object
    {
        public Vector3[] vertices { get; set; } = new Vector3[0];
        public Vector3[] normals { get; set; } = new Vector3[0];
        public Vector2[] uv { get; set; } = new Vector2[0];
        public int[] triangles { get; set; } = new int[0];
        public Color[] colors { get; set; } = new Color[0];
        /// <summary>
        /// It changes here only through RecalculateBounds; Unity also recomputes the bounds when
        /// triangles are assigned, and lets them be set.
        /// </summary>
        public Bounds bounds { get; private set; }

        public void Clear() { vertices = new Vector3[0]; normals = new Vector3[0]; uv = new Vector2[0]; triangles = new int[0]; colors = new Color[0]; }

        public void RecalculateBounds()
        {
            if (vertices.Length == 0) { bounds = new Bounds(); return; }
            var b = new Bounds(vertices[0], Vector3.zero);
            foreach (Vector3 v in vertices) b.Encapsulate(v);
            bounds = b;
        }

        public void RecalculateNormals()
        {
            var n = new Vector3[vertices.Length];
            for (int i = 0; i + 2 < triangles.Length; i += 3)
            {
                Vector3 a = vertices[triangles[i]], b = vertices[triangles[i + 1]], c = vertices[triangles[i + 2]];
                Vector3 f = Vector3.Cross(b - a, c - a);
                n[triangles[i]] += f; n[triangles[i + 1]] += f; n[triangles[i + 2]] += f;
            }
            normals = n.Select(v => v.normalized).ToArray();
        }

        public void Optimize() { }
    }

    public class MeshFilter : Component
    {
        Mesh shared;
        public Mesh sharedMesh { get { return shared; } set { shared = value; } }
        /// <summary>
        /// The getter hands back the shared mesh itself, or a new empty one when none is set; Unity
        /// gives the filter its own copy on the first read, so changes made here also reach every
        /// other holder of that mesh.
        /// </summary>
        public Mesh mesh { get { return shared ?? (shared = new Mesh()); } set { shared = value; } }
    }

    public class ParticleSystem : Component
    {
        bool playing;
        float started;

        public float duration { get; set; } = 1f;
        public bool loop { get; set; }
        public bool isPlaying { get { return playing && (loop || Time.time - started < duration); } }
        public void Play() { playing = true; started = Time.time; }
        public void Stop() { playing = false; }
        /// <summary>
        /// Does nothing, so no time is advanced; Unity fast-forwards the system by t seconds.
        /// </summary>
        public void Simulate(float t) { }
        public bool IsAlive() { return isPlaying; }
    }

    public enum WrapMode { Default = 0, Once = 1, Clamp = 1, Loop = 2, PingPong = 4, ClampForever = 8 }
    public enum QueueMode { CompleteOthers, PlayNow }
    public enum PlayMode { StopSameLayer, StopAll }

    public class AnimationClip : Object
    {
        readonly List<AnimationEvent> added = new List<AnimationEvent>();
        public float length { get; set; }
        public WrapMode wrapMode { get; set; }
        public AnimationEvent[] events { get { return added.ToArray(); } }
        public void AddEvent(AnimationEvent evt) { added.Add(evt); }
    }

    /// <summary>Calls functionName on the animated object when the clip's time passes time.</summary>
    public class AnimationEvent
    {
        public float time { get; set; }
        public string functionName { get; set; }
    }

    public class AnimationState
    {
        public AnimationState(string name, AnimationClip clip) { this.name = name; this.clip = clip; wrapMode = clip.wrapMode; }
        public string name { get; private set; }
        public AnimationClip clip { get; private set; }
        public float length { get { return clip.length; } }
        public float time { get; set; }
        public float speed { get; set; } = 1f;
        public float weight { get; set; } = 1f;
        public bool enabled { get; set; }
        public WrapMode wrapMode { get; set; }

        public float normalizedTime
        {
            get { return length == 0 ? 1 : time / length; }
            set { time = value * length; }
        }

        internal AnimationState Copy() { return new AnimationState(name, clip) { wrapMode = wrapMode, speed = speed }; }
    }

    /// <summary>Legacy animation: a played clip runs for its length (an unknown clip ends at once; on an inactive object it does not start).</summary>
    public class Animation : Behaviour, IEnumerable
    {
        List<AnimationState> states = new List<AnimationState>();
        List<string> queue = new List<string>();

        public AnimationClip clip { get; set; }
        public bool playAutomatically { get; set; } = true;
        public WrapMode wrapMode { get; set; }

        public AnimationState this[string name] { get { return states.FirstOrDefault(s => s.name == name); } }
        public IEnumerator GetEnumerator() { return states.ToArray().GetEnumerator(); }

        public void AddClip(AnimationClip clip, string newName)
        {
            states.RemoveAll(s => s.name == newName);
            states.Add(new AnimationState(newName, clip));
            if (this.clip == null) this.clip = clip;
        }

        public bool isPlaying { get { return states.Any(s => s.enabled) || queue.Count > 0; } }
        public bool IsPlaying(string name) { AnimationState s = this[name]; return s != null && s.enabled; }

        public bool Play() { return clip != null && Play(states.First(s => s.clip == clip).name); }

        public bool Play(string animation)
        {
            AnimationState s = this[animation];
            if (s == null || !gameObject.activeInHierarchy) return false; // an inactive object plays nothing
            foreach (AnimationState o in states) if (o != s) o.enabled = false;
            s.enabled = true; s.time = 0; s.weight = 1;
            return true;
        }

        public bool Play(string animation, PlayMode mode) { return Play(animation); }
        /// <summary>
        /// No fade: the clip starts at full weight and the others stop at once, where Unity blends
        /// between them over fadeLength.
        /// </summary>
        public void CrossFade(string animation) { Play(animation); }
        public void CrossFade(string animation, float fadeLength) { Play(animation); }
        public void CrossFade(string animation, float fadeLength, PlayMode mode) { Play(animation); }

        public AnimationState CrossFadeQueued(string animation) { return CrossFadeQueued(animation, 0.3f, QueueMode.CompleteOthers); }
        public AnimationState CrossFadeQueued(string animation, float fadeLength) { return CrossFadeQueued(animation, fadeLength, QueueMode.CompleteOthers); }

        public AnimationState CrossFadeQueued(string animation, float fadeLength, QueueMode queue)
        {
            if (queue == QueueMode.PlayNow || !states.Any(s => s.enabled)) Play(animation);
            else this.queue.Add(animation);
            return this[animation];
        }

        public void Blend(string animation, float targetWeight)
        {
            AnimationState s = this[animation];
            if (s == null) return;
            if (!s.enabled) { s.enabled = true; s.time = 0; }
            s.weight = targetWeight;
        }

        /// <summary>
        /// The weight is set at once; Unity moves it toward targetWeight over fadeLength.
        /// </summary>
        public void Blend(string animation, float targetWeight, float fadeLength) { Blend(animation, targetWeight); }

        public void Stop() { foreach (AnimationState s in states) { s.enabled = false; s.time = 0; } queue.Clear(); }
        public void Stop(string name) { AnimationState s = this[name]; if (s != null) { s.enabled = false; s.time = 0; } }
        public void Rewind() { foreach (AnimationState s in states) s.time = 0; }
        public void Rewind(string name) { AnimationState s = this[name]; if (s != null) s.time = 0; }
        /// <summary>
        /// Does nothing, as no pose is kept; Unity applies the enabled states to the object at
        /// once.
        /// </summary>
        public void Sample() { }

        void Start() { if (playAutomatically && clip != null) Play(); }

        void Update()
        {
            foreach (AnimationState s in states.Where(s => s.enabled).ToArray())
            {
                float from = s.time;
                // Looping, ping-pong and clamp-forever states keep adding to time without wrapping
                // it, so each event fires only on the first pass through the clip, where Unity
                // fires it every cycle.
                s.time += Time.deltaTime * s.speed;
                foreach (AnimationEvent e in s.clip.events)
                    if (e.time >= from && e.time < s.time) gameObject.SendMessage(e.functionName, SendMessageOptions.DontRequireReceiver);
                WrapMode mode = s.wrapMode == WrapMode.Default ? wrapMode : s.wrapMode;
                if (mode == WrapMode.Loop || mode == WrapMode.PingPong || mode == WrapMode.ClampForever) continue;
                if (s.time >= s.length) { s.enabled = false; s.time = 0; }
            }
            if (queue.Count > 0 && !states.Any(s => s.enabled))
            {
                string next = queue[0];
                queue.RemoveAt(0);
                Play(next);
            }
        }

        internal override void OnCloned()
        {
            states = states.Select(s => s.Copy()).ToList();
            queue = new List<string>();
        }
    }

    public struct AnimatorStateInfo
    {
        public int nameHash { get; internal set; }
        public float normalizedTime { get; internal set; }
        public float length { get; internal set; }
    }

    /// <summary>Mecanim: keeps its parameters; there is no state machine, so the current state is the
    /// one last given to Play (none at first). It reports the time since then against the length of
    /// the clip added for it, as an Animation's clips are added (no clip: it has ended at once).</summary>
    public class Animator : Behaviour
    {
        Dictionary<string, object> parameters = new Dictionary<string, object>();
        Dictionary<int, AnimationClip> clips = new Dictionary<int, AnimationClip>();
        int stateHash;
        float playedAt;

        public float speed { get; set; } = 1f;

        public static int StringToHash(string name)
        {
            unchecked
            {
                int h = (int)2166136261;
                foreach (char c in name) h = (h ^ c) * 16777619;
                return h;
            }
        }

        public void SetBool(string name, bool value) { parameters[name] = value; }
        public bool GetBool(string name) { return parameters.TryGetValue(name, out object v) && v is bool b && b; }
        public void SetFloat(string name, float value) { parameters[name] = value; }
        public float GetFloat(string name) { return parameters.TryGetValue(name, out object v) && v is float f ? f : 0f; }

        static int StateHash(string stateName) { return StringToHash(stateName.Contains(".") ? stateName : "Base Layer." + stateName); }

        /// <summary>The clip the state plays, whose length the state reports (the controller holds it in Unity).</summary>
        public void AddClip(AnimationClip clip, string stateName) { clips[StateHash(stateName)] = clip; }

        public void Play(string stateName) { stateHash = StateHash(stateName); playedAt = Time.time; }

        public AnimatorStateInfo GetCurrentAnimatorStateInfo(int layerIndex)
        {
            // layerIndex is ignored, so every layer reports the one state last played, and speed
            // is not applied to the time since Play; in Unity each layer has its own state and
            // speed scales playback.
            float length = clips.TryGetValue(stateHash, out AnimationClip clip) ? clip.length : 0f;
            return new AnimatorStateInfo { nameHash = stateHash, length = length, normalizedTime = length == 0 ? 1 : (Time.time - playedAt) / length };
        }

        internal override void OnCloned() { parameters = new Dictionary<string, object>(parameters); clips = new Dictionary<int, AnimationClip>(clips); }
    }

    public struct LayerMask
    {
        public int value;
        static readonly List<string> names = new List<string> { "Default", "TransparentFX", "Ignore Raycast", "", "Water", "UI" };

        public static int NameToLayer(string layerName)
        {
            int i = names.IndexOf(layerName);
            // An unknown name is added as a new layer and its index returned; Unity returns -1 for
            // a layer name that is not defined.
            if (i < 0) { names.Add(layerName); i = names.Count - 1; }
            return i;
        }

        public static implicit operator int(LayerMask mask) { return mask.value; }
        public static implicit operator LayerMask(int v) { return new LayerMask { value = v }; }
    }
}
