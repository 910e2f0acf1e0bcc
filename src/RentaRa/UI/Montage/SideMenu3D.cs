/*
 * Puts the object manipulation panel into one of four modes that change the whole scene: scale,
 * tilt, perspective or roll. Each button handler sets up the labels and ranges of slider 1 and
 * sometimes slider 2, fills them from the current scene values, opens the panel, shows the grid
 * and records the mode in RightMenuHolderMontage.rightMenuMontageActions. While this side menu is
 * open, LateUpdate reads gesture deltas every frame and keeps the scene and the sliders in step
 * both ways. A moved slider sets an absolute scene value, and a gesture changes the value by a
 * relative step and moves the slider to match. Start must run first, because it stores the menu
 * holder and the avatar that the other methods use.
 */
using RentaRa;
using OneShot.GlobalStatics.General;
using OneShot.GlobalStatics.Montage;
using RentaRa.Managers;
using RentaRa.Scriptables;
using RentaRa.UI.MainMenu;
using OneShot.Utils;
using Zalnorel;
using Zalnorel.Global;
using UnityEngine;
using UnityEngine.Localization;
using UnityEngine.UI;

namespace RentaRa.UI.Montage
{
    public class SideMenu3D : SideMenu
    {
        [Space]
        [SerializeField] public Button scaleButton;
        [SerializeField] public Button tiltButton;
        [SerializeField] private Button prespectiveButton;
        [SerializeField] private Button rollButton;
        [SerializeField] private Button resetButton;


        /// <summary>
        /// Start fills this from the scene object named "_avatar"; if no such active object exists,
        /// the GetComponent call in Start throws.
        /// </summary>
        Avatar _avatarControl;

        readonly LocalizedStringTable _stringTable = new LocalizedStringTable(StaticStrings.Tables.MontageTable);

        /// <summary>
        /// Stored in Start; its rightMenuMontageActions field chooses the case in LateUpdate.
        /// </summary>
        RightMenuHolderMontage rightMenuHolderMontage;

        /// <summary>
        /// Filled every frame by the gesture call in LateUpdate; only deltaScale is read, as the
        /// step for whatever value the current mode edits.
        /// </summary>
        float deltaRotation = 0;
        float deltaScale = 0;
        float deltaHeight = 0;

        void Start()
        {
            rightMenuHolderMontage = MontageManager.Instance.CanvasMontage.RightMenuHolderMontage;

            scaleButton.onClick.AddListener(() => { OnScaleButtonPressed(); });
            tiltButton.onClick.AddListener(() => { OnTiltButtonPressed(); });
            prespectiveButton.onClick.AddListener(() => { OnPerspectiveButtonPressed(); });
            rollButton.onClick.AddListener(() => { OnRollButtonPressed(); });
            resetButton.onClick.AddListener(() => { OnResetButtonPressed(); });

            _avatarControl = GameObject.Find("_avatar").GetComponent<Avatar>();
        }


