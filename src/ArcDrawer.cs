/*
 * Draws the rounded corner of an ArchedPoint2 as an arc polyline in GUI space. Draw turns the two
 * tangent directions into angles measured from the +X axis. It then walks from the start angle to
 * the end angle in fixed steps, sampling points on the circle, and brackets them with the exact
 * tangent points. Each resulting edge is drawn through EdgeDrawer, and both tangent points are
 * marked with square "arcpoint" GUI boxes.
 */
using RentaRa.Utilities;
using UnityEngine;

public class ArcDrawer
{
    /// <summary>
    /// Angular spacing in degrees between sampled arc points.
    /// </summary>
    protected static float ANGLE_STEP = 10f;
    /// <summary>
    /// Side length in GUI units of the square marker drawn centred on each tangent point.
    /// </summary>
    protected static float POINT_RADIUS = 50f;

    public static void Draw(ArchedPoint2 point, Matrix4x4 matrix, float offsetWidth = 0.0f, float offsetHeight = 0.0f)
    {
        Vector2 center = point.GetCenter();
        float radius = point.GetMeasuredRadius();

        Vector2 prevTangentPoint = point.GetPrevTangentPoint();
        Vector2 nextTangentPoint = point.GetNextTangentPoint();

        Vector2 startTangent = prevTangentPoint;
        Vector2 endTangent = nextTangentPoint;

        Vector2 startDirection = (prevTangentPoint - center).normalized;
        Vector2 endDirection = (nextTangentPoint - center).normalized;

        Vector2 zeroCompline = Vector2.right;

        // For an outside angle the arc is walked the other way round, so the start and end
        // directions and the tangent points are swapped together.
        if (point.GetAngleType() == AngleType.Outside)
        {
            startDirection = (nextTangentPoint - center).normalized;
            endDirection = (prevTangentPoint - center).normalized;

            startTangent = nextTangentPoint;
            endTangent = prevTangentPoint;
        }

        float startAngle, endAngle, currentAngle;

        // calculate angle between start direction and zero direction

        // veriyfing if the direction is the a paralel line with compline indicated by X vector
        if (Utils.Approximately(Vector3.Cross(startDirection, zeroCompline).z, 0.0f))
        {
            // With X as the reference the cross product z equals -y, so this branch covers
            // directions lying on the X axis; they get exactly 0 or 180 because FromToRotation has
            // no unique axis for opposite vectors.
            if (Vector2.Dot(startDirection, zeroCompline) < 0.0f)
            {
                startAngle = 180;
            }
            else
            {
                startAngle = 0;
            }
        }
        else
        {
            Quaternion rotationStart = Quaternion.FromToRotation(zeroCompline, startDirection);
            // eulerAngles.z lies in 0..360, so angles grow counterclockwise from +X.
            startAngle = rotationStart.eulerAngles.z;
        }

        // calculate angle between end direction and zero direction
        if (Utils.Approximately(Vector3.Cross(endDirection, zeroCompline).z, 0.0f))
        {
            if (Vector2.Dot(endDirection, zeroCompline) < 0.0f)
            {
                endAngle = 180;
            }
            else
            {
                endAngle = 0;
            }
        }
        else
        {
            Quaternion rotationEnd = Quaternion.FromToRotation(zeroCompline, endDirection);
            endAngle = rotationEnd.eulerAngles.z;
        }

        // Keeps the walk increasing across the wrap: start 350 and end 20 become end 380, so after
        // the step below the samples fall at 360 and 370.
        if (startAngle > endAngle)
        {
            endAngle += 360.0f;
        }

        // The first sample is one step past the start because the start tangent point is added
        // exactly; with start 0 and end 90 the samples are 10 through 80.
        startAngle += ANGLE_STEP;
        currentAngle = startAngle;

        Polygon arc = new Polygon();

        arc.AddPoint(new Point2(startTangent));

        while (currentAngle < endAngle)
        {
            float currentAngleInRad = currentAngle * Mathf.Deg2Rad;

            Vector2 pos = new Vector2(Mathf.Cos(currentAngleInRad), Mathf.Sin(currentAngleInRad)) * radius + center;
            arc.AddPoint(new Point2(pos));
            currentAngle += ANGLE_STEP;
        }

        arc.AddPoint(new Point2(endTangent));

        foreach (Edge2 edge in arc.GetEdges())
        {
            EdgeDrawer.Draw(edge, matrix, 10, offsetWidth, offsetHeight);
        }

        // Markers get the same offset and matrix transform as the edges, and each box is shifted
        // by half its size so that it is centred on the point.
        prevTangentPoint += new Vector2(offsetWidth, offsetHeight);
        prevTangentPoint = matrix.MultiplyPoint(prevTangentPoint);
        GUI.Box(new Rect(prevTangentPoint.x - POINT_RADIUS / 2.0f, prevTangentPoint.y - POINT_RADIUS / 2.0f, POINT_RADIUS, POINT_RADIUS), "", "arcpoint");

        nextTangentPoint += new Vector2(offsetWidth, offsetHeight);
        nextTangentPoint = matrix.MultiplyPoint(nextTangentPoint);
        GUI.Box(new Rect(nextTangentPoint.x - POINT_RADIUS / 2.0f, nextTangentPoint.y - POINT_RADIUS / 2.0f, POINT_RADIUS, POINT_RADIUS), "", "arcpoint");
    }
}
