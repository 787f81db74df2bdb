namespace Prinetix.GelMan.UI
{
    using System.Windows.Controls;

    using Prinetix.GelMan.ViewModels;

    /// <summary>
    /// Interaction logic for DeleteFlatFieldControl.xaml
    /// </summary>
    public partial class DeleteFlatFieldControl : UserControl, IBaseView
    {
        #region Public Constructors

        /// <summary>
        /// The IBaseView members below give this view the DeleteFlatFieldViewModel and enable it for
        /// the Admin level only; the user name is not shown here.
        /// </summary>
        public DeleteFlatFieldControl()
        {
            this.InitializeComponent();
        }

        #endregion Public Constructors

        #region Public Methods

        public void SetDataContext()
        {
            this.DataContext = BaseViewContext.Find<DeleteFlatFieldViewModel>(this, s => s.DeleteFlatField);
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
