/*
 * Draws a static text label in a menu, using a style built on the first Display with a loaded font
 * named "DIGITALM". Display calls the base first, draws Text in RectView, greys it when
 * IsActivated is false, and always returns false. SetRectsOnResize positions it from the menu
 * background using XProp, the offsets and JustifyH.
 */
using UnityEngine;

public class NewGUIItemText : NewGUIItemButton
{
    /// <summary>
    /// SetRectsOnResize compares JustifyH with NewGUIItemButton.JustifyStyle, not with this enum.
    /// </summary>
    public enum JustifyStyle
    {
        left,
        center,
        right
    }

    /// <summary>
    /// Text of the item.
    /// </summary>
	public string Text;

    private bool _isActivated = true;
    public bool IsActivated {
        set {
            _isActivated = value;
        }
        get {
            return _isActivated;
        }
    }

    private TextAnchor _alignment = TextAnchor.MiddleCenter;
    public TextAnchor Alignment {
        set { _alignment = value; }
        get { return _alignment; }
    }

    /// <summary>
    /// The GUIstyle for this text item.
    /// </summary>
    private GUIStyle style;

    private int _offsetX = 0;
    public int OffsetX
    {
        set { _offsetX = value; }
        get { return _offsetX; }
    }

    private int _offsetY = 0;
    public int OffsetY
    {
        set { _offsetY = value; }
        get { return _offsetY; }
    }

    #region Display
    /// <summary>
    /// Display the item.
    /// </summary>
    public override bool Display()
	{
        base.Display();

        // The style is built once, so Alignment changes made after the first Display do not reach
        // it; if no font named "DIGITALM" is loaded, the font stays null.
        if(style == null)
        {
            Font font = null;
            foreach (Font f in Resources.FindObjectsOfTypeAll<Font>())
            {
                if (f.name.Equals("DIGITALM"))
                {
                    font = f;
                    break;
                }
            }

            style = new GUIStyle();
            style.font = font;
            style.fontSize = 16;
            style.alignment = this.Alignment;
            style.normal.textColor = new Color(0.11764706f, 0.11764706f, 0.11764706f, 1);
            style.richText = true;
            style.wordWrap = true;
        }

        if (IsActivated) {
            GUI.Label(RectView, Text, style);
        } else {
            // Because the style is cached, the grey colour is applied only for this draw and the
            // previous colour is then restored.
            Color previusColor = style.normal.textColor;
            style.normal.textColor = new Color32(100, 100, 100, 255);
            GUI.Label(RectView, Text, style);
            style.normal.textColor = previusColor;
        }

        return false;
	}
	#endregion
	
	#region Reset
    /// <summary>
    /// Reset this instance.
    /// </summary>
	public override void Reset()
	{
		base.Reset();
        IsActivated  = true;
    }
	#endregion
	
	#region OnResize
    /// <summary>
    /// Raises the resize event.
    /// </summary>
	public override void SetRectsOnResize()
	{
		float x = MenuBase.RectBackground.x + MenuBase.RectBackground.width * XProp + OffsetX;
		// Left justification moves x right by half the width and right justification moves it left
		// by half; for example, Width 200 shifts x by 100, and centre leaves it unchanged.
		if (JustifyH == NewGUIItemButton.JustifyStyle.left)
		{
		    x += Width / 2f;
		}
		else if (JustifyH == NewGUIItemButton.JustifyStyle.right)
		{
			x -= Width / 2f;

		}
		// Adding NewGUIMenuBase.CTitle places the text below the menu title area.
		float y = MenuBase.RectBackground.y + (MenuBase.RectBackground.height - MenuBase.MenuHeight) + Y + NewGUIMenuBase.CTitle + OffsetY;

		RectView.Set(x, y, Width, Height);
	}
	#endregion
}
