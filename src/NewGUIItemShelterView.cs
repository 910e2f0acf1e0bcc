/*
 * Draws the shelter designer's horizontal strip of elements inside RectView and turns mouse input
 * into edits of FuncSD.Shelter: selecting, dragging along Z, moving the left and right limits,
 * toggling locks between neighbouring "b" elements, and inserting or removing elements. Update
 * handles press, drag and release through Zalnorel.Global.PC.In. Display draws with IMGUI and
 * fires the buttons, and LateUpdate records whether a press began on one of the buttons registered
 * by the last Display pass. Element positions are kept in 3D Z units (PosZ3D) and converted to
 * pixels through RatioScreen, while a dragged element pushes or pulls its neighbours through
 * DetectMoveElementRecurse before geometry is refreshed. Selection is shared through
 * ShelterElementSelectedIndex, where 0 and up are element indices and the CELEM_ constants mark a
 * limit or no selection; InitFrontMenuGrid is the common path that changes it and opens the lower
 * grid menu.
 */
using System.Collections.Generic;
using UnityEngine;

public class NewGUIItemShelterView : NewGUIItemBase
{
	/// <summary>
	/// The `as` cast yields null when the configured function is not a Function_ShelterDesigner;
	/// among the methods here, only ApplyPosZ3DToPosZ2D and FixHeightView test for that before
	/// using it.
	/// </summary>
	protected Function_ShelterDesigner FuncSD { get { return MenuBase.FunctionToConfigure as Function_ShelterDesigner; } }

	public Texture2D Pictogram;

	// Marge autour de la fenêtre
	private static int CMargin = NewGUIMenuShelterDesigner.CMargin * 2;
	// Titre de la fenêtre
	private static int CTitle = NewGUIMenuBase.CTitle;
	// Outline autour des panels
	private static int CElementOutlineDepth = 2;
	// Centre des flèches d'ajout d'un panel
	private static int CButtonWidth = 32;
	/// <summary>
	/// The button size is used for every DisplayButton rect and the lock toggles. It is also the
	/// unit for offsets, so the remove, add and close-all buttons sit a whole number of button
	/// widths from an element's edge.
	/// </summary>
	private static int CButtonHeight = 32;
	// Largeur des fronts
	private static int CFrontWidth = 20;
	// Hauteur de la grille
	private static int CElementHeight = 100;
	// Ratio de hauteur des panneaux
	private static int CElementRatioHeight = 10;
	/// <summary>
	/// Size of the limit images drawn by DisplayLimit. The left image is drawn so that it ends at
	/// the left limit's PosZ2D, and the right image starts at the right limit's PosZ2D.
	/// </summary>
	private static int CTexLimitWidth = 75;
	private static int CTexLimitHeight = 75;

	// Texture des boutons
	private static Texture2D _texLimitRightActive = null;
	/// <summary>
	/// The textures are static and loaded once by the first Start. _texLimitRightActive doubles as
	/// the "already loaded" flag.
	/// </summary>
	private static Texture2D _texLimitLeftActive = null;
	private static Texture2D _texMinusActive = null;
	private static Texture2D _texPlusActive = null;
	private static Texture2D _texLockActive = null;
	private static Texture2D _texLimitRightIdle = null;
	private static Texture2D _texLimitLeftIdle = null;
	private static Texture2D _texMinusIdle = null;
	private static Texture2D _texPlusIdle = null;
	private static Texture2D _texLockIdle = null;

	private static Texture2D _texShelterCloseAllActive = null;
	private static Texture2D _texShelterCloseAllIdle = null;

	// Liste des rects sur lesquels on a cliqué, sert pour savoir si un click sur UI a lieu sur une rect de la vue
	private readonly List<Rect> _rectButtons = new List<Rect>();
	/// <summary>
	/// LateUpdate sets this on the press frame to whether the cursor was on any rect in
	/// _rectButtons, and resets it to true on release. While it is false, DisplayButton neither
	/// highlights nor fires, and DisplayLimit does not fire.
	/// </summary>
	private bool _validClick = true;

	/// <summary>
	/// Pixel height of the view. FixHeightView recomputes it from the tallest element, and
	/// SetRectsOnResize copies it into RectView.
	/// </summary>
	private int _heightView = CElementHeight;
	public int HeightView
	{
		get { return _heightView;}
		set { _heightView = value; }
	}

	/// <summary>
	/// Cleared on each Layout event and set by any button that acts. Later buttons, the
	/// element-click selection at the end of Display, and the deselect test in Update all check it,
	/// so one click triggers at most one action.
	/// </summary>
	public bool ShelterElementSelectedButton = false;
	/// <summary>
	/// Set in Display when a limit image is clicked, and CELEM_NONE otherwise. InitFrontMenuGrid
	/// sets it equal to the new selection so that the limit-to-selection step at the end of Display
	/// does nothing in that pass.
	/// </summary>
	public int ShelterElementSelectedLimit = CELEM_NONE;

	/// <summary>
	/// All the non-element markers are negative. A test of `&gt;= 0` therefore means "an element is
	/// selected", and `&gt; CELEM_NONE` also accepts the two limits.
	/// </summary>
	public const int CELEM_NONE			= -10;
	public const int CELEM_LEFTLIMIT	= -2;
	public const int CELEM_RIGHTLIMIT	= -1;
	public const int CELEM_FIRSTELEMENT	= 0;

	private int _shelterElementSelectedIndex = CELEM_NONE;
	public int ShelterElementSelectedIndex
	{
		get { return _shelterElementSelectedIndex; }
		// The setter also stores the cursor x as the drag origin, so a drag that follows a
		// selection change measures its distance from the moment of selection.
		set
		{
			_shelterElementSelectedIndex = value;
			_pos2dZ = (int)Zalnorel.Global.PC.In.GetCursorPos().x;
		}
	}

	/// <summary>
	/// Shelter count at the last release, add or remove. Together with
	/// _shelterElementSelectedIndexOld it lets the release handler tell a plain re-click on the
	/// same element, which deselects, from a click that changed the list.
	/// </summary>
	private int _shelterElementCountOld = 0;
	/// <summary>
	/// Incremented every Update and reset to 0 in a Layout pass whenever the selection differs from
	/// _shelterElementSelectedIndexOld. The remove and size buttons require it to be above 0, so
	/// the click that selects an element cannot also press a button that appears under the cursor.
	/// </summary>
	private int _shelterElementSelectedFrame = 0;
	/// <summary>
	/// Cursor x in pixels at the start of the drag or at the last drag step that moved. Update
	/// subtracts it from the current x to get each step's distance.
	/// </summary>
	private int _pos2dZ = 0;
	/// <summary>
	/// The element selection saved when a limit becomes selected, restored by Update on release.
	/// </summary>
	private int _shelterElementSelectedIndexLast = CELEM_NONE;
	private int _shelterElementSelectedIndexOld = CELEM_NONE;
	/// <summary>
	/// Set when a press starts a drag over the view, and cleared on a release over the view.
	/// </summary>
	private bool _movingElement = false;
	/// <summary>
	/// Recursion state for DetectMoveElementRecurse. Push calls raise it, so nested calls see 1 or
	/// more and skip the correction block. Correction calls lower it, so nested calls see -1 and
	/// skip the push block. At the top level it is 0 and both blocks run.
	/// </summary>
	private int _detectMoveElementCBCount = 0;
	/// <summary>
	/// Bit mask of element sizes, one bit `1 &lt;&lt; Size` each. A neighbour is pushed directly
	/// only if its size bit is set. Example: a start element of Size 2 seeds 0b100, so a Size 2
	/// neighbour can be pushed and a Size 3 neighbour (0b1000) cannot.
	/// </summary>
	private int _detectMoveElementCBSizes = 0;

