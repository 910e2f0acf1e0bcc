/*
 * Runs the interactive editor for ground surfaces drawn as closed polygons of flags. Each frame
 * Update raycasts the cursor against layer 27 and works out which surface, flag or polygon edge
 * lies under it, and LateUpdate turns the result into actions. Left-button presses, drags and
 * releases create flags, move flags or surfaces, or change the selection, and right-button drags
 * rotate the selected surface; each finished edit is recorded as an undo/redo command through
 * PC.objUndoRedo. DoActionUI and DoValidateUI enter and leave the mode by switching layers,
 * transparency, the camera culling mask and the GMD_Surface menu component. Geometry changes call
 * StartRebuildSurfacesWithCSG, a static coroutine that regenerates every surface mesh and
 * subtracts overlapping surfaces and scene cutters from each one.
 */
#pragma warning disable 168 // variable declared but not used.
#pragma warning disable 219 // variable assigned but not used.
#pragma warning disable 414 // private field assigned but not used.

using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using RentaRa.Managers;
using RentaRa.UI.Main;
using RentaRa.UI.Montage;
using Zalnorel;
using Zalnorel.Behaviour3D;
using Zalnorel.Global;
using Zalnorel.Localization;
using Zalnorel.Logging;
using UnityEngine;

using Zalnorel.Tools;
using Location = Zalnorel.Location;

/// <summary>
/// Registered as PC.ObjSurfaceDesignerUI in Awake. Its enabled flag is the "designer open" state
/// that the CSG rebuild and SurfaceLevel.RemoveSurface read, and DoActionUI and DoValidateUI turn
/// it on and off.
/// </summary>
public class SurfaceDesignerUI : MonoBehaviour, FunctionUI_OS3D
{
    #region Inspector Value
    public GUISkin skin;
    public Action m_confirmedAction;

    [HideInInspector]
    public float sliderHeight;
    [HideInInspector]
    public Material daylightWaterMat;
    [HideInInspector]
    public Water _water;
    #endregion

    #region (Private / Public) Values

    /// <summary>
    /// Surface levels keyed by height, walked in ascending key order by the CSG rebuild. GetLevel
    /// only ever creates or returns the entry keyed 0.
    /// </summary>
    public SortedList<float, SurfaceLevel> StackLevels = new SortedList<float, SurfaceLevel>();
    /// <summary>
    /// Raycast hits under the cursor for the current frame. Update refills and sorts it, then walks
    /// it again to cycle the flag selection. It is an ArrayList so that it can be sorted with the
    /// non-generic DistanceSorter.
    /// </summary>
    ArrayList _stackRaycastHit = new ArrayList();
    /// <summary>
    /// Orders the raycast hits in the sequence that surface and flag picking walks them. Two
    /// surfaces on one level go by stack order, a flag goes before a surface, and anything else
    /// goes by distance.
    /// </summary>
    class DistanceSorter : IComparer
    {
        int IComparer.Compare(object a, object b)
        {
            // The hits are boxed structs in an ArrayList, so this reference test only succeeds
            // when the very same boxed entry is compared with itself.
            if (a == b) return 0;

            Function_SurfaceDesigner fsA = ((RaycastHit)a).collider.gameObject.GetComponent<Function_SurfaceDesigner>();
            Function_SurfaceDesigner fsB = ((RaycastHit)b).collider.gameObject.GetComponent<Function_SurfaceDesigner>();

            if (fsA != null && fsB != null)
            {
                // Two surfaces on the same level: the higher Order sorts first, so the top of the
                // stack is tried first whatever the distance. For example, hits with Orders 0 and
                // 2 come out as 2, then 0.
                if (fsA.Level.Equals(fsB.Level))
                {
                    // same level, sort with order
                    if (fsA.Order < fsB.Order) return 1;
                    if (fsA.Order > fsB.Order) return -1;
                    return 0;
                }
            }
            // A hit without Function_SurfaceDesigner (a flag collider) sorts ahead of a surface
            // hit, so flags stay pickable even when a surface is nearer.
            if (fsA == null && fsB != null) return -1;
            if (fsA != null && fsB == null) return 1;

            // distance order 
            RaycastHit rA = (RaycastHit)a;
            RaycastHit rB = (RaycastHit)b;

            // Otherwise nearer hits come first. When a is nearer but a's ObjBehav is
            // LockInDesignerMode, a is still placed after b, which pushes locked objects back in
            // the pick order.
            if (rA.distance > rB.distance) return 1;
            if (rA.distance < rB.distance)
            {
                if (rA.collider.gameObject.GetComponent<ObjBehav>().LockInDesignerMode) return 1;
                return -1;
            }
            return 0;
        }

        public static IComparer SortDistanceAscending()
        {
            return new DistanceSorter();
        }
    }

    /// <summary>
    /// Cursor position in the screen coordinates that ScreenPointToRay takes. GUI code flips y with
    /// Screen.height before drawing at it.
    /// </summary>
    Vector2 _pickedPos = Vector2.zero;
    /// <summary>
    /// An x of -1 marks "no magnifier anchor"; OnGUI tests for it before drawing, and releasing the
    /// left button resets it.
    /// </summary>
    Vector2 _magnifierPos = new Vector2(-1, -1);

    /// <summary>
    /// Screen-pixel reach for inserting a flag on an edge of the current surface. A cursor 7 px
    /// from the nearest edge projection gets the add-flag icon and a click adds a flag; at 12 px it
    /// does not.
    /// </summary>
    const float MAGNETISM_NEWFLAG = 10f;
    /// <summary>
    /// Screen-pixel radius for snapping a dragged flag onto another surface's flag or edge.
    /// Dragging more than twice this (20 px) from the press point also clears _forbiddenSnap.
    /// </summary>
    const float MAGNETISM_SNAP = 10f;

    public const float SURFACE_HEIGHT = 0.015f;
    public const float SIDEWALK_HEIGHT = 0.05f;
    public const float COLLISION_HEIGHT = 0.06f;
    #endregion

    Texture2D _bg1N;
    /// <summary>
    /// Menu component added in ShowDesignerMenus and destroyed in HideDesignerMenus. Update and
    /// LateUpdate call into it without a null test, so this behaviour must only be enabled between
    /// those two calls.
    /// </summary>
    GMD_Surface _gmdSurface;
    /// <summary>
    /// Loop cursor shared by the two flag-cycling walks in Update.
    /// </summary>
    int _stackIndex;
    /// <summary>
    /// Index of the first flag of the current surface's edge nearest the cursor, or -1 when none.
    /// New flags are created with this index.
    /// </summary>
    int _closedPoint;

    /// <summary>
    /// Screen-pixel distance from the hit point to the best edge projection. Update resets it to
    /// 10000 each frame so that any real edge wins the comparison.
    /// </summary>
    float _closedDist3D = 0;
    /// <summary>
    /// Screen distance from the clamped cursor to _closedProj. It stays 10000 when no edge was
    /// found, which is far above MAGNETISM_NEWFLAG, so no flag is offered.
    /// </summary>
    float _closedDist2D = 0;
    /// <summary>
    /// World point on the nearest edge. Vector3.zero doubles as "no edge found".
    /// </summary>
    Vector3 _closedProj = Vector3.zero;

    /// <summary>
    /// Set on a left or right press only when the cursor is off both GUI layers. It gates all drag
    /// handling until the left release clears it.
    /// </summary>
    bool _canMove;
    /// <summary>
    /// Start position of the dragged flag or surface, used on release to decide whether an undo
    /// command is needed. During a right-button rotation it holds the starting Euler angles
    /// instead.
    /// </summary>
    Vector3 _firstPos3D;
    Vector2 _firstPos2D;
    Vector2 _oldPos2D;
    /// <summary>
    /// Set when a dragged flag snaps onto another flag. It blocks further movement until the button
    /// is released, so the snap holds while the cursor keeps moving.
    /// </summary>
    bool _overrideMove;
    /// <summary>
    /// World position a flag-on-flag snap may not target. It starts as the grabbed flag's own
    /// position, so a flag grabbed at a shared point is not snapped straight back onto its start.
    /// </summary>
    Vector3 _forbiddenSnap;
    /// <summary>
    /// Surface position at the start of a rotation. RotateAround about the flags pivot moves the
    /// position as well as the angles, so the undo command needs both.
    /// </summary>
    Vector3 _firstPosRotate3D;

    /// <summary>
    /// Results of the latest Update pick. These fields hold the chosen surface under the cursor,
    /// whether the selected surface was among the hits, and the counts of surface and flag hits.
    /// The counts drive the help icons and the press handling in LateUpdate.
    /// </summary>
    GameObject _pickedSurface;
    bool _pickedCurrentSurface;
    int _nbPickedSurfaces;
    GameObject _pickedFlag;
    int _nbPickedFlags;

    Texture2D _texAddFlag;
    Rect _rectHelpAddFlag;
    bool _displayHelpAddFlag;
    bool _displayHelpMoveFlag;

    /// <summary>
    /// Seconds the left button has been held on a selected flag without the cursor moving. Past 0.5
    /// s the magnifier switches on, and any movement resets the count.
    /// </summary>
    float _magnifierTempo;
    /// <summary>
    /// A 65×65 copy of the screen around the dragged flag, refilled on each repaint and drawn at
    /// twice that size.
    /// </summary>
    Texture2D _magnifierTexture;
    Texture2D _magnifierCursor;

    /// <summary>
    /// Lets dragged flags snap onto the flags and edges of the level's other surfaces. Start
    /// switches it on.
    /// </summary>
    public bool Snap
    {
        get;
        set;
    }
    public bool Magnifier
    {
        get;
        set;
    }
    #region Public Values
    /// <summary>
    /// Level whose surfaces are being edited, chosen in DoActionUI. All snapping, visibility, lock
    /// and deletion loops go over its StackFunctions.
    /// </summary>
    public SurfaceLevel CurrentLevel;

