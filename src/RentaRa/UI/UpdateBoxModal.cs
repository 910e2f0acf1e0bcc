/*
 * Shows a modal with a header, body text and a download button, on top of ModalBase's Show and
 * Close. ShowUpdateInfo fills in the texts, keeps the callback and shows the modal. The download
 * button runs that callback and then closes. After any text change, a one-frame coroutine sizes
 * the scroll area to the text height within sizeRange.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using RentaRa.Managers;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace RentaRa.UI
{
    public class UpdateBoxModal : ModalBase
    {
        /// <summary>
        /// Minimum and maximum heights, in that order, that the scroll area takes from the text
        /// height.
        /// </summary>
        [SerializeField] private Vector2 sizeRange = new Vector2(148, 392);

        [Space]
        [SerializeField] private Button downaloadButton;

        [Space]
        [SerializeField] private TMP_Text headerText;
        [SerializeField] private TMP_Text infoText;
        [SerializeField] private GameObject loadingSpinner;

        [Space]
        [SerializeField] private LayoutElement scrollLayoutElement;
        [SerializeField] private RectTransform textRect;

        private Action onClickAction;

        protected override void Start()
        {
            closeButton.onClick.AddListener(() => Close());
            downaloadButton.onClick.AddListener(() =>
            {
                // The callback runs before Close and is skipped when none was given.
                onClickAction?.Invoke();
                Close();
            });

        }

        public void ShowUpdateInfo(string header, string info, Action onClickAction = null, TextAlignmentOptions textAlignment = TextAlignmentOptions.Center)
        {
            headerText.text = header;
            infoText.text = info;
            infoText.alignment = textAlignment;
            this.onClickAction = onClickAction;
            Show();
            StartCoroutine(WaitFrameToAdjustSize());
        }

        public void ChangeInfoText(string info)
        {
            infoText.text = info;
            StartCoroutine(WaitFrameToAdjustSize());
        }

        private IEnumerator WaitFrameToAdjustSize()
        {
            yield return null;
            // Waits one frame so textRect has taken the new text's height. Example with the
            // defaults: a height of 500 clamps to 392, giving 408; a height of 100 gives 148 + 16
            // = 164.
            scrollLayoutElement.minHeight = Mathf.Clamp(textRect.sizeDelta.y, sizeRange.x, sizeRange.y) + 16;
        }

        public void ShowUpdateNoteInfo()
        {
            headerText.text = "Update Notes";
            if (string.IsNullOrEmpty(""))
                infoText.text = "No notes available.";
        }

        private void SetLoadingState(bool value)
        {
            infoText.text = "";
            loadingSpinner.SetActive(value);
        }
    }
}
