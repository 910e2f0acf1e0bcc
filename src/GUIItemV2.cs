/*
 * Builds a tree of menu entries drawn with Unity's immediate-mode GUILayout, where each entry owns
 * its sub-entries, a parent link and at most one selected child. Selection calls (SelectSubItems,
 * UnselectSubItems) set AnimationMode flags along the selected chain, AnimateItems then eases each
 * child's row height toward 50 or 0 per frame, and DrawItems walks the tree drawing rows whose
 * height is above zero. Clicks come back through DrawItem's return value, which DrawItems forwards
 * to the owning GUIInterface's UpdateGUIItem. Two rendering paths exist: skin-name entries from
 * the first constructor, and entries from the second constructor that build their own GUIStyles
 * from the active colour preset plus left and right pictograms.
 */
using Zalnorel;
using UnityEngine;
using Debug = UnityEngine.Debug;

using System.Collections;
using System.Collections.Generic;

/// <summary>
/// Rows start with zero height and are skipped by DrawItem until AnimateItems grows them, so an
/// entry stays invisible until its parent's opening animation has run at least one frame.
/// </summary>
public class GUIItemV2
{
    /// <summary>
    /// Receives click notifications from DrawItems; only the parent's Origine is used, so it must
    /// be set on any entry whose sub-items can be clicked.
    /// </summary>
    protected GUIInterface Origine;
    protected GUIItemV2 ParentItem;
    /// <summary>
    /// Style names passed to GUILayout on the skin-name path; the first DrawItem overload uses only
    /// the pair matching the active argument.
    /// </summary>
    public string SkinBgOn;             //Skin used for active state
    public string SkinBgOff;            //Skin used for inactive state

    /// <summary>
    /// Screen-space rectangle of the row, refreshed only during Repaint events in DrawItem.
    /// </summary>
    public Rect ItmRect;
    /// <summary>
    /// Current animated row height; 0 means hidden and 50 means fully open, with AnimateItems
    /// moving it between the two.
    /// </summary>
    private float _itmH;

    /// <summary>
    /// Row width in pixels, rounded up to an int in DrawItem; the skin-name path takes 50 from it
    /// for a second button or icon.
    /// </summary>
    private float _itmW = 210f;
    private bool _isSecondButtonClicked;
    private bool _isSecondButton;
    private Texture2D _textureIcon2D;
    /// <summary>
    /// Style names for the second button and for the text button beside it; the text pair is also
    /// used when only an icon is set.
    /// </summary>
    private string _skinBgSecondButtonOn = "";
    private string _skinBgSecondButtonOff = "";
    private string _textSecondButtonOn = "";
    private string _textSecondButtonOff = "";
    private bool _active = true;
    private bool _grayed = false;
    private bool _whited = false;
    private bool _blink = false;
    private bool _toggle = false;
    private bool _toggleValue = false;

    private bool _checkbox = false;
    private Texture2D _pictoCheckboxNormal;
    private Texture2D _pictoCheckboxActive;
    private Texture2D _pictoCheckboxMixed;

    /// <summary>
    /// Key used by SelectItem to find a sub-entry and passed to UpdateGUIItem when an unselected
    /// entry is clicked.
    /// </summary>
    private ItemAction _actionId = ItemAction.None;

    /// <summary>
    /// Defaults to NormalActive, so turning on Blink alone swaps the background to the hover one in
    /// the first half of each second.
    /// </summary>
    private BlinkMethod _blinkType = BlinkMethod.NormalActive;
    private ItemAnimation _animationMode;
    private GUIItemV2 _selectedItem;

    public float ItemHeight
    {
        get { return this._itmH; }
    }

    /// <summary>
    /// Inactive entries are still drawn, but DrawItems does not forward their clicks to
    /// UpdateGUIItem.
    /// </summary>
    public bool Active
    {
        get { return this._active; }
        set
        {
            this._active = value;

            // Null for entries from the skin-name constructor, which build no GUIStyles, so those
            // only record the flag.
            if (this._guiStyleUnselected != null)
            {
                // onHover.background holds the hover background set up by the second constructor,
                // so an active entry keeps its hover highlight while an inactive one shows its
                // normal background on hover and gives no feedback.
                this._guiStyleUnselected.hover.background = value ? this._guiStyleUnselected.onHover.background : this._guiStyleUnselected.normal.background;
            }
        }
    }
    public bool Grayed
    {
        get { return this._grayed; }
        set { this._grayed = value; }
    }
    /// <summary>
    /// When set, DrawItem paints the hover background as the normal background and blinking is
    /// suppressed.
    /// </summary>
    public bool Whited
    {
        get { return this._whited; }
        set { this._whited = value; }
    }

    public ItemDepth Depth { get; set; }

    public string Text { get; set; }
    public string DefaultText { get; set; }

    /// <summary>
    /// Counts every stored entry, including any null that AddSubItem accepted.
    /// </summary>
    public int Count
    {
        get { return this.GetSubItems().Count; }
    }

    public ItemAction ActionId
    {
        get
        {
            return this._actionId;
        }

        set
        {
            this._actionId = value;
        }
    }

    public bool Blink
    {
        get { return this._blink; }
        set { this._blink = value; }
    }

    private Texture2D __pictoLeft;
    private Texture2D __pictoRight;

    /// <summary>
    /// Replaces the idle and active pictograms of one side; an empty name maps to the shared empty
    /// pictogram, which is null until a second-constructor entry has loaded it.
    /// </summary>
    public void SetBlinkPictograms(bool isLeft, string pictoNormal, string pictoActive)
    {
        Texture2D textureNormal = string.IsNullOrEmpty(pictoNormal) ? _pictoEmpty : Global.PC.objGUIMenu.GetPictogram(pictoNormal);
        Texture2D textureActive = string.IsNullOrEmpty(pictoActive) ? _pictoEmpty : Global.PC.objGUIMenu.GetPictogram(pictoActive);

        if (isLeft)
        {
            this._pictoLeftNormal = textureNormal;
            this._pictoLeftActive = textureActive;
        }
        else
        {
            this._pictoRightNormal = textureNormal;
            this._pictoRightActive = textureActive;
        }
    }

