/*
 * Shows a dialog with two or three buttons, a header and a message, keeps one callback per button,
 * and fades in and out using Animator states. Each Show method fills in the texts and callbacks,
 * takes the button labels from the MainMenu string table, stops any pending hide coroutine and
 * plays Fade-in. A button press plays the Fade-out state and schedules deactivation after the
 * Fade-out clip's length in unscaled time. Only then does it run that button's callback. Start
 * reads the clip length once from the controller's clips.
 */
using System;
using System.Collections;
using DG.Tweening;
using UnityEngine;
using TMPro;
using UnityEngine.Localization;
using UnityEngine.Localization.Tables;
using UnityEngine.UI;

namespace RentaRa.UI
{
    public class ConfirmCancelModal : MonoBehaviour
    {
        [SerializeField] private Animator animator;

        [Space]
        [SerializeField] private TMP_Text headerText;
        [SerializeField] private Image headerIcon;
        [SerializeField] private TMP_Text infoText;

        [Space] [SerializeField] private Button firstButton;
        [SerializeField] private TMP_Text firstButtonText;
        [SerializeField] private Button secondButton;
        [SerializeField] private TMP_Text secondButtonText;
        [SerializeField] private Button thirdButton;
        [SerializeField] private TMP_Text thirdButtonText;

        /// <summary>
        /// Button labels come from this table. The Show methods look them up through
        /// TryGetLocalizedValue with keys from StaticStrings.
        /// </summary>
        private readonly LocalizedStringTable _stringTable =
            new LocalizedStringTable("MainMenu");

        private System.Action onFirstAction;
        private System.Action onSecondAction;
        private System.Action onThirdAction;

        /// <summary>
        /// Seconds that DisableObject waits before deactivating the object. It stays -1 when the
        /// controller has no clip named Fade-out.
        /// </summary>
        private float cachedStateLength;
        
        /// <summary>
        /// Listeners are added only here, so they stay attached across repeated shows. The Fade-out
        /// length is cached here too.
        /// </summary>
        private void Start()
        {
            firstButton.onClick.AddListener(() => OnFirstPressed());
            secondButton.onClick.AddListener(() => OnSecondPressed());
            thirdButton.onClick.AddListener(() => OnThirdPressed());

            cachedStateLength = GetAnimatorClipLength("Fade-out");
        }

        public void ShowConfirmCancel(string header, string info, Action firstAction, Action secondAction)
        {
            headerText.text = header;
            infoText.text = info;
            
            onFirstAction = firstAction;
            onSecondAction = secondAction;

            // The third callback field is not cleared in this mode, but the hidden button cannot
            // fire it.
            thirdButton.gameObject.SetActive(false);
            
            firstButtonText.text = _stringTable.TryGetLocalizedValue(StaticStrings.ButtonConfirm);
            secondButtonText.text = _stringTable.TryGetLocalizedValue(StaticStrings.ButtonCancel);

            // Stops a DisableObject coroutine left by an earlier Close. Without this, a modal
            // reopened during its fade-out would be switched off when the old wait ends.
            StopAllCoroutines();
            gameObject.SetActive(true);
            animator.Play("Fade-in");
        }
        
        public void ShowYesNoModal(string header, string info, Action firstAction, Action secondAction)
        {
            headerText.text = header;
            infoText.text = info;
            
            onFirstAction = firstAction;
            onSecondAction = secondAction;

            thirdButton.gameObject.SetActive(false);
            
            firstButtonText.text = _stringTable.TryGetLocalizedValue(StaticStrings.ButtonYes);
            secondButtonText.text = _stringTable.TryGetLocalizedValue(StaticStrings.ButtonNo);

            StopAllCoroutines();
            gameObject.SetActive(true);
            animator.Play("Fade-in");
        }

        public void ShowYesNoCancel(string header, string info, Action firstAction, Action secondAction, Action thirdAction)
        {
            headerText.text = header;
            infoText.text = info;

            onFirstAction = firstAction;
            onSecondAction = secondAction;
            onThirdAction = thirdAction;

            thirdButton.gameObject.SetActive(true);

            firstButtonText.text = _stringTable.TryGetLocalizedValue(StaticStrings.ButtonYes);
            secondButtonText.text = _stringTable.TryGetLocalizedValue(StaticStrings.ButtonNo);
            thirdButtonText.text = _stringTable.TryGetLocalizedValue(StaticStrings.ButtonCancel);

            StopAllCoroutines();
            gameObject.SetActive(true);
            animator.Play("Fade-in");
        }
        
        /// <summary>
        /// Close runs before the callback. If the callback reopens this modal, the Show method's
        /// StopAllCoroutines cancels the hide that Close just scheduled.
        /// </summary>
        private void OnFirstPressed()
        {
            Close();
            onFirstAction?.Invoke();
        }

        private void OnSecondPressed()
        {
            Close();
            onSecondAction?.Invoke();
        }

        private void OnThirdPressed()
        {
            Close();
            onThirdAction?.Invoke();
        }

        private void Close()
        {
            animator.Play("Fade-out");
            StartCoroutine(DisableObject());
        }

        /// <summary>
        /// WaitForSecondsRealtime ignores Time.timeScale, so the modal still hides while the game
        /// is paused.
        /// </summary>
        private IEnumerator DisableObject()
        {
            yield return new WaitForSecondsRealtime(cachedStateLength);
            gameObject.SetActive(false);
        }

        /// <summary>
        /// Searches the controller's clips in order by exact name. Returns the first match's length
        /// in seconds, or -1 when no clip matches.
        /// </summary>
        private float GetAnimatorClipLength(string _clipName)
        {
            float time = -1;
            RuntimeAnimatorController ac = animator.runtimeAnimatorController;
            for (int i = 0; i < ac.animationClips.Length; i++)
            {
                if (ac.animationClips[i].name == _clipName)
                {
                    time = ac.animationClips[i].length;
                    break;
                }
            }
            return time;
        }

    }
}
