/*
 * Pairs a clickable gizmo button with the object whose name selects its replacement.
 */
using UnityEngine;



[System.Serializable]
public class Gizmo_Replacer_Struct 
{
    [Space(10)]
    public GameObject gizmo_Button;
    public GameObject replacing_Object;
}
