/*
 * Keeps a closed outline of 2D points and turns it into a ground surface on the child "surface",
 * through a SurfaceGenerator and a SurfaceMapper. It draws that outline as a line, shows one flag
 * per point, and saves and loads the points in a binary format. Awake wires up the UI, generator
 * and mapper. Load reads the points and then calls ReGenerate, which rebuilds Poly, regenerates
 * the mesh and sets _refreshRenderer so that Update recolours the line and flags on the next
 * frame. StartFlagsRenderer creates the flag objects. OnGUI then draws their textures from back to
 * front and records which flag is under the cursor in PickedFlagIndex.
 */
using System.IO;
using Zalnorel;
using Zalnorel.Global;
using UnityEngine;

public class Function_SurfaceDesigner : MonoBehaviour, Function_OS3D
{
    #region Members

    public int id;
    //The actual 2D points
    public Point2Data[] PointsData;
    [HideInInspector]
    public Polygon Poly;
    // Size ratio for visualization of point flags
    private float sizeRatio = 1f;

    //We have to communicate with FunctionUI_OS3D
    private FunctionUI_OS3D _ui;
    //And with SurfaceGenerator
    private SurfaceGenerator _surfaceGen;

    private LineRenderer _lrSurface;
    private Material _selectionMaterial;
    /// <summary>
    /// Deferred redraw request. Update consumes it on the next frame, so several changes within one
    /// frame cause only one refresh.
    /// </summary>
    private bool _refreshRenderer;

    private GameObject _prefabFlag;
    private GameObject _transformFlags;
    /// <summary>
    /// Index i holds the flag for PointsData[i] as it was when the flags were created. Each flag is
    /// named "groundFlag " plus the index in three digits, and OnGUI finds flags by that name.
    /// </summary>
    private GameObject[] _goFlags;

    private Texture2D _texFlagOn1;
    private Texture2D _texFlagOn2;
    private Texture2D _texFlagOff;
    private Texture2D _texStake;
    [HideInInspector]
    public int PickedFlagIndex;

    //Internal
    private float _uvrotation;
    private string _functionName = "SurfaceDesigner.FunctionName";
    public string _uiName = "SurfaceDesignerUI";
    /// <summary>
    /// Applied in the UVRotation setter when the shader has no "_UVRotation" property, and divided
    /// out again by Load, so a saved value survives a round trip. For example, Load reads 57.3 and
    /// passes 57.3 / 57.3 = 1, and the setter stores 1 * 57.3 = 57.3 again.
    /// </summary>
    private float deltaValue = 57.3f;

    #endregion
    #region Function_OS3D_Impl

    public float Scale { get; set; }

    /// <summary>
    /// The getter returns the stored value, which the setter has already multiplied by deltaValue
    /// when the shader lacks "_UVRotation". Save writes that multiplied value as it is.
    /// </summary>
    public float UVRotation
    {
        get { return _uvrotation; }
        set
        {
            // Requires a child named "surface" with a MeshRenderer. Reading .material gives that
            // renderer its own material instance.
            var surface = transform.Find("surface").GetComponent<MeshRenderer>().material;
            _uvrotation = value;
            if (!surface.HasProperty("_UVRotation"))
            {
                _uvrotation *= deltaValue;
                surface.SetFloat("_LightmapUVRotation", _uvrotation);
                surface.SetFloat("_Diffuserotation", _uvrotation);
                surface.SetFloat("_Specularrotation", _uvrotation);
                surface.SetFloat("_HueRotation", _uvrotation);
                surface.SetFloat("_Norm1Rotation", _uvrotation);
                surface.SetFloat("_Norm2Rotation", _uvrotation);
            }
            else
            {
                surface.SetFloat("_UVRotation", _uvrotation);
            }
        }
    }

    public float Level { get; set; }
    public int Order { get; set; }

    #endregion
    #region Unity_Methods

    private void Awake()
    {
        // Requires scene objects named "MainNode" and "MainScene". The UI component is looked up
        // on "MainScene" by the type name held in _uiName.
        transform.parent = GameObject.Find("MainNode").transform;

        if (_uiName != null)
        {
            FunctionUI_OS3D test = GameObject.Find("MainScene").GetComponent(_uiName) as FunctionUI_OS3D;
            SetUI(test);
        }

        transform.localScale = Vector3.one;
        _surfaceGen = new SurfaceGenerator(gameObject);
        var surface = transform.Find("surface");
        var mesh = surface.GetComponent<MeshFilter>().mesh;

        var dm = surface.gameObject.GetComponent<DynamicMapper>();
        if (dm == null)
        {
            dm = surface.gameObject.AddComponent<DynamicMapper>();
        }
        // The mapper is built from the surface's mesh instance, the same mesh that the generator
        // fills.
        dm.SetMapper(new SurfaceMapper(mesh));

        // With no points the component logs an error and destroys itself. Unity removes it at the
        // end of the frame, so Scale is still set below.
        if (PointsData.Length == 0)
        {
            Debug.LogError("No point to generate a ground in object " + gameObject.name + "!");
            Destroy(this);
        }
        Scale = 1f;
    }

