/*
 * Builds a guided tutorial over the montage editor by filling the step lists of a
 * TutorialMontageSequence and supplying the behaviour behind its interactive steps. Each public
 * Setup or Prepare method appends SequenceStep entries to one list, pointing them at live UI
 * objects reached through MontageManager, ModalsManager and Global.PC. DoStepAction steps start a
 * coroutine here that reshapes the UI and polls scene state, such as tilt, pan, scale, positions,
 * material index, light values, surface points and key or mouse releases, and then calls
 * tutorialSequence.ShowNextStep. StartTutorial is the entry point: one frame later it fills the
 * tilt steps and starts the sequence. Light time and azimuth captured during the slider steps are
 * kept in fields and written back by SaveFileAndLoad, which then saves the tutorial scene and
 * loads it again.
 */
using RentaRa.Managers;
using RentaRa.UI;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using DG.Tweening;
using RentaRa.UI.Montage;
using Zalnorel;
using Zalnorel.InputEvents;
using InputEvents = Zalnorel.InputEvents;
using Abu;

namespace RentaRa.Tutorial
{
    /// <summary>
    /// Every wait coroutine runs on this component, so deactivating its GameObject or destroying it
    /// stops any pending step wait.
    /// </summary>
    public class TutorialMontageManger : MonoBehaviour
    {
        /// <summary>
        /// Set by the first Awake; a later instance leaves it unchanged and only logs an error.
        /// </summary>
        public static TutorialMontageManger Instance;

        /// <summary>
        /// Tutorial overlay used for the message window, the hand and click icons, the fade image,
        /// actionButton and the highlight rectangles that non-UI steps point at.
        /// </summary>
        [SerializeField] private CanvasTutorial canvasTutorial;
        /// <summary>
        /// Receives every step list built here; its ShowNextStep is what each waiting coroutine
        /// calls once the user has done what the step asks.
        /// </summary>
        [SerializeField] private TutorialMontageSequence tutorialSequence;

        [Space]
        [SerializeField] private RightMenuHolderMontage rightMenuHolderMontage;
        /// <summary>
        /// Its GetButtonWithText finds left menu category buttons by name. This component and
        /// rightMenuHolderMontage are disabled when the tutorial starts.
        /// </summary>
        [SerializeField] private LeftMenuHolderMontage leftMenuHolderMontage;
        [Space]
        [SerializeField] private GameObject rightMenuItems;
        /// <summary>
        /// Scene marker the avatar has to be walked to; shown only during WaitUserToMoveCharacter
        /// and destroyed in SaveFileAndLoad.
        /// </summary>
        [SerializeField] private Transform avatarTargetPos;
        [SerializeField] private GridControl gridControl;
        /// <summary>
        /// Parent that is searched for the surface object: its child at index 2 is the default, and
        /// a child whose name contains "CTRsol_pentagon" replaces it.
        /// </summary>
        [SerializeField] private Transform mainNode;
        /// <summary>
        /// Light time read at the start of WaitToAdjustTimeSlider and written back in
        /// SaveFileAndLoad; it stays 0 if that coroutine never ran.
        /// </summary>
        private float _startLightTime;
        /// <summary>
        /// Same role for the light azimuth, captured in WaitToAdjustOrientationSlider.
        /// </summary>
        private float _startOrientationTime;

        private void Awake()
        {
            // Only the first instance registers; a duplicate is not destroyed, it just logs.
            if (Instance == null)
            {
                Instance = this;
            }
            else if (Instance != this)
            {
                Debug.LogError("Multiple TutorialManager instances in the scene");
            }
        }

        private void Start()
        {
            // Paired with the unsubscribe in OnDestroy so the panel's event holds no reference to
            // this component after it is destroyed.
            MontageManager.Instance.CanvasMontage.AdjustingLightUI.OnPanelStateChanged += OnLightPanelStateChanged;
        }

        private void OnDestroy()
        {
            MontageManager.Instance.CanvasMontage.AdjustingLightUI.OnPanelStateChanged -= OnLightPanelStateChanged;
        }

        /// <summary>
        /// Entry point; the actual setup runs one frame later in WaitFrameToDisablePanels.
        /// </summary>
        public void StartTutorial()
        {
            Debug.Log("Tutorial started");
            // Started on this component, so the wait ends if this object is deactivated before the
            // next frame.
            StartCoroutine(WaitFrameToDisablePanels());
        }


        IEnumerator WaitFrameToDisablePanels()
        {
            // Resumes on the next frame, so the tilt steps capture UI references as they are after
            // that frame.
            yield return null;
            // gridTiltSteps has to be filled before tutorialSequence.StartTutorial runs, which is
            // why this call comes first.
            PrepareGridTiltRotationTutorial();
            tutorialSequence.StartTutorial();
            // Only the holder components are disabled, not their GameObjects, so the menus stay on
            // screen.
            rightMenuHolderMontage.enabled = false;
            leftMenuHolderMontage.enabled = false;
            // Starting camera values are tilt 18, pan 0 and scale 0.75. The tilt wait needs 0.95
            // or below and the scale wait needs 1.13 or above, so both start outside their
            // targets.
            Global.PC.objSceneControl.SetTiltAbsolute(18);
            Global.PC.objSceneControl.SetPanAbsolute(0);
            Global.PC.objSceneControl.SetSceneScaleAbsolute(0.75f);
        }

        private void OnLightPanelStateChanged(bool value)
        {
        }

        /// <summary>
        /// Puts the avatar back at the world origin and hides it, together with the click icon, the
        /// target marker and the free hand used by WaitUserToMoveCharacter. avatarTargetPos is
        /// destroyed in SaveFileAndLoad, so this must run before that.
        /// </summary>
        public void ResetAvatar()
        {
            MontageManager.Instance.GetAvatar().transform.position = Vector3.zero;
            // The avatar is looked up again through MontageManager rather than cached, both here
            // and in the walk and scale coroutines.
            MontageManager.Instance.GetAvatar().gameObject.SetActive(false);
            canvasTutorial.clickingMouseIcon.HideClickIcon();
            avatarTargetPos.gameObject.SetActive(false);
            canvasTutorial.GetFreeHandTransform().gameObject.SetActive(false);
        }


        /// <summary>
        /// Appends the six tilt and pan steps. The last two are DoStepAction steps whose coroutines
        /// decide when the sequence moves on. Every highlight reference is resolved now, when the
        /// list is built, not when the step is shown.
        /// </summary>
        void PrepareGridTiltRotationTutorial()
        {
            // First step plays the tilt clip named in otherInfo over the centre rectangle.
            tutorialSequence.gridTiltSteps.Add(new SequenceStep()
            {
                text = "Video.Tilt",
                otherInfo = "Tutorial/01_3D_TILT.mp4",
                objectToHighlight = canvasTutorial.centerRect.gameObject,
                stepType = SequenceStepType.ShowVideo,
                waitTime = 0.1f
            });

            // MenuButton
            tutorialSequence.gridTiltSteps.Add(new SequenceStep()
            {
                text = "gridTilt.1",
                objectToHighlight = MontageManager.Instance.CanvasMontage.rightMenuButton.gameObject,
                stepType = SequenceStepType.ObjectsClicking,
                waitTime = 0.1f
            });

            // 3DButton
            tutorialSequence.gridTiltSteps.Add(new SequenceStep()
            {
                text = "",
                objectToHighlight = MontageManager.Instance.CanvasMontage.RightMenuHolderMontage.threeDButton.gameObject,
                stepType = SequenceStepType.ObjectsClicking,
                waitTime = 0.31f
            });

            // TiltButton
            tutorialSequence.gridTiltSteps.Add(new SequenceStep()
            {
                text = "",
                objectToHighlight = MontageManager.Instance.CanvasMontage.RightMenuHolderMontage.threeDSideMenu.GetComponent<SideMenu3D>().tiltButton.gameObject,
                stepType = SequenceStepType.ObjectsClicking,
                waitTime = 0.31f
            });

            // adjust tilt waiting
            tutorialSequence.gridTiltSteps.Add(new SequenceStep()
            {
                text = "gridTilt.2",
                objectToHighlight = MontageManager.Instance.CanvasMontage.ObjectManipulationPanel.gameObject,
                stepType = SequenceStepType.DoStepAction,
                waitTime = 0.31f,
                activateUiBlocker = false,
                stepAction = () =>
                {
                    // activateUiBlocker is false for this step so the manipulation panel stays
                    // usable; the coroutine advances the sequence itself.
                    StartCoroutine(CallWaitUserToAdjustTilt());
                }
            });

            // adjust rotation waiting
            tutorialSequence.gridTiltSteps.Add(new SequenceStep()
            {
                text = "gridTilt.3",
                objectToHighlight = MontageManager.Instance.CanvasMontage.ObjectManipulationPanel.gameObject,
                stepType = SequenceStepType.DoStepAction,
                waitTime = 0.31f,
                activateUiBlocker = false,
                stepAction = () =>
                {
                    // Runs after the tilt coroutine calls ShowNextStep; it re-enables
                    // SliderController1, which the tilt wait turned off.
                    StartCoroutine(CallWaitUserToAdjustRotation());
                }
            });
        }

