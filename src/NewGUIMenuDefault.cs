/*
 * Edits the height, yaw and uniform scale of either the one selected object or every object in a
 * multiple selection through three sliders, and titles the menu with the selected model's category
 * path. The two mode setters prepare the sliders' labels, snaps and starting values; while a mode
 * is on, Update copies the selected object's current values back into them each frame. In the
 * slider handlers the single-object branch wins whenever DefaultMode is on. Multi-selection edits
 * are relative: height adds to stored start heights, scale multiplies stored start scales, and
 * rotation applies only the change since the last move.
 */
using UnityEngine;
using Zalnorel;
using Zalnorel.Interface;

public class NewGUIMenuDefault : NewGUIMenuBase
{
    private bool _defaultMode = false;
    private bool _multipleSelectedObjectsMode = false;
    /// <summary>
    /// Last middle-slider angle applied to a multiple selection. DoMiddleSliderAction rotates by
    /// the difference from it, and the MultipleSelectedObjectsMode setter resets it to 0 together
    /// with the slider.
    /// </summary>
    private float _prevoiusMultipleRotation;
    /// <summary>
    /// Turning this on needs all three sliders and a non-empty ObjsSelection. It then shows three
    /// sliders set to relative start values: a height offset of 0 m, a rotation of 0° and a scale
    /// factor of 1x, which match how the multi-object handlers apply offsets and factors to each
    /// object's stored start values. Turning it off only disables snapping on whichever sliders
    /// exist.
    /// </summary>
    public bool MultipleSelectedObjectsMode
    {
        get
        {
            return _multipleSelectedObjectsMode;
        }
        set
        {
            Debug.Log(string.Format("Setting multiple select object {0}", value));
            _multipleSelectedObjectsMode = value;
            if (_multipleSelectedObjectsMode)
            {
                if (ItemSliderLeft != null && ItemSliderMiddle != null && ItemSliderRight != null && Zalnorel.Global.PC.objObjInteraction.ObjsSelection.Count > 0)
                {
                    SlidersMode = MenuSlidersMode.Three;

                    ItemSliderLeft.Pos = 0f;
                    ItemSliderLeft.SnapValue = 0f;
                    ItemSliderLeft.Text = TextManager.GetText("GUIMenuRight.Height");
                    ItemSliderLeft.SnapValue = 0f;
                    ItemSliderLeft.TextFormat = "0.0";
                    ItemSliderLeft.TextUnit = "m";

                    ItemSliderMiddle.SnapActive = false;
                    ItemSliderMiddle.Pos = 0f;
                    ItemSliderMiddle.Text = TextManager.GetText("GUIMenuRight.Pan");
                    ItemSliderMiddle.TextFormat = "0.00";
                    ItemSliderMiddle.TextUnit = "°";
                    ItemSliderMiddle.Loop = true;

                    ItemSliderRight.Pos = 1;
                    ItemSliderRight.SnapValue = 1f;
                    ItemSliderRight.Text = TextManager.GetText("GUIMenuRight.Scale");
                    ItemSliderRight.SnapValue = 1f;
                    ItemSliderRight.TextFormat = "0.00";
                    ItemSliderRight.TextUnit = "x";

                    // Reset together with the middle slider's Pos of 0, so the first
                    // multi-rotation delta is measured from zero.
                    _prevoiusMultipleRotation = 0f;
                }
            }
            else
            {
                if (ItemSliderLeft != null) {
                    ItemSliderLeft.SnapActive = false;
                }
                if (ItemSliderMiddle != null) {
                    ItemSliderMiddle.SnapActive = false;
                }
                if (ItemSliderRight != null) {
                    ItemSliderRight.SnapActive = false;
                }
            }
        }
    }

