/*
 * Shows a modal with a header, body text and yes and no buttons, on top of ModalBase.
 * ShowYesNoModal stores one callback per button and shows the modal. Either button runs its own
 * callback, if any, and then closes. A one-frame coroutine then fits the scroll area to the text
 * height.
 */
using System;
using System.Collections;
using RentaRa.Managers;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace RentaRa.UI
{
    public class YesNoModal : ModalBase
    {
        [SerializeField] private Vector2 sizeRange = new Vector2(148, 392);

        [Space]
        [SerializeField] private TMP_Text headerText;
        [SerializeField] private TMP_Text infoText;
        [SerializeField] private Button yesButton;
        [SerializeField] private Button noButton;

        [Space]
        [SerializeField] private LayoutElement scrollLayoutElement;
        [SerializeField] private RectTransform textRect;

        /// <summary>
        /// Both callbacks are replaced on every ShowYesNoModal call, so a null argument clears a
        /// callback from an earlier showing.
        /// </summary>
        private Action onClickActionYes;
        private Action onClickActionNo;

        protected override void Start()
        {
            yesButton.onClick.AddListener(() =>
            {
                onClickActionYes?.Invoke();
                Close();
            });
            noButton.onClick.AddListener(() =>
            {
                onClickActionNo?.Invoke();
                Close();
            });

        }

        public void ShowYesNoModal(string header, string info, Action onClickActionYes = null, Action onClickActionNo = null)
        {
            headerText.text = header;
            infoText.text = info;
            this.onClickActionYes = onClickActionYes;
            this.onClickActionNo = onClickActionNo;
            Show();
            StartCoroutine(WaitFrameToAdjustSize());
        }

        private IEnumerator WaitFrameToAdjustSize()
        {
            yield return null;
            // The text height is clamped to 148..392 by default and 16 is added; it is read one
            // frame later so the text layout has updated.
            scrollLayoutElement.minHeight = Mathf.Clamp(textRect.sizeDelta.y, sizeRange.x, sizeRange.y) + 16;
        }
    }
}