	/// <summary>
	/// Pixels per 3D Z unit. With CElementHeight at 100 this is 40, so a 20 px drag moves 0.5
	/// units, and PosZ3D 2.5 maps to 100 px from the view centre.
	/// </summary>
	private float RatioScreen
	{
		get { return CElementHeight / 2.5f; }
	}

	public override void Awake()
	{
		base.Awake();

		CMargin = Mathf.FloorToInt(NewGUIMenuShelterDesigner.CMargin * 2 * UsefullData.GlobalDisplayRatio);
		CTitle = Mathf.FloorToInt(NewGUIMenuBase.CTitle * UsefullData.GlobalDisplayRatio);
		CElementOutlineDepth = Mathf.FloorToInt(2 * UsefullData.GlobalDisplayRatio);
		CButtonWidth = Mathf.FloorToInt(32 * UsefullData.GlobalDisplayRatio);
		CButtonHeight = Mathf.FloorToInt(32 * UsefullData.GlobalDisplayRatio);
		CFrontWidth = Mathf.FloorToInt(20 * UsefullData.GlobalDisplayRatio);
		CElementHeight = Mathf.FloorToInt(100 * UsefullData.GlobalDisplayRatio);
		CElementRatioHeight = Mathf.FloorToInt(10 * UsefullData.GlobalDisplayRatio);
		CTexLimitWidth = Mathf.FloorToInt(75 * UsefullData.GlobalDisplayRatio);
		CTexLimitHeight = Mathf.FloorToInt(75 * UsefullData.GlobalDisplayRatio);

		// Going through the property also captures the current cursor x as the drag origin.
		ShelterElementSelectedIndex = CELEM_NONE;
		_shelterElementSelectedIndexLast = CELEM_NONE;
	}

	public override void Start()
	{
		base.Start();

		// The textures are static, so later instances skip the loads once the first texture is
		// set.
		if (_texLimitRightActive != null)
			return;
		_texLimitRightActive = Resources.Load<Texture2D>("ShelterDesigner/Designer_BUTEErouge_active");
		_texLimitLeftActive = Resources.Load<Texture2D>("ShelterDesigner/Designer_BUTEEvert_active");
		_texMinusActive = Resources.Load<Texture2D>("ShelterDesigner/Designer_DELETE_active");
		_texPlusActive = Resources.Load<Texture2D>("ShelterDesigner/Designer_ADD_active");
		// When an element's LockedToNext is true, the lock toggle draws _texLockActive; otherwise
		// it draws _texLockIdle.
		_texLockActive = Resources.Load<Texture2D>("ShelterDesigner/Designer_LOCK_idle");
		_texLimitRightIdle = Resources.Load<Texture2D>("ShelterDesigner/Designer_BUTEErouge_idle");
		_texLimitLeftIdle = Resources.Load<Texture2D>("ShelterDesigner/Designer_BUTEEvert_idle");
		_texMinusIdle = Resources.Load<Texture2D>("ShelterDesigner/Designer_DELETE_idle");
		_texPlusIdle = Resources.Load<Texture2D>("ShelterDesigner/Designer_ADD_idle");
		_texLockIdle = Resources.Load<Texture2D>("ShelterDesigner/Designer_UNLOCK_idle");

		_texShelterCloseAllActive = Resources.Load<Texture2D>("ShelterDesigner/Designer_RESET_active");
		_texShelterCloseAllIdle = Resources.Load<Texture2D>("ShelterDesigner/Designer_RESET_idle");
	}

	public override void Update()
	{
		base.Update();
		// This counter lets the buttons in Display know at least one Update has run since the
		// selection last changed.
		_shelterElementSelectedFrame++;

		// The 3D limit objects follow the menu's GUI visibility, so they vanish together with the
		// view.
		if (FuncSD.SELimitLeft.go3D != null)
			FuncSD.SELimitLeft.go3D.SetActive(MenuBase.DisplayGUI);
		if (FuncSD.SELimitRight.go3D != null)
			FuncSD.SELimitRight.go3D.SetActive(MenuBase.DisplayGUI);
		FuncSD.ApplyPosZ3DToOpening();

		// Frames without a fresh press continue an existing drag. The press frame itself only
		// records the drag origin, so no movement happens on the frame of the click.
		if (!Zalnorel.Global.PC.In.Click1Down())
		{
			if (_movingElement)
			{
				if (Zalnorel.Global.PC.In.Click1Hold())
				{
					// Both limits (-2, -1) and real elements pass this test; only CELEM_NONE is
					// excluded.
					if (ShelterElementSelectedIndex > CELEM_NONE)
					{
						int pos2dZNew = (int)Zalnorel.Global.PC.In.GetCursorPos().x;
						int diff2DZ = pos2dZNew - _pos2dZ;
						if (diff2DZ != 0)
						{
							// Clearing the old index makes the release after a drag differ from
							// the current selection, so Update does not treat the drag as a
							// re-click and deselect.
							_shelterElementSelectedIndexOld = CELEM_NONE;
							_shelterElementCountOld = FuncSD.Shelter.Count;

							if (ShelterElementSelectedIndex == CELEM_LEFTLIMIT)
							{
								ShelterElement shelterElementFirst;
								shelterElementFirst = FuncSD.GetShelterLeftObject();
								float currentPosZ3DLeftLimit = FuncSD.SELimitLeft.PosZ3D;
								float currentPosZ3DLeft = shelterElementFirst.PosZ3D;
								// Left limit: the pixel step is converted to Z units and shrunk so
								// the limit cannot pass the first element. Example: limit at -5,
								// first element at -4, step +1.5 gives -3.5 > -4, so the step
								// loses 0.5 and becomes 1.0, leaving the limit at -4. Moving left
								// is not bounded here.
								float shelterElementNextPosZ3D = diff2DZ / RatioScreen;
								if (currentPosZ3DLeftLimit + shelterElementNextPosZ3D > currentPosZ3DLeft)
									shelterElementNextPosZ3D -= (currentPosZ3DLeftLimit - currentPosZ3DLeft + shelterElementNextPosZ3D);
								// For the left limit, the bounding box centre moves along with
								// PosZ3D.
								FuncSD.SELimitLeft.BBox.center += new Vector3(0, 0, shelterElementNextPosZ3D);
								FuncSD.SELimitLeft.PosZ3D += shelterElementNextPosZ3D;
								FuncSD.ApplyPosZ3DToGeometry();
							}
							else
							if (ShelterElementSelectedIndex == CELEM_RIGHTLIMIT)
							{
								ShelterElement shelterElementLast;
								shelterElementLast = FuncSD.GetShelterRightObject();
								float currentPosZ3DRightLimit = FuncSD.SELimitRight.PosZ3D;
								// The right edge of the last element is its PosZ3D plus its depth,
								// except that a last element of type "f" counts as zero width. The
								// step is shrunk so the right limit never goes left of that edge,
								// mirroring the left-limit case.
								float currentPosZ3DRight = shelterElementLast.PosZ3D + (FuncSD.Shelter[FuncSD.Shelter.Count - 1].Type.Equals("f") ? 0 : FuncSD.Shelter[FuncSD.Shelter.Count - 1].BBox.size.z);
								float shelterElementNextPosZ3D = diff2DZ / RatioScreen;
								if (currentPosZ3DRightLimit + shelterElementNextPosZ3D < currentPosZ3DRight)
									shelterElementNextPosZ3D -= (currentPosZ3DRightLimit - currentPosZ3DRight + shelterElementNextPosZ3D);
								FuncSD.SELimitRight.PosZ3D += shelterElementNextPosZ3D;
								FuncSD.ApplyPosZ3DToGeometry();
							}
							else
							{
								// DetectMoveElement returns the part of the step that could not be
								// applied. A result different from the request means something
								// moved, so the pixel layout is rebuilt from the new Z positions.
								float shelterElementNextPosZ3D = diff2DZ / RatioScreen;
								if (DetectMoveElement(ShelterElementSelectedIndex, shelterElementNextPosZ3D) != shelterElementNextPosZ3D)
								{
									ApplyPosZ3DToPosZ2D();
								}
							}

							// The origin advances by the full pixel step even when the move was
							// clamped. Dragging back therefore starts moving again at once,
							// instead of first paying back the clamped distance.
							_pos2dZ = pos2dZNew;
						}
					}
				}
			}
		}
		else
		{
			if (IsCursorOnGUI())
			{
				bool validClick = true;
				// With an element selected, a press must land inside that element's box to start a
				// drag. With no selection or a limit selected, any press on the view starts one.
				if (ShelterElementSelectedIndex >= 0)
				{
					ShelterElement shelterElement = FuncSD.Shelter[ShelterElementSelectedIndex];
					// Element height grows with Size. With a display ratio of 1 and Size 3 it is
					// 100 + 3 × 10 = 130 px, measured up from the bottom of RectView minus
					// CMargin.
					int height = Mathf.CeilToInt(CElementHeight + shelterElement.Size * CElementRatioHeight);
					Rect rectElement = new Rect(
						shelterElement.PosZ2D + 2,
						RectView.yMax - CMargin - height + 2,
						shelterElement.WidthZ2D - CElementOutlineDepth * 2,
						height - CElementOutlineDepth * 2);

					validClick = Zalnorel.Global.PC.In.CursorOnUI(rectElement);
				}
				if (validClick)
				{
					_pos2dZ = (int)Zalnorel.Global.PC.In.GetCursorPos().x;
					_movingElement = true;
				}
			}
		}

		if (Zalnorel.Global.PC.In.Click1Up())
		{
			if (IsCursorOnGUI())
			{
				// After a limit drag, the element selection saved in
				// _shelterElementSelectedIndexLast comes back.
				if (ShelterElementSelectedIndex == CELEM_RIGHTLIMIT || ShelterElementSelectedIndex == CELEM_LEFTLIMIT)
					ShelterElementSelectedIndex = _shelterElementSelectedIndexLast;

				// A release on the same element as the previous release, with no button action and
				// no change in element count, counts as a re-click. It clears the selection and
				// closes the lower menu.
				if (!ShelterElementSelectedButton && ShelterElementSelectedIndex == _shelterElementSelectedIndexOld && FuncSD.Shelter.Count == _shelterElementCountOld)
				{
					_shelterElementSelectedIndexOld = ShelterElementSelectedIndex;
					ShelterElementSelectedIndex = CELEM_NONE;
					if (MenuBase.LowerMenu != null)
						MenuBase.LowerMenu.ExecuteAction(NewGUIItemAction.MenuClose, null);
				}
				else
				{
					_shelterElementSelectedIndexOld = ShelterElementSelectedIndex;
				}

				// Updated on every release over the view, so the next re-click test compares
				// against this click's list size.
				_shelterElementCountOld = FuncSD.Shelter.Count;
				_movingElement = false;
			}
		}
	}

