// Stand-in for the cooled SBIG camera (STF model, 2532 x 3552 readout with 200 overscan rows on
// top). Each frame is computed from the exposure time, the binning and how long each light of the
// controller board was on while the shutter was open: a fixed gel scene of lanes with bright
// bands, blurred by the focus motor's distance from the lens focus, plus bias, dark signal and
// noise, saturating at 65535. The cooler settles toward its set point over time.
using System;
using System.Threading;

namespace Prinetix.CameraLib
{
    public class SimulatedCamera : ICamera
    {
        private const int SensorWidth = 2532;
        private const int SensorHeight = 3552;
        private const int OverscanRows = 200;
        /// <summary>Focus motor position at which the scene is sharp.</summary>
        public const int InFocusPosition = 120;

        private const double Bias = 300.0;
        private const double DarkRate = 2.0;        // counts per second per pixel
        // A white LED flash (the board's LED command, driven at pulse current) is this many times as
        // bright as the steady white LED, so the program's 70 ms flash exposes a 1x1 frame well.
        private const double FlashGain = 50.0;
        private const double AmbientDegC = 25.0;
        private const double CoolerTimeConstant = 15.0; // seconds
        private const int Lanes = 8;
        private static readonly double[] BandRows = { 0.15, 0.28, 0.40, 0.52, 0.66, 0.80 };

        private readonly ControllerBoard _Board;
        private readonly ManualResetEvent _Abort = new ManualResetEvent(false);
        private readonly object _TempLock = new object();
        private double _ExposureTime = 0.09;
        private bool _IsConnected;
        private bool _Regulation;
        private double _Setpoint = -10.0;
        private double _Temperature = AmbientDegC;
        private DateTime _LastTempUpdate = DateTime.UtcNow;
        private uint _Seed = (uint)Environment.TickCount | 1;

        public SimulatedCamera(ControllerBoard board)
        {
            _Board = board;
        }

        public event ShutterOpenedCallback ShutterOpened;

        public CameraType CameraType { get { return CameraType.GelmanSTF; } }
        public double MinExposureTime { get { return 0.09; } }
        public bool IsConnected { get { return _IsConnected; } }

        public double ExposureTime
        {
            get { return _ExposureTime; }
            set { _ExposureTime = value; }
        }

        public void Connect()
        {
            _IsConnected = true;
        }

        public void AbortExposure()
        {
            _Abort.Set();
        }

