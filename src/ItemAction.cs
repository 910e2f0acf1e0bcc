/// <summary>
/// Action carried by a GUIItemV2 (ActionId), sent to its owner through GUIInterface.UpdateGUIItem,
/// and the surface designer's panel actions (SurfaceDesignerUI.ExecuteUiActions).
/// </summary>
public enum ItemAction : int
{
    None = 0,

    // GMD_Surface panel
    GMD_Validate,
    GMD_ValidateSlider,

    // surface designer
    SD_NewSurface,
    SD_Delete,
    SD_Lock,
    SD_Undo,
    SD_Redo,
    SD_UVRotation
}