        private void LateUpdate()
        {
            if (_menuOpened)
            {
                PC.In.Zoom_n_drag2V_n_rotate2D(out deltaScale, out deltaHeight, out deltaRotation);

                ObjectManipulationPanel objectManipulationPanel = MontageManager.Instance.CanvasMontage.ObjectManipulationPanel;

                // The mode is set by the button handlers here, or set back to None by the holder
                // or by OnResetButtonPressed.
                switch (rightMenuHolderMontage.rightMenuMontageActions)
                {
                    case RightMenuMontageActions.None:
                        break;

                    case RightMenuMontageActions.Scale:
                        // The slider wins first: if its remapped value differs at all (an exact
                        // float compare) from the scene scale, the scale is set to it and the
                        // floor shadows are rebuilt.
                        if (!PC.objSceneControl.GetScale().Equals(objectManipulationPanel.SliderController1.GetRemappedValue()))
                        {
                            PC.objSceneControl.SetSceneScaleAbsolute(objectManipulationPanel.SliderController1.GetRemappedValue());
                            PC.objLightConfiguration.RebuildFloorShadows();
                        }

                        // A gesture changes the scale by a fifth of the delta; for example, a
                        // delta of 0.5 passes 0.1 to SetSceneScaleRelative. The slider is then
                        // moved to the new scale so the two agree.
                        if (!deltaScale.Equals(0))
                        {
                            PC.objSceneControl.SetSceneScaleRelative(deltaScale / 5);
                            PC.objLightConfiguration.RebuildFloorShadows();
                            objectManipulationPanel.SliderController1.SetSliderFromRange(PC.objSceneControl.GetScale());
                        }

                        // In scale mode the avatar is selected again whenever nothing is selected.
                        // This works with the holder's rule that keeps the menu open in Scale mode
                        // while an object is selected.
                        if (PC.objObjInteraction.SelectedObject == null)
                        {
                            PC.objObjInteraction.SetSelected(_avatarControl.gameObject);
                        }
                        break;

                    // Slider 1 controls pan and slider 2 controls tilt. The gesture step is the
                    // delta times 10 (0.3 becomes 3), and slider 2 is updated before its own
                    // check, so that check then sees matching values.
                    case RightMenuMontageActions.Tilt:
                        if (!PC.objSceneControl.GetPan().Equals(objectManipulationPanel.SliderController1.GetRemappedValue()))
                        {
                            PC.objSceneControl.SetPanAbsolute(objectManipulationPanel.SliderController1.GetRemappedValue());
                        }


                        if (!deltaScale.Equals(0))
                        {
                            PC.objSceneControl.SetTiltRelative(deltaScale * 10);
                            objectManipulationPanel.SliderController2.SetSliderFromRange(PC.objSceneControl.GetTilt());
                        }

                        if (!PC.objSceneControl.GetTilt().Equals(objectManipulationPanel.SliderController2.GetRemappedValue()))
                        {
                            PC.objSceneControl.SetTiltAbsolute(objectManipulationPanel.SliderController2.GetRemappedValue());

                        }
                        break;

                    // Same pattern as tilt, with slider 2 controlling perspective instead.
                    case RightMenuMontageActions.Prespective:
                        if (!PC.objSceneControl.GetPan().Equals(objectManipulationPanel.SliderController1.GetRemappedValue()))
                        {
                            PC.objSceneControl.SetPanAbsolute(objectManipulationPanel.SliderController1.GetRemappedValue());
                        }

                        if (!deltaScale.Equals(0))
                        {
                            PC.objSceneControl.SetPerspectiveRelative(deltaScale * 10);
                            objectManipulationPanel.SliderController2.SetSliderFromRange(PC.objSceneControl.GetPerspective());
                        }

                        if (!PC.objSceneControl.GetPerspective().Equals(objectManipulationPanel.SliderController2.GetRemappedValue()))
                        {
                            PC.objSceneControl.SetPerspectiveAbsolute(objectManipulationPanel.SliderController2.GetRemappedValue());

                        }
                        break;

                    // Roll uses only slider 1, with the delta times 10 as the gesture step; pan is
                    // not changed in this mode.
                    case RightMenuMontageActions.Roll:

                        if (!deltaScale.Equals(0))
                        {
                            PC.objSceneControl.SetRollRelative(deltaScale * 10);
                            objectManipulationPanel.SliderController1.SetSliderFromRange(PC.objSceneControl.GetRoll());
                        }

                        if (!PC.objSceneControl.GetRoll().Equals(objectManipulationPanel.SliderController1.GetRemappedValue()))
                        {
                            PC.objSceneControl.SetRollAbsolute(objectManipulationPanel.SliderController1.GetRemappedValue());
                        }
                        break;

                }
            }
        }

        /// <summary>
        /// The holder's ClearOpenedMenusAction calls this before it sets the mode to None; this
        /// menu clears nothing of its own.
        /// </summary>
        public override void ResetAction()
        {

        }

        /// <summary>
        /// The scale slider runs from 0.11 to 4 and is shown with two decimals. This handler shows
        /// the avatar and the line display, and selects the avatar if nothing is selected, unlike
        /// the other modes, which clear the selection.
        /// </summary>
        public void OnScaleButtonPressed()
        {
            ObjectManipulationPanel objectManipulationPanel = MontageManager.Instance.CanvasMontage.ObjectManipulationPanel;

            objectManipulationPanel.SliderController1.SetUp( _stringTable.TryGetLocalizedValue(StaticStrings.Scale), new Vector2(0.11f, 4), StaticStrings.Units.scaleUnit, 0,"F2", -1);
            objectManipulationPanel.SliderController1.SetSliderFromRange(PC.objSceneControl.GetScale());

            objectManipulationPanel.SetTitleName(_stringTable.TryGetLocalizedValue(StaticStrings.Scale));
            objectManipulationPanel.SlidersMode = MenuSlidersMode.One;
            objectManipulationPanel.Open();

            EnableSlideres();
            MontageManager.Instance.gridControl.ChangeGridVisibility(true);

            MontageManager.Instance.DisplayAvatar = true;

            PC.objGUIMenuMain.ActivateLineDisplay(true, true);
            rightMenuHolderMontage.rightMenuMontageActions = RightMenuMontageActions.Scale;
            if (PC.objObjInteraction.SelectedObject == null)
            {
                PC.objObjInteraction.SetSelected(_avatarControl.gameObject);
            }
        }

