/*
 * Device commands run by BaseImagingSystemViewModel.ExecuteCommand: connecting, cooler regulation,
 * auto exposure, flat-field capture, live streaming, focus calibration and filter-wheel
 * diagnostics. Some work goes straight to the ICamera. Other work goes through ImagingSystemHelper
 * with the UI Dispatcher, which talks to the controller board and drives the filter wheel, focus
 * motor and lights. The auto-exposure, flat-field, live and focus commands override
 * OnStopRequested to abort the running exposure, so a Stop from another thread makes the exposure
 * end early with null data. Their loops also check IsStopRequested between steps. Exposure timing,
 * bias and binning come from CameraExposure.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Ports;
using System.Threading;
using System.Windows.Threading;
using Prinetix.CameraLib;
using Prinetix.CommandLib;
using Prinetix.Imaging.Processing;
using SELVEZA.Image;

namespace Prinetix.ImagingSystem
{
    /// <summary>
    /// Connects the camera and, with a controller board, opens its serial port and checks that
    /// the board answers (falling back to the board stand-in when none does). Sets the owner's
    /// IsConnected.
    /// </summary>
    public class ConnectCommand : BaseCommand
    {
        private readonly Dispatcher _Dispatcher;
        private readonly ICamera _Camera;
        private readonly SerialPort _Port;
        private readonly bool _HasControllerBoard;

        public ConnectCommand(Dispatcher dispatcher, ICamera camera, SerialPort port, bool hasControllerBoard)
        {
            _Dispatcher = dispatcher;
            _Camera = camera;
            _Port = port;
            _HasControllerBoard = hasControllerBoard;
        }

        /// <summary>
        /// IsConnected is cleared before anything else, so if Connect or the board query throws,
        /// the owner stays disconnected; Run catches the exception and reports it through
        /// Completed.
        /// </summary>
        protected override void Execute()
        {
            Owner.IsConnected = false;
            _Camera.Connect();
            bool boardAnswers = true;
            if (_HasControllerBoard)
            {
                // The port is opened only when it is closed and its name is among the ports the
                // system currently lists. An open failure is logged rather than thrown, so the ID?
                // query below still runs, and its reply decides whether the board counts as
                // answering.
                if (!_Port.IsOpen && Array.IndexOf(SerialPort.GetPortNames(), _Port.PortName) >= 0)
                {
                    try
                    {
                        _Port.Open();
                    }
                    catch (Exception ex)
                    {
                        Owner.LogException(string.Format("Cannot open {0}.", _Port.PortName), ex);
                    }
                }
                string reply = ImagingSystemHelper.SendCommand(Owner, _Dispatcher, "ID?");
                // This is an ordinal prefix test: any reply not starting with GELMAN leaves
                // IsConnected false even when the camera itself connected.
                boardAnswers = reply.StartsWith("GELMAN", StringComparison.Ordinal);
                Owner.LogMessage("Controller board: " + reply);
            }
            // Without a controller board, boardAnswers stays true and the result depends on the
            // camera alone.
            Owner.IsConnected = _Camera.IsConnected && boardAnswers;
        }
    }

    /// <summary>
    /// Switches the camera cooler's regulation and reads its state back (power as a fraction).
    /// </summary>
    public class SetTemperatureCommand : BaseCommand
    {
        private readonly ICamera _Camera;
        private readonly bool _EnableRegulation;
        private readonly double _Setpoint;

        public SetTemperatureCommand(ICamera camera, bool enableRegulation, double setpointTempDegC)
        {
            _Camera = camera;
            _EnableRegulation = enableRegulation;
            _Setpoint = setpointTempDegC;
        }

        public bool IsTempRegulationEnabled { get; private set; }
        public double MeasuredTempDegC { get; private set; }
        public double SetpointTempDegC { get; private set; }
        public double PercentPowerApplied { get; private set; }

        protected override void Execute()
        {
            _Camera.SetTemperatureRegulation(_EnableRegulation, _Setpoint);
            bool enabled;
            double measured, setpoint, power;
            // The public properties take the values the camera reports after the change, not the
            // requested _EnableRegulation and _Setpoint.
            _Camera.QueryTemperatureStatus(out enabled, out measured, out setpoint, out power);
            IsTempRegulationEnabled = enabled;
            MeasuredTempDegC = measured;
            SetpointTempDegC = setpoint;
            PercentPowerApplied = power;
        }
    }

    /// <summary>
    /// Finds each channel's exposure time (see CameraExposure.FindExposureTime) and writes it to
    /// the channel's ExposureTime. The caller sets filter and lights.
    /// </summary>
    public class AutoExposureCommand : BaseCommand
    {
        private readonly Dispatcher _Dispatcher;
        private readonly ICamera _Camera;
        private readonly List<ImageChannelSettings> _Channels;

        public AutoExposureCommand(Dispatcher dispatcher, ICamera camera, List<ImageChannelSettings> channels)
        {
            _Dispatcher = dispatcher;
            _Camera = camera;
            _Channels = channels;
        }

        public List<ImageChannelSettings> ImageChannels
        {
            get { return _Channels; }
        }

        protected override void OnStopRequested()
        {
            _Camera.AbortExposure();
        }

        protected override void Execute()
        {
            // The flag spans the whole multi-channel search, not one channel at a time.
            Owner.IsCalculatingAutoExposure = true;
            foreach (ImageChannelSettings channel in _Channels)
            {
                if (IsStopRequested)
                    break;
                // The lambda lets the search check the stop flag between test frames. After a
                // stop, the partial time is dropped on the next line, so that channel's
                // ExposureTime keeps its old value.
                double t = CameraExposure.FindExposureTime(Owner, _Camera, channel, () => IsStopRequested);
                if (!IsStopRequested)
                    channel.ExposureTime = t;
            }
            Owner.IsCalculatingAutoExposure = false;
        }
    }

    /// <summary>
    /// Captures one flat field through the channel's filter and light (or, flashing, with a white
    /// LED pulse as long as the exposure at each shutter opening) and saves it, bias removed, as
    /// masterLocation\Flat_{filter}x{light}.tif.
    /// </summary>
    public class FlatfieldImageCaptureCommand : BaseCommand
    {
        private readonly Dispatcher _Dispatcher;
        private readonly ICamera _Camera;
        private readonly ImageChannelSettings _Channel;
        private readonly string _MasterLocation;
        private readonly bool _IsFlashLED;

        public FlatfieldImageCaptureCommand(Dispatcher dispatcher, ICamera camera, ImageChannelSettings channel,
            string masterLocation, bool isChemiApplication, bool isFlashLED)
        {
            _Dispatcher = dispatcher;
            _Camera = camera;
            _Channel = channel;
            _MasterLocation = masterLocation;
            _IsFlashLED = isFlashLED;
        }

        /// <summary>
        /// The file written, once completed.
        /// </summary>
        public string FlatFilePath { get; private set; }

        protected override void OnStopRequested()
        {
            _Camera.AbortExposure();
        }

        protected override void Execute()
        {
            ImagingSystemHelper.MoveFilterWheel(_Channel, _Dispatcher);
            // The pulse length follows the exposure: for example, an ExposureTime of 0.25 s gives
            // a 250 ms white LED pulse, fired from ShutterOpened at each shutter opening.
            int pulseMsec = (int)Math.Round(_Channel.ExposureTime * 1000);
            // The delegate is held in a variable so that the same instance can be unsubscribed in
            // the finally block.
            ShutterOpenedCallback flash = () => ImagingSystemHelper.TurnWhiteLEDOnOff(pulseMsec, _Channel, _Dispatcher);
            if (_IsFlashLED)
                _Camera.ShutterOpened += flash;
            else
                ImagingSystemHelper.TurnOnSystemLighting(_Channel, _Dispatcher);
            ushort[] data;
            int width, height;
            BinFactorType bin = CameraExposure.BinOf(_Channel);
            try
            {
                data = CameraExposure.Expose(Owner, _Camera, _Channel.ExposureTime, bin, out width, out height);
            }
            finally
            {
                // These steps run even when Expose throws or is aborted, so the flash handler is
                // removed and the lights end up off in every case.
                if (_IsFlashLED)
                    _Camera.ShutterOpened -= flash;
                ImagingSystemHelper.TurnOffAllSystemLighting(_Channel, _Dispatcher);
            }
            // An aborted exposure writes no file, and FlatFilePath stays null.
            if (data == null)
                return;

            double bias = CameraExposure.Bias(data, width, CameraExposure.OverscanRows(Owner, bin));
            // The clamp happens before the ushort cast, so values never wrap around. With a bias
            // of 100.4, a pixel of 95 becomes 0 and a pixel of 1000 becomes 899, because the cast
            // truncates 899.6.
            for (int p = 0; p < data.Length; p++)
                data[p] = (ushort)Math.Max(0.0, data[p] - bias);
            IImage image = Utility.SBIGImage2IImage(data, width, height);
            // Creating a folder that already exists does nothing, so repeated flat captures can
            // share masterLocation.
            Directory.CreateDirectory(_MasterLocation);
            // For example, filter position 2 with light position 5 gives Flat_2x5.tif.
            // ImageCaptureCommand looks flats up through MasterLibrary.FlatKey using the same two
            // positions.
            string path = Path.Combine(_MasterLocation, string.Format("Flat_{0}x{1}.tif",
                _Channel.SelectedEmissionFilter.Position, _Channel.SelectedLightType.Position));
            new ImageWriter().Save(image, path, false);
            image.Dispose();
            FlatFilePath = path;
        }
    }

    /// <summary>
    /// Streams frames of the channel's exposure time and binning, raising ImageUpdated for each,
    /// until stopped. The channel's light is switched unless IgnoreSystemLighting.
    /// </summary>
    public class LiveImageCommand : BaseCommand
    {
        private readonly Dispatcher _Dispatcher;
        private readonly ICamera _Camera;
        private readonly ImageChannelSettings _Channel;

        public event ImageUpdatedHandler ImageUpdated;

        public LiveImageCommand(Dispatcher dispatcher, ICamera camera, ImageChannelSettings channel)
        {
            _Dispatcher = dispatcher;
            _Camera = camera;
            _Channel = channel;
        }

        public bool IgnoreSystemLighting { get; set; }

        protected override void OnStopRequested()
        {
            _Camera.AbortExposure();
        }

        protected override void Execute()
        {
            // The light is switched once for the whole stream, not per frame; the finally block
            // below turns it off however the loop ends.
            if (!IgnoreSystemLighting)
                ImagingSystemHelper.TurnOnSystemLighting(_Channel, _Dispatcher);
            try
            {
                BinFactorType bin = CameraExposure.BinOf(_Channel);
                while (!IsStopRequested)
                {
                    // ExposureTime is read again for every frame, so an edit to the channel takes
                    // effect on the next frame. Binning is fixed when the stream starts.
                    _Camera.ExposureTime = _Channel.ExposureTime;
                    int width, height;
                    // This calls the camera directly rather than CameraExposure.Expose, so live
                    // frames do not update the owner's IsAcquiring or capture-time progress.
                    ushort[] data = _Camera.Expose(bin.HorizontalBins, bin.VerticalBins, out width, out height);
                    var handler = ImageUpdated;
                    // An aborted frame returns null and is skipped; the loop then sees the stop
                    // flag and ends. Note that the handler receives height before width.
                    if (data != null && handler != null)
                        handler(data, height, width);
                }
            }
            finally
            {
                if (!IgnoreSystemLighting)
                    ImagingSystemHelper.TurnOffAllSystemLighting(_Channel, _Dispatcher);
            }
        }
    }

    /// <summary>
    /// Steps the focus motor over its whole range (coarse steps of a twentieth of the range, then
    /// fifth-size steps around the best), grabbing a frame at each position, and leaves the motor at
    /// the sharpest position, given in FocusPosition. Sharpness is the summed squared difference
    /// of neighbouring pixels over the squared mean, so it does not depend on brightness.
    /// ImageGrabCompleted follows each grab. A stop ends it with status Stopped.
    /// </summary>
    public class FocusCalibrationCommand : BaseCommand
    {
        private readonly Dispatcher _Dispatcher;
        private readonly ICamera _Camera;
        private readonly ImageChannelSettings _Channel;

        public event ImageGrabCompletedCallback ImageGrabCompleted;

        public FocusCalibrationCommand(Dispatcher dispatcher, ICamera camera, ImageChannelSettings channel)
        {
            _Dispatcher = dispatcher;
            _Camera = camera;
            _Channel = channel;
        }

        public int FocusPosition { get; private set; }

        protected override ExecutionState.ExecutionStatus StoppedStatus
        {
            get { return ExecutionState.ExecutionStatus.Stopped; }
        }

        protected override void OnStopRequested()
        {
            _Camera.AbortExposure();
        }

        protected override void Execute()
        {
            // The motor and board queries use the channel's Owner rather than the command's Owner
            // property.
            BaseImagingSystemViewModel owner = _Channel.Owner;
            int max = ImagingSystemHelper.GetFocusMotorMaxPosition(owner, _Dispatcher);
            // For example, with max 1000 the step is 50 and the coarse scan visits 21 positions.
            // If 350 is sharpest, the fine scan covers 300 to 400 in steps of 10, which is 11
            // positions. When max is below 20, both steps are 1.
            int step = Math.Max(1, max / 20);
            int best = Scan(0, max, step, -1);
            if (!IsStopRequested)
                best = Scan(Math.Max(0, best - step), Math.Min(max, best + step), Math.Max(1, step / 5), best);
            // The motor is moved to the best position found so far even after a stop, and Run then
            // reports Stopped.
            MoveTo(best);
            FocusPosition = best;
        }

        private int Scan(int from, int to, int step, int best)
        {
            double bestSharpness = -1;
            for (int position = from; position <= to && !IsStopRequested; position += step)
            {
                MoveTo(position);
                double sharpness = Grab();
                if (sharpness > bestSharpness)
                {
                    bestSharpness = sharpness;
                    best = position;
                }
            }
            return best;
        }

        private void MoveTo(int position)
        {
            BaseImagingSystemViewModel owner = _Channel.Owner;
            // The current position is read before every move, so each relative move starts from
            // the reported position rather than an assumed one.
            int current = ImagingSystemHelper.GetFocusMotorPosition(owner, _Dispatcher);
            if (position > current)
                ImagingSystemHelper.MoveFocusMotorClockwise(position - current, owner, _Dispatcher);
            else if (position < current)
                ImagingSystemHelper.MoveFocusMotorCounterclockwise(current - position, owner, _Dispatcher);
        }

        private double Grab()
        {
            BinFactorType bin = CameraExposure.BinOf(_Channel);
            int width, height;
            ushort[] data = CameraExposure.Expose(_Channel.Owner, _Camera, _Channel.ExposureTime, bin, out width, out height);
            // ImageGrabCompleted is raised even for an aborted grab, before any sharpness is
            // computed.
            var handler = ImageGrabCompleted;
            if (handler != null)
                handler();
            if (data == null)
                return -1;
            int first = CameraExposure.OverscanRows(_Channel.Owner, bin);
            double sum = 0, gradient = 0;
            // Overscan rows are skipped, and the last row and last column are left out because
            // each pixel is compared with its right and lower neighbours. With width 4, height 3
            // and no overscan, that covers 2 × 3 = 6 pixels, which matches the divisor below.
            for (int y = first; y < height - 1; y++)
            {
                for (int x = 0; x < width - 1; x++)
                {
                    int i = y * width + x;
                    // Subtracting two ushort values yields an int, so negative differences keep
                    // their sign before being squared.
                    double dy = data[i + width] - data[i], dx = data[i + 1] - data[i];
                    gradient += dx * dx + dy * dy;
                    sum += data[i];
                }
            }
            double mean = sum / Math.Max(1, (height - 1 - first) * (width - 1));
            // Multiplying every pixel by k multiplies both the gradient and mean² by k², so the
            // ratio is unchanged. The floor of 1.0 avoids dividing by a tiny mean on a dark frame.
            return gradient / Math.Max(1.0, mean * mean);
        }
    }

    /// <summary>
    /// Homes the filter wheel, then steps it one slot at a time clockwise through every slot and
    /// back counterclockwise, checking after each step that the wheel reports the expected slot.
    /// </summary>
    public class FilterWheelDiagnosticsCommand : BaseCommand
    {
        private readonly BaseImagingSystemViewModel _System;
        private readonly Dispatcher _Dispatcher;

        public FilterWheelDiagnosticsCommand(BaseImagingSystemViewModel owner, Dispatcher dispatcher)
        {
            _System = owner;
            _Dispatcher = dispatcher;
        }

        public bool IsCWDiagSuccessful { get; private set; }
        public bool IsCCWDiagSuccessful { get; private set; }

        protected override void Execute()
        {
            int slots = _System.FilterWheelOptions.Count;
            ImagingSystemHelper.MoveFilterWheelToHomePosition(_System, _Dispatcher);
            // Positions are numbered from 1: after homing, the wheel is sent to slot 1 before the
            // stepping starts.
            ImagingSystemHelper.SendCommand(_System, _Dispatcher, "FW 1");
            IsCWDiagSuccessful = WaitForPosition(1);
            // With 5 slots, the clockwise steps expect slots 2, 3, 4 and 5, and the
            // counterclockwise steps expect 4, 3, 2 and 1.
            for (int i = 1; i < slots && IsCWDiagSuccessful && !IsStopRequested; i++)
            {
                ImagingSystemHelper.SendCommand(_System, _Dispatcher, "FWCW");
                IsCWDiagSuccessful = WaitForPosition(i + 1);
            }
            // The counterclockwise pass runs whatever the clockwise result was; it is skipped only
            // when a stop was requested.
            IsCCWDiagSuccessful = !IsStopRequested;
            for (int i = slots; i > 1 && IsCCWDiagSuccessful && !IsStopRequested; i--)
            {
                ImagingSystemHelper.SendCommand(_System, _Dispatcher, "FWCCW");
                IsCCWDiagSuccessful = WaitForPosition(i - 1);
            }
        }

        /// <summary>
        /// Polls the wheel position for up to two seconds.
        /// </summary>
        private bool WaitForPosition(int expected)
        {
            // There are up to 20 polls 100 ms apart; a stop ends the wait and returns false.
            for (int poll = 0; poll < 20 && !IsStopRequested; poll++)
            {
                if (ImagingSystemHelper.GetFilterWheelPosition(_System, _Dispatcher) == expected)
                    return true;
                Thread.Sleep(100);
            }
            return false;
        }
    }
}
