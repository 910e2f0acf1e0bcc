/*
 * Strips from the attached InputField every character other than digits, '.' and ',' each time its
 * text changes. Example: "1a2,5" becomes "12,5".
 */
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Make sure to add a inputfield
/// Filter chars 
/// /// </summary>

public class InputFilter : MonoBehaviour
{
    [SerializeField] int index = 0;

    InputField _inputField;

    char[] availableSymbols = new char[12] { '0', '1', '2', '3', '4', '5', '6', '7', '8', '9', '.', ',' };

    void Awake()
    {
        _inputField = GetComponent<InputField>();
        _inputField.onValueChanged.AddListener((a) => { CheckTheInputField(); });
    }

    public void CheckTheInputField()
    {
        // Text holding " m" (which " m²" also contains) is left alone, so values with a unit
        // suffix keep their space and unit.
        if (!_inputField || _inputField.text.Contains(" m") || _inputField.text.Contains(" m²"))
            return;

        string theLastTrueSentence = "";
        string field = _inputField.text;
        for (int i = 0; i < field.Length; i++)
        {
            char el = field[i];
            if (Check_IfTheSymbolIsAvailable(el))
                theLastTrueSentence += el.ToString();
        }
        _inputField.text = theLastTrueSentence;
    }

    // check if the symbol is allowed into the inputfield
    bool Check_IfTheSymbolIsAvailable(char _symbol)
    {
        foreach (char ch in availableSymbols)
        {
            if (_symbol == ch)
                return true;
        }
        return false;
    }

    /// <summary>
    /// Removes every listener on the field's onValueChanged, not only the one added in Awake.
    /// </summary>
    void OnDestroy()
    {
        _inputField.onValueChanged.RemoveAllListeners();
    }
}
