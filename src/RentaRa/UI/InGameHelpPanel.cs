/*
 * A help modal whose three buttons open external web pages in the system browser, with the desktop
 * panel always shown and the iOS panel hidden.
 */
using UnityEngine;
using UnityEngine.UI;

namespace RentaRa.UI
{
    public class InGameHelpPanel : ModalBase
    {
        [Space]
        [SerializeField] private GameObject desktopPanel;
        [SerializeField] private GameObject iosPanel;
        
        [Space]
        [SerializeField] private Button videoButton;
        [SerializeField] private Button userGuideButton;
        [SerializeField] private Button contactUsButton;

        /// <summary>
        /// Links are wired once at start. Which panel shows does not depend on the platform.
        /// </summary>
        protected override void Start()
        {
            base.Start();
            
            videoButton.onClick.AddListener(() => {
                Application.OpenURL("https://www.youtube.com/watch?v=VIDEO_ID&list=PLAYLIST_ID");
            });
            userGuideButton.onClick.AddListener(() => {
                Application.OpenURL("http://www.vendor.example/01_userguide/");
            });
            contactUsButton.onClick.AddListener(() => {
                Application.OpenURL("https://www.product.example/#contact");
            });
            iosPanel.SetActive(false);
            desktopPanel.SetActive(true);
        }
    }
}
