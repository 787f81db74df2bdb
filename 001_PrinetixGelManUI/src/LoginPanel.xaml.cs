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
        // configure user settings source
        _UserSettings = new UserSettingsViewModel();
        _UserSettings.Initialize();
        var users = _UserSettings.UserProfiles;
         
        UserListBox.DataContext = _UserSettings;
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
      // keyboard.
      _PasswordBox.Focus();

      if (!(this.osInfo.Version.Major == 6 & this.osInfo.Version.Minor == 2))
      return;
      this.virtualKeyboard = new Process();
      this.virtualKeyboard = Process.Start(this.keyboardPath);
    }

    private void _PasswordBox_LostFocus(object sender, RoutedEventArgs e)
    {
      // Closes the touch keyboard by killing all TabTip processes, including ones this panel did
      // not start.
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
