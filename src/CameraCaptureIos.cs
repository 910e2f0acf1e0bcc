/*
 * Receives a picked file path and only writes it to the log.
 */
using UnityEngine;

public class CameraCaptureIos : MonoBehaviour
{
    public static CameraCaptureIos instance;
    public void OnFilePicked(string filePath)
    {
        Debug.Log("File picked: " + filePath);
    }
}
