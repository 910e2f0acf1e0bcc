/*
 * Drives the tabbed map panel. Start fills the heading list, highlights tab 0, records the display
 * size, applies a canvas-scaler match and prepares the Tab_DP2 instance. Update polls the display
 * each frame and reapplies the match to both the main and the export scaler whenever the rendering
 * size changes. SwitchTab shows one tab object, takes its heading from dpTitles at the same index
 * and recolours the tab labels. A handler is attached to Tab_DP.OnShowPDF in Awake and detached in
 * OnDestroy.
 */
using RentaRa.Mode2d;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class Mode2D_mapCanvas : MonoBehaviour
{
    [SerializeField] private CanvasScaler canvasScaler = null;
    [SerializeField] private CanvasScaler exportCanvasScaler = null;

    [Space]
    [SerializeField] private GameObject[] tabsDP = null;
    [SerializeField] private Text[] tabsText = null;
    [SerializeField] private GameObject[] tabsUnderline = null;

    [Space]
    [SerializeField] private TMP_Text dpTitle = null;
    [SerializeField] private Button dp0Button = null;

    [Space]
    [SerializeField] private Tab_DP2 tab_DP2 = null;

    private int _lastScreenWidth, _lastScreenHeight;
    private int _lastTabOpened = 0;

    private static Color activeTextColor = new Color(1f, 1f, 1f);
    private static Color passiveTextColor = new Color(0.5058824f, 0.5372549f, 0.5882353f);

    /// <summary>
    /// Headings indexed by tab number, created in Start. Entries 0 and 1 start out equal, and entry
    /// 0 can be replaced through ChangeDp0Text.
    /// </summary>
    private List<string> dpTitles;

    private void Awake()
    {
        Tab_DP.OnShowPDF += RefreshTitle;
    }

    private void Start()
    {
        dpTitles = new List<string>
        {
            "DP1 - PLAN DE SITUATION",
            "DP1 - PLAN DE SITUATION",
            "DP2 - PLAN DE MASSE",
            "DP3 - PLAN DE COUPE",
            "DP6 - SIMULATION 3D",
            "DP7 - ENVIRONNEMENT PROCHE",
            "DP8 - ENVIRONNEMENT LOINTAIN"
        };
        ChangeColorOfTabs(0);

        _lastScreenWidth = Display.main.renderingWidth;
        _lastScreenHeight = Display.main.renderingHeight;
        OnScreenSizeChanged();

        tab_DP2.SetupInstance();
        tab_DP2.RefreshPool();
    }

    private void Update()
    {
        CheckScreenSizeChange();
    }

    /// <summary>
    /// Fires the button's click listeners as if the user had pressed it.
    /// </summary>
    public void InvokeDp0Button() => dp0Button.onClick?.Invoke();

    /// <summary>
    /// dpTitles exists only after Start has run, so this must not be called before then.
    /// </summary>
    public void ChangeDp0Text(string value)
    {
        dpTitles[0] = value;
        dpTitle.text = dpTitles[0];

    }

    private void CheckScreenSizeChange()
    {
        if (Display.main.renderingWidth != _lastScreenWidth || Display.main.renderingHeight != _lastScreenHeight)
        {
            _lastScreenWidth = Display.main.renderingWidth;
            _lastScreenHeight = Display.main.renderingHeight;
            OnScreenSizeChanged();
        }
    }

    private void OnScreenSizeChanged()
    {
        // 1920x1080 gives 1.78, a full height match (1). 1280x800 gives 1.6, a match of 0.75.
        // 1024x768 gives 1.33, a match of 0.5. An exact ratio of 1.42 falls through to 0.5. Ratios
        // of 0.5 or below go back to 1.
        float ratio = (float)_lastScreenWidth / (float)_lastScreenHeight;

        // In CanvasScaler, 0 matches width and 1 matches height, so wider screens scale by height.
        if (ratio >= 1.7f) //16:9
        {
            canvasScaler.matchWidthOrHeight = 1f;
            exportCanvasScaler.matchWidthOrHeight = 1f;
        }
        else if (ratio > 1.42f) // 16:10
        {
            canvasScaler.matchWidthOrHeight = 0.75f;
            exportCanvasScaler.matchWidthOrHeight = 0.75f;
        }
        else if (ratio > 1.1f) // Light 4:3
        {
            canvasScaler.matchWidthOrHeight = 0.5f;
            exportCanvasScaler.matchWidthOrHeight = 0.5f;
        }
        else if (ratio > 0.9f) // Square
        {
            canvasScaler.matchWidthOrHeight = 0.35f;
            exportCanvasScaler.matchWidthOrHeight = 0.35f;
        }
        else if (ratio > 0.5f) // Phone
        {
            canvasScaler.matchWidthOrHeight = 0.25f;
            exportCanvasScaler.matchWidthOrHeight = 0.25f;
        }
        else // Default
        {
            canvasScaler.matchWidthOrHeight = 1f;
            exportCanvasScaler.matchWidthOrHeight = 1f;
        }
    }

    private void RefreshTitle(int i)
    {
    }

    public void SwitchTab(int tabNumber)
    {
        // The zoom reset is for the tab being left, so it has to run before _lastTabOpened is
        // overwritten.
        if (_lastTabOpened == 2)
        {
            tab_DP2.ResetZoomMap();
        }

        _lastTabOpened = tabNumber;

        // tabsDP and dpTitles are indexed in parallel, so dpTitles needs an entry for every tab
        // object.
        for (int i = 0; i < tabsDP.Length; i++)
        {
            if (i == tabNumber)
            {
                tabsDP[i].SetActive(true);
                dpTitle.text = dpTitles[i];
            }
            else
            {
                tabsDP[i].SetActive(false);
            }
        }

        ChangeColorOfTabs(tabNumber);

        // Clears the UI selection so the clicked tab button does not stay in the selected state.
        EventSystem.current.SetSelectedGameObject(null);
    }

    private void ChangeColorOfTabs(int tabNumber)
    {
        // tabsUnderline is indexed in parallel with tabsText and needs at least as many entries.
        for (int i = 0; i < tabsText.Length; i++)
        {
            if (i == tabNumber)
            {
                tabsUnderline[i].SetActive(true);
                tabsText[i].color = activeTextColor;
            }
            else
            {
                tabsUnderline[i].SetActive(false);
                tabsText[i].color = passiveTextColor;
            }
        }
    }

    private void OnDestroy()
    {
        Tab_DP.OnShowPDF -= RefreshTitle;
    }
}
