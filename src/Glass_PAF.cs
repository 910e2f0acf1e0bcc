/*
 * Builds sliding glass panels for the outer faces of pergola bays, with their upper and lower
 * tracks and handles, and keeps the settings for each face. The settings live in _glassData, keyed
 * by bay name plus a side suffix ("_N", "_S", "_E", "_W"). LoadOption/SaveOption and
 * GetConfig/SetConfig read and write those settings in the same field order. Init must run first,
 * because RootGlass, Build and every test read from the FunctionConf_PergolaAutoFeet it stores.
 * Build visits the four sides, creates any missing settings and checks them with TestGlassData and
 * UpgradeOrDowngrade. BuildSingleGlass then creates or reuses named children under RootGlass and
 * sets their positions, rotations and scales.
 */
using System.Collections;
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using static FunctionConf_PergolaAutoFeet;

/// <summary>
/// A MonoBehaviour, so the prefab references below can be assigned in the Unity inspector and the
/// class can call Instantiate and DestroyImmediate directly.
/// </summary>
public class Glass_PAF : MonoBehaviour, IPergolaAutoFeet
{
    #region EDITOR
    /// <summary>
    /// Allowed usable lengths, per door count, for side-opening panels. TestGlassDataLimits rejects
    /// only values below Min or above Max, so both limit values themselves pass. For example, three
    /// side doors accept any length from 1.484 to 3.434.
    /// </summary>
    public const float WidthMin3SwingDoorsSide = 1.484f;
    public const float WidthMax3SwingDoorsSide = 3.434f;

    public const float WidthMin4SwingDoorsSide = 1.969f;
    public const float WidthMax4SwingDoorsSide = 4.568f;

    public const float WidthMin5SwingDoorsSide = 2.454f;
    public const float WidthMax5SwingDoorsSide = 5.701f;

    /// <summary>
    /// Central-opening limits are tested against the whole usable length of the face, not half of
    /// it. The three maximums are equal, so adding doors only raises the minimum length.
    /// </summary>
    public const float WidthMin3SwingDoorsCentral = 2.937f;
    public const float WidthMax3SwingDoorsCentral = 6.860f;

    public const float WidthMin4SwingDoorsCentral = 3.905f;
    public const float WidthMax4SwingDoorsCentral = 6.860f;

    public const float WidthMin5SwingDoorsCentral = 4.873f;
    public const float WidthMax5SwingDoorsCentral = 6.860f;

    /// <summary>
    /// Lower-track depth per door count. BuildSingleGlass insets the track centre by half of this
    /// value from the bay edge. Depth4SwingDoors is also used for the track scale on two axes and
    /// as the handle inset from a panel edge, whatever the door count.
    /// </summary>
    public const float Depth3SwingDoors = 0.075f;
    public const float Depth4SwingDoors = 0.100f;
    public const float Depth5SwingDoors = 0.120f;

    //==========================================
    public GameObject MeshGlass;
    /// <summary>
    /// Prefab cloned by BuildSingleHandle. MeshGlass above is cloned by BuildSingleSwingDoor, and
    /// its children named "top" and "bottom", if present, receive the frame material.
    /// </summary>
    public GameObject MeshHandle;

    /// <summary>
    /// Track prefabs by door count. The 3-door versions are used for any count other than 4 or 5.
    /// </summary>
    public GameObject MeshTrack3SwingDoorsUp;
    public GameObject MeshTrack3SwingDoorsDown;

    public GameObject MeshTrack4SwingDoorsUp;
    public GameObject MeshTrack4SwingDoorsDown;

    public GameObject MeshTrack5SwingDoorsUp;
    public GameObject MeshTrack5SwingDoorsDown;

    /// <summary>
    /// Build returns without placing or removing anything when _paf.Height is greater than this
    /// inspector value.
    /// </summary>
    public float MaxHeight;

    //------------------------------------------
    #endregion
    #region PAF
    private FunctionConf_PergolaAutoFeet _paf;

    /// <summary>
    /// Cache for the container transform. Unity's overloaded null check also treats a destroyed
    /// object as null, so after destruction the getter below finds or recreates the container.
    /// </summary>
    private Transform _rootGlass;
    /// <summary>
    /// Lazily resolves the parent of every glass part. It needs Init to have set _paf, otherwise
    /// reading _paf.RootPivot throws.
    /// </summary>
    public Transform RootGlass
    {
        get
        {
            if (_rootGlass != null)
            {
                return _rootGlass;
            }

            // An existing child named "glass" under RootPivot is reused first, so rebuilding does
            // not add a second container.
            _rootGlass = _paf.RootPivot.Find("glass");
            if (_rootGlass == null)
            {
                // The new container gets an identity local transform, so positions built from
                // bay.Pos3D are in RootPivot's local frame.
                _rootGlass = new GameObject("glass").transform;
                _rootGlass.parent = _paf.RootPivot;
                _rootGlass.localPosition = Vector3.zero;
                _rootGlass.localRotation = Quaternion.identity;
                _rootGlass.localScale = Vector3.one;
            }

            return _rootGlass;
        }
        set
        {
            _rootGlass = value;
        }
    }

    /// <summary>
    /// Destroys every child of RootGlass but keeps RootGlass itself and all stored settings, so the
    /// next Build recreates each part from its prefab.
    /// </summary>
    public void Clear()
    {
        // Children are copied to a list first, because destroying them while enumerating the
        // transform would change the child list under the enumerator.
        List<GameObject> list = new List<GameObject>();
        foreach (Transform tf in RootGlass)
        {
            list.Add(tf.gameObject);
        }
        foreach (var rootGlass in list)
        {
            // DestroyImmediate removes each object at once, so a RootGlass.Find during a build in
            // the same frame cannot return an object that is about to be destroyed.
            DestroyImmediate(rootGlass);
        }
    }

    /// <summary>
    /// Only origin is stored; parent is not read here. Most other members dereference _paf, so this
    /// call must come before them.
    /// </summary>
    public void Init(Transform parent, FunctionConf_PergolaAutoFeet origin)
    {
        _paf = origin;
    }

    /// <summary>
    /// Coroutine that never yields a value, so all its work happens on the first MoveNext. Each
    /// component of nsew enables one face: x north, y south, z east, w west.
    /// </summary>
    public IEnumerator Build(Bay bay, Vector4 nsew)
    {
        // Too tall a pergola gets no glass. Existing parts and settings are left as they are.
        if (_paf.Height > MaxHeight)
        {
            yield break;
        }
        //========================================================================
        //验证数据
        PergolaGlassData pergolaGlassData;

        //向北
        pergolaGlassData = GetGlassData(bay, "_N");
        // A missing entry is created with defaults (inactive, three doors, side opening, Opening
        // 0) and stored. Every face Build visits therefore ends up in the saved options, even if
        // it is never shown.
        if (pergolaGlassData == null)
        {
            pergolaGlassData = new PergolaGlassData();
            SetGlassData(bay, "_N", pergolaGlassData);
        }
        // A face is built only when nsew.x is exactly 1 and the stored settings are Active. The
        // int 1 converts to float for the Equals comparison.
        if (nsew.x.Equals(1) && pergolaGlassData.Active)
        {
            // TestGlassData can already change the door count or the opening mode through
            // UpgradeOrDowngrade. If it refuses, UpgradeOrDowngrade is tried directly, and that
            // call checks only the feet on this side and the size. A face refused only because a
            // bay adjoins it can therefore still be built here.
            var res = TestGlassData(bay, "_N");
            if (!res)
            {
                res = UpgradeOrDowngrade(bay, "_N", pergolaGlassData);
            }
            if (res)
            {
                // Creates or updates the tracks, panels and handles from the settings, which may
                // have just been adjusted.
                BuildSingleGlass(bay, "_N");
            }
        }

        //向南
        pergolaGlassData = GetGlassData(bay, "_S");
        // Same steps as the north face, for "_S".
        if (pergolaGlassData == null)
        {
            pergolaGlassData = new PergolaGlassData();
            SetGlassData(bay, "_S", pergolaGlassData);
        }
        // The south face is driven by nsew.y.
        if (nsew.y.Equals(1) && pergolaGlassData.Active)
        {
            var res = TestGlassData(bay, "_S");
            if (!res)
            {
                res = UpgradeOrDowngrade(bay, "_S", pergolaGlassData);
            }
            if (res)
            {
                BuildSingleGlass(bay, "_S");
            }
        }

        //向东
        pergolaGlassData = GetGlassData(bay, "_E");
        if (pergolaGlassData == null)
        {
            pergolaGlassData = new PergolaGlassData();
            SetGlassData(bay, "_E", pergolaGlassData);
        }
        // The east face is driven by nsew.z; the steps match the north face.
        if (nsew.z.Equals(1) && pergolaGlassData.Active)
        {
            var res = TestGlassData(bay, "_E");
            if (!res)
            {
                res = UpgradeOrDowngrade(bay, "_E", pergolaGlassData);
            }
            if (res)
            {
                BuildSingleGlass(bay, "_E");
            }
        }

        //向西
        pergolaGlassData = GetGlassData(bay, "_W");
        if (pergolaGlassData == null)
        {
            pergolaGlassData = new PergolaGlassData();
            SetGlassData(bay, "_W", pergolaGlassData);
        }
        // The west face is driven by nsew.w; the steps match the north face.
        if (nsew.w.Equals(1) && pergolaGlassData.Active)
        {
            var res = TestGlassData(bay, "_W");
            if (!res)
            {
                res = UpgradeOrDowngrade(bay, "_W", pergolaGlassData);
            }
            if (res)
            {
                BuildSingleGlass(bay, "_W");
            }
        }
        yield break;
    }
    #endregion
    #region OPTION
    /// <summary>
    /// Settings keyed by bay.Name + side; for a bay named "B2", the north face uses "B2_N".
    /// GetGlassData hands out the stored objects themselves, so edits made by UpgradeOrDowngrade
    /// take effect in this map at once.
    /// </summary>
    private Dictionary<string, PergolaGlassData> _glassData = new Dictionary<string, PergolaGlassData>();

