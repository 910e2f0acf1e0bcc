/*
 * Selection and direct manipulation of the placed objects, on the main camera. A left click on an
 * object under "MainNode" selects it (Shift adds it to or removes it from the multiple selection),
 * a click on nothing clears the selection, and dragging a selected, unlocked object slides it on
 * the horizontal plane at its height; a right-drag started on it turns it about the vertical, while
 * MouseInput allows mouse drags. The selection drives the interaction menu, and raises
 * OnObjectSelect. Also runs the context-menu commands: clone, lock, reset, delete, and the swap of
 * an object for another (ReferenceObject* keep what the new object must inherit).
 */
using System;
using System.Collections;
using System.Collections.Generic;
using RentaRa.Managers;
using UnityEngine;
using Zalnorel;
using Zalnorel.Global;

public class ObjInteraction : MonoBehaviour
{
    /// <summary>Raised each time the selection changes.</summary>
    public static event Action OnObjectSelect;

    /// <summary>Shader of the selection outline drawn by the designers.</summary>
    public Shader shaderSelection;

    /// <summary>Pixels the pointer must travel before a press on an object becomes a drag.</summary>
    public float dragThreshold = 4f;

    /// <summary>False while another tool owns the pointer (eraser, light panel, designers).</summary>
    public bool Active = true;
    /// <summary>While true the pointer does not select (the tutorial drives the scene).</summary>
    public bool isTutorial;
    /// <summary>Kept by the surface designer: true while at least one surface exists.</summary>
    public bool anySurfaceExists;

    public GameObject SelectedObject { get; private set; }
    /// <summary>The part of the selected object that was under the pointer (collider's object).</summary>
    public GameObject SelectedSubObject { get; private set; }
    public OSLibObject SelectedOSLibObj { get; set; }

    public readonly List<GameObject> ObjsSelection = new List<GameObject>();
    public readonly List<MultipleSelectedObjectsClass> multipleObjectsData = new List<MultipleSelectedObjectsClass>();

    public bool IsConfiguring { get; private set; }
    public bool IsSwapping { get; set; }
    public bool isSwappingLastState;

    // What the replacing (or new) object inherits from the reference object.
    public OSLibObject ReferenceObjectModel;
    public ArrayList ReferenceObjectFunctions;
    public Dictionary<string, int> ReferenceObjectConfig;
    public Vector3 ReferenceObjectPos;

    /// <summary>True when the IMGUI menus may draw: no object is being dragged.</summary>
    public bool NotDragging => !_dragging;

    private bool _pressOnObject;
    private bool _dragging;
    private Vector3 _pressScreenPos;
    private Vector3 _dragOffset;
    private Vector3 _dragStartPos;
    private bool _rotating;
    private Vector3 _rotatePos;

    private void Awake()
    {
        PC.objObjInteraction = this;
    }

    private void Update()
    {
        if (!Active || IsConfiguring) return;
        Camera cam = Camera.main;
        if (cam == null) return;

        if (PC.In.Click2Down() && !IsPointerOverUI())
        {
            _rotating = SelectedObject != null && PickObject(cam, Input.mousePosition, out _) == SelectedObject
                && Zalnorel.InputEvents.MouseInput.GetInstance().IsMouseDragEnabled;
            _rotatePos = Input.mousePosition;
        }
        else if (_rotating && PC.In.Click2Hold() && SelectedObject != null)
        {
            SelectedObject.transform.rotation = Quaternion.Euler(0f, Input.mousePosition.x - _rotatePos.x, 0f) * SelectedObject.transform.rotation;
            _rotatePos = Input.mousePosition;
        }

        if (PC.In.Click1Down() && !IsPointerOverUI())
        {
            OnPress(cam);
        }
        else if (_pressOnObject && Input.GetMouseButton(0))
        {
            OnDrag(cam);
        }
        if (PC.In.Click1Up() && _pressOnObject)
        {
            DoMouseUpInteraction(false);
        }
    }

    private static bool IsPointerOverUI()
    {
        return PC.In.CursorOnUIObject()
            || (PC.ObjNewShelterDesignerUi != null && PC.ObjNewShelterDesignerUi.enabled && PC.ObjNewShelterDesignerUi.IsCursorOnGUI());
    }

