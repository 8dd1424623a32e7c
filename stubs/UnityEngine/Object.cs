// Stand-in for the Unity engine (a host program, not rebuilt here): objects, game objects,
// components and the host's frame loop. AddComponent runs Awake; RunFrame runs Start once, then
// Update, on each live behaviour; Destroy takes a behaviour or a whole game object, with its
// children, out.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public class Object
    {
        public string name;
        internal bool destroyed;

        static List<MonoBehaviour> live = new List<MonoBehaviour>();

        public static void Destroy(Object obj)
        {
            GameObject gameObject = obj as GameObject;
            if (gameObject != null)
            {
                foreach (Component component in gameObject.components)
                    component.destroyed = true;
                foreach (Transform child in gameObject.transform.children.ToArray())
                    Destroy(child.gameObject);
            }
            obj.destroyed = true;
            live.RemoveAll(b => b.destroyed);
        }

        public static T[] FindObjectsOfType<T>() where T : Object
        {
            return live.OfType<T>().ToArray();
        }

        /// <summary>
        /// The host's frame: Start once on each behaviour that has not started, then Update on each
        /// live one. A behaviour destroyed during the frame is skipped from then on.
        /// </summary>
        public static void RunFrame()
        {
            foreach (MonoBehaviour b in live.ToArray())
                if (!b.destroyed && !b.started)
                {
                    b.started = true;
                    Call(b, "Start");
                }
            foreach (MonoBehaviour b in live.ToArray())
                if (!b.destroyed)
                    Call(b, "Update");
        }

        internal static void Add(MonoBehaviour behaviour)
        {
            live.Add(behaviour);
            Call(behaviour, "Awake");
        }

        static void Call(MonoBehaviour b, string message)
        {
            MethodInfo method = b.GetType().GetMethod(message, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, Type.EmptyTypes);
            if (method != null)
                ((Action)Delegate.CreateDelegate(typeof(Action), b, method))();
        }
    }

    public class GameObject : Object
    {
        public int layer;
        public Transform transform;
        internal List<Component> components = new List<Component>();

        public GameObject(string name)
        {
            this.name = name;
            transform = new Transform { gameObject = this };
        }

        public T AddComponent<T>() where T : Component, new()
        {
            T component = new T();
            component.gameObject = this;
            component.name = name;
            components.Add(component);
            MonoBehaviour behaviour = component as MonoBehaviour;
            if (behaviour != null)
                Add(behaviour);
            return component;
        }
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }
        public Transform transform { get { return gameObject.transform; } }
    }

    public class MonoBehaviour : Component
    {
        internal bool started;
    }

    /// <summary>A child goes when its parent's game object is destroyed.</summary>
    public class Transform
    {
        public Vector3 localPosition;
        public GameObject gameObject { get; internal set; }
        internal List<Transform> children = new List<Transform>();
        Transform _parent;

        public Transform parent
        {
            get { return _parent; }
            set
            {
                if (_parent != null)
                    _parent.children.Remove(this);
                _parent = value;
                if (value != null)
                    value.children.Add(this);
            }
        }
    }

    public static class Debug
    {
        public static void Log(object message)
        {
            global::System.Console.WriteLine(message);
        }
    }
}
