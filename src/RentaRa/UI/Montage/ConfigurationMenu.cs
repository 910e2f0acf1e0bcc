/*
 * Builds and drives a slide-in configuration panel for the selected object. SetUp clears the
 * previous buttons. It then creates a button for each named function on the object's ObjData,
 * grouping them into category side menus where a menu path is given. It adds one button per
 * library module that has colors, textures or materials, and one checkbox per hide-object
 * function. Finally it wires every click to a handler chosen by the button's action id. An action
 * id holds both the button kind and an index: 113 plus the function's position, 102 plus the
 * position among shown modules, or 1191 for the stairs checkbox; ExcuteUIFunction and
 * ExecuteMaterial subtract the base to find their target again. ExecuteMaterial stores the chosen
 * module, which ApplyNewMaterialSelectionIndex then reads together with the object's configuration
 * dictionary, while ShowMenu and HideMenu animate the panel with DOTween.
 */
using System.Collections.Generic;

using DG.Tweening;

using RentaRa.Managers;
using RentaRa.Scriptables;

using Zalnorel;
using Zalnorel.Global;

using UnityEngine;
using UnityEngine.UI;

namespace RentaRa.UI.Montage
{
    /// <summary>
    /// Keeps per-selection state (button lists, side menus, chosen module) that SetUp rebuilds from
    /// scratch each time the menu is made visible.
    /// </summary>
    public class ConfigurationMenu : MonoBehaviour
    {
        [SerializeField] private CanvasGroup canvasGroup;
        [SerializeField] private RectTransform rectTransform;
        [SerializeField] private UISettings uISettings;

        /// <summary>
        /// Parent for top-level buttons and for each category button and side menu pair; its height
        /// also drives the top offset set in LateUpdate.
        /// </summary>
        [Header("Buttons")] [SerializeField] private RectTransform buttonsSpawnParent;
        [SerializeField] private ConfigurationButton configurationButtonPrefab;
        [SerializeField] private IconsData iconsData;

        [Header("Pergola side menus")]
        [SerializeField] private ButtonInfo categoryButtonPrefab;
        [SerializeField] private ConfigurationSideMenu sideMenuPrefab;

        public RectTransform RectTransform => rectTransform;

        //side menu stairs
        [HideInInspector] public bool stairsMenuItemON = false;
        /// <summary>
        /// Replacer found on the selected object while the stairs button is built; ReplaceMode is
        /// written through it.
        /// </summary>
        private Gizmo_Replacer gRepl;
        /// <summary>
        /// ClearButtonsList leaves this untouched, so the stairs mode last chosen by a click is
        /// written back to each newly found Gizmo_Replacer on the next SetUp.
        /// </summary>
        bool stairMode = true;

        /// <summary>
        /// The field below is set in ExcuteUIFunction to the hash code of the function about to
        /// run, before its action executes.
        /// </summary>
        [Space]
        public int hashcodeCurrentFunctionOS3D; //to identify a UI menu item from the list

        // State
        private bool _isOpened;
        /// <summary>
        /// Recorded after each click handler has run; GetLastButtonFunctionName reads its
        /// privateName.
        /// </summary>
        private ConfigurationButton _lastClickedButton;
        /// <summary>
        /// Side menu that receives the current function's button during SetUp; it is reset for each
        /// function and ends up as the menu of the last path segment.
        /// </summary>
        private ConfigurationSideMenu _tempSideMenu;
        /// <summary>
        /// Only one side menu is kept open at a time; OpenSideMenu closes this one before opening
        /// another.
        /// </summary>
        private ConfigurationSideMenu _openedSideMenu;
        private ConfigurationButton _stairsButton;

        /// <summary>
        /// Set by SetUp from the selection; the material methods read this rather than the live
        /// selection.
        /// </summary>
        private GameObject _obj2config;
        public GameObject ConfiguredObj { get => _obj2config; set => _obj2config = value; }

        // Data
        private OSLibModule _module;
        /// <summary>
        /// After SetUp reorders this list, its order becomes the buttons' sibling order.
        /// </summary>
        private List<ConfigurationButton> _buttons = new();
        /// <summary>
        /// Material module buttons, whose EnableUI follows the hide-object checkbox with a matching
        /// name.
        /// </summary>
        private List<ConfigurationButton> _HidableButtons = new();
        /// <summary>
        /// Hide-object checkbox buttons, compared against _HidableButtons by related name.
        /// </summary>
        private List<ConfigurationButton> _checkboxButtons = new();

        /// <summary>
        /// Localized category names. The n-th name's button sits at 2n in _subMenus and its side
        /// menu at 2n+1.
        /// </summary>
        private List<string> _addedCategoriesNames = new();
        private List<GameObject> _subMenus = new();

        /// <summary>
        /// -1 means no selection; ApplyNewMaterialSelectionIndex sets it and ResetSelectedIndex
        /// restores it.
        /// </summary>
        private int _selectedItemIndex = -1;