    /// <summary>
    /// Turning this on needs all three sliders and a selected object not named "_avatar". The
    /// sliders are then loaded with that object's absolute values instead of relative ones. It
    /// reads objSceneControl.CurrentScale, so objSceneControl must exist when this is set to true.
    /// Turning it off only disables snapping.
    /// </summary>
    public bool DefaultMode
    {
        get
        {
            return _defaultMode;
        }
        set
        {
            _defaultMode = value;
            if (_defaultMode)
            {
                if (ItemSliderLeft != null && ItemSliderMiddle != null && ItemSliderRight != null && Zalnorel.Global.PC.objObjInteraction.SelectedObject != null && !Zalnorel.Global.PC.objObjInteraction.SelectedObject.name.Equals("_avatar"))
                {
                    SlidersMode = MenuSlidersMode.Three;

                    // Height comes from ObjBehav.RealHeight, the same value DoLeftSliderAction
                    // compares against before writing.
                    ItemSliderLeft.Pos = Zalnorel.Global.PC.objObjInteraction.SelectedObject.GetComponent<ObjBehav>().RealHeight;
                    ItemSliderLeft.SnapValue = 0f;
                    ItemSliderLeft.Text = TextManager.GetText("GUIMenuRight.Height");
                    ItemSliderLeft.SnapValue = 0f;
                    ItemSliderLeft.TextFormat = "0.0";
                    ItemSliderLeft.TextUnit = "m";

                    ItemSliderMiddle.Pos = Zalnorel.Global.PC.objObjInteraction.SelectedObject.transform.eulerAngles.y;
                    ItemSliderMiddle.SnapActive = false;
                    ItemSliderMiddle.Pos = Zalnorel.Global.PC.objObjInteraction.SelectedObject.transform.eulerAngles.y;
                    ItemSliderMiddle.Text = TextManager.GetText("GUIMenuRight.Pan");
                    ItemSliderMiddle.TextFormat = "0.00";
                    ItemSliderMiddle.TextUnit = "°";
                    ItemSliderMiddle.Loop = true;
                    
                    // Scale is shown relative to the scene scale: localScale.x of 3 with
                    // CurrentScale 2 reads as 1.5. Only the x axis is read; DoRightSliderAction
                    // always writes all three axes equal.
                    ItemSliderRight.Pos = Zalnorel.Global.PC.objObjInteraction.SelectedObject.transform.localScale.x / Zalnorel.Global.PC.objSceneControl.CurrentScale;
                    ItemSliderRight.SnapValue = 1f;
                    ItemSliderRight.Text = TextManager.GetText("GUIMenuRight.Scale");
                    ItemSliderRight.SnapValue = 1f;
                    ItemSliderRight.TextFormat = "0.00";
                    ItemSliderRight.TextUnit = "x";
                }
            }
            else
            {
                if (ItemSliderLeft != null) {
                    ItemSliderLeft.SnapActive = false;
                }
                if (ItemSliderMiddle != null) {
                    ItemSliderMiddle.SnapActive = false;
                }
                if (ItemSliderRight != null) {
                    ItemSliderRight.SnapActive = false;
                }
            }
        }
    }

    /// <summary>
    /// Pixel height of the slider row, used for each slider's height in CreateActions and, added to
    /// CTitle, for MenuHeight.
    /// </summary>
    private const int CHeightSliders = 80;

    public NewGUIItemSliderHorizontal ItemSliderLeft;   // Height
    public NewGUIItemSliderHorizontal ItemSliderMiddle; // Rotation
    public NewGUIItemSliderHorizontal ItemSliderRight;  // Scale

    /// <summary>
    /// Lays the sliders out as fractions of the menu width. One shows only the right slider at full
    /// width, Two splits left and right into halves, and Three gives each slider a third at 0, 1/3
    /// and 2/3. Every case writes to the sliders, so all three must be non-null; SetRectsOnResize
    /// then recomputes the rectangles.
    /// </summary>
    public MenuSlidersMode SlidersMode
    {
        get
        {
            return _slidersMode;
        }
        set
        {
            _slidersMode = value;
            switch (_slidersMode)
            {
                case MenuSlidersMode.One:
                    ItemSliderLeft.Displayed = false;
                    ItemSliderMiddle.Displayed = false;
                    ItemSliderRight.Displayed = true;
                    ItemSliderRight.XProp = 0f;
                    ItemSliderRight.Width = 1f;
                    break;
                case MenuSlidersMode.Two:
                    ItemSliderLeft.Displayed = true;
                    ItemSliderLeft.XProp = 0f;
                    ItemSliderLeft.Width = 0.5f;
                    ItemSliderMiddle.Displayed = false;
                    ItemSliderRight.Displayed = true;
                    ItemSliderRight.XProp = 0.5f;
                    ItemSliderRight.Width = 0.5f;
                    break;
                case MenuSlidersMode.Three:
                    ItemSliderLeft.Displayed = true;
                    ItemSliderLeft.XProp = 0f;
                    ItemSliderLeft.Width = 1f * (1f / 3f);
                    ItemSliderMiddle.Displayed = true;
                    ItemSliderMiddle.XProp = 1f * (1f / 3f);
                    ItemSliderMiddle.Width = 1f * (1f / 3f);
                    ItemSliderRight.Displayed = true;
                    ItemSliderRight.XProp = 2f * (1f / 3f);
                    ItemSliderRight.Width = 1f * (1f / 3f);
                    break;
                default:
                    break;
            }
            SetRectsOnResize();
        }
    }
    /// <summary>
    /// Public backing field; assigning it directly skips the layout done in the SlidersMode setter.
    /// </summary>
    public MenuSlidersMode _slidersMode = MenuSlidersMode.Three;

