/*
 * Builds and edits a pergola made of rectangular bays on an integer grid, with feet at bay corners
 * and edge midpoints and beams and corner pieces under a "pivot/frame" hierarchy, and hands each
 * bay to option components that implement IPergolaAutoFeet. Bays and feet live in two dictionaries
 * keyed by an eight-character position code; Save/Load, GetConfig/SetConfig and the grid tools all
 * share these dictionaries. Edits change the dictionaries and then call GenerateCR. Its coroutine
 * clears or reuses scene objects, places each active bay, rebuilds frame and feet, starts every
 * option's Build and recentres the pivot. Start must run first: it fills Options and creates the
 * materials that later builds and gizmos use.
 */
using HighlightingSystem;
using RentaRa.Managers;
using Zalnorel;
using Zalnorel.Global;
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;

public partial class FunctionConf_PergolaAutoFeet : MonoBehaviour, Function_OS3D
{
    /// <summary>
    /// Load accepts any file whose leading version float is at or below this value; Save always
    /// writes this value first.
    /// </summary>
    private const float VersionSaveFile = 1.0f;

    /// <summary>
    /// Grid scans run from -20 up to CLimit - 1 on each axis, so bays outside -20..19 are not seen
    /// by the size, width and depth helpers.
    /// </summary>
    private const int CLimit = 20;
    /// <summary>
    /// In DoubleBay mode, a bay whose Width × Depth reaches this many square units gets the
    /// mid-edge feet under its cross beams; for example 6 × 6.5 = 39 reaches it and 5 × 7 = 35 does
    /// not.
    /// </summary>
    private const float DoubleBayAreaLimit = 37f;
    
    public const float PowerMin = 30.0f;
    public const float PowerMax = 80.0f;
    /// <summary>
    /// Span of the power range: 80 - 30 = 50.
    /// </summary>
    public const float PowerRange = PowerMax - PowerMin;

    /// <summary>
    /// Side suffixes returned by GetOptionSide and accepted by GetFeetBySide; each one names one of
    /// the eight foot positions around a bay, four corners and four edge midpoints.
    /// </summary>
    public const string NorthWestSide = "_NW";
    public const string NorthEastSide = "_NE";
    public const string SouthWestSide = "_SW";
    public const string SouthEastSide = "_SE";
    public const string NorthSide = "_N";
    public const string SouthSide = "_S";
    public const string EastSide = "_E";
    public const string WestSide = "_W";

    /// <summary>
    /// These are static, so all instances share them; every instance reloads them in Start.
    /// </summary>
    public static Texture2D _texAdd;
    public static Texture2D _texRemove;

    /// <summary>
    /// Mode values are cast to and from Int32 in save files and stored as they are in GetConfig
    /// lists, so the numeric values must stay fixed.
    /// </summary>
    public enum PergolaMode
    {
        Unknown = 0,
        SingleBay = 1,
        DoubleBay = 2,
        Expert = 3
    }

    //Save
    public Dictionary<string, Bay> BaysDict = new Dictionary<string, Bay>();
    /// <summary>
    /// Both dictionaries are keyed by the Name of their entries. Neighbouring bays share the feet
    /// on their common edge because both compute the same half-step position: the east corner of
    /// bay (0,0) at W = 0.5 is the west corner of bay (1,0) at 1 - 0.5.
    /// </summary>
    public Dictionary<string, Feet> FeetsDict = new Dictionary<string, Feet>();
    /// <summary>
    /// Start fills this with every other MonoBehaviour on this object that implements
    /// IPergolaAutoFeet. Its order sets the order in which Save and GetConfig write option data.
    /// </summary>
    public ArrayList Options = new ArrayList();
    public PergolaMode Mode = PergolaMode.SingleBay;
    /// <summary>
    /// Default height. Start overwrites it with the midpoint of HeightMin and HeightMax, and
    /// Generate resets it to 2.5 whenever it has to create the default bay.
    /// </summary>
    private float _height = 2.5f;
    /// <summary>
    /// Base light range; UpdateLightRange scales it by the object's x scale before applying it to
    /// lights.
    /// </summary>
    private float _lightRange = 50.5f;

    // Prefab, component configuration
    public int os3dFuncId;
    /// <summary>
    /// Applied to every beam, corner piece and visible foot; Generate may replace it with a
    /// material loaded from an asset bundle.
    /// </summary>
    public Material MatFrame;
    /// <summary>
    /// Prefabs instantiated during builds: MeshBeam for edge and cross beams, MeshCorner for the
    /// four corner pieces, MeshFeet for feet and MeshGizmo for facade and corner gizmos.
    /// </summary>
    public GameObject MeshBeam;
    public GameObject MeshCorner;
    public GameObject MeshFeet;
    public GameObject MeshGizmo;
    public float WidthMin;
    public float WidthMax;
    public float DepthMin;
    public float HeightMin;
    public float HeightMax;
    /// <summary>
    /// Beam cross-section and foot size in local units; the build code uses them to inset beams,
    /// offset feet and pad gizmos.
    /// </summary>
    public float beamSizeW;
    public float beamSizeH;
    public float feetSize;

    /// <summary>
    /// Draws the selection box. It is null while the selection renderer is stopped, and
    /// UpdateSelectionRenderer then returns at once.
    /// </summary>
    private LineRenderer _lrPergola;
    /// <summary>
    /// StartSelectionRenderer sets this so Update redraws the box once more on the next frame and
    /// then clears it.
    /// </summary>
    private bool _refreshRenderer;

    /// <summary>
    /// Feet gizmo materials built in Start: green for the chosen foot, half-transparent white for
    /// hidden feet, and a tinted idle material for the other feet of the selected bay.
    /// </summary>
    private Material _selectedMat;
    private Material _grayedMat;
    private Material _idleMat;

    /// <summary>
    /// Half-opacity tinted materials that colour the north, south, east and west facade gizmos, or
    /// the four corner gizmos in corner mode.
    /// </summary>
    private Material _northMat;
    private Material _southMat;
    private Material _eastMat;
    private Material _westMat;

    [HideInInspector]
    public Texture2D TexHueChart;
    public Texture2D TexHue;

    /// <summary>
    /// Holds a Bay.Index, not a position in the dictionary. GetSelectedBay moves it to the first
    /// active bay when it points at a missing or inactive one.
    /// </summary>
    private int _selectedBayIndex;

    Transform _rootPivot;
    /// <summary>
    /// The getter looks up the child named "pivot" on every access and creates it with an identity
    /// local transform if it is absent, so a value given to the setter only lasts until the next
    /// get.
    /// </summary>
    public Transform RootPivot
    {
        get
        {
            _rootPivot = transform.Find("pivot");
            if (_rootPivot == null)
            {
                _rootPivot = new GameObject("pivot").transform;
                _rootPivot.parent = transform;
                _rootPivot.localPosition = Vector3.zero;
                _rootPivot.localRotation = Quaternion.identity;
                _rootPivot.localScale = Vector3.one;
            }
            return _rootPivot;
        }
        set { _rootPivot = value; }
    }

    Transform _rootFrame;
    /// <summary>
    /// Same look-up-or-create pattern, one level under the pivot. Every beam, corner piece and foot
    /// is parented here, and this is the tree that Clear destroys.
    /// </summary>
    public Transform RootFrame
    {
        get
        {
            _rootFrame = RootPivot.Find("frame");
            if (_rootFrame == null)
            {
                _rootFrame = new GameObject("frame").transform;
                _rootFrame.parent = RootPivot;
                _rootFrame.localPosition = Vector3.zero;
                _rootFrame.localRotation = Quaternion.identity;
                _rootFrame.localScale = Vector3.one;
            }
            return _rootFrame;
        }
        set { _rootFrame = value; }
    }

    Transform _rootGizmo;
    /// <summary>
    /// Child of the pivot that holds only bay gizmos, so Clear on the frame leaves them alone and
    /// ShowBayGizmos removes them.
    /// </summary>
    public Transform RootGizmo
    {
        get
        {
            _rootGizmo = RootPivot.Find("gizmo");
            if (_rootGizmo == null)
            {
                _rootGizmo = new GameObject("gizmo").transform;
                _rootGizmo.parent = RootPivot;
                _rootGizmo.localPosition = Vector3.zero;
                _rootGizmo.localRotation = Quaternion.identity;
                _rootGizmo.localScale = Vector3.one;
            }
            return _rootGizmo;
        }
        set { _rootGizmo = value; }
    }

    // Others
    public float Height
    {
        get { return _height; }
        set { _height = value; }
    }
    public float LightRange
    {
        get { return _lightRange; }
        set { _lightRange = value; }
    }

    public int SelectedBayIndex
    {
        get { return _selectedBayIndex; }
        set
        {
            _selectedBayIndex = value;
        }
    }
    /// <summary>
    /// Holds a Feet.Name key, or null or empty when no foot is chosen.
    /// </summary>
    public string SelectedFeet { get; set; }

    /// <summary>
    /// Records whether the DoubleBay area limit is already applied, so CreateBeam changes feet
    /// visibility only when a bay crosses the limit.
    /// </summary>
    public bool DoubleBayAreaLimitReached { get; set; }

    void Awake()
    {
        // The hue chart is loaded from Resources only when none was assigned in the inspector.
        if (TexHueChart == null)
        {
            TexHueChart = Resources.Load<Texture2D>("PergolaDesigner/LED_Spectrum");
        }

        if (TexHue == null)
        {
            TexHue = new Texture2D(1, 1);
            TexHue.SetPixel(1, 1, Color.white);
            TexHue.Apply(false);
        }

        // Each event subscription here has a matching removal in OnDestroy; the two lists must
        // stay in step.
        PergolaAutoFeetEvents.bladesDirChange += UpdateBladesDir;
        PergolaAutoFeetEvents.nightModeChange += UpdateLights;
        PergolaAutoFeetEvents.rebuild += Rebuild;

        UsefullEvents.NightMode += UpdateLights;
        UsefullEvents.ScaleChange += UpdateLightRange;
    }

    void OnDestroy()
    {
        PergolaAutoFeetEvents.bladesDirChange -= UpdateBladesDir;
        PergolaAutoFeetEvents.nightModeChange -= UpdateLights;
        PergolaAutoFeetEvents.rebuild -= Rebuild;

        UsefullEvents.NightMode -= UpdateLights;
        UsefullEvents.ScaleChange -= UpdateLightRange;
    }

    void Start()
    {
        // Checked before anything is built, because the RootPivot and RootFrame getters create
        // children. An object that starts with no children disables itself at the end of Start.
        bool startedAsChild = transform.childCount == 0;

        _texAdd = Resources.Load<Texture2D>("NewGUI/ADD");
        _texRemove = Resources.Load<Texture2D>("NewGUI/REMOVE");

        ObjData.FixShader(MatFrame, null);

        // These materials are created once per instance here, so BuildSingleFeet and ShowBayGizmos
        // must not run before Start.
        _selectedMat = new Material(Shader.Find("Transparent/Diffuse"));
        _selectedMat.name = "_selectedMat";
        _selectedMat.color = new Color(0, 1, 0, 1);

        _grayedMat = new Material(Shader.Find("Transparent/Diffuse"));
        _grayedMat.name = "_grayedMat";
        _grayedMat.color = new Color(1, 1, 1, 0.5f);

        _idleMat = new Material(Shader.Find("00_Zalnorel/Zalnorel_Fullmaterial v2_Opacity"));
        _idleMat.name = "_idleMat";

        _idleMat.SetFloat("_Opacity", 0.75f);

        _northMat = new Material(Shader.Find("00_Zalnorel/Zalnorel_Fullmaterial v2_Opacity"));
        _northMat.name = "_northMat";
        _northMat.SetColor("_Huetint", new Color(242f / 255f, 108f / 255f, 79f / 255f));
        _northMat.SetFloat("_Opacity", 0.5f);

        _southMat = new Material(Shader.Find("00_Zalnorel/Zalnorel_Fullmaterial v2_Opacity"));
        _southMat.name = "_southMat";
        _southMat.SetColor("_Huetint", new Color(251f / 255f, 215f / 255f, 93f / 255f));
        _southMat.SetFloat("_Opacity", 0.5f);

        _eastMat = new Material(Shader.Find("00_Zalnorel/Zalnorel_Fullmaterial v2_Opacity"));
        _eastMat.name = "_eastMat";
        _eastMat.SetColor("_Huetint", new Color(124f / 255f, 197f / 255f, 118f / 255f));
        _eastMat.SetFloat("_Opacity", 0.5f);

        _westMat = new Material(Shader.Find("00_Zalnorel/Zalnorel_Fullmaterial v2_Opacity"));
        _westMat.name = "_westMat";
        _westMat.SetColor("_Huetint", new Color(1f / 255f, 174f / 255f, 240f / 255f));
        _westMat.SetFloat("_Opacity", 0.5f);

        //Options
        foreach (var comp in GetComponents<MonoBehaviour>())
        {
            // Matching by interface name leaves out this component itself and any component that
            // does not implement IPergolaAutoFeet.
            if (comp.GetType() != GetType() && comp.GetType().GetInterface("IPergolaAutoFeet") != null)
            {
                Options.Add(comp);
            }
        }

        Init();

        // Options are initialised only after the list is complete; each one receives this
        // transform and this component.
        foreach (IPergolaAutoFeet pergolaAutoFeet in Options)
        {
            pergolaAutoFeet.Init(transform, this);
        }

        //Default height mid
        Height = HeightMin + (HeightMax - HeightMin) / 2.0f;

        // The midpoint height set just above (2.5 for a range of 2 to 3) is kept only when bays
        // already exist. With an empty dictionary, Generate builds the default bay and sets the
        // height to 2.5.
        GenerateCR(true);

        if (startedAsChild)
        {
            enabled = false;
        }
    }

    /// <summary>
    /// Update runs only while the component is enabled, which DoAction and DoValidate switch; it
    /// redraws the selection box once per request.
    /// </summary>
    void Update()
    {
        if (_refreshRenderer)
        {
            UpdateSelectionRenderer();
            _refreshRenderer = false;
        }
    }

    #region OS3DFUNCTION
    /// <summary>
    /// Returns an empty name, so GetFunctionName does too.
    /// </summary>
    public string GetPrivateName()
    {
        return "";
    }

    public string GetFunctionName()
    {
        return GetPrivateName();
    }

    public int GetFunctionId()
    {
        return os3dFuncId;
    }

    public string GetMenuName()
    {
        return null;
    }

    public string[] GetMenuPictograms()
    {
        return null;
    }