        private CanvasScaler canvasScaler;

        private void Start()
        {
            // Looked up in a parent so LateUpdate can compare against its reference resolution;
            // LateUpdate depends on this having run and a CanvasScaler existing above.
            canvasScaler = transform.GetComponentInParent<CanvasScaler>();
        }

        private void LateUpdate()
        {
            if (_isOpened)
            {
                // Example: a reference height of 1080 gives a threshold of 912. A button column
                // 950 tall pushes the panel top down by 120, while anything up to 912 keeps it
                // flush at 0.
                if (buttonsSpawnParent.sizeDelta.y > canvasScaler.referenceResolution.y - 168f)
                {
                    rectTransform.offsetMax = new Vector2(rectTransform.offsetMax.x, -120f);
                }
                else
                {
                    rectTransform.offsetMax = new Vector2(rectTransform.offsetMax.x, 0);
                }
            }

        }

        #region Menu behaviour
        public bool IsOpened()
        {
            return _isOpened;
        }

        public void ShowMenu()
        {
            // Interaction is enabled only when the fade completes, so clicks during the fade-in
            // are ignored.
            canvasGroup.DOFade(1.0f, uISettings.AnimeTime).OnComplete(() =>
            {
                canvasGroup.interactable = true;
            });
            rectTransform.DOAnchorPosX(0.0f, uISettings.AnimeTime);
            _isOpened = true;

            // Reads the position as it stands when called. A panel already at x = 0 skips the
            // scale pop. One parked to the side by HideMenu starts from zero scale and overshoots
            // back to 1 with OutBack.
            if (rectTransform.anchoredPosition.x != 0.0f)
            {
                rectTransform.transform.localScale = Vector3.zero;
                rectTransform.DOScale(Vector3.one, uISettings.AnimeTime).SetEase(Ease.OutBack);
            }
        }

        public void HideMenu()
        {
            // Killing the canvas group's tweens also drops the fade-in, whose OnComplete would
            // otherwise set interactable back to true after hiding.
            canvasGroup.DOKill();
            canvasGroup.interactable = false;
            // Snapping x to 0 makes the slide always start from the shown position; the panel then
            // moves out by its own width while fading and shrinking.
            rectTransform.anchoredPosition = new Vector2(0, rectTransform.anchoredPosition.y);
            rectTransform.DOAnchorPosX(rectTransform.sizeDelta.x, uISettings.AnimeTime);
            canvasGroup.DOFade(0.0f, uISettings.AnimeTime);
            rectTransform.DOScale(Vector3.zero, uISettings.AnimeTime);
            _isOpened = false;
        }

        public void SetVisibility(bool visible)
        {
            // Showing starts the animation first and then rebuilds every button from the current
            // selection. Hiding ends configuring with true and also closes the objects menu.
            if (visible)
            {
                ShowMenu();
                SetUp(PC.objObjInteraction.SelectedObject);
            }
            else
            {
                HideMenu();
                PC.objObjInteraction.EndConfiguring(true);
                MontageManager.Instance.CanvasMontage.ObjectsMenuMontage.Close();
            }
        }

        public bool IsCursorOnUI()
        {
            return RectTransformUtility.RectangleContainsScreenPoint(rectTransform, Input.mousePosition);
        }

        public int GetSelectedIndex()
        {
            return _selectedItemIndex;
        }
        public void ResetSelectedIndex()
        {
            _selectedItemIndex = -1;
        }

        public RectTransform GetSpawnParent()
        {
            return buttonsSpawnParent;
        }
        #endregion

        #region Sidebar

        public string GetLastButtonFunctionName()
        {
            // Empty string when no button has been clicked yet.
            if (_lastClickedButton == null)
                return "";

            return _lastClickedButton.privateName;
        }


        public void InvokeFirstMaterialButton()
        {
            // Goes on only when the objects menu is open and its color selection is closed; the
            // inner IsOpened test is already implied by the first operand.
            if (!MontageManager.Instance.CanvasMontage.ObjectsMenuMontage.IsOpened() || (MontageManager.Instance.CanvasMontage.ObjectsMenuMontage.IsOpened() && MontageManager.Instance.CanvasMontage.ObjectsMenuMontage.ColorSelectionIsOpen))
                return;

            // SetUp gives material buttons the private name "Level3_matiere", so this clicks the
            // first of them and runs the listener SetUp attached.
            foreach (ConfigurationButton button in _buttons)
            {
                if (button.privateName.Contains("matiere"))
                {
                    button.Button.onClick?.Invoke();
                    return;
                }
            }
        }

