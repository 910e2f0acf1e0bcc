/*
 * Drives a panel of three sliders that edit the height, rotation and scale of either one selected
 * scene object or a multi-object selection. CheckWhichModeToActivate sets the two mode properties,
 * whose setters pick the slider ranges, and it should run before Open, which shows the sliders for
 * SlidersMode and animates the panel in. While the panel is open, Update copies the single
 * selected object's values into the sliders every frame. Slider change events, attached only while
 * the component is enabled, route to three action methods that write values back to the objects
 * and trigger a surface rebuild for objects that carry CSG or surface designer components. The OK
 * button closes the panel and clears the selection.
 */
using DG.Tweening;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using UnityEngine.Events;
using UnityEngine.Localization;
using RentaRa.Scriptables;
using UnityEngine.Localization.Tables;
using Zalnorel;

namespace RentaRa.UI.Montage
{
    /// <summary>
    /// This class is use to manage the object manipulation panel when the user place and select an object on the screen.
    /// </summary>
    public class ObjectManipulationPanel : MonoBehaviour, IMenuUI
    {
        /// <summary>
        /// Supplies AnimeTime, the duration of every tween in OpenAnimation and Close.
        /// </summary>
        [SerializeField] private UISettings uISettings;
        [SerializeField] private CanvasGroup canvasGroup;
        [SerializeField] private RectTransform rectTransform;

        /// <summary>
        /// Active only in MenuSlidersMode.One; both the Two and Three modes hide it.
        /// </summary>
        [Space, SerializeField] private GameObject emptyObject;
        [SerializeField] private SliderController sliderController1;
        [SerializeField] private SliderController sliderController2;
        [SerializeField] private SliderController sliderController3;

        [Space, SerializeField] private Button okButton;
        [SerializeField] private TMP_Text titleNameText;
        /// <summary>
        /// Read by SwitchSliderMode when Open runs; both mode setters set it to Three when they
        /// configure the sliders.
        /// </summary>
        [HideInInspector, Space]
        public MenuSlidersMode SlidersMode = MenuSlidersMode.Three;

        /// <summary>
        /// The two mode flags can both be true at once; each slider action tests DefaultMode first,
        /// so a single selected object takes priority over the multi-selection branch.
        /// </summary>
        private bool _defaultMode = false;
        private bool _multipleSelectedObjectsMode = false;
        private bool _isOpened = false;
        private readonly LocalizedStringTable _stringTable = new LocalizedStringTable("Montage");
        /// <summary>
        /// Holds the last rotation slider value in multi-selection mode, because rotations there
        /// are applied as differences from this value; it is reset to 0 whenever multi-selection
        /// mode is configured.
        /// </summary>
        private float _prevoiusMultipleRotation = 0f;
        /// <summary>
        /// Written only by the GameObject overload of SetTitleName, which sets it to the object
        /// passed in or clears it on null.
        /// </summary>
        private GameObject _localSO;
        /// <summary>
        /// Filled by UpdateItemsState, or lazily by the slider actions; its ObjBehav.Lock decides
        /// whether single-object edits are allowed.
        /// </summary>
        private GameObject _gameObjectToConfigure = null;

        public SliderController SliderController1 => sliderController1;
        public SliderController SliderController2 => sliderController2;
        public SliderController SliderController3 => sliderController3;
        public RectTransform RectTransform => rectTransform;
        public Button OkButton => okButton;

        public GameObject GameObjectToConfigure {
            get
            {
                return _gameObjectToConfigure;
            }
            set
            {
                _gameObjectToConfigure = value;
            }
        }