    public BlinkMethod BlinkType
    {
        get { return this._blinkType; }
        set { this._blinkType = value; }
    }

    public bool Toggle
    {
        get { return this._toggle; }
        set
        {
            // The preset is fetched before the null check, so GetPreset runs even for skin-name
            // entries that have no styles to update.
            GUIMenu.MenuColors[] preset = Global.PC.objGUIMenu.GetPreset(GUIMenu.MenuColorsPresetEnum.Active);

            this._toggle = value;

            if (this._guiStyleUnselected == null || this._guiStyleSelected == null)
            {
                return;
            }

            // A toggle entry uses preset slots 2 and 3 for its unselected and selected styles
            // whatever its own level; turning it off restores the colours of _styleLevel as the
            // constructor set them.
            if (this._toggle)
            {
                this._guiStyleUnselected.normal.background = GUIMenu.GetBackground(preset[2].Normal);
                this._guiStyleUnselected.normal.textColor = preset[2].TextNormal;
                this._guiStyleUnselected.hover.background = GUIMenu.GetBackground(preset[2].Active);
                this._guiStyleUnselected.hover.textColor = preset[2].TextHover;

                this._guiStyleSelected.normal.background = GUIMenu.GetBackground(preset[3].Normal);
                this._guiStyleSelected.normal.textColor = preset[3].TextActive;
                this._guiStyleSelected.hover.background = GUIMenu.GetBackground(preset[3].Active);
                this._guiStyleSelected.hover.textColor = preset[3].TextHover;
            }
            else
            {
                this._guiStyleUnselected.normal.background = GUIMenu.GetBackground(preset[(int)this._styleLevel].Normal);
                this._guiStyleUnselected.normal.textColor = preset[(int)this._styleLevel].TextNormal;
                this._guiStyleUnselected.hover.background = GUIMenu.GetBackground(preset[(int)this._styleLevel].Active);
                this._guiStyleUnselected.hover.textColor = preset[(int)this._styleLevel].TextHover;

                this._guiStyleSelected.normal.background = GUIMenu.GetBackground(preset[(int)this._styleLevel].Active);
                this._guiStyleSelected.normal.textColor = preset[(int)this._styleLevel].TextActive;
                this._guiStyleSelected.hover.background = GUIMenu.GetBackground(preset[(int)this._styleLevel].Active);
                this._guiStyleSelected.hover.textColor = preset[(int)this._styleLevel].TextHover;
            }
        }
    }
    /// <summary>
    /// Flipped by DrawItem when a toggle entry is clicked; while true, the entry is drawn with its
    /// selected style.
    /// </summary>
    public bool ToggleValue
    {
        get { return this._toggleValue; }
        set { this._toggleValue = value; }
    }

    /// <summary>
    /// Turning the flag on loads the three checkbox pictograms; turning it off leaves them loaded
    /// but unused.
    /// </summary>
    public bool Checkbox
    {
        get { return this._checkbox; }
        set
        {
            this._checkbox = value;

            if (this._checkbox)
            {
                this._pictoCheckboxNormal = Global.PC.objGUIMenu.GetPictogram("Level3_checkbox_idle");
                this._pictoCheckboxActive = Global.PC.objGUIMenu.GetPictogram("Level3_checkbox_active");
                this._pictoCheckboxMixed = Global.PC.objGUIMenu.GetPictogram("Level3_checkbox_mixed");
            }
        }
    }
    /// <summary>
    /// Drives the checkbox pictogram: -1 selects the idle one, 0 the mixed one and 1 the active
    /// one; every constructor starts it at -1.
    /// </summary>
    public int CheckboxValue { get; set; }

    public ItemAnimation AnimationMode
    {
        get { return this._animationMode; }
        set { this._animationMode = value; }
    }

    /// <summary>
    /// Only one child per level can be selected; DrawItems compares each child against this
    /// reference to choose the active style.
    /// </summary>
    public GUIItemV2 SelectedItem
    {
        get { return this._selectedItem; }
        set { this._selectedItem = value; }
    }

    private bool _enableUI = true;
    /// <summary>
    /// When false, DrawItems skips the entry entirely, neither drawing it nor recursing into its
    /// children.
    /// </summary>
    public bool EnableUI
    {
        get { return this._enableUI; }
        set { this._enableUI = value; }
    }

    /// <summary>
    /// When set, this texture replaces the idle and active left pictograms and is drawn as a square
    /// button sized to the row height.
    /// </summary>
    public Texture2D LeftPictogram
    {
        get { return this.__pictoLeft; }
        set { this.__pictoLeft = value; }
    }
    public Texture2D RightPictogram
    {
        get { return this.__pictoRight; }
        set { this.__pictoRight = value; }
    }


    private string objName = "";

    /// <summary>
    /// Skin-name constructor: no GUIStyles are created, so DrawItem takes the path that passes
    /// SkinBgOn and SkinBgOff to GUILayout by name.
    /// </summary>
    public GUIItemV2(ItemDepth depth, ItemAction actionId, string inTxt, string skinOn = "", string skinOff = "", GUIInterface o = null, bool dontHideWhenUnselected = false)
    {
        this.Depth = depth;

        this.ActionId = actionId;
        this.Text = inTxt;

        this._subItems = new ArrayList();

        this.SkinBgOn = skinOn;
        this.SkinBgOff = skinOff;

        this.Origine = o;

        this._textureIcon2D = null;

        this.CheckboxValue = -1;
    }