        private void ClearButtonsList()
        {
            // Destroys the buttons and the category/side-menu pairs, then empties every list.
            // Resetting stairsMenuItemON lets the next SetUp add a stairs button again. Unity's
            // Destroy completes at the end of the frame.
            foreach (ConfigurationButton button in _buttons)
                Destroy(button.gameObject);
            foreach (GameObject subMenus in _subMenus)
                Destroy(subMenus.gameObject);

            _buttons.Clear();
            _subMenus.Clear();
            _addedCategoriesNames.Clear();
            _HidableButtons.Clear();
            _checkboxButtons.Clear();

            _tempSideMenu = null;
            _openedSideMenu = null;

            _stairsButton = null;
            stairsMenuItemON = false;
        }

        private void SetUp(GameObject selectedObject)
        {
            // Clearing first keeps buttons from the previous selection from mixing with the new
            // ones; a null selection leaves an empty menu and logs an error.
            ClearButtonsList();

            ConfiguredObj = selectedObject;
            if (ConfiguredObj == null)
            {
                Debug.LogError("Selected Object is null");
                return;
            }

            MonoBehaviour[] functionsList = ConfiguredObj.GetComponent<ObjData>().GetFunctions();
            int functionsCount = functionsList.Length;

            // First pass over the functions. Position i is kept in the action id (113 + i) so
            // ExcuteUIFunction can find the same function later. Inactive pergola designers and
            // functions with an empty name get no button.
            for (int i = 0; i < functionsCount; i++)
            {
                MonoBehaviour behaviour = functionsList[i];

                Function_OS3D function = (Function_OS3D)behaviour;

                if (function == null)
                    continue;

                Function_PergolaDesigner pergola = function as Function_PergolaDesigner;

                if (pergola && !pergola.Active)
                    continue;

                string functionName = function.GetFunctionName();

                if (string.IsNullOrEmpty(functionName))
                    continue;


                // Icon choice: "Designer" in the private name gives the Designer icon, otherwise
                // the Function icon. Item swappers then switch to the Replacer icon, and the two
                // light function types switch to the Lamp icon.
                Sprite itemSprite = function.GetPrivateName().Contains("Designer") ? iconsData.GetSpriteWithType(LibIconLabel.Designer) : iconsData.GetSpriteWithType(LibIconLabel.Function);

                if (function.GetType() == typeof(Function_itemSwapper)) { itemSprite = iconsData.GetSpriteWithType(LibIconLabel.Replacer); }
                if (function.GetType() == typeof(Function_AdjustLightRange) || function.GetType() == typeof(Function_SwitchLight)) { itemSprite = iconsData.GetSpriteWithType(LibIconLabel.Lamp); }

                // Type.ToString gives the namespace-qualified name, so the prefix tests below
                // compare the full name.
                string classNameFunction = (behaviour).GetType().ToString();

                //sideMenus if necessary
                if (classNameFunction.StartsWith("Function_")) //handle normal functions
                {
                    // Every Function_ type except Function_hideObject is handled here; hide-object
                    // functions become checkboxes in the later pass.
                    if (classNameFunction.Equals("Function_hideObject") == false)
                    {
                        _tempSideMenu = null;
                        string menusPath = function.GetMenuName();
                        var split = menusPath?.Split('/');

                        // For the menus
                        if (string.IsNullOrEmpty(menusPath) == false)
                        {
                            // Example path "A/B": each segment is localized, and A and B each get
                            // a category button and side menu directly under buttonsSpawnParent
                            // unless the name already exists. _tempSideMenu ends as B's menu,
                            // which receives the function button. A path of four or more segments
                            // is logged and the button goes to the top level.
                            if (split.Length <= 3)
                            {
                                for (int j = 0; j < split.Length; j++)
                                {
                                    string menusName = TextManager.GetText(split[j]);
                                    if (_addedCategoriesNames.Contains(menusName))
                                    {
                                        // Example: with categories [X, Y], _subMenus holds [X
                                        // button, X menu, Y button, Y menu], so reusing Y (index
                                        // 1) picks element 1*2+1 = 3.
                                        _tempSideMenu = _subMenus[_addedCategoriesNames.IndexOf(menusName) * 2 + 1].GetComponent<ConfigurationSideMenu>();
                                        continue;
                                    }

                                    _addedCategoriesNames.Add(menusName);
                                    ButtonInfo menuButton = Instantiate(categoryButtonPrefab, buttonsSpawnParent);
                                    ConfigurationSideMenu sideMenu = Instantiate(sideMenuPrefab, buttonsSpawnParent);
                                    menuButton.SetInfo(menusName, iconsData.GetSpriteWithType(LibIconLabel.Settings));
                                    _subMenus.Add(menuButton.gameObject);
                                    _subMenus.Add(sideMenu.gameObject);

                                    // The lambda captures this iteration's sideMenu, so each
                                    // category button opens its own menu.
                                    menuButton.Button.onClick.AddListener(() => OpenSideMenu(sideMenu));

                                    _tempSideMenu = sideMenu;
                                }
                            }
                            else
                            {
                                Debug.LogError("can not create menus '" + functionName + "'");
                            }
                        }

                        // Placed in the side menu chosen above, or at the top level when there is
                        // no path or it could not be built.
                        ConfigurationButton item = Instantiate(configurationButtonPrefab, _tempSideMenu == null ? buttonsSpawnParent : _tempSideMenu.ButtonsHolder);
                        item.Setup(TextManager.GetText(functionName), itemSprite, null, 113 + i, function.GetPrivateName());
                        _buttons.Add(item);

                        if (function.GetType() == typeof(Function_itemSwapper))
                        {
                            // Item swappers record their object name as the related item, which
                            // the reorder step and the hide checkboxes match by RelateItemString.
                            item.SetRelateItem((function as Function_itemSwapper).objName);
                        }

                        // The function keeps a reference to its own button.
                        function.SetGUIItem(item);

                        if (function.GetPrivateName().Contains("Designer")) { item.ActivateFlashingColorEffect(); }
                        #region stairs menu item
                        // Runs at most once per SetUp. The first function reaching here, if the
                        // selected object has a Gizmo_Replacer, also adds the stairs checkbox in
                        // the same parent as its own button.
                        if (stairsMenuItemON == false) //find the stairs launcher script
                        {
                            if (PC.objObjInteraction.SelectedObject.GetComponent<Gizmo_Replacer>())
                            {

                                // Label taken from the replacer's per-language field for the
                                // "language" preference; any other value leaves it empty.
                                string currentLanguage = PlayerPrefs.GetString("language");
                                string stairsMenuString = "";

                                switch (currentLanguage)
                                {
                                    case "de":
                                        stairsMenuString = PC.objObjInteraction.SelectedObject.GetComponent<Gizmo_Replacer>().de;
                                        break;
                                    case "en":
                                        stairsMenuString = PC.objObjInteraction.SelectedObject.GetComponent<Gizmo_Replacer>().en;
                                        break;
                                    case "es":
                                        stairsMenuString = PC.objObjInteraction.SelectedObject.GetComponent<Gizmo_Replacer>().es;
                                        break;
                                    case "fr":
                                        stairsMenuString = PC.objObjInteraction.SelectedObject.GetComponent<Gizmo_Replacer>().fr;
                                        break;
                                    case "it":
                                        stairsMenuString = PC.objObjInteraction.SelectedObject.GetComponent<Gizmo_Replacer>().it;
                                        break;

                                }

                                gRepl = PC.objObjInteraction.SelectedObject.GetComponent<Gizmo_Replacer>();
                                stairsMenuItemON = true;
                                ConfigurationButton stairs = Instantiate(configurationButtonPrefab, _tempSideMenu == null ? buttonsSpawnParent : _tempSideMenu.ButtonsHolder);
                                // Fixed action id 1191 sends clicks to the stairs branch. The
                                // checkbox is created with the replacer's current mode, then both
                                // the mode and the checkbox are overwritten with the kept
                                // stairMode.
                                stairs.Setup(stairsMenuString, iconsData.GetSpriteWithType(LibIconLabel.Function), null, 1191, function.GetPrivateName(), true, gRepl.ReplaceMode);
                                _stairsButton = stairs;
                                _buttons.Add(stairs);
                                Debug.Log("Adding stairs button: " + function.GetPrivateName() + " : " + stairsMenuString + " ");
                                gRepl.ReplaceMode = stairMode;
                                _stairsButton.CheckboxValue = gRepl.ReplaceMode;


                            }

                        }
                        #endregion
                    }
                }
                else if (classNameFunction.StartsWith("FunctionConf_")) //client functions
                {
                    // FunctionConf_ and FunctionAlt1_ types get a top-level button with the Client
                    // icon: no side menu, swapper link or stairs handling.
                    ConfigurationButton item = Instantiate(configurationButtonPrefab, buttonsSpawnParent);
                    item.Setup(TextManager.GetText(functionName), iconsData.GetSpriteWithType(LibIconLabel.Client), null, 113 + i, function.GetPrivateName());
                    _buttons.Add(item);
                }
                else if (classNameFunction.StartsWith("FunctionAlt1_")) //client functions
                {
                    ConfigurationButton item = Instantiate(configurationButtonPrefab, buttonsSpawnParent);
                    item.Setup(TextManager.GetText(functionName), iconsData.GetSpriteWithType(LibIconLabel.Client), null, 113 + i, function.GetPrivateName());
                    _buttons.Add(item);
                }
            }

            //materias

            OSLibObject objModel = ConfiguredObj.GetComponent<ObjData>().ObjectModel;
            // Returning here also skips the hide checkboxes, the click wiring and the reordering
            // below.
            if (objModel == null)
                return;

            OSLibModules libModules = objModel?.GetModules();
            var menuIndex = 0;

            var modulesList = libModules?.GetStandardModuleList();

            _HidableButtons.Clear();

            // A module gets a button when it has at least one color, texture or material, except
            // "margelle_1" when the object has a SealMatBlocker. ExecuteMaterial and
            // GetCurrentMaterial apply the same two filters, so ActionId - 102 indexes the same
            // filtered list.
            foreach (OSLibModule module in modulesList)
            {
                //in case we deal with the margelle && we have a blocker on the item
                if (module.GetModuleType() == "margelle_1" && ConfiguredObj.gameObject.GetComponent<SealMatBlocker>() != null)
                    continue;

                //check if the OSLibModule holds any material in the inspector

                if (module.GetColorsList().Count + module.GetTexturesList().Count + module.GetMaterialsList().Count <= 0)
                    continue;

                ConfigurationButton item = Instantiate(configurationButtonPrefab, buttonsSpawnParent);
                // Example: modules A (empty), B and C in that order give B the id 102 and C the id
                // 103, since menuIndex only grows for shown modules.
                item.Setup(TextManager.GetText(module.GetModuleType()), iconsData.GetSpriteWithType(LibIconLabel.Paint), null, 102 + menuIndex, "Level3_matiere");
                _buttons.Add(item);

                // Types starting with "margelle" map to the name "margelle" and those starting
                // with "muret" to "plage"; other types keep their own name. Hide checkboxes match
                // on these names.
                if (module.GetModuleType().StartsWith("margelle"))
                {
                    item.SetObjName("margelle");
                }
                else if (module.GetModuleType().StartsWith("muret"))
                {
                    item.SetObjName("plage");
                }
                else
                {
                    item.SetObjName(module.GetModuleType());
                }

                _HidableButtons.Add(item);
                menuIndex++;
            }

            _checkboxButtons.Clear();

            // Second pass: the condition lets only Function_hideObject through. Its checkbox
            // starts as the inverse of _hide and keeps 113 + i, so it shares the function id
            // range.
            for (int i = 0; i < functionsCount; i++)
            {
                MonoBehaviour behaviour = functionsList[i];

                Function_OS3D function = (Function_OS3D)behaviour;

                string functionName = function.GetFunctionName();

                if (string.IsNullOrEmpty(functionName))
                    continue;

                string classNameFunction = (behaviour).GetType().ToString();

                if (!classNameFunction.StartsWith("Function_") || !classNameFunction.Equals("Function_hideObject"))
                    continue;
                ConfigurationButton item = Instantiate(configurationButtonPrefab, buttonsSpawnParent);
                item.Setup(TextManager.GetText(functionName), iconsData.GetSpriteWithType(LibIconLabel.Function), null, 113 + i, function.GetPrivateName(), true, !((Function_hideObject)behaviour)._hide);
                item.SetRelateItem(((Function_hideObject)behaviour)._nameObjectToHide);
                item.isHideObject = true;

                // Linked before the checkbox is added to _buttons. SetupRelateObjVisibility does
                // not break, so the last matching non-hide button wins.
                SetupRelateObjVisibility(item);

                _buttons.Add(item);
                _checkboxButtons.Add(item);
            }

            // Dispatch by action id: 113–132 run functions, 102–111 open materials, 1191 toggles
            // stairs. Any other id only logs, such as a function at position 20 (id 133) or an
            // eleventh material button (id 112).
            foreach (ConfigurationButton item in _buttons)
            {
                item.Button.onClick.AddListener(() =>
                {
                    if (item.ActionId >= 113 && item.ActionId <= 132)
                    {
                        ExcuteUIFunction(item);
                    }
                    else if (item.ActionId >= 102 && item.ActionId <= 111)
                    {
                        ExecuteMaterial(item);
                    }
                    else if (item.ActionId == 1191)
                    {
                        if (_stairsButton != null)
                        {
                            // Writes the inverse of the checkbox value to the replacer and to
                            // stairMode, so the next SetUp applies it again.
                            PC.objObjInteraction.SelectedObject.GetComponent<Gizmo_Replacer>().ReplaceMode = !_stairsButton.CheckboxValue;
                            stairMode = !_stairsButton.CheckboxValue;
                        }
                    }
                    else
                    {
                        Debug.Log(string.Format("No Action id {0}", item.ActionId));
                    }

                    // Recorded after the handler has run.
                    _lastClickedButton = item;
                });
            }

            List<string> usefullStrings = new List<string>();

            // The reorder pass edits _buttons while its index advances, so it is repeated once per
            // button. usefullStrings is shared across repetitions, so each text or special private
            // name moves only once.
            for (int i = 0; i < _buttons.Count; i++)
            {
                CycleAndReplaceSubItems(usefullStrings);
            }

            for (int i = 0; i < _buttons.Count; i++)
            {
                // Buttons inside side menus get this index within their own holder.
                _buttons[i].transform.SetSiblingIndex(i);
            }

            // A material button's starting EnableUI copies the checkbox whose related name equals
            // its object name; a shown object (checkbox true) keeps its material button enabled.
            foreach (ConfigurationButton item in _HidableButtons)
            {
                foreach (ConfigurationButton other in _checkboxButtons)
                {
                    if (item.GetObjName() == other.RelateItemString)
                    {
                        item.EnableUI = other.CheckboxValue;
                    }
                }
            }


            void SetupRelateObjVisibility(ConfigurationButton item)//attempts to relate a button item to a hide menu bool
            {
                if (item.isHideObject)
                {
                    foreach (ConfigurationButton current in _buttons)
                    {
                        if (current != null && current.RelateItemString == item.RelateItemString && current.isHideObject == false)
                        {
                            item.SetRelateItem(current);
                        }
                    }
                }
            }


            void CycleAndReplaceSubItems(List<string> usefullStrings) //loops over the _buttons to re-order the GMD_Surface variants
            {
                // Buttons with a RelateItemString move right after the first button
                // GetNewItemIndex finds for that string, keyed by displayed text. Three private
                // names are moved after their partner buttons.
                for (int bttnIndex = 0; bttnIndex < _buttons.Count; bttnIndex++)
                {
                    ConfigurationButton currentItemButton = _buttons[bttnIndex];
                    if (currentItemButton != null)
                    {
                        if (currentItemButton.RelateItemString != null && usefullStrings.Contains(currentItemButton.Text.text) == false && currentItemButton.isHideObject == false)
                        {
                            _buttons.RemoveAt(bttnIndex);
                            _buttons.Insert(Mathf.Min(GetNewItemIndex(currentItemButton.RelateItemString) + 1, _buttons.Count), currentItemButton);
                            usefullStrings.Add(currentItemButton.Text.text);
                        }


                        // ReglagePlage goes after the first button related to "plage", such as the
                        // hide checkbox for that object.
                        if (currentItemButton.privateName == "Function.ReglagePlage" && usefullStrings.Contains(currentItemButton.privateName) == false) //tries to puts object height selection next to any widths selections
                        {
                            _buttons.RemoveAt(bttnIndex);
                            _buttons.Insert(GetNewItemIndex("plage") + 1, currentItemButton);
                            usefullStrings.Add(currentItemButton.privateName);
                        }

                        if (currentItemButton.privateName == "Function.Light.AdjustRangeAndColor.Pool" && usefullStrings.Contains(currentItemButton.privateName) == false)
                        {
                            _buttons.RemoveAt(bttnIndex);
                            // Goes after whichever of the pool on and off switch buttons sits
                            // later.
                            int newItemIndex = Mathf.Max(GetNewItemIndex("Function.Light.SwitchOn.Pool"), GetNewItemIndex("Function.Light.SwitchOff.Pool"));
                            _buttons.Insert(newItemIndex + 1, currentItemButton);
                            usefullStrings.Add(currentItemButton.privateName);
                        }

                        if (currentItemButton.privateName == "Function.Light.AdjustRangeAndColor" && usefullStrings.Contains(currentItemButton.privateName) == false)
                        {
                            _buttons.RemoveAt(bttnIndex);
                            _buttons.Insert(GetNewItemIndex("Function.Light.SwitchOn") + 1, currentItemButton);
                            usefullStrings.Add(currentItemButton.privateName);
                        }
                    }
                }
            }

            int GetNewItemIndex(string objectRelativeTo) // gets the index of the item we want to position ourselves next to
            {
                // Returns the first index whose RelateItemString equals the target, or whose
                // private name contains it and is a light on/off switch or a hide button. With no
                // match it returns 0, so callers insert at position 1.
                for (int buttonCurrentlyTested = 0; buttonCurrentlyTested < _buttons.Count; buttonCurrentlyTested++)
                {
                    ConfigurationButton currentButton = _buttons[buttonCurrentlyTested];
                    if (currentButton != null)
                    {
                        string currentPrivateName = currentButton.privateName;
                        if (currentPrivateName != null)
                        {
                            if (currentButton.RelateItemString == objectRelativeTo
                                || currentPrivateName.Contains(objectRelativeTo) && currentPrivateName.Contains("Function.Light.SwitchOn")
                                || (currentPrivateName.Contains(objectRelativeTo) && currentPrivateName.Contains("Function.Light.SwitchOff"))
                                || (currentPrivateName.Contains(objectRelativeTo) && currentPrivateName.Contains("Function.Light.SwitchOff.Pool"))
                                || currentPrivateName.Contains(objectRelativeTo) && currentButton.isHideObject)
                            {
                                return buttonCurrentlyTested;
                            }
                        }
                    }
                }
                return 0;
            }
        }

