/*
 * Runs the montage tutorial as a chain of phases, each with its own inspector list of SequenceStep
 * entries, shown one at a time through CanvasTutorial. StartTutorial must run first: it shows the
 * welcome message and selects the grid tilt list with the index at -1, so the next advance shows
 * its first step. Advances come from the canvas's action button and click-hand events. When a list
 * runs out, ShowNextStep calls the matching TutorialMontageManger setup method, switches to the
 * next list and recurses. The back button replays only the grid tilt or scale phase, after
 * restoring the scene state that phase starts from.
 */
using System.Collections.Generic;
using OneShot.Constant;
using UnityEngine;
using UnityEngine.UI;

namespace RentaRa.Tutorial
{
    /// <summary>
    /// Data for one step. CanvasTutorial.DisplayStep receives the whole entry, and
    /// OnClickHandPressed reads stepType and objectToHighlight from it.
    /// </summary>
    [System.Serializable]
    public class SequenceStep
    {
        public string text;
        public GameObject objectToHighlight;
        public SequenceStepType stepType;
        /// <summary>
        /// Unity's serializer does not store delegate fields, so this cannot be set in the
        /// inspector and stays null unless code assigns it.
        /// </summary>
        public System.Action stepAction;
        public string otherInfo;
        public float waitTime = -1f;
        public bool activateUiBlocker = true;
    }
    
    public class TutorialMontageSequence : MonoBehaviour
    {
        #region Variables
        [SerializeField] private CanvasTutorial canvasTutorial;
        /// <summary>
        /// Used only for ResetAvatar when going back in the Scale phase. Phase transitions go
        /// through the static TutorialMontageManger.Instance instead.
        /// </summary>
        [SerializeField] private TutorialMontageManger montageManger;
        [Header("Tutorial Steps")]
        public List<SequenceStep> gridTiltSteps;
        public List<SequenceStep> scaleSteps;
        public List<SequenceStep> leftMenuSteps;
        public List<SequenceStep> poolSteps;
        public List<SequenceStep> poolMaterialsSteps;
        public List<SequenceStep> surfaceSpawnSteps;
        public List<SequenceStep> spawnObjectsSteps;
        public List<SequenceStep> atmosphereLuminositySteps;
        public List<SequenceStep> hideShowSteps;
        public List<SequenceStep> saveSteps;
        public List<SequenceStep> endSteps;

        /// <summary>
        /// Index of the step last shown from _currentSteps. The value -1 means none yet, because
        /// ShowNextStep increments before it reads.
        /// </summary>
        private int _currentStepIndex = -1;
        private List<SequenceStep> _currentSteps;
        /// <summary>
        /// Null until ShowNextStep displays a step, and GetCurrentStep returns that null before
        /// then.
        /// </summary>
        private SequenceStep _currentStep;
        
        /// <summary>
        /// Selects which list ShowNextStep is walking and which branch the back button runs. It
        /// defaults to GridTilt, the first member.
        /// </summary>
        private TutorialStepsType _currentStepType;
        /// <summary>
        /// Phases in the order ShowNextStep moves through them. Each member has a matching public
        /// step list.
        /// </summary>
        private enum TutorialStepsType
        {
            GridTilt,
            Scale,
            LeftMenu,
            Pool,
            PoolMaterials,
            SurfaceSpawn,
            SpawnObjects,
            AtmosphereLuminosity,
            HideShow,
            Save,
            End
        }
        #endregion
        /// <summary>
        /// Registers the back button once for the object's lifetime. Only the GridTilt and Scale
        /// phases react; in any other phase a press has no effect.
        /// </summary>
        private void Start()
        {
            // Back Button Handling
            canvasTutorial.backButton.onClick.AddListener(() =>
            {
                switch (_currentStepType)
                {
                    case TutorialStepsType.GridTilt:
                        Debug.Log("Back button pressed on GridTilt");
                        _currentStepIndex = -1; // Reset if going back to the initial step
                        canvasTutorial.HideMovingHandAnimation();
                        // The tutorial flag is cleared only for the duration of
                        // DoMouseUpInteraction(true) and set back right after, so the rest of the
                        // tutorial still sees it as true.
                        Zalnorel.Global.PC.objObjInteraction.isTutorial = false;
                        Zalnorel.Global.PC.objObjInteraction.DoMouseUpInteraction(true);
                        Zalnorel.Global.PC.objObjInteraction.isTutorial = true;
                        RentaRa.Managers.MontageManager.Instance.CanvasMontage.RightMenuHolderMontage.CloseOpenedSideMenu();
                        // The camera goes back to a fixed tilt of 18 and pan of 0 before the
                        // phase's first step is shown again.
                        Zalnorel.Global.PC.objSceneControl.SetTiltAbsolute(18f);
                        Zalnorel.Global.PC.objSceneControl.SetPanAbsolute(0f);
                        ShowNextStep();
                        break;
                    case TutorialStepsType.Scale:
                        // Restarts the phase: the index of -1 makes the ShowNextStep call below
                        // display scaleSteps[0].
                        _currentStepIndex = -1; 
                        _currentSteps = scaleSteps;
                        _currentStepType = TutorialStepsType.Scale;
                        // The right-hand montage menu is made fully visible and clickable again,
                        // and the avatar and scene scale (0.75) are reset, before the scale steps
                        // replay.
                        var montageMenuCanvasGroup = RentaRa.Managers.MontageManager.Instance.CanvasMontage.RightMenuHolderMontage.GetComponent<CanvasGroup>();
                        montageMenuCanvasGroup.alpha = 1;
                        montageMenuCanvasGroup.blocksRaycasts = true;
                        montageMenuCanvasGroup.interactable = true;
                        montageManger.ResetAvatar();
                        Zalnorel.Global.PC.objSceneControl.SetSceneScaleAbsolute(.75f);
                        ShowNextStep();
                        break;
                }
            });
        }

