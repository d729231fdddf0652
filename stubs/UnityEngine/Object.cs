// Stand-in for the Unity engine's object model (UnityEngine): objects, GameObjects and their
// components, with the engine rules that the plug-in relies on: a destroyed or missing Object is
// == null and false, AddComponent wakes a component of an active GameObject (an inactive one wakes
// it on SetActive(true)), SendMessage calls a component's own method as the player loop does.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public class Object
    {
        private bool m_destroyed;

        public string name { get; set; } = "";

        public static void Destroy(Object obj)
        {
            // Unity delays destruction until after the current Update loop and calls OnDisable
            // first; here OnDestroy runs and the object reads as null at once.
            if (obj is GameObject gameObject)
            {
                foreach (Component component in gameObject.m_components)
                {
                    component.Call("OnDestroy");
                    component.m_destroyed = true;
                }
            }
            obj.m_destroyed = true;
        }

        /// <summary>Calls the object's own parameterless method of that name, if it has one.</summary>
        internal void Call(string methodName)
        {
            for (Type type = GetType(); type != null; type = type.BaseType)
            {
                MethodInfo method = type.GetMethod(methodName, BindingFlags.Instance | BindingFlags.Public |
                    BindingFlags.NonPublic | BindingFlags.DeclaredOnly, null, Type.EmptyTypes, null);
                if (method == null) continue;
                method.Invoke(this, null);
                return;
            }
        }

        public static bool operator ==(Object a, Object b)
        {
            bool aNull = a is null || a.m_destroyed, bNull = b is null || b.m_destroyed;
            return aNull || bNull ? aNull && bNull : ReferenceEquals(a, b);
        }

        public static bool operator !=(Object a, Object b) => !(a == b);
        public static implicit operator bool(Object obj) => obj != null;
        /// <summary>
        /// Unlike Unity, whose Equals compares as == does, a destroyed object here is not
        /// Equals(null).
        /// </summary>
        public override bool Equals(object other) => ReferenceEquals(this, other);
        public override int GetHashCode() => base.GetHashCode();
    }

    public class GameObject : Object
    {
        internal readonly List<Component> m_components = new List<Component>();

        public GameObject(string name = "")
        {
            this.name = name;
            transform = AddComponent<Transform>();
        }

        public Transform transform { get; }
        public bool activeSelf { get; private set; } = true;

        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));

        public Component AddComponent(Type type)
        {
            var component = (Component)Activator.CreateInstance(type, true);
            component.gameObject = this;
            m_components.Add(component);
            if (activeSelf) component.Wake();
            return component;
        }

        public T GetComponent<T>() => m_components.OfType<T>().FirstOrDefault();

        public void SetActive(bool value)
        {
            // Only Awake runs here; Unity also calls OnEnable on each activation, OnDisable on
            // deactivation and Start before the first Update.
            activeSelf = value;
            if (value)
                foreach (Component component in m_components.ToArray())
                    component.Wake();
        }

        public void SendMessage(string methodName)
        {
            // When no component has the method nothing happens here, while Unity by default logs
            // an error.
            foreach (Component component in m_components.ToArray())
                component.Call(methodName);
        }
    }

    public class Component : Object
    {
        private bool m_awake;

        public GameObject gameObject { get; internal set; }
        public Transform transform => gameObject.transform;
        public T GetComponent<T>() => gameObject.GetComponent<T>();

        internal void Wake()
        {
            if (m_awake) return;
            m_awake = true;
            Call("Awake");
        }
    }

    public class Behaviour : Component
    {
    }

    public class MonoBehaviour : Behaviour
    {
    }

    public class Transform : Component
    {
        public Vector3 position { get; set; }
        public Quaternion rotation { get; set; } = Quaternion.identity;
        public Vector3 forward => rotation * Vector3.forward;
        public Vector3 right => rotation * Vector3.right;

        /// <summary>Turns the transform about its own axes, Z first, then X, then Y.</summary>
        public void Rotate(float xAngle, float yAngle, float zAngle) =>
            rotation *= Quaternion.Euler(xAngle, yAngle, zAngle);
    }

    public class ScriptableObject : Object
    {
        public static T CreateInstance<T>() where T : ScriptableObject, new()
        {
            var instance = new T();
            // Unity also calls OnEnable on a new instance; this stub calls only Awake.
            instance.Call("Awake");
            return instance;
        }
    }

    public class Sprite : Object
    {
    }

    /// <summary>
    /// Reads the placeholder bundle: a text file, one asset a line, "Name: Component, ...", each
    /// asset a prefab GameObject of that name with those components.
    /// </summary>
    public class AssetBundle : Object
    {
        private readonly List<GameObject> m_assets = new List<GameObject>();

        public static AssetBundle LoadFromStream(Stream stream)
        {
            var bundle = new AssetBundle();
            using (var reader = new StreamReader(stream))
            {
                for (string line; (line = reader.ReadLine()) != null;)
                {
                    string[] parts = line.Split(':');
                    if (parts.Length != 2) continue;
                    var asset = new GameObject(parts[0].Trim());
                    foreach (string typeName in parts[1].Split(','))
                        asset.AddComponent(AppDomain.CurrentDomain.GetAssemblies()
                            .Select(assembly => assembly.GetType(typeName.Trim())).First(type => type != null));
                    bundle.m_assets.Add(asset);
                }
            }
            return bundle;
        }

        public T LoadAsset<T>(string name) where T : Object => m_assets.FirstOrDefault(asset => asset.name == name) as T;
    }
}
