/*
 * Holds the saved state of one object placed from a library model: which model it is, its
 * transform, the chosen variant index for each module type, and the state of its attached
 * components whose type name begins with "Function". SaveData writes all of this to a binary
 * stream. GetMaterialsConfiguration reads renderer state back into per-module indices. The two
 * ApplyMaterialsConfiguration overloads turn indices into colors, textures and materials, either
 * through MontageManager or straight from a loaded AssetBundle. Both share _currentConfiguration,
 * and ObjectModel must be set before any of these run. Static helpers patch renderers and pool
 * materials on an imported GameObject.
 */
using System.Collections.Generic;
using System;
using System.IO;
using UnityEngine;
using RentaRa;
using RentaRa.Managers;
using System.Collections;
using Zalnorel.Global;
public class ObjData : MonoBehaviour
{
    /// <summary>
    /// Library model this object was built from. SaveData, both material methods, LoadConfiguration
    /// and FixObject use it without a null check, so it must be assigned first.
    /// </summary>
    public OSLibObject ObjectModel { get; set; }
    
    /// <summary>
    /// Components whose full type name starts with "Function". The list is filled by Start and
    /// rebuilt by updateSpecFcns on every GetFunctions call. SaveData writes them in this list
    /// order, not in the reordered GetFunctions order.
    /// </summary>
    private List<Component> _specFcns = new List<Component>();
    /// <summary>
    /// Maps a module type to its flat variant index. In that index, colors come first, then
    /// textures, then materials. With 3 colors, 2 textures and 4 materials, indices 0-2 are colors,
    /// 3-4 are textures and 5-8 are materials.
    /// </summary>
    private Dictionary<string, int> _currentConfiguration = new Dictionary<string, int>();
    /// <summary>
    /// Count of standard modules. Only GetMaterialsConfiguration and the AssetBundle overload of
    /// ApplyMaterialsConfiguration set it, so until one of them runs it is 0 and IsCustomizable
    /// depends only on the function components.
    /// </summary>
    private int _nbConfMats;
    [HideInInspector] public int SelTyp = -1;
    [HideInInspector] public int SelFab1 = -1;
    [HideInInspector] public int SelFab2 = -1;
    [HideInInspector] public int SelObj = -1;
    /// <summary>
    /// Filled in Start only when a component's type string equals "ConfigurationMenu" exactly.
    /// Type.ToString gives the namespace-qualified name, so a type declared inside a namespace
    /// would not match.
    /// </summary>
    public ConfigurationMenu ConfigurationMenu = null;

    // Use this for initialization
    void Start()
    {
        // Runs once, so components added after Start are only picked up when updateSpecFcns or
        // GetFunctions runs.
        foreach (var c in GetComponents<MonoBehaviour>())
        {
            if (c.GetType().ToString().StartsWith("Function"))
                _specFcns.Add(c);
            else if (c.GetType().ToString().Equals("ConfigurationMenu"))
                ConfigurationMenu = c as ConfigurationMenu;
        }
    }

    /// <summary>
    /// Adds the key or overwrites the existing index for that module type.
    /// ApplyMaterialsConfiguration(Dictionary) calls it once per module.
    /// </summary>
    public void SetConfigurationId(string name, int index)
    {
        _currentConfiguration[name] = index;
    }

