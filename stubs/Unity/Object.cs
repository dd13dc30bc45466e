/*
 * Stand-in for the Unity engine's object model (UnityEngine.Object, GameObject, Component,
 * MonoBehaviour and the Inspector attributes): only what the project calls. The engine cannot run
 * here; Engine.RunFrame plays the part of its player loop.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    [AttributeUsage(AttributeTargets.Field)]
    public sealed class SerializeField : Attribute { }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public sealed class RequireComponent : Attribute
    {
        public RequireComponent(Type type) { Type = type; }

        public Type Type { get; private set; }
    }

    public class Object
    {
        internal bool Destroyed;

        public string name { get; set; }

        /// <summary>A destroyed object equals null, as in Unity.</summary>
        public static bool operator ==(Object a, Object b)
        {
            bool aNull = ReferenceEquals(a, null) || a.Destroyed;
            bool bNull = ReferenceEquals(b, null) || b.Destroyed;
            return aNull || bNull ? aNull && bNull : ReferenceEquals(a, b);
        }

        public static bool operator !=(Object a, Object b) { return !(a == b); }

        public override bool Equals(object other) { return this == other as Object; }

        public override int GetHashCode() { return base.GetHashCode(); }

        public static T FindObjectOfType<T>(bool includeInactive = false) where T : Object
        {
            return Engine.Objects
                .Where(o => includeInactive || o.activeSelf)
                .SelectMany(o => o.Components)
                .OfType<T>()
                .FirstOrDefault();
        }

        /// <summary>
        /// This stub leaves the body empty, so the call does nothing; Unity would keep the target
        /// alive when a new scene loads.
        /// </summary>
        public static void DontDestroyOnLoad(Object target) { }
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }

        public T GetComponent<T>() { return gameObject.GetComponent<T>(); }
    }

    public class MonoBehaviour : Component
    {
        internal bool Awoken;
        internal bool Started;
        internal readonly List<Coroutine> Coroutines = new List<Coroutine>();

        /// <summary>Runs the routine to its first yield at once; the player loop runs the rest.</summary>
        public Coroutine StartCoroutine(IEnumerator routine)
        {
            var coroutine = new Coroutine(routine);
            Coroutines.Add(coroutine);
            coroutine.Step();
            return coroutine;
        }

        public void StopAllCoroutines()
        {
            foreach (var coroutine in Coroutines)
                coroutine.Stopped = true;
            Coroutines.Clear();
        }

        /// <summary>Calls an engine message such as Awake or Update when the script declares it.</summary>
        internal void InvokeMessage(string method)
        {
            var info = GetType().GetMethod(method, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null);
            if (info == null)
                return;
            try
            {
                info.Invoke(this, null);
            }
            catch (TargetInvocationException e)
            {
                Debug.LogError(e.InnerException.ToString());
            }
        }
    }

    public sealed class GameObject : Object
    {
        internal readonly List<Component> Components = new List<Component>();

        /// <summary>
        /// Unity gives every new GameObject a Transform component, but this stub starts the object
        /// with an empty component list.
        /// </summary>
        public GameObject(string name)
        {
            this.name = name;
            activeSelf = true;
            Engine.Objects.Add(this);
        }

        public bool activeSelf { get; private set; }

        public T AddComponent<T>() where T : Component
        {
            return (T)AddComponent(typeof(T));
        }

        private Component AddComponent(Type type)
        {
            foreach (RequireComponent required in type.GetCustomAttributes(typeof(RequireComponent), true))
                if (GetComponent(required.Type) == null)
                    AddComponent(required.Type);

            var component = (Component)Activator.CreateInstance(type);
            component.gameObject = this;
            // The name is copied only once, here. In Unity a component's name reads and writes its
            // GameObject's name, so a later rename shows through there but not in this stub.
            component.name = name;
            Components.Add(component);
            var behaviour = component as MonoBehaviour;
            if (behaviour != null && activeSelf)
            {
                behaviour.Awoken = true;
                behaviour.InvokeMessage("Awake");
                behaviour.InvokeMessage("OnEnable");
            }
            return component;
        }

        public T GetComponent<T>() { return Components.OfType<T>().FirstOrDefault(); }

        private Component GetComponent(Type type) { return Components.FirstOrDefault(type.IsInstanceOfType); }

        /// <summary>Deactivating stops the object's coroutines and calls OnDisable; activating calls OnEnable.</summary>
        public void SetActive(bool value)
        {
            if (activeSelf == value)
                return;
            activeSelf = value;
            foreach (var behaviour in Components.OfType<MonoBehaviour>().ToList())
            {
                if (!value)
                {
                    behaviour.StopAllCoroutines();
                    behaviour.InvokeMessage("OnDisable");
                    continue;
                }
                if (!behaviour.Awoken)
                {
                    behaviour.Awoken = true;
                    behaviour.InvokeMessage("Awake");
                }
                behaviour.InvokeMessage("OnEnable");
            }
        }

        internal void Destroy()
        {
            foreach (var behaviour in Components.OfType<MonoBehaviour>())
            {
                behaviour.StopAllCoroutines();
                if (activeSelf)
                    behaviour.InvokeMessage("OnDisable");
                if (behaviour.Awoken)
                    behaviour.InvokeMessage("OnDestroy");
            }
            foreach (var component in Components)
                component.Destroyed = true;
            Destroyed = true;
        }
    }
}