    /// <summary>
    /// Replaces all settings from a stream in SaveOption's layout. That layout is an Int32 count,
    /// then for each entry a length-prefixed key string, a bool, a float, a bool and an Int32. Any
    /// other layout misaligns every later read.
    /// </summary>
    public void LoadOption(BinaryReader buf)
    {
        int count = buf.ReadInt32();
        // Cleared before reading, so a stream that ends early leaves only the entries read so far.
        _glassData.Clear();
        for (int i = 0; i < count; i++)
        {
            string key = buf.ReadString();
            PergolaGlassData value = new PergolaGlassData();
            value.Active = buf.ReadBoolean();
            value.Opening = buf.ReadSingle();
            value.CenterOpening = buf.ReadBoolean();
            value.NbSwingDoors = buf.ReadInt32();
            // Indexer assignment lets a repeated key overwrite the earlier entry instead of
            // throwing.
            _glassData[key] = value;
        }
    }

    /// <summary>
    /// Writes the layout LoadOption reads. The five writes per entry must stay in the same order
    /// here, in LoadOption, in GetConfig and in SetConfig.
    /// </summary>
    public void SaveOption(BinaryWriter buf)
    {
        buf.Write(_glassData.Count);
        foreach (var pair in _glassData)
        {
            buf.Write(pair.Key);
            PergolaGlassData val = pair.Value;
            buf.Write(val.Active);
            buf.Write(val.Opening);
            buf.Write(val.CenterOpening);
            buf.Write(val.NbSwingDoors);
        }
    }

    /// <summary>
    /// Flattens the settings into one list: the count, then five items per entry (key, Active,
    /// Opening, CenterOpening, NbSwingDoors). Two entries give 1 + 2 × 5 = 11 items. The values are
    /// boxed as bool, float and int, which SetConfig unboxes with exact casts.
    /// </summary>
    public System.Collections.ArrayList GetConfig()
    {
        ArrayList al = new ArrayList();
        al.Add(_glassData.Count);
        foreach (var pair in _glassData)
        {
            al.Add(pair.Key);
            PergolaGlassData val = pair.Value;
            al.Add(val.Active);
            al.Add(val.Opening);
            al.Add(val.CenterOpening);
            al.Add(val.NbSwingDoors);
        }
        return al;
    }

