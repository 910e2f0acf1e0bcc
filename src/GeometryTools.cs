/*
 * Represents 2D lines as a point plus a unit tangent and classifies how two of them meet.
 * FindIntersection reads the z of the 3D cross product of the tangents: a nonzero value gives one
 * crossing point, solved as a distance along l0. A zero value means the lines are parallel, and a
 * second cross product against the offset between the base points separates coincident lines from
 * disjoint ones.
 */
using System;
using RentaRa.Utilities;
using UnityEngine;
using UnityEngine.UIElements;
using Utils = RentaRa.Utilities.Utils;
using Vector2 = UnityEngine.Vector2;

public struct StraightLine
{
    public Vector2 point;
    public Vector2 tangent;

    public static StraightLine FromPointAndDirection(Vector2 pt, Vector2 direction)
    {
        return new StraightLine {point = pt, tangent = direction.normalized};
    }


    public static StraightLine From2Point(Vector2 a, Vector2 b)
    {
        return new StraightLine
        {
            point = a,
            tangent = (b - a).normalized
        };
    }
}

public class GeometryTools
{
    public static IntersectionResult FindIntersection(StraightLine l0, StraightLine l1)
    {
        var d = l1.point - l0.point;
        var cross = Vector3.Cross(l0.tangent, l1.tangent);


        var result = new IntersectionResult();
        if (!Utils.Approximately(cross.z, 0.0f))
        {
            result.intersectionType = IntersectionType.UniqueIntersection;
            result.intersectionCount = 1;
            // Solves for the distance along l0. Example: l0 from (0,0) along (1,0), l1 from (2,1)
            // along (0,1): d=(2,1), cross.z=1, numerator 2*1-1*0=2, so t0=2 and the point is
            // (2,0).
            float t0 = Vector3.Cross(d, l1.tangent).z / cross.z;
            Vector2 pt = l0.point + t0 * l0.tangent;
            result.intersectedPoints = new Vector2[1];
            result.intersectedPoints[0] = pt;
            return result;
        }


        // The lines are parallel here; if the offset d also lies along the tangent, both lines are
        // the same line. The count of -1 marks infinitely many points.
        if (Utils.Approximately(Vector3.Cross(l0.tangent, d).z, 0.0f))
        {
            result.intersectionType = IntersectionType.InfinityIntersections;
            result.intersectionCount = -1;
            return result;
        }

        result.intersectionType = IntersectionType.NoIntersection;
        result.intersectionCount = 0;
        return result;
    }

    public static StraightLine GetPerpendicularLine(StraightLine l, Vector2 p)
    {
        // Rotates the tangent 90° counter-clockwise, (x,y) to (-y,x); the new line passes through
        // p.
        var perpLine = new Vector2(-l.tangent.y, l.tangent.x);
        perpLine.Normalize();
        return new StraightLine {tangent = perpLine, point = p};
    }
}
