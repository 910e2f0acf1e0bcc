/*
 * Drives the pergola configuration panel. Opening slides the panel down from one panel-height
 * above and fades it in, records the object selected at that moment, and shows one function
 * sub-panel at a time through _openedFunction. Open shows the main controls. OpenFunction maps a
 * name to a sub-panel and opens the panel first if needed. The action button switches between the
 * main controls and the frame sub-panel. The expandable area's height is tweened to the open
 * sub-panel's preferred height or back to a fixed minimum, and each tween's completion sets
 * ModifyMode, which relabels the action button. Update closes everything once the recorded object
 * is gone.
 */
using System;
using DG.Tweening;
using Zalnorel.Global;
using Zalnorel.Utils;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using static Function_PergolaDesigner;
using Button = UnityEngine.UI.Button;
using Debug = UnityEngine.Debug;

namespace RentaRa.UI.Montage.Pergola
{
  public class PergolaDesigner : MonoBehaviour
  {
    [SerializeField] private Scriptables.UISettings uISettings;

    [SerializeField] private CanvasGroup canvasGroup;
    [SerializeField] private RectTransform rectTransform;
    /// <summary>
    /// Only its height is animated, between _minumumExpandablePanelHeight and the open sub-panel's
    /// preferred height; the x size delta is always tweened to 0.
    /// </summary>
    [SerializeField] private RectTransform rectExpandlable;

    [Header("Functions Holder")]
    [SerializeField] private PergolaDefaultMainControlsUI pergolaDefaultMainControls;
    
    [Space]
    [SerializeField] private PergolaStructureFrameUI pergolaStructureFrameUI;
    [SerializeField] private PergolaStructureBladeUI pergolaStructureBladeUI;
    [SerializeField] private PergolaStructureFeetUI pergolaStructureFeetUI;
    
    [Space] 
    [SerializeField] private PergolaAccessoryBlind pergolaAccessoryBlind;
    [SerializeField] private PergolaAccessoryGlass pergolaAccessoryGlass;
    [SerializeField] private PergolaAccessoryTrellised pergolaAccessoryTrellised;
    [SerializeField] private PergolaAccessoryFanLight pergolaAccessoryFanLight;
    [SerializeField] private PergolaAccessoryWindowBox pergolaAccessoryWindowBox;
    
    [Space] 
    [SerializeField] private PergolaLightingTubeSpot pergolaLightingTubeSpot;
    [SerializeField] private PergolaLightingStripLed pergolaLightingStripLed;
    [SerializeField] private PergolaLightingPeripheral pergolaLightingPeripheral;

    [Header("Top Info Text")] 
    [SerializeField] private TMP_Text textLeft;
    [SerializeField] private TMP_Text textMiddle;
    [SerializeField] private TMP_Text textRight;

    [Header("Modify-OK button")] 
    [SerializeField] private Button buttonAction;
    [SerializeField] private TMP_Text textButtonAction;

    [Header("Function Action Indicators")] 
    [SerializeField] private PergolaActionIndicators pergolaActionIndicators;
    
    /// <summary>
    /// The object selected when the panel opened; Update closes the panel as soon as this compares
    /// equal to null, which includes a destroyed Unity object.
    /// </summary>
    private GameObject _gameObjectToConfigure;

    private readonly UnityEngine.Localization.LocalizedStringTable _stringMontageTable = new UnityEngine.Localization.LocalizedStringTable("Montage");

    /// <summary>
    /// Written only through ModifyMode, and only by the completion callbacks of the expand and
    /// collapse tweens.
    /// </summary>
    private bool _modifyMode = false;
    private bool _isOpened = false;
    
    /// <summary>
    /// The sub-panel currently shown; Close sets it to null, and Open or OpenFunction hide the
    /// previous one before replacing it.
    /// </summary>
    private PergolaUIFunctionsBase _openedFunction = null;

    /// <summary>
    /// Collapsed height of the expandable area, also used as the expand target when no sub-panel is
    /// open.
    /// </summary>
    private readonly float _minumumExpandablePanelHeight = 88f;

    public PergolaStructureFrameUI PergolaStructureFrameUI => pergolaStructureFrameUI;
    public PergolaActionIndicators PergolaActionIndicators => pergolaActionIndicators;