    public Function_SurfaceDesigner FunctionToConfigure;
    public GameObject SurfaceToConfigure;
    /// <summary>
    /// The *Next fields hold what a click will select, worked out in Update or on press. LateUpdate
    /// applies them through SetSelectedSurface and SetSelectedFlag when the button is released.
    /// </summary>
    public GameObject SurfaceToConfigureNext;
    public GameObject FlagToConfigure;
    public GameObject FlagToConfigureNext;
    /// <summary>
    /// Set in OnGUI to whichever flag is under the cursor, or null.
    /// </summary>
    public GameObject FlagToAnimate;

    /// <summary>
    /// Flag index parsed from the selected flag's name, or -1 when no flag is selected. Dragging
    /// writes into PointsData at this index.
    /// </summary>
    public int FlagToConfigureIndex = -1;

    /// <summary>
    /// While true, selection changes leave the flag renderers alone and left-button drags move
    /// nothing.
    /// </summary>
    public bool IsDisplayingMaterials;

    [HideInInspector]
    public bool CanAddFlags = true;
    
    SurfaceDesignerPanel surfaceDesignerPanel;
    BgImgManager bgImgManager;
    #endregion
    /// <summary>
    /// Children of brand objects that ShowDesignerObjects switched off. HideDesignerObjects
    /// switches them back on and clears the list.
    /// </summary>
    ArrayList _backupHideT;

    void Awake()
    {
        // A second instance only logs an error and then replaces the first as the registered
        // designer.
        if (PC.ObjSurfaceDesignerUI != null)
        {
            Debug.LogError("PC.ObjSurfaceDesignerUI already initialized!");
        }
        PC.ObjSurfaceDesignerUI = this;
    }

    void Start()
    {
        // The magnifier texture is created once here at 65×65 without mipmaps, and OnGUI reads
        // screen pixels into it.
        _magnifierCursor = Resources.Load<Texture2D>("tracage/OS_LOUPE");
        _magnifierTexture = new Texture2D(65, 65, TextureFormat.ARGB32, false);

        _texAddFlag = PC.objGUIMenu.GetPictogram("Level3_addflag");
        _rectHelpAddFlag = new Rect();

        // Snapping starts on for each new instance.
        Snap = true;

        daylightWaterMat = Resources.Load("materials/DaylightWater", typeof(Material)) as Material;

        // Cached panel and background manager. Update uses them for the clamp and GUI tests, so it
        // cannot run before Start.
        surfaceDesignerPanel = MontageManager.Instance.CanvasMontage.SurfaceDesignerPanel;
        bgImgManager = MontageManager.Instance.bgImgManager;
    }

    void OnEnable()
    {
        // Every time the designer is enabled, the lighting is forced to day mode.
        PC.objLightConfiguration.UpdateNightMode(DayNightModeEnum.Day);
    }

    void FixedUpdate()
    {
        // Places the 50×50 add-flag icon around the cursor in GUI space, whose y runs downward.
        // With Screen.height 1080 and cursor (400, 300) the rect is (375, 760, 50, 50).
        _rectHelpAddFlag.Set(_pickedPos.x - 25, Screen.height - _pickedPos.y - 20, 50, 50);
        // The add-flag icon shows only with no button held, no flag under the cursor, at least one
        // surface hit, and an edge within MAGNETISM_NEWFLAG pixels.
        _displayHelpAddFlag = !PC.In.Click1Hold() && _nbPickedFlags == 0 && _nbPickedSurfaces > 0 && _closedDist2D < MAGNETISM_NEWFLAG;
        _displayHelpMoveFlag = !PC.In.Click1Hold() && _nbPickedFlags > 0;
    }

    void Update()
    {
        _pickedPos = PC.In.GetCursorPos();

        // Mouse clamp Values on bg image
        Rect rBgImage = bgImgManager.GetBgImageRect();
        // Keeps picking inside the background image. x is clamped to the image rect, and y to the
        // same range shifted up by 75 pixels.
        _pickedPos = new Vector2(
                        Mathf.Clamp(_pickedPos.x, rBgImage.x, rBgImage.x + rBgImage.width),
                        Mathf.Clamp(_pickedPos.y, rBgImage.y + 75f, rBgImage.y + rBgImage.height + 75f));

        // While the cursor is over either GUI layer, the previous frame's pick results are kept
        // unchanged.
        if (!_gmdSurface.IsCursorOnGUI() && !surfaceDesignerPanel.IsCursorOnUI())
        {
            _closedDist3D = 10000;
            _closedPoint = -1;
            _closedProj = Vector3.zero;

            // Only layer 27 is hit. ShowDesignerObjects moves every designer surface and flag onto
            // that layer.
            RaycastHit[] hits = Physics.RaycastAll(Camera.main.ScreenPointToRay(_pickedPos), float.PositiveInfinity, 1 << 27);

            _stackRaycastHit.Clear();
            foreach (RaycastHit hit in hits)
            {
                _stackRaycastHit.Add(hit);
            }
            // Sorting uses DistanceSorter, so the order is stack order, then flags, then distance,
            // rather than pure distance.
            if (_stackRaycastHit.Count > 1)
            {
                _stackRaycastHit.Sort(DistanceSorter.SortDistanceAscending());
            }

            _pickedFlag = null;
            _nbPickedFlags = 0;
            _pickedSurface = null;
            _nbPickedSurfaces = 0;

            _pickedCurrentSurface = false;
            // While Function_SurfaceDesigner reports a picked flag index, that flag is used
            // directly instead of the raycast. Its name is rebuilt with three digits, e.g. index 5
            // gives "groundFlag 005".
            if (FunctionToConfigure.PickedFlagIndex > -1)
            {
                _pickedFlag = SurfaceToConfigure.transform.Find("flags").Find("groundFlag " + FunctionToConfigure.PickedFlagIndex.ToString("000")).gameObject;
                _nbPickedFlags = 1;
            }
            else
            {
                // Tracks whether the previous surface hit was the selected surface. When it was,
                // the next surface hit replaces _pickedSurface, so repeated clicks walk down
                // through stacked surfaces below the selected one.
                bool isCurrentSurface = false;

                for (int hitIndex = 0; hitIndex < _stackRaycastHit.Count; hitIndex++)
                {
                    RaycastHit closestRaycastHit = (RaycastHit)_stackRaycastHit[hitIndex];
                    GameObject pickedGo = closestRaycastHit.collider.gameObject;

                    if (pickedGo.GetComponent<Function_SurfaceDesigner>() != null)
                    {
                        if (pickedGo.Equals(SurfaceToConfigure))
                        {
                            _pickedCurrentSurface = true;
                        }

                        if (_pickedSurface == null || isCurrentSurface) _pickedSurface = pickedGo;
                        isCurrentSurface = pickedGo == SurfaceToConfigure;
                        _nbPickedSurfaces++;
                    }
                    else
                    {
                        // Any hit without Function_SurfaceDesigner is taken to be a flag collider,
                        // and its parent is the flag object.
                        _pickedFlag = pickedGo.transform.parent.gameObject;
                        _nbPickedFlags++;
                    }
                    // Edge search runs only when the ray hit the selected surface and flags may be
                    // added. It finds the polygon edge whose projection of the hit point is
                    // closest on screen.
                    if (pickedGo == SurfaceToConfigure && CanAddFlags)
                    {
                        Transform tSurfaceFlags = pickedGo.transform.Find("flags");
                        if (tSurfaceFlags == null)
                            continue;

                        Vector3 vHit = closestRaycastHit.point;
                        Vector3 vHitScreen = Camera.main.WorldToScreenPoint(vHit);
                        vHitScreen.z = 0;
                        for (int i = 0; i < tSurfaceFlags.childCount; i++)
                        {
                            Vector3 vSegA = tSurfaceFlags.Find("groundFlag " + i.ToString("000")).position;
                            // Both edge ends are put at the surface object's height so the
                            // projection works in the plane of the surface.
                            vSegA.y = pickedGo.transform.position.y;

                            Vector3 vSegAScreen = Camera.main.WorldToScreenPoint(vSegA);
                            vSegAScreen.z = 0;

                            // The last flag connects back to flag 0, closing the polygon. With 4
                            // points, i = 3 pairs with 0.
                            Vector3 vSegB = tSurfaceFlags.Find("groundFlag " + (i == FunctionToConfigure.PointsData.Length - 1 ? 0 : i + 1).ToString("000")).position;
                            vSegB.y = pickedGo.transform.position.y;

                            Vector3 vSegBScreen = Camera.main.WorldToScreenPoint(vSegB);
                            vSegBScreen.z = 0;

                            Vector3 vSegACursor = vHit - vSegA;
                            Vector3 vSegAB = vSegB - vSegA;
                            // Projects the hit onto the line through A and B: t = dot(AH, AB) /
                            // |AB|². For A(0,0,0), B(2,0,0) and hit (1,0,1): |AB|² = 4, dot = 2, t
                            // = 0.5, so the projection is (1,0,0).
                            float return1 = (vSegAB.x * vSegAB.x) + (vSegAB.y * vSegAB.y) + (vSegAB.z * vSegAB.z);
                            float return2 = ((vSegACursor.x * vSegAB.x) + (vSegACursor.y * vSegAB.y) + (vSegACursor.z * vSegAB.z)) / return1;
                            Vector3 vHitSeg = vSegA + vSegAB * return2;
                            Vector3 vHitSegScreen = Camera.main.WorldToScreenPoint(vHitSeg);
                            vHitSegScreen.z = 0;
                            float fDistScreen = Vector3.Distance(vHitScreen, vHitSegScreen);

                            float xMin = Mathf.Min(vSegA.x, vSegB.x);
                            float xMax = Mathf.Max(vSegA.x, vSegB.x);
                            float yMin = Mathf.Min(vSegA.y, vSegB.y);
                            float yMax = Mathf.Max(vSegA.y, vSegB.y);
                            float zMin = Mathf.Min(vSegA.z, vSegB.z);
                            float zMax = Mathf.Max(vSegA.z, vSegB.z);


                            // The bounding-box test keeps only projections lying between A and B,
                            // which means 0 ≤ t ≤ 1. Of those, the one nearest on screen wins.
                            if (vHitSeg.x >= xMin && vHitSeg.x <= xMax &&
                                vHitSeg.y >= yMin && vHitSeg.y <= yMax &&
                                vHitSeg.z >= zMin && vHitSeg.z <= zMax &&
                                fDistScreen < _closedDist3D)
                            {
                                _closedDist3D = fDistScreen;
                                _closedPoint = i;
                                _closedProj = vHitSeg;
                            }
                        }
                    }
                }
            }
            _closedDist2D = 10000;
            // Vector3.zero means no edge was found, so _closedDist2D stays at 10000.
            if (!_closedProj.Equals(Vector3.zero))
            {
                Vector3 posFlagScreen = Camera.main.WorldToScreenPoint(_closedProj);
                _closedDist2D = Vector2.Distance(_pickedPos, new Vector2(posFlagScreen.x, posFlagScreen.y));
            }

            // With exactly one flag hit, that flag is the next selection.
            if (_nbPickedFlags == 1)
            {
                FlagToConfigureNext = _pickedFlag;
            }
            else if (_nbPickedFlags > 1)
            {
                // With several stacked flags, the flag hit that follows the selected flag in the
                // sorted hits becomes next. Repeated clicks at one spot therefore cycle through
                // overlapping flags.
                bool isCurr = false;
                for (_stackIndex = 0; _stackIndex < _stackRaycastHit.Count; _stackIndex++)
                {
                    RaycastHit closestRaycastHit = (RaycastHit)_stackRaycastHit[_stackIndex];
                    GameObject pickedGo = closestRaycastHit.collider.gameObject;

                    if (pickedGo.GetComponent<Function_SurfaceDesigner>() == null)
                    {
                        if (isCurr)
                        {
                            FlagToConfigureNext = pickedGo.transform.parent.gameObject;
                            isCurr = false;
                            break;
                        }

                        if (pickedGo.transform.parent.gameObject == FlagToConfigure)
                        {
                            isCurr = true;
                        }
                    }
                }

                // The selected flag was the last flag hit, so the cycle wraps to the first flag
                // hit.
                if (isCurr)
                {
                    for (_stackIndex = 0; _stackIndex < _stackRaycastHit.Count; _stackIndex++)
                    {
                        RaycastHit closestRaycastHit = (RaycastHit)_stackRaycastHit[_stackIndex];
                        GameObject pickedGo = closestRaycastHit.collider.gameObject;

                        if (pickedGo.GetComponent<Function_SurfaceDesigner>() == null)
                        {
                            FlagToConfigureNext = pickedGo.transform.parent.gameObject;
                            break;
                        }
                    }
                }
            }
        }
    }

