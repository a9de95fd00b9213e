/*
 * Plays a CIM animation by swapping meshes and materials on child page objects. Refresh parses the
 * asset and rebuilds one child page per mesh page from a prefab. Start then builds or reuses the
 * materials, shows the initial sequence and registers for per-frame updates. Each UpdateScript
 * call advances the cell index at the sequence's frequency, and RefreshToCurrentCell puts the
 * cell's frame meshes and materials on the pages and shifts the transform by the cell's centre
 * point. Materials are shared between instances through a static cache keyed on CIM, material and
 * palette index.
 */
namespace Briteto.CIMED
{
    using System.Collections.Generic;

    using UnityEngine;

    [ExecuteInEditMode]
    public class CIMMesh : TorusBehaviour
    {
        /// <summary>
        /// Source asset handed to CIM.CreateCIM by Refresh; with none assigned, Refresh only
        /// removes the pages.
        /// </summary>
        [SerializeField]
        private TextAsset cimFile;

        [SerializeField]
        private bool isPalette;

        private GameObject cimMeshPagePrefab;

        private CIM cim;

        /// <summary>
        /// Seconds since the last cell change; UpdateScript sets it back to zero on each change,
        /// and ChangeSequence and Initialise reset it too.
        /// </summary>
        private float animationTimer;

        private int currentSequenceIndex;

        /// <summary>
        /// Position within the current sequence's cells, wrapped to zero past the last cell.
        /// </summary>
        private int currentCellIndex;

        /// <summary>
        /// Written into each new material's _PaletteIndex and used as part of the cache key; only
        /// CreateMaterials reads it.
        /// </summary>
        private int paletteIndex;

        /// <summary>
        /// When false, UpdateScript still advances the cell index but skips the mesh and position
        /// update.
        /// </summary>
        private bool visibleOnScreen;

        public string initialSequenceName;

        private float changeSequenceTimer;

        /// <summary>
        /// Cache entry: one instanced material for a given CIM hash code, material index and
        /// palette index.
        /// </summary>
        private class MaterialData
        {
            public Material material;

            public int cimHashCode;

            public int materialIndex;

            public int paletteIndex;

        }

        /// <summary>
        /// Shared by every CIMMesh: one material per CIM hash code, material index and palette
        /// index. Entries are removed only by ResetMaterialDataList.
        /// </summary>
        private static List<MaterialData> materialDataList = new List<MaterialData>();

        /// <summary>
        /// One material per entry of cim.Materials, in the same order, filled by CreateMaterials;
        /// frames pick from it through their MaterialIndices.
        /// </summary>
        private Material[] materials;

        public TextAsset CIMFile
        {
            get { return this.cimFile; }
        }

        /// <summary>
        /// Loads the page prefab first, because Refresh needs it to create the child pages.
        /// </summary>
        protected override void Awake()
        {
            this.cimMeshPagePrefab = Resources.Load<GameObject>("LibContent/CIM/CIMMeshPage");

            this.Refresh();
        }

        /// <summary>
        /// Order matters: CreateMaterials reads the CIM built by Refresh in Awake, and Initialise
        /// shows a frame, which indexes into the materials just made.
        /// </summary>
        private void Start()
        {
            this.visibleOnScreen = true;


            this.CreateMaterials();

            this.Initialise();

            TorusBehaviourManager.AddUpdate(this);
        }

        protected override void OnEnable()
        {
            TorusBehaviourManager.AddUpdate(this);
        }

        protected override void OnDisable()
        {
            TorusBehaviourManager.RemoveUpdate(this);
        }

        protected override void OnDestroy()
        {
            base.OnDestroy();
            this.Finalise();
        }

        /// <summary>
        /// Advances at most one cell per call. Example: frequency 10 gives an interval of 0.1 s;
        /// once the timer passes it the cell steps and the timer goes back to zero, so any time
        /// beyond 0.1 s is dropped. A frequency of 0 leaves the cell unchanged.
        /// </summary>
        public override void UpdateScript()
        {
            this.animationTimer += Time.deltaTime;

            CIM.Sequence seq = this.cim.GetSequence(this.currentSequenceIndex);

            if (seq != null)
            {
                float frequency = seq.AnimationFrequency;

                if (frequency != 0.0f)
                {
                    float interval = 1.0f / frequency;
                    if (this.animationTimer > interval)
                    {
                        this.currentCellIndex++;
                        // With 4 cells, index 3 steps to 4 and becomes 0, so sequences loop.
                        if (this.currentCellIndex >= seq.cells.Length)
                        {
                            this.currentCellIndex = 0;
                        }

                        if (this.visibleOnScreen)
                        {
                            this.RefreshToCurrentCell();
                        }

                        this.animationTimer = 0.0f;
                    }
                }
            }
        }

