// Engine stand-in (not Unity): cameras, renderers, audio, the animator with clips and events, and
// 2D/3D box colliders with triggers and ray tests. No renderer, sound device or physics engine.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public class Camera : Behaviour
    {
        public float orthographicSize = 5;

        /// <summary>The active camera tagged "MainCamera", or else the first active one.</summary>
        public static Camera main
        {
            get
            {
                // Falls back to the first active camera when none is tagged MainCamera, whereas
                // Unity returns null then.
                var cameras = PlayerLoop.behaviours.OfType<Camera>().Where(c => c.isActiveAndEnabled).ToList();
                return cameras.FirstOrDefault(c => c.CompareTag("MainCamera")) ?? cameras.FirstOrDefault();
            }
        }

        float UnitsPerPixel { get { return 2 * orthographicSize / Screen.height; } }

        /// <summary>
        /// Orthographic and unrotated only: camera rotation and perspective projection are not
        /// handled, unlike Unity.
        /// </summary>
        public Vector3 ScreenToWorldPoint(Vector3 screen)
        {
            Vector3 p = transform.position;
            return new Vector3(p.x + (screen.x - Screen.width / 2f) * UnitsPerPixel, p.y + (screen.y - Screen.height / 2f) * UnitsPerPixel, p.z + screen.z);
        }

        public Vector3 WorldToScreenPoint(Vector3 world)
        {
            Vector3 p = transform.position;
            return new Vector3((world.x - p.x) / UnitsPerPixel + Screen.width / 2f, (world.y - p.y) / UnitsPerPixel + Screen.height / 2f, world.z - p.z);
        }

        public Ray ScreenPointToRay(Vector3 screen) { return new Ray(ScreenToWorldPoint(new Vector3(screen.x, screen.y, 0)), Vector3.forward); }
    }

    public class Canvas : Behaviour
    {
        public Camera worldCamera;
    }

    public class Renderer : Component
    {
        public bool enabled = true;
        public Material sharedMaterial = new Material();
    }

    public class SpriteRenderer : Renderer
    {
        public Sprite sprite;
        public Color color = Color.white;
    }

    [Serializable]
    public class Material
    {
        public Shader shader = new Shader("Sprites/Default");
    }

    public class Shader
    {
        public readonly string name;
        public Shader(string name) { this.name = name; }
        /// <summary>
        /// Always returns a new shader of that name, whereas Unity returns null when no shader has
        /// it.
        /// </summary>
        public static Shader Find(string name) { return new Shader(name); }
    }

    public class ParticleSystem : Component
    {
        public float duration = 1;
        public struct MainModule { public float duration; }
        public MainModule main { get { return new MainModule { duration = duration }; } }
    }

    public class AudioClip : Object { }

    /// <summary>No sound device: it records what plays.</summary>
    public class AudioSource : Behaviour
    {
        public static readonly List<AudioClip> played = new List<AudioClip>();
        public AudioClip clip;
        public bool loop;
        public bool isPlaying { get; private set; }

        public void Play()
        {
            // isPlaying stays true until Stop, even for a clip that does not loop; in Unity it
            // turns false when the clip ends.
            isPlaying = clip != null;
            if (clip != null) played.Add(clip);
        }

        public void Stop() { isPlaying = false; }
        public void PlayOneShot(AudioClip oneShot) { played.Add(oneShot); }
    }

    /// <summary>A clip of an Animator: the parameter (trigger or bool) that plays it, its length and its events.</summary>
    [Serializable]
    public class AnimationClipInfo
    {
        public string name;
        /// <summary>An int parameter that must hold conditionValue for this clip to play (none if null).</summary>
        public string conditionParameter;
        public int conditionValue;
        public float length = 1;
        public bool loop;
        public List<(float time, string function)> events = new List<(float, string)>();
    }

    public struct AnimatorStateInfo
    {
        public int fullPathHash;
        public float normalizedTime;
        public float length;
    }

    /// <summary>
    /// Plays the clip attached to a trigger or bool when it is set, else the default clip; a clip's
    /// events call their functions on this GameObject as it passes their time.
    /// </summary>
    public class Animator : Behaviour
    {
        public List<AnimationClipInfo> clips = new List<AnimationClipInfo>();
        public string defaultClip;
        public float speed = 1;
        readonly Dictionary<string, object> parameters = new Dictionary<string, object>();
        AnimationClipInfo current;
        float clipTime;
        bool holding;

        static Animator()
        {
            PlayerLoop.frameSteps.Add(() =>
            {
                foreach (Animator a in PlayerLoop.behaviours.OfType<Animator>().Where(a => a.isActiveAndEnabled).ToList()) a.Step(Time.deltaTime);
            });
        }

        internal override void EnableChanged(bool nowEnabled) { if (nowEnabled) PlayClip(Resting(), 0); }

        public string currentClipName { get { return current?.name; } }

        public void SetBool(string name, bool value)
        {
            parameters[name] = value;
            AnimationClipInfo clip = Clip(name);
            if (clip == null) return;
            if (value && current != clip) PlayClip(clip, 0);
            else if (!value && current == clip) PlayClip(Resting(), 0);
        }

        public bool GetBool(string name) { return parameters.TryGetValue(name, out var v) && v is bool b && b; }
        public void SetInteger(string name, int value) { parameters[name] = value; }
        public int GetInteger(string name) { return parameters.TryGetValue(name, out var v) && v is int i ? i : 0; }
        public void SetFloat(string name, float value) { parameters[name] = value; }

        /// <summary>
        /// Plays the clip at once and stores nothing, whereas Unity keeps a trigger set until a
        /// transition consumes it.
        /// </summary>
        public void SetTrigger(string name)
        {
            AnimationClipInfo clip = Clip(name);
            if (clip != null) PlayClip(clip, 0);
        }

        public void Play(string stateName, int layer, float normalizedTime)
        {
            AnimationClipInfo clip = string.IsNullOrEmpty(stateName) ? current : Clip(stateName);
            if (clip != null) PlayClip(clip, normalizedTime);
        }

        public void Play(int fullPathHash, int layer, float normalizedTime)
        {
            AnimationClipInfo clip = clips.FirstOrDefault(c => Animator.StringToHash(c.name) == fullPathHash) ?? current;
            if (clip != null) PlayClip(clip, normalizedTime);
        }

        public AnimatorStateInfo GetCurrentAnimatorStateInfo(int layer)
        {
            // fullPathHash hashes the clip name alone, where Unity's includes the layer path.
            // normalizedTime restarts at 0 on each loop instead of counting loops as Unity's does.
            return new AnimatorStateInfo
            {
                fullPathHash = current == null ? 0 : StringToHash(current.name),
                normalizedTime = current == null ? 0 : clipTime / current.length,
                length = current == null ? 0 : current.length
            };
        }

        /// <summary>
        /// Uses String.GetHashCode, not Unity's hash function.
        /// </summary>
        public static int StringToHash(string name) { return name == null ? 0 : name.GetHashCode(); }

        AnimationClipInfo Clip(string name)
        {
            return clips.FirstOrDefault(c => c.name == name && (c.conditionParameter == null || GetInteger(c.conditionParameter) == c.conditionValue));
        }

        /// <summary>What plays when no trigger clip does: a clip whose bool is set, else the default.</summary>
        AnimationClipInfo Resting()
        {
            return clips.Where(c => GetBool(c.name)).Select(c => Clip(c.name)).FirstOrDefault(c => c != null) ?? Clip(defaultClip);
        }

        void PlayClip(AnimationClipInfo clip, float normalizedTime)
        {
            current = clip;
            holding = false;
            clipTime = clip == null ? 0 : normalizedTime * clip.length;
        }

        void Step(float deltaTime)
        {
            if (current == null || holding) return;
            AnimationClipInfo playing = current;
            float from = clipTime;
            clipTime += deltaTime * speed;
            foreach (var e in playing.events.Where(e => e.time > from && e.time <= clipTime || from == 0 && e.time == 0).ToList())
            {
                gameObject.SendMessage(e.function);
                if (current != playing || destroyed) return;
            }
            if (clipTime < playing.length) return;
            if (playing.loop) clipTime = 0;
            else if (GetBool(playing.name)) holding = true;
            else PlayClip(Resting(), 0);
        }
    }

    public static class LayerMask
    {
        /// <summary>
        /// Only Default is known until Define is called, whereas Unity also has built-in layers
        /// such as UI.
        /// </summary>
        static readonly Dictionary<string, int> layers = new Dictionary<string, int> { { "Default", 0 } };

        /// <summary>The host declares the project's layers.</summary>
        public static void Define(string name, int layer) { layers[name] = layer; }

        public static int NameToLayer(string name) { return layers.TryGetValue(name, out var l) ? l : -1; }
    }

    public class Collider2D : Behaviour
    {
        public bool isTrigger;
        public Vector2 offset;
        public virtual Vector2 size { get; set; } = Vector2.one;

        internal bool Contains(Vector2 point)
        {
            Bounds(out Vector2 min, out Vector2 max);
            return point.x >= min.x && point.x <= max.x && point.y >= min.y && point.y <= max.y;
        }

        internal void Bounds(out Vector2 min, out Vector2 max)
        {
            Vector2 center = transform.TransformPoint(offset);
            Vector3 s = transform.lossyScale;
            Vector2 half = new Vector2(Math.Abs(size.x * s.x), Math.Abs(size.y * s.y)) / 2;
            min = center - half;
            max = center + half;
        }

        internal bool Overlaps(Collider2D other)
        {
            Bounds(out Vector2 aMin, out Vector2 aMax);
            other.Bounds(out Vector2 bMin, out Vector2 bMax);
            return aMin.x <= bMax.x && bMin.x <= aMax.x && aMin.y <= bMax.y && bMin.y <= aMax.y;
        }
    }

    public class BoxCollider2D : Collider2D
    {
        public Vector2 boxSize = Vector2.one;
        public override Vector2 size { get { return boxSize; } set { boxSize = value; } }
    }

    public struct RaycastHit2D
    {
        public Collider2D collider;
        public Transform transform { get { return collider == null ? null : collider.transform; } }
        public static implicit operator bool(RaycastHit2D hit) { return hit.collider != null; }
    }

    public static class Physics2D
    {
        static readonly HashSet<(int, int)> ignored = new HashSet<(int, int)>();
        static HashSet<(Collider2D, Collider2D)> touching = new HashSet<(Collider2D, Collider2D)>();

        public static void IgnoreLayerCollision(int layer1, int layer2, bool ignore = true)
        {
            if (ignore) { ignored.Add((layer1, layer2)); ignored.Add((layer2, layer1)); }
            else { ignored.Remove((layer1, layer2)); ignored.Remove((layer2, layer1)); }
        }

        static List<Collider2D> Active() { return PlayerLoop.behaviours.OfType<Collider2D>().Where(c => c.isActiveAndEnabled).ToList(); }

        /// <summary>With no direction: the collider holding the point, the one nearest the camera first.</summary>
        public static RaycastHit2D Raycast(Vector2 origin, Vector2 direction, float distance = float.PositiveInfinity)
        {
            // Direction and distance are ignored, while Unity casts along the direction.
            Collider2D hit = Active().Where(c => c.Contains(origin)).OrderBy(c => c.transform.position.z).FirstOrDefault();
            return new RaycastHit2D { collider = hit };
        }

        /// <summary>Enter and exit messages for trigger pairs whose layers touch, as each frame's physics step sends them.</summary>
        internal static void StepTriggers()
        {
            // No Rigidbody2D is needed on either collider of a pair, unlike Unity, and every
            // collider is treated as an axis-aligned box.
            List<Collider2D> colliders = Active();
            var now = new HashSet<(Collider2D, Collider2D)>();
            for (int i = 0; i < colliders.Count; i++)
            {
                for (int j = i + 1; j < colliders.Count; j++)
                {
                    Collider2D a = colliders[i], b = colliders[j];
                    if (!(a.isTrigger || b.isTrigger) || a.gameObject == b.gameObject) continue;
                    if (ignored.Contains((a.gameObject.layer, b.gameObject.layer)) || !a.Overlaps(b)) continue;
                    now.Add(Key(a, b));
                }
            }
            foreach (var pair in now.Where(p => !touching.Contains(p)).ToList()) Send(pair, "OnTriggerEnter2D");
            foreach (var pair in touching.Where(p => !now.Contains(p)).ToList()) Send(pair, "OnTriggerExit2D");
            touching = now;
        }

        static (Collider2D, Collider2D) Key(Collider2D a, Collider2D b)
        {
            return a.GetHashCode() < b.GetHashCode() ? (a, b) : (b, a);
        }

        static void Send((Collider2D a, Collider2D b) pair, string message)
        {
            if (!pair.a.gameObject.destroyed) pair.a.gameObject.SendMessage(message, pair.b);
            if (!pair.b.gameObject.destroyed) pair.b.gameObject.SendMessage(message, pair.a);
        }
    }

    public struct Ray
    {
        public Vector3 origin, direction;
        public Ray(Vector3 origin, Vector3 direction) { this.origin = origin; this.direction = direction.normalized; }
        public Vector3 GetPoint(float distance) { return origin + direction * distance; }
    }

    public struct RaycastHit
    {
        public Vector3 point;
        public float distance;
        public Collider collider;
        public Transform transform { get { return collider == null ? null : collider.transform; } }
    }

    public class Collider : Behaviour { }

    public class BoxCollider : Collider
    {
        public Vector3 center;
        public Vector3 size = Vector3.one;
    }

    public static class Physics
    {
        /// <summary>Every 3D box collider the ray passes through, nearest first.</summary>
        public static RaycastHit[] RaycastAll(Ray ray)
        {
            var hits = new List<RaycastHit>();
            foreach (BoxCollider box in PlayerLoop.behaviours.OfType<BoxCollider>().Where(b => b.isActiveAndEnabled))
            {
                Vector3 c = box.transform.TransformPoint(box.center), s = box.transform.lossyScale;
                Vector3 half = new Vector3(Math.Abs(box.size.x * s.x), Math.Abs(box.size.y * s.y), Math.Abs(box.size.z * s.z)) / 2;
                float near = float.NegativeInfinity, far = float.PositiveInfinity;
                bool miss = false;
                for (int axis = 0; axis < 3 && !miss; axis++)
                {
                    float o = Axis(ray.origin, axis), d = Axis(ray.direction, axis), min = Axis(c, axis) - Axis(half, axis), max = Axis(c, axis) + Axis(half, axis);
                    if (Math.Abs(d) < 1e-7f) { miss = o < min || o > max; continue; }
                    float t1 = (min - o) / d, t2 = (max - o) / d;
                    near = Math.Max(near, Math.Min(t1, t2));
                    far = Math.Min(far, Math.Max(t1, t2));
                    miss = near > far || far < 0;
                }
                // A ray that starts inside a box hits it at distance 0, whereas Unity's raycasts
                // do not detect colliders that contain their origin.
                if (!miss)
                {
                    float distance = Math.Max(near, 0);
                    hits.Add(new RaycastHit { point = ray.GetPoint(distance), distance = distance, collider = box });
                }
            }
            // Sorted nearest first, while Unity's RaycastAll promises no order.
            return hits.OrderBy(h => h.distance).ToArray();
        }

        static float Axis(Vector3 v, int axis) { return axis == 0 ? v.x : axis == 1 ? v.y : v.z; }
    }
}
