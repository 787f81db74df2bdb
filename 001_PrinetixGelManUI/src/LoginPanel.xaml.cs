using System;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Shapes;
using Prinetix.GelMan.ViewModels;
using System.Diagnostics;
using System.Security.Permissions;

namespace Prinetix.GelMan.UI
{
  /// <summary>
  /// Interaction logic for LoginPanel.xaml
  /// </summary>
  public partial class LoginPanel : UserControl
  {
    private UserSettingsViewModel _UserSettings;
    private OperatingSystem osInfo = System.Environment.OSVersion;
    private static string progFiles = @"C:\Program Files\Common Files\Microsoft Shared\ink";
    private string keyboardPath = System.IO.Path.Combine(LoginPanel.progFiles, "TabTip.exe");
    private Process virtualKeyboard;

    public LoginPanel()
    {
        InitializeComponent();
    }

    private void WindowLoaded(object sender, EventArgs e)
    {
        // configure user settings source: the main window's view model logs the user in; a panel
        // shown on its own makes its own. Initialize reloads the users each time the panel shows.
        var system = this.DataContext as GelManSystemViewModel;
        _UserSettings = system != null ? system.UserSettings : new UserSettingsViewModel();
        _UserSettings.Initialize();
        var users = _UserSettings.UserProfiles;
         
        UserListBox.DataContext = _UserSettings;
        // Back at login, also after a logout, the last password and error are gone.
        _PasswordBox.Password = string.Empty;
        _InvalidPassword.Visibility = Visibility.Hidden;
    }

    /// <summary>
    /// Logs the chosen user in with the typed password (a PasswordBox cannot be bound); a wrong or
    /// empty password, or no chosen user, shows the error.
    /// </summary>
    private void _btnLogin_Click(object sender, RoutedEventArgs e)
    {
        var user = UserListBox.SelectedItem as UserProfileViewModel;
        bool loggedIn = user != null && _UserSettings.Login(user, _PasswordBox.Password);
        _InvalidPassword.Visibility = loggedIn ? Visibility.Hidden : Visibility.Visible;
        if (loggedIn)
        {
            _PasswordBox.Password = string.Empty;
        }
    }

    private void _PasswordTextBox_GotFocus(object sender, RoutedEventArgs e)
    {
      if (this.virtualKeyboard == null)
      {
        // Version 6.2 is Windows 8; on other versions the keyboard is never started.
        if (this.osInfo.Version.Major == 6 && this.osInfo.Version.Minor == 2)
        {
          string str = "C:\\Program Files\\Common Files\\Microsoft Shared\\ink";
          string fileName = System.IO.Path.Combine(str, "TabTip.exe");
          this.virtualKeyboard = new Process();
          this.virtualKeyboard = Process.Start(fileName);
        }
      }
    }

    private void UserListBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
    {
      // The text box is visible only before the first selection, so each later selection clears
      // the typed password.
      if (this._PasswordTextBox.Visibility == System.Windows.Visibility.Hidden)
      {
          _PasswordTextBox.Visibility = System.Windows.Visibility.Visible;
          _PasswordBox.Password = string.Empty;
      }
      this._PasswordTextBox.Visibility = Visibility.Hidden;
      // The PasswordBox shares the GotFocus handler, so focusing it here can already start the
      // keyboard; it is then not started a second time.
      _PasswordBox.Focus();

      if (!(this.osInfo.Version.Major == 6 & this.osInfo.Version.Minor == 2) || this.virtualKeyboard != null)
      return;
      this.virtualKeyboard = new Process();
      this.virtualKeyboard = Process.Start(this.keyboardPath);
    }

    private void _PasswordBox_LostFocus(object sender, RoutedEventArgs e)
    {
      // Closes the touch keyboard only when this panel started one (Windows 8); TabTip is closed
      // by name, as the started process may hand over to another TabTip process.
      if (this.virtualKeyboard == null)
        return;
      this.virtualKeyboard.Dispose();
      this.virtualKeyboard = null;
      int num = this.IsProcessRunning("TabTip") ? 1 : 0;
      if (this.osInfo.Version.Major != 6)
        return;
      int minor = this.osInfo.Version.Minor;
    }

    /// <summary>
    /// Kills every process named sProcessName (given without ".exe") and returns true only if at
    /// least one was found; any exception returns false.
    /// </summary>
    private bool IsProcessRunning(string sProcessName)
    {
        try
        {
            Process[] processesByName = Process.GetProcessesByName(sProcessName);
            if (processesByName.Length > 0)
            {
                for (int index = 0; index < processesByName.Length; ++index)
                    processesByName[index].Kill();
                return true;
            }
            else
            {
                return false;
            }
        }
        catch
        {
            return false;
        }
    }
  }
}
