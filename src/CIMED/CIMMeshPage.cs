/*
 * Holds one child page's MeshFilter and MeshRenderer, cached in Awake, so CIMMesh can swap the
 * page's mesh and material on each cell change; both are cleared when the page is destroyed.
 */
namespace Briteto.CIMED
{
    using UnityEngine;

    [ExecuteInEditMode]
    [RequireComponent(typeof(MeshRenderer))]
    [RequireComponent(typeof(MeshFilter))]
    public class CIMMeshPage : TorusBehaviour
    {
        private MeshFilter myMeshFilter;

        private MeshRenderer myMeshRenderer;

        protected override void Awake()
        {
            base.Awake();

            this.myMeshFilter = this.GetComponent<MeshFilter>();
            this.myMeshRenderer = this.GetComponent<MeshRenderer>();
        }

        protected override void OnEnable()
        {
        }

        protected override void OnDisable()
        {
        }

        protected override void OnDestroy()
        {
            base.OnDestroy();

            this.myMeshFilter.mesh = null;
            this.myMeshRenderer.material = null;
        }

        public void SetMesh(Mesh mesh)
        {
            this.myMeshFilter.mesh = mesh;
        }

        public void SetMaterial(Material material)
        {
            this.myMeshRenderer.material = material;
        }

        /// <summary>
        /// Reading material gives this renderer its own copy if the material is still shared, so
        /// the texture change reaches only this page.
        /// </summary>
        public void SetPaletteTexture(Texture2D paletteTexture)
        {
            this.myMeshRenderer.material.SetTexture("_PaletteTex", paletteTexture);
        }
    }
}
