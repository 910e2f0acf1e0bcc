/*
 * Mirrors an input field into a display text and blocks further typing once the text wraps past
 * clampLinesCount lines. ChangeText copies the input into a measuring text, forces a canvas update
 * so its line count is current, and copies to outputText only while within the limit.
 */
using UnityEngine;
using UnityEngine.UI;

public class RemarqueText : MonoBehaviour
{
    [SerializeField] private InputField inputFieldText;

    [SerializeField] private Text inputedText;
    [SerializeField] private Text outputText;
    [SerializeField] private int clampLinesCount;

    [SerializeField] private GameObject remarqueHeader;

    private int length;

    public string GetInputFieldText()
    {
        return inputFieldText.text;
    }

    public void SetInputFieldText(string text)
    {
        inputFieldText.text = text;
        ChangeText();
    }

    private void Start()
    {
        inputedText.text = "";
    }

    public void ChangeText()
    {
        if (remarqueHeader != null)
        {
            // The header is shown only when there is text.
            if (inputFieldText.text == "")
            {
                remarqueHeader.SetActive(false);
            }
            else
            {
                remarqueHeader.SetActive(true);
            }
        }

        inputedText.text = inputFieldText.text;

        // Without the forced update, cachedTextGenerator would still report the previous layout's
        // line count.
        Canvas.ForceUpdateCanvases();

        length = inputedText.cachedTextGenerator.lineCount;

        if (length <= clampLinesCount)
        {
            outputText.text = inputFieldText.text;
            inputFieldText.characterLimit = 0;
        }
        else
        {
            // Over the limit the character limit is frozen at the current length and outputText
            // keeps its last in-limit text; returning within the limit sets 0, meaning no cap.
            inputFieldText.characterLimit = inputFieldText.text.Length;
        }
    }
}
