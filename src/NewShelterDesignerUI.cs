/*
 * Shelter designer controller. It registers itself as the global shelter designer UI in Awake,
 * turns itself off in Start, and tracks the shelter object and its designer component through
 * SetSelectedShelter, which start, stop and restart all call. ShowDesignerMenus finds the menus
 * under the ShelterDesigner node and opens the default menu with a lower menu chosen from the
 * clicked item's text. HideDesignerMenus walks the lower-menu chain to hide them. Selection
 * actions are passed on to the enabled menus on that node, and cursor detection combines every
 * enabled menu.
 */
using UnityEngine;

public class NewShelterDesignerUI : NewDesignerUI
{
    //SKIN
    public GUISkin skin;

    //GUI
    public static bool DisplayMainTip { get; set; }

    public NewGUIMenuShelterDesigner MenuShelterDesigner;

    /// <summary>
    /// Hidden in the inspector and set at run time by SetSelectedShelter.
    /// </summary>
    [HideInInspector]
    public Function_ShelterDesigner FunctionToConfigure;
    [HideInInspector]
    public GameObject ShelterToConfigure;

    [HideInInspector]
    public bool IsDisplayingMaterials;

    private void Awake()
    {
        //INIT UI INSTANCE
        if (Zalnorel.Global.PC.ObjNewShelterDesignerUi != null)
        {
            Debug.LogError("PC.ObjNewShelterDesignerUi already initialized!");
        }
        Zalnorel.Global.PC.ObjNewShelterDesignerUi = this;
    }
    private void Start()
    {
        //DEACTIVATE ON START
        this.enabled = false;

    }
    /// <summary>
    /// Runs on every enable, so the tip flag is raised each time the designer is turned on.
    /// </summary>
    private void OnEnable()
    {
        //PRINT TIP
        DisplayMainTip = true;
    }

    private void LateUpdate()
    {
        if (ShelterToConfigure == null)
            return;
        //GET DATAS
        float deltaZoom, deltaRotateX, deltaRotateY;
        Zalnorel.Global.PC.In.Zoom_n_drag2V_n_rotate2D(out deltaRotateX, out deltaRotateY, out deltaZoom);
    }

    private void OnGUI()
    {
        //MANAGE SKINS
        GUISkin sOld = GUI.skin;
        GUI.skin = skin;
        GUI.depth--;
        GUI.depth++;
        GUI.skin = sOld;
    }

    //EXTENDED INITIALIZATION
    public override void StartDesigner(GameObject go)
    {
        SetSelectedShelter(go);
    }

    //DESINIT
    public override void StopDesigner()
    {
        SetSelectedShelter(null);
    }

    public override void RestartDesigner(GameObject go)
    {
        SetSelectedShelter(go);
    }

    public override void ShowDesignerMenus(GUIItemV2 item)
    {
        base.ShowDesignerMenus(item);

        // find designer menus
        GameObject objDesignerMenus = GameObject.Find("MainWithLibs/NewGUIMenus/ShelterDesigner");
        MenuShelterDesigner = objDesignerMenus.GetComponentInChildren<NewGUIMenuShelterDesigner>();
        MenuBase = objDesignerMenus.GetComponentInChildren<NewGUIMenuShelterDefault>();

        // If the default menu is already visible, the designer menu becomes its lower menu again
        // and the view's selected index is set to -10.
        if (!MenuBase.DisplayGUI)
        {
            // finger menus are not displayed already, don't display them if pc is in swap mode
            if (Zalnorel.Global.PC.objObjInteraction.IsSwapping == false)
            {
                MenuBase.enabled = true;
                MenuBase.DisplayGUI = true;
                MenuBase.ExecuteAction(NewGUIItemAction.MenuFocusOn, null);

                NewGUIMenuBase lowerMenu = null;
                // The lower menu is chosen by comparing the item's text with localised names. The
                // designer name picks the designer menu and the animation label picks the
                // functions menu. Any other text, or a null item, leaves no lower menu.
                if (item != null && item.Text.Equals(TextManager.GetText("ShelterDesigner.FunctionName")))
                {
                    lowerMenu = objDesignerMenus.GetComponent<NewGUIMenuShelterDesigner>();
                }
                else if (item != null && item.Text.Equals(TextManager.GetText("NewGUIMenuShelterFunctions.ShelterAnim")))
                {
                    lowerMenu = objDesignerMenus.GetComponent<NewGUIMenuShelterFunctions>();
                }

                MenuBase.SetLowerMenu(lowerMenu, false);
            }
        }
        else
        {
            MenuBase.SetLowerMenu(MenuShelterDesigner, false);
            MenuShelterDesigner.ItemActionShelterView.ShelterElementSelectedIndex = -10;
        }
    }

