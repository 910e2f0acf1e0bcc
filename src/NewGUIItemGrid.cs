/*
 * Shows a paged grid of captioned thumbnails that the user can page through and pick from. Callers
 * fill seven index-aligned lists through one of the SetThumbnails methods or
 * SetThumbnailsFromModule, and each of these also clears the selection. SetRectsOnResize turns the
 * C-prefixed base sizes into the Size fields and places RectView. Display then works out columns
 * and lines from RectView each frame, scrolls so that a newly set selection is visible, and draws
 * the thumbnails, page arrows and page cells. Setting SelectedIndex or resizing raises
 * _isFirstDisplaySelectedItem, and Display clears it once the selection has been brought into
 * view.
 */
using UnityEngine;

public class NewGUIItemGrid : NewGUIItemBase
{

	#region local variables

	/// <summary>
	/// Pixel sizes computed from the C-prefixed base sizes by SetRectsOnResize. Display reads only
	/// these, so changes to the base sizes take effect after the next resize.
	/// </summary>
	public int SizeThumbnail;

	public int SizeSeparator;

	public int SizeButtonX;

	public int SizeButtonY;

	public int SizeName;

	#endregion

	#region local variables

	public enum JustifyStyle
	{
		left,
		center,
		right
	}

	/// <summary>
	/// These are static and loaded once in Awake for all grids. Up and left use the same assets, as
	/// do down and right.
	/// </summary>
	private static Texture2D _texUpArrowButton_active;

	private static Texture2D _texUpArrowButton_idle;

	private static Texture2D _texDownArrowButton_active;

	private static Texture2D _texDownArrowButton_idle;

	private static Texture2D _texLeftArrowButton_active;

	private static Texture2D _texLeftArrowButton_idle;

	private static Texture2D _texRightArrowButton_active;

	private static Texture2D _texRightArrowButton_idle;

	public float Width;

	public int Height;

	public int CMargin = 10;

	public int CButton = 64;

	public int CCell = 32;

	public int CThumbnail = 128;

	public int CSeparator = 16;

	public int CName = 32;

	/// <summary>
	/// Parallel lists in which entry i of each list describes the same thumbnail. Every loader
	/// fills thumbnails and titles. Data, file names and ids are filled only by the loaders that
	/// supply them, and the customizable and brand lists are cleared but never filled here.
	/// </summary>
	private readonly System.Collections.Generic.List<MultiLanguages> _gridData = new System.Collections.Generic.List<MultiLanguages>();

	private readonly System.Collections.Generic.List<Texture2D> _gridThumbnails = new System.Collections.Generic.List<Texture2D>();

	private readonly System.Collections.Generic.List<string> _gridTexts = new System.Collections.Generic.List<string>();

	private readonly System.Collections.Generic.List<string> _gridFileNames = new System.Collections.Generic.List<string>();

	private readonly System.Collections.Generic.List<int> _gridIds = new System.Collections.Generic.List<int>();

	private readonly System.Collections.Generic.List<bool> _gridCustomizables = new System.Collections.Generic.List<bool>();

	private readonly System.Collections.Generic.List<bool> _gridBrands = new System.Collections.Generic.List<bool>();

	private Texture2D _bg;

	/// <summary>
	/// Raised when the selection or the layout changes. Display then scrolls down one line at a
	/// time until the selected thumbnail is inside the window, and clears the flag.
	/// </summary>
	private bool _isFirstDisplaySelectedItem;

	private bool _hasBackgroundText = true;

	public int NbColumnsOfThumbnailsWindow;

	public int NbLinesOfThumbnailsWindow;

	private bool _hasBackground;

	private bool _hasBackgroundPicto;

	private JustifyStyle _justifyH;

	private int _nbThumbsToDisplay = 1;

	private bool _autoSize = true;

	private bool _hasCells = true;

	/// <summary>
	/// 1000 marks the user line count as not yet read from PlayerPrefs.
	/// </summary>
	private int _nbLinesOfThumbnails = 1000;

	public enum DM
	{
		Full,

		Mini
	}

	private DM _displayMode;

	public bool HasBackground
	{
		get
		{
			return _hasBackground;
		}
		set
		{
			_hasBackground = value;
		}
	}

	public bool HasBackgroundPicto
	{
		get
		{
			return _hasBackgroundPicto;
		}
		set
		{
			_hasBackgroundPicto = value;
		}
	}