        /// <summary>
        /// Shows the current cell's frame and offsets the transform by the cell's centre point,
        /// measured in tiles: one tile width or height is one local unit.
        /// </summary>
        private void RefreshToCurrentCell()
        {
            CIM.Sequence sequence = this.cim.GetSequence(this.currentSequenceIndex);

            if (sequence != null)
            {
                CIM.Sequence.Cell cell = sequence.cells[this.currentCellIndex];
                CIM.Frame frame = this.cim.GetFrameFromID(cell.FrameID);
                this.ChangeFrame(frame);

                float tileWScale = 1.0f / this.cim.TileWidth;
                float tileHScale = 1.0f / this.cim.TileHeight;

                // Example: width 64, CentrePointX 16, TileWidth 32 gives (-16 + 32) / 32 = 0.5. Y
                // is negated below, so a larger CentrePointY moves the mesh up.
                float xPosition = (-cell.CentrePointX + (frame.Width * 0.5f)) * tileWScale;
                float yPosition = (-cell.CentrePointY + (frame.Height * 0.5f)) * tileHScale;
                

                this.transform.localPosition = new Vector3(xPosition, -yPosition, 0.0f);
            }
        }

        /// <summary>
        /// Fills page i with mesh i of the frame and the material its MaterialIndices entry
        /// selects. GetComponentsInChildren returns only active pages, which is why Finalise
        /// deactivates pages it removes. The frame must not have more meshes than there are pages,
        /// and pages past the frame's mesh count keep what they last showed.
        /// </summary>
        private void ChangeFrame(CIM.Frame frame)
        {
            var pages = GetComponentsInChildren<CIMMeshPage>();

            var meshes = frame.Meshes;

            var materialIndices = frame.MaterialIndices;

            for (int i = 0; i < meshes.Length; ++i)
            {
                pages[i].SetMesh(meshes[i]);
                pages[i].SetMaterial(materials[materialIndices[i]]);
            }
        }

        /// <summary>
        /// Resolves the name to an index through the CIM; does nothing before Refresh has built
        /// one.
        /// </summary>
        public void ChangeSequence(string name)
        {
            if(cim != null)
            {
                int index = this.cim.GetSequence(name);

                ChangeSequence(index);
            }
        }

        private void ChangeSequence(int sequenceIndex)
        {
            if(this.cim != null)
            {
                // A negative index is the not-found case: frame 0 is shown, placed by its own
                // centre point instead of a cell's, and the animation state is left as it was.
                if (sequenceIndex >= 0)
                {
                    this.currentSequenceIndex = sequenceIndex;
                    this.animationTimer = 0.0f;
                    this.currentCellIndex = 0;
                    this.RefreshToCurrentCell();
                }
                else
                {
                    CIM.Frame frame = this.cim.GetFrame(0);
                    this.ChangeFrame(frame);

                    float tileWScale = 1.0f / this.cim.TileWidth;
                    float tileHScale = 1.0f / this.cim.TileHeight;

                    float xPosition = (-frame.CentrePointX + (frame.Width * 0.5f)) * tileWScale;
                    float yPosition = (-frame.CentrePointY + (frame.Height * 0.5f)) * tileHScale;

                    this.transform.localPosition = new Vector3(xPosition, -yPosition, 0.0f);
                }
            }
        }

        /// <summary>
        /// The sequence index is reset to 0 before the lookup, so when the name is not found
        /// UpdateScript animates sequence 0 if GetSequence(0) returns one.
        /// </summary>
        public void Initialise()
        {
            this.currentSequenceIndex = 0;
            this.animationTimer = 0.0f;

            this.ChangeSequence(this.initialSequenceName);
        }

        private void Finalise()
        {
            CIMMeshPage[] childPages = GetComponentsInChildren<CIMMeshPage>();

            for (int pageIndex = 0; pageIndex < childPages.Length; ++pageIndex)
            {
                // Edit mode refuses a deferred destroy. In play mode the page is hidden at once, so
                // that ChangeFrame finds only the pages Refresh makes next, not the ones going.
                if (Application.isPlaying)
                {
                    childPages[pageIndex].gameObject.SetActive(false);
                    GameObject.DestroyObject(childPages[pageIndex].gameObject);
                }
                else
                {
                    GameObject.DestroyImmediate(childPages[pageIndex].gameObject);
                }
            }
        }

