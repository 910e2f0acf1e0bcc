/*
 * Animation menu with one horizontal slider that drives the shelter designer's animation position.
 * On each frame while an object is selected, a press records whether it started on the slider, and
 * holding that press writes the slider position into the designer. The slider is then synced back
 * from the designer and given its label and percent unit.
 */
using UnityEngine;

public class NewGUIMenuShelterFunctions : NewGUIMenuShelter
{
    //ATTRIBUTES
    private const int CHeightSliders = 80;


    protected NewGUIItemSliderHorizontal ItemSliderAnimShelter;


    /// <summary>
    /// True only from a press that started on the slider until release, so drags that begin
    /// elsewhere don't move the animation.
    /// </summary>
    private bool _inSliderAnim;


    private Function_NewMenuAnimation _funcNMA;

    private GUIItemV2 _selectedItem;

  
    //PROPERTIES
    protected Function_NewMenuAnimation FuncNMA
    {
        get
        {
            // Looked up on the configured object when first needed. Once found, the same component
            // is returned.
            if (_funcNMA == null)
            {
                _funcNMA = GameObjectToConfigure.GetComponent<Function_NewMenuAnimation>();
            }
            return _funcNMA;
        }
    }


    //UNITY INIT
    protected void Awake()
    {
        //For NewGUIMenuLoader
        base.Awake();
    }
    protected void Start()
    {
        base.Start();

        // The height is the title, plus a margin above and below, plus the 80-pixel slider.
        MenuHeight = CTitle + CMargin * 2 + CHeightSliders;
    }
    protected void Update()
    {
        if (Zalnorel.Global.PC.objObjInteraction.SelectedObject != null)
        {
            if (Zalnorel.Global.PC.In.Click1Down())
            {
                ItemSliderAnimShelter.SnapDetect();
                _inSliderAnim = ItemSliderAnimShelter.IsCursorOnGUI();
            }
            else if (Zalnorel.Global.PC.In.Click1Hold())
            {
                if (_inSliderAnim)
                    FuncSD.PosAnimation = ItemSliderAnimShelter.Pos;
            }
            else
            {
                _inSliderAnim = false;
            }

            ItemSliderAnimShelter.Text = TextManager.GetText(FuncNMA.FunctionName);
            // Reading the designer's value back each frame keeps the slider in step with changes
            // made elsewhere.
            ItemSliderAnimShelter.Pos = FuncSD.PosAnimation;
            ItemSliderAnimShelter.TextFormat = "0";
            ItemSliderAnimShelter.TextUnit = "%";
        }
    }


    //UNITY OVERRIDES
    public override void CreateActions()
    {
        //For NewGUIMenuLoader
        base.CreateActions();

        if (ItemSliderAnimShelter == null)
        {
            // Full-width slider one margin from the top, ranging from 0 to 1.
            ItemSliderAnimShelter = AddItemActionSliderH(0, CMargin, 1, CHeightSliders, NewGUIItemAction.ShelterAnim, TextManager.GetText("NewGUIMenuShelterFunctions.ShelterAnim"), 0, 1);
        }
    }
    public override void DestroyActions()
    {
        //For NewGUIMenuLoader
        base.DestroyActions();

        ItemSliderAnimShelter = null;
    }
    public override bool ExecuteAction(NewGUIItemAction action, NewGUIItemBase item)
    {
        switch (action)
        {
            case NewGUIItemAction.MenuFocusOn:

                if (base.ExecuteAction(action, item))
                    break;

                break;


            case NewGUIItemAction.MenuFocusOff:

                if (base.ExecuteAction(action, item) || DisplayGUI)
                    break;

                break;

            case NewGUIItemAction.ShelterAnim:

                base.ExecuteAction(action, item);

                break;

            default:
                return base.ExecuteAction(action, item);

        }

        return false;
    }
}
