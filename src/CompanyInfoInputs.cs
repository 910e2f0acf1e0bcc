/*
 * Keeps six company address fields in PlayerPrefs and mirrors them into a formatted intro text for
 * a PDF. Start makes each field save under its own key when editing ends. OnEnable reloads all six
 * fields, and each save or reload rebuilds the intro text from the current field contents.
 */
using TMPro;
using UnityEngine;

public class CompanyInfoInputs : MonoBehaviour
{
    /// <summary>
    /// Prefix shared by all six keys. Each key is this prefix followed by the field's name string,
    /// so changing either part makes earlier saves unreachable.
    /// </summary>
    private readonly string _saveCompanyKey = "SaveCompanyKeySaveID2";
    [SerializeField] private TMP_InputField clientNameIF;

    [Space]
    [SerializeField] private TMP_InputField streetNumberIF;
    [SerializeField] private TMP_InputField postalCodeIF;
 
    [Space]
    [SerializeField] private TMP_InputField streetNameIF;
    [SerializeField] private TMP_InputField regionIF;
    [SerializeField] private TMP_InputField cityIF;

    [Header("Intro pdf")]
    [SerializeField] private TMP_Text introPdfText;

    private void Start()
    {
        // onEndEdit fires when the user finishes editing, not on every keystroke, so each field is
        // written once per edit.
        clientNameIF.onEndEdit.AddListener(delegate (string value)
        {
            SaveCompanyInfoData(value, "clientNameIF");
        });

        streetNumberIF.onEndEdit.AddListener(delegate (string value)
        {
            SaveCompanyInfoData(value, "streetNumberIF");
        });

        postalCodeIF.onEndEdit.AddListener(delegate (string value)
        {
            SaveCompanyInfoData(value, "postalCodeIF");
        });

        streetNameIF.onEndEdit.AddListener(delegate (string value)
        {
            SaveCompanyInfoData(value, "streetNameIF");
        });

        regionIF.onEndEdit.AddListener(delegate (string value)
        {
            SaveCompanyInfoData(value, "regionIF");
        });

        cityIF.onEndEdit.AddListener(delegate (string value)
        {
            SaveCompanyInfoData(value, "cityIF");
        });
    }

    private void OnEnable()
    {
        // A key that was never saved loads as an empty string, so on a first run every field
        // starts blank.
        clientNameIF.text = GetSavedCompanyInfoData("clientNameIF");
        streetNumberIF.text = GetSavedCompanyInfoData("streetNumberIF");
        postalCodeIF.text = GetSavedCompanyInfoData("postalCodeIF");
        streetNameIF.text = GetSavedCompanyInfoData("streetNameIF");
        regionIF.text = GetSavedCompanyInfoData("regionIF");
        cityIF.text = GetSavedCompanyInfoData("cityIF");

        UpdateIntroPdfText();
    }

    private void SaveCompanyInfoData(string info, string saveKey)
    {
        PlayerPrefs.SetString(_saveCompanyKey + saveKey, info);
        // Writes the preferences to disk right away instead of waiting for the application to
        // quit.
        PlayerPrefs.Save();
        UpdateIntroPdfText();
    }

    private string GetSavedCompanyInfoData(string saveKey) => PlayerPrefs.GetString(_saveCompanyKey + saveKey, "");

    private void UpdateIntroPdfText()
    {
        // Builds four lines: the client name in bold rich text, then "number, street", then
        // "postal code city", then the region. Empty fields still leave their separators, so a
        // blank number and street show as ", ".
        introPdfText.text =
            $"<b>{clientNameIF.text}</b>" +    
            $"\n{streetNumberIF.text}" + $", {streetNameIF.text}" +
            $"\n{postalCodeIF.text}" + $" {cityIF.text}" +
            $"\n{regionIF.text}";
    }
}
