/*
 * Checks that switching GelManApplication to RGB capture selects the red channel view model and
 * raises PropertyChanged for SelectedImageChannel, so bindings to the selection update.
 */
using System.Collections.Generic;
using Prinetix.GelMan.ViewModels;
using Xunit;

namespace GelMan.Tests.ViewModels
{
    public class ApplicationViewModelTests
    {
        [Fact]
        public void CaptureModeSwitch_AnnouncesTheNewSelectedChannel()
        {
            GelManApplication app = new GelManApplication(null);
            List<string> changed = new List<string>();
            app.PropertyChanged += (s, e) => changed.Add(e.PropertyName);

            app.IsCaptureModeRGB = true;

            Assert.Same(app.RedImageChannelViewModel, app.SelectedImageChannel);
            Assert.Contains("SelectedImageChannel", changed);
        }
    }
}
