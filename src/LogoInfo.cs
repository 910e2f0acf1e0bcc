/*
 * Keeps the logo description in a static string shared by all instances, syncs it from an input
 * field and announces every change through a static event. Save and Load move the text through
 * DataContainer.
 */
using UnityEngine;
using UI=UnityEngine.UI;

public class LogoInfo : MonoBehaviour, ISaveLoadInterface
{
    [SerializeField] UI.InputField logoIF;
    static string logoText;

    public static event System.Action<string> OnChangedLogoText;

    public static string GetLogoInfo()
    {
        return logoText;
    }

    // Start is called before the first frame update
    void Awake()
    {
        if (logoIF != null)
        {
            logoIF.onValueChanged.AddListener(a => { ChangeLogoDescription(); });
            logoIF.onEndEdit.AddListener(a => { ChangeLogoDescription(); });
        }
    }
	
	private void Start()
	{
        // Start runs after Awake, so this resets the shared text without raising
        // OnChangedLogoText.
        logoText = "";
    }

	void ChangeLogoDescription()
    {
        // Without a field nothing is updated, so in that case Load and Clear leave the static text
        // unchanged.
        if (logoIF != null)
        {
            logoText = logoIF.text;
            OnChangedLogoText?.Invoke(logoText);
        }
    }

    private void OnDestroy()
    {
        if (logoIF != null)
        {
            logoIF.onValueChanged.RemoveAllListeners();
            logoIF.onEndEdit.RemoveAllListeners();
        }
    }

    public void Save()
    {
        DataContainer.SetLogoInfo(logoText);
    }

    public void Load()
    {
        if (logoIF != null) 
            logoIF.text = DataContainer.GetLogoInfo();
        ChangeLogoDescription();
    }
    public void Clear()
    {
        if (logoIF != null) 
            logoIF.text = "";
        ChangeLogoDescription();
    }
}
