/*
 * A modal that asks for one line of text, passes the field's text to a confirm callback or runs a
 * close callback, and then closes.
 */
using System;
using UnityEngine;
using TMPro;
using UnityEngine.Localization;
using UnityEngine.Localization.Tables;
using UnityEngine.UI;

namespace RentaRa.UI
{
    public class InputFieldModal : ModalBase
    {      
        [Space]
        [SerializeField] private TMP_InputField inputField;
        [SerializeField] private Button confirmButton;

        [SerializeField] private TMP_Text headerText;
        

        private System.Action<string> onConfirmAction;
        private System.Action onCloseAction;
        
        /// <summary>
        /// Replaces the base listener setup, so each button runs its own callback before Close.
        /// </summary>
        protected override void Start()
        {
            closeButton.onClick.AddListener(() =>
            {
                onCloseAction?.Invoke();
                Close();
            });

            confirmButton.onClick.AddListener(() =>
            {
                onConfirmAction?.Invoke(inputField.text);
                Close();
            });
        }

        public void ShowInputModal(string header, System.Action<string> confirmAction, System.Action closeAction)
        {
            // The input field keeps whatever text it last had; nothing here clears it.
            headerText.text = header;
            onConfirmAction = confirmAction;
            onCloseAction = closeAction;

            Show();
        }
    }
}