        public ushort[] Expose(int horizontalBins, int verticalBins, out int width, out int height)
        {
            if (!_IsConnected)
                throw new InvalidOperationException("Camera is not connected.");
            int hb = Math.Max(1, horizontalBins), vb = Math.Max(1, verticalBins);
            width = SensorWidth / hb;
            height = SensorHeight / vb;
            double t = Math.Max(_ExposureTime, MinExposureTime);

            _Abort.Reset();
            DateTime start = DateTime.UtcNow;
            var handler = ShutterOpened;
            if (handler != null)
                handler();
            if (_Abort.WaitOne(TimeSpan.FromSeconds(t)))
                return null;
            DateTime end = start.AddSeconds(t);

            double blueSec = _Board.LightOnSeconds(1, start, end);
            double uvSec = _Board.LightOnSeconds(2, start, end);
            double whiteSec = _Board.LightOnSeconds(ControllerBoard.WhiteLEDPosition, start, end)
                + FlashGain * _Board.LightOnSeconds(ControllerBoard.WhiteLEDFlash, start, end);
            int filter = _Board.FilterPosition;
            double transmission = filter <= 1 ? 1.0 : 1.0 - 0.1 * (filter - 1);
            double blur = Math.Abs(_Board.FocusPosition - InFocusPosition) / (double)ControllerBoard.FocusMaxPosition * 0.03;
            double bandSigma = 0.006 + blur;
            double edge = 0.004 + blur;
            double area = hb * vb;
            int overscan = (OverscanRows + vb - 1) / vb; // rounded up, as the program's crop table has it
            double sceneRows = SensorHeight - OverscanRows;

            // Separable scene: a per-column lane weight times a per-lane, per-row band profile.
            int[] laneOf = new int[width];
            double[] laneWeight = new double[width];
            for (int x = 0; x < width; x++)
            {
                double u = (x * hb + hb / 2.0) / SensorWidth;
                int lane = (int)Math.Round((u - 0.1) / (0.8 / (Lanes - 1)));
                lane = Math.Max(0, Math.Min(Lanes - 1, lane));
                double d = Math.Abs(u - (0.1 + lane * 0.8 / (Lanes - 1))) - 0.04;
                laneOf[x] = lane;
                laneWeight[x] = d <= 0 ? 1.0 : Math.Exp(-d * d / (2 * edge * edge));
            }
            double[,] band = new double[Lanes, height];
            for (int y = overscan; y < height; y++)
            {
                double v = ((y - overscan) * vb + vb / 2.0) / sceneRows;
                for (int lane = 0; lane < Lanes; lane++)
                {
                    double sum = 0;
                    for (int b = 0; b < BandRows.Length; b++)
                    {
                        double intensity = 0.25 + 0.75 * (((lane * 5 + b * 3) % 7) / 6.0);
                        double dv = v - BandRows[b];
                        sum += intensity * 0.006 / bandSigma * Math.Exp(-dv * dv / (2 * bandSigma * bandSigma));
                    }
                    band[lane, y] = sum;
                }
            }

            ushort[] frame = new ushort[width * height];
            uint seed = _Seed = _Seed * 1664525u + 1013904223u;
            for (int y = 0; y < height; y++)
            {
                double v = ((y - overscan) * vb + vb / 2.0) / sceneRows;
                for (int x = 0; x < width; x++)
                {
                    double signal = DarkRate * t;
                    if (y >= overscan)
                    {
                        double u = (x * hb + hb / 2.0) / SensorWidth;
                        double bands = laneWeight[x] * band[laneOf[x], y];
                        double vignette = 1.0 - 0.35 * ((u - 0.5) * (u - 0.5) + (v - 0.5) * (v - 0.5)) * 4;
                        double light = 20.0 * bands * t                  // chemiluminescence
                            + uvSec * (3000.0 * bands + 150.0)
                            + blueSec * (1500.0 * bands + 100.0)
                            + whiteSec * 6000.0 * vignette * (0.6 + 0.4 * Math.Min(1.0, bands));
                        signal += light * transmission;
                    }
                    else
                    {
                        signal = 0;
                    }
                    signal *= area;
                    seed ^= seed << 13; seed ^= seed >> 17; seed ^= seed << 5;
                    double r1 = (seed & 0xFFFF) / 65536.0, r2 = (seed >> 16) / 65536.0;
                    double noise = (r1 + r2 - 1.0) * 2.449 * Math.Sqrt(signal + 64.0);
                    double value = Bias + signal + noise;
                    frame[y * width + x] = (ushort)(value < 0 ? 0 : value > 65535 ? 65535 : value);
                }
            }
            return frame;
        }

        public void SetTemperatureRegulation(bool enableRegulation, double setpointTempDegC)
        {
            lock (_TempLock)
            {
                UpdateTemperature();
                _Regulation = enableRegulation;
                _Setpoint = setpointTempDegC;
            }
        }

        public void QueryTemperatureStatus(out bool isRegulationEnabled, out double measuredTempDegC, out double setpointTempDegC, out double percentPowerApplied)
        {
            lock (_TempLock)
            {
                UpdateTemperature();
                isRegulationEnabled = _Regulation;
                measuredTempDegC = _Temperature;
                setpointTempDegC = _Setpoint;
                // Holding the set point takes power in proportion to the distance below ambient;
                // pulling down toward it takes full power.
                percentPowerApplied = _Regulation
                    ? Math.Max(0.0, Math.Min(1.0, (AmbientDegC - _Setpoint) / 50.0 + (_Temperature - _Setpoint) / 5.0))
                    : 0.0;
            }
        }

        private void UpdateTemperature()
        {
            DateTime now = DateTime.UtcNow;
            double dt = (now - _LastTempUpdate).TotalSeconds;
            _LastTempUpdate = now;
            double target = _Regulation ? Math.Max(_Setpoint, AmbientDegC - 45.0) : AmbientDegC;
            _Temperature += (target - _Temperature) * (1.0 - Math.Exp(-dt / CoolerTimeConstant));
        }
    }
}
