/*
 * Loads its XAML and exposes its DataContext as an ImageOverviewPaneViewModel through a private
 * property, whose hard cast throws if the context holds another type.
 */
using System.Windows.Controls;

namespace Prinetix.GelMan.UI
{
    /// <summary>
    /// Interaction logic for ImageOverviewPaneView.xaml
    /// </summary>
    public partial class ImageOverviewPaneView : UserControl
    {
        public ImageOverviewPaneView()
        {
            InitializeComponent();
        }

        private ViewModels.ImageOverviewPaneViewModel ViewModel
        {
            get { return (ViewModels.ImageOverviewPaneViewModel)DataContext; }
        }
    }
}
