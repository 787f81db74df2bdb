/*
 * Runs a touch numpad for entering an exposure time (minutes, seconds, milliseconds) and a capture
 * frame count, and writes the entered values to the selected image channel of the
 * DarkRoomViewModel. The constructor hooks mouse and focus events so that a tap on an unfocused
 * box only focuses it and its text gets selected. _ExpTimeTextBox_GotFocus records the box that
 * received focus in _currentTextBox and _currentTextBoxFocus. _Numpad_Click then edits that box at
 * its caret or selection. The Enter key parses every box and commits the values, subject to the
 * camera's minimum exposure.
 */
namespace Prinetix.GelMan.UI
{
    using System;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Input;
    using System.Windows.Media;
    using Prinetix.GelMan.ViewModels;

    /// <summary>
    /// Interaction logic for ImageTimeSelector.xaml
    /// </summary>
    public partial class ImageTimeSelector : UserControl
    {
        #region Private member variables
        /// <summary>
        /// Holds the new text built by a key press before it is written into the current box.
        /// </summary>
        string _currentUserInput = string.Empty;
        /// <summary>
        /// The box the numpad keys edit; it stays null until a box has received focus.
        /// </summary>
        TextBox _currentTextBox = null;
        /// <summary>
        /// The field whose text was last selected in full; like _currentTextBoxFocus it starts as
        /// None, the enum's default.
        /// </summary>
        TextBoxFocus _previousTextBoxFocus;
        TextBoxFocus _currentTextBoxFocus;
        
        #endregion Private member variables

        #region Public Constructors
        public ImageTimeSelector()
        {
            InitializeComponent();
            // Passing true (handledEventsToo) makes these handlers run even when the TextBox has
            // already handled the event itself.
            this.AddHandler(UIElement.PreviewMouseLeftButtonDownEvent, new MouseButtonEventHandler(SelectivelyIgnoreMouseButton), true);
            this.AddHandler(TextBox.GotKeyboardFocusEvent, new RoutedEventHandler(SelectAllText), true);
            this.AddHandler(TextBox.MouseDoubleClickEvent, new RoutedEventHandler(SelectAllText), true);
           
        }
        #endregion Public Constructors

        #region Private Methods
        /// <summary>
        /// Climbs from the clicked element to its enclosing TextBox, because a click usually lands
        /// on an element inside the box's template.
        /// </summary>
        private void SelectivelyIgnoreMouseButton(object sender, MouseButtonEventArgs e)
        {
            // Find the TextBox
            DependencyObject parent = e.OriginalSource as UIElement;
            while (parent != null && !(parent is TextBox))
                parent = VisualTreeHelper.GetParent(parent);

            if (parent != null)
            {
                TextBox textBox = (TextBox)parent;
                if (!textBox.IsKeyboardFocusWithin)
                {
                    // If the text box is not yet focused, give it the focus and
                    // stop further processing of this click event.
                    textBox.Focus();
                    // Marking the click handled stops the TextBox from placing its caret there,
                    // which would undo the selection SelectAllText makes on focus.
                    e.Handled = true;
                }
            }
        }

        private void SelectAllText(object sender, RoutedEventArgs e)
        {
            TextBox tb = e.OriginalSource as TextBox;
            // Selects only when the current field differs from the one last selected, so
            // refocusing the same field leaves the caret where it was.
            if (tb != null && _currentTextBoxFocus != _previousTextBoxFocus)
            {
                tb.SelectAll();
                _previousTextBoxFocus = _currentTextBoxFocus;
            }
        }
        #endregion Private Methods

        #region Event Handlers