    /// <summary>
    /// Runs after Update so that it sees this frame's pick results. The left-button branch handles
    /// creating, dragging and selecting; the right-button branch rotates. Each branch runs only
    /// while the other button is idle.
    /// </summary>
    void LateUpdate()
    {
        // With nothing selected (for example after StopDesigner) no input is handled.
        if (SurfaceToConfigure == null)
        {
            return;
        }

        float fZoom;
        float fTranslateY;
        float fRotateY;
        // The zoom value scales the surface's flags, and the rotate value turns the surface during
        // a right drag. The vertical drag value is read but not applied here.
        PC.In.Zoom_n_drag2V_n_rotate2D(out fZoom, out fTranslateY, out fRotateY);

        if (!(PC.In.Click2Down() || PC.In.Click2Hold() || PC.In.Click2Up()))
        {
            if (Input.GetMouseButtonDown(0))
            {
                _overrideMove = false;
                _firstPos2D = _pickedPos;
                _oldPos2D = _pickedPos;

                _magnifierTempo = 0f;

                // Drags may only start when the press happened off both GUI layers.
                _canMove = (!_gmdSurface.IsCursorOnGUI() && !surfaceDesignerPanel.IsCursorOnUI());
                if (_canMove && _nbPickedFlags == 0 && _nbPickedSurfaces > 0)
                {
                    // Pressing near an edge of the current surface inserts a flag at once. The
                    // command then selects it, which is why the next selection is copied back from
                    // the current one.
                    if (_closedDist2D < MAGNETISM_NEWFLAG)
                    {
                        //NEW FLAG
                        UR_CreateFlag createFlag = new UR_CreateFlag();
                        createFlag.SurfaceToConfigure = SurfaceToConfigure;
                        createFlag.IndexFlag = _closedPoint;
                        createFlag.CurrentJunctionType = JunctionType.Broken;
                        createFlag.CurrentRadius = 0f;
                        Vector3 f = _closedProj;
                        // The world projection is moved into the surface's local space and divided
                        // by 0.01 into point units. A local point (1.25, y, -0.4) becomes (125,
                        // -40).
                        f = (SurfaceToConfigure.transform.InverseTransformPoint(f));
                        createFlag.CurrentPosition = new Vector2(f.x, f.z) / 0.01f;

                        // AddCommand followed by Do is the pattern used for every edit here: the
                        // command is queued and executed immediately, so it can later be undone.
                        PC.objUndoRedo.AddCommand(createFlag);
                        PC.objUndoRedo.Do();

                        _gmdSurface.UpdateActionButtons();

                        FlagToConfigureNext = FlagToConfigure;
                        SurfaceToConfigureNext = SurfaceToConfigure;
                    }
                    else
                    {
                        // Pressing on a surface away from its edges deselects the flag and queues
                        // the picked surface, which is applied on release.
                        FlagToConfigureNext = null;
                        // PICKED ALREADY CREATED SURFACE
                        SurfaceToConfigureNext = _pickedSurface;
                    }
                }
                else if (_nbPickedFlags == 1)
                {
                    // The grabbed flag is selected on press so that the drag moves it straight
                    // away. Its start position is stored so that snapping cannot return it there.
                    _forbiddenSnap = _pickedFlag.transform.position;
                    SetSelectedFlag(_pickedFlag);
                    FlagToConfigureNext = null;
                    SurfaceToConfigureNext = SurfaceToConfigure;
                }

                // Records what will move: the selected flag if any, otherwise the whole surface.
                if (FlagToConfigure != null)
                {
                    _firstPos3D = FlagToConfigure.transform.position;
                    surfaceDesignerPanel.HideHelpTips();
                }
                else
                {
                    _firstPos3D = SurfaceToConfigure.transform.position;
                }
            }
            else if (_canMove)
            {
                // A drag is ignored while materials are shown or after a flag-on-flag snap until
                // release.
                if ((PC.In.Click1Hold()) && !IsDisplayingMaterials && !_overrideMove)
                {
                    // The magnifier follows the flag's screen point, taken at the surface height
                    // and stored with y flipped for GUI drawing.
                    if (Magnifier && FlagToConfigure != null)
                    {
                        Vector3 af = FlagToConfigure.transform.position;
                        af.y = SurfaceToConfigure.transform.position.y;
                        af = Camera.main.WorldToScreenPoint(af);
                        _magnifierPos.Set(af.x, Screen.height - af.y);
                    }

                    Vector2 vDiffPos2D = _pickedPos - _oldPos2D;
                    if (!vDiffPos2D.Equals(Vector2.zero))
                    {
                        if (FlagToConfigure != null)
                        {
                            Transform tSurface = SurfaceToConfigure.transform.Find("surface");
                            // The first 2 pixels from the press point are ignored, so a plain
                            // click does not nudge the flag.
                            if (tSurface != null && Vector2.Distance(_firstPos2D, _pickedPos) > 2)
                            {

                                // MOVE FLAG    
                                Vector3 vMove3D = _3Dutils.ScreenMoveTo3dMove(vDiffPos2D, FlagToConfigure.transform.position, 27);
                                // Flag-on-flag snapping is tried before edge snapping. A flag snap
                                // also locks the drag through _overrideMove, while an edge snap
                                // lets the drag go on.
                                if (Snap)
                                {
                                    Vector3 vSnapFlag;
                                    if (SnapFlagOnFlag(vMove3D, out vSnapFlag))
                                    {
                                        // A snap back onto the flag's own start point is refused
                                        // until the drag has gone beyond 20 px.
                                        if (Vector3.Distance(vSnapFlag, _forbiddenSnap) > 0.0001f)
                                        {
                                            vMove3D = vSnapFlag;
                                            _overrideMove = true;
                                        }
                                    }
                                    else if (SnapFlagOnEdge(vMove3D, out vSnapFlag))
                                    {
                                        vMove3D = vSnapFlag;
                                    }
                                }

                                // The move is rebuilt as an offset from the flag's current
                                // position, which gives the target point itself.
                                Vector3 vRealMoveAmount = vMove3D - FlagToConfigure.transform.position;
                                vMove3D = vRealMoveAmount.Equals(Vector3.zero) ? FlagToConfigure.transform.position : FlagToConfigure.transform.position + vRealMoveAmount;
                                // Beyond 20 px from the press point, _forbiddenSnap moves to
                                // (-500, 0, -500), so from then on only a snap target at that
                                // point would be refused.
                                if (Vector2.Distance(_firstPos2D, _pickedPos) > MAGNETISM_SNAP * 2)
                                {
                                    _forbiddenSnap = new Vector3(-500f, 0, -500f);
                                }
                                FlagToConfigure.transform.position = vMove3D;
                                // The new flag position is written back to PointsData in point
                                // units (local ÷ 0.01). The polygon data therefore matches the
                                // flag object before the CSG rebuild runs.
                                Vector3 LocalMove3d = tSurface.InverseTransformPoint(vMove3D);
                                FunctionToConfigure.PointsData[FlagToConfigureIndex].position.x = LocalMove3d.x / 0.01f;
                                FunctionToConfigure.PointsData[FlagToConfigureIndex].position.y = LocalMove3d.z / 0.01f;

                                StartRebuildSurfacesWithCSG();
                            }
                        }
                        else
                        {
                            // Surfaces locked in designer mode cannot be dragged.
                            if (!FunctionToConfigure.GetComponent<ObjBehav>().LockInDesignerMode)
                            {
                                // MOVE SURFACE
                                Vector3 move3D = _3Dutils.ScreenMoveTo3dMove(vDiffPos2D, SurfaceToConfigure.transform.position, 27);
                                // The surface is moved live and the mesh rebuilt. The undo command
                                // is created only on release, from _firstPos3D to the final
                                // position.
                                if (Vector2.Distance(_firstPos2D, _pickedPos) > 2)
                                {
                                    Vector3 vMove3D = move3D - SurfaceToConfigure.transform.position;
                                    if (!vMove3D.Equals(Vector3.zero))
                                    {
                                        SurfaceToConfigure.transform.position = SurfaceToConfigure.transform.position + vMove3D;
                                        StartRebuildSurfacesWithCSG();
                                    }
                                }
                            }
                        }
                        // Any cursor movement restarts the magnifier timer.
                        _magnifierTempo = 0f;
                    }
                    else if (FlagToConfigure != null)
                    {
                        // Holding still on a selected flag for over half a second opens the
                        // magnifier.
                        _magnifierTempo += Time.deltaTime;
                        if (_magnifierTempo > 0.5f && !Magnifier)
                        {
                            Debug.Log("Magnifier active");
                            Magnifier = true;
                        }
                    }
                    _oldPos2D = _pickedPos;
                }
                else
                {
                    // The left release ends the drag. It either records the finished move as a
                    // command or, after a click that moved at most 2 px, creates a flag or applies
                    // the queued selection.
                    if (PC.In.Click1Up())
                    {
                        _overrideMove = false;
                        _magnifierPos.Set(-1, -1);
                        Magnifier = false;
                        if (Vector2.Distance(_firstPos2D, _pickedPos) > 2)
                        {
                            if (FlagToConfigure != null)
                            {
                                if (!FlagToConfigure.transform.position.Equals(_firstPos3D))
                                {
                                    UR_MoveFlag undoRedoMoveFlag = new UR_MoveFlag();
                                    undoRedoMoveFlag.SurfaceToConfigure = SurfaceToConfigure;
                                    // The flag index comes from the name after the 11-character
                                    // "groundFlag " prefix, so "groundFlag 012" gives 12.
                                    int.TryParse(FlagToConfigure.name.Substring(11), out undoRedoMoveFlag.IndexFlag);
                                    undoRedoMoveFlag.OldPosition = _firstPos3D;
                                    undoRedoMoveFlag.NewPosition = FlagToConfigure.transform.position;

                                    PC.objUndoRedo.AddCommand(undoRedoMoveFlag);
                                    PC.objUndoRedo.Do();

                                    _gmdSurface.UpdateActionButtons();
                                }
                            }
                            else
                            {
                                // The surface has already been moved live. The command records old
                                // and new positions with unchanged rotation, so undo can move it
                                // back.
                                if (!SurfaceToConfigure.transform.position.Equals(_firstPos3D) && !FunctionToConfigure.GetComponent<ObjBehav>().LockInDesignerMode)
                                {
                                    // MOVE SURFACE
                                    UR_MoveSurface undoRedoMoveSurface = new UR_MoveSurface();
                                    undoRedoMoveSurface.SurfaceToConfigure = SurfaceToConfigure;
                                    undoRedoMoveSurface.OldPosition = _firstPos3D;
                                    undoRedoMoveSurface.NewPosition = SurfaceToConfigure.transform.position;
                                    undoRedoMoveSurface.OldRotation = SurfaceToConfigure.transform.eulerAngles;
                                    undoRedoMoveSurface.NewRotation = SurfaceToConfigure.transform.eulerAngles;

                                    PC.objUndoRedo.AddCommand(undoRedoMoveSurface);
                                    PC.objUndoRedo.Do();
                                    
                                    _gmdSurface.UpdateActionButtons();
                                }
                            }
                        }
                        else if (FlagToConfigureNext == null && _closedDist2D < MAGNETISM_NEWFLAG)
                        {
                            //NEW FLAG
                            UR_CreateFlag createFlag = new UR_CreateFlag();
                            createFlag.SurfaceToConfigure = SurfaceToConfigure;
                            createFlag.IndexFlag = _closedPoint;
                            createFlag.CurrentJunctionType = JunctionType.Broken;
                            createFlag.CurrentRadius = 0f;
                            Vector3 v = _closedProj;
                            v = (SurfaceToConfigure.transform.InverseTransformPoint(v));
                            createFlag.CurrentPosition = new Vector2(v.x, v.z) / 0.01f;

                            PC.objUndoRedo.AddCommand(createFlag);
                            PC.objUndoRedo.Do();

                            _gmdSurface.UpdateActionButtons();
                        }
                        else if (SurfaceToConfigureNext != null)
                        {
                            if (FlagToConfigure != null)
                            {
                                // With a flag selected, a click on the current surface moves the
                                // selection to the queued flag. A click that missed the current
                                // surface switches surfaces instead.
                                if (_pickedCurrentSurface)
                                {
                                    SetSelectedFlag(FlagToConfigureNext);
                                }
                                else
                                {
                                    SetSelectedSurface(SurfaceToConfigureNext);
                                }
                            }
                            else
                            {
                                // SetSelectedSurface clears the flag selection, so the queued flag
                                // must be applied after it.
                                SetSelectedSurface(SurfaceToConfigureNext);
                                SurfaceToConfigureNext = null;
                                SetSelectedFlag(FlagToConfigureNext);
                                FlagToConfigureNext = null;
                                _gmdSurface.UpdateActionButtons();
                            }
                        }
                        // Clearing _canMove ends the gesture. Returning skips the right-button
                        // code for this frame.
                        _canMove = false;
                        return;
                    }
                }
            }
            else if (!fZoom.Equals(0))
            {
                FunctionToConfigure.ScalePointsDataRelative(fZoom);
                return;
            }
        }// scroll

        if (!(PC.In.Click1Down() || PC.In.Click1Hold() || PC.In.Click1Up()))
        {
            if (PC.In.Click2Down())
            {
                // _firstPos3D holds the starting Euler angles and _firstPosRotate3D the starting
                // position. Click2Up reads them back in that sense.
                _firstPos3D = SurfaceToConfigure.transform.eulerAngles;
                _firstPosRotate3D = SurfaceToConfigure.transform.position;
                _canMove = (!_gmdSurface.IsCursorOnGUI() && !surfaceDesignerPanel.IsCursorOnUI());
            }
            else if (_canMove)
            {
                if (PC.In.Click2Hold())
                {
                    if (!FunctionToConfigure.GetComponent<ObjBehav>().LockInDesignerMode)
                    {
                        // Rotate
                        fRotateY /= 2;

                        if (Mathf.Abs(fRotateY) < 0.1f)
                            fRotateY = 0;

                        if (!fRotateY.Equals(0))
                        {
                            SurfaceToConfigure.transform.RotateAround(FunctionToConfigure.GetFlagsPivot(), Vector3.up, -fRotateY);
                        }
                    }
                }
                else if (PC.In.Click2Up())
                {
                    // A rotation is recorded only when the angles changed and the surface is not
                    // locked. The command carries both position and rotation, because rotating
                    // about the pivot moves the surface.
                    if (!SurfaceToConfigure.transform.eulerAngles.Equals(_firstPos3D) && !FunctionToConfigure.GetComponent<ObjBehav>().LockInDesignerMode)
                    {
                        //FINISH Rotate
                        UR_MoveSurface undoRedoMove = new UR_MoveSurface();
                        undoRedoMove.SurfaceToConfigure = SurfaceToConfigure;
                        undoRedoMove.OldPosition = _firstPosRotate3D;
                        undoRedoMove.NewPosition = SurfaceToConfigure.transform.position;
                        undoRedoMove.OldRotation = _firstPos3D;
                        undoRedoMove.NewRotation = SurfaceToConfigure.transform.eulerAngles;

                        PC.objUndoRedo.AddCommand(undoRedoMove);
                        PC.objUndoRedo.Do();

                        _gmdSurface.UpdateActionButtons();
                    }
                }
            }
        }
    }

