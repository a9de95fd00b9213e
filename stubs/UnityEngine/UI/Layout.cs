// Stand-in for UnityEngine.UI's layout parts (Unity can't be had here): CanvasScaler works out the
// canvas scale from the screen as Unity does, GridLayoutGroup places its active children in cells each
// frame (from the upper left, no padding), ScrollRect keeps its enabled state.
using System.Collections.Generic;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    [RequireComponent(typeof(Canvas))]
    public class CanvasScaler : UIBehaviour
    {
        public enum ScaleMode { ConstantPixelSize = 0, ScaleWithScreenSize = 1, ConstantPhysicalSize = 2 }

        ScaleMode m_UiScaleMode = ScaleMode.ConstantPixelSize;
        Vector2 m_ReferenceResolution = new Vector2(800f, 600f);
        float m_MatchWidthOrHeight;
        float m_ScaleFactor = 1f;

        public ScaleMode uiScaleMode
        {
            get { return m_UiScaleMode; }
            set { m_UiScaleMode = value; Refresh(); }
        }

        public Vector2 referenceResolution
        {
            get { return m_ReferenceResolution; }
            set { m_ReferenceResolution = value; Refresh(); }
        }

        public float matchWidthOrHeight
        {
            get { return m_MatchWidthOrHeight; }
            set { m_MatchWidthOrHeight = value; Refresh(); }
        }

        /// <summary>The scale of ConstantPixelSize mode (as in Unity, not the scale the other modes work out).</summary>
        public float scaleFactor
        {
            get { return m_ScaleFactor; }
            set { m_ScaleFactor = Mathf.Max(0.01f, value); Refresh(); }
        }

        /// <summary>Resizes the canvas at once when a setting changes (Unity does it before the next draw).</summary>
        void Refresh()
        {
            Canvas canvas = gameObjectValue == null ? null : gameObjectValue.GetComponent<Canvas>();
            if (canvas != null) canvas.UpdateRoot();
        }

        /// <summary>The canvas scale for the current screen (ScaleWithScreenSize matches width and
        /// height in log space, as Unity's MatchWidthOrHeight).</summary>
        internal float ComputeScaleFactor()
        {
            if (m_UiScaleMode != ScaleMode.ScaleWithScreenSize) return m_ScaleFactor;
            if (Screen.width <= 0 || Screen.height <= 0 || m_ReferenceResolution.x <= 0f || m_ReferenceResolution.y <= 0f) return 1f;
            float logWidth = (float)System.Math.Log(Screen.width / m_ReferenceResolution.x, 2);
            float logHeight = (float)System.Math.Log(Screen.height / m_ReferenceResolution.y, 2);
            return Mathf.Pow(2f, Mathf.Lerp(logWidth, logHeight, m_MatchWidthOrHeight));
        }
    }

    [RequireComponent(typeof(RectTransform))]
    public abstract class LayoutGroup : UIBehaviour
    {
        internal override void InternalUpdate()
        {
            SetLayout();
        }

        internal abstract void SetLayout();
    }

    public class GridLayoutGroup : LayoutGroup
    {
        public enum Axis { Horizontal = 0, Vertical = 1 }

        public Vector2 cellSize { get; set; } = new Vector2(100f, 100f);
        public Vector2 spacing { get; set; } = Vector2.zero;
        public Axis startAxis { get; set; } = Axis.Horizontal;

        /// <summary>Unity's grid with the upper left start corner and alignment, no padding and a
        /// flexible cell count: the cells that fit the rect along the start axis make a row (column).</summary>
        internal override void SetLayout()
        {
            if (!(transform is RectTransform rect)) return;
            List<RectTransform> cells = new List<RectTransform>();
            foreach (Transform child in rect.children)
                if (child is RectTransform r && child.gameObjectValue.activeSelf) cells.Add(r);
            if (cells.Count == 0) return;

            Vector2 size = rect.Size();
            int fitX = Mathf.Max(1, Mathf.FloorToInt((size.x + spacing.x + 0.001f) / (cellSize.x + spacing.x)));
            int fitY = Mathf.Max(1, Mathf.FloorToInt((size.y + spacing.y + 0.001f) / (cellSize.y + spacing.y)));
            int perLine = startAxis == Axis.Horizontal ? fitX : fitY;

            for (int i = 0; i < cells.Count; i++)
            {
                int column = startAxis == Axis.Horizontal ? i % perLine : i / perLine;
                int row = startAxis == Axis.Horizontal ? i / perLine : i % perLine;
                RectTransform cell = cells[i];
                Vector2 corner = new Vector2(0f, 1f);
                if (cell.anchorMin != corner) cell.anchorMin = corner;
                if (cell.anchorMax != corner) cell.anchorMax = corner;
                if (cell.sizeDelta != cellSize) cell.sizeDelta = cellSize;
                float x = (cellSize.x + spacing.x) * column + cellSize.x * cell.pivot.x;
                float y = -(cellSize.y + spacing.y) * row - cellSize.y * (1f - cell.pivot.y);
                cell.anchoredPosition = new Vector2(x, y);
            }
        }
    }

    public class ScrollRect : UIBehaviour
    {
    }
}
