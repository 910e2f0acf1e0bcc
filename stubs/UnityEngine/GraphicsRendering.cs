// Stand-in for the Unity engine (materials, meshes, renderers, lights): only the types and members the project calls.
using System;
using System.Collections.Generic;
using UnityEngine.Rendering;

namespace UnityEngine
{
    public class Shader : Object
    {
        static readonly Dictionary<string, Shader> shaders = new Dictionary<string, Shader>();

        /// <summary>The shader of that name (one object per name), as the project's shaders are all included.</summary>
        public static Shader Find(string name)
        {
            if (string.IsNullOrEmpty(name)) return null;
            lock (shaders)
            {
                // A name with no matching shader gets a new shader here, unlike Unity, where
                // Shader.Find returns null for a shader it cannot find.
                if (!shaders.TryGetValue(name, out var s) || s == null) shaders[name] = s = new Shader { name = name };
                return s;
            }
        }
    }

    /// <summary>A material keeps its shader and its properties by name; nothing is drawn.</summary>
    public class Material : Object
    {
        Dictionary<string, Color> colors = new Dictionary<string, Color>();
        Dictionary<string, float> floats = new Dictionary<string, float>();
        Dictionary<string, Vector4> vectors = new Dictionary<string, Vector4>();
        Dictionary<string, Texture> textures = new Dictionary<string, Texture>();
        Dictionary<string, Vector2> scales = new Dictionary<string, Vector2>();

        public Material(Shader shader)
        {
            this.shader = shader;
            name = shader != null ? shader.name : "";
            colors["_Color"] = new Color(1, 1, 1, 1);
            textures["_MainTex"] = null;
        }

        public Material(Material source)
        {
            shader = source.shader;
            name = source.name;
            colors = new Dictionary<string, Color>(source.colors);
            floats = new Dictionary<string, float>(source.floats);
            vectors = new Dictionary<string, Vector4>(source.vectors);
            textures = new Dictionary<string, Texture>(source.textures);
            scales = new Dictionary<string, Vector2>(source.scales);
        }

        public Shader shader { get; set; }

        public Color color { get => GetColor("_Color"); set => SetColor("_Color", value); }
        public Texture mainTexture { get => GetTexture("_MainTex"); set => SetTexture("_MainTex", value); }

        /// <summary>True for a property this material has (its shader's _Color and _MainTex, and any set on it).</summary>
        public bool HasProperty(string name) =>
            colors.ContainsKey(name) || floats.ContainsKey(name) || vectors.ContainsKey(name) || textures.ContainsKey(name);

        public void SetColor(string name, Color value) { colors[name] = value; }
        public Color GetColor(string name) => colors.TryGetValue(name, out var c) ? c : default(Color);
        public void SetFloat(string name, float value) { floats[name] = value; }
        public float GetFloat(string name) => floats.TryGetValue(name, out var f) ? f : 0f;
        public void SetVector(string name, Vector4 value) { vectors[name] = value; }
        public void SetTexture(string name, Texture value) { textures[name] = value; }
        public Texture GetTexture(string name) => textures.TryGetValue(name, out var t) ? t : null;
        public void SetTextureScale(string name, Vector2 value) { scales[name] = value; }
        public Vector2 GetTextureScale(string name) => scales.TryGetValue(name, out var s) ? s : new Vector2(1, 1);

        internal Material CloneInstance() => new Material(this) { name = name + " (Instance)" };
    }

    /// <summary>Mesh data kept as arrays; bounds and normals are computed from the vertices.</summary>
    public class Mesh : Object
    {
        Vector3[] verts = new Vector3[0];
        Vector3[] norms = new Vector3[0];
        Vector2[] uv0 = new Vector2[0];
        Vector2[] uv1 = new Vector2[0];
        List<int[]> subMeshes = new List<int[]> { new int[0] };

        public Mesh() { name = ""; }

        internal Mesh CloneInstance()
        {
            var m = new Mesh { name = name + " Instance", verts = verts, norms = norms, uv0 = uv0, uv1 = uv1, bounds = bounds };
            m.subMeshes = new List<int[]>(subMeshes);
            return m;
        }

        public int vertexCount => verts.Length;

        public Vector3[] vertices { get => (Vector3[])verts.Clone(); set => verts = value != null ? (Vector3[])value.Clone() : new Vector3[0]; }
        public Vector3[] normals { get => (Vector3[])norms.Clone(); set => norms = value != null ? (Vector3[])value.Clone() : new Vector3[0]; }
        public Vector2[] uv { get => (Vector2[])uv0.Clone(); set => uv0 = value != null ? (Vector2[])value.Clone() : new Vector2[0]; }
        public Vector2[] uv2 { get => (Vector2[])uv1.Clone(); set => uv1 = value != null ? (Vector2[])value.Clone() : new Vector2[0]; }

