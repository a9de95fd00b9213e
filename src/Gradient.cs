/*
 * Recolours a UI Graphic's vertices with a vertical gradient. Both ModifyMesh overloads pull the
 * vertex stream, pass it to ApplyGradientToVerticies and write it back, so each vertex's colour
 * depends only on its height within the whole mesh: bottomColor at the lowest vertex, topColor at
 * the highest.
 */
using System.Collections.Generic;
using UnityEngine.UI;

[UnityEngine.AddComponentMenu("UI/Effects/Gradient")]
public class Gradient : BaseMeshEffect
{
    [UnityEngine.SerializeField] public UnityEngine.Color32 topColor = UnityEngine.Color.white;
    [UnityEngine.SerializeField] public UnityEngine.Color32 bottomColor = UnityEngine.Color.black;


    public override void ModifyMesh(UnityEngine.Mesh mesh)
    {
        if (!IsActive())
        {
            return;
        }

        var vertexList = new List<UnityEngine.UIVertex>();

        // The Mesh overload round-trips through two VertexHelpers: one reads the mesh as a
        // triangle stream, and a fresh one rebuilds the mesh and fills it.
        using (VertexHelper vertexHelper = new VertexHelper(mesh))
        {
            vertexHelper.GetUIVertexStream(vertexList);
        }

        ApplyGradientToVerticies(vertexList);

        using (VertexHelper vertexHelper = new VertexHelper())
        {
            vertexHelper.AddUIVertexTriangleStream(vertexList);
            vertexHelper.FillMesh(mesh);
        }
    }

    public override void ModifyMesh(VertexHelper vh)
    {
        if (!IsActive())
        {
            return;
        }

        var vertexList = new List<UnityEngine.UIVertex>();

        vh.GetUIVertexStream(vertexList);

        ApplyGradientToVerticies(vertexList);

        vh.AddUIVertexTriangleStream(vertexList);
    }

    public void ApplyGradientToVerticies(List<UnityEngine.UIVertex> vertexList)
    {
        if (!IsActive())
        {
            return;
        }

        int count = vertexList.Count;

        if (count == 0)
        {
            return;
        }

        // Both bounds start at the first vertex, so a single pass finds the lowest and highest y.
        float bottomY = vertexList[0].position.y, topY = vertexList[0].position.y;

        for (int i = 1; i < count; i++)
        {
            float y = vertexList[i].position.y;

            if (y > topY)
            {
                topY = y;
            }
            else if (y < bottomY)
            {
                bottomY = y;
            }
        }

        float uiElementHeight = topY - bottomY;

        for (int i = 0; i < count; i++)
        {
            var vertex = vertexList[i];
            // Example: with vertices spanning y 0 to 100, a vertex at y 25 gets a colour a quarter
            // of the way from bottomColor to topColor.
            vertex.color = UnityEngine.Color32.Lerp(bottomColor, topColor, (vertex.position.y - bottomY) / uiElementHeight);
            vertexList[i] = vertex;
        }
    }
}