    /// <summary>
    /// Enters configuration. It turns off normal object interaction, starts configuring, sends the
    /// current night mode to the option lights through the event, and enables this component so
    /// Update runs.
    /// </summary>
    public bool DoAction(GUIItemV2 item)
    {
        PC.objObjInteraction.Active = false;

        Debug.Log("OLD: MenuConfiguration.DisplayGUI");
        PC.objObjInteraction.StartConfiguring();

        PergolaAutoFeetEvents.FireNightModeChange(PC.objMontage.GetSM().NightMode);

        enabled = true;

        return true;
    }

    /// <summary>
    /// Leaves configuration in the reverse order of DoAction and disables the component again.
    /// </summary>
    public bool DoValidate()
    {
        Debug.Log("Do Validate");
        PC.objObjInteraction.Active = true;

        Debug.Log("OLD: MenuConfiguration.DisplayGUI");
        PC.objObjInteraction.EndConfiguring(false);

        enabled = false;

        return true;
    }

    /// <summary>
    /// Reads fields in exactly the order Save writes them, so a change to one needs the same change
    /// to the other. A file with a version above VersionSaveFile is logged and nothing after the
    /// version float is read, which leaves the current state unchanged.
    /// </summary>
    public void Load(BinaryReader buf)
    {
        float vFile = buf.ReadSingle();

        if (vFile <= VersionSaveFile)
        {
            Mode = (PergolaMode)buf.ReadInt32();

            Height = buf.ReadSingle();
            LightRange = buf.ReadSingle();

            Vector3 pivotPos;
            pivotPos.x = buf.ReadSingle();
            pivotPos.y = buf.ReadSingle();
            pivotPos.z = buf.ReadSingle();
            // The pivot must already exist as a child named "pivot", because this calls Find
            // directly instead of the creating getter.
            transform.Find("pivot").localPosition = pivotPos;

            int nbOfBays = buf.ReadInt32();
            // Bays are re-keyed by their computed Name, so the order in which they were saved does
            // not matter.
            BaysDict.Clear();
            for (int i = 0; i < nbOfBays; i++)
            {
                Bay newBay = new Bay();
                newBay.Load(buf);
                BaysDict[newBay.Name] = newBay;
            }

            // The limit flag is not stored in the file; it is rebuilt from the bay whose Index is
            // 0.
            if (Mode == PergolaMode.DoubleBay && BaysDict.Count > 0)
            {
                var firstActiveBay = GetBayByIndex(0);
                DoubleBayAreaLimitReached = (firstActiveBay.Width * firstActiveBay.Depth) >= DoubleBayAreaLimit;
            }

            // Feet come back without scene objects; the GenerateCR call below instantiates them.
            int nbOfFeet = buf.ReadInt32();
            FeetsDict.Clear();
            for (int i = 0; i < nbOfFeet; i++)
            {
                Feet newFeet = new Feet();
                newFeet.Load(buf);
                FeetsDict[newFeet.Name] = newFeet;
            }

            // Each designer function record is its private name followed by that function's own
            // data. GetFuncPD matches the name without regard to case.
            int nbOfFunctionConfigurationGeneralPergola = buf.ReadInt32();
            for (int i = 0; i < nbOfFunctionConfigurationGeneralPergola; i++)
            {
                string nameOption = buf.ReadString();
                GetFuncPD(nameOption).Load(buf);
            }

            // All option type names are read before any option data, because Save writes the whole
            // name list first and then each option's data in the same order.
            int nbOfOptions = buf.ReadInt32();
            string[] optionsTypes = new string[nbOfOptions];
            for (int i = 0; i < nbOfOptions; i++)
            {
                optionsTypes[i] = buf.ReadString();
            }

            foreach (string componentName in optionsTypes)
            {
                if (!GetComponent(componentName))
                    Debug.LogError("TODO: AddComponent " + componentName);

                ((IPergolaAutoFeet)GetComponent(componentName)).LoadOption(buf);
            }

            // Rebuilds the scene from the freshly loaded dictionaries and clears old objects
            // first.
            GenerateCR(true);
        }
        else
        {
            Debug.LogError("PergolaAutoFeet save file v " + vFile.ToString("0.0") + " not supported by this version of ONESHOT 3D");
        }
    }

    public void Save(BinaryWriter buf)
    {
        // Layout: version, mode, height, light range, pivot position, bays, feet, designer
        // function records, option type names, then option data. The feet's go3D and each bay's
        // Pos3D are not written; Generate rebuilds both after loading.
        buf.Write(VersionSaveFile);

        buf.Write((Int32)Mode);

        buf.Write(Height);
        buf.Write(LightRange);

        Vector3 pivotPos = transform.Find("pivot").localPosition;
        buf.Write(pivotPos.x);
        buf.Write(pivotPos.y);
        buf.Write(pivotPos.z);

        //BAYS
        buf.Write(BaysDict.Count);
        foreach (KeyValuePair<string, Bay> item in BaysDict)
        {
            item.Value.Save(buf);
        }

        //Feet
        buf.Write(FeetsDict.Count);
        foreach (KeyValuePair<string, Feet> item in FeetsDict)
        {
            item.Value.Save(buf);
        }

        // GetComponentsInChildren includes this object as well as its children, so every
        // Function_PergolaDesigner in the hierarchy is written.
        Function_PergolaDesigner[] listFunctionConfigurationGeneralPergola = GetComponentsInChildren<Function_PergolaDesigner>();
        buf.Write(listFunctionConfigurationGeneralPergola.Length);
        foreach (Function_PergolaDesigner functionConfigurationGeneralPergola in listFunctionConfigurationGeneralPergola)
        {
            buf.Write(functionConfigurationGeneralPergola.GetPrivateName());
            functionConfigurationGeneralPergola.Save(buf);
        }

        //TYPES
        buf.Write(Options.Count);
        foreach (object pergolaAutoFeet in Options)
        {
            // Type names come from Type.ToString(), the form that Load passes to
            // GetComponent(string).
            string typeName = pergolaAutoFeet.GetType().ToString();
            buf.Write(typeName);
        }

        //CONF
        foreach (object pergolaAutoFeet in Options)
        {
            ((IPergolaAutoFeet)pergolaAutoFeet).SaveOption(buf);
        }
    }

    public void SetGUIItem(GUIItemV2 guiItem)
    {

    }

    public void SetUI(FunctionUI_OS3D ui)
    {

    }

    /// <summary>
    /// Flattens the configuration into a positional list that SetConfig reads back with a running
    /// index, so both must add and read the same items in the same order. The frame material goes
    /// in as a reference, and each option's config is added as a nested list.
    /// </summary>
    public ArrayList GetConfig()
    {
        var config = new ArrayList();

        config.Add(Mode);

        config.Add(Height);
        config.Add(LightRange);

        config.Add(MatFrame);

        config.Add(BaysDict.Count);
        foreach (KeyValuePair<string, Bay> item in BaysDict)
        {
            Bay bay = item.Value;
            // Per bay: Active, Index, PosW, PosD, Width, Depth, the feet count, then that many
            // feet names. Pos3D is left out because Generate recomputes it.
            config.Add(bay.Active);
            config.Add(bay.Index);
            config.Add(bay.PosW);
            config.Add(bay.PosD);
            config.Add(bay.Width);
            config.Add(bay.Depth);
            config.Add(bay.ListFeet.Count);
            foreach (string feetName in bay.ListFeet)
            {
                config.Add(feetName);
            }
        }

        config.Add(FeetsDict.Count);
        foreach (KeyValuePair<string, Feet> item in FeetsDict)
        {
            Feet feet = item.Value;
            // Per foot: Hidden, PosW, PosD, Elevation, DeltaPosition. The name is not stored
            // because it follows from the position.
            config.Add(feet.Hidden);
            config.Add(feet.PosW);
            config.Add(feet.PosD);
            config.Add(feet.Elevation);
            config.Add(feet.DeltaPosition);
        }

        //TYPES
        config.Add(Options.Count);
        foreach (IPergolaAutoFeet pergolaAutoFeet in Options)
        {
            config.Add(pergolaAutoFeet.GetType().ToString());
        }

        //CONF
        foreach (IPergolaAutoFeet pergolaAutoFeet in Options)
        {
            config.Add(pergolaAutoFeet.GetConfig());
        }

        return config;
    }

    public void SetConfig(ArrayList config)
    {
        // Running read position. Every branch below must move it on by exactly the number of items
        // it would have read, even when it throws the value away.
        int i = 0;

        Mode = (PergolaMode)config[i++];

        Height = (float)config[i++];
        LightRange = (float)config[i++];

        // While swapping, the stored material slot is skipped so the current frame material is
        // kept.
        if (PC.objObjInteraction.IsSwapping)
        {
            i++;
        }
        else
        {
            MatFrame = (Material)config[i++];
        }

        //FORCE SINGLE BAY FOR BIO 120
        if (transform.name.ToUpper().StartsWith("BIO120"))
        {
            // Objects whose name starts with "BIO120", in any case, are forced into single-bay
            // mode whatever the list says.
            Mode = PergolaMode.SingleBay;
        }

        int nbOfBays = (int)config[i++];
        BaysDict.Clear();
        for (int j = 0; j < nbOfBays; j++)
        {
            Bay bay = new Bay();
            bay.Active = (bool)config[i++];
            bay.Index = (int)config[i++];
            bay.PosW = (int)config[i++];
            bay.PosD = (int)config[i++];
            bay.Width = (float)config[i++];
            bay.Depth = (float)config[i++];
            // In SingleBay mode bays are still read, so the index moves on, but they are not kept.
            // BaysDict then stays empty and Generate creates the default bay.
            if (Mode != PergolaMode.SingleBay)
            {
                BaysDict[bay.Name] = bay;
            }

            // The feet names of a bay that was not kept are still consumed, so the index stays in
            // step.
            int nbOfBayFeet = (int)config[i++];
            for (int k = 0; k < nbOfBayFeet; k++)
            {
                bay.ListFeet.Add((string)config[i++]);
            }
        }

        int nbOfFeet = (int)config[i++];
        FeetsDict.Clear();
        for (int j = 0; j < nbOfFeet; j++)
        {
            Feet feet = new Feet();
            feet.Hidden = (bool)config[i++];
            // Feet positions are half-step floats, unlike bay positions, so these casts must stay
            // float.
            feet.PosW = (float)config[i++];
            feet.PosD = (float)config[i++];
            feet.Elevation = (float)config[i++];
            feet.DeltaPosition = (float)config[i++];
            if (Mode != PergolaMode.SingleBay)
            {
                FeetsDict[feet.Name] = feet;
            }
        }

        int nbOfOptions = (int)config[i++];
        string[] optionsNames = new string[nbOfOptions];
        for (int j = 0; j < nbOfOptions; j++)
        {
            optionsNames[j] = (string)config[i++];
        }

        foreach (string optName in optionsNames)
        {
            //FORCE NO OPENINGS OPTION
            if (optName == "Blade_PAF2" || optName == "Blade_PAF3")
            {
                // These two option names are skipped by consuming their nested list without
                // applying it, so the options keep their current settings.
                i++;
                continue;
            }

            if (!GetComponent(optName))
            {
                // A listed option with no matching component is skipped the same way, keeping
                // later options aligned.
                Debug.LogError("TODO: AddComponent " + optName);
                i++;
                continue;
            }

            ((IPergolaAutoFeet)GetComponent(optName)).SetConfig((ArrayList)config[i++]);
        }

        // Rebuilds from scratch so the scene matches the new dictionaries.
        GenerateCR(true);
    }

    #endregion

    /// <summary>
    /// Reports whether removing bay would leave another active bay with no active neighbour. It
    /// counts each active bay's active neighbours at the four grid offsets; a bay whose only
    /// neighbour is bay gives true. With three bays A-B-C in a row, checking B finds that A's only
    /// neighbour is B, so the result is true. Checking A gives false: B has two neighbours, and C's
    /// one neighbour is not A. With two or fewer active bays, or a null bay, the result is false.
    /// </summary>
    private bool HasIsolatedBay(Bay bay)
    {
        int nbOfActiveBays = 0;
        foreach (KeyValuePair<string, Bay> item1 in BaysDict)
        {
            nbOfActiveBays += item1.Value.Active ? 1 : 0;
        }

        if (bay != null && nbOfActiveBays > 2)
        {
            foreach (KeyValuePair<string, Bay> item1 in BaysDict)
            {
                Bay bay1 = item1.Value;
                if (bay1.Active)
                {
                    bool hasBayRef = false;
                    int nbOfActiveNeighBayRef = 0;

                    Bay bayNorth = GetBay(bay1.PosW, bay1.PosD + 1, true);
                    if (bayNorth != null)
                    {
                        nbOfActiveNeighBayRef++;
                        // Bays are compared by Index here, so indices must be unique.
                        if (bayNorth.Index == bay.Index)
                        {
                            hasBayRef = true;
                        }
                    }

                    Bay bayEast = GetBay(bay1.PosW, bay1.PosD - 1, true);
                    if (bayEast != null)
                    {
                        nbOfActiveNeighBayRef++;
                        if (bayEast.Index == bay.Index)
                        {
                            hasBayRef = true;
                        }
                    }

                    Bay baySouth = GetBay(bay1.PosW + 1, bay1.PosD, true);
                    if (baySouth != null)
                    {
                        nbOfActiveNeighBayRef++;
                        if (baySouth.Index == bay.Index)
                        {
                            hasBayRef = true;
                        }
                    }

                    Bay bayWest = GetBay(bay1.PosW - 1, bay1.PosD, true);
                    if (bayWest != null)
                    {
                        nbOfActiveNeighBayRef++;
                        if (bayWest.Index == bay.Index)
                        {
                            hasBayRef = true;
                        }
                    }

                    if (hasBayRef && nbOfActiveNeighBayRef == 1)
                        return true;
                }
            }
        }
        return false;
    }

    /// <summary>
    /// Returns the bay one row north (PosD + 1) and creates it only if no bay, active or not, is
    /// there. An existing inactive bay is returned as it is, without being reactivated. A new bay
    /// takes Index = BaysDict.Count, which is the next free index as long as indices run
    /// 0..Count-1. It takes its column's width and the depth already used by that row, or the
    /// source bay's depth when the row is empty (GetDepthValueInWidth returns 0).
    /// </summary>
    public Bay CreateNorthBay(Bay bay)
    {
        Bay bayNorth = GetBay(bay.PosW, bay.PosD + 1, false);
        if (bayNorth == null)
        {
            bayNorth = new Bay();
            bayNorth.Index = BaysDict.Count;
            bayNorth.PosW = bay.PosW;
            bayNorth.PosD = bay.PosD + 1;
            bayNorth.Width = GetWidthValueInDepth(bay.PosW);
            float northRowDepth = GetDepthValueInWidth(bayNorth.PosD);
            bayNorth.Depth = northRowDepth > 0 ? northRowDepth : bay.Depth;
            BaysDict[bayNorth.Name] = bayNorth;
        }
        return bayNorth;
    }