        /// <summary>
        /// Waits until tilt is at or below 0.95, then locks the slider, snaps tilt to exactly 0.95
        /// and advances.
        /// </summary>
        IEnumerator CallWaitUserToAdjustTilt()
        {
            // setups sliders clickable
            MontageManager.Instance.CanvasMontage.ObjectManipulationPanel.SliderController1.SetIsActive(false);
            Debug.Log("Waiting for user to adjust tilt");
            // The hand hint sits on SliderController2; SliderController1 was made inactive just
            // above.
            canvasTutorial.ShowMovingHandAnimationAtPosition(MontageManager.Instance.CanvasMontage.ObjectManipulationPanel.SliderController2.transform.position);
            bool tutorialHandVisible = true;
            // Baseline for the hint: the first frame in which tilt differs from this value removes
            // the hand.
            float startSliderPos = Global.PC.objSceneControl.GetTilt();
            bool tiltWrong = true;
            while (tiltWrong)
            {
                // Checked before yielding, so if tilt is already 0.95 or below the loop exits on
                // its first pass with the hand still shown. For example, with tilt 18 from
                // startup, a drag to 0.6 passes on the following frame's check.
                if(Global.PC.objSceneControl.GetTilt() <= 0.95f)
                {
                    tiltWrong = false;
                    break;
                }

                yield return null;

                // Runs after the yield, so the hand disappears on the first frame the user has
                // moved tilt at all, even before the target is reached.
                if(tutorialHandVisible && startSliderPos != Global.PC.objSceneControl.GetTilt())
                {
                    tutorialHandVisible = false;
                    canvasTutorial.HideMovingHandAnimation();
                }
            }
            // Covers the case where no frame saw tilt change, so the hint never outlives the step.
            if(tutorialHandVisible)
            {
                canvasTutorial.HideMovingHandAnimation();
            }
            // Locks SliderController2 and snaps tilt to exactly 0.95, so the next step starts from
            // the same tilt whatever value the user stopped at.
            MontageManager.Instance.CanvasMontage.ObjectManipulationPanel.SliderController2.SetIsActive(false);
            Global.PC.objSceneControl.SetTiltAbsolute(0.95f);
            yield return null;
            // After one frame and 0.1 s the slider is also set to 0.95, and tilt is set again
            // inside the log call, so the slider and the scene agree before ShowNextStep.
            yield return new WaitForSeconds(0.1f);
            MontageManager.Instance.CanvasMontage.ObjectManipulationPanel.SliderController2.SetSliderFromRange(0.95f);
            Debug.Log(Global.PC.objSceneControl.SetTiltAbsolute(0.95f));
            tutorialSequence.ShowNextStep();
        }

        /// <summary>
        /// Pan wait. It accepts any pan outside the band from -32.5 to 57.5, in either direction.
        /// For example, from pan 0, a drag to 60 or to -40 ends the wait, while 30 keeps it
        /// waiting.
        /// </summary>
        IEnumerator CallWaitUserToAdjustRotation()
        {
            // setups sliders clickable
            MontageManager.Instance.CanvasMontage.ObjectManipulationPanel.SliderController1.SetIsActive(true);
            // The hint goes on SliderController1, which is re-enabled just above after the tilt
            // wait switched it off.
            canvasTutorial.ShowMovingHandAnimationAtPosition(MontageManager.Instance.CanvasMontage.ObjectManipulationPanel.SliderController1.transform.position);
            bool tutorialHandVisible = true;
            float startSliderPos = Global.PC.objSceneControl.GetPan();

            // Mouse drag state is switched off for this wait; CallWaitUserToAdjustScale turns it
            // back on.
            InputEvents.MouseInput.GetInstance().SetMouseDragState(false);
            bool rotationWrong = true;
            while (rotationWrong)
            {
                // Strict comparisons: exactly -32.5 or exactly 57.5 still counts as inside the
                // band.
                if (Global.PC.objSceneControl.GetPan() < -32.5f || Global.PC.objSceneControl.GetPan() > 57.5f)
                {
                    rotationWrong = false;
                    break;
                }
                yield return null;

                if (tutorialHandVisible && startSliderPos != Global.PC.objSceneControl.GetPan())
                {
                    tutorialHandVisible = false;
                    canvasTutorial.HideMovingHandAnimation();
                }
            }
            if (tutorialHandVisible)
            {
                canvasTutorial.HideMovingHandAnimation();
            }
            // SliderController1 is left inactive; WaitUserToMoveCharacter and the scale wait
            // re-enable it.
            MontageManager.Instance.CanvasMontage.ObjectManipulationPanel.SliderController1.SetIsActive(false);
            yield return null;
            tutorialSequence.ShowNextStep();
        }



        /// <summary>
        /// Sets SliderController1 to 57.5, the same number as the upper edge of the pan band,
        /// before building the five scale steps. In the list, the walk-the-avatar step comes before
        /// the scale slider wait.
        /// </summary>
        public void PrepareScaleTutorial()
        {
            MontageManager.Instance.CanvasMontage.ObjectManipulationPanel.SliderController1.SetSliderFromRange(57.5f);
            tutorialSequence.scaleSteps.Add(new SequenceStep()
            {
                text = "Video.Scale",
                otherInfo = "Tutorial/02_3D_SCALE.mp4",
                objectToHighlight = canvasTutorial.centerRect.gameObject,
                stepType = SequenceStepType.ShowVideo,
            });

            // Scale
            tutorialSequence.scaleSteps.Add(new SequenceStep()
            {
                text = "gridScale.1",
                objectToHighlight = MontageManager.Instance.CanvasMontage.RightMenuHolderMontage.threeDSideMenu.GetComponent<SideMenu3D>().scaleButton.gameObject,
                stepType = SequenceStepType.ObjectsClicking,
                waitTime = 0.1f
            });

            // Move Character Instruction
            tutorialSequence.scaleSteps.Add(new SequenceStep()
            {
                text = "gridScale.4",
                objectToHighlight = canvasTutorial.topLeftRect.gameObject,
                stepType = SequenceStepType.DoStepAction,
                activateUiBlocker = false,
                waitTime = 0.1f,
                stepAction = () =>
                {
                    // Walk step between the scale button click and the scale slider wait. Its
                    // coroutine hides the right menu, which only the scale wait restores.
                    StartCoroutine(WaitUserToMoveCharacter());
                }
            });

            // adjust scale waiting
            tutorialSequence.scaleSteps.Add(new SequenceStep()
            {
                text = "gridScale.2",
                objectToHighlight = canvasTutorial.topLeftRect.gameObject,
                stepType = SequenceStepType.DoStepAction,
                activateUiBlocker = false,
                waitTime = 0.1f,
                stepAction = () =>
                {
                    // Scale wait; it also restores the UI that the walk step hid.
                    StartCoroutine(CallWaitUserToAdjustScale());
                }
            });

            // ok button waiting
            tutorialSequence.scaleSteps.Add(new SequenceStep()
            {
                text = "gridScale.3",
                objectToHighlight = MontageManager.Instance.CanvasMontage.ObjectManipulationPanel.OkButton.gameObject,
                stepType = SequenceStepType.ObjectsClicking
            });
        }

        /// <summary>
        /// Waits until the avatar is within 2 world units of avatarTargetPos while a hand icon
        /// glides across the screen from the avatar to the target, over and over.
        /// </summary>
        IEnumerator WaitUserToMoveCharacter()
        {
            canvasTutorial.TutorialFadeImage.gameObject.SetActive(false);

            MontageManager.Instance.CanvasMontage.ObjectManipulationPanel.SliderController1.SetIsActive(true);
            CanvasGroup rightMenuCanvasGroup = MontageManager.Instance.CanvasMontage.RightMenuHolderMontage.GetComponent<CanvasGroup>();
            // Hiding through the CanvasGroup (alpha 0, no raycasts, not interactable) keeps the
            // right menu active but invisible and unclickable. CallWaitUserToAdjustScale restores
            // all three values.
            rightMenuCanvasGroup.alpha = 0;
            rightMenuCanvasGroup.blocksRaycasts = false;
            rightMenuCanvasGroup.interactable = false;
            // The target marker is shown only for this step and hidden again after the loop.
            avatarTargetPos.gameObject.SetActive(true);
            Transform avatarTransform = MontageManager.Instance.GetAvatar().transform;
            bool characterMoved = false;
            Camera mainCam = Camera.main;
            RectTransform handIcon = canvasTutorial.GetFreeHandTransform();
            // The target's screen point is computed once. The hand's start point is recomputed
            // from the avatar's current screen position each time a pass ends.
            Vector3 pointEndPos = mainCam.WorldToScreenPoint(avatarTargetPos.transform.position);
            Vector3 avatarStartPos = mainCam.WorldToScreenPoint(avatarTransform.position);
            handIcon.position = avatarStartPos;
            handIcon.gameObject.SetActive(true);
            bool pointMoving = true;
            // DOMove tweens the hand over 1.5 s. OnComplete clears pointMoving, which the loop
            // uses to start the next pass.
            handIcon.DOMove(pointEndPos, 1.5f).OnComplete(() =>
            {
                pointMoving = false;
            });
            // Click icon shown with true here; it is hidden on the first avatar movement below.
            canvasTutorial.clickingMouseIcon.ShowClickIcon(true);

            bool positionChanged = false;
            // Any change from this position, however small, hides the click icon, and
            // positionChanged makes that happen only once.
            Vector3 avatarStartPosition = avatarTransform.position;
            while (!characterMoved)
            {
                // Uses 3D world distance. For example, an avatar at (0,0,0) and a target at
                // (1.5,0,1) are about 1.80 apart, under 2, so the walk counts as done. The test
                // runs before the yield, so the rest of the body still runs one more frame.
                if(Vector3.Distance(avatarTransform.position, avatarTargetPos.position) < 2f)
                {
                    characterMoved = true;
                }
                yield return null;

                // A new pass starts only after the previous tween reports completion, so tweens
                // never overlap.
                if(!pointMoving)
                {
                    pointMoving = true;
                    handIcon.transform.position = mainCam.WorldToScreenPoint(avatarTransform.position);
                    handIcon.DOMove(pointEndPos, 1.5f).OnComplete(() =>
                    {
                        pointMoving = false;
                    });
                }
                if(!positionChanged && avatarTransform.position != avatarStartPosition)
                {
                    positionChanged = true;
                    canvasTutorial.clickingMouseIcon.HideClickIcon();
                }
            }
            // Hides the hand and the marker but leaves the right menu hidden for the scale step.
            handIcon.gameObject.SetActive(false);
            avatarTargetPos.gameObject.SetActive(false);
            yield return null;
            tutorialSequence.ShowNextStep();
        }