        /// <summary>
        /// Subscribing here and unsubscribing in OnDisable keeps the handlers paired. Disabling the
        /// object stops step advances, and re-enabling it does not add duplicate handlers.
        /// </summary>
        private void OnEnable()
        {
            canvasTutorial.OnActionButtonPressed += OnActionButtonPressed;
            canvasTutorial.OnClickHandPressed += OnClickHandPressed;

        }

        private void OnDisable()
        {
            canvasTutorial.OnActionButtonPressed -= OnActionButtonPressed;
            canvasTutorial.OnClickHandPressed -= OnClickHandPressed;
        }
        
        /// <summary>
        /// Only prepares state and shows the welcome text. The first gridTiltSteps entry appears on
        /// the next ShowNextStep call, such as one from the action button.
        /// </summary>
        public void StartTutorial()
        {
            _currentStepIndex = -1;
            canvasTutorial.SetMessageText("MontageWelcome.1", "Message.Next");
            _currentSteps = gridTiltSteps;
            _currentStepType = TutorialStepsType.GridTilt;
        }
        
        public SequenceStep GetCurrentStep()
        {
            return _currentStep;
        }
        
        private void OnActionButtonPressed()
        {
            Debug.Log("Action button pressed");
            ShowNextStep();
        }

        /// <summary>
        /// Unless the step is ObjectClickingNoAction, the highlighted object's Button is clicked
        /// for the player before the tutorial advances. This needs objectToHighlight to carry a
        /// Button component.
        /// </summary>
        private void OnClickHandPressed()
        {
            if (_currentStep.stepType != SequenceStepType.ObjectClickingNoAction)
                _currentStep.objectToHighlight.GetComponent<Button>().onClick?.Invoke();
            ShowNextStep();
        }
        