	public override void LateUpdate()
	{
		base.LateUpdate();

		if (Zalnorel.Global.PC.In.Click1Down())
		{
			// This is recorded after Display has registered this frame's button rects, so a press
			// that starts off every button disables the buttons until release.
			_validClick = Zalnorel.Global.PC.In.CursorOnUIs(_rectButtons.ToArray());
		}
		else if (Zalnorel.Global.PC.In.Click1Up())
		{
			_validClick = true;
		}
	}

	public override bool Display()
	{
		// The button flag is cleared only on Layout, so a button that fires in the Layout pass
		// keeps blocking other actions for the remaining events of that GUI cycle. Display always
		// returns false.
		if (Event.current.type == EventType.Layout)
			ShelterElementSelectedButton = false;

		// Locals
		int idxElementSelected = CELEM_NONE;

		// ShelterElement boxes
		for (int i = 0; i < FuncSD.Shelter.Count; i++)
		{
			ShelterElement shelterElement = FuncSD.Shelter[i];
			// Elements without a 3D object are neither drawn nor clickable.
			if (shelterElement.go3D != null)
			{
				int height = Mathf.CeilToInt(CElementHeight + shelterElement.Size * CElementRatioHeight);

				// Front and colored under shelterelement
				if (DisplayElementBox(
					shelterElement.PosZ2D,
					shelterElement.WidthZ2D + (i <= FuncSD.Shelter.Count ? CElementOutlineDepth : 0),
					height,
					ShelterElementSelectedIndex == i, true))
				{
					// A click on a box that is not yet selected is only remembered here. It is
					// applied at the end of Display, and only if no button consumed the same
					// click.
					if (ShelterElementSelectedIndex != i)
						idxElementSelected = i;
				}
			}
		}

		// ShelterElement outlines
		for (int i = 0; i < FuncSD.Shelter.Count; i++)
		{
			// Outlines are drawn in a second loop, after every box, so no neighbour's fill covers
			// them.
			ShelterElement shelterElement = FuncSD.Shelter[i];
			if (shelterElement.go3D != null)
			{
				int height = Mathf.CeilToInt(CElementHeight + shelterElement.Size * CElementRatioHeight);

				// Front and colored under shelterelement
				DisplayElementOutline(
					shelterElement.PosZ2D,
					shelterElement.WidthZ2D + (i <= FuncSD.Shelter.Count ? CElementOutlineDepth : 0),
					height,
					false, true);
			}
		}

		// The selected box is drawn once more after the outlines, so its highlight sits on top.
		// The index range check guards against a selection left beyond a shortened list.
		if (ShelterElementSelectedIndex >= 0 && ShelterElementSelectedIndex <= FuncSD.Shelter.Count - 1)
		{
			ShelterElement shelterElement = FuncSD.Shelter[ShelterElementSelectedIndex];
			int height = Mathf.CeilToInt(CElementHeight + shelterElement.Size * CElementRatioHeight);
			DisplayElementBox(
				shelterElement.PosZ2D,
				shelterElement.WidthZ2D + (ShelterElementSelectedIndex <= FuncSD.Shelter.Count ? CElementOutlineDepth : 0),
				height,
				true, true);
		}

		// The limits are neither drawn nor clickable when FuncSD's GameObject name starts with
		// "Cintre". ShelterElementSelectedLimit then keeps whatever value it had.
		if (!FuncSD.name.StartsWith("Cintre"))
		{
			ShelterElementSelectedLimit = CELEM_NONE;

			// Left limit
			if (DisplayLimit(FuncSD.SELimitLeft.PosZ2D - CTexLimitWidth, CTexLimitWidth, CTexLimitHeight, _texLimitLeftIdle, _texLimitLeftActive))
				ShelterElementSelectedLimit = CELEM_LEFTLIMIT;

			// Right limit
			if (DisplayLimit(FuncSD.SELimitRight.PosZ2D, CTexLimitWidth, CTexLimitHeight, _texLimitRightIdle, _texLimitRightActive))
				ShelterElementSelectedLimit = CELEM_RIGHTLIMIT;
		}

		// Left/Right locked displays
		if (!FuncSD.IsGenerating && !FuncSD.name.StartsWith("Cintre"))
		{
			// One lock toggle is drawn at each boundary between two adjacent "b" elements, centred
			// on the right edge of the left one at half its height.
			for (int i = 0; i < FuncSD.Shelter.Count - 1; i++)
			{
				ShelterElement shelterElement = FuncSD.Shelter[i];
				ShelterElement shelterElement2 = FuncSD.Shelter[i + 1];
				if (shelterElement.Type.Equals("b") && shelterElement2.Type.Equals("b"))
				{
					int heightButton = Mathf.CeilToInt(CElementHeight + shelterElement.Size * CElementRatioHeight);
					Rect rectButtonSizeM = new Rect(
						shelterElement.PosZ2D + shelterElement.WidthZ2D - CButtonWidth / 2f - 3,
						RectView.yMax - heightButton / 2f - CButtonHeight / 2f,
						CButtonWidth, CButtonHeight);

					// The toggle is shown while the pair is unlocked, or while it is locked and
					// the left element's Opening is about 1.
					if (!shelterElement.LockedToNext || Mathf.Approximately(shelterElement.Opening, 1.0f))
					{
						GUI.DrawTexture(rectButtonSizeM, shelterElement.LockedToNext ? _texLockActive : _texLockIdle);
						// The toggle fires only in the Layout event, so one press flips the lock
						// once even though Display runs for several events.
						if (Zalnorel.Global.PC.In.CursorOnUI(rectButtonSizeM) && Zalnorel.Global.PC.In.Click1Down() && Event.current.type == EventType.Layout)
						{
							shelterElement.LockedToNext = !shelterElement.LockedToNext;
							// The two flags are kept mirrored, so the pair is locked from both
							// sides or from neither.
							shelterElement2.LockedToPrevious = shelterElement.LockedToNext;
							if (shelterElement.LockedToNext)
							{
								// Clamp on 1 openingDiff
								float openingLocked = Mathf.Clamp(shelterElement.Opening, 0, 1);
								float openingDiff = shelterElement.Opening - openingLocked;
								shelterElement.Opening = openingLocked;
								for (int j = i + 1; j < FuncSD.Shelter.Count; j++)
								{
									ShelterElement shelterElement3 = FuncSD.Shelter[j];
									if (shelterElement3.LockedToNext)
									{
										float openingLockedJ = Mathf.Clamp(shelterElement3.Opening + openingDiff, 0, 1);
										openingDiff = shelterElement3.Opening + openingDiff - openingLockedJ;
										shelterElement3.Opening = openingLockedJ;
									}
									else
									{
										shelterElement3.Opening = shelterElement3.Opening + openingDiff;
										break;
									}
								}

								// The shelter is regenerated as a coroutine on FuncSD. The button
								// sections below are skipped while FuncSD.IsGenerating is true.
								FuncSD.StartCoroutine(FuncSD.Generate(false));
							}
							ShelterElementSelectedButton = true;
						}
					}
				}
			}
		}

		// The list is refilled by the DisplayButton calls that follow, ready for LateUpdate's
		// press test.
		_rectButtons.Clear();

		// Any change of selection restarts the frame counter, which blocks the selection-dependent
		// buttons until the next Update.
		if (Event.current.type == EventType.Layout)
			if (ShelterElementSelectedIndex != _shelterElementSelectedIndexOld)
				_shelterElementSelectedFrame = 0;

		// Remove buttons for changing below and bottom displays
		if (!FuncSD.IsGenerating)
		{
			int bloctotal = 0;
			foreach (ShelterElement shelterElement in FuncSD.Shelter)
				if (shelterElement.Type.Equals("b"))
					bloctotal++;
			// Since bloctotal can never exceed the count, remove buttons appear only when the
			// shelter has more than one element, and only above a selected first or last element.
			if (FuncSD.Shelter.Count > 1 || bloctotal > 1)
			{
				// ShelterElement left
				if (ShelterElementSelectedIndex == CELEM_FIRSTELEMENT)
				{
					ShelterElement shelterElement = FuncSD.Shelter[0];
					int heightButton = Mathf.CeilToInt(CElementHeight + shelterElement.Size * CElementRatioHeight);
					Rect rectButtonLess = new Rect(
						shelterElement.PosZ2D + (shelterElement.WidthZ2D - CButtonWidth) / 2f,
						RectView.yMax - CMargin - CButtonHeight * 1f / 3f - heightButton,
						CButtonWidth, CButtonHeight);
					if (DisplayButton(rectButtonLess, _texMinusIdle, _texMinusActive) && !ShelterElementSelectedButton && _shelterElementSelectedFrame > 0)
					{
						int idxElement = ShelterElementSelectedIndex;
						// After removal, the selection moves to the previous index. When index 0
						// is removed, the following InitFrontMenuGrid(0) selects the element that
						// moved into slot 0.
						RemoveElement(idxElement);
						if (idxElement > 0)
							idxElement--;
						else
							ShelterElementSelectedIndex = CELEM_NONE;
						InitFrontMenuGrid(idxElement);
						// Removing an element can change the tallest size, so the view and menu
						// heights are recomputed.
						FixHeightView();
						ShelterElementSelectedButton = true;
					}
				}
				// ShelterElement right
				if (ShelterElementSelectedIndex == FuncSD.Shelter.Count - 1)
				{
					ShelterElement shelterElement = FuncSD.Shelter[FuncSD.Shelter.Count - 1];
					int heightButton = Mathf.CeilToInt(CElementHeight + shelterElement.Size * CElementRatioHeight);
					Rect rectButtonLess = new Rect(
						shelterElement.PosZ2D + (shelterElement.WidthZ2D - CButtonWidth) / 2f,
						RectView.yMax - CMargin - CButtonHeight * 1f / 3f - heightButton,
						CButtonWidth, CButtonHeight);
					if (DisplayButton(rectButtonLess, _texMinusIdle, _texMinusActive) && !ShelterElementSelectedButton && _shelterElementSelectedFrame > 0)
					{
						int idxElement = ShelterElementSelectedIndex;
						RemoveElement(idxElement);
						if (idxElement > 0)
							idxElement--;
						else
							ShelterElementSelectedIndex = CELEM_NONE;
						InitFrontMenuGrid(idxElement);
						FixHeightView();
						ShelterElementSelectedButton = true;
					}
				}
			}
		}

		// Add button for front
		if (!FuncSD.IsGenerating)
		{
			// Add buttons for type "f" appear only when facade files exist and the selected
			// element is the first or last one and of type "b".
			if (FuncSD.FacadesFileNames.Count > 0)
			{
				if (ShelterElementSelectedIndex == 0)
				{
					ShelterElement shelterElement = FuncSD.Shelter[ShelterElementSelectedIndex];
					int heightButton = Mathf.CeilToInt(CElementHeight + shelterElement.Size * CElementRatioHeight);

					// The preview slot and plus button sit three button widths left of the first
					// element.
					int pos2dX = Mathf.CeilToInt(-CButtonWidth * 3);
					if (shelterElement.Type.Equals("b"))
					{
						bool display = DisplayElementBox(
							shelterElement.PosZ2D + pos2dX + (CButtonWidth - CFrontWidth) / 2,
							CFrontWidth,
							heightButton,
							false, false);
						DisplayElementOutline(
							shelterElement.PosZ2D + pos2dX + (CButtonWidth - CFrontWidth) / 2,
							CFrontWidth,
							heightButton,
							false, false);
						Rect rectButtonMore = new Rect(
							shelterElement.PosZ2D + pos2dX,
							RectView.yMax - CMargin - (heightButton + CButtonWidth) / 2f,
							CButtonWidth, CButtonHeight);
						if ((display | DisplayButton(rectButtonMore, _texPlusIdle, _texPlusActive, shelterElement.LockedToPrevious)) && !ShelterElementSelectedButton)
						{
							int idxElement = ShelterElementSelectedIndex;
							// The new "f" element is inserted before the selected element and
							// copies its Name and Size, with style 1.
							AddElement(idxElement, shelterElement.Name, "f", shelterElement.Size, 1);
							InitFrontMenuGrid(idxElement);
							ShelterElementSelectedButton = true;
						}
					}
				}
				if (ShelterElementSelectedIndex == FuncSD.Shelter.Count - 1)
				{
					ShelterElement shelterElement = FuncSD.Shelter[ShelterElementSelectedIndex];
					int heightButton = Mathf.CeilToInt(CElementHeight + shelterElement.Size * CElementRatioHeight);

					// The preview slot and plus button sit two button widths past the right edge
					// of the last element.
					int pos2dX = Mathf.CeilToInt(shelterElement.WidthZ2D + CButtonWidth * 2);
					if (shelterElement.Type.Equals("b"))
					{
						bool display = DisplayElementBox(
							shelterElement.PosZ2D + pos2dX + (CButtonWidth - CFrontWidth) / 2,
							CFrontWidth,
							heightButton,
							false, false);
						DisplayElementOutline(
							shelterElement.PosZ2D + pos2dX + (CButtonWidth - CFrontWidth) / 2,
							CFrontWidth,
							heightButton,
							false, false);
						Rect rectButtonMore = new Rect(
							shelterElement.PosZ2D + pos2dX,
							RectView.yMax - CMargin - (heightButton + CButtonWidth) / 2f,
							CButtonWidth, CButtonHeight);
						if ((display | DisplayButton(rectButtonMore, _texPlusIdle, _texPlusActive, shelterElement.LockedToNext)) && !ShelterElementSelectedButton)
						{
							int idxElement = ShelterElementSelectedIndex + 1;
							// Inserting at index + 1 places the new "f" element after the last
							// one; the grid menu then opens for it.
							AddElement(idxElement, shelterElement.Name, "f", shelterElement.Size, 1);
							InitFrontMenuGrid(idxElement);
							ShelterElementSelectedButton = true;
						}
					}
				}
			}
		}

		// Close all button
		if (!FuncSD.IsGenerating && !FuncSD.name.StartsWith("Cintre"))
		{
			// The close-all button sits four button widths to the right of the last element and
			// forwards the action to the menu, passing this item.
			if (FuncSD.Shelter.Count > 1)
			{
				ShelterElement shelterElement = FuncSD.Shelter[FuncSD.Shelter.Count - 1];
				int heightButton = Mathf.CeilToInt(CElementHeight + shelterElement.Size * CElementRatioHeight);
				Rect rectButtonMore = new Rect(
					shelterElement.PosZ2D + shelterElement.WidthZ2D + CButtonWidth * 4,
					RectView.yMax - CMargin - (heightButton + CButtonHeight) / 2f,
					CButtonWidth, CButtonHeight);
				if (DisplayButton(rectButtonMore, _texShelterCloseAllIdle, _texShelterCloseAllActive) && !ShelterElementSelectedButton)
				{
					MenuBase.ExecuteAction(NewGUIItemAction.ShelterCloseAll, this);
					ShelterElementSelectedButton = true;
				}
			}
		}

		// Plus/Minus buttons for height
		if (!FuncSD.IsGenerating)
		{
			// Three plus buttons are stacked at the selected first or last "b" element. The top
			// one adds Size + 1 while Size is below the BlocsTitles count, the middle one adds the
			// same Size, and the bottom one adds Size - 1 while Size is above 1. When the shelter
			// has one element, both the left and right sets are drawn.
			if (ShelterElementSelectedIndex == 0 || ShelterElementSelectedIndex == FuncSD.Shelter.Count - 1)
			{
				ShelterElement shelterElement = FuncSD.Shelter[ShelterElementSelectedIndex];
				if (shelterElement.Type.Equals("b"))
				{
					if (ShelterElementSelectedIndex == 0)
					{
						int heightButton = Mathf.CeilToInt(CElementHeight + shelterElement.Size * CElementRatioHeight);
						// Integer division runs before the ceiling. With CButtonWidth 32, -64 / 3
						// truncates to -21, so the buttons overlap the element's left edge by 21
						// px.
						int pos2dX = Mathf.CeilToInt(-CButtonWidth * 2 / 3);

						if (shelterElement.Size < FuncSD.BlocsTitles.Count)
						{
							Rect rectButtonMore = new Rect(
								shelterElement.PosZ2D + pos2dX,
								RectView.yMax - CMargin - heightButton,
								CButtonWidth, CButtonHeight);
							if (DisplayButton(rectButtonMore, _texPlusIdle, _texPlusActive) && !ShelterElementSelectedButton && _shelterElementSelectedFrame > 0)
							{
								int idxElement = ShelterElementSelectedIndex;
								// Left-side buttons insert at the selected index, so the new
								// element goes before it and takes that index.
								AddElement(idxElement, shelterElement.Name, "b", shelterElement.Size + 1, 1);
								InitFrontMenuGrid(idxElement);
								FixHeightView();
								ShelterElementSelectedButton = true;
							}
						}

						Rect rectButtonSizeP = new Rect(
							shelterElement.PosZ2D + pos2dX,
							RectView.yMax - CMargin - (heightButton + CButtonWidth) / 2f,
							CButtonWidth, CButtonHeight);
						if (DisplayButton(rectButtonSizeP, _texPlusIdle, _texPlusActive) && !ShelterElementSelectedButton && _shelterElementSelectedFrame > 0)
						{
							int idxElement = ShelterElementSelectedIndex;
							AddElement(idxElement, shelterElement.Name, "b", shelterElement.Size, 1);
							InitFrontMenuGrid(idxElement);
							FixHeightView();
							ShelterElementSelectedButton = true;
						}

						if (shelterElement.Size > 1)
						{
							Rect rectButtonMore = new Rect(
								shelterElement.PosZ2D + pos2dX,
								RectView.yMax - CMargin - CButtonHeight,
								CButtonWidth, CButtonHeight);
							if (DisplayButton(rectButtonMore, _texPlusIdle, _texPlusActive) && !ShelterElementSelectedButton && _shelterElementSelectedFrame > 0)
							{
								int idxElement = ShelterElementSelectedIndex;
								AddElement(idxElement, shelterElement.Name, "b", shelterElement.Size - 1, 1);
								InitFrontMenuGrid(idxElement);
								FixHeightView();
								ShelterElementSelectedButton = true;
							}
						}
					}

					if (ShelterElementSelectedIndex == FuncSD.Shelter.Count - 1)
					{
						int heightButton = Mathf.CeilToInt(CElementHeight + shelterElement.Size * CElementRatioHeight);
						// With CButtonWidth 32, 32 / 3 truncates to 10, so the right-side buttons
						// start 10 px inside the element's right edge.
						int pos2dX = Mathf.CeilToInt(shelterElement.WidthZ2D - CButtonWidth * 1 / 3);

						if (shelterElement.Size < FuncSD.BlocsTitles.Count)
						{
							Rect rectButtonMore = new Rect(
								shelterElement.PosZ2D + pos2dX,
								RectView.yMax - CMargin - heightButton,
								CButtonWidth, CButtonHeight);
							if (DisplayButton(rectButtonMore, _texPlusIdle, _texPlusActive) && !ShelterElementSelectedButton && _shelterElementSelectedFrame > 0)
							{
								// Right-side buttons insert at index + 1, after the last element.
								int idxElement = ShelterElementSelectedIndex + 1;
								AddElement(idxElement, shelterElement.Name, "b", shelterElement.Size + 1, 1);
								InitFrontMenuGrid(idxElement);
								FixHeightView();
								ShelterElementSelectedButton = true;
							}
						}

						Rect rectButtonSizeP = new Rect(
							shelterElement.PosZ2D + pos2dX,
							RectView.yMax - CMargin - (heightButton + CButtonWidth) / 2f,
							CButtonWidth, CButtonHeight);
						if (DisplayButton(rectButtonSizeP, _texPlusIdle, _texPlusActive) && !ShelterElementSelectedButton && _shelterElementSelectedFrame > 0)
						{
							int idxElement = ShelterElementSelectedIndex + 1;
							AddElement(idxElement, shelterElement.Name, "b", shelterElement.Size, 1);
							InitFrontMenuGrid(idxElement);
							FixHeightView();
							ShelterElementSelectedButton = true;
						}

						if (shelterElement.Size > 1)
						{
							Rect rectButtonMore = new Rect(
								shelterElement.PosZ2D + pos2dX,
								RectView.yMax - CMargin - CButtonHeight,
								CButtonWidth, CButtonHeight);
							if (DisplayButton(rectButtonMore, _texPlusIdle, _texPlusActive) && !ShelterElementSelectedButton && _shelterElementSelectedFrame > 0)
							{
								int idxElement = ShelterElementSelectedIndex + 1;
								AddElement(idxElement, shelterElement.Name, "b", shelterElement.Size - 1, 1);
								InitFrontMenuGrid(idxElement);
								FixHeightView();
								ShelterElementSelectedButton = true;
							}
						}
					}
				}
			}
		}

		// A limit clicked in this pass becomes the selection, and the element selection is saved
		// so Update can restore it on release. InitFrontMenuGrid makes this a no-op by setting the
		// limit equal to the selection.
		if (ShelterElementSelectedIndex != ShelterElementSelectedLimit)
		{
			// Hide last selected limit
			if (ShelterElementSelectedLimit == CELEM_RIGHTLIMIT || ShelterElementSelectedLimit == CELEM_LEFTLIMIT)
			{
				_shelterElementSelectedIndexLast = ShelterElementSelectedIndex;
				ShelterElementSelectedIndex = ShelterElementSelectedLimit;
			}
		}

		// The element click recorded in the first loop is applied only when no button acted on the
		// same click.
		if (idxElementSelected >= 0 && !ShelterElementSelectedButton)
			InitFrontMenuGrid(idxElementSelected);

		return false;
	}

