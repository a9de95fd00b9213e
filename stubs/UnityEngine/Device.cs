// Stand-in for Unity's device statics, QualitySettings, SystemInfo, Handheld, WWW and Gizmos, and the
// UnityEngine.Assertions namespace (Unity can't be had here). The device is a mid-range phone with fixed
// figures; quality settings are taken and do nothing; Handheld.PlayFullScreenMovie records what it was asked to play;
// WWW reads a local file; gizmos draw nothing.
using System;
using System.Collections.Generic;
using System.IO;

namespace UnityEngine
{
    public static class QualitySettings
    {
        /// <summary>Unity's default quality levels.</summary>
        public static string[] names { get { return new[] { "Fastest", "Fast", "Simple", "Good", "Beautiful", "Fantastic" }; } }
        public static int vSyncCount { get; set; } = 1;

        public static void SetQualityLevel(int index, bool applyExpensiveChanges = true) { }
    }

    /// <summary>A mid-range phone: eight cores, 2 GB of memory, 512 MB of graphics memory, a fixed device id.</summary>
    public static class SystemInfo
    {
        public static string deviceUniqueIdentifier { get { return "5f2b9c3e8a71d4064b1e2c7a9d30f6e1"; } }
        public static int processorCount { get { return 8; } }
        public static int systemMemorySize { get { return 2048; } }
        public static int graphicsMemorySize { get { return 512; } }
        public static bool SupportsRenderTextureFormat(RenderTextureFormat format) { return true; }
    }

    public enum FullScreenMovieControlMode { Full = 0, Minimal = 1, CancelOnInput = 2, Hidden = 3 }
    public enum FullScreenMovieScalingMode { None = 0, AspectFit = 1, AspectFill = 2, Fill = 3 }

    public static class Handheld
    {
        /// <summary>The paths PlayFullScreenMovie was asked to play, in order (nothing is shown).</summary>
        public static readonly List<string> PlayedMovies = new List<string>();

        public static bool PlayFullScreenMovie(string path, Color bgColor, FullScreenMovieControlMode controlMode, FullScreenMovieScalingMode scalingMode)
        {
            PlayedMovies.Add(path);
            Debug.Log("Handheld.PlayFullScreenMovie: " + path);
            return true;
        }
    }

    /// <summary>A download of a local file (a path or a file:// address), done at once; a missing file gives no
    /// bytes and an error.</summary>
    public class WWW : IDisposable
    {
        readonly byte[] data;

        public WWW(string url)
        {
            string path = url.StartsWith("file://", StringComparison.OrdinalIgnoreCase) ? new Uri(url).LocalPath : url;
            data = File.Exists(path) ? File.ReadAllBytes(path) : new byte[0];
            if (!File.Exists(path))
            {
                error = "Couldn't open file " + path;
                Debug.LogWarning("WWW: no file " + path);
            }
        }

        public bool isDone { get { return true; } }
        public byte[] bytes { get { return data; } }
        /// <summary>Null when the download succeeded.</summary>
        public string error { get; private set; }
        public void Dispose() { }
    }

    /// <summary>Editor drawing: nothing is drawn.</summary>
    public static class Gizmos
    {
        public static Color color { get; set; } = Color.white;
        public static void DrawLine(Vector3 from, Vector3 to) { }
    }
}

namespace UnityEngine.Assertions
{
    /// <summary>The scripts import this namespace but call nothing in it.</summary>
    public static class Assert { }
}
