using System;
using System.ComponentModel;
using System.IO;
using System.Windows;
using System.Windows.Input;
using System.Windows.Threading;
using Prinetix.Common.Interfaces;
using Prinetix.GelMan.UI;
using Prinetix.GelMan.ViewModels;

namespace GelMan
{
    /// <summary>
    /// The program's window: hosts the pages of each GelManMode and is the UI host of the
    /// imaging system, which runs its work on this window's dispatcher.
    /// </summary>
    public partial class MainWindow : Window, IImagingSystemHost
    {
        public MainWindow()
        {
            // The system is built before the pages, so views that reach it while being built find it.
            ImagingSystem = new GelManSystemViewModel(this);
            InitializeComponent();
            DataContext = ImagingSystem;
            ImagingSystem.PropertyChanged += ImagingSystem_PropertyChanged;
            UserSettingsViewModel.CaptureAvatar = OpenCaptureAvatar;
        }

        public GelManSystemViewModel ImagingSystem { get; private set; }

        public Dispatcher HostDispatcher
        {
            get { return Dispatcher; }
        }

        public void InvokeOnUI(Action action)
        {
            Dispatcher.Invoke(action);
        }

        public void BeginInvokeOnUI(Action action)
        {
            Dispatcher.BeginInvoke(action);
        }

        public void ShowErrorDialog(string caption, string message)
        {
            InvokeOnUI(() => MessageBox.Show(this, message, caption, MessageBoxButton.OK, MessageBoxImage.Error));
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // App sets its version after building this window, so it is read here.
            ImagingSystem.VersionString = ((App)Application.Current).VersionString;
            ImagingSystem.Connect();
        }

        /// <summary>
        /// Entering Setup hands the settings pages the logged-in user; only "Admin" sees the
        /// system pages (e-mail, filters, flat field, focus calibration, filter wheel).
        /// </summary>
        private void ImagingSystem_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName != "GelManMode" || ImagingSystem.GelManMode != GelManMode.Setup)
                return;

            string user = ImagingSystem.Settings.UserName;
            string permission = ImagingSystem.Settings.UserPermission;
            foreach (IBaseView page in new IBaseView[] { _UserSettingsPage, _ManageCustomersPage, _CreateNewUserPage,
                _RemoveCustomAppPage, _SendMailPage, _EmissionFiltersPage, _BuildFlatFieldPage, _DeleteFlatFieldPage, _FocusCalibrationPage, _FilterWheelPage })
            {
                page.SetDataContext();
                page.SetLoggedInUserName(user);
                page.SetAdminPermission(permission);
            }

            Visibility adminPages = (permission == UserLevel.Admin.ToString()) ? Visibility.Visible : Visibility.Collapsed;
            foreach (UIElement tab in new UIElement[] { _CreateNewUserPage, _EmailTab, _FiltersTab, _FlatFieldTab, _FocusCalibrationTab, _FilterWheelTab })
                tab.Visibility = adminPages;
            UIElement selected = _SetupTabs.SelectedItem as UIElement;
            if (selected != null && selected.Visibility != Visibility.Visible)
                _SetupTabs.SelectedIndex = 0;
        }

        private void LoginTab_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // While logged in the header reads Logout: it logs the user out, which returns to Login.
            if (ImagingSystem.UserLoggedIn)
            {
                e.Handled = true;
                ImagingSystem.UserSettings.Logout();
            }
        }

        private void Window_Closing(object sender, CancelEventArgs e)
        {
            // The gallery asks about unsaved images, and may cancel; otherwise it saves its dock layout.
            _GalleryPanel.Window_Closing(sender, e);
        }

        /// <summary>
        /// Opens the avatar window to capture a picture into imagePath; true when one was saved.
        /// </summary>
        private bool OpenCaptureAvatar(string imagePath)
        {
            DateTime before = File.Exists(imagePath) ? File.GetLastWriteTimeUtc(imagePath) : DateTime.MinValue;
            new CaptureAvatar(imagePath) { Owner = this }.ShowDialog();
            return File.Exists(imagePath) && File.GetLastWriteTimeUtc(imagePath) != before;
        }
    }
}
