/*
 * Shows a loading label that cycles dots after Saving while enabled, or a fixed message when one
 * other than the default is given.
 */
using System.Collections;
using TMPro;
using UnityEngine;

namespace RentaRa.UI
{
    public class LoadingIndicator : MonoBehaviour
    {
        [SerializeField] private TMP_Text loadingText;

        private Coroutine _loadingCoroutine;

        private void OnEnable()
        {
            // Stops any earlier animation so only one loop writes to the label.
            if (_loadingCoroutine != null)
            {
                StopCoroutine(_loadingCoroutine);
            }
            _loadingCoroutine = StartCoroutine(AnimateLoadingText());
        }

        public void ShowLoading(string loadingMessage = "Saving...")
        {
            // With the default message, the dot animation keeps running. Any other message stops
            // it, once enabling has started it, and replaces the label text.
            gameObject.SetActive(true);
            if (!loadingMessage.Equals("Saving...") && _loadingCoroutine != null)
            {
                StopCoroutine(_loadingCoroutine);
                loadingText.text = loadingMessage;
            }
        }

        public void HideLoading()
        {
            gameObject.SetActive(false);
        }

        private IEnumerator AnimateLoadingText()
        {
            string baseText = "Saving";
            int dotCount = 0;

            while (true)
            {
                // dotCount cycles 1, 2, 3, 0, showing Saving. then Saving.. then Saving... then
                // Saving, one step every 0.5 seconds.
                dotCount = (dotCount + 1) % 4;
                loadingText.text = baseText + new string('.', dotCount);
                yield return new WaitForSeconds(0.5f);
            }
        }
    }
}
