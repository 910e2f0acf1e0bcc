// Stand-in for the Unity engine (input): only the types and members the project calls.
// The host sets the pointer, buttons, keys and wheel through the internal setters (EngineHost calls them).
// "Down"/"Up" and the wheel hold for the frame after the change; the frame loop clears them with EndFrame().
using System.Collections.Generic;

namespace UnityEngine
{
    public enum KeyCode
    {
        None = 0, Tab = 9, Escape = 27, Space = 32, Delete = 127,
        UpArrow = 273, DownArrow = 274, RightArrow = 275, LeftArrow = 276, LeftShift = 304
    }

    public enum TouchPhase { Began, Moved, Stationary, Ended, Canceled }

    public enum DeviceOrientation { Unknown, Portrait, PortraitUpsideDown, LandscapeLeft, LandscapeRight, FaceUp, FaceDown }

    /// <summary>Plain: a desktop has no gyroscope; the attitude stays as set.</summary>
    public class Gyroscope
    {
        public bool enabled { get; set; }
        public Quaternion attitude { get; internal set; } = new Quaternion(0f, 0f, 0f, 1f);
    }

    public static class Input
    {
        static readonly bool[] buttons = new bool[3], buttonsDown = new bool[3], buttonsUp = new bool[3];
        static readonly HashSet<KeyCode> keys = new HashSet<KeyCode>(), keysDown = new HashSet<KeyCode>(), keysUp = new HashSet<KeyCode>();

        public static Vector3 mousePosition { get; private set; }
        public static Vector2 mouseScrollDelta { get; private set; }
        public static Gyroscope gyro { get; } = new Gyroscope();
        public static DeviceOrientation deviceOrientation { get; internal set; } = DeviceOrientation.Unknown;

        public static bool GetMouseButton(int button) => buttons[button];
        public static bool GetMouseButtonDown(int button) => buttonsDown[button];
        public static bool GetMouseButtonUp(int button) => buttonsUp[button];

        public static bool GetKey(KeyCode key) => keys.Contains(key);
        public static bool GetKeyDown(KeyCode key) => keysDown.Contains(key);
        public static bool GetKeyUp(KeyCode key) => keysUp.Contains(key);

        public static bool anyKeyDown => keysDown.Count > 0 || buttonsDown[0] || buttonsDown[1] || buttonsDown[2];

        /// <summary>"Mouse ScrollWheel" is the wheel's y step times 0.1, as in Unity's default input settings.</summary>
        public static float GetAxis(string axisName)
        {
            if (axisName == "Mouse ScrollWheel") return mouseScrollDelta.y * 0.1f;
            throw new System.ArgumentException("Input Axis " + axisName + " is not setup.");
        }

        internal static void SetMousePosition(Vector3 position) => mousePosition = position;

        internal static void SetMouseButton(int button, bool pressed)
        {
            if (buttons[button] == pressed) return;
            buttons[button] = pressed;
            if (pressed) buttonsDown[button] = true; else buttonsUp[button] = true;
        }

        internal static void SetKey(KeyCode key, bool pressed)
        {
            if (keys.Contains(key) == pressed) return;
            if (pressed) { keys.Add(key); keysDown.Add(key); }
            else { keys.Remove(key); keysUp.Add(key); }
        }

        internal static void SetScroll(Vector2 delta) => mouseScrollDelta = delta;

        /// <summary>Called by the frame loop after each frame: clears the one-frame states.</summary>
        internal static void EndFrame()
        {
            for (int i = 0; i < 3; i++) buttonsDown[i] = buttonsUp[i] = false;
            keysDown.Clear();
            keysUp.Clear();
            mouseScrollDelta = new Vector2(0f, 0f);
        }
    }
}