	public virtual bool IsCursorOnGUI()
	{
		// This hit test covers the whole view; Update uses it to gate both the start and the end
		// of a drag.
		return Zalnorel.Global.PC.In.CursorOnUI(RectView);
	}

	private bool DisplayButton(Rect rect, Texture2D texIdle, Texture2D texActive, bool selected = false)
	{
		// Registering the rect lets LateUpdate treat a press on this button as valid.
		_rectButtons.Add(rect);
		bool enter = Zalnorel.Global.PC.In.CursorOnUI(rect);
		// The active texture appears only on hover while the current press, if any, started on a
		// button.
		GUI.DrawTexture(rect, _validClick && enter ? texActive : texIdle);
		return enter && _validClick && Zalnorel.Global.PC.In.Click1Down();
	}

	private bool DisplayLimit(int x, int width, int height, Texture2D texIdle, Texture2D texActive)
	{
		// The limit image sits 2 px above the bottom margin. Unlike DisplayButton, it highlights
		// on hover whatever _validClick is, but it still needs _validClick to fire.
		Rect rectLimit = new Rect(x, RectView.yMax - height - CMargin - 2, width, height);
		bool enter = Zalnorel.Global.PC.In.CursorOnUI(rectLimit);
		GUI.DrawTexture(rectLimit, enter ? texActive : texIdle);
		return enter && _validClick && Zalnorel.Global.PC.In.Click1Down();
	}

