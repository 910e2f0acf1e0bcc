using UnityEngine;
using UnityEngine.UI;

namespace RentaRa.UI
{
    /// <summary>
    /// A button that shows a loading content (spinner) instead of its normal content while its
    /// action runs; with lockButton the button is not clickable while loading.
    /// </summary>
    public class LoadingButton : MonoBehaviour
    {
        [SerializeField] private Button button;
        [SerializeField] private GameObject normalContent;
        [SerializeField] private GameObject loadingContent;

        public void SetLoading(bool isLoading, bool lockButton)
        {
            normalContent.SetActive(!isLoading);
            loadingContent.SetActive(isLoading);
            if (lockButton)
            {
                button.interactable = !isLoading;
            }
        }
    }
}
