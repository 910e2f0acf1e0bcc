/*
 * Holds the colour chart of a pergola and reads or applies the colour, texture or material chosen
 * for one named sub-object. Awake binds the designer UI and starts LoadConfiguration, which waits
 * for ObjData and its model, reads an XML settings asset from the library's asset bundle and fills
 * ColorChart keyed by entry id. GetMaterialsConfiguration inspects the renderers under
 * pivot/<FunctionName lowercased> to find which chart entry is currently shown and caches it in
 * CurrentConfiguration, which Save writes and Load reads back. ApplyMaterialsConfiguration pushes
 * a configuration onto the model, starting ApplyMaterial coroutines for material entries, while
 * ApplyingMaterial counts the work still in progress.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using RentaRa.Managers;
using RentaRa.UI.Montage;
using UnityEngine;

public class Function_PergolaDesigner : MonoBehaviour, Function_OS3D
{
    public string UIName = "NewPergolaDesignerUI";
    public int Id;
    public string FunctionName;
    public string MenuName;
    public string[] MenuPictograms;
    public string ConfigurationName;

    /// <summary>
    /// Chart entries keyed by Id, filled by LoadConfiguration; a later entry with the same id
    /// replaces an earlier one.
    /// </summary>
    [HideInInspector]
    public Dictionary<int, ColorChartEntry> ColorChart;

    /// <summary>
    /// Counts color nodes read, including ones whose id replaced an existing entry, so it can
    /// exceed the number of Color entries left in ColorChart; GetMaterialsConfiguration uses it
    /// only as a greater-than-zero switch.
    /// </summary>
    [HideInInspector]
    public int ColorChartNbColors;

    [HideInInspector]
    public int ColorChartNbTextures;

    [HideInInspector]
    public int ColorChartNbMaterials;

    NewPergolaDesignerUI _ui;
    /// <summary>
    /// Lazily fetches the component on this object; the cached reference is looked up again
    /// whenever it compares equal to null, including after Unity destroys it.
    /// </summary>
    FunctionConf_PergolaAutoFeet FuncPAF
    {
        get
        {
            if (_funcPAF == null)
            {
                _funcPAF = transform.GetComponent<FunctionConf_PergolaAutoFeet>();
            }
            return _funcPAF;
        }
    }
    FunctionConf_PergolaAutoFeet _funcPAF;

    public bool Active = true;

    public Dictionary<string, int> CurrentConfiguration;
    /// <summary>
    /// Nesting counter of material work in progress, raised on entry to ApplyMaterialsConfiguration
    /// and to each ApplyMaterial coroutine and lowered when each finishes, so it stays above zero
    /// while a started coroutine is still loading.
    /// </summary>
    public int ApplyingMaterial = 0;

    /// <summary>
    /// Display record handed out by GetColorChart, carrying only thumbnail, title and chart id.
    /// </summary>
    public class PergolaColorData
    {
        public Texture2D Thumbnail;
        public string Title;
        public int ID;
    }

    public enum ColorChartType
    {
        Color,
        Texture,
        Material
    }

    /// <summary>
    /// One chart line: Color entries use Color, Texture and Material entries use FileName as a name
    /// prefix or asset name, and Module selects the list GetColorChart returns the entry in.
    /// </summary>
    public class ColorChartEntry
    {
        public ColorChartType Type;
        public int Id;
        public string Module;
        public string Title;
        public Texture2D Thumbnail;
        public Color Color;
        public string FileName;
    }

    void Awake()
    {
        if (!string.IsNullOrEmpty(UIName))
        {
            // Finds the UI by component type name on the MainScene object; SetUI keeps it only if
            // it is a NewPergolaDesignerUI, otherwise _ui stays null and DoAction and DoValidate
            // fall back to their defaults.
            FunctionUI_OS3D ui = GameObject.Find("MainScene").GetComponent(UIName) as FunctionUI_OS3D;
            SetUI(ui);
        }
        // Chart loading is asynchronous, so ColorChart stays null until the coroutine reaches the
        // settings node.
        StartCoroutine(LoadConfiguration());
    }

    #region Function_OS3D implementation
    public string GetPrivateName()
    {
        return FunctionName;
    }

    public string GetFunctionName()
    {
        return TextManager.GetText("PergolaDesigner." + GetPrivateName());
    }

    public int GetFunctionId()
    {
        return Id;
    }

    /// <summary>
    /// Translates each '/'-separated segment on its own and rejoins them, so "A/B" becomes the text
    /// for PergolaDesigner.A, a slash, then the text for PergolaDesigner.B.
    /// </summary>
    public string GetMenuName()
    {
        string name = "";
        string[] sections = MenuName.Split('/');
        for (int i = 0;i < sections.Length;i++)
        {
            if (name.Length > 0)
            {
                name += "/";
            }
            name += TextManager.GetText("PergolaDesigner." + sections[i]);
        }
        return name;
    }

    public string[] GetMenuPictograms()
    {
        return MenuPictograms;
    }

    /// <summary>
    /// Without a bound UI this overload reports true, while the ConfigurationButton overload
    /// reports false.
    /// </summary>
    public bool DoAction(GUIItemV2 item)
    {
        Debug.Log("Function_PergolaDesigner DoAction OLD");
        if (_ui != null)
        {
            return _ui.DoActionUI(gameObject, item);
        }
        return true;
    }

    public bool DoAction(ConfigurationButton item)
    {
        Debug.Log("Function_PergolaDesigner DoAction NEW");
        if (_ui != null)
        {
            _ui.DoActionUINew(gameObject, item);
            return true;
        }
        return false;
    }

    public bool HasNewUIReference()
    {
        return true;
    }

    public bool DoValidate()
    {
        Debug.Log("Function_PergolaDesigner DoValidate");
        if (_ui != null)
        {
            return _ui.DoValidateUI();
        }
        return true;
    }

    /// <summary>
    /// Reads the format Save writes: an Int32 count followed by that many string key and Int32
    /// value pairs, where a repeated key keeps its last value. The result becomes the cache that
    /// GetMaterialsConfiguration returns.
    /// </summary>
    public void Load(BinaryReader buf)
    {
        CurrentConfiguration = new Dictionary<string, int>();
        int nb = buf.ReadInt32();
        for (int i = 0;i < nb;i++)
        {
            string key = buf.ReadString();
            int val = buf.ReadInt32();
            CurrentConfiguration[key] = val;
        }
    }

    public void Save(BinaryWriter buf)
    {
        // Uses the cached configuration when there is one; otherwise it is built from the
        // renderers, which may also apply a default entry to the model.
        Dictionary<string, int> currentConfig = GetMaterialsConfiguration();
        // A null configuration is saved as a count of 0, which Load reads back as an empty
        // dictionary.
        int nbEntries = currentConfig == null ? 0 : currentConfig.Count;
        buf.Write(nbEntries);
        if (currentConfig != null)
        {
            foreach (KeyValuePair<string, int> entry in currentConfig)
            {
                buf.Write(entry.Key);
                buf.Write(entry.Value);
            }
        }
    }

    public void SetGUIItem(GUIItemV2 guiItem)
    {
    }

    public void SetUI(FunctionUI_OS3D ui)
    {
        _ui = ui as NewPergolaDesignerUI;
    }

    public ArrayList GetConfig()
    {
        return null;
    }

    public void SetConfig(ArrayList config)
    {
    }

    #endregion

    /// <summary>
    /// Does nothing without ConfigurationName. Polls once per frame until ObjData and its
    /// ObjectModel exist, because the library that owns the asset bundle is reached only through
    /// them.
    /// </summary>
    public IEnumerator LoadConfiguration()
    {
        if (!string.IsNullOrEmpty(ConfigurationName))
        {
            while(gameObject.GetComponent<ObjData>() == null)
            {
                yield return new WaitForEndOfFrame();
            }

            while(gameObject.GetComponent<ObjData>().ObjectModel == null)
            {
                yield return new WaitForEndOfFrame();
            }
            OSLib lib = GetComponent<ObjData>().ObjectModel.GetLibrary();
            yield return UsefulFunctions.LoadAssetBundle(lib.AssetBundlePath, lib.Version);
            // The bundle is taken from the shared LoadedAssetBundle once the shared
            // isLoadingAssetBundle flag clears.
            while (UsefulFunctions.isLoadingAssetBundle)
            {
                yield return new WaitForEndOfFrame();
            }
            AssetBundle bundle = UsefulFunctions.LoadedAssetBundle;
            if (bundle != null)
            {
                TextAsset conf = bundle.LoadAsset<TextAsset>(ConfigurationName);
                if (conf != null)
                {
                    
                    XMLParser parser = new XMLParser();
                    XMLNode root = parser.Parse(conf.text);
                    // Only the first settings node is read, and the chart and counters are rebuilt
                    // from scratch there, so entries from an earlier load are dropped.
                    XMLNode root2 = root.GetNode("settings>0");
                    if (root2 != null)
                    {
                        ColorChart = new Dictionary<int, ColorChartEntry>();
                        ColorChartNbColors = 0;
                        ColorChartNbTextures = 0;
                        ColorChartNbMaterials = 0;
                        XMLNode colorsNode = root2.GetNode("colors>0");
                        if (colorsNode != null)
                        {
                            foreach (XMLNode colorNode in colorsNode.GetNodeList("color"))
                            {
                                string module = colorNode.GetValue("@type");
                                int id;
                                // An id that fails to parse becomes 0, so several such nodes
                                // overwrite one another under key 0.
                                if (!int.TryParse(colorNode.GetValue("@id"), out id))
                                {
                                    id = 0;
                                }
                                byte colR;
                                // Missing or non-byte channels default to 0, and alpha defaults to
                                // 255 so a color without A is opaque; R=255 and G=128 with no B or
                                // A give (255,128,0,255).
                                if (!byte.TryParse(colorNode.GetValue("@R"), out colR))
                                {
                                    colR = 0;
                                }
                                byte colG;
                                if (!byte.TryParse(colorNode.GetValue("@G"), out colG))
                                {
                                    colG = 0;
                                }
                                byte colB;
                                if (!byte.TryParse(colorNode.GetValue("@B"), out colB))
                                {
                                    colB = 0;
                                }
                                byte colA;
                                if (!byte.TryParse(colorNode.GetValue("@A"), out colA))
                                {
                                    colA = 255;
                                }
                                Color32 color = new Color32(colR, colG, colB, colA);
                                string thumbnailKey = colorNode.GetValue("@thumbnail");
                                ColorChartEntry colorEntry = new ColorChartEntry();
                                colorEntry.Type = ColorChartType.Color;
                                colorEntry.Id = id;
                                colorEntry.Module = module;
                                // Without a thumbnail key a swatch texture is generated from the
                                // color itself.
                                colorEntry.Thumbnail = string.IsNullOrEmpty(thumbnailKey) ? GUIMenu.GetBackground(color) : bundle.LoadAsset<Texture2D>(thumbnailKey);
                                colorEntry.Color = color;
                                // When several text nodes are present, the last one becomes the
                                // title.
                                foreach(object nameNodeObj in colorNode.GetNodeList("nom>0>text"))
                                {
                                    XMLNode nameNodeText = (XMLNode)nameNodeObj;
                                    string title = nameNodeText.GetValue("_text");
                                    colorEntry.Title = title;
                                }
                                ColorChart[id] = colorEntry;
                                ColorChartNbColors++;
                            }
                        }
                        XMLNode texturesNodes = root2.GetNode("textures>0");
                        if (texturesNodes != null)
                        {
                            foreach (XMLNode textureNode in texturesNodes.GetNodeList("texture"))
                            {
                                int id;
                                if (!int.TryParse(textureNode.GetValue("@id"), out id))
                                {
                                    id = 0;
                                }
                                string module = textureNode.GetValue("@type");
                                string fileName = textureNode.GetValue("@name");
                                string thumbnailKey = textureNode.GetValue("@thumb");

                                ColorChartEntry textureEntry = new ColorChartEntry();
                                textureEntry.Type = ColorChartType.Texture;
                                textureEntry.Id = id;
                                textureEntry.Module = module;
                                // Texture thumbnails are always loaded from the bundle by key,
                                // with no generated fallback.
                                textureEntry.Thumbnail = bundle.LoadAsset<Texture2D>(thumbnailKey);
                                textureEntry.FileName = fileName;
                                foreach (object nameNodeObj in textureNode.GetNodeList("nom>0>text"))
                                {
                                    XMLNode nameNodeText = (XMLNode)nameNodeObj;
                                    string title = nameNodeText.GetValue("_text");
                                    textureEntry.Title = title;
                                }
                                ColorChart[id] = textureEntry;
                                ColorChartNbTextures++;
                            }
                        }
                        XMLNode materialsNodes = root2.GetNode("materials>0");
                        if (materialsNodes != null)
                        {
                            foreach (XMLNode materialNode in materialsNodes.GetNodeList("material"))
                            {
                                int id;
                                if (!int.TryParse(materialNode.GetValue("@id"), out id))
                                {
                                    id = 0;
                                }
                                // Material nodes take the asset name from the fichier attribute
                                // and their title from name rather than nom.
                                string fileName = materialNode.GetValue("@fichier");
                                string thumbnailKey = materialNode.GetValue("@thumbnail");
                                string module = materialNode.GetValue("@type");

                                ColorChartEntry materialEntry = new ColorChartEntry();
                                materialEntry.Type = ColorChartType.Material;
                                materialEntry.Id = id;
                                materialEntry.Module = module;
                                materialEntry.Thumbnail = bundle.LoadAsset<Texture2D>(thumbnailKey);
                                materialEntry.FileName = fileName;
                                foreach (object nameNodeObj in materialNode.GetNodeList("name>0>text"))
                                {
                                    XMLNode nameNodeText = (XMLNode)nameNodeObj;
                                    string title = nameNodeText.GetValue("_text");
                                    materialEntry.Title = title;
                                }
                                ColorChart[id] = materialEntry;
                                ColorChartNbMaterials++;
                            }
                        }
                    }
                }
                // The bundle is unloaded once the chart is built, so later material loads reopen
                // it through ApplyMaterial.
                yield return UsefulFunctions.UnloadAssetBundle(bundle);
            }
        }
    }

    public void InitMaterialsConfiguration()
    {
        GetMaterialsConfiguration(true);
    }

    /// <summary>
    /// Returns the cached CurrentConfiguration unless rebuild is set; otherwise it detects the
    /// shown chart id from the renderers of pivot/&lt;FunctionName lowercased&gt; and returns a
    /// one-entry dictionary mapping that name to it. Returns null when pivot is missing or no id
    /// can be chosen, and the earlier cache when the sub-object has no MeshRenderer.
    /// </summary>
    public Dictionary<string, int> GetMaterialsConfiguration(bool rebuild = false)
    {
        if (!rebuild && CurrentConfiguration != null)
        {
            Debug.Log("Returning current configuration");
            return CurrentConfiguration;
        }
        bool validConfig = false;
        int currentColorConfigurationId = 0;
        Dictionary<string, int> config = new Dictionary<string, int>();
        Transform objectPivot = transform.Find("pivot");
        if (objectPivot == null)
        {
            Debug.Log("Pivot is null");
            return null;
        }
        Transform subObject = objectPivot.Find(FunctionName.ToLower());
        bool defaultConfig = false;
        if (subObject != null)
        {
            // Renderer.material yields a per-renderer instance whose name ends in " (Instance)",
            // which is why the texture and material checks below compare names with StartsWith.
            MeshRenderer[] mrs = subObject.GetComponentsInChildren<MeshRenderer>();
            validConfig = mrs.Length > 0;
            if (validConfig)
            {
                if (ColorChartNbColors > 0)
                {
                    Color currentColor = Color.black;
                    // Only the first renderer with a material is examined, because every branch
                    // breaks, even when neither color property exists, leaving black.
                    foreach (MeshRenderer mr in subObject.GetComponentsInChildren<MeshRenderer>())
                    {
                        if (mr.material != null)
                        {
                            if (mr.material.HasProperty("_Huetint"))
                            {
                                currentColor = mr.material.GetColor("_Huetint");
                                break;
                            }
                            else if (mr.material.HasProperty("_Color"))
                            {
                                currentColor = mr.material.GetColor("_Color");
                                break;
                            }
                            else break;
                        }
                    }
                    foreach (KeyValuePair<int, ColorChartEntry> entry in ColorChart)
                    {
                        // Chart colors were stored as Color32 and converted to Color, and Unity's
                        // Color equality compares with a small tolerance.
                        if (entry.Value.Type == ColorChartType.Color && entry.Value.Color == currentColor)
                        {
                            currentColorConfigurationId = entry.Key;
                            break;
                        }
                    }
                }
                // The three checks run in order and each later match overwrites the id, so a
                // material match wins over a texture match, which wins over a color match.
                if (ColorChartNbTextures > 0)
                {
                    Texture currentTexture = null;
                    foreach (MeshRenderer mr in subObject.GetComponentsInChildren<MeshRenderer>())
                    {
                        if (mr.material != null)
                        {
                            if (mr.material.HasProperty("_RGB"))
                            {
                                currentTexture = mr.material.GetTexture("_RGB");
                                break;
                            }
                            else if (mr.material.HasProperty("_Diffuse"))
                            {
                                currentTexture = mr.material.GetTexture("_Diffuse");
                                break;
                            }
                            else break;
                        }
                    }
                    if (currentTexture != null)
                    {
                        foreach (KeyValuePair<int, ColorChartEntry> entry in ColorChart)
                        {
                            // Takes the first Texture entry whose FileName is a prefix of the
                            // texture's name.
                            if (entry.Value.Type == ColorChartType.Texture && currentTexture.name.StartsWith(entry.Value.FileName))
                            {
                                currentColorConfigurationId = entry.Key;
                                break;
                            }
                        }
                    }
                }
                if (ColorChartNbMaterials > 0)
                {
                    Material currentMaterial = null;
                    // Unlike the checks above, this one takes the first renderer whose material is
                    // not null.
                    foreach (MeshRenderer mr in mrs)
                    {
                        currentMaterial = mr.material;
                        if (currentMaterial != null)
                        {
                            break;
                        }
                    }
                    if (currentMaterial != null)
                    {
                        foreach (KeyValuePair<int, ColorChartEntry> entry in ColorChart)
                        {
                            if (entry.Value.Type == ColorChartType.Material && currentMaterial.name.StartsWith(entry.Value.FileName))
                            {
                                currentColorConfigurationId = entry.Key;
                                break;
                            }
                        }
                    }
                }
            }
            else
            {
                Debug.Log(string.Format("No mrs to be valid: {0} : {1}", mrs.Length, FunctionName.ToLower()));
            }
        }
        else
        {
            Debug.Log("Object to modify is null: " + FunctionName.ToLower());
        }

        if (validConfig)
        {
            // An id of 0 counts as no match, including a chart entry whose id is 0; the first
            // entry in dictionary order is then used and applied to the model so the model and the
            // configuration agree.
            if (currentColorConfigurationId == 0)
            {
                if (ColorChart != null && ColorChart.Count > 0)
                {
                    currentColorConfigurationId = ColorChart.First().Key;
                    defaultConfig = true;
                }
                else
                {
                    return null;
                }
            }
            // The key is the lowercased sub-object name, which is also the child that
            // ApplyMaterialsConfiguration looks up under pivot.
            config[FunctionName.ToLower()] = currentColorConfigurationId;
            CurrentConfiguration = config;
            
            if (defaultConfig)
            {
                ApplyMaterialsConfiguration(CurrentConfiguration);
            }
        }
        else
        {
            Debug.Log("config not valid");
        }
        // When the configuration was not valid, this returns whatever was cached before, possibly
        // null.
        return CurrentConfiguration;
    }

    /// <summary>
    /// Each key names a child of pivot and each value a chart id; keys with no such child and ids
    /// missing from the chart are skipped. Color entries are tinted at once, Material entries start
    /// ApplyMaterial coroutines, and other types are not acted on here.
    /// </summary>
    public void ApplyMaterialsConfiguration(Dictionary<string, int> config)
    {
        if (config == null)
        {
            return;
        }
        // Every early return below lowers the counter again so that it stays balanced.
        ApplyingMaterial++;
        ObjData objData = GetComponent<ObjData>();
        if (objData == null)
        {
            ApplyingMaterial--;
            return;
        }
        // pivot pour rechercher les sous objets
        Transform pivot = transform.Find("pivot");
        if (pivot == null)
        {
            ApplyingMaterial--;
            return;
        }
        OSLib library = objData.ObjectModel.GetLibrary();
        foreach (var entry in config)
        {
            // Sous objet
            Transform @object = pivot.Find(entry.Key);
            // si trouvÃ©
            if (@object != null)
            {
                // valeur
                int matConfigValue = entry.Value;
                if (ColorChart != null && ColorChart.ContainsKey(matConfigValue))
                {
                    ColorChartEntry colorConfig = ColorChart[matConfigValue];
                    switch (colorConfig.Type)
                    {
                        case ColorChartType.Color:
                            MontageManager.Instance.ApplyColorOnHierarchy(@object, colorConfig.Color);
                            break;
                        case ColorChartType.Material:
                            // Material changes need the asset bundle, so they finish on later
                            // frames after this method has returned.
                            StartCoroutine(ApplyMaterial(@object, 0, colorConfig.FileName, library));
                            break;
                    }
                }
            }
        }
        ApplyingMaterial--;
    }

    /// <summary>
    /// Loads the named material from the library bundle, hands it to the auto-feet component for
    /// the frame or blind child, then applies it to the target hierarchy with factor 1. If the
    /// bundle or asset is missing, mat stays null and is still passed to ApplyMaterialOnHierarchy.
    /// </summary>
    public IEnumerator ApplyMaterial(Transform target, int subIndex, string materialName, OSLib library)
    {
        Material mat = null;
        ApplyingMaterial++;
        yield return UsefulFunctions.LoadAssetBundle(library.AssetBundlePath, library.Version);
        while (UsefulFunctions.isLoadingAssetBundle)
        {
            yield return new WaitForEndOfFrame();
        }
        AssetBundle bundle = UsefulFunctions.LoadedAssetBundle;
        if (bundle != null)
        {
            mat = bundle.LoadAsset<Material>(materialName);
            // Only materials whose name starts with mat become the frame material, while the blind
            // takes any loaded material.
            if (mat != null && mat.name.StartsWith("mat") && target.name.Equals("frame"))
            {
                if (FuncPAF != null)
                {
                    FuncPAF.MatFrame = mat;
                    ObjData.FixShader(FuncPAF.MatFrame);
                }
            }
            if (mat != null && target.name.Equals("blind"))
            {
                if (FuncPAF != null)
                {
                    Blind_PAF blind = FuncPAF.GetOptionByType(typeof(Blind_PAF)) as Blind_PAF;
                    blind.MatBlind = mat;
                }
            }
            yield return UsefulFunctions.UnloadAssetBundle(bundle);
        }
        float t = 1f;
        MontageManager.Instance.ApplyMaterialOnHierarchy(target, subIndex, mat, t);
        ApplyingMaterial--;
    }

    /// <summary>
    /// Builds a new list of the chart entries whose Module equals the given one, in the
    /// dictionary's enumeration order; ColorChart must already be loaded.
    /// </summary>
    public List<PergolaColorData> GetColorChart(string module)
    {
        List<PergolaColorData> colors = new List<PergolaColorData>();
        foreach (var entry in ColorChart)
        {
            ColorChartEntry chartEntry = entry.Value;
            if (chartEntry.Module.Equals(module))
            {
                PergolaColorData colorEntry;
                colorEntry = new PergolaColorData();
                colorEntry.Thumbnail = chartEntry.Thumbnail;
                colorEntry.Title = chartEntry.Title;
                colorEntry.ID = chartEntry.Id;
                colors.Add(colorEntry);
            }
        }
        return colors;
    }
}
