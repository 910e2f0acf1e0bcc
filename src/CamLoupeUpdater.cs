/*
 * Holds the loupe camera off until a quarter second after Start and then turns it on. Through the
 * static Instance, which Awake sets, other code can switch it on or off at any time.
 */
using UnityEngine;
using UnityEngine.UI;

public class CamLoupeUpdater : MonoBehaviour
{
    [SerializeField] private Camera _loupeCamera;

    public static CamLoupeUpdater Instance;

    void Awake()
    {
        Instance = this;
    }

    void Start()
    {
        _loupeCamera.enabled = false;
        Invoke("CameraTurnOn", 0.25f);
    }

    void CameraTurnOn()
    {
        _loupeCamera.enabled = true;
    }

    public void ActiveBackGroundCamera(bool active)
    {
        _loupeCamera.enabled = active;
    }
}
