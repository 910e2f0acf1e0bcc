/*
 * Draws a labelled horizontal slider with optional step arrows in Unity's immediate-mode GUI, and
 * lays it out when the menu is resized. On each GUI pass, Display reserves a 100-pixel label
 * column when Text is set and draws the left and right arrows, which move Pos by MovingStep. It
 * then draws a framed background and the slider, followed by the title and the formatted value
 * right-aligned in the label column. Any change to Pos during the pass makes Display call
 * MenuBase.ExecuteAction and return true. SetRectsOnResize sets the arrow and button sizes and
 * computes RectView, sharing the width evenly among neighbouring horizontal sliders in
 * proportional mode.
 */
using System;
using System.Linq;
using UnityEngine;

/// <summary>
/// GUI item Slider Horizontal class.
/// </summary>
public class NewGUIItemSliderHorizontal : NewGUIItemSlider
{
	/// <summary>
	/// Base pixel sizes; SetRectsOnResize copies them into the Size fields with a ratio of 1, so
	/// the sizes equal these constants.
	/// </summary>
	public const int CButton = 64;	
	public const int CArrowWidth = 32;
	public const int CArrowHeight = 32;
	
	public int SizeButton;
	public int SizeArrowWidth;
	public int SizeArrowHeight;


    // Private


    protected Texture2D TexLeftArrowIdle;
    protected Texture2D TexLeftArrowActive;
    protected Texture2D TexRightArrowIdle;
    protected Texture2D TexRightArrowActive;
    
    private bool _hasArrows = false;
    private float _movingStep = 0;
    private float _sliderValueCoef = 1f;


    // Public properties

    
    public bool HasArrows
    {
        set { _hasArrows = value; }
        // Arrows show only when they are enabled and MovingStep is nonzero, so the arrow code in
        // Display never divides Pos by a zero step.
        get { return _hasArrows ? !MovingStep.Equals(0) : false; }
    }
    
    public float MovingStep
    {
        set { _movingStep = value; }
        get { return _movingStep; }
    }

    /// <summary>
    /// Scales Pos only for the value label, while Pos itself stays in slider units; for example,
    /// Pos 0.5 with coefficient 100 and format "0" shows "50" followed by the unit.
    /// </summary>
    public float SliderValueCoef {
        set { _sliderValueCoef = value; }
        get{ return _sliderValueCoef; }
    }


    // Public methods


    public override void Awake()
	{
		base.Awake();
        
        // Only the left idle texture is tested, so if it is already assigned, none of the four
        // textures is loaded.
        if (TexLeftArrowIdle == null)
        {
            TexLeftArrowIdle = Resources.Load<Texture2D>("NewGUI/NUANCIER_Fleche gauche_idle");
            TexLeftArrowActive = Resources.Load<Texture2D>("NewGUI/NUANCIER_Fleche gauche_active");
            TexRightArrowIdle = Resources.Load<Texture2D>("NewGUI/NUANCIER_Fleche droite_idle");
            TexRightArrowActive = Resources.Load<Texture2D>("NewGUI/NUANCIER_Fleche droite_active");
        }
	}


