using UnityEngine;

/// <summary>
/// GUI item Slider vertical.
/// </summary>
public class NewGUIItemSliderVertical : NewGUIItemSlider
{
	#region Display
    /// <summary>
    /// Display the item.
    /// </summary>
	public override bool Display()
	{
		return false;	
	}
	#endregion
}
