/*
 * Lets a side menu that is taller than the canvas be scrolled with the mouse wheel while it is
 * open. MenuOpened marks it open and, after uISettings.AnimeTime, computes how far it may move.
 * Each frame, Update compares the menu's height with the canvas height and moves its anchored Y
 * within that range. MenuClosed stops scrolling and tweens the menu back to Y 0.
 */
using DG.Tweening;
using RentaRa.Scriptables;
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

namespace RentaRa.UI.Montage
{
    public class SideMenuScroll : MonoBehaviour
    {
        [SerializeField] private RectTransform rectTransform;
        [SerializeField] private CanvasScaler canvasScaler;
        [SerializeField] private float extraOffset = 48;
        [SerializeField] private UISettings uISettings;

        private bool _isScrollEnabled;
        /// <summary>
        /// Stays (0, 0) until the first WaitOpenTime finishes, so until then wheel input keeps the
        /// menu clamped at Y 0.
        /// </summary>
        private Vector2 _moveRange = new Vector2(0, 0);
        private bool _isMenuOpened;

        private void Reset()
        {
            rectTransform = GetComponent<RectTransform>();
            canvasScaler = GetComponentInParent<CanvasScaler>();
        }

        private void OnEnable()
        {
            if (canvasScaler == null)
                canvasScaler = GetComponentInParent<CanvasScaler>();
        }

        private void Update()
        {
            if (_isMenuOpened)
            {
                // The canvas height here is the reference height times the canvas transform's Y
                // scale.
                if (rectTransform.sizeDelta.y > canvasScaler.referenceResolution.y * canvasScaler.transform.localScale.y)
                {
                    _isScrollEnabled = true;
                }
                else
                {
                    _isScrollEnabled = false;
                }

                if (_isScrollEnabled)
                {
                    var scroll = Input.GetAxis("Mouse ScrollWheel");
                    if (scroll != 0)
                    {
                        var pos = rectTransform.anchoredPosition;
                        pos.y -= scroll * uISettings.ScrollSpeed;
                        pos.y = Mathf.Clamp(pos.y, _moveRange.x, _moveRange.y);
                        rectTransform.anchoredPosition = pos;
                    }
                }
            }
        }

        public void MenuOpened()
        {
            _isMenuOpened = true;
            StartCoroutine(WaitOpenTime());
        }

        private IEnumerator WaitOpenTime()
        {
            yield return new WaitForSeconds(uISettings.AnimeTime);
            // Half the height difference plus extraOffset, measured once the open animation time
            // has passed. Example: a height of 1500, a canvas height of 1080 and an offset of 48
            // give 210 + 48 = 258, so Y stays within -258..258.
            float moveAmount = (Mathf.Abs(canvasScaler.referenceResolution.y * canvasScaler.transform.localScale.y - rectTransform.sizeDelta.y) / 2) + extraOffset;
            _moveRange = new Vector2(-moveAmount, moveAmount);
        }

        public void MenuClosed()
        {
            _isMenuOpened = false;
            _isScrollEnabled = false;
            rectTransform.DOAnchorPosY(0, 0.15f);
        }
    }
}
