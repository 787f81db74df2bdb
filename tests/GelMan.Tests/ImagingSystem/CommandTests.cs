/*
 * Runs each imaging command end to end against the test imaging system. Nearly every test connects
 * first, builds a channel with the system's Channel helper, and runs the command through Run,
 * which waits up to 30 s for completion. Results are judged by pixel statistics inside the
 * binning's crop rectangle, file names, metadata, written master files, and the light and busy
 * state left behind. Ratios between exposures are checked rather than fixed pixel values.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Threading;
using Prinetix.CameraLib;
using Prinetix.CommandLib;
using Prinetix.GelMan.ViewModels;
using Prinetix.Imaging.Processing;
using Prinetix.ImagingSystem;
using SELVEZA.Image;
using Xunit;

namespace GelMan.Tests.ImagingSystem
{
    public class CommandTests
    {
        private readonly TestImagingSystem _System = new TestImagingSystem();

        /// <summary>
        /// Wraps one channel in a list and passes that channel's own frame list and frame count. A
        /// test then varies only the channel and the correction, which defaults to Dark.
        /// </summary>
        private ImageCaptureCommand Capture(ImageChannelSettings channel, CorrectionType correction = CorrectionType.Dark)
        {
            return new ImageCaptureCommand(_System.Dispatcher, _System.Camera, new List<ImageChannelSettings> { channel },
                channel.CaptureFrames, channel.NumCaptureFrames, false, correction, true);
        }

        [Fact]
        public void StandardCaptureSignalGrowsWithExposureTime()
        {
            // With the last argument true, the connect succeeds even when no controller board
            // answers on the port, as the final test checks.
            _System.Run(new ConnectCommand(_System.Dispatcher, _System.Camera, _System.ControlBoardSerialPort, true));
            var means = new List<double>();
            foreach (double seconds in new[] { 0.1, 0.3 })
            {
                var cmd = Capture(_System.Channel("UV", 1, 8, GelManExposureType.Standard, seconds));
                ExecutionState state = _System.Run(cmd);
                Assert.Null(state.Error);
                Assert.Equal(ExecutionState.ExecutionStatus.Completed, state.Status);
                Assert.Single(cmd.CaptureImage);
                Assert.Equal(16, cmd.CaptureImage[0].BitsPerPixel);
                // At 8x8 the mean covers rows 25 to 443 and columns 0 to 315, from the rectangle
                // (0, 207 / 8, 2532 / 8, 3352 / 8).
                means.Add(TestImagingSystem.Mean(cmd.CaptureImage[0], 8));
            }
            // Going from 0.1 s to 0.3 s should about triple the mean; the band from 2.5 to 3.5
            // leaves room for noise.
            Assert.InRange(means[1] / means[0], 2.5, 3.5);
            // The capture switches its lights off when done.
            Assert.False(_System.ControlBoard.IsLightOn(2));
        }

        [Fact]
        public void SaturatedBandsStayAtFullScaleAndShowRed()
        {
            _System.Run(new ConnectCommand(_System.Dispatcher, _System.Camera, _System.ControlBoardSerialPort, true));
            // A 1.0 s exposure, ten times the 0.1 s used above, drives the brightest bands into
            // saturation.
            var cmd = Capture(_System.Channel("UV", 1, 8, GelManExposureType.Standard, 1.0));
            _System.Run(cmd);
            IImage image = cmd.CaptureImage[0];
            // The strict comparison keeps the first brightest pixel in row-major order when
            // several share the peak.
            int row = 0, col = 0;
            for (int y = 0; y < image.Height; y++)
                for (int x = 0; x < image.Width; x++)
                    if (image.GetData(y, x) > image.GetData(row, col)) { row = y; col = x; }
            // The bias is removed, but a pixel the readout saturated must stay saturated.
            Assert.Equal(65535, image.GetData(row, col));
            // With SaturationEnabled, full-scale pixels are painted red. GetPixel takes the column
            // first, so the coordinates are swapped from GetData's row-then-column order.
            using (Bitmap shown = new UpdateImage().UpdateDisplayImage(image, new AcquireState { SaturationEnabled = true }))
                Assert.Equal(Color.Red.ToArgb(), shown.GetPixel(col, row).ToArgb());
        }

        [Fact]
        public void CumulativeFramesAddUpAndMultipleFramesUseTheirOwnTimes()
        {
            _System.Run(new ConnectCommand(_System.Dispatcher, _System.Camera, _System.ControlBoardSerialPort, true));
            // Three cumulative frames of 0.1 s each should each hold the sum so far, so the third
            // is about three times the first.
            var cumulative = _System.Channel("UV", 1, 8, GelManExposureType.Cumulative, 0.1);
            cumulative.NumCaptureFrames = 3;
            var cmd = Capture(cumulative);
            int previews = 0;
            // The preview event must fire once per frame, giving three previews for three frames.
            cmd.MultiCapturedFrameUpdated += image => previews++;
            _System.Run(cmd);
            Assert.Equal(3, cmd.CaptureImage.Count);
            Assert.Equal(3, previews);
            Assert.All(cmd.CaptureImage, i => Assert.Contains("Cumulative", i.FileName));
            double first = TestImagingSystem.Mean(cmd.CaptureImage[0], 8);
            Assert.InRange(TestImagingSystem.Mean(cmd.CaptureImage[2], 8) / first, 2.6, 3.4);

            // Selecting frame 2 before setting the time changes only that frame. The two frames
            // are then taken at 0.1 s and 0.3 s, and their means differ by about three.
            var multiple = _System.Channel("UV", 1, 8, GelManExposureType.MultipleExposure, 0.1);
            multiple.NumCaptureFrames = 2;
            multiple.SelectedFrameNumber = 2;
            multiple.ExposureTime = 0.3;
            cmd = Capture(multiple);
            _System.Run(cmd);
            Assert.Equal(2, cmd.CaptureImage.Count);
            Assert.All(cmd.CaptureImage, i => Assert.Contains("Multiple", i.FileName));
            Assert.InRange(TestImagingSystem.Mean(cmd.CaptureImage[1], 8) / TestImagingSystem.Mean(cmd.CaptureImage[0], 8), 2.5, 3.5);
        }

        [Fact]
        public void MarkerTakenUnderWhiteLightIsAveragedWithTheInvertedImage()
        {
            _System.Run(new ConnectCommand(_System.Dispatcher, _System.Camera, _System.ControlBoardSerialPort, true));
            var channel = _System.Channel("UV", 1, 8, GelManExposureType.Standard, 0.2);
            // The marker gets a frame count of 1 and Flat correction. The sample capture uses the
            // helper's defaults: Dark correction and the channel's own frame count.
            var marker = new MarkerCaptureCommand(_System.Dispatcher, _System.Camera, new List<ImageChannelSettings> { channel },
                channel.CaptureFrames, 1, true, CorrectionType.Flat, true);
            var capture = Capture(channel);
            _System.Run(marker);
            _System.Run(capture);
            // As the dark room and the apply-marker view model join them.
            IImage markerImage = ImageProcessingHelper.CropOverscanPixels(marker.CaptureImage.Single(), _System.CropRect[8]);
            IImage image = ImageProcessingHelper.CropOverscanPixels(capture.CaptureImage.Single(), _System.CropRect[8]);
            Assert.True(markerImage.IsMarkerImage);
            Assert.Equal(image.Width, markerImage.Width);
            // The range asks only for a usable marker exposure, well above zero and well below
            // full scale.
            Assert.InRange(TestImagingSystem.Mean(marker.CaptureImage[0], 8), 5000, 40000);
            IImage inverted = ImageProcessingHelper.InvertImagePixels(image);
            IImage average = new ImageArithmetic().Average(ref markerImage, ref inverted);
            // Averaging with the inverted sample gives (marker + 65535 - sample) / 2 in integer
            // division. For example, marker 20000 and sample 30000 give 55535 / 2 = 27767.
            Assert.Equal((markerImage.GetData(10, 20) + 65535 - image.GetData(10, 20)) / 2, average.GetData(10, 20));
            Assert.False(_System.ControlBoard.IsLightOn(3));
        }

        [Fact]
        public void AutoExposureThenFlatFieldWritesAMasterTheLibraryFinds()
        {
            _System.Run(new ConnectCommand(_System.Dispatcher, _System.Camera, _System.ControlBoardSerialPort, true));
            // As the flat-field builder drives it: filter and light set, auto exposure, capture.
            var channel = _System.Channel("UV", 1, 4, GelManExposureType.Standard, 0.09);
            channel.IsAutoExposure = true;
            ImagingSystemHelper.MoveFilterWheel(channel, _System.Dispatcher);
            ImagingSystemHelper.TurnOnSystemLighting(channel, _System.Dispatcher);
            var auto = new AutoExposureCommand(_System.Dispatcher, _System.Camera, new List<ImageChannelSettings> { channel });
            Assert.Null(_System.Run(auto).Error);
            ImagingSystemHelper.TurnOffAllSystemLighting(channel, _System.Dispatcher);
            // The found time is read from the command's own channel list and must have moved above
            // the camera's minimum.
            double found = auto.ImageChannels[0].ExposureTime;
            Assert.True(found > _System.Camera.MinExposureTime);

            string masters = Path.Combine(_System.CommonAppDataPath, "Masters");
            var flat = new FlatfieldImageCaptureCommand(_System.Dispatcher, _System.Camera, channel, masters, false, false);
            Assert.Null(_System.Run(flat).Error);
            // The library rescans the folder here so the newly written master appears in its
            // index.
            _System.MasterLibrary.LoadLibraryInfo();
            // The flat is indexed under the key 1x2, the same text its file name carries after
            // Flat_.
            Assert.Equal(Path.Combine(masters, "Flat_1x2.tif"), _System.MasterLibrary.FlatDictionary["1x2"].FileInfo.FullName);

            // The found time brings the bright bands near 60 % of full scale, below saturation.
            IImage image = new ImageReader().Load(flat.FlatFilePath);
            var values = new List<int>();
            // Starting at row 50 skips the rows above the 4x4 crop rectangle, whose top is (200 +
            // 3) / 4 = 50.
            for (int y = 50; y < image.Height; y++)
                for (int x = 0; x < image.Width; x++)
                    values.Add(image.GetData(y, x));
            values.Sort();
            // The 99.5th percentile pixel must lie between 0.45 × 65535 ≈ 29491 and 0.75 × 65535 ≈
            // 49151.
            Assert.InRange(values[(int)(values.Count * 0.995)], 0.45 * 65535, 0.75 * 65535);
            Assert.True(values[values.Count - 1] < 65535);
        }

        [Fact]
        public void FlatCorrectionDividesByTheChannelsMasterFlat()
        {
            _System.Run(new ConnectCommand(_System.Dispatcher, _System.Camera, _System.ControlBoardSerialPort, true));
            var channel = _System.Channel("UV", 3, 8, GelManExposureType.Standard, 1.0);
            var flatCmd = new FlatfieldImageCaptureCommand(_System.Dispatcher, _System.Camera, channel,
                Path.Combine(_System.CommonAppDataPath, "Masters"), true, false);
            _System.Run(flatCmd);
            _System.MasterLibrary.LoadLibraryInfo();

            // A chemi capture (flat corrected) is taken in the dark: only the bands' own glow.
            var raw = new ImageCaptureCommand(_System.Dispatcher, _System.Camera, new List<ImageChannelSettings> { channel },
                channel.CaptureFrames, 1, false, CorrectionType.Flat, false);
            _System.Run(raw);
            var corrected = Capture(channel, CorrectionType.Flat);
            _System.Run(corrected);
            Assert.Equal("Flat", corrected.CaptureImage[0].ImageMetadata.Calibration);

            IImage rawImage = raw.CaptureImage[0], flat = new ImageReader().Load(flatCmd.FlatFilePath);
            double bias = 0, mean = 0;
            int n = 0, by = 0, bx = 0;
            // Row 0 lies above the 8x8 crop rectangle, whose top row is 25, so its average serves
            // as the bias.
            for (int x = 0; x < rawImage.Width; x++)
                bias += rawImage.GetData(0, x) / (double)rawImage.Width;
            for (int y = 0; y < flat.Height; y++)
                for (int x = 0; x < flat.Width; x++)
                {
                    // The flat's mean counts only positive pixels. The same loop also finds the
                    // brightest raw pixel, indexing the raw image with the flat's dimensions.
                    if (flat.GetData(y, x) > 0) { mean += flat.GetData(y, x); n++; }
                    if (rawImage.GetData(y, x) > rawImage.GetData(by, bx)) { by = y; bx = x; }
                }
            // The expected value is the bias-free raw signal scaled by the mean flat over the
            // local flat. For example, raw 30000, bias 1000, mean 20000 and local 25000 give 29000
            // × 0.8 = 23200, which the corrected pixel must match within 15 %.
            double expected = (rawImage.GetData(by, bx) - bias) * (mean / n) / flat.GetData(by, bx);
            Assert.InRange(corrected.CaptureImage[0].GetData(by, bx) / expected, 0.85, 1.15);
            Assert.False(_System.ControlBoard.IsLightOn(2));
        }

        [Fact]
        public void LiveViewRaisesFramesUntilStopped()
        {
            _System.Run(new ConnectCommand(_System.Dispatcher, _System.Camera, _System.ControlBoardSerialPort, true));
            var channel = _System.Channel("UV", 1, 8, GelManExposureType.Standard, _System.LiveModeSettings.ExposureTime);
            var live = new LiveImageCommand(_System.Dispatcher, _System.Camera, channel);
            int frames = 0, width = 0;
            var three = new ManualResetEvent(false);
            // Frames arrive off the test thread, so the count is bumped with Interlocked, and the
            // third frame releases the waiting callback.
            live.ImageUpdated += (data, h, w) => { width = w; if (Interlocked.Increment(ref frames) == 3) three.Set(); };
            ExecutionState state = _System.Run(live, cmd =>
            {
                // The callback waits up to 10 s for three frames, checks that the light is on
                // during live view, and then stops it.
                Assert.True(three.WaitOne(10000));
                Assert.True(_System.ControlBoard.IsLightOn(2));
                cmd.Stop();
            });
            // The count taken at completion is compared 300 ms later, so no frame may arrive after
            // the command has finished.
            int atEnd = frames;
            Thread.Sleep(300);
            Assert.Equal(ExecutionState.ExecutionStatus.Cancelled, state.Status);
            // The width is the binned width: 2532 / 8 = 316, with the remainder dropped.
            Assert.Equal(2532 / 8, width);
            Assert.Equal(atEnd, frames);
            Assert.False(_System.ControlBoard.IsLightOn(2));
            Assert.False(_System.IsBusy);
        }

        [Fact]
        public void StopMidCaptureEndsCancelled()
        {
            _System.Run(new ConnectCommand(_System.Dispatcher, _System.Camera, _System.ControlBoardSerialPort, true));
            // A 30 s exposure makes sure the Stop, 300 ms in, comes while the camera is still
            // acquiring.
            var cmd = Capture(_System.Channel("UV", 1, 8, GelManExposureType.Standard, 30));
            DateTime start = DateTime.Now;
            ExecutionState state = _System.Run(cmd, c =>
            {
                Thread.Sleep(300);
                Assert.True(_System.IsAcquiring);
                c.Stop();
            });
            Assert.Equal(ExecutionState.ExecutionStatus.Cancelled, state.Status);
            Assert.Null(state.Error);
            Assert.Empty(cmd.CaptureImage);
            // The stopped capture must return well before the 30 s exposure would have ended.
            Assert.True((DateTime.Now - start).TotalSeconds < 10);
            cmd.Stop();
        }

        [Fact]
        public void FocusCalibrationReturnsTheSharpestPosition()
        {
            _System.Run(new ConnectCommand(_System.Dispatcher, _System.Camera, _System.ControlBoardSerialPort, true));
            var channel = _System.Channel("White LED", 1, 1, GelManExposureType.Standard, 0.12);
            var cmd = new FocusCalibrationCommand(_System.Dispatcher, _System.Camera, channel);
            // As the calibration view model drives it (1x1, 0.12 s): one 70 ms LED pulse per shutter opening.
            ShutterOpenedCallback pulse = null;
            // The handler removes itself on the first shutter opening, so each opening gets one 70
            // ms pulse. It is declared as null first so the lambda can refer to itself.
            pulse = () =>
            {
                _System.Camera.ShutterOpened -= pulse;
                ImagingSystemHelper.TurnWhiteLEDOnOff(70, channel, _System.Dispatcher);
            };
            _System.Camera.ShutterOpened += pulse;
            // After each grab the handler is added back for the next shutter opening; after the
            // run it is removed so none stays on the camera.
            cmd.ImageGrabCompleted += () => _System.Camera.ShutterOpened += pulse;
            ExecutionState state = _System.Run(cmd);
            _System.Camera.ShutterOpened -= pulse;
            Assert.Null(state.Error);
            // The result must be within 2 of the simulated in-focus position, and the focus motor
            // must be left at it.
            Assert.InRange(cmd.FocusPosition, SimulatedCamera.InFocusPosition - 2, SimulatedCamera.InFocusPosition + 2);
            Assert.Equal(cmd.FocusPosition, ImagingSystemHelper.GetFocusMotorPosition(_System, _System.Dispatcher));

            var stopped = new FocusCalibrationCommand(_System.Dispatcher, _System.Camera, channel);
            // A calibration stopped at once ends Stopped, whereas the stopped capture and live
            // view above end Cancelled.
            Assert.Equal(ExecutionState.ExecutionStatus.Stopped, _System.Run(stopped, c => c.Stop()).Status);
        }

        [Fact]
        public void FilterWheelDiagnosticsPassesOnAWorkingWheel()
        {
            // Runs without a prior connect, must report success on both of its checks, and must
            // leave the wheel at position 1.
            var cmd = new FilterWheelDiagnosticsCommand(_System, _System.Dispatcher);
            ExecutionState state = _System.Run(cmd);
            Assert.Null(state.Error);
            Assert.True(cmd.IsCWDiagSuccessful);
            Assert.True(cmd.IsCCWDiagSuccessful);
            Assert.Equal(1, ImagingSystemHelper.GetFilterWheelPosition(_System, _System.Dispatcher));
        }

        [Fact]
        public void ConnectWithAndWithoutAControllerBoard()
        {
            Assert.False(_System.IsConnected);
            // No board answers on the configured port: the board stand-in answers instead.
            Assert.Null(_System.Run(new ConnectCommand(_System.Dispatcher, _System.Camera, _System.ControlBoardSerialPort, true)).Error);
            Assert.True(_System.IsConnected);
            // The serial port stays closed after a connect that found no board on it.
            Assert.False(_System.ControlBoardSerialPort.IsOpen);

            // A second system connects with false as the last argument, and both the system and
            // its camera must report connected.
            var other = new TestImagingSystem();
            Assert.Null(other.Run(new ConnectCommand(other.Dispatcher, other.Camera, other.ControlBoardSerialPort, false)).Error);
            Assert.True(other.IsConnected);
            Assert.True(other.Camera.IsConnected);
        }
    }
}