	public bool HasBackgroundText
	{
		get
		{
			return _hasBackgroundText;
		}
		set
		{
			_hasBackgroundText = value;
		}
	}

	public JustifyStyle JustifyH
	{
		get
		{
			return _justifyH;
		}
		set
		{
			_justifyH = value;
		}
	}

	public int NbThumbsToDisplay
	{
		get
		{
			return _nbThumbsToDisplay;
		}
		set
		{
			_nbThumbsToDisplay = value;
			// Lays out once so the Size fields are current before Width is derived, then lays out
			// again with the new Width. Width is a fraction of the menu background width. With 3
			// thumbnails, 32-pixel buttons, 16-pixel separators and 128-pixel thumbnails the
			// numerator is 64+32+432-16 = 512, which gives 0.5 on a 1024-wide background.
			SizeH = SizeStyle.Fix;
			SetRectsOnResize();
			Width = (SizeButtonX*2 + SizeSeparator*2 + (SizeThumbnail + SizeSeparator)*_nbThumbsToDisplay - SizeSeparator)/MenuBase.RectBackground.width;
			SetRectsOnResize();
		}
	}

	public bool TextInside { get; set; }

	public bool AutoSize
	{
		get
		{
			return _autoSize;
		}
		set
		{
			_autoSize = value;
		}
	}

	public DM DisplayMode
	{
		get
		{
			return _displayMode;
		}
		set
		{
			_displayMode = value;
			// Only presets the flags and base sizes; the Size fields change on the next
			// SetRectsOnResize.
			switch (_displayMode)
			{
				case DM.Full:
					HasBackground = false;
					HasBackgroundPicto = false;
					HasBackgroundText = true;
					HasCells = true;
					CThumbnail = 128;
					break;
				case DM.Mini:
					HasBackground = true;
					HasBackgroundPicto = true;
					HasBackgroundText = false;
					HasCells = false;
					CThumbnail = 64;
					break;
			}
			// Separator and caption height follow the thumbnail size: 128 gives 16 and 32, and 64
			// gives 8 and 16.
			CSeparator = CThumbnail/8;
			CName = CThumbnail/4;
		}
	}

	public bool HasCells
	{
		get
		{
			return _hasCells;
		}
		set
		{
			_hasCells = value;
		}
	}

	public string ModuleToConfigure { get; set; }

	public string SelectedItemFileName
	{
		get
		{
			// Valid only while SelectedIndex indexes the file-name list. At -1, or after loading
			// by ids, the List indexer throws ArgumentOutOfRangeException.
			return _gridFileNames[SelectedIndex];
		}
	}

	public int NbLinesOfThumbnailsUser
	{
		get
		{
			// On the first read, loads the saved line count and defaults to 1 when none is saved.
			if (_nbLinesOfThumbnails == 1000)
			{
				_nbLinesOfThumbnails = PlayerPrefs.HasKey(UsefullData.k_nbLinesOfThumbnails)
					? PlayerPrefs.GetInt(UsefullData.k_nbLinesOfThumbnails)
					: 1;
			}
			return _nbLinesOfThumbnails;
		}
		set
		{
			// Saves and re-lays out only when the value actually changes.
			if (_nbLinesOfThumbnails != value)
			{
				_nbLinesOfThumbnails = value;
				PlayerPrefs.SetInt(UsefullData.k_nbLinesOfThumbnails, _nbLinesOfThumbnails);
				SetRectsOnResize();
			}
		}
	}

	public int FirstLineOfThumbnails { get; set; }

	private int _selectedIndex = -1;

	public int SelectedIndex
	{
		get
		{
			return _selectedIndex;
		}
		set
		{
			_selectedIndex = value;
			// Lets the next Display scroll the new selection into view.
			_isFirstDisplaySelectedItem = true;
		}
	}

	public int SelectedId
	{
		get
		{
			if (SelectedIndex < 0 || SelectedIndex >= _gridIds.Count)
			{
				return -1;
			}
			return _gridIds[SelectedIndex];
		}
		set
		{
			// The first matching id wins; an unknown id leaves the selection unchanged.
			for (var i = 0; i < _gridIds.Count; i++)
			{
				if (_gridIds[i] == value)
				{
					SelectedIndex = i;
					return;
				}
			}
		}
	}

