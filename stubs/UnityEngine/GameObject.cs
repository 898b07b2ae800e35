// Stand-in for the Unity engine (not Unity itself): scene objects, the components the scripts use,
// and the engine's part of running scripts. No rendering, gravity or collisions; positions are
// world positions, so moving a parent does not move its children.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading;

namespace UnityEngine
{
    public class Object
    {
    }

    public class GameObject : Object
    {
        public string name;
        public readonly Transform transform;
        internal readonly List<Component> components = new List<Component>();

        public GameObject(string name)
        {
            this.name = name;
            transform = AddComponent<Transform>();
        }

        // As in Unity, a script's Awake runs as soon as it is added.
        public T AddComponent<T>() where T : Component, new()
        {
            T component = new T();
            component.gameObject = this;
            components.Add(component);
            (component as MonoBehaviour)?.CallMessage("Awake");
            return component;
        }

        public T GetComponent<T>() => components.OfType<T>().FirstOrDefault();
    }

    public class Component : Object
    {
        static long created;
        internal readonly long order = Interlocked.Increment(ref created);

        public GameObject gameObject { get; internal set; }
        public Transform transform => gameObject.transform;

        public T GetComponent<T>() => gameObject.GetComponent<T>();

        // The object itself first, then its children depth first; every object here is active.
        public T[] GetComponentsInChildren<T>()
        {
            return gameObject.components.OfType<T>()
                .Concat(transform.children.SelectMany(child => child.GetComponentsInChildren<T>()))
                .ToArray();
        }

        public T GetComponentInChildren<T>(bool includeInactive) => GetComponentsInChildren<T>().FirstOrDefault();
    }

    public class Transform : Component
    {
        public Vector3 position;
        public Quaternion rotation = Quaternion.identity;
        public Vector3 localScale = new Vector3(1f, 1f, 1f);
        internal readonly List<Transform> children = new List<Transform>();
        Transform parentTransform;

        public Vector3 forward => rotation * Vector3.forward;

        public Transform parent
        {
            get { return parentTransform; }
            set
            {
                parentTransform?.children.Remove(this);
                parentTransform = value;
                value?.children.Add(this);
            }
        }

        public Transform Find(string childName) => children.FirstOrDefault(child => child.gameObject.name == childName);
    }

    public class Rigidbody : Component
    {
        public Vector3 linearVelocity;
        public Vector3 angularVelocity;

        public Vector3 position => transform.position;
        public Quaternion rotation => transform.rotation;

        public void MovePosition(Vector3 newPosition) => transform.position = newPosition;
        public void MoveRotation(Quaternion newRotation) => transform.rotation = newRotation;
    }

    public class MonoBehaviour : Component
    {
        public bool enabled = true;
        internal bool started;

        // The engine finds a script's messages (Awake, Start, FixedUpdate) by name, private or not.
        internal void CallMessage(string message)
        {
            MethodInfo method = GetType().GetMethod(message, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, Type.EmptyTypes);
            method?.Invoke(this, BindingFlags.DoNotWrapExceptions, null, null, null);
        }
    }

    /// <summary>
    /// The stand-in's own entry point, in place of the engine's player loop: one fixed step of the
    /// scene under root. Start runs once before a script's first fixed step, then FixedUpdate runs
    /// on each enabled script, in the order the scripts were added.
    /// </summary>
    public static class EngineLoop
    {
        public static void RunFixedStep(GameObject root)
        {
            Input.ReadKeyboard();
            MonoBehaviour[] behaviours = root.transform.GetComponentsInChildren<MonoBehaviour>().OrderBy(b => b.order).ToArray();
            foreach (MonoBehaviour behaviour in behaviours.Where(b => b.enabled && !b.started))
            {
                behaviour.started = true;
                behaviour.CallMessage("Start");
            }
            foreach (MonoBehaviour behaviour in behaviours.Where(b => b.enabled))
            {
                behaviour.CallMessage("FixedUpdate");
            }
            Input.ReleaseKeys();
        }
    }

    public static class Time
    {
        public static float fixedDeltaTime => 0.02f;
    }

    // The Console stands in for Unity's Console window.
    public static class Debug
    {
        public static void Log(object message) => Console.WriteLine(message);
        public static void LogWarning(object message) => Console.WriteLine("Warning: " + message);
        public static void LogError(object message, Object context = null) => Console.Error.WriteLine("Error: " + message);
    }

    public class HeaderAttribute : Attribute
    {
        public HeaderAttribute(string header)
        {
        }
    }

    public class TooltipAttribute : Attribute
    {
        public TooltipAttribute(string tooltip)
        {
        }
    }

    public class RangeAttribute : Attribute
    {
        public RangeAttribute(float min, float max)
        {
        }
    }
}
