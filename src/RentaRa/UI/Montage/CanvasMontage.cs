/*
 * Acts as the hub of the montage canvas and exposes its child panels to other code. Start wires
 * the help, quick save, day-night, left-menu and right-menu buttons. Static events subscribed in
 * OnEnable keep the shared buttons holder in step with object selection and pool design. Each side
 * menu hides its own button while it is open, and two flags record which side menus are open. Each
 * frame the quick save button is shown only while a quick save project path is set. Opened IMenuUI
 * panels can be recorded and closed together.
 */
using DG.Tweening;
using RentaRa.Scriptables;
using RentaRa.UI.Montage;
using RentaRa.UI.Montage.Pergola;
using Zalnorel.Managers;
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using UnityEngine.Localization;
using UnityEngine.Localization.Tables;
using UnityEngine.UI;

namespace RentaRa.UI.Montage
{
    public class CanvasMontage : MonoBehaviour
    {
        [SerializeField] private Canvas canvas;
        [SerializeField] private GameObject uiBlockerObject;

        [Header("Modals")]
        [SerializeField] private InGameHelpPanel inGameHelpPanel;
        [SerializeField] private InteractionMenu interactionMenu;
        [SerializeField] private ConfigurationMenu configurationMenu;
        [SerializeField] private ObjectManipulationPanel objectManipulationPanel;
        [SerializeField] private ShowHideObjects showHideObjects;
        [SerializeField] private PergolaDesigner pergolaDesigner;
        [SerializeField] private AdjustingLightUI adjustingLightUI;
        [SerializeField] private PoolResizeUIPanel poolResizeUIPanel;
        [SerializeField] private AnimationControllerSliderUI animationControllerSliderUI;
        [SerializeField] private SurfaceDesignerPanel surfaceDesignerPanel;
        [SerializeField] private PoolDesignerUI poolDesignerUI;
        
        [Header("Notify Object")]
        [SerializeField] private HeaderNotification headerNotification;

        [Header("Auto save")]
        [SerializeField] private GameObject autoSaveIndicator;

        [Header("Buttons holder")]
        [SerializeField] private CanvasGroup buttonsHolder;
        [SerializeField] private Button helpButton;
        [SerializeField] private Button saveButton;
   
        [Header("Day night button")]
        [SerializeField] private Button dayNightButton;
        [SerializeField] private Image dayNightImage;
        [SerializeField] private Sprite dayIcon;
        [SerializeField] private Sprite nightIcon;
        [SerializeField] private Sprite dayNightIcon;

        [Header("Right menu")]
        [SerializeField] private RightMenuHolderMontage rightMenuHolderMontage;
        [SerializeField] public Button rightMenuButton;

        [Header("Left Menu")]
        [SerializeField] private LeftMenuHolderMontage leftMenuHolderMontage;
        [SerializeField] private ObjectsMenuMontage objectsMenuMontage;
        [SerializeField] public Button leftMenuButton;

        [Header("Mode 2D")]
        [SerializeField] private Button mode2DButton;

        public ObjectManipulationPanel ObjectManipulationPanel => objectManipulationPanel;

        public ConfigurationMenu ConfigurationMenu => configurationMenu;
        public InteractionMenu InteractionMenu => interactionMenu;

        public RightMenuHolderMontage RightMenuHolderMontage => rightMenuHolderMontage;
        public LeftMenuHolderMontage LeftMenuHolderMontage => leftMenuHolderMontage;
        public ObjectsMenuMontage ObjectsMenuMontage => objectsMenuMontage;
        public ShowHideObjects ShowHideObjects => showHideObjects;
        public PergolaDesigner PergolaDesigner => pergolaDesigner;
        public AdjustingLightUI AdjustingLightUI => adjustingLightUI;
        public PoolResizeUIPanel PoolResizeUIPanel => poolResizeUIPanel;
        public AnimationControllerSliderUI AnimationControllerSliderUI => animationControllerSliderUI;
        public SurfaceDesignerPanel SurfaceDesignerPanel => surfaceDesignerPanel;
        public PoolDesignerUI PoolDesignerUI => poolDesignerUI;
        public HeaderNotification HeaderNotification => headerNotification;
        public GameObject AutoSaveIndicator => autoSaveIndicator;
        public Button Mode2DButton => mode2DButton;

        /// <summary>
        /// Holds the menus reported open through AddOpenedMenu. AddOpenedMenu and RemoveOpenedMenu
        /// keep each menu in the list at most once, and CloseOpenedMenus closes them all and
        /// empties the list.
        /// </summary>
        private List<IMenuUI> _openedMenuItems = new List<IMenuUI>();

        private readonly LocalizedStringTable _stringMainMenuTable = new LocalizedStringTable("MainMenu");

        private bool _isRightMenuOpened = false;
        private bool _isLeftMenuOpened = false;