        /// <summary>
        /// Waits for the scene scale to reach 1.13, then restores the UI hidden by the walk step,
        /// snaps the scale and clears objObjInteraction.isTutorial.
        /// </summary>
        IEnumerator CallWaitUserToAdjustScale()
        {
            // Sets Lock on the avatar's ObjBehav; nothing in this file clears it again.
            MontageManager.Instance.GetAvatar().GetComponent<ObjBehav>().Lock = true;
            MouseInput mouseInput = MouseInput.GetInstance();
            // Drag state stays on for the whole wait and is switched off at the very end, after
            // ShowNextStep.
            mouseInput.SetMouseDragState(true);
            canvasTutorial.TutorialFadeImage.gameObject.SetActive(false);

            // right menu hide 
            MontageManager.Instance.CanvasMontage.ObjectManipulationPanel.SliderController1.SetIsActive(true);
            CanvasGroup rightMenuCanvasGroup = MontageManager.Instance.CanvasMontage.RightMenuHolderMontage.GetComponent<CanvasGroup>();
            rightMenuCanvasGroup.alpha = 0;
            rightMenuCanvasGroup.blocksRaycasts = false;
            rightMenuCanvasGroup.interactable = false;

            // The hint sits on SliderController2, while SliderController1 is the control made
            // active above.
            canvasTutorial.ShowMovingHandAnimationAtPosition(MontageManager.Instance.CanvasMontage.ObjectManipulationPanel.SliderController2.transform.position);
            bool tutorialHandVisible = true;
            // The float returned by SetSceneScaleAbsolute(0) is used as the scale reading, here
            // and in the loop. Startup set the scale to 0.75.
            float startSliderPos = Global.PC.objSceneControl.SetSceneScaleAbsolute(0);

            bool scaleWrong = true;
            while (scaleWrong)
            {
                // For example, from 0.75 the user drags up; at 1.2 the test passes and the loop
                // breaks before yielding. Anything below 1.13 keeps waiting.
                if (Global.PC.objSceneControl.SetSceneScaleAbsolute(0) >= 1.13f)
                {
                    scaleWrong = false;
                    break;
                }

                yield return null;

                // Hides the hint on the first frame the reading differs from the starting value.
                if (tutorialHandVisible && startSliderPos != Global.PC.objSceneControl.SetSceneScaleAbsolute(0))
                {
                    tutorialHandVisible = false;
                    canvasTutorial.HideMovingHandAnimation();
                }
            }

            // Undoes the walk step's changes: slider off, fade back on, right menu visible and
            // clickable again.
            MontageManager.Instance.CanvasMontage.ObjectManipulationPanel.SliderController1.SetIsActive(false);
            canvasTutorial.TutorialFadeImage.gameObject.SetActive(true);
            rightMenuCanvasGroup.alpha = 1;
            rightMenuCanvasGroup.blocksRaycasts = true;
            rightMenuCanvasGroup.interactable = true;

            if (tutorialHandVisible)
            {
                canvasTutorial.HideMovingHandAnimation();
            }
            yield return null;
            // Snaps the scale to exactly 1.13 after one frame, so every run continues from the
            // same scale.
            Global.PC.objSceneControl.SetSceneScaleAbsolute(1.13f);
            tutorialSequence.ShowNextStep();
            // OkButton is shown again after SetupPoolSteps hid it, and isTutorial is cleared after
            // SetupPoolSteps set it; both happen after ShowNextStep.
            MontageManager.Instance.CanvasMontage.ObjectManipulationPanel.OkButton.gameObject.SetActive(true);
            Global.PC.objObjInteraction.isTutorial = false;
            mouseInput.SetMouseDragState(false);
        }


        // Covvered pool
        public void SetupSpawningPoolSteps()
        {
            // Finds the left menu button whose text matches ObjLibManager.equipmentButtonName.
            string equipmentButtonName = GameManager.Instance.ObjLibManager.equipmentButtonName;
            ButtonInfo equipmentButton = leftMenuHolderMontage.GetButtonWithText(equipmentButtonName);
            // The pan of 149.5 is applied before the null check, so it takes effect even when the
            // button is missing and no steps are added.
            Global.PC.objSceneControl.SetPanAbsolute(149.5f);
            if (equipmentButton == null)
            {
                // Returns with leftMenuSteps unchanged, so the sequence gets no steps for this
                // section.
                Debug.LogError("Button Equipment not found");
                return;
            }

            // Video
            tutorialSequence.leftMenuSteps.Add(new SequenceStep()
            {
                text = "Video.PoolPosition",
                otherInfo = "Tutorial/03_POOL_POSITION.mp4",
                objectToHighlight = canvasTutorial.centerRect.gameObject,
                stepType = SequenceStepType.ShowVideo,
                waitTime = 0.1f
            });
            // LeftMenu
            tutorialSequence.leftMenuSteps.Add(new SequenceStep()
            {
                text = "LeftMenu.1",
                objectToHighlight = MontageManager.Instance.CanvasMontage.leftMenuButton.gameObject,
                stepType = SequenceStepType.ObjectsClicking,
            });

            // Equipment
            tutorialSequence.leftMenuSteps.Add(new SequenceStep()
            {
                text = "",
                objectToHighlight = equipmentButton.gameObject,
                stepType = SequenceStepType.ObjectsClicking,
                waitTime = 0.31f
            });

            // Drill-down path: take the sibling right after the equipment button, then child 0 of
            // its child 0. The same path from that entry gives the next highlight. The hierarchy
            // must already exist, because the Transforms are resolved now, not when the step is
            // shown.
            Transform buttonChild = GetNextChild(equipmentButton.transform).GetChild(0).GetChild(0);
            tutorialSequence.leftMenuSteps.Add(new SequenceStep()
            {
                text = "",
                objectToHighlight = buttonChild.gameObject,
                stepType = SequenceStepType.ObjectsClicking,
                waitTime = 0.31f
            });

            // Second level of the same path, starting from the entry found above; it needs its own
            // following sibling.
            Transform buttonChild2 = GetNextChild(buttonChild.transform).GetChild(0).GetChild(0);
            tutorialSequence.leftMenuSteps.Add(new SequenceStep()
            {
                text = "",
                objectToHighlight = buttonChild2.gameObject,
                stepType = SequenceStepType.ObjectsClicking,
                waitTime = 0.31f
            });
        }


        /// <summary>
        /// Enters pool placement: isTutorial on, the manipulation panel's OK button hidden and the
        /// interaction menu's confirmation turned off. It then appends five pool steps.
        /// </summary>
        public void SetupPoolSteps()
        {
            // Cleared again at the end of CallWaitUserToAdjustScale.
            Global.PC.objObjInteraction.isTutorial = true;
            MontageManager.Instance.CanvasMontage.ObjectManipulationPanel.OkButton.gameObject.SetActive(false);
            MontageManager.Instance.CanvasMontage.InteractionMenu.requireConfirmation = false;

            // PoolModels
            tutorialSequence.poolSteps.Add(new SequenceStep()
            {
                text = "",
                objectToHighlight = MontageManager.Instance.CanvasMontage.ObjectsMenuMontage.GetObjectHolderWithIndex(0).gameObject,
                stepType = SequenceStepType.ObjectsClicking,
                waitTime = 0.31f
            });

            // Move Instruction To Screen Hint
            tutorialSequence.poolSteps.Add(new SequenceStep()
            {
                text = "pool.2",
                objectToHighlight = canvasTutorial.topRect.gameObject,
                stepType = SequenceStepType.DoStepAction,
                activateUiBlocker = false,
                waitTime = 0.65f,
                stepAction = () =>
                {
                    // Move-then-rotate wait for the selected pool; this step does not block the
                    // UI.
                    StartCoroutine(CallToMovePoolWithMouse());
                }
            });

            // Wait User To Align pool
            tutorialSequence.poolSteps.Add(new SequenceStep()
            {
                text = "pool.2",
                objectToHighlight = MontageManager.Instance.CanvasMontage.ObjectManipulationPanel.gameObject,
                stepType = SequenceStepType.DoStepAction,
                activateUiBlocker = true,
                waitTime = 0.1f,
                stepAction = () =>
                {
                    // Runs after CallToMovePoolWithMouse advances the sequence; it brings back the
                    // menus that coroutine hid.
                    StartCoroutine(CallToEndPoolMove());
                }
            });

            // Reset visibility
            tutorialSequence.poolSteps.Add(new SequenceStep()
            {
                text = "pool.3",
                objectToHighlight = MontageManager.Instance.CanvasMontage.InteractionMenu.GetResetButton(),
                stepType = SequenceStepType.ObjectsClicking,
                activateUiBlocker = true
            });

            // Video
            tutorialSequence.poolSteps.Add(new SequenceStep()
            {
                text = "Video.PoolSettings",
                otherInfo = "Tutorial/04_POOL_SETTINGS.mp4",
                objectToHighlight = canvasTutorial.centerRect.gameObject,
                stepType = SequenceStepType.ShowVideo,
                waitTime = 0.31f
            });
        }