        /// <summary>
        /// Slider 1 edits pan from -180 to 180 degrees and slider 2 edits tilt from -10 to 90. The
        /// avatar is hidden and the selection cleared, so the holder's click-outside check will
        /// close the menu.
        /// </summary>
        public void OnTiltButtonPressed()
        {

            ObjectManipulationPanel objectManipulationPanel = MontageManager.Instance.CanvasMontage.ObjectManipulationPanel;

            objectManipulationPanel.SliderController1.SetUp(_stringTable.TryGetLocalizedValue(StaticStrings.Rotation), new Vector2(-180, 180), StaticStrings.Units.degreeUnit, 0, "F2", -1);
            objectManipulationPanel.SliderController1.SetSliderFromRange(PC.objSceneControl.GetPan());

            objectManipulationPanel.SliderController2.SetUp(_stringTable.TryGetLocalizedValue(StaticStrings.Tilt), new Vector2(-10, 90), StaticStrings.Units.degreeUnit, 0, "F2", -1);
            objectManipulationPanel.SliderController2.SetSliderFromRange(PC.objSceneControl.GetTilt());

            objectManipulationPanel.SetTitleName(_stringTable.TryGetLocalizedValue(StaticStrings.Tilt));
            objectManipulationPanel.SlidersMode = MenuSlidersMode.Two;
            objectManipulationPanel.Open();

            EnableSlideres();

            if(MontageManager.Instance.DisplayAvatar)
            {
                MontageManager.Instance.DisplayAvatar = false;
            }

            PC.objObjInteraction.SetSelected(null);
            rightMenuHolderMontage.rightMenuMontageActions = RightMenuMontageActions.Tilt;
            MontageManager.Instance.gridControl.ChangeGridVisibility(true);
        }

        /// <summary>
        /// Uses the same pan slider as tilt, but slider 2 edits perspective from 40 to 90 degrees.
        /// </summary>
        void OnPerspectiveButtonPressed()
        {
            ObjectManipulationPanel objectManipulationPanel = MontageManager.Instance.CanvasMontage.ObjectManipulationPanel;

            objectManipulationPanel.SliderController1.SetUp(_stringTable.TryGetLocalizedValue(StaticStrings.Rotation), new Vector2(-180, 180), StaticStrings.Units.degreeUnit, 0, "F2", -1);
            objectManipulationPanel.SliderController1.SetSliderFromRange(PC.objSceneControl.GetPan());

            objectManipulationPanel.SliderController2.SetUp(_stringTable.TryGetLocalizedValue(StaticStrings.Perspective), new Vector2(40, 90), StaticStrings.Units.degreeUnit, 0, "F2", -1);
            objectManipulationPanel.SliderController2.SetSliderFromRange(PC.objSceneControl.GetPerspective());

            objectManipulationPanel.SetTitleName(_stringTable.TryGetLocalizedValue(StaticStrings.Perspective));
            objectManipulationPanel.SlidersMode = MenuSlidersMode.Two;
            objectManipulationPanel.Open();

            EnableSlideres();
            if (MontageManager.Instance.DisplayAvatar)
            {
                MontageManager.Instance.DisplayAvatar = false;
            }

            PC.objObjInteraction.SetSelected(null);

            MontageManager.Instance.gridControl.ChangeGridVisibility(true);
            rightMenuHolderMontage.rightMenuMontageActions = RightMenuMontageActions.Prespective;
        }

        /// <summary>
        /// A single slider limits roll to between -15 and 15 degrees.
        /// </summary>
        void OnRollButtonPressed()
        {
            ObjectManipulationPanel objectManipulationPanel = MontageManager.Instance.CanvasMontage.ObjectManipulationPanel;

            objectManipulationPanel.SliderController1.SetUp(_stringTable.TryGetLocalizedValue(StaticStrings.Roll), new Vector2(-15, 15), StaticStrings.Units.degreeUnit, 0, "F2", -1);
            objectManipulationPanel.SliderController1.SetSliderFromRange(PC.objSceneControl.GetRoll());

            objectManipulationPanel.SetTitleName(_stringTable.TryGetLocalizedValue(StaticStrings.Roll));
            objectManipulationPanel.SlidersMode = MenuSlidersMode.One;
            objectManipulationPanel.Open();

            EnableSlideres();


            if (MontageManager.Instance.DisplayAvatar)
            {
                MontageManager.Instance.DisplayAvatar = false;
            }

            PC.objObjInteraction.SetSelected(null);

            MontageManager.Instance.gridControl.ChangeGridVisibility(true);

            rightMenuHolderMontage.rightMenuMontageActions = RightMenuMontageActions.Roll;
        }

        /// <summary>
        /// Restores the scene's backup values, puts the avatar back at the origin and saves to the
        /// model. Setting the mode to None stops LateUpdate from pushing the old slider values back
        /// onto the restored scene.
        /// </summary>
        void OnResetButtonPressed()
        {
            PC.objSceneControl.RestoreBkup();
            _avatarControl.gameObject.transform.position = Vector3.zero;
            PC.objSceneControl.saveToModel();

            rightMenuHolderMontage.rightMenuMontageActions = RightMenuMontageActions.None;
        }

        /// <summary>
        /// All three sliders are switched on whatever the mode; the caller sets SlidersMode to One
        /// or Two on its own.
        /// </summary>
        private void EnableSlideres()
        {
            ObjectManipulationPanel objectManipulationPanel = MontageManager.Instance.CanvasMontage.ObjectManipulationPanel;
            objectManipulationPanel.SliderController1.SetIsActive( true);
            objectManipulationPanel.SliderController2.SetIsActive( true);
            objectManipulationPanel.SliderController3.SetIsActive( true);
        }


    }
}
