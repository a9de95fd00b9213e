// Stand-in for Unity's prefab asset import (Unity can't be had here): builds a prefab asset (a GameObject
// outside the scene) from the plain JSON format of a .prefab file under Resources:
// {"name", "active", "tag", "layer", "components": {"TypeName": {"field": value}}, "children": [...]}.
// Values: numbers, bools, strings, enum names, [x,y(,z(,w))] vectors and colors, arrays, objects for
// serializable classes, "#Name" for a part of the same prefab ("#Name:Type" for its component of that type),
// "@path" for an asset loaded through Resources, and [{"target", "method", "arg"}] for a UnityEvent's
// persistent calls. Serialized fields the file leaves null then get what Unity's serializer gives, and
// engine art types a blank placeholder.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Reflection;
using Newtonsoft.Json.Linq;
using UnityEngine.Events;

namespace UnityEngine
{
    internal static class PrefabLoader
    {
        const BindingFlags Declared = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;

        static readonly Dictionary<string, Type> componentTypes = new Dictionary<string, Type>(StringComparer.Ordinal);
        static readonly string[] BuiltinLayers = { "Default", "TransparentFX", "Ignore Raycast", "", "Water", "UI" };

        sealed class Build
        {
            public string file;
            public GameObject root;
            public readonly List<Pending> pending = new List<Pending>();
            /// <summary>The members the file sets, by object: defaults leave them as the file gives them (even null).</summary>
            public readonly Dictionary<object, HashSet<string>> given = new Dictionary<object, HashSet<string>>(ReferenceEqualityComparer.Instance);

            public void Given(object target, string member)
            {
                if (target.GetType().IsValueType) return;
                if (!given.TryGetValue(target, out HashSet<string> names)) given[target] = names = new HashSet<string>(StringComparer.Ordinal);
                string capital = member.Length > 0 ? char.ToUpperInvariant(member[0]) + member.Substring(1) : member;
                // A property's backing field goes by one of these names.
                names.UnionWith(new[] { member, "m_" + capital, "m_" + member, "_" + member, "<" + member + ">k__BackingField" });
            }

            public bool IsGiven(object target, string field)
            {
                return given.TryGetValue(target, out HashSet<string> names) && names.Contains(field);
            }
        }

        sealed class Pending
        {
            public GameObject go;
            public Component component;
            public JObject fields;
        }

        /// <summary>The prefab asset that a .prefab file describes.</summary>
        internal static GameObject Load(string file)
        {
            JObject json = JObject.Parse(File.ReadAllText(file));
            Build b = new Build { file = file };
            Engine.loadingAsset++;
            try
            {
                b.root = BuildObject(json, null, b, Path.GetFileNameWithoutExtension(file));
                foreach (Pending p in b.pending)
                {
                    // A Transform entry is read late: a UI component may have swapped in a RectTransform.
                    object target = p.component is Transform ? p.go.transform : p.component;
                    ApplyFields(target, p.fields, b, p.go);
                }
                List<GameObject> all = new List<GameObject>();
                Collect(b.root, all);
                foreach (GameObject go in all)
                    foreach (Component c in go.components.ToArray())
                        FillDefaults(c, go, true, 0, new HashSet<Type>(), b);
                return b.root;
            }
            finally { Engine.loadingAsset--; }
        }

        static void Collect(GameObject go, List<GameObject> all)
        {
            all.Add(go);
            foreach (Transform child in go.transform.children) Collect(child.gameObjectValue, all);
        }

        static GameObject BuildObject(JObject json, Transform parent, Build b, string defaultName)
        {
            JObject components = json["components"] as JObject;
            string name = json["name"] != null ? (string)json["name"] : defaultName;
            GameObject go = components != null && components["RectTransform"] != null
                ? new GameObject(name, typeof(RectTransform)) : new GameObject(name);
            if (parent != null) go.transform.SetParent(parent, false);
            if (json["tag"] != null) go.tag = (string)json["tag"];
            if (json["layer"] != null) go.layer = Layer(json["layer"], b);
            if (json["active"] != null && !(bool)json["active"]) go.SetActive(false);

            if (components != null)
                foreach (JProperty entry in components.Properties())
                {
                    Type type = FindComponentType(entry.Name);
                    if (type == null)
                    {
                        Warn(b, "no component type " + entry.Name);
                        continue;
                    }
                    // A type is matched exactly and can appear only once per object, because JSON
                    // keys are unique, while a Unity prefab can hold several components of one
                    // type on one object.
                    Component c = ExactComponent(go, type) ?? go.AddComponent(type);
                    if (entry.Value is JObject fields) b.pending.Add(new Pending { go = go, component = c, fields = fields });
                    else if (entry.Value.Type != JTokenType.Null) Warn(b, entry.Name + " on " + name + " is not an object of fields");
                }

            if (json["children"] is JArray children)
                foreach (JToken child in children)
                    if (child is JObject childJson) BuildObject(childJson, go.transform, b, "GameObject");
            return go;
        }

