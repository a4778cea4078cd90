/*
 * Plain stand-in for the Unity engine, not the engine itself: it holds only the objects, components
 * and values that the plug-in and the start use. Nothing is rendered and no physics runs; the
 * host's part calls Start, Update and FixedUpdate through SendMessage and advances Time.time.
 * Destroyed objects compare equal to null, as the engine's own null test does.
 */
using System;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    /// <summary>Base of every engine object: a name, and a null test that also catches a destroyed object.</summary>
    public class Object
    {
        public string name { get; set; }
        internal bool m_destroyed;

        public static bool operator ==(Object a, Object b)
        {
            bool aNull = a is null || a.m_destroyed, bNull = b is null || b.m_destroyed;
            return aNull || bNull ? aNull && bNull : ReferenceEquals(a, b);
        }

        public static bool operator !=(Object a, Object b) => !(a == b);
        public override bool Equals(object o) => ReferenceEquals(this, o);
        public override int GetHashCode() => base.GetHashCode();

        /// <summary>Destroys a GameObject with all its components, or one component; each destroyed component gets its OnDestroy.</summary>
        public static void Destroy(Object obj)
        {
            if (obj == null) return;
            if (obj is GameObject go)
            {
                go.m_destroyed = true;
                foreach (var c in go.m_components.ToArray()) Destroy(c);
                return;
            }
            obj.m_destroyed = true;
            if (obj is Component comp)
            {
                comp.gameObject.m_components.Remove(comp);
                comp.Call("OnDestroy");
            }
        }
    }

    /// <summary>An object in the scene: a Transform and the components added to it.</summary>
    public sealed class GameObject : Object
    {
        internal readonly List<Component> m_components = new List<Component>();

        public GameObject(string name)
        {
            this.name = name;
            transform = AddComponent<Transform>();
        }

        public Transform transform { get; }

        public T GetComponent<T>()
        {
            foreach (var c in m_components)
                if (c is T t) return t;
            return default;
        }

        /// <summary>Adds a component and runs its Awake, as the engine does.</summary>
        public T AddComponent<T>() where T : Component, new()
        {
            var c = new T { gameObject = this };
            m_components.Add(c);
            c.Call("Awake");
            return c;
        }

        /// <summary>Calls the named method on each component that has one.</summary>
        public void SendMessage(string method)
        {
            foreach (var c in m_components.ToArray())
                if (!c.m_destroyed) c.Call(method);
        }
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }
        public Transform transform => gameObject.transform;
        public T GetComponent<T>() => gameObject.GetComponent<T>();

        internal void Call(string method)
        {
            for (var t = GetType(); t != null; t = t.BaseType)
            {
                var m = t.GetMethod(method, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly,
                                    null, Type.EmptyTypes, null);
                if (m != null) { m.Invoke(this, null); return; }
            }
        }
    }

    public class MonoBehaviour : Component { }

    public class Transform : Component
    {
        public Vector3 position { get; set; }
    }

    /// <summary>A body's velocity; no physics moves it here.</summary>
    public class Rigidbody : Component
    {
        public bool isKinematic { get; set; }
        public Vector3 linearVelocity { get; set; }
    }

    public struct Vector3
    {
        public float x, y, z;

        public Vector3(float x, float y, float z) { this.x = x; this.y = y; this.z = z; }

        public static Vector3 down => new Vector3(0f, -1f, 0f);
        public static Vector3 operator +(Vector3 a, Vector3 b) => new Vector3(a.x + b.x, a.y + b.y, a.z + b.z);
        public static Vector3 operator *(Vector3 a, float d) => new Vector3(a.x * d, a.y * d, a.z * d);
        public override string ToString() => $"({x:0.00}, {y:0.00}, {z:0.00})";
    }

    public static class Mathf
    {
        public static float Max(float a, float b) => a > b ? a : b;
    }

    /// <summary>The game clock in seconds, advanced by the host's part.</summary>
    public static class Time
    {
        public static float time { get; set; }
    }
}
