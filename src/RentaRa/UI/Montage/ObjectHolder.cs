/*
 * A menu button that shows the thumbnail and localized name of one library entry (an object,
 * color, texture or material) and wires a click handler that depends on which SetUp overload is
 * called. The object overload pads the index list to four entries and, on click, either swaps the
 * currently selected object or adds a new one through the montage manager, then hides the left
 * menu. The color, texture and material overloads report this holder's sibling index minus one to
 * the configuration menu and to the objects menu. SetSelected only toggles the highlight frame and
 * flag.
 */
using System.Collections.Generic;
using RentaRa.Managers;
using Zalnorel.Global;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace RentaRa.UI.Montage
{
    /// <summary>
    /// Asset Button on menu
    /// </summary>
    public class ObjectHolder : MonoBehaviour
    {
        #region slideShowRegion
    
        [SerializeField] protected RawImage itemImage; // Image element in prefab
        [SerializeField] protected TMP_Text nameText; // Name element in prefab
        [SerializeField] protected GameObject selectedFrame;
        [Space]
        [SerializeField] protected Button button; // Main element in Prefab
        [SerializeField] protected RectTransform rectTransform;
    
        /// <summary>
        /// Only the field matching the SetUp overload that was called gets assigned; the others
        /// stay null.
        /// </summary>
        protected OSLibObject _oSLibObject; // Mettadata containing infos
        protected OSLibColor _oSLibColor; // Mettadata containing infos
        protected OSLibTexture _oSLibTexture; // Mettadata containing infos
        protected OSLibMaterial _oSLibMaterial; // Mettadata containing infos
        protected bool _IsSelected;
        /// <summary>
        /// SetupList appends four entries per call, and the object click handler reads positions 0
        /// to 3.
        /// </summary>
        protected List<int> _indexesList = new();
    
        /// <summary>
        /// Change the holder infos
        /// </summary>
        /// <param name="oSLibObject"> MetaData </param>
        public void SetUp(OSLibObject oSLibObject, List<int> indexesList, string lang = "en")
        {
            // Padding runs first so the handler can always read four indexes: passing [2, 5]
            // stores [2, 5, -1, -1].
            SetupList(indexesList);

            _oSLibObject = oSLibObject;
            itemImage.texture = _oSLibObject.GetThumbnail().CheckTextureIsNull();
            nameText.text = _oSLibObject.GetText(lang);
        
            // The swapping state is read when the button is clicked, not when the holder is set
            // up.
            button.onClick.AddListener(() => {
                if(PC.objObjInteraction.IsSwapping)
                {
                    // The swap coroutine is started on this holder, so in Unity it runs only while
                    // this holder's GameObject stays alive and active.
                    StartCoroutine(MontageManager.Instance.objInstanciation.SwapObject(PC.objObjInteraction.ReferenceObjectPos, _oSLibObject, PC.objObjInteraction.SelectedObject, _indexesList[0],_indexesList[1],_indexesList[2],_indexesList[3], false));
                }
                else
                {
                    MontageManager.Instance.objInstanciation.AddObject(_oSLibObject, _indexesList[0], _indexesList[1], _indexesList[2], _indexesList[3]);
                }

                // The left menu is hidden in both branches, after the swap is started or the
                // object is added.
                MontageManager.Instance.CanvasMontage.HideLeftMenu();
            });
        }
    
        public void SetUp(OSLibColor oSLibColor, string lang = "en")
        {
            _oSLibColor = oSLibColor;
            itemImage.texture = _oSLibColor.GetThumbnail().CheckTextureIsNull();
            nameText.text = _oSLibColor.GetText(lang);
        
            button.onClick.AddListener(() => {
                // Subtracting one skips the parent's first child: a holder at sibling index 3
                // selects entry 2 in both menus.
                MontageManager.Instance.CanvasMontage.ConfigurationMenu.ApplyNewMaterialSelectionIndex(transform.GetSiblingIndex() - 1);
                MontageManager.Instance.CanvasMontage.ObjectsMenuMontage.ChangeSelectedTo(transform.GetSiblingIndex() - 1) ;
            });
        }
    
        public void SetUp(OSLibTexture oSLibTexture, string lang = "en")
        {
            _oSLibTexture = oSLibTexture;
            itemImage.texture = _oSLibTexture.GetThumbnail().CheckTextureIsNull();
            nameText.text = _oSLibTexture.GetText(lang);
        
            button.onClick.AddListener(() => {
                MontageManager.Instance.CanvasMontage.ConfigurationMenu.ApplyNewMaterialSelectionIndex(transform.GetSiblingIndex() - 1);
                MontageManager.Instance.CanvasMontage.ObjectsMenuMontage.ChangeSelectedTo(transform.GetSiblingIndex() - 1);
            });
        }
    
        public void SetUp(OSLibMaterial OSLibMaterial, string lang = "en")
        {
            _oSLibMaterial = OSLibMaterial;
            itemImage.texture = _oSLibMaterial.GetThumbnail().CheckTextureIsNull();
            // Material names also have empty lines stripped, unlike object, color and texture
            // names.
            nameText.text = _oSLibMaterial.GetText(lang).RemoveEmptyLinesFromString();
        
            button.onClick.AddListener(() => {
                MontageManager.Instance.CanvasMontage.ConfigurationMenu.ApplyNewMaterialSelectionIndex(transform.GetSiblingIndex() - 1);
                MontageManager.Instance.CanvasMontage.ObjectsMenuMontage.ChangeSelectedTo(transform.GetSiblingIndex() - 1);
            });
        }

        public void SetSelected(bool isSelected)
        {
            _IsSelected = isSelected;
            selectedFrame.SetActive(_IsSelected);
        }
    
        #endregion

        /// <summary>
        /// Copies at most the first four indexes and fills the missing ones with -1: [7, 1, 4, 9,
        /// 3] becomes [7, 1, 4, 9], while an empty list becomes four -1 values.
        /// </summary>
        protected void SetupList(List<int> indexesList)
        {
            for(int i = 0; i < 4; i++)
            {
                if(i < indexesList.Count)
                {
                    _indexesList.Add(indexesList[i]);
                }
                else
                {
                    _indexesList.Add(-1);
                }
            }
        }

        public RectTransform RectTransform => rectTransform;

    }
}
