/*
 * Grid menu for choosing a shelter front. On focus it shows itself unless its lower menu is on
 * screen and sets a centred, localised title. On focus loss it hides only while its lower menu is
 * displayed. Other actions go to the base grid.
 */
using UnityEngine;

public class NewGUIMenuShelterGridFront : NewGUIMenuGrid
{
    //OVERRIDES
    public override bool ExecuteAction(NewGUIItemAction action, NewGUIItemBase item)
    {
        switch (action)
        {
            case NewGUIItemAction.MenuFocusOn:

                if (base.ExecuteAction(action, item))
                    break;

                if (LowerMenu == null || !LowerMenu.DisplayGUI)
                    DisplayGUI = true;

                string key = "ShelterDesigner.ChooseFront";

                TitleMenuCentered = TextManager.GetText(key);

                break;


            case NewGUIItemAction.MenuFocusOff:

                if (base.ExecuteAction(action, item) || LowerMenu == null || !LowerMenu.DisplayGUI)
                    break;

                DisplayGUI = false;
                break;


            default:

                return base.ExecuteAction(action, item);

        }

        return false;
    }
}
