// Stand-in for UnityEngine.Animator, AnimatorStateInfo, StateMachineBehaviour, AnimationClip, AnimationEvent and
// the legacy Animation/AnimationState (Unity can't be had here). The art is missing, so a clip is a placeholder
// that may carry a length, root motion (a local velocity and a turn in degrees per second) and events; an
// Animator holds named states with such clips and simple parameter-driven transitions, all plain fields that a
// prefab file fills. Each frame the current state's time advances, root motion moves the transform and the
// events crossed call their method by name on the animator's GameObject, as Unity does.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    /// <summary>A call that a clip makes at a time: the method by name on the animator's GameObject, with one
    /// argument picked by the method's parameter type (string, int, float, Object or the AnimationEvent).</summary>
    [Serializable]
    public class AnimationEvent
    {
        public float time;
        public string functionName = "";
        public string stringParameter = "";
        public int intParameter;
        public float floatParameter;
        public Object objectReferenceParameter;
    }

    /// <summary>A placeholder clip: length in seconds (0: it holds), whether it loops, root motion as a velocity in
    /// the animated object's local space and a turn about its up axis in degrees per second, and its events.</summary>
    public class AnimationClip : Object
    {
        public float length;
        public bool isLooping;
        public Vector3 rootVelocity;
        public float rootTurn;
        public AnimationEvent[] events = new AnimationEvent[0];

        public AnimationClip() { name = ""; }
    }

    /// <summary>Code attached to an animator state; the Animator makes one per state that lists its type name.</summary>
    public abstract class StateMachineBehaviour : Object
    {
        public virtual void OnStateEnter(Animator animator, AnimatorStateInfo stateInfo, int layerIndex) { }
        public virtual void OnStateExit(Animator animator, AnimatorStateInfo stateInfo, int layerIndex) { }
    }

    public struct AnimatorStateInfo
    {
        readonly string stateName;
        readonly float time;
        readonly float clipLength;

        internal AnimatorStateInfo(string stateName, float time, float clipLength)
        {
            this.stateName = stateName ?? "";
            this.time = time;
            this.clipLength = clipLength;
        }

        /// <summary>The state's name, or its full path "Base Layer.Name".</summary>
        public bool IsName(string name) { return name == stateName || name == Animator.LayerName + "." + stateName; }

        /// <summary>Played time over the clip's length: the whole part counts the loops; a state without a clip
        /// (length 0) is complete at once and reads 1.</summary>
        public float normalizedTime { get { return clipLength > 0f ? time / clipLength : 1f; } }
    }

    public class Animator : Behaviour
    {
        internal const string LayerName = "Base Layer";

        public enum ConditionMode { If, IfNot, Greater, Less, Equals, NotEqual }

        /// <summary>A test on a parameter: If/IfNot for a bool or trigger, the others against threshold.</summary>
        [Serializable]
        public class Condition
        {
            public string parameter = "";
            public ConditionMode mode;
            public float threshold;
        }

        /// <summary>A way out of a state: taken when every condition holds (and, with hasExitTime, once the state's
        /// normalized time reaches exitTime); the triggers it tests are used up. For duration seconds after,
        /// the animator is in transition and still reports the state it leaves.</summary>
        [Serializable]
        public class Transition
        {
            public string to = "";
            public List<Condition> conditions = new List<Condition>();
            public bool hasExitTime;
            public float exitTime = 1f;
            public float duration;
        }

        /// <summary>A named state of layer 0: its clip (none: it holds), a speed, its transitions and the type
        /// names of its StateMachineBehaviours.</summary>
        [Serializable]
        public class State
        {
            public string name = "";
            public AnimationClip clip;
            public float speed = 1f;
            public List<Transition> transitions = new List<Transition>();
            public List<string> behaviours = new List<string>();
        }

        /// <summary>The states; the first is the default one unless defaultState names another.</summary>
        public List<State> states = new List<State>();
        public string defaultState = "";
        /// <summary>Transitions tried from any state before the current state's own; one whose conditions all test triggers may
        /// go into the current state (Unity's "can transition to self", on by default), one on a bool only into another.</summary>
        public List<Transition> anyStateTransitions = new List<Transition>();
        public float speed = 1f;
        public bool applyRootMotion;

        // What is playing: runtime only.
        class Playing
        {
            public State state;
            public float time;
            public List<StateMachineBehaviour> behaviours;
        }

        class Runtime
        {
            public readonly Dictionary<int, float> values = new Dictionary<int, float>();
            public readonly HashSet<int> triggers = new HashSet<int>();
            public readonly Dictionary<State, List<StateMachineBehaviour>> behaviours = new Dictionary<State, List<StateMachineBehaviour>>();
            public Playing current;
            public Playing next;
            public float transitionDuration;
            public float transitionElapsed;
            public bool stopped;
            public int changes;
        }

        [NonSerialized] Runtime runtime;

        Runtime Rt { get { return runtime ?? (runtime = new Runtime()); } }

        public bool isInitialized { get { return awoken && gameObject != null && gameObject.activeInHierarchy; } }

        // ---- parameters ----

        /// <summary>The CRC-32 of the name, as Unity hashes parameter names: the int overloads take such an id.</summary>
        static int StringToHash(string name)
        {
            uint crc = 0xFFFFFFFFu;
            foreach (byte b in System.Text.Encoding.UTF8.GetBytes(name ?? ""))
            {
                crc ^= b;
                for (int k = 0; k < 8; k++) crc = (crc & 1u) != 0 ? (crc >> 1) ^ 0xEDB88320u : crc >> 1;
            }
            return unchecked((int)~crc);
        }

        float Value(int id) { return Rt.values.TryGetValue(id, out float v) ? v : 0f; }

        public void SetBool(string name, bool value) { SetBool(StringToHash(name), value); }
        public void SetBool(int id, bool value) { Rt.values[id] = value ? 1f : 0f; }
        public bool GetBool(string name) { return Value(StringToHash(name)) != 0f; }
        public void SetInteger(string name, int value) { SetInteger(StringToHash(name), value); }
        public void SetInteger(int id, int value) { Rt.values[id] = value; }
        public int GetInteger(string name) { return (int)Value(StringToHash(name)); }
        public void SetFloat(string name, float value) { SetFloat(StringToHash(name), value); }
        public void SetFloat(int id, float value) { Rt.values[id] = value; }
        public float GetFloat(string name) { return Value(StringToHash(name)); }
        public void SetTrigger(string name) { SetTrigger(StringToHash(name)); }
        public void SetTrigger(int id)
        {
            Rt.values[id] = 1f;
            Rt.triggers.Add(id);
        }
        public void ResetTrigger(string name) { ResetTrigger(StringToHash(name)); }
        public void ResetTrigger(int id) { Rt.values[id] = 0f; }

        // ---- states ----

        State FindState(string name)
        {
            foreach (State s in states)
                if (s != null && s.name == name) return s;
            return null;
        }

        /// <summary>The named state; a name Unity would know by its path ("Base Layer.Run") is found by its last
        /// part. A name that the animator does not list becomes a state without a clip, so that a blank
        /// placeholder animator still reports the state the scripts asked for.</summary>
        State StateNamed(string name)
        {
            State found = FindState(name);
            if (found == null && name != null && name.LastIndexOf('.') >= 0) found = FindState(name.Substring(name.LastIndexOf('.') + 1));
            if (found != null) return found;
            if (states.Count > 0) Debug.LogWarning("Animator on '" + gameObject.name + "': no state '" + name + "'; it plays as an empty state.");
            found = new State { name = name ?? "" };
            states.Add(found);
            return found;
        }

        State DefaultState()
        {
            if (!string.IsNullOrEmpty(defaultState)) return StateNamed(defaultState);
            foreach (State s in states)
                if (s != null) return s;
            return null;
        }

        /// <summary>Enters the default state the first time the animator is asked about or advances its states.</summary>
        Playing Current()
        {
            Runtime rt = Rt;
            if (rt.current == null)
            {
                State first = DefaultState();
                if (first == null) return null;
                Enter(first, 0f, 0f);
            }
            return rt.current;
        }

        static float Length(State s) { return s.clip == null ? 0f : Mathf.Max(0f, s.clip.length); }

        static AnimatorStateInfo Info(Playing p)
        {
            return p == null ? new AnimatorStateInfo("", 0f, 0f) : new AnimatorStateInfo(p.state.name, p.time, Length(p.state));
        }

        List<StateMachineBehaviour> BehavioursOf(State s)
        {
            Runtime rt = Rt;
            if (rt.behaviours.TryGetValue(s, out List<StateMachineBehaviour> list)) return list;
            list = new List<StateMachineBehaviour>();
            foreach (string typeName in s.behaviours)
            {
                Type t = FindBehaviourType(typeName);
                if (t == null) Debug.LogWarning("Animator: no StateMachineBehaviour type '" + typeName + "'.");
                else list.Add((StateMachineBehaviour)Activator.CreateInstance(t, true));
            }
            rt.behaviours[s] = list;
            return list;
        }

        static Type FindBehaviourType(string typeName)
        {
            foreach (Assembly a in AppDomain.CurrentDomain.GetAssemblies())
            {
                Type[] types;
                try { types = a.GetTypes(); }
                catch (ReflectionTypeLoadException e) { types = e.Types; }
                foreach (Type t in types)
                    if (t != null && (t.Name == typeName || t.FullName == typeName) && typeof(StateMachineBehaviour).IsAssignableFrom(t) && !t.IsAbstract)
                        return t;
            }
            return null;
        }

        /// <summary>Goes to a state: the one left gets OnStateExit (at once, or when the transition ends), the new
        /// one OnStateEnter.</summary>
        void Enter(State s, float time, float duration)
        {
            Runtime rt = Rt;
            rt.changes++;
            rt.stopped = false;
            Finish();
            Playing entering = new Playing { state = s, time = time, behaviours = BehavioursOf(s) };
            if (rt.current != null && duration > 0f)
            {
                rt.next = entering;
                rt.transitionDuration = duration;
                rt.transitionElapsed = 0f;
            }
            else
            {
                Playing left = rt.current;
                rt.current = entering;
                rt.next = null;
                if (left != null) CallExit(left);
            }
            foreach (StateMachineBehaviour b in entering.behaviours)
                Engine.Guard(this, () => b.OnStateEnter(this, Info(entering), 0));
        }

        /// <summary>Ends a transition in progress: the destination becomes the current state.</summary>
        void Finish()
        {
            Runtime rt = Rt;
            if (rt.next == null) return;
            Playing left = rt.current;
            rt.current = rt.next;
            rt.next = null;
            CallExit(left);
        }

        void CallExit(Playing left)
        {
            foreach (StateMachineBehaviour b in left.behaviours)
                Engine.Guard(this, () => b.OnStateExit(this, Info(left), 0));
        }

        public AnimatorStateInfo GetCurrentAnimatorStateInfo(int layerIndex) { return Info(Current()); }
        public bool IsInTransition(int layerIndex) { Current(); return Rt.next != null; }

        /// <summary>Plays a state; without a normalized time, a state already playing goes on where it is.</summary>
        public void Play(string stateName, int layer = -1, float normalizedTime = float.NegativeInfinity)
        {
            PlayState(StateNamed(stateName), normalizedTime);
        }

        void PlayState(State s, float normalizedTime)
        {
            Playing current = Current();
            Runtime rt = Rt;
            if (float.IsNegativeInfinity(normalizedTime))
            {
                if (current != null && current.state == s && rt.next == null)
                {
                    rt.stopped = false;
                    return;
                }
                normalizedTime = 0f;
            }
            Enter(s, normalizedTime * Length(s), 0f);
        }

        /// <summary>Holds the animator where it is until a state is played again.</summary>
        public void Stop() { Rt.stopped = true; }
        public void StopPlayback() { }

        // ---- the frame ----

        internal override void InternalUpdate()
        {
            Playing current = Current();
            Runtime rt = Rt;
            if (current == null || rt.stopped) return;
            if (rt.next == null) TakeTransition(current);

            float dt = Time.deltaTime * speed;
            int changes = rt.changes;
            List<Playing> playing = new List<Playing> { rt.current };
            if (rt.next != null) playing.Add(rt.next);
            float weight = rt.next == null ? 1f : Mathf.Clamp01((rt.transitionElapsed + dt) / rt.transitionDuration);
            for (int i = 0; i < playing.Count; i++)
            {
                Playing p = playing[i];
                float step = dt * p.state.speed;
                float from = p.time;
                p.time += step;
                if (applyRootMotion) RootMotion(p, from, step, playing.Count == 1 ? 1f : (i == 0 ? 1f - weight : weight));
                FireEvents(p, from, p.time, changes);
                if (rt.changes != changes) return;
            }
            if (rt.next != null)
            {
                rt.transitionElapsed += dt;
                if (rt.transitionElapsed >= rt.transitionDuration) Finish();
            }
        }

        void TakeTransition(Playing current)
        {
            foreach (Transition t in anyStateTransitions)
                if (t != null && (t.to != current.state.name || OnTriggers(t)) && Holds(t, current))
                {
                    Take(t);
                    return;
                }
            foreach (Transition t in current.state.transitions)
                if (t != null && Holds(t, current))
                {
                    Take(t);
                    return;
                }
        }

        /// <summary>Whether every condition tests a trigger, which taking the transition uses up (a bool left set would restart
        /// the state every frame, so the game's controller keeps such a transition from its own state).</summary>
        bool OnTriggers(Transition t)
        {
            foreach (Condition c in t.conditions)
                if (c != null && (c.mode != ConditionMode.If || !Rt.triggers.Contains(StringToHash(c.parameter)))) return false;
            return true;
        }

        bool Holds(Transition t, Playing from)
        {
            if (t.hasExitTime && Info(from).normalizedTime < t.exitTime) return false;
            foreach (Condition c in t.conditions)
            {
                if (c == null) continue;
                float v = GetFloat(c.parameter);
                bool ok;
                switch (c.mode)
                {
                    case ConditionMode.If: ok = v != 0f; break;
                    case ConditionMode.IfNot: ok = v == 0f; break;
                    case ConditionMode.Greater: ok = v > c.threshold; break;
                    case ConditionMode.Less: ok = v < c.threshold; break;
                    case ConditionMode.Equals: ok = v == c.threshold; break;
                    default: ok = v != c.threshold; break;
                }
                if (!ok) return false;
            }
            return true;
        }

        /// <summary>Goes along a transition; the triggers its conditions test are used up.</summary>
        void Take(Transition t)
        {
            Runtime rt = Rt;
            foreach (Condition c in t.conditions)
            {
                int id = c == null ? 0 : StringToHash(c.parameter);
                if (c != null && rt.triggers.Contains(id) && c.mode == ConditionMode.If) rt.values[id] = 0f;
            }
            Enter(StateNamed(t.to), 0f, t.duration);
        }

        /// <summary>The part of the step that the clip covers (a clip that doesn't loop stops moving at its end).</summary>
        static float Covered(Playing p, float from, float step)
        {
            AnimationClip clip = p.state.clip;
            if (clip == null || clip.length <= 0f) return 0f;
            if (clip.isLooping) return step;
            return Mathf.Max(0f, Mathf.Min(from + step, clip.length) - Mathf.Max(from, 0f));
        }

        void RootMotion(Playing p, float from, float step, float weight)
        {
            AnimationClip clip = p.state.clip;
            float seconds = Covered(p, from, step) * weight;
            if (clip == null || seconds <= 0f) return;
            Transform t = transform;
            if (clip.rootVelocity != Vector3.zero)
                t.position += t.rotation * Vector3.Scale(t.lossyScale, clip.rootVelocity * seconds);
            if (clip.rootTurn != 0f) t.Rotate(0f, clip.rootTurn * seconds, 0f);
        }

        void FireEvents(Playing p, float from, float to, int changes)
        {
            FireEvents(gameObject, p.state.clip, from, to, () => Rt.changes == changes && isActiveAndEnabled);
        }

        /// <summary>Calls each event of the clip whose time falls in [from, to) of its timeline (every loop of a
        /// looping clip), in time order, while goOn holds (an event may change the state).</summary>
        internal static void FireEvents(GameObject go, AnimationClip clip, float from, float to, Func<bool> goOn)
        {
            if (clip == null || clip.events == null || clip.events.Length == 0 || to <= from) return;
            List<AnimationEvent> sorted = new List<AnimationEvent>(clip.events);
            sorted.RemoveAll(e => e == null);
            sorted.Sort((a, b) => a.time.CompareTo(b.time));
            float length = clip.length;
            int firstLoop = 0, lastLoop = 0;
            if (clip.isLooping && length > 0f)
            {
                firstLoop = (int)Math.Floor(from / length);
                lastLoop = (int)Math.Floor(to / length);
            }
            for (int loop = firstLoop; loop <= lastLoop; loop++)
                foreach (AnimationEvent e in sorted)
                {
                    float at = loop * length + e.time;
                    if (at < from || at >= to) continue;
                    Fire(go, e);
                    if (!goOn()) return;
                }
        }

        /// <summary>Calls the event's method on every script of the object (disabled ones too, as SendMessage does);
        /// a method that takes one parameter gets the event's argument of that type.</summary>
        internal static void Fire(GameObject go, AnimationEvent e)
        {
            bool received = false;
            foreach (MonoBehaviour mb in go.GetComponents<MonoBehaviour>())
            {
                MethodInfo m = EventMethod(mb.GetType(), e);
                if (m == null) continue;
                received = true;
                ParameterInfo[] ps = m.GetParameters();
                object[] args = ps.Length == 0 ? null : new object[] { Argument(ps[0].ParameterType, e) };
                try
                {
                    object result = m.Invoke(mb, args);
                    if (result is IEnumerator routine && mb.gameObject.activeInHierarchy) mb.StartCoroutine(routine);
                }
                catch (TargetInvocationException ex) { Debug.LogException(ex.InnerException ?? ex); }
                catch (Exception ex) { Debug.LogException(ex); }
            }
            if (!received) Debug.LogWarning("AnimationEvent '" + e.functionName + "' on '" + go.name + "' has no receiver.");
        }

        static bool Supported(Type t)
        {
            return t == typeof(string) || t == typeof(int) || t == typeof(float) || t == typeof(AnimationEvent) || typeof(Object).IsAssignableFrom(t);
        }

        static object Argument(Type t, AnimationEvent e)
        {
            if (t == typeof(string)) return e.stringParameter;
            if (t == typeof(int)) return e.intParameter;
            if (t == typeof(float)) return e.floatParameter;
            if (t == typeof(AnimationEvent)) return e;
            return Object.IsAlive(e.objectReferenceParameter) && t.IsInstanceOfType(e.objectReferenceParameter) ? e.objectReferenceParameter : null;
        }

        static MethodInfo EventMethod(Type type, AnimationEvent e)
        {
            MethodInfo none = null, one = null;
            for (Type t = type; t != null && t != typeof(MonoBehaviour); t = t.BaseType)
                foreach (MethodInfo m in t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (m.Name != e.functionName || m.ContainsGenericParameters) continue;
                    ParameterInfo[] ps = m.GetParameters();
                    if (ps.Length == 0 && none == null) none = m;
                    else if (ps.Length == 1 && one == null && Supported(ps[0].ParameterType)) one = m;
                }
            bool hasArgument = !string.IsNullOrEmpty(e.stringParameter) || e.intParameter != 0 || e.floatParameter != 0f || e.objectReferenceParameter != null;
            return hasArgument ? one ?? none : none ?? one;
        }
    }

    public class AnimationState
    {
        public string name = "";
        public float speed = 1f;
        internal AnimationClip clip;
        internal float time;
        internal bool enabled;
    }

    /// <summary>The legacy Animation component: its clips by name, each a state that plays (time, events) when asked;
    /// the default clip plays by itself once unless the scripts played or stopped it first.</summary>
    public class Animation : Behaviour, IEnumerable
    {
        public AnimationClip clip;
        public AnimationClip[] clips = new AnimationClip[0];
        public bool playAutomatically = true;

        [NonSerialized] List<AnimationState> stateList;
        [NonSerialized] bool autoPlayDone;

        List<AnimationState> States()
        {
            if (stateList != null) return stateList;
            stateList = new List<AnimationState>();
            List<AnimationClip> all = new List<AnimationClip>();
            if (clip != null) all.Add(clip);
            if (clips != null) all.AddRange(clips);
            foreach (AnimationClip c in all)
                if (c != null && stateList.Find(s => s.name == c.name) == null) stateList.Add(new AnimationState { name = c.name, clip = c });
            return stateList;
        }

        public IEnumerator GetEnumerator() { return States().ToArray().GetEnumerator(); }

        public bool Play() { return clip != null && Play(clip.name); }
        public bool Play(string animation)
        {
            autoPlayDone = true;
            AnimationState state = States().Find(s => s.name == animation);
            if (state == null) return false;
            foreach (AnimationState s in States()) s.enabled = false;
            state.enabled = true;
            state.time = 0f;
            return true;
        }

        public void Stop()
        {
            autoPlayDone = true;
            foreach (AnimationState s in States())
            {
                s.enabled = false;
                s.time = 0f;
            }
        }

        internal override void InternalUpdate()
        {
            if (!autoPlayDone)
            {
                autoPlayDone = true;
                if (playAutomatically && clip != null) Play();
            }
            foreach (AnimationState s in States().ToArray())
            {
                if (!s.enabled || s.clip == null) continue;
                float from = s.time;
                s.time += Time.deltaTime * s.speed;
                Animator.FireEvents(gameObject, s.clip, from, s.time, () => s.enabled && isActiveAndEnabled);
                if (!s.clip.isLooping && s.time >= s.clip.length)
                {
                    s.enabled = false;
                    s.time = 0f;
                }
            }
        }
    }
}
