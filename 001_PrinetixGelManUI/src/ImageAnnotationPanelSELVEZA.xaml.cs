using System.Diagnostics.CodeAnalysis;
using System.Windows.Controls;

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
    }
}