    /// <summary>
    /// Style constructor: sets _newType, caches the shared font and empty pictogram once across all
    /// instances, builds five GUIStyles from the preset row at styleLevel, and loads pictograms
    /// named by appending "_idle" and "_active" to pictoLeft and pictoRight.
    /// </summary>
    public GUIItemV2(GUIInterface origine, ItemDepth depth, ItemAction actionId, string inTxt, GUIMenu.Levels styleLevel, string pictoLeft, string pictoRight, string privateFuncName = null)
    {
        this.privateName = privateFuncName;
        this._newType = true;

        this.Origine = origine;
        this.Depth = depth;

        this.ActionId = actionId;
        this.Text = inTxt;

        this._styleLevel = styleLevel;

        this._subItems = new ArrayList();

        // The font is searched among all loaded Font objects first and loaded from Resources only
        // if that search fails, and the result is kept in a static for later instances.
        if (GUIItemV2._font == null)
        {
            foreach (Font absFont in Resources.FindObjectsOfTypeAll<Font>())
            {
                if (absFont.name.Equals("DIGITALM"))
                {
                    GUIItemV2._font = absFont;
                    break;
                }
            }

            if (GUIItemV2._font == null)
            {
                GUIItemV2._font = Resources.Load<Font>("gui/fonts/Ubuntu-M");
            }
        }

        // Indexed by the cast styleLevel, so that level must be a valid index into the returned
        // array.
        GUIMenu.MenuColors[] preset = Global.PC.objGUIMenu.GetPreset(GUIMenu.MenuColorsPresetEnum.Active);

        this._guiStyleUnselected = new GUIStyle();
        this._guiStyleUnselected.font = GUIItemV2._font;
        this._guiStyleUnselected.fontSize = 16;
        this._guiStyleUnselected.alignment = TextAnchor.MiddleCenter;
        this._guiStyleUnselected.clipping = TextClipping.Clip;
        this._guiStyleUnselected.imagePosition = ImagePosition.ImageAbove;
        this._guiStyleUnselected.richText = true;
        this._guiStyleUnselected.stretchWidth = true;
        this._guiStyleUnselected.stretchHeight = true;
        this._guiStyleUnselected.wordWrap = false;
        this._guiStyleUnselected.normal.background = GUIMenu.GetBackground(preset[(int)styleLevel].Normal);
        this._guiStyleUnselected.normal.textColor = preset[(int)styleLevel].TextNormal;
        this._guiStyleUnselected.hover.background = GUIMenu.GetBackground(preset[(int)styleLevel].Active);
        this._guiStyleUnselected.hover.textColor = preset[(int)styleLevel].TextHover;
        // The on-state copies mirror the off-state, so GUI "on" drawing looks the same; the Active
        // setter reads onHover.background to restore the hover highlight.
        this._guiStyleUnselected.onNormal.background = this._guiStyleUnselected.normal.background;
        this._guiStyleUnselected.onNormal.textColor = this._guiStyleUnselected.normal.textColor;
        this._guiStyleUnselected.onHover.background = this._guiStyleUnselected.hover.background;
        this._guiStyleUnselected.onHover.textColor = this._guiStyleUnselected.hover.textColor;

        this._guiStyleSelected = new GUIStyle();
        this._guiStyleSelected.font = GUIItemV2._font;
        this._guiStyleSelected.fontSize = 16;
        this._guiStyleSelected.alignment = TextAnchor.MiddleCenter;
        this._guiStyleSelected.clipping = TextClipping.Clip;
        this._guiStyleSelected.imagePosition = ImagePosition.ImageAbove;
        this._guiStyleSelected.richText = true;
        this._guiStyleSelected.stretchWidth = true;
        this._guiStyleSelected.stretchHeight = true;
        this._guiStyleSelected.wordWrap = false;
        // Selected rows use the Active colour for both normal and hover backgrounds, so a selected
        // row does not change on hover.
        this._guiStyleSelected.normal.background = GUIMenu.GetBackground(preset[(int)styleLevel].Active);
        this._guiStyleSelected.normal.textColor = preset[(int)styleLevel].TextActive;
        this._guiStyleSelected.hover.background = GUIMenu.GetBackground(preset[(int)styleLevel].Active);
        this._guiStyleSelected.hover.textColor = preset[(int)styleLevel].TextHover;
        this._guiStyleSelected.onNormal.background = this._guiStyleUnselected.onNormal.background;
        this._guiStyleSelected.onNormal.textColor = this._guiStyleUnselected.onNormal.textColor;
        this._guiStyleSelected.onHover.background = this._guiStyleUnselected.onHover.background;
        this._guiStyleSelected.onHover.textColor = this._guiStyleUnselected.onHover.textColor;

        // Left and right styles show only images and carry no background, so pictograms sit on the
        // row background drawn by BeginHorizontal.
        this._guiStyleLeft = new GUIStyle();
        this._guiStyleLeft.alignment = TextAnchor.MiddleLeft;
        this._guiStyleLeft.imagePosition = ImagePosition.ImageOnly;
        this._guiStyleLeft.stretchWidth = true;
        this._guiStyleLeft.stretchHeight = true;

        // Centre style for the label; DrawItem changes its alignment and contentOffset per frame
        // and resets the offset after each use.
        this._guiStyleCenter = new GUIStyle();
        this._guiStyleCenter.font = GUIItemV2._font;
        this._guiStyleCenter.fontSize = 16;
        this._guiStyleCenter.fontStyle = FontStyle.Normal;
        this._guiStyleCenter.normal.textColor = preset[(int)styleLevel].TextNormal;
        this._guiStyleCenter.hover.textColor = preset[(int)styleLevel].TextHover;
        this._guiStyleCenter.alignment = TextAnchor.MiddleCenter;
        this._guiStyleCenter.imagePosition = ImagePosition.TextOnly;
        this._guiStyleCenter.richText = true;
        this._guiStyleCenter.stretchWidth = true;
        this._guiStyleCenter.stretchHeight = true;
        this._guiStyleCenter.wordWrap = false;

        this._guiStyleRight = new GUIStyle();
        this._guiStyleRight.alignment = TextAnchor.MiddleRight;
        this._guiStyleRight.imagePosition = ImagePosition.ImageOnly;
        this._guiStyleRight.stretchWidth = true;
        this._guiStyleRight.stretchHeight = true;

        if (GUIItemV2._pictoEmpty == null)
        {
            GUIItemV2._pictoEmpty = Global.PC.objGUIMenu.GetPictogram("EmptyFull_idle");
        }
        if (GUIItemV2._pictoEmptyHalf == null)
        {
            GUIItemV2._pictoEmptyHalf = Global.PC.objGUIMenu.GetPictogram("EmptyHalf_idle");
        }

        // With an empty name both pictograms of that side stay null, which DrawItem reads as
        // having no pictogram on that side.
        if (!string.IsNullOrEmpty(pictoLeft))
        {
            this._pictoLeftNormal = Global.PC.objGUIMenu.GetPictogram(pictoLeft + "_idle");
            this._pictoLeftActive = Global.PC.objGUIMenu.GetPictogram(pictoLeft + "_active");
        }

        if (!string.IsNullOrEmpty(pictoRight))
        {
            this._pictoRightNormal = Global.PC.objGUIMenu.GetPictogram(pictoRight + "_idle");
            this._pictoRightActive = Global.PC.objGUIMenu.GetPictogram(pictoRight + "_active");
        }

        this.CheckboxValue = -1;
    }