    private void OnPress(Camera cam)
    {
        GameObject hitPart;
        GameObject root = PickObject(cam, Input.mousePosition, out hitPart);
        if (isTutorial && root != SelectedObject) return;
        bool additive = Input.GetKey(KeyCode.LeftShift);

        if (root == null)
        {
            if (!IsSwapping)
            {
                RemoveSelectedObjects();
                SetSelected(null);
            }
            return;
        }

        if (additive)
        {
            ToggleMultipleSelection(root);
            return;
        }

        if (root != SelectedObject) SetSelected(root);
        SelectedSubObject = hitPart;
        // A part of the pergola the open designer configures: the designer's panel takes the click.
        if (PC.ObjNewPergolaDesignerUi != null && PC.ObjNewPergolaDesignerUi.enabled && PC.ObjNewPergolaDesignerUi.PergolaToConfigure == root)
        {
            PC.ObjNewPergolaDesignerUi.ExecuteAction(NewGUIItemAction.SelectedSubObject, null);
        }

        ObjBehav behav = root.GetComponent<ObjBehav>();
        _pressOnObject = behav == null || !behav.Lock;
        _dragging = false;
        _pressScreenPos = Input.mousePosition;
        _dragStartPos = root.transform.position;
        Vector3 ground;
        _dragOffset = GroundPoint(cam, Input.mousePosition, root.transform.position.y, out ground) ? root.transform.position - ground : Vector3.zero;
    }

    private void OnDrag(Camera cam)
    {
        if (SelectedObject == null) { _pressOnObject = false; return; }
        if (!_dragging && (Input.mousePosition - _pressScreenPos).magnitude < dragThreshold) return;
        _dragging = true;

        Vector3 ground;
        if (GroundPoint(cam, Input.mousePosition, SelectedObject.transform.position.y, out ground))
        {
            Vector3 p = ground + _dragOffset;
            SelectedObject.transform.position = new Vector3(p.x, SelectedObject.transform.position.y, p.z);
        }
    }

    /// <summary>Intersection of the pointer's ray with the horizontal plane at height y.</summary>
    private static bool GroundPoint(Camera cam, Vector3 screenPos, float y, out Vector3 point)
    {
        Ray ray = cam.ScreenPointToRay(screenPos);
        point = Vector3.zero;
        if (Mathf.Abs(ray.direction.y) < 1e-6f) return false;
        float t = (y - ray.origin.y) / ray.direction.y;
        if (t < 0) return false;
        point = ray.origin + ray.direction * t;
        return true;
    }

    /// <summary>The nearest placed object (a child of MainNode, or the avatar) under the pointer.</summary>
    private static GameObject PickObject(Camera cam, Vector3 screenPos, out GameObject part)
    {
        part = null;
        Ray ray = cam.ScreenPointToRay(screenPos);
        RaycastHit[] hits = Physics.RaycastAll(ray);
        float best = float.MaxValue;
        GameObject bestRoot = null;
        foreach (RaycastHit hit in hits)
        {
            if (hit.collider == null) continue;
            GameObject root = PlacedRoot(hit.collider.transform);
            if (root == null || hit.distance >= best) continue;
            best = hit.distance;
            bestRoot = root;
            part = hit.collider.gameObject;
        }
        return bestRoot;
    }

    private static GameObject PlacedRoot(Transform t)
    {
        while (t != null)
        {
            if (t.parent != null && t.parent.name == "MainNode") return t.gameObject;
            if (t.name == "_avatar") return t.gameObject;
            t = t.parent;
        }
        return null;
    }

    public void SetSelected(GameObject go)
    {
        SetSelected(go, true);
    }

    /// <summary>
    /// Selects go alone (null clears the selection). showMenu opens the interaction menu on it.
    /// </summary>
    public void SetSelected(GameObject go, bool showMenu)
    {
        if (SelectedObject != null && SelectedObject != go)
        {
            ObjBehav previous = SelectedObject.GetComponent<ObjBehav>();
            if (previous != null) previous._isActive = false;
        }
        ClearMultipleSelection();

        SelectedObject = go;
        SelectedSubObject = go;
        // The selected object is the one its light panel and configuration act on.
        ObjBehav selected = go != null ? go.GetComponent<ObjBehav>() : null;
        if (selected != null) selected._isActive = true;
        ObjData data = go != null ? go.GetComponent<ObjData>() : null;
        SelectedOSLibObj = data != null ? data.ObjectModel : null;

        UpdateInteractionMenu(showMenu && go != null && go.name != "_avatar");
        OnObjectSelect?.Invoke();
    }

