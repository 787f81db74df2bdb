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
        /// Only loads the XAML; the toggle button gets no handler here.
        /// </summary>
        public ExposureAutoEditButtons()
        {
            this.InitializeComponent();
        }

        #endregion Public Constructors
    }
}
