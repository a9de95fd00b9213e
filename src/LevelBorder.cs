/*
 * Builds level border strips and drives their shader. CreateBorder makes a GameObject carrying a
 * generated strip mesh laid from a start point to an end point and turned to face along that line.
 * After InitialiseBorder, an instance loads the border material, tiles its texture by the strip's
 * tile count, and each update passes the player's centre position to the shader. The tile count
 * passes through the static tilesEncompassed, which GenerateMesh writes and InitialiseBorder
 * reads. InitialiseBorder must therefore run after its own CreateBorder and before the next border
 * is built.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace Briteto
{
    public class LevelBorder : TorusBehaviour
    {
        private static int tilesEncompassed;
        private MeshRenderer meshRenderer;

        private Material borderMaterial;
        private Character playerCharacter;

        private int borderTilesEncompassed;

        public void InitialiseBorder()
        {
            // Copied right away because the next generated mesh overwrites the static count.
            borderTilesEncompassed = tilesEncompassed;
            StartCoroutine(InitialiseBorderCoroutine());
        }

        private IEnumerator InitialiseBorderCoroutine()
        {
            meshRenderer = GetComponent<MeshRenderer>();

            playerCharacter = FlipperManager.Instance.PlayerCharacter;

            // Registration waits until the material has loaded, so UpdateScript sets the vector on
            // the border material.
            yield return StartCoroutine(GetBorderMaterial());

            TorusBehaviourManager.AddUpdate(this);
        }

        private IEnumerator GetBorderMaterial()
        {
            ResourceRequest req = Resources.LoadAsync("Materials/Border/BorderArt");
            yield return req;
            borderMaterial = req.asset as Material;

            meshRenderer.material = borderMaterial;
            // Horizontal tiling equals the column count, so a strip with 3 columns repeats the
            // texture 3 times along its length.
            meshRenderer.material.mainTextureScale = new Vector3(borderTilesEncompassed, 1);
        }

        public override void UpdateScript()
        {
            // Skips the shader update while no camera renders the border.
            if (!meshRenderer.isVisible)
            {
                return;
            }

            meshRenderer.material.SetVector("_CharacterPos", playerCharacter.CenterPosition);
        }

        public static GameObject CreateBorder(Vector3 startPosition, Vector3 endPosition)
        {
            GameObject borderObject = new GameObject("Border");
            MeshFilter meshFilter = borderObject.AddComponent<MeshFilter>();
            MeshRenderer meshRenderer = borderObject.AddComponent<MeshRenderer>();

            float distance = Vector3.Distance(startPosition, endPosition);
            // Columns are spaced 2 units apart, and a half-height of 0.25 makes the strip 0.5
            // units tall.
            meshFilter.mesh = GenerateMesh(distance, 2.0f, 0.25f);

            borderObject.transform.position = startPosition;
            // Atan2 gives the direction's angle, which is used as the z rotation so local x runs
            // from start to end. For example, start (0,0) and end (0,5) give 90 degrees.
            float zRotation = Mathf.Atan2(endPosition.y - startPosition.y, endPosition.x - startPosition.x) * Mathf.Rad2Deg;
            borderObject.transform.eulerAngles = new Vector3(0, 0, zRotation);

            return borderObject;
        }

        private static Mesh GenerateMesh(float distance, float vertexInterval, float meshHeight)
        {
            List<Vector3> verts = new List<Vector3>();
            List<int> tris = new List<int>();
            List<Vector2> uvs = new List<Vector2>();

            // For example, distance 5 with interval 2 gives 2 + 1 = 3 columns, at x = 0, 2 and 4.
            tilesEncompassed = ((int)(distance / vertexInterval)) + 1;

            Vector3 vertDisplacement = new Vector3(0, meshHeight, 0);

            for (int i = 0; i < tilesEncompassed; i++)
            {
                float posX = i * vertexInterval;
                Vector3 newPos = new Vector3(posX, 0, 0);

                //Add two vertices each loop to make a rectangle    
                verts.Add(newPos + vertDisplacement);
                verts.Add(newPos - vertDisplacement);

                // U is posX over the columns' length (count times interval), so each interval takes
                // one column's share of 0..1 and a tiling of the column count repeats once per tile.
                uvs.Add(new Vector2(posX / (tilesEncompassed * vertexInterval), 1));
                uvs.Add(new Vector2(posX / (tilesEncompassed * vertexInterval), 0));
            }

            //Create triangles from 3 consecutive vertices in our custom array
            for (int i = 0; i < verts.Count - 2; i++)
            {
                // Even vertices are on top and odd ones at the bottom. Parity swaps the last two
                // indices so every triangle keeps the same winding: i even gives (i, i+2, i+1) and
                // i odd gives (i, i+1, i+2). Six vertices make four triangles.
                int flip = (i % 2) + 1;

                tris.Add(i);
                tris.Add(i + (3 - flip));
                tris.Add(i + flip);
            }

            //Create and fill our mesh
            Mesh mesh = new Mesh();
            mesh.vertices = verts.ToArray();
            mesh.triangles = tris.ToArray();
            mesh.uv = uvs.ToArray();
            mesh.RecalculateNormals();
            mesh.RecalculateBounds();
            mesh.Optimize();

            return mesh;
        }

        protected override void OnEnable()
        {
        }

        protected override void OnDisable()
        {
        }
    }
}
