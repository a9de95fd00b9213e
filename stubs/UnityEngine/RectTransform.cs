// Stand-in for UnityEngine.RectTransform and RectTransformUtility (Unity can't be had here): a Transform
// with anchors, pivot, size and anchored position laid out in its parent's rect as Unity does, and the
// screen point to rect conversion.
namespace UnityEngine
{
    public partial class RectTransform : Transform
    {
        // Unity's serialized state. anchoredPosition is the pivot's offset from the anchors' reference
        // point in the parent's rect; localPosition follows from it (Sync keeps the two together).
        Vector2 m_AnchorMin = new Vector2(0.5f, 0.5f);
        Vector2 m_AnchorMax = new Vector2(0.5f, 0.5f);
        Vector2 m_AnchoredPosition = Vector2.zero;
        Vector2 m_SizeDelta = new Vector2(100f, 100f);
        Vector2 m_Pivot = new Vector2(0.5f, 0.5f);

        // The localPosition and anchor reference point seen at the last sync: a different localPosition
        // means a script moved the transform (the anchored position follows it), a different reference
        // means the parent's rect or the anchors changed (the transform follows the anchored position).
        Vector3 m_SyncedLocal = Vector3.zero;
        Vector2 m_SyncedReference = Vector2.zero;

        /// <summary>Set once a root canvas has sized this transform for the screen.</summary>
        internal bool drivenByCanvas;

        public Vector2 anchorMin
        {
            get { return m_AnchorMin; }
            set { Sync(); m_AnchorMin = value; Place(); }
        }

        public Vector2 anchorMax
        {
            get { return m_AnchorMax; }
            set { Sync(); m_AnchorMax = value; Place(); }
        }

        public Vector2 pivot
        {
            get { return m_Pivot; }
            set { Sync(); m_Pivot = value; Place(); }
        }

        public Vector2 sizeDelta
        {
            get { return m_SizeDelta; }
            set { Sync(); m_SizeDelta = value; }
        }

        public Vector2 anchoredPosition
        {
            get { Sync(); return m_AnchoredPosition; }
            set { Sync(); m_AnchoredPosition = value; Place(); }
        }

        /// <summary>The rect in local space: its size from the parent's rect, the anchors and sizeDelta,
        /// placed around the pivot.</summary>
        public Rect rect
        {
            get
            {
                Vector2 min = RectMin(), size = Size();
                return new Rect(min.x, min.y, size.x, size.y);
            }
        }

        /// <summary>The size of the rect: the parent's size between the anchors plus sizeDelta.</summary>
        internal Vector2 Size()
        {
            if (parentValue == null && !drivenByCanvas)
            {
                // A root canvas not yet sized for the screen: size it now, before a script reads it.
                drivenByCanvas = true;
                Canvas canvas = gameObjectValue == null ? null : gameObjectValue.GetComponent<Canvas>();
                if (canvas != null) canvas.UpdateRoot();
            }
            RectTransform p = parentValue as RectTransform;
            Vector2 parentSize = p == null ? Vector2.zero : p.Size();
            return new Vector2(parentSize.x * (m_AnchorMax.x - m_AnchorMin.x) + m_SizeDelta.x,
                parentSize.y * (m_AnchorMax.y - m_AnchorMin.y) + m_SizeDelta.y);
        }

        /// <summary>The rect's lower left corner in local space (the pivot is the origin).</summary>
        internal Vector2 RectMin()
        {
            Vector2 size = Size();
            return new Vector2(-m_Pivot.x * size.x, -m_Pivot.y * size.y);
        }

        /// <summary>Whether a local point lies in the rect.</summary>
        internal bool RectContains(Vector2 local)
        {
            Vector2 min = RectMin(), size = Size();
            return local.x >= min.x && local.y >= min.y && local.x <= min.x + size.x && local.y <= min.y + size.y;
        }

        /// <summary>The point in the parent's local space that anchoredPosition is measured from.</summary>
        Vector2 AnchorReference()
        {
            RectTransform p = parentValue as RectTransform;
            if (p == null) return Vector2.zero;
            Vector2 min = p.RectMin(), size = p.Size();
            return new Vector2(min.x + size.x * Mathf.Lerp(m_AnchorMin.x, m_AnchorMax.x, m_Pivot.x),
                min.y + size.y * Mathf.Lerp(m_AnchorMin.y, m_AnchorMax.y, m_Pivot.y));
        }

        /// <summary>Brings anchoredPosition and localPosition together after changes made elsewhere.</summary>
        internal void Sync()
        {
            Vector3 local = localPosition;
            Vector2 reference = AnchorReference();
            if (local.x != m_SyncedLocal.x || local.y != m_SyncedLocal.y || local.z != m_SyncedLocal.z)
                m_AnchoredPosition = new Vector2(local.x - reference.x, local.y - reference.y);
            else if (reference.x != m_SyncedReference.x || reference.y != m_SyncedReference.y)
                localPosition = new Vector3(reference.x + m_AnchoredPosition.x, reference.y + m_AnchoredPosition.y, local.z);
            m_SyncedLocal = localPosition;
            m_SyncedReference = reference;
        }

        /// <summary>Moves the transform to where the anchored position and anchors put it.</summary>
        void Place()
        {
            Vector2 reference = AnchorReference();
            Vector3 local = localPosition;
            localPosition = new Vector3(reference.x + m_AnchoredPosition.x, reference.y + m_AnchoredPosition.y, local.z);
            m_SyncedLocal = localPosition;
            m_SyncedReference = reference;
        }

        /// <summary>Syncs this transform and every RectTransform below it (after a canvas resize).</summary>
        internal void SyncTree()
        {
            Sync();
            foreach (Transform child in children.ToArray())
            {
                if (child is RectTransform rect) rect.SyncTree();
            }
        }
    }

    public static class RectTransformUtility
    {
        /// <summary>
        /// The point of the rect's plane under a screen point, in the rect's local space. cam is the
        /// canvas's camera, null for an overlay canvas (whose world space is screen pixels).
        /// </summary>
        public static bool ScreenPointToLocalPointInRectangle(RectTransform rect, Vector2 screenPoint, Camera cam, out Vector2 localPoint)
        {
            localPoint = Vector2.zero;
            if (rect == null) return false;
            if (!ScreenPointToWorldPointInPlane(rect, screenPoint, cam, out Vector3 world)) return false;
            localPoint = rect.InverseTransformPoint(world);
            return true;
        }

        internal static bool ScreenPointToWorldPointInPlane(Transform plane, Vector2 screenPoint, Camera cam, out Vector3 world)
        {
            Vector3 origin, direction;
            if (cam == null)
            {
                origin = new Vector3(screenPoint.x, screenPoint.y, -100f);
                direction = Vector3.forward;
            }
            else
            {
                Ray ray = cam.ScreenPointToRay(screenPoint);
                origin = ray.origin;
                direction = ray.direction;
            }
            Vector3 normal = plane.rotation * Vector3.back;
            float facing = Vector3.Dot(direction, normal);
            world = Vector3.zero;
            if (Mathf.Abs(facing) < 1e-6f) return false;
            float distance = Vector3.Dot(plane.position - origin, normal) / facing;
            world = origin + direction * distance;
            return true;
        }

        /// <summary>Whether a screen point lies over the rect (as a graphic raycast tests it).</summary>
        internal static bool RectangleContainsScreenPoint(RectTransform rect, Vector2 screenPoint, Camera cam)
        {
            return ScreenPointToLocalPointInRectangle(rect, screenPoint, cam, out Vector2 local) && rect.RectContains(local);
        }
    }
}