	private bool DisplayElementBox(int x, int width, int height, bool selected = false, bool active = true)
	{
		Rect rectSelection = new Rect(
			x + CElementOutlineDepth,
			RectView.yMax - height - CMargin + CElementOutlineDepth,
			width - CElementOutlineDepth * 2,
			height - CElementOutlineDepth * 2);

		// The box is inset by the outline depth on every side. Hover highlights only while no
		// button is held. With selected true it counts as entered wherever the cursor is, so it
		// returns true on any press; callers ignore that result for the selected element.
		bool enter = selected || (active && Zalnorel.Global.PC.In.CursorOnUI(rectSelection) && !Zalnorel.Global.PC.In.Click1Hold());
		Color oldColor = GUI.color;
		// Only the alpha is changed, making inactive boxes translucent. The previous GUI.color is
		// restored right after drawing so later GUI calls are unaffected.
		GUI.color = new Color(oldColor.r, oldColor.g, oldColor.b, active ? 1 : 0.5019608f);
		GUI.DrawTexture(rectSelection, enter ? _bg3N : _bg2N);
		GUI.color = oldColor;

		return enter && Zalnorel.Global.PC.In.Click1Down();
	}

	private bool DisplayElementOutline(int x, int width, int height, bool selected = false, bool active = true)
	{
		Rect rectSelection = new Rect(
			x + CElementOutlineDepth,
			RectView.yMax - height - CMargin + CElementOutlineDepth,
			width - CElementOutlineDepth * 2,
			height - CElementOutlineDepth * 2);

		Texture2D texOutlineSelected = _bg1N;

		// Line top
		rectSelection.Set(x, RectView.yMax - height - CMargin, width, CElementOutlineDepth);
		GUI.DrawTexture(rectSelection, texOutlineSelected);

		// Line bottom
		rectSelection.Set(x, RectView.yMax - height - CMargin + height - CElementOutlineDepth, width, CElementOutlineDepth);
		GUI.DrawTexture(rectSelection, texOutlineSelected);

		// Line left
		rectSelection.Set(x, RectView.yMax - height - CMargin, CElementOutlineDepth, height);
		GUI.DrawTexture(rectSelection, texOutlineSelected);

		// Line right
		rectSelection.Set(x + width - CElementOutlineDepth, RectView.yMax - height - CMargin, CElementOutlineDepth, height);
		GUI.DrawTexture(rectSelection, texOutlineSelected);

		return false;
	}

