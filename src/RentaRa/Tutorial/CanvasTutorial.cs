/*
 * Drives the tutorial overlay on a canvas. A step handed to DisplayStep is shown by a coroutine:
 * it highlights the step's object, moves the message box and pops it in, then shows the next
 * button, a click hand laid over the object, a video, or the step's own action. Player input goes
 * back out through two delegates, OnActionButtonPressed and OnClickHandPressed, which a step
 * sequencer subscribes to and answers by handing over the next step. The last highlight added is
 * kept so that the next step or HideMessageWindow can remove it. Other code reaches the scene's
 * copy through Instance, which is set in Awake.
 */
using System;
using System.Collections;
using Abu;
using DG.Tweening;
using RentaRa.Managers;
using RentaRa.UI;
using TMPro;
using UnityEngine;
using UnityEngine.Localization;
using UnityEngine.Localization.Tables;
using UnityEngine.UI;


namespace RentaRa.Tutorial
{
    public class CanvasTutorial : MonoBehaviour
    {
        /// <summary>
        /// Set by the first instance to wake; later instances only log an error and stay in the
        /// scene without replacing it.
        /// </summary>
        public  static CanvasTutorial Instance;
        [SerializeField] private TutorialFadeImage tutorialFadeImage;
        public TutorialFadeImage TutorialFadeImage => tutorialFadeImage;
        /// <summary>
        /// Every key passed to the SetMessageText overloads, and each step's text, is looked up in
        /// the table named Tutorial.
        /// </summary>
        private readonly LocalizedStringTable _stringTable = new LocalizedStringTable((TableReference)"Tutorial");


        [Header("Message")]
        [SerializeField] private RectTransform messageHolder;
        [SerializeField] private TMP_Text messageText;

        [Header("Action Button")]
        [SerializeField] public Button actionButton;
        [SerializeField] private TMP_Text actionButtonText;


        [Header("References")]
        [SerializeField] private GameObject uiBlocker;
        [SerializeField] public RectTransform centerRect;
        [SerializeField] public RectTransform topRect;
        [SerializeField] public RectTransform topLeftRect;
        
        [SerializeField] private Button clickHandButton;
        [SerializeField] private RectTransform movingHandAnimation;
        [SerializeField] private RectTransform freeHandIcon;
        
        [Space]
        [SerializeField] private VideoPlayerHolder videoPlayerHolder;
        
        [SerializeField] public ClickingMouseIcon clickingMouseIcon;
        [SerializeField] public GameObject twoMouseClickIcons;
        
        [Header("Buttons")]
        [SerializeField] private Button exitTutorialButton;
        [SerializeField] public Button backButton;
        
        

        /// <summary>
        /// Raised by the action button and, for AutoClickAction steps, right after the automatic
        /// click; subscribers decide what the next step is.
        /// </summary>
        public Action OnActionButtonPressed;
        public Action OnClickHandPressed;
        /// <summary>
        /// Highlight component added by the latest step, destroyed before the next step adds its
        /// own so a new step replaces the earlier highlight.
        /// </summary>
        private TutorialHighlight _lastTutorialHighlight;
        private SequenceStep _currentStep;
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
        private void Start()
        {
            exitTutorialButton.onClick.AddListener((() =>
            {
                GameManager.Instance.ReturnToMainMenuFromMontage();
            }));

            actionButton.onClick.AddListener((() =>
            {
                DoActionButton();
            }));

            clickHandButton.onClick.AddListener((() =>
            {
                DoClickHandButton();
            }));
        }
        public void DoActionButton()
        {
            OnActionButtonPressed?.Invoke();
        }

        public RectTransform GetFreeHandTransform()
        {
            return freeHandIcon;
        }

        /// <summary>
        /// The hand is hidden before listeners run, so a listener that displays another click step
        /// turns it back on through DisplayStepRoutine.
        /// </summary>
        public void DoClickHandButton()
        {
            clickHandButton.gameObject.SetActive(false);
            OnClickHandPressed?.Invoke();
        }

