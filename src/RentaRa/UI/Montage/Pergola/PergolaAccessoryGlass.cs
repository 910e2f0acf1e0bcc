/*
 * Drives the glass-panel panel of the pergola designer for one selected bay. The user picks one of
 * four sides (N, S, E, W) with the side buttons or the scene gizmos, then sets the opening type,
 * swing-door count and opening amount for that side. Every action writes into the `Glass_PAF`
 * option's per-side data, then calls `FuncPAF.GenerateCR` and then `UpdateButtonsState`.
 * `UpdateButtonsState` rebuilds which controls are enabled and marked from that data. `Update`
 * then projects each side's gizmo to screen space each frame to place add/delete indicators. The
 * selected side is kept as a string code ("_N", "_S", "_E", "_W", or "" for none) in
 * `SelectedSide`, with `_oldSelectedSide` holding the last committed choice for toggling.
 */
using RentaRa.UI.Montage;
using RentaRa.UI.Montage.Pergola;
using Zalnorel;
using UnityEngine;
using UnityEngine.UI;

namespace RentaRa.UI.Montage.Pergola
{
/// <summary>
/// Panel for glass on a pergola bay, built on `PergolaUIFunctionsBase`; `FuncPAF`,
/// `pergolaDesigner`, `stringTable`, `GameObjectToConfigure` and `isOpened` come from that base.
/// </summary>
public class PergolaAccessoryGlass : PergolaUIFunctionsBase
{
	
    #region Serialized Vars
    /// <summary>
    /// Opening-type buttons; at most one of the two is marked at a time through
    /// `SelectOpeningButtonType`.
    /// </summary>
    [Header("Top Buttons")]
    [SerializeField] private PergolaItemButton centralOpenningButton;
    [SerializeField] private PergolaItemButton lateralOpenningButton;
    
    /// <summary>
    /// Swing-door count buttons for 3, 4 or 5 doors; at most one is marked at a time through
    /// `SelectRodButtonType`.
    /// </summary>
    [Space,SerializeField] private PergolaItemButton threeRodButton;
    [SerializeField] private PergolaItemButton fourRodButton;
    [SerializeField] private PergolaItemButton fiveRodButton;

    /// <summary>
    /// Opening slider; its value runs from `OpeningMin` to `OpeningMax` and is written straight
    /// into the selected side's glass data.
    /// </summary>
    [Header("Bottom")]
    [SerializeField] private SliderController openingSlider;

    /// <summary>
    /// One button per bay side; their `Active` flags also decide which side gizmos and indicators
    /// `Update` and `SelectSubObject` handle.
    /// </summary>
    [Header("Sides Buttons")]    
    [SerializeField] private GameObject sideButtonsHolder;
    [SerializeField] private PergolaSideButton ItemActionButtonSelectN;
    [SerializeField] private PergolaSideButton ItemActionButtonSelectS;
    [SerializeField] private PergolaSideButton ItemActionButtonSelectE;
    [SerializeField] private PergolaSideButton ItemActionButtonSelectW;
    #endregion Serialized Vars
    
    #region Private Vars
    /// <summary>
    /// Currently marked swing-door count button, or null; it is unmarked before another takes its
    /// place.
    /// </summary>
    private PergolaItemButton _selectedRodButton;
    /// <summary>
    /// Currently marked opening-type button, or null.
    /// </summary>
    private PergolaItemButton _selectedOpeningTypeButton;
    /// <summary>
    /// Currently marked side button, or null; it is set through `SelectSideButton` and cleared by
    /// the `SelectedSide` setter or `ClearSelectedButtons`.
    /// </summary>
    private PergolaItemButton _selectedSideButton;
    
    /// <summary>
    /// Side code backing `SelectedSide`; "" or an unrecognised code means no side.
    /// </summary>
    private string _selectedSide;
    /// <summary>
    /// Side that was last committed by a side choice or `UpdateButtonsState`; `OnChooseSide*`
    /// compares against it to decide whether a click turns glass on or off.
    /// </summary>
    private string _oldSelectedSide;

    /// <summary>
    /// The slider runs on a 0–1 scale, while `Start` sets its text range to 0–100.
    /// </summary>
    private const float OpeningMin = 0f;
    private const float OpeningMax = 1f;

    /// <summary>
    /// Cached in both `Start` and `Open`; used by `Update` to project gizmo positions to screen
    /// space.
    /// </summary>
    private Camera mainCamera;
    #endregion Private Vars

    #region Properties

    /// <summary>
    /// Side code of the side being edited; the glass buttons and slider act on `GetGlassData(bay,
    /// SelectedSide)`.
    /// </summary>
    public string SelectedSide
    {
        get { return _selectedSide; }
        // Setting a known code whose button exists sets that button's `Selected` flag and moves
        // the side mark to it. Any other value, including "", only removes the current side mark.
        set
        {
            _selectedSide = value;

            // The codes are compared exactly, so "_n" or "N" fall through to the clearing branch.
            if (_selectedSide == "_N" && ItemActionButtonSelectN != null)
            {
                ItemActionButtonSelectN.Selected = true;
                SelectSideButton(ItemActionButtonSelectN);
            }
            else if (_selectedSide == "_S" && ItemActionButtonSelectS != null)
            {
                ItemActionButtonSelectS.Selected = true;
                SelectSideButton(ItemActionButtonSelectS);
            }
            else if (_selectedSide == "_W" && ItemActionButtonSelectW != null)
            {
                ItemActionButtonSelectW.Selected = true;
                SelectSideButton(ItemActionButtonSelectW);
            }
            else if (_selectedSide == "_E" && ItemActionButtonSelectE != null)
            {
                ItemActionButtonSelectE.Selected = true;
                SelectSideButton(ItemActionButtonSelectE);
            }
            else if (_selectedSideButton != null)
            {
                _selectedSideButton.DeSelectMark();
                _selectedSideButton = null;
            }
        }
    }
    #endregion Properties

