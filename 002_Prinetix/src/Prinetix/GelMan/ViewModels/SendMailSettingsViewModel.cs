/*
 * Holds the SMTP settings used to send images. It reads them from an XML file in the shared data
 * folder when constructed, writes them back through SaveCommand and uses them in Send. Load and
 * Save map each property to one attribute on a single MailSettings root element. The password
 * passes through EncryptDecrypt in both directions, so a file written by Save has the form that
 * Load expects. Send reads the property values at the moment of the call, so edits that were never
 * saved are used as well.
 */
using System;
using System.IO;
using System.Net;
using System.Net.Mail;
using System.Windows.Input;
using System.Xml;

using Prinetix.WPF.Framework.Patterns;

namespace Prinetix.GelMan.ViewModels
{
    /// <summary>
    /// The mail settings used to send images: sender, SMTP server and its login. They are kept in
    /// MailSettings.xml in the data folder (password encrypted) and loaded when the program starts.
    /// </summary>
    public class SendMailSettingsViewModel : ViewModelBase
    {
        private const string SettingsFileName = "MailSettings.xml";

        private string _SenderAddress = string.Empty;
        private string _SmtpServer = string.Empty;
        /// <summary>
        /// The port is 25 until a file supplies one that parses; Load falls back to 25 again for a
        /// missing or non-numeric value.
        /// </summary>
        private int _SmtpPort = 25;
        private bool _UseAuthentication;
        private string _UserName = string.Empty;
        private string _Password = string.Empty;
        private bool _EnableSsl;
        private RelayCommand _SaveCommand;

        public SendMailSettingsViewModel(GelManSystemViewModel owner)
        {
            Load();
        }

        public static string SettingsPath
        {
            // The file shares the data folder with the user store, so one set of mail settings
            // serves all users of that folder.
            get { return Path.Combine(UserSettingsViewModel.DataFolderPath, SettingsFileName); }
        }

        public string SenderAddress
        {
            get { return _SenderAddress; }
            set { _SenderAddress = value; OnPropertyChanged("SenderAddress"); }
        }

        public string SmtpServer
        {
            get { return _SmtpServer; }
            set { _SmtpServer = value; OnPropertyChanged("SmtpServer"); }
        }

        public int SmtpPort
        {
            get { return _SmtpPort; }
            set { _SmtpPort = value; OnPropertyChanged("SmtpPort"); }
        }

        public bool UseAuthentication
        {
            get { return _UseAuthentication; }
            set { _UseAuthentication = value; OnPropertyChanged("UseAuthentication"); }
        }

        public string UserName
        {
            get { return _UserName; }
            set { _UserName = value; OnPropertyChanged("UserName"); }
        }

        public string Password
        {
            get { return _Password; }
            set { _Password = value; OnPropertyChanged("Password"); }
        }

        public bool EnableSsl
        {
            get { return _EnableSsl; }
            set { _EnableSsl = value; OnPropertyChanged("EnableSsl"); }
        }

        /// <summary>
        /// Reads the saved settings; without a settings file the defaults stay.
        /// </summary>
        public void Load()
        {
            string path = SettingsPath;
            if (!File.Exists(path))
                return;

            XmlDocument doc = new XmlDocument();
            doc.Load(path);
            // GetAttribute returns an empty string for a missing attribute, so a partial file
            // leaves empty text fields rather than keeping the defaults.
            XmlElement e = doc.DocumentElement;
            SenderAddress = e.GetAttribute("SenderAddress");
            SmtpServer = e.GetAttribute("SmtpServer");
            int port;
            SmtpPort = int.TryParse(e.GetAttribute("SmtpPort"), out port) ? port : 25;
            // The compare ignores case and matches the text that bool.ToString writes, so "true"
            // and "TRUE" both count. Any other text, including an empty attribute, reads as false.
            UseAuthentication = string.Compare(e.GetAttribute("UseAuthentication"), "True", true) == 0;
            UserName = e.GetAttribute("UserName");
            string password = e.GetAttribute("Password");
            // An empty attribute stands for no password and skips decryption.
            Password = string.IsNullOrEmpty(password) ? string.Empty : EncryptDecrypt.DecryptString(password, true);
            EnableSsl = string.Compare(e.GetAttribute("EnableSsl"), "True", true) == 0;
        }

        public void Save()
        {
            // A fresh document is built on each save, so the whole file is replaced and any other
            // content in it is lost.
            XmlDocument doc = new XmlDocument();
            XmlElement e = doc.CreateElement("MailSettings");
            doc.AppendChild(e);
            e.SetAttribute("SenderAddress", SenderAddress ?? string.Empty);
            e.SetAttribute("SmtpServer", SmtpServer ?? string.Empty);
            e.SetAttribute("SmtpPort", SmtpPort.ToString());
            e.SetAttribute("UseAuthentication", UseAuthentication.ToString());
            e.SetAttribute("UserName", UserName ?? string.Empty);
            // This mirrors Load: an empty password is stored as an empty attribute, and any other
            // password is stored encrypted.
            e.SetAttribute("Password", string.IsNullOrEmpty(Password) ? string.Empty : EncryptDecrypt.EncryptString(Password, true));
            e.SetAttribute("EnableSsl", EnableSsl.ToString());
            doc.Save(SettingsPath);
        }

        /// <summary>
        /// Sends a mail through the configured SMTP server, with the file attached when given.
        /// </summary>
        public void Send(string to, string subject, string body, string attachmentPath)
        {
            // The message and the client are both disposed when sending ends, which also releases
            // the attached file.
            using (MailMessage message = new MailMessage(SenderAddress, to, subject, body))
            using (SmtpClient client = new SmtpClient(SmtpServer, SmtpPort))
            {
                // Without an attachment path, the mail goes out with the body text only.
                if (!string.IsNullOrEmpty(attachmentPath))
                    message.Attachments.Add(new Attachment(attachmentPath));
                client.EnableSsl = EnableSsl;
                // Credentials are set only when authentication is on; otherwise the client sends
                // without a login.
                if (UseAuthentication)
                    client.Credentials = new NetworkCredential(UserName, Password);
                // Server and network failures reach the caller as exceptions, because nothing here
                // catches them.
                client.Send(message);
            }
        }

        public ICommand SaveCommand
        {
            get
            {
                if (_SaveCommand == null)
                    _SaveCommand = new RelayCommand(p => Save(), null);
                return _SaveCommand;
            }
        }
    }
}
