/*
 * Shows every thumbnail under the "phototheque/thumbs" resources as a spawned button. On a press
 * it loads the full-size texture of the same name from "phototheque", hands it to GameManager and
 * closes. Thumbnails and full textures are matched only by name, and indices follow the order
 * Resources.LoadAll returned. ApplyConfigurationFromPhototheque is a separate path: it sets the
 * texture as background and reads an optional key=value text file from "phototheque/configs" to
 * set camera and lighting values.
 */
using System;
using System.Globalization;
using System.IO;
using RentaRa.Managers;
using Zalnorel.Global;
using UnityEngine;
using UnityEngine.Serialization;
using TMPro;
using UnityEngine.UI;
using Object = System.Object;
using Unity.Jobs.LowLevel.Unsafe;

namespace RentaRa.UI
{
    public class PickLibraryPhotoModal : ModalBase
    {
        #region Private Fields

        /// <summary>
        /// Filled by FillPhotoLibrary in Awake; its order defines every index used by the buttons
        /// and the lookup methods.
        /// </summary>
        private Texture[] _texturesPhototheque = null;
        /// <summary>
        /// -1 means nothing is selected; LoadSelectedImage refuses to load in that case.
        /// </summary>
        private int _idxSelection = -1;
        private int _internalSelection = -1;
        [Space]
        [SerializeField]
        private LibraryImageButton libraryImageButton;
        [SerializeField]
        private Transform spawnParent;
    
        private Texture2D _textureTemp;
        #endregion

        #region Public Properties

        public int CurrentSelection
        {
            get => _idxSelection;
            set => _idxSelection = value;
        }
        #endregion
        
        private void Awake()
        {
            FillPhotoLibrary();
        }

        #region Public Methods

        public void LoadSelectedImage ()
        {
            if (CurrentSelection != -1)
            {
                ApplyConfigurationFromPhototheque(CurrentSelection);
            }
            else
            {
                Debug.LogError("Selected image index is -1");
            }
        }
        /// <summary>
        /// Returns the position of the first thumbnail with exactly that name; if none matches, the
        /// loop runs to the end and the array length is returned, which is one past the last valid
        /// index.
        /// </summary>
        public int GetIndexFromPhototheque(string name)
        {
            int k = 0;
        
            if (_texturesPhototheque == null)
            {
                FillPhotoLibrary();
            }
            foreach(Texture photo in _texturesPhototheque)
            {
                if (photo.name.Equals(name))
                    break;
                k++;
            }
            return k;
        }
        public Texture2D GetTextureFromPhototheque(int idxPicture)
        {
            if (_texturesPhototheque == null)
            {
                FillPhotoLibrary();
            }
            // The thumbnail supplies only the name; the full texture is loaded from the parent
            // folder, and Resources.Load gives null if no such texture exists.
            string name = _texturesPhototheque[idxPicture].name;
            return Resources.Load<Texture2D>("phototheque/" + name);
        }
        public void ApplyConfigurationFromPhototheque(int idxPicture)
        {
            Texture2D texture = GetTextureFromPhototheque(idxPicture);
            MontageController.sm.SetBackground(texture, true, texture.name);
            Zalnorel.Global.PC.objGUIMenuMain.bpresetPhoto = true;
            Zalnorel.Global.PC.objGUIMenuMain.SetStarter(true,false, false);
            GameObject.Find("mainCam").GetComponent<MainCamManager>().SetRectsOnResize();
            StartMontageManager.ActivatePostProcessEffects(true);
            // The config file has the same name as the texture; without one, no values are read
            // and only the backup below is taken.
            TextAsset cfg = Resources.Load("phototheque/configs/" + texture.name, typeof(TextAsset)) as TextAsset;
            if (cfg != null)
            {
                StringReader reader = new StringReader(cfg.text);

                string line = "";

                // Traitement du contenu du fichier
                do
                {
                    line = reader.ReadLine();
                    // Lines without "=" are skipped. The text before the first "=" is the key and
                    // the rest is a float parsed in invariant culture, so "Echelle=0.5" gives key
                    // Echelle and 0.5 whatever the locale; a non-numeric value makes float.Parse
                    // throw.
                    if (line != null && line.IndexOf("=") >= 0)
                    {
                        string prop = line.Substring(0, line.IndexOf("="));
                        float val = float.Parse(line.Substring(line.IndexOf("=") + 1),
                            CultureInfo.InvariantCulture.NumberFormat);
                        switch (prop)
                        {
                            case "Inclinaison":
                                Zalnorel.Global.PC.objSceneControl.InitTilt(val); break;
                            case "Echelle":
                                // Some file values are scaled before use: Echelle=0.5 passes 5,
                                // and Hauteur=0.2 passes -2.
                                Zalnorel.Global.PC.objSceneControl.InitScale(val * 10); break;
                            case "Hauteur":
                                Zalnorel.Global.PC.objSceneControl.InitHeight(val * -10); break;
                            case "Rotation":
                                Zalnorel.Global.PC.objSceneControl.InitPan(val); break;
                            case "Perspective":
                                Zalnorel.Global.PC.objSceneControl.InitPerspective(val); break;
                            case "Roulis":
                                Zalnorel.Global.PC.objSceneControl.InitRoll(val); break;
                            case "Heure":
                                Zalnorel.Global.PC.objLightConfiguration.InitLightTime(val); break;
                            case "Orientation":
                                Zalnorel.Global.PC.objLightConfiguration.initAzimut(val); break;
                            case "Luminosite":
                                Zalnorel.Global.PC.objLightConfiguration.InitLightLuminosity(val); break;
                            case "Nuit":
                                // Only a value of exactly 1 forces night; any other value forces
                                // day.
                                Zalnorel.Global.PC.objLightConfiguration.UpdateNightMode(val == 1 ? DayNightModeEnum.ForceNight : DayNightModeEnum.ForceDay); break;
                            case "RotationSpecLightAprem":
                                // Rotates the object named SpecLight about Y by val degrees on top
                                // of its current rotation, so each load adds the turn again.
                                if (val != 0)
                                {
                                    var rot = GameObject.Find("SpecLight").transform.rotation;
                                    rot *= Quaternion.Euler(0, val, 0);
                                    GameObject.Find("SpecLight").transform.rotation = rot;
                                }
                                break;
                            // Unknown keys are ignored.
                            default: break;
                        }

                    }
                }
                while (line != null);

                reader.Close();
            }
            // Runs whether or not a config file was found, after all values have been set.
            Zalnorel.Global.PC.objSceneControl.SaveBkup();
        }
        #endregion
    
        #region Private Methods

        private void FillPhotoLibrary()
        {
            UnityEngine.Object[] texturesPhototheque = Resources.LoadAll("phototheque/thumbs", typeof(Texture2D));

            _texturesPhototheque = new Texture[texturesPhototheque.Length];

            int i = 0;
            foreach (UnityEngine.Object t in texturesPhototheque)
            {
                _texturesPhototheque[i++] = (Texture)t;
            }
        
            int index = 0;
            foreach (Texture texture in _texturesPhototheque)
            {
                LibraryImageButton newButton = Instantiate(libraryImageButton, spawnParent);
                // Each button gets its position in the array, which the callback passes back as
                // the index for GetTextureFromPhototheque.
                newButton.SetUp(texture, index, (int itemIndex) =>
                {
                    OnLibraryPicturePressed(itemIndex);
                });
                index++;
            }
        }

        private void OnLibraryPicturePressed(int index)
        {
            var texture = GetTextureFromPhototheque(index);
            GameManager.Instance.LoadMontageSceneWithBgTexture(texture);
            Close();
        }
        #endregion
    }
}
