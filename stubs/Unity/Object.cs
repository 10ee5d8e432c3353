// Engine stand-in (not Unity): the object model the game's scripts run on - objects, Unity's null,
// GameObjects with components and a transform hierarchy, Instantiate copying a hierarchy with its
// references remapped, Destroy at the end of the frame, and the lifecycle messages.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine.Events;

namespace UnityEngine
{
    [AttributeUsage(AttributeTargets.Field)] public class SerializeField : Attribute { }
    [AttributeUsage(AttributeTargets.Field)] public class HideInInspector : Attribute { }
    [AttributeUsage(AttributeTargets.Field)] public class HeaderAttribute : Attribute { public HeaderAttribute(string header) { } }
    [AttributeUsage(AttributeTargets.Class)] public class CreateAssetMenuAttribute : Attribute { public string menuName; }

    public class Object
    {
        internal bool destroyed;
        string objectName;

        public virtual string name { get { return objectName; } set { objectName = value; } }

        public static implicit operator bool(Object o) { return !IsNull(o); }
        public static bool operator ==(Object a, Object b)
        {
            bool aNull = IsNull(a), bNull = IsNull(b);
            return aNull || bNull ? aNull && bNull : ReferenceEquals(a, b);
        }
        public static bool operator !=(Object a, Object b) { return !(a == b); }
        static bool IsNull(Object o) { return ReferenceEquals(o, null) || o.destroyed; }

        public static T Instantiate<T>(T original) where T : Object { return (T)Clone(original, null, false, null); }
        public static T Instantiate<T>(T original, Transform parent) where T : Object { return (T)Clone(original, parent, false, null); }
        public static T Instantiate<T>(T original, Transform parent, bool worldPositionStays) where T : Object
        {
            return (T)Clone(original, parent, worldPositionStays, null);
        }
        /// <summary>
        /// The rotation argument is ignored in this stub and only the position reaches Clone. Unity
        /// gives the copy that rotation as well.
        /// </summary>
        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object
        {
            return (T)Clone(original, null, false, position);
        }
        /// <summary>
        /// The rotation is dropped here as well. Unity applies both the position and the rotation
        /// in world space.
        /// </summary>
        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation, Transform parent) where T : Object
        {
            return (T)Clone(original, parent, false, position);
        }

        public static void Destroy(Object obj) { if (!IsNull(obj)) PlayerLoop.QueueDestroy(obj); }
        public static void DontDestroyOnLoad(Object obj)
        {
            GameObject go = obj as GameObject ?? (obj as Component)?.gameObject;
            if (go != null) go.transform.root.gameObject.keepOnLoad = true;
        }

        internal static Object Clone(Object original, Transform parent, bool worldPositionStays, Vector3? position)
        {
            if (IsNull(original)) throw new ArgumentException("The Object you want to instantiate is null.");
            var map = new Dictionary<object, object>(ReferenceEqualityComparer.Instance);
            if (original is ScriptableObject so)
            {
                var copy = (ScriptableObject)Activator.CreateInstance(so.GetType(), true);
                map[so] = copy;
                Serialization.CopyFields(so, copy, map);
                copy.name = so.name + "(Clone)";
                return copy;
            }
            GameObject source = original as GameObject ?? ((Component)original).gameObject;
            GameObject clone = CloneTree(source, map);
            foreach (var pair in map.ToList())
            {
                if (pair.Key is Component c && !(c is Transform))
                {
                    Serialization.CopyFields(c, (Component)pair.Value, map);
                }
            }
            clone.name = source.name + "(Clone)";
            if (parent != null) clone.transform.SetParent(parent, worldPositionStays);
            if (position.HasValue) clone.transform.position = position.Value;
            clone.Activate();
            return original is GameObject ? clone : (Object)map[original];
        }

        static GameObject CloneTree(GameObject source, Dictionary<object, object> map)
        {
            var clone = new GameObject(source.name, source.transform is RectTransform);
            map[source] = clone;
            map[source.transform] = clone.transform;
            clone.tag = source.tag;
            clone.layer = source.layer;
            clone.activeSelf = source.activeSelf;
            clone.transform.CopyLocal(source.transform);
            foreach (Component c in source.components)
            {
                if (c is Transform) continue;
                var copy = (Component)Activator.CreateInstance(c.GetType(), true);
                copy.gameObject = clone;
                clone.components.Add(copy);
                map[c] = copy;
            }
            foreach (Transform child in source.transform.children)
            {
                GameObject childClone = CloneTree(child.gameObject, map);
                childClone.transform.SetParentRaw(clone.transform);
            }
            return clone;
        }