    public override void HideDesignerMenus()
    {
        // Hides each menu from the default menu down through its LowerMenu links. Then the default
        // menu is dropped, so SetSelectedShelter stops refreshing it.
        for (NewGUIMenuBase menu = MenuBase; menu != null; menu = menu.LowerMenu)
            menu.DisplayGUI = false;

        MenuBase = null;
    }

    public override bool IsCursorOnGUI()
    {
        bool ret = false;

        GameObject objDesignerMenus = GameObject.Find("MainWithLibs/NewGUIMenus/ShelterDesigner");

        // Only enabled components that are NewGUIMenuBase are asked, and the result is true if any
        // one of them has the cursor.
        NewGUIMenuInterface[] menus = objDesignerMenus.GetComponents<NewGUIMenuInterface>();
        foreach (NewGUIMenuInterface menu in menus)
        {
            NewGUIMenuBase castedMenuBase = menu as NewGUIMenuBase;
            if (castedMenuBase != null && castedMenuBase.enabled)
            {
                ret |= castedMenuBase.IsCursorOnGUI();
            }
        }
        return ret;
    }

    public override bool ExecuteAction(NewGUIItemAction action, NewGUIItemBase item)
    {
        switch (action)
        {
            case NewGUIItemAction.NewSelectedObject:

                // If the base consumes the selection, the menus are skipped. Otherwise every
                // enabled menu on the node receives it, and the OR of their results is returned.
                if (base.ExecuteAction(action, item))
                    break;

                GameObject objDesignerMenus = GameObject.Find("MainWithLibs/NewGUIMenus/ShelterDesigner");
                if (objDesignerMenus != null)
                {
                    bool result = false;

                    var allMenus = objDesignerMenus.GetComponents<NewGUIMenuBase>();
                    foreach (NewGUIMenuBase menu in allMenus)
                    {
                        if (menu.enabled)
                        {
                            result |= menu.ExecuteAction(action, item);
                        }
                    }
                    return result;
                }
                else
                    break;
            case NewGUIItemAction.SelectedSubObject:

                if (base.ExecuteAction(action, item))
                    break;

                bool returnValue = false;
                // Visible, enabled shelter menus get the sub-object selection first. If at least
                // one took it, the default menus are not asked.
                NewGUIMenuShelter[] menuShelter = GameObject.Find("MainWithLibs/NewGUIMenus/ShelterDesigner").GetComponents<NewGUIMenuShelter>();
                foreach (NewGUIMenuShelter menu in menuShelter)
                {
                    if (menu != null)
                    {
                        if (menu.enabled && menu.DisplayGUI)
                        {
                            menu.ExecuteAction(action, item);
                            returnValue = true;
                        }
                    }
                }

                if (returnValue)
                    break;

                // Otherwise the first enabled, visible shelter default menu under the menus root
                // handles the selection, and its result is returned.
                NewGUIMenuDefault[] menus = GameObject.Find("MainWithLibs/NewGUIMenus").GetComponentsInChildren<NewGUIMenuShelterDefault>();
                foreach (NewGUIMenuDefault menu in menus)
                {
                    if (menu != null)
                    {
                        if (menu.enabled && menu.DisplayGUI)
                        {
                            return menu.ExecuteAction(action, item);
                        }
                    }
                }
                break;
            default:

                return base.ExecuteAction(action, item);
        }

        return false;
    }

    //CALL FROM MenuConfiguration
    public void SetSelectedShelter(GameObject goShelter)
    {
        // Passing the object already held does nothing. A new object updates the component, which
        // is null when the object is null, and refreshes the actions of the open default menu.
        if (ShelterToConfigure != goShelter)
        {
            ShelterToConfigure = goShelter;
            FunctionToConfigure = (ShelterToConfigure != null) ? goShelter.GetComponent<Function_ShelterDesigner>() : null;

            if (MenuBase != null)
            {
                MenuBase.UpdateActions();
            }
        }
    }
}   //END OF CLASS
