namespace RentaRa.UI.Montage
{
    /// <summary>The setting the right menu's sliders and gestures are driving.</summary>
    public enum RightMenuMontageActions
    {
        None,
        Scale,
        Tilt,
        Prespective,
        Roll,
        Time,
        Orientation,
        Luminosty,
        LightPower
    }
}
