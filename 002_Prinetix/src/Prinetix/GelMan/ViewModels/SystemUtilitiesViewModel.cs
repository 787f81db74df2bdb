using Prinetix.WPF.Framework.Patterns;

namespace Prinetix.GelMan.ViewModels
{
    /// <summary>
    /// Backs SystemUtilitiesWindow, opened from the dark-room viewer for Chemi presets only: the
    /// chemi crop resolution and the camera utilities for chemiluminescence (clearing the residual
    /// bulk image, building and deleting flat fields).
    /// </summary>
    public class SystemUtilitiesViewModel : ViewModelBase
    {
        private GelManSystemViewModel _Owner;

        public SystemUtilitiesViewModel(GelManSystemViewModel owner)
        {
            _Owner = owner;
        }

        public string ChemiResolution
        {
            get { return _Owner.ChemiResolution; }
        }

        /// <summary>
        /// Clear residual bulk image (ClearRBICommand, CancelClearRBICommand, ShowClearRBIControl).
        /// </summary>
        public AdminSettingsViewModel Settings
        {
            get { return _Owner.Settings; }
        }

        public BuildFlatFieldViewModel BuildFlatField
        {
            get { return _Owner.BuildFlatField; }
        }

        public DeleteFlatFieldViewModel DeleteFlatField
        {
            get { return _Owner.DeleteFlatField; }
        }
    }
}
