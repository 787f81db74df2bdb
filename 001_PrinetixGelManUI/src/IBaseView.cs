namespace Prinetix.GelMan.UI
{
    using System;
    using System.Windows;

    using Prinetix.GelMan.ViewModels;

    public interface IBaseView
    {
        void SetDataContext();

        void SetLoggedInUserName(string loginUser);

        /// <summary>
        /// The permission is passed as a string rather than a flag.
        /// </summary>
        void SetAdminPermission(string adminPermission);
    }

    /// <summary>
    /// Finds the view model an IBaseView page shows: its DataContext when that is already the page's
    /// view model, else the page's part of the GelManSystemViewModel (its DataContext or the main
    /// window's).
    /// </summary>
    internal static class BaseViewContext
    {
        public static T Find<T>(FrameworkElement view, Func<GelManSystemViewModel, T> pick) where T : class
        {
            T own = view.DataContext as T;
            if (own != null)
            {
                return own;
            }

            GelManSystemViewModel system = view.DataContext as GelManSystemViewModel;
            if (system == null && Application.Current != null && Application.Current.MainWindow != null)
            {
                system = Application.Current.MainWindow.DataContext as GelManSystemViewModel;
            }

            return system == null ? null : pick(system);
        }

        /// <summary>Only the exact text "Admin" (UserLevel.Admin) grants the admin pages.</summary>
        public static bool IsAdmin(string adminPermission)
        {
            return adminPermission == "Admin";
        }
    }
}
