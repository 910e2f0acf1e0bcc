/*
 * Draws a horizontal IMGUI slider over a 0 to 500 range that slides down from above the screen top
 * and fades in as its animation offset rises, optionally with a right-aligned title and a tinted
 * background strip. The host must forward the Unity event methods. Resize events and animation
 * steps both recompute the slider rectangle from the screen width, the slot index and the offset.
 * A snap point splits the range: the side the value lies on is recorded on release, and dragging
 * is clamped to that side.
 */
using UnityEngine;

public class GUIMenuSlider
{

	/****************************************************************/
	// Fields
	/****************************************************************/
	#region Fields
	private float _snapValue = 250f;

	public string NameSlider;

	public GUISkin Skin;
	
	public Texture2D BackGround;
	
	public bool HasText = false;
	public string Title;
	public string Text;
	
	public bool IsHorizontal = false;
	public bool IsOnTopOrLeft = false;

	public bool IsBgToDraw = false;

	/// <summary>
	/// Number of equal screen-width slots and this slider's zero-based slot; SetRectsOnResize
	/// divides the width by the first and multiplies by the second.
	/// </summary>
	public int NbSliders;
	public int PosSlider;

	[HideInInspector]
	public bool _canDisp = false;

	/// <summary>
	/// Its Offset is both the GUI alpha and the vertical slide factor, and its Status decides
	/// whether FixedUpdate keeps animating.
	/// </summary>
	public readonly GUIMenuAnimation MenuAnimation = new GUIMenuAnimation();

	private Texture2D _bg;

	public Rect _rectGUI;
	
	float _currentValue;

	bool _snapActive;
	/// <summary>
	/// -1 while locked left of the snap point, 1 while locked right, 0 when the value sat exactly
	/// on it at the last detection.
	/// </summary>
	int _snapState;

	bool _displayGUI;
	
	#endregion
	/****************************************************************/
	/****************************************************************/
	
	
	
	
	/****************************************************************/
	#region Accesor
	/****************************************************************/
	public float CurrentValue
	{
		get { return _currentValue; }
		set { _currentValue = value; }
	}

	public bool SnapActive
	{
		get { return _snapActive; }
		set { _snapActive = value; }
	}

	public float SnapValue
	{
		get { return _snapValue; }
		// Setting a snap point also turns snapping on and records at once which side the current
		// value is on.
		set
		{
			_snapValue = value;
			SnapActive = true;
			SnapDetect();
		}
	}


	public bool DisplayGUI
	{
		get { return _displayGUI; }
		set
		{
			// Only a real change restarts the animation, so assigning the same value every frame
			// does not reset an open or close in progress.
			if (_displayGUI != value)
			{
				MenuAnimation.Status = value ? MenuAnimationMode.Open : MenuAnimationMode.Close;
			}
			_displayGUI = value;
		}
	}
	#endregion
	/****************************************************************/




	/****************************************************************/
	#region Event
	/****************************************************************/
	public void Awake()
	{
		UsefullEvents.OnResizingWindow += SetRectsOnResize;
		UsefullEvents.OnResizeWindowEnd += SetRectsOnResize;
		SnapDetect();
	}

	public void OnDestroy()
	{
		UsefullEvents.OnResizingWindow -= SetRectsOnResize;
		UsefullEvents.OnResizeWindowEnd -= SetRectsOnResize;
	}

	public void OnEnable()
	{
		// Offset zero means transparent and parked 70 pixels above the top, so the panel starts
		// hidden.
		MenuAnimation.Offset = 0;
	}

	public void OnDisable()
	{
		MenuAnimation.Offset = 0;
	}

	public void Start()
	{
		_rectGUI = new Rect();
		SetRectsOnResize();
	}

	public void FixedUpdate()
	{
		if (MenuAnimation.Status != MenuAnimationMode.Static)
		{
			// The rectangle depends on the offset, so it is recomputed only on frames where
			// AnimatePanel reports movement.
			if (MenuAnimation.AnimatePanel())
			{
				SetRectsOnResize();
			}
		}
	}
	
	public void Update()
	{
		// The background texture is built lazily once the menu object exists and has an active
		// preset, then kept.
		if (_bg == null && Zalnorel.Global.PC.objGUIMenu != null)
		{
			GUIMenu.MenuColors[] color = Zalnorel.Global.PC.objGUIMenu.GetPreset(GUIMenu.MenuColorsPresetEnum.Active);
			if (color != null)
			{
				_bg = GUIMenu.GetBackground(color[2].Normal);
			}
		}
	}

	public void LateUpdate()
	{
		// Re-detecting on release is what fixes the side for the next drag; during a drag the side
		// stays as it was.
		if (Zalnorel.Global.PC.In.Click1Up())
			SnapDetect();
	}