    #region Unity Callbacks

    /// <summary>
    /// Configures the slider and wires all button listeners once; listeners are added only here, so
    /// they are not duplicated across opens.
    /// </summary>
    void Start()
    {
        // The slider is given the 0–1 range with a percentage unit and starts at `OpeningMin`.
        openingSlider.SetUp(stringTable.TryGetLocalizedValue(StaticStrings.HeaderOpening), new Vector2(OpeningMin, OpeningMax), StaticStrings.Units.percentageUnit, OpeningMin, "0", -1f);
        // Only the displayed text range becomes 0–100; the value range set just above stays 0–1.
        openingSlider.UpdateSliderTextRange(new Vector2(OpeningMin, 100f));

        //Setup buttons
        SetUpButtonActions();

        SetupSideButtons();

        // Re-read in `Open` as well, so a camera change between opens is picked up.
        mainCamera = Camera.main;
    }

    /// <summary>
    /// Subscribes on enable and unsubscribes on disable, so each enable/disable cycle leaves
    /// exactly one handler attached.
    /// </summary>
    private void OnEnable()
    {
        openingSlider.OnValueChanged += OnOpeningSliderValueChanged;
    }

    /// <summary>
    /// Without this removal, a later `OnEnable` would add a second handler and each slider move
    /// would write the data twice.
    /// </summary>
    private void OnDisable()
    {
        openingSlider.OnValueChanged -= OnOpeningSliderValueChanged;
    }
    #endregion Unity Callbacks

    #region UI Callbacks || Override
    /// <summary>
    /// Refreshes the whole panel for the currently selected bay. It runs `base.Open`, then clears
    /// the old marks, loads button images and recomputes the control states from the data. Last, it
    /// shows all four side gizmos and sets the header text.
    /// </summary>
    public override void Open()
    {
        // Header left text: the configured object's name cut before its first '(' and upper-cased,
        // e.g. "Pergola (1)" gives "PERGOLA " (the space before '(' is kept).
        string GetLeftText()
        {
            string n = GameObjectToConfigure.name;
            int idx = n.IndexOf('(');
            if (idx >= 0)
            {
                n = n.Substring(0, idx);
            }
            return n.ToUpper();
        }

        // Header right text: bay width x depth and their area, each formatted with at least two
        // integer digits and two decimals.
        string GetRightText()
        {
            FunctionConf_PergolaAutoFeet.Bay bay = FuncPAF.GetSelectedBay();
            // Example: width 4 and depth 3 give "04.00 x 03.00 m  -  12.00 m²  ".
            string n = bay.Width.ToString("00.00") + " x " + bay.Depth.ToString("00.00") + " m  -  " + (bay.Width * bay.Depth).ToString("00.00") + " m²  ";
            return n;
        }

        // `base.Open` runs first, so the base state is set before the state below reads `FuncPAF`.
        base.Open();
        mainCamera = Camera.main;

        // Marks from the previous bay or session are cleared before `UpdateButtonsState` marks the
        // current data.
        ClearSelectedButtons();
        SetupButttonsData();
        UpdateButtonsState();
        // On open, all four side gizmos are shown whatever the side buttons' states; choosing a
        // bay in `SelectSubObject` later masks them.
        UpdateBayModelGizmos();

        // The header takes a localized title plus the two texts built above.
        pergolaDesigner.SetHeaderText(stringTable.TryGetLocalizedValue(StaticStrings.HeaderPergolaBlind), GetLeftText(), GetRightText());

    }

    /// <summary>
    /// Hides the screen indicators and all bay gizmos that `Open` and `Update` put up.
    /// </summary>
    public override void Close()
    {
        base.Close();
        pergolaDesigner.PergolaActionIndicators.SetVisibility(false);
        // A zero mask with both flags false hides gizmos on every side.
        FuncPAF.ShowBayGizmos(false, false, Vector4.zero);

    }