    void OnGUI()
    {
        // The background texture is built lazily from the active colour preset on the first GUI
        // pass.
        if (_bg1N == null)
        {
            GUIMenu.MenuColors[] currentColorset = PC.objGUIMenu.GetPreset(GUIMenu.MenuColorsPresetEnum.Active);
            _bg1N = GUIMenu.GetBackground(currentColorset[0].Normal);
        }

        GUISkin oldSkin = GUI.skin;
        GUI.skin = skin;

        // The depth is lowered for this pass and restored at the end along with the skin.
        GUI.depth--;

        if (Magnifier && !_magnifierPos.x.Equals(-1))
        {
            // Screen pixels are copied only during Repaint, when the frame is available to read.
            if (Event.current.type == EventType.Repaint)
            {
                GameObject go = GameObject.Find("MainWithLibs/Background/backgroundImage");
                go.GetComponent<BgImgManager>().GetBgRawImage();
                Rect r = go.GetComponent<BgImgManager>().GetBgImageRect();

                // A 65×65 block centred on the flag is clamped to stay inside the background
                // image. ReadPixels counts y from the bottom, so the stored GUI y is flipped back.
                Rect rRep = new Rect(
                    Mathf.Clamp(_magnifierPos.x - _magnifierTexture.width / 2f, r.x, r.xMax - _magnifierTexture.width),
                    Mathf.Clamp(Screen.height - _magnifierPos.y - _magnifierTexture.height / 2f, r.y, r.yMax - _magnifierTexture.height),
                    _magnifierTexture.width,
                    _magnifierTexture.height);
                _magnifierTexture.ReadPixels(rRep, 0, 0);
                _magnifierTexture.Apply();
            }

            // The copy is drawn at double size, centred on the cursor icon's box. The box sits 16
            // px right of and below the anchor in the left and top halves of the screen, and on
            // the other side elsewhere.
            GUI.DrawTexture(new Rect(
                    _magnifierPos.x + (_magnifierCursor.width - _magnifierTexture.width * 2f) / 2f + (_magnifierPos.x < Screen.width / 2f ? 16 : -16 - _magnifierCursor.width),
                    _magnifierPos.y + (_magnifierCursor.height - _magnifierTexture.height * 2f) / 2f + (_magnifierPos.y < Screen.height / 2f ? 16 : -16 - _magnifierCursor.height),
                    _magnifierTexture.width * 2,
                    _magnifierTexture.height * 2), _magnifierTexture);
            GUI.DrawTexture(new Rect(
                    _magnifierPos.x + (_magnifierPos.x < Screen.width / 2f ? 16 : -16 - _magnifierCursor.width),
                    _magnifierPos.y + (_magnifierPos.y < Screen.height / 2f ? 16 : -16 - _magnifierCursor.height),
                    _magnifierCursor.width,
                    _magnifierCursor.height), _magnifierCursor);

        }
        // Flags are computed in FixedUpdate.
        if (_displayHelpAddFlag && CanAddFlags)
        {
            GUI.DrawTexture(_rectHelpAddFlag, _texAddFlag);
        }
        FlagToAnimate = _pickedFlag;

        GUI.depth++;
        GUI.skin = oldSkin;
    }

