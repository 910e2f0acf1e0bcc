namespace RentaRa.UI.Montage
{
    /// <summary>A montage panel that CanvasMontage can list among the open menus and close.</summary>
    public interface IMenuUI
    {
        void Open();
        void Close();
        bool IsOpened();
        bool IsSubMenuOpened();
    }
}