    public override bool Display() {

        // Snap detection runs on a click-down before the Displayed check, so it also happens while
        // the item is hidden.
        if (Zalnorel.Global.PC.In.Click1Down())
        {
            SnapDetect();
        }
        

		if (!Displayed)
		{
			return false;
		}
        
        if (MenuBase != null)
        {
	        // A zero-sized parent view skips all drawing and reports no action.
	        if (MenuBase.RectView.width.Equals(0) || MenuBase.RectView.height.Equals(0))
	        {
	        	return false;
	        }
	    }
	
        bool action = false;

		// Draw slider
		
		GUI.enabled = Active;
		
		bool thumbBlink = false;
        
		Rect sliderRect = RectView;
        // Shifts the slider right past the 100-pixel label column when Text is set, centres a
        // 50-pixel band vertically, and narrows it by 10 pixels plus the column; for example, x 0,
        // width 400 and height 70 with Text become x 100, y+10 and width 290.
        sliderRect.x += !string.IsNullOrEmpty(Text) ? 100 :0;
        sliderRect.y += (Height - 50) / 2;

        sliderRect.width += (-10 - (!string.IsNullOrEmpty(Text) ? 100 :0));
        
        sliderRect.height = 50;



        
		if (HasArrows)
		{
			// The left arrow sits at the slider's left edge, centred vertically and raised 2
			// pixels.
			Rect rectArrowLeft = new Rect(sliderRect.x, sliderRect.y + (sliderRect.height - SizeArrowHeight) / 2 - 2 , SizeArrowWidth, SizeArrowHeight);
			
			// The texture choice tests the cursor against a rect grown by 6 pixels on each side,
			// while the click test below uses the exact arrow rect.
			Rect rectOversizedArrowLeft = rectArrowLeft;
			rectOversizedArrowLeft.x -= 6;
			rectOversizedArrowLeft.y -= 6;
			rectOversizedArrowLeft.width += 12;
			rectOversizedArrowLeft.height += 12;
			
			Texture2D texArrow = Active && !Zalnorel.Global.PC.In.CursorOnUI(rectOversizedArrowLeft) ? TexLeftArrowActive : TexLeftArrowIdle;
            GUI.DrawTexture(rectArrowLeft, texArrow);
			
            // The left arrow reacts only above Min, unless Loop allows wrapping.
            if (Pos > Min || Loop)
            {
                if (Active && Zalnorel.Global.PC.In.CursorOnUI(rectArrowLeft))
                {
                    if (Event.current.type == EventType.MouseDown)
                    {
                        // Pos is rounded to the nearest step multiple before stepping down; for
                        // example, 0.37 with step 0.1 becomes 0.4 and then 0.3. Below Min with
                        // Loop, it wraps to Max before clamping and snapping.
                        Pos /= MovingStep;
						Pos = Mathf.Round(Pos);
						Pos *= MovingStep;
                    
                        Pos -= MovingStep;
                        
                        if (Loop && Pos < Min)
                        {
                            Pos = Max;
                        }
						
						Pos = SnapClamp(Mathf.Clamp(Pos, Min, Max));
						
						action = true;
					}
				}
			}
			
			
			// The right arrow is aligned to the slider's right edge, with the same vertical
			// placement as the left arrow.
			Rect rectArrowRight = new Rect(sliderRect.xMax - SizeArrowWidth, sliderRect.y + (sliderRect.height - SizeArrowHeight) / 2 - 2 , SizeArrowWidth, SizeArrowHeight);
			
			// The left-arrow rect variable is reused for the right arrow's enlarged hover area.
			rectOversizedArrowLeft = rectArrowRight;
			rectOversizedArrowLeft.x -= 6;
			rectOversizedArrowLeft.y -= 6;
			rectOversizedArrowLeft.width += 12;
			rectOversizedArrowLeft.height += 12;
			
			texArrow = Active && !Zalnorel.Global.PC.In.CursorOnUI(rectOversizedArrowLeft) ? TexRightArrowActive : TexRightArrowIdle;
			GUI.DrawTexture(rectArrowRight, texArrow);
            
            
            
            // The right arrow reacts only below Max, unless Loop allows wrapping.
            if (Pos < Max || Loop)
            {
                if (Active && Zalnorel.Global.PC.In.CursorOnUI(rectArrowRight))
                {
					if (Event.current.type == EventType.MouseDown)
                    {
                        // Same rounding as the left arrow, but stepping up: 0.37 with step 0.1
                        // gives 0.4 and then 0.5. Above Max with Loop, it wraps to Min.
                        Pos /= MovingStep;
						Pos = Mathf.Round(Pos);
						Pos *= MovingStep;
						
						Pos += MovingStep;
						
						if (Loop && Pos > Max)
						{
							Pos = Min;
						}
						
						Pos = SnapClamp(Mathf.Clamp(Pos, Min, Max));
						
						action = true;
						
					}
				}	
			}
			
			// The slider is narrowed so that both arrows and a 16-pixel gap on each side sit
			// outside it; for example, width 290 with 32-pixel arrows gives x+48 and width 194.
			sliderRect.x += SizeArrowWidth + 16;
			sliderRect.width -= SizeArrowWidth * 2 + 32;
		}

        
        // A white frame is drawn 2 pixels wider on each side and inset 8 pixels vertically, then
        // TexBackground is drawn 2 pixels inside it, at 60% alpha when inactive; GUI.color is
        // restored afterwards.
        if (TexBackground != null)
        {
            Color colorTex = GUI.color;
            
            if (!Active)
            {
                GUI.color = new Color(colorTex.r, colorTex.g, colorTex.b, colorTex.a * 0.6f);
            }
            
            Rect rectFrame = sliderRect;
            rectFrame.x -= 2;
            rectFrame.y += 8;
            rectFrame.width += 4;
            rectFrame.height -= 16;
            GUI.DrawTexture(rectFrame, GUIMenu.GetBackground(Color.white));
            
            rectFrame.x += 2;
            rectFrame.y += 2;
            rectFrame.width -= 4;
            rectFrame.height -= 4;
            GUI.DrawTexture(rectFrame, TexBackground);
            
            
            GUI.color = colorTex;
        }
		
        float posSlider = GUI.HorizontalSlider(sliderRect, Pos, Min, Max, "horizontalSlider", thumbBlink ? "sliderThumbBlinkA" : "sliderThumbBlinkB");

		if (Active)
		{
			// A dragged value is snapped, and if it still differs, it is floored rather than
			// rounded to a step multiple; for example, 0.37 with step 0.1 becomes 0.3.
			if (!Pos.Equals(posSlider))
			{
				posSlider = SnapClamp(posSlider);
			
				if (!Pos.Equals(posSlider))
				{
					Pos = !MovingStep.Equals(0) ? Mathf.Floor(posSlider / MovingStep) * MovingStep : posSlider;
					
					action = true;
				}
			}
		}
		

        // Labels are laid out from the full RectView, not from the narrowed slider rect.
        sliderRect = RectView;
        

        if (!string.IsNullOrEmpty(Text)) {

            string labelTitle = Text;

            string labelValue; 

            // A non-empty PosEdit replaces the formatted value, and when TextFormat is empty, the
            // value label is empty.
            if (string.IsNullOrEmpty(PosEdit)) {
                if (string.IsNullOrEmpty(TextFormat))
                {
                    labelValue = string.Empty;
                } else
                {
                    labelValue = (Pos * SliderValueCoef).ToString(TextFormat) + " " + TextUnit;
                }
            } else {
                labelValue = PosEdit;
            }

            // Width is measured in pixels with the named style; the value uses the H2 style when
            // the slider is editable.
            int lengthTitle = CalculateTextLength("labelSliderH1", labelTitle);
            int lengthValue = CalculateTextLength(IsEditable ? "labelSliderH2" : "labelSliderH1", labelValue);

            
            
            // The label box is as wide as the wider label and ends at 90 pixels from RectView.x;
            // for example, a width of 60 gives a box spanning x+30 to x+90.
            float labelSize = Mathf.Max(lengthTitle, lengthValue);

            float x = 100- labelSize;
            
            
            // Display label title

            GUIStyle guiLabel = GUI.skin.FindStyle("labelSliderH1");
            
            // This alignment change is made on the shared skin style and stays on it. The title
            // fills the full height when there is no value, and the top half otherwise.
            if (string.IsNullOrEmpty(labelValue))
            {
                guiLabel.alignment = TextAnchor.MiddleRight;
            } else
            {
                guiLabel.alignment = TextAnchor.LowerRight;
            }

            Rect textRect = new Rect(sliderRect.x + x - 10, sliderRect.y, labelSize, sliderRect.height / (!string.IsNullOrEmpty(labelValue) ? 2 : 1));
            GUI.Label(textRect, labelTitle , guiLabel);


            // Display label value

            if (!string.IsNullOrEmpty(labelValue))
            {
                // The value takes the lower half; its upper-right alignment is temporary, and the
                // earlier alignment is restored after drawing.
                textRect.y += textRect.height;

                guiLabel = GUI.skin.FindStyle("labelSliderH1");
                TextAnchor alignmentBefore = guiLabel.alignment;
                guiLabel.alignment = TextAnchor.UpperRight;
                GUI.Label(textRect, labelValue, guiLabel);
                guiLabel.alignment = alignmentBefore;
            }
        }
	
        // GUI.enabled is set to true, not back to its value before this call.
        GUI.enabled = true;
        
        
        if (action)
        {
            MenuBase.ExecuteAction(Action, this);   
        }

        return action;
    }



