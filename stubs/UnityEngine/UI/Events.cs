// Stand-in for UnityEngine.Events (Unity can't be had here): UnityAction and UnityEvent with runtime
// listeners and the persistent (inspector-wired) calls that prefab files carry; Invoke calls the
// persistent calls, then the listeners, and RemoveAllListeners leaves the persistent calls, as in Unity.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Reflection;
using System.Runtime.ExceptionServices;

namespace UnityEngine.Events
{
    public delegate void UnityAction();

    public abstract class UnityEventBase
    {
        internal class PersistentCall
        {
            public Object target;
            public string methodName;
            public object argument;
        }

        internal readonly List<PersistentCall> persistentCalls = new List<PersistentCall>();

        /// <summary>An inspector-wired call (from a prefab file): a method by name on the target, with
        /// an optional argument converted to the method's parameter type.</summary>
        internal void AddPersistentCall(Object target, string methodName, object argument)
        {
            persistentCalls.Add(new PersistentCall { target = target, methodName = methodName, argument = argument });
        }

        protected void InvokePersistentCalls()
        {
            foreach (PersistentCall call in persistentCalls.ToArray())
            {
                if (!Object.IsAlive(call.target) || string.IsNullOrEmpty(call.methodName)) continue;
                if (!FindMethod(call.target, call.methodName, call.argument != null, out object receiver, out MethodInfo method))
                {
                    Debug.LogWarning("UnityEvent: no method " + call.methodName + " on " + call.target.name);
                    continue;
                }
                object[] args = null;
                if (method.GetParameters().Length == 1)
                    args = new[] { Convert(call.argument, method.GetParameters()[0].ParameterType) };
                try { method.Invoke(receiver, args); }
                catch (TargetInvocationException e) when (e.InnerException != null)
                {
                    ExceptionDispatchInfo.Capture(e.InnerException).Throw();
                }
            }
        }

        /// <summary>The method a persistent call names: on a component target, that component's; on a
        /// GameObject target, the first component's that has it, else the GameObject's own
        /// (SetActive...). One taking the argument is preferred when there is one, else one taking none.</summary>
        static bool FindMethod(Object target, string name, bool hasArgument, out object receiver, out MethodInfo method)
        {
            List<object> receivers = new List<object>();
            if (target is GameObject go)
            {
                foreach (Component c in go.components.ToArray())
                    if (!c.destroyed) receivers.Add(c);
            }
            receivers.Add(target);
            int[] counts = hasArgument ? new[] { 1, 0 } : new[] { 0, 1 };
            foreach (int count in counts)
            {
                foreach (object r in receivers)
                {
                    method = MethodOf(r.GetType(), name, count);
                    if (method != null)
                    {
                        receiver = r;
                        return true;
                    }
                }
            }
            receiver = null;
            method = null;
            return false;
        }

        static MethodInfo MethodOf(Type type, string name, int parameterCount)
        {
            for (Type t = type; t != null; t = t.BaseType)
                foreach (MethodInfo m in t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    if (m.Name == name && m.GetParameters().Length == parameterCount && !m.ContainsGenericParameters) return m;
            return null;
        }

        static object Convert(object value, Type type)
        {
            if (value == null) return type.IsValueType ? Activator.CreateInstance(type) : null;
            if (type.IsInstanceOfType(value)) return value;
            if (type.IsEnum)
                return value is string s ? Enum.Parse(type, s, true) : Enum.ToObject(type, System.Convert.ToInt64(value, CultureInfo.InvariantCulture));
            return System.Convert.ChangeType(value, type, CultureInfo.InvariantCulture);
        }
    }

    public class UnityEvent : UnityEventBase
    {
        readonly List<UnityAction> listeners = new List<UnityAction>();

        public void AddListener(UnityAction call)
        {
            if (call != null) listeners.Add(call);
        }

        /// <summary>Removes the runtime listeners; the persistent calls stay.</summary>
        public void RemoveAllListeners()
        {
            listeners.Clear();
        }

        public void Invoke()
        {
            InvokePersistentCalls();
            foreach (UnityAction listener in listeners.ToArray()) listener();
        }
    }
}
