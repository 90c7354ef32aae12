// Stand-in for the Unity engine (not Unity's code): the object model src/ calls. GameObjects hold
// components, SetActive and enabled run Awake/OnEnable/OnDisable, Destroy runs OnDisable/OnDestroy at
// the end of the frame, and Instantiate copies a hierarchy with its serialized fields.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public class Object
    {
        internal bool destroyed;
        string objectName;

        public virtual string name { get => objectName; set => objectName = value; }

        public static implicit operator bool(Object o) => !IsNull(o);

        static bool IsNull(Object o) => o is null || o.destroyed;

        public static bool operator ==(Object a, Object b)
        {
            if (IsNull(a) || IsNull(b)) return IsNull(a) && IsNull(b);
            return ReferenceEquals(a, b);
        }

        public static bool operator !=(Object a, Object b) => !(a == b);

        public override bool Equals(object other) => other is Object o ? this == o : other == null && IsNull(this);

        public override int GetHashCode() => base.GetHashCode();

        public override string ToString() => $"{name} ({GetType().Name})";

        public static void Destroy(Object obj) => PlayerLoop.QueueDestroy(obj);

        public static T FindObjectOfType<T>() where T : Behaviour => PlayerLoop.behaviours.OfType<T>().FirstOrDefault(b => b.isActiveAndEnabled);

        public static void DontDestroyOnLoad(Object target)
        {
            var go = target as GameObject ?? (target as Component)?.gameObject;
            // This stub marks the root of whatever hierarchy contains the target as persistent.
            // Unity's DontDestroyOnLoad works only on root GameObjects, or on components of root
            // GameObjects.
            if (go != null) go.transform.root.gameObject.persistent = true;
        }

        public static T Instantiate<T>(T original) where T : Object => Instantiate(original, null);

        public static T Instantiate<T>(T original, Transform parent) where T : Object
        {
            var source = original as GameObject ?? (original as Component).gameObject;
            var map = new Dictionary<Object, Object>();
            // The copy keeps the original's name, including the root's name. Unity appends
            // "(Clone)" to the name of the instantiated root.
            var copy = Copier.CloneHierarchy(source, map);
            if (parent != null) copy.transform.SetParent(parent, false);
            copy.RefreshActivation();
            return (T)map[original];
        }
    }

    public class ScriptableObject : Object
    {
        /// <summary>
        /// This stub only constructs the object, so no Awake or OnEnable runs. Unity's
        /// CreateInstance calls both.
        /// </summary>
        public static T CreateInstance<T>() where T : ScriptableObject, new() => new T();
    }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public class RequireComponent : Attribute
    {
        public Type m_Type0;
        public RequireComponent(Type requiredComponent) { m_Type0 = requiredComponent; }
    }

    public sealed class GameObject : Object
    {
        internal readonly List<Component> components = new List<Component>();
        internal bool persistent;
        bool active = true;

        public Transform transform { get; private set; }
        public bool activeSelf => active;
        public bool activeInHierarchy => active && (transform.parent == null || transform.parent.gameObject.activeInHierarchy);
        public GameObject gameObject => this;

        public GameObject(string name = "GameObject", params Type[] components)
        {
            this.name = name;
            var transformType = components.FirstOrDefault(t => typeof(Transform).IsAssignableFrom(t)) ?? typeof(Transform);
            transform = (Transform)Attach(transformType);
            PlayerLoop.objects.Add(this);
            foreach (var type in components)
            {
                if (!typeof(Transform).IsAssignableFrom(type)) AddComponent(type);
            }
        }

        internal Component Attach(Type type)
        {
            var component = (Component)Activator.CreateInstance(type, true);
            component.gameObject = this;
            components.Add(component);
            if (component is Behaviour behaviour) PlayerLoop.behaviours.Add(behaviour);
            return component;
        }

        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));

        public Component AddComponent(Type type)
        {
            foreach (RequireComponent required in type.GetCustomAttributes(typeof(RequireComponent), true))
            {
                if (GetComponent(required.m_Type0) == null) AddComponent(required.m_Type0);
            }
            var component = Attach(type);
            if (component is Behaviour behaviour) behaviour.Refresh();
            return component;
        }

        public Component GetComponent(Type type) => components.FirstOrDefault(c => !c.destroyed && type.IsInstanceOfType(c));

        public T GetComponent<T>() => (T)(object)GetComponent(typeof(T));

        public T[] GetComponents<T>() => components.Where(c => !c.destroyed).OfType<T>().ToArray();

        public T GetComponentInChildren<T>(bool includeInactive = false) => GetComponentsInChildren<T>(includeInactive).FirstOrDefault();

        public T[] GetComponentsInChildren<T>(bool includeInactive = false)
        {
            var found = new List<T>();
            void Walk(Transform t)
            {
                if (!includeInactive && !t.gameObject.activeInHierarchy) return;
                found.AddRange(t.gameObject.GetComponents<T>());
                foreach (var child in t.children) Walk(child);
            }
            Walk(transform);
            return found.ToArray();
        }

        internal void SetActiveSilently(bool value) => active = value;

        public void SetActive(bool value)
        {
            if (active == value) return;
            active = value;
            RefreshActivation();
        }

        /// <summary>
        /// Runs Awake/OnEnable or OnDisable on every behaviour below this object whose state no longer
        /// matches its place in the hierarchy.
        /// </summary>
        internal void RefreshActivation()
        {
            foreach (var component in components.ToArray())
            {
                if (component is Behaviour behaviour) behaviour.Refresh();
            }
            foreach (var child in transform.children.ToArray()) child.gameObject.RefreshActivation();
        }

        /// <summary>Calls the named parameterless method on every behaviour of this object.</summary>
        public void SendMessage(string methodName)
        {
            // A method name that no behaviour declares is skipped silently. By default, Unity's
            // SendMessage logs an error when nothing receives the message.
            foreach (var behaviour in GetComponents<MonoBehaviour>()) behaviour.RunMessage(methodName);
        }
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }
        public Transform transform => gameObject.transform;
        public override string name { get => gameObject.name; set => gameObject.name = value; }

        public T GetComponent<T>() => gameObject.GetComponent<T>();
        public Component GetComponent(Type type) => gameObject.GetComponent(type);
        public T[] GetComponents<T>() => gameObject.GetComponents<T>();
        public T GetComponentInChildren<T>(bool includeInactive = false) => gameObject.GetComponentInChildren<T>(includeInactive);
        public T[] GetComponentsInChildren<T>(bool includeInactive = false) => gameObject.GetComponentsInChildren<T>(includeInactive);
    }

    public class Behaviour : Component
    {
        [SerializeField] bool m_Enabled = true;
        internal bool awoken;
        internal bool started;
        internal bool running;

        public bool enabled
        {
            get => m_Enabled;
            set
            {
                if (m_Enabled == value) return;
                m_Enabled = value;
                Refresh();
            }
        }

        public bool isActiveAndEnabled => running;

        internal void Refresh()
        {
            if (destroyed) return;
            var active = gameObject.activeInHierarchy;
            if (active && !awoken)
            {
                awoken = true;
                RunMessage("Awake");
            }
            if (active && m_Enabled && !running)
            {
                running = true;
                RunMessage("OnEnable");
            }
            else if ((!active || !m_Enabled) && running)
            {
                running = false;
                RunMessage("OnDisable");
            }
        }

        static readonly Dictionary<(Type, string), MethodInfo> messages = new Dictionary<(Type, string), MethodInfo>();

        /// <summary>
        /// Finds the message on the most derived type that declares it, as the engine does, and logs
        /// what it throws instead of passing it on.
        /// </summary>
        internal void RunMessage(string message)
        {
            var key = (GetType(), message);
            if (!messages.TryGetValue(key, out var method))
            {
                for (var type = GetType(); type != null && method == null; type = type.BaseType)
                {
                    method = type.GetMethod(message, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly, null, Type.EmptyTypes, null);
                }
                messages[key] = method;
            }
            if (method == null) return;
            try
            {
                method.Invoke(this, BindingFlags.DoNotWrapExceptions, null, null, null);
            }
            catch (Exception e)
            {
                Debug.LogException(e, this);
            }
        }
    }

    public class Coroutine
    {
        internal IEnumerator routine;
        internal MonoBehaviour owner;
    }

    public class MonoBehaviour : Behaviour
    {
        /// <summary>Runs the routine up to its first yield now, then one step a frame after Update.</summary>
        public Coroutine StartCoroutine(IEnumerator routine)
        {
            // The routine starts even if this behaviour is disabled or its GameObject is inactive.
            // Unity refuses to start a coroutine on an inactive GameObject and logs an error.
            var coroutine = new Coroutine { routine = routine, owner = this };
            if (routine.MoveNext()) PlayerLoop.coroutines.Add(coroutine);
            return coroutine;
        }
    }

    public class Transform : Component
    {
        internal readonly List<Transform> children = new List<Transform>();
        Transform parentTransform;
        [SerializeField] Vector3 m_Position;

        public Vector3 position { get => m_Position; set => m_Position = value; }

        public Transform parent
        {
            get => parentTransform;
            set => SetParent(value, true);
        }

        public Transform root => parentTransform == null ? this : parentTransform.root;

        public int childCount => children.Count;

        public Transform GetChild(int index) => children[index];

        /// <summary>
        /// worldPositionStays is ignored. position is stored only in world space, so children keep
        /// their own positions when a parent moves or changes. In Unity, children follow their
        /// parent through their local positions.
        /// </summary>
        public void SetParent(Transform newParent, bool worldPositionStays = true)
        {
            parentTransform?.children.Remove(this);
            parentTransform = newParent;
            newParent?.children.Add(this);
            gameObject.RefreshActivation();
        }
    }

    public class RectTransform : Transform
    {
        [SerializeField] Vector2 m_AnchorMin;
        [SerializeField] Vector2 m_AnchorMax = Vector2.one;
        [SerializeField] Vector2 m_SizeDelta;

        public Vector2 anchorMin { get => m_AnchorMin; set => m_AnchorMin = value; }
        public Vector2 anchorMax { get => m_AnchorMax; set => m_AnchorMax = value; }
        public Vector2 sizeDelta { get => m_SizeDelta; set => m_SizeDelta = value; }

        /// <summary>Corners of a rect of sizeDelta centred on position: bottom-left, top-left, top-right, bottom-right.</summary>
        public void GetWorldCorners(Vector3[] fourCornersArray)
        {
            // Anchors and pivot are not used here. sizeDelta is taken as the whole size, centred
            // on position. In Unity, sizeDelta is added to the area the anchors span in the
            // parent, and the pivot sets where the rect sits.
            var half = new Vector3(sizeDelta.x / 2, sizeDelta.y / 2, 0);
            fourCornersArray[0] = position + new Vector3(-half.x, -half.y, 0);
            fourCornersArray[1] = position + new Vector3(-half.x, half.y, 0);
            fourCornersArray[2] = position + half;
            fourCornersArray[3] = position + new Vector3(half.x, -half.y, 0);
        }

        internal bool Contains(Vector2 point)
        {
            var corners = new Vector3[4];
            GetWorldCorners(corners);
            return point.x >= corners[0].x && point.x <= corners[2].x && point.y >= corners[0].y && point.y <= corners[2].y;
        }
    }

    /// <summary>
    /// Copies a GameObject hierarchy the way the engine's Instantiate does: serialized fields (public or
    /// [SerializeField], not delegates or [NonSerialized]) are copied, references into the copied
    /// hierarchy point at the copies, and [Serializable] values are copied deeply.
    /// </summary>
    static class Copier
    {
        internal static GameObject CloneHierarchy(GameObject source, Dictionary<Object, Object> map)
        {
            var pairs = new List<(Component, Component)>();
            GameObject Clone(GameObject from, Transform parent)
            {
                var to = new GameObject(from.name, from.transform.GetType());
                to.SetActive(false);
                map[from] = to;
                map[from.transform] = to.transform;
                pairs.Add((from.transform, to.transform));
                if (parent != null) to.transform.SetParent(parent, false);
                foreach (var component in from.components)
                {
                    if (component is Transform || component.destroyed) continue;
                    var copy = to.Attach(component.GetType());
                    map[component] = copy;
                    pairs.Add((component, copy));
                }
                foreach (var child in from.transform.children) Clone(child.gameObject, to.transform);
                return to;
            }
            var root = Clone(source, null);
            foreach (var (from, to) in pairs) CopyFields(from, to, map);
            foreach (var (from, to) in pairs)
            {
                if (from is Transform t && from != source.transform) to.gameObject.SetActiveSilently(t.gameObject.activeSelf);
            }
            root.SetActiveSilently(source.activeSelf);
            return root;
        }

        static void CopyFields(object from, object to, Dictionary<Object, Object> map)
        {
            for (var type = from.GetType(); type != null && type != typeof(Object); type = type.BaseType)
            {
                foreach (var field in type.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (IsSerialized(field)) field.SetValue(to, CopyValue(field.GetValue(from), map));
                }
            }
        }

        static bool IsSerialized(FieldInfo field)
        {
            if (field.IsInitOnly || field.IsDefined(typeof(NonSerializedAttribute)) || typeof(Delegate).IsAssignableFrom(field.FieldType)) return false;
            return field.IsPublic || field.IsDefined(typeof(SerializeField), true);
        }

        static object CopyValue(object value, Dictionary<Object, Object> map)
        {
            switch (value)
            {
                case null:
                    return null;
                case Object obj:
                    return map.TryGetValue(obj, out var mapped) ? mapped : obj;
                case Array array:
                    var arrayCopy = (Array)array.Clone();
                    for (var i = 0; i < array.Length; i++) arrayCopy.SetValue(CopyValue(array.GetValue(i), map), i);
                    return arrayCopy;
                case IList list when value.GetType().IsGenericType:
                    var listCopy = (IList)Activator.CreateInstance(value.GetType());
                    foreach (var item in list) listCopy.Add(CopyValue(item, map));
                    return listCopy;
            }
            var valueType = value.GetType();
            if (valueType.IsPrimitive || valueType.IsEnum || value is string || !valueType.IsDefined(typeof(SerializableAttribute), false)) return value;
            var copy = valueType.IsValueType ? value : Activator.CreateInstance(valueType, true);
            CopyFields(value, copy, map);
            return copy;
        }
    }
}
