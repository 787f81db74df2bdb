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
        /// The bar is shown while the clearing runs (ShowClearRBIControl): showing it starts the bar
        /// from 0, hiding it, when the clearing ends or is cancelled, stops it.
        /// </summary>
        private void UserControl_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // Clears any running animation first. While the clearing runs, the bar fills from 0 to
            // 100 over two minutes, its usual length.
            this._ClearRBIProgBar.BeginAnimation(RangeBase.ValueProperty, null);
            if (!(bool)e.NewValue)
            {
                return;
            }
            var _duration = new Duration(TimeSpan.FromMinutes(2));
            var _doubleanimation = new DoubleAnimation(0, 100, _duration);
            this._ClearRBIProgBar.BeginAnimation(RangeBase.ValueProperty, _doubleanimation);
        }
        #endregion Private Methods
    }
}