    #region DESIGNER
    /// <summary>
    /// Enters the designer for the given surface. The calls must run in this order: the level and
    /// selection first, then layers and transparency, then menus. ShowDesignerMenus creates
    /// _gmdSurface, which Update needs once enabled turns on.
    /// </summary>
    public bool DoActionUI(GameObject go, GUIItemV2 item = null)
    {
        // GetLevel maps every height to the single level keyed 0.
        CurrentLevel = GetLevel(go.GetComponent<ObjBehav>().RealHeight);
        StartDesigner(go);
        ShowDesignerObjects();
        ShowDesignerMenus(item);
        HideOneshotMenus();
        enabled = true;

        // Rebuilds once with the designer enabled. In that state the rebuild skips scene cutters,
        // so surfaces are cut only by each other while editing.
        StartRebuildSurfacesWithCSG();
        foreach (KeyValuePair<int, Function_SurfaceDesigner> pair in CurrentLevel.StackFunctions)
        {
            ObjBehav ob = pair.Value.GetComponent<ObjBehav>();
            // While editing, each surface's lock follows its designer-mode lock, so only surfaces
            // locked in the designer stay fixed.
            ob.Lock = ob.LockInDesignerMode;    
        }

        return true;
    }

    /// <summary>
    /// Leaves the designer and reverses DoActionUI. The menus are torn down before StopDesigner
    /// hands the selection back to object interaction.
    /// </summary>
    public bool DoValidateUI()
    {
        Debug.Log("DO VALIDATE, Surface designer ");
        foreach (KeyValuePair<int, Function_SurfaceDesigner> pair in CurrentLevel.StackFunctions)
        {
            ObjBehav ob = pair.Value.GetComponent<ObjBehav>();
            // On leaving the designer, every surface on the level is locked.
            ob.Lock = true;
        }
        ShowOneshotMenus();
        HideDesignerMenus();
        HideDesignerObjects();
        StopDesigner();
        enabled = false;
        // This rebuild runs with the designer disabled, so floor shadows and scene cutters are
        // included.
        StartRebuildSurfacesWithCSG();

        return true;
    }

    /// <summary>
    /// Selects the surface in the designer and clears the normal object selection so that the two
    /// do not both act on it.
    /// </summary>
    public void StartDesigner(GameObject go)
    {
        SetSelectedSurface(go);
        PC.objObjInteraction.SetSelected(null);
    }

    /// <summary>
    /// Hands the current surface back to normal object selection before clearing the designer
    /// selection.
    /// </summary>
    public void StopDesigner()
    {
        PC.objObjInteraction.SetSelected(SurfaceToConfigure);
        SetSelectedSurface(null);
    }

    /// <summary>
    /// Reapplies layers and visibility, which picks up surfaces added to or removed from the level.
    /// </summary>
    public void RestartDesigner(GameObject go)
    {
        HideDesignerObjects();
        ShowDesignerObjects();
        StartRebuildSurfacesWithCSG();
    }


    /// <summary>
    /// Culling mask saved by ShowDesignerObjects and restored by HideDesignerObjects, so the two
    /// calls must pair.
    /// </summary>
    int _oldCullingMask = -1;
    public void ShowDesignerObjects()
    {
        List<Transform> listTransCSPDisplay = new List<Transform>();
        foreach (KeyValuePair<int, Function_SurfaceDesigner> pair in CurrentLevel.StackFunctions)
        {
            foreach (Transform t in pair.Value.GetComponentsInChildren<Transform>())
            {
                listTransCSPDisplay.Add(t);
                // Every transform of every surface on the level goes onto layer 27, the layer
                // Update raycasts against.
                t.gameObject.layer = 27;
            }
            pair.Value.StartSelectionRenderer();
        }

        _backupHideT = new ArrayList();

        // Walks the direct children of "MainNode". Every object other than the edited surface and
        // avatars turns transparent, except that non-brand objects with "Diffuse" in the name stay
        // opaque.
        foreach (Transform t in GameObject.Find("MainNode").transform)
        {
            var objData = t.gameObject.GetComponent<ObjData>();
            // Brand objects that have a "margelle" child show their "boolmargelle" child (or
            // "margelle" when that is missing). Their other visible mesh children are switched off
            // and remembered.
            if (objData != null && objData.ObjectModel.IsBrandObject())
            {
                bool isMargelleBrandObject = false;
                for (int j = 0; j < t.childCount; j++)
                {
                    if (t.GetChild(j).name.Equals("margelle"))
                    {
                        isMargelleBrandObject = true;
                    }
                }
                if (isMargelleBrandObject)
                {
                    Transform theMargelle = t.Find("boolmargelle");
                    if (theMargelle != null)
                    {
                        theMargelle.gameObject.SetActive(true);
                    }
                    else
                    {
                        theMargelle = t.Find("margelle");
                    }
                    foreach (Transform lt in theMargelle.GetComponentsInChildren<Transform>())
                    {
                        lt.GetComponent<MeshRenderer>().enabled = true;
                    }
                    // Only children that are active with an enabled renderer are hidden. This
                    // keeps _backupHideT from reactivating children that were already off.
                    for (int j = 0; j < t.childCount; j++)
                    {
                        Transform tCh = t.GetChild(j);
                        if (tCh.GetComponent<MeshRenderer>() != null && tCh.gameObject.activeSelf && tCh.GetComponent<MeshRenderer>().enabled && tCh != theMargelle)
                        {
                            _backupHideT.Add(tCh);
                            tCh.gameObject.SetActive(false);
                        }
                    }
                }

                ObjBehav current = t.GetComponent<ObjBehav>();
                if (current != null)
                {
                    current.SetTransparent(RaycastLayer.None);
                }
            }
            else if (t.gameObject != SurfaceToConfigure && !t.name.StartsWith("_avatar"))
            {
                ObjBehav current = t.GetComponent<ObjBehav>();
                if (current != null && !t.name.Contains("Diffuse"))
                {
                    current.SetTransparent(RaycastLayer.None);
                }
            }
        }

        _oldCullingMask = Camera.main.cullingMask;

        // The camera renders only layers 0, 9, 14, 21 and 27 while the designer is open.
        Camera.main.cullingMask = 1 << 0 |
                                1 << 9 |
                                1 << 14 |
                                1 << 21 |
                                1 << 27;

    }

    /// <summary>
    /// Undoes ShowDesignerObjects. Surfaces return to layer 9, transparency is removed, the
    /// margelle display is reset, hidden children are reactivated and the saved culling mask comes
    /// back.
    /// </summary>
    public void HideDesignerObjects()
    {
        foreach (KeyValuePair<int, Function_SurfaceDesigner> pair in CurrentLevel.StackFunctions)
        {
            foreach (Transform t in pair.Value.GetComponentsInChildren<Transform>())
            {
                t.gameObject.layer = 9;
            }
            pair.Value.StopSelectionRenderer();
        }

        foreach (Transform t in GameObject.Find("MainNode").transform)
        {
            var objData = t.gameObject.GetComponent<ObjData>();
            if (objData != null && t.gameObject != SurfaceToConfigure && !t.name.StartsWith("_avatar"))
            {
                ObjBehav current = t.GetComponent<ObjBehav>();
                if (current != null)
                {
                    Debug.Log(t.name);
                    current.UnsetTransparent();
                }

                if (objData.ObjectModel.IsBrandObject())
                {
                    bool isMargelleBrandObject = false;
                    for (int j = 0; j < t.childCount; j++)
                    {
                        if (t.GetChild(j).name.Equals("margelle"))
                        {
                            isMargelleBrandObject = true;
                        }
                    }

                    if (isMargelleBrandObject)
                    {
                        // The margelle stays visible only if one of the object's
                        // Function_hideObject components with id 2 is not hiding.
                        var showMargelle = false;
                        foreach (var hideObject in t.GetComponents<Function_hideObject>())
                        {
                            if (!hideObject._hide && hideObject.id == 2)
                            {
                                showMargelle = true;
                            }
                        }

                        Transform theMargelle = t.Find("boolmargelle");
                        if (theMargelle != null)
                        {
                            theMargelle.gameObject.SetActive(false);
                        }
                        else
                        {
                            theMargelle = t.Find("margelle");
                        }
                        foreach (Transform lt in theMargelle.GetComponentsInChildren<Transform>())
                        {
                            lt.GetComponent<MeshRenderer>().enabled = showMargelle;
                        }
                    }
                }
            }
        }
        // Entries are null-checked because objects may have been destroyed while the designer was
        // open.
        foreach (Transform t in _backupHideT)
        {
            if (t != null && t.gameObject != null)
            {
                t.gameObject.SetActive(true);
            }
        }
        _backupHideT.Clear();

        Camera.main.cullingMask = _oldCullingMask;
    }

