/// <summary>
/// Marks the immediate-mode menu components (NewGUIMenuBase) so a designer can collect them with
/// GetComponents&lt;NewGUIMenuInterface&gt;().
/// </summary>
public interface NewGUIMenuInterface
{
}