	public int FirstId
	{
		get
		{
			// Needs at least one id, and only the id-based SetThumbnails supplies ids.
			return _gridIds[0];
		}
	}

	public bool IsIdPresent(int id)
	{
		foreach (var idInList in _gridIds)
		{
			if (idInList == id)
			{
				return true;
			}
		}
		return false;
	}

	public bool IsIndexPresent(int id)
	{
		// Checks against the id list, so it is false for every index when thumbnails were loaded
		// without ids.
		return id > -1 && id < _gridIds.Count;
	}

	public MultiLanguages SelectedData
	{
		get
		{
			// Filled only by SetThumbnailsFromModule, and needs a selection that is in range.
			return _gridData[SelectedIndex];
		}
	}

	public string ModuleName { get; set; }

	#endregion

	#region local routines

	public override void Awake()
	{
		base.Awake();
		// The textures are static and shared by all grids, so only the first Awake loads them.
		if (_texUpArrowButton_idle == null)
		{
			_texUpArrowButton_idle = Resources.Load<Texture2D>("NewGUI/newguimenubuttonleft_idle");
			_texUpArrowButton_active = Resources.Load<Texture2D>("NewGUI/newguimenubuttonleft_active");
			_texDownArrowButton_idle = Resources.Load<Texture2D>("NewGUI/newguimenubuttonright_idle");
			_texDownArrowButton_active = Resources.Load<Texture2D>("NewGUI/newguimenubuttonright_active");
			_texLeftArrowButton_idle = Resources.Load<Texture2D>("NewGUI/newguimenubuttonleft_idle");
			_texLeftArrowButton_active = Resources.Load<Texture2D>("NewGUI/newguimenubuttonleft_active");
			_texRightArrowButton_idle = Resources.Load<Texture2D>("NewGUI/newguimenubuttonright_idle");
			_texRightArrowButton_active = Resources.Load<Texture2D>("NewGUI/newguimenubuttonright_active");
		}

		if (_bg == null)
		{
			_bg = GUIMenu.GetBackground(new Color(1f, 1f, 1f, 0.5019608f));
		}
		FirstLineOfThumbnails = 0;
	}