    /////////////////////////////////////////////////////////////////////////
    protected new void Awake()
    {
        base.Awake();
    }

    /////////////////////////////////////////////////////////////////////////
    protected new void OnEnable()
    {
        base.OnEnable();

        // Only runs for an object carrying ObjBehav. The early return when objSceneControl is
        // missing keeps the DefaultMode setter from reading CurrentScale from it.
        if (GameObjectToConfigure != null && GameObjectToConfigure.GetComponent<ObjBehav>() != null)
        {
            if (Zalnorel.Global.PC.objSceneControl == null)
            {
                return;
            }
            // Both modes are switched on, and each setter checks its own precondition. If both
            // succeed, the slider handlers take the single-object branch because they test
            // DefaultMode first.
            DefaultMode = true;
            MultipleSelectedObjectsMode = true;
        }
    }

    /////////////////////////////////////////////////////////////////////////
    protected new void OnDisable()
    {
        base.OnDisable();
    }

    /////////////////////////////////////////////////////////////////////////
    protected new void Start()
    {
        base.Start();
        // The menu is one title bar plus one slider row of CHeightSliders pixels.
        MenuHeight = CTitle + CHeightSliders;
    }

    /////////////////////////////////////////////////////////////////////////
    protected new void FixedUpdate()
    {
        base.FixedUpdate();

        // The title is rebuilt only when the selection changes to a different, non-null object
        // that is not "_avatar". Caching it in _localSO avoids rebuilding on every fixed step.
        // Selecting the avatar or clearing the selection keeps the last title.
        GameObject localSo = Zalnorel.Global.PC.objObjInteraction.SelectedObject;

        // For switching objects set the title and cache the selected object
        if ((localSo != _localSO) && (localSo != null) && !localSo.name.Equals("_avatar"))
        {
            _localSO = localSo;

            if (_localSO != null)
            {
                // The language stored in PlayerPrefs picks the localised text for the model and
                // its categories.
                string language = PlayerPrefs.GetString("language");
                ObjData _current_data = _localSO.GetComponent<ObjData>();
                OSLibObject localModel = _current_data != null ? _current_data.ObjectModel : null;
                string localModelName = localModel != null ? localModel.GetText(language) : "";

                // With no ObjData, no model or an empty name, the previous title stays.
                if (!string.IsNullOrEmpty(localModelName))
                {
                    string title = localModelName;
                    OSLibCategory category = localModel.GetCategory();

                    // Walks up the category chain and prepends each category that still has a
                    // parent, so the root category is left out. For a model Chair in Chairs under
                    // Furniture under a root, the title becomes "Furniture / Chairs / Chair".
                    while (category != null && category.GetParentCategory() != null)
                    {
                        title = category.GetText(language) + " / " + title;
                        category = category.GetParentCategory();
                    }

                    TitleMenuCentered = title;
                }
            }
            else
            {
                TitleMenuCentered = "";
            }
        }
    }

    /// <summary>
    /// Object whose title was last built; FixedUpdate compares the current selection against it.
    /// </summary>
    private GameObject _localSO; // Local selected object
    /// <summary>
    /// Set by MenuFocusOn and cleared by MenuFocusOff in ExecuteAction.
    /// </summary>
    private GameObject _selectedObject;      // Object being inspected

    // Only the title is updated
    public void UpdateTitle(GameObject selectedObcjet)
    {
        string language = PlayerPrefs.GetString("language");
        _localSO = selectedObcjet;

        ObjData _current_data = _localSO.GetComponent<ObjData>();
        OSLibObject localModel = _current_data != null ? _current_data.ObjectModel : null;
        string localModelName = localModel != null ? localModel.GetText(language) : "";

        if (!string.IsNullOrEmpty(localModelName))
        {
            string title = localModelName;
            OSLibCategory category = localModel.GetCategory();

            while (category != null && category.GetParentCategory() != null)
            {
                title = category.GetText(language) + " / " + title;
                category = category.GetParentCategory();
            }

            TitleMenuCentered = title;
        }
    }

