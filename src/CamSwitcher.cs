using UnityEngine;

public class CamSwitcher : MonoBehaviour
{
    public Camera sndCam;
    // Start is called before the first frame update
    void Start()
    {
        
    }

    // Update is called once per frame
    void Update()
    {
        
    }

    void OnGUI()
    {
        if (GUI.Button(new Rect(Screen.width - 160, 10, 150, 30), "switchCam"))
        {
            GetComponent<Camera>().enabled = !GetComponent<Camera>().enabled;
            sndCam.enabled = !sndCam.enabled;
        }
    }
}