    // try to customize the object ?
    public bool IsCustomizable()
    {
        // True when at least one configurable module was counted or one function component was
        // found.
        return (_nbConfMats > 0 || _specFcns.Count > 0);
    }
    /// <summary>
    /// Writes, in order: country int, region int, model int, object name string, position x,
    /// height, position z, four rotation floats (x, y, z, w), three scale floats and a lock bool.
    /// Then it writes a configuration count followed by (module type, index) pairs, a long byte
    /// length, and the function count with each function's type string, id and own data. A reader
    /// must consume fields in exactly this order.
    /// </summary>
    public void SaveData(BinaryWriter buf)
    {

        // write model ID and country
        int countryId;
        int regionId;
        // A top-level category is saved as the country with region -1. Otherwise the category
        // itself is the region and the country is its grandparent if one exists, else its parent.
        // For Root > Country > Region, the country is Root's child reached through two parent
        // steps.
        if (ObjectModel.GetCategory().GetParentCategory() == null)
        {
            regionId = -1;
            countryId = ObjectModel.GetCategory().GetId();
        }
        else
        {
            regionId = ObjectModel.GetCategory().GetId();
            if (ObjectModel.GetCategory().GetParentCategory().GetParentCategory() != null) // country is a sub-sub-category now
                countryId = ObjectModel.GetCategory().GetParentCategory().GetParentCategory().GetId();
            else
                countryId = ObjectModel.GetCategory().GetParentCategory().GetId();
        }
        int modelId = -1;
        modelId = ObjectModel.GetId();

        buf.Write(countryId);
        buf.Write(regionId);
        buf.Write(modelId);

        // write object properties
        string objIdStr = gameObject.name;
        // Unity appends "(Clone)" to instantiated copies. Only the first occurrence is removed, so
        // "Table(Clone)" is saved as "Table".
        int patt = objIdStr.IndexOf("(Clone)");
        if (patt > -1)
        {
            objIdStr = objIdStr.Remove(patt, "(Clone)".Length);
        }
        buf.Write(objIdStr);

        buf.Write(transform.position.x);

        // get object height, to counter canard
        ObjBehav objBehav = transform.GetComponent<ObjBehav>();
        // When no ObjBehav is attached, the raw transform y is stored instead of RealHeight.
        float objHeight = (objBehav != null) ? objBehav.RealHeight : transform.position.y;
        buf.Write(objHeight);

        buf.Write(transform.position.z);
        buf.Write(transform.rotation.x);
        buf.Write(transform.rotation.y);
        buf.Write(transform.rotation.z);
        buf.Write(transform.rotation.w);
        buf.Write(transform.localScale.x);
        buf.Write(transform.localScale.y);
        buf.Write(transform.localScale.z);
        // Objects without an ObjBehav are always saved unlocked.
        buf.Write(objBehav != null && objBehav.Lock);

        // write configuration
        buf.Write(_currentConfiguration.Count);
        foreach (OSLibModule module in ObjectModel.GetModules().GetStandardModuleList())
            if (_currentConfiguration.ContainsKey(module.GetModuleType()))
            {
                buf.Write(module.GetModuleType());
                buf.Write(_currentConfiguration[module.GetModuleType()]);
            }

        // write functions, but in a buffer, because we need to prefix the function configuration with
        // the size of the saved data
        BinaryWriter buf2 = new BinaryWriter(new MemoryStream());
        buf2.Write(_specFcns.Count);
        foreach (var c in _specFcns)
        {
            string type = c.GetType().ToString();
            buf2.Write(type);
            // The `as` cast gives null for a "Function..." component that does not implement
            // Function_OS3D, and the call then throws.
            buf2.Write((c as Function_OS3D).GetFunctionId());
            (c as Function_OS3D).Save(buf2);
        }
        // The length is the whole memory stream. That covers the count int plus every type string,
        // id and function payload written below.
        buf.Write((long)buf2.BaseStream.Length);
        buf.Write(_specFcns.Count);
        foreach (var c in _specFcns)
        {
            buf.Write(c.GetType().ToString());
            buf.Write((c as Function_OS3D).GetFunctionId());
            (c as Function_OS3D).Save(buf);
        }
    }

    /// <summary>
    /// Returns a flat list of triples (component Type, function id, GetConfig result), one triple
    /// per function component implementing an interface whose simple name is Function_OS3D. The
    /// ApplyFunctionsConfiguration methods read it back by position 3i, 3i+1 and 3i+2.
    /// </summary>
    public ArrayList GetFunctionsConfiguration()
    {
        ArrayList configuration = new ArrayList();

        // GetFunctions rebuilds _specFcns and may reorder the last two entries, so the triples
        // come out in that order.
        foreach (var fcn in GetFunctions())
        {
            if ((fcn as MonoBehaviour).GetType().GetInterface("Function_OS3D") != null)
            {
                configuration.Add((fcn as MonoBehaviour).GetType());
                configuration.Add((fcn as Function_OS3D).GetFunctionId());
                configuration.Add((fcn as Function_OS3D).GetConfig());
            }
        }

        return configuration;
    }

    /// <summary>
    /// Matches triples to function components by exact Type and function id. Each triple is used at
    /// most once, and each component takes the first unused matching triple. Triples with no
    /// matching component are ignored. With two components of the same type having ids 1 and 2, and
    /// triples listed as id 2 then id 1, each component still receives its own triple.
    /// </summary>
    public void ApplyFunctionsConfiguration(ArrayList config)
    {
        if (config == null)
            return;

        // Integer division drops a trailing incomplete triple. A list of 7 elements gives 2
        // triples and ignores the last element.
        bool[] applied = new bool[config.Count / 3];
        for (int i = 0; i < applied.Length; ++i)
            applied[i] = false;

        GetFunctions();

        foreach (var fcn in GetFunctions())
        {
            if ((fcn as UnityEngine.MonoBehaviour).GetType().GetInterface("Function_OS3D") != null)
            {
                for (int i = 0; i < applied.Length; ++i)
                {
                    if (!applied[i])
                    {
                        if ((fcn as UnityEngine.MonoBehaviour).GetType().Equals(config[3 * i]) && (fcn as Function_OS3D).GetFunctionId() == (int)config[3 * i + 1]) {
                            (fcn as Function_OS3D).SetConfig(config[3*i + 2] as ArrayList);
                            applied[i] = true;
                            break;
                        }
                    }
                }
            }
        }
    }
    /// <summary>
    /// Same matching rules as ApplyFunctionsConfiguration. The only difference is that a component
    /// whose short type name is Function_PoolDesigner receives its config through SetConfig2.
    /// </summary>
    public void ApplyFunctionsConfiguration_CustomPool(ArrayList config)
    {
        if (config == null)
            return;

        bool[] applied = new bool[config.Count / 3];
        for (int i = 0; i < applied.Length; ++i)
            applied[i] = false;

        GetFunctions();

        foreach (var fcn in GetFunctions())
        {
            if ((fcn as UnityEngine.MonoBehaviour).GetType().GetInterface("Function_OS3D") != null)
            {
                for (int i = 0; i < applied.Length; ++i)
                {
                    if (!applied[i])
                    {
                        if ((fcn as UnityEngine.MonoBehaviour).GetType().Equals(config[3 * i]) && (fcn as Function_OS3D).GetFunctionId() == (int)config[3 * i + 1]) {
                            Debug.Log("Script name: "+((fcn as MonoBehaviour).GetType().Name));
                            // if object is from simulation type ( custom pool for example )
                            if((fcn as MonoBehaviour).GetType().Name.Equals("Function_PoolDesigner"))
                            {
                                (fcn as Function_OS3D).SetConfig2(config [3 * i + 2] as ArrayList);
                            }
                            else
                            {
                                (fcn as Function_OS3D).SetConfig(config [3 * i + 2] as ArrayList);
                            }
                            applied[i] = true;
                            break;
                        }
                    }
                }
            }
        }
    }

