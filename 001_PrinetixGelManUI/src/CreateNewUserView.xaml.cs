namespace Prinetix.GelMan.UI
{
    using System.Windows;
    using System.Windows.Controls;

    using Prinetix.GelMan.ViewModels;

    /// <summary>
    /// Interaction logic for CreateNewUserView.xaml
    /// </summary>
    public partial class CreateNewUserView : UserControl, IBaseView
    {
        #region Private Fields

        private ManageCustomersViewModel manageCustomer;

        #endregion Private Fields

        #region Public Constructors

        public CreateNewUserView()
        {
            this.InitializeComponent();
            // The view builds its own view model here and does not wait for SetDataContext to be
            // called from outside.
            this.SetDataContext();
        }
        #endregion Public Constructors

        #region Public Methods

        public void SetDataContext()
        {
            // Each call creates and initializes a fresh view model, replacing the previous one and
            // its entered state. Initialize runs before the model becomes the DataContext.
            this.manageCustomer = new ManageCustomersViewModel();
            this.manageCustomer.Initialize();
            this.DataContext = this.manageCustomer;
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
