/*
 * Opens the configured web address when the Button on this object is clicked, adding the listener
 * in Awake and removing all click listeners on destroy.
 */
using UnityEngine;
using UnityEngine.UI;

[RequireComponent(typeof(Button))]
public class OpenURL : MonoBehaviour
{
    [SerializeField] private string url = "https://www.cadastre.gouv.fr/";
    private Button button;
    private void Awake()
    {
        button = GetComponent<Button>();
        button.onClick.AddListener(delegate { OpenSite(); });
    }
    private void OpenSite()
    {
        Application.OpenURL(url);
    }
    private void OnDestroy()
    {
        button.onClick.RemoveAllListeners();
    }
}
