/*
 * Function of the free-form pool: the pool's outline is a list of points (Point2Data, in
 * centimetres on the ground plane, with each corner's junction and radius). RegenerateFromPoints
 * rebuilds the pool's water surface from an outline (a saved custom pool), GetSizeInMeter gives
 * the outline's footprint. The outline is saved with the object and copied to clones.
 */
using System.Collections;
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using Zalnorel.Global;

public class Function_PoolDesigner : MonoBehaviour, Function_OS3D
{
    /// <summary>Centimetres to scene metres.</summary>
    public const float PointUnit = 0.01f;

    [SerializeField] private string surfaceChildName = "water";
    [SerializeField] private Point2Data[] points = new Point2Data[0];

    private FunctionUI_OS3D _ui;

    public Point2Data[] Points => points;

    /// <summary>The montage's pool designer is this function's UI (DoAction opens it, DoValidate closes it).</summary>
    private void Awake()
    {
        SetUI(RentaRa.Managers.MontageManager.Instance.CanvasMontage.PoolDesignerUI);
    }

    /// <summary>Takes a new outline and rebuilds the surface from it.</summary>
    public void RegenerateFromPoints(Point2Data[] newPoints)
    {
        if (newPoints == null || newPoints.Length < 3) return;
        points = (Point2Data[])newPoints.Clone();
        Regenerate();
    }

    /// <summary>Length (x) and width (y) of the outline in metres, with the pool's own scale.</summary>
    public Vector2 GetSizeInMeter()
    {
        if (points == null || points.Length == 0) return Vector2.zero;
        Vector2 min = points[0].position, max = points[0].position;
        foreach (Point2Data p in points)
        {
            min = new Vector2(Mathf.Min(min.x, p.position.x), Mathf.Min(min.y, p.position.y));
            max = new Vector2(Mathf.Max(max.x, p.position.x), Mathf.Max(max.y, p.position.y));
        }
        float sceneScale = PC.objSceneControl != null && PC.objSceneControl.CurrentScale > 0 ? PC.objSceneControl.CurrentScale : 1f;
        float userScale = transform.localScale.x / sceneScale;
        return (max - min) * PointUnit * userScale;
    }

    /// <summary>Builds the flat surface mesh of the outline (ear clipping) on the surface child.</summary>
    public void Regenerate()
    {
        if (points == null || points.Length < 3) return;
        Transform target = transform.Find(surfaceChildName);
        if (target == null) target = transform;
        MeshFilter mf = target.GetComponent<MeshFilter>();
        if (mf == null) mf = target.gameObject.AddComponent<MeshFilter>();

        var verts = new Vector3[points.Length];
        var uvs = new Vector2[points.Length];
        var outline = new List<Vector2>();
        for (int i = 0; i < points.Length; i++)
        {
            Vector2 p = points[i].position * PointUnit;
            verts[i] = new Vector3(p.x, 0f, p.y);
            uvs[i] = p;
            outline.Add(p);
        }
        Mesh mesh = new Mesh();
        mesh.vertices = verts;
        mesh.uv = uvs;
        mesh.triangles = Triangulate(outline);
        mesh.RecalculateNormals();
        mesh.RecalculateBounds();
        mf.sharedMesh = mesh;
    }