        public bool MultipleSelectedObjectsMode {
            get
            {
                return _multipleSelectedObjectsMode;
            }
            set
            {
                // Setting the flag to false only stores it; the sliders are reconfigured only when
                // it turns true and at least one object is selected.
                _multipleSelectedObjectsMode = value;
                if (_multipleSelectedObjectsMode && 
                    Global.PC.objObjInteraction.ObjsSelection.Count > 0)
                {
                    SlidersMode = MenuSlidersMode.Three;
                    // The ranges are: height from -50 to 50, rotation from 0 to 359.9 degrees, and
                    // scale from 0.11 to 4. Each slider is set up with 0, and in this mode the
                    // height and scale values act as an offset and a factor applied to each
                    // object's starting values.
                    sliderController1.SetUp(
                       _stringTable.TryGetLocalizedValue(StaticStrings.Height),
                       new Vector2(-50f, 50f),
                       StaticStrings.Units.heightUnit,
                       0f);
                    sliderController2.SetUp(
                        _stringTable.TryGetLocalizedValue(StaticStrings.Rotation),
                        new Vector2(0f, 359.9f),
                        StaticStrings.Units.degreeUnit,
                        0f);
                    sliderController3.SetUp(
                        _stringTable.TryGetLocalizedValue(StaticStrings.Scale),
                        new Vector2(0.11f, 4f),
                        StaticStrings.Units.scaleUnit,
                        0f);
                    // Resetting to 0 makes the first rotation difference be measured from 0, which
                    // matches the rotation slider's 0 value.
                    _prevoiusMultipleRotation = 0f;
                    // The string literal selects the string overload, which clears the title.
                    SetTitleName("");
                }
            }
        }

        public bool DefaultMode {
            get
            {
                return _defaultMode;
            }
            set
            {
                _defaultMode = value;
                // The flag is stored even for the object named "_avatar", but the sliders are left
                // unconfigured for it.
                if (_defaultMode && Global.PC.objObjInteraction.SelectedObject != null &&
                    !Global.PC.objObjInteraction.SelectedObject.name.Equals("_avatar"))
                {
                    SlidersMode = MenuSlidersMode.Three;
                    sliderController1.SetUp(
                       _stringTable.TryGetLocalizedValue(StaticStrings.Height),
                       new Vector2(-50f, 50f),
                       StaticStrings.Units.heightUnit,
                       0f);
                    sliderController2.SetUp(
                        _stringTable.TryGetLocalizedValue(StaticStrings.Rotation),
                        new Vector2(0f, 359.9f),
                        StaticStrings.Units.degreeUnit,
                        0f);
                    sliderController3.SetUp(
                        _stringTable.TryGetLocalizedValue(StaticStrings.Scale),
                        new Vector2(0.11f, 4f),
                        StaticStrings.Units.scaleUnit,
                        0f);
                    // The sliders start from the object's current state; scale is shown relative
                    // to the scene, so a localScale.x of 1 with a CurrentScale of 0.5 shows 2.
                    sliderController1.SetSliderFromRange(Global.PC.objObjInteraction.SelectedObject.GetComponent<ObjBehav>().RealHeight);
                    sliderController2.SetSliderFromRange(Global.PC.objObjInteraction.SelectedObject.transform.eulerAngles.y);
                    sliderController3.SetSliderFromRange(Global.PC.objObjInteraction.SelectedObject.transform.localScale.x / Global.PC.objSceneControl.CurrentScale);
                }
            }
        }
        #region Unity LifeCycle
        private void Start()
        {
            // Added once in Start, so re-enabling the component does not stack OK listeners.
            okButton.onClick.AddListener(() =>
            {
                OnOKButtonPressed();
            });
        }

        private void OnEnable()
        {
            // Subscribing here and unsubscribing in OnDisable keeps one handler per enable cycle.
            // Close does not deactivate the panel, so the handlers stay attached after it closes.
            sliderController1.OnValueChanged += OnFirstSliderValueChanged;
            sliderController2.OnValueChanged += OnSecondSliderValueCahnged;
            sliderController3.OnValueChanged += OnThirdSliderValueCahnged;
        }

        private void OnDisable()
        {
            sliderController1.OnValueChanged -= OnFirstSliderValueChanged;
            sliderController2.OnValueChanged -= OnSecondSliderValueCahnged;
            sliderController3.OnValueChanged -= OnThirdSliderValueCahnged;
        }

