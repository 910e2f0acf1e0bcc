/// <summary>
/// Actions exchanged between the immediate-mode menus (NewGUIMenuBase and its subclasses), their
/// items (NewGUIItemBase.Action) and the designers (NewDesignerUI.ExecuteAction).
/// </summary>
public enum NewGUIItemAction
{
    // menu life cycle
    MenuActivate,
    MenuDeactivate,
    MenuFocusOn,
    MenuFocusOff,
    MenuRebuild,
    MenuOK,
    MenuClose,
    MenuValidate,

    // selection
    NewSelectedObject,
    SelectedSubObject,
    TestSubObject,

    // thumbnail grid
    Grid,
    GridSelectionChange,

    // horizontal sliders
    SliderLeft,
    SliderMiddle,
    SliderRight,

    // shelter designer
    ShelterView,
    ShelterCloseAll,
    ShelterAnim
}