        /// <summary>
        /// Two-phase wait on the selected object: first a move of more than 0.5 units followed by a
        /// left button release, then a turn of more than 15 degrees followed by a right button
        /// release.
        /// </summary>
        IEnumerator CallToMovePoolWithMouse()
        {
            canvasTutorial.TutorialFadeImage.gameObject.SetActive(false);
            // Both menus are deactivated here; CallToEndPoolMove reactivates them.
            MontageManager.Instance.CanvasMontage.InteractionMenu.gameObject.SetActive(false);
            MontageManager.Instance.CanvasMontage.ConfigurationMenu.gameObject.SetActive(false);
            canvasTutorial.actionButton.gameObject.SetActive(false);
            yield return new WaitForSeconds(0.8f);
            // Read after the 0.8 s pause; SelectedObject must be non-null at this point, since its
            // transform is used right away.
            GameObject selectedObject = Global.PC.objObjInteraction.SelectedObject;
            Vector3 startPos = selectedObject.transform.position;
            canvasTutorial.clickingMouseIcon.ShowClickIcon(true);
            bool poolChanged = false;
            while(!poolChanged)
            {
                // For example, with a start at (0,0,0), a pool at (0.4,0,0.3) is exactly 0.5 away,
                // not more, so the wait continues; (0.6,0,0) passes.
                if(Vector3.Distance(selectedObject.transform.position, startPos) > 0.5f)
                {
                    poolChanged = true;
                    canvasTutorial.clickingMouseIcon.HideClickIcon();
                }
                yield return null;
            }

            // GetMouseButtonUp is true only in the frame the button is released, so checking it
            // every frame catches the release that ends the drag.
            while (!UnityEngine.Input.GetMouseButtonUp(0))
            {
                yield return null;
            }
            MouseInput mouseInput = MouseInput.GetInstance();
            // Drag state is on only for the rotation phase and goes off again before the next
            // step.
            mouseInput.SetMouseDragState(true);
            Quaternion startRot = selectedObject.transform.rotation;
            // Swaps the message in place without advancing the sequence.
            canvasTutorial.SetMessageText("pool.5");
            canvasTutorial.clickingMouseIcon.ShowClickIcon(false);
            poolChanged = false;
            while (!poolChanged)
            {
                // Quaternion.Angle gives the smallest angle in degrees between the two rotations.
                // For example, a 20 degree turn about the vertical axis passes and 10 does not.
                if (Quaternion.Angle(selectedObject.transform.rotation, startRot) > 15)
                {
                    poolChanged = true;
                    canvasTutorial.clickingMouseIcon.HideClickIcon();
                }
                yield return null;
            }

            // A right button (index 1) release ends the rotation phase.
            while (!UnityEngine.Input.GetMouseButtonUp(1))
            {
                yield return null;
            }

            mouseInput.SetMouseDragState(false);
            tutorialSequence.ShowNextStep();
        }

        /// <summary>
        /// Restores the fade at once, the two menus after 0.2 s, and advances after another 0.3 s,
        /// about half a second in all.
        /// </summary>
        IEnumerator CallToEndPoolMove()
        {
            canvasTutorial.TutorialFadeImage.gameObject.SetActive(true);
            yield return new WaitForSeconds(0.2f);
            MontageManager.Instance.CanvasMontage.InteractionMenu.gameObject.SetActive(true);
            MontageManager.Instance.CanvasMontage.ConfigurationMenu.gameObject.SetActive(true);
            MontageManager.Instance.CanvasMontage.InteractionMenu.SetVisibility(true, null);
            MontageManager.Instance.CanvasMontage.ConfigurationMenu.SetVisibility(true);
            yield return new WaitForSeconds(0.3f);
            tutorialSequence.ShowNextStep();
        }

        public void SetupPoolMaterialsSteps()
        {
            // The light UI component stays disabled through this section; SetupSurfaceSpawnSteps
            // later closes it. Highlights below are children of ConfigurationMenu's spawn parent
            // at fixed indexes 2, 8, 8, 3, 0 and 1, so at least nine children must exist when this
            // runs, in this order.
            MontageManager.Instance.CanvasMontage.AdjustingLightUI.enabled = false;
            // color pool
            tutorialSequence.poolMaterialsSteps.Add(new SequenceStep()
            {
                text = "poolMaterial.1",
                objectToHighlight = MontageManager.Instance.CanvasMontage.ConfigurationMenu.GetSpawnParent().GetChild(2).gameObject,
                stepType = SequenceStepType.ObjectsClicking,
                waitTime = 0.3f
            });

            // Highlights ObjectsMenuMontage; WaitUserToChangeMaterial advances once the
            // configuration menu's selected index differs from its reset value.
            tutorialSequence.poolMaterialsSteps.Add(new SequenceStep()
            {
                text = "poolMaterial.2",
                objectToHighlight = MontageManager.Instance.CanvasMontage.ObjectsMenuMontage.gameObject,
                stepType = SequenceStepType.DoStepAction,
                waitTime = 0.31f,
                activateUiBlocker = false,
                stepAction = () =>
                {
                    StartCoroutine(WaitUserToChangeMaterial());
                }
            });

            // pool appearance
            tutorialSequence.poolMaterialsSteps.Add(new SequenceStep()
            {
                text = "poolMaterial.3",
                objectToHighlight = MontageManager.Instance.CanvasMontage.ConfigurationMenu.GetSpawnParent().GetChild(8).gameObject,
                stepType = SequenceStepType.ObjectsClicking,
                waitTime = 0.21f
            });
            // A second click step on the same child at index 8, with a new message.
            tutorialSequence.poolMaterialsSteps.Add(new SequenceStep()
            {
                text = "poolMaterial.4",
                objectToHighlight = MontageManager.Instance.CanvasMontage.ConfigurationMenu.GetSpawnParent().GetChild(8).gameObject,
                stepType = SequenceStepType.ObjectsClicking,
                waitTime = 0.31f
            });
            tutorialSequence.poolMaterialsSteps.Add(new SequenceStep()
            {
                text = "poolMaterial.5",
                objectToHighlight = MontageManager.Instance.CanvasMontage.ConfigurationMenu.GetSpawnParent().GetChild(3).gameObject,
                stepType = SequenceStepType.ObjectsClicking,
                waitTime = 0.31f
            });

            // Second material change, using the same wait as the first.
            tutorialSequence.poolMaterialsSteps.Add(new SequenceStep()
            {
                text = "poolMaterial.6",
                objectToHighlight = MontageManager.Instance.CanvasMontage.ObjectsMenuMontage.gameObject,
                stepType = SequenceStepType.DoStepAction,
                waitTime = 0.31f,
                activateUiBlocker = false,
                stepAction = () =>
                {
                    StartCoroutine(WaitUserToChangeMaterial());
                }
            });

            tutorialSequence.poolMaterialsSteps.Add(new SequenceStep()
            {
                text = "poolMaterial.9",
                objectToHighlight = MontageManager.Instance.CanvasMontage.ConfigurationMenu.GetSpawnParent().GetChild(0).gameObject,
                stepType = SequenceStepType.ObjectsClicking,
                waitTime = 0.31f
            });

            // The last click step waits 0.35 s instead of the usual 0.31 s.
            tutorialSequence.poolMaterialsSteps.Add(new SequenceStep()
            {
                text = "poolMaterial.10",
                objectToHighlight = MontageManager.Instance.CanvasMontage.ConfigurationMenu.GetSpawnParent().GetChild(1).gameObject,
                stepType = SequenceStepType.ObjectsClicking,
                waitTime = 0.35f
            });

            // light settings
            tutorialSequence.poolMaterialsSteps.Add(new SequenceStep()
            {
                text = "poolMaterial.11",
                objectToHighlight = MontageManager.Instance.CanvasMontage.AdjustingLightUI.gameObject,
                stepType = SequenceStepType.ActionNextButton,
                activateUiBlocker = false,
                waitTime = 0.31f
            });

            // Escape for deselect
            tutorialSequence.poolMaterialsSteps.Add(new SequenceStep()
            {
                text = "poolMaterial.12",
                objectToHighlight = null,
                stepType = SequenceStepType.DoStepAction,
                activateUiBlocker = true,
                waitTime = 0.1f,
                stepAction = () =>
                {
                    // Any press of Escape advances; what is selected at that moment is not
                    // checked.
                    StartCoroutine(WaitPressingEscapeButton());
                }
            });
        }