        private void Update()
        {
            // Refreshes the sliders only while opened, including during the opening animation.
            if (_isOpened)
            {
                UpdateItemsState();
            }
        }
        #endregion Unity LifeCycle

        public void OnOKButtonPressed()
        {
            // For the "_avatar" object, DoMouseUpInteraction(false) runs before the selection is
            // removed; every other object just has its selection cleared.
            Close();
            if(Global.PC.objObjInteraction.SelectedObject != null &&
                Global.PC.objObjInteraction.SelectedObject.name.Equals("_avatar"))
            {
                Global.PC.objObjInteraction.DoMouseUpInteraction(false);
            }
            Global.PC.objObjInteraction.RemoveSelectedObjects();
        }

        /// <summary>
        /// Method used to set the title name.
        /// </summary>
        /// <param name="selectedObject"> An object from the scene that will be used to set the title text.</param>
        public void SetTitleName(GameObject selectedObject)
        {
            string titleText = "";
            if (selectedObject != null)
            {
                // PlayerPrefs.GetString returns an empty string when the key is missing, and that
                // is then the language code used for the lookups.
                string lang = PlayerPrefs.GetString("language");
                _localSO = selectedObject;

                ObjData objData = _localSO.GetComponent<ObjData>();
                OSLibObject currentObjectModel = objData != null ? objData.ObjectModel : null;
                string currentModelName = currentObjectModel?.GetText(lang);

                // The title stays empty when the object has no ObjData, no model, or no name in
                // this language.
                if (!string.IsNullOrEmpty(currentModelName))
                {
                    string fullModelName = currentModelName;
                    OSLibCategory current = currentObjectModel.GetCategory();
                    // Walks up the category chain, prepending a category only when it has a
                    // parent, so the root category is left out. For a model "Chair" in "Seating"
                    // under root "Furniture", the title is "Seating / Chair".
                    while (current != null)
                    {
                        OSLibCategory parentCategory = current.GetParentCategory();
                        if (parentCategory != null)
                        {
                            fullModelName = current.GetText(lang) + " / " + fullModelName;
                        }
                        current = parentCategory;
                    }
                    titleText = fullModelName;
                }
            }
            else
            {
                _localSO = null;
            }
            titleNameText.text = titleText;
        }
        /// <summary>
        /// Method used to set the title name.
        /// </summary>
        /// <param name="selectedObjects"> A list of objects from the scene that will be used to set the title text.</param>
        public void SetTitleName(List<GameObject> selectedObjects)
        {
            string titleText = "";
            if (selectedObjects != null && selectedObjects.Count > 0)
            {
                string lang = PlayerPrefs.GetString("language");

                // Builds each object's path as the single-object overload does and joins them with
                // " , ", for example "Seating / Chair , Tables / Desk"; objects without a name are
                // skipped.
                foreach (GameObject localSO in selectedObjects)
                {

                    ObjData objData = localSO.GetComponent<ObjData>();
                    OSLibObject currentObjectModel = objData != null ? objData.ObjectModel : null;
                    string currentModelName = currentObjectModel?.GetText(lang);

                    if (!string.IsNullOrEmpty(currentModelName))
                    {
                        string fullModelName = currentModelName;
                        OSLibCategory current = currentObjectModel.GetCategory();
                        while (current != null)
                        {
                            OSLibCategory parentCategory = current.GetParentCategory();
                            if (parentCategory != null)
                            {
                                fullModelName = current.GetText(lang) + " / " + fullModelName;
                            }
                            current = parentCategory;
                        }
                        titleText = string.IsNullOrEmpty(titleText) ? fullModelName: titleText + " , " + fullModelName;
                    }
                }
            }
            titleNameText.text = titleText;
        }
        /// <summary>
        /// Method used to set the title name.
        /// </summary>
        /// <param name="name"> A string that will be used to set the title text.</param>
        public void SetTitleName(string name)
        {
            titleNameText.text = name;
        }
        /// <summary>
        /// Mehtod used to update the state of the UI items.
        /// </summary>
        private void UpdateItemsState()
        {
            // Runs in either mode, but only when a single SelectedObject exists. It also disables
            // every slider while that object is locked, and it stores the object in
            // GameObjectToConfigure before the "_avatar" check.
            if (DefaultMode || MultipleSelectedObjectsMode)
            {
                if (Global.PC.objObjInteraction.SelectedObject != null)
                {
                    GameObjectToConfigure = Global.PC.objObjInteraction.SelectedObject;
                    ObjBehav objBehaviour = GameObjectToConfigure.GetComponent<ObjBehav>();

                    if (!Global.PC.objObjInteraction.SelectedObject.name.Equals("_avatar"))
                    {
                        sliderController1.SetSliderFromRange(Global.PC.objObjInteraction.SelectedObject.GetComponent<ObjBehav>().RealHeight);
                        sliderController1.SetIsActive(!objBehaviour.Lock);

                        sliderController2.SetSliderFromRange(Global.PC.objObjInteraction.SelectedObject.transform.eulerAngles.y);
                        sliderController2.SetIsActive(!objBehaviour.Lock);

                        Function_SurfaceDesigner ufsd = GameObjectToConfigure != null ? GameObjectToConfigure.GetComponent<Function_SurfaceDesigner>() : null;
                        // A surface designer object shows its own Scale; any other object shows
                        // localScale.x divided by CurrentScale.
                        sliderController3.SetSliderFromRange(ufsd == null ? Global.PC.objObjInteraction.SelectedObject.transform.localScale.x / Global.PC.objSceneControl.CurrentScale : ufsd.Scale);
                        sliderController3.SetIsActive(!objBehaviour.Lock);
                    }
                }
            }
        }

