using System.Windows.Controls;

namespace Prinetix.GelMan.UI
{
    /// <summary>
    /// Interaction logic for EmissionFiltersEditControl.xaml
    /// </summary>
    public partial class EmissionFiltersEditControl : UserControl, IBaseView
    {
        #region Constructor

        public EmissionFiltersEditControl()
        {
            // The IBaseView members below give this control the EmissionFiltersEditViewModel
            // (initialized before it binds) and enable it for the Admin level only.
            InitializeComponent();
        }

        #endregion

        #region IBaseView Members

        public void SetDataContext()
        {
            var vm = BaseViewContext.Find<Prinetix.GelMan.ViewModels.EmissionFiltersEditViewModel>(this, s => s.EmissionFiltersEdit);
            if (vm != null)
            {
                vm.Initialize();
            }
            this.DataContext = null;
            this.DataContext = vm;
        }

        public void SetLoggedInUserName(string loginUser)
        {
        }

        public void SetAdminPermission(string adminPermission)
        {
            this.IsEnabled = BaseViewContext.IsAdmin(adminPermission);
        }

        #endregion
    }
}
