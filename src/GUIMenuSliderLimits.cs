/*
 * Fixed layout sizes and value bounds for the app's adjustment sliders. The bounds are declared as
 * Min/Max pairs of plain floats, each in its own control's units.
 */
using UnityEngine;

public class GUIMenuSliderLimits
{
    public const float RangeSlider = 500f;
    public const float DepthSlider = 70f;
    public const float WidthCell = 50f;
    public const float WidthText = 100f;

    /// <summary>
    /// In every pair Min is below Max. The rotation and orientation tops (359.9 and 359) stay short
    /// of a full 360.
    /// </summary>
    public const float GlobalScaleMin = 0.11f, GlobalScaleMax = 4f;
    public const float LocalScaleMin = 0.11f, LocalScaleMax = 4f;
    public const float SurfaceScaleMin = 0.25f, SurfaceScaleMax = 10f;
    public const float HeightMin = -50f, HeightMax = 50f;
    public const float RotationMin = 0f, RotationMax = 359.9f;
    public const float TiltMin = -10f, TiltMax = 90f;
    public const float RollMin = -15f, RollMax = 15f;
    public const float PerspectiveMin = 40f, PerspectiveMax = 90f;
    public const float PanMin = -180f, PanMax = 180f;
    public const float HourMin = -78f, HourMax = 78f;
    public const float OrientationMin = 0f, OrientationMax = 359f;
    public const float LuminosityMin = 0f, LuminosityMax = 0.9f;
    public const float ReflectionMin = 0f, ReflectionMax = 1f;

    public const float RadiusMin = 0f, RadiusMax = 90f;

    public const float FunctionAnimationMin = 0f, FunctionAnimationMax = 1f;

    public const float FunctionSpaConfigLightMin = 0f, FunctionSpaConfigLightMax = 254.9f;
}