	/// <summary>
	/// Affichage
	/// </summary>
	public override bool Display()
	{
		// There is nothing to draw without thumbnails or before the view has a size.
		if (_gridThumbnails.Count == 0)
		{
			return false;
		}

		var state = false;
		
		var w = RectView.width;
		var h = RectView.height;
		if (w.Equals(0) || h.Equals(0))
		{
			return false;
		}

		// An inactive grid draws disabled and at 60% alpha; the colour is restored at the end.
		GUI.enabled = Active;
		var c = GUI.color;
		if (!Active)
		{
			GUI.color = new Color(c.r, c.g, c.b, c.a * 0.6f);
		}

		var tabSpace = 0f;
		var specialSpaceX = 0f;
		var specialSpaceY = 0f;

		// Space left for thumbnails after the two page buttons and their separators; Full mode
		// also reserves a row for the page cells. Take a 600x400 view, 32-pixel buttons, 16-pixel
		// separators, 128-pixel thumbnails and 32-pixel captions. Width 504 gives floor(520/144) =
		// 3 columns, and height 352 gives floor(368/176) = 2 lines.
		var cadreWidth = w - SizeButtonX*2 - SizeSeparator*2 - tabSpace - specialSpaceX;
		var cadreHeight = h - SizeSeparator - (DisplayMode == DM.Full ? CCell : 0) - specialSpaceY;
		var nbColumnsOfThumbnails = Mathf.FloorToInt((cadreWidth + SizeSeparator)/(SizeThumbnail + SizeSeparator));
		if (nbColumnsOfThumbnails < 1)
		{
			nbColumnsOfThumbnails = 1;
		}
		var nbLinesOfThumbnails = Mathf.FloorToInt((cadreHeight + SizeSeparator)/(SizeThumbnail + SizeName + SizeSeparator));
		// Mini mode is always a single strip.
		if (nbLinesOfThumbnails < 1 || DisplayMode == DM.Mini)
		{
			nbLinesOfThumbnails = 1;
		}

		// If the first shown line starts at or past the last thumbnail, jump to the line that
		// holds the last one. For 10 thumbnails in 3 columns, integer division gives (10-1)/3 = 3.
		if (FirstLineOfThumbnails*nbColumnsOfThumbnails + 1 >= _gridThumbnails.Count)
		{
			FirstLineOfThumbnails = Mathf.FloorToInt((_gridThumbnails.Count - 1)/nbColumnsOfThumbnails);
			_isFirstDisplaySelectedItem = true;
		}

		// A single line never has more columns than there are thumbnails.
		if (nbLinesOfThumbnails == 1 && nbColumnsOfThumbnails > _gridThumbnails.Count)
		{
			nbColumnsOfThumbnails = _gridThumbnails.Count;
		}

		NbColumnsOfThumbnailsWindow = nbColumnsOfThumbnails;
		NbLinesOfThumbnailsWindow = nbLinesOfThumbnails;

		// Caps the window at the user's line count and at the number of lines actually needed.
		// When everything then fits, the columns are spread evenly: 10 thumbnails on 2 lines get
		// ceil(10/2) = 5 columns, which is never more than fit.
		if (AutoSize)
		{
			if (NbLinesOfThumbnailsWindow > NbLinesOfThumbnailsUser)
			{
				NbLinesOfThumbnailsWindow = NbLinesOfThumbnailsUser;
			}
		}

		var nbLines = Mathf.CeilToInt(_gridThumbnails.Count/(float) NbColumnsOfThumbnailsWindow);
		if (AutoSize)
		{
			if (NbLinesOfThumbnailsWindow > nbLines)
			{
				NbLinesOfThumbnailsWindow = nbLines;
			}

			if (nbLines <= NbLinesOfThumbnailsWindow)
			{
				var nb = Mathf.CeilToInt(_gridThumbnails.Count/(float) NbLinesOfThumbnailsWindow);
				NbColumnsOfThumbnailsWindow = nb;
			}
		}


		// A dry pass that walks the window's slots from FirstLineOfThumbnails and counts the lines
		// that start inside the window. If the pass meets the selection, the flag clears.
		// Otherwise the window moves down one line and the pass repeats. If it runs past the last
		// thumbnail with the flag still set, as happens with no selection, it returns to the first
		// grid line and stops.
		var nbDisplayLines = 0;
		do
		{
			// counters
			var idx = FirstLineOfThumbnails*NbColumnsOfThumbnailsWindow;
			var yDraw = 0;
			while (yDraw < NbLinesOfThumbnailsWindow)
			{
				if (idx >= _gridThumbnails.Count)
				{
					if (!_isFirstDisplaySelectedItem)
					{
						break;
					}

					FirstLineOfThumbnails = 0;
					_isFirstDisplaySelectedItem = false;
					break;
				}

				if (SelectedIndex == idx)
				{
					_isFirstDisplaySelectedItem = false;
				}

				var xDraw = idx%NbColumnsOfThumbnailsWindow;
				if (xDraw == 0)
				{
					nbDisplayLines++;
				}
				if (xDraw == (NbColumnsOfThumbnailsWindow - 1))
				{
					yDraw++;
				}

				idx++;
			}

			if (_isFirstDisplaySelectedItem)
			{
				nbDisplayLines = 0;
				FirstLineOfThumbnails++;
			}
		} while (_isFirstDisplaySelectedItem);

		// Frame size from the final layout; nbDisplayLines keeps its count from the last pass.
		cadreWidth = NbColumnsOfThumbnailsWindow*(SizeThumbnail + SizeSeparator) - SizeSeparator;
		cadreHeight = nbDisplayLines*(SizeThumbnail + SizeName + SizeSeparator) - SizeSeparator;

		var xo = RectView.x + tabSpace;
		var yo = RectView.y + specialSpaceY + SizeSeparator;
		// Left and right justification leave room for the page button on that side; center splits
		// the free width.
		switch (JustifyH)
		{
			case JustifyStyle.left:
				xo += SizeButtonX + SizeSeparator;
				break;
			case JustifyStyle.center:
				xo += (w - cadreWidth - tabSpace - specialSpaceX)/2.0f;
				break;
			case JustifyStyle.right:
				xo += w - cadreWidth - SizeButtonX - SizeSeparator - specialSpaceX;
				break;
		}
		var rect1 = new Rect(xo, yo, cadreWidth, cadreHeight);

		// Draws a one-pixel frame around the thumbnails, leaving out the caption band.
		if (HasBackgroundPicto)
		{
			var rectT = new Rect(rect1.x - 3, rect1.y - 2, rect1.width + 6, rect1.height + 4 - SizeName);
			rectT.x--;
			rectT.y--;
			rectT.width += 2;
			rectT.height = 1;
			GUI.DrawTexture(rectT, _bg3A);
			rectT.y = rect1.yMax + 2 - SizeName;
			GUI.DrawTexture(rectT, _bg3A);
			rectT.y = rect1.y - 3;
			rectT.width = 1;
			rectT.height = rect1.height + 6 - SizeName;
			GUI.DrawTexture(rectT, _bg3A);
			rectT.x = rect1.xMax + 3;
			GUI.DrawTexture(rectT, _bg3A);
		}

		// True during the second half of each second; the page arrows alternate their style with
		// it.
		var updateAnimation = Time.time%1 > 0.5f;

		// counters
		int i = FirstLineOfThumbnails * NbColumnsOfThumbnailsWindow;
		int yLoop = 0;
		var xLoop = 0;
		
		// Walks every slot of the window, including empty slots past the last thumbnail.
		while (yLoop < NbLinesOfThumbnailsWindow)
		{
			var rect2 = new Rect(xo + xLoop*(SizeThumbnail + SizeSeparator),
				yo + yLoop*(SizeThumbnail + SizeSeparator + SizeName), SizeThumbnail, SizeThumbnail);
			
			if (i < _gridThumbnails.Count)
			{
				var showLastSelectedItem = Time.time % 1 > 0.5f;

				GUI.DrawTexture(rect2, _gridThumbnails[i]);
				
				// An invisible button over the thumbnail selects it and notifies the menu.
				if (GUI.Button(rect2, "", "upperlistTxt"))
				{
					SelectedIndex = i;
					MenuBase.ExecuteAction(NewGUIItemAction.GridSelectionChange, this);
				}

				// The selected thumbnail gets a 3-pixel outline that is drawn only in the first
				// half of each second, so it blinks.
				if (SelectedIndex == i)
				{
					if (showLastSelectedItem == false)
					{
						float lineWidth = showLastSelectedItem == false ? 3f : 1f;
						GUI.DrawTexture(new Rect(rect2.x, rect2.y, rect2.width, lineWidth), _bgGreen);
						GUI.DrawTexture(new Rect(rect2.x, rect2.yMax - lineWidth, rect2.width, lineWidth), _bgGreen);
						GUI.DrawTexture(new Rect(rect2.x, rect2.y, lineWidth, rect2.height), _bgGreen);
						GUI.DrawTexture(new Rect(rect2.xMax - lineWidth, rect2.y, lineWidth, rect2.height), _bgGreen);
					}
				}


				// Skin styles are shared, so when TextInside is set the font size and wrapping are
				// saved, changed for this label and restored right after.
				GUIStyle styleNormal = GUI.skin.FindStyle("upperTitleThumb");
				GUIStyle styleSelected = GUI.skin.FindStyle("upperTitleThumbSelected");
				GUIStyle styleTransparent = GUI.skin.FindStyle("upperTitleThumbTransparent");
				int normalFontSize = styleNormal.fontSize;
				int selectedFontSize = styleSelected.fontSize;
				int transparentFontSize = styleTransparent.fontSize;

				bool normalStyle = styleNormal.wordWrap;
				bool selectedStyle = styleSelected.wordWrap;
				bool transparentStyle = styleTransparent.wordWrap;
				
				if (TextInside)
				{
					styleNormal.fontSize = 16;
					styleSelected.fontSize = 16;
					styleTransparent.fontSize = 16;

					styleNormal.wordWrap = true;
					styleSelected.wordWrap = true;
					styleTransparent.wordWrap = true;
				}
				// With TextInside the caption is written over the thumbnail; otherwise it goes in
				// the SizeName band below it.
				var rect3 = TextInside ? rect2 : new Rect(rect2.x, rect2.yMax, rect2.width, SizeName);
				if (HasBackgroundText)
				{
					GUI.Label(rect3, _gridTexts[i], SelectedIndex == i ? "upperTitleThumbSelected" : "upperTitleThumb");
				}
				else
				{
					GUI.Label(rect3, _gridTexts[i], "upperTitleThumbTransparent");
				}
				
				if (TextInside)
				{
					styleNormal.fontSize = normalFontSize;
					styleSelected.fontSize = selectedFontSize;
					styleTransparent.fontSize = transparentFontSize;

					styleNormal.wordWrap = normalStyle;
					styleSelected.wordWrap = selectedStyle;
					styleTransparent.wordWrap = transparentStyle;
					
					
				}
			}

			// After the last column, wrap to the next line; xLoop becomes 0 after the increment
			// below.
			if (i%NbColumnsOfThumbnailsWindow == NbColumnsOfThumbnailsWindow - 1)
			{
				yLoop++;
				xLoop = -1;
			}
			i++;
			xLoop++;
		}

		// Previous-page button to the left of the frame. It steps back a full window, clamped at
		// 0, and is drawn as a plain label while the first line is shown.
		var rect4 = new Rect(rect1.x - SizeSeparator - SizeButtonX,
			rect1.y + (rect1.height - SizeSeparator - SizeButtonY)/2f - 4, SizeButtonX, SizeButtonY);
		if (FirstLineOfThumbnails > 0)
		{
			var name = !updateAnimation ? "newMenuButtons_PrevPageON" : "newMenuButtons_PrevPageOFF";
			if (GUI.Button(rect4, "", name))
			{
				FirstLineOfThumbnails -= NbLinesOfThumbnailsWindow;
				if (FirstLineOfThumbnails < 0)
				{
					FirstLineOfThumbnails = 0;
				}
			}
		}
		else
		{
			GUI.Label(rect4, "", "newMenuButtons_PrevPageOFF");
		}

		var rect5 = new Rect(rect1.xMax + SizeSeparator, rect1.y + (rect1.height - SizeSeparator - SizeButtonY)/2f - 4,
			SizeButtonX, SizeButtonY);
		// Next page is offered only while thumbnails remain past the window.
		if ((FirstLineOfThumbnails + NbLinesOfThumbnailsWindow)*NbColumnsOfThumbnailsWindow < _gridThumbnails.Count)
		{
			var name = !updateAnimation ? "newMenuButtons_NextPageON" : "newMenuButtons_NextPageOFF";
			if (GUI.Button(rect5, "", name))
			{
				FirstLineOfThumbnails += NbLinesOfThumbnailsWindow;
			}
		}
		else
		{
			GUI.Label(rect5, "", "newMenuButtons_NextPageOFF");
		}

		if (HasCells && nbLines > 1)
		{
			var iSelected = (FirstLineOfThumbnails/NbLinesOfThumbnailsWindow + 1) +
			                (FirstLineOfThumbnails%NbLinesOfThumbnailsWindow > 0 ? 1 : 0);
			var nbPages = (int) Mathf.Ceil(FirstLineOfThumbnails*NbColumnsOfThumbnailsWindow/
			                               (float) (NbColumnsOfThumbnailsWindow*NbLinesOfThumbnailsWindow)) +
			              (int) Mathf.Ceil((_gridThumbnails.Count - FirstLineOfThumbnails*NbColumnsOfThumbnailsWindow)/
			                               (float) (NbColumnsOfThumbnailsWindow*NbLinesOfThumbnailsWindow));
			cadreWidth = nbPages*(CCell + SizeSeparator) - SizeSeparator;
			var xb = X + CMargin + (w - cadreWidth)/2f;
			for (var p = 1; p <= nbPages; p++)
			{
				var rectP = new Rect(xb, RectView.yMax - SizeSeparator - CCell, CCell, CCell);
				xb += CCell + SizeSeparator;
				if (GUI.Button(rectP, "",
					p == iSelected ? "newMenuButtons_CellPageSelected" : "newMenuButtons_CellPageUnselected"))
				{
					FirstLineOfThumbnails += (p - iSelected)*NbLinesOfThumbnailsWindow;
				}
			}
		}
		// GUI.enabled is left true whatever it was before Display.
		GUI.enabled = true;
		if (!Active)
		{
			GUI.color = c;
		}

		return state;
	}