    /// <summary>
    /// Leaves the sub-item list null, so methods that read GetSubItems need SetSubItems or
    /// SetSubItem to run first.
    /// </summary>
    public GUIItemV2()
    {
        this.CheckboxValue = -1;
    }

    public void SetObjName (string _objName)
    {
        this.objName = _objName;
    }

    public string GetObjName ()
    {
        return this.objName;
    }

    public virtual GUIItemV2 GetParentItem()
    {
        return this.ParentItem;
    }

    public virtual void SetParentItem(GUIItemV2 itm)
    {
        this.ParentItem = itm;
    }

    ArrayList _subItems;
    public virtual ArrayList GetSubItems()
    {
        return this._subItems;
    }

    /// <summary>
    /// A null entry is still stored, but gets no parent link.
    /// </summary>
    public virtual void AddSubItem(GUIItemV2 itm)
    {
        this.GetSubItems().Add(itm);

        if (itm != null)
        {
            itm.ParentItem = this;
        }
    }

    /// <summary>
    /// Removes the first matching entry only; its ParentItem is left pointing here.
    /// </summary>
    public virtual void RemoveSubItem(GUIItemV2 itm)
    {
        this.GetSubItems().Remove(itm);
    }

    /// <summary>
    /// Replaces the list with one holding only itm and does not set its ParentItem.
    /// </summary>
    public virtual void SetSubItem(GUIItemV2 itm)
    {
        this._subItems = new ArrayList();

        this._subItems.Add(itm);
    }

    /// <summary>
    /// Stores the caller's ArrayList itself, so later changes made through either reference affect
    /// both; every element gets this entry as its parent.
    /// </summary>
    public virtual void SetSubItems(ArrayList inSub)
    {
        if (inSub != null)
        {
            this._subItems = inSub;

            foreach (GUIItemV2 item in this._subItems)
            {
                item.ParentItem = this;
            }
        }
        else
        {
            this._subItems = new ArrayList();
        }
    }

    //Reset SelectItem (SelectedItem) des sous-menus selectionnes, sur trois niveaux

    public void UnselectSubItems(bool forceClose = true)
    {
        forceClose = true;

        if (this.SelectedItem != null)
        {
            if (forceClose)
            {
                this.SelectedItem.AnimationMode = ItemAnimation.Closing;
            }

            if (this.SelectedItem.SelectedItem != null)
            {
                if (forceClose)
                {
                    this.SelectedItem.SelectedItem.AnimationMode = ItemAnimation.Closing;
                }

                if (this.SelectedItem.SelectedItem.SelectedItem != null)
                {
                    if (forceClose)
                    {
                        this.SelectedItem.SelectedItem.SelectedItem.AnimationMode = ItemAnimation.Closing;
                    }

                    this.SelectedItem.SelectedItem.SelectedItem = null;
                }

                this.SelectedItem.SelectedItem = null;
            }

            this.SelectedItem = null;
        }
    }

    //Select (active/setactive) un item en fonction de son actionid 
    public GUIItemV2 SelectSubItems(ItemAction action1 = ItemAction.None, ItemAction action2 = ItemAction.None, ItemAction action3 = ItemAction.None, ItemAction action4 = ItemAction.None)
    {
        if (this.SelectItem(action1) != null)
        {
            this.SelectedItem.AnimationMode = ItemAnimation.Opening;

            if (this.SelectedItem.SelectItem(action2) != null)
            {
                this.SelectedItem.SelectedItem.AnimationMode = ItemAnimation.Opening;

                if (this.SelectedItem.SelectedItem.SelectItem(action3) != null)
                {
                    this.SelectedItem.SelectedItem.SelectedItem.AnimationMode = ItemAnimation.Opening;

                    if (this.SelectedItem.SelectedItem.SelectedItem.SelectItem(action4) != null)
                    {
                        this.SelectedItem.SelectedItem.SelectedItem.SelectedItem.AnimationMode = ItemAnimation.Opening;
                    }

                    return this.SelectedItem.SelectedItem.SelectedItem;
                }

                return this.SelectedItem.SelectedItem;
            }

            // Reached only when action1 matched but action2 did not; this is the only branch that
            // also marks this entry itself as Opening.
            this.AnimationMode = ItemAnimation.Opening;

            return this.SelectedItem;
        }
        else
        {
            return null;
        }
    }

    /// <summary>
    /// Picks the first non-null child with a matching ActionId; on no match SelectedItem keeps its
    /// previous value and null is returned.
    /// </summary>
    public virtual GUIItemV2 SelectItem(ItemAction action)
    {
        foreach (GUIItemV2 item in this.GetSubItems())
        {
            if (item != null && item.ActionId == action)
            {
                this.SelectedItem = item;

                return this.SelectedItem;
            }
        }

        return null;
    }