        private void OpenSideMenu(ConfigurationSideMenu configurationSideMenu)
        {
            // Closing the previous menu first keeps a single side menu open.
            if (_openedSideMenu != null)
                _openedSideMenu.Close();

            configurationSideMenu.RefreshSizes();

            configurationSideMenu.Open();
            _openedSideMenu = configurationSideMenu;
        }

        private void ExcuteUIFunction(ConfigurationButton item)
        {
            // Uses the live selection, not ConfiguredObj, so its functions list must still be in
            // the order SetUp saw.
            GameObject selectedObject = PC.objObjInteraction.SelectedObject;
            if (selectedObject == null)
            {
                Debug.LogError("Error selected object is null");
                return;
            }


            // Ends configuring with false and closes the objects menu before running the function.
            PC.objObjInteraction.EndConfiguring(false);
            MontageManager.Instance.CanvasMontage.ObjectsMenuMontage.Close();

            ObjData objData = selectedObject.GetComponent<ObjData>();
            if (objData != null)
            {
                MonoBehaviour[] functionsList = objData.GetFunctions();
                // Example: ActionId 116 gives functionsList[3]; an index past the list's end does
                // nothing.
                int i = item.ActionId - 113;
                if (i < functionsList.Length)
                {
                    Function_OS3D f = functionsList[i] as Function_OS3D;
                    if (f != null)
                    {
                        hashcodeCurrentFunctionOS3D = f.GetHashCode();

                        // Functions reporting a new UI reference receive the button itself; others
                        // get a GUIItemV2 built from its text.
                        if (f.HasNewUIReference() ? f.DoAction(item) : f.DoAction(new GUIItemV2() { Text = item.Text.text }))
                        {
                            // Compares the full type name, so this matches a Function_hideObject
                            // declared outside any namespace.
                            if (f.GetType().ToString().Equals("Function_hideObject"))
                            {
                                if (item.IsCheckbox)
                                {
                                    // After the toggle the checkbox takes _hide, and material
                                    // buttons for the same object get the opposite as EnableUI.
                                    item.CheckboxValue = ((Function_hideObject)f)._hide;
                                    foreach (ConfigurationButton other in _HidableButtons)
                                    {
                                        if (other.GetObjName() == item.RelateItemString)
                                        {
                                            other.EnableUI = !item.CheckboxValue;
                                        }
                                    }
                                }

                                // Objects with TagCSG or a Function_SurfaceDesigner have their
                                // surfaces rebuilt after a visibility change.
                                if (selectedObject.GetComponent<TagCSG>() != null || selectedObject.GetComponent<Function_SurfaceDesigner>() != null)
                                {
                                    PC.ObjSurfaceDesignerUI.StartRebuildSurfacesWithCSG(-1f);
                                    Debug.Log("Rebuild surfaces");
                                }
                            }

                        }
                        else
                        {
                            Debug.Log("Failed to do action");
                        }

                        // The label is refreshed from the function name whether the action
                        // succeeded or not.
                        item.Text.text = TextManager.GetText(f.GetFunctionName());
                        Debug.Log(string.Format("Get Function name {0} , {1}", f.GetFunctionName(), f.GetType()));
                    }
                }
            }
        }

