/*
 * Tests that building the GelMan system view model loads the shipped application presets, and that
 * a custom application is saved per user, comes back at that user's next login and can be removed
 * again. Host runs every action at once on the test thread and turns any error dialog into a
 * failed test, so no window is needed. Both tests use WpfFact, which skips them when the Mono
 * runtime is found.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Threading;
using Prinetix.Common.Interfaces;
using Prinetix.GelMan.ViewModels;
using Xunit;

namespace GelMan.Tests.ViewModels
{
    /// <summary>
    /// GelManSystemViewModel builds DarkRoomViewModel, whose BitmapSource field needs
    /// PresentationCore; Mono has none, so these tests run only on the .NET Framework.
    /// </summary>
    public sealed class WpfFactAttribute : FactAttribute
    {
        public WpfFactAttribute()
        {
            // Type.GetType returns null when the type name cannot be resolved, so on other
            // runtimes Skip stays null and xUnit runs the test.
            if (Type.GetType("Mono.Runtime") != null)
                Skip = "GelManSystemViewModel needs PresentationCore, which Mono lacks.";
        }
    }

    [Collection("CommonApplicationData")]
    public class PresetTests
    {
        private class Host : IImagingSystemHost
        {
            public Dispatcher HostDispatcher { get { return Dispatcher.CurrentDispatcher; } }
            public void InvokeOnUI(Action action) { action(); }
            public void BeginInvokeOnUI(Action action) { action(); }
            /// <summary>
            /// Assert.Fail throws at once with the dialog's message, so a load or save error shows
            /// up as the test failure.
            /// </summary>
            public void ShowErrorDialog(string caption, string message) { Assert.Fail(message); }
        }

        [WpfFact]
        public void ShippedConfig_IsLoadedIntoPresets()
        {
            using (new DataFolder())
            {
                GelManSystemViewModel system = new GelManSystemViewModel(new Host());
                // The order is checked too, because the index lookups below rely on it: index 3 is
                // Coomassie Blue and index 5 is Hi-Res.
                Assert.Equal(new[] { "EtBr", "Chemi", "Chemi (Faint Bands)", "Coomassie Blue", "SYBR Safe", "Hi-Res", "Custom" },
                    system.Applications.Select(a => a.Name));
                Assert.Same(system.Applications[0], system.SelectedApplication);

                var etbr = system.Applications[0].SelectedImageChannel;
                Assert.Equal("2x2", etbr.BinningFactor.DisplayName);
                Assert.Equal(4, etbr.ExposureTypes.Count);
                Assert.Equal(new[] { "UV" }, etbr.LightTypes.Select(l => l.DisplayName));
                Assert.Equal(new[] { 1 }, etbr.EmissionFilters.Select(f => f.Position));

                var coomassie = system.Applications[3].SelectedImageChannel;
                Assert.Equal(new List<GelManExposureType> { GelManExposureType.Standard, GelManExposureType.Auto }, coomassie.ExposureTypes);

                var hiRes = system.Applications[5].SelectedImageChannel;
                Assert.Equal(GelManExposureType.MultipleExposure, hiRes.SelectedExposureType);
                Assert.Equal(3, hiRes.LightTypes.Count);
                Assert.Equal(6, hiRes.EmissionFilters.Count);
                // The Hi-Res preset uses multiple exposure, so it carries three capture frames,
                // and their exposure times are checked in order.
                Assert.Equal(new[] { 0.5, 1.0, 2.0 }, hiRes.CaptureFrames.Select(f => f.ExposureTime));
            }
        }

        [WpfFact]
        public void CustomApplication_IsWrittenReadBackAndRemoved()
        {
            using (new DataFolder())
            {
                GelManSystemViewModel system = new GelManSystemViewModel(new Host());
                UserSettingsViewModel users = system.UserSettings;
                UserProfileViewModel admin = users.UserProfiles.Single();
                // Custom applications belong to the logged-in user, so the shipped admin logs in
                // first, and the test expects that login to switch the system to dark room mode.
                Assert.True(users.Login(admin, "admin"));
                Assert.Equal(GelManMode.DarkRoom, system.GelManMode);

                system.SelectedApplication = system.Applications.Single(a => a.Name == "Custom");
                system.CustomAppName = "My Gel";
                system.DarkRoom.SaveCustomAppCommand.Execute(null);

                // After logout the saved application is gone from the list, and it comes back only
                // with the next login of the same user.
                users.Logout();
                Assert.DoesNotContain(system.Applications, a => a.Name == "My Gel");
                Assert.True(users.Login(admin, "admin"));
                GelManApplication mine = system.Applications.Single(a => a.Name == "My Gel");
                Assert.Equal("2x2", mine.SelectedImageChannel.BinningFactor.DisplayName);
                Assert.Equal(new[] { "My Gel" }, system.RemoveCustomApplication.CustomApps);

                // Removal must clear every trace of the application: the application list, the
                // user's custom list, the HasCustomApplication flag and the user's saved
                // config.xml.
                system.RemoveCustomApplication.Remove("My Gel");
                Assert.DoesNotContain(system.Applications, a => a.Name == "My Gel");
                Assert.Empty(system.UserCustomAppList);
                Assert.False(system.HasCustomApplication);
                string config = File.ReadAllText(Path.Combine(system.GetLogginUserConfigPath("admin"), "config.xml"));
                Assert.DoesNotContain("My Gel", config);
            }
        }
    }
}
