/*
 * The constructor picks the file to attach, puts the document's file name in the subject and shows
 * the attachment's size. The Send button passes the recipient, subject, body and that same path to
 * the mail settings view model. The dialog closes with a true result only when sending does not
 * throw.
 */
using System;
using System.IO;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media.Imaging;
using Prinetix.GelMan.ViewModels;

namespace Prinetix.GelMan.UI
{
    /// <summary>
    /// Sends the active gallery image by e-mail with the saved send-mail settings.
    /// </summary>
    public partial class SendMailWindow : Window
    {
        private readonly SendMailSettingsViewModel _MailSettings;
        private readonly string _AttachmentPath;

        public SendMailWindow(SendMailSettingsViewModel mailSettings, ImageViewModel document)
        {
            InitializeComponent();
            _MailSettings = mailSettings;
            _AttachmentPath = GetAttachment(document);
            _SubjectTextBox.Text = document.FileName;
            // The size is shown in MiB to two places, so 1,572,864 bytes / 1,048,576 gives "1.50".
            double megaBytes = new FileInfo(_AttachmentPath).Length / (1024.0 * 1024.0);
            _AttachmentSizeTextBlock.Text = string.Format(Properties.Resources.SM_AttachmentSize, megaBytes.ToString("0.00"));
        }

        /// <summary>
        /// The document's own file when it is saved and unchanged; otherwise the displayed image,
        /// written as PNG to the temporary folder.
        /// </summary>
        private static string GetAttachment(ImageViewModel document)
        {
            if (!document.IsModified && !string.IsNullOrEmpty(document.FilePath) && File.Exists(document.FilePath))
            {
                return document.FilePath;
            }

            // The temporary file takes the document's name with .png in place of its extension,
            // and FileMode.Create overwrites an earlier file of that name.
            string path = Path.Combine(Path.GetTempPath(), Path.GetFileNameWithoutExtension(document.FileName) + ".png");
            PngBitmapEncoder encoder = new PngBitmapEncoder();
            encoder.Frames.Add(BitmapFrame.Create(document.ImageSource));
            using (FileStream stream = new FileStream(path, FileMode.Create))
            {
                encoder.Save(stream);
            }
            return path;
        }

        private void _SendButton_Click(object sender, RoutedEventArgs e)
        {
            // With no recipient the window stays open and focus moves to the address box.
            if (string.IsNullOrWhiteSpace(_SendToTextBox.Text))
            {
                _SendToTextBox.Focus();
                return;
            }

            try
            {
                Mouse.OverrideCursor = Cursors.Wait;
                _MailSettings.Send(_SendToTextBox.Text.Trim(), _SubjectTextBox.Text, _BodyTextBox.Text, _AttachmentPath);
            }
            catch (Exception ex)
            {
                // The cursor is reset before the message box so the error appears with the normal
                // cursor; finally resets it on success as well.
                Mouse.OverrideCursor = null;
                MessageBox.Show(this, ex.Message, this.Title, MessageBoxButton.OK, MessageBoxImage.Error);
                // Returning here skips setting DialogResult, so the window stays open for another
                // try.
                return;
            }
            finally
            {
                Mouse.OverrideCursor = null;
            }
            this.DialogResult = true;
        }
    }
}
