namespace Prinetix.GelMan.UI
{
    using System.Windows.Controls;

    /// <summary>
    /// Interaction logic for ApplyMarkerControl.xaml
    /// </summary>
    public partial class ApplyMarkerControl : UserControl
    {
        /// <summary>
        /// Only loads the XAML layout; this code-behind holds no marker logic.
        /// </summary>
        public ApplyMarkerControl()
        {
            this.InitializeComponent();
        }
    }
}
