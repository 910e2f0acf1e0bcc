/// <summary>
/// Marks the items laid out inside an immediate-mode menu (NewGUIItemBase).
/// </summary>
public interface NewGUIItemInterface
{
}
