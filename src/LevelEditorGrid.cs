/*
 * When ShowGrid is on, draws an editor gizmo grid of very long lines around the origin, spaced
 * width and height apart. Each line is offset by half a cell, so cells are centred on multiples of
 * the spacing.
 */
using UnityEngine;

public class LevelEditorGrid : MonoBehaviour
{
    public bool ShowGrid;

    //max width and height
    private float width = 2.0f;
    private float height = 2.0f;
    public Color colorX = Color.white;
    public Color colorY = Color.white;

    void OnDrawGizmos()
    {
        if (!ShowGrid)
        {
            return;
        }

        // Clamp width and height
        width = Mathf.Clamp(width, 0.01f, 2.0f);
        height = Mathf.Clamp(height, 0.01f, 2.0f);

        Vector3 coordinates = Vector3.zero;

        Gizmos.color = colorY;
        for (float y = coordinates.y - 100.0f; y < coordinates.y + 100.0f; y += height)
        {
            // Floor snaps to a multiple of height, and half a height is then added. With height 2,
            // y = -100 draws a line at -99; the loop covers -100 to 100, so about 100 lines.
            Gizmos.DrawLine(new Vector3(-1000000.0f, Mathf.Floor(y / height) * height + 0.5f * height, 0.0f),
                            new Vector3(1000000.0f, Mathf.Floor(y / height) * height + 0.5f * height, 0.0f));
        }

        // Vertical lines

        Gizmos.color = colorX;
        for (float x = coordinates.x - 100.0f; x < coordinates.x + 100.0f; x += width)
        {
            Gizmos.DrawLine(new Vector3(Mathf.Floor(x / width) * width + 0.5f * width, -1000000.0f, 0.0f),
                            new Vector3(Mathf.Floor(x / width) * width + 0.5f * width, 1000000.0f, 0.0f));
        }
    }
}
