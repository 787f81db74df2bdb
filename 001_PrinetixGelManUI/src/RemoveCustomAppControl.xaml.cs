using System.Windows.Controls;
using Prinetix.GelMan.ViewModels;

namespace Prinetix.GelMan.UI
{
    /// <summary>
    /// This control class is admins parameter settings for custom application removing.
    /// If custom applications are not added then remove application section will be disabled.
    /// To show remove custom application functionality click on remove custom application button.
    /// This list will display all applications that are added to the GelMan software.
    /// If any of the add application will disable then it will disappear from tool bar of GelMan software.
    /// </summary>
    public partial class RemoveCustomAppControl : UserControl, IBaseView
    {
        /// <summary>
        /// Constructor implamenting RemoveCustomAppControl class.
        /// </summary>
        public RemoveCustomAppControl()
        {
            // The named fields such as _listBoxCustomApp and _btnCustomAppRemove are null until
            // InitializeComponent runs, so it must stay first in the constructor. Any code that
            // fills the list or wires the Remove button has to come after it.
            InitializeComponent();
        }

        /// <summary>
        /// This method is responsible for the settig datacontext  
        /// </summary>
        public void SetDataContext()
        {
            var vm = BaseViewContext.Find<RemoveCustomAppViewModel>(this, s => s.RemoveCustomApplication);
            if (vm != null)
            {
                // The list shows the presets of the user now logged in.
                vm.Refresh();
            }
            this.DataContext = vm;
        }

        /// <summary>
        /// This method is responsible for the getting loggedin user name 
        /// </summary>
        /// <param name="loginUser"></param>
        public void SetLoggedInUserName(string loginUser)
        {
        }

        /// <summary>
        /// This method is responsible for the getting admin permission 
        /// </summary>
        /// <param name="adminPermission"></param>
        public void SetAdminPermission(string adminPermission)
        {
            this.IsEnabled = BaseViewContext.IsAdmin(adminPermission);
        }
    }
}
