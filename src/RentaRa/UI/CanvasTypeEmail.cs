/*
 * Asks for an e-mail address and sends a stored attachment path to it through MailKitEmailer.
 * ShowEmailInput shows the panel and remembers the path, and a frame later it turns off
 * PC.objObjInteraction. The send button validates the address, shows a progress message and starts
 * the send after a short delay, with the loading indicator on. Either send callback turns the
 * indicator off, shows an OK box through PC.objMontage and hides the panel, which turns
 * PC.objObjInteraction back on.
 */
using System;
using System.Collections;
using System.Net;
using System.Net.Mail;
using System.Net.Security;
using RentaRa.Managers;
using Zalnorel.Global;
using System.Text.RegularExpressions;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace RentaRa.UI
{
    public class CanvasTypeEmail : ModalBase
    {
        [Space] [SerializeField] private Button sendButton;

        [SerializeField] private TMP_Text errorText;
        [SerializeField] private TMP_InputField inputField;

        private string attachPath;

        protected override void Start()
        {
            base.Start();
            sendButton.onClick.AddListener(() =>
            {
                // An empty or invalid address only writes the validation message; nothing is sent.
                if (ValidateEmail(inputField.text, out string errorString))
                {
                    errorText.text = "Sending Email";
                    Debug.Log("Sending to " + inputField.text + " :: " + attachPath);
                    StartCoroutine(WaitFrameToSendEmail());
                }
                else
                    errorText.text = errorString;
            });

            // The panel starts hidden until ShowEmailInput activates it.
            contentHolder.gameObject.SetActive(false);
            // ServicePointManager is process-wide, so this rule applies to every connection in the
            // app that uses it: a server certificate is accepted only when there are no SSL policy
            // errors.
            ServicePointManager.ServerCertificateValidationCallback =
                (s, certificate, chain, sslPolicyErrors) => sslPolicyErrors == SslPolicyErrors.None;

        }

        private void ClearErrorText()
        {
            errorText.text = "";
        }

        public void ShowEmailInput(string attachmentPath)
        {
            Show();
            attachPath = attachmentPath;
            ClearErrorText();
            contentHolder.gameObject.SetActive(true);
            // PC.objObjInteraction is turned off one frame after showing; Hide turns it back on.
            StartCoroutine(WaitFrameToDisable());

        }

        private IEnumerator WaitFrameToSendEmail()
        {
            GameManager.Instance.SetLoadingIndicatorState(true);
            // The indicator stays on until ShowEmailSent or ShowFailedToSendEmail turns it off.
            yield return new WaitForSeconds(0.3f);
            MailKitEmailer.SendEmail(inputField.text, attachPath, ShowEmailSent, ShowFailedToSendEmail);
        }

        private IEnumerator WaitFrameToDisable()
        {
            yield return null;
            PC.objObjInteraction.enabled = false;
        }


        private bool ValidateEmail(string email, out string errorMessage)
        {
            if (string.IsNullOrEmpty(email))
            {
                errorMessage = "Please enter email address";
                return false;
            }

            // The address is lowercased before matching because the pattern allows only lowercase
            // letters; the text in inputField itself is not changed.
            email = email.ToLower();

            // Regular expression pattern for email validation
            string pattern =
                @"^[a-z0-9!#$%&'*+/=?^_`{|}~-]+(?:\.[a-z0-9!#$%&'*+/=?^_`{|}~-]+)*@(?:[a-z0-9](?:[a-z0-9-]*[a-z0-9])?\.)+[a-z0-9](?:[a-z0-9-]*[a-z0-9])?$";

            // Use regex to match the email
            if (!(Regex.Match(email, pattern, RegexOptions.None, TimeSpan.FromSeconds(2)).Length == email.Length))
            {
                // Reached when the pattern fails or matches only part of the address, since the
                // match length must equal the whole address length; the pattern expects
                // dot-separated labels after the @.
                errorMessage = "Please enter a valid email";
                return false;
            }

            errorMessage = null;
            return true;

        }

        private void SendCompletedCallback(object sender, System.ComponentModel.AsyncCompletedEventArgs e)
        {
            if (e.Cancelled || e.Error != null)
            {
                print("Email not sent: " + e.Error);
                errorText.text = "Email not sent";
            }
            else
            {
                ShowEmailSent();
            }

            GameManager.Instance.SetLoadingIndicatorState(false);
        }

        private void ShowEmailSent()
        {
            print("Email successfully sent.");
            PC.objMontage.ShowOkBoxForSendMailDone();
            GameManager.Instance.SetLoadingIndicatorState(false);
            Hide();
        }

        private void ShowFailedToSendEmail()
        {
            PC.objMontage.ShowOkBoxWithMessage("Email Failed to send");
            GameManager.Instance.SetLoadingIndicatorState(false);
            Hide();
        }

        private void Hide()
        {
            contentHolder.gameObject.SetActive(false);
            PC.objObjInteraction.enabled = true;
        }
    }
}
