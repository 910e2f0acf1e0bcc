/*
 * Clickable icon button drawn with IMGUI. Display paints the idle or active texture, an outline
 * whose width reacts to hover, and a label; on a mouse press over RectView it updates the
 * selection and forwards Action to the owning menu. Buttons linked through NextItem act as a
 * group, because selecting one clears the selection on the items after it. Textures come either
 * from SetTexture or from LoadResources, which Awake starts on the menu; SetRectsOnResize places a
 * Width-by-Width square inside the menu background.
 */
using System.Collections;
using UnityEngine;
using RentaRa.Utilities.Loader;

public class NewGUIItemButton : NewGUIItemBase
{
	protected Texture2D _pictoIdle = null;

	protected Texture2D _pictoActive = null;

	protected Texture2D _pictoDisable = null;

	public string TextureName = null;

	private int _cbutton;
    public int CButton
    {
	    get { return _cbutton; }
	    set { _cbutton = Mathf.CeilToInt(value); }
    }

	private int _fontSize = 16;
	public int FontSize
	{
		get { return _fontSize; }
		set { _fontSize = value; }
	}

    private Color _textColor = GUIMenu.cWhite;
	public Color TextColor
	{
		get { return _textColor; }
		set { _textColor = value; }
	}

    private bool _selected = false;
	public bool Selected
	{
		get { return _selected; }
		set { 
            _selected = value;
            // Walks forward through NextItem, clearing each button until it meets this one again
            // or the chain ends, so in a ring every other member is deselected. Setting the value
            // to false touches no other item.
            if (_selected) {
				NewGUIItemButton sItem = NextItem as NewGUIItemButton;
				while (sItem != null && sItem.GetHashCode() != GetHashCode()) {
                    sItem.Selected = false;
                    sItem = sItem.NextItem as NewGUIItemButton;
                }
            }
		}
	}

	public enum ButtonStyle
	{
		Normal,
		Switch
	}

	public enum JustifyStyle
	{
		left,
		center,
		right
	}

    private NewGUIItemButton.JustifyStyle _justifyH = NewGUIItemButton.JustifyStyle.center;
    public JustifyStyle JustifyH
    {
	    get { return _justifyH; }
	    set { _justifyH = value; }
    }

    private JustifyStyle _justifyV;
    public JustifyStyle JustifyV
    {
	    get { return _justifyV; }
	    set { _justifyV = value; }
    }

    private int _offsetX = 0;
    public int OffsetX
    {
	    get { return _offsetX; }
	    set { _offsetX = value; }
    }

    private int _offsetY = 0;
    public int OffsetY
    {
	    get { return _offsetY; }
	    set { _offsetY = value; }
    }

	public ButtonStyle Style = ButtonStyle.Normal;

	public bool TextInside { get; set; }

    private Color _strokeIdleColor = new Color(30f/255f,30f/255f,30f/255f,1);
	public Color StrokeIdleColor
	{
		get { return _strokeIdleColor; }
		set { _strokeIdleColor = value; }
	}

    private int _strokeIdleWidth = 2;
    public int StrokeIdleWidth
    {
	    get { return _strokeIdleWidth; }
	    set { _strokeIdleWidth = value; }
    }

    private bool _strokeIdleInside = true;
    public bool StrokeIdleInside
    {
	    get { return _strokeIdleInside; }
	    set { _strokeIdleInside = value; }
    }

	private bool _strokeIdleBlink = true;
	public bool StrokeIdleBlink
	{
		get { return _strokeIdleBlink; }
		set { _strokeIdleBlink = value; }
	}

	private Color _strokeActiveColor = Color.green;
	public Color StrokeActiveColor
	{
		get { return _strokeActiveColor; }
		set { _strokeActiveColor = value; }
	}

    private int _strokeActiveWidth = 5;
    public int StrokeActiveWidth
    {
	    get { return _strokeActiveWidth; }
	    set { _strokeActiveWidth = value; }
    }

    private bool _strokeActiveInside = true;
    public bool StrokeActiveInside
    {
	    get { return _strokeActiveInside; }
	    set { _strokeActiveInside = value; }
    }

	private bool _strokeActiveBlink = true;
	public bool StrokeActiveBlink
	{
		get { return _strokeActiveBlink; }
		set { _strokeActiveBlink = value; }
	}