	/////////////////
	// Add / remove element
	public ShelterElement AddElement(int idxElement, string name, string type, int size, int style)
	{
		// Recording the count first makes the next release see a changed count, so an add never
		// counts as a re-click that deselects. Openings are synced from Z positions before the
		// list changes.
		_shelterElementCountOld = FuncSD.Shelter.Count;
		FuncSD.ApplyPosZ3DToOpening();
		return FuncSD.AddShelterElement(idxElement, name, type, size, style);
	}

	private void RemoveElement(int idxElement)
	{
		// As in AddElement, the old count is saved and openings are synced before FuncSD removes
		// the element.
		_shelterElementCountOld = FuncSD.Shelter.Count;
		FuncSD.ApplyPosZ3DToOpening();
		FuncSD.RemoveShelterElement(idxElement);
	}

	/// Detect collisions between all the Shelter Elements
	/// Each time a collision is detected, left or right, the next ShelterElement is moved (with a recursive call)
	/// 
	/// Returns the moved distance according to the initial one
	private float DetectMoveElement(int idxElement, float deltaToGo)
	{
		// The size mask is seeded from the selected element rather than from idxElement; Update
		// passes the selected index for both.
		ShelterElement shelterElementStart = FuncSD.Shelter[ShelterElementSelectedIndex];

		_detectMoveElementCBSizes = 1 << shelterElementStart.Size;

		// Recursive call
		float deltaMoved = DetectMoveElementRecurse(idxElement, deltaToGo);
		// The recursion returns the part of deltaToGo that was not applied, so any difference
		// means some element moved and the 3D geometry and view rects need refreshing.
		if (!deltaMoved.Equals(deltaToGo))
		{
			FuncSD.ApplyPosZ3DToGeometry();
			SetRectsOnResize();
		}

		return deltaMoved;
	}

