/// <summary>
/// State of a menu panel's open/close animation (GUIMenuAnimation.Status). Open, Close and Static
/// are the names GUIMenuSlider uses for the same states as Opening, Closing and Idle.
/// </summary>
public enum MenuAnimationMode
{
    Idle,
    Opening,
    Closing,

    Static = Idle,
    Open = Opening,
    Close = Closing
}
