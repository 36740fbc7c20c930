// A plain stand-in for the Unity engine, not Unity's code: objects, components and behaviours,
// with only the members that this library, its example and its tests call.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public class Object
    {
        private bool _destroyed;

        public string name { get; set; }

        /// <summary>
        /// Destroys at once; there is no end of frame to wait for here.
        /// </summary>
        public static void Destroy(Object obj)
        {
            if (obj) obj.DestroyNow();
        }

        internal virtual void DestroyNow() => _destroyed = true;

        /// <summary>
        /// There are no scenes here, so there is nothing to keep.
        /// </summary>
        public static void DontDestroyOnLoad(Object target)
        {
        }

        public static T FindObjectOfType<T>() where T : Object =>
            GameObject.All.SelectMany(o => o.Components).OfType<T>().FirstOrDefault();

        // A destroyed object compares equal to null, as in Unity.
        public static bool operator ==(Object a, Object b) => IsNull(a) ? IsNull(b) : ReferenceEquals(a, b);

        public static bool operator !=(Object a, Object b) => !(a == b);

        public static implicit operator bool(Object obj) => !IsNull(obj);

        public override bool Equals(object other) => other is Object obj && this == obj;

        public override int GetHashCode() => base.GetHashCode();

        private static bool IsNull(Object obj) => ReferenceEquals(obj, null) || obj._destroyed;
    }

    public class GameObject : Object
    {
        internal static readonly List<GameObject> All = new List<GameObject>();
        internal readonly List<Component> Components = new List<Component>();

        public GameObject(string name)
        {
            this.name = name;
            All.Add(this);
        }

        public bool activeInHierarchy { get; private set; } = true;

        public void SetActive(bool value) => activeInHierarchy = value;

        /// <summary>
        /// Sends the new component its Awake message at once, as Unity does.
        /// </summary>
        public T AddComponent<T>() where T : Component
        {
            var component = (T)Activator.CreateInstance(typeof(T), true);
            component.gameObject = this;
            Components.Add(component);
            (component as MonoBehaviour)?.Send("Awake");
            return component;
        }

        internal override void DestroyNow()
        {
            foreach (var component in Components.ToArray()) component.DestroyNow();
            All.Remove(this);
            base.DestroyNow();
        }
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }

        internal override void DestroyNow()
        {
            gameObject.Components.Remove(this);
            base.DestroyNow();
        }
    }

    public class Behaviour : Component
    {
        public bool enabled { get; set; } = true;
    }

    public class MonoBehaviour : Behaviour
    {
        /// <summary>
        /// Runs the first step at once; the later ones run once a frame, after Update.
        /// </summary>
        public Coroutine StartCoroutine(IEnumerator routine) => new Coroutine(routine);

        /// <summary>
        /// Calls the message method of that name, public or not, as Unity does.
        /// </summary>
        internal void Send(string message) =>
            GetType().GetMethod(message, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null)
                ?.Invoke(this, null);

        internal override void DestroyNow()
        {
            Send("OnDestroy");
            base.DestroyNow();
        }
    }

    public sealed class Coroutine
    {
        internal static readonly List<Coroutine> Running = new List<Coroutine>();
        private readonly IEnumerator _routine;

        internal Coroutine(IEnumerator routine)
        {
            _routine = routine;
            if (routine.MoveNext()) Running.Add(this);
        }

        /// <summary>
        /// A yield of any value waits one frame.
        /// </summary>
        internal void Step()
        {
            if (!_routine.MoveNext()) Running.Remove(this);
        }
    }

    public class CanvasGroup : Behaviour
    {
        public float alpha { get; set; } = 1;
        public bool blocksRaycasts { get; set; } = true;
    }
}