    /// <summary>
    /// Reads the list GetConfig builds, with i as a cursor that moves one item per field. An
    /// unboxing cast needs the exact boxed type, so an Opening stored as double or a door count
    /// stored as long throws InvalidCastException. A list that is too short throws
    /// ArgumentOutOfRangeException, after the clear has already happened.
    /// </summary>
    public void SetConfig(System.Collections.ArrayList al)
    {
        _glassData.Clear();
        //Option
        int i = 0;
        int count = (int)al[i++];
        for (int j = 0; j < count; j++)
        {
            string key = (string)al[i++];
            PergolaGlassData pergolaRailing = new PergolaGlassData();
            pergolaRailing.Active = (bool)al[i++];
            pergolaRailing.Opening = (float)al[i++];
            pergolaRailing.CenterOpening = (bool)al[i++];
            pergolaRailing.NbSwingDoors = (int)al[i++];
            _glassData[key] = pergolaRailing;
        }
    }
    #endregion
    #region
    /// <summary>
    /// Lays out one face. It picks track prefabs by door count, places the lower track at height 0
    /// and the upper track at the pergola height, then places NbSwingDoors panels (twice as many
    /// with CenterOpening) at stepped depths. Parts are found by name under RootGlass and created
    /// only when missing, so a repeat call just moves and rescales them. The four branches differ
    /// in which bay axis runs along the face, which bay edge the parts sit on, and their yaw.
    /// </summary>
    private void BuildSingleGlass(Bay bay, string side)
    {
        PergolaGlassData pergolaGlassData = GetGlassData(bay, side);
        // Returns without changes when this face has no stored settings.
        if (pergolaGlassData == null)
        {
            return;
        }

        float heightPergola;
        heightPergola = _paf.Height;
        var heightTrack = heightPergola;
        // depthTrack, depthSwingDoors and _offsetForChild set how far panels sit in from the bay
        // edge. Each panel is one depthSwingDoors (0.023) further in than the next, plus half of
        // depthTrack and _offsetForChild.
        var depthTrack = 0.015f;
        var depthSwingDoors = 0.023f;
        // _offsetForTrack is the extra gap between the tracks and the bay edge.
        var _offsetForTrack = 0.001f;
        var _offsetForChild = 0.01f;
        if (side == "_N")
        {
            // Usable length along the face is the bay width minus one foot at each end, plus half
            // a foot for each end that has a bay beside it along X. Example: width 3, feetSize
            // 0.1, a bay only at PosW - 1 gives 3 - 0.2 + 0.05 = 2.85, with l = 0.05 and r = 0.
            var width = bay.Width - _paf.feetSize * 2f;
            float l = 0f;
            float r = 0f;
            // l and r keep that half-foot extension for each end, so track centres and panel
            // positions can shift toward the neighbouring bay.
            if (_paf.GetBay(bay.PosW - 1, bay.PosD, true) != null)
            {
                l = _paf.feetSize / 2f;
                width += _paf.feetSize / 2f;
            }
            if (_paf.GetBay(bay.PosW + 1, bay.PosD, true) != null)
            {
                r = _paf.feetSize / 2f;
                width += _paf.feetSize / 2f;
            }

            // Any count other than 4 or 5 falls back to the 3-door lower track and its depth.
            var stMeshTrackDown = MeshTrack3SwingDoorsDown;
            var depthTrackDown = Depth3SwingDoors;
            if (pergolaGlassData.NbSwingDoors == 4)
            {
                stMeshTrackDown = MeshTrack4SwingDoorsDown;
                depthTrackDown = Depth4SwingDoors;
            }
            else if (pergolaGlassData.NbSwingDoors == 5)
            {
                stMeshTrackDown = MeshTrack5SwingDoorsDown;
                depthTrackDown = Depth5SwingDoors;
            }
            var nameChaintDown = bay.Name + side + "_lowerTrack";
            // A track already built for this bay and side is reused. A new one gets TagSelection
            // and ObjData.FixShaders, which happens only once per object.
            var tfTrackDown = RootGlass.Find(nameChaintDown);
            if (tfTrackDown == null)
            {
                tfTrackDown = Instantiate(stMeshTrackDown).transform;
                tfTrackDown.gameObject.AddComponent<TagSelection>();
                tfTrackDown.parent = RootGlass;
                tfTrackDown.name = nameChaintDown;
                ObjData.FixShaders(tfTrackDown.gameObject);
            }

            // North tracks sit at the far Z edge (bay.Depth), inset by half the lower-track depth
            // plus _offsetForTrack. They are centred along X, shifted by (r - l) / 2; with l =
            // 0.05 and r = 0 the centre moves 0.025 toward lower X.
            tfTrackDown.localPosition = bay.Pos3D + new Vector3(bay.Width / 2f + (r - l) / 2f, 0, bay.Depth - depthTrackDown / 2f - _offsetForTrack);
            tfTrackDown.localRotation = Quaternion.identity;
            // Rotation is reset, then turned 90 degrees about Y, so the axis the track is scaled
            // on follows the bay's X direction.
            tfTrackDown.Rotate(new Vector3(0, 90, 0));
            // The scale works out to (1, 1, 10 × width) because 0.1 × 10 = 1. A width of 2.85
            // gives a Z scale of 28.5.
            tfTrackDown.localScale = new Vector3(Depth4SwingDoors, Depth4SwingDoors, width) * 10f;

            // The upper track uses the same door-count fallback as the lower one.
            var stMeshTrackUp = MeshTrack3SwingDoorsUp;
            if (pergolaGlassData.NbSwingDoors == 4)
            {
                stMeshTrackUp = MeshTrack4SwingDoorsUp;
            }
            else if (pergolaGlassData.NbSwingDoors == 5)
            {
                stMeshTrackUp = MeshTrack5SwingDoorsUp;
            }
            var nameChaintUp = bay.Name + side + "_upperTrack";
            var tfTrackUp = RootGlass.Find(nameChaintUp);
            if (tfTrackUp == null)
            {
                tfTrackUp = Instantiate(stMeshTrackUp).transform;
                tfTrackUp.gameObject.AddComponent<TagSelection>();
                tfTrackUp.parent = RootGlass;
                tfTrackUp.name = nameChaintUp;
                ObjData.FixShaders(tfTrackUp.gameObject);
            }
            //设置框架材质
            tfTrackUp.GetComponentInChildren<MeshRenderer>().material = _paf.MatFrame;

            // The material line above reapplies _paf.MatFrame on every build, so existing tracks
            // pick up a changed frame material. The prefab needs a MeshRenderer in its children,
            // or that line throws. The upper track reuses the lower track's X and Z, including its
            // depth inset, and sits at the pergola height.
            tfTrackUp.localPosition = bay.Pos3D + new Vector3(bay.Width / 2f + (r - l) / 2f, heightTrack, bay.Depth - depthTrackDown / 2f - _offsetForTrack);
            tfTrackUp.localRotation = Quaternion.identity;
            tfTrackUp.Rotate(new Vector3(0, 90, 0));
            tfTrackUp.localScale = new Vector3(Depth4SwingDoors, Depth4SwingDoors, width) * 10f;

            // Central opening splits the face into two mirrored halves of NbSwingDoors panels
            // each, named with _left and _right. Otherwise one run of panels spans the whole
            // length.
            if (pergolaGlassData.CenterOpening)
            {
                // Each panel is width / (2 × count). endTargetX is how far the last panel's start
                // can move from the starting end, scaled down by Opening. Example, width 2.85 with
                // 3 doors: a panel is 0.475, and endTargetX = (1.425 - 0.475) × (1 - Opening),
                // which is 0.95 at Opening 0 and 0 at Opening 1.
                var widthSwingDoors = width / (pergolaGlassData.NbSwingDoors * 2);
                var currTargetX = _paf.feetSize;
                var endTargetX = (width / 2f - widthSwingDoors) * (1f - pergolaGlassData.Opening);
                // After each panel, currTargetX moves one panel width further and is clamped
                // between feetSize and endTargetX + feetSize. With feetSize 0.1 and the numbers
                // above: at Opening 0 the starts are 0.1, 0.575 and 1.05; at Opening 1 every start
                // clamps to 0.1, so all panels stack at the end. Panel i = 0 sits deepest and i =
                // count - 1 nearest the edge; for 3 doors that is 0.0635 and 0.0175 in from
                // bay.Depth.
                for (int i = 0; i < pergolaGlassData.NbSwingDoors; i++)
                {
                    //left
                    var nameSwingDoor = bay.Name + side + "_glass" + (i + 1) + "_left";
                    var tfGlassLeft = RootGlass.Find(nameSwingDoor);
                    if (tfGlassLeft == null)
                    {
                        tfGlassLeft = BuildSingleSwingDoor(nameSwingDoor, i, pergolaGlassData.NbSwingDoors);
                    }
                    // Left-half panel centre along X is currTargetX, minus l, plus half a panel,
                    // measured from the bay's corner. The height centre is half the pergola
                    // height.
                    tfGlassLeft.localPosition = bay.Pos3D + new Vector3(
                        currTargetX - l + widthSwingDoors / 2f,
                        heightPergola / 2f,
                        bay.Depth - ((pergolaGlassData.NbSwingDoors - 1 - i) * depthSwingDoors) - depthTrack / 2f - _offsetForChild);
                    tfGlassLeft.localRotation = Quaternion.identity;
                    tfGlassLeft.localEulerAngles = new Vector3(0f, 180f, 0f);
                    // X scale is the panel width and Y scale the pergola height; Z stays 1.
                    tfGlassLeft.localScale = new Vector3(widthSwingDoors, heightPergola, 1);
                    //right
                    nameSwingDoor = bay.Name + side + "_glass" + (i + 1) + "_right";
                    var tfGlassRight = RootGlass.Find(nameSwingDoor);
                    if (tfGlassRight == null)
                    {
                        tfGlassRight = BuildSingleSwingDoor(nameSwingDoor, i, pergolaGlassData.NbSwingDoors);
                    }
                    // The right-half panel mirrors the left one, measured back from bay.Width plus
                    // r, with a yaw of 0 instead of 180.
                    tfGlassRight.localPosition = bay.Pos3D + new Vector3(
                        bay.Width - currTargetX + r - widthSwingDoors / 2f,
                        heightPergola / 2f,
                        bay.Depth - ((pergolaGlassData.NbSwingDoors - 1 - i) * depthSwingDoors) - depthTrack / 2f - _offsetForChild);
                    tfGlassRight.localRotation = Quaternion.identity;
                    tfGlassRight.localEulerAngles = new Vector3(0f, 0f, 0f);
                    tfGlassRight.localScale = new Vector3(widthSwingDoors, heightPergola, 1);

                    //handle
                    if (i == 0 || i == pergolaGlassData.NbSwingDoors - 1)
                    {
                        //left
                        nameSwingDoor = bay.Name + side + "_handle" + (i + 1) + "_left";
                        // Only the first and last panel of each half get handles, all at height 1.
                        // On i = 0 the handle is 0.1 (Depth4SwingDoors) in from the panel start;
                        // on the last panel it is 0.1 short of the panel end.
                        var tfHandleLeft = RootGlass.Find(nameSwingDoor);
                        if (tfHandleLeft == null)
                        {
                            tfHandleLeft = BuildSingleHandle(nameSwingDoor);
                        }
                        // Same X reference as the left panel (currTargetX - l) and the same depth
                        // as that panel.
                        tfHandleLeft.localPosition = bay.Pos3D + new Vector3(
                            currTargetX - l + ((i == 0) ? Depth4SwingDoors : (widthSwingDoors - Depth4SwingDoors)),
                            1f,
                            bay.Depth - ((pergolaGlassData.NbSwingDoors - 1 - i) * depthSwingDoors) - depthTrack / 2f - _offsetForChild);
                        tfHandleLeft.localRotation = Quaternion.identity;
                        tfHandleLeft.localEulerAngles = new Vector3(0f, 180f, 0f);
                        tfHandleLeft.localScale = new Vector3(1f, 1f, 1f);
                        //right
                        nameSwingDoor = bay.Name + side + "_handle" + (i + 1) + "_right";
                        var tfHandleRight = RootGlass.Find(nameSwingDoor);
                        if (tfHandleRight == null)
                        {
                            tfHandleRight = BuildSingleHandle(nameSwingDoor);
                        }
                        // Mirrored from bay.Width + r, with the inset offsets negated so the
                        // handle stays inside the right-half panel.
                        tfHandleRight.localPosition = bay.Pos3D + new Vector3(
                            bay.Width - currTargetX + r + ((i == 0) ? -Depth4SwingDoors : (Depth4SwingDoors - widthSwingDoors)),
                            1f,
                            bay.Depth - ((pergolaGlassData.NbSwingDoors - 1 - i) * depthSwingDoors) - depthTrack / 2f - _offsetForChild);
                        tfHandleRight.localRotation = Quaternion.identity;
                        tfHandleRight.localEulerAngles = new Vector3(0f, 0f, 0f);
                        tfHandleRight.localScale = new Vector3(1f, 1f, 1f);
                    }
                    //更新x
                    currTargetX = Mathf.Clamp(currTargetX + widthSwingDoors, _paf.feetSize, endTargetX + _paf.feetSize);
                }
            }
            else
            {
                // Side opening: each panel is width / count. Example, width 2.85 with 3 doors: a
                // panel is 0.95, and endTargetX is 1.9 at Opening 0 and 0 at Opening 1.
                var widthSwingDoors = width / (pergolaGlassData.NbSwingDoors);
                var endTargetX = (width - widthSwingDoors) * (1f - pergolaGlassData.Opening);
                // Starts at feetSize - l, so a neighbour at PosW - 1 moves the first panel half a
                // foot closer to the bay corner.
                var currTargetX = _paf.feetSize - l;
                // currTargetX moves one panel width per step, clamped between feetSize - l and
                // endTargetX + feetSize - l. With start 0.05 and panel 0.95: Opening 0 gives
                // starts 0.05, 1.0 and 1.95; Opening 1 puts all three at 0.05.
                for (int i = 0; i < pergolaGlassData.NbSwingDoors; i++)
                {
                    //left
                    var nameSwingDoor = bay.Name + side + "_glass" + (i + 1);
                    // These names have no _left/_right suffix, so the side-opening and central
                    // layouts use separate objects and do not reuse each other's.
                    var tfGlassLeft = RootGlass.Find(nameSwingDoor);
                    if (tfGlassLeft == null)
                    {
                        tfGlassLeft = BuildSingleSwingDoor(nameSwingDoor, i, pergolaGlassData.NbSwingDoors);
                    }
                    // Unlike the central branch, currTargetX already includes -l here, so it is
                    // used directly.
                    tfGlassLeft.localPosition = bay.Pos3D + new Vector3(
                        currTargetX + widthSwingDoors / 2f,
                        heightPergola / 2f,
                        bay.Depth - ((pergolaGlassData.NbSwingDoors - 1 - i) * depthSwingDoors) - depthTrack / 2f - _offsetForChild);
                    tfGlassLeft.localRotation = Quaternion.identity;
                    tfGlassLeft.localEulerAngles = new Vector3(0f, 180f, 0f);
                    tfGlassLeft.localScale = new Vector3(widthSwingDoors, heightPergola, 1);

                    //handle
                    if (i == 0 || i == pergolaGlassData.NbSwingDoors - 1)
                    {
                        //left
                        nameSwingDoor = bay.Name + side + "_handle" + (i + 1);
                        // Handles only on the first and last panel, with the same 0.1 insets as in
                        // the central layout.
                        var tfHandleLeft = RootGlass.Find(nameSwingDoor);
                        if (tfHandleLeft == null)
                        {
                            tfHandleLeft = BuildSingleHandle(nameSwingDoor);
                        }
                        tfHandleLeft.localPosition = bay.Pos3D + new Vector3(
                            currTargetX + ((i == 0) ? Depth4SwingDoors : (widthSwingDoors - Depth4SwingDoors)),
                            1f,
                            bay.Depth - ((pergolaGlassData.NbSwingDoors - 1 - i) * depthSwingDoors) - depthTrack / 2f - _offsetForChild);
                        tfHandleLeft.localRotation = Quaternion.identity;
                        tfHandleLeft.localEulerAngles = new Vector3(0f, 180f, 0f);
                        tfHandleLeft.localScale = new Vector3(1f, 1f, 1f);
                    }
                    //更新x
                    currTargetX = Mathf.Clamp(currTargetX + widthSwingDoors, _paf.feetSize - l, endTargetX + _paf.feetSize - l);
                }
            }
        }
        else if (side == "_S")
        {
            // The south face mirrors the north one at the near Z edge. Z values are measured
            // outward from 0 instead of back from bay.Depth, and the yaws of the left and right
            // panels are swapped.
            var width = bay.Width - _paf.feetSize * 2f;
            float l = 0f;
            float r = 0f;
            if (_paf.GetBay(bay.PosW - 1, bay.PosD, true) != null)
            {
                l = _paf.feetSize / 2f;
                width += _paf.feetSize / 2f;
            }
            if (_paf.GetBay(bay.PosW + 1, bay.PosD, true) != null)
            {
                r = _paf.feetSize / 2f;
                width += _paf.feetSize / 2f;
            }

            var stMeshTrackDown = MeshTrack3SwingDoorsDown;
            var depthTrackDown = Depth3SwingDoors;
            if (pergolaGlassData.NbSwingDoors == 4)
            {
                stMeshTrackDown = MeshTrack4SwingDoorsDown;
                depthTrackDown = Depth4SwingDoors;
            }
            else if (pergolaGlassData.NbSwingDoors == 5)
            {
                stMeshTrackDown = MeshTrack5SwingDoorsDown;
                depthTrackDown = Depth5SwingDoors;
            }
            var nameChaintDown = bay.Name + side + "_lowerTrack";
            var tfTrackDown = RootGlass.Find(nameChaintDown);
            if (tfTrackDown == null)
            {
                tfTrackDown = Instantiate(stMeshTrackDown).transform;
                tfTrackDown.gameObject.AddComponent<TagSelection>();
                tfTrackDown.parent = RootGlass;
                tfTrackDown.name = nameChaintDown;
                ObjData.FixShaders(tfTrackDown.gameObject);
            }
            // South tracks sit at depthTrackDown / 2 + _offsetForTrack from the bay's Z origin,
            // with the same X centring and (r - l) / 2 shift as the north face.
            tfTrackDown.localPosition = bay.Pos3D + new Vector3(bay.Width / 2f + (r - l) / 2f, 0, depthTrackDown / 2f + _offsetForTrack);
            tfTrackDown.localRotation = Quaternion.identity;
            tfTrackDown.Rotate(new Vector3(0, 90, 0));
            tfTrackDown.localScale = new Vector3(Depth4SwingDoors, Depth4SwingDoors, width) * 10f;

            var stMeshTrackUp = MeshTrack3SwingDoorsUp;
            if (pergolaGlassData.NbSwingDoors == 4)
            {
                stMeshTrackUp = MeshTrack4SwingDoorsUp;
            }
            else if (pergolaGlassData.NbSwingDoors == 5)
            {
                stMeshTrackUp = MeshTrack5SwingDoorsUp;
            }
            var nameChaintUp = bay.Name + side + "_upperTrack";
            var tfTrackUp = RootGlass.Find(nameChaintUp);
            if (tfTrackUp == null)
            {
                tfTrackUp = Instantiate(stMeshTrackUp).transform;
                tfTrackUp.gameObject.AddComponent<TagSelection>();
                tfTrackUp.parent = RootGlass;
                tfTrackUp.name = nameChaintUp;
                ObjData.FixShaders(tfTrackUp.gameObject);
            }
            //设置框架材质
            tfTrackUp.GetComponentInChildren<MeshRenderer>().material = _paf.MatFrame;

            // The upper track is again at pergola height, aligned with the lower track.
            tfTrackUp.localPosition = bay.Pos3D + new Vector3(bay.Width / 2f + (r - l) / 2f, heightTrack, depthTrackDown / 2f + _offsetForTrack);
            tfTrackUp.localRotation = Quaternion.identity;
            tfTrackUp.Rotate(new Vector3(0, 90, 0));
            tfTrackUp.localScale = new Vector3(Depth4SwingDoors, Depth4SwingDoors, width) * 10f;

            if (pergolaGlassData.CenterOpening)
            {
                // Same panel size and endTargetX as the north central layout.
                var widthSwingDoors = width / (pergolaGlassData.NbSwingDoors * 2);
                var currTargetX = _paf.feetSize;
                var endTargetX = (width / 2f - widthSwingDoors) * (1f - pergolaGlassData.Opening);
                // Same clamp range and stepping as the north central loop. Here i = 0 is at the
                // largest Z, which is deepest from the z = 0 edge.
                for (int i = 0; i < pergolaGlassData.NbSwingDoors; i++)
                {
                    //left
                    var nameSwingDoor = bay.Name + side + "_glass" + (i + 1) + "_left";
                    var tfGlassLeft = RootGlass.Find(nameSwingDoor);
                    if (tfGlassLeft == null)
                    {
                        tfGlassLeft = BuildSingleSwingDoor(nameSwingDoor, i, pergolaGlassData.NbSwingDoors);
                    }
                    // Left-half panel along X matches the north face; Z is the stepped inset
                    // measured from 0.
                    tfGlassLeft.localPosition = bay.Pos3D + new Vector3(
                        currTargetX - l + widthSwingDoors / 2f,
                        heightPergola / 2f,
                        ((pergolaGlassData.NbSwingDoors - 1 - i) * depthSwingDoors) + depthTrack / 2f + _offsetForChild);
                    tfGlassLeft.localRotation = Quaternion.identity;
                    tfGlassLeft.localEulerAngles = new Vector3(0f, 0f, 0f);
                    tfGlassLeft.localScale = new Vector3(widthSwingDoors, heightPergola, 1);

                    //right
                    nameSwingDoor = bay.Name + side + "_glass" + (i + 1) + "_right";
                    var tfGlassRight = RootGlass.Find(nameSwingDoor);
                    if (tfGlassRight == null)
                    {
                        tfGlassRight = BuildSingleSwingDoor(nameSwingDoor, i, pergolaGlassData.NbSwingDoors);
                    }
                    // Right-half panel at bay.Width + r - currTargetX - half a panel, the same
                    // value the north branch computes with its terms in a different order.
                    tfGlassRight.localPosition = bay.Pos3D + new Vector3(
                        bay.Width + r - currTargetX - widthSwingDoors / 2f,
                        heightPergola / 2f,
                        ((pergolaGlassData.NbSwingDoors - 1 - i) * depthSwingDoors) + depthTrack / 2f + _offsetForChild);
                    tfGlassRight.localRotation = Quaternion.identity;
                    tfGlassRight.localEulerAngles = new Vector3(0f, 180f, 0f);
                    tfGlassRight.localScale = new Vector3(widthSwingDoors, heightPergola, 1);

                    //handle
                    if (i == 0 || i == pergolaGlassData.NbSwingDoors - 1)
                    {
                        //left
                        nameSwingDoor = bay.Name + side + "_handle" + (i + 1) + "_left";
                        var tfHandleLeft = RootGlass.Find(nameSwingDoor);
                        if (tfHandleLeft == null)
                        {
                            tfHandleLeft = BuildSingleHandle(nameSwingDoor);
                        }
                        // Handle X uses the same insets as the north face; Z follows the panel's
                        // stepped depth.
                        tfHandleLeft.localPosition = bay.Pos3D + new Vector3(
                            currTargetX - l + ((i == 0) ? Depth4SwingDoors : (widthSwingDoors - Depth4SwingDoors)),
                            1f,
                            ((pergolaGlassData.NbSwingDoors - 1 - i) * depthSwingDoors) + depthTrack / 2f - _offsetForChild);
                        tfHandleLeft.localRotation = Quaternion.identity;
                        tfHandleLeft.localEulerAngles = new Vector3(0f, 0f, 0f);
                        tfHandleLeft.localScale = new Vector3(1f, 1f, 1f);
                        //right
                        nameSwingDoor = bay.Name + side + "_handle" + (i + 1) + "_right";
                        var tfHandleRight = RootGlass.Find(nameSwingDoor);
                        if (tfHandleRight == null)
                        {
                            tfHandleRight = BuildSingleHandle(nameSwingDoor);
                        }
                        tfHandleRight.localPosition = bay.Pos3D + new Vector3(
                            bay.Width + r - currTargetX + ((i == 0) ? -Depth4SwingDoors : (Depth4SwingDoors - widthSwingDoors)),
                            1f,
                            ((pergolaGlassData.NbSwingDoors - 1 - i) * depthSwingDoors) + depthTrack / 2f - _offsetForChild);
                        tfHandleRight.localRotation = Quaternion.identity;
                        tfHandleRight.localEulerAngles = new Vector3(0f, 180f, 0f);
                        tfHandleRight.localScale = new Vector3(1f, 1f, 1f);
                    }
                    //更新x
                    currTargetX = Mathf.Clamp(currTargetX + widthSwingDoors, _paf.feetSize, endTargetX + _paf.feetSize);
                }
            }
            else
            {
                // Side opening on the south face, with the same sizing as the north one.
                var widthSwingDoors = width / (pergolaGlassData.NbSwingDoors);
                var endTargetX = (width - widthSwingDoors) * (1f - pergolaGlassData.Opening);
                var currTargetX = _paf.feetSize - l;
                // Same stepping and clamp range as the north side-opening loop, starting at
                // feetSize - l.
                for (int i = 0; i < pergolaGlassData.NbSwingDoors; i++)
                {
                    //left
                    var nameSwingDoor = bay.Name + side + "_glass" + (i + 1);
                    var tfGlassLeft = RootGlass.Find(nameSwingDoor);
                    if (tfGlassLeft == null)
                    {
                        tfGlassLeft = BuildSingleSwingDoor(nameSwingDoor, i, pergolaGlassData.NbSwingDoors);
                    }
                    // Panel depth is measured outward from z = 0, with a yaw of 0.
                    tfGlassLeft.localPosition = bay.Pos3D + new Vector3(
                        currTargetX + widthSwingDoors / 2f,
                        heightPergola / 2f,
                        ((pergolaGlassData.NbSwingDoors - 1 - i) * depthSwingDoors) + depthTrack / 2f + _offsetForChild);
                    tfGlassLeft.localRotation = Quaternion.identity;
                    tfGlassLeft.localEulerAngles = new Vector3(0f, 0f, 0f);
                    tfGlassLeft.localScale = new Vector3(widthSwingDoors, heightPergola, 1);

                    //handle
                    if (i == 0 || i == pergolaGlassData.NbSwingDoors - 1)
                    {
                        //left
                        nameSwingDoor = bay.Name + side + "_handle" + (i + 1);
                        var tfHandleLeft = RootGlass.Find(nameSwingDoor);
                        if (tfHandleLeft == null)
                        {
                            tfHandleLeft = BuildSingleHandle(nameSwingDoor);
                        }
                        tfHandleLeft.localPosition = bay.Pos3D + new Vector3(
                            currTargetX + ((i == 0) ? Depth4SwingDoors : (widthSwingDoors - Depth4SwingDoors)),
                            1f,
                            ((pergolaGlassData.NbSwingDoors - 1 - i) * depthSwingDoors) + depthTrack / 2f - _offsetForChild);
                        tfHandleLeft.localRotation = Quaternion.identity;
                        tfHandleLeft.localEulerAngles = new Vector3(0f, 0f, 0f);
                        tfHandleLeft.localScale = new Vector3(1f, 1f, 1f);
                    }
                    //更新x
                    currTargetX = Mathf.Clamp(currTargetX + widthSwingDoors, _paf.feetSize - l, endTargetX + _paf.feetSize - l);
                }
            }
        }
        else if (side == "_E")
        {
            // East and west faces run along Z. The usable length comes from bay.Depth, and
            // neighbours along the face are looked up at PosD - 1 and PosD + 1. Example: depth 4,
            // feetSize 0.1, bays on both sides: 4 - 0.2 + 0.1 = 3.9, with l = r = 0.05.
            var depth = bay.Depth - _paf.feetSize * 2f;
            float l = 0f;
            float r = 0f;
            if (_paf.GetBay(bay.PosW, bay.PosD - 1, true) != null)
            {
                l = _paf.feetSize / 2f;
                depth += _paf.feetSize / 2f;
            }
            if (_paf.GetBay(bay.PosW, bay.PosD + 1, true) != null)
            {
                r = _paf.feetSize / 2f;
                depth += _paf.feetSize / 2f;
            }

            // Same door-count fallback for the lower track as the other faces.
            var stMeshTrackDown = MeshTrack3SwingDoorsDown;
            var depthTrackDown = Depth3SwingDoors;
            if (pergolaGlassData.NbSwingDoors == 4)
            {
                stMeshTrackDown = MeshTrack4SwingDoorsDown;
                depthTrackDown = Depth4SwingDoors;
            }
            else if (pergolaGlassData.NbSwingDoors == 5)
            {
                stMeshTrackDown = MeshTrack5SwingDoorsDown;
                depthTrackDown = Depth5SwingDoors;
            }
            var nameChaintDown = bay.Name + side + "_lowerTrack";
            var tfTrackDown = RootGlass.Find(nameChaintDown);
            if (tfTrackDown == null)
            {
                tfTrackDown = Instantiate(stMeshTrackDown).transform;
                tfTrackDown.gameObject.AddComponent<TagSelection>();
                tfTrackDown.parent = RootGlass;
                tfTrackDown.name = nameChaintDown;
                ObjData.FixShaders(tfTrackDown.gameObject);
            }
            // East tracks sit at the high-X edge (bay.Width), inset by half the lower-track depth
            // plus _offsetForTrack, centred along Z with the (r - l) / 2 shift. They are turned
            // 180 degrees about Y and scaled by depth.
            tfTrackDown.localPosition = bay.Pos3D + new Vector3(bay.Width - depthTrackDown / 2f - _offsetForTrack, 0, bay.Depth / 2f + (r - l) / 2f);
            tfTrackDown.localRotation = Quaternion.identity;
            tfTrackDown.Rotate(new Vector3(0, 180, 0));
            tfTrackDown.localScale = new Vector3(Depth4SwingDoors, Depth4SwingDoors, depth) * 10f;

            var stMeshTrackUp = MeshTrack3SwingDoorsUp;
            if (pergolaGlassData.NbSwingDoors == 4)
            {
                stMeshTrackUp = MeshTrack4SwingDoorsUp;
            }
            else if (pergolaGlassData.NbSwingDoors == 5)
            {
                stMeshTrackUp = MeshTrack5SwingDoorsUp;
            }
            var nameChaintUp = bay.Name + side + "_upperTrack";
            var tfTrackUp = RootGlass.Find(nameChaintUp);
            if (tfTrackUp == null)
            {
                tfTrackUp = Instantiate(stMeshTrackUp).transform;
                tfTrackUp.gameObject.AddComponent<TagSelection>();
                tfTrackUp.parent = RootGlass;
                tfTrackUp.name = nameChaintUp;
                ObjData.FixShaders(tfTrackUp.gameObject);
            }
            //设置框架材质
            tfTrackUp.GetComponentInChildren<MeshRenderer>().material = _paf.MatFrame;

            // The upper track matches the lower one at the pergola height.
            tfTrackUp.localPosition = bay.Pos3D + new Vector3(bay.Width - depthTrackDown / 2f - _offsetForTrack, heightTrack, bay.Depth / 2f + (r - l) / 2f);
            tfTrackUp.localRotation = Quaternion.identity;
            tfTrackUp.Rotate(new Vector3(0, 180, 0));
            tfTrackUp.localScale = new Vector3(Depth4SwingDoors, Depth4SwingDoors, depth) * 10f;

            if (pergolaGlassData.CenterOpening)
            {
                // Same layout maths as the north face, with depth in place of width. The start
                // offset now drives Z and the stepped inset drives X.
                var widthSwingDoors = depth / (pergolaGlassData.NbSwingDoors * 2);
                var currTargetX = _paf.feetSize;
                var endTargetX = (depth / 2f - widthSwingDoors) * (1f - pergolaGlassData.Opening);
                // currTargetX steps and clamps exactly as in the north central loop, but the
                // values are used as Z coordinates.
                for (int i = 0; i < pergolaGlassData.NbSwingDoors; i++)
                {
                    //left
                    var nameSwingDoor = bay.Name + side + "_glass" + (i + 1) + "_left";
                    var tfGlassLeft = RootGlass.Find(nameSwingDoor);
                    if (tfGlassLeft == null)
                    {
                        tfGlassLeft = BuildSingleSwingDoor(nameSwingDoor, i, pergolaGlassData.NbSwingDoors);
                    }
                    // Panels are inset from bay.Width in X, with i = 0 deepest. Left-half panels
                    // use yaw 90 and right-half panels yaw 270.
                    tfGlassLeft.localPosition = bay.Pos3D + new Vector3(
                        bay.Width - ((pergolaGlassData.NbSwingDoors - 1 - i) * depthSwingDoors) - depthTrack / 2f - _offsetForChild,
                        heightPergola / 2f,
                        currTargetX - l + widthSwingDoors / 2f
                        );
                    tfGlassLeft.localRotation = Quaternion.identity;
                    tfGlassLeft.localEulerAngles = new Vector3(0f, 90f, 0f);
                    tfGlassLeft.localScale = new Vector3(widthSwingDoors, heightPergola, 1);
                    //right
                    nameSwingDoor = bay.Name + side + "_glass" + (i + 1) + "_right";
                    var tfGlassRight = RootGlass.Find(nameSwingDoor);
                    if (tfGlassRight == null)
                    {
                        tfGlassRight = BuildSingleSwingDoor(nameSwingDoor, i, pergolaGlassData.NbSwingDoors);
                    }
                    // The right half is mirrored in Z from bay.Depth + r.
                    tfGlassRight.localPosition = bay.Pos3D + new Vector3(
                        bay.Width - ((pergolaGlassData.NbSwingDoors - 1 - i) * depthSwingDoors) - depthTrack / 2f - _offsetForChild,
                        heightPergola / 2f,
                        bay.Depth - currTargetX + r - widthSwingDoors / 2f
                        );
                    tfGlassRight.localRotation = Quaternion.identity;
                    tfGlassRight.localEulerAngles = new Vector3(0f, 270f, 0f);
                    tfGlassRight.localScale = new Vector3(widthSwingDoors, heightPergola, 1);

                    //handle
                    if (i == 0 || i == pergolaGlassData.NbSwingDoors - 1)
                    {
                        //left
                        nameSwingDoor = bay.Name + side + "_handle" + (i + 1) + "_left";
                        var tfHandleLeft = RootGlass.Find(nameSwingDoor);
                        if (tfHandleLeft == null)
                        {
                            tfHandleLeft = BuildSingleHandle(nameSwingDoor);
                        }
                        // Handle Z uses the same 0.1 insets as the other faces; X follows the
                        // panel depth.
                        tfHandleLeft.localPosition = bay.Pos3D + new Vector3(
                        bay.Width - ((pergolaGlassData.NbSwingDoors - 1 - i) * depthSwingDoors) - depthTrack / 2f - _offsetForChild,
                            1f,
                            currTargetX - l + ((i == 0) ? Depth4SwingDoors : (widthSwingDoors - Depth4SwingDoors))
                            );
                        tfHandleLeft.localRotation = Quaternion.identity;
                        tfHandleLeft.localEulerAngles = new Vector3(0f, 90f, 0f);
                        tfHandleLeft.localScale = new Vector3(1f, 1f, 1f);
                        //right
                        nameSwingDoor = bay.Name + side + "_handle" + (i + 1) + "_right";
                        var tfHandleRight = RootGlass.Find(nameSwingDoor);
                        if (tfHandleRight == null)
                        {
                            tfHandleRight = BuildSingleHandle(nameSwingDoor);
                        }
                        tfHandleRight.localPosition = bay.Pos3D + new Vector3(
                            bay.Width - ((pergolaGlassData.NbSwingDoors - 1 - i) * depthSwingDoors) - depthTrack / 2f - _offsetForChild,
                            1f,
                            bay.Depth - currTargetX + r + ((i == 0) ? -Depth4SwingDoors : (Depth4SwingDoors - widthSwingDoors))
                            );
                        tfHandleRight.localRotation = Quaternion.identity;
                        tfHandleRight.localEulerAngles = new Vector3(0f, 270f, 0f);
                        tfHandleRight.localScale = new Vector3(1f, 1f, 1f);
                    }
                    //更新x

                    currTargetX = Mathf.Clamp(currTargetX + widthSwingDoors, _paf.feetSize, endTargetX + _paf.feetSize);


                }
            }
            else
            {
                // Side opening along the east face: each panel is depth / count.
                var widthSwingDoors = depth / (pergolaGlassData.NbSwingDoors);
                var currTargetX = _paf.feetSize - l;
                var endTargetX = (depth - widthSwingDoors) * (1f - pergolaGlassData.Opening);
                // Clamped between feetSize - l and endTargetX + feetSize - l, the same as the
                // north side-opening loop but along Z.
                for (int i = 0; i < pergolaGlassData.NbSwingDoors; i++)
                {
                    //left
                    var nameSwingDoor = bay.Name + side + "_glass" + (i + 1);
                    var tfGlassLeft = RootGlass.Find(nameSwingDoor);
                    if (tfGlassLeft == null)
                    {
                        tfGlassLeft = BuildSingleSwingDoor(nameSwingDoor, i, pergolaGlassData.NbSwingDoors);
                    }
                    // A single run of panels at yaw 90, inset from bay.Width.
                    tfGlassLeft.localPosition = bay.Pos3D + new Vector3(
                        bay.Width - ((pergolaGlassData.NbSwingDoors - 1 - i) * depthSwingDoors) - depthTrack / 2f - _offsetForChild,
                        heightPergola / 2f,
                        currTargetX + widthSwingDoors / 2f
                        );
                    tfGlassLeft.localRotation = Quaternion.identity;
                    tfGlassLeft.localEulerAngles = new Vector3(0f, 90f, 0f);
                    tfGlassLeft.localScale = new Vector3(widthSwingDoors, heightPergola, 1);

                    //handle
                    if (i == 0 || i == pergolaGlassData.NbSwingDoors - 1)
                    {
                        //left
                        nameSwingDoor = bay.Name + side + "_handle" + (i + 1);
                        var tfHandleLeft = RootGlass.Find(nameSwingDoor);
                        if (tfHandleLeft == null)
                        {
                            tfHandleLeft = BuildSingleHandle(nameSwingDoor);
                        }
                        tfHandleLeft.localPosition = bay.Pos3D + new Vector3(
                        bay.Width - ((pergolaGlassData.NbSwingDoors - 1 - i) * depthSwingDoors) - depthTrack / 2f - _offsetForChild,
                            1f,
                            currTargetX + ((i == 0) ? Depth4SwingDoors : (widthSwingDoors - Depth4SwingDoors))
                            );
                        tfHandleLeft.localRotation = Quaternion.identity;
                        tfHandleLeft.localEulerAngles = new Vector3(0f, 90f, 0f);
                        tfHandleLeft.localScale = new Vector3(1f, 1f, 1f);
                    }
                    //更新x

                    currTargetX = Mathf.Clamp(currTargetX + widthSwingDoors, _paf.feetSize - l, endTargetX + _paf.feetSize - l);

                }

            }
        }
        else if (side == "_W")
        {
            // The west face is the east layout at the low-X edge, with X measured outward from 0.
            var depth = bay.Depth - _paf.feetSize * 2f;
            float l = 0f;
            float r = 0f;
            if (_paf.GetBay(bay.PosW, bay.PosD - 1, true) != null)
            {
                l = _paf.feetSize / 2f;
                depth += _paf.feetSize / 2f;
            }
            if (_paf.GetBay(bay.PosW, bay.PosD + 1, true) != null)
            {
                r = _paf.feetSize / 2f;
                depth += _paf.feetSize / 2f;
            }

            var stMeshTrackDown = MeshTrack3SwingDoorsDown;
            var depthTrackDown = Depth3SwingDoors;
            if (pergolaGlassData.NbSwingDoors == 4)
            {
                stMeshTrackDown = MeshTrack4SwingDoorsDown;
                depthTrackDown = Depth4SwingDoors;
            }
            else if (pergolaGlassData.NbSwingDoors == 5)
            {
                stMeshTrackDown = MeshTrack5SwingDoorsDown;
                depthTrackDown = Depth5SwingDoors;
            }
            var nameChaintDown = bay.Name + side + "_lowerTrack";
            var tfTrackDown = RootGlass.Find(nameChaintDown);
            if (tfTrackDown == null)
            {
                tfTrackDown = Instantiate(stMeshTrackDown).transform;
                tfTrackDown.gameObject.AddComponent<TagSelection>();
                tfTrackDown.parent = RootGlass;
                tfTrackDown.name = nameChaintDown;
                ObjData.FixShaders(tfTrackDown.gameObject);
            }
            // Rotate with a zero vector leaves the identity rotation set on the line before, so
            // west tracks keep the prefab's own orientation.
            tfTrackDown.localPosition = bay.Pos3D + new Vector3(depthTrackDown / 2f + _offsetForTrack, 0, bay.Depth / 2f + (r - l) / 2f);
            tfTrackDown.localRotation = Quaternion.identity;
            tfTrackDown.Rotate(new Vector3(0, 0, 0));
            tfTrackDown.localScale = new Vector3(Depth4SwingDoors, Depth4SwingDoors, depth) * 10f;

            var stMeshTrackUp = MeshTrack3SwingDoorsUp;
            if (pergolaGlassData.NbSwingDoors == 4)
            {
                stMeshTrackUp = MeshTrack4SwingDoorsUp;
            }
            else if (pergolaGlassData.NbSwingDoors == 5)
            {
                stMeshTrackUp = MeshTrack5SwingDoorsUp;
            }
            var nameChaintUp = bay.Name + side + "_upperTrack";
            var tfTrackUp = RootGlass.Find(nameChaintUp);
            if (tfTrackUp == null)
            {
                tfTrackUp = Instantiate(stMeshTrackUp).transform;
                tfTrackUp.gameObject.AddComponent<TagSelection>();
                tfTrackUp.parent = RootGlass;
                tfTrackUp.name = nameChaintUp;
                ObjData.FixShaders(tfTrackUp.gameObject);
            }
            //设置框架材质
            tfTrackUp.GetComponentInChildren<MeshRenderer>().material = _paf.MatFrame;

            // Upper west track at the pergola height, aligned with the lower one.
            tfTrackUp.localPosition = bay.Pos3D + new Vector3(depthTrackDown / 2f + _offsetForTrack, heightTrack, bay.Depth / 2f + (r - l) / 2f);
            tfTrackUp.localRotation = Quaternion.identity;
            tfTrackUp.Rotate(new Vector3(0, 0, 0));
            tfTrackUp.localScale = new Vector3(Depth4SwingDoors, Depth4SwingDoors, depth) * 10f;

            if (pergolaGlassData.CenterOpening)
            {
                // Same central sizing as the east face.
                var widthSwingDoors = depth / (pergolaGlassData.NbSwingDoors * 2);
                var currTargetX = _paf.feetSize;
                var endTargetX = (depth / 2f - widthSwingDoors) * (1f - pergolaGlassData.Opening);
                // Same stepping and clamp range as the east central loop.
                for (int i = 0; i < pergolaGlassData.NbSwingDoors; i++)
                {
                    //left
                    var nameSwingDoor = bay.Name + side + "_glass" + (i + 1) + "_left";
                    var tfGlassLeft = RootGlass.Find(nameSwingDoor);
                    if (tfGlassLeft == null)
                    {
                        tfGlassLeft = BuildSingleSwingDoor(nameSwingDoor, i, pergolaGlassData.NbSwingDoors);
                    }
                    // X is the stepped inset from 0, with i = 0 deepest. Yaws are 90 for the left
                    // half and 270 for the right half, the same as on the east face.
                    tfGlassLeft.localPosition = bay.Pos3D + new Vector3(
                        ((pergolaGlassData.NbSwingDoors - 1 - i) * depthSwingDoors) + depthTrack / 2f + _offsetForChild,
                        heightPergola / 2f,
                        currTargetX - l + widthSwingDoors / 2f
                        );
                    tfGlassLeft.localRotation = Quaternion.identity;
                    tfGlassLeft.localEulerAngles = new Vector3(0f, 90f, 0f);
                    tfGlassLeft.localScale = new Vector3(widthSwingDoors, heightPergola, 1);
                    //right
                    nameSwingDoor = bay.Name + side + "_glass" + (i + 1) + "_right";
                    var tfGlassRight = RootGlass.Find(nameSwingDoor);
                    if (tfGlassRight == null)
                    {
                        tfGlassRight = BuildSingleSwingDoor(nameSwingDoor, i, pergolaGlassData.NbSwingDoors);
                    }
                    tfGlassRight.localPosition = bay.Pos3D + new Vector3(
                        ((pergolaGlassData.NbSwingDoors - 1 - i) * depthSwingDoors) + depthTrack / 2f + _offsetForChild,
                        heightPergola / 2f,
                        bay.Depth - currTargetX + r - widthSwingDoors / 2f
                        );
                    tfGlassRight.localRotation = Quaternion.identity;
                    tfGlassRight.localEulerAngles = new Vector3(0f, 270f, 0f);
                    tfGlassRight.localScale = new Vector3(widthSwingDoors, heightPergola, 1);

                    //handle
                    if (i == 0 || i == pergolaGlassData.NbSwingDoors - 1)
                    {
                        //left
                        nameSwingDoor = bay.Name + side + "_handle" + (i + 1) + "_left";
                        var tfHandleLeft = RootGlass.Find(nameSwingDoor);
                        if (tfHandleLeft == null)
                        {
                            tfHandleLeft = BuildSingleHandle(nameSwingDoor);
                        }
                        // Handles follow the same insets along Z as on the east face.
                        tfHandleLeft.localPosition = bay.Pos3D + new Vector3(
                            ((pergolaGlassData.NbSwingDoors - 1 - i) * depthSwingDoors) + depthTrack / 2f - _offsetForChild,
                            1f,
                            currTargetX - l + ((i == 0) ? Depth4SwingDoors : (widthSwingDoors - Depth4SwingDoors))
                            );
                        tfHandleLeft.localRotation = Quaternion.identity;
                        tfHandleLeft.localEulerAngles = new Vector3(0f, 90f, 0f);
                        tfHandleLeft.localScale = new Vector3(1f, 1f, 1f);
                        //right
                        nameSwingDoor = bay.Name + side + "_handle" + (i + 1) + "_right";
                        var tfHandleRight = RootGlass.Find(nameSwingDoor);
                        if (tfHandleRight == null)
                        {
                            tfHandleRight = BuildSingleHandle(nameSwingDoor);
                        }
                        tfHandleRight.localPosition = bay.Pos3D + new Vector3(
                            ((pergolaGlassData.NbSwingDoors - 1 - i) * depthSwingDoors) + depthTrack / 2f - _offsetForChild,
                            1f,
                            bay.Depth - currTargetX + r + ((i == 0) ? -Depth4SwingDoors : (Depth4SwingDoors - widthSwingDoors))
                            );
                        tfHandleRight.localRotation = Quaternion.identity;
                        tfHandleRight.localEulerAngles = new Vector3(0f, 270f, 0f);
                        tfHandleRight.localScale = new Vector3(1f, 1f, 1f);
                    }
                    //更新x

                    currTargetX = Mathf.Clamp(currTargetX + widthSwingDoors, _paf.feetSize, endTargetX + _paf.feetSize);


                }
            }
            else
            {
                // Side opening along the west face, sized by depth / count.
                var widthSwingDoors = depth / (pergolaGlassData.NbSwingDoors);
                var currTargetX = _paf.feetSize - l;
                var endTargetX = (depth - widthSwingDoors) * (1f - pergolaGlassData.Opening);
                // Same stepping as the east side-opening loop.
                for (int i = 0; i < pergolaGlassData.NbSwingDoors; i++)
                {
                    //left
                    var nameSwingDoor = bay.Name + side + "_glass" + (i + 1);
                    var tfGlassLeft = RootGlass.Find(nameSwingDoor);
                    if (tfGlassLeft == null)
                    {
                        tfGlassLeft = BuildSingleSwingDoor(nameSwingDoor, i, pergolaGlassData.NbSwingDoors);
                    }
                    // A single run of panels at yaw 90, inset outward from x = 0.
                    tfGlassLeft.localPosition = bay.Pos3D + new Vector3(
                        ((pergolaGlassData.NbSwingDoors - 1 - i) * depthSwingDoors) + depthTrack / 2f + _offsetForChild,
                        heightPergola / 2f,
                        currTargetX + widthSwingDoors / 2f
                        );
                    tfGlassLeft.localRotation = Quaternion.identity;
                    tfGlassLeft.localEulerAngles = new Vector3(0f, 90f, 0f);
                    tfGlassLeft.localScale = new Vector3(widthSwingDoors, heightPergola, 1);

                    //handle
                    if (i == 0 || i == pergolaGlassData.NbSwingDoors - 1)
                    {
                        //left
                        nameSwingDoor = bay.Name + side + "_handle" + (i + 1);
                        var tfHandleLeft = RootGlass.Find(nameSwingDoor);
                        if (tfHandleLeft == null)
                        {
                            tfHandleLeft = BuildSingleHandle(nameSwingDoor);
                        }
                        tfHandleLeft.localPosition = bay.Pos3D + new Vector3(
                            ((pergolaGlassData.NbSwingDoors - 1 - i) * depthSwingDoors) + depthTrack / 2f - _offsetForChild,
                            1f,
                            currTargetX + ((i == 0) ? Depth4SwingDoors : (widthSwingDoors - Depth4SwingDoors))
                            );
                        tfHandleLeft.localRotation = Quaternion.identity;
                        tfHandleLeft.localEulerAngles = new Vector3(0f, 90f, 0f);
                        tfHandleLeft.localScale = new Vector3(1f, 1f, 1f);
                    }
                    //更新x

                    currTargetX = Mathf.Clamp(currTargetX + widthSwingDoors, _paf.feetSize - l, endTargetX + _paf.feetSize - l);

                }

            }
        }
    }