    private void Start()
    {
        // If the flag prefab fails to load, StartFlagsRenderer returns early and never creates any
        // flags.
        _prefabFlag = Resources.Load("SurfaceDesigner/FLAG_VERTEX") as GameObject;
        _texFlagOn1 = Resources.Load("SurfaceDesigner/SD_FLAGON1") as Texture2D;
        _texFlagOn2 = Resources.Load("SurfaceDesigner/SD_FLAGON2") as Texture2D;
        _texFlagOff = Resources.Load("SurfaceDesigner/SD_FLAGOFF") as Texture2D;
        _texStake = Resources.Load("SurfaceDesigner/SD_STAKE") as Texture2D;
    }


    private void Update()
    {
        if (_refreshRenderer)
        {
            UpdateSelectionRenderer();
            UpdateFlagsRenderer();
            _refreshRenderer = false;
        }
    }

    private void OnGUI()
    {
        // Raised here and lowered at the end of the method, so other GUI drawing keeps its depth.
        GUI.depth++;
        Vector2 cursor = PC.In.GetCursorPosInvY();

        PickedFlagIndex = -1;

        if (_goFlags != null)
        {
            //Order flags by depth
            var screenPoint = new Vector3[_goFlags.Length];
            for (int i = 0; i < _goFlags.Length; ++i)
            {
                Vector3 pos = _goFlags[i].transform.position;
                screenPoint[i] = Camera.main.WorldToScreenPoint(pos);
            }
            var indices = new int[_goFlags.Length];
            int id = 0;
            for (int i = 0; i < _goFlags.Length; ++i)
            {
                float maxDepth = float.MinValue;
                for (int j = 0; j < _goFlags.Length; ++j)
                {
                    var d = screenPoint[j].z;
                    if (d < 10000 && maxDepth < d)
                    {
                        maxDepth = d;
                        id = j;
                    }
                }
                indices[i] = id;
                screenPoint[id].z = 10000;
            }

            // Flags are found by name under the configured surface's "flags" child, so the name
            // format here must match the one StartFlagsRenderer assigns.
            var flags = PC.ObjSurfaceDesignerUI.SurfaceToConfigure.transform.Find("flags");
            for (int j = 0; j < indices.Length; ++j)
            {
                id = indices[j];
                GameObject flag = flags.Find("groundFlag " + id.ToString("000")).gameObject; // Probably there is a better way
                // Time.time % 1 > 0.5 is true in the second half of every second, so the selected
                // flag switches texture twice a second.
                bool flagSelected = PC.ObjSurfaceDesignerUI.FlagToConfigure == flag && (Time.time % 1f > 0.5f);
                bool flagAnimating = PC.ObjSurfaceDesignerUI.FlagToConfigure == flag || PC.ObjSurfaceDesignerUI.FlagToAnimate == flag;

                // While the magnifier is on, only the flag being configured or animated is drawn
                // and can be picked.
                if (!PC.ObjSurfaceDesignerUI.Magnifier || flagAnimating)
                {
                    Rect flagRect;

                    // GUI y runs downward from the top, so the screen y is flipped. The stake is
                    // half the texture width wide, centred on the point, and fixed at 75 pixels
                    // tall above it.
                    flagRect = new Rect(screenPoint[id].x - _texStake.width / 4f, Screen.height - screenPoint[id].y - 75, _texStake.width / 2f, 75);
                    GUI.DrawTexture(flagRect, _texStake);


                    // Off texture for idle flags. Animating flags alternate between the two "on"
                    // textures while selected, and otherwise show the first one.
                    Texture2D texFlag = !flagAnimating ? _texFlagOff : (flagSelected ? _texFlagOn2 : _texFlagOn1);
                    flagRect.Set(
                        screenPoint[id].x - texFlag.width * sizeRatio / 2,
                        Screen.height - screenPoint[id].y - 75 - texFlag.height * sizeRatio / 2,
                        texFlag.width * sizeRatio, texFlag.height * sizeRatio);
                    GUI.DrawTexture(flagRect, texFlag);

                    //Hit test
                    flagRect.x += 5;
                    flagRect.y += 5;
                    flagRect.width -= 10;
                    flagRect.height -= 10;
                    if (!PC.In.Click1Hold() && !PC.In.Click2Hold() && flagRect.Contains(cursor))
                    { // Ignore if mouse click is hold
                        PickedFlagIndex = id;
                    }
                }
            }
        }
        GUI.depth--;
    }

