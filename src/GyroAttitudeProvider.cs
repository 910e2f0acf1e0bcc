/*
 * Switches the gyroscope on at startup, logs a warning when the device lacks one, and on request
 * returns the gyro attitude, or the identity rotation when no reading is possible.
 */
using UnityEngine;

public class GyroAttitudeProvider : MonoBehaviour
{
    private Quaternion currentAttitude;
    public Quaternion CurrentAttitude { get { return currentAttitude; } }

    void Start()
    {
        // Start the gyro, ensure it's supported on the current device:
        Input.gyro.enabled = true;
        // The support check only logs and does not stop startup, so callers depend on
        // GetUnityGyroAttitude's own check for a fallback.
        if (!SystemInfo.supportsGyroscope)
        {
            Debug.LogWarning("Device does not support gyroscope.");
        }
    }

    public Quaternion GetAdjustedNativeAttitude()
    {
        return Quaternion.identity;
    }

    void OnDestroy()
    {
    }

    private Quaternion GetPortraitTransformation()
    {
        Debug.LogWarning("Implement GetPortraitTransformation based on experimentation.");
        return Quaternion.identity;
    }

    private Quaternion GetLandscapeLeftTransformation()
    {
        Debug.LogWarning("Implement GetLandscapeLeftTransformation based on experimentation.");
        return Quaternion.identity;
    }

    private Quaternion GetLandscapeRightTransformation()
    {
        Debug.LogWarning("Implement GetLandscapeRightTransformation based on experimentation.");
        return Quaternion.identity;
    }

    private Quaternion GetPortraitUpsideDownTransformation()
    {
        Debug.LogWarning("Implement GetPortraitUpsideDownTransformation based on experimentation.");
        return Quaternion.identity;
    }

    public Quaternion GetUnityGyroAttitude()
    {
        // The sensor is read only when both hold; otherwise, for example on a desktop without a
        // gyroscope, identity means no rotation.
        return SystemInfo.supportsGyroscope && Input.gyro.enabled ? Input.gyro.attitude : Quaternion.identity;
    }

    public struct NativeQuaternion
    {
        public double x;
        public double y;
        public double z;
        public double w;
    }
}