        /// <summary>
        /// Takes a world position, not an anchored one, since it writes transform.position.
        /// </summary>
        public void ShowMovingHandAnimationAtPosition(Vector3 position)
        {
            movingHandAnimation.transform.position = position;
            movingHandAnimation.gameObject.SetActive(true);
        }


        public void HideMovingHandAnimation()
        {
            movingHandAnimation.gameObject.SetActive(false);
        }

        /// <summary>
        /// Updates both texts but leaves the visibility of the message box and button unchanged, so
        /// the box must already be active to be seen.
        /// </summary>
        public void SetMessageText(string message, string button)
        {
            messageText.text = _stringTable.TryGetLocalizedValue(message);
            actionButtonText.text = _stringTable.TryGetLocalizedValue(button);

            PlayGlowAnimation();
        }

        /// <summary>
        /// Only the highlight component is destroyed, not the object it was added to.
        /// </summary>
        public void HideMessageWindow()
        {
            messageHolder.gameObject.SetActive(false);
            if (_lastTutorialHighlight != null)
            {
                Destroy(_lastTutorialHighlight);
            }
        }

        /// <summary>
        /// Returns at once because a coroutine applies the step, so any wait time of the step
        /// delays the rest of the display, including the switch on the step type.
        /// </summary>
        public void DisplayStep(SequenceStep step)
        {
            StartCoroutine(DisplayStepRoutine(step));
        }

        /// <summary>
        /// A null or empty key leaves the current text and scale untouched.
        /// </summary>
        public void SetMessageText(string key)
        {
            if (!String.IsNullOrEmpty(key))
            {
                messageText.text = _stringTable.TryGetLocalizedValue(key);

                PlayGlowAnimation();
            }
        }

        private IEnumerator DisplayStepRoutine(SequenceStep step)
        {
            _currentStep = step;
            if (_lastTutorialHighlight != null)
            {
                Destroy(_lastTutorialHighlight);
            }

            // The wait time applies only when there is an object to highlight; without one the
            // step is applied in the same frame.
            if (step.objectToHighlight != null)
            {
                if (step.waitTime > 0)
                {
                    yield return new WaitForSeconds(step.waitTime);
                }
                _lastTutorialHighlight = step.objectToHighlight.AddComponent<TutorialHighlight>();


                // Slides the message box over 0.25 s to a point about 550 canvas units from the
                // highlighted object's center toward centerRect, so the box sits beside the object
                // rather than on it.
                messageHolder.DOMove(GetPointBetween(centerRect.transform.position,
                                         GetRectTransformCenter(step.objectToHighlight.GetComponent<RectTransform>()),
                                         550f), 0.25f);
            }

            // An empty text hides the box; video steps skip this branch and fill the box in their
            // switch case instead.
            if (string.IsNullOrEmpty(step.text))
            {
                messageHolder.gameObject.SetActive(false);
            }
            else if (step.stepType != SequenceStepType.ShowVideo)
            {
                messageHolder.gameObject.SetActive(true);
                messageText.text = _stringTable.TryGetLocalizedValue(step.text);
                actionButtonText.text = _stringTable.TryGetLocalizedValue("Message.Next");

                PlayGlowAnimation();
            }

            switch (step.stepType)
            {
                // Both click cases lay the hand button exactly over the object; they differ only
                // in TutorialMainMenuManger, which passes the click on to the object's button for
                // this case and not for the next.
                case SequenceStepType.ObjectsClicking:
                    clickHandButton.gameObject.SetActive(true);
                    actionButton.gameObject.SetActive(false);
                    videoPlayerHolder.gameObject.SetActive(false);
                    if (step.objectToHighlight != null)
                    {
                        // Set the width and height of the click hand button to match the object to highlight
                        clickHandButton.GetComponent<RectTransform>().sizeDelta = step.objectToHighlight.GetComponent<RectTransform>().sizeDelta;
                        clickHandButton.transform.position = GetRectTransformCenter(step.objectToHighlight.GetComponent<RectTransform>());
                        
                    }
                    break;
                case SequenceStepType.ObjectClickingNoAction:


                    clickHandButton.gameObject.SetActive(true);
                    actionButton.gameObject.SetActive(false);
                    videoPlayerHolder.gameObject.SetActive(false);
                    if (step.objectToHighlight != null)
                    {
                        // Set the width and height of the click hand button to match the object to highlight
                        clickHandButton.GetComponent<RectTransform>().sizeDelta = step.objectToHighlight.GetComponent<RectTransform>().sizeDelta;
                        clickHandButton.transform.position = GetRectTransformCenter(step.objectToHighlight.GetComponent<RectTransform>());
                    }
                    break;
                case SequenceStepType.ActionNextButton:
                    clickHandButton.gameObject.SetActive(false);
                    videoPlayerHolder.gameObject.SetActive(false);
                    actionButton.gameObject.SetActive(true);
                    break;

                // The highlighted object's button is clicked in code, then the sequencer is told
                // to advance as if the next button was pressed; the step needs an object with a
                // Button.
                case SequenceStepType.AutoClickAction:
                    videoPlayerHolder.gameObject.SetActive(false);

                    step.objectToHighlight.GetComponent<Button>().onClick?.Invoke();
                    OnActionButtonPressed?.Invoke();

                    break;
                // All three controls are hidden and only the step's own action runs.
                case SequenceStepType.DoStepAction:
                    clickHandButton.gameObject.SetActive(false);
                    videoPlayerHolder.gameObject.SetActive(false);
                    actionButton.gameObject.SetActive(false);
                    step.stepAction?.Invoke();

                    break;
                // otherInfo is handed to the video player unchanged; the message shows the step
                // text with a Next button.
                case SequenceStepType.ShowVideo:
                    videoPlayerHolder.PlayVideo(step.otherInfo);
                    clickHandButton.gameObject.SetActive(false);
                    messageHolder.gameObject.SetActive(true);
                    messageText.text = _stringTable.TryGetLocalizedValue(step.text);
                    actionButtonText.text = _stringTable.TryGetLocalizedValue("Message.Next");
                    step.stepAction?.Invoke();
                    actionButton.gameObject.SetActive(true);
                    break;
                default:
                    break;
            }

            // Applied last, after any wait, so the blocker follows the step's flag only once the
            // step is on screen.
            uiBlocker.gameObject.SetActive(step.activateUiBlocker);
            yield return null;
        }



