namespace Prinetix.GelMan.UI
{
    public interface IBaseView
    {
        void SetDataContext();

        void SetLoggedInUserName(string loginUser);

        /// <summary>
        /// The permission is passed as a string rather than a flag.
        /// </summary>
        void SetAdminPermission(string adminPermission);
    }
}
