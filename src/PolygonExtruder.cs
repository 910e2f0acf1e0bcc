/*
 * Builds a prism mesh from a Polygon lying in the x/z plane (polygon x → x, polygon y → z): side
 * walls between y = 0 and y = depth (a negative depth goes down), plus optional caps on the upper
 * face (facing up) and the lower face (facing down), triangulated by Polygon.Triangulate. Walls run
 * along every edge (the closing one too for a closed polygon) and face outwards whatever the
 * polygon's winding; each wall has its own four vertices so its normals stay flat. inverseNormal
 * turns every face inside out. A depth of 0 gives the caps only.
 */
using System.Collections.Generic;
using UnityEngine;

public class PolygonExtruder
{
    protected Polygon _polygon;
    protected Mesh _mesh;
    protected float _depth;
    protected bool _upCap;
    protected bool _bottomCap;
    protected bool _inverseNormal;

    public PolygonExtruder(Polygon polygon, Mesh mesh, float depth, bool upCap, bool bottomCap, bool inverseNormal)
    {
        _polygon = polygon;
        _mesh = mesh;
        _depth = depth;
        _upCap = upCap;
        _bottomCap = bottomCap;
        _inverseNormal = inverseNormal;
    }

    public void Generate()
    {
        _mesh.Clear();

        List<Point2> points = _polygon.GetPoints();
        int count = points.Count;
        if (count < 2)
        {
            return;
        }

        float top = Mathf.Max(0f, _depth);
        float bottom = Mathf.Min(0f, _depth);
        bool counterClockwise = _polygon.GetSignedArea() >= 0f;

        var vertices = new List<Vector3>();
        var triangles = new List<int>();

        if (!Mathf.Approximately(_depth, 0f))
        {
            int edgeCount = _polygon.IsClosed() ? count : count - 1;
            for (int i = 0; i < edgeCount; i++)
            {
                Vector2 p0 = points[i];
                Vector2 p1 = points[(i + 1) % count];
                if ((p1 - p0).sqrMagnitude < 1e-12f)
                {
                    continue;
                }
                if (!counterClockwise)
                {
                    Vector2 swap = p0;
                    p0 = p1;
                    p1 = swap;
                }

                // Walking p0 → p1 counter-clockwise, the outside is on the right: top p0, top p1,
                // bottom p1, bottom p0 wound this way face it.
                int first = vertices.Count;
                vertices.Add(new Vector3(p0.x, top, p0.y));
                vertices.Add(new Vector3(p1.x, top, p1.y));
                vertices.Add(new Vector3(p1.x, bottom, p1.y));
                vertices.Add(new Vector3(p0.x, bottom, p0.y));
                AddTriangle(triangles, first, first + 1, first + 3);
                AddTriangle(triangles, first + 1, first + 2, first + 3);
            }
        }

        if ((_upCap || _bottomCap) && count >= 3)
        {
            int[] cap = _polygon.Triangulate();

            if (_upCap)
            {
                int first = AddCapVertices(vertices, points, top);
                // Triangulate gives counter-clockwise triangles in x/z, which face down; the
                // upper cap takes them the other way round.
                for (int i = 0; i + 2 < cap.Length; i += 3)
                {
                    AddTriangle(triangles, first + cap[i], first + cap[i + 2], first + cap[i + 1]);
                }
            }

            if (_bottomCap)
            {
                int first = AddCapVertices(vertices, points, bottom);
                for (int i = 0; i + 2 < cap.Length; i += 3)
                {
                    AddTriangle(triangles, first + cap[i], first + cap[i + 1], first + cap[i + 2]);
                }
            }
        }

        _mesh.vertices = vertices.ToArray();
        _mesh.triangles = triangles.ToArray();
        _mesh.RecalculateNormals();
        _mesh.RecalculateBounds();
    }

    static int AddCapVertices(List<Vector3> vertices, List<Point2> points, float height)
    {
        int first = vertices.Count;
        foreach (Point2 point in points)
        {
            Vector2 p = point;
            vertices.Add(new Vector3(p.x, height, p.y));
        }
        return first;
    }

    void AddTriangle(List<int> triangles, int a, int b, int c)
    {
        triangles.Add(a);
        if (_inverseNormal)
        {
            triangles.Add(c);
            triangles.Add(b);
        }
        else
        {
            triangles.Add(b);
            triangles.Add(c);
        }
    }
}
