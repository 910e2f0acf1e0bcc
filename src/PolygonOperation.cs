/*
 * Operations giving a new Polygon from another. GetOutlinedPolygon offsets the outline by a
 * distance (outwards when positive, inwards when negative): each point moves along the bisector of
 * its two edges so that both edges end up parallel to the originals at that distance (a mitre
 * join), the shift being capped at MITRE_LIMIT times the distance at very sharp corners. The ends
 * of an open polygon move square to their single edge.
 */
using System.Collections.Generic;
using UnityEngine;

public static class PolygonOperation
{
    public const float MITRE_LIMIT = 4f;

    public static Polygon GetOutlinedPolygon(Polygon polygon, float distance)
    {
        List<Point2> points = polygon.GetPoints();
        int count = points.Count;
        bool closed = polygon.IsClosed();
        float side = polygon.GetSignedArea() >= 0f ? 1f : -1f;

        var outline = new PolygonRawData();
        for (int i = 0; i < count; i++)
        {
            Vector2 p = points[i];
            bool hasPrev = closed || i > 0;
            bool hasNext = closed || i < count - 1;
            Vector2 prevNormal = hasPrev ? OutwardNormal(points[(i + count - 1) % count], p, side) : Vector2.zero;
            Vector2 nextNormal = hasNext ? OutwardNormal(p, points[(i + 1) % count], side) : Vector2.zero;

            Vector2 offset;
            if (hasPrev && hasNext)
            {
                Vector2 mitre = prevNormal + nextNormal;
                if (mitre.sqrMagnitude < 1e-12f)
                {
                    // Folded-back corner: both edges are parallel, the point moves square to them.
                    offset = prevNormal * distance;
                }
                else
                {
                    mitre.Normalize();
                    float cosine = Vector2.Dot(mitre, prevNormal.sqrMagnitude > 0f ? prevNormal : nextNormal);
                    offset = mitre * (distance / Mathf.Max(cosine, 1f / MITRE_LIMIT));
                }
            }
            else
            {
                offset = (hasPrev ? prevNormal : nextNormal) * distance;
            }
            outline.Add(p + offset);
        }

        if (closed && outline.Count > 0)
        {
            outline.Add(outline[0]);
        }
        return new Polygon(outline);
    }

    static Vector2 OutwardNormal(Vector2 from, Vector2 to, float side)
    {
        Vector2 direction = to - from;
        if (direction.sqrMagnitude < 1e-12f)
        {
            return Vector2.zero;
        }
        direction.Normalize();
        // Right-hand side of the edge, which is the outside of a counter-clockwise outline.
        return new Vector2(direction.y, -direction.x) * side;
    }
}
