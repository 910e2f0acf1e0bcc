/*
 * Ties a camera transform to the device gyroscope: it turns the gyroscope on at start, on enable
 * and on regaining focus. InitGyro builds a "GyroPivot" object at the camera's position under the
 * camera's original parent, which InitGyroIPhone, InitGyroAndroid and ExitGyro then rely on.
 * CalculateFromGyroData calls InitGyro itself when needed. It then writes the yaw saved on enable
 * back into the camera's local rotation, unless Cancelled was set or the gyro could not be
 * initialised, and clears Cancelled after every call.
 */
using Zalnorel.Global;
using UnityEngine;
 
public class GyroControl : MonoBehaviour {
    /// <summary>
    /// Set by the first instance to wake; later instances leave it unchanged, so it keeps pointing
    /// at the first.
    /// </summary>
    public static GyroControl instance;
    
    /// <summary>
    /// When true, the next CalculateFromGyroData skips the camera update, and that call then resets
    /// it to false.
    /// </summary>
    public bool Cancelled;
    private bool gyroActive = false;
    private float _oldPan;
    private Quaternion rotationFix;
    private Gyroscope gyro;
    private GameObject gyroPivot;
    private Transform originalParent;
    private bool gyroIntialized = false;
    
    private void Awake()
    {
        if (instance == null)
        {
            instance = this;
        }
    }
    
	// Use this for initialization
	void Start ()
    {
        gyroActive = SystemInfo.supportsGyroscope;       
        
        if  (Application.platform == RuntimePlatform.OSXEditor
        || Application.platform == RuntimePlatform.WindowsEditor)
        {
            // In the Windows or macOS editor the gyro path is forced on even without hardware, so
            // InitGyro builds the pivot; the error below still logs whenever the hardware check
            // fails.
            gyroActive = true;
        }
            
        InitGyro();

        if (!SystemInfo.supportsGyroscope)
        {
            Debug.LogError("Gyro not supported on this platform.");
        }
    }

    void OnEnable () {

        // Stores the current local yaw each time the component is enabled; CalculateFromGyroData
        // restores this pan later.
        _oldPan = transform.localRotation.eulerAngles.y;

        InitGyro();
    }
    
    void OnDestroy () {
        Input.gyro.enabled = false;
    }

    public void CalculateFromGyroData(Quaternion gyroAttitude)
    {
        if (!gyroIntialized)
        {
            InitGyro();
        }
        Debug.Log($"Calculating from gyro attitude {gyroAttitude.eulerAngles}");
        
        if (!Cancelled && gyroIntialized)
        {
            transform.parent = gyroPivot.transform;
            gyroActive = true;
            
            transform.parent = originalParent;
            Quaternion tmpCamRot = transform.localRotation;
            Vector3 euler = tmpCamRot.eulerAngles;
            // Only the Y angle is replaced and X and Z keep their current values, e.g. local Euler
            // (10, 200, 0) with a stored pan of 45 becomes (10, 45, 0).
            euler.y = _oldPan;
            tmpCamRot.eulerAngles = euler;
            transform.localRotation = tmpCamRot;
            PC.objSceneControl.setLIPH(true);
        }
        Cancelled = false;        
    }
    
    /// <summary>
    /// Init the gyro
    /// </summary>
    public void InitGyro()
    {
        // Without gyro support outside the editor nothing is built, so gyroPivot stays null and
        // gyroIntialized stays false.
        if (!gyroActive)
        {
            return;
        }

        // The pivot is built once and reused, and originalParent is captured only at that moment;
        // once ExitGyro has destroyed it, the next call builds a fresh one.
        if (!gyroPivot)
        {
            originalParent = transform.parent;
            gyroPivot = new GameObject("GyroPivot");
            gyroPivot.transform.position = transform.position;
            gyroPivot.transform.parent = originalParent;
        }

        gyro = Input.gyro;
        // Enable gyroscope   
        gyro.enabled = true;
        gyroIntialized = true;
    }

    void OnApplicationFocus(bool hasFocus) {
        
        if (hasFocus) Input.gyro.enabled = true;
    }
    
    public void ExitGyro()
    {
        if (!gyroActive)
        {
            return;
        }

        // Turns off the same Input.gyro that InitGyro enabled.
        gyro.enabled = false;   
        gyroIntialized = false;
        if (gyroPivot)
        {
            Destroy(gyroPivot);
        }

    }

    public void InitGyroIPhone()
    {
         if (Screen.orientation == ScreenOrientation.LandscapeLeft)
        {
            // Both landscape orientations give the pivot the same local rotation, (90, 90, 0); any
            // other orientation leaves the pivot untouched.
            Quaternion rot = new Quaternion(0f, 0f, 0f, 0f);
            rot.eulerAngles = new Vector3(90, 90, 0);
            gyroPivot.transform.localRotation = rot;
        }
        else if (Screen.orientation == ScreenOrientation.LandscapeRight)
        {
            Quaternion rot = new Quaternion(0f, 0f, 0f, 0f);
            rot.eulerAngles = new Vector3(90, 90, 0);
            gyroPivot.transform.localRotation = rot;
        }      
       
       
       
        // rotationFix depends on orientation: a 180 degree turn about Z for LandscapeLeft, zero
        // angles for LandscapeRight.
        if (Screen.orientation == ScreenOrientation.LandscapeLeft)
        {
            rotationFix = new Quaternion(0f, 0f, 0f, 0f);
            rotationFix.eulerAngles = new Vector3(0, 0, 180);
        }
        else if (Screen.orientation == ScreenOrientation.LandscapeRight)
        {
            rotationFix = new Quaternion(0f, 0f, 0f, 0f);
            rotationFix.eulerAngles = new Vector3(0, 0, 0);
        }
    }

    public void InitGyroAndroid()
    { 
        // Other platforms can use the same neutral frame as iOS for obtaining proper initial rotation and then orienting it according to screen orientation 
        if (Screen.orientation == ScreenOrientation.LandscapeLeft || Screen.orientation == ScreenOrientation.LandscapeRight)
        {
            // Here the pivot's world rotation, not its local one, is set to (90, 90, 90) for
            // either landscape orientation.
            gyroPivot.transform.eulerAngles = new Vector3(90, 90, 90);
        }
        
        if (Screen.orientation == ScreenOrientation.LandscapeLeft || Screen.orientation == ScreenOrientation.LandscapeRight)
        {
            rotationFix = new Quaternion(0f, 0f, 0f, 0f);
            Vector3 euler = new Vector3(0, 0, 180);
            rotationFix.eulerAngles = euler;
        }        
        
              
    }

}
