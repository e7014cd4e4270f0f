// Stand-in for Unity's object model (UnityEngine): Object, GameObject, Component, Behaviour,
// MonoBehaviour and Transform with its parent/child hierarchy, plus the small engine services the
// scripts call (Time, Application, Screen, Cursor, PlayerPrefs, QualitySettings, Debug).
// Left out: scenes and prefabs as assets, serialization, reference remapping inside an
// Instantiate copy, deferred Destroy, and every member the scripts and the example do not call.
using System;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    [AttributeUsage(AttributeTargets.Field)]
    public class SerializeField : Attribute { }

    [AttributeUsage(AttributeTargets.Class)]
    public class ExecuteInEditMode : Attribute { }

    public enum PrimitiveType { Sphere, Capsule, Cylinder, Cube, Plane, Quad }
    public enum CursorLockMode { None, Locked, Confined }
    public enum CollisionFlags { None = 0, Sides = 1, Above = 2, Below = 4 }

    public class Object
    {
        string m_name = string.Empty;
        internal bool destroyed;

        public virtual string name { get { return m_name; } set { m_name = value; } }

        static bool Alive(Object o) { return !(o is null) && !o.destroyed; }

        // A destroyed object tests false and equals null, as in Unity.
        public static implicit operator bool(Object o) { return Alive(o); }

        public static bool operator ==(Object a, Object b)
        {
            bool aAlive = Alive(a), bAlive = Alive(b);
            if (!aAlive || !bAlive) return aAlive == bAlive;
            return ReferenceEquals(a, b);
        }

        public static bool operator !=(Object a, Object b) { return !(a == b); }


        public static T Instantiate<T>(T original) where T : Object
        {
            // Only game objects and components can be copied here, since for any other Object,
            // such as a mesh, source is null and Clone throws; Unity's Instantiate copies such
            // objects as well.
            GameObject source = original is Component c ? c.gameObject : original as GameObject;
            GameObject copy = source.Clone();
            copy.name = source.name + "(Clone)";
            return original is Component ? copy.GetComponent(original.GetType()) as T : copy as T;
        }

        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation, Transform parent) where T : Object
        {
            T copy = Instantiate(original);
            Transform t = copy is Component c ? c.transform : (copy as GameObject).transform;
            t.SetParent(parent, false);
            t.position = position;
            t.rotation = rotation;
            return copy;
        }

        public static void DestroyImmediate(Object obj)
        {
            if (obj is GameObject go) go.DestroyTree();
            else if (obj is Component c && !(obj is Transform)) c.gameObject.components.Remove(c);
            if (!(obj is null)) obj.destroyed = true;
        }
    }

    public class GameObject : Object
    {
        // Every live object, in creation order; the frame driver walks this list.
        internal static readonly List<GameObject> Live = new List<GameObject>();

        internal readonly List<Component> components = new List<Component>();
        bool m_active = true;

        public int layer;
        public Transform transform { get; private set; }

        public GameObject(string name)
        {
            this.name = name;
            transform = AddComponent<Transform>();
            Live.Add(this);
        }

        public bool activeSelf { get { return m_active; } }

        public bool activeInHierarchy
        {
            get { return m_active && !destroyed && (transform.parent == null || transform.parent.gameObject.activeInHierarchy); }
        }

        /// <summary>
        /// This stub only stores the flag, whereas Unity's SetActive also calls OnEnable or
        /// OnDisable at once on the scripts whose active state in the hierarchy changes.
        /// </summary>
        public void SetActive(bool value) { m_active = value; }

        public T AddComponent<T>() where T : Component { return (T)AddComponent(typeof(T)); }

        public Component AddComponent(Type type)
        {
            Component c = (Component)Activator.CreateInstance(type, true);
            c.m_gameObject = this;
            components.Add(c);
            return c;
        }

        public Component GetComponent(Type type)
        {
            foreach (Component c in components)
                if (type.IsInstanceOfType(c)) return c;
            return null;
        }

        public T GetComponent<T>() { return (T)(object)GetComponent(typeof(T)); }

        public T[] GetComponents<T>()
        {
            List<T> found = new List<T>();
            foreach (Component c in components)
                if (c is T t) found.Add(t);
            return found.ToArray();
        }

        public T GetComponentInChildren<T>()
        {
            if (!activeInHierarchy) return default(T);
            Component own = GetComponent(typeof(T));
            if (own != null) return (T)(object)own;
            foreach (Transform child in transform.children)
            {
                T found = child.gameObject.GetComponentInChildren<T>();
                if (found != null) return found;
            }
            return default(T);
        }

        // Calls the named method, public or not, on every enabled script of this object.
        public void SendMessage(string methodName, params object[] args) { FrameDriver.SendTo(this, methodName, args); }

        public static GameObject CreatePrimitive(PrimitiveType type)
        {
            GameObject go = new GameObject(type.ToString());
            go.AddComponent<MeshFilter>().sharedMesh = new Mesh { name = type.ToString() };
            go.AddComponent<MeshRenderer>();
            // Every primitive gets a BoxCollider here; Unity gives a sphere a SphereCollider, a
            // capsule or cylinder a CapsuleCollider, and a plane or quad a MeshCollider.
            go.AddComponent<BoxCollider>();
            return go;
        }

        // Copies this object, its components' field values and its children.
        internal GameObject Clone()
        {
            GameObject copy = new GameObject(name);
            copy.layer = layer;
            copy.m_active = m_active;
            copy.transform.localPosition = transform.localPosition;
            copy.transform.localRotation = transform.localRotation;
            copy.transform.localScale = transform.localScale;
            foreach (Component c in components)
            {
                if (c is Transform) continue;
                Component n = copy.AddComponent(c.GetType());
                for (Type t = c.GetType(); t != typeof(Component); t = t.BaseType)
                    foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                        f.SetValue(n, f.GetValue(c));
            }
            foreach (Transform child in transform.children)
                child.gameObject.Clone().transform.SetParent(copy.transform, false);
            return copy;
        }

        internal void DestroyTree()
        {
            foreach (Transform child in transform.children.ToArray()) child.gameObject.DestroyTree();
            transform.SetParent(null, false);
            foreach (Component c in components) c.destroyed = true;
            destroyed = true;
            Live.Remove(this);
        }
    }

    public class Component : Object
    {
        internal GameObject m_gameObject;
        internal bool awoken, started;

        public GameObject gameObject { get { return m_gameObject; } }
        public Transform transform { get { return m_gameObject.transform; } }

        public override string name { get { return m_gameObject.name; } set { m_gameObject.name = value; } }

        public T GetComponent<T>() { return gameObject.GetComponent<T>(); }
        public Component GetComponent(Type type) { return gameObject.GetComponent(type); }
        public T[] GetComponents<T>() { return gameObject.GetComponents<T>(); }
        public T GetComponentInChildren<T>() { return gameObject.GetComponentInChildren<T>(); }
    }

    public class Behaviour : Component
    {
        /// <summary>
        /// This is a plain field here, so changing it calls nothing; in Unity enabled is a property
        /// whose change calls OnEnable or OnDisable on the script.
        /// </summary>
        public bool enabled = true;
    }

    public class MonoBehaviour : Behaviour { }

    public class Transform : Component
    {
        Vector3 m_localPosition = Vector3.zero;
        Quaternion m_localRotation = Quaternion.identity;
        Vector3 m_localScale = Vector3.one;
        Transform m_parent;
        internal readonly List<Transform> children = new List<Transform>();

        public Vector3 localPosition { get { return m_localPosition; } set { m_localPosition = value; } }
        // Set rotations are normalized, as Unity's Transform does.
        public Quaternion localRotation { get { return m_localRotation; } set { m_localRotation = Quaternion.Normalized(value); } }
        public Vector3 localScale { get { return m_localScale; } set { m_localScale = value; } }

        public Transform parent { get { return m_parent; } set { SetParent(value, true); } }
        public int childCount { get { return children.Count; } }
        public Transform GetChild(int index) { return children[index]; }

        public Matrix4x4 localToWorldMatrix
        {
            get
            {
                Matrix4x4 local = Matrix4x4.TRS(m_localPosition, m_localRotation, m_localScale);
                return m_parent == null ? local : m_parent.localToWorldMatrix * local;
            }
        }

        public Vector3 position
        {
            get { return m_parent == null ? m_localPosition : m_parent.TransformPoint(m_localPosition); }
            set { m_localPosition = m_parent == null ? value : m_parent.InverseTransformPoint(value); }
        }

        public Quaternion rotation
        {
            get { return m_parent == null ? m_localRotation : m_parent.rotation * m_localRotation; }
            set { m_localRotation = Quaternion.Normalized(m_parent == null ? value : Quaternion.Inverse(m_parent.rotation) * value); }
        }

        public Vector3 lossyScale
        {
            get { return m_parent == null ? m_localScale : Vector3.Scale(m_parent.lossyScale, m_localScale); }
        }

        public Vector3 right { get { return rotation * Vector3.right; } }
        public Vector3 up { get { return rotation * Vector3.up; } }
        public Vector3 forward { get { return rotation * Vector3.forward; } }

        public Vector3 TransformPoint(Vector3 p) { return localToWorldMatrix.MultiplyPoint3x4(p); }
        public Vector3 InverseTransformPoint(Vector3 p) { return localToWorldMatrix.inverse.MultiplyPoint3x4(p); }
        public Vector3 TransformDirection(Vector3 d) { return rotation * d; }

        // The axis-aligned world box around a local box.
        internal Bounds WorldBounds(Bounds local)
        {
            Matrix4x4 m = localToWorldMatrix;
            Bounds world = new Bounds(m.MultiplyPoint3x4(local.center), Vector3.zero);
            for (int i = 0; i < 8; i++)
                world.Encapsulate(m.MultiplyPoint3x4(local.center + Vector3.Scale(local.extents,
                    new Vector3((i & 1) == 0 ? -1 : 1, (i & 2) == 0 ? -1 : 1, (i & 4) == 0 ? -1 : 1))));
            return world;
        }

        public void LookAt(Vector3 worldPosition)
        {
            Vector3 d = worldPosition - position;
            if (d.sqrMagnitude > 1e-10f) rotation = Quaternion.LookRotation(d, Vector3.up);
        }

        public void SetParent(Transform newParent) { SetParent(newParent, true); }

        // With worldPositionStays the world pose and scale are kept, else the local ones.
        public void SetParent(Transform newParent, bool worldPositionStays)
        {
            Vector3 pos = position, scale = lossyScale;
            Quaternion rot = rotation;
            if (m_parent != null) m_parent.children.Remove(this);
            m_parent = newParent;
            if (newParent != null) newParent.children.Add(this);
            if (worldPositionStays)
            {
                position = pos;
                rotation = rot;
                Vector3 ps = newParent == null ? Vector3.one : newParent.lossyScale;
                m_localScale = new Vector3(scale.x / ps.x, scale.y / ps.y, scale.z / ps.z);
            }
        }

        // Finds a child by name, or a descendant by a path such as "a/b".
        public Transform Find(string path)
        {
            Transform current = this;
            foreach (string part in path.Split('/'))
            {
                Transform next = null;
                foreach (Transform child in current.children)
                    if (child.name == part) { next = child; break; }
                if (next == null) return null;
                current = next;
            }
            return current;
        }

        public Transform FindChild(string name) { return Find(name); }
    }

    public static class Time
    {
        public static float deltaTime { get; internal set; } = 0.02f;
        public static float fixedDeltaTime { get; set; } = 0.02f;
        public static float time { get; internal set; }
        public static float timeSinceLevelLoad { get; internal set; }
    }

    public static class Application
    {
        // Settable here so a host or test can play the editor's part; Unity sets them itself.
        public static bool isPlaying { get; set; } = true;
        public static bool isEditor { get; set; }

        // Counts Quit calls so the host can act on them.
        public static int QuitRequests { get; set; }

        public static void Quit() { QuitRequests++; }
    }

    public static class Screen
    {
        /// <summary>
        /// These are fixed starting values that scripts or a host may overwrite; in Unity, width
        /// and height are read-only and give the current window or screen size in pixels.
        /// </summary>
        public static int width { get; set; } = 1920;
        public static int height { get; set; } = 1080;
    }

    public static class Cursor
    {
        public static CursorLockMode lockState { get; set; }
        public static bool visible { get; set; } = true;
    }

    public static class Debug
    {
        /// <summary>
        /// This writes only the message text to standard error; Unity's LogError adds the message
        /// to its console and log with a stack trace.
        /// </summary>
        public static void LogError(object message) { Console.Error.WriteLine(message); }
    }

    // Kept in memory only.
    public static class PlayerPrefs
    {
        static readonly Dictionary<string, object> Values = new Dictionary<string, object>();

        public static void SetInt(string key, int value) { Values[key] = value; }
        public static void SetFloat(string key, float value) { Values[key] = value; }
        public static int GetInt(string key, int defaultValue = 0) { return Values.TryGetValue(key, out object v) && v is int i ? i : defaultValue; }
        public static float GetFloat(string key, float defaultValue = 0) { return Values.TryGetValue(key, out object v) && v is float f ? f : defaultValue; }
        public static bool HasKey(string key) { return Values.ContainsKey(key); }
        public static void DeleteKey(string key) { Values.Remove(key); }
        public static void DeleteAll() { Values.Clear(); }
    }

    // Three levels: 0 Fast, 1 Good, 2 Fantastic.
    public static class QualitySettings
    {
        static int Level = 2;

        public static int GetQualityLevel() { return Level; }
        public static void SetQualityLevel(int index) { Level = Math.Max(0, Math.Min(2, index)); }
    }
}