	public void OnGUI()
	{
		GUISkin bkup = GUI.skin;
		GUI.skin = Skin;
		
		// Drawing continues while the panel is closing so the fade-out stays visible.
		if (DisplayGUI || MenuAnimation.Status != MenuAnimationMode.Static)
		{
			Color c = GUI.color;
			GUI.color = new Color(c.r, c.g, c.b, MenuAnimation.Offset);

			if (IsBgToDraw)
			{
				GUI.DrawTexture(new Rect(0, _rectGUI.y, Screen.width, _rectGUI.height), _bg); // background of menu)
			}

			if (IsHorizontal)
			{
				if (HasText)
				{
					// title and legend
					string text = Title + (!string.IsNullOrEmpty(Text) ? "\n" + Text : "");
					int length = CalculateLengthOfText("labelSliderH", text);
					// Right-aligns the widest line against the 100-pixel column before the slider,
					// 10 pixels short of it; e.g. a 60-pixel title starts at x + 30.
					float xLabel = 100f - length;
					GUI.Label(new Rect(_rectGUI.x + xLabel - 10, _rectGUI.y, length, 70), text, "labelSliderH");
				}

				// CenterSlider (knob)
				bool isZero = false;

				// Backgrounf of slider
				Rect rectSlider = new Rect(_rectGUI.x + (HasText ? 100f : 0), _rectGUI.y + 10, _rectGUI.width - 10 - (HasText ? 100 : 0), 50);

				// Backgrounf of slider
				if (BackGround != null)
				{
					GUI.DrawTexture(rectSlider, BackGround);
				}

				// The raw thumb position can cross the snap point; SnapClamp pulls it back before
				// storing, e.g. snap 250, side -1, a drag to 400 is stored as 250.
				float vNew = GUI.HorizontalSlider(rectSlider, CurrentValue, 0, 500, "horizontalSlider",
					(isZero ? "sliderThumbBlinkA" : "sliderThumbBlinkB"));
				vNew = SnapClamp(vNew);
				CurrentValue = vNew;
			}
			GUI.color = c;
		}
		
		// Restoring the saved skin keeps this panel's skin from leaking into other OnGUI code.
		GUI.skin = bkup;
	}
	#endregion
	/****************************************************************/
	
	
	
	
	
	private int CalculateLengthOfText(string guiStyle, string textLabel)
	{
		// Fetch font
		GUIStyle currentStyle = GUI.skin.GetStyle(guiStyle);
		// Returns the pixel width of the widest line by summing glyph advances and restarting at
		// each newline, or 0 when the style or font is missing.
		if (currentStyle == null)
		{
			Debug.LogError("GUIStyle '" + guiStyle + "' not found");
			return 0;
		}

		// A zero size is overwritten with 16 on the shared style itself, so later uses of that
		// style keep the new size.
		if (currentStyle.fontSize == 0)
		{
			Debug.LogError("GUIStyle '" + guiStyle + "' fontSize is zero");
			currentStyle.fontSize = 16;
		}

		Font font = currentStyle.font;
		if (font == null)
		{
			Debug.LogError("GUIStyle '" + guiStyle + "' font is null");
			return 0;
		}

		CharacterInfo charInfo = new CharacterInfo();

		int length = 0;
		int maxLength = 0;
		foreach (char c in textLabel.ToCharArray())
		{
	       	if (!c.Equals('\n'))
	   		{
				font.GetCharacterInfo(c, out charInfo, currentStyle.fontSize);
				length += charInfo.advance;
			}
			else
			{
				if (maxLength < length)
					maxLength = length;
				length = 0;
			}
		}

		// The last line has no trailing newline, so it is compared here.
		if (maxLength < length)
			maxLength = length;

		return maxLength;
	}
	

	public void SnapDetect()
	{
		// While snapping is off the last recorded side is kept unchanged.
		if (!SnapActive)
			return;

		if (CurrentValue < SnapValue)
		{
			_snapState = -1;	// Left
		}
		else if (CurrentValue > SnapValue)
		{
			_snapState = 1;		// Right
		}
		else
		{
			_snapState = 0;		// Inside
		}
	}

	public float SnapClamp(float value)
	{
		if (!SnapActive)
			return value;

		if (_snapState == -1)
		{
			return Mathf.Clamp(value, 0, SnapValue);
		}

		if (_snapState == 1)
		{
			return Mathf.Clamp(value, SnapValue, 500);
		}

		// The value was exactly on the snap point: re-detect from the stored value; if it is still
		// there the full range is allowed, otherwise the recursion clamps once to the side it
		// moved to. E.g. stored 250 with snap 250, a drag to 260 is kept, then the state becomes 1
		// and the thumb can no longer go below 250.
		SnapDetect();

		if (_snapState == 0)
		{
			return Mathf.Clamp(value, 0, 500);
		}

		return SnapClamp(value);
	}
	
	
	/****************************************************************/
	public bool IsCursorOnGUI()
	{
		return Zalnorel.Global.PC.In.CursorOnUIs(new[] { _rectGUI });
	}

	public void SetRectsOnResize()
	{
		// E.g. a 1920-pixel screen with NbSliders 3 and PosSlider 1 gives x 640 and width 640.
		float w = (float)Screen.width / NbSliders;

		if (IsHorizontal && IsOnTopOrLeft)
		{
			// y runs from -70 (above the screen) at offset 0 to 0 at offset 1; other orientations
			// leave the rectangle unchanged.
			_rectGUI.Set(PosSlider * w, 70f * MenuAnimation.Offset - 70, w, 70f);
		}
	}
	
	/****************************************************************/
}