    private void UpdateInteractionMenu(bool visible)
    {
        if (MontageManager.Instance == null || MontageManager.Instance.CanvasMontage == null) return;
        UpdateManipulationPanel(visible);
        var menu = MontageManager.Instance.CanvasMontage.InteractionMenu;
        if (menu == null) return;
        bool multi = ObjsSelection.Count > 0;
        ObjData data = SelectedObject != null ? SelectedObject.GetComponent<ObjData>() : null;
        menu.SetIsMultiSelection(multi);
        if (!multi) menu.SetCustomizability(data != null && data.IsCustomizable());
        if (visible || multi)
        {
            menu.SetVisibility(true, multi ? null : SelectedObject);
        }
        else if (SelectedObject == null)
        {
            menu.SetVisibility(false);
        }
    }

    /// <summary>The move/rotate/scale sliders follow the selection: opened on the selected object(s), closed when nothing is selected.</summary>
    private void UpdateManipulationPanel(bool visible)
    {
        var panel = MontageManager.Instance.CanvasMontage.ObjectManipulationPanel;
        if (panel == null) return;
        panel.CheckWhichModeToActivate();
        if (visible || ObjsSelection.Count > 0)
        {
            panel.Open();
        }
        else if (SelectedObject == null && panel.IsOpened())
        {
            panel.Close();
        }
    }

    private void ToggleMultipleSelection(GameObject go)
    {
        if (ObjsSelection.Count == 0 && SelectedObject != null && SelectedObject != go && SelectedObject.name != "_avatar")
        {
            AddToMultipleSelection(SelectedObject);
        }
        if (ObjsSelection.Contains(go))
        {
            int i = ObjsSelection.IndexOf(go);
            ObjsSelection.RemoveAt(i);
            multipleObjectsData.RemoveAt(i);
        }
        else
        {
            AddToMultipleSelection(go);
        }

        // Several objects selected: no single selected object (the sliders then move them all).
        SelectedObject = null;
        SelectedSubObject = null;
        UpdateInteractionMenu(ObjsSelection.Count > 0);
        OnObjectSelect?.Invoke();
    }

    private void AddToMultipleSelection(GameObject go)
    {
        ObjBehav behav = go.GetComponent<ObjBehav>();
        ObjsSelection.Add(go);
        multipleObjectsData.Add(new MultipleSelectedObjectsClass
        {
            selectedObj = go,
            startRotation = go.transform.eulerAngles,
            startScale = go.transform.localScale,
            startHeight = behav != null ? behav.RealHeight : go.transform.position.y
        });
    }

    private void ClearMultipleSelection()
    {
        ObjsSelection.Clear();
        multipleObjectsData.Clear();
    }

    /// <summary>Selects every placed object (multiple selection).</summary>
    public void SelectAll()
    {
        ClearMultipleSelection();
        foreach (GameObject go in PlacedObjects())
        {
            AddToMultipleSelection(go);
        }
        // Several objects selected: no single selected object (the sliders then move them all).
        SelectedObject = null;
        SelectedSubObject = null;
        UpdateInteractionMenu(ObjsSelection.Count > 0);
        OnObjectSelect?.Invoke();
    }

    /// <summary>Ends the multiple selection and clears the selected object.</summary>
    public void RemoveSelectedObjects()
    {
        ClearMultipleSelection();
        SetSelected(null, false);
    }

    private List<GameObject> PlacedObjects()
    {
        var list = new List<GameObject>();
        if (PC.objObjInstanciation != null)
        {
            foreach (GameObject go in PC.objObjInstanciation.GetInstantiatedObjects())
            {
                if (go != null && go.activeInHierarchy) list.Add(go);
            }
            return list;
        }
        GameObject mainNode = GameObject.Find("MainNode");
        if (mainNode != null)
        {
            foreach (Transform t in mainNode.transform)
            {
                if (t.GetComponent<ObjData>() != null) list.Add(t.gameObject);
            }
        }
        return list;
    }

    /// <summary>
    /// Ends the press or drag in progress: a moved object keeps its new place (CSG surfaces are
    /// rebuilt around it). unselect also clears the selection.
    /// </summary>
    public void DoMouseUpInteraction(bool unselect)
    {
        if (isTutorial) return;
        bool moved = _dragging && SelectedObject != null && SelectedObject.transform.position != _dragStartPos;
        _pressOnObject = false;
        _dragging = false;

        if (moved && (SelectedObject.GetComponent<TagCSG>() != null || SelectedObject.GetComponent<Function_SurfaceDesigner>() != null)
            && PC.ObjSurfaceDesignerUI != null)
        {
            PC.ObjSurfaceDesignerUI.StartRebuildSurfacesWithCSG(-1f);
        }
        if (unselect)
        {
            RemoveSelectedObjects();
        }
    }

