// Stand-in for Unity's player loop (Unity can't be had here). The host and the tests drive it: Frame()
// advances the simulated clock by one fixed step and runs fixed updates, Start, Update, coroutines,
// Invoke, LateUpdate, end of frame and the deferred destroys, as Unity orders them; Reset() clears the
// scene and the clock. Messages (Awake, Update, OnTriggerEnter, OnMouseDown/Drag/Up...) are found by name, private ones too.
using System;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    public static class Engine
    {
        internal class Invocation { public string methodName; public float at; }

        /// <summary>Seconds of game time that one Frame() adds.</summary>
        public static float FrameStep = 1f / 60f;

        static readonly List<GameObject> sceneObjects = new List<GameObject>();
        static readonly List<Behaviour> behaviours = new List<Behaviour>();
        static readonly List<KeyValuePair<Object, float>> destroyQueue = new List<KeyValuePair<Object, float>>();
        static readonly Dictionary<(Type, string), MethodInfo> methodCache = new Dictionary<(Type, string), MethodInfo>();
        static float fixedAccumulator;

        /// <summary>While above zero, new GameObjects are assets (prefabs) outside the scene.</summary>
        internal static int loadingAsset;
        /// <summary>While above zero, AddComponent holds back Awake/OnEnable (Instantiate wakes the clone whole).</summary>
        internal static int suspendLifecycle;

        /// <summary>Advances one frame.</summary>
        public static void Frame()
        {
            Time.frameCount++;
            Time.unscaledDeltaTime = FrameStep;
            Time.deltaTime = FrameStep * Time.timeScale;
            Time.time += Time.deltaTime;
            Time.unscaledTime += FrameStep;
            Time.realtimeSinceStartup += FrameStep;

            fixedAccumulator += Time.deltaTime;
            while (fixedAccumulator >= Time.fixedDeltaTime && Time.fixedDeltaTime > 0f)
            {
                fixedAccumulator -= Time.fixedDeltaTime;
                Time.fixedTime += Time.fixedDeltaTime;
                float dt = Time.deltaTime;
                Time.deltaTime = Time.fixedDeltaTime;
                SendToAll("FixedUpdate");
                Physics.CheckTriggers();
                ResumeCoroutines(Coroutine.Phase.FixedUpdate);
                Time.deltaTime = dt;
            }

            RunStarts();
            SendMouseEvents();
            SendToAll("Update");
            ResumeCoroutines(Coroutine.Phase.Update);
            RunInvocations();
            foreach (Behaviour b in behaviours.ToArray())
                if (b.awoken && b.isActiveAndEnabled) Guard(b, b.InternalUpdate);
            SendToAll("LateUpdate");
            ResumeCoroutines(Coroutine.Phase.EndOfFrame);
            RunDestroys();
        }

        /// <summary>Advances frames until the given seconds of game time have passed.</summary>
        public static void Run(float seconds)
        {
            float end = Time.time + seconds - FrameStep * 0.5f;
            while (Time.time < end) Frame();
        }

        /// <summary>Destroys every object, clears the clock and the loaded assets: a fresh start.</summary>
        public static void Reset()
        {
            foreach (GameObject go in sceneObjects.ToArray())
                if (IsRoot(go)) DestroyNow(go);
            sceneObjects.Clear();
            behaviours.Clear();
            destroyQueue.Clear();
            fixedAccumulator = 0f;
            mouseDownTarget = null;
            Time.Reset();
            Resources.ClearCache();
            PlayerPrefs.Reload();
            Physics.Reset();
            Input.Reset();
        }

        /// <summary>What Unity does when the player quits: OnApplicationQuit, then PlayerPrefs written.</summary>
        public static void Quit()
        {
            SendToAll("OnApplicationQuit");
            PlayerPrefs.Save();
        }

        static bool IsRoot(GameObject go) { return go.transform.parentValue == null; }

        internal static void Register(GameObject go)
        {
            if (loadingAsset > 0) go.isAsset = true;
            else sceneObjects.Add(go);
        }

        internal static IEnumerable<GameObject> SceneGameObjects()
        {
            foreach (GameObject go in sceneObjects.ToArray())
                if (!go.destroyed) yield return go;
        }

        internal static IEnumerable<Object> SceneObjectsOfType(Type type)
        {
            if (typeof(GameObject).IsAssignableFrom(type))
            {
                foreach (GameObject go in SceneGameObjects())
                    if (go.activeInHierarchy) yield return go;
                yield break;
            }
            foreach (GameObject go in SceneGameObjects())
            {
                if (!go.activeInHierarchy) continue;
                foreach (Component c in go.components.ToArray())
                    if (type.IsInstanceOfType(c) && !c.destroyed && (!(c is Behaviour b) || b.enabled)) yield return c;
            }
        }

        // ---- lifecycle ----

        internal static void ComponentAdded(Component c)
        {
            if (!(c is Behaviour b) || c.gameObjectValue.isAsset) return;
            behaviours.Add(b);
            if (suspendLifecycle > 0 || !c.gameObjectValue.activeInHierarchy) return;
            CallAwake(b);
            if (b.enabled && !b.destroyed) CallEnable(b);
        }

        /// <summary>Adds the behaviours of an object built outside the scene (a clone) to the scene lists.</summary>
        internal static void AdoptHierarchy(GameObject go)
        {
            if (!go.isAsset && !sceneObjects.Contains(go)) sceneObjects.Add(go);
            foreach (Component c in go.components)
                if (c is Behaviour b && !behaviours.Contains(b)) behaviours.Add(b);
            foreach (Transform child in go.transform.children) AdoptHierarchy(child.gameObjectValue);
        }

        static void CallAwake(Behaviour b)
        {
            if (b.awoken) return;
            b.awoken = true;
            Send(b, "Awake");
        }

        internal static void CallEnable(Behaviour b) { Send(b, "OnEnable"); }
        internal static void CallDisable(Behaviour b) { Send(b, "OnDisable"); }

        /// <summary>Awake and OnEnable for the parts of a hierarchy that have just become active.</summary>
        internal static void WakeHierarchy(GameObject go)
        {
            if (!go.activeInHierarchy) return;
            foreach (Component c in go.components.ToArray())
            {
                if (!(c is Behaviour b) || b.destroyed) continue;
                CallAwake(b);
                if (b.enabled && !b.destroyed && go.activeInHierarchy) CallEnable(b);
            }
            foreach (Transform child in go.transform.children.ToArray())
                if (child.gameObjectValue.activeSelf) WakeHierarchy(child.gameObjectValue);
        }

        /// <summary>OnDisable for the parts of a hierarchy that have just become inactive; their coroutines stop.</summary>
        internal static void SleepHierarchy(GameObject go)
        {
            foreach (Component c in go.components.ToArray())
            {
                if (!(c is Behaviour b) || b.destroyed || !b.awoken) continue;
                if (b.enabled) CallDisable(b);
                if (b is MonoBehaviour mb) mb.StopAllCoroutines();
            }
            foreach (Transform child in go.transform.children.ToArray())
                if (child.gameObjectValue.activeSelf) SleepHierarchy(child.gameObjectValue);
        }

        // ---- destroy ----

        internal static void QueueDestroy(Object obj, float at)
        {
            destroyQueue.Add(new KeyValuePair<Object, float>(obj, at));
        }

        /// <summary>The due destroys, and those that their OnDestroy asks for, in the same pass as Unity's.</summary>
        static void RunDestroys()
        {
            List<KeyValuePair<Object, float>> due;
            while ((due = destroyQueue.FindAll(p => p.Value <= Time.time)).Count > 0)
            {
                destroyQueue.RemoveAll(p => p.Value <= Time.time);
                foreach (KeyValuePair<Object, float> p in due)
                    if (Object.IsAlive(p.Key)) DestroyNow(p.Key);
            }
        }

        internal static void DestroyNow(Object obj)
        {
            if (obj is GameObject go) DestroyGameObject(go);
            else if (obj is Transform t) DestroyGameObject(t.gameObjectValue);
            else if (obj is Component c) DestroyComponent(c, true);
            else obj.destroyed = true;
        }

        static void DestroyGameObject(GameObject go)
        {
            if (go.destroyed) return;
            // As in Unity, the whole hierarchy is disabled first, so OnDisable still reaches the
            // children's parts; then every part gets OnDestroy.
            if (go.activeInHierarchy) SleepHierarchy(go);
            DestroyTree(go);
            go.transform.SetParent(null, false);
        }

        static void DestroyTree(GameObject go)
        {
            foreach (Component c in go.components.ToArray())
                if (!(c is Transform)) DestroyComponent(c, false);
            foreach (Transform child in go.transform.children.ToArray())
                DestroyTree(child.gameObjectValue);
            go.destroyed = true;
            go.transform.destroyed = true;
            sceneObjects.Remove(go);
        }

        static void DestroyComponent(Component c, bool wasActive)
        {
            if (c.destroyed) return;
            if (c is Behaviour b)
            {
                if (b.awoken && b.enabled && wasActive && c.gameObjectValue.activeInHierarchy) CallDisable(b);
                if (b is MonoBehaviour mb) { mb.StopAllCoroutines(); mb.invocations.Clear(); }
                if (b.awoken) Send(b, "OnDestroy");
                behaviours.Remove(b);
            }
            c.destroyed = true;
            c.gameObjectValue.components.Remove(c);
        }

        // ---- messages ----

        internal static MethodInfo FindMethod(Type type, string name, int parameterCount = 0)
        {
            if (methodCache.TryGetValue((type, name + "/" + parameterCount), out MethodInfo cached)) return cached;
            MethodInfo found = null;
            for (Type t = type; t != null && found == null && t != typeof(MonoBehaviour); t = t.BaseType)
                foreach (MethodInfo m in t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    if (m.Name == name && m.GetParameters().Length == parameterCount && !m.ContainsGenericParameters) { found = m; break; }
            methodCache[(type, name + "/" + parameterCount)] = found;
            return found;
        }

        /// <summary>Calls the named message on a behaviour, if it has one; an exception is logged.</summary>
        internal static object Send(Behaviour b, string message, params object[] args)
        {
            if (!(b is MonoBehaviour)) return null;
            MethodInfo m = FindMethod(b.GetType(), message, args.Length);
            if (m == null) return null;
            try
            {
                object result = m.Invoke(b, args.Length == 0 ? null : args);
                if (result is System.Collections.IEnumerator routine && b.gameObjectValue.activeInHierarchy)
                    ((MonoBehaviour)b).StartCoroutine(routine);
                return result;
            }
            catch (TargetInvocationException e) { Debug.LogException(e.InnerException ?? e); }
            catch (Exception e) { Debug.LogException(e); }
            return null;
        }

        /// <summary>Calls the named message on every active, enabled behaviour of an object.</summary>
        internal static void SendToObject(GameObject go, string message, params object[] args)
        {
            foreach (Component c in go.components.ToArray())
                if (c is Behaviour b && b.awoken && b.isActiveAndEnabled) Send(b, message, args);
        }

        static void SendToAll(string message)
        {
            foreach (Behaviour b in behaviours.ToArray())
                if (b.awoken && !b.destroyed && b.isActiveAndEnabled && (!(b is MonoBehaviour mb) || mb.started || message == "FixedUpdate" || message == "OnApplicationQuit"))
                    Send(b, message);
        }

        static GameObject mouseDownTarget;

        /// <summary>Unity's mouse messages before Update: OnMouseDown to the collider under the
        /// pointer (first hit of the main camera's ray), OnMouseDrag to it while the button stays
        /// down, OnMouseUp to it when the button is let go.</summary>
        static void SendMouseEvents()
        {
            if (Input.GetMouseButtonDown(0))
            {
                mouseDownTarget = null;
                Camera cam = Camera.main;
                if (cam != null && Physics.Raycast(cam.ScreenPointToRay(Input.mousePosition), out RaycastHit hit))
                    mouseDownTarget = hit.collider.gameObject;
                if (mouseDownTarget != null) SendToObject(mouseDownTarget, "OnMouseDown");
            }
            else if (Input.GetMouseButton(0) && mouseDownTarget != null)
                SendToObject(mouseDownTarget, "OnMouseDrag");
            if (Input.GetMouseButtonUp(0) && mouseDownTarget != null)
            {
                SendToObject(mouseDownTarget, "OnMouseUp");
                mouseDownTarget = null;
            }
        }

        static void RunStarts()
        {
            for (int pass = 0; pass < 8; pass++)
            {
                bool any = false;
                foreach (Behaviour b in behaviours.ToArray())
                    if (b is MonoBehaviour mb && !mb.started && mb.awoken && !mb.destroyed && mb.isActiveAndEnabled)
                    {
                        mb.started = true;
                        any = true;
                        Send(mb, "Start");
                    }
                if (!any) break;
            }
        }

        static void RunInvocations()
        {
            foreach (Behaviour b in behaviours.ToArray())
            {
                if (!(b is MonoBehaviour mb) || mb.invocations.Count == 0 || !mb.gameObjectValue.activeInHierarchy) continue;
                foreach (Invocation i in mb.invocations.ToArray())
                {
                    if (i.at > Time.time || !mb.invocations.Contains(i)) continue;
                    mb.invocations.Remove(i);
                    Send(mb, i.methodName);
                }
            }
        }

        static void ResumeCoroutines(Coroutine.Phase phase)
        {
            foreach (Behaviour b in behaviours.ToArray())
            {
                if (!(b is MonoBehaviour mb) || mb.coroutines.Count == 0) continue;
                foreach (Coroutine c in mb.coroutines.ToArray())
                    if (!c.finished && c.ReadyIn(phase)) c.Step();
            }
        }

        internal static void Guard(Object context, Action action)
        {
            try { action(); }
            catch (Exception e) { Debug.LogException(e); }
        }
    }
}
