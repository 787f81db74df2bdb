namespace Prinetix.GelMan.UI
{
    using System;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Controls.Primitives;
    using System.Windows.Media.Animation;

    /// <summary>
    /// Interaction logic for ClearRBIControl.xaml
    /// </summary>
    public partial class ClearRBIControl : UserControl
    {
        #region Public Constructors

        public ClearRBIControl()
        {
            this.InitializeComponent();
        }

        #endregion Public Constructors

        #region Private Methods

        /// <summary>
        /// Fires on both show and hide, so the bar restarts from 0 each time visibility changes.
        /// </summary>
        private void UserControl_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // Clears any running animation first. The bar then fills from 0 to 100 over a fixed
            // two minutes, driven by time alone.
            this._ClearRBIProgBar.BeginAnimation(RangeBase.ValueProperty, null);
            var _duration = new Duration(TimeSpan.FromMinutes(2));
            var _doubleanimation = new DoubleAnimation(0, 100, _duration);
            this._ClearRBIProgBar.BeginAnimation(RangeBase.ValueProperty, _doubleanimation);
        }
        #endregion Private Methods
    }
}