    /// <summary>
    /// Advances one frame of height animation for this entry's children and, recursively, their
    /// descendants, returning true while any height is still changing so callers know to keep
    /// calling it. Each case falls into the Closed case, whose only job is to return the
    /// accumulated flag.
    /// </summary>
    public bool AnimateItems()
    {
        bool checkVelDone = false;

        switch (this.AnimationMode)
        {
            // Immediate open: children are set to full height at once, children marked Opening are
            // opened immediately in turn, and every child ends with AnimationMode None.
            case ItemAnimation.OpeningNow:
                {
                    foreach (GUIItemV2 item in this.GetSubItems())
                    {
                        item._itmH = 50f;

                        if (item.AnimationMode == ItemAnimation.Opening)
                        {
                            item.AnimationMode = ItemAnimation.OpeningNow;
                            item.AnimateItems();
                        }

                        item.AnimationMode = ItemAnimation.None;
                    }

                    this.AnimationMode = ItemAnimation.Opened;

                    checkVelDone = true;
                    goto case ItemAnimation.Closed;
                }
            case ItemAnimation.Opening:
                {
                    foreach (GUIItemV2 item in this.GetSubItems())
                    {
                        // Heights are eased with Lerp at a factor of 10 times the frame time and
                        // snapped to 50 once above 49. For example, at 0.016 s per frame the
                        // factor is 0.16, so a height goes 0, 8, 14.72 and so on, reaching the
                        // snap range after about 25 frames.
                        if (!item._itmH.Equals(50f) && item._itmH > 49f)
                        {
                            item._itmH = 50f;

                            checkVelDone = true;
                        }
                        else if (item._itmH < 50f)
                        {
                            item._itmH = Mathf.Lerp(item._itmH, 50f, 10f * Time.deltaTime);

                            checkVelDone = true;
                        }
                    }

                    foreach (GUIItemV2 item in this.GetSubItems())
                    {
                        checkVelDone |= item.AnimateItems();
                    }

                    // The entry becomes Opened only after a frame in which neither its children
                    // nor any descendant moved.
                    if (!checkVelDone)
                    {
                        this.AnimationMode = ItemAnimation.Opened;
                    }

                    goto case ItemAnimation.Closed;
                }
            case ItemAnimation.ClosingNow:
                {
                    // Immediate close: every child drops to height 0, and children marked Closing
                    // are switched to ClosingNow so their own children collapse in the same call.
                    foreach (GUIItemV2 item in this.GetSubItems())
                    {
                        item._itmH = 0f;
                    }

                    foreach (GUIItemV2 item in this.GetSubItems())
                    {
                        if (item.AnimationMode == ItemAnimation.Closing)
                        {
                            item.AnimationMode = ItemAnimation.ClosingNow;
                        }

                        item.AnimateItems();
                    }

                    this.AnimationMode = ItemAnimation.Closed;

                    checkVelDone = true;
                    goto case ItemAnimation.Closed;
                }
            case ItemAnimation.Closing:
                {
                    foreach (GUIItemV2 item in this.GetSubItems())
                    {
                        // Mirrors the opening case: heights ease toward 0 and snap to 0 once below
                        // 1.
                        if (!item._itmH.Equals(0f) && item._itmH < 1f)
                        {
                            item._itmH = 0f;

                            checkVelDone = true;
                        }
                        else if (item._itmH > 0f)
                        {
                            item._itmH = Mathf.Lerp(item._itmH, 0f, 10f * Time.deltaTime);

                            checkVelDone = true;
                        }
                    }

                    foreach (GUIItemV2 item in this.GetSubItems())
                    {
                        // Every child is forced into Closing, so the whole subtree shrinks
                        // together with this level.
                        item.AnimationMode = ItemAnimation.Closing;

                        checkVelDone |= item.AnimateItems();
                    }

                    if (!checkVelDone)
                    {
                        this.AnimationMode = ItemAnimation.Closed;
                    }

                    goto case ItemAnimation.Closed;
                }
            // Idle entries still recurse, so animations started deeper in the tree keep running
            // while the parent is idle.
            case ItemAnimation.None:
            default:
                {
                    foreach (GUIItemV2 item in this.GetSubItems())
                    {
                        checkVelDone |= item.AnimateItems();
                    }

                    goto case ItemAnimation.Closed;
                }
            case ItemAnimation.Closed:
                {
                    return checkVelDone;
                }
        }
    }

    /// <summary>
    /// Draws this entry's children and recurses into each child that is not Closed; the entry
    /// itself is not drawn here, since its own parent draws it.
    /// </summary>
    public virtual void DrawItems()
    {
        if (this.Depth >= ItemDepth.Three)
        {
            return;
        }

        // Only plain GUIItemV2 instances draw children; subclasses return at once.
        if (this.GetType() != typeof(GUIItemV2))
        {
            return;
        }

        foreach (GUIItemV2 item in this.GetSubItems())
        {
            if (item.EnableUI)
            {
                // The selected child is drawn in its active style; a click on it is forwarded with
                // ItemAction.None only when it is a plain GUIItemV2 with children and is Active.
                if (item == this.SelectedItem)
                {
                    if (item.GetType() == typeof(GUIItemV2) && item.GetSubItems().Count > 0 && item.Active)
                    {
                        if (item.DrawItem(true))
                        {
                            this.Origine.UpdateGUIItem(item, ItemAction.None, true);
                        }
                    }
                    else
                    {
                        item.DrawItem(true);
                    }
                }
                else if (item.DrawItem(false))
                {
                    if (item.Active)
                    {
                        this.Origine.UpdateGUIItem(item, item.ActionId, true);
                    }
                }

                // Children that are still animating or open are recursed into, so a Closing
                // subtree keeps drawing while its rows shrink.
                if (item.AnimationMode != ItemAnimation.Closed)
                {
                    item.DrawItems();
                }
            }
        }
    }

    public enum BlinkMethod
    {
        None,
        /// <summary>
        /// Normal picto / none when active
        /// </summary>
        NormalNone,
        /// <summary>
        /// Normal picto / active when active
        /// </summary>
        NormalActive,
        /// <summary>
        /// Validation picto (up/down) / never active
        /// </summary>
        Validate
    }

