namespace Prinetix.GelMan.ViewModels
{
    /// <summary>
    /// A user's permission. The name "Admin" grants the admin pages.
    /// </summary>
    public enum UserLevel
    {
        Admin,
        User
    }
}
