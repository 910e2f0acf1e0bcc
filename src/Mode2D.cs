/*
 * Controller of the 2D mode (the DP building-permit pages). The montage's 2D button opens it: the
 * pools of the scene are first exported for the mass plan (ExportDPManager.ExportForMode2d, top view
 * and sizes under persistentDataPath/mode2d), then the montage UI is hidden, the 2D pages are shown
 * and OnOpenMode2D is raised (SaveLoadDataController reloads the autosave). The quit button of the
 * 2D pages (QuitButtonController) closes it: OnQuitMode2D is raised while the pages still exist
 * (autosave), then the pages are hidden and the montage UI comes back.
 * It also keeps the montage objects that have a 2D representation (pools, pergolas, shelters),
 * registered by ObjInstanciation, and the reference resolution of the 2D canvases.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Text;
using RentaRa.UI.Montage;
using UnityEngine;

public class Mode2D : MonoBehaviour
{
    public static Mode2D Instance { get; private set; }

    public static event Action OnOpenMode2D;
    public static event Action OnQuitMode2D;

    /// <summary>
    /// Reference resolution of the 2D canvases' CanvasScaler; screen pixels are multiplied by
    /// referenceResolution / camera pixel size to get canvas units.
    /// </summary>
    public Vector2 referenceResolution = new Vector2(1920f, 1080f);
    public Tab_DP1 tabSituation;
    public Tab_DP2 tabMasse;

    [SerializeField] private GameObject mode2DRoot;
    [SerializeField] private GameObject[] hiddenInMode2D;
    [SerializeField] private CanvasMontage canvasMontage;

    private readonly List<Transform> _objects = new List<Transform>();

    public bool Mode2DState { get; private set; }

    private void Awake()
    {
        Instance = this;
        Zalnorel.Global.PC.objMode2d = this;
    }

    private void OnEnable()
    {
        QuitButtonController.OnQuitMode2D += QuitMode2D;
    }

    private void OnDisable()
    {
        QuitButtonController.OnQuitMode2D -= QuitMode2D;
    }

    private void Start()
    {
        if (canvasMontage == null)
        {
            canvasMontage = FindObjectOfType<CanvasMontage>();
        }

        if (canvasMontage != null && canvasMontage.Mode2DButton != null)
        {
            canvasMontage.Mode2DButton.onClick.AddListener(OpenMode2D);
        }
    }

    private void OnDestroy()
    {
        if (Instance == this)
        {
            Instance = null;
        }
        if (Zalnorel.Global.PC.objMode2d == this)
        {
            Zalnorel.Global.PC.objMode2d = null;
        }
    }

    public void OpenMode2D()
    {
        if (Mode2DState)
        {
            return;
        }

        StartCoroutine(OpenMode2DRoutine());
    }

    private IEnumerator OpenMode2DRoutine()
    {
        Mode2DState = true;

        _objects.RemoveAll(obj => obj == null);
        if (_objects.Exists(IsPool) && ExportDPManager.Instance != null)
        {
            yield return ExportDPManager.Instance.StartCoroutine(ExportDPManager.Instance.ExportForMode2d());
        }

        SetMontageUiVisible(false);
        if (mode2DRoot != null)
        {
            mode2DRoot.SetActive(true);
        }

        OnOpenMode2D?.Invoke();
    }

    public void QuitMode2D()
    {
        if (!Mode2DState)
        {
            return;
        }

        OnQuitMode2D?.Invoke();

        if (mode2DRoot != null)
        {
            mode2DRoot.SetActive(false);
        }
        SetMontageUiVisible(true);

        Mode2DState = false;
    }

    public void AddObj(Transform obj)
    {
        if (obj != null && !_objects.Contains(obj))
        {
            _objects.Add(obj);
        }
    }

    public void RemoveObj(Transform obj)
    {
        _objects.Remove(obj);
    }

    /// <summary>
    /// Reads the first number written in a text such as "12,5" or "-3.75m": an optional sign,
    /// digits and one decimal separator ('.' or ','). Returns 0 when the text holds no number.
    /// </summary>
    public float TakeFloatFromString(string text)
    {
        if (string.IsNullOrEmpty(text))
        {
            return 0f;
        }

        StringBuilder number = new StringBuilder();
        bool hasSeparator = false;
        bool hasDigit = false;

        foreach (char c in text.Trim())
        {
            if (char.IsDigit(c))
            {
                number.Append(c);
                hasDigit = true;
            }
            else if ((c == '-' || c == '+') && number.Length == 0)
            {
                number.Append(c);
            }
            else if ((c == '.' || c == ',') && !hasSeparator)
            {
                hasSeparator = true;
                number.Append('.');
            }
            else if (hasDigit)
            {
                break;
            }
            else
            {
                number.Clear();
                hasSeparator = false;
            }
        }

        float value;
        if (hasDigit && float.TryParse(number.ToString(), NumberStyles.Float, CultureInfo.InvariantCulture, out value))
        {
            return value;
        }
        return 0f;
    }

    private void SetMontageUiVisible(bool visible)
    {
        if (hiddenInMode2D == null)
        {
            return;
        }

        foreach (GameObject obj in hiddenInMode2D)
        {
            if (obj != null)
            {
                obj.SetActive(visible);
            }
        }
    }

    private static bool IsPool(Transform obj)
    {
        ObjData objData = obj.GetComponent<ObjData>();
        return objData != null && objData.ObjectModel != null && objData.ObjectModel.GetObjectType() == "pool";
    }
}
