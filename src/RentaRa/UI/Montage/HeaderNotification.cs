/*
 * A header banner that slides and fades between a shown and a hidden position using DOTween, with
 * one duration taken from the UISettings asset. ShowText sets the message and animates in; Hide
 * animates out; IsOpened reports the last call rather than the state of the animation.
 */
using DG.Tweening;
using RentaRa.Scriptables;
using TMPro;
using UnityEngine;

namespace RentaRa.UI.Montage
{
    public class HeaderNotification : MonoBehaviour
    {
        [SerializeField] private UISettings uISettings;
        [SerializeField] private RectTransform rectTransform;
        [SerializeField] private CanvasGroup canvasGroup;
        [SerializeField] private TMP_Text text;
        /// <summary>
        /// The shown position puts the banner 16 units below its anchor (anchored y = -16).
        /// </summary>
        private readonly float _topOffset = 16f;
        private bool _isOpened;

        public void ShowText(string value)
        {
            // The flag flips at once, so IsOpened is already true while the fade-in is still
            // running.
            _isOpened = true;
            text.text = value;

            canvasGroup.DOFade(1, uISettings.AnimeTime);
            rectTransform.DOAnchorPos(new Vector2(rectTransform.anchoredPosition.x, -_topOffset), uISettings.AnimeTime);
        }

        public void Hide()
        {
            _isOpened = false;
            canvasGroup.DOFade(0, uISettings.AnimeTime);
            // Moving to anchored y equal to the banner's own height places it one full height
            // above its anchor, which takes it out of view above the top edge.
            rectTransform.DOAnchorPos(new Vector2(rectTransform.anchoredPosition.x, rectTransform.sizeDelta.y), uISettings.AnimeTime);
        }

        public bool IsOpened()
        {
            return _isOpened;
        }
    }
}
