/*
 * Builds a shelter as a row of modules laid along the local Z axis, framed by a left and a right
 * limit element. At start it creates the limit elements, then reads the model's XML configuration
 * from the library asset bundle. That fills the size and style tables and, when no modules exist
 * yet, a default module list. Generate then instantiates each module prefab, measures its bounding
 * box and chains PosZ3D values from each module's Opening, and ApplyPosZ3DToGeometry turns those
 * values into transforms. Load and Save serialize the modules together with both limits, while
 * add, remove and swap rerun Generate. The _initializing flag holds Generate back until the
 * configuration is read, and the RecalculatePosZ2D and _refreshRenderer flags let Update push
 * changes to the menu, highlighter and selection outline.
 */
using HighlightingSystem;
using Zalnorel;
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using UnityEngine;

/// <summary>
/// Function that handle the Shelter Designer.
/// </summary>
public class Function_ShelterDesigner : MonoBehaviour, Function_OS3D
{
    // GENERAL - IMPORTANT

    /// <summary>
    /// Private Name (model)
    /// </summary>
    private string _functionName = "ShelterDesigner.FunctionName";

    /// <summary>
    /// Unique Identifier of this function
    /// </summary>
    public int Id;

    /// <summary>
    /// UI Name (item to display in the GUI Menu bar)
    /// </summary>
    public string UIName = "NewShelterDesignerUI";

    /// <summary>
    /// Prefix of the configuration asset: LoadConfiguration loads the TextAsset named this value
    /// followed by "_conf" from the library bundle.
    /// </summary>
    public string ConfigurationName;

    /// <summary>
    ///  Limit - Left & Right
    ///  Left - r = 0
    ///  Right - r = 180
    /// </summary>
    public GameObject Limit;

    /// <summary>
    ///  width of 7 centimeters
    /// </summary>
    public const float CShelterLegsWidth = 0.07f;

    /// <summary>
    /// The nShelter UI.
    /// </summary>
    private NewShelterDesignerUI _ui;

    /// <summary>
    /// The re calculate position Z2 d.
    /// </summary>
    public bool RecalculatePosZ2D = false;

    /// <summary>
    /// Are we still initializing
    /// </summary>
    private bool _initializing = true;

    /// <summary>
    /// Keyed by size number starting at 1, filled for every non-"f" type; each array holds one
    /// entry per style, and each entry is the two-digit size text, e.g. three styles of size 2 give
    /// {"02","02","02"}.
    /// </summary>
    public readonly Dictionary<int, string[]> BlocsTitles = new Dictionary<int, string[]>();
    /// <summary>
    /// Same keys as BlocsTitles, but each entry is "SS_TT_name", e.g. size 2 style 3 of
    /// configuration name "abc" gives "02_03_abc"; entries from several size nodes of one type are
    /// appended in node order.
    /// </summary>
    public readonly Dictionary<int, string[]> BlocsFileNames = new Dictionary<int, string[]>();
    /// <summary>
    /// Same layout as BlocsTitles, filled only from size nodes whose type is "f".
    /// </summary>
    public readonly Dictionary<int, string[]> FacadesTitles = new Dictionary<int, string[]>();
    /// <summary>
    /// Same layout as BlocsFileNames, filled only from size nodes whose type is "f".
    /// </summary>
    public readonly Dictionary<int, string[]> FacadesFileNames = new Dictionary<int, string[]>();

    /// <summary>
    /// Keyed "type_xx_TT_name"; the value defaults to the two-digit style number and is replaced by
    /// the style name when the configuration lists one.
    /// </summary>
    public readonly Dictionary<string, string> ThumbnailsElementsTitles = new Dictionary<string, string>();
    /// <summary>
    /// Same keys as ThumbnailsElementsTitles; a value is null when the bundle has no texture of the
    /// expected name.
    /// </summary>
    public readonly Dictionary<string, Texture2D> ThumbnailsElementsTextures = new Dictionary<string, Texture2D>();

    /// <summary>
    /// Title table for "f" types, with the same key format as ThumbnailsElementsTitles.
    /// </summary>
    public readonly Dictionary<string, string> ThumbnailsFrontsTitles = new Dictionary<string, string>();
    /// <summary>
    /// Texture table for "f" types, with the same key format as ThumbnailsElementsTitles.
    /// </summary>
    public readonly Dictionary<string, Texture2D> ThumbnailsFrontsTextures = new Dictionary<string, Texture2D>();

    /// <summary>
    /// Selection line renderer
    /// </summary>
    private LineRenderer _lrShelter = null;

    /// <summary>
    /// The refresh renderer.
    /// </summary>
    private bool _refreshRenderer = false;

    /// <summary>
    /// Shelter elements
    /// </summary>
    public readonly List<ShelterElement> Shelter = new List<ShelterElement>();

    /// <summary>
    /// The s e limit left.
    /// </summary>
    public ShelterElement SELimitLeft;

    /// <summary>
    /// The s e limit right.
    /// </summary>
    public ShelterElement SELimitRight;

    /// <summary>
    /// The go limit left.
    /// </summary>
    private GameObject _goLimitLeft;

    /// <summary>
    /// The go limit right.
    /// </summary>
    private GameObject _goLimitRight;

    /// <summary>
    /// The pos animation (Video Marketing)
    /// </summary>
    private float _posAnimation = 0;

    /// <summary>
    /// Are we currently generating
    /// </summary>
    public bool IsGenerating = false;

    /// <summary>
    /// Shelter Bounding Box
    /// </summary>
    private Bounds _localBounds = new Bounds(Vector3.zero, Vector3.zero);

    /// <summary>
    /// The v3 front top left.
    /// </summary>
    private Vector3 _v3FrontTopLeft;

    /// <summary>
    /// The v3 front top right.
    /// </summary>
    private Vector3 _v3FrontTopRight;

    /// <summary>
    /// The v3 front bottom left.
    /// </summary>
    private Vector3 _v3FrontBottomLeft;

    /// <summary>
    /// The v3 front bottom right.
    /// </summary>
    private Vector3 _v3FrontBottomRight;

    /// <summary>
    /// The v3 back top left.
    /// </summary>
    private Vector3 _v3BackTopLeft;

    /// <summary>
    /// The v3 back top right.
    /// </summary>
    private Vector3 _v3BackTopRight;

    /// <summary>
    /// The v3 back bottom left.
    /// </summary>
    private Vector3 _v3BackBottomLeft;

    /// <summary>
    /// The v3 back bottom right.
    /// </summary>
    private Vector3 _v3BackBottomRight;

    /// <summary>
    /// The pos animation (Video Marketing)
    /// </summary>
    public float PosAnimation
    {
        // A normalized animation time: Update poses every child Animation state at it, and Save
        // and Load store it as a double.
        get { return _posAnimation; }
        set { _posAnimation = value; }
    }

    /// <summary>
    /// Initialize with GUIMenuUI component
    /// </summary>
    private void Awake()
    {
        // The UI is found by component type name on the scene object called MainScene; if the
        // component is missing or is not a NewShelterDesignerUI, _ui stays null, and then DoAction
        // and DoValidate simply return true.
        if (!string.IsNullOrEmpty(UIName))
        {
            FunctionUI_OS3D ui = GameObject.Find("MainScene").GetComponent(UIName) as FunctionUI_OS3D;
            SetUI(ui);
        }
    }

    /// <summary>
    /// Start This instance.
    /// </summary>
    private void Start()
    {
        // Runs as a coroutine because loading the configuration and the prefabs waits on asset
        // bundle loading across frames.
        StartCoroutine(StartCR());
    }

