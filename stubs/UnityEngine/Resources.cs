// Stand-in for UnityEngine.Resources and ResourceRequest (Unity can't be had here): assets are files in the
// Resources folder beside the running program, found by path plus extension: .prefab is a GameObject in
// plain JSON (PrefabLoader), .json .txt .csv .xml .bytes a TextAsset, other files a blank placeholder
// asset (AudioClip, Texture2D, Sprite, Material...) named after the file. A missing asset loads as null.
using System;
using System.Collections.Generic;
using System.IO;

namespace UnityEngine
{
    /// <summary>The answer of Resources.LoadAsync; here the load is done at once.</summary>
    public class ResourceRequest : AsyncOperation
    {
        readonly Object assetValue;

        internal ResourceRequest(Object asset)
        {
            assetValue = asset;
            isDone = true;
        }

        public Object asset { get { return assetValue; } }
    }

    public static partial class Resources
    {
        static readonly string[] TextExtensions = { ".json", ".txt", ".csv", ".xml", ".bytes", ".yaml", ".html", ".htm", ".fnt" };
        static readonly string[] ModelExtensions = { ".fbx", ".obj", ".blend", ".dae", ".3ds", ".max" };

        /// <summary>Placeholder asset types by extension, by type name in the UnityEngine assembly; the first is
        /// what an untyped load gives.</summary>
        static readonly Dictionary<string, string[]> PlaceholderTypes = new Dictionary<string, string[]>(StringComparer.OrdinalIgnoreCase)
        {
            { ".wav", new[] { "AudioClip" } }, { ".mp3", new[] { "AudioClip" } }, { ".ogg", new[] { "AudioClip" } },
            { ".aif", new[] { "AudioClip" } }, { ".aiff", new[] { "AudioClip" } },
            { ".png", new[] { "Texture2D", "Sprite" } }, { ".jpg", new[] { "Texture2D", "Sprite" } },
            { ".jpeg", new[] { "Texture2D", "Sprite" } }, { ".tga", new[] { "Texture2D", "Sprite" } },
            { ".psd", new[] { "Texture2D", "Sprite" } }, { ".gif", new[] { "Texture2D", "Sprite" } },
            { ".bmp", new[] { "Texture2D", "Sprite" } }, { ".tif", new[] { "Texture2D", "Sprite" } },
            { ".exr", new[] { "Texture2D" } },
            { ".mat", new[] { "Material" } },
            { ".anim", new[] { "AnimationClip" } },
            { ".controller", new[] { "RuntimeAnimatorController" } },
            { ".overrideController", new[] { "AnimatorOverrideController", "RuntimeAnimatorController" } },
            { ".mixer", new[] { "AudioMixerGroup", "AudioMixer" } },
            { ".shader", new[] { "Shader" } },
            { ".ttf", new[] { "Font" } }, { ".otf", new[] { "Font" } }, { ".fontsettings", new[] { "Font" } },
            { ".physicMaterial", new[] { "PhysicMaterial" } },
            { ".mesh", new[] { "Mesh" } },
            { ".renderTexture", new[] { "RenderTexture" } },
            { ".mp4", new[] { "VideoClip" } }, { ".mov", new[] { "VideoClip" } },
        };

        static readonly Dictionary<string, Object> cache = new Dictionary<string, Object>(StringComparer.Ordinal);
        static readonly Dictionary<string, Type> engineTypes = new Dictionary<string, Type>(StringComparer.Ordinal);
        static readonly HashSet<string> loadingPrefabs = new HashSet<string>(StringComparer.Ordinal);
        /// <summary>Resources-relative path without extension (lower case, '/' separated) to its files.</summary>
        static SortedDictionary<string, List<string>> index;

        /// <summary>The Resources folder beside the running program.</summary>
        internal static string Root { get { return Path.Combine(AppContext.BaseDirectory, "Resources"); } }

