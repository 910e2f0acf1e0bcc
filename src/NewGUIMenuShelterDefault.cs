/*
 * Top-level shelter designer menu. It titles its OK button, tracks the shelter designer component
 * of the selected object, and shows or hides itself depending on whether its lower menu is on
 * screen. It also applies material and front choices made in the grids to the shelter. Every
 * handled case ends by jumping to the MenuOK case, and actions it does not handle go straight to
 * the base.
 */
using UnityEngine;


public class NewGUIMenuShelterDefault : NewGUIMenuDefault
{
    //PROPERTIES
    public Function_ShelterDesigner FuncSD
    {
        get { return FunctionToConfigure as Function_ShelterDesigner; }
    }


    //UNITY INIT
    protected void Awake()
    {
        //For NewGUIMenuLoader
        base.Awake();

        //For Menu Title
        TextButtonOK = TextManager.GetText("ShelterDesigner.FunctionName");
    }
    protected void FixedUpdate()
    {
        base.FixedUpdate();
    }
    protected void Update()
    {
        base.Update();
    }


    //OVERRIDES
    public override bool ExecuteAction(NewGUIItemAction action, NewGUIItemBase item)
    {
        switch (action)
        {
            case NewGUIItemAction.NewSelectedObject:

                // When the base consumes the new selection, the component is not re-read.
                if (base.ExecuteAction(action, item))
                    goto case NewGUIItemAction.MenuOK;

                FunctionToConfigure = GameObjectToConfigure != null ? GameObjectToConfigure.GetComponent<Function_ShelterDesigner>() : null;
                goto case NewGUIItemAction.MenuOK;


            case NewGUIItemAction.MenuFocusOn:

                // The menu is shown only when the base did not consume the focus and no lower menu
                // is on screen, so a visible lower menu takes precedence.
                if (base.ExecuteAction(action, item) || (LowerMenu != null && LowerMenu.DisplayGUI))
                    goto case NewGUIItemAction.MenuOK;

                DisplayGUI = true;
                goto case NewGUIItemAction.MenuOK;


            case NewGUIItemAction.MenuFocusOff:

                // The menu hides only when a lower menu is on screen. With no visible lower menu
                // it keeps its current state.
                if (base.ExecuteAction(action, item) || LowerMenu == null || !LowerMenu.DisplayGUI)
                    goto case NewGUIItemAction.MenuOK;

                DisplayGUI = false;
                goto case NewGUIItemAction.MenuOK;


            case NewGUIItemAction.GridSelectionChange:

                if (base.ExecuteAction(action, item))
                    goto case NewGUIItemAction.MenuOK;

                var gMaterial = GameObject.Find("MainWithLibs/NewGUIMenus").GetComponent<NewGUIMenuGrid>();
                var gShelterFront = GameObject.Find("MainWithLibs/NewGUIMenus/ShelterDesigner").GetComponent<NewGUIMenuShelterGridFront>();

                // A visible grid named ChangeMaterial means a material was picked. The object's
                // current configuration is applied again so the choice shows, and the front grid
                // is not checked.
                if (gMaterial != null && gMaterial.DisplayGUI && gMaterial.Name.Equals("ChangeMaterial"))
                {
                    var o = FuncSD.GetComponent<ObjData>();
                    o.ApplyMaterialsConfiguration(o.GetCurrentConfiguration());
                    goto case NewGUIItemAction.MenuOK;
                }

                if (gShelterFront != null && gShelterFront.DisplayGUI && gShelterFront.Name.Equals("ChangeFront"))
                {
                    // get selected shelter element
                    var menuShelter = LowerMenu as NewGUIMenuShelterDesigner;
                    // The designer view's selected index picks which element of the shelter gets
                    // the new front.
                    var shelterElem = FuncSD.Shelter[menuShelter.ItemActionShelterView.ShelterElementSelectedIndex];

                    // Build file name from currently selected shelter element
                    string filenameShelterPrefix = (gShelterFront.ItemActionGrid.SelectedItemFileName);
                    // A file name holding the marker is split around it. For example,
                    // "Front_xx_03A" gives Style 3 from the first two characters after the marker,
                    // and for an element of Size 7 it gives the prefix "Front_07_03A". A name that
                    // does not split into exactly two parts is passed on unchanged.
                    string[] filenameShelterSplit = filenameShelterPrefix.Split(new string[1] { "_xx_" }, System.StringSplitOptions.RemoveEmptyEntries);
                    if (filenameShelterSplit.Length == 2)
                    {
                        shelterElem.Style = (int.Parse (filenameShelterSplit[1].Substring (0,2)));
                        filenameShelterPrefix = filenameShelterSplit[0] + "_" + shelterElem.Size.ToString("00") + "_" + filenameShelterSplit[1];
                    }

                    // The swap runs as a coroutine on this menu, so it finishes over later frames.
                    StartCoroutine(FuncSD.SwapShelterFront(shelterElem, filenameShelterPrefix));
                }
                goto case NewGUIItemAction.MenuOK;


            case NewGUIItemAction.MenuOK:
                // OK closes the menu and clears the selection, which validates the designer (NewDesignerUI.FixedUpdate)
                if (action == NewGUIItemAction.MenuOK)
                    base.ExecuteAction(action, item);
                // Cases that jump here keep their own action, so the base is not called a second
                // time for them. The result is false in every case.
                return false;


            default:
                return base.ExecuteAction(action, item);

        }
    }
}