    /// <summary>
    /// Update This instance.
    /// </summary>
    private void Update()
    {
        // Set by StartSelectionRenderer, so the outline is redrawn once on the next frame and the
        // flag is then cleared.
        if (_refreshRenderer)
        {
            UpdateSelectionRenderer();
            _refreshRenderer = false;
        }

        // Generate sets this flag when it finishes; the 2D positions are copied from PosZ3D only
        // while the designer menu is shown, and the highlighter is reinitialized because new child
        // renderers may exist.
        if (RecalculatePosZ2D)
        {
            NewGUIMenuShelterDesigner menuShelterDesigner = GameObject.Find("MainWithLibs/NewGUIMenus/ShelterDesigner").GetComponent<NewGUIMenuShelterDesigner>();
            if (menuShelterDesigner != null)
            {
                if (menuShelterDesigner.ItemActionShelterView != null)
                {
                    if (menuShelterDesigner.DisplayGUI)
                    {
                        menuShelterDesigner.ItemActionShelterView.ApplyPosZ3DToPosZ2D();
                    }
                }
            }

            HighlightingSystem.Highlighter highlighter = this.GetComponent<Highlighter>();
            if (highlighter != null)
            {
                highlighter.ReinitMaterials();
            }

            RecalculatePosZ2D = false;
        }

        // Each state whose animation is not playing and whose normalized time differs from
        // PosAnimation is played, enabled and moved to that time; in any other case, such as a
        // later frame where it is playing, it is stopped and disabled. The comparison is an exact
        // float equality.
        var animations = this.GetComponentsInChildren<Animation>();
        foreach (Animation anim in animations)
        {
            foreach (AnimationState state in anim)
            {
                if (!anim.isPlaying && !state.normalizedTime.Equals(PosAnimation))
                {
                    anim.Play();
                    state.enabled = true;
                    state.normalizedTime = PosAnimation;
                }
                else
                {
                    anim.Stop();
                    state.enabled = false;
                }
            }
        }
    }

    /// <summary>
    /// Start coroutine.
    /// </summary>
    private IEnumerator StartCR()
    {
        // The global initialization counter is raised for the whole start sequence and lowered
        // only after the first generation has finished.
        UsefullData.k_InitializingObject++;

        // The limit elements must exist before Load, Save or Generate dereference SELimitLeft and
        // SELimitRight.
        CreateLimitsObjects();

        // Fills the size and style tables; it adds default modules only if Shelter is still empty
        // at that point.
        yield return this.LoadConfiguration();

        // Generate returns at once while this flag is set, so clearing it here is what allows the
        // following call to build the models.
        _initializing = false;

        // load models
        yield return Generate(true);

        // The index helpers return -1 only for an empty list (or positions beyond their ±10000
        // sentinels), so both markers stay inactive whenever at least one module exists.
        if (GetShelterLeftIndex() > -1)
        {
            if (_goLimitLeft != null)
            {
                _goLimitLeft.SetActive(false);
            }

        }

        if (GetShelterRightIndex() > -1)
        {
            if (_goLimitRight != null)
            {
                _goLimitRight.SetActive(false);
            }

        }

        // Matches the increment at the top, reached after generation completes.
        UsefullData.k_InitializingObject--;
    }

    /// <summary>
    /// Get Private Name
    /// </summary>
    public string GetPrivateName()
    {
        return _functionName;
    }

    /// <summary>
    /// Get Function Name
    /// </summary>
    public string GetFunctionName()
    {
        // The private name is used as a text key, and the display name is its translation.
        return TextManager.GetText(this.GetPrivateName());

    }

    /// <summary>
    /// Get Function Identifier
    /// </summary>
    public int GetFunctionId()
    {
        return Id;
    }

    /// <summary>
    /// Get Menu Name
    /// </summary>
    public string GetMenuName()
    {
        return null;
    }

    /// <summary>
    /// Get Menu Pictogram Sprite Name
    /// </summary>
    public string[] GetMenuPictograms()
    {
        return null;
    }

    /// <summary>
    /// Do Action on GUIMenu Item (ObjAssembler, ...)
    /// </summary>
    /// <param name="item">GUIMenu Item</param>
    /// <returns>true if OK</returns>
    public bool DoAction(GUIItemV2 item)
    {
        // Actions are forwarded to the UI with this object; with no UI the action counts as done.
        if (_ui != null)
        {
            return _ui.DoActionUI(this.gameObject, item);
        }

        return true;
    }

    /// <summary>
    /// Do Validation when OK is pressed (ObjAssembler, ...)
    /// </summary>
    /// <returns>true if OK</returns>
    public bool DoValidate()
    {
        // Validation is delegated to the UI; with no UI it always succeeds.
        if (_ui != null)
        {
            return _ui.DoValidateUI();
        }

        return true;
    }

    /// <summary>
    /// Load - ModelConfigurator, ObjShelterDesigner and ObjAssembler
    /// </summary>
    public void Load(BinaryReader buf)
    {
        // Stream layout, matching Save: an int record count that includes both limits, a double
        // animation position, then for each record Name, Type, Size, Style, Opening (double),
        // MatIdx, four booleans and PosZ3D (double).
        int nb = buf.ReadInt32();
        PosAnimation = (float)buf.ReadDouble();

        // destroy all
        foreach (ShelterElement se in this.Shelter)
        {
            // Only module objects are destroyed; the limit marker objects live outside Shelter and
            // are reused by the limit records below.
            if (se.go3D != null)
            {
                Destroy(se.go3D);
            }
        }

        Shelter.Clear();

        for (int i = 0; i < nb; i++)
        {
            ShelterElement se = new ShelterElement();
            se.Name = buf.ReadString();
            se.Type = buf.ReadString();
            se.Size = buf.ReadInt32();
            se.Style = buf.ReadInt32();
            se.Opening = (float)buf.ReadDouble();
            se.MatIdx = buf.ReadInt32();
            se.LockedToPrevious = buf.ReadBoolean();
            se.LockedToNext = buf.ReadBoolean();
            se.AnchorLeft = buf.ReadBoolean();
            se.AnchorRight = buf.ReadBoolean();
            se.PosZ3D = (float)buf.ReadDouble();
            // Limit records are recognized by Type, not by position in the stream; the marker
            // object and 2D width are not serialized, so the new record takes them over from the
            // current limit element before replacing it.
            if (se.Type == "LeftLimit")
            {
                se.go3D = SELimitLeft.go3D;
                se.WidthZ2D = SELimitLeft.WidthZ2D;
                SELimitLeft = se;
            }
            else if (se.Type == "RightLimit")
            {
                se.go3D = SELimitRight.go3D;
                se.WidthZ2D = SELimitRight.WidthZ2D;
                SELimitRight = se;
            }
            else
            {
                // Every other record becomes a module in stream order with no object yet, so
                // Generate will instantiate it.
                Shelter.Add(se);
            }
        }

        // Generate(false) keeps the loaded start position, but it recomputes the PosZ3D of each
        // later module from the Openings.
        StartCoroutine(Generate(false));
    }