        public static Object Load(string path) { return Load(path, typeof(Object)); }
        public static T Load<T>(string path) where T : Object { return (T)Load(path, typeof(T)); }
        public static Object Load(string path, Type systemTypeInstance)
        {
            List<string> files;
            if (path == null || !Index().TryGetValue(Normalize(path), out files)) return null;
            foreach (string file in files)
            {
                Object asset = LoadFile(file, systemTypeInstance ?? typeof(Object));
                if (asset != null) return asset;
            }
            return null;
        }

        public static ResourceRequest LoadAsync(string path) { return new ResourceRequest(Load(path)); }
        public static ResourceRequest LoadAsync<T>(string path) where T : Object { return new ResourceRequest(Load(path, typeof(T))); }
        public static ResourceRequest LoadAsync(string path, Type type) { return new ResourceRequest(Load(path, type)); }

        /// <summary>Every asset of the type in the folder and its subfolders, in path order.</summary>
        public static T[] LoadAll<T>(string path) where T : Object
        {
            Object[] all = LoadAll(path, typeof(T));
            T[] typed = new T[all.Length];
            for (int i = 0; i < all.Length; i++) typed[i] = (T)all[i];
            return typed;
        }
        public static Object[] LoadAll(string path, Type systemTypeInstance)
        {
            List<Object> found = new List<Object>();
            string folder = Normalize(path ?? "");
            foreach (KeyValuePair<string, List<string>> entry in Index())
            {
                if (folder.Length > 0 && entry.Key != folder && !entry.Key.StartsWith(folder + "/", StringComparison.Ordinal)) continue;
                foreach (string file in entry.Value)
                {
                    Object asset = LoadFile(file, systemTypeInstance ?? typeof(Object));
                    if (asset != null) found.Add(asset);
                }
            }
            return found.ToArray();
        }

        /// <summary>Forgets a loaded asset: the next load of its path gives a fresh one.</summary>
        public static void UnloadAsset(Object assetToUnload)
        {
            // Only the cache entries that hold this object are dropped, and the object and every
            // reference to it stay as they were. Unity instead frees the asset and reloads it from
            // disk on its next use, and reports an error when given a GameObject or Component,
            // which this stub accepts.
            if (ReferenceEquals(assetToUnload, null)) return;
            List<string> keys = new List<string>();
            foreach (KeyValuePair<string, Object> entry in cache)
                if (ReferenceEquals(entry.Value, assetToUnload)) keys.Add(entry.Key);
            foreach (string key in keys) cache.Remove(key);
        }

        /// <summary>Forgets every loaded asset and the file list (Engine.Reset).</summary>
        internal static void ClearCache()
        {
            cache.Clear();
            index = null;
        }

        static string Normalize(string path)
        {
            return path.Replace('\\', '/').Trim().Trim('/').ToLowerInvariant();
        }

        static SortedDictionary<string, List<string>> Index()
        {
            if (index != null) return index;
            index = new SortedDictionary<string, List<string>>(StringComparer.Ordinal);
            string root = Root;
            if (!Directory.Exists(root)) return index;
            List<string> files = new List<string>(Directory.GetFiles(root, "*", SearchOption.AllDirectories));
            files.Sort(StringComparer.OrdinalIgnoreCase);
            foreach (string file in files)
            {
                if (file.EndsWith(".meta", StringComparison.OrdinalIgnoreCase)) continue;
                string relative = Path.GetRelativePath(root, file);
                string key = Normalize(Path.ChangeExtension(relative, null));
                if (!index.TryGetValue(key, out List<string> list)) index[key] = list = new List<string>();
                list.Add(file);
            }
            return index;
        }

