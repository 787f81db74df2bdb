namespace Prinetix.GelMan.UI
{
    using System.Windows.Controls;

    using Prinetix.GelMan.ViewModels;

    /// <summary>
    /// Interaction logic for BuildFlatFieldControl.xaml
    /// </summary>
    public partial class BuildFlatFieldControl : UserControl, IBaseView
    {
        #region Public Constructors

        /// <summary>
        /// The IBaseView members below give this view the BuildFlatFieldViewModel and enable it for
        /// the Admin level only; the user name is not shown here.
        /// </summary>
        public BuildFlatFieldControl()
        {
            this.InitializeComponent();
        }

        #endregion Public Constructors

        #region Public Methods

        public void SetDataContext()
        {
            this.DataContext = BaseViewContext.Find<BuildFlatFieldViewModel>(this, s => s.BuildFlatField);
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
