/// <summary>
/// Owner of a GUIItemV2 tree (its Origine): told when one of the items is clicked.
/// </summary>
public interface GUIInterface
{
    /// <param name="itm">clicked item</param>
    /// <param name="actionId">action of the item, or ItemAction.None when an open item is clicked again</param>
    /// <param name="reset">true when the click comes from the item tree</param>
    void UpdateGUIItem(GUIItemV2 itm, ItemAction actionId, bool reset = false);
}