    /// <summary>
    /// Save - ModelConfigurator, ObjShelterDesigner and ObjAssembler
    /// </summary>
    public void Save(BinaryWriter buf)
    {
        // The count includes the two limit records so that Load reads them back; they are written
        // first, then the modules in list order. The field order must stay identical to Load.
        buf.Write(Shelter.Count + 2);
        buf.Write((double)PosAnimation);
        buf.Write(SELimitLeft.Name);
        buf.Write(SELimitLeft.Type);
        buf.Write(SELimitLeft.Size);
        buf.Write(SELimitLeft.Style);
        buf.Write((double)SELimitLeft.Opening);
        buf.Write(SELimitLeft.MatIdx);
        buf.Write(SELimitLeft.LockedToPrevious);
        buf.Write(SELimitLeft.LockedToNext);
        buf.Write(SELimitLeft.AnchorLeft);
        buf.Write(SELimitLeft.AnchorRight);
        buf.Write((double)SELimitLeft.PosZ3D);
        buf.Write(SELimitRight.Name);
        buf.Write(SELimitRight.Type);
        buf.Write(SELimitRight.Size);
        buf.Write(SELimitRight.Style);
        buf.Write((double)SELimitRight.Opening);
        buf.Write(SELimitRight.MatIdx);
        buf.Write(SELimitRight.LockedToPrevious);
        buf.Write(SELimitRight.LockedToNext);
        buf.Write(SELimitRight.AnchorLeft);
        buf.Write(SELimitRight.AnchorRight);
        buf.Write((double)SELimitRight.PosZ3D);
        foreach (ShelterElement se in this.Shelter)
        {
            buf.Write(se.Name);
            buf.Write(se.Type);
            buf.Write(se.Size);
            buf.Write(se.Style);
            buf.Write((double)se.Opening);
            buf.Write(se.MatIdx);
            buf.Write(se.LockedToPrevious);
            buf.Write(se.LockedToNext);
            buf.Write(se.AnchorLeft);
            buf.Write(se.AnchorRight);
            buf.Write((double)se.PosZ3D);
        }
    }

    /// <summary>
    /// Set GUIMenu Item (when it's clicked)
    /// </summary>
    /// <param name="guiItem">GUIMenu Item</param>
    public void SetGUIItem(GUIItemV2 guiItem)
    {
    }

    /// <summary>
    /// Set UI
    /// </summary>
    /// <param name="ui">UI(Function_UI)</param>
    public void SetUI(FunctionUI_OS3D ui)
    {
        // Any UI that is not a NewShelterDesignerUI leaves _ui null.
        _ui = ui as NewShelterDesignerUI;
    }

    /// <summary>
    /// Get Configuration
    /// </summary>
    /// <returns>configuration (materials)</returns>
    public ArrayList GetConfig()
    {
        return null;
    }

    /// <summary>
    /// Set Configuration
    /// </summary>
    /// <param name="config">configuration (materials)</param>
    public void SetConfig(ArrayList config)
    {
    }

    /// <summary>
    /// Loads the configuration.
    /// </summary>
    public IEnumerator LoadConfiguration()
    {
        // ObjData and its ObjectModel are set up elsewhere, so this polls once per frame until
        // both are available, because the library is needed to locate the bundle.
        while (this.gameObject.GetComponent<ObjData>() == null)
        {
            yield return new WaitForEndOfFrame();
        }
        while (this.gameObject.GetComponent<ObjData>().ObjectModel == null)
        {
            yield return new WaitForEndOfFrame();
        }

        OSLib library = this.GetComponent<ObjData>().ObjectModel.GetLibrary();
        // The bundle is read from UsefulFunctions.LoadedAssetBundle once the shared loading flag
        // clears.
        yield return UsefulFunctions.LoadAssetBundle(library.AssetBundlePath, library.Version);

        while (UsefulFunctions.isLoadingAssetBundle)
        {
            yield return new WaitForEndOfFrame();
        }

        AssetBundle assetBundle = UsefulFunctions.LoadedAssetBundle;

        if (assetBundle != null)
        {
            // LoadAsset gives null when no asset has this name, and then the tables and the
            // default modules stay untouched.
            TextAsset textAsset = assetBundle.LoadAsset<TextAsset>(this.ConfigurationName + "_conf");

            if (textAsset != null)
            {
                var pr = new XMLParser();
                var mainNode = pr.Parse(textAsset.text);
                // Only the first settings node is read, and its name@nom value becomes the suffix
                // of every key, texture and prefab name built below.
                var settingsNode = mainNode.GetNode("settings>0");

                string name = settingsNode.GetNode("name>0").GetValue("@nom");

                // Each size node declares a type and how many sizes and styles it covers;
                // int.Parse throws if either count is missing or not a number.
                foreach (XMLNode modelType in settingsNode.GetNode("sizes>0").GetNodeList("size"))
                {
                    string tryp = modelType.GetValue("@type");
                    int niSizes = int.Parse(modelType.GetValue("@nbsizes"));
                    int niStyles = int.Parse(modelType.GetValue("@nbstyles"));

                    // Type "f" goes to the front tables and any other type to the element tables.
                    Dictionary<string, string> titlesDico = tryp.Equals("f") ? ThumbnailsFrontsTitles : ThumbnailsElementsTitles;
                    Dictionary<string, Texture2D> texturesDico = tryp.Equals("f") ? ThumbnailsFrontsTextures : ThumbnailsElementsTextures;

                    for (int iStyle = 1; iStyle <= niStyles; iStyle++)
                    {
                        // For type "b", style 3 and name "abc" this gives the key "b_xx_03_abc"
                        // and the texture name "b03_abc".
                        string key = tryp + "_xx_" + iStyle.ToString("00") + "_" + name;
                        string textureName = tryp + iStyle.ToString("00") + "_" + name;
                        Texture2D text = assetBundle.LoadAsset<Texture2D>(textureName);
                        // Add throws if the same type and style were already registered by an
                        // earlier size node.
                        titlesDico.Add(key, iStyle.ToString("00"));
                        texturesDico.Add(key, text);
                    }

                    // The optional names node overrides titles by style number; the indexer also
                    // creates a key that the style loop did not add.
                    XMLNode namesNode = modelType.GetNode("names>0");

                    if (namesNode != null)
                    {
                        foreach (XMLNode styleNameNode in namesNode.GetNodeList("name"))
                        {
                            int iStyle = int.Parse(styleNameNode.GetValue("@style"));
                            string styleName = styleNameNode.GetValue("@name");
                            string key = tryp + "_xx_" + iStyle.ToString("00") + "_" + name;

                            titlesDico[key] = styleName;
                        }

                    }

                    // The size tables use the same split: Facades for "f", Blocs for any other
                    // type.
                    Dictionary<int, string[]> pDico = tryp.Equals("f") ? FacadesTitles : BlocsTitles;
                    Dictionary<int, string[]> fDico = tryp.Equals("f") ? FacadesFileNames : BlocsFileNames;

                    // With 2 sizes and 3 styles, size 1 yields titles {"01","01","01"} and file
                    // names {"01_01_abc","01_02_abc","01_03_abc"}.
                    for (int iSize = 1; iSize <= niSizes; iSize++)
                    {
                        List<string> tryps = new List<string>();
                        List<string> filenames = new List<string>();

                        for (int iStyle = 1; iStyle <= niStyles; iStyle++)
                        {
                            tryps.Add(iSize.ToString("00"));
                            filenames.Add(iSize.ToString("00") + "_" + iStyle.ToString("00") + "_" + name);
                        }

                        // When an earlier size node of the same kind already filled this size, the
                        // new entries are appended after the old ones by copying both into a
                        // longer array.
                        if (pDico.ContainsKey(iSize))
                        {
                            string[] addresses = pDico[iSize];
                            string[] newAddresses = new string[addresses.Length + tryps.Count];
                            int j = 0;
                            foreach (string addr in addresses)
                            {
                                newAddresses[j++] = addr;
                            }
                            // Exactly niStyles entries are copied, which equals the number just
                            // built.
                            for (int iStyle = 0; iStyle < niStyles; iStyle++)
                            {
                                newAddresses[j++] = tryps[iStyle];
                            }
                            pDico[iSize] = newAddresses;
                        }
                        else
                        {
                            pDico.Add(iSize, tryps.ToArray());
                        }

                        if (fDico.ContainsKey(iSize))
                        {
                            string[] addresses = fDico[iSize];
                            string[] newAddresses = new string[addresses.Length + filenames.Count];
                            int j = 0;
                            foreach (string addr in addresses)
                            {
                                newAddresses[j++] = addr;
                            }
                            for (int iStyle = 0; iStyle < niStyles; iStyle++)
                            {
                                newAddresses[j++] = filenames[iStyle];
                            }
                            fDico[iSize] = newAddresses;
                        }
                        else
                        {
                            fDico.Add(iSize, filenames.ToArray());
                        }
                    }
                }

                // default configuration
                if (Shelter.Count == 0)
                {
                    XMLNodeList defaultConfModules = settingsNode.GetNode("defaultConf>0").GetNodeList("module");

                    // destroy all
                    foreach (ShelterElement se in this.Shelter)
                    {
                        if (se.go3D != null)
                        {
                            Destroy(se.go3D);
                        }
                    }

                    Shelter.Clear();

                    foreach (XMLNode dcmodule in defaultConfModules)
                    {
                        ShelterElement seDefault = new ShelterElement();
                        seDefault.Name = name;
                        seDefault.Type = dcmodule.GetValue("@type");
                        seDefault.Size = int.Parse(dcmodule.GetValue("@size"));
                        seDefault.Style = int.Parse(dcmodule.GetValue("@style"));

                        Shelter.Add(seDefault);
                    }
                }

            }

            // Reached only when a bundle was obtained, after all assets needed from it are read.
            yield return UsefulFunctions.UnloadAssetBundle(assetBundle);
        }
    }

