/*
 * One corner of a surface drawn in the surface designer, in centimetres in the surface's local x/z
 * plane. A Curved corner is rounded by a circle arc of the given radius (see ArchedPoint2); a
 * Broken one stays a sharp angle. Serializable so prefabs carry their predefined shapes and
 * Instantiate copies them; the junction is saved as its int value in the project file.
 */
using System;
using UnityEngine;

public enum JunctionType
{
    Broken = 0,
    Curved = 1
}

[Serializable]
public class Point2Data
{
    public Vector2 position;

    public float radius;

    public JunctionType junctionType;
}
