using System.Collections.Generic;
using System.Linq;
using Briteto.CIMED;
using UnityEngine;
using Xunit;

namespace Flipper.Tests
{
    /// <summary>The CIM sprite format (src/CIMED) with the example files in Data/Cim, made by CimWriter.</summary>
    public class CimTests : GameTest
    {
        static GameObject Spawn(string prefabPath)
        {
            return Object.Instantiate(Resources.Load<GameObject>(prefabPath));
        }

        [Fact]
        public void ExampleCimIsReadIntoPagesMeshesSequencesAndPaletteAndCimMeshPlaysIt()
        {
            TextAsset file = Resources.Load<TextAsset>("Tests/Cim/Sprite");
            Assert.Equal(CimWriter.Example(), file.text.Replace("\r\n", "\n"));
            CIM cim = CIM.CreateCIM(file, false);

            // Five 2x2 tiles in 4x4 cells (a one-texel border each): one page, the smallest power of two
            // holding them, 16 texels wide; tile t sits in cell (t % 4, t / 4).
            Texture2D page = (Texture2D)Assert.Single(cim.Materials).GetTexture("_MainTex");
            Assert.Equal(16, page.width);
            Color32[] texels = page.GetPixels32();
            for (int t = 0; t < 5; t++)
                for (int p = 0; p < 4; p++)
                    Assert.Equal(CimWriter.ExampleTiles[t][p], texels[((t / 4) * 4 + 1 + p / 2) * 16 + (t % 4) * 4 + 1 + p % 2].a);
            Assert.Equal(3, texels[5 * 16].a);

            // Frame 10 is tiles 0 and 4 side by side, one unit each; tile 4's quad samples cell (0, 1).
            Mesh mesh = cim.GetFrameFromID(10).Meshes[0];
            Assert.Equal(new Vector3(1f, 0.5f, 0f), mesh.vertices[4]);
            Assert.Equal(new Vector2(3f / 16f, 5f / 16f), mesh.uv[4]);
            Assert.Equal(new Vector2(1f / 16f, 7f / 16f), mesh.uv[7]);
            Assert.Equal(12, cim.GetFrameFromID(11).Meshes[0].vertexCount);

            CIM.Sequence walk = cim.GetSequence(cim.GetSequence("Walk"));
            Assert.Equal(10f, walk.AnimationFrequency);
            Assert.Equal(new uint[] { 10, 11, 10 }, walk.cells.Select(c => c.FrameID));
            Assert.Equal(new[] { 0, 2, 4 }, walk.cells.Select(c => c.CentrePointX));
            Assert.Equal(new Color32(0, 0, 255, 128), cim.TexturePalette.GetPixels32()[3]);

            // CIMMesh shows a cell every 0.1 s, placed by the cell's centre point, and wraps round.
            Spawn("LibContent/Managers/TorusBehaviourManager");
            GameObject sprite = Spawn("Tests/Cim/SpriteMesh");
            MeshFilter pageFilter = sprite.GetComponentInChildren<CIMMeshPage>().GetComponent<MeshFilter>();
            List<string> shown = new List<string>();
            for (int i = 0; i < 22; i++)
            {
                Engine.Frame();
                string cell = (pageFilter.sharedMesh == mesh ? "10@" : "11@") + sprite.transform.localPosition.x;
                if (shown.Count == 0 || shown[shown.Count - 1] != cell) shown.Add(cell);
            }
            Assert.Equal(new[] { "10@1", "11@0", "10@-1", "10@1" }, shown);
            Assert.Empty(Errors);
        }

        [Fact]
        public void AFullPageARaggedFrameAndARefreshBeforeACellChangeShowEveryTile()
        {
            // 3136 16x16 tiles fill one 1024-texel page (56 x 56 cells of 18): the last page is whole and holds its last tile.
            byte[][] tiles = Enumerable.Range(0, 3136).Select(t => Enumerable.Repeat((byte)(t % 255 + 1), 256).ToArray()).ToArray();
            CIM full = CIM.CreateCIM(CimWriter.Asset(CimWriter.Write(16, tiles, new[] { new CimFrame(1, 16, 16, 8, 8, new[] { 3135 }) },
                null, null, null, new uint[] { 0, 0xFFFF0000 })), true);
            Texture2D page = (Texture2D)Assert.Single(full.Materials).GetTexture("_MainTex");
            Assert.Equal(1024, page.width);
            Assert.Equal(3135 % 255 + 1, page.GetPixels32()[(55 * 18 + 16) * 1024 + 55 * 18 + 16].a);

            // A frame 3 pixels wide holds two 2-pixel tiles side by side.
            CIM ragged = CIM.CreateCIM(CimWriter.Asset(CimWriter.Write(2, CimWriter.ExampleTiles, new[] { new CimFrame(1, 3, 2, 0, 0, new[] { 0, 1 }) },
                null, null, null, new uint[] { 0, 0xFFFF0000 })), true);
            Mesh mesh = ragged.GetFrameFromID(1).Meshes[0];
            Assert.Equal(8, mesh.vertexCount);
            Assert.Equal(1.25f, mesh.vertices[4].x);

            // A refresh and a sequence change in one frame leave one page, showing the sequence's first cell.
            Spawn("LibContent/Managers/TorusBehaviourManager");
            CIMMesh sprite = Spawn("Tests/Cim/SpriteMesh").GetComponent<CIMMesh>();
            Engine.Frame();
            sprite.Refresh();
            sprite.ChangeSequence("Walk");
            Engine.Frame();
            Mesh shown = Assert.Single(sprite.GetComponentsInChildren<CIMMeshPage>()).GetComponent<MeshFilter>().sharedMesh;
            Assert.Same(CIM.CreateCIM(sprite.CIMFile, false).GetFrameFromID(10).Meshes[0], shown);
            Assert.Empty(Errors);
        }

        [Fact]
        public void TeamPalettesAreCopiedIntoANewCimAndItsMeshDrawsWithTheRowItIsGiven()
        {
            Spawn("Tests/Cim/PaletteManager");
            CIMMesh sprite = Spawn("Tests/Cim/SpriteMesh").GetComponent<CIMMesh>();
            sprite.SetPaletteIndex(2);
            Engine.Frame();

            // Row 0 keeps the sprite's own colours; rows 1-3 hold Red, Blue and Green.
            Color32[] palette = sprite.GetTexturePalette().GetPixels32();
            Assert.Equal(new Color32(255, 0, 0, 255), palette[1]);
            for (PaletteManager.TeamColour team = PaletteManager.TeamColour.Red; team < PaletteManager.TeamColour.Count; team++)
                Assert.Equal(PaletteManager.GetTexturePalette(team).GetPixels32().Take(4), palette.Skip(((int)team + 1) * 4).Take(4));

            // The page's material reads row 2: tile 0's texel 1 draws Blue's colour 1.
            Material material = sprite.GetComponentInChildren<MeshRenderer>().sharedMaterial;
            Texture2D page = (Texture2D)material.GetTexture("_MainTex");
            int row = (int)material.GetFloat("_PaletteIndex");
            Assert.Same(sprite.GetTexturePalette(), material.GetTexture("_PaletteTex"));
            Assert.Equal(new Color32(0, 0, 0xC0, 255), palette[row * 4 + page.GetPixels32()[1 * 16 + 2].a]);
            Assert.Empty(Errors);
        }
    }
}
