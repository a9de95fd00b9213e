// Stand-in for UnityEngine.GameObject (Unity can't be had here): active state, layer, tag, components
// and their lookup in the hierarchy, with the lifecycle calls that AddComponent and SetActive make.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public partial class GameObject : Object
    {
        internal readonly List<Component> components = new List<Component>();
        internal bool isAsset;
        bool activeSelfValue = true;
        Transform transformValue;

        public GameObject() : this("New Game Object") { }
        public GameObject(string name) : this(name, null) { }
        public GameObject(string name, params Type[] types)
        {
            this.name = name;
            bool rect = types != null && Array.IndexOf(types, typeof(RectTransform)) >= 0;
            transformValue = rect ? new RectTransform() : new Transform();
            transformValue.gameObjectValue = this;
            components.Add(transformValue);
            Engine.Register(this);
            if (types != null)
                foreach (Type t in types)
                    if (!typeof(Transform).IsAssignableFrom(t)) AddComponent(t);
        }

        public Transform transform { get { return transformValue; } }
        public GameObject gameObject { get { return this; } }
        /// <summary>
        /// Any int is kept as the layer here, unlike Unity, which accepts only 0 to 31 and logs an
        /// error for other values.
        /// </summary>
        public int layer { get; set; }
        /// <summary>
        /// Any string is kept as the tag here, unlike Unity, which throws for a tag that is not
        /// defined in the project.
        /// </summary>
        public string tag { get; set; } = "Untagged";
        public bool activeSelf { get { return activeSelfValue; } }
        public bool activeInHierarchy
        {
            get
            {
                if (isAsset || destroyed) return false;
                for (Transform t = transformValue; t != null; t = t.parentValue)
                    if (!t.gameObjectValue.activeSelfValue) return false;
                return true;
            }
        }

        public void SetActive(bool value)
        {
            if (value == activeSelfValue) return;
            bool wasActive = activeInHierarchy;
            activeSelfValue = value;
            bool isActive = activeInHierarchy;
            if (wasActive == isActive) return;
            if (isActive) Engine.WakeHierarchy(this);
            else Engine.SleepHierarchy(this);
        }

        /// <summary>Turns a RectTransform on, as Unity does when a UI component is added.</summary>
        internal void UseRectTransform()
        {
            if (transformValue is RectTransform) return;
            RectTransform rect = new RectTransform();
            rect.gameObjectValue = this;
            transformValue.CopyTo(rect);
            components[components.IndexOf(transformValue)] = rect;
            transformValue = rect;
        }

        public T AddComponent<T>() where T : Component { return (T)AddComponent(typeof(T)); }
        public Component AddComponent(Type type)
        {
            if (typeof(Transform).IsAssignableFrom(type))
            {
                if (type == typeof(RectTransform)) UseRectTransform();
                return transformValue;
            }
            if (type.IsAbstract || type == typeof(MonoBehaviour))
            {
                Debug.LogError("Cannot add component of type '" + type.Name + "' because it is abstract. Add component of type that is derived from '" + type.Name + "' instead.");
                return null;
            }
            foreach (RequireComponent req in type.GetCustomAttributes(typeof(RequireComponent), true))
                if (GetComponent(req.m_Type0) == null) AddComponent(req.m_Type0);
            // A second component of a type marked DisallowMultipleComponent is added like any
            // other here, while Unity refuses it.
            Component c = (Component)Activator.CreateInstance(type, true);
            c.gameObjectValue = this;
            components.Add(c);
            Engine.ComponentAdded(c);
            return c;
        }

        public T GetComponent<T>() { return (T)(object)GetComponent(typeof(T)); }
        public Component GetComponent(Type type)
        {
            foreach (Component c in components)
                if (type.IsInstanceOfType(c) && !c.destroyed) return c;
            return null;
        }
        public T[] GetComponents<T>()
        {
            List<T> found = new List<T>();
            foreach (Component c in components)
                if (c is T t && !c.destroyed) found.Add(t);
            return found.ToArray();
        }

        public T GetComponentInChildren<T>() { return GetComponentInChildren<T>(false); }
        public T GetComponentInChildren<T>(bool includeInactive)
        {
            T[] all = GetComponentsInChildren<T>(includeInactive);
            return all.Length > 0 ? all[0] : default(T);
        }
        public T[] GetComponentsInChildren<T>() { return GetComponentsInChildren<T>(false); }
        public T[] GetComponentsInChildren<T>(bool includeInactive)
        {
            List<T> found = new List<T>();
            foreach (Component c in ComponentsInChildren(typeof(T), includeInactive)) found.Add((T)(object)c);
            return found.ToArray();
        }

        internal IEnumerable<Component> ComponentsInChildren(Type type, bool includeInactive)
        {
            if (!includeInactive && !activeSelfValue) yield break;
            foreach (Component c in components.ToArray())
                if (type.IsInstanceOfType(c) && !c.destroyed) yield return c;
            foreach (Transform child in transformValue.children.ToArray())
                foreach (Component c in child.gameObjectValue.ComponentsInChildren(type, includeInactive))
                    yield return c;
        }

        /// <summary>
        /// Components on inactive objects along the way up are returned too, unlike Unity's
        /// GetComponentInParent, which by default skips inactive GameObjects.
        /// </summary>
        public T GetComponentInParent<T>()
        {
            for (Transform t = transformValue; t != null; t = t.parentValue)
            {
                T c = t.gameObjectValue.GetComponent<T>();
                if (c != null && !(c is Object o && !IsAlive(o))) return c;
            }
            return default(T);
        }

        /// <summary>
        /// Only an exact name matches here, while Unity also takes a path such as "Parent/Child".
        /// </summary>
        public static GameObject Find(string name)
        {
            foreach (GameObject go in Engine.SceneGameObjects())
                if (go.name == name && go.activeInHierarchy) return go;
            return null;
        }
    }
}
