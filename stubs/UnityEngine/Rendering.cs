// Stand-in for Unity's rendering types, Renderer (Mesh, SkinnedMesh, Sprite, Trail), MeshFilter, Mesh, Material,
// Shader, Texture/Texture2D, Sprite, TextMesh and StaticBatchingUtility (Unity can't be had here): nothing is
// drawn. They keep the values set on them; a mesh keeps its arrays, a texture its pixels; a renderer's material
// is its own copy of the shared one, as in Unity; bounds come from the mesh (else a unit box) in world space, and
// a renderer is visible while it is enabled, on an active object and inside the view of an enabled camera.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public enum TextureFormat { Alpha8 = 1, RGBA32 = 4, ARGB32 = 5 }
    public enum FilterMode { Point = 0, Bilinear = 1, Trilinear = 2 }
    public enum TextureWrapMode { Repeat = 0, Clamp = 1 }
    public enum RenderTextureFormat { ARGB32 = 0, Depth = 1 }

    public class Shader : Object
    {
        static readonly Dictionary<string, Shader> found = new Dictionary<string, Shader>();

        Shader() { name = ""; }

        /// <summary>A named placeholder shader, the same one for the same name.</summary>
        public static Shader Find(string name)
        {
            if (name == null) return null;
            if (!found.TryGetValue(name, out Shader shader) || !IsAlive(shader)) found[name] = shader = new Shader { name = name };
            return shader;
        }
    }

    /// <summary>A material: its shader and the properties set on it, by name (colors, floats, vectors,
    /// textures with their offset and scale).</summary>
    public class Material : Object
    {
        public Shader shader;
        Dictionary<string, Color> colors = new Dictionary<string, Color>();
        Dictionary<string, float> floats = new Dictionary<string, float>();
        Dictionary<string, Vector4> vectors = new Dictionary<string, Vector4>();
        Dictionary<string, Texture> textures = new Dictionary<string, Texture>();
        /// <summary>The renderer whose own copy this is (Renderer.material).</summary>
        [NonSerialized] internal Renderer instanceOf;

        Material() { name = ""; }
        public Material(Shader shader) { name = ""; this.shader = shader; }
        public Material(Material source)
        {
            name = source.name;
            shader = source.shader;
            colors = new Dictionary<string, Color>(source.colors);
            floats = new Dictionary<string, float>(source.floats);
            vectors = new Dictionary<string, Vector4>(source.vectors);
            textures = new Dictionary<string, Texture>(source.textures);
        }

        /// <summary>Every property can be set and read back here (the shaders' property lists are art).</summary>
        public bool HasProperty(string propertyName) { return true; }

        public Color color { get { return GetColor("_Color"); } set { SetColor("_Color", value); } }
        public void SetColor(string propertyName, Color value) { colors[propertyName] = value; }
        /// <summary>A color never set reads white, as a shader's default color.</summary>
        public Color GetColor(string propertyName) { return colors.TryGetValue(propertyName, out Color c) ? c : Color.white; }

        public void SetFloat(string propertyName, float value) { floats[propertyName] = value; }
        public float GetFloat(string propertyName) { return floats.TryGetValue(propertyName, out float f) ? f : 0f; }

        public void SetVector(string propertyName, Vector4 value) { vectors[propertyName] = value; }

        public void SetTexture(string propertyName, Texture value) { textures[propertyName] = value; }
        /// <summary>By property id; id 0 is the main texture here.</summary>
        public void SetTexture(int nameID, Texture value) { SetTexture(nameID == 0 ? "_MainTex" : "#" + nameID, value); }
        public Texture GetTexture(string propertyName) { return textures.TryGetValue(propertyName, out Texture t) ? t : null; }

        public Vector2 mainTextureOffset { get { return GetTextureOffset("_MainTex"); } set { SetTextureOffset("_MainTex", value); } }
        public Vector2 mainTextureScale { get; set; } = Vector2.one;
        public void SetTextureOffset(string propertyName, Vector2 value) { vectors[propertyName + "_ST.offset"] = new Vector4(value.x, value.y, 0f, 0f); }
        public Vector2 GetTextureOffset(string propertyName)
        {
            return vectors.TryGetValue(propertyName + "_ST.offset", out Vector4 v) ? new Vector2(v.x, v.y) : Vector2.zero;
        }
    }

    public class Texture : Object
    {
        [SerializeField] internal int m_Width;
        [SerializeField] internal int m_Height;

        public int width { get { return m_Width; } }
        public FilterMode filterMode { get; set; } = FilterMode.Bilinear;
        public TextureWrapMode wrapMode { get; set; } = TextureWrapMode.Repeat;
    }

    /// <summary>A texture with a real pixel array, 8 bits a channel, row by row from the bottom left. Alpha8
    /// keeps only alpha (its colors read black with that alpha).</summary>
    public class Texture2D : Texture
    {
        [SerializeField] TextureFormat m_Format;
        [SerializeField] Color32[] m_Pixels;

        /// <summary>A blank placeholder (an art file with nothing in it): 1 by 1, clear.</summary>
        Texture2D() : this(1, 1) { name = ""; }
        public Texture2D(int width, int height) : this(width, height, TextureFormat.RGBA32, true) { }
        public Texture2D(int width, int height, TextureFormat format, bool mipmap)
        {
            if (width <= 0 || height <= 0) throw new ArgumentException("Texture2D: width and height must be above 0");
            name = "";
            m_Width = width;
            m_Height = height;
            m_Format = format;
            m_Pixels = new Color32[width * height];
        }

        Color32 Stored(Color32 c)
        {
            return m_Format == TextureFormat.Alpha8 ? new Color32(0, 0, 0, c.a) : c;
        }

        void CheckBlock(int x, int y, int blockWidth, int blockHeight, int count)
        {
            if (x < 0 || y < 0 || blockWidth < 0 || blockHeight < 0 || x + blockWidth > m_Width || y + blockHeight > m_Height)
                throw new ArgumentException("Texture2D: rectangle (" + x + ", " + y + ", " + blockWidth + ", " + blockHeight + ") is outside " + m_Width + "x" + m_Height);
            if (count < blockWidth * blockHeight)
                throw new ArgumentException("Texture2D: " + count + " colors given for a " + blockWidth + "x" + blockHeight + " block");
        }

        public void SetPixels32(int x, int y, int blockWidth, int blockHeight, Color32[] colors)
        {
            CheckBlock(x, y, blockWidth, blockHeight, colors.Length);
            for (int j = 0; j < blockHeight; j++)
                for (int i = 0; i < blockWidth; i++)
                    m_Pixels[(y + j) * m_Width + x + i] = Stored(colors[j * blockWidth + i]);
        }

        public Color32[] GetPixels32() { return (Color32[])m_Pixels.Clone(); }

        /// <summary>Fills the pixels from raw bytes in the texture's format (Alpha8: A; RGBA32: R G B A; ARGB32:
        /// A R G B), row by row from the bottom left.</summary>
        public void LoadRawTextureData(byte[] data)
        {
            int size = m_Format == TextureFormat.Alpha8 ? 1 : 4;
            if (data == null || data.Length < m_Pixels.Length * size)
                throw new ArgumentException("LoadRawTextureData: not enough data provided (will result in overread).");
            for (int p = 0; p < m_Pixels.Length; p++)
            {
                int o = p * size;
                switch (m_Format)
                {
                    case TextureFormat.Alpha8: m_Pixels[p] = new Color32(0, 0, 0, data[o]); break;
                    case TextureFormat.RGBA32: m_Pixels[p] = new Color32(data[o], data[o + 1], data[o + 2], data[o + 3]); break;
                    default: m_Pixels[p] = new Color32(data[o + 1], data[o + 2], data[o + 3], data[o]); break;
                }
            }
        }

        /// <summary>Uploads to the GPU in Unity; the pixels here are already what is read back.</summary>
        public void Apply(bool updateMipmaps = true, bool makeNoLongerReadable = false) { }
    }

    public class Sprite : Object
    {
        Sprite() { name = ""; }
    }

    /// <summary>A mesh that keeps its arrays: vertices, uv, colors and the triangles of each submesh.</summary>
    public class Mesh : Object
    {
        Vector3[] m_Vertices = new Vector3[0];
        Vector2[] m_UV = new Vector2[0];
        Color[] m_Colors = new Color[0];
        List<int[]> m_SubMeshes = new List<int[]> { new int[0] };
        Bounds m_Bounds;

        public Mesh() { name = ""; }

        public int vertexCount { get { return m_Vertices.Length; } }

        public Vector3[] vertices
        {
            get { return (Vector3[])m_Vertices.Clone(); }
            set { m_Vertices = value == null ? new Vector3[0] : (Vector3[])value.Clone(); }
        }
        public Vector2[] uv
        {
            get { return (Vector2[])m_UV.Clone(); }
            set { m_UV = value == null ? new Vector2[0] : (Vector2[])value.Clone(); }
        }
        public Color[] colors
        {
            get { return (Color[])m_Colors.Clone(); }
            set { m_Colors = value == null ? new Color[0] : (Color[])value.Clone(); }
        }
        /// <summary>All submeshes' triangles; setting them makes one submesh.</summary>
        public int[] triangles
        {
            get
            {
                List<int> all = new List<int>();
                foreach (int[] t in m_SubMeshes) all.AddRange(t);
                return all.ToArray();
            }
            set
            {
                m_SubMeshes = new List<int[]> { value == null ? new int[0] : (int[])value.Clone() };
            }
        }

        public Bounds bounds { get { return m_Bounds; } }

        public void SetVertices(List<Vector3> inVertices) { vertices = inVertices.ToArray(); }
        public void SetUVs(int channel, List<Vector2> uvs)
        {
            if (channel == 0) uv = uvs.ToArray();
        }
        public void SetTriangles(List<int> inTriangles, int submesh) { SetTriangles(inTriangles.ToArray(), submesh); }
        public void SetTriangles(int[] inTriangles, int submesh)
        {
            while (m_SubMeshes.Count <= submesh) m_SubMeshes.Add(new int[0]);
            m_SubMeshes[submesh] = (int[])inTriangles.Clone();
            RecalculateBounds();
        }

        public void RecalculateBounds()
        {
            if (m_Vertices.Length == 0)
            {
                m_Bounds = new Bounds(Vector3.zero, Vector3.zero);
                return;
            }
            Vector3 min = m_Vertices[0], max = m_Vertices[0];
            foreach (Vector3 v in m_Vertices)
            {
                min = new Vector3(Mathf.Min(min.x, v.x), Mathf.Min(min.y, v.y), Mathf.Min(min.z, v.z));
                max = new Vector3(Mathf.Max(max.x, v.x), Mathf.Max(max.y, v.y), Mathf.Max(max.z, v.z));
            }
            m_Bounds = new Bounds((min + max) * 0.5f, max - min);
        }

        /// <summary>Lighting data in Unity; nothing reads normals here.</summary>
        public void RecalculateNormals() { }

        /// <summary>Reorders for the GPU in Unity; nothing to do here.</summary>
        public void Optimize() { }
    }

    public class MeshFilter : Component
    {
        public Mesh sharedMesh;
        public Mesh mesh { get { return sharedMesh; } set { sharedMesh = value; } }
    }

    public class Renderer : Component
    {
        [SerializeField] bool m_Enabled = true;
        [SerializeField] Material[] m_Materials;

        public bool enabled { get { return m_Enabled; } set { m_Enabled = value; } }

        /// <summary>A renderer the file gives no materials to has one blank material (art is missing).</summary>
        Material[] Slots()
        {
            if (m_Materials == null || m_Materials.Length == 0) m_Materials = new[] { new Material((Shader)null) { name = "Default-Material" } };
            return m_Materials;
        }

        public Material sharedMaterial
        {
            get { return Slots()[0]; }
            set { Slots()[0] = value; }
        }

        public Material[] sharedMaterials { get { return (Material[])Slots().Clone(); } }

        /// <summary>This renderer's own copy of its first material, made on first use, as in Unity.</summary>
        public Material material
        {
            get { return Own(0); }
            set { Slots()[0] = value; }
        }

        public Material[] materials
        {
            get
            {
                Material[] slots = Slots();
                Material[] own = new Material[slots.Length];
                for (int i = 0; i < slots.Length; i++) own[i] = Own(i);
                return own;
            }
            set { m_Materials = value == null ? new Material[0] : (Material[])value.Clone(); }
        }

        Material Own(int index)
        {
            Material[] slots = Slots();
            Material m = slots[index];
            if (m == null || m.instanceOf == this) return m;
            Material copy = new Material(m) { name = m.name + " (Instance)" };
            copy.instanceOf = this;
            slots[index] = copy;
            return copy;
        }

        /// <summary>The local box of what is drawn: the mesh's bounds, else a unit box around the pivot.</summary>
        internal virtual Bounds LocalBounds()
        {
            return new Bounds(Vector3.zero, Vector3.one);
        }

        public Bounds bounds
        {
            get
            {
                Bounds local = LocalBounds();
                Vector3 min = Vector3.zero, max = Vector3.zero;
                for (int i = 0; i < 8; i++)
                {
                    Vector3 corner = local.center + Vector3.Scale(local.extents, new Vector3((i & 1) == 0 ? -1 : 1, (i & 2) == 0 ? -1 : 1, (i & 4) == 0 ? -1 : 1));
                    Vector3 p = transform.TransformPoint(corner);
                    min = i == 0 ? p : new Vector3(Mathf.Min(min.x, p.x), Mathf.Min(min.y, p.y), Mathf.Min(min.z, p.z));
                    max = i == 0 ? p : new Vector3(Mathf.Max(max.x, p.x), Mathf.Max(max.y, p.y), Mathf.Max(max.z, p.z));
                }
                return new Bounds((min + max) * 0.5f, max - min);
            }
        }

        /// <summary>Enabled, on an active object, and its bounds inside the view of an enabled camera.</summary>
        public bool isVisible
        {
            get
            {
                if (!m_Enabled || gameObject == null || !gameObject.activeInHierarchy) return false;
                Bounds b = bounds;
                foreach (Camera cam in Object.FindObjectsOfType<Camera>())
                    if (Seen(cam, b)) return true;
                return false;
            }
        }

        static bool Seen(Camera cam, Bounds b)
        {
            float minX = float.MaxValue, minY = float.MaxValue, maxX = float.MinValue, maxY = float.MinValue;
            bool inFront = false;
            for (int i = 0; i < 8; i++)
            {
                Vector3 corner = b.center + Vector3.Scale(b.extents, new Vector3((i & 1) == 0 ? -1 : 1, (i & 2) == 0 ? -1 : 1, (i & 4) == 0 ? -1 : 1));
                Vector3 v = cam.WorldToViewportPoint(corner);
                if (v.z < cam.nearClipPlane || v.z > cam.farClipPlane) continue;
                inFront = true;
                minX = Mathf.Min(minX, v.x);
                minY = Mathf.Min(minY, v.y);
                maxX = Mathf.Max(maxX, v.x);
                maxY = Mathf.Max(maxY, v.y);
            }
            return inFront && maxX >= 0f && minX <= 1f && maxY >= 0f && minY <= 1f;
        }
    }

    public class MeshRenderer : Renderer
    {
        internal override Bounds LocalBounds()
        {
            MeshFilter filter = GetComponent<MeshFilter>();
            Mesh mesh = filter == null ? null : filter.sharedMesh;
            return mesh != null && mesh.vertexCount > 0 ? mesh.bounds : base.LocalBounds();
        }
    }

    public class SkinnedMeshRenderer : Renderer
    {
        public Mesh sharedMesh;
        public Transform[] bones = new Transform[0];
        public Transform rootBone;

        internal override Bounds LocalBounds()
        {
            return sharedMesh != null && sharedMesh.vertexCount > 0 ? sharedMesh.bounds : base.LocalBounds();
        }
    }

    public class SpriteRenderer : Renderer
    {
        public Color color = Color.white;
    }

    public class TrailRenderer : Renderer
    {
        public float time = 5f;
    }

    /// <summary>Merges static meshes for drawing in Unity; here the objects stay as they are.</summary>
    public static class StaticBatchingUtility
    {
        public static void Combine(GameObject[] gos, GameObject staticBatchRoot) { }
    }

    public class TextMesh : Component
    {
        public string text = "";
        public Color color = Color.white;
    }
}
