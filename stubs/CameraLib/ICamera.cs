// Stand-in for the camera interface of the cooled SBIG camera service the program imports: the
// camera models, the shutter-opened callback and the members the commands use to expose and read
// a frame, and to run the thermo-electric cooler.
namespace Prinetix.CameraLib
{
    public enum CameraType
    {
        GelmanSTT,
        GelmanSTF,
        STX16803
    }

    /// <summary>
    /// Raised on the exposing thread when the shutter opens for an exposure.
    /// </summary>
    public delegate void ShutterOpenedCallback();

    public interface ICamera
    {
        CameraType CameraType { get; }
        /// <summary>Seconds.</summary>
        double MinExposureTime { get; }
        /// <summary>Seconds; the time the next Expose uses.</summary>
        double ExposureTime { get; set; }
        bool IsConnected { get; }
        void Connect();
        /// <summary>
        /// Exposes for ExposureTime and reads the frame out with the given binning, rows top
        /// first. Returns null when AbortExposure ended the exposure.
        /// </summary>
        ushort[] Expose(int horizontalBins, int verticalBins, out int width, out int height);
        void AbortExposure();
        void SetTemperatureRegulation(bool enableRegulation, double setpointTempDegC);
        /// <summary>percentPowerApplied is a fraction from 0 to 1.</summary>
        void QueryTemperatureStatus(out bool isRegulationEnabled, out double measuredTempDegC, out double setpointTempDegC, out double percentPowerApplied);
        event ShutterOpenedCallback ShutterOpened;
    }
}
