namespace Prinetix.GelMan.UI
{
    using System.Windows.Controls;

    /// <summary>
    /// Interaction logic for ExposureAutoEditButtons.xaml
    /// </summary>
    public partial class ExposureAutoEditButtons : UserControl
    {
        #region Public Constructors

        /// <summary>
        /// Only loads the XAML; the marker toggle is bound there to the application's ShowMarkers.
        /// </summary>
        public ExposureAutoEditButtons()
        {
            this.InitializeComponent();
        }

        #endregion Public Constructors
    }
}
