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
            // These IBaseView members do nothing here, so calls through the shared view interface
            // leave this control unchanged.
            InitializeComponent();
        }

        #endregion

        #region IBaseView Members

        public void SetDataContext()
        {
        }

        public void SetLoggedInUserName(string loginUser)
        {
        }

        public void SetAdminPermission(string adminPermission)
        {
        }

        #endregion
    }
}
