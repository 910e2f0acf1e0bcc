/*
 * Calibration of the 3D scene over the background photo: the camera's pan (rotation of the pivot
 * about Y), tilt and roll, its field of view ("perspective"), its height above the ground, and the
 * scene scale that the placed objects are sized with. Init* set a value without clamping (photo
 * presets, saved montages); Set*Absolute/Relative clamp to the ranges of the 3D side menu.
 * SaveBkup keeps the calibration that RestoreBkup (the Reset button) goes back to; saveToModel
 * copies the calibration into Model, the record the montage file stores.
 */
using UnityEngine;
using Zalnorel.Global;

public class SceneControl : MonoBehaviour
{
    /// <summary>The calibration values as stored in a montage.</summary>
    [System.Serializable]
    public class Calibration
    {
        public float scale = 1f;
        public float pan;
        public float tilt = 18f;
        public float perspective = 60f;
        public float roll;
        public float height = 15f;

        public Calibration Clone() => (Calibration)MemberwiseClone();
    }

    public const float MinScale = 0.11f, MaxScale = 4f;
    public const float MinPan = -180f, MaxPan = 180f;
    public const float MinTilt = -10f, MaxTilt = 90f;
    public const float MinPerspective = 40f, MaxPerspective = 90f;
    public const float MinRoll = -15f, MaxRoll = 15f;

    /// <summary>Height of the camera above the ground (scene units).</summary>
    public static float m_curHeight = 15f;

    [SerializeField] private Transform camPivot;
    [SerializeField] private Camera mainCam;

    private Calibration _current = new Calibration();
    private Calibration _backup;

    /// <summary>The calibration last written by saveToModel.</summary>
    public Calibration Model { get; private set; } = new Calibration();

    /// <summary>Scene scale when the calibration was set up; the light ranges are relative to it.</summary>
    public float BaseScaleFactor { get; private set; } = 1f;

    /// <summary>Scale the placed objects are sized with (an object of user scale 1 has this localScale).</summary>
    public float CurrentScale => _current.scale;

    /// <summary>When true the camera was placed from outside (gyroscope) and is read back, not driven.</summary>
    public bool LIPH { get; private set; }

    private void Awake()
    {
        PC.objSceneControl = this;
        FindCamera();
    }

    private void FindCamera()
    {
        if (mainCam == null)
        {
            GameObject cam = GameObject.Find("MainWithLibs/MainScene/camPivot/mainCam");
            if (cam != null) mainCam = cam.GetComponent<Camera>();
            if (mainCam == null) mainCam = Camera.main;
        }
        if (camPivot == null && mainCam != null)
        {
            camPivot = mainCam.transform.parent != null ? mainCam.transform.parent : mainCam.transform;
        }
    }

    /// <summary>Default calibration for a new photo; it becomes the reset point.</summary>
    public void Init()
    {
        LIPH = false;
        float oldScale = _current.scale;
        _current = new Calibration { height = m_curHeight };
        BaseScaleFactor = _current.scale;
        RescaleObjects(oldScale, _current.scale);
        ApplyCamera();
        SaveBkup();
    }

    public void InitScale(float v)
    {
        float old = _current.scale;
        _current.scale = v > 0 ? v : _current.scale;
        BaseScaleFactor = _current.scale;
        RescaleObjects(old, _current.scale);
    }

    public void InitPan(float v) { _current.pan = v; ApplyCamera(); }
    public void InitTilt(float v) { _current.tilt = v; ApplyCamera(); }
    public void InitPerspective(float v) { _current.perspective = v; ApplyCamera(); }
    public void InitRoll(float v) { _current.roll = v; ApplyCamera(); }

    public void InitHeight(float v)
    {
        _current.height = v;
        m_curHeight = v;
        ApplyCamera();
    }

    public float GetScale() => _current.scale;
    public float GetPan() => _current.pan;
    public float GetTilt() => _current.tilt;
    public float GetPerspective() => _current.perspective;
    public float GetRoll() => _current.roll;

    /// <summary>
    /// Sets the scene scale (clamped to 0.11..4) and rescales the placed objects with it. A value
    /// of 0 or less is no scale: it changes nothing. Returns the scale in force.
    /// </summary>
    public float SetSceneScaleAbsolute(float v)
    {
        if (v <= 0f) return _current.scale;
        float old = _current.scale;
        _current.scale = Mathf.Clamp(v, MinScale, MaxScale);
        RescaleObjects(old, _current.scale);
        return _current.scale;
    }