        /// <summary>
        /// The Enter key commits all fields and the Back key deletes; any other button inserts its
        /// Content text into the current box.
        /// </summary>
        private void _Numpad_Click(object sender, RoutedEventArgs e)
        {
            Button clickedButton = sender as Button;
            // The DataContext must be a DarkRoomViewModel; the cast throws for any other type.
            DarkRoomViewModel vm = (DarkRoomViewModel)this.DataContext;
            if (clickedButton == _NumpadEnter)
            {
                int timeMin = 0;
                int timeSec = 0;
                int timeMilli = 0;
                int numFrames = 0;

                // An empty box counts as 0.
                if (!string.IsNullOrEmpty(_MinutesTextBox.Text))
                    timeMin = Convert.ToInt32(_MinutesTextBox.Text);
                if (!string.IsNullOrEmpty(_SecondsTextBox.Text))
                    timeSec = Convert.ToInt32(_SecondsTextBox.Text);
                if (!string.IsNullOrEmpty(_MillisecondsTextBox.Text))
                    timeMilli = Convert.ToInt32(_MillisecondsTextBox.Text);
                if (!string.IsNullOrEmpty(_ImageFrameCount.Text))
                {
                   numFrames = Convert.ToInt32(_ImageFrameCount.Text);
                }

                // The text boxes bind OneWay (keys set their text with SetCurrentValue, which keeps
                // the binding), so typed values reach the channel only here.
                // Minutes, seconds and frames are stored before the minimum check. Milliseconds
                // are stored only after it passes, and a rejected entry keeps the panel open.
                vm.Owner.SelectedApplication.SelectedImageChannel.TimeMinutes = timeMin;
                vm.Owner.SelectedApplication.SelectedImageChannel.TimeSeconds = timeSec;
                vm.Owner.SelectedApplication.SelectedImageChannel.NumCaptureFrames = numFrames;
                // The minimum applies only when minutes and seconds are both 0. MinExposureTime is
                // in seconds, so it is compared in milliseconds.
                if(timeMin == 0 && timeSec == 0 && timeMilli < vm.Owner.Camera.MinExposureTime * 1000)
                {
                    string _Text = "Exposure time too low";
                    // The cast truncates the minimum, e.g. a MinExposureTime of 0.05 gives 50, and
                    // entering 0:00 with 30 ms is rejected.
                    string _Message = string.Format("Minimum exposure time is {0} milliseconds", (int)(vm.Owner.Camera.MinExposureTime * 1000));

                    MessageBox.Show(_Message, _Text);
                    return;
                }
                vm.Owner.SelectedApplication.SelectedImageChannel.TimeMilliseconds = timeMilli;
                // The panel closes only after every value, milliseconds included, has been stored.
                vm.ShowExposureEditPanel = false;
                return;
            }

            if (clickedButton == _NumpadBack)
            {
                // Before any field has been chosen there is nothing to delete.
                if (_currentTextBox == null)
                {
                    return;
                }
                int selectionIndex = 0;
                string selectedTextToDelete = _currentTextBox.SelectedText;
                _currentUserInput = string.Empty;
                // With a selection, Back removes the selected text; with no selection, it removes
                // the character before the caret; with the caret at 0, nothing changes.
                if (!string.IsNullOrEmpty(selectedTextToDelete))
                {
                    _currentUserInput = _currentTextBox.Text.Remove(_currentTextBox.SelectionStart, _currentTextBox.SelectionLength);
                    _currentTextBox.SetCurrentValue(TextBox.TextProperty, _currentUserInput);
                    _currentTextBox.SelectionStart += 1;
                    _currentTextBox.SelectionLength = 0;
                    return;
                }
                else if (_currentTextBox.SelectionStart != 0)
                {
                    // E.g. text "125" with the caret at 2 removes index 1, giving "15" with the
                    // caret at 1.
                    selectionIndex = _currentTextBox.SelectionStart - 1;
                    _currentUserInput = _currentTextBox.Text.Remove(selectionIndex, 1);
                    _currentTextBox.SetCurrentValue(TextBox.TextProperty, _currentUserInput);
                    _currentTextBox.SelectionStart = selectionIndex;
                    _currentTextBox.SelectionLength = 0;
                    return;
                }
                return;
            }
            else
            {
                // With no box chosen yet, the first key goes to the frame count when exposure is
                // not manual, and to minutes otherwise.
                if (_currentTextBox == null)
                {
                    if (vm.Owner.SelectedApplication.SelectedImageChannel.IsNotManualExposure)
                        _ImageFrameCount.Focus();
                    else
                        _MinutesTextBox.Focus();

                }
                // In manual exposure, digits typed while the frame count is current are redirected
                // to the minutes box.
                if (_currentTextBox == _ImageFrameCount && !vm.Owner.SelectedApplication.SelectedImageChannel.IsNotManualExposure)
                {
                    _MinutesTextBox.Focus();
                    _currentTextBoxFocus = TextBoxFocus.Minutes;
                }
                    

                int selectionIndexImage = 0;
                bool isProceed = false;
                string selectedTextToDeleteImage = _currentTextBox.SelectedText;

                _currentUserInput = string.Empty;
                // Typing over a selection replaces it whatever MaxLength is; without a selection a
                // digit is inserted only below MaxLength, and at the limit only the warning is
                // set.
                if (!string.IsNullOrEmpty(selectedTextToDeleteImage))
                {
                    _currentUserInput = _currentTextBox.Text.Remove(_currentTextBox.SelectionStart, _currentTextBox.SelectionLength).Insert(_currentTextBox.SelectionStart, clickedButton.Content.ToString());
                    isProceed = true;
                }
                else if (_currentTextBox.Text.Length < _currentTextBox.MaxLength)
                {
                    // A successful insert clears any earlier digit-limit warning.
                    vm.Owner.SelectedApplication.SelectedImageChannel.MaximumFrameNumerWaring = "";
                    selectionIndexImage = _currentTextBox.SelectionStart;
                    _currentUserInput = _currentTextBox.Text.Insert(_currentTextBox.SelectionStart, clickedButton.Content.ToString());
                    isProceed = true;

                } else if(_currentTextBox.Text.Length >= _currentTextBox.MaxLength)
                {
                    // E.g. a box with MaxLength 2 already holding "59" shows "Only 2 digits are
                    // allowed…".
                    vm.Owner.SelectedApplication.SelectedImageChannel.MaximumFrameNumerWaring = string.Format("Only {0} digits are allowed, please select to overwrite or click Backspace.", _currentTextBox.MaxLength);
                }
                if (isProceed)
                {
                    _currentTextBox.SetCurrentValue(TextBox.TextProperty, _currentUserInput);
                    // The caret moves one past the insertion point, e.g. "15" with the caret at 1
                    // plus "2" gives "125" with the caret at 2; after replacing a selection
                    // selectionIndexImage is still 0, so the caret lands at 1.
                    _currentTextBox.SelectionStart = selectionIndexImage + 1;
                    _currentTextBox.SelectionLength = 0;
                }
            }
        }

