/*
 * Base for the pergola designer's sub-panels. It fades a CanvasGroup in and out, and on Open it
 * reads the currently selected scene object and its FunctionConf_PergolaAutoFeet component,
 * exposed through FuncPAF. When changeObjectHighlight is set, opening switches the object's
 * Highlighter flashing off, and closing switches it back on and reinitializes its materials.
 * PergolaDesigner uses GetPreferredHeight as the target height of its expandable area.
 * GetObjectName builds a localized category path for an object.
 */
using DG.Tweening;
using HighlightingSystem;
using Zalnorel.Global;
using UnityEngine;
using UnityEngine.Localization;
using UnityEngine.Localization.Tables;
using UnityEngine.UI;

namespace RentaRa.UI.Montage.Pergola
{
  public class PergolaUIFunctionsBase : MonoBehaviour
  {
    [SerializeField] protected Scriptables.UISettings uISettings;

    [SerializeField] protected CanvasGroup canvasGroup;
    [SerializeField] protected RectTransform rectTransform;
    /// <summary>
    /// Its preferredHeight is the height the designer's expandable area expands to while this panel
    /// is open.
    /// </summary>
    [SerializeField] protected LayoutElement layoutElement;
    [SerializeField] protected PergolaDesigner pergolaDesigner;
    
    protected readonly LocalizedStringTable stringTable = new LocalizedStringTable("Montage");
    
    [SerializeField] protected bool changeObjectHighlight = true;
    
    protected bool isOpened = false;
    protected GameObject GameObjectToConfigure;
    public LayoutElement LayoutElement => layoutElement;
    
    /// <summary>
    /// Assigned in Open from the selected object; FuncPAF casts it and yields null when it is not a
    /// FunctionConf_PergolaAutoFeet.
    /// </summary>
    public Function_OS3D FunctionToConfigure { get; set; }

    public FunctionConf_PergolaAutoFeet FuncPAF => FunctionToConfigure as FunctionConf_PergolaAutoFeet;
    
    public virtual void SelectSubObject()
    {
      Debug.Log("Select sub object not implemented");
    }

    public float GetPreferredHeight()
    {
      return layoutElement.preferredHeight;
    }

    public virtual bool IsOpened()
    {
      return isOpened;
    }

    public virtual void SetVisibility(bool value)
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
    /// With no selected object this logs and returns before any visibility change, so isOpened,
    /// FunctionToConfigure and the canvas group keep their previous state.
    /// </summary>
    public virtual void Open()
    {
      GameObjectToConfigure = PC.objObjInteraction.SelectedObject;

      if (GameObjectToConfigure == null)
      {
        Debug.LogError("No selected game object for pergola designer");
        return;
      }

      FunctionToConfigure = GameObjectToConfigure != null ? GameObjectToConfigure.GetComponent<FunctionConf_PergolaAutoFeet>() : null;
      
      gameObject.SetActive(true);
      
      canvasGroup.alpha = 0.0f;
      canvasGroup.blocksRaycasts = true;
      isOpened = true;

      // As in the designer, interaction waits for the fade-in to complete.
      canvasGroup.DOFade(1.0f, uISettings.AnimeTime).OnComplete(() =>
      {
        canvasGroup.interactable = true;
      });

      if (changeObjectHighlight && FuncPAF != null)
      {
        var highlighter = FuncPAF.GetComponent<Highlighter>();

        if (highlighter != null && highlighter.isActiveAndEnabled)
        {
          highlighter.FlashingOff();
        }
      }
    }

    public virtual void Close()
    {
      isOpened = false;
      // Kills the running fade without completing it, so a pending fade-in callback cannot
      // re-enable interaction on a closed panel.
      canvasGroup.DOKill();
      canvasGroup.interactable = false;
      canvasGroup.blocksRaycasts = false;
      canvasGroup.DOFade(0.0f, uISettings.AnimeTime);
      
      // FuncPAF still refers to the component found at the last Open; a destroyed component
      // compares equal to null under Unity's equality, so the highlight step is skipped then.
      if (changeObjectHighlight && FuncPAF != null)
      {
        var highlighter = FuncPAF.GetComponent<Highlighter>();

        if (highlighter != null && highlighter.isActiveAndEnabled)
        {
          highlighter.FlashingOn();
          highlighter.ReinitMaterials();
        }
      }
    }

    public virtual bool IsCursorOnUI()
    {
      return RectTransformUtility.RectangleContainsScreenPoint(rectTransform, Input.mousePosition);
    }
    
    public virtual void OnColorButtonPressed() {}

    /// <summary>
    /// Builds "category / … / name" in the language stored under the "language" PlayerPrefs key.
    /// The chain of categories is walked upward, but the topmost one is left out. Example: a model
    /// "Blade" in category A, whose parent is B, whose parent is a root gives "B / A / Blade".
    /// Returns an empty string when the object, its ObjData, the model or its text is missing.
    /// </summary>
    protected string GetObjectName(GameObject go)
    {
        if (go != null)
        {
            var lang = PlayerPrefs.GetString("language");
            ObjData objData = go.GetComponent<ObjData>();
            var model = objData != null ? objData.ObjectModel : null;
            var name = model != null ? model.GetText(lang) : "";

            if (!string.IsNullOrEmpty(name))
            {
                var path = name;

                var category = model.GetCategory();
                while (category != null && category.GetParentCategory() != null)
                {
                    path = category.GetText(lang) + " / " + path;
                    category = category.GetParentCategory();
                }

                return path;
            }
        }
        else
        {
            return "";
        }

        return "";
    }
  }
}