    /// <summary>
    /// Clones MeshGlass under RootGlass with the given name, tags it and fixes its shaders. It then
    /// gives the "top" and "bottom" children the material of the first MeshRenderer under
    /// _paf.RootFrame. num and nb are not read. It always instantiates; callers call it only after
    /// RootGlass.Find missed.
    /// </summary>
    public Transform BuildSingleSwingDoor(string nameSwingDoor, int num, int nb)
    {
        Transform tfGlass = Instantiate(MeshGlass).transform;
        tfGlass.gameObject.AddComponent<TagSelection>();
        tfGlass.parent = RootGlass;
        tfGlass.name = nameSwingDoor;
        ObjData.FixShaders(tfGlass.gameObject);
        //设置框架材质
        var meshRendererFrame = _paf.RootFrame.GetComponentInChildren<MeshRenderer>();
        // A missing top or bottom child, or one without a renderer, is skipped without error.
        var tfPivotTop = tfGlass.Find("top");
        if (tfPivotTop != null)
        {
            var meshRendererTop = tfPivotTop.GetComponentInChildren<MeshRenderer>(); ;
            if (meshRendererTop != null)
            {
                meshRendererTop.material = meshRendererFrame.material;
            }
        }

        var tfPivotBottom = tfGlass.Find("bottom");
        if (tfPivotBottom != null)
        {
            var meshRendererBottom = tfPivotBottom.GetComponentInChildren<MeshRenderer>(); ;
            if (meshRendererBottom != null)
            {
                meshRendererBottom.material = meshRendererFrame.material;
            }
        }

        return tfGlass;
    }