    public void ShowOneshotMenus()
    {
        Debug.Log("OneshotMenus DISPLAY");
        PC.objObjInteraction.Active = true;
    }

    public void HideOneshotMenus()
    {
        Debug.Log("OneshotMenus CAN'T DISPLAY");
        PC.objObjInteraction.Active = false;
    }

    public void ShowDesignerMenus(GUIItemV2 item)
    {
        PC.objObjInteraction.StartConfiguring();
        FunctionToConfigure.StartFlagsRenderer();
        // A new GMD_Surface is added on each entry and destroyed in HideDesignerMenus, so at most
        // one exists at a time.
        _gmdSurface = gameObject.AddComponent<GMD_Surface>();
        _gmdSurface.CurrentFunction = FunctionToConfigure;
    }

    public void HideDesignerMenus()
    {
        Debug.Log("HideDesignerMenus");
        Debug.Log("HIDE DESIGNER MENUS");
        FunctionToConfigure.StopFlagsRenderer();

        PC.objObjInteraction.EndConfiguring();

        // Destroying the menu also disables this behaviour, which stops Update from calling into
        // the null _gmdSurface.
        Destroy(_gmdSurface);
        _gmdSurface = null;
        if (enabled)
            enabled = false;
    }
    #endregion



    /// <summary>
    /// The height argument is replaced by 0, so every caller gets the single level keyed 0, which
    /// is created on first use.
    /// </summary>
    public SurfaceLevel GetLevel(float level)
    {
        level = 0;

        if (!StackLevels.ContainsKey(level))
        {
            StackLevels.Add(level, new SurfaceLevel());
        }
        return StackLevels[level];
    }

    /// <summary>
    /// Returns false when no level with that key exists, so removing twice is harmless.
    /// </summary>
    public bool RemoveLevel(float level)
    {
        if (!StackLevels.ContainsKey(level))
        {
            return false;
        }

        StackLevels.Remove(level);

        return true;
    }

    public bool HasLowerLevel(float level)
    {
        return false;
    }

    public bool HasHigherLevel(float level)
    {
        return false;
    }

    public void FlushAllLevels()
    {
        StackLevels.Clear();
    }


    //
    //SURFACES
    //
    public bool HasLowerSurface(int order)
    {
        return CurrentLevel.HasLowerSurface(order);
    }
    public bool HasHigherSurface(int order)
    {
        return CurrentLevel.HasUpperSurface(order);
    }

    /// <summary>
    /// Changes the edited surface. When switching between two surfaces, the old one turns
    /// transparent (unless its name contains "Diffuse") and the new one turns opaque. The flag
    /// renderers swap over, and any flag selection is cleared.
    /// </summary>
    public void SetSelectedSurface(GameObject goSurface)
    {

        if (SurfaceToConfigure != goSurface)
        {

            //AUTOMATIC TRANSPARENT SYSTEM
            if (SurfaceToConfigure != null && goSurface != null)
            {
                ObjBehav obj = SurfaceToConfigure.GetComponent<ObjBehav>();
                if (obj != null && !SurfaceToConfigure.name.Contains("Diffuse"))
                {
                    obj.SetTransparent(RaycastLayer.None);
                }
                if (goSurface != null)
                {
                    ObjBehav obj2 = goSurface.GetComponent<ObjBehav>();
                    if (obj2 != null)
                    {
                        if (obj2.IsTransparent)
                        {
                            obj2.UnsetTransparent();
                        }
                    }
                }
            }


            // Flag renderers are left as they are while materials are shown.
            if (!IsDisplayingMaterials && FunctionToConfigure != null)
            {
                FunctionToConfigure.StopFlagsRenderer();
            }
            SurfaceToConfigure = goSurface;
            FunctionToConfigure = SurfaceToConfigure != null ? goSurface.GetComponent<Function_SurfaceDesigner>() : null;
            // A new surface always starts with no flag selected, which also resets
            // FlagToConfigureIndex to -1.
            SetSelectedFlag(null);
            if (!IsDisplayingMaterials && FunctionToConfigure != null)
                FunctionToConfigure.StartFlagsRenderer();

            if (_gmdSurface != null)
            {
                _gmdSurface.CurrentFunction = goSurface.GetComponent<Function_SurfaceDesigner>();
            }

            if (_gmdSurface != null)
            {
                _gmdSurface.UpdateActionButtons();
            }

        }
    }


    //
    //ACTIONS
    //
    public void FlushAllSurfaces(float level)
    {
    }

    public void UpdateGMDActions()
    {
        if (_gmdSurface != null)
            _gmdSurface.UpdateActionButtons();
    }
    /// <summary>
    /// Dispatches panel and menu actions. Edits go through undo/redo commands, except the live UV
    /// slider preview and the lock toggle, which write directly.
    /// </summary>
    public void ExecuteUiActions(ItemAction actionId)
    {
        switch (actionId)
        {
            case ItemAction.SD_UVRotation:
                // Converts the slider's degrees to radians: 90 → 90 × 2π / 360 ≈ 1.571.
                FunctionToConfigure.UVRotation = (surfaceDesignerPanel.SliderControllerRotation.GetRemappedValue() * Mathf.PI * 2) / 360;
                break;
            case ItemAction.GMD_ValidateSlider:
                // A slider drag is recorded only when its value changed, which keeps the undo
                // stack free of empty steps.
                if (surfaceDesignerPanel.SliderControllerRotation.StartValue != surfaceDesignerPanel.SliderControllerRotation.CurrentValue)
                {
                    UR_RotationUV undoRedoRotationUV = new UR_RotationUV();
                    undoRedoRotationUV.FunctionToConfigure = _gmdSurface.CurrentFunction;
                    undoRedoRotationUV.OldRotation = surfaceDesignerPanel.SliderControllerRotation.StartValue;
                    undoRedoRotationUV.NewRotation = surfaceDesignerPanel.SliderControllerRotation.CurrentValue;

                    PC.objUndoRedo.AddCommand(undoRedoRotationUV);
                    PC.objUndoRedo.Do();

                    _gmdSurface.UpdateActionButtons();
                }
                break;
            case ItemAction.GMD_Validate:
                Debug.Log("GMD: GMD_Validate");
                DoValidateUI();
                break;
            case ItemAction.SD_Undo:
                PC.objUndoRedo.Undo();
                _gmdSurface.UpdateActionButtons();
                break;
            // Redo is PC.objUndoRedo.Do, the same call that executes newly added commands.
            case ItemAction.SD_Redo:
                PC.objUndoRedo.Do();
                _gmdSurface.UpdateActionButtons();
                break;
            // The new-surface command takes the current surface as its previous selection.
            case ItemAction.SD_NewSurface:
                UR_CreateSurface undoRedoCreateSurface = new UR_CreateSurface();
                undoRedoCreateSurface.OldSurfaceToConfigure = FunctionToConfigure.gameObject;

                PC.objUndoRedo.AddCommand(undoRedoCreateSurface);
                PC.objUndoRedo.Do();

                _gmdSurface.UpdateActionButtons();
                break;
            // The panel's lock toggle is flipped first and then copied onto the surface's
            // ObjBehav.
            case ItemAction.SD_Lock:
                surfaceDesignerPanel.SetLock(!surfaceDesignerPanel.GetLockState());
                FunctionToConfigure.GetComponent<ObjBehav>().LockInDesignerMode = surfaceDesignerPanel.GetLockState();
                break;
            case ItemAction.SD_Delete:
                Debug.Log("DELETE SurfaceDeesigner");
                // With a flag selected, the flag is deleted. Otherwise the whole surface is
                // deleted, but only while at least one other surface remains.
                if (FlagToConfigure != null)
                {
                    if (SurfaceToConfigure.transform.Find("surface") != null)
                    {
                        UR_CreateFlag createFlag = new UR_CreateFlag();
                        createFlag.SurfaceToConfigure = SurfaceToConfigure;
                        // Deletion is expressed as a flag-creation command with Reverse set. It
                        // carries the flag's current junction type, radius and position, and an
                        // IndexFlag one below the flag's index. This matches how new flags are
                        // created with the index of their edge's first flag, so undo can restore
                        // the flag exactly.
                        createFlag.IndexFlag = FlagToConfigureIndex - 1;
                        createFlag.CurrentJunctionType = FunctionToConfigure.PointsData[FlagToConfigureIndex].junctionType;
                        createFlag.CurrentRadius = FunctionToConfigure.PointsData[FlagToConfigureIndex].radius;
                        createFlag.CurrentPosition = FunctionToConfigure.PointsData[FlagToConfigureIndex].position;
                        createFlag.Reverse = true;
                        
                        PC.objUndoRedo.AddCommand(createFlag);
                        PC.objUndoRedo.Do();

                        _gmdSurface.UpdateActionButtons();
                    }
                    else
                    {
                        Debug.Log("Transform surface is null");
                    }
                }
                else
                {
                    if (CurrentLevel.StackFunctions.Count > 1)
                    {
                        Function_SurfaceDesigner prevFunc = null;
                        // Takes the first surface in Order that is not the current one as the
                        // selection after deletion. With Orders 0, 1, 2, deleting 0 gives 1 and
                        // deleting 2 gives 0.
                        foreach (KeyValuePair<int, Function_SurfaceDesigner> pair in CurrentLevel.StackFunctions)
                        {
                            prevFunc = pair.Value;
                            if (prevFunc != FunctionToConfigure)
                            {
                                break;
                            }
                        }

                        UR_CreateSurface createSurface = new UR_CreateSurface();
                        createSurface.OldSurfaceToConfigure = prevFunc.gameObject;
                        createSurface.NewSurfaceToConfigure = SurfaceToConfigure;
                        createSurface.Reverse = true;
                        PC.objUndoRedo.AddCommand(createSurface);
                        PC.objUndoRedo.Do();

                        _gmdSurface.UpdateActionButtons();
                    }
                }
                break;
        }
    }
    /// <summary>
    /// Selecting the same flag again leaves the index as it is but still refreshes the menu
    /// buttons.
    /// </summary>
    public void SetSelectedFlag(GameObject goFlag)
    {
        if (FlagToConfigure != goFlag)
        {
            FlagToConfigure = goFlag;
            FlagToConfigureIndex = -1;
            if (FlagToConfigure != null)
            {
                // Parses the digits after "groundFlag ". If parsing fails, TryParse leaves the
                // index at 0.
                int.TryParse(FlagToConfigure.name.Substring(11), out FlagToConfigureIndex);
            }
        }
        if (_gmdSurface != null)
        {
            _gmdSurface.UpdateActionButtons();
        }
    }

