namespace RentaRa.UI
{
    /// <summary>
    /// The modals ModalsManager can show or test by kind (ShowModalType, ISModalOpened).
    /// </summary>
    public enum ModalType
    {
        SettingsModal,
        InfoModal,
        PickLibraryPhotoModal,
        Explorer
    }
}