    /// <summary>
    /// Returns an existing child with this name when there is one, otherwise clones MeshHandle
    /// under RootGlass. Calling it twice with the same name therefore does not create a duplicate.
    /// </summary>
    public Transform BuildSingleHandle(string nameHandle)
    {
        _paf.GetSelectedBay();

        Transform tfHandle = RootGlass.Find(nameHandle);
        if (tfHandle == null)
        {
            tfHandle = Instantiate(MeshHandle).transform;
            tfHandle.gameObject.AddComponent<TagSelection>();
            tfHandle.parent = RootGlass;
            tfHandle.name = nameHandle;
            ObjData.FixShaders(tfHandle.gameObject);
        }
        return tfHandle;
    }
    #endregion

    #region TOOLS
    /// <summary>
    /// Turns an object name into a side suffix through _paf.GetOptionSide, then looks up that
    /// face's settings.
    /// </summary>
    public PergolaGlassData GetGlassDataByName(FunctionConf_PergolaAutoFeet.Bay bay, string nameGlass)
    {
        var side = _paf.GetOptionSide(bay, nameGlass);
        return GetGlassData(bay, side);
    }

    /// <summary>
    /// Returns the stored object itself, or null when bay.Name + side has no entry. A null bay
    /// throws when bay.Name is read.
    /// </summary>
    public PergolaGlassData GetGlassData(FunctionConf_PergolaAutoFeet.Bay bay, string side)
    {
        var key = bay.Name + side;
        if (!_glassData.ContainsKey(key))
        {
            return null;
        }
        return _glassData[key];
    }

