/*
 * Measures the frame rate (frames per second, averaged over the last half second); ObjInstanciation
 * reads it to turn heavy effects off on a slow machine.
 */
using UnityEngine;

public class InternalDebugger : MonoBehaviour
{
    /// <summary>Frames per second of the last measured half second.</summary>
    public static float Framerate { get; private set; } = 60f;

    private const float Interval = 0.5f;
    private float _elapsed;
    private int _frames;
    private float _last;

    private void Update()
    {
        float now = Time.realtimeSinceStartup;
        _frames++;
        _elapsed += now - _last;
        _last = now;
        if (_elapsed >= Interval)
        {
            Framerate = _frames / _elapsed;
            _frames = 0;
            _elapsed = 0f;
        }
    }
}
