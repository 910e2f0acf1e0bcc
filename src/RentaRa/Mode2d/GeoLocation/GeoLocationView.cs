/*
 * Drives a parcel lookup panel. A five-digit postal code fills a town dropdown. A search with a
 * section and parcel number must return exactly one parcel, whose coordinates become the map
 * center, and GeoImageService downloads read through GDAL turn that center into textures for two
 * plans, DP1 and DP2. Each plan keeps its own scale, chosen from a generated dropdown, and its own
 * map type, satellite or cadastral, and the scale and view dropdowns, a debounce coroutine and the
 * see buttons all lead to PrepareDPImageAsync. Save and Load persist the inputs, dropdown indices
 * and map anchor positions through DataContainer, and Load replays the search.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Threading.Tasks;

using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using TMPro;

using OSGeo.GDAL;

namespace RentaRa.Mode2d.GeoLocation
{
    public class GeoLocationView : MonoBehaviour, ISaveLoadInterface
    {
        #region Instance
        /// <summary>
        /// Set in Awake by the first instance only; a later instance leaves it pointing at the
        /// first.
        /// </summary>
        public static GeoLocationView Instance;

        #endregion
        
        #region Fields

        [SerializeField] private TMP_Text headerText = null;
        [SerializeField] private RectTransform mapRect;
        [SerializeField] private Button searchButton;

        [Space]
        [SerializeField] private TMP_InputField postalCodeInput;
        [SerializeField] private TMP_Dropdown townDropDown;
        [SerializeField] private TMP_InputField parcelSectionInput;
        [SerializeField] private TMP_InputField parcelNumberInput;
        
        [Space]
        [SerializeField] private Mode2D_mapCanvas mapCanvas;
        [SerializeField] private GeoMapUiController mainMenuGeoControllerDp1;
        [SerializeField] private GeoMapUiController mainMenuGeoControllerDp2;
        [SerializeField] private GeoMapUiController dp1GeoMapUiController;
        [SerializeField] private GeoMapUiController dp2GeoMapUiController;
        
        [Header("Loading")]
        [SerializeField] private GameObject loadingIndicator;
        [SerializeField] private Slider loadingSlider;
        [SerializeField] private TMP_Text loadingText;

        [Header("Dp1 & Dp2")] 
        [SerializeField] private TMP_Dropdown dp1ScaleDropdown;
        [SerializeField] private TMP_Dropdown dp1ViewDropdown;
        [SerializeField] private Button seeDp1Button;
        [SerializeField] private GameObject selectedDp1Indicator;
        
        [Space] 
        [SerializeField] private TMP_Dropdown dp2ScaleDropdown;
        [SerializeField] private TMP_Dropdown dp2ViewDropdown;
        [SerializeField] private Button seeDp2Button;
        [SerializeField] private GameObject selectedDp2Indicator;

        [Space]
        [SerializeField] private float scrollThrehhold = 0.5f;
        
        #endregion

        #region Private Fields

        /// <summary>
        /// One lookup client serves both the town query and the parcel query.
        /// </summary>
        private AddressLookUp _addressLookUp = new AddressLookUp();
        /// <summary>
        /// Replaced by each town lookup; its order matches the town dropdown options built from it,
        /// so townDropDown.value indexes it directly.
        /// </summary>
        private List<AddressModel> _addresses = new List<AddressModel>();
        /// <summary>
        /// Filled from the selected parcel's geometry; index 0 is logged as longitude and index 1
        /// as latitude, and fewer than two entries stops image loading.
        /// </summary>
        private List<double> _currentCoordinatesCenter = new List<double>();

        // To Save
        private string _savedPostalCode = "";
        /// <summary>
        /// True for the whole of a parcel search, so a second click is ignored until that search
        /// finishes.
        /// </summary>
        private bool _isLoadingInprogress = false;
        /// <summary>
        /// The address picked in the town dropdown for the last search; its citycode is the value
        /// LoadGeoImagesAsync stores for image requests.
        /// </summary>
        private AddressModel _parcelTownSelected;

        /// <summary>
        /// Percent of the current download, from 0 to 100; reset to 0 when a download starts and to
        /// null when it ends.
        /// </summary>
        private double? DownloadProgress = 0;
        
        // Geo scale
        private int _currentGeoScale = 500;
        /// <summary>
        /// Scale denominators, so 10000 means 1/10000; the defaults must be values the Start loops
        /// generate, 10000 being index 9 of the DP1 list and 300 index 4 of the DP2 list.
        /// </summary>
        private int _dp1GeoScale = 10000;
        private int _dp2GeoScale = 300;

        private readonly int dpGeoMapType = 1;
        /// <summary>
        /// Map types passed to GetCadastreXml; they take the Item2 value of whichever _dpViewType
        /// entry each view dropdown selects.
        /// </summary>
        private int dp1GeoMapType = 2;
        private int dp2GeoMapType = 1;

        private ActiveDpType _activeDpType;

        /// <summary>
        /// Option label and map type for each view: dropdown index 0 selects type 2 and index 1
        /// selects type 1.
        /// </summary>
        private List<(string, int)> _dpViewType = new List<(string, int)>()
        {
            ("Vue satellite", 2),
            ("Vue cadastrale", 1)
        };

        /// <summary>
        /// Decides which plan the main menu shows and which plan the debounced scale refresh
        /// reloads.
        /// </summary>
        public enum ActiveDpType
        {
            DP1,
            DP2
        }
        
        // Scale Values
        private List<int> _dp1ScaleList = new List<int>();
        private List<int> _dp2ScaleList = new List<int>();

        /// <summary>
        /// Each scale list runs from min to max inclusive in steps: DP1 gives 1000, 2000 … 25000
        /// (25 entries) and DP2 gives 100, 150 … 2000 (39 entries).
        /// </summary>
        private int _dp1Min = 1000;
        private int _dp1Max = 25000;
        private int _dp1Step = 1000;
        
        private int _dp2Min = 100;
        private int _dp2Max = 2000;
        private int _dp2Step = 50;

        private float _scrollValue;
        private Camera _canvasCamera;
        /// <summary>
        /// Set only when a download ends with the completion toast, chosen by comparing the map
        /// type.
        /// </summary>
        private bool _dp1ImageLoaded;
        private bool _dp2ImageLoaded;
        // The map positions of a loaded project, set again once the images of its search have reset them
        private (Vector3, Vector3)? _loadedMapLocations;

        #endregion
        
        #region Actions

        /// <summary>
        /// In every raise here, both DP2 events fire together with the factor from
        /// GetScaleFromValue, not the raw denominator.
        /// </summary>
        public static event Action<float> OnChangedScaleDP2;
        public static event Action<float> OnUserChangedScaleDP2;

        #endregion

        #region Life Cycle

        private void Awake()
        {
            if (Instance == null)
            {
                Instance = this;
            }
        }

        private void Start()
        {
            searchButton.onClick.AddListener(() => { OnSearchButtonPressed(); });
            // Only input of exactly five characters starts the asynchronous town lookup; other
            // lengths keep the previous town list.
            postalCodeInput.onValueChanged.AddListener((value) =>
            {
                if (value.Length != 5)
                {
                    return;
                }
                
                UpdateTownValues();
            });

            dp1ScaleDropdown.ClearOptions();
            dp2ScaleDropdown.ClearOptions();
            
            var options1 = new List<TMP_Dropdown.OptionData>();
            // Each scale value and its label are added in the same loop, so dropdown index i maps
            // to _dp1ScaleList[i].
            for (int i = _dp1Min; i <= _dp1Max; i += _dp1Step)
            {
                _dp1ScaleList.Add(i);
                options1.Add(new TMP_Dropdown.OptionData($"1 / {i}"));
            }
            
            dp1ScaleDropdown.AddOptions(options1);
            
            var options2 = new List<TMP_Dropdown.OptionData>();
            for (int i = _dp2Min; i <= _dp2Max; i += _dp2Step)
            {
                _dp2ScaleList.Add(i);
                options2.Add(new TMP_Dropdown.OptionData($"1 / {i}"));
            }
            
            dp2ScaleDropdown.AddOptions(options2);

            // These assignments run before any onValueChanged listener is attached, so they select
            // the defaults without starting a download.
            dp1ScaleDropdown.value = _dp1ScaleList.IndexOf(_dp1GeoScale);
            dp2ScaleDropdown.value = _dp2ScaleList.IndexOf(_dp2GeoScale);

            _dp1GeoScale = 10000;
            _dp2GeoScale = 300;
            
            // Init View dropdown
            dp1ViewDropdown.ClearOptions();
            dp2ViewDropdown.ClearOptions();

            var viewOptions = new List<TMP_Dropdown.OptionData>();
            for (int i = 0; i < _dpViewType.Count; i++)
            {
                viewOptions.Add(new TMP_Dropdown.OptionData(_dpViewType[i].Item1));
            }
            dp1ViewDropdown.AddOptions(viewOptions);
            dp2ViewDropdown.AddOptions(viewOptions);

            // Index 0 is the satellite view and index 1 the cadastral view, matching the starting
            // values dp1GeoMapType 2 and dp2GeoMapType 1.
            dp1ViewDropdown.value = 0;
            dp2ViewDropdown.value = 1;
            
            // Initialize buttons
            dp1ScaleDropdown.onValueChanged.AddListener((value) =>
            {
                // Restarting the coroutine debounces rapid changes: only the last change within
                // 0.5 seconds reaches OnMouseWheelChange.
                _dp1GeoScale = _dp1ScaleList[value];

                if (_mouseWheelCoroutine != null)
                {
                    StopCoroutine(_mouseWheelCoroutine);
                }
                
                _mouseWheelCoroutine = StartCoroutine(HandleMouseWheelChange());
                // Clearing the selection one frame later keeps the dropdown from holding UI focus
                // after a pick.
                StartCoroutine(WaitFrameToRemoveSelectedObject());
                // This refresh runs at once and makes DP1 active through SeeDp1; the debounced
                // call then refreshes the active plan again.
                if (seeDp1Button.interactable)
                {
                    seeDp1Button.onClick?.Invoke();
                }
            });
            dp1ViewDropdown.onValueChanged.AddListener((value) =>
            {
                dp1GeoMapType = _dpViewType[value].Item2;
                // A view change on the inactive plan only stores the map type, which is used the
                // next time that plan's image is prepared.
                if (_activeDpType == ActiveDpType.DP1)
                {
                    if (seeDp1Button.interactable)
                    {
                        seeDp1Button.onClick?.Invoke();
                    }
                }
            });

            dp2ScaleDropdown.onValueChanged.AddListener((value) =>
            {
                _dp2GeoScale = _dp2ScaleList[value];
                
                if (_mouseWheelCoroutine != null)
                {
                    StopCoroutine(_mouseWheelCoroutine);
                }
                
                _mouseWheelCoroutine = StartCoroutine(HandleMouseWheelChange());
                StartCoroutine(WaitFrameToRemoveSelectedObject());
                if (seeDp2Button.interactable)
                {
                    seeDp2Button.onClick?.Invoke();
                }
            });
            dp2ViewDropdown.onValueChanged.AddListener((value) =>
            {
                dp2GeoMapType = _dpViewType[value].Item2;
                if (_activeDpType == ActiveDpType.DP2)
                {
                    if (seeDp2Button.interactable)
                    {
                        seeDp2Button.onClick?.Invoke();
                    }
                }
            });

            seeDp1Button.onClick.AddListener(() => { SeeDp1(); });
            seeDp2Button.onClick.AddListener(() => { SeeDp2(); });
            // Pads the section to two characters: an empty entry becomes 00 and A becomes 0A,
            // while longer entries stay as typed.
            parcelSectionInput.onEndEdit.AddListener((value) =>
            {
                if (string.IsNullOrEmpty(value))
                {
                    parcelSectionInput.text = "00";
                    return;
                }
                if (value.Length == 1)
                {
                    parcelSectionInput.text = "0" + parcelSectionInput.text;
                }
            });
            
            // Init inactive buttons
            seeDp1Button.interactable = false;
            // Both see buttons stay disabled until a parcel search reaches LoadGeoImagesAsync;
            // every refresh path checks interactable before invoking them.
            seeDp2Button.interactable = false;
            
            _activeDpType = ActiveDpType.DP1;
            // RectangleContainsScreenPoint needs this camera to map the mouse position onto the
            // canvas.
            _canvasCamera = GetComponentInParent<Canvas>().worldCamera;

            StartCoroutine(StartWaitFrame());
        }

        private IEnumerator StartWaitFrame()
        {
            // Resuming one frame later raises the first scale events and sets the header after the
            // Start methods of objects active at load have run.
            yield return null;
            
            // Initialize Geo View
            OnChangedScaleDP2?.Invoke(GetScaleFromValue(_dp2GeoScale));
            OnUserChangedScaleDP2?.Invoke(GetScaleFromValue(_dp2GeoScale));
            headerText.text = $"<b>DP1\r\nPLAN DE SITUATION</b>\r\n\r\n<size=8>Echelle: 1/{GetCurrentDp1Scale()}</size>";
            
            // GDAL_DATA and GDAL_DRIVER_PATH point GDAL at its support files and driver plugins
            // under the Plugins folder; they are set before AllRegister, which registers the
            // drivers that opening datasets needs.
            var envDataPath = Application.dataPath + "/Plugins/gdal-data";
            var envPluginPath = Path.Combine(Application.dataPath, "Plugins", "gdal-drivers");
            Debug.Log(envDataPath);
            Environment.SetEnvironmentVariable("GDAL_DATA", envDataPath);
            Environment.SetEnvironmentVariable("GDAL_DRIVER_PATH", envPluginPath);
            
            // Register GDAL
            Gdal.AllRegister();
            Debug.Log($"GDAL Version: {Gdal.VersionInfo("")}");
        }

        private IEnumerator WaitFrameToRemoveSelectedObject()
        {
            yield return null;
            EventSystem.current.SetSelectedGameObject(null);
        }

        private bool IsPointInSideRect(RectTransform rectTransform)
        {
            // True when the current mouse position lies inside the rect as seen from the canvas
            // camera.
            return RectTransformUtility.RectangleContainsScreenPoint(rectTransform,
                Input.mousePosition, _canvasCamera);
        }

        private Coroutine _mouseWheelCoroutine;
        private IEnumerator HandleMouseWheelChange()
        {
            // Half a second with no further scale change must pass before the active plan is
            // refreshed.
            yield return new WaitForSeconds(0.5f);
            OnMouseWheelChange();
        }

        private void OnMouseWheelChange()
        {
            _scrollValue = 0;
            switch (_activeDpType)
            {
                case ActiveDpType.DP1:
                    if (seeDp1Button.interactable)
                    {
                        seeDp1Button.onClick?.Invoke();
                    }
                    break;
                case ActiveDpType.DP2:
                    if (seeDp2Button.interactable)
                    {
                        seeDp2Button.onClick?.Invoke();
                    }
                    // Only DP2 broadcasts its scale to listeners after a debounced change.
                    OnChangedScaleDP2?.Invoke(GetScaleFromValue(_dp2GeoScale));
                    OnUserChangedScaleDP2?.Invoke(GetScaleFromValue(_dp2GeoScale));
                    break;
            }
        }

        public int GetDp2DropDownValue() => _dp2GeoScale;
        /// <summary>
        /// Returns the converted factor, so 300 gives 35 / 3 ≈ 11.67, while GetDp2DropDownValue
        /// returns the raw 300.
        /// </summary>
        public float GetDp2ScaleValue() => GetScaleFromValue(_dp2GeoScale);
        public int GetCurrentDp1Scale() => _dp1GeoScale;
        public int GetCurrentDp2Scale() => _dp2GeoScale;
        public ActiveDpType GetActiveDpType() => _activeDpType;
        #endregion

        #region View
        
        private void SeeDp1()
        {
            Debug.Log("SeeDp1");
            
            // _savedPostalCode stays empty until a parcel search reaches LoadGeoImagesAsync, so
            // this guard blocks viewing before such a search.
            if (string.IsNullOrEmpty(_savedPostalCode))
            {
                ToastNotification.Show("Location Info is null", 3f, "alert");
                Debug.LogError("Location Info is null");
                return;
            }

            // Only the DP1 main-menu controller stays visible; it and the dedicated DP1 controller
            // both receive the new texture.
            mainMenuGeoControllerDp1.gameObject.SetActive(true);
            mainMenuGeoControllerDp2.gameObject.SetActive(false);
            _activeDpType = ActiveDpType.DP1;
            
            var currentGeoMapType = dp1GeoMapType;
            var currentGeoScale = _dp1GeoScale;
            
            // The task is not awaited, so the header and indicators are set without waiting for
            // the download to finish.
            PrepareDPImageAsync(currentGeoMapType, currentGeoScale, new List<GeoMapUiController>{mainMenuGeoControllerDp1, dp1GeoMapUiController});
            selectedDp1Indicator.SetActive(true);
            selectedDp2Indicator.SetActive(false);
            headerText.text = $"<b>DP1\r\nPLAN DE SITUATION</b>\r\n\r\n<size=8>Echelle: 1/{GetCurrentDp1Scale()}</size>";
            mapCanvas.ChangeDp0Text("DP1 - PLAN DE SITUATION");
        }
        
        private void SeeDp2()
        {
            Debug.Log("SeeDp2");

            if (string.IsNullOrEmpty(_savedPostalCode))
            {
                ToastNotification.Show("Location Info is null", 3f, "alert");
                Debug.LogError("Location Info is null");
                return;
            }
            
            mainMenuGeoControllerDp1.gameObject.SetActive(false);
            mainMenuGeoControllerDp2.gameObject.SetActive(true);
            _activeDpType = ActiveDpType.DP2;
            
            var currentGeoMapType = dp2GeoMapType;
            var currentGeoScale = _dp2GeoScale;
            
            // As in SeeDp1, the DP2 main-menu controller and the dedicated DP2 controller share
            // the texture, and the call is not awaited.
            PrepareDPImageAsync(currentGeoMapType, currentGeoScale, new List<GeoMapUiController>{mainMenuGeoControllerDp2, dp2GeoMapUiController});
            selectedDp1Indicator.SetActive(false);
            selectedDp2Indicator.SetActive(true);
            headerText.text = $"<b>DP2\r\nPLAN DE MASSE</b>\r\n\r\n<size=8>Echelle: 1/{GetCurrentDp2Scale()}</size>";
            mapCanvas.ChangeDp0Text("DP2 - PLAN DE MASSE");
        }
        
        #endregion

        #region Load Location Source

        /// <summary>
        /// Rebuilds the town dropdown from the lookup result; option i is the city of
        /// _addresses[i], which LoadParcelAsync relies on.
        /// </summary>
        private async void UpdateTownValues()
        {
            _addresses = await _addressLookUp.GetTownListFromPostalCodeAsync(postalCodeInput.text);
            Debug.Log($"Towns Count: {_addresses.Count}");
            townDropDown.ClearOptions();
            townDropDown.AddOptions(_addresses
                .Select(result => result.Address.properties.city)
                .ToList());
        }
        
        // This is call on click
        private void OnSearchButtonPressed()
        {
            // Ignores clicks while a search runs; RunParcelSearchAsync clears the flag in a
            // finally block, even when loading throws.
            if (_isLoadingInprogress)
            {
                return;
            }

            // Checks run in this order: postal code, section, town list, parcel number; the first
            // failure shows its toast and stops the search.
            if (postalCodeInput.text.Length < 5)
            {
                Debug.Log("Parcel Search wrong Postal Code: " + postalCodeInput.text);
                ToastNotification.Show("Parcelle - Code Postal \n Invalide. Entrez les 5 chiffres du code postal desirez.", 3f, "alert");
                return;
            }
            
            if (parcelSectionInput.text.Length < 2)
            {
                Debug.Log("Parcel Search wrong Section: " + parcelSectionInput.text);
                ToastNotification.Show("Parcelle - Section \n Invalide. Entrez les 2 chiffres la section desirez", 3f, "alert");
                return;
            }
            
            if (townDropDown.options == null || townDropDown.options.Count == 0)
            {
                Debug.Log("Parcel Search null selected town");
                ToastNotification.Show("Parcelle - Commune \n Invalide. Selectionez la commune desirez", 3f, "alert");
                return;
            }

            var parcelNumber = parcelNumberInput.text;
            // A parcel number made only of spaces counts as empty.
            if (parcelNumber.Replace(" ", "").Length == 0)
            {
                Debug.Log("Parcel Search wrong Parcel Number: " + parcelNumber);
                ToastNotification.Show("Parcelle - Parcelle \n Invalide. Entrez un numero de parcelle.", 3f, "alert");
                return;
            }
            
            ToastNotification.Show("Parcelle \n Recherche en cours", 3f, "info");
            // The returned task is not awaited; _isLoadingInprogress is what prevents overlapping
            // searches.
            RunParcelSearchAsync();
        }

        private async Task RunParcelSearchAsync()
        {
            _isLoadingInprogress = true;
            try
            {
                await LoadParcelAsync();
            }
            finally
            {
                _isLoadingInprogress = false;
            }
        }

        private void ClearInputs()
        {
            postalCodeInput.text = "";
            parcelSectionInput.text = "";
            parcelNumberInput.text = "";
            townDropDown.options = null;
            townDropDown.value = 0;
        }

        private async Task LoadParcelAsync()
        {
            var parcelSection = parcelSectionInput.text.ToUpper();
            var parcelNumber = parcelNumberInput.text;
            var currentPostalCode = postalCodeInput.text;
            IReadOnlyList<ParcelModel> geoPortalParcelList = null;
            // The town is taken by dropdown index, which matches the order of _addresses.
            _parcelTownSelected = _addresses[townDropDown.value];

            if (_parcelTownSelected != null)
            {
                try
                {
                    var properties = _parcelTownSelected.Address.properties;
                    // Any failure of the parcel query ends the search with an error toast and
                    // leaves the earlier coordinates and images unchanged.
                    geoPortalParcelList = await _addressLookUp.GetGeoPortalParcelListAsync(properties.MunicipalityCode,
                        properties.DepartmentCode, parcelSection, parcelNumber, string.Empty);
                }
                catch (Exception e)
                {
                    Debug.LogError($"Error loading parcel: {e.Message}");
                    ToastNotification.Show("Parcel \n Erreur de chargement", 3f, "alert");
                    return;
                }
            }

            Debug.Log($"Parcel List Count: {geoPortalParcelList?.Count}");

            // A null result becomes an empty collection, which then fails the single-parcel check
            // below.
            ObservableCollection<ParcelModel> parcelList = new ObservableCollection<ParcelModel>(geoPortalParcelList ?? new List<ParcelModel>()); //get parcels from GeoportalApi

            
            // If we don't get exactly 1 parcel, we do nothing!
            if (parcelList.Count != 1)
            {
                ToastNotification.Show("Parcel \n Parcel introuvable", 3f, "alert");
                return;
            }
            
            ParcelModel currentParcel = parcelList[0];
            currentParcel.IsSelected = true;
            // The parcel geometry coordinates become the shared center that every later image
            // request reads.
            _currentCoordinatesCenter = currentParcel.Parcel.geometry.coordinates;
            
            // The selected town's citycode, not the typed postal code, is the value stored and
            // sent to the image service.
            await LoadGeoImagesAsync(_parcelTownSelected.Address.properties.citycode);
        }

        private async Task LoadGeoImagesAsync(string currentPostalCode)
        {
            // The code is stored and both see buttons are enabled before the coordinate check, so
            // they stay enabled even if this method returns early.
            _savedPostalCode = currentPostalCode;
            seeDp1Button.interactable = true;
            seeDp2Button.interactable = true;
            
            // Center Coordinate empty
            if (_currentCoordinatesCenter.Count < 2)
            {
                Debug.LogError($"Coordinates center issue: {_currentCoordinatesCenter.Count}");
                return;
            }
            
            Debug.Log($"Parcel Coordinates: long:{_currentCoordinatesCenter[0]}/lat:{_currentCoordinatesCenter[1]}");

            // The two downloads run one after the other and share the loading bar; the active
            // plan's image also goes to its main-menu controller, and the other plan's image goes
            // only to its dedicated controller.
            switch (_activeDpType)
            {
                case ActiveDpType.DP1:
                    await PrepareDPImageAsync(dp1GeoMapType, _dp1GeoScale, new List<GeoMapUiController>{mainMenuGeoControllerDp1, dp1GeoMapUiController});
                    await PrepareDPImageAsync(dp2GeoMapType, _dp2GeoScale, new List<GeoMapUiController>{dp2GeoMapUiController});
                    break;
                case ActiveDpType.DP2:
                    await PrepareDPImageAsync(dp1GeoMapType, _dp1GeoScale, new List<GeoMapUiController>{dp1GeoMapUiController});
                    await PrepareDPImageAsync(dp2GeoMapType, _dp2GeoScale, new List<GeoMapUiController>{mainMenuGeoControllerDp2, dp2GeoMapUiController});
                    break;
            }

            // After both images arrive, the anchor positions of a loaded project are put back;
            // clearing the field lets later searches keep their own positions.
            if (_loadedMapLocations.HasValue)
            {
                mainMenuGeoControllerDp1.SetImageAnchorPosition(_loadedMapLocations.Value.Item1);
                mainMenuGeoControllerDp2.SetImageAnchorPosition(_loadedMapLocations.Value.Item2);
                _loadedMapLocations = null;
            }
        }
        
        private async Task PrepareDPImageAsync(int geoMapType, int geoScale, List<GeoMapUiController> geoMapUiController)
        {
            // Each call builds its own service; the init-failure, open-failure, download-failure
            // and normal completion paths each dispose it.
            var geoImageService = new GeoImageService();

            if (!geoImageService.InitSettings())
            {
                geoImageService.Dispose();
                return;
            }
            
            // Setup order: settings, then the cadastre request for the map type and code, then the
            // scale, then opening the dataset source.
            geoImageService.GetCadastreXml(geoMapType, _savedPostalCode, null);
            geoImageService.GeoScale = geoScale;
            
            if (geoImageService.OpenGeoPortalDatasetSource())
            {
                await LoadGeoImageAsync(geoImageService, geoMapUiController, geoMapType);
            }
            else
            {
                geoImageService.Dispose();
            }
        }

        private async Task LoadGeoImageAsync(GeoImageService geoImageService, List<GeoMapUiController> geoMapUiController, int geoMapType)
        {
            Debug.Log("Download new Geo Image");
            
            geoImageService.GeoCoordinatesCenter = _currentCoordinatesCenter;
            Debug.Log($"Geo Coordinates Center: {_currentCoordinatesCenter[0]} / {_currentCoordinatesCenter[1]}");

            DownloadProgress = 0;
            bool showDownloadCompleted = false;
            double? oldDownloadProgress = 0;
            
            loadingIndicator.SetActive(true);
            loadingSlider.value = 0;
            loadingText.text = "0%";
            
            // Progress<T> posts each report to the synchronization context current when it is
            // created; a value of 0.42 moves the slider to 0.42 and shows 42%.
            var progress = new Progress<double>(value =>
            {
                DownloadProgress = value * 100;
                // A report lower than the previous one, such as 0 after 100, sets the completion
                // flag; without such a drop no completion toast appears.
                if (DownloadProgress < oldDownloadProgress)
                {
                    showDownloadCompleted = true;
                }
                loadingSlider.value = (float)value;
                loadingText.text = DownloadProgress?.ToString("F0") + "%";
                oldDownloadProgress = DownloadProgress;
            });
            
            try
            {
                await geoImageService.GetGeoImagesAsync(true, progress);
            }
            catch
            {
                // On failure the service is disposed and the exception passes on to the caller.
                geoImageService.Dispose();
                throw;
            }
            loadingIndicator.SetActive(false);
            
            // A missing dataset leaves every target controller's texture unchanged.
            if (geoImageService.GeoImageModel?.Dataset != null)
            {
                // One texture is created and shared by all target controllers.
                Texture2D image = geoImageService.CreateTextureFromDataset(geoImageService.GeoImageModel.Dataset);
                foreach (var mapUiController in geoMapUiController)
                {
                    mapUiController.ChangeImageTexture(image);
                }
            }
            
            DownloadProgress = null;

            // Toast
            if (showDownloadCompleted)
            {
                ToastNotification.Show("Cadastre \nTéléchargement terminé ", 3f, "success");
                // The map type picks the flag; when both plans use the same type, the DP1 branch
                // matches first.
                if (geoMapType == dp1GeoMapType)
                {
                    _dp1ImageLoaded = true;
                } 
                else if (geoMapType == dp2GeoMapType)
                {
                    _dp2ImageLoaded = true;
                }
            }
            
            geoImageService.Dispose();
        }
        
        private float GetScaleFromValue(int scaleRefValue)
        {
            var geoScale = 1.0f;

            // The geo DP2 scales are setup manually
            if (scaleRefValue > 0)
            {
                // Divides 35 by the denominator in hundreds: 100 gives 35, 300 gives about 11.67
                // and 2000 gives 1.75; zero or negative input logs an error and returns 1.
                geoScale = 35.0f / (scaleRefValue / 100.0f);
            } else {
                Debug.LogError("Parse Value is wrong");
            }

            return geoScale;
        }
        
        #endregion
        
        #region Load & Save

        public void Save()
        {
            // Dropdown indices are stored rather than scale values, so they map back correctly
            // only while the scale lists are generated the same way.
            DataContainer.SetGeoLocationInputs(postalCodeInput.text,
                townDropDown.value,
                parcelSectionInput.text,
                parcelNumberInput.text,
                dp1ScaleDropdown.value,
                dp1ViewDropdown.value,
                dp2ScaleDropdown.value,
                dp2ViewDropdown.value);

            Debug.Log($"Saving position: {mainMenuGeoControllerDp1.GetImageAnchorPosition()}, {mainMenuGeoControllerDp2.GetImageAnchorPosition()}");
            // Anchor positions of both main-menu maps are stored so Load can restore them.
            DataContainer.SetMapLocations(mainMenuGeoControllerDp1.GetImageAnchorPosition(), mainMenuGeoControllerDp2.GetImageAnchorPosition());
        }

        public void Load()
        {
            // Geo view
            var geoLocationInputs = DataContainer.GetGeoLocationInputs();
            // Setting the postal code fires its change listener, and five characters start a town
            // lookup whose options arrive later.
            postalCodeInput.text = geoLocationInputs.Item1;
            // This index may not match the towns yet; WaitToCallSearchButton applies it again once
            // the lookup has filled the options.
            townDropDown.value = geoLocationInputs.Item2;
            parcelSectionInput.text = geoLocationInputs.Item3;
            parcelNumberInput.text = geoLocationInputs.Item4;
            // Scale and view indices fire their listeners when the index changes, which updates
            // the stored scales and map types; a download starts only if the see buttons are
            // already enabled.
            dp1ScaleDropdown.value = geoLocationInputs.Item5;
            dp1ViewDropdown.value = geoLocationInputs.Item6;
            dp2ScaleDropdown.value = geoLocationInputs.Item7;
            dp2ViewDropdown.value = geoLocationInputs.Item8;

            // Replaying the search needs an active object to run the coroutine; the saved map
            // positions are kept so they can be reapplied after the new images load.
            if (!string.IsNullOrEmpty(postalCodeInput.text) && gameObject.activeInHierarchy)
            {
                StartCoroutine(WaitToCallSearchButton(geoLocationInputs.Item2));
                _loadedMapLocations = DataContainer.GetMapLocations();
            }
            
            // Map view
            var mapLocations = DataContainer.GetMapLocations();
            
            Debug.Log($"Map Positions: {mapLocations.Item1} / {mapLocations.Item2}");
            // Positions are also applied at once, which covers the case where no search is
            // replayed.
            mainMenuGeoControllerDp1.SetImageAnchorPosition(mapLocations.Item1);
            mainMenuGeoControllerDp2.SetImageAnchorPosition(mapLocations.Item2);
        }
        
        // Clear single model data
        public void Clear()
        {
            // Geo view
            postalCodeInput.text = "";
            parcelNumberInput.text = "";
            parcelSectionInput.text = "";
            townDropDown.ClearOptions();
        
            // Passing null clears the textures of all four controllers.
            mainMenuGeoControllerDp1.ChangeImageTexture(null);
            mainMenuGeoControllerDp2.ChangeImageTexture(null);

            dp1GeoMapUiController.ChangeImageTexture(null);
            dp2GeoMapUiController.ChangeImageTexture(null);

            seeDp1Button.interactable = false;
            seeDp2Button.interactable = false;
            
            // Reset default value
            dp1ViewDropdown.value = 0;
            dp2ViewDropdown.value = 1;

            // Scales return to their defaults first; the dropdown assignments then fire listeners
            // only if the index changes, and with both buttons disabled those listeners cannot
            // start a download.
            _dp1GeoScale = 10000;
            _dp2GeoScale = 300;
            dp1ScaleDropdown.value = _dp1ScaleList.IndexOf(_dp1GeoScale);
            dp2ScaleDropdown.value = _dp2ScaleList.IndexOf(_dp2GeoScale);
        }
        
        private IEnumerator WaitToCallSearchButton(int townSelection)
        {
            var tries = 0;
            // Polls every 0.2 seconds, at most 20 times or about 4 seconds, for the town options;
            // if none arrive, the search is not replayed.
            while (tries < 20)
            {
                yield return new WaitForSeconds(0.2f);
                tries++;

                if (townDropDown.options.Count > 0)
                {
                    townDropDown.value = townSelection;
                    searchButton.onClick?.Invoke();
                    yield break;    // quit loop
                }
            }
        }
        
        #endregion
    }
}