        /// <summary>The asset of the requested type that a file holds, or null when the file holds none.</summary>
        static Object LoadFile(string file, Type type)
        {
            string extension = Path.GetExtension(file).ToLowerInvariant();
            if (extension == ".prefab" || Array.IndexOf(ModelExtensions, extension) >= 0)
            {
                bool component = typeof(Component).IsAssignableFrom(type);
                if (!component && !type.IsAssignableFrom(typeof(GameObject))) return null;
                GameObject prefab = (GameObject)Cached(file, typeof(GameObject), () => extension == ".prefab" ? LoadPrefab(file) : BlankModel(file));
                if (prefab == null || !component) return prefab;
                return prefab.GetComponent(type);
            }
            if (Array.IndexOf(TextExtensions, extension) >= 0)
            {
                if (!type.IsAssignableFrom(typeof(TextAsset))) return null;
                return Cached(file, typeof(TextAsset), () => ReadText(file));
            }
            Type assetType = PlaceholderType(extension, type);
            if (assetType == null) return null;
            if (assetType == typeof(TextAsset)) return Cached(file, typeof(TextAsset), () => ReadText(file));
            return Cached(file, assetType, () => Placeholder(assetType, Path.GetFileNameWithoutExtension(file)));
        }

        static Object Cached(string file, Type type, Func<Object> load)
        {
            string key = file + "|" + type.FullName;
            if (cache.TryGetValue(key, out Object asset) && Object.IsAlive(asset)) return asset;
            asset = load();
            if (asset != null) cache[key] = asset;
            return asset;
        }

        static GameObject LoadPrefab(string file)
        {
            if (!loadingPrefabs.Add(file))
            {
                Debug.LogWarning("Resources: prefab " + Path.GetRelativePath(Root, file) + " refers to itself through '@'; use '#Name' for a part of the same prefab.");
                return null;
            }
            try { return PrefabLoader.Load(file); }
            catch (Exception e)
            {
                Debug.LogError("Resources: prefab " + Path.GetRelativePath(Root, file) + " could not be read: " + e.Message);
                return null;
            }
            finally { loadingPrefabs.Remove(file); }
        }

        static GameObject BlankModel(string file)
        {
            Engine.loadingAsset++;
            // A model file loads as an empty GameObject named after the file, with none of the
            // meshes, materials or child objects that Unity imports from it.
            try { return new GameObject(Path.GetFileNameWithoutExtension(file)); }
            finally { Engine.loadingAsset--; }
        }

        static TextAsset ReadText(string file)
        {
            TextAsset asset = new TextAsset(File.ReadAllBytes(file));
            asset.name = Path.GetFileNameWithoutExtension(file);
            return asset;
        }

        /// <summary>The placeholder type for a file: by extension when it is known (and it must suit the
        /// requested type), else the requested type itself when it is a concrete asset type.</summary>
        static Type PlaceholderType(string extension, Type requested)
        {
            if (PlaceholderTypes.TryGetValue(extension, out string[] names))
            {
                foreach (string name in names)
                {
                    Type t = EngineType(name);
                    if (t != null && requested.IsAssignableFrom(t)) return t;
                }
                return null;
            }
            bool concreteAsset = typeof(Object).IsAssignableFrom(requested) && requested != typeof(Object) && !requested.IsAbstract
                && !typeof(Component).IsAssignableFrom(requested) && requested != typeof(GameObject);
            return concreteAsset ? requested : null;
        }

        static Type EngineType(string name)
        {
            if (engineTypes.TryGetValue(name, out Type found)) return found;
            foreach (Type t in typeof(Object).Assembly.GetTypes())
                if (t.Name == name && typeof(Object).IsAssignableFrom(t)) { found = t; break; }
            engineTypes[name] = found;
            return found;
        }

        /// <summary>A blank asset of the type, named; null when the type can't be made.</summary>
        internal static Object Placeholder(Type type, string name)
        {
            if (type.IsAbstract || typeof(Component).IsAssignableFrom(type) || type == typeof(GameObject)) return null;
            Object asset;
            try { asset = (Object)Activator.CreateInstance(type, true); }
            catch (Exception) { return null; }
            asset.name = name;
            return asset;
        }
    }
}
