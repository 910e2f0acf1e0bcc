/*
 * Cycles a named child of the object through a list of variants, one step per press of its
 * configuration button. Start locates the child named objName, either directly or inside an
 * objName+"Parent" container. It then registers one localized label per variant with TextManager
 * and picks the current label. In instance mode the variant's mesh, materials, local transform and
 * layer are copied onto the existing child. In object mode a copy of the variant and its extra
 * children is instantiated in the container, and the old child is destroyed. The chosen index is
 * kept as text, which Save writes and Load parses and reapplies.
 */
using System.Collections;
using System.Collections.Generic;
using RentaRa.Managers;
using RentaRa.UI.Montage;
using UnityEngine;

public class Function_itemSwapper : MonoBehaviour, Function_OS3D
{
    /// <summary>
    /// Variants in display order; the index wraps to 0 after the last one.
    /// </summary>
    public List<SwapObjStruct> replaceObjs;
    public string objName = "";

    public int id;
    public SwapType swapType;
    public enum SwapType { ObjectSwapper, InstanceSwapper }

    // Helpers for easiest readability and handling
    public List<string> privateNames;
    private MeshFilter meshFilter;
    private MeshRenderer meshRenderer;

    /// <summary>
    /// Current variant. SetSwapIndex and Load set it without wrapping.
    /// </summary>
    public int meshObjIndex;
    public Transform transformToChange;
    public int nameIndex;
    /// <summary>
    /// The same index as text, which Save writes.
    /// </summary>
    public string mehsIndexToParse;

    private string menuItemName;
    private GUIItemV2 menuItem;
    private ConfigurationButton _configurationButton;
    Transform existingParent;

    private void Start()
    {
        // Get Meshs/MeshRendererer attacheds
        transformToChange = transform.Find(objName);
        // Falls back to the copy that object mode places inside the objName+"Parent" container.
        if (transformToChange == null) { transformToChange = transform.Find(objName+"Parent").transform.Find(objName); };
        meshFilter = transformToChange.GetComponent<MeshFilter>();
        meshRenderer = transformToChange.GetComponent<MeshRenderer>();

        // Localization
        SetupLocalization();
        SetupMenuItemName();
    }

    // GET VALUE / SET VALUES
    public int GetSwapIndex() { return this.meshObjIndex; }

    /// <summary>
    /// Applies an index without wrapping, so the index must lie inside replaceObjs. The label is
    /// taken from the variant for the five language codes; any other code leaves the text
    /// unchanged.
    /// </summary>
    public void SetSwapIndex(int ind)
    {
        Debug.Log("OLD: SetSwapIndex");
        meshObjIndex = ind;
        SetupMenuItemName();
        if (swapType.Equals(SwapType.InstanceSwapper))
        {
            SetupInstance();
        }
        else if (swapType.Equals(SwapType.ObjectSwapper))
        {
            SetupObjReplace();
        }
        Debug.Log(replaceObjs[meshObjIndex].en + " = " + objName);

        if (menuItem != null)
        {
            switch (PlayerPrefs.GetString("language"))
            {
                case "en":
                    menuItem.Text = replaceObjs[meshObjIndex].en;                    
                    break;
                case "it":
                    menuItem.Text = replaceObjs[meshObjIndex].it;                    
                    break;
                case "fr":
                    menuItem.Text = replaceObjs[meshObjIndex].fr;                   
                    break;
                case "de":
                    menuItem.Text = replaceObjs[meshObjIndex].de;          
                    break;
                case "sp":
                    menuItem.Text = replaceObjs[meshObjIndex].es;
                    break;
            }
        }
    }

