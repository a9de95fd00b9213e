/*
 * Text tile art that shows the localised form of a message, optionally with a shadow copy. Awake
 * creates the shadow when UseShadow is set, and UpdateText writes the same translation to both
 * texts.
 */
using UnityEngine;

namespace Briteto
{
    public class TextTileArt : BaseTileArt
    {
        public TextMesh TileText;
        public bool UseShadow;

        protected TextMesh shadowText;
        public Vector2 ShadowDistance = new Vector2(-0.026f, -0.035f);
        public Color ShadowColour = Color.black;

        protected override void Awake()
        {
            base.Awake();

            // UseShadow is only read here, so changing it after Awake does not add or remove a
            // shadow.
            if (UseShadow)
            {
                CreateShadow();
            }

        }

        public void UpdateText(string message)
        {
            string translation = LocalisationManager.Get(message);
            TileText.text = translation;

            if (shadowText != null)
            {
                shadowText.text = translation;
            }
        }

        protected void CreateShadow()
        {
            // The shadow is a clone of TileText parented to it, offset by ShadowDistance and
            // pushed 1 unit along local z, then tinted ShadowColour.
            shadowText = Instantiate(TileText);
            shadowText.transform.parent = TileText.transform;
            shadowText.transform.localPosition = new Vector3(ShadowDistance.x, ShadowDistance.y, 1.0f);
            shadowText.transform.localScale = Vector3.one;
            shadowText.transform.localRotation = Quaternion.Euler(Vector3.zero);
            shadowText.color = ShadowColour;
        }
    }
}
