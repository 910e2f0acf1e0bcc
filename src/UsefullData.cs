using System;
using UnityEngine;

/// <summary>
/// Data shared by the whole application (GameManager holds the component): the company logo and
/// its change event, a persistent key/value store, the PlayerPrefs key names of the licence
/// credentials and of the thumbnail grid, the display ratio of the immediate-mode menus, the
/// low-technology rendering flag and the count of objects still initialising.
/// </summary>
public class UsefullData : MonoBehaviour
{
    // PlayerPrefs key names
    public const string k_logIn = "LogIn";
    public const string k_password = "Password";
    public const string k_lastLogIn = "LastLogIn";
    public const string k_lastPassword = "LastPassword";
    public const string k_nbLinesOfThumbnails = "NbLinesOfThumbnails";

    private const string ConfigKeyPrefix = "Config.";

    // The immediate-mode menus are laid out for a 1920x1080 screen.
    private const float ReferenceWidth = 1920f;
    private const float ReferenceHeight = 1080f;

    /// <summary>Objects whose designer is still building them; object instantiation waits for zero.</summary>
    public static int k_InitializingObject;

    /// <summary>Set on machines that cannot afford the full shaders: materials then use their decal texture.</summary>
    public static bool lowTechnologie;

    public static event Action<Texture2D> logoUpdated;

    private static Texture2D _logoTexture;

    /// <summary>The company logo; setting it raises logoUpdated.</summary>
    public static Texture2D _logo
    {
        get => _logoTexture;
        set
        {
            _logoTexture = value;
            logoUpdated?.Invoke(value);
        }
    }

    /// <summary>Scale of the immediate-mode menus: the screen size over the reference size, the tighter axis.</summary>
    public static float GlobalDisplayRatio => Mathf.Min(Screen.width / ReferenceWidth, Screen.height / ReferenceHeight);

    /// <summary>The stored value, or an empty string when none is stored.</summary>
    public static string GetConfig(string key)
    {
        return PlayerPrefs.GetString(ConfigKeyPrefix + key, string.Empty);
    }

    public static void SetConfig(string key, string value)
    {
        PlayerPrefs.SetString(ConfigKeyPrefix + key, value);
        PlayerPrefs.Save();
    }
}
