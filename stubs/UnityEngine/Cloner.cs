// Stand-in for Unity's object cloning behind Object.Instantiate (Unity can't be had here): copies a
// GameObject with its children and components (or an asset such as a Material), copying what Unity's
// serializer copies and pointing references into the original hierarchy at the clone's own parts; the
// clone is woken (Awake, OnEnable) once it is whole. Also holds the serializer's field rules that
// PrefabLoader shares.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace UnityEngine
{
    internal static class Cloner
    {
        const BindingFlags Declared = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
        const int MaxDepth = 32;

        internal static readonly Assembly EngineAssembly = typeof(Object).Assembly;

        static readonly Dictionary<Type, FieldInfo[]> serializedFieldCache = new Dictionary<Type, FieldInfo[]>();
        static readonly Dictionary<Type, bool> referenceFieldCache = new Dictionary<Type, bool>();

        sealed class Context
        {
            /// <summary>Objects of the original hierarchy to their counterparts in the clone.</summary>
            public readonly Dictionary<object, object> objects = new Dictionary<object, object>(ReferenceEqualityComparer.Instance);
            /// <summary>Plain instances (lists, serializable classes) already copied, so shared ones stay shared.</summary>
            public readonly Dictionary<object, object> copies = new Dictionary<object, object>(ReferenceEqualityComparer.Instance);
            public readonly List<KeyValuePair<Component, Component>> components = new List<KeyValuePair<Component, Component>>();
        }

        internal static Object Clone(Object original, Transform parent, Vector3? position, Quaternion? rotation)
        {
            if (!Object.IsAlive(original)) throw new ArgumentException("The Object you want to instantiate is null.");
            GameObject source = original as GameObject;
            if (source == null && original is Component component) source = component.gameObjectValue;
            if (source == null) return CloneAsset(original);

            Context ctx = new Context();
            GameObject clone;
            Engine.suspendLifecycle++;
            try
            {
                clone = Build(source, null, ctx);
                foreach (KeyValuePair<Component, Component> pair in ctx.components) CopyComponent(pair.Key, pair.Value, ctx);
                clone.name = source.name + "(Clone)";

                Transform t = clone.transform;
                if (parent != null) t.SetParent(parent, false);
                else if (!position.HasValue)
                {
                    t.position = source.transform.position;
                    t.rotation = source.transform.rotation;
                }
                if (position.HasValue) t.position = position.Value;
                if (rotation.HasValue) t.rotation = rotation.Value;
            }
            finally { Engine.suspendLifecycle--; }

            Engine.WakeHierarchy(clone);
            return original is GameObject ? clone : (Object)ctx.objects[original];
        }

        /// <summary>A GameObject like the source, its components (blank for now) and its children.</summary>
        static GameObject Build(GameObject source, Transform parent, Context ctx)
        {
            Transform st = source.transform;
            GameObject go = st is RectTransform ? new GameObject(source.name, typeof(RectTransform)) : new GameObject(source.name);
            ctx.objects[source] = go;
            ctx.objects[st] = go.transform;
            ctx.components.Add(new KeyValuePair<Component, Component>(st, go.transform));
            go.layer = source.layer;
            go.tag = source.tag;
            go.hideFlags = source.hideFlags;
            if (parent != null) go.transform.SetParent(parent, false);
            if (!source.activeSelf) go.SetActive(false);
            go.transform.localPosition = st.localPosition;
            go.transform.localRotation = st.localRotation;
            go.transform.localScale = st.localScale;

            // Added directly, in the original's order: AddComponent would add RequireComponent's parts twice.
            foreach (Component c in source.components.ToArray())
            {
                if (c is Transform || c.destroyed) continue;
                Component copy = (Component)Activator.CreateInstance(c.GetType(), true);
                copy.gameObjectValue = go;
                go.components.Add(copy);
                ctx.objects[c] = copy;
                ctx.components.Add(new KeyValuePair<Component, Component>(c, copy));
                Engine.ComponentAdded(copy);
            }

            foreach (Transform child in st.children.ToArray())
                if (!child.gameObjectValue.destroyed) Build(child.gameObjectValue, go.transform, ctx);
            return go;
        }

        static void CopyComponent(Component source, Component copy, Context ctx)
        {
            if (source is Behaviour b) ((Behaviour)copy).enabled = b.enabled;
            CopyFields(source, copy, source.GetType(), ctx, 0);
        }

        /// <summary>A copy of an asset that is not a GameObject (a Material, a TextAsset...).</summary>
        static Object CloneAsset(Object original)
        {
            Type type = original.GetType();
            Object copy = (Object)New(type, true);
            Context ctx = new Context();
            ctx.objects[original] = copy;
            CopyFields(original, copy, type, ctx, 0);
            copy.name = original.name + "(Clone)";
            copy.hideFlags = original.hideFlags;
            return copy;
        }

        /// <summary>Copies the fields of source into copy, class by class: engine classes all their fields
        /// (but delegates and [NonSerialized] state), game classes the fields Unity serializes; the core's bookkeeping is left.</summary>
        static void CopyFields(object source, object copy, Type type, Context ctx, int depth)
        {
            for (Type t = type; t != null && t != typeof(object) && t != typeof(ValueType); t = t.BaseType)
            {
                if (IsBookkeeping(t)) continue;
                bool engine = t.Assembly == EngineAssembly;
                foreach (FieldInfo f in t.GetFields(Declared))
                {
                    if (f.IsLiteral) continue;
                    if (engine ? IsDelegateLike(f.FieldType) || f.IsDefined(typeof(NonSerializedAttribute), false) : !IsSerializedField(f)) continue;
                    f.SetValue(copy, CopyValue(f.GetValue(source), f.FieldType, !engine, ctx, depth + 1));
                }
            }
        }

        /// <summary>The value a clone holds for a value of the original: Objects of the original hierarchy
        /// re-pointed, other Objects kept; lists, arrays and serializable classes copied deep. A serialized
        /// null becomes what Unity's serializer gives ("" , empty array or list, a new instance).</summary>
        static object CopyValue(object value, Type declared, bool serialized, Context ctx, int depth)
        {
            if (ReferenceEquals(value, null)) return serialized ? SerializedDefault(declared, 0) : null;
            if (value is Object o) return ctx.objects.TryGetValue(o, out object mapped) ? mapped : o;
            Type t = value.GetType();
            if (t.IsPrimitive || t.IsEnum || value is string || value is Type) return value;
            if (value is Delegate) return serialized ? null : value;
            if (depth > MaxDepth) return value;

            if (t.IsValueType)
            {
                if (!HasReferenceFields(t)) return value;
                object box = value;
                CopyFields(value, box, t, ctx, depth);
                return box;
            }

            if (ctx.copies.TryGetValue(value, out object done)) return done;

            if (value is Array array)
            {
                Type element = t.GetElementType();
                if (array.Rank != 1)
                {
                    Array shallow = (Array)array.Clone();
                    ctx.copies[value] = shallow;
                    return shallow;
                }
                Array copy = Array.CreateInstance(element, array.Length);
                ctx.copies[value] = copy;
                for (int i = 0; i < array.Length; i++)
                    copy.SetValue(CopyValue(array.GetValue(i), element, serialized, ctx, depth + 1), i);
                return copy;
            }

            if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>))
            {
                Type element = t.GetGenericArguments()[0];
                IList copy = (IList)Activator.CreateInstance(t);
                ctx.copies[value] = copy;
                foreach (object item in (IList)value) copy.Add(CopyValue(item, element, serialized, ctx, depth + 1));
                return copy;
            }

            if (value is IDictionary dictionary && t.GetConstructor(Type.EmptyTypes) != null)
            {
                IDictionary copy = (IDictionary)Activator.CreateInstance(t);
                ctx.copies[value] = copy;
                foreach (DictionaryEntry entry in dictionary)
                    copy[CopyValue(entry.Key, typeof(object), false, ctx, depth + 1)] = CopyValue(entry.Value, typeof(object), false, ctx, depth + 1);
                return copy;
            }

            if (!serialized && t.IsGenericType && t.Namespace == "System.Collections.Generic" && value is IEnumerable items
                && t.GetConstructor(Type.EmptyTypes) != null)
            {
                MethodInfo add = t.GetMethod("Add", t.GetGenericArguments());
                if (add != null)
                {
                    object copy = Activator.CreateInstance(t);
                    ctx.copies[value] = copy;
                    foreach (object item in items) add.Invoke(copy, new[] { CopyValue(item, typeof(object), false, ctx, depth + 1) });
                    return copy;
                }
            }

            if (IsSerializableClass(t) && !(value is IEnumerator))
            {
                object copy = New(t, true);
                ctx.copies[value] = copy;
                CopyFields(value, copy, t, ctx, depth);
                return copy;
            }
            return value;
        }

        static bool HasReferenceFields(Type structType)
        {
            if (referenceFieldCache.TryGetValue(structType, out bool has)) return has;
            foreach (FieldInfo f in structType.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic))
                if (!f.FieldType.IsPrimitive && !f.FieldType.IsEnum && (!f.FieldType.IsValueType || HasReferenceFields(f.FieldType)))
                    has = true;
            return referenceFieldCache[structType] = has;
        }

        static bool IsDelegateLike(Type t)
        {
            if (typeof(Delegate).IsAssignableFrom(t)) return true;
            if (t.IsArray) return IsDelegateLike(t.GetElementType());
            if (t.IsGenericType)
                foreach (Type a in t.GetGenericArguments())
                    if (IsDelegateLike(a)) return true;
            return false;
        }

        // ---- the serializer's rules, shared with PrefabLoader ----

        /// <summary>The core's own classes, whose fields are the engine's bookkeeping, not component state.</summary>
        internal static bool IsBookkeeping(Type t)
        {
            return t == typeof(Object) || t == typeof(Component) || t == typeof(Behaviour) || t == typeof(MonoBehaviour)
                || t == typeof(Transform) || t == typeof(GameObject);
        }

        /// <summary>A field Unity serializes: public and not [NonSerialized], or [SerializeField]; not static,
        /// const or readonly; of a type Unity can serialize.</summary>
        internal static bool IsSerializedField(FieldInfo f)
        {
            if (f.IsStatic || f.IsInitOnly || f.IsLiteral || f.IsDefined(typeof(NonSerializedAttribute), false)) return false;
            if (!f.IsPublic && !f.IsDefined(typeof(SerializeField), true)) return false;
            return IsSerializableType(f.FieldType);
        }

        /// <summary>The serialized fields of a type, base classes first, the core's bookkeeping left out.</summary>
        internal static FieldInfo[] SerializedFields(Type type)
        {
            if (serializedFieldCache.TryGetValue(type, out FieldInfo[] cached)) return cached;
            List<Type> chain = new List<Type>();
            for (Type t = type; t != null && t != typeof(object) && t != typeof(ValueType); t = t.BaseType)
                if (!IsBookkeeping(t)) chain.Insert(0, t);
            List<FieldInfo> fields = new List<FieldInfo>();
            foreach (Type t in chain)
                foreach (FieldInfo f in t.GetFields(Declared))
                    if (IsSerializedField(f)) fields.Add(f);
            return serializedFieldCache[type] = fields.ToArray();
        }

        internal static bool IsSerializableType(Type t)
        {
            if (t.IsPrimitive || t.IsEnum || t == typeof(string)) return true;
            if (typeof(Object).IsAssignableFrom(t)) return true;
            Type element = ElementType(t);
            if (element != null) return ElementType(element) == null && IsSerializableType(element);
            return IsSerializableClass(t);
        }

        /// <summary>A plain (non-Object) class or struct Unity serializes field by field: an engine type
        /// (Vector3, AnimationCurve, UnityEvent...) or a game type marked [Serializable].</summary>
        internal static bool IsSerializableClass(Type t)
        {
            if (t.IsPrimitive || t.IsEnum || t == typeof(string) || t.IsAbstract || t.IsInterface || t.IsPointer) return false;
            if (typeof(Object).IsAssignableFrom(t) || typeof(Delegate).IsAssignableFrom(t) || t.IsArray) return false;
            if (typeof(YieldInstruction).IsAssignableFrom(t) || t.IsDefined(typeof(CompilerGeneratedAttribute), false)) return false;
            if (t.Assembly == EngineAssembly) return t.DeclaringType != typeof(Engine);
            if (t.Assembly == typeof(object).Assembly || (t.Namespace != null && t.Namespace.StartsWith("System"))) return false;
            return t.IsDefined(typeof(SerializableAttribute), false);
        }

        /// <summary>The element type of an array or a List&lt;T&gt;, else null.</summary>
        internal static Type ElementType(Type t)
        {
            if (t.IsArray) return t.GetArrayRank() == 1 ? t.GetElementType() : null;
            if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>)) return t.GetGenericArguments()[0];
            return null;
        }

        /// <summary>What Unity's serializer gives a null field of the type: "", an empty array or list, a
        /// new instance of a serializable class (its own fields filled alike); null otherwise.</summary>
        internal static object SerializedDefault(Type t, int depth)
        {
            if (t == typeof(string)) return "";
            if (t.IsArray) return t.GetArrayRank() == 1 ? Array.CreateInstance(t.GetElementType(), 0) : null;
            if (ElementType(t) != null) return Activator.CreateInstance(t);
            if (t.IsValueType || !IsSerializableClass(t) || depth > 7) return null;
            object instance = New(t, false);
            if (instance == null) return null;
            foreach (FieldInfo f in SerializedFields(t))
                if (ReferenceEquals(f.GetValue(instance), null) && f.FieldType != t)
                    f.SetValue(instance, SerializedDefault(f.FieldType, depth + 1));
            return instance;
        }

        /// <summary>A new instance: the parameterless constructor (so field initializers run), else one whose
        /// parameters are all optional; else, when allowed, an uninitialized one.</summary>
        internal static object New(Type t, bool uninitializedIfNeeded)
        {
            if (t.IsValueType) return Activator.CreateInstance(t);
            ConstructorInfo ctor = t.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null);
            try
            {
                if (ctor != null) return ctor.Invoke(null);
                foreach (ConstructorInfo c in t.GetConstructors(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic))
                {
                    ParameterInfo[] ps = c.GetParameters();
                    object[] args = new object[ps.Length];
                    bool ok = true;
                    for (int i = 0; i < ps.Length && ok; i++)
                    {
                        if (ps[i].IsDefined(typeof(ParamArrayAttribute), false)) args[i] = Array.CreateInstance(ps[i].ParameterType.GetElementType(), 0);
                        else if (ps[i].IsOptional) args[i] = ps[i].DefaultValue is DBNull ? null : ps[i].DefaultValue;
                        else ok = false;
                    }
                    if (ok) return c.Invoke(args);
                }
            }
            catch (TargetInvocationException e)
            {
                Debug.LogWarning("Could not make a " + t.Name + ": " + (e.InnerException ?? e).Message);
            }
            return uninitializedIfNeeded ? RuntimeHelpers.GetUninitializedObject(t) : null;
        }
    }
}
