/*
 * Code-behind that only loads the panel's XAML, so the panel's behaviour lives in that markup.
 */
using System.Windows.Controls;

namespace Prinetix.GelMan.UI
{
    /// <summary>
    /// Interaction logic for ImageProcessingPanelSELVEZA.xaml
    /// </summary>
    public partial class ImageProcessingPanelSELVEZA : UserControl
    {
        public ImageProcessingPanelSELVEZA()
        {
            InitializeComponent();
        }
    }
}
