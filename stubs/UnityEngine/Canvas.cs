// Stand-in for UnityEngine.Canvas and CanvasGroup (Unity can't be had here): a root canvas sizes and
// places its RectTransform each frame from the screen size and its CanvasScaler (screen pixels, for a
// screen-space canvas), as Unity does; a root canvas of a higher sortingOrder draws (and takes taps) above
// the others. A CanvasGroup keeps alpha, interactable and blocksRaycasts, which clicks and pointer tests
// honour.
using System.Collections.Generic;
using UnityEngine.UI;

namespace UnityEngine
{
    public enum RenderMode { ScreenSpaceOverlay = 0, ScreenSpaceCamera = 1, WorldSpace = 2 }

    [RequireComponent(typeof(RectTransform))]
    public sealed class Canvas : Behaviour
    {
        RenderMode m_RenderMode = RenderMode.ScreenSpaceOverlay;
        internal float scaleFactor = 1f;

        public int sortingOrder { get; set; }

        public RenderMode renderMode
        {
            get { return m_RenderMode; }
            set { m_RenderMode = value; UpdateRoot(); }
        }

        /// <summary>A canvas with no canvas above it: its RectTransform is driven by the screen.</summary>
        internal bool isRootCanvas
        {
            get
            {
                for (Transform t = transform.parentValue; t != null; t = t.parentValue)
                    if (t.gameObjectValue.GetComponent<Canvas>() != null) return false;
                return true;
            }
        }

        /// <summary>The camera that turns screen points into this canvas's space; null: screen pixels.</summary>
        internal Camera EventCamera
        {
            get
            {
                Canvas root = RootCanvas();
                return root.m_RenderMode == RenderMode.WorldSpace ? Camera.main : null;
            }
        }

        internal Canvas RootCanvas()
        {
            Canvas root = this;
            for (Transform t = transform.parentValue; t != null; t = t.parentValue)
            {
                Canvas c = t.gameObjectValue.GetComponent<Canvas>();
                if (c != null) root = c;
            }
            return root;
        }

        internal override void InternalUpdate()
        {
            if (!isRootCanvas) return;
            UpdateRoot();
            ((RectTransform)transform).SyncTree();
        }

        /// <summary>Sizes and places a root screen-space canvas as Unity does before it draws.</summary>
        internal void UpdateRoot()
        {
            if (gameObjectValue == null || !(transform is RectTransform rect) || !isRootCanvas) return;
            rect.drivenByCanvas = true;
            CanvasScaler scaler = gameObjectValue.GetComponent<CanvasScaler>();
            if (scaler != null && scaler.enabled) scaleFactor = scaler.ComputeScaleFactor();
            if (m_RenderMode == RenderMode.WorldSpace) return;
            float width = Screen.width, height = Screen.height;
            if (width <= 0f || height <= 0f || scaleFactor <= 0f) return;

            rect.anchorMin = Vector2.zero;
            rect.anchorMax = Vector2.zero;
            rect.pivot = new Vector2(0.5f, 0.5f);
            rect.sizeDelta = new Vector2(width / scaleFactor, height / scaleFactor);
            rect.position = new Vector3(width * 0.5f, height * 0.5f, 0f);
            rect.rotation = Quaternion.identity;
            rect.localScale = new Vector3(scaleFactor, scaleFactor, scaleFactor);
        }

        /// <summary>Brings every root canvas up to date with the screen (before a pointer test).</summary>
        internal static void UpdateAll()
        {
            foreach (Canvas c in Object.FindObjectsOfType<Canvas>())
            {
                if (c.isRootCanvas)
                {
                    c.UpdateRoot();
                    ((RectTransform)c.transform).SyncTree();
                }
            }
        }
    }

    public sealed class CanvasGroup : Behaviour
    {
        public float alpha { get; set; } = 1f;
        public bool interactable { get; set; } = true;
        public bool blocksRaycasts { get; set; } = true;

        /// <summary>The enabled groups on an object and its parents, nearest first.</summary>
        internal static IEnumerable<CanvasGroup> GroupsAbove(Transform start)
        {
            for (Transform t = start; t != null; t = t.parentValue)
                foreach (CanvasGroup g in t.gameObjectValue.GetComponents<CanvasGroup>())
                    if (g.enabled) yield return g;
        }

        internal static bool AllowInteraction(Transform start)
        {
            foreach (CanvasGroup g in GroupsAbove(start))
                if (!g.interactable) return false;
            return true;
        }

        internal static bool AllowRaycasts(Transform start)
        {
            foreach (CanvasGroup g in GroupsAbove(start))
                if (!g.blocksRaycasts) return false;
            return true;
        }
    }
}