    /////////////////////////////////////////////////////////////////////////
    protected new void Update()
    {
        base.Update();

        // The slider items are updated from here once per frame, before their values are refreshed
        // below.
        ItemSliderLeft.Update();
        ItemSliderMiddle.Update();
        ItemSliderRight.Update();

        if (Zalnorel.Global.PC.objObjInteraction.SelectedObject != null)
        {
            // Height snapping is applied only while the first button is neither pressed down nor
            // held, so it waits until the pointer is released.
            if (Zalnorel.Global.PC.In.Click1Down() == false && Zalnorel.Global.PC.In.Click1Hold() == false)
            {
                Zalnorel.Global.PC.objObjInteraction.SelectedObject.GetComponent<ObjBehav>().SnapCurrentHeight();
            }

            // Refreshes the sliders from the object afterwards, so they show changes made by other
            // code as well as by the sliders.
            UpdateItemsState();
        }
    }

    /// <summary>
    /// Copies the selected object's current height, yaw and scale into the sliders. Each slider is
    /// active only when GameObjectToConfigure's ObjBehav is unlocked. Values are read from
    /// SelectedObject, while the lock and the surface-designer check come from
    /// GameObjectToConfigure, which is taken from SelectedObject only while it is still null.
    /// </summary>
    private void UpdateItemsState()
    {
        if (DefaultMode || MultipleSelectedObjectsMode)
        {
            if (Zalnorel.Global.PC.objObjInteraction.SelectedObject != null)
            {
                if (GameObjectToConfigure == null)
                {
                    GameObjectToConfigure = Zalnorel.Global.PC.objObjInteraction.SelectedObject;
                }
                ObjBehav objBehav = GameObjectToConfigure.GetComponent<ObjBehav>();
                if (!Zalnorel.Global.PC.objObjInteraction.SelectedObject.name.Equals("_avatar"))
                {
                    ItemSliderLeft.Pos = Zalnorel.Global.PC.objObjInteraction.SelectedObject.GetComponent<ObjBehav>().RealHeight;
                    ItemSliderLeft.Text = TextManager.GetText("GUIMenuRight.Height");
                    // SnapValue is assigned only when it differs from the wanted value.
                    if (!ItemSliderLeft.SnapValue.Equals(0f))
                    {
                        ItemSliderLeft.SnapValue = 0f;
                    }
                    ItemSliderLeft.TextFormat = "0.00";
                    ItemSliderLeft.TextUnit = "m";
                    // A locked object leaves all three sliders inactive.
                    ItemSliderLeft.Active = !objBehav.Lock;

                    ItemSliderMiddle.Pos = Zalnorel.Global.PC.objObjInteraction.SelectedObject.transform.eulerAngles.y;
                    ItemSliderMiddle.Text = TextManager.GetText("GUIMenuRight.Pan");
                    ItemSliderMiddle.TextFormat = "0.00";
                    ItemSliderMiddle.TextUnit = "°";
                    ItemSliderMiddle.Loop = true;
                    ItemSliderMiddle.Active = !objBehav.Lock;

                    // For a Function_SurfaceDesigner the scale slider shows the designer's own
                    // Scale instead of localScale.x divided by the scene scale.
                    var surfaceDesigner = GameObjectToConfigure != null ? GameObjectToConfigure.GetComponent<Function_SurfaceDesigner>() : null;

                    if (surfaceDesigner == null)
                    {
                        ItemSliderRight.Pos = Zalnorel.Global.PC.objObjInteraction.SelectedObject.transform.localScale.x / Zalnorel.Global.PC.objSceneControl.CurrentScale;
                    }
                    else
                    {
                        ItemSliderRight.Pos = surfaceDesigner.Scale;
                    }
                    ItemSliderRight.Text = TextManager.GetText("GUIMenuRight.Scale");
                    if (!ItemSliderRight.SnapValue.Equals(1f))
                    {
                        ItemSliderRight.SnapValue = 1f;
                    }
                    ItemSliderRight.TextFormat = "0.00";
                    ItemSliderRight.TextUnit = "x";
                    ItemSliderRight.Active = !objBehav.Lock;
                }
            }
        }
    }

