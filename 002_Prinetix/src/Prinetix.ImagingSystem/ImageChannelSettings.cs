/*
 * Holds the capture choices of one channel that a view model binds to, and raises change
 * notifications for the values that are edited. The exposure time lives in one field that the
 * selected frame mirrors. Setting ExposureTime writes into the frame at SelectedFrameNumber, and
 * selecting a frame reads that frame's time back through the same setter. The minute, second and
 * millisecond properties are computed from that field and write back through it. NumCaptureFrames
 * grows or trims the frame list and pulls the selection back inside it, and Clone gives a copy its
 * own frames and option lists.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using Prinetix.GelMan.ViewModels;
using Prinetix.WPF.Framework.Patterns;

namespace Prinetix.ImagingSystem
{
    /// <summary>
    /// Capture settings of one image channel (Mono, Red, Green, Blue or a working channel).
    /// ExposureTime and TimeMinutes/TimeSeconds/TimeMilliseconds are two views of the same time
    /// and are kept in step; ExposureTime is also the time of the selected capture frame.
    /// CaptureFrames always holds NumCaptureFrames frames.
    /// </summary>
    public class ImageChannelSettings : ViewModelBase, ICloneable
    {
        private string _ChannelName;
        private BaseImagingSystemViewModel _Owner;
        private double _ExposureTime;
        private double _AutoExposureTime = 0.12;
        private int _NumCaptureFrames;
        /// <summary>
        /// 1-based and kept in 1..CaptureFrames.Count by SelectedFrameNumber's setter; it starts at
        /// 1 so the constructor's single frame is the selected one.
        /// </summary>
        private int _SelectedFrameNumber = 1;
        private GelManExposureType _SelectedExposureType;
        private BinFactorType _SelectedBinFactorType;
        private FilterWheelType _SelectedEmissionFilter;
        private LightingType _SelectedLightType;
        private string _MaximumFrameNumerWaring = string.Empty;
        /// <summary>
        /// Created at declaration so the list exists before the constructor's NumCaptureFrames = 1
        /// fills it.
        /// </summary>
        private ObservableCollection<ImageCaptureFrame> _CaptureFrames = new ObservableCollection<ImageCaptureFrame>();

        public ImageChannelSettings()
            : this("Mono", null)
        {
        }

        public ImageChannelSettings(string channelName, BaseImagingSystemViewModel owner)
        {
            _ChannelName = channelName;
            _Owner = owner;
            ExposureTypes = new List<GelManExposureType>();
            LightTypes = new List<LightingType>();
            EmissionFilters = new List<FilterWheelType>();
            TrayTypes = new List<TrayType>();
            ApertureTypes = new List<ApertureType>();
            BinningFactor = new BinFactorType();
            // Set before NumCaptureFrames runs, so the first frame it creates copies this time;
            // the camera's minimum is used when an owner with a camera is given, else 0.09.
            _ExposureTime = (owner != null && owner.Camera != null) ? owner.Camera.MinExposureTime : 0.09;
            // Goes through the setter, which adds exactly one frame to the empty list and leaves
            // _SelectedFrameNumber at 1.
            NumCaptureFrames = 1;
            // Assigned directly because the constructor never goes through SelectedFrameNumber's
            // setter; without it SelectedCaptureFrame would stay null.
            SelectedCaptureFrame = _CaptureFrames[0];
        }

        public string ChannelName
        {
            get { return _ChannelName; }
        }

        public BaseImagingSystemViewModel Owner
        {
            get { return _Owner; }
            set { _Owner = value; }
        }

        public BinFactorType BinningFactor { get; set; }
        public ExposureType ExposureType { get; set; }
        public GelManExposureType DefaultExposureType { get; set; }
        public List<GelManExposureType> ExposureTypes { get; set; }
        public List<LightingType> LightTypes { get; set; }
        public List<FilterWheelType> EmissionFilters { get; set; }
        public List<TrayType> TrayTypes { get; set; }
        public List<ApertureType> ApertureTypes { get; set; }
        public TrayType SelectedTrayType { get; set; }
        public ApertureType SelectedApertureType { get; set; }
        public ImageCaptureFrame SelectedCaptureFrame { get; set; }
        public int FocusPosition { get; set; }
        public bool IsAutoExposure { get; set; }
        public bool IsAutoExpLowSignalMode { get; set; }

        public double AutoExposureTime
        {
            get { return _AutoExposureTime; }
            set { _AutoExposureTime = value; OnPropertyChanged("AutoExposureTime"); }
        }

        public BinFactorType SelectedBinFactorType
        {
            get { return _SelectedBinFactorType; }
            set { _SelectedBinFactorType = value; OnPropertyChanged("SelectedBinFactorType"); }
        }

        public FilterWheelType SelectedEmissionFilter
        {
            get { return _SelectedEmissionFilter; }
            set { _SelectedEmissionFilter = value; OnPropertyChanged("SelectedEmissionFilter"); }
        }

        public LightingType SelectedLightType
        {
            get { return _SelectedLightType; }
            set { _SelectedLightType = value; OnPropertyChanged("SelectedLightType"); }
        }

        public GelManExposureType SelectedExposureType
        {
            get { return _SelectedExposureType; }
            set
            {
                _SelectedExposureType = value;
                // IsAutoExposure follows the selection and is true only for Auto; it raises no
                // notification of its own.
                IsAutoExposure = value == GelManExposureType.Auto;
                OnPropertyChanged("SelectedExposureType");
                // IsNotManualExposure is computed from this field, so its change is announced
                // here.
                OnPropertyChanged("IsNotManualExposure");
            }
        }

        /// <summary>
        /// True for the multi-frame kinds, whose frame count the user edits.
        /// </summary>
        public bool IsNotManualExposure
        {
            get
            {
                return _SelectedExposureType == GelManExposureType.Cumulative
                    || _SelectedExposureType == GelManExposureType.MultipleExposure;
            }
        }

        public string MaximumFrameNumerWaring
        {
            get { return _MaximumFrameNumerWaring; }
            set { _MaximumFrameNumerWaring = value; OnPropertyChanged("MaximumFrameNumerWaring"); }
        }

        public ObservableCollection<ImageCaptureFrame> CaptureFrames
        {
            get { return _CaptureFrames; }
            set { _CaptureFrames = value; OnPropertyChanged("CaptureFrames"); }
        }

        /// <summary>
        /// Seconds. Writes through to the selected frame and updates the minute/second/millisecond
        /// split.
        /// </summary>
        public double ExposureTime
        {
            get { return _ExposureTime; }
            set
            {
                _ExposureTime = value;
                // Frame numbers are 1-based; when no frame sits at that position, the value is
                // kept only in this field.
                int index = _SelectedFrameNumber - 1;
                if (index >= 0 && index < _CaptureFrames.Count)
                    _CaptureFrames[index].ExposureTime = value;
                OnPropertyChanged("ExposureTime");
                // The split properties are computed from _ExposureTime, so all three are announced
                // along with it.
                OnPropertyChanged("TimeMinutes");
                OnPropertyChanged("TimeSeconds");
                OnPropertyChanged("TimeMilliseconds");
            }
        }

        private long TotalMilliseconds
        {
            // Rounded to whole milliseconds, e.g. 75.5004 s gives 75500, which the getters below
            // show as 1 min 15 s 500 ms.
            get { return (long)Math.Round(_ExposureTime * 1000.0); }
        }

        public int TimeMinutes
        {
            get { return (int)(TotalMilliseconds / 60000); }
            // Rebuilds the total from the new minutes and the current seconds and milliseconds;
            // from 1:15.500, setting 2 gives 135.5 s.
            set { ExposureTime = value * 60 + TimeSeconds + TimeMilliseconds / 1000.0; }
        }

        public int TimeSeconds
        {
            get { return (int)(TotalMilliseconds / 1000 % 60); }
            // Not limited to 0..59: setting 90 at 0:00.250 gives 90.25 s, which reads back as 1
            // min 30 s 250 ms.
            set { ExposureTime = TimeMinutes * 60 + value + TimeMilliseconds / 1000.0; }
        }

        public int TimeMilliseconds
        {
            get { return (int)(TotalMilliseconds % 1000); }
            set { ExposureTime = TimeMinutes * 60 + TimeSeconds + value / 1000.0; }
        }

        /// <summary>
        /// Resizes CaptureFrames: new frames start with the current exposure time, and the selected
        /// frame moves back inside the range when frames are removed.
        /// </summary>
        public int NumCaptureFrames
        {
            get { return _NumCaptureFrames; }
            set
            {
                // Counts below 1 are raised to 1, so the list is never empty and
                // SelectedFrameNumber's indexing has a frame to land on.
                int count = Math.Max(1, value);
                while (_CaptureFrames.Count < count)
                    _CaptureFrames.Add(new ImageCaptureFrame { ExposureTime = _ExposureTime });
                while (_CaptureFrames.Count > count)
                    _CaptureFrames.RemoveAt(_CaptureFrames.Count - 1);
                _NumCaptureFrames = count;
                if (_SelectedFrameNumber > count)
                    SelectedFrameNumber = count;
                OnPropertyChanged("NumCaptureFrames");
            }
        }

        /// <summary>
        /// 1-based; selecting a frame shows its exposure time.
        /// </summary>
        public int SelectedFrameNumber
        {
            get { return _SelectedFrameNumber; }
            set
            {
                // Clamped to 1..Count; with 3 frames, 0 becomes 1 and 7 becomes 3.
                _SelectedFrameNumber = Math.Max(1, Math.Min(_CaptureFrames.Count, value));
                SelectedCaptureFrame = _CaptureFrames[_SelectedFrameNumber - 1];
                // Routed through ExposureTime's setter so the split properties notify; it writes
                // the same value back into this frame.
                ExposureTime = SelectedCaptureFrame.ExposureTime;
                OnPropertyChanged("SelectedFrameNumber");
            }
        }

        /// <summary>
        /// Copies the settings with their own frame list; the option lists are copied, their
        /// entries shared.
        /// </summary>
        public object Clone()
        {
            // The shallow copy shares every reference field, including the owner, BinningFactor
            // and the selected option entries; the lines below replace the ones the copy must own.
            var copy = (ImageChannelSettings)MemberwiseClone();
            // Without this, the copy's notifications would reach handlers subscribed to the
            // original.
            copy.ClearPropertyChanged();
            copy.ExposureTypes = new List<GelManExposureType>(ExposureTypes);
            copy.LightTypes = new List<LightingType>(LightTypes);
            copy.EmissionFilters = new List<FilterWheelType>(EmissionFilters);
            copy.TrayTypes = new List<TrayType>(TrayTypes);
            copy.ApertureTypes = new List<ApertureType>(ApertureTypes);
            copy._CaptureFrames = new ObservableCollection<ImageCaptureFrame>();
            foreach (ImageCaptureFrame frame in _CaptureFrames)
                copy._CaptureFrames.Add(new ImageCaptureFrame { ExposureTime = frame.ExposureTime });
            // Points the selection at the same 1-based position in the copy's list; without it the
            // copy would still select the original's frame.
            copy.SelectedCaptureFrame = copy._CaptureFrames[copy._SelectedFrameNumber - 1];
            return copy;
        }
    }
}