    /// <summary>
    /// generates the 3D models (GameObject) of the shelter elements
    /// </summary>
    public IEnumerator Generate(bool resetPosition = false, AssetBundle assetBundle = null)
    {
        // Every exit path below clears this flag again, including the two early returns.
        IsGenerating = true;

        // Calls made before LoadConfiguration finishes do nothing and are not retried.
        if (_initializing)
        {
                IsGenerating = false;
                yield break;
        }

        // With no modules there is nothing to place; the code below also reads the last element of
        // Shelter.
        if (Shelter.Count == 0)
        {
                IsGenerating = false;
                yield break;
        }

        ObjData objData = this.GetComponent<ObjData>();
        // The current material configuration is captured before new objects are created and
        // applied again after generation.
        Dictionary<string, int> config = objData.GetCurrentConfiguration();

        // A bundle passed in by the caller stays the caller's to unload; otherwise this call loads
        // one only when some module lacks an object, and unloads it at the end.
        bool initAB = (assetBundle == null);

        // A limit's bounding box is measured only while its depth is still zero, meaning it was
        // never measured.
        if (SELimitLeft.go3D != null)
        {
            Vector3 s = SELimitLeft.BBox.size;
            if (s.z.Equals(0) == true)
            {
                InitShelterElementLimits(ref SELimitLeft);
            }
        }
        if (SELimitRight.go3D != null)
        {
            Vector3 s = SELimitRight.BBox.size;
            if (s.z.Equals(0) == true)
            {
                InitShelterElementLimits(ref SELimitRight);
            }
        }

        // set the position of all elements
        float posElement = 0;
        // Without a reset, the first module that has a nonzero PosZ3D or an existing object gives
        // the start of the chain; with a reset, or when no such module exists, the chain starts at
        // 0.
        if (resetPosition == false)
        {
            foreach (ShelterElement se in this.Shelter)
            {
                if (se.PosZ3D.Equals(0) == false || se.go3D != null)
                {
                    posElement = se.PosZ3D;
                    break;
                }
            }
        }

        // generate 3D objets (walls)
        for (int i = 0; i < Shelter.Count; i++)
        {
            var se = Shelter[i];

            // Modules that already have an object keep it; only missing ones are loaded.
            if (se.go3D == null)
            {
                // load the current model ("se")
                if (initAB && assetBundle == null)
                {
                    // Reached at most once per call: the bundle is loaded on the first module that
                    // lacks an object, after waiting for ObjData and its model.
                    while (this.gameObject.GetComponent<ObjData>() == null)
                    {
                        yield return new WaitForEndOfFrame();
                    }
                    while (this.gameObject.GetComponent<ObjData>().ObjectModel == null)
                    {
                        yield return new WaitForEndOfFrame();
                    }

                    OSLib library = this.GetComponent<ObjData>().ObjectModel.GetLibrary();
                    yield return UsefulFunctions.LoadAssetBundle(library.AssetBundlePath, library.Version);

                    while (UsefulFunctions.isLoadingAssetBundle)
                    {
                        yield return new WaitForEndOfFrame();
                    }

                    assetBundle = UsefulFunctions.LoadedAssetBundle;
                }

                if (assetBundle != null)
                {
                    if (se.go3D == null)
                    {
                        // Prefab address "Type_SS_TT_Name", e.g. type "f", size 2, style 1, name
                        // "abc" gives "f_02_01_abc".
                        string addr = se.Type + "_" + se.Size.ToString("00") + "_" + se.Style.ToString("00") + "_" + se.Name;
                        GameObject goPrefab2 = assetBundle.LoadAsset<GameObject>(addr);

                        if (goPrefab2 == null)
                        {
                            // Fallback address with 1 after the type for the first module and 2
                            // for any other, e.g. "f1_02_01_abc" or "f2_02_01_abc".
                            addr = se.Type + ((i == 0) ? 1 : 2) + "_" + se.Size.ToString("00") + "_" + se.Style.ToString("00") + "_" + se.Name;
                            goPrefab2 = assetBundle.LoadAsset<GameObject>(addr);
                        }

                        if (goPrefab2 != null)
                        {
                            // The instance is parented to this object and reset to its local
                            // origin before its rotation is adjusted.
                            se.go3D = GameObject.Instantiate(goPrefab2, Vector3.zero, Quaternion.identity) as GameObject;

                            se.go3D.transform.parent = transform;
                            se.go3D.transform.localPosition = Vector3.zero;
                            se.go3D.transform.localRotation = Quaternion.identity;

                            // remove local angle Z
                            se.go3D.transform.localEulerAngles = new Vector3(goPrefab2.transform.localEulerAngles.x, goPrefab2.transform.localEulerAngles.y, 0);
                            // For a one-letter type, addr[1] is '_' only when the unnumbered
                            // address matched, so the extra half turn applies only to a first
                            // module of type "f" loaded that way; the loop keeps Y within [0,
                            // 360).
                            if (addr[1] == '_' && i == 0 && se.Type == "f") // facade: add 180 when first item cases (facade below other items)
                            {
                                Vector3 ea = se.go3D.transform.localEulerAngles;
                                ea.y += 180;
                                while (ea.y >= 360)
                                {
                                    ea.y -= 360;
                                }
                                se.go3D.transform.localEulerAngles = ea;

                            }

                            // init and decale mesh
                            InitShelterElementLimits(ref se);

                        }
                        else
                        {
                            // A missing prefab leaves the module without an object, so it is
                            // skipped in positioning and geometry updates.
                            Debug.LogError("Shelter element '" + addr + "' not found");
                        }

                    }
                }
            }

            if (se.go3D != null)
            {
                // On a reset the last module is fully opened.
                if (resetPosition)
                {
                    if (i == this.Shelter.Count - 1)
                    {
                        se.Opening = 1;
                    }
                }


                // Every module with an object starts at the running position; walls advance it by
                // Opening times depth, and facades advance nothing. From 0, a wall of depth 2 with
                // Opening 1 puts the next module at 2, and with Opening 0.5 at 1.
                se.PosZ3D = posElement;
                if (!se.Type.Equals("f"))
                {
                    posElement += se.Opening * se.BBox.size.z;
                }
            }
        }

        // fix layer
        ObjData.FixObject(this.gameObject);

        // reinit available materials list (based on previous config)
        objData.ApplyMaterialsConfiguration(config);

        // then fit the limits
        if (resetPosition)
        {
            // On a reset the left limit takes the leftmost module's start, and the right limit
            // takes the rightmost module's start plus the last module's depth (zero if that one is
            // a facade).
            ShelterElement seLeft = GetShelterLeftObject();
            SELimitLeft.PosZ3D = seLeft.PosZ3D;
            ShelterElement seRight = GetShelterRightObject();
            SELimitRight.PosZ3D = seRight.PosZ3D + (Shelter[Shelter.Count - 1].Type.Equals("f") ? 0 : Shelter[Shelter.Count - 1].BBox.size.z);
        }
        else
        {
            // Otherwise limits are only pushed outward, never pulled in: a left limit at 0.5 with
            // the leftmost module at 0.2 gets diff -0.3 and moves to 0.2, and its box center
            // shifts by the same amount.
            ShelterElement seLeft = GetShelterLeftObject();
            if (seLeft != null)
            {
                float newLeft = SELimitLeft.PosZ3D;
                float elementLeft = seLeft.PosZ3D;
                if (newLeft > elementLeft)
                {
                    float diff = elementLeft - newLeft;
                    SELimitLeft.BBox.center += new Vector3(0, 0, diff);
                    SELimitLeft.PosZ3D += diff;
                }
            }

            ShelterElement seRight = GetShelterRightObject();
            if (seRight != null)
            {
                float newRight = SELimitRight.PosZ3D;
                float elementRight = seRight.PosZ3D + (seRight.Type.Equals("f") ? 0 : seRight.BBox.size.z);
                if (newRight < elementRight)
                {
                    float diff = elementRight - newRight;
                    SELimitRight.BBox.center += new Vector3(0, 0, diff);
                    SELimitRight.PosZ3D += diff;
                }
            }
        }

        // Only a bundle that this call loaded itself is unloaded.
        if (initAB)
        {
            yield return UsefulFunctions.UnloadAssetBundle(assetBundle);
        }

        // resetPosition
        if (resetPosition)
        {
            // With a reset the chain started at 0, so posElement is the total length, and
            // subtracting half centers the shelter. Three walls of depth 2 start at 0, 2 and 4,
            // total 6, so they end up at -3, -1 and 1, with the limits at -3 and 3.
            float ecart = posElement / 2;
            foreach (ShelterElement se in this.Shelter)
            {
                se.PosZ3D -= ecart;
            }

            // for limits
            SELimitLeft.PosZ3D -= ecart;
            SELimitRight.PosZ3D -= ecart;
        }

        // at the end, apply raw position to geometry
        ApplyPosZ3DToGeometry();

        // ok
        RecalculatePosZ2D = true;
        // Generation may have added renderers, so the highlighter rebuilds its material list.
        Highlighter h = this.GetComponent<Highlighter>();
        if (h != null)
        {
            h.ReinitMaterials();
        }
        IsGenerating = false;
    }