    /// <summary>
    /// Handles a click on a scene sub-object. A side gizmo click chooses that side. Any other click
    /// picks the closest bay and switches to it when it differs from the current one.
    /// </summary>
    public override void SelectSubObject()
    {
        // Gizmos are named bay name + "_gizmo_" + side, so "Bay2_gizmo_E" splits into ["Bay2",
        // "gizmo", "E"]. This only matches when the bay name itself has no underscore.
        string[] n = Global.PC.objObjInteraction.SelectedSubObject.name.Split('_');

        if (n.Length >= 2)
        {
            // The third token becomes the side code, e.g. "E" gives "_E".
            if (n[1].Equals("gizmo"))
            {
                string side = "_" + n[2];

                // A gizmo click on a side whose button is inactive is ignored.
                if (side == "_N" && ItemActionButtonSelectN.Active)
                {
                    OnChooseSideN();
                }
                else if (side == "_S" && ItemActionButtonSelectS.Active)
                {
                    OnChooseSideS();
                }
                else if (side == "_E" && ItemActionButtonSelectE.Active)
                {
                    OnChooseSideE();
                }
                else if (side == "_W" && ItemActionButtonSelectW.Active)
                {
                    OnChooseSideW();
                }
            }
            else
            {
                // For a non-gizmo click, `GetClosestBay` picks a bay from the current one and the
                // clicked object; a null result leaves the selection as it is.
                FunctionConf_PergolaAutoFeet.Bay sBay = FuncPAF.GetSelectedBay();
                FunctionConf_PergolaAutoFeet.Bay cBay = FuncPAF.GetClosestBay(sBay, Global.PC.objObjInteraction.SelectedSubObject);

                if (cBay != null)
                {
                    // Clicking inside the bay that is already selected changes nothing.
                    if (FuncPAF.SelectedBayIndex != cBay.Index)
                    {
                        // Gizmos of the previous bay are hidden before the index moves, because
                        // `ShowBayGizmos` acts on the selected bay.
                        FuncPAF.ShowBayGizmos(false, false, Vector4.zero);
                        FuncPAF.SelectedBayIndex = cBay.Index;

                        // The side is reset before `UpdateButtonsState`, so that call picks the
                        // new bay's first active glass side (N, then S, E, W) or none.
                        SelectedSide = "";
                        UpdateButtonsState();

                        // Mask layout is x = N, y = S, z = E, w = W; a component is 1 only when
                        // that side's button is active for the new bay, e.g. only N and E allowed
                        // gives (1, 0, 1, 0).
                        Vector4 myMask = Vector4.zero;
                        if (ItemActionButtonSelectN.Active)
                        {
                            myMask.x = 1f;
                        }
                        if (ItemActionButtonSelectS.Active)
                        {
                            myMask.y = 1f;
                        }
                        if (ItemActionButtonSelectE.Active)
                        {
                            myMask.z = 1f;
                        }
                        if (ItemActionButtonSelectW.Active)
                        {
                            myMask.w = 1f;
                        }
                        // The mask is stored on `FuncPAF` and then used to show only the allowed
                        // side gizmos.
                        FuncPAF.DisplayBayGizmosNSEW = myMask;
                        FuncPAF.ShowBayGizmos(false, true, myMask);
                    }
                }
            }
        }
        // Runs for every click, including ignored ones; `Update` redraws the indicators on the
        // next frame.
        pergolaDesigner.PergolaActionIndicators.RemoveIndicators();
    }
    #endregion UI Callbacks || Override

    #region Private Methods