    /// <summary>
    /// Adds or replaces the entry for bay.Name + side.
    /// </summary>
    public void SetGlassData(FunctionConf_PergolaAutoFeet.Bay bay, string side, PergolaGlassData gd)
    {
        var key = bay.Name + side;
        _glassData[key] = gd;
    }

    /// <summary>
    /// Returns true only when the face is free. That means no bay adjoins it across that face, the
    /// feet on that side are absent or hidden, and the door settings fit or can be made to fit. A
    /// null bay returns false. A side other than the four suffixes skips every check and returns
    /// true.
    /// </summary>
    public bool TestGlassData(FunctionConf_PergolaAutoFeet.Bay bay, string side)
    {
        if (bay == null)
        {
            return false;
        }

        // res collects reasons to refuse, and the method returns its negation.
        var res = false;
        var val = GetGlassData(bay, side);

        var feet = _paf.GetFeetBySide(bay, side);
        //如果该选项不存在，或者栅栏显示，进行测试
        switch (side)
        {
            // The bay across the face is looked up at PosD + 1 for north, PosD - 1 for south, PosW
            // + 1 for east and PosW - 1 for west.
            case "_N":
                res |= _paf.GetBay(bay.PosW, bay.PosD + 1, true) != null;
                res |= (feet != null && !feet.Hidden);//栅栏显示
                // With stored settings, UpgradeOrDowngrade runs here and may change NbSwingDoors
                // or CenterOpening. Because |= on bool does not short-circuit, that change happens
                // even when a neighbour or visible feet have already decided the result. Without
                // settings, the face is refused only if no count and mode fits the bay width minus
                // two feet.
                res |= (val != null ? !(UpgradeOrDowngrade(bay, side, val)) : !(TestGlassDataAllLimits(bay.Width - _paf.feetSize * 2f)));
                break;

            case "_S":
                res |= _paf.GetBay(bay.PosW, bay.PosD - 1, true) != null;
                res |= (feet != null && !feet.Hidden);
                res |= (val != null ? !(UpgradeOrDowngrade(bay, side, val)) : !(TestGlassDataAllLimits(bay.Width - _paf.feetSize * 2f)));
                break;

            case "_E":
                res |= _paf.GetBay(bay.PosW + 1, bay.PosD, true) != null;
                res |= (feet != null && !feet.Hidden);
                // East and west test the bay depth minus two feet instead of the width.
                res |= (val != null ? !(UpgradeOrDowngrade(bay, side, val)) : !(TestGlassDataAllLimits(bay.Depth - _paf.feetSize * 2f)));
                break;

            case "_W":
                res |= _paf.GetBay(bay.PosW - 1, bay.PosD, true) != null;
                res |= (feet != null && !feet.Hidden);
                res |= (val != null ? !(UpgradeOrDowngrade(bay, side, val)) : !(TestGlassDataAllLimits(bay.Depth - _paf.feetSize * 2f)));
                break;
        }

        return !res;
    }

