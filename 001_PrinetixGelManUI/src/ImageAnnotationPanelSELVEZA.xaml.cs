using System.Diagnostics.CodeAnalysis;
using System.Windows;
using System.Windows.Controls;
using Prinetix.GelMan.ViewModels;

namespace Prinetix.GelMan.UI
{
    [SuppressMessage("Microsoft.StyleCop.CSharp.NamingRules", "SA1300:ElementMustBeginWithUpperCaseLetter", Justification = "Reviewed. Suppression is OK here.")]

    /// <summary>
    /// Interaction logic for ImageAnnotationPanelSELVEZA.xaml
    /// </summary>
    public partial class ImageAnnotationPanelSELVEZA : UserControl
    {
        public ImageAnnotationPanelSELVEZA()
        {
            // Builds the toggle buttons declared in the XAML; named elements are null until this
            // runs.
            InitializeComponent();
        }

        /// <summary>
        /// Opens the send-mail dialog for the active image of the gallery (this panel's
        /// MainWindowViewModel); the button springs back once the dialog closes.
        /// </summary>
        private void _EmailButton_Click(object sender, RoutedEventArgs e)
        {
            MainWindowViewModel vm = this.DataContext as MainWindowViewModel;
            if (vm != null && vm.ActiveDocument != null)
            {
                SendMailWindow mail = new SendMailWindow(vm.Owner.SendMailSettingsVM, vm.ActiveDocument);
                mail.Owner = Window.GetWindow(this);
                mail.ShowDialog();
            }
            this._EmailButton.IsChecked = false;
        }
    }
}