    void SetupLocalization()
    {
        string language = PlayerPrefs.GetString("language");

        int i = 0;
        foreach (SwapObjStruct el in replaceObjs) 
        {
            // Each key is the object name plus the position. For example, objName "door" gives
            // "Switch.door0", then "Switch.door1", and so on.
            string key = "Switch." + objName + i;
            privateNames.Add(key);
            i = i + 1;

            string s = "";

            // Empty translations fall back to English, and "sp" reads the es field. Any other
            // language registers an empty string.
            switch (language)
            {
                case "en":
                    if (el.en != "") 
                    { s = el.en; }
                    else 
                    { s = el.en; }
                    break;
                case "it":
                    if (el.it != "") 
                    { s = el.it; }
                    else
                    { s = el.en; }
                    break;
                case "fr":
                    if (el.fr != "") 
                    { s = el.fr; }
                    else 
                    { s = el.en; }
                    break;
                case "de":
                    if (el.de != "")
                    { s = el.de; }
                    else 
                    { s = el.en; }
                    break;
                case "sp":
                    if (el.es != "")
                    { s = el.es; }
                    else 
                    { s = el.en; }
                    break;
                default:
                    break;
            }
            TextManager.AddText(key, s);
        }
    }

    public string GetPrivateName()
    {
        return this.menuItemName;
    }

    public string GetFunctionName()
    {
        // Until Start has chosen a key, a fixed English label is returned.
        if(this.menuItemName != null) 
        {
            return TextManager.GetText(GetPrivateName());
        }
        return "Switch " + objName;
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
        return new string[] { };
    }

    public bool DoAction(GUIItemV2 item)
    {
        return false;
    }

    /// <summary>
    /// Stores the button so the chosen action can rewrite its text. Returns true only when a swap
    /// happened.
    /// </summary>
    public bool DoAction(ConfigurationButton configurationButton)
    {
        _configurationButton = configurationButton;

        if (swapType.Equals(SwapType.InstanceSwapper))
        {
            return DoActionInstance();
        }
        else if (swapType.Equals(SwapType.ObjectSwapper))
        {
            return DoActionObject();
        }

        return false;
    }

    public bool HasNewUIReference()
    {
        return true;
    }



    private bool DoActionInstance()
    {
        // Requires the MeshFilter that Start cached on the target child.
        if (meshFilter != null)
        {
            // Wraps the index: with three variants, index 2 becomes 3, which is past the end, so
            // it resets to 0.
            meshObjIndex++;
            if (meshObjIndex > replaceObjs.Count - 1) { meshObjIndex = 0; };
            SetupMenuItemName();
            SetupInstance();
            _configurationButton.Text.text = TextManager.GetText(menuItemName);
            mehsIndexToParse = meshObjIndex.ToString();
            return true;
        }
        return false;
    }

    private void SetupMenuItemName()
    {
        // Wraps the label index separately, so a key list shorter than replaceObjs falls back to
        // the first label.
        nameIndex = meshObjIndex;
        if (nameIndex > privateNames.Count - 1) { nameIndex = 0; };
        menuItemName = privateNames[nameIndex];
    }

    private void SetupInstance()
    {
        meshFilter.mesh = replaceObjs[meshObjIndex].replaceObj.GetComponent<MeshFilter>().mesh;
        // The target keeps its own materials when the variant has the same number of them; only a
        // different count replaces the array.
        if (meshRenderer.materials.Length != replaceObjs[meshObjIndex].replaceObj.GetComponent<MeshRenderer>().materials.Length)
        {
            meshRenderer.materials = replaceObjs[meshObjIndex].replaceObj.GetComponent<MeshRenderer>().materials;
        }
        mehsIndexToParse = meshObjIndex.ToString();

        // Local rotation, position and scale and the layer are all taken from the variant
        // template.
        transformToChange.localRotation = replaceObjs[meshObjIndex].replaceObj.transform.localRotation;
        transformToChange.localPosition = replaceObjs[meshObjIndex].replaceObj.transform.localPosition;
        transformToChange.localScale = replaceObjs[meshObjIndex].replaceObj.transform.localScale;
        transformToChange.gameObject.layer = replaceObjs[meshObjIndex].replaceObj.layer;
        return;
    }

