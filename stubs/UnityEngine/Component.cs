// Stand-in for UnityEngine.Component, Behaviour and MonoBehaviour (Unity can't be had here): the
// component's object, enabled state with OnEnable/OnDisable, coroutines and Invoke by method name.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    public partial class Component : Object
    {
        /// <summary>
        /// Each component reaches its object through gameObjectValue, and every lookup is passed
        /// straight to that object. Enabling a behaviour calls OnEnable or OnDisable only after it
        /// has awoken and while its object is active. StartCoroutine runs the routine up to its
        /// first yield before returning, as Unity does, and Invoke is only recorded with its due
        /// time.
        /// </summary>
        internal GameObject gameObjectValue;

        public GameObject gameObject { get { return gameObjectValue; } }
        public Transform transform { get { return gameObjectValue == null ? null : gameObjectValue.transform; } }
        public override string name { get { return gameObjectValue.name; } set { gameObjectValue.name = value; } }
        public T GetComponent<T>() { return gameObjectValue.GetComponent<T>(); }
        public T[] GetComponents<T>() { return gameObjectValue.GetComponents<T>(); }
        public T GetComponentInChildren<T>() { return gameObjectValue.GetComponentInChildren<T>(); }
        public T[] GetComponentsInChildren<T>() { return gameObjectValue.GetComponentsInChildren<T>(); }
        public T[] GetComponentsInChildren<T>(bool includeInactive) { return gameObjectValue.GetComponentsInChildren<T>(includeInactive); }
        public T GetComponentInParent<T>() { return gameObjectValue.GetComponentInParent<T>(); }
    }

    public partial class Behaviour : Component
    {
        bool enabledValue = true;
        internal bool awoken;

        public bool enabled
        {
            get { return enabledValue; }
            set
            {
                if (enabledValue == value) return;
                enabledValue = value;
                if (awoken && gameObjectValue.activeInHierarchy)
                {
                    if (value) Engine.CallEnable(this);
                    else Engine.CallDisable(this);
                }
            }
        }

        public bool isActiveAndEnabled { get { return enabledValue && gameObjectValue != null && gameObjectValue.activeInHierarchy; } }

        /// <summary>The engine's own per-frame work of a built-in behaviour (an Animator's clips, a sound's time).</summary>
        internal virtual void InternalUpdate() { }
    }

    public partial class MonoBehaviour : Behaviour
    {
        internal readonly List<Coroutine> coroutines = new List<Coroutine>();
        internal readonly List<Engine.Invocation> invocations = new List<Engine.Invocation>();
        internal bool started;

        public Coroutine StartCoroutine(IEnumerator routine)
        {
            if (routine == null) throw new ArgumentNullException(nameof(routine));
            if (!gameObjectValue.activeInHierarchy)
            {
                Debug.LogError("Coroutine couldn't be started because the the game object '" + name + "' is inactive!");
                return null;
            }
            Coroutine c = new Coroutine(this, routine);
            coroutines.Add(c);
            c.Step();
            return c;
        }
        public void StopCoroutine(Coroutine routine)
        {
            if (routine != null && routine.owner == this) routine.Stop();
        }
        public void StopAllCoroutines()
        {
            foreach (Coroutine c in coroutines.ToArray()) c.Stop();
        }

        public void Invoke(string methodName, float time)
        {
            invocations.Add(new Engine.Invocation { methodName = methodName, at = Time.time + time });
        }
    }
}