    /// <summary>
    /// Each frame while open, places each side's screen indicator and sets its button icon from
    /// that side's glass data. It returns early while `FuncPAF` is missing and draws nothing unless
    /// a bay is selected and bay gizmos are displayed.
    /// </summary>
    void Update()
    {
        if (isOpened)
        {
            if (GameObjectToConfigure != null)
            {
                if (FuncPAF == null)
                {
                    return;
                }

                FunctionConf_PergolaAutoFeet.Bay bay0 = FuncPAF.GetSelectedBay();

                if (bay0 != null && FuncPAF.DisplayBayGizmos)
                {
                    // Fetched once per frame and shared by the four side blocks below.
                    Glass_PAF aGlass_activated = FuncPAF.GetOptionByType(typeof(Glass_PAF)) as Glass_PAF;

                    //North
                    if (ItemActionButtonSelectN.Active)
                    {
                        // The gizmo is found by its exact name under `RootGizmo`; a missing gizmo
                        // hides that side's icon.
                        string nameGizmoN = bay0.Name + "_gizmo_N";
                        var tGizmoN = FuncPAF.RootGizmo.Find(nameGizmoN);
                        if (tGizmoN != null)
                        {
                            // Screen position for the indicator, taken from the world position of
                            // the gizmo.
                            Vector2 screenPositionN = mainCamera.WorldToScreenPoint(tGizmoN.position);

                            var glassDataN = aGlass_activated.GetGlassData(bay0, "_N");
                            // Glass present on this side: the indicator (slot 0 for N) is drawn
                            // with state false and a delete icon, but only when this side is the
                            // selected one.
                            if(glassDataN!= null && glassDataN.Active)
                            {
                                if (ItemActionButtonSelectN.Selected)
                                {
                                    pergolaDesigner.PergolaActionIndicators.SetImageWithIndexState(0, false, screenPositionN);
                                    ItemActionButtonSelectN.ActivateDeleteIcon();
                                }
                                else
                                {
                                    // Glass present but side not selected: the icon is hidden and
                                    // the indicator slot is left as it was.
                                    ItemActionButtonSelectN.HideIcon();
                                }
                            }
                            else
                            {
                                // No glass on this side: indicator with state true and an add
                                // icon, whether or not the side is selected.
                                pergolaDesigner.PergolaActionIndicators.SetImageWithIndexState(0, true, screenPositionN);
                                ItemActionButtonSelectN.ActivateAddIcon();
                            }
                        }
                        else
                        {
                            // Gizmo not found for this bay, so no icon is shown.
                            ItemActionButtonSelectN.HideIcon();
                        }
                    }
                    else
                    {
                        // Side button inactive, e.g. height too great or `TestGlassData` failed,
                        // so no icon.
                        ItemActionButtonSelectN.HideIcon();
                    }

                    //South
                    if (ItemActionButtonSelectS.Active)
                    {
                        // Same steps as North, using indicator slot 1.
                        string nameGizmoS = bay0.Name + "_gizmo_S";
                        var tGizmoS = FuncPAF.RootGizmo.Find(nameGizmoS);
                        if (tGizmoS != null)
                        {
                            Vector2 screenPositionS = mainCamera.WorldToScreenPoint(tGizmoS.position);

                            var glassDataS = aGlass_activated.GetGlassData(bay0, "_S");
                            if (glassDataS != null && glassDataS.Active)
                            {
                                if (ItemActionButtonSelectS.Selected)
                                {
                                    pergolaDesigner.PergolaActionIndicators.SetImageWithIndexState(1, false, screenPositionS);
                                    ItemActionButtonSelectS.ActivateDeleteIcon();
                                }
                                else
                                {
                                    ItemActionButtonSelectS.HideIcon();
                                }
                            }
                            else
                            {
                                pergolaDesigner.PergolaActionIndicators.SetImageWithIndexState(1, true, screenPositionS);
                                ItemActionButtonSelectS.ActivateAddIcon();
                            }
                        }
                        else
                        {
                            ItemActionButtonSelectS.HideIcon();
                        }
                    }
                    else
                    {
                        ItemActionButtonSelectS.HideIcon();
                    }

                    //East
                    if (ItemActionButtonSelectE.Active)
                    {
                        // Same steps as North, using indicator slot 2.
                        string nameGizmoE = bay0.Name + "_gizmo_E";
                        var tGizmoE = FuncPAF.RootGizmo.Find(nameGizmoE);
                        if (tGizmoE != null)
                        {
                            Vector2 screenPositionE = mainCamera.WorldToScreenPoint(tGizmoE.position);

                            var glassDataE = aGlass_activated.GetGlassData(bay0, "_E");
                            if (glassDataE != null && glassDataE.Active)
                            {
                                if (ItemActionButtonSelectE.Selected)
                                {
                                    pergolaDesigner.PergolaActionIndicators.SetImageWithIndexState(2, false, screenPositionE);
                                    ItemActionButtonSelectE.ActivateDeleteIcon();
                                }
                                else
                                {
                                    ItemActionButtonSelectE.HideIcon();
                                }
                            }
                            else
                            {
                                pergolaDesigner.PergolaActionIndicators.SetImageWithIndexState(2, true, screenPositionE);
                                ItemActionButtonSelectE.ActivateAddIcon();
                            }
                        }
                        else
                        {
                            ItemActionButtonSelectE.HideIcon();
                        }
                    }
                    else
                    {
                        ItemActionButtonSelectE.HideIcon();
                    }

                    //West
                    if (ItemActionButtonSelectW.Active)
                    {
                        // Same steps as North, using indicator slot 3.
                        string nameGizmoW = bay0.Name + "_gizmo_W";
                        var tGizmoW = FuncPAF.RootGizmo.Find(nameGizmoW);
                        if (tGizmoW != null)
                        {
                            Vector2 screenPositionW = mainCamera.WorldToScreenPoint(tGizmoW.position);

                            var glassDataW = aGlass_activated.GetGlassData(bay0, "_W");
                            if (glassDataW != null && glassDataW.Active)
                            {
                                if (ItemActionButtonSelectW.Selected)
                                {
                                    pergolaDesigner.PergolaActionIndicators.SetImageWithIndexState(3, false, screenPositionW);
                                    ItemActionButtonSelectW.ActivateDeleteIcon();
                                }
                                else
                                {
                                    ItemActionButtonSelectW.HideIcon();
                                }
                            }
                            else
                            {
                                pergolaDesigner.PergolaActionIndicators.SetImageWithIndexState(3, true, screenPositionW);
                                ItemActionButtonSelectW.ActivateAddIcon();
                            }
                        }
                        else
                        {
                            ItemActionButtonSelectW.HideIcon();
                        }
                    }
                    else
                    {
                        ItemActionButtonSelectW.HideIcon();
                    }
                }
            }
        }
    }

    /// <summary>
    /// Shows gizmos on all four sides of the selected bay and makes the action indicators visible;
    /// used on `Open`.
    /// </summary>
    void UpdateBayModelGizmos()
    {
        FuncPAF.ShowBayGizmos(false, false, Vector4.zero);

        // `Vector4.one` enables N, S, E and W alike, unlike the per-side mask built in
        // `SelectSubObject`.
        Vector4 myMask = Vector4.one;
        FuncPAF.DisplayBayGizmosNSEW = myMask;

        // Gizmos are hidden first and then shown with the stored mask, so any earlier partial mask
        // is replaced.
        FuncPAF.ShowBayGizmos(false, true, FuncPAF.DisplayBayGizmosNSEW);
        pergolaDesigner.PergolaActionIndicators.SetVisibility(true);


    }

