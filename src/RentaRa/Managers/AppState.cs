namespace RentaRa.Managers
{
    /// <summary>
    /// Which part of the application is running; GameManager runs the autosave only in Montage.
    /// </summary>
    public enum AppState
    {
        ActivationMenu,
        MainMenu,
        Montage
    }
}