    /////////////////////////////////////////////////////////////////////////
    public void CheckWhichModeToActivate()
    {
        // Sets both modes from the current selection. Both can be on at once, and the slider
        // handlers then use the single-object branch.
        DefaultMode = Zalnorel.Global.PC.objObjInteraction.SelectedObject != null;
        MultipleSelectedObjectsMode = Zalnorel.Global.PC.objObjInteraction.ObjsSelection.Count > 0;
    }

    /////////////////////////////////////////////////////////////////////////
    public override bool DisplayGUI
    {
        get
        {
            return base.DisplayGUI;
        }
        set
        {
            base.DisplayGUI = value;
        }
    }

    /////////////////////////////////////////////////////////////////////////
    public override void CreateActions()
    {
        base.CreateActions();

        if (ItemSliderLeft == null)
        {
            ItemSliderLeft = AddItemActionSliderH(
                0, 0,
                1f * (1f / 3f), CHeightSliders, 
                NewGUIItemAction.SliderLeft, 
                TextManager.GetText("NewGUIMenuDefault.Height"),
                -50f, 50f);
            ItemSliderLeft.HasArrows = true;
            ItemSliderLeft.MovingStep = 0.1f;
            ItemSliderLeft.IsEditable = true;
            ItemSliderLeft.SliderValueCoef = 0.1f;

            ItemSliderMiddle = AddItemActionSliderH(
                1f * (1f / 3f), 0,
                1f * (1f / 3f), CHeightSliders, 
                NewGUIItemAction.SliderMiddle, 
                TextManager.GetText("NewGUIMenuDefault.Rotation"),
                0f, 359.9f);
            ItemSliderMiddle.HasArrows = true;
            ItemSliderMiddle.MovingStep = 0.1f;
            ItemSliderMiddle.IsEditable = true;

            ItemSliderRight = AddItemActionSliderH(
                2f * (1f / 3f), 0,
                1f * (1f / 3f), CHeightSliders, 
                NewGUIItemAction.SliderRight, 
                TextManager.GetText("NewGUIMenuDefault.Scale"),
                0.11f, 4f);
            ItemSliderRight.HasArrows = true;
            ItemSliderRight.MovingStep = 0.01f;
            ItemSliderRight.IsEditable = true;
        }
    }

    /////////////////////////////////////////////////////////////////////////
    public override void DestroyActions()
    {
        base.DestroyActions();
        ItemSliderRight = null;
        ItemSliderMiddle = null;
        ItemSliderLeft = null;
    }

    /////////////////////////////////////////////////////////////////////////
    /////////////////////////////////////////////////////////////////////////
    /////////////////////////////////////////////////////////////////////////
    public override bool ExecuteAction(NewGUIItemAction action, NewGUIItemBase item)
    {
        switch (action)
        {
            case NewGUIItemAction.MenuFocusOn:
                {
                    _selectedObject = Zalnorel.Global.PC.objObjInteraction.SelectedObject;
                    break;
                }
            case NewGUIItemAction.MenuFocusOff:
                {
                    _selectedObject = null;
                    break;
                }
            case NewGUIItemAction.MenuOK:
                {
                    base.ExecuteAction(action, item);
                    Zalnorel.Global.PC.objObjInteraction.RemoveSelectedObjects();
                    break;
                }
            case NewGUIItemAction.SliderLeft:
                {
                    DoLeftSliderAction();
                    break;
                }
            case NewGUIItemAction.SliderMiddle:
                {
                    DoMiddleSliderAction();
                    break;
                }
            case NewGUIItemAction.SliderRight:
                {
                    DoRightSliderAction();
                    break;
                }
            default: 
                return base.ExecuteAction(action, item);
         }

        return false;
    }