    #endregion
    #region LOGIC

    public string GetPrivateName()
    {
        return _functionName;
    }

    public string GetFunctionName()
    {
        return TextManager.GetText(GetPrivateName());
    }

    public int GetFunctionId()
    {
        return id;
    }

    public string GetMenuName()
    {
        return null;
    }

    public string[] GetMenuPictograms()
    {
        return null;
    }

    public bool DoAction(GUIItemV2 item)
    {
        Debug.Log("DO ACTION PD");
        // With no UI attached, every action counts as handled.
        return (_ui == null) || (_ui.DoActionUI(gameObject, item));
    }

    public bool DoValidate()
    {
        return ((_ui == null) || (_ui.DoValidateUI()));
    }

    public void Load(BinaryReader buf)
    {
        // Must read fields in the order Save writes them. A version-3 record holds an extra bool,
        // which is read and discarded. Only a version-5 record holds Scale, so with any other
        // version Scale keeps its current value.
        int funcVersion = buf.ReadInt32();
        int size = buf.ReadInt32();
        PointsData = new Point2Data[size];
        for (int i = 0; i < size; ++i)
        {
            Point2Data pointdata = new Point2Data();
            pointdata.position = new Vector2((float)buf.ReadDouble(), (float)buf.ReadDouble());
            pointdata.junctionType = (JunctionType)buf.ReadInt32();
            pointdata.radius = (float)buf.ReadDouble();
            PointsData[i] = pointdata;
        }
        Level = (float)buf.ReadDouble();
        Order = buf.ReadInt32();
        bool hasUVRotation = transform.Find("surface").GetComponent<MeshRenderer>().material.HasProperty("_UVRotation");
        // Exactly one double is read either way. Without "_UVRotation" it is divided by
        // deltaValue, because the setter multiplies it back.
        UVRotation = hasUVRotation ? (float)buf.ReadDouble() : (float)buf.ReadDouble() / deltaValue;
        if (funcVersion == 3)
        {
            buf.ReadBoolean();
        }
        if (funcVersion == 5)
        {
            Scale = (float)buf.ReadDouble();
        }
        // Rebuilds Poly and the mesh from the freshly loaded points and requests a redraw.
        ReGenerate();
    }

    public void Save(BinaryWriter buf)
    {
        // Always writes version 5, which Load recognises as the only version that carries Scale.
        int funcVersion = 5; // Version of the save function data
        buf.Write(funcVersion);
        int size = PointsData.Length;
        buf.Write(size);
        foreach (var point in PointsData)
        {
            buf.Write((double)point.position.x);
            buf.Write((double)point.position.y);
            buf.Write((int)point.junctionType);
            buf.Write((double)point.radius);
        }
        buf.Write((double)Level);
        buf.Write(Order);
        buf.Write((double)UVRotation);
        buf.Write((double)Scale);
    }

    #endregion
    #region LOGIC UI
    public void SetGUIItem(GUIItemV2 guiItem)
    {
    }

    public void SetUI(FunctionUI_OS3D ui)
    {
        _ui = ui;
    }

    public System.Collections.ArrayList GetConfig()
    {
        return null;
    }
    public void SetConfig(System.Collections.ArrayList config)
    {
    }
    #endregion

    #region Points Selection
    public void StartSelectionRenderer()
    {
        // Reuses the surface's LineRenderer or adds one. It starts fully transparent green in
        // local space, so the line follows the object, and Update sets the real colours once
        // _refreshRenderer is consumed.
        _lrSurface = transform.Find("surface").gameObject.GetComponent<LineRenderer>();
        if (_lrSurface == null)
        {
            _lrSurface = transform.Find("surface").gameObject.AddComponent<LineRenderer>();
        }
        if (_lrSurface != null)
        {
            _lrSurface.enabled = true;
            _lrSurface.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
            _lrSurface.receiveShadows = false;
            _lrSurface.SetVertexCount(0);
            Color inv = Color.green;
            inv.a = 0;
            _lrSurface.SetColors(inv, inv);
            _lrSurface.useWorldSpace = false;
            _refreshRenderer = true;
            if (PC.objObjInteraction.shaderSelection != null)
            {
                if (_selectionMaterial == null)
                {
                    // Created once and reused on later calls, so repeated starts do not allocate
                    // new materials.
                    _selectionMaterial = new Material(PC.objObjInteraction.shaderSelection);
                }
                _lrSurface.material = _selectionMaterial;
            }
        }
        UpdateSelectionRenderer();
    }