	/// <summary>
	/// Turns the base sizes into pixel sizes, then places RectView under the menu title. In Full
	/// mode it sizes the view to whole columns and centres it.
	/// </summary>
	public override void SetRectsOnResize()
	{
		base.SetRectsOnResize();

		var ratio = 1.0f;

		SizeThumbnail = Mathf.CeilToInt((CThumbnail*ratio));
		SizeSeparator = Mathf.CeilToInt((CSeparator*ratio));
		// Page buttons are half as wide as they are tall: 64 gives 32 by 64.
		SizeButtonX = Mathf.CeilToInt((CButton*ratio/2));
		SizeButtonY = Mathf.CeilToInt((CButton*ratio));
		SizeName = Mathf.CeilToInt((CName*ratio));

		// Without a laid-out menu background, only the pixel sizes are updated.
		if (MenuBase.RectBackground.width.Equals(0))
		{
			return;
		}

		var xr = Mathf.CeilToInt(X);
		if (JustifyH == JustifyStyle.center)
		{
			xr -= Mathf.CeilToInt(Width/2);
		}
		if (JustifyH == JustifyStyle.right)
		{
			xr -= Mathf.CeilToInt(Width);
		}
		var yb = Mathf.CeilToInt(MenuBase.RectBackground.y + Y + NewGUIMenuBase.CTitle + MenuBase.RectBackground.height -
		                         MenuBase.MenuHeight);
		var ww = Mathf.CeilToInt(Width);
		// A proportional width fills the gap between the neighbouring items, less the margins and
		// a quarter of a button width on each side. A fixed width is the Width fraction of the
		// background.
		if (SizeH == SizeStyle.Proportional)
		{
			var xMin = PreviousItem != null ? PreviousItem.RectView.xMax + CMargin : CMargin;
			var xMax = NextItem != null ? NextItem.RectView.x - CMargin : MenuBase.RectBackground.xMax - CMargin;
			xMin += SizeButtonX*0.25f;
			ww = Mathf.FloorToInt(xMax - SizeButtonX*0.25f - xMin);
			xr = Mathf.FloorToInt(xMin);
		}
		else
		{
			ww = Mathf.FloorToInt(MenuBase.RectBackground.width*Width);
		}

		_isFirstDisplaySelectedItem = true;
		switch (DisplayMode)
		{
			case DM.Full:
				// Say ww is 600. It fits floor(520/144) = 3 columns, so w = 432-16+64+32 = 512.
				// One user line gives h = 192, and 10 thumbnails in 4 rows add 48 for the page
				// cells, giving 240. The view is then centred at (600-512)/2 = 44 from X.
				var nbColumnsOfThumbnails =
					Mathf.FloorToInt(Mathf.Floor((ww - SizeButtonX*2f - SizeSeparator*2f + SizeSeparator)/
					                             (SizeThumbnail + SizeSeparator)));
				var w = Mathf.CeilToInt(nbColumnsOfThumbnails*(SizeThumbnail + SizeSeparator) - SizeSeparator + SizeButtonX*2 +
				                        SizeSeparator*2);
				var h = Mathf.CeilToInt(NbLinesOfThumbnailsUser*(SizeThumbnail + SizeName + SizeSeparator) + SizeSeparator);
				var nbRows = Mathf.CeilToInt(_gridThumbnails.Count/(float) nbColumnsOfThumbnails);
				if (nbRows > 0)
				{
					h += nbRows > 1 ? (CSeparator + CCell) : 0;
					// Keeps the first shown line within the rows that exist.
					if (nbRows <= FirstLineOfThumbnails)
					{
						FirstLineOfThumbnails = nbRows - 1;
					}
				}
				xr = Mathf.FloorToInt((ww - w)/2f);
				RectView.Set(xr + X, yb, w, h);
				break;
			case DM.Mini:
				RectView.Set(xr, yb, ww, Height);
				break;
		}
	}

