/*
 * Plain list of 2D points of an outline. A list whose last point repeats its first one describes a
 * closed outline (see Polygon).
 */
using System.Collections.Generic;
using UnityEngine;

public class PolygonRawData : List<Vector2>
{
}
