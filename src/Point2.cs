/*
 * A point of a Polygon, linked to the edges that arrive at it and leave it. Reads as its Vector2
 * position. GetAngleType tells which way the outline turns at the point: Inside when it turns
 * counter-clockwise (left), Outside when it turns clockwise; an arc rounding the corner runs the
 * same way (see ArcDrawer).
 */
using UnityEngine;

public enum AngleType
{
    Inside,
    Outside
}

public class Point2
{
    protected Vector2 _position;
    protected Edge2 _prevEdge;
    protected Edge2 _nextEdge;

    public Point2(Vector2 position)
    {
        _position = position;
    }

    public static implicit operator Vector2(Point2 point)
    {
        return point._position;
    }

    public void SetPrevEdge(Edge2 edge)
    {
        _prevEdge = edge;
    }

    public void SetNextEdge(Edge2 edge)
    {
        _nextEdge = edge;
    }

    /// <summary>
    /// An end point of an open chain (a missing edge) counts as Inside.
    /// </summary>
    public AngleType GetAngleType()
    {
        if (_prevEdge == null || _nextEdge == null)
        {
            return AngleType.Inside;
        }

        Vector2 incoming = _position - (Vector2)_prevEdge.GetPrevPoint2();
        Vector2 outgoing = (Vector2)_nextEdge.GetNextPoint2() - _position;
        float turn = incoming.x * outgoing.y - incoming.y * outgoing.x;
        return turn >= 0 ? AngleType.Inside : AngleType.Outside;
    }
}
