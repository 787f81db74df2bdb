using System.Windows;
using System.Windows.Controls;

namespace Prinetix.GelMan.UI
{
    /// <summary>
    /// This control class implements EULA methods
    /// </summary>
    public partial class EULAWindow : Window
    {
        private bool _IsAcceptEULA;
        private bool _IsDoNotShowEULA;

        /// <summary>
        /// Constructor implementing EULAWindow methods
        /// </summary>
        public EULAWindow()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Gets or sets a value indicating whether get accept data for EULA or not.
        /// </summary>
        public bool IsAcceptEULA
        {
            get { return _IsAcceptEULA; }
            set { _IsAcceptEULA = value; }
        }

        /// <summary>
        /// Gets or sets a value indicating whether checkbox for stop accepting EULA or not.
        /// </summary>
        public bool IsDoNotShowEULA
        {
            get { return _IsDoNotShowEULA; }
            set { _IsDoNotShowEULA = value; }
        }

        /// <summary>
        /// This event is fired when disagree EULA button is clicked . 
        /// All change in the EULA window are fetch and assign by dialog result property.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void _btnDisagreeButton_Click(object sender, RoutedEventArgs e)
        {
            // The flag is set before DialogResult so a caller reading IsAcceptEULA after
            // ShowDialog returns sees the matching value.
            _IsAcceptEULA = false;
            // Setting DialogResult closes a window opened with ShowDialog and makes it return
            // false. On a window opened with Show it throws InvalidOperationException.
            this.DialogResult = false;
        }

        /// <summary>
        /// This event is fired when accept EULA button is clicked.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void _btnAgreeButton_Click(object sender, RoutedEventArgs e)
        {
            _IsAcceptEULA = true;
            _IsDoNotShowEULA = _DoNotShowEULAAgain.IsChecked == true;
            // ShowDialog returns true and the window closes.
            this.DialogResult = true;
        }
    }
}
