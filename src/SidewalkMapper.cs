/*
 * Assigns texture coordinates to sidewalk triangles from each vertex's x and z. Vertices below the
 * top surface get that coordinate pushed outward by their depth, so a lowered edge continues the
 * top texture instead of repeating it. RecalculateTextureCoordinate works in place on mesh, one
 * triangle at a time, and uses each triangle's unnormalized normal to tell which side an edge
 * faces. The nested UvCalculator returns a new array instead, projecting each triangle onto the
 * plane of the axis its normal points along most.
 */
using UnityEngine;

public class SidewalkMapper : BaseMapper
{
    public SidewalkMapper() : base()
    {
    }

    public SidewalkMapper(Mesh mesh) : base(mesh)
    {
    }

    public override void RecalculateTextureCoordinate(float scale = 1.0f)
    {
        scale = 1;
        // Returns without changing anything when mesh is null.
        if (mesh == null)
        {
            return;
        }
        mesh.RecalculateBounds();
        mesh.RecalculateNormals();
        // The array is rebuilt when it is missing or its length differs from vertexCount, because
        // every index in triangles needs a slot.
        if (mesh.uv == null || mesh.uv.Length != mesh.vertexCount)
        {
            mesh.uv = new Vector2[mesh.vertexCount];
        }
        Vector2[] arr = mesh.uv;
        // Every slot starts at (-1000, -1000), so a vertex that no triangle references keeps that
        // value.
        for (int i = 0; i < arr.Length; i++)
        {
            arr[i] = new Vector2(-1000, -1000);
        }
        Vector3[] v = mesh.vertices;
        int[] t = mesh.triangles;
        // A vertex shared between triangles is written once per triangle, so the last triangle in
        // index order sets its final coordinate.
        for (int i = 0; i < t.Length; i += 3)
        {
            int t1 = t[i];
            int t2 = t[i + 1];
            int t3 = t[i + 2];

            Vector3 v1 = v[t1];
            Vector3 v2 = v[t2];
            Vector3 v3 = v[t3];

            Vector3 A = v2 - v1;
            Vector3 B3 = v3 - v1;

            // The cross product is not normalized, so its length grows with triangle area and its
            // sign follows winding order; the ±0.01 thresholds below test this raw value.
            Vector3 normal = Vector3.Cross(A, B3);


            Vector3 v3_v1 = v[t1];

            float coord1 = v3_v1.x;
            float y = v3_v1.y;

            float coord2 = v3_v1.z;

            // A vertex is shifted only when it lies below -0.01, and only on an axis where the
            // vertex and the normal point the same way. Example: x = 2, y = -0.2, normal.x > 0.01
            // gives 2 - (-0.2) = 2.2; x = -2 with normal.x < -0.01 gives -2.2.
            if (y < -0.01)
            {
                if (coord1 < 0 && normal.x < -0.01)
                {
                    coord1 += (v3_v1.y * 1);
                }
                else if (coord1 > 0 && normal.x > 0.01)
                {
                    coord1 -= (v3_v1.y * 1);
                }

                if (coord2 < 0 && normal.z < -0.01)
                {
                    coord2 += (v3_v1.y * 1);
                }
                else if (coord2 > 0 && normal.z > 0.01)
                {
                    coord2 -= (v3_v1.y * 1);
                }
            }

            var vertexUV1 = new Vector2(coord1, coord2) * scale;
            arr[t1] = vertexUV1;

            // The second and third vertices follow the same rule, still using the whole triangle's
            // normal.
            Vector3 v3_v2 = v[t2];

            coord1 = v3_v2.x;
            y = v3_v2.y;
            coord2 = v3_v2.z;

            if (y < -0.01)
            {
                if (coord1 < 0 && normal.x < -0.01)
                {
                    coord1 += (v3_v2.y * 1);
                }
                else if (coord1 > 0 && normal.x > 0.01)
                {
                    coord1 -= (v3_v2.y * 1);
                }

                if (coord2 < 0 && normal.z < -0.01)
                {
                    coord2 += (v3_v2.y * 1);
                }
                else if (coord2 > 0 && normal.z > 0.01)
                {
                    coord2 -= (v3_v2.y * 1);
                }
            }

            var vertexUV2 = new Vector2(coord1, coord2) * scale;
            arr[t2] = vertexUV2;

            Vector3 v3_v3 = v[t3];

            coord1 = v3_v3.x;
            y = v3_v3.y;
            coord2 = v3_v3.z;

            if (y < -0.01)
            {
                if (coord1 < 0 && normal.x < -0.01)
                {
                    coord1 += (v3_v3.y * 1);
                }
                else if (coord1 > 0 && normal.x > 0.01)
                {
                    coord1 -= (v3_v3.y * 1);
                }

                if (coord2 < 0 && normal.z < -0.01)
                {
                    coord2 += (v3_v3.y * 1);
                }
                else if (coord2 > 0 && normal.z > 0.01)
                {
                    coord2 -= (v3_v3.y * 1);
                }
            }

            var vertexUV3 = new Vector2(coord1, coord2) * scale;
            arr[t3] = vertexUV3;
        }
        mesh.uv = arr;
    }