	private float DetectMoveElementRecurse(int idxElement, float deltaToGo)
	{
		ShelterElement shelterElementLeft = FuncSD.SELimitLeft;
		float shelterElementLeftPosEnd = shelterElementLeft.PosZ3D;

		ShelterElement shelterElementRight = FuncSD.SELimitRight;
		float shelterElementRightPosStart = shelterElementRight.PosZ3D;

		ShelterElement shelterElementCurrent = FuncSD.Shelter[idxElement];
		float shelterElementCurrentPosStart = shelterElementCurrent.PosZ3D;
		// An element's end is its PosZ3D plus its depth, except that a first or last element of
		// type "f" has zero width.
		float shelterElementCurrentPosEnd = shelterElementCurrent.PosZ3D + ((idxElement == 0 || idxElement == FuncSD.Shelter.Count - 1) && shelterElementCurrent.Type.Equals("f") ? 0 : shelterElementCurrent.BBox.size.z);

		ShelterElement shelterElementPrevious;
		float shelterElementPreviousPosEnd;
		if (idxElement > 0)
		{
			shelterElementPrevious = FuncSD.Shelter[idxElement - 1];
			// The previous element's end uses zero width only when it is an "f" at index 0. At
			// index 0 the left limit takes the previous element's place.
			shelterElementPreviousPosEnd = shelterElementPrevious.PosZ3D + (idxElement == 1 && shelterElementPrevious.Type.Equals("f") ? 0 : shelterElementPrevious.BBox.size.z);
		}
		else
		{
			shelterElementPrevious = shelterElementLeft;
			shelterElementPreviousPosEnd = shelterElementLeftPosEnd;
		}

		ShelterElement shelterElementNext;
		float shelterElementNextPosStart;
		if (idxElement < FuncSD.Shelter.Count - 1)
		{
			shelterElementNext = FuncSD.Shelter[idxElement + 1];
			shelterElementNextPosStart = shelterElementNext.PosZ3D;
		}
		else
		{
			// For the last element, the right limit serves as the next obstacle.
			shelterElementNext = shelterElementRight;
			shelterElementNextPosStart = shelterElementRightPosStart;
		}

		// Cann't be moved
		if ((deltaToGo < 0 && shelterElementCurrent.AnchorRight) || (0 < deltaToGo && shelterElementCurrent.AnchorLeft))
			return 0.0f;

		// Adding the current size lets the current element push neighbours of its own size.
		_detectMoveElementCBSizes |= 1 << shelterElementCurrent.Size;

		// Current move
		float deltaMoved = deltaToGo;
		if (deltaMoved < 0)
		{
			// ShelterElement left limit
			if (shelterElementCurrentPosStart + deltaMoved < shelterElementLeftPosEnd)
				deltaMoved = shelterElementLeftPosEnd - shelterElementCurrentPosStart;

			// Push branches run only in the top call or in push calls, never inside a correction
			// call.
			if (_detectMoveElementCBCount >= 0)
			{
				// ShelterElement with smaller size to move

				if (shelterElementCurrentPosStart + deltaMoved < shelterElementPreviousPosEnd && idxElement > 0 && (_detectMoveElementCBSizes & (1 << shelterElementPrevious.Size)) != 0)
				{
					float deltaNextDirect = (shelterElementCurrentPosStart + deltaMoved - shelterElementPreviousPosEnd);
					if (deltaNextDirect <= -0.01f)
					{
						_detectMoveElementCBSizes = 0;

						_detectMoveElementCBCount++;
						// The neighbour's unapplied remainder is taken off this move. Example: a
						// step of -3 with an overlap of -2, where the neighbour manages only -0.5,
						// leaves a remainder of -1.5, so this element moves -1.5. Moves smaller
						// than 0.01 become 0.
						deltaMoved -= this.DetectMoveElementRecurse(idxElement - 1, deltaNextDirect);
						if (deltaMoved > -0.01f)
							deltaMoved = 0.0f;
						_detectMoveElementCBCount--;
					}
				}
				// ShelterElement locked to previous to move
				else if (shelterElementCurrentPosEnd + deltaMoved < shelterElementPreviousPosEnd && shelterElementCurrent.LockedToPrevious && idxElement > 0)
				{
					float deltaNextLocked = (shelterElementCurrentPosEnd + deltaMoved - shelterElementPreviousPosEnd);
					if (deltaNextLocked <= -0.01f)
					{
						_detectMoveElementCBCount++;
						deltaMoved -= this.DetectMoveElementRecurse(idxElement - 1, deltaNextLocked);
						if (deltaMoved > -0.01f)
							deltaMoved = 0.0f;
						_detectMoveElementCBCount--;
					}
				}
			}
		}
		else
		{
			// ShelterElement right limit
			if (shelterElementCurrentPosEnd + deltaMoved > shelterElementRightPosStart)
				deltaMoved = shelterElementRightPosStart - shelterElementCurrentPosEnd;

			if (_detectMoveElementCBCount >= 0)
			{
				// ShelterElement with smaller size to move
				if (shelterElementCurrentPosEnd + deltaMoved > shelterElementNextPosStart && idxElement < FuncSD.Shelter.Count - 1 && (_detectMoveElementCBSizes & (1 << shelterElementNext.Size)) != 0)
				{
					float deltaNextDirect = shelterElementCurrentPosEnd + deltaMoved - shelterElementNextPosStart;
					if (deltaNextDirect >= 0.01f)
					{
						_detectMoveElementCBSizes = 0;

						this._detectMoveElementCBCount++;
						deltaMoved -= this.DetectMoveElementRecurse(idxElement + 1, deltaNextDirect);
						if (deltaMoved < 0.01f)
							deltaMoved = 0.0f;
						this._detectMoveElementCBCount--;
					}
				}
				// ShelterElement locked to next to move
				else if (shelterElementCurrentPosStart + deltaMoved > shelterElementNextPosStart && shelterElementCurrent.LockedToNext && idxElement < FuncSD.Shelter.Count - 1)
				{
					float deltaNextLocked = (shelterElementCurrentPosStart + deltaMoved - shelterElementNextPosStart);
					if (deltaNextLocked >= 0.01f)
					{
						_detectMoveElementCBCount++;
						deltaMoved -= DetectMoveElementRecurse(idxElement + 1, deltaNextLocked);
						if (deltaMoved < 0.01f)
							deltaMoved = 0.0f;
						_detectMoveElementCBCount--;
					}
				}
			}
		}
		shelterElementCurrent.PosZ3D += deltaMoved;
		shelterElementCurrentPosStart += deltaMoved;
		shelterElementCurrentPosEnd += deltaMoved;
		// From here deltaToGo holds the part of the request this element could not apply.
		deltaToGo -= deltaMoved;

		// Current correction if collision while moving
		// (es : 55 vs 3-6-55-6-55)
		if (_detectMoveElementCBCount <= 0)
		{
			float deltaCorrect = 0.0f;
			if (deltaMoved < 0)
			{
				if (shelterElementCurrent.LockedToNext && idxElement < FuncSD.Shelter.Count - 1)
				{
					deltaMoved = shelterElementCurrentPosEnd - shelterElementNextPosStart;
					if (deltaMoved < 0)
					{
						// The counter is lowered around the call so the pulled element cannot
						// start new pushes, only further corrections.
						_detectMoveElementCBCount--;
						deltaCorrect = DetectMoveElementRecurse(idxElement + 1, deltaMoved);
						_detectMoveElementCBCount++;
					}
				}
			}
			else if (deltaMoved > 0)
			{
				if (shelterElementCurrent.LockedToPrevious && idxElement > 0)
				{
					deltaMoved = shelterElementCurrentPosStart - shelterElementPreviousPosEnd;
					if (deltaMoved > 0)
					{
						_detectMoveElementCBCount -= 1;
						deltaCorrect = DetectMoveElementRecurse(idxElement - 1, deltaMoved);
						_detectMoveElementCBCount += 1;
					}
				}
			}

			shelterElementCurrent.PosZ3D -= deltaCorrect;
			shelterElementCurrentPosStart -= deltaCorrect;
			shelterElementCurrentPosEnd -= deltaCorrect;
			deltaToGo += deltaCorrect;
		}

		// Callers subtract this remainder from their own step, so a blocked chain shortens every
		// move along it.
		return deltaToGo;
	}