        private void ExecuteMaterial(ConfigurationButton item)
        {
            if (ConfiguredObj == null)
                return;

            List<OSLibModule> modules = ConfiguredObj.GetComponent<ObjData>().ObjectModel.GetModules().GetStandardModuleList();

            List<OSLibModule> modifiedModules = new List<OSLibModule>();

            // Example: ActionId 104 selects modifiedModules[2], the third module that got a
            // button.
            int index = item.ActionId - 102;

            for (int i = 0; i < modules.Count; i++)
            {
                if (modules[i].GetColorsList().Count + modules[i].GetTexturesList().Count + modules[i].GetMaterialsList().Count <= 0)
                    continue;
                if (modules[i].GetModuleType() != "margelle_1")
                {
                    modifiedModules.Add(modules[i]);
                    Debug.Log(modules[i].GetModuleType());
                }
                else
                {
                    if (ConfiguredObj.gameObject.GetComponent<SealMatBlocker>() == null)
                    {
                        modifiedModules.Add(modules[i]);
                    }
                }
            }
            Debug.Log(index.ToString() + " | modifiedList count = " + modifiedModules.Count.ToString() + " | modulesList count = " + modules.Count.ToString());

            // Stored for ApplyNewMaterialSelectionIndex, so a selection index is only meaningful
            // after this has run.
            _module = modifiedModules[index];

            PC.objObjInteraction.StartConfiguring();

            // The thumbnails open for this module type, with GetCurrentMaterial's value as the
            // current index.
            MontageManager.Instance.CanvasMontage.ObjectsMenuMontage.SetThumbnailsFromModule(_module.GetModuleType(), PC.objObjInteraction.SelectedObject, GetCurrentMaterial(item.ActionId));
        }