	public override void Awake()
	{
        base.Awake();
        
        if(!string.IsNullOrEmpty(TextureName)) {
            // MenuBase must already be set at this point, since it hosts the coroutine.
            MenuBase.StartCoroutine(LoadResources());
        }

        CButton = 50;
    }

	public override bool Display()
	{
		if (!Displayed)
		{
			return false;
		}

		base.Display();

		// An inactive button is drawn at 60% alpha with controls disabled; both settings are put
		// back at the end.
		GUI.enabled = Active;

		Color color = GUI.color;
		if (!Active)
		{
			GUI.color = new Color(color.r,color.g,color.b,color.a*0.6f);
		}

		bool pushed = false;

		Rect r;

        float strokeWidth;
		Color strokeColor;

		if (Selected)
		{
			GUI.DrawTexture(RectView, _pictoActive);
			strokeWidth = StrokeActiveWidth;
			strokeColor = StrokeActiveColor;
		}
		else
		{
			if (_pictoIdle != null)
			{
				GUI.DrawTexture(RectView, _pictoIdle);
			}
			// Hovering over an active button thickens the stroke to the active width but keeps the
			// idle colour.
			strokeWidth = (Active && Zalnorel.Global.PC.In.CursorOnUI(RectView)) ? StrokeActiveWidth : StrokeIdleWidth;
			strokeColor = StrokeIdleColor;
		}


		if (Active)
		{
			Texture2D texture = GUIMenu.GetBackground(strokeColor);

			// Inside strokes stay within RectView: with a 50x50 rect and width 5, top and bottom
			// are 50x5, and the sides are 5x40 starting 5 pixels down, so corners are not drawn
			// twice. This flag chooses the mode for idle strokes as well.
			if (StrokeActiveInside)
			{
				r = new Rect(RectView.x, RectView.y, RectView.width, strokeWidth);
				GUI.DrawTexture(r, texture);
				r = new Rect(RectView.x, RectView.yMax-strokeWidth, RectView.width, strokeWidth);
				GUI.DrawTexture(r, texture);
				r = new Rect(RectView.x, RectView.y+strokeWidth, strokeWidth, RectView.height-strokeWidth*2);
				GUI.DrawTexture(r, texture);
				r = new Rect(RectView.xMax-strokeWidth, RectView.y+strokeWidth, strokeWidth, RectView.height-strokeWidth*2);
				GUI.DrawTexture(r, texture);
			}
			else
			{
				// Outside strokes ring the rect: top and bottom are widened by twice the stroke to
				// cover the corners, and the sides keep the rect's height.
				r = new Rect(RectView.x-strokeWidth, RectView.y-strokeWidth, RectView.width+strokeWidth*2, strokeWidth);
				GUI.DrawTexture(r, texture);
				r = new Rect(RectView.x-strokeWidth, RectView.yMax, RectView.width+strokeWidth*2, strokeWidth);
				GUI.DrawTexture(r, texture);
				r = new Rect(RectView.x-strokeWidth, RectView.y, strokeWidth, RectView.height);
				GUI.DrawTexture(r, texture);
				r = new Rect(RectView.xMax, RectView.y, strokeWidth, RectView.height);
				GUI.DrawTexture(r, texture);
			}
		}

		r = RectView;

		GUIStyle style = GUI.skin.FindStyle("upperTitleButtonTransparent");

		if (TextInside)
		{
			// The skin style is shared, so its font size and colour are overridden only for this
			// label and then restored.
			int fontSize = style.fontSize;
			style.fontSize = FontSize;
			Color savedColor = style.normal.textColor;
			style.normal.textColor = TextColor;
			
			GUI.Label(r, Text, "upperTitleButtonTransparent");
			
			style.normal.textColor = savedColor;
			style.fontSize = fontSize;
		}
		else
		{
			// The caption sits under the button: a rect at (100,200,50,50) gives a label at
			// (90,251,70,14).
			r.x -= 10;
			r.y = r.yMax+1;
			r.width += 20;
			r.height = 14;
			
			GUI.Label(r, Text, "upperTitleButtonTransparent");
		}

		if (Zalnorel.Global.PC.In.CursorOnUI(RectView) && Event.current.type == EventType.MouseDown)
		{
			// Switch buttons toggle; normal buttons always become selected, which also clears the
			// later items in their group. Selected is updated before the action runs, so the menu
			// sees the new state.
			if (Style == ButtonStyle.Switch)
			{
				Selected = !Selected;
			}
			else
			{
				Selected = true;
			}

			MenuBase.ExecuteAction(Action, this);

			pushed = true;
		}


		// GUI.enabled is set back to true, not to the value it had on entry.
		GUI.enabled = true;
		if (!Active)
		{
			GUI.color = color;
		}

		return pushed;
	}