    /// <summary>
    /// In single mode the slider value becomes the absolute height, written only when it differs
    /// from RealHeight, so a slider that already shows the object's height causes no write. In
    /// multi mode the slider is an offset added to each unlocked object's start height: a start of
    /// 1.2 with the slider at 0.5 gives 1.7. An object tagged TagCSG or carrying
    /// Function_SurfaceDesigner starts a surface rebuild, once for each such object.
    /// </summary>
    private void DoLeftSliderAction()
    {
        if (DefaultMode && Zalnorel.Global.PC.objObjInteraction.SelectedObject != null)
        {
            // The lock is read from GameObjectToConfigure, while the height is written to
            // SelectedObject.
            if (GameObjectToConfigure.GetComponent<ObjBehav>().Lock == false)
            {
                float newValue = ItemSliderLeft.Pos;
                if (newValue.Equals(Zalnorel.Global.PC.objObjInteraction.SelectedObject.GetComponent<ObjBehav>().RealHeight) == false)
                {
                    Zalnorel.Global.PC.objObjInteraction.SelectedObject.GetComponent<ObjBehav>().SetCurrentHeightAbsolute(newValue);

                    if (Zalnorel.Global.PC.objObjInteraction.SelectedObject.GetComponent<TagCSG>() != null
                        || Zalnorel.Global.PC.objObjInteraction.SelectedObject.GetComponent<Function_SurfaceDesigner>() != null)
                    {
                        Zalnorel.Global.PC.ObjSurfaceDesignerUI.StartRebuildSurfacesWithCSG();
                    }
                }
            }
        }
        else if (MultipleSelectedObjectsMode && Zalnorel.Global.PC.objObjInteraction.ObjsSelection.Count > 0)
        {
            float newValue2 = ItemSliderLeft.Pos;
            foreach (var item in Zalnorel.Global.PC.objObjInteraction.multipleObjectsData)
            {
                if (item.selectedObj.GetComponent<ObjBehav>().Lock == false)
                {
                    item.selectedObj.GetComponent<ObjBehav>().SetCurrentHeightAbsolute(item.startHeight + newValue2);
                    if (item.selectedObj.GetComponent<TagCSG>() != null
                        || item.selectedObj.GetComponent<Function_SurfaceDesigner>() != null)
                    {
                        Zalnorel.Global.PC.ObjSurfaceDesignerUI.StartRebuildSurfacesWithCSG();
                    }
                }
            }
        }
    }

    /// <summary>
    /// In single mode only the y component of eulerAngles is replaced by the slider value; x and z
    /// are kept. In multi mode every unlocked object turns around a shared pivot by the change
    /// since the last move: moving the slider from 0 to 30 to 45 rotates by 30° and then by 15°.
    /// </summary>
    private void DoMiddleSliderAction()
    {
        if (DefaultMode && Zalnorel.Global.PC.objObjInteraction.SelectedObject != null)
        {
            if (GameObjectToConfigure.GetComponent<ObjBehav>().Lock == false)
            {
                float newValue = ItemSliderMiddle.Pos;
                if (newValue.Equals(Zalnorel.Global.PC.objObjInteraction.SelectedObject.transform.eulerAngles.y) == false)
                {
                    Vector3 rot = Zalnorel.Global.PC.objObjInteraction.SelectedObject.transform.eulerAngles;
                    rot.y = newValue;
                    Zalnorel.Global.PC.objObjInteraction.SelectedObject.transform.eulerAngles = rot;

                    if (Zalnorel.Global.PC.objObjInteraction.SelectedObject.GetComponent<TagCSG>() != null
                        || Zalnorel.Global.PC.objObjInteraction.SelectedObject.GetComponent<Function_SurfaceDesigner>() != null)
                    {
                        Zalnorel.Global.PC.ObjSurfaceDesignerUI.StartRebuildSurfacesWithCSG();
                    }
                }
            }
        }
        else if (MultipleSelectedObjectsMode && Zalnorel.Global.PC.objObjInteraction.ObjsSelection.Count > 0)
        {
            float newRotation = ItemSliderMiddle.Pos;
            Vector3 pivotPoint = Vector3.zero;
            foreach (var item in Zalnorel.Global.PC.objObjInteraction.multipleObjectsData)
            {
                pivotPoint = pivotPoint + item.selectedObj.transform.position;
            }
            // The pivot is the sum of the positions divided by ObjsSelection.Count. Locked objects
            // count toward it even though they are not rotated.
            pivotPoint = pivotPoint / Zalnorel.Global.PC.objObjInteraction.ObjsSelection.Count;

            foreach (var item in Zalnorel.Global.PC.objObjInteraction.multipleObjectsData)
            {
                if (item.selectedObj.GetComponent<ObjBehav>().Lock == false)
                {
                    // RotateAround turns about the vertical axis through the pivot, so it changes
                    // each object's position as well as its yaw.
                    item.selectedObj.transform.RotateAround(pivotPoint, Vector3.up, newRotation - _prevoiusMultipleRotation);
                    if (item.selectedObj.GetComponent<TagCSG>() != null
                        || item.selectedObj.GetComponent<Function_SurfaceDesigner>() != null)
                    {
                        Zalnorel.Global.PC.ObjSurfaceDesignerUI.StartRebuildSurfacesWithCSG();
                    }
                }
            }
            // Stored after the loop so every object gets the same delta in this call.
            _prevoiusMultipleRotation = newRotation;
        }
    }

