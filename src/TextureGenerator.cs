/*
 * Draws a fixed triangle into a new texture at start-up and shows it on both a RawImage and this
 * object's Renderer material. Start clears every pixel to transparent, DrawPolygon fills the
 * interior by scanlines and then outlines each edge, and a single Apply pushes all SetPixel
 * changes at the end. Needs rawImage assigned and a Renderer on the same GameObject.
 */
using UnityEngine;
using UnityEngine.UI;

public class TextureGenerator : MonoBehaviour
{
    public RawImage rawImage;
    public int textureWidth = 256;
    public int textureHeight = 256;

    Texture2D texture;

    void Start()
    {
        texture = new Texture2D(textureWidth, textureHeight);
        ClearTexture(Color.clear);

        Vector2Int[] points = new Vector2Int[]
        {
            new Vector2Int(0, 50),
            new Vector2Int(200, 50),
            new Vector2Int(125, 200)
        };

        DrawPolygon(points, Color.white);

        texture.Apply();
        GetComponent<Renderer>().material.mainTexture = texture;
    }

    void ClearTexture(Color color)
    {
        for (int x = 0; x < textureWidth; x++)
        {
            for (int y = 0; y < textureHeight; y++)
            {
                texture.SetPixel(x, y, color);
            }
        }
    }

    void DrawPolygon(Vector2Int[] points, Color fillColor)
    {
        FillShape(points, fillColor);

        for (int i = 0; i < points.Length; i++)
        {
            Vector2Int start = points[i];
            // The modulo wraps the last vertex back to the first, closing the outline.
            Vector2Int end = points[(i + 1) % points.Length];
            DrawLine(start, end, Color.white);
        }

        rawImage.texture = texture;
    }

    /// <summary>
    /// Integer Bresenham line for any direction, where err tracks drift from the ideal line. From
    /// (0,50) to (200,50), dy is 0, so only x advances and 201 pixels are set.
    /// </summary>
    void DrawLine(Vector2Int start, Vector2Int end, Color color)
    {
        int dx = Mathf.Abs(end.x - start.x);
        int dy = Mathf.Abs(end.y - start.y);
        int sx = start.x < end.x ? 1 : -1;
        int sy = start.y < end.y ? 1 : -1;
        int err = dx - dy;

        int x0 = start.x;
        int y0 = start.y;

        while (true)
        {
            texture.SetPixel(x0, y0, color);

            if (x0 == end.x && y0 == end.y) break;

            int e2 = 2 * err;
            if (e2 > -dy)
            {
                err -= dy;
                x0 += sx;
            }

            if (e2 < dx)
            {
                err += dx;
                y0 += sy;
            }
        }
    }

    void FillShape(Vector2Int[] points, Color fillColor)
    {
        int minY = textureHeight;
        int maxY = 0;

        foreach (var point in points)
        {
            if (point.y < minY) minY = point.y;
            if (point.y > maxY) maxY = point.y;
        }

        for (int y = minY; y <= maxY; y++)
        {
            int[] intersections = new int[points.Length];
            int intersectionCount = 0;

            for (int i = 0; i < points.Length; i++)
            {
                Vector2Int p1 = points[i];
                Vector2Int p2 = points[(i + 1) % points.Length];

                // The half-open test counts a vertex shared by two edges once and skips horizontal
                // edges, avoiding division by zero. At y = 50 the triangle's edges give x = 200
                // and x = 0, so that row fills 0–200; at y = 200 no edge qualifies, leaving the
                // apex to the outline.
                if (p1.y <= y && p2.y > y || p2.y <= y && p1.y > y)
                {
                    float t = (float)(y - p1.y) / (p2.y - p1.y);
                    intersections[intersectionCount++] = p1.x + (int)(t * (p2.x - p1.x));
                }
            }

            System.Array.Sort(intersections, 0, intersectionCount);

            // Sorted crossings are taken in pairs, each span filled inclusively.
            for (int i = 0; i < intersectionCount; i += 2)
            {
                for (int x = intersections[i]; x <= intersections[i + 1]; x++)
                {
                    texture.SetPixel(x, y, fillColor);
                }
            }
        }
    }
}