        static Component ExactComponent(GameObject go, Type type)
        {
            if (typeof(Transform).IsAssignableFrom(type)) return null;
            foreach (Component c in go.components)
                if (c.GetType() == type) return c;
            return null;
        }

        static int Layer(JToken token, Build b)
        {
            if (token.Type == JTokenType.Integer) return (int)token;
            int index = Array.IndexOf(BuiltinLayers, (string)token);
            if (index >= 0) return index;
            Warn(b, "unknown layer " + token);
            return 0;
        }

        // ---- types ----

        /// <summary>A component type by simple or full name: the game's scripts first, then UnityEngine, the
        /// SDK stand-ins and any other loaded assembly.</summary>
        internal static Type FindComponentType(string name)
        {
            if (componentTypes.TryGetValue(name, out Type found)) return found;
            foreach (Assembly assembly in SearchOrder())
            {
                found = FindIn(assembly, name);
                if (found != null) break;
            }
            componentTypes[name] = found;
            return found;
        }

        static IEnumerable<Assembly> SearchOrder()
        {
            List<Assembly> loaded = new List<Assembly>(AppDomain.CurrentDomain.GetAssemblies());
            if (!loaded.Exists(a => a.GetName().Name == "Assembly-CSharp"))
            {
                try { loaded.Add(Assembly.Load("Assembly-CSharp")); }
                catch (Exception) { }
            }
            foreach (string first in new[] { "Assembly-CSharp", "UnityEngine", "Plugins" })
                foreach (Assembly a in loaded)
                    if (a.GetName().Name == first) yield return a;
            foreach (Assembly a in loaded)
            {
                string n = a.GetName().Name;
                if (n != "Assembly-CSharp" && n != "UnityEngine" && n != "Plugins" && !a.IsDynamic) yield return a;
            }
        }

        static Type FindIn(Assembly assembly, string name)
        {
            Type[] types;
            try { types = assembly.GetTypes(); }
            catch (ReflectionTypeLoadException e) { types = e.Types; }
            catch (Exception) { return null; }
            // Types are found by name, and the first match in search order wins when two types
            // share a simple name. Unity binds a prefab's scripts by the script asset's GUID, not
            // by name.
            foreach (Type t in types)
                if (t != null && (t.FullName == name || t.Name == name) && typeof(Component).IsAssignableFrom(t) && !t.IsAbstract)
                    return t;
            return null;
        }

        // ---- values ----

        static void ApplyFields(object target, JObject fields, Build b, GameObject owner)
        {
            foreach (JProperty field in fields.Properties()) SetMember(target, field.Name, field.Value, b, owner);
        }

        /// <summary>Sets an instance field of that name (public or private, base classes too), else a property
        /// with a setter.</summary>
        static void SetMember(object target, string name, JToken value, Build b, GameObject owner)
        {
            Type type = target.GetType();
            b.Given(target, name);
            // Any instance field of that name is written here, including private fields without
            // SerializeField and readonly or NonSerialized ones. Unity's serializer fills only
            // serialized fields.
            FieldInfo field = FindField(type, name);
            if (field != null)
            {
                field.SetValue(target, Convert(value, field.FieldType, field.GetValue(target), b, owner));
                return;
            }
            // A property is set by running its setter, so that setter's code runs during loading.
            // Unity's serializer never calls property setters.
            PropertyInfo property = FindProperty(type, name);
            if (property != null)
            {
                object current = property.CanRead && property.GetIndexParameters().Length == 0 ? property.GetValue(target) : null;
                object converted = Convert(value, property.PropertyType, current, b, owner);
                MethodInfo setter = property.GetSetMethod(true);
                if (setter != null) setter.Invoke(target, new[] { converted });
                else if (!ReferenceEquals(converted, current)) Warn(b, type.Name + "." + name + " can't be set");
                return;
            }
            Warn(b, "no field or property " + name + " on " + type.Name);
        }

        static FieldInfo FindField(Type type, string name)
        {
            for (Type t = type; t != null && t != typeof(object); t = t.BaseType)
            {
                if (Cloner.IsBookkeeping(t)) continue;
                FieldInfo f = t.GetField(name, Declared);
                if (f != null && !f.IsLiteral) return f;
            }
            return null;
        }

