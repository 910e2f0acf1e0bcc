/*
 * Accepts a typed character only if it is a digit, or a dot or comma when the text holds neither
 * yet. An accepted character is appended to the end of the text and the caret is advanced by one.
 * Anything else returns the null character, which rejects it.
 */
using UnityEngine;

using TMPro;

[CreateAssetMenu(fileName = "InputValidator - Digits.asset", menuName = "TextMeshPro/Input Validators/Digits", order = 100)]
public class TmpNumberInputValidator : TMP_InputValidator
{
    // Custom text input validation function
    public override char Validate(ref string text, ref int pos, char ch)
    {
        // Check for a Numeric character
        if (ch >= '0' && ch <= '9')
        {
            text += ch;
            pos += 1;
            return ch;
        }
        else if (ch == '.' || ch == ',')
        {
            // Make sure decimal separator is only added once
            if (text.Contains(".") || text.Contains(",")) return (char)0;

            text += ch;
            pos += 1;
            return ch;
        }

        return (char)0; // The character is invalid, Input is rejected
    }
}