    public bool ModifyMode
    {
      get => _modifyMode;
      set
      {
        _modifyMode = value;
        // The OK label shows while the area is expanded (ModifyMode true), and the Modify label
        // shows while it is collapsed.
        textButtonAction.text = _modifyMode ? _stringMontageTable.TryGetLocalizedValue(StaticStrings.ButtonOKMontage) : _stringMontageTable.TryGetLocalizedValue(StaticStrings.ButtonModify);
      }
    }

    public PergolaUIFunctionsBase OpenedFunction => _openedFunction;

    private void Awake()
    {
      // Because ModifyMode flips only when a size tween completes, a click during an expand or
      // collapse still takes the branch of the last completed one.
      buttonAction.onClick.AddListener(() =>
      {
        if (ModifyMode)
        {
          _openedFunction.SetVisibility(false);
          pergolaDefaultMainControls.SetVisibility(true);
          _openedFunction = pergolaDefaultMainControls;
          
          CollabseExpandableRect();
        }
        else
        {
          pergolaStructureFrameUI.SetVisibility(true);
          pergolaDefaultMainControls.SetVisibility(false);
          _openedFunction = pergolaStructureFrameUI;
          
          ExpandExpandableRect();
        }
      });
      
      // The panel starts invisible and ignores input until Open or OpenFunction runs.
      canvasGroup.alpha = 0.0f;
      canvasGroup.interactable = false;
      canvasGroup.blocksRaycasts = false;
    }

    private void Update()
    {
      // If no object was selected when the panel opened, _gameObjectToConfigure is null from the
      // start, so the panel closes again on the next frame.
      if (_isOpened == true && _gameObjectToConfigure == null)
      {
        SetVisibility(false);
      }
    }

    /// <summary>
    /// Left and right default to empty strings, so a call with only the middle text clears both
    /// side texts.
    /// </summary>
    public void SetHeaderText(string middle, string left = "", string right = "")
    {
      textMiddle.text = middle;
      textLeft.text = left;
      textRight.text = right;
    }

    public void SetRightText(string value)
    {
      textRight.text = value;
    }

    public void SetLeftText(string value)
    {
      textLeft.text = value;
    }

    public bool IsOpened()
    {
      return _isOpened;
    }

    public void SetVisibility(bool value)
    {
      if (value == true)
      {
        Open();
      }
      else
      {
        Close();
      }
    }

    /// <summary>
    /// Matching uses string.Equals, which is ordinal and case-sensitive. An unmatched name logs an
    /// error and returns without touching any panel state.
    /// </summary>
    public void OpenFunction(string functionName)
    {
      Debug.Log($"Opening function '{functionName}' from button");
      // Add if for new functions
      PergolaUIFunctionsBase functionBase = null;

      if (functionName.Equals(StaticStrings.PergolaFrame))
      {
        functionBase = pergolaStructureFrameUI;
      }
      else if (functionName.Equals(StaticStrings.PergolaBlade))
      {
        functionBase = pergolaStructureBladeUI;
      }
      else if (functionName.Equals(StaticStrings.PergolaFeet))
      {
        functionBase = pergolaStructureFeetUI;
      }
      else if (functionName.Equals(StaticStrings.PergolaTube))
      {
        // This name is recognised but maps to no panel, so functionBase stays null and the block
        // below is skipped; only the log happens.
        Debug.Log(functionName);
      }
      else if (functionName.Equals(StaticStrings.PergolaTubeSpot))
      {
        functionBase = pergolaLightingTubeSpot;
      }
      else if (functionName.Equals(StaticStrings.PergolaPeripheral))
      {
        functionBase = pergolaLightingPeripheral;
      }
      else if (functionName.Equals(StaticStrings.PergolaStripLed))
      {
        functionBase = pergolaLightingStripLed;
      }
      else if (functionName.Equals(StaticStrings.PergolaBlind))
      {
        functionBase = pergolaAccessoryBlind;
      }
      else if (functionName.Equals(StaticStrings.PergolaGlass))
      {
        functionBase = pergolaAccessoryGlass;
      }
      else if (functionName.Equals(StaticStrings.PergolaTrellised))
      {
        functionBase = pergolaAccessoryTrellised;
      }
      else if (functionName.Equals(StaticStrings.PergolaFanlight))
      {
        functionBase = pergolaAccessoryFanLight;
      }
      else if (functionName.Equals(StaticStrings.PergolaWindowBox))
      {
        functionBase = pergolaAccessoryWindowBox;
      }
      else
      {
        Debug.LogError($"Can not find menu '{functionName}'");
        return;
      }
      
      if (functionBase != null)
      {
        // Repeats Open's slide-and-fade when the designer is closed or inactive, but without
        // showing the main controls, so the requested sub-panel is the only one made visible.
        if (!_isOpened || !gameObject.activeInHierarchy)
        {
          gameObject.SetActive(true);

          canvasGroup.alpha = 0.0f;
          canvasGroup.blocksRaycasts = true;
          // Raises the panel by its own height so that the tween to y = 0 slides it into place.
          rectTransform.anchoredPosition = new Vector2(rectTransform.anchoredPosition.x, rectTransform.sizeDelta.y);
          _gameObjectToConfigure = PC.objObjInteraction.SelectedObject;
          _isOpened = true;
          rectTransform.DOAnchorPosY(0.0f, uISettings.AnimeTime);
          // Interaction is enabled only once the fade-in completes; raycasts are blocked during
          // the fade, but the controls do not respond yet.
          canvasGroup.DOFade(1.0f, uISettings.AnimeTime).OnComplete(() =>
          {
            canvasGroup.interactable = true;
          });

          CollabseExpandableRect();
        }
        
        if (_openedFunction != null)
        {
          _openedFunction.SetVisibility(false);
        }
        
        _openedFunction = functionBase;
        // The previous sub-panel was hidden above, so after this line only the requested one is
        // visible and the area expands to its LayoutElement.preferredHeight.
        _openedFunction.SetVisibility(true);

        ExpandExpandableRect();
      }
    }
    