    /// <summary>
    /// Reads the live renderer state and works back to a flat index per module type. The result is
    /// a new dictionary and _currentConfiguration is left untouched; the only side effect is
    /// setting _nbConfMats. Within one module, a later match overrides an earlier one: a texture
    /// match replaces a color match, and a material match replaces both.
    /// </summary>
    public Dictionary<string, int> GetMaterialsConfiguration()
    {
        _nbConfMats = ObjectModel.GetModules().GetStandardModuleList().Count;

        Dictionary<string, int> config = new Dictionary<string, int>();

        foreach (OSLibModule module in ObjectModel.GetModules().GetStandardModuleList())
        {
            // get modules type and name
            string moduleType = module.GetModuleType();
            string moduleName = module.GetModuleName();
            int moduleSubIndex = module.GetModuleSubIndex();
            // Module parts are located by child name, and the object root is used when no child
            // has that name.
            Transform subTransform = transform.Find(moduleName);

            // no sub-object with given name, the root object is used instead
            if (subTransform == null)
                subTransform = transform;

            // get the number of colors / textures / materials for this module
            // (note that a single module can have colors AND textures AND materials)
            int nbMaterials1 = module.GetColorsList().Count;
            int nbMaterials2 = module.GetTexturesList().Count;
            int nbMaterials3 = module.GetMaterialsList().Count;

            // Stays 0 when nothing matches. That is the first entry of whichever list comes first
            // in the flat layout.
            int currIndex = 0;

            if (subTransform != null)
            {
                int idx_base = 0;

                // get current color

                if (nbMaterials1 > 0)
                {
                    Color currColor = Color.black;
                    // Only the first renderer with a non-null material is read. The tint comes
                    // from _Huetint, else _Color. If neither property exists, the search stops and
                    // the color stays black.
                    foreach (MeshRenderer mr in subTransform.GetComponentsInChildren<MeshRenderer>())
                    {
                        if (mr.material != null)
                        {
                            // material found, check if has _Huetint property

                            if (mr.material.HasProperty("_Huetint"))
                            {
                                currColor = mr.material.GetColor("_Huetint");
                                break;
                            }
                            else if (mr.material.HasProperty("_Color")) // some materials don't seem to have a _Huetint property...
                            {
                                currColor = mr.material.GetColor("_Color");
                                break;
                            }
                            else // or maybe it has another name...
                            {
                                break;
                            }
                        }
                    }

                    List<OSLibColor> colorlist = module.GetColorsList();
                    for (int i = 0; i < colorlist.Count; ++i)
                    {
                        // Uses exact Color equality, so the library color must equal the shader
                        // value component for component. With neither tint property present, a
                        // black entry in the list would be the one chosen.
                        if (colorlist[i].GetColor().Equals(currColor))
                        {
                            currIndex = i + idx_base;
                            break;
                        }
                    }
                }

                idx_base += nbMaterials1;

                // get the current texture
                if (nbMaterials2 > 0)
                {
                    Texture currPath = null;
                    foreach (MeshRenderer mr in subTransform.GetComponentsInChildren<MeshRenderer>())
                    {
                        // Uses the material slot given by the module sub-index when the renderer
                        // has that many slots. Otherwise it falls back to the renderer's first
                        // material.
                        Material mt = moduleSubIndex > -1 && mr.materials.Length > moduleSubIndex ? mr.materials[moduleSubIndex] : mr.material;

                        if (mt != null)
                        {
                            // Reads _Diffuse when the shader has it, otherwise mainTexture. The
                            // loop stops at the first renderer that yields a texture.
                            currPath = mt.HasProperty("_Diffuse") ? mt.GetTexture("_Diffuse") : mt.mainTexture;
                        }
                        if (currPath != null) // material found in object
                            break;
                    }

                    // Without a texture, the module keeps any color index found so far. The
                    // continue also skips the material scan for this module.
                    if (currPath == null)
                    {
                        // material not found in object, can't go further
                        config[moduleType] = currIndex;
                        continue;
                    }

                    // step 1: first, find the index of the texture in the- list
                    List<OSLibTexture> texlist = module.GetTexturesList();
                    for (int i = 0; i < texlist.Count; ++i)
                    {
                        OSLibTexture modtex = texlist[i];
                        // The texture asset name only needs to start with the library file path,
                        // and the comparison is case-sensitive.
                        if (currPath.name.StartsWith(modtex.GetFilePath()))
                        {
                            currIndex = i + idx_base;
                            break;
                        }
                    }
                }

                idx_base += nbMaterials2;

                // examine materials
                // get the current material
                if (nbMaterials3 > 0)
                {
                    Material currPath = null;
                    foreach (MeshRenderer mr in subTransform.GetComponentsInChildren<MeshRenderer>())
                    {
                        currPath = moduleSubIndex > -1 && mr.materials.Length > moduleSubIndex ? mr.materials[moduleSubIndex] : mr.material;
                        if (currPath != null) // material found in object
                            break;
                    }


                    // Unlike the texture case, nothing is stored before this continue, so such a
                    // module is missing from the returned dictionary.
                    if (currPath == null)
                    {
                        // material not found in object, can't go further
                        continue;
                    }

                    // step 1: first, find the index of the material in the list
                    List<OSLibMaterial> matlist = module.GetMaterialsList();
                    for (int i = 0; i < matlist.Count; ++i)
                    {
                        OSLibMaterial modmat = matlist[i];

                        // for some reason, some objects change the case of the file names
                        // in standalone mode, while using levels designed for Mac.
                        // so we do it again in standalone mode
                        if (currPath.name.ToLower().StartsWith(modmat.GetFilePath().ToLower()))
                        {
                            currIndex = i + idx_base;
                            break;
                        }
                    }
                }
            }

            // Reached only when neither continue fired. The value written is the last category
            // that matched.
            config[moduleType] = currIndex;
        }

        return config;
    }