        /// <summary>
        /// Each call resets the index first, so the baseline is fresh. Polling runs every 0.5 s,
        /// and the 0.5 s wait also runs once after the change is seen. For example, a change made
        /// 0.2 s in is seen at the 0.5 s check and ShowNextStep runs at 1.0 s.
        /// </summary>
        IEnumerator WaitUserToChangeMaterial()
        {
            MontageManager.Instance.CanvasMontage.ConfigurationMenu.ResetSelectedIndex();
            int startIndex = MontageManager.Instance.CanvasMontage.ConfigurationMenu.GetSelectedIndex();
            bool materialChanged = false;
            while(!materialChanged)
            {
                // Any difference counts, including a change back to an earlier index.
                if(startIndex != MontageManager.Instance.CanvasMontage.ConfigurationMenu.GetSelectedIndex())
                {
                    materialChanged = true;
                }
                yield return new WaitForSeconds(0.5f);
            }
            tutorialSequence.ShowNextStep();
        }

        IEnumerator WaitPressingEscapeButton()
        {
            // GetKeyDown is true only in the frame the key goes down, so the check has to run
            // every frame.
            while(!UnityEngine.Input.GetKeyDown(KeyCode.Escape))
            {
                yield return null;
            }
            tutorialSequence.ShowNextStep();
        }

        public void SetupSurfaceSpawnSteps()
        {
            // Deselects and closes the light UI before building the thirteen surface steps.
            Global.PC.objObjInteraction.SetSelected(null, false);
            MontageManager.Instance.CanvasMontage.AdjustingLightUI.Close();

            string designerButtonName = GameManager.Instance.ObjLibManager.designerButtonName;
            ButtonInfo designerButton = leftMenuHolderMontage.GetButtonWithText(designerButtonName);

            // Video
            tutorialSequence.surfaceSpawnSteps.Add(new SequenceStep()
            {
                text = "Video.Surface",
                otherInfo = "Tutorial/05_SURFACE_MOVE_POINTS.mp4",
                objectToHighlight = canvasTutorial.centerRect.gameObject,
                stepType = SequenceStepType.ShowVideo,
                waitTime = 0.1f
            });

            // LeftMenuButton
            tutorialSequence.surfaceSpawnSteps.Add(new SequenceStep()
            {
                text = "",
                objectToHighlight = MontageManager.Instance.CanvasMontage.leftMenuButton.gameObject,
                stepType = SequenceStepType.ObjectsClicking,
                waitTime = 0.31f
            });

            // Impactos
            tutorialSequence.surfaceSpawnSteps.Add(new SequenceStep()
            {
                text = "",
                objectToHighlight = designerButton.gameObject,
                stepType = SequenceStepType.ObjectsClicking,
                waitTime = 0.31f
            });

            // Same drill-down as for the equipment button: the next sibling of the designer
            // button, then child 0 of its child 0.
            Transform buttonChild = GetNextChild(designerButton.transform).GetChild(0).GetChild(0);
            tutorialSequence.surfaceSpawnSteps.Add(new SequenceStep()
            {
                text = "",
                objectToHighlight = buttonChild.gameObject,
                stepType = SequenceStepType.ObjectsClicking,
                waitTime = 0.31f
            });

            // ObjectDesignerText and select pool to highlight
            tutorialSequence.surfaceSpawnSteps.Add(new SequenceStep()
            {
                text = "surface.2",
                objectToHighlight = buttonChild.gameObject,
                stepType = SequenceStepType.DoStepAction,
                waitTime = 0.2f,
                stepAction = () =>
                {
                    // Fills in the highlight of surfaceSpawnSteps[5], the "surface.3" step built
                    // with a null highlight, using object holder 1, then advances straight to it.
                    // Index 5 counts from the first step appended in this method, so the list must
                    // be empty beforehand and this step order must stay as it is.
                    SetSelectedSurfaceObject();
                }
            });

            // Surface Object Button
            tutorialSequence.surfaceSpawnSteps.Add(new SequenceStep()
            {
                text = "surface.3",
                objectToHighlight = null,
                stepType = SequenceStepType.ObjectsClicking,
                waitTime = 0.31f
            });

            // Change points surface
            tutorialSequence.surfaceSpawnSteps.Add(new SequenceStep()
            {
                text = "surface.4",
                objectToHighlight = canvasTutorial.topRect.gameObject,
                stepType = SequenceStepType.DoStepAction,
                activateUiBlocker = false,
                waitTime = 0.1f,
                stepAction = () =>
                {
                    // Lets the user drag existing surface points; the coroutine shows actionButton
                    // again rather than advancing.
                    StartCoroutine(WaitToChangePointsOfSurface());
                }
            });

            // Video
            tutorialSequence.surfaceSpawnSteps.Add(new SequenceStep()
            {
                text = "Video.SurfacePoint",
                otherInfo = "Tutorial/06_SURFACE_ADD_POINTS.mp4",
                objectToHighlight = canvasTutorial.centerRect.gameObject,
                stepType = SequenceStepType.ShowVideo,
                waitTime = 0.1f,
                stepAction = () =>
                {
                    // This video step also carries a stepAction that switches the surface designer
                    // off once the surface exists.
                    StartCoroutine(HideSurfaceDesignerArrow());
                }
            });

            // Add new point to surface
            tutorialSequence.surfaceSpawnSteps.Add(new SequenceStep()
            {
                text = "surface.5",
                objectToHighlight = canvasTutorial.topRect.gameObject,
                stepType = SequenceStepType.DoStepAction,
                activateUiBlocker = false,
                waitTime = 0.1f,
                stepAction = () =>
                {
                    // Re-enables the surface designer and flag adding that
                    // HideSurfaceDesignerArrow switched off.
                    StartCoroutine(WaitToAddPointtoSurface());
                }
            });

            // surface materials and other options
            tutorialSequence.surfaceSpawnSteps.Add(new SequenceStep()
            {
                text = "surface.5",
                objectToHighlight = canvasTutorial.topRect.gameObject,
                stepType = SequenceStepType.DoStepAction,
                waitTime = 0.1f,
                stepAction = () =>
                {
                    // Synchronous action: restores the surface designer panel and the fade and
                    // advances right away, within the same call.
                    MontageManager.Instance.CanvasMontage.SurfaceDesignerPanel.SetIntractableState(true);
                    MontageManager.Instance.CanvasMontage.SurfaceDesignerPanel.gameObject.SetActive(true);
                    canvasTutorial.TutorialFadeImage.gameObject.SetActive(true);
                    tutorialSequence.ShowNextStep();
                }
            });

            tutorialSequence.surfaceSpawnSteps.Add(new SequenceStep()
            {
                text = "surface.6",
                objectToHighlight = MontageManager.Instance.CanvasMontage.SurfaceDesignerPanel.MaterialButton.gameObject,
                stepType = SequenceStepType.ObjectsClicking
            });

            // change selected surface
            tutorialSequence.surfaceSpawnSteps.Add(new SequenceStep()
            {
                text = "surface.7",
                objectToHighlight = MontageManager.Instance.CanvasMontage.ObjectsMenuMontage.gameObject,
                stepType = SequenceStepType.DoStepAction,
                waitTime = 0.31f,
                activateUiBlocker = false,
                stepAction = () =>
                {
                    // After advancing, this coroutine also confirms and closes ObjectsMenuMontage.
                    StartCoroutine(WaitUserToChangeSurfaceMaterial());
                }
            });

            // confirm surface
            tutorialSequence.surfaceSpawnSteps.Add(new SequenceStep()
            {
                text = "",
                objectToHighlight = MontageManager.Instance.CanvasMontage.SurfaceDesignerPanel.ConfirmButton.gameObject,
                stepType = SequenceStepType.ObjectsClicking,
                waitTime = 0.31f
            });
        }

        void SetSelectedSurfaceObject()
        {
            // Runs when step 4 executes, so object holder 1 is looked up at that moment, not when
            // the list was built.
            tutorialSequence.surfaceSpawnSteps[5].objectToHighlight = MontageManager.Instance.CanvasMontage.ObjectsMenuMontage.GetObjectHolderWithIndex(1).gameObject;
            tutorialSequence.ShowNextStep();
        }

        /// <summary>
        /// Works like WaitUserToChangeMaterial, but first sets isTutorial on the first GMD_Surface
        /// found in the scene, and after advancing it fires ObjectsMenuMontage's OK callback and
        /// closes that menu.
        /// </summary>
        IEnumerator WaitUserToChangeSurfaceMaterial()
        {
            FindFirstObjectByType<GMD_Surface>().isTutorial = true;
            MontageManager.Instance.CanvasMontage.ConfigurationMenu.ResetSelectedIndex();
            int startIndex = MontageManager.Instance.CanvasMontage.ConfigurationMenu.GetSelectedIndex();
            bool materialChanged = false;
            while (!materialChanged)
            {
                if (startIndex != MontageManager.Instance.CanvasMontage.ConfigurationMenu.GetSelectedIndex())
                {
                    materialChanged = true;
                }
                yield return new WaitForSeconds(0.5f);
            }
            tutorialSequence.ShowNextStep();
            // The null-conditional invoke skips the call when nothing is subscribed.
            MontageManager.Instance.CanvasMontage.ObjectsMenuMontage.OnOkButtonPressed?.Invoke();
            MontageManager.Instance.CanvasMontage.ObjectsMenuMontage.Close();
        }