    /// <summary>
    /// Mirror of CreateNorthBay for the row to the south (PosD - 1).
    /// </summary>
    public Bay CreateSouthBay(Bay bay)
    {
        Bay baySouth = GetBay(bay.PosW, bay.PosD - 1, false);
        if (baySouth == null)
        {
            baySouth = new Bay();
            baySouth.Index = BaysDict.Count;
            baySouth.PosW = bay.PosW;
            baySouth.PosD = bay.PosD - 1;
            baySouth.Width = GetWidthValueInDepth(bay.PosW);
            float southRowDepth = GetDepthValueInWidth(baySouth.PosD);
            baySouth.Depth = southRowDepth > 0 ? southRowDepth : bay.Depth;
            BaysDict[baySouth.Name] = baySouth;
        }
        return baySouth;
    }

    /// <summary>
    /// Column version. The new bay keeps the source bay's depth because it sits in the same row,
    /// and takes the width of column PosW + 1, or the source column's width when that column is
    /// empty. Example: a source in column 0 of width 3.55 with column 1 empty gives 3.55.
    /// </summary>
    public Bay CreateEastBay(Bay bay)
    {
        Bay bayEast = GetBay(bay.PosW + 1, bay.PosD, false);
        if (bayEast == null)
        {
            bayEast = new Bay();
            bayEast.Index = BaysDict.Count;
            bayEast.PosW = bay.PosW + 1;
            bayEast.PosD = bay.PosD;
            float eastColumnWidth = GetWidthValueInDepth(bayEast.PosW);
            bayEast.Width = eastColumnWidth > 0 ? eastColumnWidth : GetWidthValueInDepth(bay.PosW);
            bayEast.Depth = bay.Depth;
            BaysDict[bayEast.Name] = bayEast;
        }
        return bayEast;
    }

    /// <summary>
    /// Mirror of CreateEastBay for column PosW - 1.
    /// </summary>
    public Bay CreateWestBay(Bay bay)
    {
        Bay bayWest = GetBay(bay.PosW - 1, bay.PosD, false);
        if (bayWest == null)
        {
            bayWest = new Bay();
            bayWest.Index = BaysDict.Count;
            bayWest.PosW = bay.PosW - 1;
            bayWest.PosD = bay.PosD;
            float westColumnWidth = GetWidthValueInDepth(bayWest.PosW);
            bayWest.Width = westColumnWidth > 0 ? westColumnWidth : GetWidthValueInDepth(bay.PosW);
            bayWest.Depth = bay.Depth;
            BaysDict[bayWest.Name] = bayWest;
        }
        return bayWest;
    }

    /// <summary>
    /// Builds a throwaway Bay only to compute the dictionary key for the position. With onlyActive
    /// set, an inactive bay counts as missing.
    /// </summary>
    public Bay GetBay(int idxW, int idxD, bool onlyActive = true)
    {
        Bay tempBay = new Bay();
        tempBay.PosW = idxW;
        tempBay.PosD = idxD;

        if (BaysDict.ContainsKey(tempBay.Name))
        {
            Bay bay = BaysDict[tempBay.Name];
            return onlyActive ? (bay.Active ? bay : null) : bay;
        }
        return null;
    }

    public Bay GetBay(string nameBay, bool onlyActive)
    {
        if (BaysDict.ContainsKey(nameBay))
        {
            Bay bay = BaysDict[nameBay];
            return onlyActive ? (bay.Active ? bay : null) : bay;
        }
        return null;
    }

    /// <summary>
    /// A bay with no active neighbour cannot be destroyed, which also protects the last remaining
    /// bay. Otherwise removal is allowed only if it strands no other bay.
    /// </summary>
    public bool CanDestroyBay(Bay bay)
    {
        if (GetBay(bay.PosW, bay.PosD + 1, true) == null
            && GetBay(bay.PosW, bay.PosD - 1, true) == null
            && GetBay(bay.PosW + 1, bay.PosD, true) == null
            && GetBay(bay.PosW - 1, bay.PosD, true) == null)
        {
            return false;
        }
        return !HasIsolatedBay(bay);
    }

    /// <summary>
    /// Only deactivates the bay. It stays in BaysDict, so its Index and grid slot remain taken and
    /// Generate skips it. The isolation test lives only in CanDestroyBay; this method repeats just
    /// the neighbour test.
    /// </summary>
    public void DestroyBay(Bay bay)
    {
        if (GetBay(bay.PosW, bay.PosD + 1, true) == null
            && GetBay(bay.PosW, bay.PosD - 1, true) == null
            && GetBay(bay.PosW + 1, bay.PosD, true) == null
            && GetBay(bay.PosW - 1, bay.PosD, true) == null)
        {
            return;
        }
        bay.Active = false;
    }

    /// <summary>
    /// Maps an option or foot name to the side of bay it belongs to. A name with three
    /// '_'-separated parts returns "_" plus its last part. Otherwise the first part's eight
    /// characters are read as the four-digit W and D codes of Feet.Name and turned back into tenths
    /// (codes of 5000 or more are negative, so 9995 means -5). These are compared with the bay
    /// position × 10. Example: bay (0,0) and "99950005" give deltaW -5 and deltaD 5, which is
    /// NorthWestSide. Unmatched offsets or codes that do not parse give null.
    /// </summary>
    public string GetOptionSide(Bay bay, string nameOption)
    {
        if (string.IsNullOrEmpty(nameOption))
            return null;

        string[] tempName = nameOption.Split('_');
        if (tempName.Length == 3)
        {
            return "_" + tempName[2];
        }

        string sw = tempName[0].Substring(0, 4);
        string sd = tempName[0].Substring(4, 4);

        if (int.TryParse(sw, out int posW) && int.TryParse(sd, out int posD))
        {
            if (posW >= 5000) posW -= 10000;
            float deltaW = posW - bay.PosW * 10;

            if (posD >= 5000) posD -= 10000;
            float deltaD = posD - bay.PosD * 10;

            if (deltaW.Equals(-5) && deltaD.Equals(5))
            {
                return NorthWestSide;
            }
            if (deltaW.Equals(0) && deltaD.Equals(5))
            {
                return NorthSide;
            }
            if (deltaW.Equals(5) && deltaD.Equals(5))
            {
                return NorthEastSide;
            }
            if (deltaW.Equals(5) && deltaD.Equals(0))
            {
                return EastSide;
            }
            if (deltaW.Equals(5) && deltaD.Equals(-5))
            {
                return SouthEastSide;
            }
            if (deltaW.Equals(0) && deltaD.Equals(-5))
            {
                return SouthSide;
            }
            if (deltaW.Equals(-5) && deltaD.Equals(-5))
            {
                return SouthWestSide;
            }
            if (deltaW.Equals(-5) && deltaD.Equals(0))
            {
                return WestSide;
            }

            return null;
        }

        return null;
    }

    /// <summary>
    /// Scans the grid and stores, per column, the width of a bay found there and, per row, its
    /// depth. Values are overwritten rather than added, so each column and row counts once, and the
    /// two sums give the overall footprint. Inactive bays count too. Example: columns of widths
    /// 3.55 and 3.0 in one row of depth 3.25 give (6.55, 3.25).
    /// </summary>
    private Vector2 GetPergolaSize()
    {
        // Index k + CLimit maps grid positions -20..19 to slots 0..39.
        float[] wsum = new float[2 * CLimit];
        float[] dsum = new float[2 * CLimit];

        Bay tempBay = new Bay();
        for (int i = -20; i < CLimit; i++)
        {
            for (int j = -20; j < CLimit; j++)
            {
                tempBay.PosW = j;
                tempBay.PosD = i;
                if (BaysDict.ContainsKey(tempBay.Name))
                {
                    wsum[j + CLimit] = BaysDict[tempBay.Name].Width;
                    dsum[i + CLimit] = BaysDict[tempBay.Name].Depth;
                }
            }
        }

        Vector2 v2 = Vector2.zero;
        foreach (float w in wsum)
            v2.x += w;

        foreach (float d in dsum)
            v2.y += d;

        return v2;
    }

    /// <summary>
    /// Returns the width of the first bay found in column n, scanning rows from -20 upward, or 0
    /// when the column is empty; callers treat 0 as "no such column yet". This works because all
    /// bays in a column share one width.
    /// </summary>
    private float GetWidthValueInDepth(int n)
    {
        Bay tempBay = new Bay();
        for (int i = -20; i < CLimit; i++)
        {
            tempBay.PosW = n;
            tempBay.PosD = i;
            if (BaysDict.ContainsKey(tempBay.Name))
            {
                return BaysDict[tempBay.Name].Width;
            }
        }
        return 0;
    }

    /// <summary>
    /// Sets the depth of every bay in row posD, active or not, which keeps the rule that a row
    /// shares one depth. Nothing is rebuilt here, so the scene changes only after a Generate call.
    /// </summary>
    public void ResizeDepthInWidth(int posD, float value)
    {
        Bay tempBay = new Bay();
        for (int i = -20; i < CLimit; i++)
        {
            tempBay.PosW = i;
            tempBay.PosD = posD;

            if (BaysDict.ContainsKey(tempBay.Name))
            {
                BaysDict[tempBay.Name].Depth = value;
            }
        }
    }

    /// <summary>
    /// Row counterpart of GetWidthValueInDepth: returns the depth of the first bay found in row n,
    /// or 0 when the row is empty.
    /// </summary>
    private float GetDepthValueInWidth(int n)
    {
        Bay tempBay = new Bay();
        for (int i = -20; i < CLimit; i++)
        {
            tempBay.PosW = i;
            tempBay.PosD = n;
            if (BaysDict.ContainsKey(tempBay.Name))
            {
                return BaysDict[tempBay.Name].Depth;
            }
        }
        return 0;
    }

    /// <summary>
    /// Sets the width of every bay in column posW, which keeps columns uniform; the change shows
    /// only after a Generate call.
    /// </summary>
    public void ResizeWidthInDepth(int posW, float value)
    {
        Bay tempBay = new Bay();
        for (int j = -20; j < CLimit; j++)
        {
            tempBay.PosW = posW;
            tempBay.PosD = j;

            if (BaysDict.ContainsKey(tempBay.Name))
            {
                BaysDict[tempBay.Name].Width = value;
            }
        }
    }

    /// <summary>
    /// Adds a pair of cross beams through the middle of bay, unless a beam of that orientation
    /// already exists. With orientation true the beams run along the depth (length Depth - 0.01)
    /// and sit on either side of the centre in x; with false they run along the width and sit on
    /// either side in z. Lengths are multiplied by 10, the same factor the frame beams use.
    /// Generate calls RemoveAllBeams for every active bay, so these beams do not survive a later
    /// build.
    /// </summary>
    public void CreateBeam(Bay bay, bool orientation)
    {
        if (bay == null || HasBeam(bay, orientation))
            return;

        float lx = bay.Depth - 0.01f;
        float lz = bay.Width - 0.01f;
        // The beams sit half a beam height above Height, level with the frame beams.
        float h = Height + beamSizeH / 2;
        // deltaRef is the centre of the bay relative to its Pos3D corner.
        var deltaRef = new Vector3(bay.Width / 2, 0, bay.Depth / 2);

        if (orientation)
        {
            Vector3 size = new Vector3(lx, 0.1f, 0.1f) * 10f;

            //FRONT
            string nameBeam1 = bay.Name + "_beam1";
            Transform beam1 = RootFrame.Find(nameBeam1);
            if (beam1 == null)
            {
                beam1 = Instantiate(MeshBeam).transform;
                beam1.gameObject.AddComponent<TagSelection>();

                beam1.name = nameBeam1;
                beam1.parent = RootFrame;
                beam1.GetComponent<Renderer>().material = MatFrame;
            }
            beam1.localPosition = bay.Pos3D + deltaRef + new Vector3(beamSizeW / 2, h, 0);
            beam1.localEulerAngles = new Vector3(0, 90, 0);
            beam1.localScale = size;

            //BACK
            string nameBeam2 = bay.Name + "_beam2";
            Transform beam2 = RootFrame.Find(nameBeam2);
            if (beam2 == null)
            {
                beam2 = Instantiate(MeshBeam).transform;
                beam2.gameObject.AddComponent<TagSelection>();

                beam2.name = nameBeam2;
                beam2.parent = RootFrame;
                beam2.GetComponent<Renderer>().material = MatFrame;
            }
            beam2.localPosition = bay.Pos3D + deltaRef + new Vector3(-beamSizeW / 2, h, 0);
            beam2.localEulerAngles = new Vector3(0, 270, 0);
            beam2.localScale = size;
        }
        else
        {
            Vector3 size = new Vector3(lz, 0.1f, 0.1f) * 10f;

            //FRONT
            string nameBeam3 = bay.Name + "_beam3";
            Transform beam3 = RootFrame.Find(nameBeam3);
            if (beam3 == null)
            {
                beam3 = Instantiate(MeshBeam).transform;
                beam3.gameObject.AddComponent<TagSelection>();

                beam3.name = nameBeam3;
                beam3.parent = RootFrame;
                beam3.GetComponent<Renderer>().material = MatFrame;
            }
            beam3.localPosition = bay.Pos3D + deltaRef + new Vector3(0, h, beamSizeW / 2);
            beam3.localEulerAngles = new Vector3(0, 0, 0);
            beam3.localScale = size;

            //BACK
            string nameBeam4 = bay.Name + "_beam4";
            Transform beam4 = RootFrame.Find(nameBeam4);
            if (beam4 == null)
            {
                beam4 = Instantiate(MeshBeam).transform;
                beam4.gameObject.AddComponent<TagSelection>();

                beam4.name = nameBeam4;
                beam4.parent = RootFrame;
                beam4.GetComponent<Renderer>().material = MatFrame;
            }
            beam4.localPosition = bay.Pos3D + deltaRef + new Vector3(0, h, -beamSizeW / 2);
            beam4.localEulerAngles = new Vector3(0, 180, 0);
            beam4.localScale = size;
        }

        //Force show hide feet
        if (Mode == PergolaMode.DoubleBay)
        {
            // GetFeetBySide looks the foot up by position, so these lookups depend on BuildFeet
            // having already run for this bay.
            Feet feetNorth = GetFeetBySide(bay, NorthSide);
            Feet feetSouth = GetFeetBySide(bay, SouthSide);
            Feet feetEast = GetFeetBySide(bay, EastSide);
            Feet feetWest = GetFeetBySide(bay, WestSide);

            if (bay.Width * bay.Depth >= DoubleBayAreaLimit)
            {
                if (!DoubleBayAreaLimitReached)
                {
                    DoubleBayAreaLimitReached = true;
                    if (orientation)
                    {
                        feetNorth.Hidden = false;
                        feetSouth.Hidden = false;
                        feetEast.Hidden = true;
                        feetWest.Hidden = true;
                    }
                    else
                    {
                        feetNorth.Hidden = true;
                        feetSouth.Hidden = true;
                        feetEast.Hidden = false;
                        feetWest.Hidden = false;
                    }
                }
            }
            else if (DoubleBayAreaLimitReached)
            {
                DoubleBayAreaLimitReached = false;
                if (orientation)
                {
                    feetNorth.Hidden = true;
                    feetSouth.Hidden = true;
                }
                else
                {
                    feetEast.Hidden = true;
                    feetWest.Hidden = true;
                }
            }

            Vector4 nsew = GetBayOffset(bay);
            BuildFeet(bay, nsew);
        }
    }