    /// <summary>
    /// Wires the opening-type and swing-door buttons. Each acts only when a bay is selected, the
    /// glass option exists and `GetGlassData` returns data for `SelectedSide`. After changing that
    /// data it regenerates and refreshes the buttons.
    /// </summary>
    void SetUpButtonActions()
    {
        // Central opening sets `CenterOpening` to true.
        centralOpenningButton.Button.onClick.AddListener(() =>
        {
            FunctionConf_PergolaAutoFeet.Bay bay0 = FuncPAF.GetSelectedBay();
            Glass_PAF aGlass_activated = FuncPAF.GetOptionByType(typeof(Glass_PAF)) as Glass_PAF;

            if (bay0 != null && aGlass_activated != null)
            {
                Glass_PAF.PergolaGlassData glassData = aGlass_activated.GetGlassData(bay0, SelectedSide);

                if (glassData != null)
                {
                    glassData.CenterOpening = true;

                    // `UpgradeOrDowngrade` is called with the changed data before `GenerateCR`, so
                    // the new opening type is applied before regeneration.
                    aGlass_activated.UpgradeOrDowngrade(bay0, SelectedSide, glassData);

                    // `UpdateButtonsState` runs after `GenerateCR` so the marks and enabled flags
                    // reflect the changed data.
                    FuncPAF.GenerateCR(true);
                    UpdateButtonsState();
                }
            }
        });

        lateralOpenningButton.Button.onClick.AddListener(() =>
        {
            FunctionConf_PergolaAutoFeet.Bay bay0 = FuncPAF.GetSelectedBay();
            Glass_PAF aGlass_activated = FuncPAF.GetOptionByType(typeof(Glass_PAF)) as Glass_PAF;

            if (bay0 != null && aGlass_activated != null)
            {
                Glass_PAF.PergolaGlassData glassData = aGlass_activated.GetGlassData(bay0, SelectedSide);

                if (glassData != null)
                {
                    glassData.CenterOpening = false;

                    aGlass_activated.UpgradeOrDowngrade(bay0, SelectedSide, glassData);

                    FuncPAF.GenerateCR(true);
                    UpdateButtonsState();
                }
            }
        });

        // The swing-door buttons only set `NbSwingDoors` (3, 4 or 5) and regenerate; unlike the
        // opening buttons they do not call `UpgradeOrDowngrade`.
        threeRodButton.Button.onClick.AddListener(() =>
        {
            FunctionConf_PergolaAutoFeet.Bay bay0 = FuncPAF.GetSelectedBay();
            Glass_PAF aGlass_activated = FuncPAF.GetOptionByType(typeof(Glass_PAF)) as Glass_PAF;

            if (bay0 != null && aGlass_activated != null)
            {
                Glass_PAF.PergolaGlassData glassData = aGlass_activated.GetGlassData(bay0, SelectedSide);
                if (glassData != null)
                {
                    glassData.NbSwingDoors = 3;

                    FuncPAF.GenerateCR(true);
                    UpdateButtonsState();
                }
            }
        });

        fourRodButton.Button.onClick.AddListener(() =>
        {
            FunctionConf_PergolaAutoFeet.Bay bay0 = FuncPAF.GetSelectedBay();
            Glass_PAF aGlass_activated = FuncPAF.GetOptionByType(typeof(Glass_PAF)) as Glass_PAF;

            if (bay0 != null && aGlass_activated != null)
            {
                Glass_PAF.PergolaGlassData glassData = aGlass_activated.GetGlassData(bay0, SelectedSide);
                if (glassData != null)
                {
                    glassData.NbSwingDoors = 4;

                    FuncPAF.GenerateCR(true);
                    UpdateButtonsState();
                }
            }
        });

        fiveRodButton.Button.onClick.AddListener(() =>
        {
            FunctionConf_PergolaAutoFeet.Bay bay0 = FuncPAF.GetSelectedBay();
            Glass_PAF aGlass_activated = FuncPAF.GetOptionByType(typeof(Glass_PAF)) as Glass_PAF;

            if (bay0 != null && aGlass_activated != null)
            {
                Glass_PAF.PergolaGlassData glassData = aGlass_activated.GetGlassData(bay0, SelectedSide);
                if (glassData != null)
                {
                    glassData.NbSwingDoors = 5;

                    FuncPAF.GenerateCR(true);
                    UpdateButtonsState();
                }
            }
        });
    }

    /// <summary>
    /// Loads each button's image key and localized label; called on every `Open`.
    /// </summary>
    void SetupButttonsData()
    {
        centralOpenningButton.LoadImage("buttonGlassCentralOpening", stringTable.TryGetLocalizedValue(StaticStrings.ButtonPergolaGlassCentralOpening));
        lateralOpenningButton.LoadImage("buttonGlassSideOpening", stringTable.TryGetLocalizedValue(StaticStrings.ButtonPergolaGlassLateralOpening));

        threeRodButton.LoadImage("buttonGlass3SwingDoors", stringTable.TryGetLocalizedValue(StaticStrings.ButtonPergolaGlass3Rod));
        fourRodButton.LoadImage("buttonGlass4SwingDoors", stringTable.TryGetLocalizedValue(StaticStrings.ButtonPergolaGlass4Rod));
        fiveRodButton.LoadImage("buttonGlass5SwingDoors", stringTable.TryGetLocalizedValue(StaticStrings.ButtonPergolaGlass5Rod));
    }