    public void StopSelectionRenderer()
    {
        // Dropping the reference makes UpdateSelectionRenderer do nothing until
        // StartSelectionRenderer runs again.
        if (_lrSurface != null)
        {
            _lrSurface.enabled = false;
            _lrSurface = null;
        }
    }

    public void UpdateSelectionRenderer()
    {
        if (_lrSurface != null)
        {
            Vector3[] linePoints = new Vector3[0];
            int cntPoints = 0;

            if (!PC.ObjSurfaceDesignerUI.Magnifier)
            {
                // Holds 2n+1 vertices: the points forward, the first point again to close the
                // loop, then the points backward. For n = 3 this gives p0,p1,p2,p0,p2,p1,p0. With
                // the magnifier on, the count stays 0 and the line is empty.
                linePoints = new Vector3[2 * PointsData.Length + 1];
                for (int i = 0; i < PointsData.Length; ++i)
                {
                    var p = new Vector3(PointsData[i].position.x, 0, PointsData[i].position.y) * 0.01f;
                    linePoints[cntPoints++] = p;
                }
                linePoints[cntPoints++] = linePoints[0];
                for (int i = PointsData.Length - 1; i >= 0; --i)
                {
                    var p = new Vector3(PointsData[i].position.x, 0, PointsData[i].position.y) * 0.01f;
                    linePoints[cntPoints++] = p;
                }
            }

            _lrSurface.SetVertexCount(cntPoints);
            _lrSurface.SetPositions(linePoints);
        }

        if (_lrSurface != null)
        {
            bool locked = GetComponent<ObjBehav>().Lock;
            bool blinking = (Time.time) % 1f > 0.5f;
            // Selected or configured surfaces are orange when locked and green otherwise. All
            // other surfaces are white.
            Color c = (PC.objObjInteraction.SelectedObject == gameObject ||
                       PC.ObjSurfaceDesignerUI.SurfaceToConfigure == gameObject)
                ? (locked ? GUIMenu.cOrange : Color.green)
                : Color.white;
            // The alpha drops to 0.1 in the blinking half-second only for a locked surface. It
            // must also be either selected, or configured with no flag chosen, and the materials
            // menu must not be open.
            c.a = ((blinking && locked) && !PC.ObjSurfaceDesignerUI.IsDisplayingMaterials &&
                   (PC.objObjInteraction.SelectedObject == gameObject ||
                    (PC.ObjSurfaceDesignerUI.SurfaceToConfigure == gameObject &&
                     PC.ObjSurfaceDesignerUI.FlagToConfigure == null))) ? 0.1f : 1;

            _lrSurface.SetColors(c, c);

            const float width = 0.1f;
            _lrSurface.SetWidth(width, width);
        }
    }

    public Edge2 IntersectSelectionRenderer(Vector2 ray)
    {
        return null;
    }

    #endregion
    #region Flags

    public GameObject StartFlagsRenderer()
    {
        // Without the prefab, returns the current container unchanged, which may be null.
        if (_prefabFlag == null)
        {
            return _transformFlags;
        }
        // The container and its flags are created only once. Later calls while they exist only
        // recolour them.
        if (_transformFlags == null)
        {
            _transformFlags = new GameObject();
            _transformFlags.layer = 27;
            _transformFlags.name = "flags";
            _transformFlags.transform.parent = transform;
            _transformFlags.transform.localPosition = Vector3.zero;
            _transformFlags.transform.localRotation = Quaternion.identity;
            _transformFlags.transform.localScale = Vector3.one;

            Transform surface = transform.Find("surface");

            if (surface != null)
            {
                _goFlags = new GameObject[PointsData.Length];
                for (int i = 0; i < _goFlags.Length; ++i)
                {
                    // The point's x and y become local x and z, everything is scaled by 0.01, and
                    // the result is converted to world space for placing the flag.
                    Vector3 pos = new Vector3(PointsData[i].position.x, surface.position.y, PointsData[i].position.y) * 0.01f;
                    pos = transform.TransformPoint(pos);
                    GameObject flag = Instantiate(_prefabFlag, pos, Quaternion.identity) as GameObject;
                    if (flag != null)
                    {
                        flag.transform.parent = _transformFlags.transform;
                        flag.name = "groundFlag " + i.ToString("000");
                        _goFlags[i] = flag;
                    }
                }
            }
        }

        UpdateFlagsRenderer();
        return _transformFlags;
    }