        /// <summary>
        /// Polls each frame until mainNode has at least three children, then picks the surface and
        /// disables its Function_SurfaceDesigner and flag adding.
        /// </summary>
        IEnumerator HideSurfaceDesignerArrow()
        {
            bool surfaceSpawned = false;
            while(!surfaceSpawned)
            {
                if(mainNode.childCount >= 3)
                {
                    surfaceSpawned = true;
                }
                yield return null;
            }
            // Default is child 2. The foreach keeps the last child whose name contains
            // "CTRsol_pentagon". For example, with children A, B, C and CTRsol_pentagon_1 the
            // fourth is used; with only A, B and C, C is used.
            Transform surface = mainNode.GetChild(2);
            foreach (Transform child in mainNode)
            {
                if(child.name.Contains("CTRsol_pentagon"))
                {
                    surface = child;
                }
            }
            surface.GetComponent<Function_SurfaceDesigner>().enabled = false;
            Global.PC.ObjSurfaceDesignerUI.CanAddFlags = false;
        }

        /// <summary>
        /// Unlike HideSurfaceDesignerArrow, this does not wait for the child count, so mainNode
        /// must already have at least three children; the same name rule picks the surface.
        /// </summary>
        IEnumerator WaitToChangePointsOfSurface()
        {
            // The panel is made non-interactable and then hidden; the "surface materials" step
            // action restores both.
            MontageManager.Instance.CanvasMontage.SurfaceDesignerPanel.SetIntractableState(false);
            Transform surface = mainNode.GetChild(2);
            foreach(Transform child in mainNode)
            {
                if(child.name.Contains("CTRsol_pentagon"))
                {
                    surface = child;
                }
            }
            Function_SurfaceDesigner surfaceDesigner = surface.GetComponent<Function_SurfaceDesigner>();
            surfaceDesigner.enabled = true;
            MontageManager.Instance.CanvasMontage.SurfaceDesignerPanel.gameObject.SetActive(false);
            canvasTutorial.TutorialFadeImage.gameObject.SetActive(false);
            canvasTutorial.actionButton.gameObject.SetActive(false);
            // Points are snapshotted one frame after the designer is enabled.
            yield return null;
            Vector2[] pointsPositions = new Vector2[surfaceDesigner.PointsData.Length];
            for(int i = 0; i<surfaceDesigner.PointsData.Length; i++)
            {
                pointsPositions[i] = surfaceDesigner.PointsData[i].position;
            }
            bool pointsChanged = false;
            while (!pointsChanged)
            {
                // Every 0.5 s, compares each captured position with the current one by index. Only
                // the first N captured points are compared, so adding a point alone does not
                // count. The loop keeps going after a match, which does not change the result.
                for (int i = 0; i < surfaceDesigner.PointsData.Length; i++)
                {
                    if(pointsPositions[i] != surfaceDesigner.PointsData[i].position)
                    {
                        pointsChanged = true;
                    }
                }
                yield return new WaitForSeconds(0.5f);
            }

            // Does not call ShowNextStep; it only shows actionButton again.
            canvasTutorial.actionButton.gameObject.SetActive(true);
        }

        /// <summary>
        /// Waits for the surface's point count to grow, with flag adding switched back on.
        /// </summary>
        IEnumerator WaitToAddPointtoSurface()
        {
            Transform surface = mainNode.GetChild(2);
            foreach (Transform child in mainNode)
            {
                if (child.name.Contains("CTRsol_pentagon"))
                {
                    surface = child;
                }
            }
            Function_SurfaceDesigner surfaceDesigner = surface.GetComponent<Function_SurfaceDesigner>();
            surfaceDesigner.enabled = true;
            canvasTutorial.TutorialFadeImage.gameObject.SetActive(false);
            canvasTutorial.actionButton.gameObject.SetActive(false);
            yield return null;
            // CanAddFlags goes back on here, one frame after the designer is enabled.
            Global.PC.ObjSurfaceDesignerUI.CanAddFlags = true;
            int pointsCount = surfaceDesigner.PointsData.Length;
            bool pointsChanged = false;
            while (!pointsChanged)
            {
                // For example, with 5 points at the start, the step is satisfied once the array
                // holds 6; this is noticed at the next 0.5 s check.
                if(surfaceDesigner.PointsData.Length > pointsCount)
                {
                    pointsChanged = true;
                }
                yield return new WaitForSeconds(0.5f);
            }

            // As with the point-move wait, the sequence is not advanced here; only actionButton
            // comes back.
            canvasTutorial.actionButton.gameObject.SetActive(true);
        }

        public void SetupSpawnNewObjects()
        {
            // All lookups happen before any step exists: the next sibling of the hardscape button,
            // then child 2 of its child 0, then the same path again from that entry. These
            // Transforms must exist when this runs.
            string hardScapeButtonName = GameManager.Instance.ObjLibManager.hardScapeButtonName;
            ButtonInfo hardScapeButton = leftMenuHolderMontage.GetButtonWithText(hardScapeButtonName);
            Transform buttonChild = GetNextChild(hardScapeButton.transform).GetChild(0).GetChild(2);
            Transform buttonChild2 = GetNextChild(buttonChild.transform).GetChild(0).GetChild(2);

            // Runs at setup time, before any of these steps is shown.
            HideExtraButtonsInLeftMenu();

            // Video
            tutorialSequence.spawnObjectsSteps.Add(new SequenceStep()
            {
                text = "Video.AdditionalObjects",
                otherInfo = "Tutorial/07_ADDITIONAL_OBJECT.mp4",
                objectToHighlight = canvasTutorial.centerRect.gameObject,
                stepType = SequenceStepType.ShowVideo,
                waitTime = 0.1f
            });

            // LeftMenuButton
            tutorialSequence.spawnObjectsSteps.Add(new SequenceStep()
            {
                text = "",
                objectToHighlight = MontageManager.Instance.CanvasMontage.leftMenuButton.gameObject,
                stepType = SequenceStepType.ObjectsClicking
            });

            // Impactos
            tutorialSequence.spawnObjectsSteps.Add(new SequenceStep()
            {
                text = "",
                objectToHighlight = hardScapeButton.gameObject,
                stepType = SequenceStepType.ObjectsClicking,
                waitTime = 0.31f
            });


            tutorialSequence.spawnObjectsSteps.Add(new SequenceStep()
            {
                text = "",
                objectToHighlight = buttonChild.gameObject,
                stepType = SequenceStepType.ObjectsClicking,
                waitTime = 0.31f
            });

            tutorialSequence.spawnObjectsSteps.Add(new SequenceStep()
            {
                text = "",
                objectToHighlight = buttonChild2.gameObject,
                stepType = SequenceStepType.ObjectsClicking,
                waitTime = 0.31f
            });

            // Waits for any selected object while ObjectsMenuMontage carries a temporary
            // TutorialHighlight.
            tutorialSequence.spawnObjectsSteps.Add(new SequenceStep()
            {
                text = "SpawnObjects.2",
                objectToHighlight = canvasTutorial.centerRect.gameObject,
                stepType = SequenceStepType.DoStepAction,
                activateUiBlocker = false,
                stepAction = () =>
                {
                    StartCoroutine(WaitUserToSpawnNewObject());
                },
                waitTime = 0.31f
            });

            // The place and return pair appears twice, once for the spawned object and once for
            // its clone. The place step only prepares the screen; the return step restores the
            // menus and advances.
            tutorialSequence.spawnObjectsSteps.Add(new SequenceStep()
            {
                text = "SpawnObjects.4",
                objectToHighlight = canvasTutorial.topRect.gameObject,
                stepType = SequenceStepType.DoStepAction,
                activateUiBlocker = false,
                stepAction = () =>
                {
                    TellUserToPlaceObjectAnyPlace();
                },
                waitTime = 0.31f
            });

            tutorialSequence.spawnObjectsSteps.Add(new SequenceStep()
            {
                text = "SpawnObjects.4",
                objectToHighlight = canvasTutorial.topRect.gameObject,
                stepType = SequenceStepType.DoStepAction,
                activateUiBlocker = false,
                stepAction = () =>
                {
                    ReturnControllMenus();
                },
                waitTime = 0.1f
            });


            // Clone button of the interaction menu, with the UI blocker on.
            tutorialSequence.spawnObjectsSteps.Add(new SequenceStep()
            {
                text = "SpawnObjects.3",
                objectToHighlight = MontageManager.Instance.CanvasMontage.InteractionMenu.GetCloneButton(),
                stepType = SequenceStepType.ObjectsClicking,
                waitTime = 0.31f,
                activateUiBlocker = true
            });

            tutorialSequence.spawnObjectsSteps.Add(new SequenceStep()
            {
                text = "SpawnObjects.4",
                objectToHighlight = canvasTutorial.topRect.gameObject,
                stepType = SequenceStepType.DoStepAction,
                activateUiBlocker = false,
                stepAction = () =>
                {
                    TellUserToPlaceObjectAnyPlace();
                },
                waitTime = 0.31f
            });

            tutorialSequence.spawnObjectsSteps.Add(new SequenceStep()
            {
                text = "SpawnObjects.4",
                objectToHighlight = canvasTutorial.topRect.gameObject,
                stepType = SequenceStepType.DoStepAction,
                activateUiBlocker = false,
                stepAction = () =>
                {
                    ReturnControllMenus();
                },
                waitTime = 0.1f
            });
        }