    #region BUILD

    private void Init()
    {

    }

    /// <summary>
    /// Destroys every object under the frame and lets each option clear its own objects. Gizmos
    /// under RootGizmo are left alone.
    /// </summary>
    public void Clear()
    {
        //set all Feet as undefined
        foreach (KeyValuePair<string, Feet> item in FeetsDict)
        {
            // The go3D references are dropped first so BuildSingleFeet instantiates new feet
            // instead of reusing destroyed objects; the Feet data itself stays.
            var f = item.Value;
            if (f.go3D != null)
            {
                f.go3D = null;
            }
        }

        // The children are copied to a list first, because destroying them while walking the
        // transform would change the collection being walked.
        List<GameObject> gos = new List<GameObject>();

        foreach (Transform child in RootFrame)
        {
            gos.Add(child.gameObject);
        }

        foreach (GameObject go in gos)
        {
            UnityEngine.Object.DestroyImmediate(go);
        }

        foreach (IPergolaAutoFeet option in Options)
        {
            option.Clear();
        }
    }

    //Rebuild
    public void Rebuild(bool reset)
    {
        // Handler for the rebuild event; it does the same as GenerateCR.
        StartCoroutine(Generate(reset));
    }

    /// <summary>
    /// Starts Generate as a coroutine on this component. With rebuild true existing objects are
    /// destroyed first; with false they are found again by name and updated.
    /// </summary>
    public void GenerateCR(bool rebuild = true)
    {
        StartCoroutine(Generate(rebuild));
    }

    /// <summary>
    /// Stops runs from overlapping. A request made while a run is in progress is dropped, not
    /// queued, so a change made during an asset bundle wait may need another call.
    /// </summary>
    private bool _isGenerating;

    public IEnumerator Generate(bool rebuild)
    {
        if (_isGenerating)
            yield break;

        _isGenerating = true;

        if (rebuild)
        {
            Clear();
        }

        // Gizmos are hidden during the build and shown again at the end with the stored type and
        // sides, so they follow the rebuilt bay.
        bool oldShowGizmos = DisplayBayGizmos;
        if (oldShowGizmos)
        {
            ShowBayGizmos(TypeBayGizmos, false, Vector4.zero);
        }

        // With no bays at all, a 3.55 × 3.25 bay is created at grid (0,0) with Index 0, the height
        // is reset to 2.5 and the area flag is cleared.
        if (BaysDict.Count == 0)
        {
            //Default Bay Frame
            Bay defaultBay = new Bay();
            defaultBay.Index = 0;
            defaultBay.PosW = 0;
            defaultBay.PosD = 0;
            defaultBay.Width = 3.55f;
            defaultBay.Depth = 3.25f;

            BaysDict[defaultBay.Name] = defaultBay;

            Height = 2.5f;

            DoubleBayAreaLimitReached = false;
        }

        // Looks up the "frame" entry of the Frame function's material configuration in its colour
        // chart. When that entry is a material whose file name does not prefix the current
        // material's name, the named material is loaded from this object's library asset bundle
        // and replaces MatFrame before anything is built.
        Function_PergolaDesigner frameMaterialFunction = GetFuncPD("Frame");
        var matsConfig = frameMaterialFunction.GetMaterialsConfiguration(false);
        if (matsConfig != null && matsConfig.ContainsKey("frame"))
        {
            var chartValue = frameMaterialFunction.ColorChart != null ? frameMaterialFunction.ColorChart.ContainsKey(matsConfig["frame"]) ? frameMaterialFunction.ColorChart[matsConfig["frame"]] : null : null;
            if (chartValue != null)
            {
                if (chartValue.Type == Function_PergolaDesigner.ColorChartType.Material && !MatFrame.name.StartsWith(chartValue.FileName))
                {
                    switch (chartValue.Type)
                    {
                        case Function_PergolaDesigner.ColorChartType.Material:
                            OSLib library = GetComponent<ObjData>().ObjectModel.GetLibrary();
                            yield return UsefulFunctions.LoadAssetBundle(library.AssetBundlePath, library.Version);

                            // Waits frame by frame until the shared loader reports it is done,
                            // then reads its result.
                            while (UsefulFunctions.isLoadingAssetBundle)
                                yield return new WaitForEndOfFrame();

                            AssetBundle assetBundle = UsefulFunctions.LoadedAssetBundle;
                            if (assetBundle != null)
                            {
                                var newMat = assetBundle.LoadAsset<Material>(chartValue.FileName);
                                if (newMat != null)
                                {
                                    MatFrame = newMat;
                                    ObjData.FixShader(MatFrame, null);
                                }
                                // The bundle is unloaded after the swap; MatFrame keeps the loaded
                                // material.
                                yield return UsefulFunctions.UnloadAssetBundle(assetBundle);
                            }
                            break;
                    }
                }
            }
        }

        foreach (KeyValuePair<string, Bay> item in BaysDict)
        {
            Bay bay = item.Value;

            if (bay.Active)
            {
                //Pivot
                Vector3 pos3D = Vector3.zero;
                // Pos3D sums the widths of the columns between 0 and PosW and the depths of the
                // rows between 0 and PosD, negative on the negative side. Example: PosW = 2 with
                // columns 0 and 1 of widths 3.55 and 3.0 gives x = 6.55, and PosW = -1 gives x =
                // -width(-1). Widths come from any bay in the column, so inactive bays still hold
                // their column open.
                for (int w = -1; w >= bay.PosW; w--)
                {
                    pos3D.x -= this.GetWidthValueInDepth(w);
                }
                for (int w = 0; w < bay.PosW; w++)
                {
                    pos3D.x += this.GetWidthValueInDepth(w);
                }
                for (int d = -1; d >= bay.PosD; d--)
                {
                    pos3D.z -= this.GetDepthValueInWidth(d);
                }
                for (int d = 0; d < bay.PosD; d++)
                {
                    pos3D.z += this.GetDepthValueInWidth(d);
                }
                bay.Pos3D = pos3D;

                // nsew marks each side as open (1) or shared with an active neighbour (0.5); the
                // frame, the feet and every option receive it.
                Vector4 nsew = GetBayOffset(bay);
                BuildFrame(bay, nsew);

                BuildFeet(bay, nsew);

                //Remove Beams
                RemoveAllBeams(bay);

                // Cross beams from CreateBeam have just been removed. Each option's Build is
                // started as its own coroutine and is not awaited here.
                foreach (IPergolaAutoFeet option in Options)
                {
                    StartCoroutine(option.Build(bay, nsew));
                }
            }
        }

        // Moves the pivot by the horizontal gap between its position and the centre of its bounds,
        // then moves this object back by the same amount. The built geometry stays where it is in
        // the world, while this object's origin shifts by that gap toward the centre. The vertical
        // part is zeroed, so heights are untouched.
        Bounds bounds = ObjBehav.CalculateBoundingBox(RootPivot.gameObject, false, false);
        Vector3 center = RootPivot.localToWorldMatrix.MultiplyPoint(bounds.center);
        Vector3 delta = (RootPivot.position - center);
        delta.y = 0;
        RootPivot.position += delta;
        transform.position -= delta;

        //check selected bay
        if (GetSelectedBay() == null)
        {
            // Reached only when GetSelectedBay found no bay at all; the selection falls back to
            // index 0.
            SelectedBayIndex = 0;
        }

        if (oldShowGizmos)
        {
            ShowBayGizmos(TypeBayGizmos, true, DisplayBayGizmosNSEW);
        }

        // The Highlighter, when present, reinitialises its materials because the renderers under
        // this object may have been replaced.
        ReinitHighlightingSystem();

        _isGenerating = false;
    }

    /// <summary>
    /// Returns the world point half the pergola footprint away from this object's origin; a 6.55 ×
    /// 3.25 footprint gives local (3.275, 0, 1.625).
    /// </summary>
    public Vector3 GetPivot()
    {
        var size = GetPergolaSize() / 2;
        return transform.TransformPoint(new Vector3(size.x, 0, size.y));
    }

    /// <summary>
    /// Builds or updates the eight feet around bay and records each foot's name once in the bay's
    /// ListFeet. The four corners have both offsets at ±0.5; the four edge midpoints have one
    /// offset at 0. Offsets are in grid units, so a foot on a shared edge or corner gets the same
    /// key from each bay and exists only once.
    /// </summary>
    public void BuildFeet(Bay bay, Vector4 nsew)
    {
        var feetN = BuildSingleFeet(bay, -0.5f, 0.5f, nsew);
        if (!bay.ListFeet.Contains(feetN.Name))
            bay.ListFeet.Add(feetN.Name);

        var feetNE = BuildSingleFeet(bay, 0.5f, 0.5f, nsew);
        if (!bay.ListFeet.Contains(feetNE.Name))
            bay.ListFeet.Add(feetNE.Name);

        var feetSE = BuildSingleFeet(bay, 0.5f, -0.5f, nsew);
        if (!bay.ListFeet.Contains(feetSE.Name))
            bay.ListFeet.Add(feetSE.Name);

        var feetS = BuildSingleFeet(bay, -0.5f, -0.5f, nsew);
        if (!bay.ListFeet.Contains(feetS.Name))
            bay.ListFeet.Add(feetS.Name);

        var feetE = BuildSingleFeet(bay, 0f, 0.5f, nsew);
        if (!bay.ListFeet.Contains(feetE.Name))
            bay.ListFeet.Add(feetE.Name);

        var feetNW = BuildSingleFeet(bay, 0.5f, 0, nsew);
        if (!bay.ListFeet.Contains(feetNW.Name))
            bay.ListFeet.Add(feetNW.Name);

        var feetSW = BuildSingleFeet(bay, 0, -0.5f, nsew);
        if (!bay.ListFeet.Contains(feetSW.Name))
            bay.ListFeet.Add(feetSW.Name);

        var feetW = BuildSingleFeet(bay, -0.5f, 0, nsew);
        if (!bay.ListFeet.Contains(feetW.Name))
            bay.ListFeet.Add(feetW.Name);
    }