        /// <summary>
        /// Method used to launch a check on which mode to activate depending of the events linked to the interaction with the ObjInteraction() script.
        /// </summary>
        public void CheckWhichModeToActivate()
        {
            // The multi-selection setter runs second, so when both conditions hold, its SetUp
            // calls and title clearing come after the values set from the single object.
            DefaultMode = Global.PC.objObjInteraction.SelectedObject != null;
            MultipleSelectedObjectsMode = Global.PC.objObjInteraction.ObjsSelection.Count > 0;
        }

        /// <summary>
        /// Method used to open the Object Manipulation Panel UI.
        /// </summary>
        public void Open()
        {
            Debug.Log("Object Manipulation panel Open");
            // The slider visibility is switched before the animation starts, so the panel appears
            // with the correct sliders showing.
            SwitchSliderMode();
            OpenAnimation();
        }

        /// <summary>
        /// Method used to change the number of showing and activate sliders depending on the MenuModes.
        /// </summary>
        private void SwitchSliderMode()
        {
            // An unknown mode leaves the current active states unchanged.
            switch (SlidersMode)
            {
                case MenuSlidersMode.One:
                    emptyObject.SetActive(true);
                    sliderController1.gameObject.SetActive(true);
                    sliderController2.gameObject.SetActive(false);
                    sliderController3.gameObject.SetActive(false);
                    break;

                case MenuSlidersMode.Two:
                    emptyObject.SetActive(false);
                    sliderController1.gameObject.SetActive(true);
                    sliderController2.gameObject.SetActive(true);
                    sliderController3.gameObject.SetActive(false);
                    break;

                case MenuSlidersMode.Three:
                    emptyObject.SetActive(false);
                    sliderController1.gameObject.SetActive(true);
                    sliderController2.gameObject.SetActive(true);
                    sliderController3.gameObject.SetActive(true);
                    break;

                default:
                    break;
            }
        }