        /// <summary>
        /// Hides the fade and both object menus, shows actionButton and the two-button mouse icon,
        /// and turns drag state on. It does not call ShowNextStep.
        /// </summary>
        void TellUserToPlaceObjectAnyPlace()
        {
            canvasTutorial.TutorialFadeImage.gameObject.SetActive(false);
            MontageManager.Instance.CanvasMontage.InteractionMenu.gameObject.SetActive(false);
            MontageManager.Instance.CanvasMontage.ConfigurationMenu.gameObject.SetActive(false);
            canvasTutorial.actionButton.gameObject.SetActive(true);
            // twoMouseClickIcons is hidden again only in ReturnControllMenus.
            canvasTutorial.twoMouseClickIcons.SetActive(true);
            MouseInput.GetInstance().SetMouseDragState(true);
        }

        /// <summary>
        /// Reverses TellUserToPlaceObjectAnyPlace and advances; drag state is switched off after
        /// ShowNextStep.
        /// </summary>
        void ReturnControllMenus()
        {
            canvasTutorial.TutorialFadeImage.gameObject.SetActive(true);
            canvasTutorial.twoMouseClickIcons.SetActive(false);
            MontageManager.Instance.CanvasMontage.InteractionMenu.gameObject.SetActive(true);
            MontageManager.Instance.CanvasMontage.ConfigurationMenu.gameObject.SetActive(true);
            tutorialSequence.ShowNextStep();
            MouseInput.GetInstance().SetMouseDragState(false);
        }

        /// <summary>
        /// Collects the UiButton components among the spawn parent's direct children, in hierarchy
        /// order. It then marks every one disabled except the third- and second-to-last.
        /// </summary>
        void HideExtraButtonsInLeftMenu()
        {
            MontageManager.Instance.CanvasMontage.LeftMenuHolderMontage.CloseOpenedSideMenu();
            Transform buttonParent = MontageManager.Instance.CanvasMontage.LeftMenuHolderMontage.SpawnParent;
            List<UiButton> allButtons = new List<UiButton>();
            foreach (Transform child in buttonParent)
            {
                UiButton button = child.GetComponent<UiButton>();
                if (button != null)
                {
                    allButtons.Add(button);
                }
            }
            // For example, with 7 buttons (0 to 6), this loop disables 0 to 3 and Last disables 6,
            // leaving 4 and 5 usable. With 3 or fewer buttons the loop does nothing, and
            // Enumerable.Last throws if the list is empty.
            for (int i = 0; i < allButtons.Count - 3; i++)
            {
                allButtons[i].MarkButtonDisabled();
            }
            allButtons.Last().MarkButtonDisabled();
            Global.PC.objObjInteraction.SetSelected(null, false);
        }

        IEnumerator WaitUserToSpawnNewObject()
        {
            // The highlight is added as a component and destroyed after advancing, so it lasts
            // exactly as long as this wait.
            TutorialHighlight objectsMenuHighLight = MontageManager.Instance.CanvasMontage.ObjectsMenuMontage.gameObject.AddComponent<TutorialHighlight>();
            bool objectSpawned = false;
            while(!objectSpawned)
            {
                if(Global.PC.objObjInteraction.SelectedObject != null)
                {
                    objectSpawned = true;
                }
                // Polls every 0.1 s; any non-null selection ends the wait.
                // HideExtraButtonsInLeftMenu cleared the selection during setup.
                yield return new WaitForSeconds(0.1f);
            }
            tutorialSequence.ShowNextStep();
            // Removed only after ShowNextStep has run.
            Destroy(objectsMenuHighLight);
        }


        public void SetupAtmosphereLuminositySteps()
        {
            // Deselects, then builds seven steps: video, right menu, atmosphere button, time
            // button, time slider wait, orientation button and orientation slider wait.
            Global.PC.objObjInteraction.SetSelected(null, false);
            // Video
            tutorialSequence.atmosphereLuminositySteps.Add(new SequenceStep()
            {
                text = "Video.TimeOriantation",
                otherInfo = "Tutorial/08_ATMOSPHERE_TIME_ORIENTATION.mp4",
                objectToHighlight = canvasTutorial.centerRect.gameObject,
                stepType = SequenceStepType.ShowVideo,
                waitTime = 0.1f
            });

            // MenuButton
            tutorialSequence.atmosphereLuminositySteps.Add(new SequenceStep()
            {
                text = "",
                objectToHighlight = MontageManager.Instance.CanvasMontage.rightMenuButton.gameObject,
                stepType = SequenceStepType.ObjectsClicking
            });

            // AtmosphereButton
            tutorialSequence.atmosphereLuminositySteps.Add(new SequenceStep()
            {
                text = "",
                objectToHighlight = MontageManager.Instance.CanvasMontage.RightMenuHolderMontage.atmosphereButton.gameObject,
                stepType = SequenceStepType.ObjectsClicking,
                waitTime = 0.31f
            });

            // The side menu component is fetched once and reused for both the time and orientation
            // buttons.
            SideMenuAtmosphere sideMenuAtmosphere = MontageManager.Instance.CanvasMontage.RightMenuHolderMontage.AtmosphereSideMenu.GetComponent<SideMenuAtmosphere>();
            // TimeButton
            tutorialSequence.atmosphereLuminositySteps.Add(new SequenceStep()
            {
                text = "",
                objectToHighlight = sideMenuAtmosphere.GetTimeButton().gameObject,
                stepType = SequenceStepType.ObjectsClicking,
                waitTime = 0.31f
            });

            // wait user to change time slider
            tutorialSequence.atmosphereLuminositySteps.Add(new SequenceStep()
            {
                text = "AtmosphereLuminosity.2",
                objectToHighlight = MontageManager.Instance.CanvasMontage.ObjectManipulationPanel.gameObject,
                stepType = SequenceStepType.DoStepAction,
                waitTime = 0.31f,
                activateUiBlocker = false,
                stepAction = () =>
                {
                    StartCoroutine(WaitToAdjustTimeSlider());
                }
            });

            // Orientation Button
            tutorialSequence.atmosphereLuminositySteps.Add(new SequenceStep()
            {
                text = "",
                objectToHighlight = sideMenuAtmosphere.GetOrientationButton().gameObject,
                stepType = SequenceStepType.ObjectsClicking,
                waitTime = 0.31f
            });

            // wait user to change orientation slider
            tutorialSequence.atmosphereLuminositySteps.Add(new SequenceStep()
            {
                text = "AtmosphereLuminosity.3",
                objectToHighlight = MontageManager.Instance.CanvasMontage.ObjectManipulationPanel.gameObject,
                stepType = SequenceStepType.DoStepAction,
                waitTime = 0.31f,
                activateUiBlocker = false,
                stepAction = () =>
                {
                    StartCoroutine(WaitToAdjustOrientationSlider());
                }
            });
        }

        /// <summary>
        /// Stores the starting LightTime for SaveFileAndLoad, waits for any change, then 0.7 s and
        /// two more frames, and shows actionButton. It never calls ShowNextStep; its last loop only
        /// keeps it alive until the sequence's current step is a different object.
        /// </summary>
        IEnumerator WaitToAdjustTimeSlider()
        {
            // setups sliders clickable
            MontageManager.Instance.CanvasMontage.ObjectManipulationPanel.SliderController1.SetIsActive(true);

            canvasTutorial.ShowMovingHandAnimationAtPosition(MontageManager.Instance.CanvasMontage.ObjectManipulationPanel.SliderController1.transform.position);
            bool tutorialHandVisible = true;
            // Copied into _startLightTime so SaveFileAndLoad can put the light time back.
            float startSliderPos = Global.PC.objLightConfiguration.LightTime;
            _startLightTime = startSliderPos;
            bool sliderSame = true;
            while (sliderSame)
            {
                if(startSliderPos != Global.PC.objLightConfiguration.LightTime)
                {
                    sliderSame = false;
                    // For example, with LightTime 12 at the start, moving the slider to 12.5 ends
                    // the loop after a 0.7 s pause; the hand is hidden in that same pass.
                    yield return new WaitForSeconds(0.7f);
                }

                yield return null;

                if(tutorialHandVisible && startSliderPos != Global.PC.objLightConfiguration.LightTime)
                {
                    tutorialHandVisible = false;
                    canvasTutorial.HideMovingHandAnimation();
                }
            }
            if(tutorialHandVisible)
            {
                canvasTutorial.HideMovingHandAnimation();
            }
            yield return null;
            // Shown one frame after the hint is removed.
            canvasTutorial.actionButton.gameObject.SetActive(true);
            SequenceStep currentStep = tutorialSequence.GetCurrentStep();
            // Reference comparison on SequenceStep objects: the loop exits as soon as
            // GetCurrentStep returns another instance.
            while(currentStep == tutorialSequence.GetCurrentStep())
            {
                yield return null;
            }
        }

