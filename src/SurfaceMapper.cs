/*
 * Builds texture coordinates for mesh triangles by projecting each one onto a plane.
 * RecalculateTextureCoordinate works on mesh in place: it resets every UV, then drops the axis on
 * which a triangle's three corners agree and keeps the other two, halved. The nested UvCalculator
 * returns a new UV array instead. It picks the dropped axis from the triangle's cross-product
 * normal and divides by scale.
 */
using UnityEngine;

public class SurfaceMapper : BaseMapper
{
    #region Constructure
    public SurfaceMapper() : base()
    {
    }

    public SurfaceMapper(Mesh mesh) : base(mesh)
    {
    }
    #endregion

    #region Coordinates Recalculations
    /// <summary>
    /// Does nothing when mesh is null. The UV array is recreated when its length differs from
    /// vertexCount, so every triangle corner index stays in range.
    /// </summary>
    public override void RecalculateTextureCoordinate(float scale=0)
    {
        if (mesh == null)
        {
            return;
        }
        mesh.RecalculateBounds();
        mesh.RecalculateNormals();

        if (mesh.uv == null || mesh.uv.Length != mesh.vertexCount)
        {
            mesh.uv = new Vector2[mesh.vertexCount];
        }

        Vector2[] new_uvs = mesh.uv;

        for (int i = 0; i < new_uvs.Length; i++)
        {
            // Vertices that no triangle uses keep this value after the loop.
            new_uvs[i] = new Vector2(-1000, -1000);
        }

        Vector3[] vs = mesh.vertices;
        int[] indexes = mesh.triangles;

        if (vs.Length > 0)
        {
            // Every projection below multiplies by this 0.5, so a corner at (2, 0, 4) on a
            // triangle whose y values match gets UV (1, 2).
            scale = 0.5f;
            if (new_uvs.Length != vs.Length)
            {
                new_uvs = new Vector2[vs.Length];
            }

            for (int tri = 0; tri < indexes.Length; tri += 3)
            {
                int a = indexes[tri];
                int b = indexes[tri + 1];
                int c = indexes[tri + 2];

                Vector3 va = vs[a];
                Vector3 vb = vs[b];
                Vector3 vc = vs[c];

                // The triangle is tested for equal x, then y, then z, and the first match picks
                // the projection. A vertex shared by triangles in different planes keeps the UV
                // written by the last of them.
                if (Mathf.Approximately(va.x, vb.x) && Mathf.Approximately(va.x, vc.x))
                {
                    new_uvs[a] = new Vector2(va.y, va.z) * scale;
                    new_uvs[b] = new Vector2(vb.y, vb.z) * scale;
                    new_uvs[c] = new Vector2(vc.y, vc.z) * scale;
                }
                else
                if (Mathf.Approximately(va.y, vb.y) && Mathf.Approximately(va.y, vc.y))
                {
                    new_uvs[a] = new Vector2(va.x, va.z) * scale;
                    new_uvs[b] = new Vector2(vb.x, vb.z) * scale;
                    new_uvs[c] = new Vector2(vc.x, vc.z) * scale;
                }
                else
                if (Mathf.Approximately(va.z, vb.z) && Mathf.Approximately(va.z, vc.z))
                {
                    new_uvs[a] = new Vector2(va.x, va.y) * scale;
                    new_uvs[b] = new Vector2(vb.x, vb.y) * scale;
                    new_uvs[c] = new Vector2(vc.x, vc.y) * scale;
                }
                else
                {
                    // Triangles with no shared coordinate get the same x-y projection as the z
                    // case.
                    new_uvs[a] = new Vector2(va.x, va.y) * scale;
                    new_uvs[b] = new Vector2(vb.x, vb.y) * scale;
                    new_uvs[c] = new Vector2(vc.x, vc.y) * scale;
                }

            }
        }
        mesh.uv = new_uvs;
    }

    public class UvCalculator
    {
        /// <summary>
        /// Vertices that no triangle uses stay at Vector2.zero.
        /// </summary>
        public static Vector2[] CalculateUVs(Vector3[] v, int[] t, float scale)
        {
            var uvs = new Vector2[v.Length];
            for (var i = 0; i < t.Length; i += 3)
            {
                var t1 = t[i];
                var t2 = t[i + 1];
                var t3 = t[i + 2];

                var p1 = v[t1];
                var p2 = v[t2];
                var p3 = v[t3];

                var side1 = p2 - p1;
                var side2 = p3 - p1;
                // FacingDirection compares dot products against the axes, so the normal is not
                // normalized.
                var normal = Vector3.Cross(side1, side2);

                var direction = FacingDirection(normal);

                switch (direction)
                {
                    case Facing.Up:
                        uvs[t1] = ScaledUV(p1.x, p1.z, scale);
                        uvs[t2] = ScaledUV(p2.x, p2.z, scale);
                        uvs[t3] = ScaledUV(p3.x, p3.z, scale);
                        break;
                    case Facing.Forward:
                        uvs[t1] = ScaledUV(p1.x, p1.y, scale);
                        uvs[t2] = ScaledUV(p2.x, p2.y, scale);
                        uvs[t3] = ScaledUV(p3.x, p3.y, scale);
                        break;
                    case Facing.Right:
                        uvs[t1] = ScaledUV(p1.y, p1.z, scale);
                        uvs[t2] = ScaledUV(p2.y, p2.z, scale);
                        uvs[t3] = ScaledUV(p3.y, p3.z, scale);
                        break;
                    default:
                        break;
                }
            }

            return uvs;
        }

        private enum Facing
        {
            Up, Forward, Right
        }

        private static bool FacesThisWay(Vector3 v, Vector3 dir, Facing p, ref float maxDot, ref Facing ret)
        {
            // The comparison is strict, so a tie never replaces the earlier winner.
            var t = Vector3.Dot(v, dir);
            if (t <= maxDot) return false;
            ret = p;
            maxDot = t;
            return true;
        }

        private static Facing FacingDirection(Vector3 v)
        {
            var ret = Facing.Up;
            var maxDot = float.NegativeInfinity;
            // The negative direction is tried only when the positive one did not raise maxDot.
            // Example: normal (0, 0, -3) sets Right with maxDot 0. Forward then gives -3 and
            // fails, back gives 3 and wins, and neither up nor down beats 3, so the result is
            // Forward.
            if (!FacesThisWay(v, Vector3.right, Facing.Right, ref maxDot, ref ret)) FacesThisWay(v, Vector3.left, Facing.Right, ref maxDot, ref ret);
            if (!FacesThisWay(v, Vector3.forward, Facing.Forward, ref maxDot, ref ret)) FacesThisWay(v, Vector3.back, Facing.Forward, ref maxDot, ref ret);
            if (!FacesThisWay(v, Vector3.up, Facing.Up, ref maxDot, ref ret)) FacesThisWay(v, Vector3.down, Facing.Up, ref maxDot, ref ret);

            return ret;
        }

        private static Vector2 ScaledUV(float uv1, float uv2, float scale)
        {
            // Example: coordinates (3, 6) with scale 2 give (1.5, 3). A scale of 0 gives infinite
            // or NaN values.
            return new Vector2(uv1 / scale, uv2 / scale);
        }

    }
    #endregion
}