    /// <summary>
    /// Adds glyph advances line by line at the style's font size and returns the widest line.
    /// Characters missing from the font add 0, and an empty string gives 0.
    /// </summary>
    private int CalculateTextLength(string guiStyle, string textLabel)
    {

        GUIStyle thisStyle = GUI.skin.GetStyle(guiStyle);
        Font font = thisStyle.font;

        CharacterInfo characterInfo;

        int maxTotalTextLength = 0;
        int currentTextLenght = 0;
        foreach (char c in textLabel)
        {
            if (!c.Equals('\n'))
            {
                if (font.GetCharacterInfo(c, out characterInfo, thisStyle.fontSize))
                {
                    currentTextLenght += characterInfo.advance;
                }
            }
            else
            {
                if (maxTotalTextLength < currentTextLenght)
                {
                    maxTotalTextLength = currentTextLenght;
                }
                currentTextLenght = 0;
            }
        }

        if (maxTotalTextLength < currentTextLenght)
        {
            maxTotalTextLength = currentTextLenght;
        }

        return maxTotalTextLength;
    }


    public override bool IsCursorOnGUI()
	{
        // The hit area includes the label column and the arrows.
        return Zalnorel.Global.PC.In.CursorOnUI(RectView);
    }
	

    public override void SetRectsOnResize()
    {
		base.SetRectsOnResize();

        // With the ratio fixed at 1, the sizes equal the constants.
        float ratio = 1;  SizeButton = Mathf.CeilToInt(CButton * ratio);

        SizeArrowWidth = Mathf.CeilToInt(CArrowWidth * ratio);
        SizeArrowHeight = Mathf.CeilToInt(CArrowHeight * ratio);
		
        // A zero-width background returns after the sizes are set but leaves RectView unchanged.
        if (MenuBase.RectBackground.width.Equals(0))
		{
            return;
        }


        // x is the XProp share of the menu view width plus the margin, and y is offset by the gap
        // between the background height and the menu height, plus Y.
        float x = MenuBase.RectView.x + MenuBase.RectView.width * XProp + CMargin;
        float y = MenuBase.RectView.y + (MenuBase.RectBackground.height - MenuBase.MenuHeight) + Y;

        float width = MenuBase.RectView.width * Width - CMargin * 2;
        float height = Height;

        // Publishes the slider height to a global UI object.
        Zalnorel.Global.PC.ObjSurfaceDesignerUI.sliderHeight = height;

        if (SizeH == NewGUIItemBase.SizeStyle.Proportional)
        {
            // Walks back through consecutive items of exactly this type, counting them; the first
            // other item's right edge becomes the left bound, or CMargin if there is none.
            int itemsBefore = 0;
            float xBefore = CMargin;
            for (NewGUIItemBase item = PreviousItem; item != null; item = item.PreviousItem)
            {

                if (item.GetType() != typeof(NewGUIItemSliderHorizontal)) {
                    xBefore = item.RectView.xMax;
                    break;
                }
                itemsBefore++;
            }

            int itemsAfter = 0;
            float xAfter = MenuBase.RectBackground.xMax - CMargin;

            // Likewise walks forward; the next other item's left edge becomes the right bound, or
            // the background's right edge minus the margin if there is none.
            for (NewGUIItemBase item = NextItem; item != null; item = item.NextItem)
            {
                if (item.GetType() != typeof(NewGUIItemSliderHorizontal)) {
                    xAfter = item.RectView.x;
                    break;
                }
                itemsAfter++;
            }

            int totalItems = itemsBefore + itemsAfter + 1;

            // Each bound is inset by a quarter of SizeButton, the span is split evenly, and this
            // slider takes chunk number itemsBefore; for example, 10 to 610 with two sliders
            // before it gives 26 to 594, a chunk of 189.33, x 404 and width 189.
            xBefore += SizeButton * 0.25f;
            xAfter -= SizeButton * 0.25f;

            float chunk = ((xAfter - xBefore) / totalItems);

            x = Mathf.FloorToInt(xBefore + chunk * itemsBefore);
            width = Mathf.FloorToInt(chunk);
        }

		RectView.Set(x, y, width, height);
	}
}