	/// <summary>
	/// Same step as the previous-page button; returns false when already at the top.
	/// </summary>
	public bool DecreasePageOfThumbnails()
	{
		if (FirstLineOfThumbnails == 0)
		{
			return false;
		}
		FirstLineOfThumbnails -= NbLinesOfThumbnailsWindow;
		if (FirstLineOfThumbnails < 0)
		{
			FirstLineOfThumbnails = 0;
		}

		return true;
	}

	public bool IncreasePageOfThumbnails()
	{
		// Same test as the next-page button, using the column and line counts from the last
		// Display.
		if ((FirstLineOfThumbnails + NbLinesOfThumbnailsWindow)*NbColumnsOfThumbnailsWindow >= _gridThumbnails.Count)
		{
			return false;
		}
		FirstLineOfThumbnails += NbLinesOfThumbnailsWindow;
		return true;
	}

	public int GetThumbnailIndex(string name)
	{
		// Returns the first exact title match, or -1.
		for (var i = 0; i < _gridTexts.Count; i++)
		{
			if (_gridTexts[i].Equals(name))
			{
				return i;
			}
		}
		return -1;
	}

	/// <summary>
	/// Ajout de donnees d'illustration de la grille
	/// </summary>
	/// <param name="moduleName"></param>
	/// <param name="thumbnails"></param>
	/// <param name="titles"></param>
	/// <param name="filenames"></param>
	public void SetThumbnails(string moduleName, Texture2D[] thumbnails, string[] titles, string[] filenames)
	{
		// All lists are cleared together so entries stay index-aligned. titles and filenames must
		// be at least as long as thumbnails.
		_gridData.Clear();
		_gridThumbnails.Clear();
		_gridTexts.Clear();
		_gridFileNames.Clear();
		_gridIds.Clear();
		_gridCustomizables.Clear();
		_gridBrands.Clear();

		ModuleName = moduleName;

		for (var i = 0; i < thumbnails.Length; i++)
		{
			_gridThumbnails.Add(thumbnails[i]);
			_gridTexts.Add(titles[i]);
			_gridFileNames.Add(filenames[i]);
		}
		// With no selection, the next Display returns to the first grid line.
		SelectedIndex = -1;
	}