        public void ApplyNewMaterialSelectionIndex(int idxItem)
        {
            _selectedItemIndex = idxItem;

            // If any GMD_Surface exists in the scene, it takes the index and the object's
            // configuration is left untouched.
            GMD_Surface gmdSurface = FindFirstObjectByType<GMD_Surface>();
            if (gmdSurface != null)
            {
                gmdSurface.ApplyMaterialWithIndex(idxItem);
                return;
            }

            OSLibModules libModules = ConfiguredObj.GetComponent<ObjData>().ObjectModel.GetModules();
            ObjData objData = ConfiguredObj.GetComponent<ObjData>();
            string moduleType = _module.GetModuleType();


            if (objData != null)
            {
                Debug.Log(string.Format("Applying index change: {0}", idxItem));
                Dictionary<string, int> configuration = objData.GetCurrentConfiguration();

                // The module's own entry is updated only if its type is already a key.
                if (configuration.ContainsKey(moduleType))
                {
                    configuration[moduleType] = idxItem;
                }

                // idxItem counts through the module's colors, then textures, then materials.
                // Example: 4 colors, 2 textures and 3 materials give 0–3 colors, 4–5 textures and
                // 6–8 materials, so 7 is material 7 − 6 = 1.
                int currentIdx = 0;
                int colorCount = _module.GetColorsList().Count;
                if (colorCount > 0 && idxItem >= currentIdx && idxItem < currentIdx + colorCount)
                {
                    int selectedId = _module.GetColorsList()[idxItem - currentIdx].GetId();
                    // The chosen color's id is looked for in every standard module, and each match
                    // stores its position under that color's own type key, so modules sharing the
                    // color follow it.
                    foreach (OSLibModule module in libModules.GetStandardModuleList())
                    {
                        int index = currentIdx;
                        foreach (OSLibColor color in module.GetColorsList())
                        {
                            if (color.GetId() == selectedId)
                            {
                                string type = color.GetColorType();
                                configuration[type] = index;
                                break;
                            }
                            index++;
                        }
                    }
                }
                currentIdx += colorCount;

                // Textures only shift the material range; a texture index sets just the module's
                // own entry above.
                currentIdx += _module.GetTexturesList().Count;

                int materialCount = _module.GetMaterialsList().Count;
                if (materialCount > 0 && idxItem >= currentIdx && idxItem < currentIdx + materialCount)
                {
                    // The selected material's GetId2 is matched against GetId of each module's
                    // materials, whose positions start after that module's colors and textures.
                    int selectedId = _module.GetMaterialsList()[idxItem - currentIdx].GetId2();
                    foreach (OSLibModule module in libModules.GetStandardModuleList())
                    {
                        int index = module.GetColorsList().Count + module.GetTexturesList().Count;
                        foreach (OSLibMaterial color in module.GetMaterialsList())
                        {
                            if (color.GetId() == selectedId)
                            {
                                string type = color.GetMaterialType();
                                configuration[type] = index;
                                break;
                            }
                            index++;
                        }
                    }
                }

                // Applies the whole dictionary, including entries changed for other modules.
                objData.ApplyMaterialsConfiguration(configuration);
            }
        }

