namespace Prinetix.GelMan.UI
{
    using System.Windows.Controls;

    using Prinetix.GelMan.ViewModels;

    /// <summary>
    /// Interaction logic for FocusCalibrationControl.xaml
    /// </summary>
    public partial class FocusCalibrationControl : UserControl, IBaseView
    {
        #region Public Constructors

        /// <summary>
        /// The IBaseView members below give this view the FocusCalibrationViewModel and enable it for
        /// the Admin level only; the user name is not shown here.
        /// </summary>
        public FocusCalibrationControl()
        {
            this.InitializeComponent();
        }

        #endregion Public Constructors

        #region Public Methods

        public void SetDataContext()
        {
            this.DataContext = BaseViewContext.Find<FocusCalibrationViewModel>(this, s => s.FocusCalibration);
        }

        public void SetLoggedInUserName(string loginUser)
        {
        }

        public void SetAdminPermission(string adminPermission)
        {
            this.IsEnabled = BaseViewContext.IsAdmin(adminPermission);
        }

        #endregion Public Methods
    }
}