    /// <summary>
    /// Draws one row and returns true when any of its buttons was clicked this frame; rows whose
    /// rounded height is 0 draw nothing and return false.
    /// </summary>
    public virtual bool DrawItem(bool active)
    {
        int w = (int)Mathf.Ceil(this._itmW);
        int h = (int)Mathf.Ceil(this._itmH);

        Color prevColor = GUI.color;
        // Graying halves the alpha of GUI.color for every control in this row; the previous colour
        // is restored before returning.
        if (this.Grayed)
        {
            GUI.color = new Color(prevColor.r, prevColor.g, prevColor.b, prevColor.a * 0.5f);
        }

        bool done = false;

        if (h > 0)
        {
            if (_newType)
            {
                // Checkbox rows never use the selected style. For example, a toggle row with
                // ToggleValue true draws selected even when active is false, unless Checkbox is
                // set.
                bool localActive = ((active && this.Active) || (this.Toggle && this._toggleValue)) && !this._checkbox;
                GUIStyle ss = localActive ? this._guiStyleSelected : this._guiStyleUnselected;
                // The style's normal background is kept here so the blink or whited swap below can
                // be undone after EndHorizontal; the styles belong to this entry and are reused
                // next frame.
                Texture2D bg = ss.normal.background;

                // Blinking uses the first half of each second of Time.time; NormalNone changes no
                // background, only the pictograms.
                if (!this._whited && this._blink && (Time.time % 1f < 0.5f))
                {
                    if (this._blinkType == BlinkMethod.NormalActive)
                    {
                        ss.normal.background = ss.hover.background;
                    }
                    else if (this._blinkType == BlinkMethod.Validate)
                    {
                        // Validate takes its blink background from slot 8 of the active preset
                        // rather than from this entry's styles.
                        ss.normal.background = GUIMenu.GetBackground(Global.PC.objGUIMenu.GetPreset(GUIMenu.MenuColorsPresetEnum.Active)[8].Normal);
                    }
                }
                else if (this._whited)
                {
                    ss.normal.background = ss.hover.background;
                }

                GUILayout.BeginHorizontal(ss, GUILayout.Height(h), GUILayout.Width(w));

                if (this.LeftPictogram != null)
                {
                    done = GUILayout.Button(this.LeftPictogram, this._guiStyleLeft, GUILayout.Height(h), GUILayout.Width(h));
                }
                else if (this._pictoLeftNormal != null)
                {
                    Texture2D pictoLeft = GUIItemV2._pictoEmpty;
                    if (this._checkbox)
                    {
                        if (this.CheckboxValue.Equals(-1))
                        {
                            pictoLeft = this._pictoCheckboxNormal;
                        }
                        else if (this.CheckboxValue.Equals(0))
                        {
                            pictoLeft = this._pictoCheckboxMixed;
                        }
                        else if (this.CheckboxValue.Equals(1))
                        {
                            pictoLeft = this._pictoCheckboxActive;
                        }
                    }
                    else if (this._blink)
                    {
                        // With NormalNone the left pictogram shows during the first half of each
                        // second and the empty pictogram otherwise; the other blink types show it
                        // steadily.
                        if (this._blinkType == BlinkMethod.NormalNone)
                        {
                            if (Time.time % 1f < 0.5f)
                            {
                                pictoLeft = localActive ? this._pictoLeftActive : this._pictoLeftNormal;
                            }
                        }
                        else if (this._blinkType == BlinkMethod.NormalActive || this._blinkType == BlinkMethod.Validate)
                        {
                            pictoLeft = localActive ? this._pictoLeftActive : this._pictoLeftNormal;
                        }
                    }
                    else
                    {
                        pictoLeft = localActive ? this._pictoLeftActive : this._pictoLeftNormal;
                    }

                    // Height is capped at the row height and width is the texture width, so
                    // shrinking rows squeeze the pictogram rather than overflowing.
                    done = GUILayout.Button(pictoLeft, this._guiStyleLeft,
                        GUILayout.Height(h > pictoLeft.height ? pictoLeft.height : h), GUILayout.Width(pictoLeft.width)
                        );
                }

                // The label is drawn only once the row is taller than one text line; shorter rows
                // draw a blank button of the same height so the layout and click area stay in
                // place during animation.
                if (h > this._guiStyleCenter.lineHeight)
                {
                    // With a pictogram on one side only, the label is pushed 10 pixels toward the
                    // side that has none.
                    if (this._pictoLeftNormal == null && this._pictoRightNormal != null)
                    {
                        this._guiStyleCenter.alignment = TextAnchor.MiddleRight;
                        this._guiStyleCenter.contentOffset = new Vector2(10, 0);
                    }
                    else if (this._pictoRightNormal == null && this._pictoLeftNormal != null)
                    {
                        this._guiStyleCenter.alignment = TextAnchor.MiddleLeft;
                        this._guiStyleCenter.contentOffset = new Vector2(-10, 0);
                    }
                    else
                    {
                        this._guiStyleCenter.alignment = TextAnchor.MiddleCenter;
                    }

                    done |= GUILayout.Button(this.Text, this._guiStyleCenter, GUILayout.Height(h));

                    this._guiStyleCenter.contentOffset = new Vector2(0f, 0f);
                }
                else
                {
                    if (this._pictoLeftNormal == null && this._pictoRightNormal != null)
                    {
                        this._guiStyleCenter.alignment = TextAnchor.MiddleRight;
                        this._guiStyleCenter.contentOffset = new Vector2(10, 0);
                    }
                    else if (this._pictoRightNormal == null && this._pictoLeftNormal != null)
                    {
                        this._guiStyleCenter.alignment = TextAnchor.MiddleLeft;
                        this._guiStyleCenter.contentOffset = new Vector2(-10, 0);
                    }
                    else
                    {
                        this._guiStyleCenter.alignment = TextAnchor.MiddleCenter;
                    }

                    done |= GUILayout.Button(" ", this._guiStyleCenter, GUILayout.Height(h));

                    this._guiStyleCenter.contentOffset = new Vector2(0f, 0f);
                }

                if (this.RightPictogram != null)
                {
                    Texture2D pictoRight = this.RightPictogram;
                    done |= GUILayout.Button(pictoRight, this._guiStyleRight,
                        GUILayout.Height(h > pictoRight.height ? pictoRight.height : h), GUILayout.Width(pictoRight.width)
                        );
                }
                else if (this._pictoRightNormal != null)
                {
                    Texture2D pictoRight = GUIItemV2._pictoEmpty;
                    if (this._checkbox)
                    {
                        if (this.CheckboxValue.Equals(-1))
                        {
                            pictoRight = this._pictoCheckboxNormal;
                        }
                        else if (this.CheckboxValue.Equals(0))
                        {
                            pictoRight = this._pictoCheckboxMixed;
                        }
                        else if (this.CheckboxValue.Equals(1))
                        {
                            pictoRight = this._pictoCheckboxActive;
                        }
                    }
                    else if (this._blink)
                    {
                        if (this._blinkType == BlinkMethod.NormalNone)
                        {
                            // The right pictogram uses the second half of each second, so with
                            // NormalNone the two sides alternate.
                            if (Time.time % 1f > 0.5f)
                            {
                                pictoRight = localActive ? this._pictoRightActive : this._pictoRightNormal;
                            }
                        }
                        else if (this._blinkType == BlinkMethod.NormalActive || this._blinkType == BlinkMethod.Validate)
                        {
                            pictoRight = localActive ? this._pictoRightActive : this._pictoRightNormal;
                        }
                    }
                    else
                    {
                        pictoRight = localActive ? this._pictoRightActive : this._pictoRightNormal;
                    }

                    done |= GUILayout.Button(pictoRight, this._guiStyleRight,
                        GUILayout.Height(h > pictoRight.height ? pictoRight.height : h), GUILayout.Width(pictoRight.width)
                        );
                }

                // Any click in the row, on either pictogram or the label, flips the toggle value.
                if (this.Toggle && done)
                {
                    this._toggleValue = !this._toggleValue;
                }

                // Every click advances CheckboxValue even when Checkbox is off: 1 or 0 becomes -1
                // and anything else becomes 1, so a fresh entry goes -1, 1, -1 and a mixed one
                // goes 0, -1.
                if (done)
                {
                    if (this.CheckboxValue.Equals(1) || this.CheckboxValue.Equals(0))
                    {
                        this.CheckboxValue = -1;
                    }
                    else
                    {
                        this.CheckboxValue = 1;
                    }
                }

                GUILayout.EndHorizontal();

                ss.normal.background = bg;
            }
            else
            {
                // Skin-name path; a second button or an icon takes a 50 pixel column after an
                // empty "empty" box and shrinks the text button by that much.
                if (_isSecondButton || this._textureIcon2D != null)
                {
                    GUILayout.BeginHorizontal(active ? this.SkinBgOn : this.SkinBgOff, GUILayout.Height(h), GUILayout.Width(w));
                    GUILayout.Box("", "empty", GUILayout.Height(h));
                    if (_isSecondButton)
                    {
                        // The second button is drawn only on rows taller than 30 pixels, but the
                        // 50 pixels are taken from the width at every height.
                        if (h > 30)
                        {
                            this._isSecondButtonClicked = GUILayout.Button("", active ? this._skinBgSecondButtonOn : this._skinBgSecondButtonOff, GUILayout.Height(h), GUILayout.Width(50));
                        }
                        w -= 50;
                    }
                    else if (this._textureIcon2D != null)
                    {
                        GUILayout.Box(this._textureIcon2D, GUILayout.Height(h), GUILayout.Width(50));
                        w -= 50;
                    }

                    // Rows below 20 pixels draw no text so a half-open row does not show clipped
                    // text.
                    if (h < 20)
                    {
                        done = GUILayout.Button("", active ? this._textSecondButtonOn : this._textSecondButtonOff, GUILayout.Height(h), GUILayout.Width(w));
                    }
                    else
                    {
                        done = GUILayout.Button(this.Text, active ? this._textSecondButtonOn : this._textSecondButtonOff, GUILayout.Height(h), GUILayout.Width(w));
                    }
                    GUILayout.EndHorizontal();
                }
                else
                {
                    if (h < 20)
                    {
                        done = GUILayout.Button("", active ? this.SkinBgOn : this.SkinBgOff, GUILayout.Height(h), GUILayout.Width(w));
                    }
                    else
                    {
                        done = GUILayout.Button(this.Text, active ? this.SkinBgOn : this.SkinBgOff, GUILayout.Height(h), GUILayout.Width(w));
                    }
                }
            }

            //Snap visual item rect
            Vector2 mouse = Input.mousePosition;	mouse.y = Screen.height - mouse.y;
            // GetLastRect gives the layout rectangle only during Repaint, so ItmRect keeps the
            // previous frame's value during other events; the corners are converted from GUI space
            // to screen space.
            if (Event.current.type == EventType.Repaint)
            {
                ItmRect = GUILayoutUtility.GetLastRect();
                ItmRect.min = GUIUtility.GUIToScreenPoint(ItmRect.min);
                ItmRect.max = GUIUtility.GUIToScreenPoint(ItmRect.max);
            }
        }

        if (this.Grayed)
        {
            GUI.color = prevColor;
        }

        return done;
    }