    /// <summary>
    /// Returns the midpoint of the two flags on the level nearest the camera. With flags 3 m, 4 m
    /// and 10 m away, it gives the middle of the first two. One flag gives that flag, and none
    /// gives Vector3.zero.
    /// </summary>
    public Vector3 GetNearestPositionToCamera()
    {
        Vector3 cameraPos = Camera.main.transform.position;
        List<Vector3> allPos3D = new List<Vector3>();
        foreach (KeyValuePair<int, Function_SurfaceDesigner> pair in CurrentLevel.StackFunctions)
        {
            Function_SurfaceDesigner fsCurrentSurface = pair.Value;
            Transform tS = fsCurrentSurface.transform.Find("surface");
            for (int i = 0; i < fsCurrentSurface.PointsData.Length; i++)
            {
                Point2Data pFlag = fsCurrentSurface.PointsData[i];

                // Point data (x, y) maps to local x and z, and the whole vector is scaled by 0.01
                // before being taken to world space. For example, (150, -50) becomes local (1.5,
                // …, -0.5).
                Vector3 vFlagRel3D = new Vector3(pFlag.position.x, tS.position.y, pFlag.position.y) * 0.01f;
                Vector3 vFlag3D = fsCurrentSurface.transform.TransformPoint(vFlagRel3D);
                allPos3D.Add(vFlag3D);
            }
        }
        allPos3D = allPos3D.OrderBy((Vector3 p) => { return Vector3.Distance(p, cameraPos); }).ToList();

        if (allPos3D.Count == 0)
            return Vector3.zero;
        if (allPos3D.Count == 1)
            return allPos3D[0];
        return (allPos3D[0] + allPos3D[1]) / 2;
    }

    /// <summary>
    /// Finds the nearest on-screen projection of the point onto an edge of any other surface on the
    /// level. It returns true only within MAGNETISM_SNAP pixels. posFlag may still be set when
    /// false is returned, so callers use it only on true.
    /// </summary>
    public bool SnapFlagOnEdge(Vector3 posTest, out Vector3 posFlag)
    {
        posFlag = posTest;
        Vector3 posTestScreen = Camera.main.WorldToScreenPoint(posTest);
        posTestScreen.z = 0f;
        float distMinScreen = 10000f;
        foreach (KeyValuePair<int, Function_SurfaceDesigner> pair in CurrentLevel.StackFunctions)
        {
            Function_SurfaceDesigner fsCurrentSurface = pair.Value;
            if (fsCurrentSurface.Equals(FunctionToConfigure))
                continue;
            Transform tS = fsCurrentSurface.transform.Find("surface");
            for (int i = 0; i < fsCurrentSurface.PointsData.Length; i++)
            {
                Point2Data pFlagA = fsCurrentSurface.PointsData[i];
                Vector3 vFlagARel3D = new Vector3(pFlagA.position.x, tS.position.y, pFlagA.position.y) * 0.01f;
                Vector3 vFlagA3D = fsCurrentSurface.transform.TransformPoint(vFlagARel3D);

                // Edges wrap from the last point back to point 0, as in Update.
                Point2Data pFlagB = fsCurrentSurface.PointsData[i < fsCurrentSurface.PointsData.Length - 1 ? i + 1 : 0];

                Vector3 vFlagBRel3D = new Vector3(pFlagB.position.x, tS.position.y, pFlagB.position.y) * 0.01f;
                Vector3 vFlagB3D = fsCurrentSurface.transform.TransformPoint(vFlagBRel3D);

                Vector3 v = posTest - vFlagA3D;
                Vector3 w = vFlagB3D - vFlagA3D;

                // Same projection as in Update: c2 = dot(v, w) / |w|² is the fraction along the
                // edge.
                float c1 = w.x * w.x + w.y * w.y + w.z * w.z;
                float c2 = (v.x * w.x + v.y * w.y + v.z * w.z) / c1;

                Vector3 vProj3D = vFlagA3D + w * c2;
                Vector3 vProjScreen = Camera.main.WorldToScreenPoint(vProj3D);
                vProjScreen.z = 0;

                float xMin = Mathf.Min(vFlagA3D.x, vFlagB3D.x);
                float xMax = Mathf.Max(vFlagA3D.x, vFlagB3D.x);
                float yMin = Mathf.Min(vFlagA3D.y, vFlagB3D.y);
                float yMax = Mathf.Max(vFlagA3D.y, vFlagB3D.y);
                float zMin = Mathf.Min(vFlagA3D.z, vFlagB3D.z);
                float zMax = Mathf.Max(vFlagA3D.z, vFlagB3D.z);

                // Only x and z bounds are tested here, so the projection must fall between the
                // edge's ends in the ground plane.
                if (vProj3D.x >= xMin && vProj3D.x <= xMax &&
                    vProj3D.z >= zMin && vProj3D.z <= zMax)
                {
                    float distScreen = Mathf.Abs(Vector3.Distance(posTestScreen, vProjScreen));
                    if (distScreen < distMinScreen)
                    {
                        posFlag = vProj3D;
                        distMinScreen = distScreen;
                    }
                }
            }
        }
        return distMinScreen < MAGNETISM_SNAP;
    }

    /// <summary>
    /// Finds the other surface's flag nearest on screen to the point. It returns true within
    /// MAGNETISM_SNAP pixels, and the current surface's own flags are never candidates.
    /// </summary>
    public bool SnapFlagOnFlag(Vector3 posTest, out Vector3 posFlag)
    {
        posFlag = posTest;

        Vector3 posTestScreen = Camera.main.WorldToScreenPoint(posTest);
        posTestScreen.z = 0f;
        float distMinScreen = 10000f;
        foreach (KeyValuePair<int, Function_SurfaceDesigner> pair in CurrentLevel.StackFunctions)
        {
            Function_SurfaceDesigner fsCurrentSurface = pair.Value;
            if (fsCurrentSurface.Equals(FunctionToConfigure))
                continue;
            Transform tS = fsCurrentSurface.transform.Find("surface");
            for (int i = 0; i < fsCurrentSurface.PointsData.Length; i++)
            {
                Point2Data pFlag = fsCurrentSurface.PointsData[i];
                Vector3 vFlagRel3D = new Vector3(pFlag.position.x, tS.position.y, pFlag.position.y) * 0.01f;
                Vector3 vFlag3D = fsCurrentSurface.transform.TransformPoint(vFlagRel3D);

                Vector3 vFlagScreen3D = Camera.main.WorldToScreenPoint(vFlag3D);
                vFlagScreen3D.z = 0;

                float distScreen = Mathf.Abs(Vector3.Distance(posTestScreen, vFlagScreen3D));
                if (distScreen < distMinScreen)
                {
                    posFlag = vFlag3D;
                    distMinScreen = distScreen;
                }
            }
        }

        return distMinScreen < MAGNETISM_SNAP;
    }

    public void CreateCSGObject(GameObject go)
    {
        Debug.LogError("CreateCSGObject is not yet implemented");
    }

    #region SURFACE VS OBJECTS RAYCAST ##################################
    /// <summary>
    /// Static, so every instance and caller shares one rebuild state.
    /// </summary>
    public static bool IsRebuilding
    {
        get;
        set;
    }
    public static bool RestartRebuild
    {
        get;
        set;
    }

    /// <summary>
    /// Every geometry edit comes through here. Bursts of calls fold into one running coroutine, as
    /// RebuildSurfacesWithCSG describes.
    /// </summary>
    public void StartRebuildSurfacesWithCSG(float level = -1)
    {
        StartCoroutine(RebuildSurfacesWithCSG(level));
    }

