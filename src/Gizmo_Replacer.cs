/*
 * Replaces the currently selected object with one of several alternatives chosen by clicking gizmo
 * buttons. Setting ReplaceMode shows or hides every button. While the mode is on, each left click
 * casts a ray from the mouse. If the ray hits a button, that entry's replacing_Object name is
 * looked up in the object library, and the object is swapped in through the ObjInstanciation on
 * "MainNode". Replace mode then ends.
 */
using RentaRa.Managers;
using UnityEngine;
using System.Collections.Generic;

public class Gizmo_Replacer : MonoBehaviour
{
    [HideInInspector] public bool ReplaceMode
    {
        get { return _replaceMode; }
        set
        {
            ShowGizmos(value);
            _replaceMode = value;
        }
    }
    private bool _replaceMode = false;

    [HideInInspector] public string activeGizmoName = "A";
    [HideInInspector] public List<string> gizmoNames = new List<string>() { "A", "B", "C", "D", "E", "F", "G", "H", "I", "J" };
    public List<Gizmo_Replacer_Struct> gizmos_array = new List<Gizmo_Replacer_Struct>();

    [Header("Function Name"), Space(10)]
    public string en = "";
    public string fr = "";
    public string de = "";
    public string it = "";
    public string es = "";

    private ObjInstanciation instantiator;
    private GameObject oldGO;
    
    void Start()
    {
        // Picks the first letter whose button at the same position has a different name. The loop
        // reads gizmoNames by index, so it needs a mismatch within the ten letters or at most ten
        // entries.
        for (int i = 0; i < gizmos_array.Count; i++)
        {
            if (gizmos_array[i].gizmo_Button.name != gizmoNames[i])
            {
                activeGizmoName = gizmoNames[i];
                break;
            }
        }

        instantiator = GameObject.Find("MainNode").GetComponent<ObjInstanciation>();
        ShowGizmos(false);
    }
    
    private void DoReplacing(int _index)
    {
        // The replacement is keyed by the template's name, which must exist in the library
        // dictionary.
        OSLibObject objLib = RentaRa.Managers.GameManager.Instance.ObjLibManager.objDictionary[gizmos_array[_index].replacing_Object.name];
        oldGO = Zalnorel.Global.PC.objObjInteraction.SelectedObject;
        this.StartCoroutine(instantiator.SwapObject(oldGO.transform.position, objLib, oldGO : oldGO, selFab : -1, selTyp1 : -1, selTyp2 : -1, selObj : -1, afterGizmo_Replace : true));
        // Turning replace mode off hides the buttons while the swap coroutine runs.
        ReplaceMode = false;
    }

    public void PushGizmoButton(int gizmoInd = -1)
    {
        // A non-negative index skips the raycast and leaves activeGizmoName unchanged.
        if (gizmoInd >= 0) { DoReplacing(gizmoInd); return; }

        RaycastHit _raycastHit;
        Physics.Raycast(Camera.main.ScreenPointToRay(Input.mousePosition), out _raycastHit);
        // A missed ray leaves the hit transform null, which matches no button, so nothing happens.
        Transform tf = _raycastHit.transform;

        for (int i = 0; i < gizmos_array.Count; i++) {
            if (tf == gizmos_array[i].gizmo_Button.transform)
            {
                activeGizmoName = gizmos_array[i].gizmo_Button.name;
                DoReplacing(i);
                return;
            }
        }
    }

    public void ShowGizmos(bool show)
    {
        for (int i = 0; i < gizmos_array.Count; i++)
        {
            // Each button is toggled separately, so a failing entry is logged without stopping the
            // rest.
            try
            {
                gizmos_array[i].gizmo_Button.gameObject.SetActive(show);
            }
            catch (System.Exception e)
            {
                Debug.LogError(e);
            }
        }
    }

    void Update()
    {
        if (ReplaceMode)
        {
            if (Input.GetMouseButtonDown(0)) { PushGizmoButton(); }
        }
    }
}