    public float SetSceneScaleRelative(float delta) => SetSceneScaleAbsolute(_current.scale + delta);

    public float SetPanAbsolute(float v)
    {
        _current.pan = Mathf.Clamp(v, MinPan, MaxPan);
        ApplyCamera();
        return _current.pan;
    }

    public float SetTiltAbsolute(float v)
    {
        _current.tilt = Mathf.Clamp(v, MinTilt, MaxTilt);
        ApplyCamera();
        return _current.tilt;
    }

    public float SetTiltRelative(float delta) => SetTiltAbsolute(_current.tilt + delta);

    public float SetPerspectiveAbsolute(float v)
    {
        _current.perspective = Mathf.Clamp(v, MinPerspective, MaxPerspective);
        ApplyCamera();
        return _current.perspective;
    }

    public float SetPerspectiveRelative(float delta) => SetPerspectiveAbsolute(_current.perspective + delta);

    public float SetRollAbsolute(float v)
    {
        _current.roll = Mathf.Clamp(v, MinRoll, MaxRoll);
        ApplyCamera();
        return _current.roll;
    }

    public float SetRollRelative(float delta) => SetRollAbsolute(_current.roll + delta);

    /// <summary>
    /// on: the camera was turned from outside (gyroscope); its tilt and roll are read back into
    /// the calibration, so the menus show where it points.
    /// </summary>
    public void setLIPH(bool on)
    {
        LIPH = on;
        if (!on || mainCam == null) return;
        Vector3 e = mainCam.transform.localEulerAngles;
        _current.tilt = Mathf.Clamp(NormalizeAngle(e.x), MinTilt, MaxTilt);
        _current.roll = Mathf.Clamp(NormalizeAngle(e.z), MinRoll, MaxRoll);
        if (camPivot != null && camPivot != mainCam.transform)
        {
            _current.pan = NormalizeAngle(camPivot.localEulerAngles.y);
        }
        else
        {
            _current.pan = NormalizeAngle(e.y);
        }
    }

    private static float NormalizeAngle(float a)
    {
        a %= 360f;
        if (a > 180f) a -= 360f;
        if (a < -180f) a += 360f;
        return a;
    }

    public void SaveBkup()
    {
        _backup = _current.Clone();
        BaseScaleFactor = _current.scale;
    }

    /// <summary>Goes back to the calibration of the last SaveBkup.</summary>
    public void RestoreBkup()
    {
        if (_backup == null) return;
        float old = _current.scale;
        _current = _backup.Clone();
        m_curHeight = _current.height;
        RescaleObjects(old, _current.scale);
        ApplyCamera();
    }

    /// <summary>Copies the current calibration into Model.</summary>
    public void saveToModel()
    {
        Model = _current.Clone();
    }

    /// <summary>Applies a stored calibration (a loaded montage) and makes it the reset point.</summary>
    public void LoadFromModel(Calibration model)
    {
        if (model == null) return;
        float old = _current.scale;
        Model = model.Clone();
        _current = model.Clone();
        m_curHeight = _current.height;
        RescaleObjects(old, _current.scale);
        ApplyCamera();
        SaveBkup();
    }

    private void ApplyCamera()
    {
        if (LIPH) return;
        FindCamera();
        if (mainCam == null) return;
        if (camPivot != null && camPivot != mainCam.transform)
        {
            camPivot.localRotation = Quaternion.Euler(0f, _current.pan, 0f);
            mainCam.transform.localPosition = new Vector3(0f, _current.height, 0f);
            mainCam.transform.localRotation = Quaternion.Euler(_current.tilt, 0f, _current.roll);
        }
        else
        {
            mainCam.transform.position = new Vector3(0f, _current.height, 0f);
            mainCam.transform.rotation = Quaternion.Euler(_current.tilt, _current.pan, _current.roll);
        }
        mainCam.fieldOfView = _current.perspective;
    }

    /// <summary>Keeps each placed object's user scale when the scene scale goes from oldScale to newScale.</summary>
    private static void RescaleObjects(float oldScale, float newScale)
    {
        if (oldScale <= 0f || Mathf.Approximately(oldScale, newScale)) return;
        GameObject mainNode = GameObject.Find("MainNode");
        if (mainNode == null) return;
        float ratio = newScale / oldScale;
        foreach (Transform t in mainNode.transform)
        {
            t.localScale *= ratio;
        }
    }
}