    /// <summary>
    /// Rebuilds side availability, the chosen side, and every glass control from the selected bay's
    /// data. When no bay or no glass option exists, it disables everything and clears all marks.
    /// </summary>
    void UpdateButtonsState()
    {
        // Returns early with all controls left as they were when there is no `FuncPAF`.
        if (FuncPAF == null)
        {
            return;
        }

        FunctionConf_PergolaAutoFeet.Bay bay0 = FuncPAF.GetSelectedBay();
        Glass_PAF aGlass_activated = FuncPAF.GetOptionByType(typeof(Glass_PAF)) as Glass_PAF;

        if (bay0 != null && aGlass_activated != null)
        {
            //charger Side
            string tSide = SelectedSide;

            //N
            bool activableHeight = FuncPAF.Height <= aGlass_activated.MaxHeight;
            // A side is offered only when the pergola height is within the glass option's
            // `MaxHeight` and `TestGlassData` accepts that side of the bay.
            bool tActiveN = activableHeight && aGlass_activated.TestGlassData(bay0, "_N");

            // `Active` is set on each side button before the side is chosen, because `Update` and
            // `SelectSubObject` read these flags.
            ItemActionButtonSelectN.Active = tActiveN;

            var n = aGlass_activated.GetGlassData(bay0, "_N");
            // With no side chosen, the first side with active glass wins, checked in the order N,
            // S, E, W; e.g. glass on S and W picks "_S".
            if (string.IsNullOrEmpty(tSide))
            {
                if (n != null && n.Active)
                {
                    tSide = "_N";
                }
            }

            //S
            bool tActiveS = activableHeight && aGlass_activated.TestGlassData(bay0, "_S");
            // The check for S only fills `tSide` when N did not.
            ItemActionButtonSelectS.Active = tActiveS;

            var s = aGlass_activated.GetGlassData(bay0, "_S");
            if (string.IsNullOrEmpty(tSide))
            {
                if (s != null && s.Active)
                {
                    tSide = "_S";
                }
            }

            //E
            bool tActiveE = activableHeight && aGlass_activated.TestGlassData(bay0, "_E");

            ItemActionButtonSelectE.Active = tActiveE;

            var e = aGlass_activated.GetGlassData(bay0, "_E");
            if (string.IsNullOrEmpty(tSide))
            {
                if (e != null && e.Active)
                {
                    tSide = "_E";
                }
            }

            //W
            bool tActiveW = activableHeight && aGlass_activated.TestGlassData(bay0, "_W");

            ItemActionButtonSelectW.Active = tActiveW;

            var w = aGlass_activated.GetGlassData(bay0, "_W");
            if (string.IsNullOrEmpty(tSide))
            {
                if (w != null && w.Active)
                {
                    tSide = "_W";
                }
            }

            //Side
            SelectedSide = tSide;
            // Records the committed side so the next side click toggles against it.
            _oldSelectedSide = SelectedSide;

            //Slider
            var selectedDataGlass = aGlass_activated.GetGlassData(bay0, SelectedSide);

            // Controls are enabled only when the chosen side has active glass; with "" or no data
            // the else branch disables them all.
            if (selectedDataGlass != null && selectedDataGlass.Active)
            {
                openingSlider.SetIsActive(true);
                // Usable span for the glass: bay width minus two feet for N and S, depth minus two
                // feet for E and W. Example: width 4.0 and feetSize 0.15 give 3.70.
                float tMaxLength = SelectedSide == "_N" || SelectedSide == "_S" ? bay0.Width - FuncPAF.feetSize * 2 : bay0.Depth - FuncPAF.feetSize * 2;
                
                // An opening type is offered when at least one of 3, 4 or 5 swing doors fits the
                // span with that type.
                centralOpenningButton.Interactable = aGlass_activated.TestGlassDataLimits(3, true, tMaxLength) || aGlass_activated.TestGlassDataLimits(4, true, tMaxLength) || aGlass_activated.TestGlassDataLimits(5, true, tMaxLength);
                // The mark follows the stored `CenterOpening` flag, so exactly one of the two
                // opening buttons is marked.
                if (selectedDataGlass.Active && selectedDataGlass.CenterOpening)
                {
                    SelectOpeningButtonType(centralOpenningButton);
                }

                // Lateral opening is offered on the same rule as central opening, with the flag
                // false.
                lateralOpenningButton.Interactable = aGlass_activated.TestGlassDataLimits(3, false, tMaxLength) || aGlass_activated.TestGlassDataLimits(4, false, tMaxLength) || aGlass_activated.TestGlassDataLimits(5, false, tMaxLength);
                if (selectedDataGlass.Active && !selectedDataGlass.CenterOpening)
                {
                    SelectOpeningButtonType(lateralOpenningButton);
                }

                // Each door-count button is enabled only if that count fits the span with the
                // current opening type.
                threeRodButton.Interactable = aGlass_activated.TestGlassDataLimits(3, selectedDataGlass.CenterOpening, SelectedSide == "_N" || SelectedSide == "_S" ? bay0.Width - FuncPAF.feetSize * 2 : bay0.Depth - FuncPAF.feetSize * 2);
                if (selectedDataGlass.Active && selectedDataGlass.NbSwingDoors==3)
                {
                    SelectRodButtonType(threeRodButton);
                }

                fourRodButton.Interactable = aGlass_activated.TestGlassDataLimits(4, selectedDataGlass.CenterOpening, SelectedSide == "_N" || SelectedSide == "_S" ? bay0.Width - FuncPAF.feetSize * 2 : bay0.Depth - FuncPAF.feetSize * 2);
                if (selectedDataGlass.Active && selectedDataGlass.NbSwingDoors == 4)
                {
                    SelectRodButtonType(fourRodButton);
                }

                fiveRodButton.Interactable = aGlass_activated.TestGlassDataLimits(5, selectedDataGlass.CenterOpening, SelectedSide == "_N" || SelectedSide == "_S" ? bay0.Width - FuncPAF.feetSize * 2 : bay0.Depth - FuncPAF.feetSize * 2);
                if (selectedDataGlass.Active && selectedDataGlass.NbSwingDoors == 5)
                {
                    SelectRodButtonType(fiveRodButton);
                }

                // The slider shows the stored `Opening` (0–1); the ternary's fallback is never
                // used here since this branch already requires active data.
                openingSlider.SetValueFromRange((selectedDataGlass != null && selectedDataGlass.Active) ? selectedDataGlass.Opening : OpeningMin);
            }
            else
            {
                // Nothing selectable on this side, so all controls are disabled and their marks
                // removed.
                openingSlider.SetIsActive(false);

                centralOpenningButton.Interactable = false;
                lateralOpenningButton.Interactable = false;

                threeRodButton.Interactable = false;
                fourRodButton.Interactable = false;
                fiveRodButton.Interactable = false;

                ClearSelectedButtons();
            }
        }
        else
        {
            // No bay or no glass option: every side button is also made inactive, which makes
            // `Update` hide all side icons.
            ItemActionButtonSelectN.Active = false;
            ItemActionButtonSelectS.Active = false;
            ItemActionButtonSelectE.Active = false;
            ItemActionButtonSelectW.Active = false;

            openingSlider.SetIsActive(false);

            centralOpenningButton.Interactable = false;
            lateralOpenningButton.Interactable = false;

            threeRodButton.Interactable = false;
            fourRodButton.Interactable = false;
            fiveRodButton.Interactable = false;

            ClearSelectedButtons();
        }
    }
    #endregion Private Methods