    /// <summary>
    /// For each standard module, this resolves a flat index and applies the variant. A null config
    /// or a missing key gives index 0. Colors are written directly into renderer materials, while
    /// textures and materials are handed to MontageManager along with the model's library. Every
    /// index is then recorded with SetConfigurationId, even one outside all three ranges that
    /// applies nothing. It does not update _nbConfMats.
    /// </summary>
    public void ApplyMaterialsConfiguration(Dictionary<string, int> config)
    {
        // for each module
        OSLibObject modelToApply = ObjectModel;
        foreach (OSLibModule module in modelToApply.GetModules().GetStandardModuleList())
        {
            string subName = module.GetModuleName();
			string moduleT = module.GetModuleType();
			int moduleSubIndex = module.GetModuleSubIndex();
            Transform subTransform = transform.Find(subName);

			// no sub-object with given name, the root object is used instead
			if (subTransform == null)
				subTransform = transform;
			

			// for one module, different materials can be selected
			// (note that a single module can have colors AND textures AND materials)
			int nbMaterials1 = module.GetColorsList().Count;
			int nbMaterials2 = module.GetTexturesList().Count;
			int nbMaterials3 = module.GetMaterialsList().Count;

            // The warning is logged only for a missing key, not when no dictionary is given at
            // all.
            if(config != null && !config.ContainsKey(moduleT))
            {
                Debug.Log("ApplyMaterialsConfiguration > config '" + moduleT + "' not found");
            }

			int currIndex = (config != null && config.ContainsKey(moduleT)) ? config[moduleT] : 0;

			if (subTransform != null)
			{
				int idx_base = 0;
				// if the texture is a color
				if (nbMaterials1 > 0 && currIndex >= idx_base && currIndex < idx_base + nbMaterials1)
				{
					int realIndex = currIndex - idx_base;
					var color = module.GetColorsList()[realIndex];

                    // Only in low-technology mode, and only when the module's own Renderer has a
                    // _DecalTex property, that texture is copied into mainTexture.
                    if (subTransform.GetComponent<Renderer>() && subTransform.GetComponent<Renderer>().material.HasProperty("_DecalTex") && UsefullData.lowTechnologie)
                    {
                        subTransform.GetComponent<Renderer>().material.mainTexture = subTransform.GetComponent<Renderer>().material.GetTexture("_DecalTex");
                    }

                    Color tint = color.GetColor();

                    foreach (Renderer mr in subTransform.GetComponentsInChildren<MeshRenderer>())
					{
                        // Renderer.materials returns an array copy, so the edited array must be
                        // assigned back to the renderer, as done below, to take effect.
                        Material[] materials = mr.materials;

                        for(int m = 0; m < materials.Length; m++)
                        {
                            // Module types starting with "mat_" tint only materials whose names
                            // start with the module type. For "mat_frame", a material named
                            // "mat_frame (Instance)" is tinted while "mat_glass" is left
                            // unchanged. Any other module type tints every material.
                            if ((!moduleT.StartsWith("mat_") || materials[m].name.StartsWith(moduleT)))
                            {
                                if (materials[m].HasProperty("_Huetint"))
	                            {
                                    // Clearing mainTexture leaves the tint as the only source of
                                    // color on that material.
                                    materials[m].mainTexture = null;
	                                materials[m].SetColor("_Huetint", tint);
	                            }
	                            else if (materials[m].HasProperty("_Color"))
	                            {
                                    materials[m].mainTexture = null;
	                                materials[m].SetColor("_Color", tint);
	                            }
                            }

                        }

                        mr.materials = materials;
                    }

                    if(!string.IsNullOrEmpty(color.GetColorType2()))
                    {
                        // The second color's target is looked up under the module transform here,
                        // whereas the AssetBundle overload searches from the object root.
                        Transform subTransform2 = subTransform.Find(color.GetColorType2());
                        {
                            if (subTransform2 != null)
                            {
                                if (subTransform2.GetComponent<MeshRenderer>() && subTransform2.GetComponent<Renderer>().material.HasProperty("_DecalTex") && UsefullData.lowTechnologie)
                                {
                                    subTransform2.GetComponent<Renderer>().material.mainTexture = subTransform2.GetComponent<Renderer>().material.GetTexture("_DecalTex");
                                }
                                Color tint2 = color.GetColor2();

                                foreach (Renderer mr in subTransform2.GetComponentsInChildren<MeshRenderer>())
                                {
                                    Material[] materials = mr.materials;

                                    for (int m = 0; m < materials.Length; m++)
                                    {
                                        if ((!moduleT.StartsWith("mat_") || materials[m].name.StartsWith(moduleT)))
                                        {
                                            if (materials[m].HasProperty("_Huetint"))
                                            {
                                                materials[m].mainTexture = null;
                                                materials[m].SetColor("_Huetint", tint2);
                                            }
                                            else if (materials[m].HasProperty("_Color"))
                                            {
                                                materials[m].mainTexture = null;
                                                materials[m].SetColor("_Color", tint2);
                                            }
                                        }
                                    }

                                    mr.materials = materials;
                                }
                            }
                        }

                    }
                }

                idx_base += nbMaterials1;

				// if texture is texture
				if (nbMaterials2 > 0 && currIndex >= idx_base && currIndex < idx_base + nbMaterials2)
				{
					int realIndex = currIndex - idx_base;
					var texture = module.GetTexturesList()[realIndex];

					// The index is recorded by SetConfigurationId right after this call, no matter
					// when the texture actually appears.
					MontageManager.Instance.StartCORApplyTexture(subTransform, moduleSubIndex, texture, modelToApply.GetLibrary());

					// If the module has a double texture, we apply the second texture to its son
					// The TextureType2 field contains the name of the son object on which we apply the second texture
					if(!string.IsNullOrEmpty(texture.GetTextureType2()))
                    {
						// The second texture goes to a child found by name under the module
						// transform. If that child does not exist, only the first texture is
						// applied.
						Transform subTransform2 = subTransform.Find (texture.GetTextureType2());

						if (subTransform2 != null) {
							MontageManager.Instance.StartCORApplyTexture2 (subTransform2, moduleSubIndex, texture, modelToApply.GetLibrary());
						}
                    }
                }

                idx_base += nbMaterials2;

				// if texture is material
				if (nbMaterials3 > 0 && currIndex >= idx_base && currIndex < idx_base + nbMaterials3)
				{
					int realIndex = currIndex - idx_base;
					var material = module.GetMaterialsList()[realIndex];

					MontageManager.Instance.StartCORApplyMaterial(subTransform, moduleSubIndex, material, modelToApply.GetLibrary());

					// If the module has a double material, we apply the second material to its son
					// The MaterialType2 field contains the name of the son object on which we apply the second material
                    if(!string.IsNullOrEmpty(material.GetMaterialType2()))
                    {
                        Transform subTransform2 = subTransform.Find(material.GetMaterialType2());
						if(subTransform2 != null)
                        {
							MontageManager.Instance.StartCORApplyMaterial2 (subTransform2, moduleSubIndex, material, modelToApply.GetLibrary());
						}
					}
				}
			}
			// Stores the requested index, not the one detected on the renderers.
			SetConfigurationId(module.GetModuleType(), currIndex);
		}
    }

