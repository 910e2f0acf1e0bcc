/// <summary>
/// Level of a GUIItemV2 in its menu tree, root first; items at level Three draw no sub-items.
/// </summary>
public enum ItemDepth
{
    Zero,
    One,
    Two,
    Three
}
