/*
 * Outcome of GeometryTools.FindIntersection: the kind of meeting, the number of points (-1 for
 * infinitely many) and, for a single crossing, that point.
 */
using UnityEngine;

public enum IntersectionType
{
    NoIntersection,
    UniqueIntersection,
    InfinityIntersections
}

public class IntersectionResult
{
    public IntersectionType intersectionType = IntersectionType.NoIntersection;
    public int intersectionCount;
    public Vector2[] intersectedPoints = new Vector2[0];
}