        /// <summary>
        /// Method used to launch the opening animation.
        /// </summary>
        private void OpenAnimation()
        {
            gameObject.SetActive(true);

            // Starts the panel offset by its own height plus 32 units, then slides it to y = 0
            // while it scales from 0 to 1 with an OutBack overshoot and fades in. It becomes
            // interactable only when the fade completes.
            rectTransform.anchoredPosition = new Vector2(rectTransform.anchoredPosition.x, rectTransform.sizeDelta.y + 32f);
            canvasGroup.alpha = 0f;

            rectTransform.DOAnchorPosY(0, uISettings.AnimeTime);
            rectTransform.transform.localScale = Vector3.zero;
            rectTransform.DOScale(Vector3.one, uISettings.AnimeTime).SetEase(Ease.OutBack);
            canvasGroup.DOFade(1, uISettings.AnimeTime).OnComplete(() =>
            {
                canvasGroup.interactable = true;
            });
            // Set before the tweens finish, so Update starts refreshing the sliders at once.
            _isOpened = true;
        }

        /// <summary>
        /// Method used to close the Object Manipulation Panel UI (launches the closing animation).
        /// </summary>
        public void Close()
        {
            // Killing the canvas group's tweens stops a running fade-in, so its OnComplete
            // callback cannot make the panel interactable again after it closes.
            canvasGroup.DOKill();
            canvasGroup.interactable = false;
            canvasGroup.DOFade(0, uISettings.AnimeTime);
            rectTransform.DOAnchorPosY(rectTransform.sizeDelta.y + 32f, uISettings.AnimeTime);
            rectTransform.DOScale(Vector3.zero, uISettings.AnimeTime);
            _isOpened = false;
            Debug.Log("Object Manipulation panel Close");
        }

        /// <summary>
        /// Public method used to know if this panel is opened or not.
        /// </summary>
        /// <returns> A bool that is true if the panel is opened, false otherwise.</returns>
        public bool IsOpened()
        {
            return _isOpened;
        }

        /// <inheritdoc />
        public bool IsSubMenuOpened()
        {
            // The panel has no sub-menus, so this always returns false.
            return false;
        }

        /// <summary>
        /// The event's value is ignored; each action reads GetRemappedValue from its controller
        /// instead.
        /// </summary>
        private void OnFirstSliderValueChanged(float value)
        {
            DoLeftSliderAction();
        }

        private void OnSecondSliderValueCahnged(float value)
        {
            DoMiddleSliderAction();
        }

        private void OnThirdSliderValueCahnged(float value)
        {
            DoRightSliderAction();
        }

