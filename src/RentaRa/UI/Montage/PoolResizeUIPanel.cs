/*
 * Animates a two-part menu of a left strip and a top strip, and tracks which action marker is
 * selected. SetVisibility slides the left strip horizontally and the top strip vertically, fading
 * each CanvasGroup over the same uISettings.AnimeTime. When hiding, input is switched off at once;
 * when showing, it is switched back on only when the fade-in completes. _isOpened holds the last
 * requested state, and IsCursorOnUI tests the mouse against both strips.
 */
using DG.Tweening;
using RentaRa.Scriptables;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace RentaRa.UI.Montage
{
    public class PoolResizeUIPanel : MonoBehaviour
    {
        /// <summary>
        /// Data 
        /// </summary>
        [SerializeField] private UISettings uISettings;

        [Header("Left panel")]
        [SerializeField] private CanvasGroup canvasGroupLeft;
        [SerializeField] private RectTransform rectTransformLeft;
        /// <summary>
        /// Buttons
        /// </summary>
        [Space]
        public Button backButton;
        public List<Button> actionButtons;
        [SerializeField] List<GameObject> selectedMarkers;


        [Header("Top panel")]
        [SerializeField] private CanvasGroup canvasGroupTop;
        [SerializeField] private RectTransform rectTransformTop;

        // text
        [Space]
        public SliderController sliderControllerLeft;
        public SliderController sliderControllerRight;
        public TMP_Text nameText;

        #region Material selection panels

        GameObject prevoiusSelectedItem;
        /// <summary>
        /// Hides the previously marked object before activating the one at index, so this method
        /// leaves at most one marker active. An out-of-range index throws after the previous marker
        /// has already been hidden.
        /// </summary>
        public void MarkSelected(int index)
        {
            if (prevoiusSelectedItem != null)
            {
                prevoiusSelectedItem.SetActive(false);
            }

            prevoiusSelectedItem = selectedMarkers[index];
            prevoiusSelectedItem.SetActive(true);
        }

        #endregion

        #region Main methods

        private bool _isOpened = false;
        public bool IsOpened() => _isOpened;

        #region Left panel
        private void ShowMenuLeft()
        {
            rectTransformLeft.gameObject.SetActive(true);
            // Places the panel one panel-width right of its resting x, then tweens it to 0. For
            // example, a 300-wide panel slides from x=300 to 0.
            rectTransformLeft.anchoredPosition = new Vector2(rectTransformLeft.sizeDelta.x, rectTransformLeft.anchoredPosition.y);
            canvasGroupLeft.DOFade(1, uISettings.AnimeTime).OnComplete(() => { canvasGroupLeft.interactable = true; });
            rectTransformLeft.DOAnchorPosX(0, uISettings.AnimeTime);
        }

        private void HideMenuLeft()
        {
            // Turned off before the tweens start, so the panel ignores input for the whole
            // slide-out, while its object stays active.
            canvasGroupLeft.DOKill();
            canvasGroupLeft.interactable = false;
            rectTransformLeft.anchoredPosition = new Vector2(0, rectTransformLeft.anchoredPosition.y);
            rectTransformLeft.DOAnchorPosX(rectTransformLeft.sizeDelta.x, uISettings.AnimeTime);
            canvasGroupLeft.DOFade(0, uISettings.AnimeTime);
        }
        #endregion

        #region Top panel
        private void ShowMenuTop()
        {
            rectTransformTop.gameObject.SetActive(true);
            // Starts the panel its height plus 32 above resting y. For example, a height of 80
            // starts at y=112 and slides to 0. Alpha is reset so the fade always begins from
            // transparent.
            rectTransformTop.anchoredPosition = new Vector2(rectTransformTop.anchoredPosition.x, rectTransformTop.sizeDelta.y + 32); // with margin
            canvasGroupTop.alpha = 0;
            rectTransformTop.DOAnchorPosY(0, uISettings.AnimeTime);
            canvasGroupTop.DOFade(1, uISettings.AnimeTime).OnComplete(() => { canvasGroupTop.interactable = true; });
        }

        private void HideMenuTop()
        {
            canvasGroupTop.DOKill();
            canvasGroupTop.interactable = false;
            canvasGroupTop.DOFade(0, uISettings.AnimeTime);
            rectTransformTop.DOAnchorPosY(rectTransformTop.sizeDelta.y + 32, uISettings.AnimeTime); // with margin
        }
        #endregion

        public void SetVisibility(bool visible, GameObject selectedObject = null)
        {
            if (visible)
            {
                ShowMenuLeft();
                ShowMenuTop();
                // Set immediately rather than when the tweens finish, so IsOpened reports the
                // requested state even mid-animation.
                _isOpened = true;
            }
            else
            {
                HideMenuLeft();
                HideMenuTop();
                _isOpened = false;
            }
        }

        public bool IsCursorOnUI()
        {
            // The two-argument overload uses no camera, which matches a screen-space overlay
            // canvas. Either strip's current rect counts as a hit.
            return RectTransformUtility.RectangleContainsScreenPoint(rectTransformLeft, Input.mousePosition) ||
                   RectTransformUtility.RectangleContainsScreenPoint(rectTransformTop, Input.mousePosition);
        }

        #endregion


    }
}
