/*
 * Runs the main-menu part of the tutorial as a list of steps shown through CanvasTutorial.
 * StartTutorial builds the steps and shows a welcome message; after that, each action-button or
 * click-hand press from the canvas moves to the next step. After the last step it hides the
 * message window, calls the finish callback and loads the tutorial scene through GameManager. The
 * canvas delegates are subscribed in OnEnable and removed in OnDisable, so presses advance the
 * tutorial only while this object is enabled.
 */
using System;
using System.Collections.Generic;
using RentaRa.Managers;
using RentaRa.UI.MainMenu;
using UnityEngine;
using UnityEngine.UI;

namespace RentaRa.Tutorial
{
    public class TutorialMainMenuManger : MonoBehaviour
    {
        [Header("Tutorial Steps")] public List<SequenceStep> steps = new List<SequenceStep>();

        public static TutorialMainMenuManger Instance;
        [SerializeField] private CanvasTutorial canvasTutorial;

        private SequenceStep _currentStep;


        private bool _tutorialStarted;
        /// <summary>
        /// Starts at -1 so that the first press, on the welcome message, shows step 0.
        /// </summary>
        private int _currentStepIndex = -1;

        private Action OnFinishAction;

        private void Awake()
        {
            if (Instance == null)
            {
                Instance = this;
            }
            else if (Instance != this)
            {
                Debug.LogError("Multiple TutorialManager instances in the scene");
            }
        }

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

        void Update()
        {
        }

        void OnActionButtonPressed()
        {
            ShowNextStep();
        }

        /// <summary>
        /// The hand button covers the highlighted object and takes its click, so for
        /// ObjectsClicking the click is passed on to the object's button; this relies on a step
        /// having been shown.
        /// </summary>
        private void OnClickHandPressed()
        {
            if (_currentStep.stepType != SequenceStepType.ObjectClickingNoAction)
            {
                _currentStep.objectToHighlight.GetComponent<Button>().onClick?.Invoke();
            }

            ShowNextStep();
        }

        public void StartTutorial(Action finishAction)
        {
            // A second call is ignored, so the steps are not appended twice.
            if (_tutorialStarted)
            {
                return;
            }

            _tutorialStarted = true;

            Debug.Log("Tutorial started Main menu");

            OnFinishAction = finishAction;
            SetUpMainMenuSteps();
            canvasTutorial.SetMessageText("WelcomeMessage.1", "Message.LetsBegin");
        }

        public void ShowHowCanStartTutorialLater()
        {
            var hand = canvasTutorial.GetFreeHandTransform();
            hand.gameObject.SetActive(true);

            // The hand sits 50 units left of and below the tutorial button.
            hand.transform.position = MainMenuManager.Instance.CanvasMainMenu.RightMenuHolderMainMenu.tutorialButton.transform.position + new Vector3(-50, -50, 0);

            canvasTutorial.SetMessageText("Message.RunTutorial", "Message.OK");

            // OK then destroys this manager's whole object.
            canvasTutorial.actionButton.onClick.RemoveAllListeners();
            canvasTutorial.actionButton.onClick.AddListener(() => { Destroy(this.gameObject); });
            // CanvasTutorial.Start adds DoActionButton afterwards: OK only closes the hint, no step follows
            canvasTutorial.OnActionButtonPressed -= OnActionButtonPressed;
        }

        private void SetUpMainMenuSteps()
        {
            // Steps are appended, so any entries set in the inspector come first.
            steps.Add(new SequenceStep()
            {
                text = "MainMenu.1",
                objectToHighlight = MainMenuManager.Instance.CanvasMainMenu.RightMenuHolderMainMenu.newButton.gameObject,
                stepType = SequenceStepType.ObjectsClicking
            });


            // Walks a fixed path: the sibling after the new button, then its first child, then
            // that child's second child; a change to that hierarchy changes the target or breaks
            // the lookup.
            var levelSelectionFirstLevelOfList = GetNextChild(MainMenuManager.Instance.CanvasMainMenu.RightMenuHolderMainMenu.newButton.transform).GetChild(0).GetChild(1);


            steps.Add(new SequenceStep()
            {
                text = "MainMenu.2", objectToHighlight = levelSelectionFirstLevelOfList.gameObject,
                stepType = SequenceStepType.ObjectClickingNoAction, waitTime = 0.34f,
                activateUiBlocker = true,
            });
        }

        private void ShowNextStep()
        {
            _currentStepIndex++;
            if (_currentStepIndex < steps.Count)
            {
                _currentStep = steps[_currentStepIndex];
                canvasTutorial.DisplayStep(_currentStep);
            }
            else
            {
                Debug.Log("Tutorial finished Main menu");
                canvasTutorial.HideMessageWindow();
                OnFinishAction?.Invoke();
                GameManager.Instance.LoadTutorialScene();
            }
        }


        private Transform GetNextChild(Transform target)
        {
            return target.parent.GetChild(target.GetSiblingIndex() + 1);
        }
    }
}