    public override void Reset()
	{
		base.Reset();

		Selected = false;
        Active = true;
	}

	public override void SetRectsOnResize()
	{
		base.SetRectsOnResize();
        // Skipped while the menu background has no width yet, which leaves RectView as it was
        // (zero after OnEnable).
        if (MenuBase.RectBackground.width.Equals(0))
            return;

        // Example: background x 0, width 400, XProp 0.5 and OffsetX 0 give 200; with Width 50,
        // left justification moves it to 175 and right justification to 225.
        float x = MenuBase.RectBackground.x + MenuBase.RectBackground.width * XProp + OffsetX;
        
        if (JustifyH == JustifyStyle.left) 
        {
            x-=Width/2;
        } 
        else if (JustifyH == JustifyStyle.right) 
        {
            x+=Width/2;
        }

        // The menu area starts MenuHeight above the background's bottom edge, and the square is
        // centred in Height, so Height 60 and Width 50 add 5.
        float y = MenuBase.RectBackground.y + ((MenuBase.RectBackground.height-MenuBase.MenuHeight))+ Y + NewGUIMenuBase.CTitle + (Height - Width)/2f + OffsetY;
        
        RectView.Set(x, y, Width, Width );
    }

	public Texture2D GetTexture()
	{
		return _pictoIdle;
	}

	public void SetTexture(Texture2D texIdle, Texture2D texActive, Texture2D texDisable)
	{
		_pictoIdle = texIdle;
        _pictoActive = texActive;
        _pictoDisable = texDisable;
	}

    public IEnumerator LoadResources()
    {
        if (_pictoIdle != null)
        {
            yield break; // do not execute
        }

        // Waits frame by frame until the configured object has ObjData and then an ObjectModel,
        // because the bundle path comes from that model's library.
        while (MenuBase.GameObjectToConfigure.GetComponent<ObjData>() == null)
        {
            yield return new WaitForEndOfFrame();
        }

        while (MenuBase.GameObjectToConfigure.GetComponent<ObjData>().ObjectModel == null)
        {
            yield return new WaitForEndOfFrame();
        }

        OSLib library = MenuBase.GameObjectToConfigure.GetComponent<ObjData>().ObjectModel.GetLibrary();
        yield return UsefulFunctions.LoadAssetBundle(library.AssetBundlePath, library.Version);

        // The loaded bundle is read from shared UsefulFunctions state once its loading flag
        // clears.
        while (UsefulFunctions.isLoadingAssetBundle != false)
        {
            yield return new WaitForEndOfFrame();
        }

        AssetBundle ab = UsefulFunctions.LoadedAssetBundle;
        if (ab != null)
        {
            // Finding an "_idle" asset in the bundle selects the three-texture naming; the active
            // and disabled pictures then come from Resources under "gui/".
            _pictoIdle = ab.LoadAsset<Texture2D>(TextureName + "_idle");
            if (_pictoIdle == null && !string.IsNullOrEmpty(TextureName))
            {
                // Otherwise the plain name is tried in the bundle and then in Resources, and that
                // single texture serves all three states.
                _pictoIdle = ab.LoadAsset<Texture2D>(TextureName);
                if (_pictoIdle == null)
                {
                    _pictoIdle = Resources.Load<Texture2D>(TextureName);
                }
                _pictoActive = _pictoIdle;
                _pictoDisable = _pictoIdle;
            }
            else
            {
                _pictoActive = Resources.Load<Texture2D>("gui/" + TextureName + "_active");
                _pictoDisable = Resources.Load<Texture2D>("gui/" + TextureName + "_disable");
            }

            // The bundle is unloaded once the textures have been taken from it; when no bundle
            // loaded, the textures stay unset.
            yield return UsefulFunctions.UnloadAssetBundle(ab);
        }
    }
}