    /// <summary>
    /// Loads textures and materials synchronously from an already loaded bundle and applies them
    /// through MontageManager's hierarchy helpers. It builds a fresh map of module type to
    /// requested index and replaces _currentConfiguration with it only after every module has been
    /// handled. It also sets _nbConfMats.
    /// </summary>
    public void ApplyMaterialsConfiguration(AssetBundle assets, Dictionary<string, int> config)
    {
        _nbConfMats = ObjectModel.GetModules().GetStandardModuleList().Count;

        Dictionary<string, int> tmpConfig = new Dictionary<string, int>();
        // for each module
        
        foreach (OSLibModule module in ObjectModel.GetModules().GetStandardModuleList())
        {
            string subName = module.GetModuleName();
            string moduleType = module.GetModuleType();
            int moduleSubIndex = module.GetModuleSubIndex();
            Transform subTransform = transform.Find(subName);

            if(subTransform == null)
            {
                // A missing "muret" child ends the whole method at this point. Later modules are
                // skipped and _currentConfiguration is not replaced.
                if(subName.Equals("muret") )
                {
                    Debug.LogError("Remove this patch used to avoid problems with the lowwall during designer pool construction on iPad");
                    return;
                }
                else
                    subTransform = transform;
            }

            // for one module, different materials can be selected
            // (note that a single module can have colors AND textures AND materials)
            int nbMaterials1 = module.GetColorsList().Count;
            int nbMaterials2 = module.GetTexturesList().Count;
            int nbMaterials3 = module.GetMaterialsList().Count;

            int currIndex = (config != null && config.ContainsKey(moduleType)) ? config[moduleType] : 0;

            if (subTransform != null)
            {
                int idx_base = 0;
                bool isApplyed = false;

                // The requested index is stored before anything is applied, including indices
                // outside every range.
                tmpConfig[moduleType] = currIndex;

                // if the texture is a color
                if (!isApplyed && currIndex >= idx_base && currIndex < idx_base + nbMaterials1)
                {
                    int realIndex = currIndex - idx_base;
                    OSLibColor color = module.GetColorsList()[realIndex];
                    Color tint = color.GetColor();

                    // change the color of the module's transform and any child transform
                    // (since the color is HSV-based, textures are left visible)
                    MontageManager.Instance.ApplyColorOnHierarchy(subTransform, tint);

                    // Problem fix: If it's an object with two colored parts, one of the two colors is in a single transform(they will have a colorType2).

                    var testObject = this.gameObject.GetComponent<ObjData>();
                    // For one library matched by name, the tint is also copied onto the materials
                    // held by the pergola components for the "frame", "blade", "roof" and
                    // "screens" parts. Other part names change nothing extra.
                    if (testObject != null && testObject.ObjectModel != null && (testObject.ObjectModel.GetLibrary().Name.Equals("ValvitorPergolas"))) {
                        // find the part that's always having the wrong color
                        var sn = subTransform.name;
                        if (sn.Equals ("frame")) {
                            var p = GetComponent <Function_Pergola>();
                            if (p != null) {
                                p.mat_frame.color = tint;
                            }
                        } else if (sn.Equals ("blade")) {
                            var pOB = GetComponent <PergolaOBlades>();
                            var pFB = GetComponent <PergolaFBlades>();
                            if(pOB != null)
                            {
                                pOB.mat_blades.color = tint;
                            }
                            if (pFB != null) {
                                pFB.mat_blades.color = tint;
                            }
                        }else if (sn.Equals ("roof")) {
                            var p = GetComponent <PergolaRoof>();
                            if (p != null) {
                                p.mat_roof.color = tint;
                            }
                        }else if (sn.Equals ("screens")) {
                            var p = GetComponent <PergolaScreens>();
                            if (p != null && p.mat_screens != null) {
                                p.mat_screens.color = tint;
                            }
                        }
                    }
                    
                    // The ColorType2 field contains the name of the object on which we apply a second color
                    if (!string.IsNullOrEmpty(color.GetColorType2()))
                    {
                        // The second color's target is found by name from the object root.
                        Transform subTransform2 = transform.Find(color.GetColorType2());
                        if (subTransform2 != null)
                        {
                            Color tint2 = color.GetColor2();
                            MontageManager.Instance.ApplyColorOnHierarchy(subTransform2, tint2);
                        }
                    }

                }

                idx_base += nbMaterials1;

                // if texture is texture
                if (!isApplyed && currIndex >= idx_base && currIndex < idx_base + nbMaterials2)
                {
                    int realIndex = currIndex - idx_base;
                    OSLibTexture texture = module.GetTexturesList()[realIndex];
                    float scale = texture.GetScale();

                    // Assets are looked up in the bundle by their library file path. A missing
                    // asset skips the main texture but the second texture is still attempted.
                    Texture2D tex = assets.LoadAsset<Texture2D>(texture.GetFilePath());
                    if (tex != null)
                    {
                        MontageManager.Instance.ApplyTextureOnHierarchy(subTransform, moduleSubIndex, tex, scale);
                    }

                    // If the module has a double texture, we apply the second texture to its son
                    // The TextureType2 field contains the name of the son object on which we apply the second texture
                    if (!string.IsNullOrEmpty(texture.GetTextureType2()))
                    {
                        Transform subTransform2 = transform.Find(texture.GetTextureType2());
                        if (subTransform2 != null)
                        {
                            // The second texture is loaded from a separate path, FilePath2, and
                            // scaled the same way as the first.
                            Texture2D tex2 = assets.LoadAsset<Texture2D>(texture.GetFilePath2());
                            if (tex2 != null)
                            {
                                MontageManager.Instance.ApplyTextureOnHierarchy(subTransform2, moduleSubIndex, tex2, scale);
                            }
                        }
                    }
                }

                idx_base += nbMaterials2;

                // if texture is material
                if (!isApplyed && currIndex >= idx_base && currIndex < idx_base + nbMaterials3)
                {
                    int realIndex = currIndex - idx_base;
                    OSLibMaterial material = module.GetMaterialsList()[realIndex];
                    float scale = material.GetScale();

                    Material mat = assets.LoadAsset<Material>(material.GetFilePath());
                    if (mat != null)
                    {
                        MontageManager.Instance.ApplyMaterialOnHierarchy(subTransform, moduleSubIndex, mat, scale);
                    }

                    // If the module has a double material, we apply the second material to its son
                    // The MaterialType2 field contains the name of the son object on which we apply the second material

                    if (!string.IsNullOrEmpty(material.GetFilePath2()))
                    {
                        // The target child is named by MaterialType2, but the asset comes from
                        // FilePath2, which is also the value that gates this block.
                        Transform subTransform2 = transform.Find(material.GetMaterialType2());
                        if (subTransform2 != null)
                        {
                            Material mat2 = assets.LoadAsset<Material>(material.GetFilePath2());
                            if (mat2 != null)
                            {
                                MontageManager.Instance.ApplyMaterialOnHierarchy(subTransform2, moduleSubIndex, mat2, scale);
                            }
                        }
                    }
                }

                // lightmaps
                if(module.Lightmap.Length > 0)
                {
                    Texture2D lightmapTex = assets.LoadAsset<Texture2D>(module.Lightmap);
                    if(lightmapTex != null)
                    {
                        MontageManager.Instance.ApplyLightmapOnHierarchy(subTransform, lightmapTex);
                    }
                }
            }
        }

        // After replacement, the map holds entries only for modules whose transform resolved.
        _currentConfiguration = tmpConfig;
    }

