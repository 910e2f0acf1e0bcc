/*
 * Shelter designer menu that holds a shelter view item over a half-transparent grid-textured
 * background. CreateActions adds the view once, and the view's height sizes the menu in Start.
 * Hiding the menu stores the view's selected element index, and showing it again restores that
 * index. Losing focus restores the opening positions. The close-all action sets every element's
 * opening to 1 and regenerates the shelter.
 */
using UnityEngine;


public class NewGUIMenuShelterDesigner : NewGUIMenuShelter
{
    //ATTRIBUTES
    public static int CMargin = 10;

    public NewGUIItemShelterView ItemActionShelterView;

    private bool _isSESI = false;
    private int _valSESI = 0;

    private GUIItemV2 _selectedItem;

    
    //UNITY INIT
    public void Awake()
    {
        //For NewGUIMenuBase
        base.Awake();

        //MARGIN
        CMargin = Mathf.FloorToInt(10 * UsefullData.GlobalDisplayRatio);
    }
    private void Start()
    {
        base.Start();

        Color preset = Zalnorel.Global.PC.objGUIMenu.GetPreset(GUIMenu.MenuColorsPresetEnum.Active)[2].Normal;
        // Halves the alpha of the active preset colour, e.g. 1 becomes 0.5.
        preset.a /= 2;
        SetBackgroundColor(preset);
        SetBackgroundTexture(Resources.Load<Texture>("ShelterDesigner/Designer_GRID") as Texture2D);
        SetBackgroundOpacity(1);
        SetBackgroundStretchMode(false);

        // Needs the view that CreateActions made. The height is the title, plus a margin above and
        // below, plus the view's height.
        MenuHeight = CTitle + CMargin * 2 + ItemActionShelterView.HeightView;
    }


    //UNITY OVERRIDES
    public override bool DisplayGUI
    {
        get { return base.DisplayGUI; }
        set
        {
            base.DisplayGUI = value;

            // The _isSESI flag stores the index once per hide, so a repeated false assignment
            // cannot save -10 over the real index. The index is restored once per show.
            if (!DisplayGUI)
            {
                if (!_isSESI)
                {
                    _valSESI = ItemActionShelterView.ShelterElementSelectedIndex;
                    ItemActionShelterView.ShelterElementSelectedIndex = -10;
                    _isSESI = true;
                }
            }
            else
            {
                if (_isSESI)
                {
                    ItemActionShelterView.ShelterElementSelectedIndex = _valSESI;
                    _isSESI = false;
                }
            }

        }
    }
    public override void CreateActions()
    {
        //For NewGUIMenuLoader
        base.CreateActions();

        if (ItemActionShelterView == null)
        {
            // Placed one margin in from the top and left, with full proportional width and a
            // height of 200. The null check stops repeated calls from adding a second view.
            ItemActionShelterView = AddItemActionShelterView(CMargin, CMargin, 1f, 200, NewGUIItemAction.ShelterView);
        }
    }
    public override void DestroyActions()
    {
        //For NewGUIMenuLoader
        base.DestroyActions();

        ItemActionShelterView = null;
    }
    public override bool ExecuteAction(NewGUIItemAction action, NewGUIItemBase item)
    {
        switch (action)
        {
            case NewGUIItemAction.MenuFocusOff:

                // When the base consumes focus loss, the opening positions are not restored. Both
                // paths return false.
                if (base.ExecuteAction(action, item))
                    goto case NewGUIItemAction.MenuFocusOn;

                //restore postitions animation for grid
                FuncSD.ApplyPosZ3DToOpening();

                goto case NewGUIItemAction.MenuFocusOn;

            case NewGUIItemAction.ShelterCloseAll:

                // Sets every element to an opening of 1 before a full regeneration.
                foreach (ShelterElement elem in FuncSD.Shelter)
                    elem.Opening = 1.0f;

                StartCoroutine(FuncSD.Generate(true, null));

                goto case NewGUIItemAction.MenuFocusOn;
    
            case NewGUIItemAction.MenuFocusOn:
                return false;


            default:
                return base.ExecuteAction(action, item);

        }
    }
	public override void SetRectsOnResize()
	{
		//For NewGUIMenuLoader
		base.SetRectsOnResize();

        float iWScreen = Screen.width;
        // Menu height scaled by the current animation offset and rounded up to a whole pixel.
        float iHMenu = Mathf.Ceil(MenuHeight * MenuAnimation.Offset);

        RectBackground.Set(0, GetMenuPosition(), iWScreen, iHMenu);

        if (ItemActionShelterView != null)
        {
            ItemActionShelterView.SetRectsOnResize();
            ItemActionShelterView.ApplyPosZ3DToPosZ2D();
        }
	}

    //FUNCTIONS
    public NewGUIItemShelterView AddItemActionShelterView(float xP, int y, float widthP, int height, NewGUIItemAction action)
    {
        NewGUIItemShelterView item = new NewGUIItemShelterView()
        {
            XProp = xP,
            Y = y,
            Width = widthP,
            Height = height,
            Action = action
        };
        // The item is linked back to this menu and added to ItemActions, where the base menu
        // handles it.
        item.MenuBase = this;

        ItemActions.Add(item);

        return item;
    }
}