        /// <summary>
        /// Returns the point dist units from pos2 toward pos1, with dist scaled by the canvas
        /// scale. Example: dist 550 with canvas scale 0.5 gives 275 world units; if pos2 is
        /// directly above pos1 (same x, greater y), dist is halved first, giving 137.5. If both
        /// points coincide, Normalize leaves a zero vector and pos2 itself comes back.
        /// </summary>
        private Vector3 GetPointBetween(Vector3 pos1, Vector3 pos2, float dist)
        {
            if (pos1.x == pos2.x)
            {
                if (pos2.y > pos1.y)
                {
                    dist /= 2;
                }
            }

            dist *= messageHolder.GetComponentInParent<Canvas>().transform.localScale.x;

            Vector3 dir = (pos1 - pos2);
            dir.Normalize();

            return pos2 + dir * dist;
        }
        /// <summary>
        /// GetWorldCorners fills bottom-left, top-left, top-right, bottom-right, so corners 0 and 2
        /// are opposite and their midpoint is the visual center whatever the pivot.
        /// </summary>
        private Vector3 GetRectTransformCenter(RectTransform rectTransform)
        {
            Vector3[] corners = new Vector3[4];
            rectTransform.GetWorldCorners(corners);

            Vector3 bottomLeftCorner = corners[0];
            Vector3 topRightCorner = corners[2];

            Vector3 center = (bottomLeftCorner + topRightCorner) / 2f;

            return center;
        }

        private void PlayGlowAnimation()
        {
            StartCoroutine(WaitFrameToPlayAniamtion());
        }
        /// <summary>
        /// Scale is set to zero at once and the tween to full size starts one frame later, so every
        /// text change pops the box in from nothing over 0.3 s.
        /// </summary>
        IEnumerator WaitFrameToPlayAniamtion()
        {
            messageHolder.transform.localScale = Vector3.zero;
            yield return null;
            messageHolder.transform.DOScale(Vector3.one, 0.3f);
        }
    }
}
