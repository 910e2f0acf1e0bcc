/*
 * Coordinates the floating text boxes of a section. The add button enters an add mode in which a
 * cursor icon follows the pointer and the button flashes; the next left click inside the first
 * spawn parent places a new ReSizableInputTextRect, while a click elsewhere cancels. The holder
 * keeps the currently selected box and mirrors movingTextIF into it, and mirrors bottomIF into
 * whichever bottomText label is active. Spawned boxes are kept in a list so ClearAllText can
 * destroy them, and SpawnSavedText rebuilds boxes from saved data.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace RentaRa.Mode2d
{
    public class SectionTextInputHolder : MonoBehaviour
    {
        [SerializeField]
        protected Button addMovingTextButton;

        [SerializeField]
        protected TMPro.TMP_InputField movingTextIF;

        [Space]
        [SerializeField]
        protected ReSizableInputTextRect reSizableInputTextRectPrefab;

        /// <summary>
        /// Alternative parents for boxes, paired by index with bottomText; placement is tested
        /// against element 0, but new boxes go into the first active one.
        /// </summary>
        [SerializeField]
        protected RectTransform[] spawnParent;

        [Space]
        [SerializeField]
        protected TMPro.TMP_InputField bottomIF;

        /// <summary>
        /// Bottom labels; bottomIF edits only the first one that is active in the hierarchy.
        /// </summary>
        [SerializeField]
        protected TMPro.TMP_Text[] bottomText;

        /// <summary>
        /// Area around movingTextIF; clicks inside it keep the current selection, and boxes also
        /// treat it as part of themselves.
        /// </summary>
        [Space]
        [SerializeField]
        protected RectTransform floatingTextInputHolder;

        [SerializeField]
        protected GameObject addButtonFlash;

        [SerializeField]
        protected GameObject selectIndicator;

        [Header("Mouse icon")]
        [SerializeField]
        protected Image mouseIconImage;

        [SerializeField]
        protected Sprite addAvailbleIcon;

        [SerializeField]
        protected Sprite addNotAvailbleIcon;

        /// <summary>
        /// True from pressing the add button until the next left click.
        /// </summary>
        protected bool _isInAddMode;
        protected Camera _canvasCamera;
        protected Coroutine _flashingRoutine;
        /// <summary>
        /// Box whose text movingTextIF edits; null when nothing is selected.
        /// </summary>
        protected ReSizableInputTextRect _selectedText;
        /// <summary>
        /// Every box created here, kept so ClearAllText can destroy them.
        /// </summary>
        protected List<ReSizableInputTextRect> _spawnedText = new List<ReSizableInputTextRect>();

        #region UnityMethods

        protected virtual void Start()
        {
            addMovingTextButton.onClick.AddListener(() => { OnAddMovingTextPressed(); });

            // Writes into the first active label only, so changing which label is active changes
            // what bottomIF edits.
            bottomIF.onValueChanged.AddListener((value) =>
            {
                foreach (var textItem in bottomText)
                {
                    if (textItem.gameObject.activeInHierarchy)
                    {
                        textItem.text = value;
                        break;
                    }
                }
            });

            // Every edit goes to the selected box through SetUp, which also sets that box's scale
            // flag to false.
            movingTextIF.onValueChanged.AddListener((value) =>
            {
                if (_selectedText != null)
                {
                    _selectedText.SetUp(value);
                }
            });

            _canvasCamera = GetComponentInParent<Canvas>().worldCamera;
        }

        /// <summary>
        /// In add mode, a left click places a box when it is inside spawnParent[0] and otherwise
        /// leaves add mode. Outside add mode, a click outside the floating text input clears the
        /// selection and empties that input.
        /// </summary>
        protected virtual void Update()
        {
            if (Input.GetMouseButtonDown(0))
            {
                if (_isInAddMode)
                {
                    if (IsPointInSideRect(spawnParent[0], Input.mousePosition))
                    {
                        AddShapeToPosition(Input.mousePosition);
                        selectIndicator.SetActive(true);
                    }
                    else
                    {
                        mouseIconImage.gameObject.SetActive(false);
                        _isInAddMode = false;
                        StopFlashingAddButton();
                    }
                }
                else
                {
                    if (!IsPointInSideRect(floatingTextInputHolder, Input.mousePosition))
                    {
                        selectIndicator.SetActive(false);
                        _selectedText = null;
                        ClearFloatingTextInput();
                    }
                }
            }

            // While adding, the cursor icon moves to the pointer in its parent's local space, and
            // its sprite shows whether a click there would place a box.
            if (_isInAddMode)
            {
                RectTransformUtility.ScreenPointToLocalPointInRectangle(
                    mouseIconImage.rectTransform.parent.transform as RectTransform, Input.mousePosition, _canvasCamera, out var localPointer);
                mouseIconImage.rectTransform.localPosition = localPointer;

                if (IsPointInSideRect(spawnParent[0], Input.mousePosition))
                {
                    mouseIconImage.sprite = addAvailbleIcon;
                }
                else
                {
                    mouseIconImage.sprite = addNotAvailbleIcon;
                }
            }
        }

        #endregion

        public (RectTransform, TMPro.TMP_Text) GetHoldersWithIndex(int index)
        {
            return (spawnParent[index], bottomText[index]);
        }

        public RectTransform GetFloatingInputRect()
        {
            return floatingTextInputHolder;
        }

        /// <summary>
        /// Called by a box when it becomes selected; loads the box text into movingTextIF, whose
        /// change listener then writes the same text back through SetUp.
        /// </summary>
        public void SetSelectedText(ReSizableInputTextRect textRect)
        {
            _selectedText = textRect;
            selectIndicator.SetActive(true);
            movingTextIF.text = _selectedText.GetText();
        }

        #region FlashAddButton

        /// <summary>
        /// Stops any running flash first, so only one routine toggles the flash object.
        /// </summary>
        public virtual void FlashAddButton()
        {
            if (_flashingRoutine != null)
            {
                StopCoroutine(_flashingRoutine);
            }

            _flashingRoutine = StartCoroutine(FlashAddButtonRoutine());
        }

        public virtual void StopFlashingAddButton()
        {
            if (_flashingRoutine != null)
            {
                StopCoroutine(_flashingRoutine);
            }

            addButtonFlash.SetActive(false);
        }

        /// <summary>
        /// Toggles the flash object every half second with no end; only StopCoroutine ends it.
        /// </summary>
        protected IEnumerator FlashAddButtonRoutine()
        {
            Debug.Log("Flashing add button");
            while (true)
            {
                addButtonFlash.SetActive(!addButtonFlash.activeSelf);
                yield return new WaitForSeconds(0.5f);
            }
        }

        #endregion

        #region Add Text

        /// <summary>
        /// Deselects the previous box, then places a new one at the pointer in the first active
        /// spawn parent with movingTextIF's current text, makes it the selected box and leaves add
        /// mode. The new box manages its own selection and reports back through AddReference.
        /// </summary>
        protected virtual void AddShapeToPosition(Vector3 mousePosition)
        {
            if (_selectedText != null)
            {
                _selectedText.CallDeSelect();
            }

            // Falls back to element 0 when no parent is active.
            Transform spawnParent = this.spawnParent[0];

            foreach (var parent in this.spawnParent)
            {
                if (parent.gameObject.activeInHierarchy)
                {
                    spawnParent = parent;
                    break;
                }
            }

            ReSizableInputTextRect inputTextRect =
                Instantiate(reSizableInputTextRectPrefab, spawnParent);

            inputTextRect.SetIgnoreSelection(true);
            inputTextRect.AddReference(this);
            inputTextRect.SetUp(movingTextIF.text);
            _selectedText = inputTextRect;

            //mouse position
            var inputRect = inputTextRect.GetComponent<RectTransform>();
            RectTransformUtility.ScreenPointToLocalPointInRectangle(
                inputRect.parent as RectTransform, Input.mousePosition, _canvasCamera, out var localPointer);
            inputRect.localPosition = localPointer;

            _isInAddMode = false;
            mouseIconImage.gameObject.SetActive(false);
            StopFlashingAddButton();
            _spawnedText.Add(inputTextRect);
        }

        /// <summary>
        /// Rebuilds one box per saved entry under the given parent; SetTextFromSavedData marks each
        /// one as saved, so they start deselected and none becomes the selected text here. An empty
        /// array spawns nothing.
        /// </summary>
        public void SpawnSavedText(DataContainer.FloatingTextData[] floatingTextData, int parentIndex)
        {
            for (int i = 0; i < floatingTextData.Length; i++)
            {
                ReSizableInputTextRect inputTextRect =
                    Instantiate(reSizableInputTextRectPrefab, spawnParent[parentIndex]);

                inputTextRect.SetIgnoreSelection(true);
                inputTextRect.AddReference(this);
                inputTextRect.SetUp(floatingTextData[i].text);
                inputTextRect.SetTextFromSavedData(floatingTextData[i]);
                _spawnedText.Add(inputTextRect);
            }
        }

        /// <summary>
        /// Only label 0 is echoed into bottomIF.
        /// </summary>
        public void SetBottomText(string text, int index)
        {
            bottomText[index].text = text;

            if (index == 0)
            {
                bottomIF.text = text;
            }
        }

        protected virtual void OnAddMovingTextPressed()
        {
            _isInAddMode = true;
            mouseIconImage.gameObject.SetActive(true);
            FlashAddButton();
        }

        /// <summary>
        /// Enters add mode one frame later, so a mouse press in the current frame is not read by
        /// Update as the placement click.
        /// </summary>
        protected IEnumerator WaitFrameToAddShape()
        {
            yield return null;
            mouseIconImage.gameObject.SetActive(true);
            _isInAddMode = true;
        }

        #endregion


        protected bool IsPointInSideRect(RectTransform targetRect, Vector3 point)
        {
            return RectTransformUtility.RectangleContainsScreenPoint(
                targetRect,
                point,
                _canvasCamera
            );
        }

        #region Utils

        public virtual void ClearFloatingTextInput()
        {
            movingTextIF.text = "";
        }

        /// <summary>
        /// Clearing bottomIF also fires its listener, and then every label is cleared; every box in
        /// the list is destroyed and the list is emptied.
        /// </summary>
        public virtual void ClearAllText()
        {
            bottomIF.text = "";

            foreach (var bottomTextItem in bottomText)
            {
                bottomTextItem.text = "";
            }

            ClearFloatingTextInput();

            foreach (var reSizableInputTextRect in _spawnedText)
            {
                Destroy(reSizableInputTextRect.gameObject);
            }

            _spawnedText.Clear();
        }

        /// <summary>
        /// StartCoroutine needs an active object, hence the check; nothing happens while the holder
        /// is inactive.
        /// </summary>
        public void UpdateBottomInputFiledText()
        {
            if (this.gameObject.activeInHierarchy)
            {
                StartCoroutine(WaitFrameToUpdateInputFiled());
            }
        }

        /// <summary>
        /// After one frame, copies the first active label into bottomIF, whose listener then writes
        /// the same text back to that label.
        /// </summary>
        IEnumerator WaitFrameToUpdateInputFiled()
        {
            yield return null;

            foreach (var textItem in bottomText)
            {
                if (textItem.gameObject.activeInHierarchy)
                {
                    bottomIF.text = textItem.text;
                    break;
                }
            }
        }

        #endregion
    }
}
