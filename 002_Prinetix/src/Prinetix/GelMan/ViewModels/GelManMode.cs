namespace Prinetix.GelMan.ViewModels
{
    /// <summary>
    /// The main window's pages. GelManModeIndex casts a value to the page index, so the order here
    /// is the order of the pages.
    /// </summary>
    public enum GelManMode
    {
        Login,
        Setup,
        DarkRoom,
        ImageGallerySELVEZA,
        Image
    }
}