    /// <summary>
    /// applies shelter updated internal parameters to geometry and visual 3D
    /// </summary>
    public void ApplyPosZ3DToGeometry()
    {
        // The left marker sits 0.14 outside the left limit, and a further first-module depth
        // outward when that module is a facade; this reads Shelter[0], so at least one module is
        // expected.
        if (SELimitLeft.go3D != null)
        {
            ShelterElement se = Shelter[0];
            SELimitLeft.go3D.transform.localPosition = new Vector3(0, 0, SELimitLeft.PosZ3D - (se.Type.Equals("f") ? se.BBox.size.z : 0) - 0.14f);
        }
        if (SELimitRight.go3D != null)
        {
            // Mirror of the left marker, using the last module and pushing outward in the positive
            // direction.
            ShelterElement se = Shelter[Shelter.Count - 1];
            SELimitRight.go3D.transform.localPosition = new Vector3(0, 0, SELimitRight.PosZ3D + (se.Type.Equals("f") ? se.BBox.size.z : 0) + 0.14f);
        }
        for (int i = 0; i < Shelter.Count; i++)
        {
            ShelterElement se = Shelter[i];
            if (se.go3D == null)
            {
                continue;
            }
            Vector3 pos = se.go3D.transform.localPosition;

            // A wall's pivot is treated as its center, so it is placed half its depth past PosZ3D
            // and spans PosZ3D to PosZ3D plus its depth; facades sit exactly at PosZ3D. For PosZ3D
            // -3 and depth 2 the wall's Z is -2, while X and Y are kept.
            pos.z = se.PosZ3D + (se.Type.Equals("f") ? 0 : se.BBox.extents.z);

            se.go3D.transform.localPosition = pos;
            se.go3D.transform.localScale = Vector3.one;
        }

        // The menu recomputes its rectangles after the geometry has moved.
        if (_ui.MenuShelterDesigner != null)
        {
            _ui.MenuShelterDesigner.SetRectsOnResize();
        }
    }

    /// <summary>
    /// applies shelter GUI parameters - position - to opening
    /// </summary>
    public void ApplyPosZ3DToOpening()
    {
        // The inverse of the advance in Generate: Opening becomes the gap to the next element, or
        // to the right limit for the last module, divided by its depth. A module at 0 with the
        // next at 1.5 and depth 2 gets 0.75; zero-depth modules keep their Opening.
        if (Shelter.Count > 0)
        {
            for (int i = 0; i < Shelter.Count; i++)
            {
                ShelterElement se = Shelter[i];
                ShelterElement seNext = i < Shelter.Count - 1 ? Shelter[i + 1] : SELimitRight;
                if (se.BBox.size.z > 0)
                {
                    se.Opening = (seNext.PosZ3D - se.PosZ3D) / se.BBox.size.z;
                }
            }
        }
    }

    /// <summary>
    /// Applies geometry to PosZ3D (not implemented).
    /// </summary>
    public void ApplyGeometryToPosZ3D()
    {
        Debug.LogError("ApplyGeometryToPosZ3D not yet implemented");
    }

