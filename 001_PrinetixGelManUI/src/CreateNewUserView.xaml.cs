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
            this.UserPassword.Password = string.Empty;
            // A created user clears the form's password, so the box is cleared with it.
            ManageCustomersViewModel vm = this.manageCustomer;
            vm.PropertyChanged += (s, e) =>
            {
                if (e.PropertyName == "Password" && string.IsNullOrEmpty(vm.Password) && vm == this.manageCustomer && this.UserPassword.Password.Length > 0)
                {
                    this.UserPassword.Password = string.Empty;
                }
            };
        }

        public void SetLoggedInUserName(string loginUser)
        {
            this.manageCustomer.LoggedInUser = loginUser;
        }

        /// <summary>
        /// Only an administrator creates users.
        /// </summary>
        public void SetAdminPermission(string adminPermission)
        {
            this.manageCustomer.IsAdmin = BaseViewContext.IsAdmin(adminPermission);
            this.IsEnabled = this.manageCustomer.IsAdmin;
        }
        #endregion Public Methods

        #region Private Methods

        /// <summary>
        /// A PasswordBox cannot be bound, so the typed password is handed to the view model here.
        /// </summary>
        private void UserPassword_PasswordChanged(object sender, RoutedEventArgs e)
        {
            this.manageCustomer.Password = this.UserPassword.Password;
        }
        #endregion Private Methods
    }
}