    /// <summary>
    /// Coroutine, so it must be started by a MonoBehaviour. It requests the library's bundle, waits
    /// for the shared loading flag to clear, applies the configuration from that bundle and then
    /// unloads it. If no bundle was loaded, nothing is applied and the current configuration is
    /// kept.
    /// </summary>
    public IEnumerator LoadConfiguration(Dictionary<string, int> oldConfigList) {
        OSLib lib = ObjectModel.GetLibrary();

		//  load configuration model
        yield return UsefulFunctions.LoadAssetBundle(lib.AssetBundlePath, lib.Version);

        // Checks the static loading flag at the end of each frame. The bundle is then read from
        // the static LoadedAssetBundle slot.
        while (UsefulFunctions.isLoadingAssetBundle) {
            yield return new WaitForEndOfFrame();
        }


        AssetBundle assets = UsefulFunctions.LoadedAssetBundle;
        if(assets != null)
        {
            ApplyMaterialsConfiguration(assets, oldConfigList);
            yield return UsefulFunctions.UnloadAssetBundle(assets);
        }
    }

    /// <summary>
    /// Returns the live dictionary itself, so edits made by callers change what SaveData writes.
    /// </summary>
    public Dictionary<string, int> GetCurrentConfiguration()
    {
        return _currentConfiguration;
    }