    /// <summary>
    /// Create Limits GameObjects.
    /// </summary>
    private void CreateLimitsObjects()
    {
        // Both limit elements always exist, with a 2D width of 2 and the Type strings that Load
        // recognizes.
        this.SELimitLeft = new ShelterElement();
        this.SELimitLeft.WidthZ2D = 2;
        this.SELimitLeft.Name = "LeftLimit";
        this.SELimitLeft.Type = "LeftLimit";

        this.SELimitRight = new ShelterElement();
        this.SELimitRight.WidthZ2D = 2;
        this.SELimitRight.Name = "RightLimit";
        this.SELimitRight.Type = "RightLimit";

        // For objects whose name starts with "Cintre" the limits get no marker objects; with go3D
        // null, Generate skips their measurement and ApplyPosZ3DToGeometry skips their placement.
        if (this.gameObject.name.StartsWith("Cintre") == false)
        {
            // left
            _goLimitLeft = GameObject.Instantiate(this.Limit) as GameObject;
            _goLimitLeft.SetActive(false);
            _goLimitLeft.transform.parent = this.transform;
            ObjData.FixObject(_goLimitLeft);
            _goLimitLeft.transform.localPosition = Vector3.zero;
            _goLimitLeft.transform.localRotation = Quaternion.identity;
            _goLimitLeft.transform.localEulerAngles = new Vector3(0, 0, 0);
            _goLimitLeft.transform.localScale = new Vector3(2, 1, 1);
            SELimitLeft.go3D = _goLimitLeft;
            SELimitLeft.go3D.name = "LeftLimit";


            // Reading .material gives each renderer its own material instance, so the tint affects
            // only this marker; the _Huetint property takes precedence over _Color.
            foreach (var meshRenderer in _goLimitLeft.GetComponentsInChildren<MeshRenderer>())
            {
                if (meshRenderer.material.HasProperty("_Huetint"))
                {
                    meshRenderer.material.SetColor("_Huetint", new Color(30 / 255f, 198 / 255f, 30 / 255f));
                }
                else if (meshRenderer.material.HasProperty("_Color"))
                {
                    meshRenderer.material.SetColor("_Color", new Color(30 / 255f, 198 / 255f, 30 / 255f));
                }
            }

            // right
            _goLimitRight = GameObject.Instantiate(this.Limit) as GameObject;
            _goLimitRight.SetActive(false);
            ObjData.FixObject(_goLimitRight);
            _goLimitRight.transform.parent = this.transform;
            _goLimitRight.transform.localPosition = Vector3.zero;
            _goLimitRight.transform.localRotation = Quaternion.identity;
            // The right marker is turned half a turn about Y, matching the rotations noted on the
            // Limit field.
            _goLimitRight.transform.localEulerAngles = new Vector3(0, 180, 0);
            _goLimitRight.transform.localScale = new Vector3(2, 1, 1);
            SELimitRight.go3D = _goLimitRight;
            SELimitRight.go3D.name = "RightLimit";

            foreach (var meshRenderer in _goLimitRight.GetComponentsInChildren<MeshRenderer>())
            {
                if (meshRenderer.material.HasProperty("_Huetint"))
                {
                    meshRenderer.material.SetColor("_Huetint", new Color(244 / 255f, 118 / 255f, 86 / 255f));
                }
                else if (meshRenderer.material.HasProperty("_Color"))
                {
                    meshRenderer.material.SetColor("_Color", new Color(244 / 255f, 118 / 255f, 86 / 255f));
                }
            }
        }
        else
        {
            // Any marker objects created earlier are destroyed so that neither limit keeps one.
            if (_goLimitLeft != null)
            {
                Destroy(_goLimitLeft);
                _goLimitLeft = null;
            }

            SELimitLeft.go3D = null;
            if (_goLimitRight != null)
            {
                Destroy(_goLimitRight);
                _goLimitRight = null;
            }

            SELimitRight.go3D = null;
        }
    }

    /// <summary>
    /// Start Selection Renderer.
    /// </summary>
    public void StartSelectionRenderer()
    {
        // An existing LineRenderer is reused, and local-space points let the outline follow the
        // object.
        _lrShelter = gameObject.GetComponent<LineRenderer>();
        if (_lrShelter == null)
        {
            _lrShelter = gameObject.AddComponent<LineRenderer>();
        }

        if (_lrShelter != null)
        {
            _lrShelter.enabled = true;
            _lrShelter.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
            _lrShelter.receiveShadows = false;
            _lrShelter.useWorldSpace = false;
            _lrShelter.SetVertexCount(0);

            // The outline starts fully transparent until UpdateSelectionRenderer sets the real
            // colors.
            Color c = Color.green;
            c.a = 0.0f;

            _lrShelter.SetColors(c, c);

            // Makes Update redraw once more on the next frame, in addition to the immediate draw
            // below.
            _refreshRenderer = true;

            if (Global.PC.objObjInteraction.shaderSelection != null)
            {
                _lrShelter.material = new Material(Global.PC.objObjInteraction.shaderSelection);
            }
        }

        UpdateSelectionRenderer();
    }

    /// <summary>
    /// Stop Selection Renderer.
    /// </summary>
    public void StopSelectionRenderer()
    {
        // Only disables the component and drops the reference; the component stays on the object
        // for StartSelectionRenderer to reuse.
        if (_lrShelter != null)
        {
            _lrShelter.enabled = false;
            _lrShelter = null;
        }
    }

