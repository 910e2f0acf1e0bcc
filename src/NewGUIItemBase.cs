/*
 * Base for immediate-mode GUI items laid out inside a menu. It carries the item's layout numbers,
 * its action and text, its on-screen rectangle, and its links to neighbouring items and to the
 * owning menu. Subclasses override Display to draw the item and SetRectsOnResize to compute
 * RectView from the menu background. The background textures are static, so all items share one
 * set.
 */
using System;
using UnityEngine;
using Zalnorel;

public class NewGUIItemBase : NewGUIItemInterface
{
	public enum SizeStyle
	{
		Fix,
		Proportional
	}

	public float XProp = 0;
	
	public float YProp = 0;

	public int X = 0;

	public int Y = 0;

	public float Width = 0;

	public int Height = 0;

	public NewGUIItemAction Action;

	public string Text;

	/// <summary>
	/// Screen rectangle used for drawing and hit tests; it is zeroed on enable and then rebuilt by
	/// SetRectsOnResize.
	/// </summary>
	[HideInInspector]
    public Rect RectView = new Rect();

	protected static Texture2D _bg1N = null;

	protected static Texture2D _bg1A = null;

	protected static Texture2D _bg2N = null;

	protected static Texture2D _bg2A = null;

	protected static Texture2D _bg3N = null;

	protected static Texture2D _bg3A = null;

	protected static Texture2D _bgGreen = null;

	private bool _active = true;
	public bool Active
	{
		get { return _active; }
		set { _active = value; }
	}

	private bool _displayed = true;
	public bool Displayed
	{
		get { return _displayed; }
		set { _displayed = value; }
	}

	private SizeStyle _sizeH = SizeStyle.Fix;
	public SizeStyle SizeH
	{
		get { return _sizeH; }
		set { _sizeH = value; }
	}

	public NewGUIItemBase PreviousItem { get; set; }

	public NewGUIItemBase NextItem { get; set; }

	public NewGUIMenuBase MenuBase { get; set; }

    public virtual void Awake()
    {
    }

    public virtual void OnDestroy()
    {
        
    }

    public virtual void OnEnable()
    {
        RectView = new Rect(0, 0, 0, 0);
        SetRectsOnResize();
    }

    public virtual void OnDisable()
    {
        
    }

    public virtual void Start()
	{
        // Each call rebuilds the shared textures for every item, and the preset must hold at least
        // three entries for the indices used below.
        GUIMenu.MenuColors[] MenuColors = Zalnorel.Global.PC.objGUIMenu.GetPreset(GUIMenu.MenuColorsPresetEnum.Active);
        // The first normal background is a fixed near-black colour at 95% opacity, not a preset
        // colour.
        _bg1N = GUIMenu.GetBackground(new Color(30f/255f,30f/255f,30f/255f,0.95f));
        _bg1A = GUIMenu.GetBackground(MenuColors[0].Active);
        _bg2N = GUIMenu.GetBackground(MenuColors[1].Normal);
        _bg2A = GUIMenu.GetBackground(MenuColors[1].Active);
        _bg3N = GUIMenu.GetBackground(MenuColors[2].Normal);
        _bg3A = GUIMenu.GetBackground(MenuColors[2].Active);
        _bgGreen = GUIMenu.GetBackground(Color.green);
    }

	public virtual void FixedUpdate()
	{
	}

	public virtual void Update()
	{
	}

    public virtual void LateUpdate()
    {

    }

    public virtual bool Display()
	{
		return false;
	}

	public virtual void Reset()
	{
	}

	public virtual bool IsCursorOnGUI()
	{
		return Zalnorel.Global.PC.In.CursorOnUI(RectView);
	}

	public virtual void SetRectsOnResize()
	{

    }
}
