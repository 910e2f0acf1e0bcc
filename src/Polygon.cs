/*
 * A chain of Point2 linked by Edge2, open or closed. It is built from the surface designer's
 * Point2Data (a Curved corner with a radius becomes an ArchedPoint2), from raw points, or point by
 * point. GenerateWithCurve gives the outline with the rounded corners sampled; for a closed polygon
 * the list ends on its first point again, and a polygon built from raw points that end on their
 * first point is closed, so the loop survives the trip through PolygonRawData. Consecutive equal
 * raw points are merged. Triangulate splits the outline into triangles by ear clipping for the
 * caps of PolygonExtruder.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class Polygon
{
    const float SAME_POINT_DISTANCE = 1e-4f;

    public Point2Data[] _pointsData;

    protected List<Point2> _points = new List<Point2>();
    protected List<Edge2> _edges = new List<Edge2>();
    protected bool _closed;
    protected Rect _bounds;

    public Polygon()
    {
        _pointsData = new Point2Data[0];
    }

    public Polygon(Point2Data[] pointsData)
    {
        _pointsData = pointsData ?? new Point2Data[0];
        foreach (Point2Data data in _pointsData)
        {
            if (data == null)
            {
                continue;
            }
            if (data.junctionType == JunctionType.Curved && data.radius > 0f)
            {
                Link(new ArchedPoint2(data.position, data.radius));
            }
            else
            {
                Link(new Point2(data.position));
            }
        }
        UpdateBounds();
    }

    public Polygon(PolygonRawData rawData)
    {
        var positions = new List<Vector2>();
        foreach (Vector2 position in rawData)
        {
            if (positions.Count == 0 || !SamePoint(positions[positions.Count - 1], position))
            {
                positions.Add(position);
            }
        }

        bool loops = positions.Count > 3 && SamePoint(positions[0], positions[positions.Count - 1]);
        if (loops)
        {
            positions.RemoveAt(positions.Count - 1);
        }

        _pointsData = new Point2Data[positions.Count];
        for (int i = 0; i < positions.Count; i++)
        {
            _pointsData[i] = new Point2Data { position = positions[i], junctionType = JunctionType.Broken };
            Link(new Point2(positions[i]));
        }

        if (loops)
        {
            Close();
        }
        UpdateBounds();
    }

    static bool SamePoint(Vector2 a, Vector2 b)
    {
        return (a - b).sqrMagnitude < SAME_POINT_DISTANCE * SAME_POINT_DISTANCE;
    }

    /// <summary>
    /// Appends the point after the last one (before the closing edge of a closed polygon).
    /// </summary>
    public void AddPoint(Point2 point)
    {
        Link(point);

        Array.Resize(ref _pointsData, _pointsData.Length + 1);
        _pointsData[_pointsData.Length - 1] = new Point2Data { position = point, junctionType = point is ArchedPoint2 ? JunctionType.Curved : JunctionType.Broken };
        UpdateBounds();
    }

    void Link(Point2 point)
    {
        if (_points.Count > 0)
        {
            if (_closed)
            {
                _edges.RemoveAt(_edges.Count - 1);
            }
            _edges.Add(new Edge2(_points[_points.Count - 1], point));
        }
        _points.Add(point);

        if (_closed)
        {
            _edges.Add(new Edge2(point, _points[0]));
        }
    }

    public List<Point2> GetPoints()
    {
        return _points;
    }

    public List<Edge2> GetEdges()
    {
        return _edges;
    }

    public bool IsClosed()
    {
        return _closed;
    }

    /// <summary>
    /// Links the last point back to the first one; a last point lying on the first one is dropped
    /// first. Needs at least three points.
    /// </summary>
    public void Close()
    {
        if (_closed)
        {
            return;
        }

        if (_points.Count > 3 && SamePoint(_points[0], _points[_points.Count - 1]))
        {
            _points.RemoveAt(_points.Count - 1);
            _edges.RemoveAt(_edges.Count - 1);
            _points[_points.Count - 1].SetNextEdge(null);
        }

        if (_points.Count < 3)
        {
            return;
        }

        _edges.Add(new Edge2(_points[_points.Count - 1], _points[0]));
        _closed = true;
    }

    public void UpdateBounds()
    {
        if (_points.Count == 0)
        {
            _bounds = new Rect(0, 0, 0, 0);
            return;
        }

        Vector2 min = _points[0];
        Vector2 max = min;
        foreach (Point2 point in _points)
        {
            Vector2 p = point;
            min = new Vector2(Mathf.Min(min.x, p.x), Mathf.Min(min.y, p.y));
            max = new Vector2(Mathf.Max(max.x, p.x), Mathf.Max(max.y, p.y));
        }
        _bounds = new Rect(min.x, min.y, max.x - min.x, max.y - min.y);
    }

    public List<Vector2> GenerateWithCurve()
    {
        var outline = new List<Vector2>();
        foreach (Point2 point in _points)
        {
            ArchedPoint2 arched = point as ArchedPoint2;
            if (arched != null && arched.Update())
            {
                outline.AddRange(arched.GetCurve());
            }
            else
            {
                outline.Add(point);
            }
        }

        if (_closed && outline.Count > 0)
        {
            outline.Add(outline[0]);
        }
        return outline;
    }

    /// <summary>
    /// Shoelace area: positive when the points run counter-clockwise (x right, y up).
    /// </summary>
    public float GetSignedArea()
    {
        float area = 0f;
        for (int i = 0; i < _points.Count; i++)
        {
            Vector2 a = _points[i];
            Vector2 b = _points[(i + 1) % _points.Count];
            area += a.x * b.y - b.x * a.y;
        }
        return area / 2f;
    }

    /// <summary>
    /// Indices into GetPoints(), three per triangle, each triangle counter-clockwise, the outline
    /// taken as closed. Collinear and folded-back points are dropped without a triangle. A
    /// self-crossing outline, which has no ear left at some step, gets its most convex corner cut
    /// anyway so that the whole outline is covered.
    /// </summary>
    public int[] Triangulate()
    {
        var triangles = new List<int>();
        int count = _points.Count;
        if (count < 3)
        {
            return triangles.ToArray();
        }

        UpdateBounds();
        float size = Mathf.Max(_bounds.width, _bounds.height);
        float epsilon = size * size * 1e-7f;

        var remaining = new List<int>(count);
        for (int i = 0; i < count; i++)
        {
            remaining.Add(i);
        }
        if (GetSignedArea() < 0)
        {
            remaining.Reverse();
        }

        while (remaining.Count > 3)
        {
            int ear = -1;
            int flat = -1;
            int mostConvex = -1;
            float bestTurn = float.NegativeInfinity;

            for (int i = 0; i < remaining.Count && ear < 0 && flat < 0; i++)
            {
                int a = remaining[(i + remaining.Count - 1) % remaining.Count];
                int b = remaining[i];
                int c = remaining[(i + 1) % remaining.Count];
                float turn = Cross(Position(b) - Position(a), Position(c) - Position(b));

                if (Mathf.Abs(turn) <= epsilon)
                {
                    flat = i;
                }
                else if (turn > 0)
                {
                    if (turn > bestTurn)
                    {
                        bestTurn = turn;
                        mostConvex = i;
                    }
                    if (!HasPointInside(remaining, a, b, c))
                    {
                        ear = i;
                    }
                }
            }

            if (flat >= 0)
            {
                remaining.RemoveAt(flat);
                continue;
            }

            int cut = ear >= 0 ? ear : (mostConvex >= 0 ? mostConvex : 0);
            triangles.Add(remaining[(cut + remaining.Count - 1) % remaining.Count]);
            triangles.Add(remaining[cut]);
            triangles.Add(remaining[(cut + 1) % remaining.Count]);
            remaining.RemoveAt(cut);
        }

        if (remaining.Count == 3)
        {
            float turn = Cross(Position(remaining[1]) - Position(remaining[0]), Position(remaining[2]) - Position(remaining[1]));
            if (Mathf.Abs(turn) > epsilon)
            {
                if (turn > 0)
                {
                    triangles.AddRange(remaining);
                }
                else
                {
                    triangles.Add(remaining[0]);
                    triangles.Add(remaining[2]);
                    triangles.Add(remaining[1]);
                }
            }
        }
        return triangles.ToArray();
    }

    Vector2 Position(int index)
    {
        return _points[index];
    }

    static float Cross(Vector2 a, Vector2 b)
    {
        return a.x * b.y - a.y * b.x;
    }

    bool HasPointInside(List<int> remaining, int a, int b, int c)
    {
        Vector2 pa = Position(a);
        Vector2 pb = Position(b);
        Vector2 pc = Position(c);
        foreach (int index in remaining)
        {
            if (index == a || index == b || index == c)
            {
                continue;
            }
            Vector2 p = Position(index);
            if (SamePoint(p, pa) || SamePoint(p, pb) || SamePoint(p, pc))
            {
                continue;
            }
            if (Cross(pb - pa, p - pa) >= 0 && Cross(pc - pb, p - pb) >= 0 && Cross(pa - pc, p - pc) >= 0)
            {
                return true;
            }
        }
        return false;
    }
}
