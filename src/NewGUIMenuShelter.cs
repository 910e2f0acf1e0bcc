/*
 * Base for the shelter designer menus: it takes the shelter designer component from the selected
 * object and turns the object's highlight flashing off while the menu has focus and back on when
 * focus leaves. Actions it does not handle go to the base menu.
 */
using UnityEngine;


public class NewGUIMenuShelter : NewGUIMenuBase
{
    //PROPERTIES
    protected Function_ShelterDesigner FuncSD
    {
        get { return FunctionToConfigure as Function_ShelterDesigner; }
    }

    //OVERRIDES
     public override bool ExecuteAction(NewGUIItemAction action, NewGUIItemBase item)
    {
        switch (action)
        {
            case NewGUIItemAction.NewSelectedObject:

                base.ExecuteAction(action, item);

                // The base runs first so GameObjectToConfigure already holds the new selection
                // when the component is read. The rebuild is sent back through this method and
                // reaches the base by the default case.
                FunctionToConfigure = GameObjectToConfigure != null ? GameObjectToConfigure.GetComponent<Function_ShelterDesigner>() : null;
                ExecuteAction(NewGUIItemAction.MenuRebuild, null);

                break;

            case NewGUIItemAction.MenuFocusOn:

                var h1 = FuncSD != null ? FuncSD.GetComponent<HighlightingSystem.Highlighter>() : null;
                if (h1 != null)
                    h1.FlashingOff();

                break;

            case NewGUIItemAction.MenuFocusOff:

                var h2 = FuncSD != null ? FuncSD.GetComponent<HighlightingSystem.Highlighter>() : null;
                if (h2 != null)
                {
                    // Materials are reinitialised after flashing restarts on focus loss.
                    h2.FlashingOn();
                    h2.ReinitMaterials();
                }

                break;

            default:
                return base.ExecuteAction(action, item);
        }

        return false;
    }
}