        /// <summary>
        /// Same pattern as the time wait, applied to LightAzimut, which is captured in
        /// _startOrientationTime.
        /// </summary>
        IEnumerator WaitToAdjustOrientationSlider()
        {
            // setups sliders clickable
            MontageManager.Instance.CanvasMontage.ObjectManipulationPanel.SliderController1.SetIsActive(true);

            canvasTutorial.ShowMovingHandAnimationAtPosition(MontageManager.Instance.CanvasMontage.ObjectManipulationPanel.SliderController1.transform.position);
            bool tutorialHandVisible = true;
            float startSliderPos = Global.PC.objLightConfiguration.LightAzimut;
            _startOrientationTime = startSliderPos;
            bool sliderSame = true;
            while (sliderSame)
            {
                if (startSliderPos != Global.PC.objLightConfiguration.LightAzimut)
                {
                    sliderSame = false;
                    yield return new WaitForSeconds(0.7f);
                }

                yield return null;

                if (tutorialHandVisible && startSliderPos != Global.PC.objLightConfiguration.LightAzimut)
                {
                    tutorialHandVisible = false;
                    canvasTutorial.HideMovingHandAnimation();
                }
            }
            if (tutorialHandVisible)
            {
                canvasTutorial.HideMovingHandAnimation();
            }
            yield return null;
            canvasTutorial.actionButton.gameObject.SetActive(true);
            SequenceStep currentStep = tutorialSequence.GetCurrentStep();
            while (currentStep == tutorialSequence.GetCurrentStep())
            {
                yield return null;
            }
        }


        public void SetupHideShowSteps()
        {
            // Closes the right menu, presses OK on the manipulation panel and shows the right menu
            // button before the three show/hide steps are added.
            MontageManager.Instance.CanvasMontage.RightMenuHolderMontage.Close();
            MontageManager.Instance.CanvasMontage.ObjectManipulationPanel.OnOKButtonPressed();
            MontageManager.Instance.CanvasMontage.rightMenuButton.gameObject.SetActive(true);

            // The same show/hide button is clicked twice after the video; the second click step
            // waits 1.3 s.
            tutorialSequence.hideShowSteps.Add(new SequenceStep()
            {
                text = "Video.BeforeAfter",
                otherInfo = "Tutorial/09_BEFORE_AFTER.mp4",
                objectToHighlight = canvasTutorial.centerRect.gameObject,
                stepType = SequenceStepType.ShowVideo,
                waitTime = 0.1f
            });

            // Button Press
            tutorialSequence.hideShowSteps.Add(new SequenceStep()
            {
                text = "",
                objectToHighlight = MontageManager.Instance.CanvasMontage.ShowHideObjects.GetShowHideButton().gameObject,
                stepType = SequenceStepType.ObjectsClicking
            });

            // Button Press
            tutorialSequence.hideShowSteps.Add(new SequenceStep()
            {
                text = "ShowHide.2",
                objectToHighlight = MontageManager.Instance.CanvasMontage.ShowHideObjects.GetShowHideButton().gameObject,
                stepType = SequenceStepType.ObjectsClicking,
                waitTime = 1.3f,
            });
        }


        public void SetupSaveSteps()
        {
            // Prepares the explorer window, with its close button and items hidden, before the
            // five save steps are added.
            ModalsManager.Instance.ExplorerWindow.GetCloseButton().gameObject.SetActive(false);
            ModalsManager.Instance.ExplorerWindow.HideExplorerItems();
            // Video
            tutorialSequence.saveSteps.Add(new SequenceStep()
            {
                text = "Video.Save",
                otherInfo = "Tutorial/10_SAVE.mp4",
                objectToHighlight = canvasTutorial.centerRect.gameObject,
                stepType = SequenceStepType.ShowVideo,
                waitTime = 0.1f
            });

            // MenuButton
            tutorialSequence.saveSteps.Add(new SequenceStep()
            {
                text = "",
                objectToHighlight = MontageManager.Instance.CanvasMontage.rightMenuButton.gameObject,
                stepType = SequenceStepType.ObjectsClicking,
                waitTime = 0.1f
            });


            // FileButton
            tutorialSequence.saveSteps.Add(new SequenceStep()
            {
                text = "",
                objectToHighlight = MontageManager.Instance.CanvasMontage.RightMenuHolderMontage.fileButton.gameObject,
                stepType = SequenceStepType.ObjectsClicking,
                waitTime = 0.31f
            });

            // SaveButton
            SideMenuFile sideMenuFile = MontageManager.Instance.CanvasMontage.RightMenuHolderMontage.fileSideMenu.GetComponent<SideMenuFile>();
            tutorialSequence.saveSteps.Add(new SequenceStep()
            {
                text = "",
                objectToHighlight = sideMenuFile.GetSaveButton().gameObject,
                stepType = SequenceStepType.ObjectsClicking,
                waitTime = 0.31f
            });

            // Save file in the explorer
            tutorialSequence.saveSteps.Add(new SequenceStep()
            {
                text = "SaveSteps.2",
                objectToHighlight = ModalsManager.Instance.ExplorerWindow.transform.GetChild(0).gameObject,
                stepType = SequenceStepType.DoStepAction,
                activateUiBlocker = false,
                waitTime = 0.31f,
                stepAction = () =>
                {
                    // Highlights child 0 of the explorer window while waiting for its save button.
                    StartCoroutine(WaitUserToSaveScene());
                }
            });
        }

        /// <summary>
        /// Waits for a click on the explorer's save button, then closes the window one frame later
        /// and advances.
        /// </summary>
        IEnumerator WaitUserToSaveScene()
        {
            bool userSavedScene = false;
            Button saveButton = ModalsManager.Instance.ExplorerWindow.GetSaveButton();
            // RemoveAllListeners drops the listeners added from script, so during this step a
            // click only sets userSavedScene. Listeners set in the inspector are not removed by
            // it.
            saveButton.onClick.RemoveAllListeners();
            saveButton.onClick.AddListener(() =>
            {
                userSavedScene = true;
            });
            while(!userSavedScene)
            {
                yield return null;
            }
            // An extra frame between the click and closing the window.
            yield return null;
            ModalsManager.Instance.ExplorerWindow.Close();
            tutorialSequence.ShowNextStep();
        }

        public void OnStartFinalizingTutorial()
        {
            // Presses OK on the light UI and deselects, then adds a closing message and a final
            // step that starts SaveFileAndLoad.
            MontageManager.Instance.CanvasMontage.AdjustingLightUI.OnOKButtonPressed();
            Global.PC.objObjInteraction.SetSelected(null, false);
            // LastMessage
            tutorialSequence.endSteps.Add(new SequenceStep
            {
                text = "end.1",
                objectToHighlight = null,
                stepType = SequenceStepType.ActionNextButton,
                activateUiBlocker = true,
                waitTime = 0.31f
            });

            tutorialSequence.endSteps.Add(new SequenceStep
            {
                text = "",
                objectToHighlight = null,
                stepType = SequenceStepType.DoStepAction,
                stepAction = () =>
                {
                    StartCoroutine(SaveFileAndLoad());
                },
                waitTime = 0.1f
            });
        }

        /// <summary>
        /// Cleans up tutorial-only objects, restores the light settings, saves the scene under the
        /// tutorial file name and loads that file back.
        /// </summary>
        IEnumerator SaveFileAndLoad()
        {
            // After this, avatarTargetPos no longer exists, so ResetAvatar and
            // WaitUserToMoveCharacter cannot run.
            Destroy(rightMenuItems.gameObject);
            Destroy(avatarTargetPos.gameObject);
            canvasTutorial.HideMessageWindow();
            // Values captured by the two slider waits; each is 0 if its wait never ran. Luminosity
            // is set to a fixed 0.4.
            Global.PC.objLightConfiguration.ChangeAzimutAbsolute(_startOrientationTime);
            Global.PC.objLightConfiguration.ChangeLightTimeAbsolute(_startLightTime);
            Global.PC.objLightConfiguration.ChangeLightLuminosityAbsolute(0.4f);
            InputEvents.MouseInput.GetInstance().SetMouseDragState(true);
            yield return null;
            // Yielding on the started coroutine suspends until SaveInGame completes, so the load
            // call below runs only after the save has finished.
            yield return StartCoroutine(Global.PC.objMontage.SaveInGame(StaticStrings.tutorialSaveFileName, false));
            // The path is saveFolderPath + tutorialSaveFileName + ".cub", the same name just
            // passed to SaveInGame.
            GameManager.Instance.LoadSavedCubFileFromPath(StaticStrings.saveFolderPath + StaticStrings.tutorialSaveFileName + ".cub", true, false);
        }



        /// <summary>
        /// Returns the sibling right after target under the same parent; target needs a parent and
        /// a following sibling.
        /// </summary>
        Transform GetNextChild(Transform target)
        {
            return target.parent.GetChild(target.GetSiblingIndex() + 1);
        }

        /// <summary>
        /// Returns target's last child; target needs at least one child.
        /// </summary>
        Transform GetLastChild(Transform target)
        {
            return target.GetChild(target.childCount - 1);
        }
    }
}