    public void StartConfiguring()
    {
        IsConfiguring = true;
        _pressOnObject = false;
        _dragging = false;
        if (SelectedObject != null)
        {
            ObjBehav behav = SelectedObject.GetComponent<ObjBehav>();
            if (behav != null) behav._isActive = true;
        }
    }

    /// <summary>Leaves the configuration of the selected object (its menus are re-opened by the caller).</summary>
    public void EndConfiguring(bool showMenu = true)
    {
        IsConfiguring = false;
    }

    public void SwappingMode(bool swapping)
    {
        IsSwapping = swapping;
        if (swapping && SelectedObject != null)
        {
            ReferenceObjectPos = SelectedObject.transform.position;
        }
    }

    /// <summary>Stores what an object replacing (or added next to) go inherits from it.</summary>
    public void InitObjectFunctionsReferences(GameObject go)
    {
        if (go == null) return;
        ObjData data = go.GetComponent<ObjData>();
        ObjBehav behav = go.GetComponent<ObjBehav>();
        ReferenceObjectPos = behav != null ? behav.CurrentPosition : go.transform.position;
        if (data == null) return;
        ReferenceObjectModel = data.ObjectModel;
        ReferenceObjectFunctions = data.GetFunctionsConfiguration();
        ReferenceObjectConfig = new Dictionary<string, int>(data.GetCurrentConfiguration());
    }

    /// <summary>newGO has replaced oldGO (ObjInstanciation.SwapObject): the old object goes.</summary>
    public void SwapObject(GameObject newGO, GameObject oldGO, bool afterGizmoReplace)
    {
        if (oldGO != null && oldGO != newGO)
        {
            RemoveObject(oldGO);
        }
        if (PC.objObjInstanciation != null && newGO != null)
        {
            PC.objObjInstanciation.AddGameObjectToInstantiatedList(newGO);
        }
        if (!afterGizmoReplace)
        {
            isSwappingLastState = IsSwapping;
        }
        StartCoroutine(RefreshInstantiatedList());
    }

    /// <summary>Scales the selected object to factor times the scene scale (surfaces scale their points).</summary>
    public void DoTheScaleMonoObject(int factor)
    {
        if (SelectedObject == null) return;
        Function_SurfaceDesigner surface = SelectedObject.GetComponent<Function_SurfaceDesigner>();
        if (surface != null)
        {
            surface.ScalePointsDataAbsolute(factor);
            return;
        }
        float scene = PC.objSceneControl != null ? PC.objSceneControl.CurrentScale : 1f;
        SelectedObject.transform.localScale = Vector3.one * factor * scene;
    }

    /// <summary>Makes the new surface the one whose material the surface designer changes.</summary>
    public void ChangeSurfaceMat(Function_SurfaceDesigner surface)
    {
        if (surface == null || PC.ObjSurfaceDesignerUI == null) return;
        PC.ObjSurfaceDesignerUI.SetSelectedSurface(surface.gameObject);
    }

    /// <summary>Clones the selected object beside it and selects the clone.</summary>
    public void copyObj()
    {
        GameObject source = SelectedObject;
        if (source == null || source.name == "_avatar") return;

        GameObject clone = Instantiate(source, source.transform.parent);
        clone.name = source.name + "_copy";
        ObjData sourceData = source.GetComponent<ObjData>();
        ObjData cloneData = clone.GetComponent<ObjData>();
        if (sourceData != null && cloneData != null)
        {
            // The model and the material choices are no serialized fields: the clone takes them from its source.
            cloneData.ObjectModel = sourceData.ObjectModel;
            foreach (KeyValuePair<string, int> entry in sourceData.GetCurrentConfiguration()) cloneData.SetConfigurationId(entry.Key, entry.Value);
        }
        Bounds b = ObjBehav.CalculateBoundingBox(source, false, false);
        float offset = Mathf.Max(b.size.x, 1f) * 1.1f;
        clone.transform.position = source.transform.position + Camera.main.transform.right * offset;
        ObjBehav behav = clone.GetComponent<ObjBehav>();
        if (behav != null)
        {
            behav.Lock = false;
            behav.RealHeight = source.GetComponent<ObjBehav>() != null ? source.GetComponent<ObjBehav>().RealHeight : source.transform.position.y;
        }

        if (PC.objObjInstanciation != null)
        {
            PC.objObjInstanciation.AddGameObjectToInstantiatedList(clone, true);
            if (PC.objObjInstanciation.m_mode2D != null && IsMode2DObject(clone))
            {
                PC.objObjInstanciation.m_mode2D.AddObj(clone.transform);
            }
        }
        Function_SurfaceDesigner surface = clone.GetComponent<Function_SurfaceDesigner>();
        if (surface != null && PC.ObjSurfaceDesignerUI != null)
        {
            PC.ObjSurfaceDesignerUI.GetLevel(clone.transform.position.y).AddSurface(surface);
        }
        if (!UsefullEvents.LaunchOnCloneObjectCB(clone))
        {
            SetSelected(clone);
        }
        if ((clone.GetComponent<TagCSG>() != null || surface != null) && PC.ObjSurfaceDesignerUI != null)
        {
            PC.ObjSurfaceDesignerUI.StartRebuildSurfacesWithCSG(-1f);
        }
    }