    // Object swap
    private bool DoActionObject()
    {
        // Looked up again because an earlier object swap replaced the child with a new instance
        // inside the container.
        transformToChange = transform.Find(objName);

        if(transformToChange == null) 
        {
            transformToChange = transform.Find(objName + "Parent")?.transform.Find(objName);
        }

        if (transformToChange != null)
        {
            // Wraps like DoActionInstance, then replaces the object before the label is updated.
            meshObjIndex++; if (meshObjIndex > replaceObjs.Count - 1) { meshObjIndex = 0; };
            SetupObjReplace();
            SetupMenuItemName();
            _configurationButton.Text.text = TextManager.GetText(menuItemName);
            mehsIndexToParse = meshObjIndex.ToString();
            return true;
        }

        return false;
    }

    private void SetupObjReplace()
    {
        // "Parent" is the actual parent name
        existingParent = transform.Find(objName + "Parent");

        // Find collision/tmp objects and delete
        GameObject objToDelete = transformToChange.gameObject;

        // gizmo will go in a parent
        GameObject parent;

        // The container is created once, at local origin with unit scale, and reused by later
        // swaps.
        if (existingParent != null)
        {
            parent = existingParent.gameObject;
        }
        else
        {
            parent = new GameObject();
            parent.name = objName + "Parent";
            parent.transform.parent = transform;
            parent.transform.localScale = new Vector3(1, 1, 1);
            parent.transform.localPosition = Vector3.zero;
            parent.transform.localRotation = new Quaternion(0, 0, 0, 0);
        }

        // The variant is copied under the container, so the new child's local transform comes from
        // the template relative to the container.
        GameObject objToInstantiate = Instantiate(replaceObjs[meshObjIndex].replaceObj, parent.transform);
        transformToChange = objToInstantiate.transform;

        // ********** - The assetBundle shader get lost in connection → change current shader by same one, it solved the problem (Shader.Find allows to reset it's path to current shader) ************
        if(objToInstantiate.name.StartsWith("cover")) 
        {
            foreach (Material material in objToInstantiate.GetComponent<MeshRenderer>().materials) 
            {
                material.shader = Shader.Find(material.shader.name);
            }
        }
        // The copy is shown even if the template was inactive or its renderer disabled.
        objToInstantiate.SetActive(true);
        objToInstantiate.gameObject.GetComponent<MeshRenderer>().enabled = true;

        // Instantiante childrens and link together -> using .parent, localPosition didn't reset the children position into parent >> keep .transform of go pointer to instance transform
        if (replaceObjs[meshObjIndex].childrenObjs.Count > 0)
        {
            foreach (GameObject go in replaceObjs[meshObjIndex].childrenObjs)
            {
                
                // Each extra child is copied under the new instance, so it moves with that
                // instance; each one must carry a MeshRenderer.
                GameObject childrenGo = Instantiate(go, objToInstantiate.transform);
                childrenGo.gameObject.GetComponent<MeshRenderer>().enabled = true;
                childrenGo.SetActive(true);
            }
        }


        // Unity defers Destroy to the end of the frame. Renaming the copy to objName lets later
        // lookups by that name find it.
        Destroy(objToDelete);
        objToInstantiate.name = objName;
    }

    public bool DoValidate()
    {
        return true;
    }

    public void Load(System.IO.BinaryReader buf)
    {
        // The index is stored as a string; text that is not an integer makes int.Parse throw.
        mehsIndexToParse = buf.ReadString();
        meshObjIndex = int.Parse(mehsIndexToParse);

        // Object mode uses the target found by Start, so Start must have run before Load.
        if (swapType.Equals(SwapType.InstanceSwapper))
        {
            SetupInstance();
        }
        else if (swapType.Equals(SwapType.ObjectSwapper))
        {
            SetupObjReplace();
        }
        SetupMenuItemName();
    }

    public void Save(System.IO.BinaryWriter buf)
    {
        // An index that was never set is saved as 0.
        if (mehsIndexToParse == "") { mehsIndexToParse = "0"; }
        buf.Write(mehsIndexToParse);
    }

    public void SetGUIItem(GUIItemV2 guiItem)
    {
    }

    public void SetUI(FunctionUI_OS3D ui)
    {
    }

    // Config need for viz 3D
    public ArrayList GetConfig()
    {
        return null;
    }

    public void SetConfig(ArrayList config)
    {
    }
}
