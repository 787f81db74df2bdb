/*
 * Checks that the mail settings view model saves its SMTP fields to the file at SettingsPath
 * without the password in plain text, and that a second instance created afterwards reads every
 * field back. The Collection attribute makes xUnit run this class one at a time with the other
 * classes that share the collection name.
 */
using System.IO;
using Prinetix.GelMan.ViewModels;
using Xunit;

namespace GelMan.Tests.ViewModels
{
    [Collection("CommonApplicationData")]
    public class MailSettingsTests
    {
        [Fact]
        public void SavedSettings_KeepThePasswordHiddenAndAreLoadedAtTheNextStart()
        {
            using (new DataFolder())
            {
                SendMailSettingsViewModel mail = new SendMailSettingsViewModel(null);
                mail.SenderAddress = "gel@lab.example";
                mail.SmtpServer = "smtp.lab.example";
                mail.SmtpPort = 587;
                mail.UseAuthentication = true;
                mail.UserName = "gel";
                mail.Password = "mail-pass";
                mail.EnableSsl = true;
                mail.SaveCommand.Execute(null);
                // Only the plain text is ruled out, because the read-back below must still return
                // the same password.
                Assert.DoesNotContain("mail-pass", File.ReadAllText(SendMailSettingsViewModel.SettingsPath));

                SendMailSettingsViewModel loaded = new SendMailSettingsViewModel(null);
                Assert.Equal(new object[] { "gel@lab.example", "smtp.lab.example", 587, true, "gel", "mail-pass", true },
                    new object[] { loaded.SenderAddress, loaded.SmtpServer, loaded.SmtpPort, loaded.UseAuthentication, loaded.UserName, loaded.Password, loaded.EnableSsl });
            }
        }
    }
}