    /// <summary>Ear-clipping triangulation of a simple polygon; triangles face up (+y).</summary>
    public static int[] Triangulate(List<Vector2> poly)
    {
        var result = new List<int>();
        int n = poly.Count;
        if (n < 3) return result.ToArray();
        var idx = new List<int>();
        float area = 0f;
        for (int i = 0; i < n; i++)
        {
            Vector2 a = poly[i], b = poly[(i + 1) % n];
            area += a.x * b.y - b.x * a.y;
        }
        for (int i = 0; i < n; i++) idx.Add(area > 0 ? i : n - 1 - i);

        int guard = 0;
        while (idx.Count > 3 && guard++ < n * n)
        {
            bool clipped = false;
            for (int i = 0; i < idx.Count; i++)
            {
                int i0 = idx[(i + idx.Count - 1) % idx.Count], i1 = idx[i], i2 = idx[(i + 1) % idx.Count];
                Vector2 a = poly[i0], b = poly[i1], c = poly[i2];
                if (Cross(b - a, c - b) <= 0f) continue;
                bool inside = false;
                foreach (int j in idx)
                {
                    if (j == i0 || j == i1 || j == i2) continue;
                    if (InTriangle(poly[j], a, b, c)) { inside = true; break; }
                }
                if (inside) continue;
                // Counter-clockwise in (x, z) seen from above: wind the other way for an upward face.
                result.Add(i0); result.Add(i2); result.Add(i1);
                idx.RemoveAt(i);
                clipped = true;
                break;
            }
            if (!clipped) break;
        }
        if (idx.Count == 3) { result.Add(idx[0]); result.Add(idx[2]); result.Add(idx[1]); }
        return result.ToArray();
    }

    private static float Cross(Vector2 u, Vector2 v) => u.x * v.y - u.y * v.x;

    private static bool InTriangle(Vector2 p, Vector2 a, Vector2 b, Vector2 c)
    {
        return Cross(b - a, p - a) >= 0f && Cross(c - b, p - b) >= 0f && Cross(a - c, p - c) >= 0f;
    }

    public string GetPrivateName() => "Function.PoolDesigner";
    public string GetFunctionName() => "Function.PoolDesigner";
    public int GetFunctionId() => 0;
    public string GetMenuName() => null;
    public string[] GetMenuPictograms() => new[] { "Level3_designer" };

    public bool DoAction(GUIItemV2 item) => _ui == null || _ui.DoActionUI(gameObject, item);
    public bool DoValidate() => _ui == null || _ui.DoValidateUI();

    public void Load(BinaryReader buf)
    {
        int n = buf.ReadInt32();
        var loaded = new Point2Data[n];
        for (int i = 0; i < n; i++)
        {
            loaded[i] = new Point2Data();
            loaded[i].position = new Vector2((float)buf.ReadDouble(), (float)buf.ReadDouble());
            loaded[i].junctionType = (JunctionType)buf.ReadInt32();
            loaded[i].radius = (float)buf.ReadDouble();
        }
        RegenerateFromPoints(loaded);
    }

    public void Save(BinaryWriter buf)
    {
        buf.Write(points.Length);
        foreach (Point2Data p in points)
        {
            buf.Write((double)p.position.x);
            buf.Write((double)p.position.y);
            buf.Write((int)p.junctionType);
            buf.Write((double)p.radius);
        }
    }

    public void SetGUIItem(GUIItemV2 guiItem) { _guiItem = guiItem; }

    private GUIItemV2 _guiItem;

    public void SetUI(FunctionUI_OS3D ui) { _ui = ui; }

    /// <summary>The outline as [x, y, junction, radius] entries.</summary>
    public ArrayList GetConfig()
    {
        var config = new ArrayList();
        foreach (Point2Data p in points)
        {
            config.Add(new ArrayList { p.position.x, p.position.y, (int)p.junctionType, p.radius });
        }
        return config;
    }

    public void SetConfig(ArrayList config)
    {
        if (config == null) return;
        var loaded = new List<Point2Data>();
        foreach (object o in config)
        {
            if (!(o is ArrayList e) || e.Count < 4) continue;
            var p = new Point2Data();
            p.position = new Vector2((float)e[0], (float)e[1]);
            p.junctionType = (JunctionType)(int)e[2];
            p.radius = (float)e[3];
            loaded.Add(p);
        }
        RegenerateFromPoints(loaded.ToArray());
    }

    /// <summary>Configuration coming from a simulation (a saved custom pool): the outline, kept as is.</summary>
    public void SetConfig2(ArrayList config)
    {
        SetConfig(config);
    }
}
