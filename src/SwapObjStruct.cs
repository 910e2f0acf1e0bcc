/*
 * Describes one variant for the item swapper: the template to copy, extra children copied under
 * it, and per-language labels that fall back to English when empty.
 */
using System.Collections.Generic;
using UnityEngine;

[System.Serializable]
public class SwapObjStruct 
{
    [Space(10)]
    public GameObject replaceObj;
    public List<GameObject>childrenObjs;

    [Space(10)]
    public string en = "";
    public string fr = "";
    public string de = "";
    public string it = "";
    public string es = "";
}
