/*
 * Code-behind for a user control that only loads its XAML, so its behaviour comes from that markup
 * and its bindings, and the attribute suppresses a StyleCop naming rule.
 */
using System.Diagnostics.CodeAnalysis;
using System.Windows.Controls;

namespace Prinetix.GelMan.UI
{
    [SuppressMessage("Microsoft.StyleCop.CSharp.NamingRules", "SA1300:ElementMustBeginWithUpperCaseLetter", Justification = "Reviewed. Suppression is OK here.")]

    /// <summary>
    /// Interaction logic for ImageCountSelector.xaml
    /// </summary>
    public partial class ImageCountSelector : UserControl
    {
        public ImageCountSelector()
        {
            InitializeComponent();
        }
    }
}