        public override string ToString() { return name; }
    }

    /// <summary>What Unity's serializer would copy: public and [SerializeField] fields.</summary>
    internal static class Serialization
    {
        static readonly Dictionary<Type, FieldInfo[]> fieldCache = new Dictionary<Type, FieldInfo[]>();

        internal static FieldInfo[] SerializedFields(Type type)
        {
            lock (fieldCache)
            {
                if (fieldCache.TryGetValue(type, out var cached)) return cached;
                var fields = new List<FieldInfo>();
                for (Type t = type; t != null && t != typeof(Object); t = t.BaseType)
                {
                    foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    {
                        bool serialized = (f.IsPublic && !f.IsNotSerialized) || f.IsDefined(typeof(SerializeField), true);
                        if (serialized && !f.IsInitOnly && IsSerializableType(f.FieldType)) fields.Add(f);
                    }
                }
                return fieldCache[type] = fields.ToArray();
            }
        }

        static bool IsSerializableType(Type t)
        {
            if (typeof(Delegate).IsAssignableFrom(t) || t.IsInterface || t == typeof(Coroutine) || t == typeof(IEnumerator)) return false;
            if (t.IsGenericType)
            {
                Type g = t.GetGenericTypeDefinition();
                return g == typeof(List<>);
            }
            return true;
        }

        /// <summary>A new object's serialized UnityEvents, lists and arrays are never null.</summary>
        internal static void InitFields(object target)
        {
            foreach (var f in SerializedFields(target.GetType()))
            {
                if (f.GetValue(target) != null) continue;
                Type t = f.FieldType;
                if (typeof(UnityEventBase).IsAssignableFrom(t) && !t.IsAbstract) f.SetValue(target, Activator.CreateInstance(t));
                else if (t.IsArray) f.SetValue(target, Array.CreateInstance(t.GetElementType(), 0));
                else if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>)) f.SetValue(target, Activator.CreateInstance(t));
            }
        }

        internal static void CopyFields(object source, object target, Dictionary<object, object> map)
        {
            foreach (var f in SerializedFields(source.GetType()))
            {
                f.SetValue(target, CopyValue(f.GetValue(source), map));
            }
            InitFields(target);
        }

        static readonly MethodInfo memberwiseClone = typeof(object).GetMethod("MemberwiseClone", BindingFlags.Instance | BindingFlags.NonPublic);

        internal static object CopyValue(object value, Dictionary<object, object> map)
        {
            switch (value)
            {
                case null: return null;
                case Object o: return map.TryGetValue(o, out var mapped) ? mapped : o;
                case UnityEventBase e: return e.CloneRemapped(map);
                case Array a:
                    var array = Array.CreateInstance(a.GetType().GetElementType(), a.Length);
                    for (int i = 0; i < a.Length; i++) array.SetValue(CopyValue(a.GetValue(i), map), i);
                    return array;
                case IList list when value.GetType().IsGenericType:
                    var newList = (IList)Activator.CreateInstance(value.GetType());
                    foreach (var item in list) newList.Add(CopyValue(item, map));
                    return newList;
            }
            Type type = value.GetType();
            // A [Serializable] class is copied shallowly with MemberwiseClone, so its lists and
            // the object references inside it stay shared with the source and are not remapped. A
            // non-serializable reference type is passed on as the same instance. Unity's
            // serializer copies serializable classes deeply and does not copy unserializable ones.
            if (!type.IsValueType && type != typeof(string) && type.IsSerializable) return memberwiseClone.Invoke(value, null);
            return value;
        }
    }

    public class GameObject : Object
    {
        internal readonly List<Component> components = new List<Component>();
        internal bool keepOnLoad, isAsset;
        public bool activeSelf { get; internal set; } = true;
        /// <summary>
        /// This stub accepts any string as the tag. Unity throws for a tag that is not defined in
        /// the project.
        /// </summary>
        public string tag = "Untagged";
        /// <summary>
        /// This stub accepts any int as the layer. Unity only takes layers 0 to 31 and logs an
        /// error otherwise.
        /// </summary>
        public int layer;
        public Transform transform { get; }

        public GameObject() : this("New Game Object") { }
        public GameObject(string name) : this(name, false) { }
        public GameObject(string name, params Type[] componentTypes) : this(name, componentTypes.Contains(typeof(RectTransform)))
        {
            foreach (Type t in componentTypes)
            {
                if (!typeof(Transform).IsAssignableFrom(t)) AddComponent(t);
            }
        }

        internal GameObject(string name, bool rect)
        {
            this.name = name;
            transform = rect ? new RectTransform() : new Transform();
            transform.gameObject = this;
            components.Add(transform);
            PlayerLoop.Register(this);
        }

        public GameObject gameObject { get { return this; } }

        public bool activeInHierarchy
        {
            get { return !destroyed && !isAsset && activeSelf && (transform.parent == null || transform.parent.gameObject.activeInHierarchy); }
        }

        /// <summary>
        /// The root of a prefab, as the host builds it: an asset kept across scene loads that takes no
        /// part in the loop; Instantiate makes live copies. Children are parented before their
        /// components are added.
        /// </summary>
        public static GameObject NewPrefab(string name, bool rect = false)
        {
            var prefab = new GameObject(name, rect) { isAsset = true, keepOnLoad = true };
            return prefab;
        }

        public bool CompareTag(string t) { return tag == t; }

        public void SetActive(bool value)
        {
            if (activeSelf == value) return;
            bool wasActive = activeInHierarchy;
            activeSelf = value;
            if (!wasActive && activeInHierarchy) Activate();
            else if (wasActive && !activeInHierarchy) Deactivate();
        }

        /// <summary>Awake and OnEnable for every behaviour of this hierarchy that is now active.</summary>
        internal void Activate()
        {
            if (!activeInHierarchy) return;
            foreach (Component c in components.ToArray())
            {
                if (c is Behaviour b && !b.destroyed) b.OnBecameActive();
            }
            foreach (Transform child in transform.children.ToArray())
            {
                if (child.gameObject.activeSelf) child.gameObject.Activate();
            }
        }

        internal void Deactivate()
        {
            foreach (Component c in components.ToArray())
            {
                if (c is Behaviour b) b.OnBecameInactive();
            }
            foreach (Transform child in transform.children.ToArray())
            {
                if (child.gameObject.activeSelf) child.gameObject.Deactivate();
            }
        }

        public T GetComponent<T>() { return components.OfType<T>().FirstOrDefault(c => !((Object)(object)c).destroyed); }
        public Component GetComponent(Type type) { return components.FirstOrDefault(c => type.IsInstanceOfType(c) && !c.destroyed); }
        public T[] GetComponents<T>() { return components.OfType<T>().ToArray(); }
        /// <summary>
        /// Inactive children are searched too in this stub. Unity's overload without
        /// includeInactive skips inactive GameObjects.
        /// </summary>
        public T GetComponentInChildren<T>()
        {
            T own = GetComponent<T>();
            if (own != null) return own;
            foreach (Transform child in transform.children)
            {
                T found = child.gameObject.GetComponentInChildren<T>();
                if (found != null) return found;
            }
            return default(T);
        }

        public T AddComponent<T>() where T : Component { return (T)AddComponent(typeof(T)); }
        public Component AddComponent(Type type)
        {
            var c = (Component)Activator.CreateInstance(type, true);
            c.gameObject = this;
            Serialization.InitFields(c);
            components.Add(c);
            if (c is Behaviour b && activeInHierarchy) b.OnBecameActive();
            return c;
        }

        /// <summary>Calls the named method, public or not, on every MonoBehaviour of this object.</summary>
        public void SendMessage(string methodName, object value = null)
        {
            // A method name that no behaviour has is skipped silently here. Unity's default
            // SendMessage logs an error when it finds no receiver.
            foreach (MonoBehaviour b in components.OfType<MonoBehaviour>().ToArray())
            {
                if (!b.destroyed) b.CallMessage(methodName, value);
            }
        }
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }
        public Transform transform { get { return gameObject.transform; } }
        public string tag { get { return gameObject.tag; } set { gameObject.tag = value; } }
        public override string name { get { return gameObject.name; } set { gameObject.name = value; } }

        public T GetComponent<T>() { return gameObject.GetComponent<T>(); }
        public Component GetComponent(Type type) { return gameObject.GetComponent(type); }
        public T GetComponentInChildren<T>() { return gameObject.GetComponentInChildren<T>(); }
        public T[] GetComponents<T>() { return gameObject.GetComponents<T>(); }
        public bool CompareTag(string t) { return gameObject.tag == t; }
        public void SendMessage(string methodName, object value = null) { gameObject.SendMessage(methodName, value); }
    }

    public class Behaviour : Component
    {
        bool isEnabled = true;
        internal bool awoken, started, onEnableSent;

        public bool enabled
        {
            get { return isEnabled; }
            set
            {
                if (isEnabled == value) return;
                isEnabled = value;
                if (gameObject == null || !gameObject.activeInHierarchy) return;
                if (value) SendEnable(); else SendDisable();
            }
        }

        public bool isActiveAndEnabled { get { return isEnabled && !destroyed && gameObject.activeInHierarchy; } }

        internal void OnBecameActive()
        {
            if (!awoken)
            {
                awoken = true;
                PlayerLoop.Track(this);
                CallLifecycle("Awake");
            }
            if (isEnabled && gameObject.activeInHierarchy) SendEnable();
        }

        internal void OnBecameInactive()
        {
            if (this is MonoBehaviour m) m.StopAllCoroutines();
            if (isEnabled) SendDisable();
        }

        void SendEnable()
        {
            if (onEnableSent) return;
            onEnableSent = true;
            EnableChanged(true);
            CallLifecycle("OnEnable");
        }

        void SendDisable()
        {
            if (!onEnableSent) return;
            onEnableSent = false;
            EnableChanged(false);
            CallLifecycle("OnDisable");
        }

        internal virtual void EnableChanged(bool nowEnabled) { }

        internal virtual void CallLifecycle(string message) { }
    }

    public class MonoBehaviour : Behaviour
    {
        static readonly Dictionary<(Type, string), MethodInfo> methodCache = new Dictionary<(Type, string), MethodInfo>();

        internal static MethodInfo FindMethod(Type type, string name)
        {
            lock (methodCache)
            {
                if (methodCache.TryGetValue((type, name), out var m)) return m;
                for (Type t = type; t != null && m == null; t = t.BaseType)
                {
                    m = t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
                        .FirstOrDefault(x => x.Name == name && x.GetParameters().Length <= 1);
                }
                return methodCache[(type, name)] = m;
            }
        }

        internal override void CallLifecycle(string message) { CallMessage(message, null); }

        /// <summary>Runs a message the way the engine does: an exception is logged and the loop goes on.</summary>
        internal object CallMessage(string methodName, object value)
        {
            MethodInfo m = FindMethod(GetType(), methodName);
            if (m == null) return null;
            try
            {
                object[] args = m.GetParameters().Length == 0 ? null : new[] { ConvertArg(value, m.GetParameters()[0].ParameterType) };
                object result = m.Invoke(this, args);
                if (result is IEnumerator routine) StartCoroutine(routine);
                return result;
            }
            catch (TargetInvocationException e)
            {
                Debug.LogException(e.InnerException);
                return null;
            }
        }

        static object ConvertArg(object value, Type type)
        {
            if (value == null || type.IsInstanceOfType(value)) return value;
            return Convert.ChangeType(value, type);
        }

        /// <summary>
        /// The coroutine starts even when the owner is inactive. Unity refuses to start a coroutine
        /// on an inactive GameObject and logs an error.
        /// </summary>
        public Coroutine StartCoroutine(IEnumerator routine)
        {
            var coroutine = new Coroutine(this, routine);
            PlayerLoop.coroutines.Add(coroutine);
            coroutine.Step();
            return coroutine;
        }

        public void StopCoroutine(Coroutine routine)
        {
            if (routine != null) routine.Stop();
        }

        public void StopCoroutine(IEnumerator routine)
        {
            foreach (Coroutine c in PlayerLoop.coroutines.Where(c => c.owner == this && c.root == routine).ToList()) c.Stop();
        }

        public void StopAllCoroutines()
        {
            foreach (Coroutine c in PlayerLoop.coroutines.Where(c => c.owner == this).ToList()) c.Stop();
        }

        public void Invoke(string methodName, float time) { PlayerLoop.invokes.Add(new PlayerLoop.Invocation(this, methodName, Time.time + time)); }
        public void CancelInvoke(string methodName) { PlayerLoop.invokes.RemoveAll(i => i.owner == this && i.method == methodName); }
        public void CancelInvoke() { PlayerLoop.invokes.RemoveAll(i => i.owner == this); }
    }

    public class ScriptableObject : Object
    {
        public static T CreateInstance<T>() where T : ScriptableObject { return (T)CreateInstance(typeof(T)); }
        public static ScriptableObject CreateInstance(Type type)
        {
            var so = (ScriptableObject)Activator.CreateInstance(type, true);
            so.name = type.Name;
            Serialization.InitFields(so);
            MethodInfo awake = MonoBehaviour.FindMethod(type, "Awake");
            awake?.Invoke(so, null);
            MethodInfo onEnable = MonoBehaviour.FindMethod(type, "OnEnable");
            onEnable?.Invoke(so, null);
            return so;
        }
    }

    public class Transform : Component, IEnumerable
    {
        internal readonly List<Transform> children = new List<Transform>();
        Transform parentTransform;
        public Vector3 localPosition;
        public Vector3 localScale = Vector3.one;
        public Quaternion localRotation = Quaternion.identity;

        public Transform parent { get { return parentTransform; } set { SetParent(value, true); } }
        public Transform root { get { return parentTransform == null ? this : parentTransform.root; } }
        public IEnumerator GetEnumerator() { return children.ToList().GetEnumerator(); }

        public Vector3 lossyScale
        {
            get { return parentTransform == null ? localScale : Vector3.Scale(parentTransform.lossyScale, localScale); }
        }

        public Vector3 position
        {
            get { return parentTransform == null ? localPosition : parentTransform.TransformPoint(localPosition); }
            set { localPosition = parentTransform == null ? value : parentTransform.InverseTransformPoint(value); }
        }

        /// <summary>
        /// rotation returns the local rotation whatever the parent, and eulerAngles below does the
        /// same. In Unity both combine the parents' rotations.
        /// </summary>
        public Quaternion rotation { get { return localRotation; } set { localRotation = value; } }
        public Vector3 eulerAngles { get { return localRotation.eulerAngles; } set { localRotation = Quaternion.Euler(value); } }

        /// <summary>Rotation is kept but not applied to points: the game only spins decorations.</summary>
        public Vector3 TransformPoint(Vector3 point) { return position + Vector3.Scale(lossyScale, point); }

        public Vector3 InverseTransformPoint(Vector3 point)
        {
            Vector3 s = lossyScale, d = point - position;
            return new Vector3(s.x == 0 ? 0 : d.x / s.x, s.y == 0 ? 0 : d.y / s.y, s.z == 0 ? 0 : d.z / s.z);
        }

        /// <summary>
        /// The Euler angles are added here. Unity's Rotate multiplies the local rotation by
        /// Quaternion.Euler(eulers), and the two differ once more than one axis turns.
        /// </summary>
        public void Rotate(Vector3 eulers) { localRotation = Quaternion.Euler(localRotation.eulerAngles + eulers); }

        public void SetParent(Transform newParent) { SetParent(newParent, true); }
        public void SetParent(Transform newParent, bool worldPositionStays)
        {
            Vector3 world = position;
            Vector3 worldScale = lossyScale;
            bool wasActive = gameObject.activeInHierarchy;
            SetParentRaw(newParent);
            if (worldPositionStays)
            {
                position = world;
                Vector3 ps = newParent == null ? Vector3.one : newParent.lossyScale;
                localScale = new Vector3(ps.x == 0 ? 0 : worldScale.x / ps.x, ps.y == 0 ? 0 : worldScale.y / ps.y, ps.z == 0 ? 0 : worldScale.z / ps.z);
            }
            if (!wasActive && gameObject.activeInHierarchy) gameObject.Activate();
            else if (wasActive && !gameObject.activeInHierarchy) gameObject.Deactivate();
        }

        internal void SetParentRaw(Transform newParent)
        {
            parentTransform?.children.Remove(this);
            parentTransform = newParent;
            newParent?.children.Add(this);
        }

        internal void CopyLocal(Transform other)
        {
            localPosition = other.localPosition;
            localScale = other.localScale;
            localRotation = other.localRotation;
        }

        public void SetAsLastSibling()
        {
            if (parentTransform == null) return;
            parentTransform.children.Remove(this);
            parentTransform.children.Add(this);
        }

        /// <summary>
        /// Only direct children are matched, by exact name. Unity's Transform.Find also follows
        /// paths such as "a/b".
        /// </summary>
        public Transform Find(string childName) { return children.FirstOrDefault(c => c.name == childName); }
    }

    public class RectTransform : Transform
    {
        /// <summary>
        /// Both anchored positions are simply the local position here. In Unity they are measured
        /// from the anchor reference point, not from the parent's pivot.
        /// </summary>
        public Vector3 anchoredPosition3D { get { return localPosition; } set { localPosition = value; } }
        public Vector2 anchoredPosition { get { return localPosition; } set { localPosition = new Vector3(value.x, value.y, localPosition.z); } }
    }
}