    public class UvCalculator
    {
        private enum Facing { Up, Forward, Right };

        public static Vector2[] CalculateUVs(Vector3[] v, int[] t, float scale)
        {
            // The array starts zeroed, so a vertex that no triangle references ends at (0, 0).
            var uvs = new Vector2[v.Length];

            for (var i = 0; i < t.Length; i += 3)
            {
                var t1 = t[i];
                var t2 = t[i + 1];
                var t3 = t[i + 2];

                var v1 = v[t1];
                var v2 = v[t2];
                var v3 = v[t3];

                var A = v2 - v1;
                var B3 = v3 - v1;

                var normal = Vector3.Cross(A, B3);
                var direction = FacingDirection(normal);
                // Forward keeps x and y, Up keeps x and z, and Right keeps y and z; ScaledUV
                // divides by scale, so a scale of zero gives infinite or NaN values.
                switch (direction)
                {
                    case Facing.Forward:
                        uvs[t1] = ScaledUV(v1.x, v1.y, scale);
                        uvs[t2] = ScaledUV(v2.x, v2.y, scale);
                        uvs[t3] = ScaledUV(v3.x, v3.y, scale);
                        break;
                    case Facing.Up:
                        uvs[t1] = ScaledUV(v1.x, v1.z, scale);
                        uvs[t2] = ScaledUV(v2.x, v2.z, scale);
                        uvs[t3] = ScaledUV(v3.x, v3.z, scale);
                        break;
                    case Facing.Right:
                        uvs[t1] = ScaledUV(v1.y, v1.z, scale);
                        uvs[t2] = ScaledUV(v2.y, v2.z, scale);
                        uvs[t3] = ScaledUV(v3.y, v3.z, scale);
                        break;
                }
            }

            return uvs;
        }

        private static bool FacesThisWay(Vector3 v, Vector3 dir, Facing p, ref float maxDot, ref Facing ret)
        {
            Debug.Log("DEVTEAM: FacesThisWay");
            // Records p only when the dot product is strictly greater than the best so far, so on
            // a tie the earlier check keeps its axis.
            var dot = Vector3.Dot(v, dir);
            if (dot <= maxDot)
                return false;
            ret = p;
            maxDot = dot;
            return true;
        }

        /// <summary>
        /// Example: normal (0, 0, -3) gives Right with dot 0; forward gives -3 and fails, back
        /// gives 3 and wins, and up and down give 0 and fail, so the result is Forward. A zero
        /// normal ends as Right, because its first dot of 0 beats negative infinity.
        /// </summary>
        private static Facing FacingDirection(Vector3 v)
        {
            var ret = Facing.Up;
            var maxDot = float.NegativeInfinity;
            if (!FacesThisWay(v, Vector3.right, Facing.Right, ref maxDot, ref ret))
            { FacesThisWay(v, Vector3.left, Facing.Right, ref maxDot, ref ret); }

            if (!FacesThisWay(v, Vector3.forward, Facing.Forward, ref maxDot, ref ret))
            { FacesThisWay(v, Vector3.back, Facing.Forward, ref maxDot, ref ret); }

            if (!FacesThisWay(v, Vector3.up, Facing.Up, ref maxDot, ref ret))
            { FacesThisWay(v, Vector3.down, Facing.Up, ref maxDot, ref ret); }

            return ret;
        }

        private static Vector2 ScaledUV(float uv1, float uv2, float scale) { return new Vector2(uv1 / scale, uv2 / scale); }
    }
}
