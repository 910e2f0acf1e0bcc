/*
 * Builds a grid of color swatch buttons, instantiating one PergolaItemButton per PergolaColorData
 * entry under contentParent, and tracks a single selected button. Clicking a button moves the
 * selection mark to it and then calls OnColorButtonPressed on the function panel passed to SetUp.
 * _lastSelectedID remembers the last selected ID, so GetSelectedID can still answer after
 * ClearButtons drops the selected button.
 */
using System.Collections.Generic;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using static Function_PergolaDesigner;
using Image = UnityEngine.UI.Image;

namespace RentaRa.UI.Montage.Pergola
{
  public class PergolaGridColorChart : MonoBehaviour
  {
    [SerializeField] private Transform contentParent;
    [SerializeField] private PergolaItemButton itemPrefab;
    
    /// <summary>
    /// Buttons in creation order, so a position here matches the position of its entry in the
    /// colorData list; SetSelectedIndex relies on this.
    /// </summary>
    private List<PergolaItemButton> items = new List<PergolaItemButton>();
    private PergolaItemButton _selectedButton;
    
    /// <summary>
    /// -1 means no ID has been selected yet.
    /// </summary>
    private int _lastSelectedID = -1;

    /// <summary>
    /// Rebuilds the grid from scratch. selectedIndex is compared with button IDs, not list
    /// positions. If no ID matches, FirstOrDefault yields null, SwitchSelectedButton ignores it,
    /// and nothing is marked.
    /// </summary>
    public void SetUp(List<PergolaColorData> colorData, PergolaUIFunctionsBase function, int selectedIndex = -1)
    {
      ClearButtons();
      
      foreach (var newColorData in colorData)
      {
        var newButton = Instantiate(itemPrefab, contentParent);
        newButton.SetUp(newColorData.Thumbnail, newColorData.ID,newColorData.Title);
        items.Add(newButton);

        newButton.Button.onClick.AddListener(() =>
        {
          SwitchSelectedButton(newButton);

          function.OnColorButtonPressed();
        });
      }

      Debug.Log($"Setting selected index {selectedIndex}");
      if (selectedIndex != -1)
      {
        SwitchSelectedButton(items.FirstOrDefault(item => item.GetID() == selectedIndex));
      }
    }

    public bool IsIdPresent(int id)
    {
      foreach (var item in items)
      {
        if(item.GetID() == id)
          return true;
      }

      return false;
    }
    
    public int GetSelectedID()
    {
      // With nothing selected, the remembered ID is returned. For example, after ClearButtons this
      // still returns the ID that was selected before the clear.
      _lastSelectedID = _selectedButton == null ? _lastSelectedID : _selectedButton.GetID();
      return _lastSelectedID;
    }

    public void SetSelectedIndex(int index)
    {
      if (_selectedButton != null)
      {
        _selectedButton.DeSelectMark();
      }

      // index is a list position; a value outside 0..items.Count-1 throws
      // ArgumentOutOfRangeException after the old mark was already removed.
      _selectedButton = items[index];
      _selectedButton.MarkSelected();
      _lastSelectedID = _selectedButton.GetID();
    }
    
    /// <summary>
    /// Clears any current selection and resets _lastSelectedID to -1 first, so an ID with no
    /// matching button leaves nothing selected. If several buttons share the ID, each is marked and
    /// the last one becomes _selectedButton.
    /// </summary>
    public void SetSelectedID(int id)
    {
      if (_selectedButton != null)
      {
        _selectedButton.DeSelectMark();
        _selectedButton = null;
        _lastSelectedID = -1;
      }

      foreach (var item in items)
      {
        if (item.GetID() == id)
        {
          _selectedButton = item;
          _selectedButton.MarkSelected();
          _lastSelectedID = _selectedButton.GetID();
        }
      }
    }
    
    /// <summary>
    /// Destroy takes effect at the end of the frame, while the list and the selection reference are
    /// cleared immediately; _lastSelectedID is kept.
    /// </summary>
    public void ClearButtons()
    {
      foreach (var button in items)
      {
        Destroy(button.gameObject);
      }
      
      items.Clear();
      _selectedButton = null;
    }

    private void SwitchSelectedButton(PergolaItemButton newButton)
    {
      if (newButton == null)
        return;
      
      if (_selectedButton != null)
      {
        _selectedButton.DeSelectMark();
      }

      _selectedButton = newButton;
      _selectedButton.MarkSelected();
      _lastSelectedID = _selectedButton.GetID();
    }
  }
}