    private static bool IsMode2DObject(GameObject go)
    {
        ObjData data = go.GetComponent<ObjData>();
        if (data == null || data.ObjectModel == null) return false;
        string type = data.ObjectModel.GetObjectType();
        return type == "pool" || type == "pergola" || type == "abri" || type == "dynamicShelter" || data.ObjectModel.IsMode2D();
    }

    /// <summary>Locks or unlocks the selected object(s) against moves.</summary>
    public void LockObject(bool locked)
    {
        if (ObjsSelection.Count > 0)
        {
            foreach (GameObject go in ObjsSelection) SetLock(go, locked);
        }
        else
        {
            SetLock(SelectedObject, locked);
        }
    }

    private static void SetLock(GameObject go, bool locked)
    {
        if (go == null) return;
        ObjBehav behav = go.GetComponent<ObjBehav>();
        if (behav != null) behav.Lock = locked;
    }

    /// <summary>Puts the selected object back to its defaults: upright, scene scale, on the ground, default materials.</summary>
    public void ReInitObject()
    {
        GameObject go = SelectedObject;
        if (go == null) return;
        go.transform.rotation = Quaternion.identity;
        float scene = PC.objSceneControl != null ? PC.objSceneControl.CurrentScale : 1f;
        go.transform.localScale = Vector3.one * scene;
        ObjBehav behav = go.GetComponent<ObjBehav>();
        if (behav != null)
        {
            behav.Lock = false;
            behav.SetCurrentHeightAbsolute(0f, false);
        }
        ObjData data = go.GetComponent<ObjData>();
        if (data != null && data.ObjectModel != null)
        {
            StartCoroutine(data.LoadConfiguration(new Dictionary<string, int>()));
        }
        OnObjectSelect?.Invoke();
    }

    /// <summary>Deletes the selected object(s) from the scene.</summary>
    public void FireDeleteObject()
    {
        var toDelete = new List<GameObject>(ObjsSelection);
        if (toDelete.Count == 0 && SelectedObject != null) toDelete.Add(SelectedObject);

        bool rebuildCsg = false;
        foreach (GameObject go in toDelete)
        {
            if (go == null || go.name == "_avatar") continue;
            rebuildCsg |= go.GetComponent<TagCSG>() != null || go.GetComponent<Function_SurfaceDesigner>() != null;
            RemoveObject(go);
        }
        RemoveSelectedObjects();
        UsefullEvents.LaunchOnDeleteObjectCB(toDelete.Count > 0);
        StartCoroutine(RefreshInstantiatedList());
        if (rebuildCsg && PC.ObjSurfaceDesignerUI != null)
        {
            PC.ObjSurfaceDesignerUI.StartRebuildSurfacesWithCSG(-1f);
        }
    }

    private void RemoveObject(GameObject go)
    {
        if (PC.objObjInstanciation != null && PC.objObjInstanciation.m_mode2D != null)
        {
            PC.objObjInstanciation.m_mode2D.RemoveObj(go.transform);
        }
        Function_SurfaceDesigner surface = go.GetComponent<Function_SurfaceDesigner>();
        if (surface != null && PC.ObjSurfaceDesignerUI != null)
        {
            ObjBehav behav = go.GetComponent<ObjBehav>();
            PC.ObjSurfaceDesignerUI.GetLevel(behav != null ? behav.RealHeight : go.transform.position.y).RemoveSurface(surface);
        }
        if (SelectedObject == go) SelectedObject = null;
        Destroy(go);
    }

    private IEnumerator RefreshInstantiatedList()
    {
        // Destroy takes effect at the end of the frame.
        yield return new WaitForEndOfFrame();
        if (PC.objObjInstanciation != null) PC.objObjInstanciation.ObjectDeleted();
        anySurfaceExists = FindObjectsOfType<Function_SurfaceDesigner>().Length > 0;
    }
}
