using System;
using SELVEZA.Image;
using Prinetix.CommandLib;
using Prinetix.WPF.Framework.Patterns;

namespace Prinetix.GelMan.ViewModels
{
    /// <summary>
    /// Exposure kinds offered to the user; the names are stored in the config files.
    /// </summary>
    public enum GelManExposureType
    {
        Standard,
        Auto,
        Cumulative,
        MultipleExposure
    }
}

namespace Prinetix.ImagingSystem
{
    public delegate void ImageFrameCapturedStatusDelegate(BaseCommand sender, string status);
    public delegate void MultiCapturedFrameUpdatedDelegate(IImage image);
    public delegate void ImageGrabCompletedCallback();
    public delegate void ImageUpdatedHandler(ushort[] data, int height, int width);

    public enum ExposureType
    {
        Standard
    }

    /// <summary>
    /// Correction applied to captured frames: Dark subtracts the readout bias, Flat also divides
    /// by the master flat field of the channel's filter and light.
    /// </summary>
    public enum CorrectionType
    {
        Dark,
        Flat
    }

    public class BinFactorType
    {
        public BinFactorType()
        {
            DisplayName = "1x1";
            HorizontalBins = 1;
            VerticalBins = 1;
        }

        public int Position { get; set; }
        public string DisplayName { get; set; }
        public int HorizontalBins { get; set; }
        public int VerticalBins { get; set; }

        public override string ToString()
        {
            return DisplayName;
        }
    }

    /// <summary>
    /// One slot of the emission filter wheel.
    /// </summary>
    public class FilterWheelType : ICloneable
    {
        public int Position { get; set; }
        public string DisplayName { get; set; }

        public object Clone()
        {
            return MemberwiseClone();
        }

        public override string ToString()
        {
            return DisplayName;
        }
    }

    /// <summary>
    /// A light source; Position is the controller board's light channel.
    /// </summary>
    public class LightingType
    {
        public int Position { get; set; }
        public string DisplayName { get; set; }

        public override string ToString()
        {
            return DisplayName;
        }
    }

    public class TrayType
    {
        public int Position { get; set; }
        public string DisplayName { get; set; }

        public override string ToString()
        {
            return DisplayName;
        }
    }

    public class ApertureType
    {
        public int Position { get; set; }
        public string DisplayName { get; set; }
        public int MotorPosition { get; set; }

        public override string ToString()
        {
            return DisplayName;
        }
    }

    /// <summary>
    /// One frame of a multi-frame capture; ExposureTime in seconds.
    /// </summary>
    public class ImageCaptureFrame : ViewModelBase
    {
        private double _ExposureTime;

        public double ExposureTime
        {
            get { return _ExposureTime; }
            set
            {
                if (_ExposureTime != value)
                {
                    _ExposureTime = value;
                    OnPropertyChanged("ExposureTime");
                }
            }
        }
    }

    public class LiveModeSettings
    {
        public double ExposureTime { get; set; }
        public int VertAndHorzBins { get; set; }
    }

    /// <summary>
    /// Camera cooler readout shown to the user (power in percent).
    /// </summary>
    public class CameraSettings : ViewModelBase
    {
        private bool _IsTempControlEnabled;
        private double _MeasuredTempDegC;
        private double _SetpointTempDegC;
        private double _PercentAppliedPowerToTE;

        public bool IsTempControlEnabled
        {
            get { return _IsTempControlEnabled; }
            set { _IsTempControlEnabled = value; OnPropertyChanged("IsTempControlEnabled"); }
        }

        public double MeasuredTempDegC
        {
            get { return _MeasuredTempDegC; }
            set { _MeasuredTempDegC = value; OnPropertyChanged("MeasuredTempDegC"); }
        }

        public double SetpointTempDegC
        {
            get { return _SetpointTempDegC; }
            set { _SetpointTempDegC = value; OnPropertyChanged("SetpointTempDegC"); }
        }

        public double PercentAppliedPowerToTE
        {
            get { return _PercentAppliedPowerToTE; }
            set { _PercentAppliedPowerToTE = value; OnPropertyChanged("PercentAppliedPowerToTE"); }
        }
    }
}