        static PropertyInfo FindProperty(Type type, string name)
        {
            for (Type t = type; t != null && t != typeof(object); t = t.BaseType)
            {
                PropertyInfo p = t.GetProperty(name, Declared);
                if (p != null && p.GetIndexParameters().Length == 0) return p;
            }
            return null;
        }

        /// <summary>The value of a JSON token as the type; current is what the field holds now (filled in place
        /// for nested objects and UnityEvents).</summary>
        static object Convert(JToken token, Type type, object current, Build b, GameObject owner)
        {
            Type underlying = Nullable.GetUnderlyingType(type);
            // Nullable fields are filled like their underlying type here, while Unity's serializer
            // does not store Nullable fields at all.
            if (token.Type == JTokenType.Null) return type.IsValueType && underlying == null ? Activator.CreateInstance(type) : null;
            if (underlying != null) type = underlying;

            if (typeof(Object).IsAssignableFrom(type) && token is JObject inline && !typeof(Component).IsAssignableFrom(type) && type != typeof(GameObject))
            {
                // An asset written in place (a placeholder clip with its length and events).
                Object asset = (Object)(current ?? Cloner.New(type, true));
                ApplyFields(asset, inline, b, owner);
                return asset;
            }
            if (typeof(Object).IsAssignableFrom(type)) return ResolveObject(token, type, b);
            if (typeof(UnityEventBase).IsAssignableFrom(type) && token is JArray calls) return PersistentCalls(calls, type, current, b, owner);
            if (type == typeof(string)) return token.Type == JTokenType.String ? (string)token : token.ToString();
            if (type.IsEnum)
            {
                if (token.Type == JTokenType.Integer) return Enum.ToObject(type, (long)token);
                return Enum.Parse(type, ((string)token).Replace('|', ','), true);
            }
            if (type.IsPrimitive || type == typeof(decimal)) return token.ToObject(type);
            if (type == typeof(object)) return Plain(token, b);
            if (type == typeof(Color) && token.Type == JTokenType.String) return HexColor((string)token, b);

            Type element = Cloner.ElementType(type);
            if (element != null && token is JArray list)
            {
                IList items = type.IsArray ? Array.CreateInstance(element, list.Count) : (IList)Activator.CreateInstance(type);
                for (int i = 0; i < list.Count; i++)
                {
                    object item = Convert(list[i], element, null, b, owner);
                    if (type.IsArray) items[i] = item;
                    else items.Add(item);
                }
                return items;
            }
            if (token is JArray numbers && type.IsValueType) return Numbers(numbers, type, b);
            Type dictionary = Array.Find(type.GetInterfaces(), i => i.IsGenericType && i.GetGenericTypeDefinition() == typeof(IDictionary<,>));
            // Dictionaries are filled here from JSON objects, with each key converted from its
            // name as a JSON string, though Unity's serializer does not store dictionaries.
            if (dictionary != null && token is JObject pairs)
            {
                IDictionary entries = (IDictionary)(current ?? Cloner.New(type, true));
                Type[] kv = dictionary.GetGenericArguments();
                foreach (JProperty pair in pairs.Properties())
                    entries[Convert(new JValue(pair.Name), kv[0], null, b, owner)] = Convert(pair.Value, kv[1], null, b, owner);
                return entries;
            }
            if (token is JObject members)
            {
                object instance = current ?? Cloner.New(type, true);
                ApplyFields(instance, members, b, owner);
                return instance;
            }
            return token.ToObject(type);
        }

        /// <summary>A struct from a list of numbers: a constructor taking that many floats (Vector2/3/4,
        /// Color, Rect...); a Quaternion from three numbers is Euler angles.</summary>
        static object Numbers(JArray numbers, Type type, Build b)
        {
            float[] values = new float[numbers.Count];
            for (int i = 0; i < values.Length; i++) values[i] = (float)numbers[i];
            if (type == typeof(Quaternion) && values.Length == 3) return Quaternion.Euler(values[0], values[1], values[2]);
            foreach (ConstructorInfo ctor in type.GetConstructors())
            {
                ParameterInfo[] ps = ctor.GetParameters();
                if (ps.Length != values.Length || !Array.TrueForAll(ps, p => p.ParameterType == typeof(float))) continue;
                object[] args = new object[values.Length];
                for (int i = 0; i < values.Length; i++) args[i] = values[i];
                return ctor.Invoke(args);
            }
            Warn(b, type.Name + " can't be made from " + values.Length + " numbers");
            return Activator.CreateInstance(type);
        }