	/// <summary>
	/// Id-based variant. File names stay empty, so SelectedItemFileName cannot be used after it.
	/// </summary>
	public void SetThumbnails(string moduleName, Texture2D[] thumbnails, string[] titles, int[] ids)
	{
		_gridData.Clear();
		_gridThumbnails.Clear();
		_gridTexts.Clear();
		_gridFileNames.Clear();
		_gridIds.Clear();
		_gridCustomizables.Clear();
		_gridBrands.Clear();

		ModuleName = moduleName;

		for (var i = 0; i < thumbnails.Length; i++)
		{
			_gridThumbnails.Add(thumbnails[i]);
			_gridTexts.Add(titles[i]);
			_gridIds.Add(ids[i]);
		}
		SelectedIndex = -1;
	}

	public void SetThumbnailsFromModule(string module)
	{
		ModuleToConfigure = module;
		_gridData.Clear();
		_gridThumbnails.Clear();
		_gridTexts.Clear();
		_gridFileNames.Clear();
		_gridIds.Clear();
		_gridCustomizables.Clear();
		_gridBrands.Clear();
		// Requires the owning menu to be a NewGUIMenuGrid whose configured object carries ObjData.
		var lib = (MenuBase as NewGUIMenuGrid).GameObjectToConfigure.GetComponent<ObjData>().ObjectModel.GetLibrary();

		var usrLang = PlayerPrefs.GetString("language");

		var l = 0;
		// Collects the colours, textures and materials of every standard submodule whose type
		// equals module, with captions in the language saved in PlayerPrefs. Colours store their
		// caption as the file name, while textures and materials store their file path. No ids are
		// added, so SelectedId stays -1.
		foreach (var modules in lib.GetModulesList())
		{
			foreach (var subModule in modules.GetStandardModuleList())
			{
				foreach (var color in subModule.GetColorsList())
				{
					if (color.GetColorType().Equals(module))
					{
						_gridData.Add(color);
						_gridThumbnails.Add(color.GetThumbnail());
						_gridTexts.Add(color.GetText(usrLang));
						_gridFileNames.Add(color.GetText(usrLang));
						l++;
					}
				}
				

                foreach( var texture in subModule.GetTexturesList()) {
                    if( texture.GetTextureType().Equals( module)) {
                        _gridData.Add( texture);
                        _gridThumbnails.Add( texture.GetThumbnail());
                        _gridTexts.Add( texture.GetText(usrLang));
                        _gridFileNames.Add( texture.GetFilePath());
                        l++;
                    }
                }

                foreach( var material in subModule.GetMaterialsList()) {
                    if( material.GetMaterialType().Equals( module)) {
                        _gridData.Add( material);
                        _gridThumbnails.Add( material.GetThumbnail());
                        _gridTexts.Add( material.GetText(usrLang));
                        _gridFileNames.Add( material.GetFilePath());
                        l++;
                    }
                }
                // l accumulates across submodules, so each log shows a running total.
                Debug.Log("Added materials: " + l);
			}
		}
		SelectedIndex = -1;
	}

	#endregion
}
