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
        /// The IBaseView members below are empty. This view sets no data context and ignores the
        /// user name and permission.
        /// </summary>
        public DeleteFlatFieldControl()
        {
            this.InitializeComponent();
        }

        #endregion Public Constructors

        #region Public Methods

        public void SetDataContext()
        {
        }

        public void SetLoggedInUserName(string loginUser)
        {
        }

        public void SetAdminPermission(string adminPermission)
        {
        }

        #endregion Public Methods
    }
}
