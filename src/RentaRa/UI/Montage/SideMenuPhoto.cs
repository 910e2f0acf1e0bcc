/*
 * Side menu for the background photo. Its buttons load an image file chosen in a native dialog
 * into GameManager, open the photo library modal, or rotate the background through
 * MontageController.sm.
 */
using RentaRa.Managers;
using Zalnorel.Global;
using Zalnorel.Tools;
using UnityEngine;
using UnityEngine.UI;

namespace RentaRa.UI.Montage
{
    public class SideMenuPhoto : SideMenu
    {
        [Space] 
        [SerializeField] private Button loadButton;
        [SerializeField] private Button libraryButton;
        [SerializeField] private Button pivot90Button;

        private void Start()
        {
            loadButton.onClick.AddListener(() => { OnLoadButtonPressed(); });
            libraryButton.onClick.AddListener(() => { OnLibraryButtonPressed(); });
            pivot90Button.onClick.AddListener(() => { OnPivot90ButtonPressed(); });
        }

        private void OnLoadButtonPressed()
        {
            // The dialog gets jpg, jpeg and png filters plus a catch-all "*".
            var path = NativePanels.OpenFileDialog("jpg", "jpeg", "png", "*");
            DbgTools.Log("SideMenuPhoto.OpenFile", path);
            // A null or empty path returns before GameManager is called, so nothing is loaded when
            // no file was picked.
            if (string.IsNullOrEmpty(path))
            {
                Debug.Log("Didn't choose image.");
                return;
            }

            GameManager.Instance.LoadImageFromPath(path);
        }

        private void PickImageGallery()
        {            // Don't attempt to import/export if the media picker is already busy
            if (NativeGallery.IsMediaPickerBusy())
                return;

            var permission = NativeGallery.GetImageFromGallery((path) =>
            {
                Debug.Log("Picked Image path: " + path);
                if (path != null)
                {
                    // Assing chosen photo to picture holders
                    if (string.IsNullOrEmpty(path))
                    {
                        Debug.Log("Didn't choose image.");
                        return;
                    }
                    GameManager.Instance.LoadImageFromPath(path);
                    DbgTools.Log("RightMenuMontage.LoadImage", path);
                    
                }
            });

            Debug.Log("Permission result: " + permission);
        }

        private void OnLibraryButtonPressed()
        {
            ModalsManager.Instance.ShowModalType(ModalType.PickLibraryPhotoModal);
        }

        /// <summary>
        /// This passes no angle; the rotation amount is decided inside RotateBackground.
        /// </summary>
        private void OnPivot90ButtonPressed()
        {
            MontageController.sm.RotateBackground();
        }
    }
}
