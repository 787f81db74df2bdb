/*
 * Starts the program: a named mutex stops a second instance, a license dialog may gate startup,
 * and then the main window is built, global exception handlers are attached, the version text is
 * read and the window is shown. Both handlers log the error through the main window's imaging
 * system when it exists, back up its log file, and show the message above the window when they
 * can.
 */
using System;
using System.Reflection;
using System.Threading;
using System.Windows;
using System.Windows.Threading;
using Prinetix.GelMan.UI;

namespace GelMan
{
    public partial class App : Application
    {
        /// <summary>
        /// Created as initially owned under a fixed system-wide name, so only the first running
        /// instance gets ownership.
        /// </summary>
        private static Mutex mutex = new Mutex(true, "{9FE0E493-40A3-43E8-8ECA-FEA014972380}");

        /// <summary>
        /// Stays null until construction succeeds; both handlers treat null as having no window to
        /// log through or own the message.
        /// </summary>
        private MainWindow _MainWindow;

        public string VersionString { get; set; }

        private void Application_Startup(object sender, StartupEventArgs e)
        {
            // A zero timeout returns at once; false means another process holds the mutex, so this
            // instance ends. When this instance created the mutex owned, the wait adds a second
            // ownership count.
            if (!mutex.WaitOne(TimeSpan.Zero, true))
            {
                Application.Current.Shutdown();
                return;
            }

            // The EULA is shown until a user agrees with "Do not show again" ticked. Explicit
            // shutdown keeps the closing dialog from ending the program.
            if (!GelMan.Properties.Settings.Default.DoNotShowEULA)
            {
                Application.Current.ShutdownMode = ShutdownMode.OnExplicitShutdown;
                EULAWindow eula = new EULAWindow();
                eula.ShowDialog();
                if (!eula.IsAcceptEULA)
                {
                    Application.Current.Shutdown();
                    return;
                }
                // Stored only after acceptance, so declining leaves the setting unchanged and the
                // dialog appears again next run.
                GelMan.Properties.Settings.Default.DoNotShowEULA = eula.IsDoNotShowEULA;
                GelMan.Properties.Settings.Default.Save();
                // Restores normal closing, so the program ends when the main window, its last
                // window, closes.
                Application.Current.ShutdownMode = ShutdownMode.OnLastWindowClose;
            }

            try
            {
                // Errors from building the main window are reported here, because the global
                // handlers below are not attached yet; the program then ends, having no window.
                _MainWindow = new MainWindow();
                Application.Current.MainWindow = _MainWindow;
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message + "\n\nStack Tace:\n" + ex.StackTrace, "Error: Unhandled Application Exception", MessageBoxButton.OK, MessageBoxImage.Exclamation);
                Application.Current.Shutdown();
                return;
            }

            AppDomain.CurrentDomain.UnhandledException += AppDomainUnhandledExceptionHandler;
            Application.Current.DispatcherUnhandledException += Current_DispatcherUnhandledException;

            VersionString = Assembly.GetExecutingAssembly().GetName().Version.ToString();

            _MainWindow.Show();
            // Drops one ownership count only, so an instance that created the mutex owned still
            // holds it afterwards.
            mutex.ReleaseMutex();
        }

        private void AppDomainUnhandledExceptionHandler(object sender, UnhandledExceptionEventArgs ea)
        {
            Exception ex = (Exception)ea.ExceptionObject;
            if (_MainWindow != null)
            {
                // Logging is skipped while the imaging system is not set up, but the message is
                // still shown.
                if (_MainWindow.ImagingSystem != null)
                {
                    _MainWindow.ImagingSystem.LogException("Unhandled Application Domain Exception", ex);
                    _MainWindow.ImagingSystem.BackUpLogFile();
                }
                // Passing the main window as owner keeps the message above it; only the window's own
                // thread may do so, other threads show the message without an owner.
                if (_MainWindow.CheckAccess())
                {
                    MessageBox.Show(_MainWindow, ex.Message, "Error: Unhandled Application Domain Exception", MessageBoxButton.OK, MessageBoxImage.Exclamation);
                    return;
                }
            }
            MessageBox.Show(ex.Message, "Error: Unhandled Application Domain Exception", MessageBoxButton.OK, MessageBoxImage.Exclamation);
        }

        private void Current_DispatcherUnhandledException(object sender, DispatcherUnhandledExceptionEventArgs e)
        {
            // Marking the error handled keeps the dispatcher from ending the program, which keeps
            // running after the message.
            e.Handled = true;
            if (_MainWindow != null)
            {
                if (_MainWindow.ImagingSystem != null)
                {
                    _MainWindow.ImagingSystem.LogException("Unhandled Application Exception", e.Exception);
                    _MainWindow.ImagingSystem.BackUpLogFile();
                }
                // This handler runs on the dispatcher thread that created the main window, so the
                // window can own the message without an access check.
                MessageBox.Show(_MainWindow, e.Exception.Message, "Error: Unhandled Application Exception", MessageBoxButton.OK, MessageBoxImage.Exclamation);
                return;
            }
            MessageBox.Show(e.Exception.Message, "Error: Unhandled Application Exception", MessageBoxButton.OK, MessageBoxImage.Exclamation);
        }
    }
}
