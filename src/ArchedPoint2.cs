/*
 * A polygon corner rounded by a circle arc (a fillet) tangent to both edges. Update computes, from
 * the neighbouring points, the two tangent points, the centre and the radius really used: the
 * wanted radius shrinks when its tangent points would not fit on the edges (an edge shared with
 * another rounded corner gives each of them half its length). A straight or folded-back corner,
 * or an end of an open chain, gets no arc. GetCurve samples the arc from the tangent point on the
 * incoming edge to the one on the outgoing edge, every ARC_STEP degrees at most.
 */
using System.Collections.Generic;
using UnityEngine;

public class ArchedPoint2 : Point2
{
    public const float ARC_STEP = 10f;
    const float MIN_ANGLE = 0.001f;

    protected float _radius;
    protected float _measuredRadius;
    protected Vector2 _center;
    protected Vector2 _prevTangentPoint;
    protected Vector2 _nextTangentPoint;
    protected bool _hasArc;

    public ArchedPoint2(Vector2 position, float radius) : base(position)
    {
        _radius = Mathf.Max(0f, radius);
        ResetArc();
    }

    void ResetArc()
    {
        _hasArc = false;
        _measuredRadius = 0f;
        _center = _position;
        _prevTangentPoint = _position;
        _nextTangentPoint = _position;
    }

    bool CanHaveArc()
    {
        return _radius > 0f && _prevEdge != null && _nextEdge != null;
    }

    /// <summary>
    /// Returns whether the corner gets an arc. Example: a right angle with edges of 100 and a
    /// radius of 30 gives tangent points 30 along each edge and the centre 30 from both edges; with
    /// a radius of 300 and plain neighbours the radius is cut to 100.
    /// </summary>
    public bool Update()
    {
        ResetArc();
        if (!CanHaveArc())
        {
            return false;
        }

        Point2 prevPoint = _prevEdge.GetPrevPoint2();
        Point2 nextPoint = _nextEdge.GetNextPoint2();
        Vector2 toPrev = (Vector2)prevPoint - _position;
        Vector2 toNext = (Vector2)nextPoint - _position;
        float prevLength = toPrev.magnitude;
        float nextLength = toNext.magnitude;
        if (prevLength < 1e-5f || nextLength < 1e-5f)
        {
            return false;
        }

        Vector2 u = toPrev / prevLength;
        Vector2 v = toNext / nextLength;
        float angle = Mathf.Atan2(Mathf.Abs(u.x * v.y - u.y * v.x), Vector2.Dot(u, v));
        if (angle < MIN_ANGLE || Mathf.PI - angle < MIN_ANGLE)
        {
            return false;
        }

        float halfAngle = angle / 2f;
        float tanHalf = Mathf.Sin(halfAngle) / Mathf.Cos(halfAngle);
        float available = Mathf.Min(prevLength * EdgeShare(prevPoint), nextLength * EdgeShare(nextPoint));

        _measuredRadius = _radius;
        float tangentLength = _radius / tanHalf;
        if (tangentLength > available)
        {
            tangentLength = available;
            _measuredRadius = available * tanHalf;
        }

        _prevTangentPoint = _position + u * tangentLength;
        _nextTangentPoint = _position + v * tangentLength;
        _center = _position + (u + v).normalized * (_measuredRadius / Mathf.Sin(halfAngle));
        _hasArc = true;
        return true;
    }

    static float EdgeShare(Point2 neighbour)
    {
        ArchedPoint2 arched = neighbour as ArchedPoint2;
        return arched != null && arched.CanHaveArc() ? 0.5f : 1f;
    }

    public Vector2 GetCenter()
    {
        return _center;
    }

    public float GetMeasuredRadius()
    {
        return _measuredRadius;
    }

    public Vector2 GetPrevTangentPoint()
    {
        return _prevTangentPoint;
    }

    public Vector2 GetNextTangentPoint()
    {
        return _nextTangentPoint;
    }

    /// <summary>
    /// The corner point alone when there is no arc.
    /// </summary>
    public List<Vector2> GetCurve()
    {
        var curve = new List<Vector2>();
        if (!_hasArc)
        {
            curve.Add(_position);
            return curve;
        }

        Vector2 from = _prevTangentPoint - _center;
        Vector2 to = _nextTangentPoint - _center;
        float startAngle = Mathf.Atan2(from.y, from.x);
        // The arc is always shorter than a half turn, so the signed angle between both radii is
        // the sweep: positive (counter-clockwise) for an Inside corner.
        float sweep = Mathf.Atan2(from.x * to.y - from.y * to.x, Vector2.Dot(from, to));
        int steps = Mathf.Max(1, Mathf.CeilToInt(Mathf.Abs(sweep) * Mathf.Rad2Deg / ARC_STEP));

        curve.Add(_prevTangentPoint);
        for (int i = 1; i < steps; i++)
        {
            float a = startAngle + sweep * i / steps;
            curve.Add(_center + new Vector2(Mathf.Cos(a), Mathf.Sin(a)) * _measuredRadius);
        }
        curve.Add(_nextTangentPoint);
        return curve;
    }
}