    /// <summary>
    /// Destroys each flag and then their container, so the next StartFlagsRenderer builds both
    /// again from the current PointsData.
    /// </summary>
    public void StopFlagsRenderer()
    {
        if (_goFlags != null)
        {
            foreach (GameObject go in _goFlags)
            {
                Destroy(go);
            }
            _goFlags = null;
        }
        if (_transformFlags != null)
        {
            Destroy(_transformFlags);
            _transformFlags = null;
        }
    }

    public bool IsFlagsRenderer()
    {
        return _goFlags != null;
    }

    public void UpdateFlagsRenderer()
    {
        if (_goFlags != null)
        {
            foreach (GameObject go in _goFlags)
            {
                // Flags being configured or animated are green. A configured flag also fades to
                // alpha 0.1 during the blinking half of each second.
                Color c = PC.ObjSurfaceDesignerUI.FlagToConfigure == go || PC.ObjSurfaceDesignerUI.FlagToAnimate == go ? Color.green : Color.white;
                bool blinking = (Time.time) % 1f > 0.5f;
                c.a = blinking && PC.ObjSurfaceDesignerUI.FlagToConfigure == go ? 0.1f : 1;

                // Colours the material of the flag's first child, which must exist.
                MeshRenderer mr = go.transform.GetChild(0).GetComponent<MeshRenderer>();
                if (mr != null)
                {
                    mr.material.SetColor("_Color", c);
                }
            }
        }
    }

    /// <summary>
    /// Average of Poly's points, scaled to local units and converted to world space. For example,
    /// (0,0), (200,0), (200,200) and (0,200) average to (100,100), which becomes local (1, 0, 1).
    /// Poly must have been built by ReGenerate.
    /// </summary>
    public Vector3 GetFlagsPivot()
    {
        Vector2 pos = Vector3.zero;
        foreach (var v in Poly._pointsData)
        {
            pos += v.position;
        }
        pos /= Poly._pointsData.Length;
        pos *= 0.01f;
        return transform.TransformPoint(new Vector3(pos.x, 0, pos.y));
    }

    #endregion

    #region Modify Point Data

    /// <summary>
    /// Places pt2d at index after+1, where after may range from -1 to Length-1. Example: with
    /// length 3 and after = 1, the result is P0, P1, new, P2. The mesh and flags are not updated
    /// here, so call ReGenerate afterwards.
    /// </summary>
    public void InsertPointData(Point2Data pt2d, int after)
    {
        int length = PointsData.Length;
        Point2Data[] tmp = new Point2Data[length + 1];
        for (int i = 0; i < after + 1; ++i)
        {
            tmp[i] = PointsData[i];
        }
        for (int i = after + 1; i < length; ++i)
        {
            tmp[i + 1] = PointsData[i];
        }
        tmp[after + 1] = pt2d;
        PointsData = tmp;
    }

    /// <summary>
    /// Drops the point at pos, where pos must be 0..Length-1. Example: with length 4 and pos = 1,
    /// the result is P0, P2, P3. On an empty array, the length-1 allocation throws.
    /// </summary>
    public void RemovePointData(int pos)
    {
        int length = PointsData.Length;
        Point2Data[] tmp = new Point2Data[length - 1];
        for (int i = 0; i < pos; ++i)
        {
            tmp[i] = PointsData[i];
        }
        for (int i = pos + 1; i < length; ++i)
        {
            tmp[i - 1] = PointsData[i];
        }
        PointsData = tmp;
    }

    public void ScalePointsDataAbsolute(float scale)
    {
        // Converts a target scale into the relative value the command expects. For example, Scale
        // 1 with target 1.5 gives (1.5 / 1 - 1) * 2 = 1. A Scale of 0 would divide by zero.
        ScalePointsDataRelative((scale / Scale - 1) * 2);
    }

    public void ScalePointsDataRelative(float deltaScale)
    {
        // The scaling runs as an undo/redo command, so it can be undone, and the UI buttons are
        // refreshed afterwards.
        var cmd = new UR_ScaleSurface {SurfaceToConfigure = gameObject, NewScale = deltaScale};
        PC.objUndoRedo.AddCommand(cmd);
        PC.objUndoRedo.Do();
        PC.ObjSurfaceDesignerUI.UpdateGMDActions();
    }

    #endregion

    #region Regenerate

    /// <summary>
    /// Call after any change to PointsData. Setting the flag defers the line and flag recolouring
    /// to the next Update.
    /// </summary>
    public void ReGenerate()
    {
        Poly = new Polygon(PointsData);
        _surfaceGen.Generate(Poly);
        _refreshRenderer = true;
    }
    #endregion
}
