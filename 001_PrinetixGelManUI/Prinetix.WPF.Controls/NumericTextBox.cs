/*
 * Typed and pasted text are both judged as the full text they would produce, through ProposedText
 * and IsAllowed, before WPF applies them. Each text change is parsed into Value, and a Value set
 * from outside, such as by a binding, writes Text back. The _updatingText flag stops the
 * write-back while the text-to-Value direction is running.
 */
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace Prinetix.WPF.Controls
{
    /// <summary>
    /// A text box that takes digits and one decimal point. Value follows the text: empty or
    /// unparsable text gives null; setting Value rewrites the text.
    /// </summary>
    public class NumericTextBox : TextBox
    {
        public static readonly DependencyProperty ValueProperty = DependencyProperty.Register(
            "Value", typeof(decimal?), typeof(NumericTextBox),
            new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, OnValueChanged));

        /// <summary>
        /// Without this guard, typing "1." would parse to 1 and set Value, and OnValueChanged would
        /// then write "1" back, removing the point just typed.
        /// </summary>
        private bool _updatingText;

        public NumericTextBox()
        {
            DataObject.AddPastingHandler(this, OnPasting);
        }

        public decimal? Value
        {
            get { return (decimal?)GetValue(ValueProperty); }
            set { SetValue(ValueProperty, value); }
        }

        private static void OnValueChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            NumericTextBox box = (NumericTextBox)d;
            if (box._updatingText)
            {
                return;
            }
            decimal? value = (decimal?)e.NewValue;
            // Invariant culture writes the separator as '.', the only separator IsAllowed accepts.
            box.Text = value.HasValue ? value.Value.ToString(CultureInfo.InvariantCulture) : string.Empty;
        }

        protected override void OnTextChanged(TextChangedEventArgs e)
        {
            base.OnTextChanged(e);
            decimal parsed;
            _updatingText = true;
            // Empty text and a lone "." do not parse and give null, while "1." and ".5" give 1 and
            // 0.5.
            Value = decimal.TryParse(Text, NumberStyles.AllowDecimalPoint, CultureInfo.InvariantCulture, out parsed) ? parsed : (decimal?)null;
            _updatingText = false;
        }

        protected override void OnPreviewTextInput(TextCompositionEventArgs e)
        {
            e.Handled = !IsAllowed(ProposedText(e.Text));
            base.OnPreviewTextInput(e);
        }

        private void OnPasting(object sender, DataObjectPastingEventArgs e)
        {
            string text = e.DataObject.GetData(typeof(string)) as string;
            if (text == null || !IsAllowed(ProposedText(text)))
            {
                e.CancelCommand();
            }
        }

        private string ProposedText(string input)
        {
            // The input replaces the selection at its start: Text "12.5" with SelectionStart 1,
            // SelectionLength 2 and input "7" becomes "1" + "7" + "5" = "175".
            return Text.Remove(SelectionStart, SelectionLength).Insert(SelectionStart, input);
        }

        /// <summary>Digits with at most one point, e.g. "1.25" or ".5"; "1.2.3" and "-1" are refused.</summary>
        private static bool IsAllowed(string text)
        {
            int points = 0;
            foreach (char c in text)
            {
                if (c == '.')
                {
                    points++;
                }
                else if (c < '0' || c > '9')
                {
                    return false;
                }
            }
            // An empty string passes, and more than one point fails only after every character has
            // been checked.
            return points <= 1;
        }
    }
}