        private void _ExpTimeTextBox_GotFocus(object sender, RoutedEventArgs e)
        {
            // Any sender becomes the current box; one that is not among the four boxes leaves
            // _currentTextBoxFocus unchanged.
            _currentTextBox = sender as TextBox;
            if (_currentTextBox == _MinutesTextBox)
            {
                _currentTextBoxFocus = TextBoxFocus.Minutes;
                return;
            }
            if (_currentTextBox == _SecondsTextBox)
            {
                _currentTextBoxFocus = TextBoxFocus.Seconds;
                return;
            }
            if (_currentTextBox == _MillisecondsTextBox)
            {
                _currentTextBoxFocus = TextBoxFocus.Milliseconds;
                return;
            }
            if(_currentTextBox == _ImageFrameCount)
            {
                _currentTextBoxFocus = TextBoxFocus.Frame;
                return;
            }

        }
        #endregion Event Handlers

        #region Private Methods
        /// <summary>
        /// Sums the three time boxes into seconds, empty boxes counting as 0, e.g. 1 min, 30 s and
        /// 250 ms give 90.25.
        /// </summary>
        private double _GetExposureTimeInSeconds()
        {
            int timeMin = 0;
            int timeSec = 0;
            int timeMilli = 0;
            double totalSec = 0d;

            if (!string.IsNullOrEmpty(_MinutesTextBox.Text))
                timeMin = Convert.ToInt32(_MinutesTextBox.Text);
            if (!string.IsNullOrEmpty(_SecondsTextBox.Text))
                timeSec = Convert.ToInt32(_SecondsTextBox.Text);
            if (!string.IsNullOrEmpty(_MillisecondsTextBox.Text))
                timeMilli = Convert.ToInt32(_MillisecondsTextBox.Text);

            totalSec = timeMin * 60 + timeSec + timeMilli / 1000d;
            return totalSec;
        }

        #endregion Private Methods

        #region Private Nested Types
        /// <summary>
        /// Names the field that holds focus; None is both the default and the starting value.
        /// </summary>
        enum TextBoxFocus
        {
            None, Frame, Minutes, Seconds, Milliseconds
        }

        #endregion
        private void ImageTimeSelector_VisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // The DataContext may be null here, so vm is checked before it is used.
            DarkRoomViewModel vm = (DarkRoomViewModel)this.DataContext;
            if (vm != null)
            {
                if(vm.Owner.SelectedApplication.SelectedImageChannel.TimeMinutes == 0 && vm.Owner.SelectedApplication.SelectedImageChannel.TimeSeconds == 0 && vm.Owner.SelectedApplication.SelectedImageChannel.TimeMilliseconds == 0)
                {
                }
            }
        }
    }
}