    /// <summary>
    /// Update Selection Renderer.
    /// </summary>
    public void UpdateSelectionRenderer()
    {
        // Nothing is drawn until StartSelectionRenderer has provided a LineRenderer.
        if (_lrShelter == null)
        {
            return;
        }

        // A non-negative selected index from the designer menu indexes Shelter directly; otherwise
        // the outline covers the whole shelter.
        NewGUIMenuShelterDesigner menu = GameObject.Find("MainWithLibs/NewGUIMenus/ShelterDesigner").GetComponent<NewGUIMenuShelterDesigner>();
        if (menu != null && menu.ItemActionShelterView != null && menu.ItemActionShelterView.ShelterElementSelectedIndex >= 0)
        {
            ShelterElement se = Shelter[menu.ItemActionShelterView.ShelterElementSelectedIndex];
            if (se.go3D != null)
            {
                // BBox is already rotated into the parent's frame by InitShelterElementLimits, so
                // adding the module's local position below yields corners in this object's local
                // space.
                Bounds bounds = se.BBox;
                Vector3 center = bounds.center;
                Vector3 ex = bounds.extents;

                _v3FrontTopLeft = new Vector3(center.x - ex.x, center.y + ex.y, center.z - ex.z);
                _v3FrontTopRight = new Vector3(center.x + ex.x, center.y + ex.y, center.z - ex.z);
                _v3FrontBottomLeft = new Vector3(center.x - ex.x, center.y - ex.y, center.z - ex.z);
                _v3FrontBottomRight = new Vector3(center.x + ex.x, center.y - ex.y, center.z - ex.z);

                _v3BackTopLeft = new Vector3(center.x - ex.x, center.y + ex.y, center.z + ex.z);
                _v3BackTopRight = new Vector3(center.x + ex.x, center.y + ex.y, center.z + ex.z);
                _v3BackBottomLeft = new Vector3(center.x - ex.x, center.y - ex.y, center.z + ex.z);
                _v3BackBottomRight = new Vector3(center.x + ex.x, center.y - ex.y, center.z + ex.z);

                // Each corner is pushed 5 cm outward on every axis so the outline stays outside
                // the module.
                float delta = 0.05f;

                _v3FrontTopLeft += new Vector3(-delta, delta, -delta);
                _v3FrontTopRight += new Vector3(delta, delta, -delta);
                _v3FrontBottomLeft += new Vector3(-delta, -delta, -delta);
                _v3FrontBottomRight += new Vector3(delta, -delta, -delta);

                _v3BackTopLeft += new Vector3(-delta, delta, delta);
                _v3BackTopRight += new Vector3(delta, delta, delta);
                _v3BackBottomLeft += new Vector3(-delta, -delta, delta);
                _v3BackBottomRight += new Vector3(delta, -delta, delta);

                Vector3 ct = se.go3D.transform.localPosition;

                _v3FrontTopLeft += ct;
                _v3FrontTopRight += ct;
                _v3FrontBottomLeft += ct;
                _v3FrontBottomRight += ct;

                _v3BackTopLeft += ct;
                _v3BackTopRight += ct;
                _v3BackBottomLeft += ct;
                _v3BackBottomRight += ct;

                // Alpha is 0.1 during the second half of each second and 1 otherwise; it changes
                // only as often as this method is called.
                bool blink = Time.time % 1 > 0.5f;
                Color c = Color.green;
                c.a = blink ? 0.1f : 1.0f;
                _lrShelter.SetColors(c, c);

                float width = 0.2f;
                _lrShelter.SetWidth(width, width);
            }
        }
        else
        {
            // whole shelter
            _localBounds = ObjBehav.CalculateBoundingBox(this.gameObject, false, false);
            Vector3 center = _localBounds.center;
            Vector3 ex = _localBounds.extents;

            _v3FrontTopLeft = new Vector3(center.x - ex.x, center.y + ex.y, center.z - ex.z);
            _v3FrontTopRight = new Vector3(center.x + ex.x, center.y + ex.y, center.z - ex.z);
            _v3FrontBottomLeft = new Vector3(center.x - ex.x, center.y - ex.y, center.z - ex.z);
            _v3FrontBottomRight = new Vector3(center.x + ex.x, center.y - ex.y, center.z - ex.z);

            _v3BackTopLeft = new Vector3(center.x - ex.x, center.y + ex.y, center.z + ex.z);
            _v3BackTopRight = new Vector3(center.x + ex.x, center.y + ex.y, center.z + ex.z);
            _v3BackBottomLeft = new Vector3(center.x - ex.x, center.y - ex.y, center.z + ex.z);
            _v3BackBottomRight = new Vector3(center.x + ex.x, center.y - ex.y, center.z + ex.z);

            float delta = 0.015f;

            _v3FrontTopLeft += new Vector3(-delta, delta, -delta);
            _v3FrontTopRight += new Vector3(delta, delta, -delta);
            _v3FrontBottomLeft += new Vector3(-delta, -delta, -delta);
            _v3FrontBottomRight += new Vector3(delta, -delta, -delta);

            _v3BackTopLeft += new Vector3(-delta, delta, delta);
            _v3BackTopRight += new Vector3(delta, delta, delta);
            _v3BackBottomLeft += new Vector3(-delta, -delta, delta);
            _v3BackBottomRight += new Vector3(delta, -delta, delta);

            Color c = Color.green;
            c.a = 1;
            _lrShelter.SetColors(c, c);

            float width = 0.1f;
            _lrShelter.SetWidth(width, width);

        }

        // A LineRenderer draws one continuous strip, so the 34 points walk every box edge in a
        // single path, going over some edges twice.
        _lrShelter.SetVertexCount(34);
        int i = 0;

        #region Hard Way

        _lrShelter.SetPosition(i++, _v3FrontTopLeft);
        _lrShelter.SetPosition(i++, _v3FrontTopRight);
        _lrShelter.SetPosition(i++, _v3FrontBottomRight);
        _lrShelter.SetPosition(i++, _v3BackBottomRight);
        _lrShelter.SetPosition(i++, _v3BackTopRight);
        _lrShelter.SetPosition(i++, _v3BackTopLeft);
        _lrShelter.SetPosition(i++, _v3BackBottomLeft);
        _lrShelter.SetPosition(i++, _v3FrontBottomLeft);
        _lrShelter.SetPosition(i++, _v3FrontTopLeft);
        _lrShelter.SetPosition(i++, _v3FrontBottomLeft);
        _lrShelter.SetPosition(i++, _v3BackBottomLeft);
        _lrShelter.SetPosition(i++, _v3BackTopLeft);
        _lrShelter.SetPosition(i++, _v3BackTopRight);
        _lrShelter.SetPosition(i++, _v3BackBottomRight);
        _lrShelter.SetPosition(i++, _v3FrontBottomRight);
        _lrShelter.SetPosition(i++, _v3FrontTopRight);
        _lrShelter.SetPosition(i++, _v3FrontTopLeft);
        _lrShelter.SetPosition(i++, _v3BackTopLeft);
        _lrShelter.SetPosition(i++, _v3BackTopRight);
        _lrShelter.SetPosition(i++, _v3FrontTopRight);
        _lrShelter.SetPosition(i++, _v3FrontTopLeft);
        _lrShelter.SetPosition(i++, _v3FrontTopRight);
        _lrShelter.SetPosition(i++, _v3BackTopRight);
        _lrShelter.SetPosition(i++, _v3BackTopLeft);
        _lrShelter.SetPosition(i++, _v3FrontTopLeft);
        _lrShelter.SetPosition(i++, _v3FrontBottomLeft);
        _lrShelter.SetPosition(i++, _v3BackBottomLeft);
        _lrShelter.SetPosition(i++, _v3BackBottomRight);
        _lrShelter.SetPosition(i++, _v3FrontBottomRight);
        _lrShelter.SetPosition(i++, _v3FrontBottomLeft);
        _lrShelter.SetPosition(i++, _v3FrontBottomRight);
        _lrShelter.SetPosition(i++, _v3BackBottomRight);
        _lrShelter.SetPosition(i++, _v3BackBottomLeft);
        _lrShelter.SetPosition(i++, _v3FrontBottomLeft);

        // Trims the vertex count to the number of points actually written.
        _lrShelter.SetVertexCount(i);

        #endregion
    }

    /// <summary>
    /// gets leftmost shelter element, that's where from which we'll start the guides
    /// </summary>
    /// <returns>see description</returns>
    public ShelterElement GetShelterLeftObject()
    {
        // Returns null when the list is empty.
        int idx = GetShelterLeftIndex();
        if (idx < 0 || idx >= this.Shelter.Count)
        {
            return null;
        }
        else
        {
            return Shelter[idx];
        }
    }

    /// <summary>
    /// Returns the index of the smallest PosZ3D, or -1 for an empty list.
    /// </summary>
    private int GetShelterLeftIndex()
    {
        // Starts from a sentinel of 10000; a later module replaces the current best only if it
        // lies more than 1 cm further left, so near-ties keep the earlier index.
        int result = -1;
        float pos = 10000;

        for (int i = 0; i < Shelter.Count; i++)
        {

            ShelterElement se = Shelter[i];
            if (se.PosZ3D + 0.01f < pos)
            {
                result = i;
                pos = se.PosZ3D;
            }
        }
        return result;
    }

    /// <summary>
    /// gets rightmost shelter element
    /// </summary>
    /// <returns>see description</returns>
    public ShelterElement GetShelterRightObject()
    {
        // Returns null when the list is empty.
        int idx = GetShelterRightIndex();
        if (idx < 0 || idx >= this.Shelter.Count)
        {
            return null;
        }
        else
        {
            return Shelter[idx];
        }
    }

    /// <summary>
    /// gets rightmost shelter element
    /// </summary>
    private int GetShelterRightIndex()
    {

        // Compares end positions: start plus depth for walls and just the start for facades.
        // Scanning backwards with the same 1 cm margin, a near-tie keeps the later index; a facade
        // at 6 wins over a wall that starts at 4 with depth 2.
        int result = -1;
        float pos = -10000;

        for (int i = Shelter.Count - 1; i >= 0; i--)
        {
            ShelterElement se = Shelter[i];
            if ((se.PosZ3D + (se.Type.Equals("f") ? 0 : se.BBox.size.z) - 0.01f) > pos)
            {
                result = i;
                pos = (se.PosZ3D + (se.Type.Equals("f") ? 0 : se.BBox.size.z));
            }
        }

        return result;
    }

