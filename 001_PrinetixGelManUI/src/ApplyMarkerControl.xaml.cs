namespace Prinetix.GelMan.UI
{
    using System.Windows.Controls;

    /// <summary>
    /// Interaction logic for ApplyMarkerControl.xaml
    /// </summary>
    public partial class ApplyMarkerControl : UserControl
    {
        /// <summary>
        /// Only loads the XAML layout; it binds, from the document's ImageViewModel, to the system's
        /// ApplyMarkerViewModel, which holds the marker logic.
        /// </summary>
        public ApplyMarkerControl()
        {
            this.InitializeComponent();
        }
    }
}
