using UnityEngine;

namespace Briteto
{
    /// <summary>
    /// Size helpers for UI rects. Heights and widths are those of the rect itself; SetHeight keeps
    /// the width and the anchors.
    /// </summary>
    public static class RectTransformExtensions
    {
        public static float GetWidth(this RectTransform rectTransform)
        {
            return rectTransform.rect.width;
        }

        public static float GetHeight(this RectTransform rectTransform)
        {
            return rectTransform.rect.height;
        }

        public static void SetHeight(this RectTransform rectTransform, float height)
        {
            rectTransform.sizeDelta = new Vector2(rectTransform.sizeDelta.x, height + rectTransform.sizeDelta.y - rectTransform.rect.height);
        }
    }
}
