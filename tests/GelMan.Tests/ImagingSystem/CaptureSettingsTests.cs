/*
 * Checks that a capture built from the application's selected channel records, in its image
 * metadata, the exposure type and binning the user chose last. Neither the earlier auto exposure
 * nor the channel's own bin factor may leak through.
 */
using System.Linq;
using Prinetix.GelMan.ViewModels;
using Prinetix.ImagingSystem;
using Xunit;

namespace GelMan.Tests.ImagingSystem
{
    public class CaptureSettingsTests
    {
        private readonly TestImagingSystem _System = new TestImagingSystem();

        [Fact]
        public void CaptureTakesTheBinningAndExposureTypeChosenInTheCapturePanel()
        {
            _System.Run(new ConnectCommand(_System.Dispatcher, _System.Camera, _System.ControlBoardSerialPort, true));
            var app = new GelManApplication(_System);
            ImageChannelSettings channel = app.SelectedImageChannel;
            channel.SelectedLightType = _System.LightingTypeOptions.First(l => l.DisplayName == "UV");
            channel.SelectedEmissionFilter = _System.FilterWheelOptions[0];
            channel.ExposureTime = 0.1;
            channel.SelectedBinFactorType = _System.BinFactorOptions[1]; // as the preset loader sets it
            // Auto was used once (the dark room flags the channel), then the user picks Standard and 8x8.
            channel.SelectedExposureType = GelManExposureType.Auto;
            channel.IsAutoExposure = true;
            channel.SelectedExposureType = GelManExposureType.Standard;
            // The application-wide binning is set after the channel's own bin factor. The metadata
            // must therefore read 8x8 rather than the BinFactorOptions[1] value set above.
            app.BinningFactor = _System.BinFactorOptions.First(b => b.DisplayName == "8x8");

            var cmd = new ImageCaptureCommand(_System.Dispatcher, _System.Camera, app.ImageChannels,
                channel.CaptureFrames, channel.NumCaptureFrames, false, CorrectionType.Dark, true);
            // No error means the capture ran, and its single image then carries the metadata
            // checked below.
            Assert.Null(_System.Run(cmd).Error);
            var metadata = cmd.CaptureImage.Single().ImageMetadata;
            Assert.Equal("Standard", metadata.ExposureType);
            Assert.Equal("8x8", metadata.Binning);
        }
    }
}
