/*
 * A message modal with a header, an aligned body text and an optional callback on close. Its
 * scroll area's height follows the text height within a configured range.
 */
using System;
using System.Collections;
using UnityEngine;
using TMPro;
using UnityEngine.UI;

namespace RentaRa.UI
{
    public class InfoBoxModal : ModalBase
    {
        /// <summary>
        /// Minimum (x) and maximum (y) height for the scroll area, before the 16 units of padding
        /// are added.
        /// </summary>
        [SerializeField] private Vector2 sizeRange = new Vector2(148, 392);

        [Space]
        [SerializeField] private TMP_Text headerText;
        [SerializeField] private TMP_Text infoText;
        [SerializeField] private GameObject loadingSpinner;
        
        [Space]
        [SerializeField] private LayoutElement scrollLayoutElement;
        [SerializeField] private RectTransform textRect;

        private System.Action onClickAction;
        
        /// <summary>
        /// Does not call base.Start, so the close button has only this listener: it runs the
        /// callback first, then starts the close animation.
        /// </summary>
        protected override void Start()
        {
            closeButton.onClick.AddListener(() =>
            {
                onClickAction?.Invoke();
                    Close();
            });
        }

        public void ShowInfo(string header, string info, System.Action onClickAction = null, TextAlignmentOptions textAlignment = TextAlignmentOptions.Center)
        {
            headerText.text = header;
            infoText.text = info;
            infoText.alignment = textAlignment;
            
            this.onClickAction = onClickAction;
            Show();
            
            // The coroutine reads the text height one frame after Show.
            StartCoroutine(WaitFrameToAdjustSize());
        }

        private IEnumerator WaitFrameToAdjustSize()
        {
            yield return null;
            // Example: text 500 high clamps to 392, so the area gets 408. Text 100 high rises to
            // 148, so the area gets 164.
            scrollLayoutElement.minHeight = Mathf.Clamp(textRect.sizeDelta.y, sizeRange.x, sizeRange.y) + 16;
        }
        
        public void ShowUpdateNoteInfo()
        {
            headerText.text = "Update Notes";
            if (string.IsNullOrEmpty(""))
            {
                infoText.text = "No notes available.";
            }
        }
        
        private void SetLoadingState(bool value)
        {
            infoText.text = "";
            loadingSpinner.SetActive(value);
        }
    }
}