    /// <summary>
    /// 测试滑动门数据是否符合尺寸限制
    /// </summary>
    /// <param name="nbSwingDoors"></param>
    /// <param name="centerOpening"></param>
    /// <param name="width"></param>
    /// <returns></returns>
    public bool TestGlassDataLimits(int nbSwingDoors, bool centerOpening, float width)
    {
        // For counts other than 3, 4 and 5 no branch matches, so any width passes. Example: 2.5
        // with three central doors is below 2.937 and fails, while three side doors accept 2.5
        // (1.484 to 3.434).
        if (nbSwingDoors == 3)
        {
            if (width < (centerOpening ? WidthMin3SwingDoorsCentral : WidthMin3SwingDoorsSide) || width > (centerOpening ? WidthMax3SwingDoorsCentral : WidthMax3SwingDoorsSide))
            {
                return false;
            }
        }
        if (nbSwingDoors == 4)
        {
            if (width < (centerOpening ? WidthMin4SwingDoorsCentral : WidthMin4SwingDoorsSide) || width > (centerOpening ? WidthMax4SwingDoorsCentral : WidthMax4SwingDoorsSide))
            {
                return false;
            }
        }
        if (nbSwingDoors == 5)
        {
            if (width < (centerOpening ? WidthMin5SwingDoorsCentral : WidthMin5SwingDoorsSide) || width > (centerOpening ? WidthMax5SwingDoorsCentral : WidthMax5SwingDoorsSide))
            {
                return false;
            }
        }

        return true;
    }