    /// <summary>
    /// modify shelter == insert a module (wall or facade)
    /// </summary>
    /// <returns>see description</returns>
    public ShelterElement AddShelterElement(int idxElement, string name, string type, int size, int style)
    {
        // Index 0 inserts at the front; any other index appends at the end.
        ShelterElement se = new ShelterElement();
        se.Name = name;
        se.Type = type;
        se.Size = size;
        se.Style = style;
        if (idxElement == 0)
        {
            Shelter.Insert(idxElement, se);
        }
        else
        {
            // The appended element inherits the former last element's Opening, and that element
            // becomes fully open.
            ShelterElement se2 = Shelter[Shelter.Count - 1];
            se.Opening = se2.Opening;
            se2.Opening = 1;
            Shelter.Add(se);
        }

        // The returned element may not have an object yet if Generate has to wait for the bundle.
        StartCoroutine(Generate(false));

        return se;
    }

    /// <summary>
    /// modify shelter == remove a module (wall or facade)
    /// </summary>
    /// <param name="idxElement">index of the element to remove</param>
    public void RemoveShelterElement(int idxElement)
    {
        // The object is destroyed before the entry is removed; Generate then re-chains positions
        // without resetting them.
        Destroy(Shelter[idxElement].go3D);
        Shelter.RemoveAt(idxElement);

        StartCoroutine(Generate());
    }

    /// <summary>
    /// Initialize limits of ShelterElement Bounding Box
    /// </summary>
    public bool InitShelterElementLimits(ref ShelterElement se)
    {
        // BBox becomes the union of all child mesh bounds, each rotated by its child's local
        // rotation and moved by its child's local position; child scale is not applied. With no
        // MeshFilter, BBox is left unchanged.
        bool first = true;
        foreach (MeshFilter mf in se.go3D.GetComponentsInChildren<MeshFilter>())
        {
            Bounds b = mf.mesh.bounds;

            // Rotating the corners can swap min and max on an axis, so each axis is reordered to
            // keep a valid box.
            Vector3 min = mf.transform.localRotation * b.min;
            Vector3 max = mf.transform.localRotation * b.max;
            if (min.x > max.x)
            {
                float tmp = min.x;
                min.x = max.x;
                max.x = tmp;
            }
            if (min.y > max.y)
            {
                float tmp = min.y;
                min.y = max.y;
                max.y = tmp;
            }
            if (min.z > max.z)
            {
                float tmp = min.z;
                min.z = max.z;
                max.z = tmp;
            }
            b.SetMinMax(min, max);
            b.center += mf.transform.localPosition;

            if (first)
            {
                se.BBox = b;
                first = false;
            }
            else
            {
                se.BBox.Encapsulate(b);
            }
        }

        // The combined box is then rotated by the module's own rotation, so the half turn given to
        // a first facade flips its Z range.
        Vector3 min2 = se.go3D.transform.localRotation * se.BBox.min;
        Vector3 max2 = se.go3D.transform.localRotation * se.BBox.max;
        if (min2.x > max2.x)
        {
            float tmp = min2.x;
            min2.x = max2.x;
            max2.x = tmp;
        }
        if (min2.y > max2.y)
        {
            float tmp = min2.y;
            min2.y = max2.y;
            max2.y = tmp;
        }
        if (min2.z > max2.z)
        {
            float tmp = min2.z;
            min2.z = max2.z;
            max2.z = tmp;
        }
        se.BBox.SetMinMax(min2, max2);

        // remove legs width
        if (se.Style != -1)
        {
            // Unless Style is -1, 7 cm of depth is removed for the legs, clamped at 0: a depth of
            // 2.07 becomes 2.00, which is the step the position chain uses.
            Vector3 s = se.BBox.size;
            s.z -= Function_ShelterDesigner.CShelterLegsWidth;
            if (s.z < 0)
            {
                s.z = 0;
            }
            se.BBox.size = s;
        }

        return true;
    }

    /// <summary>
    /// Replace shelter color
    /// </summary>
    /// <param name="matName">Material to replace</param>
    /// <param name="color">Color to replace</param>
    public IEnumerator ReplaceShelterColor(string matName, Color color)
    {
        // Reading renderer.materials yields per-renderer instances; a slot matches by name prefix,
        // is tinted through _Huetint or else _Color, and the array is assigned back.
        foreach (MeshRenderer renderer in this.GetComponentsInChildren<MeshRenderer>())
        {
            Material[] materials = renderer.materials;
            for (int iMaterial = 0; iMaterial < renderer.materials.Length; iMaterial++)
            {
                if (materials[iMaterial].name.StartsWith(matName) == true)
                {
                    if (materials[iMaterial].HasProperty("_Huetint"))
                    {
                        materials[iMaterial].SetColor("_Huetint", color);
                    }
                    else if (materials[iMaterial].HasProperty("_Color"))
                    {
                        materials[iMaterial].SetColor("_Color", color);
                    }
                }
            }
            renderer.materials = materials;
        }

        yield break;
    }

    /// <summary>
    /// Replace shelter texture.
    /// </summary>
    /// <param name="matName">Material to replace</param>
    /// <param name="texNameToLoad">Texture to load</param>
    public IEnumerator ReplaceShelterTexture(string matName, string texNameToLoad)
    {

        Debug.LogError("not implemented");
        yield break;
    }

    /// <summary>
    /// Replace shelter material.
    /// </summary>
    /// <param name="matName">Material to replace</param>
    /// <param name="matNameToLoad">Material to load</param>
    public IEnumerator ReplaceShelterMaterial(string matName, string matNameToLoad)
    {
        // Unlike Generate, this does not wait for ObjData or its model.
        OSLib library = this.GetComponent<ObjData>().ObjectModel.GetLibrary();
        yield return UsefulFunctions.LoadAssetBundle(library.AssetBundlePath, library.Version);

        while (UsefulFunctions.isLoadingAssetBundle)
        {
            yield return new WaitForEndOfFrame();
        }

        AssetBundle assetBundle = UsefulFunctions.LoadedAssetBundle;

        if (assetBundle != null)
        {
            Material material = assetBundle.LoadAsset(matNameToLoad, typeof(Material)) as Material;
            if (material != null)
            {
                // The loaded material is renamed to matName so that later prefix matches still
                // find it, and every matching slot of every child renderer then receives this one
                // material.
                material.name = matName;
                foreach (MeshRenderer renderer in this.GetComponentsInChildren<MeshRenderer>())
                {
                    Material[] materials = renderer.materials;
                    for (int iMaterial = 0; iMaterial < renderer.materials.Length; iMaterial++)
                    {
                        if (materials[iMaterial].name.StartsWith(matName) == true)
                        {
                            materials[iMaterial] = material;
                        }
                    }
                    renderer.materials = materials;
                }
            }

            yield return UsefulFunctions.UnloadAssetBundle(assetBundle);
        }

        // Runs whether or not the bundle or the material was found.
        Global.PC.isAssetBundleOpened = false;
        yield return MemoryController.ClearMemory(false, false);
    }

    /// <summary>
    /// Gets the shelter pivot position.
    /// </summary>
    public Vector3 GetShelterPivot()
    {
        // The bounding box center is computed in local space and converted to world space.
        Bounds bb = ObjBehav.CalculateBoundingBox(this.gameObject, false, false);
        return this.transform.TransformPoint(bb.center);
    }

    /// <summary>
    /// Swaps the shelter front.
    /// </summary>
    /// <returns>The shelter front.</returns>
    /// <param name="se">Se.</param>
    /// <param name="objName">Object name.</param>
    public IEnumerator SwapShelterFront(ShelterElement se, string objName)
    {
        // Clearing go3D makes Generate instantiate the module again from its current Type, Size
        // and Style while keeping positions.
        Destroy(se.go3D);
        se.go3D = null;

        yield return Generate();
    }
}