        /// <summary>
        /// Unity calls Reset when the component is reset in the editor; pages are removed and the
        /// prefab reloaded, but rebuilding waits for the next Refresh.
        /// </summary>
        private void Reset()
        {
            this.Finalise();

            this.cimMeshPagePrefab = Resources.Load<GameObject>("LibContent/CIM/CIMMeshPage");
        }

        /// <summary>
        /// Clearing does not destroy the cached materials: renderers already holding them keep
        /// them, and later CreateMaterials calls make fresh instances.
        /// </summary>
        public static void ResetMaterialDataList()
        {
            materialDataList.Clear();
        }

        /// <summary>
        /// If CreateCIM returns null, cim becomes null and the existing pages stay; otherwise the
        /// old pages are removed first, so repeated calls do not stack pages.
        /// </summary>
        public void Refresh()
        {
            if (this.cimFile != null)
            {
                this.cim = CIM.CreateCIM(this.cimFile, this.isPalette);

                if(this.cim == null)
                {
                    return;
                }

                int pageCount = this.cim.MeshPageCount;

                this.Finalise();

                if (this.cimMeshPagePrefab != null)
                {
                    while (pageCount-- > 0)
                    {
                        GameObject meshPageInstance = GameObject.Instantiate(this.cimMeshPagePrefab);
                        // DontSave keeps the generated pages out of the saved scene, so in edit
                        // mode they are made again from the asset when Awake runs.
                        meshPageInstance.hideFlags = HideFlags.DontSave;
                        // Passing false keeps the prefab's local position, rotation and scale
                        // relative to this object.
                        meshPageInstance.transform.SetParent(this.transform, false);
                    }
                }
            }
            else
            {
                this.Finalise();
            }
        }

        public Texture2D GetTexturePalette()
        {
            return this.cim.TexturePalette;
        }

        public void SetPalette(Texture2D texturePaletteSource, int paletteIndexSource, int paletteIndexDest)
        {
            this.cim.SetPalette(texturePaletteSource, paletteIndexSource, paletteIndexDest);
        }

        /// <summary>
        /// Stored only; the new index reaches the materials through CreateMaterials, which Start
        /// runs once, so it has to be set before Start to take effect.
        /// </summary>
        public void SetPaletteIndex(int newPaletteIndex)
        {
            this.paletteIndex = newPaletteIndex;
        }

        private void OnBecameVisible()
        {
            this.visibleOnScreen = true;
        }

        private void OnBecameInvisible()
        {
            this.visibleOnScreen = false;
        }

        /// <summary>
        /// Example: a CIM with 3 materials and palette index 2 looks up (h, 0, 2), (h, 1, 2) and
        /// (h, 2, 2). A second CIMMesh whose CIM has the same hash code and palette index gets the
        /// same three material objects.
        /// </summary>
        private void CreateMaterials()
        {
            MaterialData matData = new MaterialData();
   
            matData.cimHashCode = this.cim.GetHashCode();
            matData.paletteIndex = this.paletteIndex; 

            this.materials = new Material[this.cim.Materials.Length];

            MaterialData materialCandidate = null;

            Material material = null;

            for (int i = 0; i < this.cim.Materials.Length; ++i)
            {
                // The lambda below captures matData, so updating its materialIndex here changes
                // the key the search uses.
                matData.materialIndex = i;

                materialCandidate = materialDataList.Find((x) => { return  x.cimHashCode == matData.cimHashCode && 
                                                                           x.materialIndex == matData.materialIndex &&
                                                                           x.paletteIndex == matData.paletteIndex; });
    
                if(materialCandidate == null)
                { 
                    material = Material.Instantiate(this.cim.Materials[i]);
                    material.hideFlags = HideFlags.DontSave;
                    material.SetFloat("_PaletteIndex", this.paletteIndex);

                    MaterialData newMatData = new MaterialData();
                    newMatData.cimHashCode = matData.cimHashCode;
                    newMatData.materialIndex = i;
                    newMatData.paletteIndex = matData.paletteIndex;
                    newMatData.material = material;
                    materialDataList.Add(newMatData);
                }
                else
                {
                    material = materialCandidate.material;
                }
                
                this.materials[i] = material;
            }
            
        }
    }
}
