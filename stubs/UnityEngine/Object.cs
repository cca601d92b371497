// A stand-in for the Unity engine, not Unity: only the engine members that the scripts in src/
// call, and what the host (example/, tests/) needs to create objects, raise events and read the
// results, written from those callers.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    [Flags]
    public enum HideFlags
    {
        None = 0,
        HideInHierarchy = 1,
        HideInInspector = 2,
        DontSaveInEditor = 4,
        NotEditable = 8,
        DontSaveInBuild = 16,
        DontUnloadUnusedAsset = 32,
        DontSave = DontSaveInEditor | DontSaveInBuild | DontUnloadUnusedAsset,
        HideAndDontSave = HideInHierarchy | DontSave | NotEditable
    }

    public class Object
    {
        static int s_LastInstanceID;
        static readonly List<Object> s_PendingDestroy = new List<Object>();

        readonly int m_InstanceID = ++s_LastInstanceID;
        bool m_Destroyed;

        public string name { get; set; }
        public HideFlags hideFlags { get; set; }

        public int GetInstanceID()
        {
            return m_InstanceID;
        }

        /// <summary>
        /// A destroyed object counts as null, as in Unity.
        /// </summary>
        static bool IsNull(Object obj)
        {
            return ReferenceEquals(obj, null) || obj.m_Destroyed;
        }

        public static implicit operator bool(Object obj)
        {
            return !IsNull(obj);
        }

        public static bool operator ==(Object x, Object y)
        {
            if (ReferenceEquals(x, null))
                return IsNull(y);
            if (ReferenceEquals(y, null))
                return IsNull(x);
            return ReferenceEquals(x, y);
        }

        public static bool operator !=(Object x, Object y)
        {
            return !(x == y);
        }

        public override bool Equals(object other)
        {
            return this == other as Object;
        }

        public override int GetHashCode()
        {
            return m_InstanceID;
        }

        /// <summary>
        /// Unity destroys the object at the end of the frame; the host ends it with EndOfFrame.
        /// </summary>
        public static void Destroy(Object obj)
        {
            if (obj && !s_PendingDestroy.Contains(obj))
                s_PendingDestroy.Add(obj);
        }

        public static void DestroyImmediate(Object obj)
        {
            if (obj)
                OnDestroy(obj);
        }

        /// <summary>
        /// Host hook, not a Unity member: carries out the destroys of the frame that ends.
        /// </summary>
        public static void EndOfFrame()
        {
            var pending = s_PendingDestroy.ToArray();
            s_PendingDestroy.Clear();
            foreach (var obj in pending)
                DestroyImmediate(obj);
        }

        static void OnDestroy(Object obj)
        {
            if (obj is GameObject gameObject)
            {
                foreach (var component in gameObject.m_Components.ToArray())
                    OnDestroy(component);
                GameObject.s_Live.Remove(gameObject);
            }
            else if (obj is Component component)
            {
                if (component is Behaviour behaviour && behaviour.enabled)
                    component.CallMessage("OnDisable");
                component.gameObject.m_Components.Remove(component);
            }
            obj.m_Destroyed = true;
        }
    }

    public sealed class GameObject : Object
    {
        internal static readonly List<GameObject> s_Live = new List<GameObject>();
        internal readonly List<Component> m_Components = new List<Component>();

        public Transform transform { get; }
        public Scene scene { get; }

        /// <summary>
        /// The object joins the scene that is active when it is made.
        /// </summary>
        public GameObject(string name)
        {
            this.name = name;
            scene = SceneManager.GetActiveScene();
            transform = AddComponent<Transform>();
            s_Live.Add(this);
        }

        /// <summary>
        /// Only live objects of the active scene are found.
        /// </summary>
        public static GameObject Find(string name)
        {
            return s_Live.FirstOrDefault(o => o.name == name && o.scene == SceneManager.GetActiveScene());
        }

        /// <summary>
        /// MonoBehaviours are enabled as they are added, so their OnEnable runs here.
        /// </summary>
        public T AddComponent<T>() where T : Component
        {
            var component = (T)Activator.CreateInstance(typeof(T), true);
            component.gameObject = this;
            m_Components.Add(component);
            component.CallMessage("OnEnable");
            return component;
        }

        public T GetComponent<T>()
        {
            return m_Components.OfType<T>().FirstOrDefault();
        }

        public T[] GetComponents<T>()
        {
            return m_Components.OfType<T>().ToArray();
        }

        public Component[] GetComponents(Type type)
        {
            return m_Components.Where(type.IsInstanceOfType).ToArray();
        }

        /// <summary>
        /// Calls the named method, public or not, on every component that has it.
        /// </summary>
        public void SendMessage(string methodName)
        {
            foreach (var component in m_Components.ToArray())
                component.CallMessage(methodName);
        }
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }

        public Transform transform
        {
            get { return gameObject.transform; }
        }

        public T GetComponent<T>()
        {
            return gameObject.GetComponent<T>();
        }

        /// <summary>
        /// As in Unity, the nearest class that declares the method, public or not, supplies it.
        /// </summary>
        internal void CallMessage(string methodName)
        {
            for (var type = GetType(); type != null; type = type.BaseType)
            {
                var method = type.GetMethod(methodName, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly, null, Type.EmptyTypes, null);
                if (method != null)
                {
                    method.Invoke(this, null);
                    return;
                }
            }
        }
    }

    public class Behaviour : Component
    {
        bool m_Enabled = true;

        /// <summary>
        /// Switching it calls OnEnable or OnDisable.
        /// </summary>
        public bool enabled
        {
            get { return m_Enabled; }
            set
            {
                if (m_Enabled == value)
                    return;
                m_Enabled = value;
                CallMessage(value ? "OnEnable" : "OnDisable");
            }
        }

        /// <summary>
        /// Game objects here are always active, so this follows enabled.
        /// </summary>
        public bool isActiveAndEnabled
        {
            get { return enabled; }
        }
    }

    public class MonoBehaviour : Behaviour
    {
    }

    public class ScriptableObject : Object
    {
        public static T CreateInstance<T>() where T : ScriptableObject
        {
            return (T)Activator.CreateInstance(typeof(T), true);
        }
    }

    public class Transform : Component
    {
        Vector3 m_Position;
        Quaternion m_Rotation = Quaternion.identity;
        Vector3 m_LocalScale = Vector3.one;

        /// <summary>
        /// Set by every change of position, rotation or scale; only the caller clears it.
        /// </summary>
        public bool hasChanged { get; set; } = true;

        public Vector3 position
        {
            get { return m_Position; }
            set { m_Position = value; hasChanged = true; }
        }

        public Quaternion rotation
        {
            get { return m_Rotation; }
            set { m_Rotation = value; hasChanged = true; }
        }

        public Vector3 localScale
        {
            get { return m_LocalScale; }
            set { m_LocalScale = value; hasChanged = true; }
        }

        /// <summary>
        /// Setting it turns the transform to look along the vector, so it reads back normalized.
        /// </summary>
        public Vector3 forward
        {
            get { return rotation * Vector3.forward; }
            set { rotation = Quaternion.LookRotation(value); }
        }

        public Matrix4x4 localToWorldMatrix
        {
            get { return Matrix4x4.TRS(position, rotation, localScale); }
        }

        public Matrix4x4 worldToLocalMatrix
        {
            get { return localToWorldMatrix.inverse; }
        }
    }
}