    /// <summary>
    /// A call while a rebuild is running only sets RestartRebuild, so the running loop does one
    /// more pass instead of a second coroutine starting. Each pass waits for end of frame, so
    /// several requests in one frame collapse into one pass.
    /// </summary>
    public static IEnumerator RebuildSurfacesWithCSG(float level = -1)
    {
        if (IsRebuilding)
        {
            RestartRebuild = true;
            yield break;
        }

        IsRebuilding = true;
        // RestartRebuild is set so the loop runs at least once, and it is cleared at the top of
        // each pass.
        RestartRebuild = true;

        while (RestartRebuild)
        {
            RestartRebuild = false;
            yield return new WaitForEndOfFrame();

            // Floor shadows are rebuilt only while the designer is closed.
            if (StartMontageManager.IsFloorShadows() && !PC.ObjSurfaceDesignerUI.enabled)
            {
                PC.objLightConfiguration.RebuildFloorShadows();
            }

            foreach (KeyValuePair<float, SurfaceLevel> level_kvp in Zalnorel.Global.PC.ObjSurfaceDesignerUI.StackLevels)
            {
                foreach (KeyValuePair<int, Function_SurfaceDesigner> pair in level_kvp.Value.StackFunctions)
                {
                    // Every surface on the level regenerates its mesh before any subtraction, so
                    // the CSG works on the current shapes.
                    pair.Value.ReGenerate();
                }

                List<Transform> listTransCSP = new List<Transform>();

                // Scene cutters are collected only while the designer is closed. During editing,
                // surfaces are cut only by the surfaces above them.
                if (!PC.ObjSurfaceDesignerUI.enabled)
                {
                    foreach (TagCSG c in FindObjectsOfType<TagCSG>())
                    {
                        // For pools, the cutter depends on which options are visible. A visible
                        // "plage" uses "bool", falling back to "plage". A visible "margelle" uses
                        // "boolmargelle", then "margelle" if it has a CSGObject, then "bool". With
                        // neither visible, "bool" is used.
                        if (c.GetComponent<Function_PoolInitializer>() != null)
                        {
                            bool isPlage = false;
                            bool isMargelle = false;
                            foreach (var hideObject in c.GetComponents<Function_hideObject>())
                            {
                               if (!hideObject._hide)
                               {
                                   if (hideObject._nameObjectToHide.Contains("plage"))
                                   {
                                       isPlage = true;
                                   }
                                   else if (hideObject._nameObjectToHide.Contains("margelle"))
                                   {
                                       isMargelle = true;
                                   }
                               }
                            }
                            Transform boolPiscine = null;
                            if (isPlage)
                            {
                                boolPiscine = c.transform.Find("bool");
                                if (boolPiscine == null)
                                {
                                    Transform chPlage = c.transform.Find("bool");
                                    if (chPlage != null && chPlage.gameObject.GetComponent<CSGObject>() != null)
                                    {
                                        listTransCSP.Add(chPlage);
                                    }
                                    boolPiscine = c.transform.Find("plage");
                                }
                            }
                            else if (isMargelle)
                            {
                                boolPiscine = c.transform.Find("boolmargelle");
                                if (boolPiscine == null)
                                {
                                    boolPiscine = c.transform.Find("margelle");
                                    if (boolPiscine == null || boolPiscine.gameObject.GetComponent<CSGObject>() == null)
                                    {
                                        boolPiscine = c.transform.Find("bool");
                                    }
                                }
                            }
                            else
                            {
                                boolPiscine = c.transform.Find("bool");
                            }
                            if (boolPiscine != null && boolPiscine.gameObject.GetComponent<CSGObject>() != null)
                            {
                                listTransCSP.Add(boolPiscine);
                            }
                        }
                        else
                        {
                            // Other tagged objects contribute each child that has a CSGObject and
                            // is either named "bool" or has an enabled renderer.
                            for (int i = 0; i < c.transform.childCount; i++)
                            {
                                Transform tC = c.transform.GetChild(i);
                                if (tC.gameObject.GetComponent<CSGObject>() != null)
                                {
                                    if (tC.name.Equals("bool") || tC.GetComponent<MeshRenderer>().enabled)
                                    {
                                        listTransCSP.Add(tC);
                                    }
                                }
                            }
                        }
                    }
                }

                // CSG runs only when there are at least two shapes in total. A single surface with
                // no cutters is left as regenerated.
                if (level_kvp.Value.StackFunctions.Count + listTransCSP.Count > 1)
                {
                    for (int i = 0; i < level_kvp.Value.StackFunctions.Count; i++)
                    {
                        // StackFunctions[i] looks up by key, so this loop relies on the Orders
                        // being 0..Count-1 without gaps.
                        GameObject goCurrent = level_kvp.Value.StackFunctions[i].transform.Find("surface").gameObject;
                        GameObject[] other = null;
                        int otherIndex = 0;

                        // Surface i is cut by every surface above it and by all cutters. With 3
                        // surfaces and 2 cutters, surface 0 gets 4 others, surface 1 gets 3 and
                        // surface 2 gets 2.
                        other = new GameObject[level_kvp.Value.StackFunctions.Count - i - 1 + listTransCSP.Count];

                        for (int j = i + 1; j < level_kvp.Value.StackFunctions.Count; j++)
                        {
                            other[otherIndex++] = level_kvp.Value.StackFunctions[j].transform.Find("surface").gameObject;
                        }

                        for (int j = 0; j < listTransCSP.Count; j++)
                        {
                            other[otherIndex++] = listTransCSP[j].gameObject;
                        }

                        goCurrent.GetComponent<CSGObject>().PerformCSG(CsgOperation.ECsgOperation.CsgOper_Subtractive, other);
                    }
                }
            }
        }
        IsRebuilding = false;
    }
    #endregion

    /// <summary>
    /// Surfaces on one level, keyed by each surface's Order. The methods keep the keys 0..Count-1
    /// because the rebuild and the lower/upper checks index by key.
    /// </summary>
    public class SurfaceLevel
    {
        public float Height;
        public SortedList<int, Function_SurfaceDesigner> StackFunctions = new SortedList<int, Function_SurfaceDesigner>();

        public bool AddSurface(Function_SurfaceDesigner funcSurface)
        {
            // A clashing Order is replaced by Count, which puts the surface on top. With keys 0,
            // 1, 2, a surface arriving with Order 1 becomes 3.
            if (StackFunctions.ContainsKey(funcSurface.Order))
            {
                funcSurface.Order = StackFunctions.Count;
            }
            StackFunctions.Add(funcSurface.Order, funcSurface);
            PC.objObjInteraction.anySurfaceExists = true;
            PC.ObjSurfaceDesignerUI.StartRebuildSurfacesWithCSG();
            return true;
        }

        /// <summary>
        /// Removes the surface and renumbers the rest from 0 in their old order. The designer's
        /// selection then moves to the highest remaining surface.
        /// </summary>
        public void RemoveSurface(Function_SurfaceDesigner funcSurface)
        {
            if (StackFunctions.ContainsKey(funcSurface.Order))
            {
                StackFunctions.Remove(funcSurface.Order);

                SortedList<int, Function_SurfaceDesigner> reordered = new SortedList<int, Function_SurfaceDesigner>();
                int newOrder = -1;
                // The loop runs to Count + 1 because after one removal the highest old key can
                // equal the new Count. Keys 0, 1, 2, 3 minus 1 leave 0, 2, 3, which become 0, 1,
                // 2.
                for (int order = 0; order < StackFunctions.Count + 1; order++)
                {
                    if (StackFunctions.ContainsKey(order))
                    {
                        newOrder++;
                        StackFunctions[order].Order = newOrder;
                        reordered.Add(newOrder, StackFunctions[order]);
                    }
                }
                StackFunctions = reordered;

                // An empty level only clears the surfaces-exist flag and selects nothing.
                if (StackFunctions.Count < 1)
                {
                    PC.objObjInteraction.anySurfaceExists = false;
                    return;
                }
                if (PC.ObjSurfaceDesignerUI.enabled)
                {
                    PC.ObjSurfaceDesignerUI.SetSelectedSurface(StackFunctions[newOrder].gameObject);
                }
                Debug.Log("SELECT NEXT SURFACE");
            }
        }

        public Function_SurfaceDesigner GetSurface(int order)
        {
            if (StackFunctions.ContainsKey(order))
            {
                return StackFunctions[order];
            }
            return null;
        }

        /// <summary>
        /// Indexes by key (0..Count-1) and compares each surface's stored Order with the given one.
        /// </summary>
        public bool HasLowerSurface(int order)
        {
            for (int i = 0; i < StackFunctions.Count; i++)
            {
                if (StackFunctions[i].Order < order)
                {
                    return true;
                }
            }
            return false;
        }

        public bool HasUpperSurface(int order)
        {
            for (int i = 0; i < StackFunctions.Count; i++)
            {
                if (StackFunctions[i].Order > order)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Moves func to the given position in the stack. It first closes the gap left at func's
        /// old Order, then opens a gap at the target before inserting func there.
        /// </summary>
        public void ChangeSurfaceOrder(Function_SurfaceDesigner func, int order)
        {
            // Orders above the removed one drop by one. With 0, 1, 2, 3, moving 1 to 3 leaves 0,
            // 1, 2 here.
            StackFunctions.Remove(func.Order);
            for (int i = 0; i < StackFunctions.Count; i++)
            {
                Function_SurfaceDesigner current = StackFunctions.Values[i];
                if (current.Order > func.Order)
                {
                    StackFunctions.Remove(current.Order);
                    current.Order--;
                    StackFunctions.Add(current.Order, current);
                }
            }
            func.Order = order;
            // Walks from the top down so that each incremented key is already free. Entries with
            // keys at or above the target shift up by one, and func then takes the target key.
            for (int i = StackFunctions.Count - 1; i >= 0; i--)
            {
                Function_SurfaceDesigner current = StackFunctions[i];
                if (i >= order)
                {
                    StackFunctions.Remove(current.Order);
                    current.Order++;
                    StackFunctions.Add(current.Order, current);
                }
            }
            StackFunctions.Add(func.Order, func);
        }
    }
}