    /// <summary>
    /// Same filter as Start, but it does not look for a ConfigurationMenu.
    /// </summary>
    public void updateSpecFcns()
    {
        _specFcns.Clear();
        foreach (var c in GetComponents<MonoBehaviour>())
        {
            if (c.GetType().ToString().StartsWith("Function"))
                _specFcns.Add(c);
        }
    }


    /// <summary>
    /// Rebuilds _specFcns from the current components and copies it into a new array. Unless the
    /// object name contains "luminaire", the last two positions are passed to ItemSwitcher.Switch.
    /// Because the list is rebuilt on every call, repeated calls start from the same component
    /// order.
    /// </summary>
    public MonoBehaviour[] GetFunctions()
    {
        updateSpecFcns();
        MonoBehaviour[] p = new MonoBehaviour[_specFcns.Count];
        for (int cpt = 0; cpt < _specFcns.Count; cpt++)
		{
			p[cpt] = (MonoBehaviour)_specFcns[cpt];
		}

        // hack to ensure that pool functions are always applied before any others function"
        if (! gameObject.name.Contains("luminaire") && p.Length >= 2)
        {
           ItemSwitcher.Switch(p, _specFcns.Count - 2, _specFcns.Count - 1);
        }

        return p;
    }

    public static void CheckGameObjectIntegrity(GameObject go) {
        // Any MeshRenderer without a MeshFilter on the same object is logged and removed. Unity's
        // Destroy takes effect at the end of the frame, not immediately.
        foreach (MeshRenderer mr in go.GetComponentsInChildren<MeshRenderer>()) {
            if (mr.transform.GetComponent<MeshFilter>() == null) {
                Debug.LogError("Object '" + go.name + "' contains a sub-object '" + mr.name + "' with a MeshRenderer but no MeshFilter (" +
                    mr.gameObject.transform.localPosition.ToString() + ")");
                UnityEngine.Object.Destroy (mr);
            }
        }
		// FixObject runs every time, even when no renderer was removed.
		FixObject(go);
    }