    /// <summary>
    /// Unlike OpenFunction, this always ends with the main controls as the open sub-panel.
    /// </summary>
    public void Open()
    {
      gameObject.SetActive(true);
      
      canvasGroup.alpha = 0.0f;
      canvasGroup.blocksRaycasts = true;
      rectTransform.anchoredPosition = new Vector2(rectTransform.anchoredPosition.x, rectTransform.sizeDelta.y);
      
      _gameObjectToConfigure = PC.objObjInteraction.SelectedObject;
      _isOpened = true;
      
      rectTransform.DOAnchorPosY(0.0f, uISettings.AnimeTime);
      canvasGroup.DOFade(1.0f, uISettings.AnimeTime).OnComplete(() =>
      {
        canvasGroup.interactable = true;
      });

      CollabseExpandableRect();

      if (_openedFunction != null)
      {
        _openedFunction.SetVisibility(false);
      }

      _openedFunction = pergolaDefaultMainControls;
      _openedFunction.SetVisibility(true);
    }

    public void Close()
    {
      _isOpened = false;
      // Kills the running fade tweens without completing them, so a pending fade-in callback
      // cannot set interactable back to true after closing.
      canvasGroup.DOKill();
      canvasGroup.interactable = false;
      canvasGroup.blocksRaycasts = false;
      // Slides the panel back up by its own height, mirroring the opening motion.
      rectTransform.DOAnchorPosY(rectTransform.sizeDelta.y, uISettings.AnimeTime);
      canvasGroup.DOFade(0.0f, uISettings.AnimeTime);

      if (_openedFunction != null)
      {
        _openedFunction.SetVisibility(false);
      }

      _openedFunction = null;
      
      // The collapse tween sets ModifyMode to false when it finishes, which restores the Modify
      // label.
      CollabseExpandableRect();
      
      pergolaActionIndicators.SetVisibility(false);
    }

    public bool IsCursorOnUI()
    {
      // No camera is passed, which matches a Screen Space Overlay canvas.
      return RectTransformUtility.RectangleContainsScreenPoint(rectTransform, Input.mousePosition);
    }

    private void ExpandExpandableRect()
    {
      // Target height is the open sub-panel's preferred height, or the 88-unit minimum when none
      // is open. The OnComplete callback then sets ModifyMode to true.
      rectExpandlable.DOSizeDelta(
        new Vector2(0.0f,  _openedFunction == null ? _minumumExpandablePanelHeight : _openedFunction.GetPreferredHeight()), uISettings.AnimeTime).SetEase(Ease.InFlash).OnComplete(() =>
      {
        ModifyMode = true;
      });
    }
    
    private void CollabseExpandableRect()
    {
      rectExpandlable.DOSizeDelta(new Vector2(0.0f,  _minumumExpandablePanelHeight), uISettings.AnimeTime).SetEase(Ease.OutFlash).OnComplete(() =>
      {
        ModifyMode = false;
      });
    }
  }
}
