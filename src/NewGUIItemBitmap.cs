/*
 * A picture that cannot be clicked, drawn through the button machinery. Awake marks it inactive,
 * and Display draws the base button and then the disable texture at 60% opacity. Its rectangle
 * takes the active texture's own size rather than a Width-by-Width square.
 */
using UnityEngine;

public class NewGUIItemBitmap : NewGUIItemButton
{
	protected static int CMargin = 10;

    public override void Awake()
    {
        base.Awake();

        // The margin is static, so the last bitmap to wake sets it for all of them; a display
        // ratio of 1.5 gives 15.
        CMargin = Mathf.FloorToInt(10 * UsefullData.GlobalDisplayRatio);
        Active = false;
    }

    public override bool Display()
	{
		base.Display();
        
		if (_pictoIdle != null)
		{
            if (Active)
			{
				Debug.LogError("A bitmap can not be active");
                return false;
			}

			Color color = GUI.color;
			GUI.color = new Color(color.r,color.g,color.b,color.a*0.6f);
			GUI.DrawTexture(RectView, _pictoDisable);
			GUI.color = color;
		}
		
		return false;
	}

	public override void SetRectsOnResize()
	{
		base.SetRectsOnResize();

        if (MenuBase.RectBackground.width.Equals(0))
            return;
        
        if (_pictoIdle != null)
		{
            float x = MenuBase.RectBackground.x + MenuBase.RectBackground.width * XProp + OffsetX;
            
            if (JustifyH == JustifyStyle.left) 
            {
                x+=Width/2;
            } 
            else if (JustifyH == JustifyStyle.right) 
            {
                x-=Width/2;
            }

            // Centres the picture vertically within Height; for example, Height 60 with a 40-pixel
            // texture adds 10.
            float y = MenuBase.RectBackground.y + ((MenuBase.RectBackground.height-MenuBase.MenuHeight))+ Y + NewGUIMenuBase.CTitle + (Height - _pictoActive.height)/2f + OffsetY;
            RectView.Set(x, y, _pictoActive.width, _pictoActive.height);
		}
	}
}
