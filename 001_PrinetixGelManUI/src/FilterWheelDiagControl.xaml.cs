/*
 * Drives a progress bar for filter-wheel diagnostics run through the AdminSettingsViewModel that
 * SetDataContext takes from BaseViewContext, and enables the control only at admin level. The
 * start button runs the diagnostics command and, if the view model then reports IsFilterWheelDiag,
 * animates the bar from 0 to 100 over 58 seconds. Cancel clears the animation and runs the cancel
 * command. A handler on whichever view model is the data context clears the animation when
 * IsFilterWheelDiag turns false.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;
using Prinetix.GelMan.ViewModels;

namespace Prinetix.GelMan.UI
{
    /// <summary>
    /// Interaction logic for FilterWheelDiagControl.xaml
    /// </summary>
    public partial class FilterWheelDiagControl : UserControl, IBaseView
    {
        public FilterWheelDiagControl()
        {
            InitializeComponent();
            // The bar stops when the diagnostics end, however they end.
            this.DataContextChanged += (s, e) =>
            {
                // Unhooking the old view model keeps it from clearing this bar after the data
                // context has been replaced.
                if (e.OldValue is AdminSettingsViewModel oldVm)
                {
                    oldVm.PropertyChanged -= this.Settings_PropertyChanged;
                }
                if (e.NewValue is AdminSettingsViewModel newVm)
                {
                    newVm.PropertyChanged += this.Settings_PropertyChanged;
                }
            };
        }

        #region IBaseView

        public void SetDataContext()
        {
            this.DataContext = BaseViewContext.Find<AdminSettingsViewModel>(this, s => s.Settings);
        }

        public void SetLoggedInUserName(string loginUser)
        {
        }

        public void SetAdminPermission(string adminPermission)
        {
            this.IsEnabled = BaseViewContext.IsAdmin(adminPermission);
        }

        #endregion

        #region EventHandlers

        private void _btnStartDiag_Click(object sender, RoutedEventArgs e)
        {
            // Clearing first resets the bar even when the method returns early below.
            _FilterDiagProgBar.BeginAnimation(ProgressBar.ValueProperty, null);

            AdminSettingsViewModel vm = this.DataContext as AdminSettingsViewModel;
            if (vm == null)
            {
                return;
            }
            vm.FilterWheelDiagCommand.Execute(null);
            // The bar runs only while the diagnostics run (not in simulation or stand-alone mode).
            if (!vm.IsFilterWheelDiag)
            {
                return;
            }

            // The 58-second span is fixed, so the bar does not follow real progress from the view
            // model.
            var duration = new Duration(TimeSpan.FromSeconds(58));
            var doubleanimation = new DoubleAnimation(0, 100, duration);

            _FilterDiagProgBar.BeginAnimation(ProgressBar.ValueProperty, doubleanimation);
        }

        private void _btnDiagCancel_Click(object sender, RoutedEventArgs e)
        {
            _FilterDiagProgBar.BeginAnimation(ProgressBar.ValueProperty, null);
            AdminSettingsViewModel vm = this.DataContext as AdminSettingsViewModel;
            if (vm != null)
            {
                vm.FilterDiagCancelCommand.Execute(null);
            }
        }

        private void Settings_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // The cast holds because this handler is only attached to AdminSettingsViewModel
            // instances.
            if (e.PropertyName == "IsFilterWheelDiag" && !((AdminSettingsViewModel)sender).IsFilterWheelDiag)
            {
                _FilterDiagProgBar.BeginAnimation(ProgressBar.ValueProperty, null);
            }
        }

        #endregion
    }
}
