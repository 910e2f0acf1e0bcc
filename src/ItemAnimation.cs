/// <summary>
/// Open/close state of a GUIItemV2's sub-items (GUIItemV2.AnimateItems): the "Now" states jump to
/// the end at once, the others ease the item heights.
/// </summary>
public enum ItemAnimation
{
    None,
    Opening,
    OpeningNow,
    Opened,
    Closing,
    ClosingNow,
    Closed
}