        /// <summary>All sub-meshes' triangles; setting it makes one sub-mesh and recomputes the bounds, as Unity does.</summary>
        public int[] triangles
        {
            get { var all = new List<int>(); foreach (var s in subMeshes) all.AddRange(s); return all.ToArray(); }
            set { SetTriangles(value, 0); subMeshCount = 1; }
        }

        public int subMeshCount
        {
            get => subMeshes.Count;
            set
            {
                int n = Math.Max(1, value);
                while (subMeshes.Count > n) subMeshes.RemoveAt(subMeshes.Count - 1);
                while (subMeshes.Count < n) subMeshes.Add(new int[0]);
            }
        }

        public void SetTriangles(int[] triangles, int submesh)
        {
            if (triangles == null) throw new ArgumentNullException(nameof(triangles));
            foreach (int i in triangles)
                if (i < 0 || i >= verts.Length) throw new ArgumentException("Mesh.SetTriangles: some indices are referencing out of bounds vertices.");
            // A submesh index past the end adds empty sub-meshes here, unlike Unity, which reports
            // the submesh index as out of bounds and sets no triangles.
            if (submesh >= subMeshes.Count) subMeshCount = submesh + 1;
            subMeshes[submesh] = (int[])triangles.Clone();
            RecalculateBounds();
        }

        public int[] GetTriangles(int submesh) => (int[])subMeshes[submesh].Clone();

        public Bounds bounds { get; set; }

        public void Clear()
        {
            verts = new Vector3[0]; norms = new Vector3[0]; uv0 = new Vector2[0]; uv1 = new Vector2[0];
            subMeshes = new List<int[]> { new int[0] };
            bounds = default(Bounds);
        }

        public void RecalculateBounds()
        {
            if (verts.Length == 0) { bounds = default(Bounds); return; }
            Vector3 min = verts[0], max = verts[0];
            foreach (var v in verts) { min = Vector3.Min(min, v); max = Vector3.Max(max, v); }
            bounds = new Bounds((min + max) * 0.5f, max - min);
        }

        /// <summary>Area-weighted face normals summed on each vertex.</summary>
        public void RecalculateNormals()
        {
            var n = new Vector3[verts.Length];
            foreach (var s in subMeshes)
                for (int i = 0; i + 2 < s.Length; i += 3)
                {
                    int a = s[i], b = s[i + 1], c = s[i + 2];
                    var f = Vector3.Cross(verts[b] - verts[a], verts[c] - verts[a]);
                    n[a] += f; n[b] += f; n[c] += f;
                }
            for (int i = 0; i < n.Length; i++) n[i] = n[i].normalized;
            norms = n;
        }
    }

    public class MeshFilter : Component
    {
        Mesh shared;
        bool ownsMesh;

        public Mesh sharedMesh { get => shared; set { shared = value; ownsMesh = false; } }

        /// <summary>The filter's own copy of its mesh, made on first access as Unity does (an empty mesh when there is none).</summary>
        public Mesh mesh
        {
            get
            {
                if (shared == null) { shared = new Mesh(); ownsMesh = true; }
                else if (!ownsMesh) { shared = shared.CloneInstance(); ownsMesh = true; }
                return shared;
            }
            set { shared = value; ownsMesh = true; }
        }
    }

    public class Renderer : Component
    {
        Material[] shared = new Material[0];
        readonly HashSet<Material> owned = new HashSet<Material>();

        public bool enabled { get; set; } = true;
        public ShadowCastingMode shadowCastingMode { get; set; } = ShadowCastingMode.On;
        public bool receiveShadows { get; set; } = true;

        public Material sharedMaterial
        {
            get => shared.Length > 0 ? shared[0] : null;
            set { if (shared.Length == 0) shared = new Material[1]; shared[0] = value; }
        }

        public Material[] sharedMaterials
        {
            get => (Material[])shared.Clone();
            set => shared = value != null ? (Material[])value.Clone() : new Material[0];
        }

        Material Own(int i)
        {
            var m = shared[i];
            if (m == null || owned.Contains(m)) return m;
            m = m.CloneInstance();
            owned.Add(m);
            shared[i] = m;
            return m;
        }

        /// <summary>This renderer's own copy of its first material, made on first access as Unity does.</summary>
        public Material material
        {
            get => shared.Length > 0 ? Own(0) : null;
            set { sharedMaterial = value; if (value != null) owned.Add(value); }
        }

        public Material[] materials
        {
            get { for (int i = 0; i < shared.Length; i++) Own(i); return (Material[])shared.Clone(); }
            set { sharedMaterials = value; foreach (var m in shared) if (m != null) owned.Add(m); }
        }

