/*
 * Drives the DP3 section page. It fills the pool length, width and depth fields, and it keeps the
 * top, front and side pool drawings at one shared pixels-per-meter scale. It also switches between
 * the longitudinal and transverse views. OnEnable waits one frame and then calls Initialize, which
 * takes the dimensions from ExportDPManager or from the DP3 tab bounds, writes them into the input
 * fields and loads exported PNGs from the persistent data folder. Field listeners registered in
 * Start parse each edit, push it into the drawings and rescale them through UpdateMeterLength.
 * _isFrontSideActive records which tab is shown and is changed only by the two tab click handlers.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace RentaRa.Mode2d
{
    public class Dp3ShapesController : MonoBehaviour
    {
        [Space(10)]
        [SerializeField] private Tab_DP3 tabDP3;
        [SerializeField] private TMP_Text headerText;
        
        
        [Space(10)]
        [SerializeField] private TopPoolImage topPoolImage;
        [SerializeField] private FrontPoolImage frontPoolImage;
        [SerializeField] private FrontPoolImage sidePoolImage;
        
        [SerializeField] private RectTransform meterSizeIndicatorRect;
        

        [Header("Tabs")]
        [SerializeField] private Button frontTab;
        [SerializeField] private TMP_Text frontText;
        [SerializeField] private Button sideTab;
        [SerializeField] private TMP_Text sideText;

        [Header("Pool inputs")] 
        [SerializeField] private TMP_InputField lengthIF;
        [SerializeField] private TMP_InputField widthIF;
        [SerializeField] private TMP_InputField depthIF;
        [SerializeField] private TMP_InputField surfaceIF;

        [Header("Front")] 
        [SerializeField] private GameObject frontTerrainInputsHolder;
        [SerializeField] private GameObject frontPdfHolder;
        [SerializeField] private TMP_Text   frontBottomText;
        [SerializeField] private TMP_InputField frontTn1IF;
        [SerializeField] private TMP_InputField frontTn2IF;

        [Header("Side")] 
        [SerializeField] private GameObject sideTerrainInputsHolder;
        [SerializeField] private GameObject sidePdfHolder;
        [SerializeField] private TMP_Text   sideBottomText;
        [SerializeField] private TMP_InputField sideTn1IF;
        [SerializeField] private TMP_InputField sideTn2IF;
        
        [Space(10)]
        [SerializeField] private DP3_SectionTextInputHolder dP3_SectionTextInputHolder;

        /// <summary>
        /// Text colours for the selected and unselected tab labels; each tab click handler swaps
        /// them.
        /// </summary>
        private Color _activeTextColor = new Color(1f, 1f, 1f);
        private Color _passiveTextColor = new Color(0.5058824f, 0.5372549f, 0.5882353f);
        
        [SerializeField] private Tab_DpAdditionalPage tab_DpAdditionalPage;

        /// <summary>
        /// Pool dimensions in meters, set by Initialize and used by the image loaders to label and
        /// size the drawings; later field edits go to the drawings directly and do not change
        /// these.
        /// </summary>
        private float _length;
        private float _width;
        private float _depth;

        /// <summary>
        /// True while the front tab is shown; SwitchCurrentTab reads it to decide which tab to
        /// click.
        /// </summary>
        private bool _isFrontSideActive = true;
        private void Start()
        {
            // A comma is turned into a dot before the invariant-culture parse, so values typed or
            // written with a comma decimal separator still parse, for example 8,5 becomes 8.5.
            // Length drives the top drawing's first line and the front drawing, and then every
            // drawing is rescaled.
            lengthIF.onValueChanged.AddListener((string value) =>
            {
                var floatValue = value.Replace(',', '.');
                Debug.Log("Length: " + floatValue);
                topPoolImage.UpdateFirstLineSize(float.Parse(floatValue, CultureInfo.InvariantCulture));
                frontPoolImage.UpdateFirstLineSize(float.Parse(floatValue, CultureInfo.InvariantCulture));
                UpdateMeterLength();
            });
        
            // Width drives the top drawing's second line and the side drawing's top line, because
            // the side view shows the pool across its width.
            widthIF.onValueChanged.AddListener((string value) =>
            {
                var floatValue = value.Replace(',', '.');
                Debug.Log("Width: " + floatValue);
                topPoolImage.UpdateSecondLineSize(float.Parse(floatValue, CultureInfo.InvariantCulture));
                sidePoolImage.UpdateWidthTopLineSize(float.Parse(floatValue, CultureInfo.InvariantCulture));
                UpdateMeterLength();
            });
        
            // Depth is the vertical size of both section drawings; the top drawing takes no depth.
            depthIF.onValueChanged.AddListener((string value) =>
            {
                var floatValue = value.Replace(',', '.');
                Debug.Log("Depth: " + floatValue);
                frontPoolImage.UpdateDepthSize(float.Parse(floatValue, CultureInfo.InvariantCulture));
                sidePoolImage.UpdateDepthSize(float.Parse(floatValue, CultureInfo.InvariantCulture));
                UpdateMeterLength();
            });

            // An empty value clears the area label; otherwise a TextMeshPro superscript
            // square-meter unit is appended, so 32 shows as 32 m².
            surfaceIF.onValueChanged.AddListener((string value) =>
            {
                if (string.IsNullOrEmpty(value))
                {
                    topPoolImage.SetAreaText("");
                    return;
                }
                topPoolImage.SetAreaText(value + " m<sup>2</sup>");
            });

            // Terrain values are typed in centimeters and capped at the pool depth. With a depth
            // of 1.5 the cap is 150, so 180 is replaced by 150 and the field is rewritten to show
            // it. The drawing receives meters, here 1.5.
            frontTn1IF.onValueChanged.AddListener((string value) =>
            {
                var floatValue = value.Replace(',', '.');
                Debug.Log("Front Tn1: " + floatValue);
                float val = float.Parse(floatValue, CultureInfo.InvariantCulture);
                // The cap is read from the depth field's current text, so it follows the latest
                // depth edit rather than the stored _depth.
                float poolDepth = float.Parse(depthIF.text.Replace(',', '.'), CultureInfo.InvariantCulture) * 100;
                if(val > poolDepth)
                {
                    val = poolDepth;
                    frontTn1IF.text = val.ToString();
                }
                frontPoolImage.UpdateTn1Value(val/100);
            });
        
            // Same cap and centimeter-to-meter conversion as the first front value, applied to the
            // second marker.
            frontTn2IF.onValueChanged.AddListener((string value) =>
            {
                var floatValue = value.Replace(',', '.');
                Debug.Log("Front Tn2: " + floatValue);
                float val = float.Parse(floatValue, CultureInfo.InvariantCulture);
                float poolDepth = float.Parse(depthIF.text.Replace(',', '.'), CultureInfo.InvariantCulture) * 100;
                if(val > poolDepth)
                {
                    val = poolDepth;
                    frontTn2IF.text = val.ToString();
                }
                frontPoolImage.UpdateTn2Value(val/100);
            });

            // Side markers follow the same rule against the same depth field and feed the side
            // drawing.
            sideTn1IF.onValueChanged.AddListener((string value) =>
            {
                var floatValue = value.Replace(',', '.');
                Debug.Log("Side Tn1: " + floatValue);
                float val = float.Parse(floatValue, CultureInfo.InvariantCulture);
                float poolDepth = float.Parse(depthIF.text.Replace(',', '.'), CultureInfo.InvariantCulture) * 100;
                if (val > poolDepth)
                {
                    val = poolDepth;
                    sideTn1IF.text = val.ToString();
                }
                sidePoolImage.UpdateTn1Value(val / 100);
            });

            sideTn2IF.onValueChanged.AddListener((string value) =>
            {
                var floatValue = value.Replace(',', '.');
                Debug.Log("Side Tn2: " + floatValue);
                float val = float.Parse(floatValue, CultureInfo.InvariantCulture);
                float poolDepth = float.Parse(depthIF.text.Replace(',', '.'), CultureInfo.InvariantCulture) * 100;
                if (val > poolDepth)
                {
                    val = poolDepth;
                    sideTn2IF.text = val.ToString();
                }
                sidePoolImage.UpdateTn2Value(val / 100);
            });
            
            // Shows the longitudinal view: the front inputs, PDF holder, bottom text and drawing
            // are switched on, the side ones off, and the top drawing marks the front line. The
            // side handler toggles every one of these elements the other way, so the page is
            // always in one of two states.
            frontTab.onClick.AddListener(() =>
            {
                frontText.color = _activeTextColor;
                sideText.color = _passiveTextColor;
                topPoolImage.SetSide(true);
                frontTerrainInputsHolder.SetActive(true);
                frontPdfHolder.SetActive(true);
                sideTerrainInputsHolder.SetActive(false);
                sidePdfHolder.SetActive(false);
                
                frontBottomText.gameObject.SetActive(true);
                sideBottomText.gameObject.SetActive(false);
                frontPoolImage.gameObject.SetActive(true);
                sidePoolImage.gameObject.SetActive(false);
                
                headerText.text = "<b>DP3\r\nPLAN DE COUPE\r\nLONGITUDINALE</b>";

                _isFrontSideActive = true;
                // Both follow-up calls run on every switch, so the section text holder is
                // refreshed and the additional page is reset to its first page.
                dP3_SectionTextInputHolder.UpdateBottomInputFiledText();
                tab_DpAdditionalPage.ViewFirstPage();
            });
        
            // Mirror of the front handler for the transverse view; the top drawing marks the other
            // line.
            sideTab.onClick.AddListener(() =>
            {
                sideText.color = _activeTextColor;
                frontText.color = _passiveTextColor;
                topPoolImage.SetSide(false);
                frontTerrainInputsHolder.SetActive(false);
                frontPdfHolder.SetActive(false);
                sideTerrainInputsHolder.SetActive(true);
                sidePdfHolder.SetActive(true);
                
                frontBottomText.gameObject.SetActive(false);
                sideBottomText.gameObject.SetActive(true);
                frontPoolImage.gameObject.SetActive(false);
                sidePoolImage.gameObject.SetActive(true);

                headerText.text = "<b>DP3\r\nPLAN DE COUPE\r\nTRANSVERSALE</b>";
                
                _isFrontSideActive = false;
                dP3_SectionTextInputHolder.UpdateBottomInputFiledText();
                tab_DpAdditionalPage.ViewFirstPage();
            });
            
            // Simulating a front click puts the page into the front state at start, using the same
            // code that the button runs.
            frontTab.onClick?.Invoke();
        }

        /// <summary>
        /// On the first enable Start has not run yet, so Initialize is deferred by one frame. By
        /// then the field listeners exist, and the values written into the fields reach the
        /// drawings.
        /// </summary>
        private void OnEnable()
        {
            StartCoroutine(WaitFrameToInitialize());
        }

        private IEnumerator WaitFrameToInitialize()
        {
            yield return null;
            Initialize();
        }
        
        /// <summary>
        /// Resets the terrain values to zero and empties the area through the fields, so each
        /// listener updates its drawing; the pool dimensions are left unchanged.
        /// </summary>
        public void Clear()
        {
            dP3_SectionTextInputHolder.ClearAllText();
            sideTn1IF.text = "0";
            sideTn2IF.text = "0";
            frontTn1IF.text = "0";
            frontTn2IF.text = "0";
            surfaceIF.text = "";
        }

        /// <summary>
        /// Switches by invoking the other tab's click event, so the flag and the UI change only
        /// through the tab handlers.
        /// </summary>
        public void SwitchCurrentTab()
        {
            if (_isFrontSideActive)
            {
                sideTab.onClick?.Invoke();
            }
            else
            {
                frontTab.onClick?.Invoke();
            }
        }
        
        /// <summary>
        /// Data from ExportDPManager is used when present; otherwise the DP3 tab's bounds are read
        /// as x for length, y for depth and z for width. Writing the texts fires the dimension
        /// listeners, which resize the drawings before the images load.
        /// </summary>
        public void Initialize()
        {
            if (ExportDPManager.Instance.GetPoolInfoData() != null)
            {
                var poolInfoData = ExportDPManager.Instance.GetPoolInfoData();
                _length = poolInfoData.Length;
                _depth = poolInfoData.Depth;
                _width = poolInfoData.Width;
            }
            else
            {
                var bounds = tabDP3.GetPoolBoundsInMeters();
                _length = bounds.x;
                _depth = bounds.y;
                _width = bounds.z;
            }
            
            // ToString follows the current culture, which is why the listeners accept a comma
            // decimal separator.
            lengthIF.text = _length.ToString();
            depthIF.text = _depth.ToString();
            widthIF.text = _width.ToString();

            UpdateMeterLength();
            LoadExportedImages();
        }
        
        /// <summary>
        /// Uses the top drawing's pixels per meter as the common scale. A 316-pixel-wide top
        /// drawing of an 8 m pool gives 39.5, so the front drawing of an 8 m by 1.5 m section
        /// becomes 316 by 59.25 pixels and the meter indicator becomes 39.5 pixels wide.
        /// </summary>
        private void UpdateMeterLength()
        {
            var oMeter = topPoolImage.GetMeterSize();
            frontPoolImage.UpdateMeterSizeFromLength(oMeter);
            sidePoolImage.UpdateMeterSizeFromWidth(oMeter);
            meterSizeIndicatorRect.sizeDelta = new Vector2(oMeter, meterSizeIndicatorRect.sizeDelta.y);
        }

        /// <summary>
        /// Looks for the exported images in a mode2d folder under the persistent data path. A
        /// missing folder is logged and nothing is loaded, so the drawings keep their current
        /// images.
        /// </summary>
        private void LoadExportedImages()
        {
            var exportFolderName = "mode2d";
            var platformPersistentPath = Application.persistentDataPath;

            if (!Directory.Exists(platformPersistentPath))
            {
                Debug.LogError("Exported mode2d images doesn't exist");
                return;
            }
        
            var projectPath = platformPersistentPath + "/" + exportFolderName;
            if (!Directory.Exists(projectPath))
            {
                Debug.LogError("Mode2d images folder is null");
                return;
            }
        
            string topImagePath = Path.Combine(projectPath, "Top.png");
            string sideImagePath = Path.Combine(projectPath, "Side.png");
            string frontImagePath = Path.Combine(projectPath, "Front.png");

            LoadTopImage(topImagePath);
            LoadSideImage(frontImagePath);
            LoadFrontImage(sideImagePath);
        }
        
        /// <summary>
        /// Reads and decodes the file into a sprite for the top drawing; read and decode failures
        /// are logged and not rethrown. The 2x2 texture is only a placeholder, and LoadImage
        /// replaces it with the decoded size.
        /// </summary>
        private void LoadTopImage(string imagePath)
        {
            try
            {
                byte[] imageData = File.ReadAllBytes(imagePath);

                // Create a new texture and load the image data
                Texture2D texture = new Texture2D(2, 2);
                if (texture.LoadImage(imageData))
                {
                    Debug.Log("Loading top image: " + imagePath);
                    // Create a new sprite from the texture
                    Sprite sprite = Sprite.Create(texture, new Rect(0, 0, texture.width, texture.height), new Vector2(0.5f, 0.5f));
                    // SetImage sizes the rect from the picture's aspect, UpdateTextSize then
                    // resizes it from the meter dimensions, and the shared scale is recomputed
                    // from the new top width.
                    topPoolImage.SetImage(sprite);
                    topPoolImage.UpdateTextSize(_length, _width);
                    UpdateMeterLength();
                }
                else
                {
                    Debug.LogError("Failed to load image data from path: " + imagePath);
                }
            }
            catch (Exception e)
            {
                Debug.LogError("Error loading image from path: " + imagePath + ". Exception: " + e.Message);
            }
        }
        
        /// <summary>
        /// Same load path as the top image, but for the front drawing, labelled with length and
        /// depth.
        /// </summary>
        private void LoadFrontImage(string imagePath)
        {
            try
            {
                byte[] imageData = File.ReadAllBytes(imagePath);

                // Create a new texture and load the image data
                Texture2D texture = new Texture2D(2, 2);
                if (texture.LoadImage(imageData))
                {
                    Debug.Log("Loading front image: " + imagePath);
                    // Create a new sprite from the texture
                    Sprite sprite = Sprite.Create(texture, new Rect(0, 0, texture.width, texture.height), new Vector2(0.5f, 0.5f));
                    frontPoolImage.SetImage(sprite);
                    frontPoolImage.UpdateTextSize(_length, _depth);
                    UpdateMeterLength();
                }
                else
                {
                    Debug.LogError("Failed to load image data from path: " + imagePath);
                }
            }
            catch (Exception e)
            {
                Debug.LogError("Error loading image from path: " + imagePath + ". Exception: " + e.Message);
            }
        }
        
        /// <summary>
        /// For the side drawing the width fills the length slot and the depth fills the second
        /// slot. The drawing's UpdateTextSize overwrites its width with the depth, so
        /// UpdateWidthValue restores the real width for UpdateMeterSizeFromWidth to scale by.
        /// </summary>
        private void LoadSideImage(string imagePath)
        {
            try
            {
                byte[] imageData = File.ReadAllBytes(imagePath);

                // Create a new texture and load the image data
                Texture2D texture = new Texture2D(2, 2);
                if (texture.LoadImage(imageData))
                {
                    Debug.Log("Loading side image: " + imagePath);
                    // Create a new sprite from the texture
                    Sprite sprite = Sprite.Create(texture, new Rect(0, 0, texture.width, texture.height), new Vector2(0.5f, 0.5f));
                    sidePoolImage.SetImage(sprite);
                    sidePoolImage.UpdateTextSize(_width, _depth);
                    sidePoolImage.UpdateWidthValue(_width);
                    UpdateMeterLength();
                }
                else
                {
                    Debug.LogError("Failed to load image data from path: " + imagePath);
                }
            }
            catch (Exception e)
            {
                Debug.LogError("Error loading image from path: " + imagePath + ". Exception: " + e.Message);
            }
        }

        /// <summary>
        /// Applies saved field texts after a one-second delay. Because they pass through the
        /// fields, the terrain values are capped against whatever the depth field holds at that
        /// moment.
        /// </summary>
        public void SetInputFieldsTextDP3(string areaText, string tn1Front, string tn2Front, string tn1Side, string tn2Side)
        {
            StartCoroutine(WaitToSetInputFieldsText(areaText, tn1Front, tn2Front, tn1Side, tn2Side));
        }

        private IEnumerator WaitToSetInputFieldsText(string areaText, string tn1Front, string tn2Front, string tn1Side, string tn2Side)
        {
            yield return new WaitForSeconds(1.0f);
            surfaceIF.text = areaText;
            frontTn1IF.text = tn1Front;
            frontTn2IF.text = tn2Front;
            sideTn1IF.text = tn1Side;
            sideTn2IF.text = tn2Side;
        }
        
        /// <summary>
        /// Returns the raw field texts in the same order that SetInputFieldsTextDP3 takes them, so
        /// the two methods round-trip the page's inputs.
        /// </summary>
        public (string areaText, string tn1Front, string tn2Front, string tn1Side, string tn2Side) GetInputFieldsTextDP3()
        {
            return (surfaceIF.text, frontTn1IF.text, frontTn2IF.text, sideTn1IF.text, sideTn2IF.text);
        }
    }
}