    /**
     * Modifie un objet pour fixer un bug ou un autre.
     */
	public static void FixObject(GameObject go)
	{
        if (go == null )
            return;
        FixShaders(go);

        // Pool objects get the "boolmargelle" child's height multiplied by 3. The scale is
        // multiplied rather than set, so calling this twice on the same object makes it 9 times
        // taller.
        if( go.GetComponent<Function_PoolInitializer>() != null )
        {
            Transform transfBoolMargelle = (Transform)go.transform.Find("boolmargelle");
            if (transfBoolMargelle != null)
                transfBoolMargelle.localScale = new Vector3(transfBoolMargelle.localScale.x, transfBoolMargelle.localScale.y * 3.0f, transfBoolMargelle.localScale.z);
        }

        // Sets an absolute 2x texture tiling on the "muret" child's main maps, so repeated calls
        // give the same result. Which properties are changed depends on whether the shader name
        // contains "Fullmaterial" or "StandardSpecular".
        Transform t = go.transform.Find ("muret");
        if (t != null) {
            MeshRenderer ment = t.GetComponent<MeshRenderer >();
            if (ment.material.shader.name.Contains("Fullmaterial")) {
                ment.material.SetTextureScale("_Lightmap", new Vector2(2, 2));
                ment.material.SetTextureScale("_Huemask", new Vector2(2, 2));
                ment.material.SetTextureScale("_Diffuse", new Vector2(2, 2));
            } else if (ment.material.shader.name.Contains("StandardSpecular")) {
                ment.material.SetTextureScale("_MainTex", new Vector2(2, 2));
                ment.material.SetTextureScale("_OcclusionMap", new Vector2(2, 2));
                ment.material.SetTextureScale("_DetailNormalMap", new Vector2(2, 2));
            }
        }

		ObjData go_ObjData = go.GetComponent<ObjData>();
		if (go_ObjData != null)
		{
			// Library names are uppercased before being compared with a fixed list and the "POOL_"
			// prefix, so the match ignores case.
			string goModelLibrary = go_ObjData.ObjectModel.GetLibrary ().Name.ToUpper ();
			int goModelLibraryId = go_ObjData.ObjectModel.GetLibrary ().Id;
			if( goModelLibrary.Equals("LEA_ALLIANCE") 
				|| goModelLibrary.Equals("LEA_PPP") 
				|| goModelLibrary.StartsWith("POOL_")
				|| goModelLibrary.Equals("SCP_SELSAVIA") 
				|| goModelLibrary.Equals("OS3D_DESIGNER_POOL")
				)
			{
				Transform transfFrise = go.transform.Find ("frise");
				// The liner is searched in the order "coque", "liner", "liner01", and the first
				// one found is used.
				Transform transfLinerUp = go.transform.Find ("coque");
				if (transfLinerUp == null)
					transfLinerUp = go.transform.Find ("liner");
				if (transfLinerUp == null)
					transfLinerUp = go.transform.Find ("liner01");
				
                if(transfFrise!=null && transfLinerUp!=null)
                {
                    MeshFilter mfFrise = transfFrise.GetComponent<MeshFilter>();
                    MeshRenderer mrFrise = transfFrise.GetComponent<MeshRenderer>();

                    // Only when the material supports _ShadowTex does the frieze get the gradient
                    // shadow and dispersion textures, and its mesh is processed by
                    // DispertionMapper on UV channel 1.
                    if(mrFrise.material.HasProperty("_ShadowTex")) {
                        mrFrise.material.SetTexture("_ShadowTex",Resources.Load<Texture2D>("PoolDesigner/gradient"));
                        mrFrise.material.SetTexture("_DispertionTex",Resources.Load<Texture2D>("PoolDesigner/gradient"));

                        DispertionMapper dm = new DispertionMapper(mfFrise.mesh, UVChannel.uv1, .7f, .8f);
                        dm.Generate();
                    }

                    MeshFilter mfLinerUp = transfLinerUp.GetComponent<MeshFilter>();
                    MeshRenderer mrLinerUp= transfLinerUp.GetComponent<MeshRenderer>();

                    if(mrLinerUp.material.HasProperty("_ShadowTex")){
						mrLinerUp.material.SetTexture("_ShadowTex",Resources.Load<Texture2D>("PoolDesigner/gradient"));
						mrLinerUp.material.SetTexture("_DispertionTex",Resources.Load<Texture2D>("PoolDesigner/gradient"));
						// The liner uses the same mapper with a different first value than the
						// frieze.
						DispertionMapper dm = new DispertionMapper(mfLinerUp.mesh, UVChannel.uv1, 0f, .8f);
						dm.Generate();
					} else if (mrLinerUp.material.HasProperty ("_Diffuse") && mrLinerUp.material.HasProperty ("_Normal1")){
						mrLinerUp.material.shader = Zalnorel.Global.PC.CustomMultiply;
						mrLinerUp.material.SetTexture("_ShadowTex",Resources.Load<Texture2D>("PoolDesigner/gradient"));
						mrLinerUp.material.SetTexture("_DispertionTex",Resources.Load<Texture2D>("PoolDesigner/gradient"));
						DispertionMapper dm = new DispertionMapper(mfLinerUp.mesh, UVChannel.uv1, 0f, .8f);
						dm.Generate();
					}
                }
            }
		}
	}

    /// <summary>
    /// Visits every material of every Renderer in the hierarchy, inactive children excluded, and
    /// passes each to FixShader together with the name of the renderer's GameObject.
    /// </summary>
    public static void FixShaders(GameObject go)
    {
        string st = "";
        foreach (Renderer r in go.GetComponentsInChildren<Renderer>())
        {
           foreach( Material mat in r.materials)
            {
                st = st + mat.shader.name +", ";
                FixShader(mat, r.gameObject.name);
            }
        }
    }

    public static void FixShader(Material m, string goName = null)
    {
    }
}