        static Color HexColor(string text, Build b)
        {
            string hex = text.TrimStart('#');
            if ((hex.Length == 6 || hex.Length == 8) && uint.TryParse(hex, NumberStyles.HexNumber, CultureInfo.InvariantCulture, out uint v))
            {
                if (hex.Length == 6) v = (v << 8) | 0xFF;
                return new Color((v >> 24 & 0xFF) / 255f, (v >> 16 & 0xFF) / 255f, (v >> 8 & 0xFF) / 255f, (v & 0xFF) / 255f);
            }
            Warn(b, "not a color: " + text);
            return Color.white;
        }

        /// <summary>A plain value for an untyped slot (an event argument): a number, bool, string or an Object
        /// reference ("#Name", "@path").</summary>
        static object Plain(JToken token, Build b)
        {
            switch (token.Type)
            {
                case JTokenType.Integer: return (int)(long)token;
                case JTokenType.Float: return (float)token;
                case JTokenType.Boolean: return (bool)token;
                case JTokenType.String:
                    string s = (string)token;
                    return s.StartsWith("#") || s.StartsWith("@") ? ResolveObject(token, typeof(Object), b) : (object)s;
                case JTokenType.Null: return null;
                default: return token.ToString();
            }
        }

        /// <summary>"#Name": the object of that name in this prefab (or its component of the type), "#Name:Type"
        /// its component of that type (for a slot typed Object); "@path" or "@Resources/path": an asset loaded
        /// through Resources.</summary>
        static Object ResolveObject(JToken token, Type type, Build b)
        {
            string text = token.Type == JTokenType.String ? (string)token : null;
            if (string.IsNullOrEmpty(text)) return null;
            if (text.StartsWith("#"))
            {
                string[] parts = text.Substring(1).Split(':');
                GameObject go = FindInPrefab(b.root, parts[0]);
                if (go == null)
                {
                    Warn(b, "no object named " + parts[0] + " in the prefab");
                    return null;
                }
                if (parts.Length > 1) type = FindComponentType(parts[1]) ?? type;
                Object found = AsType(go, type);
                if (found == null) Warn(b, text + " has no " + type.Name);
                return found;
            }
            if (text.StartsWith("@"))
            {
                string path = text.Substring(1);
                if (path.StartsWith("Resources/", StringComparison.OrdinalIgnoreCase)) path = path.Substring("Resources/".Length);
                Object asset = Resources.Load(path, type);
                if (asset == null) Warn(b, "no asset " + path + " of type " + type.Name);
                return asset;
            }
            Warn(b, "a reference must be \"#Name\" or \"@path\", not \"" + text + "\"");
            return null;
        }

        static Object AsType(GameObject go, Type type)
        {
            if (type.IsAssignableFrom(typeof(GameObject))) return go;
            if (type.IsInstanceOfType(go.transform)) return go.transform;
            if (typeof(Component).IsAssignableFrom(type)) return go.GetComponent(type);
            return null;
        }

        static GameObject FindInPrefab(GameObject root, string name)
        {
            // The search goes breadth first from the root, so when names repeat, the shallowest
            // object is taken first and then the first among its siblings. Unity refers to parts
            // by id, so repeated names do not matter there.
            Queue<Transform> queue = new Queue<Transform>();
            queue.Enqueue(root.transform);
            while (queue.Count > 0)
            {
                Transform t = queue.Dequeue();
                if (t.gameObjectValue.name == name) return t.gameObjectValue;
                foreach (Transform child in t.children) queue.Enqueue(child);
            }
            if (name.Contains("/"))
            {
                Transform t = root.transform.Find(name);
                if (t != null) return t.gameObjectValue;
            }
            return null;
        }

        /// <summary>A UnityEvent's inspector-wired calls: [{"target": "#Name", "method": "M", "arg": value}];
        /// without a target the call goes to the event owner's object.</summary>
        static object PersistentCalls(JArray calls, Type type, object current, Build b, GameObject owner)
        {
            UnityEventBase unityEvent = (UnityEventBase)(current ?? Cloner.New(type, true));
            foreach (JToken call in calls)
            {
                if (!(call is JObject c) || c["method"] == null)
                {
                    Warn(b, "a persistent call needs a \"method\": " + call.ToString(Newtonsoft.Json.Formatting.None));
                    continue;
                }
                Object target = c["target"] != null ? ResolveObject(c["target"], typeof(Object), b) : owner;
                if (target == null) continue;
                object argument = c["arg"] != null ? Plain(c["arg"], b) : null;
                unityEvent.AddPersistentCall(target, (string)c["method"], argument);
            }
            return unityEvent;
        }