    /// <summary>
    /// Finds or creates the foot at the bay position plus (deltaW, deltaD), gives it a scene object
    /// if it has none, then places, scales and colours it. Position and material are recomputed on
    /// every call, so a foot shared by several bays ends up where the last bay to build it puts it.
    /// </summary>
    private Feet BuildSingleFeet(Bay bay, float deltaW, float deltaD, Vector4 nsew)
    {
        Feet feet;
        Feet f = new Feet();
        f.PosW = bay.PosW + deltaW;
        f.PosD = bay.PosD + deltaD;
        if (!FeetsDict.ContainsKey(f.Name))
        {
            feet = new Feet();
            feet.PosW = f.PosW;
            feet.PosD = f.PosD;
            //corners or side
            feet.Hidden = Mathf.Round(deltaW).Equals(deltaW) || Mathf.Round(deltaD).Equals(deltaD);

            FeetsDict[feet.Name] = feet;
        }
        else
        {
            feet = FeetsDict[f.Name];
        }

        // A new foot object starts with its renderer off; the visibility rule below turns it on
        // when needed.
        if (feet.go3D == null)
        {
            GameObject feetGO = Instantiate(MeshFeet);
            feetGO.name = feet.Name + "_feet";
            feetGO.transform.parent = RootFrame;

            feet.go3D = feetGO;
            feet.go3D.GetComponent<Renderer>().enabled = false;
        }

        feet.go3D.GetComponent<Renderer>().material = MatFrame;

        // f1..f4 are the north, south, east and west factors: 0 on an open side and 0.5 where an
        // active neighbour shares the side. They push the foot outward by that fraction of
        // feetSize, so a shared foot sits on the common edge.
        float f1 = 1f - nsew.x;
        float f2 = 1f - nsew.y;
        float f3 = 1f - nsew.z;
        float f4 = 1f - nsew.w;

        // At a corner, a diagonal neighbour also moves the foot half a foot size along both axes.
        // For example, the corner at (-0.5, 0.5) with an active bay at (PosW - 1, PosD + 1) gets
        // f1 = f4 = 0.5.
        var nswscorners = GetBayOffsetCorners(bay);
        if (deltaD.Equals(0.5f))
        {
            if(deltaW.Equals(-0.5f))
            {
                if (!nswscorners.x.Equals(1f))
                {
                    f1 = 0.5f;
                    f4 = 0.5f;
                }
            }
            else if (deltaW.Equals(0.5f))
            {
                if (!nswscorners.y.Equals(1f))
                {
                    f1 = 0.5f;
                    f3 = 0.5f;
                }
            }
        }
        else if (deltaD.Equals(-0.5f))
        {
            if (deltaW.Equals(-0.5f))
            {
                if (!nswscorners.w.Equals(1f))
                {
                    f2 = 0.5f;
                    f4 = 0.5f;
                }
            }
            else if (deltaW.Equals(0.5f))
            {
                if (!nswscorners.z.Equals(1f))
                {
                    f2 = 0.5f;
                    f3 = 0.5f;
                }
            }
        }

        // Base position from the bay's corner origin: (0.5 + delta) × size puts the foot at an
        // edge or in the middle, then half a foot size is taken off toward the inside.
        // Mathf.Sign(0) is 1, so mid-edge feet also move by -feetSize/2. The y value is the
        // midpoint between Elevation and Height.
        Vector3 localPos = new Vector3(bay.Width * (0.5f + deltaW) - Mathf.Sign(deltaW) * feetSize / 2, (Height + feet.Elevation) / 2f, bay.Depth * (0.5f + deltaD) - Mathf.Sign(deltaD) * feetSize / 2);
        // Outward shift as a multiple of feetSize: the east or west factor for x, and the north or
        // south factor for z.
        Vector3 posOffset = new Vector3((deltaW > 0.0f ? f3 : -f4) * feetSize, 0.0f, (deltaD > 0.0f ? f1 : -f2) * feetSize);
        // Mid-edge feet on the north or south edge slide between the two corner feet at deltaD
        // +0.5: x = 1.5 × feetSize + (gap - 2 × feetSize) × DeltaPosition, where gap is those
        // corners' x distance. With feetSize 0.2, gap 3.35 and DeltaPosition 0.5 this gives 0.3 +
        // 2.95 × 0.5 = 1.775. If the corners have no scene objects yet, the default x stays.
        if (deltaW.Equals(0) && !deltaD.Equals(0))
        {
            Feet feetNW = GetFeetBySide(bay, NorthWestSide);
            Feet feetNE = GetFeetBySide(bay, NorthEastSide);
            if (feetNW != null && feetNW.go3D != null && feetNE != null && feetNE.go3D != null)
            {
                var d = feetNE.go3D.transform.localPosition - feetNW.go3D.transform.localPosition;
                localPos.x = feetSize * 1.5f + (d.x - feetSize * 2) * feet.DeltaPosition;
            }
        }
        else if (!deltaW.Equals(0) && deltaD.Equals(0))
        {
            // The same rule for east and west mid-edge feet along z, between the two corner feet
            // at deltaW -0.5.
            Feet feetNW = GetFeetBySide(bay, NorthWestSide);
            Feet feetSW = GetFeetBySide(bay, SouthWestSide);
            if (feetNW != null && feetNW.go3D != null && feetSW != null && feetSW.go3D != null)
            {
                var d = feetNW.go3D.transform.localPosition - feetSW.go3D.transform.localPosition;
                localPos.z = feetSize * 1.5f + (d.z - feetSize * 2) * feet.DeltaPosition;
            }
        }

        feet.go3D.transform.localPosition = bay.Pos3D + localPos + posOffset;
        feet.go3D.transform.localRotation = Quaternion.identity;
        // The y scale grows with the span from Elevation to Height, using the same ×10 factor as
        // the beams.
        feet.go3D.transform.localScale = new Vector3(1, (Height - feet.Elevation) * 10, 1);

        var r = feet.go3D.GetComponent<MeshRenderer>();

        // A foot is selected when feet gizmos are on and it belongs to the selected bay; a
        // selected foot is always drawn, even when it is hidden.
        var selectedBay = GetSelectedBay();
        var selected = IsFeetGizmosShown && selectedBay.ListFeet.Contains(feet.Name);

        r.enabled = selected || !feet.Hidden;

        // The idle material copies the frame hue with green raised by 0.2 and clamped to 1, so it
        // stands apart from the frame.
        var c = MatFrame.GetColor("_Huetint");
        c.g = Mathf.Clamp(c.g + 0.2f, 0f, 1f);
        _idleMat.SetColor("_Huetint", c);
        if (selected)
        {
            if (feet.Hidden)
            {
                r.material = _grayedMat;
            }
            else
            {
                // Only the foot named SelectedFeet, within the bay whose Index equals
                // SelectedBayIndex, turns green.
                r.material = (bay.Index == SelectedBayIndex && feet.Name == SelectedFeet) ? _selectedMat : _idleMat;
            }
        }
        else
        {
            // A hidden, unselected foot keeps its last material, but its renderer is off.
            if (!feet.Hidden)
            {
                r.material = MatFrame;
            }
        }

        // TagSelection is added only once per object.
        if (feet.go3D.GetComponent<TagSelection>() == null)
        {
            feet.go3D.AddComponent<TagSelection>();
        }

        return feet;
    }

    /// <summary>
    /// Creates or reuses, by name, the four edge beams and four corner pieces of bay and places
    /// them relative to its Pos3D. Edge beams are inset by a beam width at each end, giving lengths
    /// Width - 2 × beamSizeW for north and south and Depth - 2 × beamSizeW for east and west,
    /// scaled ×10. With f2..f5 all 0, the offset p is zero and scaleOffset adds only 0.001 before
    /// the ×10.
    /// </summary>
    private void BuildFrame(Bay bay, Vector4 nsew)
    {
        Transform t = null;
        Vector3 scaleLength = new Vector3(bay.Width - 2 * beamSizeW, 0.1f, 0.1f);
        Vector3 scaleWidth = new Vector3(bay.Depth - 2 * beamSizeW, 0.1f, 0.1f);
        float f = feetSize / 2;
        float f2 = 0;
        float f3 = 0;
        float f4 = 0;
        float f5 = 0;

        //North
        string nameBeamN = bay.Name + "_beam_N";
        t = RootFrame.Find(nameBeamN);
        if (t == null)
        {
            t = Instantiate(MeshBeam).transform;
            t.gameObject.AddComponent<TagSelection>();

            t.name = nameBeamN;
            t.parent = RootFrame;
        }
        // The material is set again when an object is reused, so a frame material swap in Generate
        // reaches existing beams.
        t.GetComponent<Renderer>().material = MatFrame;

        // The north beam lies at z = Depth - beamSizeW/2, just inside the north edge, and is
        // turned 180°; the south, east and west beams follow the same pattern for their sides.
        Vector3 delta = new Vector3(bay.Width / 2, Height + beamSizeH / 2, bay.Depth - beamSizeW / 2);
        Vector3 p = new Vector3((f4 * f) - (f5 * f), 0, 0);
        Vector3 scaleOffset = new Vector3(f4 * feetSize + f5 * feetSize + 0.001f, 0, 0);
        t.localPosition = bay.Pos3D + delta + p;
        t.localRotation = Quaternion.identity;
        t.localEulerAngles = new Vector3(0, 180, 0);
        t.localScale = (scaleLength + scaleOffset) * 10;

        //South
        nameBeamN = bay.Name + "_beam_S";
        t = RootFrame.Find(nameBeamN);
        if (t == null)
        {
            t = Instantiate(MeshBeam).transform;
            t.gameObject.AddComponent<TagSelection>();

            t.name = nameBeamN;
            t.parent = RootFrame;
        }
        t.GetComponent<Renderer>().material = MatFrame;

        delta = new Vector3(bay.Width / 2, Height + beamSizeH / 2, beamSizeW / 2);
        p = new Vector3((f4 * f) - (f5 * f), 0, 0);
        scaleOffset = new Vector3(f4 * feetSize + f5 * feetSize + 0.001f, 0, 0);
        t.localPosition = bay.Pos3D + delta + p;
        t.localRotation = Quaternion.identity;
        t.localEulerAngles = new Vector3(0, 0, 0);
        t.localScale = (scaleLength + scaleOffset) * 10;

        //East
        nameBeamN = bay.Name + "_beam_E";
        t = RootFrame.Find(nameBeamN);
        if (t == null)
        {
            t = Instantiate(MeshBeam).transform;
            t.gameObject.AddComponent<TagSelection>();

            t.name = nameBeamN;
            t.parent = RootFrame;
        }
        t.GetComponent<Renderer>().material = MatFrame;

        delta = new Vector3(bay.Width - beamSizeW / 2, Height + beamSizeH / 2, bay.Depth / 2);
        p = new Vector3(0, 0, (f2 * f) - (f3 * f));
        scaleOffset = new Vector3(f2 * feetSize + f3 * feetSize + 0.001f, 0, 0);
        t.localPosition = bay.Pos3D + delta + p;
        t.localRotation = Quaternion.identity;
        t.localEulerAngles = new Vector3(0, 270, 0);
        t.localScale = (scaleWidth + scaleOffset) * 10;

        //West
        nameBeamN = bay.Name + "_beam_W";
        t = RootFrame.Find(nameBeamN);
        if (t == null)
        {
            t = Instantiate(MeshBeam).transform;
            t.gameObject.AddComponent<TagSelection>();

            t.name = nameBeamN;
            t.parent = RootFrame;
        }
        t.GetComponent<Renderer>().material = MatFrame;

        delta = new Vector3(beamSizeW / 2, Height + beamSizeH / 2, bay.Depth / 2);
        p = new Vector3(0, 0, (f2 * f) - (f3 * f));
        scaleOffset = new Vector3(f2 * feetSize + f3 * feetSize + 0.001f, 0, 0);
        t.localPosition = bay.Pos3D + delta + p;
        t.localRotation = Quaternion.identity;
        t.localEulerAngles = new Vector3(0, 90, 0);
        t.localScale = (scaleWidth * 10) + (scaleOffset * 10);

        //NW
        nameBeamN = bay.Name + "_beam_NW";
        t = RootFrame.Find(nameBeamN);
        if (t == null)
        {
            t = Instantiate(MeshCorner).transform;
            t.gameObject.AddComponent<TagSelection>();

            t.name = nameBeamN;
            t.parent = RootFrame;
        }
        t.GetComponent<Renderer>().material = MatFrame;

        // Corner pieces sit half a beam width in from each bay corner at beam height, each with
        // its own turn, and keep unit scale.
        delta = new Vector3(beamSizeW / 2, Height + beamSizeH / 2, bay.Depth - beamSizeW / 2);
        p = new Vector3((f4 * f) - (f5 * f), 0, (f2 * f) - (f3 * f));
        t.localPosition = bay.Pos3D + delta + p;
        t.localRotation = Quaternion.identity;
        t.localEulerAngles = new Vector3(0, 90, 0);
        t.localScale = Vector3.one;

        //NE
        nameBeamN = bay.Name + "_beam_NE";
        t = RootFrame.Find(nameBeamN);
        if (t == null)
        {
            t = Instantiate(MeshCorner).transform;
            t.gameObject.AddComponent<TagSelection>();

            t.name = nameBeamN;
            t.parent = RootFrame;
        }
        t.GetComponent<Renderer>().material = MatFrame;

        delta = new Vector3(bay.Width - beamSizeW / 2, Height + beamSizeH / 2, bay.Depth - beamSizeW / 2);
        p = new Vector3((f4 * f) - (f5 * f), 0, (f2 * f) - (f3 * f));
        t.localPosition = bay.Pos3D + delta + p;
        t.localRotation = Quaternion.identity;
        t.localEulerAngles = new Vector3(0, 180, 0);
        t.localScale = Vector3.one;

        //SW
        nameBeamN = bay.Name + "_beam_SW";
        t = RootFrame.Find(nameBeamN);
        if (t == null)
        {
            t = Instantiate(MeshCorner).transform;
            t.gameObject.AddComponent<TagSelection>();

            t.name = nameBeamN;
            t.parent = RootFrame;
        }
        t.GetComponent<Renderer>().material = MatFrame;

        delta = new Vector3(beamSizeW / 2, Height + beamSizeH / 2, beamSizeW / 2);
        p = new Vector3((f4 * f) - (f5 * f), 0, (f2 * f) - (f3 * f));
        t.localPosition = bay.Pos3D + delta + p;
        t.localRotation = Quaternion.identity;
        t.localEulerAngles = new Vector3(0, 0, 0);
        t.localScale = Vector3.one;

        //SE
        nameBeamN = bay.Name + "_beam_SE";
        t = RootFrame.Find(nameBeamN);
        if (t == null)
        {
            t = Instantiate(MeshCorner).transform;
            t.gameObject.AddComponent<TagSelection>();

            t.name = nameBeamN;
            t.parent = RootFrame;
        }
        t.GetComponent<Renderer>().material = MatFrame;

        delta = new Vector3(bay.Width - beamSizeW / 2, Height + beamSizeH / 2, beamSizeW / 2);
        p = new Vector3((f4 * f) - (f5 * f), 0, (f2 * f) - (f3 * f));
        t.localPosition = bay.Pos3D + delta + p;
        t.localRotation = Quaternion.identity;
        t.localEulerAngles = new Vector3(0, 270, 0);
        t.localScale = Vector3.one;
    }
    #endregion

    #region Tools

    /// <summary>
    /// Walks indices 0..Count-1 in order, so it depends on indices being contiguous; it returns
    /// null when no active bay is found.
    /// </summary>
    public Bay GetFirstActiveBay()
    {
        for (int i = 0; i < BaysDict.Count; i++)
        {
            Bay bay = GetBayByIndex(i);
            if (bay != null && bay.Active)
            {
                return bay;
            }
        }
        return null;
    }

    /// <summary>
    /// Returns the bay at SelectedBayIndex when that bay is active. Otherwise it moves the index to
    /// the lowest active index and returns that bay. If no bay is active, the index stays as it was
    /// and the result is the last bay looked up, which is inactive or null.
    /// </summary>
    public Bay GetSelectedBay()
    {
        Bay bay = GetBayByIndex(SelectedBayIndex);

        if (bay == null || !bay.Active)
        {
            for (int i = 0; i < BaysDict.Count; i++)
            {
                bay = GetBayByIndex(i);
                if (bay != null && bay.Active)
                {
                    SelectedBayIndex = i;
                    break;
                }
            }
        }
        return bay;
    }