        /// <summary>World-space bounds: the local bounds' corners taken through the transform.</summary>
        public Bounds bounds
        {
            get
            {
                if (!LocalBounds(out var b, out bool world)) return new Bounds(transform.position, Vector3.zero);
                if (world) return b;
                Vector3 min = new Vector3(float.MaxValue, float.MaxValue, float.MaxValue), max = -min;
                for (int i = 0; i < 8; i++)
                {
                    var c = new Vector3((i & 1) == 0 ? b.min.x : b.max.x, (i & 2) == 0 ? b.min.y : b.max.y, (i & 4) == 0 ? b.min.z : b.max.z);
                    var w = transform.TransformPoint(c);
                    min = Vector3.Min(min, w); max = Vector3.Max(max, w);
                }
                return new Bounds((min + max) * 0.5f, max - min);
            }
        }

        internal virtual bool LocalBounds(out Bounds b, out bool world) { b = default(Bounds); world = false; return false; }
    }

    public class MeshRenderer : Renderer
    {
        internal override bool LocalBounds(out Bounds b, out bool world)
        {
            world = false;
            var mf = GetComponent<MeshFilter>();
            var m = mf != null ? mf.sharedMesh : null;
            b = m != null ? m.bounds : default(Bounds);
            return m != null;
        }
    }

    public class SpriteRenderer : Renderer
    {
        public Sprite sprite { get; set; }

        internal override bool LocalBounds(out Bounds b, out bool world)
        {
            world = false;
            b = default(Bounds);
            if (sprite == null) return false;
            float ppu = sprite.pixelsPerUnit;
            var r = sprite.rect;
            var center = new Vector3((r.width / 2 - sprite.pivot.x) / ppu, (r.height / 2 - sprite.pivot.y) / ppu, 0);
            b = new Bounds(center, new Vector3(r.width / ppu, r.height / ppu, 0));
            return true;
        }
    }

    /// <summary>A line's points and looks are kept; nothing is drawn.</summary>
    public class LineRenderer : Renderer
    {
        Vector3[] points = new Vector3[0];

        public int positionCount { get => points.Length; set => Array.Resize(ref points, Math.Max(0, value)); }
        public bool useWorldSpace { get; set; } = true;
        public bool loop { get; set; }
        public Color startColor { get; set; } = new Color(1, 1, 1, 1);
        public Color endColor { get; set; } = new Color(1, 1, 1, 1);
        public float startWidth { get; set; } = 1f;
        public float endWidth { get; set; } = 1f;
        public float widthMultiplier { get; set; } = 1f;

        public void SetVertexCount(int count) { positionCount = count; }
        public void SetColors(Color start, Color end) { startColor = start; endColor = end; }
        public void SetWidth(float start, float end) { startWidth = start; endWidth = end; }

        public void SetPosition(int index, Vector3 position)
        {
            if (index < 0 || index >= points.Length) throw new ArgumentOutOfRangeException(nameof(index));
            points[index] = position;
        }

        public Vector3 GetPosition(int index) => points[index];

        public void SetPositions(Vector3[] positions)
        {
            int n = Math.Min(positions.Length, points.Length);
            Array.Copy(positions, points, n);
        }

        /// <summary>Copies up to positions.Length points and returns how many were copied.</summary>
        public int GetPositions(Vector3[] positions)
        {
            int n = Math.Min(positions.Length, points.Length);
            Array.Copy(points, positions, n);
            return n;
        }

        internal override bool LocalBounds(out Bounds b, out bool world)
        {
            world = useWorldSpace;
            b = default(Bounds);
            if (points.Length == 0) return false;
            Vector3 min = points[0], max = points[0];
            foreach (var p in points) { min = Vector3.Min(min, p); max = Vector3.Max(max, p); }
            float pad = Math.Max(startWidth, endWidth) * widthMultiplier / 2;
            var e = new Vector3(pad, pad, pad);
            min -= e; max += e;
            b = new Bounds((min + max) * 0.5f, max - min);
            return true;
        }
    }

    public enum LightType { Spot = 0, Directional = 1, Point = 2 }
    public enum LightShadows { None = 0, Hard = 1, Soft = 2 }

    public class Light : Behaviour
    {
        public LightType type { get; set; } = LightType.Point;
        public Color color { get; set; } = new Color(1, 1, 1, 1);
        public float intensity { get; set; } = 1f;
        public float range { get; set; } = 10f;
        public float spotAngle { get; set; } = 30f;
        public LightShadows shadows { get; set; } = LightShadows.None;
        public float shadowStrength { get; set; } = 1f;
    }
}
