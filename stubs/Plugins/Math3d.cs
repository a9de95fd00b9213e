// Stand-in for the Math3d maths script (an outside script not in this repo): only the call the game makes.
using UnityEngine;

public static class Math3d
{
    /// <summary>The average of the mesh's vertices (zero for a mesh without any).</summary>
    public static Vector3 GetMeshAvgPos(Mesh mesh)
    {
        Vector3[] vertices = mesh.vertices;
        if (vertices == null || vertices.Length == 0) return Vector3.zero;
        Vector3 sum = Vector3.zero;
        foreach (Vector3 v in vertices) sum += v;
        return sum / vertices.Length;
    }
}