    /// <summary>
    /// Decides which bay a click refers to. For an object whose name does not end in "feet", it
    /// returns the bay named by the object's first eight characters, since frame objects are named
    /// after their bay; names of eight characters or fewer give no bay. For a foot, it collects
    /// every active bay that has that foot among its eight positions, ordered by Index. It then
    /// returns the bay after the current one, wrapping to the first, so repeated clicks on a shared
    /// foot cycle through the bays around it.
    /// </summary>
    public Bay GetClosestBay(Bay bay, GameObject selectedGO)
    {
        if (selectedGO == null)
        {
            return bay;
        }

        if (!selectedGO.name.EndsWith("feet"))
        {
            string bayIndex = selectedGO.name.Length > 8 ? selectedGO.name.Substring(0, 8) : "";
            return GetBay(bayIndex, true);
        }

        //Closest
        SortedList<int, Bay> closestBays = new SortedList<int, Bay>();
        foreach (KeyValuePair<string, Bay> item in BaysDict)
        {
            var bayTemp = item.Value;
            if (bayTemp.Active)
            {
                var feet = GetFeetBySide(bayTemp, NorthWestSide);
                if (feet != null && feet.go3D == selectedGO)
                {
                    closestBays.Add(bayTemp.Index, bayTemp);
                }
                else
                {
                    feet = GetFeetBySide(bayTemp, NorthEastSide);
                    if (feet != null && feet.go3D == selectedGO)
                    {
                        closestBays.Add(bayTemp.Index, bayTemp);
                    }
                    else
                    {
                        feet = GetFeetBySide(bayTemp, SouthWestSide);
                        if (feet != null && feet.go3D == selectedGO)
                        {
                            closestBays.Add(bayTemp.Index, bayTemp);
                        }
                        else
                        {
                            feet = GetFeetBySide(bayTemp, SouthEastSide);
                            if (feet != null && feet.go3D == selectedGO)
                            {
                                closestBays.Add(bayTemp.Index, bayTemp);
                            }
                            else
                            {
                                feet = GetFeetBySide(bayTemp, NorthSide);
                                if (feet != null && feet.go3D == selectedGO)
                                {
                                    closestBays.Add(bayTemp.Index, bayTemp);
                                }
                                else
                                {
                                    feet = GetFeetBySide(bayTemp, SouthSide);
                                    if (feet != null && feet.go3D == selectedGO)
                                    {
                                        closestBays.Add(bayTemp.Index, bayTemp);
                                    }
                                    else
                                    {
                                        feet = GetFeetBySide(bayTemp, EastSide);
                                        if (feet != null && feet.go3D == selectedGO)
                                        {
                                            closestBays.Add(bayTemp.Index, bayTemp);
                                        }
                                        else
                                        {
                                            feet = GetFeetBySide(bayTemp, WestSide);
                                            if (feet != null && feet.go3D == selectedGO)
                                            {
                                                closestBays.Add(bayTemp.Index, bayTemp);
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }
        }

        //No Ref??? get bay
        if (closestBays.Count == 0)
        {
            // A foot that belongs to no active bay keeps the current bay.
            return bay;
        }

        //Get next bays
        bool foundValidCurrentBay = false;
        foreach (KeyValuePair<int, Bay> item in closestBays)
        {
            if (foundValidCurrentBay)
            {
                return item.Value;
            }
            if (item.Value == bay)
            {
                foundValidCurrentBay = true;
            }
        }

        // Reached when the current bay is last in the list or not in it; the first bay by Index is
        // returned.
        return closestBays.First().Value;
    }

    /// <summary>
    /// Linear search by Index; returns null when no bay has it.
    /// </summary>
    public Bay GetBayByIndex(int index)
    {
        foreach (KeyValuePair<string, Bay> item in BaysDict)
        {
            if (item.Value.Index == index)
            {
                return item.Value;
            }
        }
        return null;
    }

    /// <summary>
    /// x is north, y south, z east and w west; each is 1 when that side has no active neighbour and
    /// 0.5 when it has one. A bay with only an east neighbour gives (1, 1, 0.5, 1).
    /// </summary>
    public Vector4 GetBayOffset(Bay bay)
    {
        Vector4 v4 = new Vector4();
        v4.x = GetBay(bay.PosW, bay.PosD + 1, true) == null ? 1f : 0.5f;
        v4.y = GetBay(bay.PosW, bay.PosD - 1, true) == null ? 1f : 0.5f;
        v4.z = GetBay(bay.PosW + 1, bay.PosD, true) == null ? 1f : 0.5f;
        v4.w = GetBay(bay.PosW - 1, bay.PosD, true) == null ? 1f : 0.5f;
        return v4;
    }

    /// <summary>
    /// Same scheme for the diagonals: x is NW, y NE, z SE and w SW.
    /// </summary>
    public Vector4 GetBayOffsetCorners(Bay bay)
    {
        Vector4 v4 = new Vector4();
        v4.x = GetBay(bay.PosW - 1, bay.PosD + 1, true) == null ? 1f : 0.5f;
        v4.y = GetBay(bay.PosW + 1, bay.PosD + 1, true) == null ? 1f : 0.5f;
        v4.z = GetBay(bay.PosW + 1, bay.PosD - 1, true) == null ? 1f : 0.5f;
        v4.w = GetBay(bay.PosW - 1, bay.PosD - 1, true) == null ? 1f : 0.5f;
        return v4;
    }

    /// <summary>
    /// Returns null when the name is empty or not in the dictionary.
    /// </summary>
    public Feet GetSelectedFeet()
    {
        if (string.IsNullOrEmpty(SelectedFeet) || !FeetsDict.ContainsKey(SelectedFeet))
        {
            return null;
        }
        return FeetsDict[SelectedFeet];
    }

    /// <summary>
    /// Turns a side constant into half-step grid offsets around the bay; an unknown side gives
    /// null.
    /// </summary>
    public Feet GetFeetBySide(Bay bay, string side)
    {
        switch (side)
        {
            case NorthWestSide:
                return GetFeet(bay.PosW - 0.5f, bay.PosD + 0.5f);
            case NorthSide:
                return GetFeet(bay.PosW + 0.0f, bay.PosD + 0.5f);
            case NorthEastSide:
                return GetFeet(bay.PosW + 0.5f, bay.PosD + 0.5f);
            case EastSide:
                return GetFeet(bay.PosW + 0.5f, bay.PosD + 0.0f);
            case SouthEastSide:
                return GetFeet(bay.PosW + 0.5f, bay.PosD - 0.5f);
            case SouthSide:
                return GetFeet(bay.PosW + 0.0f, bay.PosD - 0.5f);
            case SouthWestSide:
                return GetFeet(bay.PosW - 0.5f, bay.PosD - 0.5f);
            case WestSide:
                return GetFeet(bay.PosW - 0.5f, bay.PosD + 0.0f);
        }
        return null;
    }

    /// <summary>
    /// Builds the same key as Feet.Name: each coordinate × 10, negatives shifted by 10000, as four
    /// digits. Example: (0.5, -0.5) gives "0005" + "9995".
    /// </summary>
    public Feet GetFeet(float posW, float posD)
    {
        string posWS = (posW >= 0 ? (posW * 10) : (10000 + (posW * 10))).ToString("0000");
        string posDS = (posD >= 0 ? (posD * 10) : (10000 + (posD * 10))).ToString("0000");
        string s = posWS + posDS;

        if (FeetsDict.ContainsKey(s))
        {
            return FeetsDict[s];
        }
        return null;
    }

    public Feet GetFeet(string nameFeet)
    {
        if (!FeetsDict.ContainsKey(nameFeet))
        {
            return null;
        }
        return FeetsDict[nameFeet];
    }

    #endregion

    #region OPTIONS

    public IPergolaAutoFeet GetOptionByType(Type type)
    {
        foreach (IPergolaAutoFeet optionType in Options)
        {
            if (optionType.GetType() == type)
                return optionType;
        }
        return null;
    }

    /// <summary>
    /// Turns off the blind, glass, fanlight and trellis on the same bay side, except exception
    /// (compared by reference), so at most one of these fillings stays active there. All four
    /// option types must be present on this object.
    /// </summary>
    public void HideOtherOptions(Bay bay, string side, FunctionConf_PergolaAutoFeet.IPergolaData exception)
    {
        Blind_PAF.PergolaBlindData blindData = (GetOptionByType(typeof(Blind_PAF)) as Blind_PAF).GetBlindData(bay, side);
        if (blindData != null && blindData != exception)
        {
            blindData.Active = false;
        }

        Glass_PAF.PergolaGlassData glassData = (GetOptionByType(typeof(Glass_PAF)) as Glass_PAF).GetGlassData(bay, side);
        if (glassData != null && glassData != exception)
        {
            glassData.Active = false;
        }

        Fanlight_PAF.PergolaFanlightData fanlightData = (GetOptionByType(typeof(Fanlight_PAF)) as Fanlight_PAF).GetFanlightData(bay, side);
        if (fanlightData != null && fanlightData != exception)
        {
            fanlightData.Active = false;
        }

        Trellised_PAF.PergolaTrellisedData trellisedData = (GetOptionByType(typeof(Trellised_PAF)) as Trellised_PAF).GetTrellisedData(bay, side);
        if (trellisedData != null && trellisedData != exception)
        {
            trellisedData.Active = false;
        }
    }

    #endregion

    #region options

    /// <summary>
    /// Finds a designer function on this object or its children by private name, ignoring case. A
    /// leading "newguimenupergola" prefix (17 characters) is stripped first, so
    /// "NewGUIMenuPergolaFrame" looks for "frame". The first match wins; otherwise the result is
    /// null.
    /// </summary>
    public Function_PergolaDesigner GetFuncPD(string nameFunc)
    {
        if (transform == null)
        {
            return null;
        }

        var n = nameFunc.ToLower();
        if (n.StartsWith("newguimenupergola"))
        {
            n = n.Substring(17);
        }

        foreach (Function_PergolaDesigner comp in transform.GetComponentsInChildren<Function_PergolaDesigner>())
        {
            if (comp.GetPrivateName().ToLower().Equals(n))
            {
                return comp;
            }
        }
        return null;
    }

    #endregion

    /// <summary>
    /// Switches the renderer on t, or on its first child when t has none.
    /// </summary>
    private void ShowHide(Transform t, bool b)
    {
        if (t.GetComponent<Renderer>())
            t.GetComponent<Renderer>().enabled = b;
        else
            t.GetChild(0).GetComponent<Renderer>().enabled = b;
    }

    public void ReinitHighlightingSystem()
    {
        Highlighter highlighter = GetComponent<Highlighter>();

        if (highlighter != null)
        {
            highlighter.ReinitMaterials();
        }
    }

    /// <summary>
    /// Removes both pairs of cross beams, width-wise and depth-wise.
    /// </summary>
    public void RemoveAllBeams(Bay bay)
    {
        RemoveBeam(bay, false);
        RemoveBeam(bay, true);
    }

    /// <summary>
    /// Uses DestroyImmediate so a Find later in the same frame no longer sees the beams.
    /// </summary>
    public void RemoveBeam(Bay bay, bool orientation)
    {
        if (bay == null || !HasBeam(bay, orientation))
            return;

        Transform beam1 = RootFrame.Find(bay.Name + (orientation ? "_beam1" : "_beam3"));
        if (beam1 != null)
        {
            UnityEngine.Object.DestroyImmediate(beam1.gameObject);
        }
        Transform beam2 = RootFrame.Find(bay.Name + (orientation ? "_beam2" : "_beam4"));
        if (beam2 != null)
        {
            UnityEngine.Object.DestroyImmediate(beam2.gameObject);
        }
    }

    public bool HasBeam(Bay bay, bool orientation)
    {
        if (bay == null)
            return false;
        // The non-short-circuit | runs both lookups; either beam of the pair counts as the pair
        // existing.
        return RootFrame.Find(bay.Name + (orientation ? "_beam1" : "_beam3")) != null | RootFrame.Find(bay.Name + (orientation ? "_beam2" : "_beam4")) != null;
    }

    /// <summary>
    /// DisplayBayGizmos is the current shown state. TypeBayGizmos is false for facade panels and
    /// true for corner gizmos.
    /// </summary>
    public bool DisplayBayGizmos { get; set; }
    private bool TypeBayGizmos { get; set; }
    /// <summary>
    /// Sides to draw, where a component of 1 draws that side or corner; Generate uses it to redraw
    /// the gizmos after each build.
    /// </summary>
    public Vector4 DisplayBayGizmosNSEW = Vector4.one;
    /// <summary>
    /// Draws or removes the gizmos of the selected bay only. It returns at once when the requested
    /// state equals the current one, so changing type while gizmos are shown needs a hide first.
    /// Facade mode (type false) draws a coloured panel on each chosen side; corner mode (type true)
    /// puts a square at each chosen corner. In corner mode the square is enlarged to the window-box
    /// mesh wherever that corner's window box is active. nsew.x/y/z/w mean N/S/E/W in facade mode
    /// and NW/NE/SE/SW in corner mode.
    /// </summary>
    public void ShowBayGizmos(bool type, bool show, Vector4 nsew)
    {
        if (SelectedBayIndex == -1 || DisplayBayGizmos == show)
            return;

        DisplayBayGizmos = show;
        TypeBayGizmos = type;

        if (DisplayBayGizmos)
        {
            var selectedBay = GetSelectedBay();

            float f4 = 0;
            float f5 = 0;
            float f2 = 0;
            float f3 = 0;

            if (!type)
            {
                // Panels are 0.3 thick and raised by half that. Unlike the beams, they are scaled
                // directly, without ×10.
                float facadeThickness = 0.3f;
                float f = facadeThickness / 2;
                Vector3 sLength = new Vector3(selectedBay.Depth - facadeThickness, facadeThickness, 0.01f);
                Vector3 sWidth = new Vector3(selectedBay.Width - facadeThickness, facadeThickness, 0.01f);

                if (nsew.x.Equals(1f))
                {
                    //corners
                    float fl = 0;
                    float fr = 0;
                    float scaleOffset = 0;
                    // At an end that meets a neighbouring bay, the panel grows by half a foot size
                    // and its centre moves that way by half of that growth. With feetSize 0.2 and
                    // only an east neighbour, fr is 0.1, so the panel is 0.1 longer and centred
                    // 0.05 further east.
                    if (GetBay(selectedBay.PosW - 1, selectedBay.PosD, true) != null)
                    {
                        fl = feetSize / 2;
                        scaleOffset += feetSize / 2;
                    }

                    if (GetBay(selectedBay.PosW + 1, selectedBay.PosD, true) != null)
                    {
                        fr = feetSize / 2;
                        scaleOffset += feetSize / 2;
                    }

                    // The 0.001 puts the panel just outside the bay edge; the south and west
                    // panels use -0.001 in the same way.
                    Vector3 delta = new Vector3(selectedBay.Width / 2 + (fr - fl) / 2, facadeThickness / 2, selectedBay.Depth + 0.001f);
                    Vector3 p = new Vector3((f4 * f) - (f5 * f), 0, 0);
                    Vector3 so = new Vector3(f4 * facadeThickness + f5 * facadeThickness + scaleOffset, 0, 0);
                    var go = Instantiate(MeshGizmo);
                    go.AddComponent<TagSelection>();

                    go.name = selectedBay.Name + "_gizmo_N";
                    go.transform.parent = RootGizmo;
                    go.GetComponent<MeshRenderer>().material = _northMat;
                    go.transform.localPosition = selectedBay.Pos3D + delta + p;
                    go.transform.localRotation = Quaternion.identity;
                    go.transform.localEulerAngles = new Vector3(0, 180, 0);
                    go.transform.localScale = sWidth + so;
                }

                if (nsew.y.Equals(1f))
                {
                    //corners
                    float fl = 0;
                    float fr = 0;
                    float scaleOffset = 0;
                    if (GetBay(selectedBay.PosW - 1, selectedBay.PosD, true) != null)
                    {
                        fl = feetSize / 2;
                        scaleOffset += feetSize / 2;
                    }

                    if (GetBay(selectedBay.PosW + 1, selectedBay.PosD, true) != null)
                    {
                        fr = feetSize / 2;
                        scaleOffset += feetSize / 2;
                    }

                    Vector3 delta = new Vector3(selectedBay.Width / 2 + (fr - fl) / 2, facadeThickness / 2, -0.001f);
                    Vector3 p = new Vector3((f4 * f) - (f5 * f), 0, 0);
                    Vector3 so = new Vector3(f4 * facadeThickness + f5 * facadeThickness + scaleOffset, 0, 0);
                    var go = Instantiate(MeshGizmo);
                    go.AddComponent<TagSelection>();

                    go.name = selectedBay.Name + "_gizmo_S";
                    go.transform.parent = RootGizmo;
                    go.GetComponent<MeshRenderer>().material = _southMat;
                    go.transform.localPosition = selectedBay.Pos3D + delta + p;
                    go.transform.localRotation = Quaternion.identity;
                    go.transform.localEulerAngles = new Vector3(0, 0, 0);
                    go.transform.localScale = sWidth + so;
                }

                if (nsew.z.Equals(1f))
                {
                    //corners
                    float fl = 0;
                    float fr = 0;
                    float scaleOffset = 0;
                    // East and west panels check the neighbours to the south and north for their
                    // ends.
                    if (GetBay(selectedBay.PosW, selectedBay.PosD - 1, true) != null)
                    {
                        fl = feetSize / 2;
                        scaleOffset += feetSize / 2;
                    }

                    if (GetBay(selectedBay.PosW, selectedBay.PosD + 1, true) != null)
                    {
                        fr = feetSize / 2;
                        scaleOffset += feetSize / 2;
                    }

                    Vector3 delta = new Vector3(selectedBay.Width + 0.001f, facadeThickness / 2, selectedBay.Depth / 2 + (fr - fl) / 2);
                    Vector3 p = new Vector3(0, 0, (f2 * f) - (f3 * f));
                    Vector3 so = new Vector3(f2 * facadeThickness + f3 * facadeThickness + scaleOffset, 0, 0);
                    var go = Instantiate(MeshGizmo);
                    go.AddComponent<TagSelection>();

                    go.name = selectedBay.Name + "_gizmo_E";
                    go.transform.parent = RootGizmo;
                    go.GetComponent<MeshRenderer>().material = _eastMat;
                    go.transform.localPosition = selectedBay.Pos3D + delta + p;
                    go.transform.localRotation = Quaternion.identity;
                    go.transform.localEulerAngles = new Vector3(0, 270, 0);
                    go.transform.localScale = sLength + so;
                }

                if (nsew.w.Equals(1f))
                {
                    //corners
                    float fl = 0;
                    float fr = 0;
                    float scaleOffset = 0;
                    if (GetBay(selectedBay.PosW, selectedBay.PosD - 1, true) != null)
                    {
                        fl = feetSize / 2;
                        scaleOffset += feetSize / 2;
                    }

                    if (GetBay(selectedBay.PosW, selectedBay.PosD + 1, true) != null)
                    {
                        fr = feetSize / 2;
                        scaleOffset += feetSize / 2;
                    }

                    Vector3 delta = new Vector3(-0.001f, facadeThickness / 2, selectedBay.Depth / 2 + (fr - fl) / 2);
                    Vector3 p = new Vector3(0, 0, (f2 * f) - (f3 * f));
                    Vector3 so = new Vector3(f2 * facadeThickness + f3 * facadeThickness + scaleOffset, 0, 0);
                    var go = Instantiate(MeshGizmo);
                    go.AddComponent<TagSelection>();

                    go.name = selectedBay.Name + "_gizmo_W";
                    go.transform.parent = RootGizmo;
                    go.GetComponent<MeshRenderer>().material = _westMat;
                    go.transform.localPosition = selectedBay.Pos3D + delta + p;
                    go.transform.localRotation = Quaternion.identity;
                    go.transform.localEulerAngles = new Vector3(0, 90, 0);
                    go.transform.localScale = sLength + so;
                }
            }
            else
            {
                // Corner mode needs the WindowBox_PAF option; the bounds of its reference mesh
                // size the enlarged corner gizmos.
                var option = GetOptionByType(typeof(WindowBox_PAF)) as WindowBox_PAF;
                Bounds bounds = ObjBehav.CalculateBoundingBox(option.meshRef, false, false);

                float facadeThickness = 0.3f;

                if (nsew.x.Equals(1f))
                {
                    var go = Instantiate(MeshGizmo);
                    go.AddComponent<TagSelection>();

                    var t = go.transform;
                    t.name = selectedBay.Name + "_gizmo_NW";
                    t.parent = RootGizmo;
                    t.GetComponent<MeshRenderer>().material = _northMat;

                    WindowBox_PAF.PergolaWindowboxData wind = option.GetWindowBoxData(selectedBay, NorthWestSide);
                    if (wind != null && wind.Active)
                    {
                        // With an active window box, the gizmo sits outside the corner, offset by
                        // the box extents plus the option's spacing, and is sized to the box plus
                        // one foot size.
                        t.localPosition = selectedBay.Pos3D + new Vector3(-bounds.extents.x - option._decalWindowBox, facadeThickness / 2, selectedBay.Depth + bounds.extents.z + option._decalWindowBox);
                        t.localRotation = Quaternion.identity;
                        t.transform.localEulerAngles = new Vector3(0, 0, 0);
                        t.transform.localScale = new Vector3(bounds.size.x + feetSize, facadeThickness, bounds.size.z + feetSize);
                    }
                    else
                    {
                        // Without a window box, the gizmo is a 2 × feetSize square centred half a
                        // foot in from the corner.
                        t.localPosition = selectedBay.Pos3D + new Vector3(0 + feetSize / 2, facadeThickness / 2, selectedBay.Depth - feetSize / 2);
                        t.localRotation = Quaternion.identity;
                        t.transform.localEulerAngles = new Vector3(0, 0, 0);
                        t.transform.localScale = new Vector3(feetSize * 2, facadeThickness, feetSize * 2);
                    }
                }
                if (nsew.y.Equals(1f))
                {
                    var go = Instantiate(MeshGizmo);
                    go.AddComponent<TagSelection>();

                    var t = go.transform;
                    t.name = selectedBay.Name + "_gizmo_NE";
                    t.parent = RootGizmo;
                    t.GetComponent<MeshRenderer>().material = _southMat;

                    WindowBox_PAF.PergolaWindowboxData wind = option.GetWindowBoxData(selectedBay, NorthEastSide);
                    if (wind != null && wind.Active)
                    {
                        t.localPosition = selectedBay.Pos3D + new Vector3(selectedBay.Width + bounds.extents.x + option._decalWindowBox, facadeThickness / 2, selectedBay.Depth + bounds.extents.z + option._decalWindowBox);
                        t.localRotation = Quaternion.identity;
                        t.transform.localEulerAngles = new Vector3(0, 0, 0);
                        t.transform.localScale = new Vector3(bounds.size.x + feetSize, facadeThickness, bounds.size.z + feetSize);
                    }
                    else
                    {
                        t.localPosition = selectedBay.Pos3D + new Vector3(selectedBay.Width - feetSize / 2, facadeThickness / 2, selectedBay.Depth - feetSize / 2);
                        t.localRotation = Quaternion.identity;
                        t.transform.localEulerAngles = new Vector3(0, 0, 0);
                        t.transform.localScale = new Vector3(feetSize * 2, facadeThickness, feetSize * 2);
                    }
                }
                if (nsew.z.Equals(1f))
                {
                    var go = Instantiate(MeshGizmo);
                    go.AddComponent<TagSelection>();

                    var t = go.transform;
                    t.name = selectedBay.Name + "_gizmo_SE";
                    t.parent = RootGizmo;
                    t.GetComponent<MeshRenderer>().material = _eastMat;

                    WindowBox_PAF.PergolaWindowboxData wind = option.GetWindowBoxData(selectedBay, SouthEastSide);
                    if (wind != null && wind.Active)
                    {
                        t.localPosition = selectedBay.Pos3D + new Vector3(selectedBay.Width + bounds.extents.x + option._decalWindowBox, facadeThickness / 2, -bounds.extents.z - option._decalWindowBox);
                        t.localRotation = Quaternion.identity;
                        t.transform.localEulerAngles = new Vector3(0, 0, 0);
                        t.transform.localScale = new Vector3(bounds.size.x + feetSize, facadeThickness, bounds.size.z + feetSize);
                    }
                    else
                    {
                        t.localPosition = selectedBay.Pos3D + new Vector3(selectedBay.Width - feetSize / 2, facadeThickness / 2, 0 + feetSize / 2);
                        t.localRotation = Quaternion.identity;
                        t.transform.localEulerAngles = new Vector3(0, 0, 0);
                        t.transform.localScale = new Vector3(feetSize * 2, facadeThickness, feetSize * 2);
                    }
                }
                if (nsew.w.Equals(1f))
                {
                    var go = Instantiate(MeshGizmo);
                    go.AddComponent<TagSelection>();

                    var t = go.transform;
                    t.name = selectedBay.Name + "_gizmo_SW";
                    t.parent = RootGizmo;
                    t.GetComponent<MeshRenderer>().material = _westMat;

                    WindowBox_PAF.PergolaWindowboxData wind = option.GetWindowBoxData(selectedBay, SouthWestSide);
                    if (wind != null && wind.Active)
                    {
                        t.localPosition = selectedBay.Pos3D + new Vector3(-bounds.extents.x - option._decalWindowBox, facadeThickness / 2, -bounds.extents.z - option._decalWindowBox);
                        t.localRotation = Quaternion.identity;
                        t.transform.localEulerAngles = new Vector3(0, 0, 0);
                        t.transform.localScale = new Vector3(-bounds.size.x - feetSize, facadeThickness, bounds.size.z + feetSize);
                    }
                    else
                    {
                        t.localPosition = selectedBay.Pos3D + new Vector3(0 + feetSize / 2, facadeThickness / 2, 0 + feetSize / 2);
                        t.localRotation = Quaternion.identity;
                        t.transform.localEulerAngles = new Vector3(0, 0, 0);
                        t.transform.localScale = new Vector3(feetSize * 2, facadeThickness, feetSize * 2);
                    }
                }
            }
        }
        else
        {
            // Destroy is deferred to the end of the frame, so removed gizmos still exist for the
            // rest of the current frame.
            foreach (Transform t in RootGizmo)
            {
                Destroy(t.gameObject);
            }
        }
    }

    public bool IsFeetGizmosShown { get; set; }
    /// <summary>
    /// Switches feet gizmos and rebuilds without clearing, which runs BuildSingleFeet again so feet
    /// visibility and materials follow.
    /// </summary>
    public void ShowFeetGizmos(bool show)
    {
        if (IsFeetGizmosShown == show)
            return;

        IsFeetGizmosShown = show;
        GenerateCR(false);
    }

    #region renderer

    /// <summary>
    /// Reuses or adds a LineRenderer in local space without shadows and starts it empty and fully
    /// transparent. It uses the selection shader when one is set, draws once now and asks Update
    /// for one more redraw.
    /// </summary>
    public void StartSelectionRenderer()
    {
        _lrPergola = gameObject.GetComponent<LineRenderer>();
        if (_lrPergola == null)
        {
            _lrPergola = gameObject.AddComponent<LineRenderer>();
        }

        if (_lrPergola != null)
        {
            _lrPergola.enabled = true;

            _lrPergola.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
            _lrPergola.receiveShadows = false;
            _lrPergola.useWorldSpace = false;

            _lrPergola.SetVertexCount(0);

            Color c = Color.green;
            c.a = 0.0f;
            _lrPergola.SetColors(c, c);
            _refreshRenderer = true;

            if (PC.objObjInteraction.shaderSelection != null)
            {
                _lrPergola.material = new Material(PC.objObjInteraction.shaderSelection);
            }
        }

        UpdateSelectionRenderer();
    }

    private Bounds _localBounds;
    private Vector3 _v3FrontTopLeft;
    private Vector3 _v3FrontTopRight;
    private Vector3 _v3FrontBottomLeft;
    private Vector3 _v3FrontBottomRight;
    private Vector3 _v3BackTopLeft;
    private Vector3 _v3BackTopRight;
    private Vector3 _v3BackBottomLeft;
    private Vector3 _v3BackBottomRight;

    /// <summary>
    /// Disables the renderer and drops the reference; the component itself stays on the object.
    /// </summary>
    public void StopSelectionRenderer()
    {
        if (_lrPergola != null)
        {
            _lrPergola.enabled = false;
            _lrPergola = null;
        }
    }

    /// <summary>
    /// Draws a box around the selected bay when this object is the selected object and the designer
    /// is in modify mode, and around the whole object's bounds otherwise.
    /// </summary>
    public void UpdateSelectionRenderer()
    {
        if (_lrPergola == null)
        {
            return;
        }

        bool modifyMode = MontageManager.Instance.CanvasMontage.PergolaDesigner.ModifyMode;
        Bay selectedBay = GetSelectedBay();
        if (selectedBay != null && PC.objObjInteraction.SelectedObject == gameObject && modifyMode)
        {
            // The bay box runs from the ground to Height + beamSizeH, because pos.y and size.y are
            // both half of that. It is shifted by the pivot offset and the bay's Pos3D, padded
            // 0.05 outward except at the bottom, and drawn 0.2 wide. Height 2.5 with beamSizeH 0.2
            // spans y 0 to 2.7, and the top is 2.75 after padding.
            var pos = RootPivot.localPosition + new Vector3(selectedBay.Width / 2, 0, selectedBay.Depth / 2);
            pos.y = (Height + beamSizeH) / 2;

            var size = new Vector3(selectedBay.Width / 2, pos.y, selectedBay.Depth / 2);

            _v3FrontTopLeft = new Vector3(pos.x - size.x, pos.y + size.y, pos.z - size.z);
            _v3FrontTopRight = new Vector3(pos.x + size.x, pos.y + size.y, pos.z - size.z);
            _v3FrontBottomLeft = new Vector3(pos.x - size.x, pos.y - size.y, pos.z - size.z);
            _v3FrontBottomRight = new Vector3(pos.x + size.x, pos.y - size.y, pos.z - size.z);

            _v3BackTopLeft = new Vector3(pos.x - size.x, pos.y + size.y, pos.z + size.z);
            _v3BackTopRight = new Vector3(pos.x + size.x, pos.y + size.y, pos.z + size.z);
            _v3BackBottomLeft = new Vector3(pos.x - size.x, pos.y - size.y, pos.z + size.z);
            _v3BackBottomRight = new Vector3(pos.x + size.x, pos.y - size.y, pos.z + size.z);

            float f3 = 0.05f;
            _v3FrontTopLeft += new Vector3(-f3, f3, -f3);
            _v3FrontTopRight += new Vector3(f3, f3, -f3);
            _v3FrontBottomLeft += new Vector3(-f3, 0, -f3);
            _v3FrontBottomRight += new Vector3(f3, 0, -f3);

            _v3BackTopLeft += new Vector3(-f3, f3, f3);
            _v3BackTopRight += new Vector3(f3, f3, f3);
            _v3BackBottomLeft += new Vector3(-f3, 0, f3);
            _v3BackBottomRight += new Vector3(f3, 0, f3);

            var ptDrag = selectedBay.Pos3D;

            _v3FrontTopLeft += ptDrag;
            _v3FrontTopRight += ptDrag;
            _v3FrontBottomLeft += ptDrag;
            _v3FrontBottomRight += ptDrag;
            _v3BackTopLeft += ptDrag;
            _v3BackTopRight += ptDrag;
            _v3BackBottomLeft += ptDrag;
            _v3BackBottomRight += ptDrag;

            bool ghost = false;
            if (ghost)
            {
                Color c = Color.green;
                c.a = 0.1f;
                _lrPergola.SetColors(c, c);
            }
            else
            {
                // Define color and size of LineRenderer
                Color c = Color.green;
                c.a = 1;
                _lrPergola.SetColors(c, c);
            }

            // Define size of LineRenderer
            float i = 0.2f;
            _lrPergola.SetWidth(i, i);
        }
        else
        {
            // The whole-object box uses the bounds from ObjBehav, padded 0.015 on every side and
            // drawn 0.1 wide.
            _localBounds = ObjBehav.CalculateBoundingBox(gameObject, false, false);

            Vector3 center = _localBounds.center;
            Vector3 size = _localBounds.extents;

            _v3FrontTopLeft = new Vector3(center.x - size.x, center.y + size.y, center.z - size.z);
            _v3FrontTopRight = new Vector3(center.x + size.x, center.y + size.y, center.z - size.z);
            _v3FrontBottomLeft = new Vector3(center.x - size.x, center.y - size.y, center.z - size.z);
            _v3FrontBottomRight = new Vector3(center.x + size.x, center.y - size.y, center.z - size.z);

            _v3BackTopLeft = new Vector3(center.x - size.x, center.y + size.y, center.z + size.z);
            _v3BackTopRight = new Vector3(center.x + size.x, center.y + size.y, center.z + size.z);
            _v3BackBottomLeft = new Vector3(center.x - size.x, center.y - size.y, center.z + size.z);
            _v3BackBottomRight = new Vector3(center.x + size.x, center.y - size.y, center.z + size.z);

            float f3 = 0.015f;
            _v3FrontTopLeft += new Vector3(-f3, f3, -f3);
            _v3FrontTopRight += new Vector3(f3, f3, -f3);
            _v3FrontBottomLeft += new Vector3(-f3, -f3, -f3);
            _v3FrontBottomRight += new Vector3(f3, -f3, -f3);

            _v3BackTopLeft += new Vector3(-f3, f3, f3);
            _v3BackTopRight += new Vector3(f3, f3, f3);
            _v3BackBottomLeft += new Vector3(-f3, -f3, f3);
            _v3BackBottomRight += new Vector3(f3, -f3, f3);

            // Define color and size of LineRenderer
            Color c = Color.green;
            c.a = 1;
            _lrPergola.SetColors(c, c);

            // Define size of LineRenderer
            float i = 0.1f;
            _lrPergola.SetWidth(i, i);
        }

        // The 34 points trace all twelve box edges as one continuous line, which has to pass over
        // some edges more than once to reach the others. The vertex count must equal the number of
        // SetPosition calls below.
        _lrPergola.SetVertexCount(34);

        // Define points
        int j = 0;
        _lrPergola.SetPosition(j++, _v3FrontTopLeft);
        _lrPergola.SetPosition(j++, _v3FrontTopRight);
        _lrPergola.SetPosition(j++, _v3FrontBottomRight);
        _lrPergola.SetPosition(j++, _v3BackBottomRight);
        _lrPergola.SetPosition(j++, _v3BackTopRight);
        _lrPergola.SetPosition(j++, _v3BackTopLeft);
        _lrPergola.SetPosition(j++, _v3BackBottomLeft);
        _lrPergola.SetPosition(j++, _v3FrontBottomLeft);
        _lrPergola.SetPosition(j++, _v3FrontTopLeft);
        _lrPergola.SetPosition(j++, _v3FrontBottomLeft);
        _lrPergola.SetPosition(j++, _v3BackBottomLeft);
        _lrPergola.SetPosition(j++, _v3BackTopLeft);
        _lrPergola.SetPosition(j++, _v3BackTopRight);
        _lrPergola.SetPosition(j++, _v3BackBottomRight);
        _lrPergola.SetPosition(j++, _v3FrontBottomRight);
        _lrPergola.SetPosition(j++, _v3FrontTopRight);
        _lrPergola.SetPosition(j++, _v3FrontTopLeft);
        _lrPergola.SetPosition(j++, _v3BackTopLeft);
        _lrPergola.SetPosition(j++, _v3BackTopRight);
        _lrPergola.SetPosition(j++, _v3FrontTopRight);
        _lrPergola.SetPosition(j++, _v3FrontTopLeft);
        _lrPergola.SetPosition(j++, _v3FrontTopRight);
        _lrPergola.SetPosition(j++, _v3BackTopRight);
        _lrPergola.SetPosition(j++, _v3BackTopLeft);
        _lrPergola.SetPosition(j++, _v3FrontTopLeft);
        _lrPergola.SetPosition(j++, _v3FrontBottomLeft);
        _lrPergola.SetPosition(j++, _v3BackBottomLeft);
        _lrPergola.SetPosition(j++, _v3BackBottomRight);
        _lrPergola.SetPosition(j++, _v3FrontBottomRight);
        _lrPergola.SetPosition(j++, _v3FrontBottomLeft);
        _lrPergola.SetPosition(j++, _v3FrontBottomRight);
        _lrPergola.SetPosition(j++, _v3BackBottomRight);
        _lrPergola.SetPosition(j++, _v3BackBottomLeft);
        _lrPergola.SetPosition(j++, _v3FrontBottomLeft);
    }

    /// <summary>
    /// The range is LightRange × x scale / the scene's base scale factor; 50.5 × 2 / 1 gives 101.
    /// It is applied to every light under the tube spot, peripheral and strip LED options that are
    /// present.
    /// </summary>
    public void UpdateLightRange()
    {
        var r = LightRange * transform.localScale.x / Zalnorel.Global.PC.objSceneControl.BaseScaleFactor;

        TubeSpot_PAF tubeSpot = GetOptionByType(typeof(TubeSpot_PAF)) as TubeSpot_PAF;
        if (tubeSpot != null)
        {
            foreach (Transform spot in tubeSpot.RootTubeSpot)
            {
                var l = spot.GetComponentInChildren<Light>();
                if (l != null)
                {
                    l.range = r;
                }
            }
        }

        Peripheral_PAF peripheral = GetOptionByType(typeof(Peripheral_PAF)) as Peripheral_PAF;
        if (peripheral != null)
        {
            foreach (Transform spot in peripheral.RootPeripheral)
            {
                var l = spot.GetComponentInChildren<Light>();
                if (l != null)
                {
                    l.range = r;
                }
            }
        }

        StripLed_PAF stripLed = GetOptionByType(typeof(StripLed_PAF)) as StripLed_PAF;
        if (stripLed != null)
        {
            foreach (Transform spot in stripLed.RootStripLed)
            {
                foreach (var l in spot.GetComponentsInChildren<Light>())
                {
                    l.range = r;
                }
            }
        }
    }
    /// <summary>
    /// Switches the lights under spot and its LED mesh child, named by LEDkey, on at night and off
    /// by day, setting emission to 1 or 0. At night every light also gets a 140° spot angle. When
    /// the child is missing, only the lights change.
    /// </summary>
    public void updateLightMethod(Transform spot, string LEDkey, bool night)
    {
        Light[] lights = spot.GetComponentsInChildren<Light>();
        if (lights != null)
        {
            Transform childLED;
            foreach (Light light in lights)
            {
                light.enabled = night;
            }

            childLED = spot.Find(LEDkey);
            if (childLED)
                childLED.GetComponent<MeshRenderer>().enabled = night;

            if (night)
            {
                childLED?.GetComponent<MeshRenderer>().material.SetFloat("_Emission", 1f);

                foreach (Light light in lights)
                    light.spotAngle = 140f;
            }
            else
            {
                childLED?.GetComponent<MeshRenderer>().material.SetFloat("_Emission", 0f);
            }
        }
    }
    public void UpdateLights(DayNightModeEnum dayNightModeEnum)
    {
        // Any mode other than Day counts as night. The light range is refreshed at the end, after
        // the lights are switched.
        bool night = dayNightModeEnum != DayNightModeEnum.Day;

        TubeSpot_PAF tubeSpot = GetOptionByType(typeof(TubeSpot_PAF)) as TubeSpot_PAF;
        if (tubeSpot != null)
        {
            foreach (Transform spot in tubeSpot.RootTubeSpot)
            {
                updateLightMethod(spot, "LED", night);
            }
        }

        StripLed_PAF stripLed = GetOptionByType(typeof(StripLed_PAF)) as StripLed_PAF;
        if (stripLed != null)
        {
            foreach (Transform spot in stripLed.RootStripLed)
            {
                updateLightMethod(spot, "Plane", night);
            }
        }

        Peripheral_PAF peripheral = GetOptionByType(typeof(Peripheral_PAF)) as Peripheral_PAF;
        if (peripheral != null)
        {
            foreach (Transform spot in peripheral.RootPeripheral)
            {
                updateLightMethod(spot, "LED", night);
            }
        }

        UpdateLightRange();
    }

    #endregion


    /// <summary>
    /// Clearing the flag makes the next CreateBeam in DoubleBay mode apply feet visibility again
    /// once the area limit is met.
    /// </summary>
    private void UpdateBladesDir(bool b)
    {
        DoubleBayAreaLimitReached = false;
    }

    /// <summary>
    /// One cell of the pergola grid at integer (PosW, PosD), with its own width and depth; Pos3D is
    /// its corner position as computed by Generate. Bays in a column share one width and bays in a
    /// row share one depth, which the create and resize methods maintain.
    /// </summary>
    public class Bay
    {
        public bool Active = true;
        /// <summary>
        /// Index, PosW and PosD start at -1 until the caller sets them, before the bay is added to
        /// BaysDict.
        /// </summary>
        public int Index = -1;
        public int PosW = -1;
        public int PosD = -1;
        public float Width;
        public float Depth;
        public Vector3 Pos3D;
        /// <summary>
        /// Names of the feet around this bay; BuildFeet fills it without duplicates.
        /// </summary>
        public List<string> ListFeet = new List<string>();

        /// <summary>
        /// Eight-character key: each coordinate × 10 as four digits, with negatives stored as 10000
        /// + value × 10. (0, 0) gives "00000000" and (-1, 2) gives "9990" + "0020". Coordinates
        /// from -20 to 19 all map to different keys.
        /// </summary>
        public string Name
        {
            get
            {
                string posWS = (PosW >= 0 ? (PosW * 10) : (10000 + (PosW * 10))).ToString("0000");
                string posDS = (PosD >= 0 ? (PosD * 10) : (10000 + (PosD * 10))).ToString("0000");
                return posWS + posDS;
            }
        }

        /// <summary>
        /// Appends to ListFeet, so a new Bay, as the outer Load creates, ends up with exactly the
        /// saved list. The field order matches Save.
        /// </summary>
        public void Load(BinaryReader buf)
        {
            Active = buf.ReadBoolean();
            Index = buf.ReadInt32();
            PosW = buf.ReadInt32();
            PosD = buf.ReadInt32();
            Width = buf.ReadSingle();
            Depth = buf.ReadSingle();
            int nbOfFeet = buf.ReadInt32();
            for (int i = 0; i < nbOfFeet; i++)
            {
                ListFeet.Add(buf.ReadString());
            }
        }

        public void Save(BinaryWriter buf)
        {
            buf.Write(Active);
            buf.Write(Index);
            buf.Write(PosW);
            buf.Write(PosD);
            buf.Write(Width);
            buf.Write(Depth);
            buf.Write(ListFeet.Count);
            foreach (string feetName in ListFeet)
            {
                buf.Write(feetName);
            }
        }
    }

    /// <summary>
    /// A foot at half-step grid coordinates, shared by the bays around it. go3D is its scene
    /// object; Generate rebuilds it and it is never saved.
    /// </summary>
    public class Feet
    {
        public float PosW;
        public float PosD;
        public float Elevation;
        /// <summary>
        /// Places a mid-edge foot between its two corner feet: 0 toward the west or south corner, 1
        /// toward the east or north corner, and 0.5 in the middle.
        /// </summary>
        public float DeltaPosition = 0.5f;
        public bool Hidden;
        public GameObject go3D;

        /// <summary>
        /// Same key scheme as Bay.Name, applied to half steps: 0.5 gives "0005" and -0.5 gives
        /// "9995".
        /// </summary>
        public string Name
        {
            get
            {
                string posWS = (PosW >= 0 ? (PosW * 10) : (10000 + (PosW * 10))).ToString("0000");
                string posDS = (PosD >= 0 ? (PosD * 10) : (10000 + (PosD * 10))).ToString("0000");
                return posWS + posDS;
            }
        }

        /// <summary>
        /// The field order here (PosW, PosD, DeltaPosition, Elevation, Hidden) differs from
        /// GetConfig's order, so Save and Load must be changed together.
        /// </summary>
        public void Load(BinaryReader buf)
        {
            PosW = buf.ReadSingle();
            PosD = buf.ReadSingle();
            DeltaPosition = buf.ReadSingle();
            Elevation = buf.ReadSingle();
            Hidden = buf.ReadBoolean();
        }

        public void Save(BinaryWriter buf)
        {
            buf.Write(PosW);
            buf.Write(PosD);
            buf.Write(DeltaPosition);
            buf.Write(Elevation);
            buf.Write(Hidden);
        }
    }
}