        public void DisplayObjectsMenu()
        {
            _ = PC.objObjInteraction.SelectedObject != null;
        }

        public int GetCurrentMaterial(int materialTypeIndex)
        {
            // Stays 0 when the index is out of range or the module type has no configuration
            // entry.
            int selected = 0;
            OSLibModules libModules = ConfiguredObj.GetComponent<ObjData>().ObjectModel.GetModules();
            int index = materialTypeIndex - 102;

            List<OSLibModule> modules = libModules.GetStandardModuleList();

            List<OSLibModule> modifiedModules = new List<OSLibModule>();



            // Same filters as SetUp and ExecuteMaterial, so materialTypeIndex - 102 points at the
            // same module as the button.
            for (int i = 0; i < modules.Count; i++)
            {
                if (modules[i].GetColorsList().Count + modules[i].GetTexturesList().Count + modules[i].GetMaterialsList().Count <= 0)
                    continue;
                if (modules[i].GetModuleType() != "margelle_1")
                {
                    modifiedModules.Add(modules[i]);
                }
                else
                {
                    if (ConfiguredObj.gameObject.GetComponent<SealMatBlocker>() == null)
                    {
                        modifiedModules.Add(modules[i]);
                    }
                }
            }

            if (index >= 0 && index < modifiedModules.Count)
            {
                OSLibModule module = modifiedModules[index];
                ObjData objData = ConfiguredObj.GetComponent<ObjData>();
                string moduleType = module.GetModuleType();

                if (objData.GetCurrentConfiguration().ContainsKey(moduleType))
                {
                    selected = objData.GetCurrentConfiguration()[moduleType];
                }
            }

            Debug.Log(string.Format("Returning selected: {0}, ModifiedCount: {1}, idx: {2}, Parameters: {3} ; {4}", selected, modifiedModules.Count, index, materialTypeIndex, 102));
            return selected;
        }

        #endregion
    }
}