        /// <summary>
        /// Each phase case increments the index and displays that entry while it lies inside the
        /// list. For example, with three grid tilt steps, calls show indices 0, 1 and 2. The fourth
        /// call reaches 3, runs PrepareScaleTutorial, switches to scaleSteps at -1 and recurses to
        /// show scaleSteps[0]. An empty list passes straight through to the next phase within the
        /// same call.
        /// </summary>
        public void ShowNextStep()
        {
            switch (_currentStepType)
            {
                case TutorialStepsType.GridTilt:
                    _currentStepIndex++;

                    if (_currentStepIndex < _currentSteps.Count)
                    {
                        _currentStep = _currentSteps[_currentStepIndex];
                        canvasTutorial.DisplayStep(_currentStep);
                    }
                    else
                    {
                        // The manager prepares the next phase before the recursive call displays
                        // that phase's first step.
                        TutorialMontageManger.Instance.PrepareScaleTutorial();
                        _currentSteps = scaleSteps;
                        _currentStepType = TutorialStepsType.Scale;
                        _currentStepIndex = -1;
                        ShowNextStep();
                    }
                    break;
                case TutorialStepsType.Scale:
                    _currentStepIndex++;

                    if (_currentStepIndex < _currentSteps.Count)
                    {
                        _currentStep = _currentSteps[_currentStepIndex];
                        canvasTutorial.DisplayStep(_currentStep);
                    }
                    else
                    {
                        TutorialMontageManger.Instance.SetupSpawningPoolSteps();
                        _currentSteps = leftMenuSteps;
                        _currentStepType = TutorialStepsType.LeftMenu;
                        _currentStepIndex = -1;
                        ShowNextStep();
                    }
                    break;
                case TutorialStepsType.LeftMenu:
                    _currentStepIndex++;

                    if (_currentStepIndex < _currentSteps.Count)
                    {
                        _currentStep = _currentSteps[_currentStepIndex];
                        canvasTutorial.DisplayStep(_currentStep);
                    }
                    else
                    {
                        TutorialMontageManger.Instance.SetupPoolSteps();
                        _currentSteps = poolSteps;
                        _currentStepType = TutorialStepsType.Pool;
                        _currentStepIndex = -1;
                        ShowNextStep();
                    }
                    break;
                case TutorialStepsType.Pool:
                    _currentStepIndex++;

                    if (_currentStepIndex < _currentSteps.Count)
                    {
                        _currentStep = _currentSteps[_currentStepIndex];
                        canvasTutorial.DisplayStep(_currentStep);
                    }
                    else
                    {
                        TutorialMontageManger.Instance.SetupPoolMaterialsSteps();
                        _currentSteps = poolMaterialsSteps;
                        _currentStepType = TutorialStepsType.PoolMaterials;
                        _currentStepIndex = -1;
                        ShowNextStep();
                    }
                    break;
                
                case TutorialStepsType.PoolMaterials:
                    _currentStepIndex++;

                    if (_currentStepIndex < _currentSteps.Count)
                    {
                        _currentStep = _currentSteps[_currentStepIndex];
                        canvasTutorial.DisplayStep(_currentStep);
                    }
                    else
                    {
                        TutorialMontageManger.Instance.SetupSurfaceSpawnSteps();
                        _currentSteps = surfaceSpawnSteps;
                        _currentStepType = TutorialStepsType.SurfaceSpawn;
                        _currentStepIndex = -1;
                        ShowNextStep();
                    }
                    break;
                case TutorialStepsType.SurfaceSpawn:
                    _currentStepIndex++;

                    if (_currentStepIndex < _currentSteps.Count)
                    {
                        _currentStep = _currentSteps[_currentStepIndex];
                        canvasTutorial.DisplayStep(_currentStep);
                    }
                    else
                    {
                        TutorialMontageManger.Instance.SetupSpawnNewObjects();
                        _currentSteps = spawnObjectsSteps;
                        _currentStepType = TutorialStepsType.SpawnObjects;
                        _currentStepIndex = -1;
                        ShowNextStep();
                    }
                    break;
                case TutorialStepsType.SpawnObjects:
                    _currentStepIndex++;

                    if (_currentStepIndex < _currentSteps.Count)
                    {
                        _currentStep = _currentSteps[_currentStepIndex];
                        canvasTutorial.DisplayStep(_currentStep);
                    }
                    else
                    {
                        TutorialMontageManger.Instance.SetupAtmosphereLuminositySteps();
                        _currentSteps = atmosphereLuminositySteps;
                        _currentStepType = TutorialStepsType.AtmosphereLuminosity;
                        _currentStepIndex = -1;
                        ShowNextStep();
                    }
                    break;
                case TutorialStepsType.AtmosphereLuminosity:
                    _currentStepIndex++;

                    if (_currentStepIndex < _currentSteps.Count)
                    {
                        _currentStep = _currentSteps[_currentStepIndex];
                        canvasTutorial.DisplayStep(_currentStep);
                    }
                    else
                    {
                        TutorialMontageManger.Instance.SetupHideShowSteps();
                        _currentSteps = hideShowSteps;
                        _currentStepType = TutorialStepsType.HideShow;
                        _currentStepIndex = -1;
                        ShowNextStep();
                    }
                    break;
                case TutorialStepsType.HideShow:
                    _currentStepIndex++;

                    if (_currentStepIndex < _currentSteps.Count)
                    {
                        _currentStep = _currentSteps[_currentStepIndex];
                        canvasTutorial.DisplayStep(_currentStep);
                    }
                    else
                    {
                        TutorialMontageManger.Instance.SetupSaveSteps();
                        _currentSteps = saveSteps;
                        _currentStepType = TutorialStepsType.Save;
                        _currentStepIndex = -1;
                        ShowNextStep();
                    }
                    break;
                case TutorialStepsType.Save:
                    _currentStepIndex++;

                    if (_currentStepIndex < _currentSteps.Count)
                    {
                        _currentStep = _currentSteps[_currentStepIndex];
                        canvasTutorial.DisplayStep(_currentStep);
                    }
                    else
                    {
                        // Leaving Save calls OnStartFinalizingTutorial rather than a Setup method,
                        // and then the endSteps list plays out.
                        TutorialMontageManger.Instance.OnStartFinalizingTutorial();
                        _currentSteps = endSteps;
                        _currentStepType = TutorialStepsType.End;
                        _currentStepIndex = -1;
                        ShowNextStep();
                    }
                    break;
                case TutorialStepsType.End:
                    _currentStepIndex++;

                    if (_currentStepIndex < _currentSteps.Count)
                    {
                        _currentStep = _currentSteps[_currentStepIndex];
                        canvasTutorial.DisplayStep(_currentStep);
                    }
                    else
                    {
                        // The message window closes only after the last endSteps entry.
                        EndTutorial();
                    }
                    break;
            }
        }

        private void EndTutorial()
        {
            canvasTutorial.HideMessageWindow();
            Debug.Log("Tutorial completed!");
        }

        void Update()
        {
        
        }
    }
}
