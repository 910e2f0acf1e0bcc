// Stand-in for the Unity engine (screen, displays, cursor): only the types and members the project calls.
// Plain: the values are kept and nothing is shown. The screen is 1920x1080 unless SetResolution changes it
// (the host calls it too); the monitor (Display.main system size, Screen.currentResolution) is 1920x1080.
namespace UnityEngine
{
    public enum ScreenOrientation { Portrait = 1, PortraitUpsideDown = 2, LandscapeLeft = 3, LandscapeRight = 4, AutoRotation = 5 }

    public enum FullScreenMode { ExclusiveFullScreen = 0, FullScreenWindow = 1, MaximizedWindow = 2, Windowed = 3 }

    public struct Resolution
    {
        public int width { get; set; }
        public int height { get; set; }
    }

    public static class Screen
    {
        public static int width { get; private set; } = 1920;
        public static int height { get; private set; } = 1080;
        public static ScreenOrientation orientation { get; set; } = ScreenOrientation.LandscapeLeft;
        public static FullScreenMode fullScreenMode { get; set; } = FullScreenMode.FullScreenWindow;
        public static bool autorotateToPortrait { get; set; } = true;

        /// <summary>The monitor's mode: the size of the main display.</summary>
        public static Resolution currentResolution => new Resolution { width = Display.main.systemWidth, height = Display.main.systemHeight };

        public static void SetResolution(int width, int height, FullScreenMode fullscreenMode)
        {
            Screen.width = width;
            Screen.height = height;
            fullScreenMode = fullscreenMode;
        }
    }

    public class Display
    {
        public static Display main { get; } = new Display();
        public static Display[] displays { get; } = { main };

        public bool active { get; private set; } = true;
        public int systemWidth { get; } = 1920;
        public int systemHeight { get; } = 1080;
        public int renderingWidth => Screen.width;
        public int renderingHeight => Screen.height;
    }

    public enum CursorMode { Auto = 0, ForceSoftware = 1 }

    /// <summary>Plain: the cursor image is kept, nothing is shown.</summary>
    public static class Cursor
    {
        internal static Texture2D texture;
        internal static Vector2 hotspot;

        public static void SetCursor(Texture2D texture, Vector2 hotspot, CursorMode cursorMode)
        {
            Cursor.texture = texture;
            Cursor.hotspot = hotspot;
        }
    }
}
