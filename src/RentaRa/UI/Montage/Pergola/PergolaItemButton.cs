/*
 * A UI button that shows an image and a label, with an optional selection mark. LoadImage stores
 * an image name and loads the texture in a coroutine, from the asset bundle of the currently
 * selected object's library or else from Resources. If the object is inactive, the load waits
 * until OnEnable, since Unity coroutines need an active GameObject.
 */
using System.Collections;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace RentaRa.UI.Montage.Pergola
{
    // CLASS ************************************************************************************************ PergolaItemButton
    //
    //
    public class PergolaItemButton : MonoBehaviour
    {
        [SerializeField] protected Button       button;
        [SerializeField] protected RawImage     image;
        [SerializeField] protected TMP_Text     text;
        [SerializeField] protected GameObject   selctedMark;

        public Button Button     => button;
        public bool   Interactable
        {
            get { return button.interactable; }
            set { button.interactable = value; }
        }

        protected string    _imageName;
        protected Texture2D _pictoIdle;
        protected int       _id;
        /// <summary>
        /// Set when LoadImage ran while inactive, and cleared once OnEnable starts the deferred
        /// load.
        /// </summary>
        private   bool      _loadImageOnEnable;

        private void OnEnable()
        {
            if (_loadImageOnEnable)
            {
                if (!string.IsNullOrEmpty(_imageName))
                {
                    _loadImageOnEnable = false;
                    StartCoroutine(LoadResources());
                }
            }
        }

        public void LoadImage(string imageName, string nameText = "")
        {
            _imageName = imageName;
            text.text  = nameText;

            if (gameObject.activeInHierarchy)
                StartCoroutine(LoadResources());
            else
                _loadImageOnEnable = true;
        }

        public void MarkSelected()
        {
            selctedMark.SetActive(true);
        }

        public void DeSelectMark()
        {
            selctedMark.SetActive(false);
        }

        /// <summary>
        /// Sets the texture directly, bypassing the bundle lookup and the _pictoIdle cache.
        /// </summary>
        public void SetUp(Texture2D texture, int id, string nameText = "")
        {
            image.texture = texture;
            text.text     = nameText;
            _id           = id;
        }

        public int GetID()
        {
            return _id;
        }

        /// <summary>
        /// Once a texture is cached in _pictoIdle, later runs return at once and leave the image
        /// unchanged, even after LoadImage with a different name.
        /// </summary>
        protected IEnumerator LoadResources()
        {
            if (_pictoIdle != null || string.IsNullOrEmpty(_imageName))
                yield break;

            OSLib objLib = Zalnorel.Global.PC.objObjInteraction.SelectedObject.GetComponent<ObjData>().ObjectModel.GetLibrary();

            // Waits for the bundle load, then yields frame by frame while UsefulFunctions still
            // reports loading, and only then reads LoadedAssetBundle.
            yield return UsefulFunctions.LoadAssetBundle(objLib.AssetBundlePath, objLib.Version);
            while (UsefulFunctions.isLoadingAssetBundle)
                yield return new WaitForEndOfFrame();

            AssetBundle gModelBundle = UsefulFunctions.LoadedAssetBundle;

            if (gModelBundle != null)
            {
                // Lookup order is "<name>_idle" in the bundle, then "<name>" in the bundle, then
                // Resources; the bundle is unloaded after the lookup.
                _pictoIdle = gModelBundle.LoadAsset<Texture2D>(_imageName + "_idle");

                if (_pictoIdle == null
                        && !string.IsNullOrEmpty(_imageName))
                {
                    _pictoIdle = gModelBundle.LoadAsset<Texture2D>(_imageName);

                    if (_pictoIdle == null)
                        _pictoIdle = Resources.Load<Texture2D>(_imageName);
                }

                yield return UsefulFunctions.UnloadAssetBundle(gModelBundle);
            }
            else
                _pictoIdle = Resources.Load<Texture2D>(_imageName);

            image.texture = _pictoIdle;
        }
    }
}