        private void OnEnable()
        {
            // These are static events. Subscribing here and unsubscribing in OnDisable stops a
            // disabled canvas from reacting to them and from being held by them.
            UsefullEvents.NightMode += SetNightMode;
            ObjInteraction.OnObjectSelect += ObjInteraction_OnObjectSelect;
            PoolDesignerUI.OnPoolDesign += OnPoolDesignEvent;
        }

        private void OnDisable()
        {
            UsefullEvents.NightMode -= SetNightMode;
            ObjInteraction.OnObjectSelect -= ObjInteraction_OnObjectSelect;
            PoolDesignerUI.OnPoolDesign -= OnPoolDesignEvent;
        }

        private void Start()
        {
            rightMenuButton.onClick.AddListener(() =>
            {
                OnRightEditButtonPressed();
            });
            leftMenuButton.onClick.AddListener(() =>
            {
                OnLeftEditButtonPressed();
            });

            helpButton.onClick.AddListener(() =>
            {
                inGameHelpPanel.Show();
            });

            saveButton.onClick.AddListener(() =>
            {
                // The save name is the project path's file name without its extension; for
                // example, projects/garden.json gives garden.
                var sceneName = Path.GetFileNameWithoutExtension(Zalnorel.Global.PC.objMontage.m_quicksave_project);
                Debug.Log($"Doing quick save: {sceneName}");
                // The save runs as a coroutine on this component, so it keeps going across frames
                // only while this GameObject stays active.
                StartCoroutine(Zalnorel.Global.PC.objMontage.SaveInGame(sceneName, false));
            });

            dayNightButton.onClick.AddListener(() =>
            {
                // Enum values come back sorted by underlying value, and the current mode's
                // position in that array picks the next mode.
                var currentDayNightMode = (DayNightModeEnum[])System.Enum.GetValues(typeof(DayNightModeEnum));
                var currentIndex = System.Array.IndexOf(currentDayNightMode, Zalnorel.Global.PC.objMontage.GetSM().DayNightMode);
                
                Debug.Log($"Current index: {currentIndex} : {currentDayNightMode[currentIndex]}");

                // Steps one position and wraps after the third entry: index 2 gives (2 + 1) % 3 =
                // 0, back to the first value.
                int nextIndex = (currentIndex + 1) % 3; 
               
                // The event fires before the stored mode changes. SetNightMode, which is
                // subscribed to it, swaps the icon, and the switch below sets it again from the
                // stored mode.
                UsefullEvents.FireNightMode(currentDayNightMode[nextIndex]);
                Zalnorel.Global.PC.objMontage.GetSM().DayNightMode = currentDayNightMode[nextIndex];

                var isNight = Zalnorel.Global.PC.objMontage.GetSM().DayNightMode;

                switch (isNight)
                {
                    case DayNightModeEnum.Day:
                        dayNightImage.sprite = dayIcon;
                        break;
                    case DayNightModeEnum.ModelsNightOnly:
                        dayNightImage.sprite = dayNightIcon;
                        break;
                    case DayNightModeEnum.Night:
                        dayNightImage.sprite = nightIcon;
                        break;
                }
            });

            SetUiBlockerState(false);
        }

        private void Update()
        {
            // Checked every frame, so the save button appears as soon as a quick save project path
            // is set and disappears when the path is null or empty.
            var hasProject = !string.IsNullOrEmpty(Zalnorel.Global.PC.objMontage.m_quicksave_project);
            saveButton.gameObject.SetActive(hasProject);
        }

        public void SetUiBlockerState(bool isBocked)
        {
            uiBlockerObject.SetActive(isBocked);
        }

        public void SetVisibility(bool value)
        {
            // Only the Canvas component is toggled, so the GameObject and its scripts, including
            // Update, keep running while hidden.
            canvas.enabled = value;
            Debug.Log($"Canvas montage enabled: {canvas.enabled}");
        }

        public void OpenSceneTiltSettings()
        {
            // Invoking the click runs the same path as a user press, OnRightEditButtonPressed. It
            // then switches the right menu to its 3D section and presses the tilt button of the
            // first SideMenu3D found in the scene.
            rightMenuButton.onClick?.Invoke();
            rightMenuHolderMontage.Show3DMenu();
            GameObject.FindFirstObjectByType<SideMenu3D>().OnTiltButtonPressed();
        }

        public void ShowButtonsHolder()
        {
            // While a surface is being configured or a pool is being designed, the holder stays
            // hidden even when no object is selected.
            if (Zalnorel.Global.PC.ObjSurfaceDesignerUI.SurfaceToConfigure != null ||
                Zalnorel.Global.PC.DesigningPool)
                return;
            
            ShowHideObjects.ShowSwitcher();

            buttonsHolder.interactable = true;
            // Fades over a fixed 0.25 s. Interactable is set at once rather than after the fade,
            // and HideButtonsHolder does the same in reverse.
            buttonsHolder.DOFade(1.0f, 0.25f);
        }
        
