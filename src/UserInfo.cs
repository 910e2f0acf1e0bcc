/*
 * Mirrors nine TMP input fields (day, month, year, client name, street, region, city, house
 * number, postal code) into private strings. On every edit it rebuilds a formatted client block,
 * stores it in the static output and broadcasts it through the static OnChangedValue event. Awake
 * hooks both onValueChanged and onEndEdit of each field, and OnDestroy removes those listeners.
 * Save and Load exchange the nine strings with DataContainer, and Clear empties everything.
 * Because output is static, GetUserInfo returns the text from whichever instance last ran
 * SetupInfo, and the label template until one has run.
 */
using MapGrector.SaveLoad;
using System.Text;
using TMPro;
using UnityEngine;

public class UserInfo : MonoBehaviour,ISaveLoadInterface
{
    [SerializeField] private TMP_InputField dayIF;
    [SerializeField] private TMP_InputField monthIF;
    [SerializeField] private TMP_InputField yearIF;
    [Space]
    [SerializeField] private TMP_InputField clientNameIF;
    [SerializeField] private TMP_InputField streetNameIF;
    [SerializeField] private TMP_InputField regionIF;
    [SerializeField] private TMP_InputField cityNameIF;
    [SerializeField] private TMP_InputField houseNumberIF;
    [SerializeField] private TMP_InputField postalCodeIF;
    [Header("Intro pdf")]
    [SerializeField] private TMP_Text introPdfText;

    private StringBuilder sb;
    private string day;
    private string month;
    private string year;
    private string houseNumber;
    private string postalCode;
    private string clientName;
    private string streetName;
    private string region;
    private string cityName;

    public static event System.Action<string> OnChangedValue;

    private static string output = "Nom Client:\n" +
                        "Date:\n" +
                        "№ de Voie:\n" +
                        "Voie:\n" +
                        "CP:\n" +
                        "Ville:\n";
    public static string GetUserInfo()
    {
        return output;
    }


    private void Awake()
    {
        // sb is scratch space that SetupInfo reuses and clears, so it must exist before the first
        // SetupInfo call below.
        sb = new StringBuilder();

        // This call runs before Start copies the field texts, so every string is still null here.
        // The first broadcast is therefore only the separators "//\n\n\n \n ".
        SetupInfo();

        //ADD ON VALUE CHANGED
        dayIF.onValueChanged.AddListener((a) => { day = SetString(dayIF); SetupInfo(); });
        monthIF.onValueChanged.AddListener((a) => { month = SetString(monthIF); SetupInfo(); });
        yearIF.onValueChanged.AddListener((a) => { year = SetString(yearIF); SetupInfo(); });

        houseNumberIF.onValueChanged.AddListener((a) => { houseNumber = SetString(houseNumberIF); SetupInfo(); });
        postalCodeIF.onValueChanged.AddListener((a) => { postalCode = SetString(postalCodeIF); SetupInfo(); });
        clientNameIF.onValueChanged.AddListener((a) => { clientName = SetString(clientNameIF); SetupInfo(); });
        streetNameIF.onValueChanged.AddListener((a) => { streetName = SetString(streetNameIF); SetupInfo(); });
        regionIF.onValueChanged.AddListener((a) => { region = SetString(regionIF); SetupInfo(); });
        cityNameIF.onValueChanged.AddListener((a) => { cityName = SetString(cityNameIF); SetupInfo(); });

        //ADD ON END EDIT
        dayIF.onEndEdit.AddListener((a) => { day = SetString(dayIF); SetupInfo(); });
        // onEndEdit repeats the same update. Each handler ignores its argument and reads the
        // field's current text through SetString.
        monthIF.onEndEdit.AddListener((a) => { month = SetString(monthIF); SetupInfo(); });
        yearIF.onEndEdit.AddListener((a) => { year = SetString(yearIF); SetupInfo(); });

        houseNumberIF.onEndEdit.AddListener((a) => { houseNumber = SetString(houseNumberIF); SetupInfo(); });
        postalCodeIF.onEndEdit.AddListener((a) => { postalCode = SetString(postalCodeIF); SetupInfo(); });
        clientNameIF.onEndEdit.AddListener((a) => { clientName = SetString(clientNameIF); SetupInfo(); });
        streetNameIF.onEndEdit.AddListener((a) => { streetName = SetString(streetNameIF); SetupInfo(); });
        regionIF.onEndEdit.AddListener((a) => { region = SetString(regionIF); SetupInfo(); });
        cityNameIF.onEndEdit.AddListener((a) => { cityName = SetString(cityNameIF); SetupInfo(); });
    }
    /// <summary>
    /// Start copies the fields' initial texts but does not call SetupInfo. Output and the event
    /// keep the Awake result until the first edit, Load or Clear.
    /// </summary>
    private void Start()
    {
        day = dayIF.text;
        month = monthIF.text;
        year = yearIF.text;

        houseNumber = houseNumberIF.text;
        postalCode = postalCodeIF.text;
        clientName = clientNameIF.text;
        streetName = streetNameIF.text;
        region = regionIF.text;
        cityName = cityNameIF.text;
    }
    private string SetString(TMP_InputField inputField)
    {
        return inputField.text;
    }

