/*
 * Holds a 3D pool object for the 2D tab and reports its size from its mesh's local bounds.
 * Set2DPool destroys any previous pool and stores the new mesh bounds. It then adds a box
 * collider, activates the object, turns it 90 degrees about x and puts it on layer 5. The size
 * getters subtract the minimum from the maximum on each axis, round to one decimal and then to the
 * nearest half unit. Before Set2DPool has run, the bounds are empty and every size is zero.
 */
using System;
using RentaRa.Mode2d;
using RentaRa.Mode2d.GeoLocation;
using UnityEngine;
using UnityEngine.UI;

public class Tab_DP3 : MonoBehaviour
{
    private Bounds boolBounds;
    private Transform boolPool;

    public void Set2DPool(Transform _poolObj)
    {
        if (boolPool)
            Destroy(boolPool.gameObject);

        boolPool = _poolObj;
        boolBounds = boolPool.GetComponent<MeshFilter>().mesh.bounds;
        boolPool.gameObject.AddComponent<BoxCollider>();
        boolPool.gameObject.SetActive(true);
        boolPool.rotation = Quaternion.Euler(new Vector3(90, 0, 0));
        boolPool.gameObject.layer = 5;
    }

    private float _poolScale = 1f;
    public void SetStairsOffset(bool _value)
    {
    }

    public Vector2 GetPoolSizeInMeters()
    {
        // Subtracting the minimum from the maximum gives the extent: min -2.1 and
        // max 2.3 give 4.4, which becomes 4.5 after rounding to halves.
        float z = (float) Math.Round(boolBounds.max.z - boolBounds.min.z, 1);
        z = RoundToFraction(z, 0.5f);
        
        float x = (float) Math.Round(boolBounds.max.x - boolBounds.min.x, 1);
        x = RoundToFraction(x, 0.5f);
        
        return new Vector2(x, z);
    }

    public Vector3 GetPoolBoundsInMeters()
    {
        float depth = (float) Math.Round(boolBounds.max.z - boolBounds.min.z, 1);
        depth = RoundToFraction(depth, 0.5f);
        
        float x = (float) Math.Round(boolBounds.max.x - boolBounds.min.x, 1);
        x = RoundToFraction(x, 0.5f);
    
        float y = (float) Math.Round(boolBounds.max.y - boolBounds.min.y, 1);
        y = RoundToFraction(y, 0.5f);
        
        return new Vector3(x, y, depth);
    }
    
    public float RoundToFraction(float value, float fraction)
    {
        // Math.Round sends exact midpoints to the even value: 1.25 / 0.5 = 2.5 rounds to 2, giving
        // 1.0, while 1.75 / 0.5 = 3.5 rounds to 4, giving 2.0.
        return (float)Math.Round(value / fraction) * fraction;
    }

    private Vector3 Find_MAX_ModelPoint(Vector3[] _points)
    {
        Vector3 res = _points[0];
        foreach (Vector3 point in _points)
        {
            if (point.x > res.x)
                res = new Vector3(point.x, res.y);
            if (point.y > res.y)
                res = new Vector3(res.x, point.y);
            if (point.z > res.z)
                res = new Vector3(res.x, res.y, point.z);
        }

        return res;
    }

    private Vector3 Find_MIN_ModelPoint(Vector3[] _points)
    {
        Vector3 res = _points[0];
        foreach (Vector3 point in _points)
        {
            if (point.x < res.x)
                res = new Vector3(point.x, res.y);
            if (point.y < res.y)
                res = new Vector3(res.x, point.y);
            if (point.z < res.z)
                res = new Vector3(res.x, res.y, point.z);
        }

        return res;
    }

    private Vector3 CountTheStairsOffset()
    {
        Vector3[] points = boolPool.GetComponent<MeshFilter>().mesh.vertices;

        var (max, min) = (Find_MAX_ModelPoint(points), Find_MIN_ModelPoint(points));
        
        float z = Math.Abs(max.z) - Math.Abs(min.z);

        return new Vector3(Math.Abs(max.x) - Math.Abs(min.x), z) * _poolScale;
    }
}
