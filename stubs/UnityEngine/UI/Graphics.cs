// Stand-in for UnityEngine.UI's graphics (Unity can't be had here): Graphic, MaskableGraphic, Image and
// Text keep the values set on them (nothing is drawn); a raycast-target graphic is what
// EventSystem.IsPointerOverGameObject finds. Also the mesh-effect side: UIVertex, VertexHelper,
// BaseMeshEffect and Shadow, which work on vertex lists as Unity's do.
using System;
using System.Collections.Generic;
using UnityEngine.EventSystems;

namespace UnityEngine
{
    public enum TextAnchor
    {
        UpperLeft = 0, UpperCenter = 1, UpperRight = 2,
        MiddleLeft = 3, MiddleCenter = 4, MiddleRight = 5,
        LowerLeft = 6, LowerCenter = 7, LowerRight = 8,
    }

    public struct UIVertex
    {
        public Vector3 position;
        public Color32 color;
        public Vector2 uv0;
    }
}

namespace UnityEngine.UI
{
    [RequireComponent(typeof(RectTransform))]
    public abstract class Graphic : UIBehaviour
    {
        Color m_Color = new Color(1f, 1f, 1f, 1f);
        bool m_RaycastTarget = true;

        public virtual Color color
        {
            get { return m_Color; }
            set { m_Color = value; }
        }

        public RectTransform rectTransform { get { return transform as RectTransform; } }

        public virtual bool raycastTarget
        {
            get { return m_RaycastTarget; }
            set { m_RaycastTarget = value; }
        }

        /// <summary>Whether a raycast from the screen point would hit this graphic, as Unity's
        /// GraphicRaycaster tests it: active and enabled, a raycast target under an enabled canvas, no
        /// CanvasGroup above blocking raycasts, the point inside its rect.</summary>
        internal bool RaycastHit(Vector2 screenPoint)
        {
            if (!m_RaycastTarget || !isActiveAndEnabled || !(transform is RectTransform rect)) return false;
            Canvas canvas = GetComponentInParent<Canvas>();
            if (canvas == null || !canvas.isActiveAndEnabled) return false;
            if (!CanvasGroup.AllowRaycasts(transform)) return false;
            return RectTransformUtility.RectangleContainsScreenPoint(rect, screenPoint, canvas.EventCamera);
        }
    }

    public abstract class MaskableGraphic : Graphic
    {
    }

    public class Image : MaskableGraphic
    {
        float m_FillAmount = 1f;

        public Sprite sprite { get; set; }

        public float fillAmount
        {
            get { return m_FillAmount; }
            set { m_FillAmount = Mathf.Clamp01(value); }
        }
    }

    public class Text : MaskableGraphic
    {
        string m_Text = "";

        public virtual string text
        {
            get { return m_Text; }
            set { m_Text = value ?? ""; }
        }

        public int fontSize { get; set; } = 14;
        public TextAnchor alignment { get; set; } = TextAnchor.UpperLeft;
    }

    /// <summary>A UI mesh as lists of vertices and triangle indices.</summary>
    public class VertexHelper : IDisposable
    {
        readonly List<UIVertex> vertices = new List<UIVertex>();
        readonly List<int> indices = new List<int>();

        public VertexHelper() { }

        public VertexHelper(Mesh m)
        {
            Vector3[] positions = m.vertices;
            Color[] colors = m.colors;
            Vector2[] uvs = m.uv;
            for (int i = 0; i < positions.Length; i++)
            {
                UIVertex v = new UIVertex();
                v.position = positions[i];
                v.color = colors != null && i < colors.Length ? (Color32)colors[i] : new Color32(255, 255, 255, 255);
                v.uv0 = uvs != null && i < uvs.Length ? uvs[i] : Vector2.zero;
                vertices.Add(v);
            }
            indices.AddRange(m.triangles);
        }

        /// <summary>The triangles as a stream of vertices, three a triangle.</summary>
        public void GetUIVertexStream(List<UIVertex> stream)
        {
            stream.Clear();
            foreach (int i in indices) stream.Add(vertices[i]);
        }

        /// <summary>Takes a stream of vertices, three a triangle, in place of the mesh held (as Unity's
        /// CanvasRenderer.SplitUIVertexStreams does).</summary>
        public void AddUIVertexTriangleStream(List<UIVertex> verts)
        {
            vertices.Clear();
            indices.Clear();
            if (verts == null) return;
            for (int i = 0; i < verts.Count; i++)
            {
                vertices.Add(verts[i]);
                indices.Add(i);
            }
        }

        public void FillMesh(Mesh mesh)
        {
            Vector3[] positions = new Vector3[vertices.Count];
            Color[] colors = new Color[vertices.Count];
            Vector2[] uvs = new Vector2[vertices.Count];
            for (int i = 0; i < vertices.Count; i++)
            {
                positions[i] = vertices[i].position;
                colors[i] = vertices[i].color;
                uvs[i] = vertices[i].uv0;
            }
            mesh.triangles = new int[0];
            mesh.vertices = positions;
            mesh.colors = colors;
            mesh.uv = uvs;
            mesh.triangles = indices.ToArray();
        }

        public void Dispose()
        {
            vertices.Clear();
            indices.Clear();
        }
    }

    public abstract class BaseMeshEffect : UIBehaviour
    {
        public virtual void ModifyMesh(Mesh mesh)
        {
            using (VertexHelper vh = new VertexHelper(mesh))
            {
                ModifyMesh(vh);
                vh.FillMesh(mesh);
            }
        }

        public abstract void ModifyMesh(VertexHelper vh);
    }

    /// <summary>Draws the graphic's triangles again behind it, offset and in the effect colour.</summary>
    public class Shadow : BaseMeshEffect
    {
        Color m_EffectColor = new Color(0f, 0f, 0f, 0.5f);
        readonly Vector2 effectDistance = new Vector2(1f, -1f);

        public Color effectColor
        {
            get { return m_EffectColor; }
            set { m_EffectColor = value; }
        }

        public override void ModifyMesh(VertexHelper vh)
        {
            if (!IsActive()) return;
            List<UIVertex> verts = new List<UIVertex>();
            vh.GetUIVertexStream(verts);
            List<UIVertex> shadowed = new List<UIVertex>(verts.Count * 2);
            Color32 shade = m_EffectColor;
            foreach (UIVertex v in verts)
            {
                UIVertex s = v;
                s.position = new Vector3(v.position.x + effectDistance.x, v.position.y + effectDistance.y, v.position.z);
                s.color = new Color32(shade.r, shade.g, shade.b, (byte)(shade.a * v.color.a / 255));
                shadowed.Add(s);
            }
            shadowed.AddRange(verts);
            vh.AddUIVertexTriangleStream(shadowed);
        }
    }
}