	//////////////////////
	// Views / Panels / Menu

	public void InitFrontMenuGrid(int shelterElementIndex, bool reset = true)
	{
		// The grid menu is looked up by scene path on every call, so the object at that path with
		// that component must exist.
		NewGUIMenuShelterGridFront menuShelterGridFront = GameObject.Find("MainWithLibs/NewGUIMenus/ShelterDesigner").GetComponent<NewGUIMenuShelterGridFront>();

		ShelterElement shelterElement = FuncSD.Shelter[shelterElementIndex];
		// Type "f" elements open the thumbnail grid; any other type hides it.
		if (shelterElement.Type.Equals("f"))
		{
			List<Texture2D> thumbnails = new List<Texture2D>();
			List<string> titles = new List<string>(); // translated
			List<string> filenames = new List<string>(); // filenames for actions
			// Thumbnails and filenames come from the same dictionary pairs, so they stay
			// index-aligned. Titles are taken from a separate dictionary in its own enumeration
			// order.
			foreach (KeyValuePair<string, Texture2D> thumbnail in FuncSD.ThumbnailsFrontsTextures)
			{
				thumbnails.Add(thumbnail.Value);
				filenames.Add(thumbnail.Key);

			}
			foreach (KeyValuePair<string, string> title in FuncSD.ThumbnailsFrontsTitles)
			{
				titles.Add(title.Value);
			}

			MenuBase.SetLowerMenu(menuShelterGridFront, true);
			menuShelterGridFront.Name = "ChangeFront";
			menuShelterGridFront.GameObjectToConfigure = FuncSD.gameObject;

			NewGUIItemGrid itemGrid = menuShelterGridFront.ItemActionGrid;
			itemGrid.SetThumbnails("", thumbnails.ToArray(), titles.ToArray(), filenames.ToArray());
			// Style is 1-based, so Style 1 highlights the first thumbnail.
			itemGrid.SelectedIndex = shelterElement.Style - 1;
		}
		else
		{
			menuShelterGridFront.DisplayGUI = false;
		}

		// The previous selection is kept as the old index before switching, which makes Display
		// reset the frame counter. Setting the limit equal to the selection blocks the
		// limit-to-selection step in the same pass.
		_shelterElementSelectedIndexOld = ShelterElementSelectedIndex;
		ShelterElementSelectedIndex = shelterElementIndex;
		ShelterElementSelectedLimit = ShelterElementSelectedIndex;
	}

	public void ApplyPosZ3DToPosZ2D()
	{
		if (FuncSD == null)
			return;

		// Z 0 maps to the horizontal centre of RectView. Example: RectView x 0, width 800,
		// RatioScreen 40 and PosZ3D -2.5 give 400 - 100 = 300 px.
		FuncSD.SELimitLeft.PosZ2D = Mathf.CeilToInt(RectView.x + RectView.width / 2 + FuncSD.SELimitLeft.PosZ3D * RatioScreen);
		FuncSD.SELimitRight.PosZ2D = Mathf.CeilToInt(RectView.x + RectView.width / 2 + FuncSD.SELimitRight.PosZ3D * RatioScreen);
		// This is the pixel offset carried into the next element. After an "f" element it is
		// CFrontWidth, so the next element starts that much later and is that much narrower; it is
		// 0 otherwise.
		int diffposzwithfront = 0;
		for (int i = 0; i < FuncSD.Shelter.Count; i++)
		{
			ShelterElement shelterElement = FuncSD.Shelter[i];
			shelterElement.PosZ2D = Mathf.CeilToInt(RectView.x + RectView.width / 2 + shelterElement.PosZ3D * RatioScreen + diffposzwithfront);
			shelterElement.WidthZ2D = Mathf.CeilToInt(shelterElement.BBox.size.z * RatioScreen - diffposzwithfront);
			// An "f" element is always drawn CFrontWidth wide, whatever its 3D depth.
			if (shelterElement.Type.Equals("f"))
			{
				shelterElement.WidthZ2D = CFrontWidth;
				diffposzwithfront = CFrontWidth;
			}
			else
			{
				diffposzwithfront = 0;
			}
			// The element before an "f" gives up CFrontWidth pixels at its end, and the offset of
			// -CFrontWidth shifts the "f" element left into that space.
			if (i < FuncSD.Shelter.Count - 1 && FuncSD.Shelter[i + 1].Type.Equals("f"))
			{
				shelterElement.WidthZ2D -= CFrontWidth;
				diffposzwithfront = -CFrontWidth;
			}
		}
	}

	public void SetRectsOnResize()
	{
		// Before the menu background has a width there is nothing to lay out, so RectView is left
		// unchanged.
		if (MenuBase.RectBackground.width.Equals(0))
			return;

		FixHeightView();
		int pos2dX = Mathf.CeilToInt(MenuBase.RectBackground.x * XProp);
		// The view is placed below the background's title, offset by Y and by the background
		// height minus MenuHeight, plus two margins. Its height comes from the FixHeightView call
		// just above.
		int pos2dY = Mathf.CeilToInt(MenuBase.RectBackground.y + CTitle + Y + MenuBase.RectBackground.height - MenuBase.MenuHeight + CMargin * 2);
		RectView.Set(pos2dX, pos2dY, MenuBase.RectBackground.width * Width, HeightView);
	}

	public void FixHeightView()
	{
		if (FuncSD == null)
			return;

		// The view fits the tallest element. With an empty shelter, bigger stays 0 and the height
		// is CElementHeight.
		int bigger = 0;
		foreach (ShelterElement shelterElement in FuncSD.Shelter)
			if (shelterElement.Size > bigger)
				bigger = shelterElement.Size;
		// Example at display ratio 1: a largest Size of 4 gives 100 + 40 = 140 px. The menu adds
		// the title and a margin above and below.
		HeightView = CElementHeight + bigger * CElementRatioHeight;
		MenuBase.MenuHeight = CTitle + HeightView + CMargin * 2;
	}
}