    /// <summary>
    /// Fixed-size button using only the SkinBgOn style, independent of animation height and of the
    /// style-path fields.
    /// </summary>
    public virtual bool DrawItem(int w, int h)
    {
        return GUILayout.Button(this.Text, this.SkinBgOn, GUILayout.Height(h), GUILayout.Width(w));
    }

    /// <summary>
    /// Turns on the second-button layout; the style names are used only by the skin-name path in
    /// DrawItem.
    /// </summary>
    public void SetSecondButton(string _bgSecondOn, string _bgSecondOff, string _textSecondOn, string _textSecondOff)
    {
        _skinBgSecondButtonOn = _bgSecondOn;
        _skinBgSecondButtonOff = _bgSecondOff;
        _textSecondButtonOn = _textSecondOn;
        _textSecondButtonOff = _textSecondOff;
        _isSecondButton = true;
    }

    public void SetSecondButtonActive(bool active)
    {
        _isSecondButton = active;
    }

    public Texture2D GetSecondButtonIcon()
    {
        return this._textureIcon2D;
    }
    /// <summary>
    /// Empty text-style arguments leave the current text styles unchanged.
    /// </summary>
    public void SetSecondButtonIcon(Texture2D _t2dicon, string _textSecondOn = "", string _textSecondOff = "")
    {
        this._textureIcon2D = _t2dicon;

        if (!string.IsNullOrEmpty(_textSecondOn))
            _textSecondButtonOn = _textSecondOn;
        if (!string.IsNullOrEmpty(_textSecondOff))
            _textSecondButtonOff = _textSecondOff;
    }