    /// <summary>
    /// In single mode, without a surface designer, the slider is multiplied by CurrentScale and
    /// written to all three axes: a slider of 1.5 with scene scale 2 gives localScale (3, 3, 3). A
    /// surface designer instead gets the raw slider value through ScalePointsDataAbsolute. In multi
    /// mode each unlocked object's stored start scale is multiplied by the slider: a start of (2,
    /// 2, 2) at 1.5 gives (3, 3, 3).
    /// </summary>
    private void DoRightSliderAction()
    {
        if (DefaultMode && Zalnorel.Global.PC.objObjInteraction.SelectedObject != null)
        {
            if (GameObjectToConfigure.GetComponent<ObjBehav>().Lock == false)
            {
                Function_SurfaceDesigner surfaceDesigner = GameObjectToConfigure.GetComponent<Function_SurfaceDesigner>();
                if (surfaceDesigner == null)
                {
                    float newValue = ItemSliderRight.Pos * Zalnorel.Global.PC.objSceneControl.CurrentScale;
                    if (newValue.Equals(Zalnorel.Global.PC.objObjInteraction.SelectedObject.transform.localScale.x) == false)
                    {
                        Zalnorel.Global.PC.objObjInteraction.SelectedObject.transform.localScale = new Vector3(newValue, newValue, newValue);
                        // The scale change is announced, and a Function_SwitchLight on the object
                        // rescales its light to match.
                        UsefullEvents.FireScaleChange();
                        var switchLightFunction = Zalnorel.Global.PC.objObjInteraction.SelectedObject.GetComponent<Function_SwitchLight>();
                        if (switchLightFunction != null)
                        {
                            switchLightFunction.UpdateLightScale();
                        }
                        if (Zalnorel.Global.PC.objObjInteraction.SelectedObject.GetComponent<TagCSG>() != null
                            || Zalnorel.Global.PC.objObjInteraction.SelectedObject.GetComponent<Function_SurfaceDesigner>() != null)
                        {
                            Zalnorel.Global.PC.ObjSurfaceDesignerUI.StartRebuildSurfacesWithCSG();
                        }
                    }
                }
                else
                {
                    surfaceDesigner.ScalePointsDataAbsolute(ItemSliderRight.Pos);
                }
            }
        }
        else if (MultipleSelectedObjectsMode && Zalnorel.Global.PC.objObjInteraction.ObjsSelection.Count > 0)
        {
            float newValue2 = ItemSliderRight.Pos;
            foreach (var item in Zalnorel.Global.PC.objObjInteraction.multipleObjectsData)
            {
                if (item.selectedObj.GetComponent<ObjBehav>().Lock == false)
                {
                    Function_SurfaceDesigner surfaceDesigner = item.selectedObj.GetComponent<Function_SurfaceDesigner>();
                    if (surfaceDesigner == null)
                    {
                        item.selectedObj.transform.localScale = item.startScale * newValue2;
                        // The event and the light update fire once for each rescaled object.
                        UsefullEvents.FireScaleChange();
                        var switchLightFunction = item.selectedObj.GetComponent<Function_SwitchLight>();
                        if (switchLightFunction != null)
                        {
                            switchLightFunction.UpdateLightScale();
                        }
                        if (item.selectedObj.GetComponent<TagCSG>() != null
                            || item.selectedObj.GetComponent<Function_SurfaceDesigner>() != null)
                        {
                            Zalnorel.Global.PC.ObjSurfaceDesignerUI.StartRebuildSurfacesWithCSG();
                        }
                    }
                    else
                    {
                        // Designers in a multiple selection get the raw slider value rather than a
                        // factor applied to a start scale.
                        surfaceDesigner.ScalePointsDataAbsolute(ItemSliderRight.Pos);
                    }
                }
            }
        }
    }
}