        /// <summary>
        /// Method used to set the behaviour of the left slider of the object manipulation panel if it is also set as the height slider.
        /// </summary>
        private void DoLeftSliderAction()
        {
            if (DefaultMode && Global.PC.objObjInteraction.SelectedObject != null)
            {
                if (GameObjectToConfigure == null)
                {
                    // UpdateItemsState fills GameObjectToConfigure here, because a selected object
                    // is known to exist in this branch.
                    UpdateItemsState();
                }
                if (!GameObjectToConfigure.GetComponent<ObjBehav>().Lock)
                {
                    float value = sliderController1.GetRemappedValue();

                    // Skips the write when the slider already equals the object's height, for
                    // example right after UpdateItemsState copied that height into the slider.
                    if (!value.Equals(Global.PC.objObjInteraction.SelectedObject.GetComponent<ObjBehav>().RealHeight))
                    {
                        Global.PC.objObjInteraction.SelectedObject.GetComponent<ObjBehav>().SetCurrentHeightAbsolute(value, true);
                        if (Global.PC.objObjInteraction.SelectedObject.GetComponent<TagCSG>() != null ||
                           Global.PC.objObjInteraction.SelectedObject.GetComponent<Function_SurfaceDesigner>() != null)
                        {
                            // Surfaces are rebuilt only for objects with a TagCSG or
                            // Function_SurfaceDesigner component.
                            Global.PC.ObjSurfaceDesignerUI.StartRebuildSurfacesWithCSG(-1f);
                        }
                    }
                }
            }
            else if (MultipleSelectedObjectsMode &&
                Global.PC.objObjInteraction.ObjsSelection.Count > 0)
            {
                // The slider acts as an offset from each object's starting height: a start of 10
                // with a slider value of 5 gives 15. Locked objects are skipped, and the rebuild
                // may start once for each matching object.
                float value = sliderController1.GetRemappedValue();
                foreach (MultipleSelectedObjectsClass mtipleObject in Global.PC.objObjInteraction.multipleObjectsData)
                {
                    if (!mtipleObject.selectedObj.GetComponent<ObjBehav>().Lock)
                    {
                        mtipleObject.selectedObj.GetComponent<ObjBehav>().SetCurrentHeightAbsolute(mtipleObject.startHeight + value, true);
                        if (mtipleObject.selectedObj.GetComponent<TagCSG>() != null ||
                            mtipleObject.selectedObj.GetComponent<Function_SurfaceDesigner>() != null)
                        {
                            Global.PC.ObjSurfaceDesignerUI.StartRebuildSurfacesWithCSG(-1f);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Method used to set the behaviour of the middle slider of the object manipulation panel if it is also set as the rotation slider.
        /// </summary>
        private void DoMiddleSliderAction()
        {
            if (DefaultMode && Global.PC.objObjInteraction.SelectedObject != null)
            {
                if (GameObjectToConfigure == null)
                {
                    GameObjectToConfigure = Global.PC.objObjInteraction.SelectedObject;
                }
                if (!GameObjectToConfigure.GetComponent<ObjBehav>().Lock)
                {
                    float value = sliderController2.GetRemappedValue();

                    if (!value.Equals(Global.PC.objObjInteraction.SelectedObject.transform.eulerAngles.y))
                    {
                        Vector3 rot = Global.PC.objObjInteraction.SelectedObject.transform.eulerAngles;
                        rot.y = value;
                        Global.PC.objObjInteraction.SelectedObject.transform.eulerAngles = rot;

                        if (Global.PC.objObjInteraction.SelectedObject.GetComponent<TagCSG>() != null ||
                           Global.PC.objObjInteraction.SelectedObject.GetComponent<Function_SurfaceDesigner>() != null)
                        {
                            Global.PC.ObjSurfaceDesignerUI.StartRebuildSurfacesWithCSG(-1f);
                        }
                    }
                }
            }
            else if (MultipleSelectedObjectsMode &&
                Global.PC.objObjInteraction.ObjsSelection.Count > 0)
            {
                float value = sliderController2.GetRemappedValue();
                // The pivot is the sum of the positions in multipleObjectsData divided by
                // ObjsSelection.Count, and locked objects count toward it.
                Vector3 center = Vector3.zero;
                foreach (MultipleSelectedObjectsClass mtipleObject in Global.PC.objObjInteraction.multipleObjectsData)
                {
                    center += mtipleObject.selectedObj.transform.position;
                }
                center /= Global.PC.objObjInteraction.ObjsSelection.Count;

                foreach (MultipleSelectedObjectsClass mtipleObject in Global.PC.objObjInteraction.multipleObjectsData)
                {
                    if (!mtipleObject.selectedObj.GetComponent<ObjBehav>().Lock)
                    {
                        // Rotates by the difference from the previous value around a vertical axis
                        // through the pivot; moving the slider from 30 to 45 turns each unlocked
                        // object 15 degrees.
                        mtipleObject.selectedObj.transform.RotateAround(center, Vector3.up, value - _prevoiusMultipleRotation);
                        if (mtipleObject.selectedObj.GetComponent<TagCSG>() != null ||
                            mtipleObject.selectedObj.GetComponent<Function_SurfaceDesigner>() != null)
                        {
                            Global.PC.ObjSurfaceDesignerUI.StartRebuildSurfacesWithCSG(-1f);
                        }
                    }
                }
                // Stored even when every object is locked, so the next difference is measured from
                // this value.
                _prevoiusMultipleRotation = value;
            }
        }

        /// <summary>
        /// Method used to set the behaviour of the right slider of the object manipulation panel if it is also set as the scale slider.
        /// </summary>
        private void DoRightSliderAction()
        {
            if (DefaultMode && Global.PC.objObjInteraction.SelectedObject != null)
            {
                if (GameObjectToConfigure == null)
                {
                    GameObjectToConfigure = Global.PC.objObjInteraction.SelectedObject;
                }
                if (!GameObjectToConfigure.GetComponent<ObjBehav>().Lock)
                {
                    // Surface designer objects scale their point data; any other object scales its
                    // transform.
                    Function_SurfaceDesigner ufsd = GameObjectToConfigure.GetComponent<Function_SurfaceDesigner>();
                    if (ufsd == null)
                    {
                        // Converts the relative slider value back to a transform scale: a slider
                        // value of 2 with a CurrentScale of 0.5 gives a uniform localScale of 1.
                        float value = sliderController3.GetRemappedValue() * Global.PC.objSceneControl.CurrentScale;

                        if (!value.Equals(Global.PC.objObjInteraction.SelectedObject.transform.localScale.x))
                        {
                            Global.PC.objObjInteraction.SelectedObject.transform.localScale = new Vector3(value, value, value);
                            // Raises the scale-change event and updates any light after each
                            // applied change.
                            UsefullEvents.FireScaleChange();
                            Function_SwitchLight fsl = Global.PC.objObjInteraction.SelectedObject.GetComponent<Function_SwitchLight>();
                            if (fsl != null)
                            {
                                fsl.UpdateLightScale();
                            }
                            // In this branch the object has no Function_SurfaceDesigner, so only
                            // TagCSG can trigger the rebuild here.
                            if (Global.PC.objObjInteraction.SelectedObject.GetComponent<TagCSG>() != null ||
                               Global.PC.objObjInteraction.SelectedObject.GetComponent<Function_SurfaceDesigner>() != null)
                            {
                                Global.PC.ObjSurfaceDesignerUI.StartRebuildSurfacesWithCSG(-1f);
                            }
                        }
                    }
                    else
                    {
                        ufsd.ScalePointsDataAbsolute(sliderController3.GetRemappedValue());
                    }
                }
            }
            else if (MultipleSelectedObjectsMode &&
                Global.PC.objObjInteraction.ObjsSelection.Count > 0)
            {
                // The slider acts as a factor on each object's startScale, with no CurrentScale
                // conversion: a startScale of (1, 2, 1) with 1.5 gives (1.5, 3, 1.5).
                float value = sliderController3.GetRemappedValue();
                foreach (MultipleSelectedObjectsClass mtipleObject in Global.PC.objObjInteraction.multipleObjectsData)
                {
                    if (!mtipleObject.selectedObj.GetComponent<ObjBehav>().Lock)
                    {
                        Function_SurfaceDesigner ufsd = mtipleObject.selectedObj.GetComponent<Function_SurfaceDesigner>();
                        if (ufsd == null)
                        {
                            mtipleObject.selectedObj.transform.localScale = mtipleObject.startScale * value;
                            UsefullEvents.FireScaleChange();
                            Function_SwitchLight fsl = mtipleObject.selectedObj.GetComponent<Function_SwitchLight>();
                            if (fsl != null)
                            {
                                fsl.UpdateLightScale();
                            }
                            if (mtipleObject.selectedObj.GetComponent<TagCSG>() != null ||
                               mtipleObject.selectedObj.GetComponent<Function_SurfaceDesigner>() != null)
                            {
                                Global.PC.ObjSurfaceDesignerUI.StartRebuildSurfacesWithCSG(-1f);
                            }
                        }
                        else
                        {
                            // Surface designer objects get the raw slider value as an absolute
                            // scale for their points, not a factor on a starting value.
                            ufsd.ScalePointsDataAbsolute(sliderController3.GetRemappedValue());
                        }
                    }
                }
            }
        }
    }
}