    /// <summary>
    /// Returns the click state recorded by the last DrawItem and clears it, so each click is
    /// reported once.
    /// </summary>
    public bool IsSecondButtonClicked()
    {
        bool cpy = this._isSecondButtonClicked;
        _isSecondButtonClicked = false;
        return cpy;
    }

    /// <summary>
    /// Runs the reordering pass once per sub-entry, sharing one list of already-moved keys so each
    /// Text or privateName is moved at most once over all passes.
    /// </summary>
    public virtual void ReorderItems()
    {
        List<string> usefullStrings = new List<string>();

        for (int itemi = 0; itemi < this._subItems.Count; itemi++)
        {
            CycleAndReplaceSubItems(usefullStrings);
        }
    }

    /// <summary>
    /// Moves entries that declare a relateItem, and entries with three specific privateNames, to
    /// just after an anchor found by GetNewItemIndex; when no anchor matches, that index is 0 and
    /// the entry lands at position 1.
    /// </summary>
    private void CycleAndReplaceSubItems(List<string> usefullStrings)
    {
        for (int itemi = 0; itemi < this._subItems.Count; itemi++)
        {
            GUIItemV2 item = (this._subItems[itemi] as GUIItemV2);
            if (item != null)
            {
                if (item.relateItem != null &&
                    !usefullStrings.Contains(item.Text) && !item.isHideObject)
                {
                    // The entry is removed before the anchor is looked up, so the index refers to
                    // the list without it.
                    this._subItems.RemoveAt(itemi);

                    this._subItems.Insert(GetNewItemIndex(item.relateItem) + 1, item);
                    usefullStrings.Add(item.Text);
                }

                if (item.privateName == "Function.ReglagePlage" &&
                    !usefullStrings.Contains(item.privateName))
                {
                    this._subItems.RemoveAt(itemi);

                    this._subItems.Insert(GetNewItemIndex("plage") + 1, item);
                    usefullStrings.Add(item.privateName);
                }

                if (item.privateName == "Function.Light.AdjustRangeAndColor.Pool" &&
                  !usefullStrings.Contains(item.privateName))
                {
                    this._subItems.RemoveAt(itemi);

                    this._subItems.Insert(GetNewItemIndex("Function.Light.SwitchOff.Pool") + 1, item);
                    usefullStrings.Add(item.privateName);
                }

                if (item.privateName == "Function.Light.AdjustRangeAndColor" &&
                 !usefullStrings.Contains(item.privateName))
                {
                    this._subItems.RemoveAt(itemi);

                    this._subItems.Insert(GetNewItemIndex("Function.Light.SwitchOn") + 1, item);
                    usefullStrings.Add(item.privateName);
                }
            }
        }
    }

    /// <summary>
    /// Finds the first entry whose relateItem equals the key, or whose privateName contains the key
    /// and is hidden or also names a light switch function; entries with a null privateName are
    /// skipped even if their relateItem matches, and 0 is returned when nothing matches.
    /// </summary>
    public virtual int GetNewItemIndex(string objectRelativeTo)
    {
        for (int itemi = 0; itemi < this._subItems.Count; itemi++)
        {
            GUIItemV2 item = (this._subItems[itemi] as GUIItemV2);
            if (item != null)
            {
                string itemname = item.privateName;
                if (itemname != null)
                {
                    if (item.relateItem == objectRelativeTo ||
                        ((itemname.Contains(objectRelativeTo)) && (itemname.Contains("Function.Light.SwitchOn"))) ||
                      ((itemname.Contains(objectRelativeTo)) && (itemname.Contains("Function.Light.SwitchOff"))) ||
                      ((itemname.Contains(objectRelativeTo)) && (itemname.Contains("Function.Light.SwitchOff.Pool"))) || ((itemname.Contains(objectRelativeTo)) && (item.isHideObject)))
                        return itemi;
                }
            }
        }
        return 0;
    }

    public void ChangeVisibility()
    {
    }

    //New type: static
    private static Font _font = null;

    /// <summary>
    /// Shared pictograms loaded by the first style-path constructor; _pictoEmpty is the fallback
    /// image for pictogram sides and blink gaps.
    /// </summary>
    private static Texture2D _pictoEmpty = null;
    private static Texture2D _pictoEmptyHalf = null;
    private Texture2D _pictoLeftNormal = null;
    private Texture2D _pictoLeftActive = null;
    private Texture2D _pictoRightNormal = null;
    private Texture2D _pictoRightActive = null;
    /// <summary>
    /// Chooses the DrawItem path; only the style constructor sets it.
    /// </summary>
    private bool _newType = false;
    private GUIStyle _guiStyleUnselected;
    private GUIStyle _guiStyleSelected;
    private GUIStyle _guiStyleLeft;
    private GUIStyle _guiStyleCenter;
    private GUIStyle _guiStyleRight;
    /// <summary>
    /// Row index into the colour preset used by the constructor and by the Toggle setter when a
    /// toggle is turned off.
    /// </summary>
    private GUIMenu.Levels _styleLevel;

    /// <summary>
    /// Hidden entries are not moved by their relateItem in the reordering pass but can serve as
    /// anchors in GetNewItemIndex.
    /// </summary>
    public bool isHideObject;
    /// <summary>
    /// Name of the entry to place this one after during ReorderItems; compared against other
    /// entries' relateItem and privateName.
    /// </summary>
    public string relateItem;
    public string privateName = "";
}
