using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;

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
        }

        #region IBaseView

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

        #region EventHandlers

        private void _btnStartDiag_Click(object sender, RoutedEventArgs e)
        {
            // Drops any running animation so the bar returns to its base value before the new run
            // starts.
            _FilterDiagProgBar.BeginAnimation(ProgressBar.ValueProperty, null);

            // The bar fills from 0 to 100 over 58 seconds, about 1.7 per second.
            var duration = new Duration(TimeSpan.FromSeconds(58));
            var doubleanimation = new DoubleAnimation(0, 100, duration);

            _FilterDiagProgBar.BeginAnimation(ProgressBar.ValueProperty, doubleanimation);
        }

        private void _btnDiagCancel_Click(object sender, RoutedEventArgs e)
        {
            // Removing the animation puts the bar back to its base value rather than holding its
            // position.
            _FilterDiagProgBar.BeginAnimation(ProgressBar.ValueProperty, null);
        }

        #endregion
    }
}