        // ---- defaults ----

        /// <summary>Gives the serialized fields that are still null what Unity's serializer gives: "", empty
        /// arrays and lists, new serializable class instances (filled alike), and for engine art types a
        /// blank placeholder (a child object with the component, or a blank asset) when art is true.</summary>
        static void FillDefaults(object target, GameObject owner, bool art, int depth, HashSet<Type> chain, Build b)
        {
            Type type = target.GetType();
            // Filling stops past depth 7 and at any type already on the current chain, so a class
            // that holds itself gets no instance. Unity's serializer goes ten levels deep and
            // warns past that.
            if (depth > 7 || !chain.Add(type)) return;
            foreach (FieldInfo f in Cloner.SerializedFields(type))
            {
                Type ft = f.FieldType;
                object value = f.GetValue(target);
                if (ReferenceEquals(value, null))
                {
                    if (b.IsGiven(target, f.Name)) continue;
                    if (typeof(Object).IsAssignableFrom(ft))
                    {
                        if (art && IsArtType(ft)) f.SetValue(target, Placeholder(ft, f.Name, owner, b));
                        continue;
                    }
                    if (ft == typeof(string) || ft.IsArray || Cloner.ElementType(ft) != null) value = Cloner.SerializedDefault(ft, 0);
                    else if (!ft.IsValueType && Cloner.IsSerializableClass(ft) && !chain.Contains(ft)) value = Cloner.New(ft, false);
                    if (ReferenceEquals(value, null)) continue;
                    f.SetValue(target, value);
                }
                if (ft.IsValueType)
                {
                    if (!ft.IsPrimitive && !ft.IsEnum && ft.Assembly != Cloner.EngineAssembly && Cloner.IsSerializableClass(ft))
                    {
                        FillDefaults(value, owner, art, depth + 1, chain, b);
                        f.SetValue(target, value);
                    }
                    continue;
                }
                if (Cloner.IsSerializableClass(ft)) FillDefaults(value, owner, art, depth + 1, chain, b);
                else
                {
                    Type element = Cloner.ElementType(ft);
                    if (element != null && !element.IsValueType && Cloner.IsSerializableClass(element) && !chain.Contains(element))
                    {
                        IList items = (IList)value;
                        for (int i = 0; i < items.Count; i++)
                        {
                            if (ReferenceEquals(items[i], null)) items[i] = Cloner.New(element, false);
                            if (!ReferenceEquals(items[i], null)) FillDefaults(items[i], owner, art, depth + 1, chain, b);
                        }
                    }
                }
            }
            chain.Remove(type);
        }

        /// <summary>An engine art type: a concrete UnityEngine.Object type of the engine (GameObject, a
        /// component such as Button or Animator, an asset such as Sprite or AudioClip); not data (TextAsset)
        /// nor the bare base classes.</summary>
        static bool IsArtType(Type t)
        {
            if (t.Assembly != Cloner.EngineAssembly || t.IsAbstract || t == typeof(TextAsset)) return false;
            if (t == typeof(Object) || t == typeof(Component) || t == typeof(Behaviour) || t == typeof(MonoBehaviour)) return false;
            return t.Name != "ScriptableObject";
        }

        static Object Placeholder(Type type, string name, GameObject owner, Build b)
        {
            if (type != typeof(GameObject) && !typeof(Component).IsAssignableFrom(type)) return Resources.Placeholder(type, name);
            // Each placeholder for a GameObject or component is a new child of the owner, named
            // after the field. Child counts and GetComponentsInChildren calls on the prefab
            // therefore see objects that the Unity prefab does not have.
            GameObject child = new GameObject(name);
            child.transform.SetParent(owner.transform, false);
            Object result = type == typeof(GameObject) ? (Object)child : child.AddComponent(type);
            foreach (Component c in child.components.ToArray()) FillDefaults(c, child, false, 0, new HashSet<Type>(), b);
            // Missing art takes no touches: a placeholder image or text must not hide what lies under it.
            foreach (UI.Graphic graphic in child.GetComponents<UI.Graphic>()) graphic.raycastTarget = false;
            return type.IsInstanceOfType(result) ? result : null;
        }

        static void Warn(Build b, string message)
        {
            Debug.LogWarning("Prefab " + Path.GetFileName(b.file) + ": " + message);
        }
    }
}
