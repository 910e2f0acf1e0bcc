/*
 * Drives a panel's open or close progress as an offset from 0 to 1. Callers set Status to Opening
 * or Closing and then poll AnimatePanel once per frame. The offset eases toward its target, and
 * the method returns true while the caller should keep redrawing.
 */
using UnityEngine;

public class GUIMenuAnimation
{
    private float _latency;
    private MenuAnimationMode _status;
    private float _offset;

    public GUIMenuAnimation()
    {
    }

    ~GUIMenuAnimation()
    {
    }

    public MenuAnimationMode Status
    {
        get { return _status; }
        set { _status = value; }
    }

    public float Offset
    {
        get { return _offset; }
        set { _offset = value; }
    }

    /// <summary>
    /// Each frame covers 5*deltaTime of the remaining gap: at 60 fps from 0 that gives about 0.083,
    /// then 0.16. Mathf.Lerp clamps t, so a frame of 0.2 s or longer reaches the end at once.
    /// Within 0.01 of the end the offset snaps and still returns true; the next call sets Idle and
    /// returns false.
    /// </summary>
    public bool AnimatePanel()
    {
        if (_latency > 0f)
        {
            _latency = Mathf.Clamp(_latency - Time.deltaTime, 0f, 1f);
            return true;
        }
        else
        {
            switch (_status)
            {
                case MenuAnimationMode.Opening:
                    if (_offset < 1f)
                    {
                        if (_offset > 0.99f)
                        {
                            _offset = 1f;
                        }
                        else
                        {
                            _offset = Mathf.Lerp(_offset, 1f, 5f * Time.deltaTime);
                        }
                        return true;
                    }
                    else
                    {
                        _status = MenuAnimationMode.Idle;
                    }
                    break;
                case MenuAnimationMode.Closing:
                    if (_offset > 0f)
                    {
                        if (_offset < 0.01f)
                        {
                            _offset = 0f;
                        }
                        else
                        {
                            _offset = Mathf.Lerp(_offset, 0f, 5f * Time.deltaTime);
                        }
                        return true;
                    }
                    else
                    {
                        _status = MenuAnimationMode.Idle;
                    }
                    break;
            }
        }
        return false;
    }

    public void SetPanelOpened()
    {
        _offset = 1f;
    }
}