    /// <summary>
    /// Formats the date as day/month/year, then a blank line, the client name, house number and
    /// street, an optional region line, and finally postal code and city. For example, houseNumber
    /// "12" and streetName "Elm Road" give the line "12 Elm Road".
    /// </summary>
    private void SetupInfo()
    {
        // A null or empty region drops its line entirely instead of leaving a blank line.
        if (region == null || region == "")
        {
            sb.Append(day + "/" + month + "/" + year + "\n\n" +
                                clientName + "\n" +
                                houseNumber + " " + streetName + "\n" +
                                postalCode + " " + cityName);
        }
        else
        {
            sb.Append(day + "/" + month + "/" + year + "\n\n" +
                                clientName + "\n" +
                                houseNumber + " " + streetName + "\n" +
                                region + "\n" +
                                postalCode + " " + cityName);
        }

        // Output is stored before the event fires, so a handler that calls GetUserInfo sees the
        // new text. sb.Clear must come after both ToString calls, because the next call appends to
        // the same builder.
        output = sb.ToString();
        OnChangedValue?.Invoke(sb.ToString());
        sb.Clear();

        // introPdfText is optional. Its text is read straight from the input fields, bolds the
        // client name with rich-text tags, and leaves out the date and region.
        if (introPdfText != null)
        {
            introPdfText.text =
                "<b>" + clientNameIF.text + "</b>" + "\n" +
                houseNumberIF.text + ", " + streetNameIF.text + "\n" +
                postalCodeIF.text + " " + cityNameIF.text;
        }
    }


    /// <summary>
    /// Pushes the stored strings back into the fields. Each assignment can fire onValueChanged,
    /// which rereads that field and calls SetupInfo again with values that are already current.
    /// </summary>
    private void SetupInputField()
    {
        dayIF.text = day;
        monthIF.text = month;
        yearIF.text = year; 

        houseNumberIF.text = houseNumber;
        postalCodeIF.text = postalCode;
        clientNameIF.text = clientName;
        streetNameIF.text = streetName;
        regionIF.text = region;
        cityNameIF.text = cityName;
    }



    /// <summary>
    /// RemoveAllListeners clears every runtime listener on both events of each field, including any
    /// that other code added.
    /// </summary>
    private void OnDestroy()
    {
        // Remove all listeners on value changed
        dayIF.onValueChanged.RemoveAllListeners();
        monthIF.onValueChanged.RemoveAllListeners();
        yearIF.onValueChanged.RemoveAllListeners();

        houseNumberIF.onValueChanged.RemoveAllListeners();
        postalCodeIF.onValueChanged.RemoveAllListeners();
        clientNameIF.onValueChanged.RemoveAllListeners();
        streetNameIF.onValueChanged.RemoveAllListeners();
        regionIF.onValueChanged.RemoveAllListeners();
        cityNameIF.onValueChanged.RemoveAllListeners();

        //Remove all listeners on end edit
        dayIF.onEndEdit.RemoveAllListeners();
        monthIF.onEndEdit.RemoveAllListeners();
        yearIF.onEndEdit.RemoveAllListeners();

        houseNumberIF.onEndEdit.RemoveAllListeners();
        postalCodeIF.onEndEdit.RemoveAllListeners();
        clientNameIF.onEndEdit.RemoveAllListeners();
        streetNameIF.onEndEdit.RemoveAllListeners();
        regionIF.onEndEdit.RemoveAllListeners();
        cityNameIF.onEndEdit.RemoveAllListeners();
    }

    /// <summary>
    /// The nine values go out in a fixed order, and Load must unpack DataContainer.GetUserInfo in
    /// that same order.
    /// </summary>
    public void Save()
    {
        DataContainer.SetUserInfo(day, month, year,houseNumber,postalCode,clientName,streetName,region,cityName);
    }

    public void Load()
    {
        (string day, string month, string year, string houseNumber, string postalCode, string clientName, string streetName, (string region, string cityName)) = DataContainer.GetUserInfo();
        // The returned tuple carries region and city as a nested pair in its eighth position.
        this.day = day;
        this.month = month;
        this.year = year;
        this.houseNumber = houseNumber;
        this.postalCode = postalCode;
        this.clientName = clientName;
        this.streetName = streetName;
        this.region = region;
        this.cityName = cityName;

        // SetupInfo runs first so that output and the event reflect the loaded values before the
        // fields are refilled.
        SetupInfo();
        SetupInputField();
    }

    /// <summary>
    /// Clear empties every field, resets the strings from the empty texts and reformats, so output
    /// becomes the bare separators. The intro text is blanked afterwards because SetupInfo would
    /// otherwise leave "&lt;b&gt;&lt;/b&gt;", ", " and a space in it.
    /// </summary>
    public void Clear()
    {
        //Cleared user info

        dayIF.text = "";
        monthIF.text = "";
        yearIF.text = "";
        houseNumberIF.text = "";
        postalCodeIF.text = "";
        clientNameIF.text = "";
        streetNameIF.text = "";
        regionIF.text = "";
        cityNameIF.text = "";

        day = dayIF.text;
        month = monthIF.text;
        year = yearIF.text;
        houseNumber = houseNumberIF.text;
        postalCode = postalCodeIF.text;
        clientName = clientNameIF.text;
        streetName = streetNameIF.text;
        region = regionIF.text;
        cityName = cityNameIF.text;

        SetupInfo();

        if (introPdfText != null)
        {
            introPdfText.text = "";
        }
    }

}
