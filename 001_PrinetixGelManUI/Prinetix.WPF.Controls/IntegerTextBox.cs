/*
 * Typed text is checked in OnPreviewTextInput and pasted text in a pasting handler, and both use
 * the same ASCII digit test, so neither way can put a non-digit into the text.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace Prinetix.WPF.Controls
{
    /// <summary>
    /// A text box that takes digits only, typed or pasted.
    /// </summary>
    public class IntegerTextBox : TextBox
    {
        public IntegerTextBox()
        {
            // Pasting does not raise PreviewTextInput, so clipboard text needs its own check here.
            DataObject.AddPastingHandler(this, OnPasting);
        }

        protected override void OnPreviewTextInput(TextCompositionEventArgs e)
        {
            e.Handled = !IsDigits(e.Text);
            base.OnPreviewTextInput(e);
        }

        private void OnPasting(object sender, DataObjectPastingEventArgs e)
        {
            string text = e.DataObject.GetData(typeof(string)) as string;
            if (text == null || !IsDigits(text))
            {
                e.CancelCommand();
            }
        }

        private static bool IsDigits(string text)
        {
            foreach (char c in text)
            {
                // Only ASCII 0 to 9 pass; a sign, point, space or non-ASCII digit rejects the
                // whole input.
                if (c < '0' || c > '9')
                {
                    return false;
                }
            }
            return true;
        }
    }
}
