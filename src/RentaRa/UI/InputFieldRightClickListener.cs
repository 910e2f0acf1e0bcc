/*
 * On a right click, puts the first line of the system clipboard into an input field.
 */
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;

namespace RentaRa.UI
{
    public class InputFieldRightClickListener : MonoBehaviour
    {
        [SerializeField] private TMP_InputField inputField;

        /// <summary>
        /// The data is cast to PointerEventData, so this must receive a pointer event. For a
        /// clipboard of "abc\r\ndef" the split gives abc and def, and only abc is written.
        /// </summary>
        public void OnRightClick(BaseEventData eventData)
        {
            if (((PointerEventData)eventData).button == PointerEventData.InputButton.Right)
            {
                if (IsClipboardNotEmpty())
                {
                    var clipboardParameters = GUIUtility.systemCopyBuffer.Split(new char[] { '\n', '\r' }, System.StringSplitOptions.RemoveEmptyEntries);
                    // A clipboard holding only line breaks is not empty but splits to nothing, so
                    // this check keeps the index in range.
                    if(clipboardParameters.Length != 0)
                    {
                        inputField.text = clipboardParameters[0];
                    }
                }
            }
        }

        private bool IsClipboardNotEmpty()
        {
            return !string.IsNullOrEmpty(GUIUtility.systemCopyBuffer);
        }
    }
}
