/*
 * Keeps one instantiated palette object per team colour under a single scene-wide instance and
 * hands out each one's palette texture through the CIMMesh inside it. Awake clears leftover
 * children, instantiates every prefab as an unsaved child and records it. The static methods read
 * that array by colour index, and RefreshCIMPalettes copies each team's palette into a CIM.
 */
namespace Briteto.CIMED
{
    using UnityEngine;

    /// <summary>
    /// The PaletteManager will create one palette instance per TeamColour.
    /// These prefabs will be retrieved by other components (iconditters, team colour, etc.) 
    /// to gain access to the palette's texture, without storing a reference to the texture 
    /// themselves.
    /// </summary>
    [ExecuteInEditMode]
    public class PaletteManager : TorusBehaviour
    {
        public static PaletteManager Instance { get; private set; }

        public  enum TeamColour
        {
            Red,

            Blue,

            Green,
 
            Count
        };

        [SerializeField]
        private GameObject[] palettePrefabs;

        private GameObject[] palettes;

        protected override void Awake()
        {
            base.Awake();

            PaletteManager.Instance = this;

            // An Awake run again in edit mode finds the unsaved copies of the last one.
            this.CleanUp();

            // GetTexturePalette indexes this array by TeamColour, so palettePrefabs must be in
            // Red, Blue, Green order, have at least Count entries, and each must hold a CIMMesh.
            this.palettes = new GameObject[this.palettePrefabs.Length];

            for(int i = 0; i < this.palettePrefabs.Length; ++i)
            {
                this.palettes[i] = GameObject.Instantiate(this.palettePrefabs[i]);
                this.palettes[i].hideFlags = HideFlags.DontSave;
                this.palettes[i].transform.SetParent(this.transform);

                CIMMesh cimMesh = this.palettes[i].GetComponentInChildren<CIMMesh>();

                cimMesh.gameObject.hideFlags = HideFlags.DontSave;
            }
        }

        protected override void OnEnable()
        {
        }

        protected override void OnDisable()
        {
        }

        /// <summary>
        /// DestroyImmediate removes child 0 at once, so the next child moves to index 0; the count
        /// taken beforehand bounds the loop.
        /// </summary>
        private void CleanUp()
        {
            Transform paletteTransform;

            int childCount = this.transform.childCount;
            while (childCount-- > 0)
            {
                paletteTransform = this.transform.GetChild(0);
                GameObject.DestroyImmediate(paletteTransform.gameObject);
            }
        }

        public static Texture2D GetTexturePalette(TeamColour teamColour)
        {
            if(PaletteManager.Instance == null)
            {
                return null;
            }      
 
            GameObject targetPalette = Instance.palettes[(int)teamColour];

            CIMMesh cimMesh = targetPalette.GetComponentInChildren<CIMMesh>();
           
            return cimMesh.GetTexturePalette();
        }

        public static void RefreshCIMPalettes(CIM newCIM)
        {
            if(PaletteManager.Instance == null)
            {
                return;
            }

            // Palette index 0 of each team's texture goes to index teamColour + 1 of the CIM: Red
            // to 1, Blue to 2, Green to 3. Index 0 of the CIM is not written.
            for (TeamColour teamColour = TeamColour.Red; teamColour < TeamColour.Count; ++teamColour)
            {
                Texture2D targetTexturePalette = PaletteManager.GetTexturePalette(teamColour);
           
                newCIM.SetPalette(targetTexturePalette, 0, (int)teamColour + 1);
            }
        }
    }
}