    #region On-Action Methods
    /// <summary>
    /// Writes the slider value (0–1) into the selected side's `Opening`, regenerates with
    /// `GenerateCR(false)` and refreshes the controls.
    /// </summary>
    void OnOpeningSliderValueChanged(float value)
    {
        FunctionConf_PergolaAutoFeet.Bay bay0 = FuncPAF.GetSelectedBay();
        Glass_PAF aGlass_activated = FuncPAF.GetOptionByType(typeof(Glass_PAF)) as Glass_PAF;

        // The data comes from `SelectedSide` at the moment the slider moves; the slider is enabled
        // only when `UpdateButtonsState` found active data for that side.
        var glassData = aGlass_activated.GetGlassData(bay0, SelectedSide);
        glassData.Opening = value;

        FuncPAF.GenerateCR(false);

        UpdateButtonsState();
    }

    /// <summary>
    /// Side button clicks go to the same handlers as gizmo clicks in `SelectSubObject`.
    /// </summary>
    void SetupSideButtons()
    {
        ItemActionButtonSelectN.Button.onClick.AddListener(() => { OnChooseSideN(); });
        ItemActionButtonSelectS.Button.onClick.AddListener(() => { OnChooseSideS(); });
        ItemActionButtonSelectE.Button.onClick.AddListener(() => { OnChooseSideE(); });
        ItemActionButtonSelectW.Button.onClick.AddListener(() => { OnChooseSideW(); });
    }

    /// <summary>
    /// Toggles glass on the North side of the selected bay. If N was the last committed side, glass
    /// is turned off and no side is selected. Otherwise N gets glass and becomes the selected side.
    /// The S, E and W handlers follow the same steps for their side.
    /// </summary>
    void OnChooseSideN()
    {
        FunctionConf_PergolaAutoFeet.Bay bay0 = FuncPAF.GetSelectedBay();
        Glass_PAF aGlass_activated = FuncPAF.GetOptionByType(typeof(Glass_PAF)) as Glass_PAF;

        if (bay0 != null && aGlass_activated != null)
        {
            var glassData0 = aGlass_activated.GetGlassData(bay0, "_N");

            if (glassData0 != null)
            {
                // `UpgradeOrDowngrade` runs when N already has glass but was not the committed
                // side, i.e. before re-activating existing glass.
                if (glassData0.Active && _oldSelectedSide != "_N")
                {
                    aGlass_activated.UpgradeOrDowngrade(bay0, "_N", glassData0);
                }

                // Toggle rule: a click on the committed side turns glass off; a click on any other
                // side turns it on. E.g. old "_S", click N: N becomes active and selected.
                glassData0.Active = _oldSelectedSide != "_N" ? true : false;
                if (glassData0.Active)
                {
                    // When glass is turned on, `HideOtherOptions` receives this bay, side and
                    // data.
                    FuncPAF.HideOtherOptions(bay0, "_N", glassData0);
                }


                // The button's `Selected` flag and `SelectedSide` follow the new state; "" clears
                // the side mark through the setter.
                ItemActionButtonSelectN.Selected = glassData0.Active;
                SelectedSide = glassData0.Active? "_N" : "";
                // Committed here so a second click on N turns the glass back off.
                _oldSelectedSide = SelectedSide;

                // Regenerates with `GenerateCR(true)` only when data for the side exists.
                FuncPAF.GenerateCR(true);
            }
        }

        // Runs even when no bay or data was found, so the controls always match the current state.
        UpdateButtonsState();
    }