    /// <summary>
    /// 测试是否符合当前限制
    /// </summary>
    /// <param name="width"></param>
    /// <returns></returns>
    public bool TestGlassDataAllLimits(float width)
    {
        // True if any of the six combinations fits. The side limits together cover 1.484 to 5.701
        // and the central ones reach 6.860, so any width from 1.484 to 6.860 passes.
        return
            TestGlassDataLimits(3, false, width) ||
            TestGlassDataLimits(4, false, width) ||
            TestGlassDataLimits(5, false, width) ||
            TestGlassDataLimits(3, true, width) ||
            TestGlassDataLimits(4, true, width) ||
            TestGlassDataLimits(5, true, width);
    }

    /// <summary>
    /// Tries to make gd fit the face by editing it in place. It returns false, leaving gd
    /// unchanged, when that side's feet are visible or nothing fits. The order of attempts is: the
    /// current setting; more doors in the same mode; central with 3 to 5 doors, only when starting
    /// from side mode; fewer doors in the same mode; side with 5 down to 3 doors, only when
    /// starting from central mode.
    /// </summary>
    public bool UpgradeOrDowngrade(Bay bay, string side, PergolaGlassData gd)
    {
        // Visible feet on this side rule out glass whatever its size.
        var feet = _paf.GetFeetBySide(bay, side);
        if (feet != null && !feet.Hidden)
        {
            return false;
        }

        //得到可用宽度
        float width = (side == "_N" || side == "_S") ? (bay.Width - _paf.feetSize * 2f) : (bay.Depth - _paf.feetSize * 2f);

        // This length is the bay width (north, south) or depth (other sides) minus two feet. It
        // leaves out the half-foot extension for neighbours that BuildSingleGlass adds.
        if (TestGlassDataLimits(gd.NbSwingDoors, gd.CenterOpening, width))
        {
            return true;
        }

        //测试是否可以升级
        for (int i = gd.NbSwingDoors + 1; i <= 5; i++)
        {
            // Example: a length of 5.0 with three side doors fails 3 (max 3.434) and 4 (max
            // 4.568), and is raised to 5 (2.454 to 5.701).
            if (TestGlassDataLimits(i, gd.CenterOpening, width))
            {
                gd.NbSwingDoors = i;
                return true;
            }
        }

        if (!gd.CenterOpening)
        {
            // Switching to central starts with the fewest doors. Example: 6.0 with five side doors
            // exceeds 5.701 and cannot go higher, so central 3 (2.937 to 6.860) is chosen.
            for (int i = 3; i <= 5; i++)
            {
                if (TestGlassDataLimits(i, true, width))
                {
                    gd.NbSwingDoors = i;
                    gd.CenterOpening = true;
                    return true;
                }
            }
        }

        // Example: 1.7 with four central doors fails central 4 and 5 and then this downward search
        // (central 3 needs 2.937). The next loop rejects side 5 (min 2.454) and side 4 (min 1.969)
        // and settles on side 3 (min 1.484).
        for (int i = gd.NbSwingDoors - 1; i >= 3; i--)
        {
            if (TestGlassDataLimits(i, gd.CenterOpening, width))
            {
                gd.NbSwingDoors = i;
                return true;
            }
        }

        if (gd.CenterOpening)
        {
            // Falling back to side opening tries the most doors first.
            for (int i = 5; i >= 3; i--)
            {
                if (TestGlassDataLimits(i, false, width))
                {
                    gd.NbSwingDoors = i;
                    gd.CenterOpening = false;
                    return true;
                }
            }
        }


        // Reached when no combination fits, for example a length under 1.484 or over 6.860.
        return false;
    }
    #endregion
    /// <summary>
    /// Settings for one face. Opening 0 spreads the panels along the track and Opening 1 stacks
    /// them at the starting end, as traced in BuildSingleGlass. A new instance is inactive,
    /// side-opening, with three doors.
    /// </summary>
    public class PergolaGlassData : FunctionConf_PergolaAutoFeet.IPergolaData
    {
        public bool Active;
        public float Opening;
        public bool CenterOpening;
        public int NbSwingDoors = 3;
    }

}
