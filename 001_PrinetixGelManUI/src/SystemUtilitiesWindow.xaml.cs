using System.Windows;
using Prinetix.GelMan.ViewModels;

namespace Prinetix.GelMan.UI
{
    /// <summary>
    /// Modal window of the chemi utilities (residual image clearing, flat field build and delete).
    /// DataContext is the SystemUtilitiesViewModel; ImagingSystemViewModel gives the logged-in user,
    /// whose level enables the flat-field pages as on the settings page.
    /// </summary>
    public partial class SystemUtilitiesWindow : Window
    {
        public SystemUtilitiesWindow()
        {
            this.InitializeComponent();
        }

        public GelManSystemViewModel ImagingSystemViewModel { get; set; }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            foreach (IBaseView page in new IBaseView[] { this._BuildFlatFieldControl, this._DeleteFlatFieldControl })
            {
                page.SetLoggedInUserName(this.ImagingSystemViewModel.Settings.UserName);
                page.SetAdminPermission(this.ImagingSystemViewModel.Settings.UserPermission);
            }
        }
    }
}