    /// <summary>
    /// South version of `OnChooseSideN`, with the same toggle rule against `_oldSelectedSide`.
    /// </summary>
    void OnChooseSideS()
    {
        FunctionConf_PergolaAutoFeet.Bay bay0 = FuncPAF.GetSelectedBay();
        Glass_PAF aGlass_activated = FuncPAF.GetOptionByType(typeof(Glass_PAF)) as Glass_PAF;

        if (bay0 != null && aGlass_activated != null)
        {
            var glassData0 = aGlass_activated.GetGlassData(bay0, "_S");

            if (glassData0 != null)
            {
                if (glassData0.Active && _oldSelectedSide != "_S")
                {
                    aGlass_activated.UpgradeOrDowngrade(bay0, "_S", glassData0);
                }

                glassData0.Active = _oldSelectedSide != "_S" ? true : false;
                if (glassData0.Active)
                {
                    FuncPAF.HideOtherOptions(bay0, "_S", glassData0);
                }

                ItemActionButtonSelectS.Selected = glassData0.Active;
                SelectedSide = glassData0.Active ? "_S" : "";
                _oldSelectedSide = SelectedSide;

                FuncPAF.GenerateCR(true);
            }
        }

        UpdateButtonsState();
    }

    /// <summary>
    /// East version of `OnChooseSideN`, with the same toggle rule against `_oldSelectedSide`.
    /// </summary>
    void OnChooseSideE()
    {
        FunctionConf_PergolaAutoFeet.Bay bay0 = FuncPAF.GetSelectedBay();
        Glass_PAF aGlass_activated = FuncPAF.GetOptionByType(typeof(Glass_PAF)) as Glass_PAF;

        if (bay0 != null && aGlass_activated != null)
        {
            var glassData0 = aGlass_activated.GetGlassData(bay0, "_E");

            if (glassData0 != null)
            {
                if (glassData0.Active && _oldSelectedSide != "_E")
                {
                    aGlass_activated.UpgradeOrDowngrade(bay0, "_E", glassData0);
                }

                glassData0.Active = _oldSelectedSide != "_E" ? true : false;
                if (glassData0.Active)
                {
                    FuncPAF.HideOtherOptions(bay0, "_E", glassData0);
                }

                ItemActionButtonSelectE.Selected = glassData0.Active;
                SelectedSide = glassData0.Active ? "_E" : "";
                _oldSelectedSide = SelectedSide;

                FuncPAF.GenerateCR(true);
            }           
        }

        UpdateButtonsState();
    }

    /// <summary>
    /// West version of `OnChooseSideN`, with the same toggle rule against `_oldSelectedSide`.
    /// </summary>
    void OnChooseSideW()
    {
        FunctionConf_PergolaAutoFeet.Bay bay0 = FuncPAF.GetSelectedBay();
        Glass_PAF aGlass_activated = FuncPAF.GetOptionByType(typeof(Glass_PAF)) as Glass_PAF;

        if (bay0 != null && aGlass_activated != null)
        {
            var glassData0 = aGlass_activated.GetGlassData(bay0, "_W");

            if (glassData0 != null)
            {
                if (glassData0.Active && _oldSelectedSide != "_W")
                {
                    aGlass_activated.UpgradeOrDowngrade(bay0, "_W", glassData0);
                }

                glassData0.Active = _oldSelectedSide != "_W" ? true : false;
                if (glassData0.Active)
                {
                    FuncPAF.HideOtherOptions(bay0, "_W", glassData0);
                }

                ItemActionButtonSelectW.Selected = glassData0.Active;
                SelectedSide = glassData0.Active ? "_W" : "";
                _oldSelectedSide = SelectedSide;

                FuncPAF.GenerateCR(true);
            }
        }

        UpdateButtonsState();
    }
    #endregion On-Action Methods

    #region Extra Methods

    /// <summary>
    /// Removes the opening-type, door-count and side marks and forgets all three, so the next
    /// select call has nothing to unmark.
    /// </summary>
    void ClearSelectedButtons()
    {
        if (_selectedOpeningTypeButton != null)
        {
            _selectedOpeningTypeButton.DeSelectMark();
        }

        _selectedOpeningTypeButton = null;

        if (_selectedRodButton != null)
        {
            _selectedRodButton.DeSelectMark();
        }

        _selectedRodButton = null;

        if (_selectedSideButton != null)
        {
            _selectedSideButton.DeSelectMark();
        }

        _selectedSideButton = null;
    }

    /// <summary>
    /// Moves the door-count mark to `newButton`; the previous one is unmarked first, so at most one
    /// is marked. Marking the already-marked button just marks it again.
    /// </summary>
    private void SelectRodButtonType(PergolaItemButton newButton)
    {
        if (_selectedRodButton != null)
        {
            _selectedRodButton.DeSelectMark();
        }

        _selectedRodButton = newButton;
        _selectedRodButton.MarkSelected();
    }

    /// <summary>
    /// Same single-mark rule for the opening-type buttons.
    /// </summary>
    private void SelectOpeningButtonType(PergolaItemButton newButton)
    {
        if (_selectedOpeningTypeButton != null)
        {
            _selectedOpeningTypeButton.DeSelectMark();
        }

        _selectedOpeningTypeButton = newButton;
        _selectedOpeningTypeButton.MarkSelected();
    }

    /// <summary>
    /// Same single-mark rule for the side buttons; called by the `SelectedSide` setter.
    /// </summary>
    private void SelectSideButton(PergolaSideButton pergolaSideButton)
    {
        if (_selectedSideButton != null)
        {
            _selectedSideButton.DeSelectMark();
        }

        _selectedSideButton = pergolaSideButton;
        _selectedSideButton.MarkSelected();
    }
    #endregion Extra Methods
}
}
