/*
 * Shows one grid of thumbnails in a menu whose height follows the grid's view. The grid is created
 * in Awake through CreateActions, so it already exists when Start and SetRectsOnResize read its
 * size. Grid selection changes are not handled here but passed to the topmost menu above this one.
 */
using UnityEngine;
using Zalnorel.Interface;

public class NewGUIMenuGrid : NewGUIMenuBase
{
    public NewGUIItemGrid ItemActionGrid;

    public string Name = "";
   
    private GUIItemV2 _selectedItem;

    /////////////////////////////////////////////////////////////////////////
    public void Awake()
    {
        base.Awake();
        CreateActions();
    }
    /////////////////////////////////////////////////////////////////////////
    private void Start()
    {
        base.Start();
        // The height is the title plus the grid's view, rounded down to whole pixels.
        MenuHeight = Mathf.FloorToInt(CTitle + ItemActionGrid.RectView.height);
    }

    /////////////////////////////////////////////////////////////////////////
    private void FixedUpdate()
    {
        base.FixedUpdate();
    }

    /////////////////////////////////////////////////////////////////////////
    public override void CreateActions()
    {
        base.CreateActions();

        if (ItemActionGrid == null)
        {
            ItemActionGrid = AddItemActionGrid(0, 0, 1f, 80, NewGUIItemAction.Grid, "NewGUIItemDefault.Grid");
            // Starts with one requested thumbnail row; SetRectsOnResize can only lower this to
            // what fits on screen.
            ItemActionGrid.NbLinesOfThumbnailsUser = 1;
        }
    }

    /////////////////////////////////////////////////////////////////////////
    public override void DestroyActions()
    {
    }


    public override bool ExecuteAction(NewGUIItemAction action, NewGUIItemBase item)
    {
        switch (action)
        {
            case NewGUIItemAction.NewSelectedObject:
                {
                    // If the base menu does not handle the new selection, this looks up
                    // Function_ShelterDesigner on GameObjectToConfigure and sends MenuRebuild back
                    // through this method, which passes it to the base.
                    if (!base.ExecuteAction(action, item))
                    {
                        FunctionToConfigure = GameObjectToConfigure != null ? GameObjectToConfigure.GetComponent<Function_ShelterDesigner>() : null;
                        ExecuteAction(NewGUIItemAction.MenuRebuild, null);
                    }
                    break;
                }
            case NewGUIItemAction.MenuFocusOn:
                {
                    if (base.ExecuteAction(action, item))
                    {
                        break;
                    }
                    break;
                }
            case NewGUIItemAction.MenuFocusOff:
                {
                    if (!base.ExecuteAction(action, item))
                    {
                        // Losing focus while the menu is hidden clears the grid selection with
                        // index -1.
                        if (!DisplayGUI)
                        {
                            ItemActionGrid.SelectedIndex = -1;
                        }
                    }
                    break;
                }
            case NewGUIItemAction.GridSelectionChange:
                {
                    // Follows UpperMenu links to the root menu and forwards the change there. With
                    // no upper menu the change is dropped.
                    NewGUIMenuBase current_test_menu = UpperMenu;

                    while (current_test_menu != null && current_test_menu.UpperMenu != null)
                    {
                        current_test_menu = current_test_menu.UpperMenu;
                    }

                    if (current_test_menu != null)
                    {
                        current_test_menu.ExecuteAction(action, item);
                    }

                    break;
                }
            default: 
                return base.ExecuteAction(action, item);
        }

        return false;
    }

    /////////////////////////////////////////////////////////////////////////
    public override void SetRectsOnResize()
    {
        base.SetRectsOnResize();
        // Number of thumbnail rows that fit below the menu position: for screen height 1080, menu
        // position 200, separator 10, thumbnail 100 and name 20 this is floor(870 / 130) = 6. At
        // least one row is kept, and a larger user count is lowered to it.
        int maxThumbHeight = Mathf.FloorToInt((Screen.height - GetMenuPosition() - ItemActionGrid.SizeSeparator) / (float)(ItemActionGrid.SizeThumbnail + ItemActionGrid.SizeName + ItemActionGrid.SizeSeparator));
        if (maxThumbHeight < 1)
        {
            maxThumbHeight = 1;
        }
        if (ItemActionGrid.NbLinesOfThumbnailsUser > maxThumbHeight)
        {
            ItemActionGrid.NbLinesOfThumbnailsUser = maxThumbHeight;
        }        
        if (ItemActionGrid != null)
        {
            ItemActionGrid.SetRectsOnResize();
            MenuHeight = Mathf.FloorToInt(CTitle + ItemActionGrid.RectView.height);
        }
    }
}