        public void HideButtonsHolder()
        {
            ShowHideObjects.HideSwitcher();
            buttonsHolder.interactable = false;
            buttonsHolder.DOFade(0.0f, 0.25f);
        }

        public void AddOpenedMenu(IMenuUI menu)
        {
            // Skips duplicates so that CloseOpenedMenus closes each menu only once.
            if (!_openedMenuItems.Contains(menu))
            {
                _openedMenuItems.Add(menu);
            }
        }
        
        public void RemoveOpenedMenu(IMenuUI menu)
        {
            if (_openedMenuItems.Contains(menu))
            {
                _openedMenuItems.Remove(menu);
            }
        }

        public void EnableRightMenuButton()
        {
            rightMenuButton.gameObject.SetActive(true);
        }
        
        public void EnableLeftMenuButton()
        {
            leftMenuButton.gameObject.SetActive(true);
        }

        public void DisableLeftMenuButton()
        {
            leftMenuButton.gameObject.SetActive(false);
        }
        
        public void OnRightEditButtonPressed()
        {
            // Clears the right holder's record of opened menus before opening it. It then hides
            // the button so it cannot be pressed while the menu is open; HideRightMenu brings it
            // back.
            rightMenuHolderMontage.ClearOpenedMenusAction();
            
            rightMenuButton.gameObject.SetActive(false);
            rightMenuHolderMontage.Open();
            
            _isRightMenuOpened = true;
        }
        
        public void OnLeftEditButtonPressed()
        {
            // The show-hide switcher is hidden while the left menu is open and shown again in
            // HideLeftMenu.
            ShowHideObjects.HideSwitcher();

            leftMenuButton.gameObject.SetActive(false);
            leftMenuHolderMontage.SetVisibility(true);
            
            _isLeftMenuOpened = true;
        }
        
        public void HideLeftMenu()
        {
            ShowHideObjects.ShowSwitcher();

            leftMenuButton.gameObject.SetActive(true);
            leftMenuHolderMontage.SetVisibility(false);
           
            // Closing the left menu also closes the objects menu if it was left open.
            if (objectsMenuMontage.IsOpened())
            {
                objectsMenuMontage.Close();
            }
            
            _isLeftMenuOpened = false;
        }

        public void HideRightMenu()
        {
            rightMenuButton.gameObject.SetActive(true);
            rightMenuHolderMontage.Close();
            
            _isRightMenuOpened = false;
        }

        private void ObjInteraction_OnObjectSelect()
        {
            // The holder shows only when no object is selected; selecting an object hides it.
            UpdateMainHolder(Zalnorel.Global.PC.objObjInteraction.SelectedObject == null);
        }
        
        private void OnPoolDesignEvent(bool isDesigning)
        {
            // Starting a pool design hides the holder, and ending it asks to show the holder,
            // still subject to the guard in ShowButtonsHolder.
            UpdateMainHolder(!isDesigning);
        }
        
        private void UpdateMainHolder(bool show)
        {
            if (show)
            {
                ShowButtonsHolder();
            }
            else
            {
                HideButtonsHolder();
            }
        }
           
        /// <summary>
        /// Sets the icon for each mode; any value not listed leaves the sprite unchanged.
        /// </summary>
        private void SetNightMode(DayNightModeEnum isNight)
        {
            switch (isNight)
            {
                case DayNightModeEnum.Day:
                    dayNightImage.sprite = dayIcon;
                    break;
                case DayNightModeEnum.ModelsNightOnly:
                    dayNightImage.sprite = dayNightIcon;
                    break;
                case DayNightModeEnum.Night:
                    dayNightImage.sprite = nightIcon;
                    break;
            }
        }
        
        /// <summary>
        /// Closes only the side menus whose flags say they are open, clears those flags and brings
        /// back their buttons, then closes the objects menu if it is open. Unlike HideLeftMenu, it
        /// does not show the switcher again.
        /// </summary>
        private void HideOpenPanels()
        {
            if (_isRightMenuOpened)
            {
                _isRightMenuOpened = false;
                rightMenuHolderMontage.Close();
                rightMenuButton.gameObject.SetActive(true);
            }

            if (_isLeftMenuOpened)
            {
                _isLeftMenuOpened = false;
                leftMenuHolderMontage.SetVisibility(false);
                leftMenuButton.gameObject.SetActive(true);

            }

            if (objectsMenuMontage.IsOpened())
            {
                objectsMenuMontage.Close();
            }
        }

        private void CloseOpenedMenus()
        {
            // Closes each recorded menu in the order it was added, then empties the list.
            foreach (var menuUI in _openedMenuItems)
            {
                menuUI.Close();
            }

            _openedMenuItems.Clear();
        }
    }
}
