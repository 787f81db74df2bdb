/*
 * Holds one named capture preset as a bindable view model: display flags, exposure time, binning
 * and per-channel capture settings, with most setters raising change notification. Each instance
 * builds four channel settings objects (mono, red, green, blue) against a shared owner.
 * ImageChannels holds either the mono one or the three colour ones, depending on IsCaptureModeRGB,
 * and SelectedImageChannel points into that list. Clone builds a fresh instance through the
 * constructor and then copies values and cloned channels into it, while ShallowCopy shares every
 * reference with the original. Reset takes the minimum exposure from the owner's camera, and a
 * small static class looks up a button style by key.
 */
using System.Resources;

using System;
using System.Collections.Generic;
using System.Windows;

using Prinetix.CommandLib;
using Prinetix.ImagingSystem;
using Prinetix.WPF.Framework;
using Prinetix.WPF.Framework.Patterns;

namespace Prinetix.GelMan.ViewModels
{
    /// <summary>
    /// Instances order by Name through IComparable, so sorting a list of presets arranges them by
    /// the string comparison of their names.
    /// </summary>
    public class GelManApplication : ViewModelBase, IComparable, ICloneable
    {
        /// <summary>
        /// The owner is passed to each channel on construction and to the new instance in Clone, so
        /// copies share it. Reset reads the camera's minimum exposure time from it, so a camera
        /// must be reachable when Reset runs.
        /// </summary>
        private BaseImagingSystemViewModel _Owner;
        /// <summary>
        /// Ordering uses only Name, through String.CompareTo. Two presets with equal names compare
        /// as 0, whatever their other settings.
        /// </summary>
        public int CompareTo(object obj)
        {
            GelManApplication gmApp = obj as GelManApplication;
            return (this.Name.CompareTo(gmApp.Name));
        }

        #region Vars
        private GelManExposureType _DefaultExposureType;
        #endregion

        #region Properties
        private String _Name = "Undefined";
        public String Name
        {
            get { return _Name; }
            set
            {
                if (value != _Name)
                {
                    _Name = value;
                    this.OnPropertyChanged(nameof(Name));
                }
            }
        }
        /// <summary>
        /// Each instance starts with its own new BinFactorType object. Clone hands over the
        /// source's object through the setter so that both share the same option instance.
        /// </summary>
        private BinFactorType _BinningFactor = new BinFactorType();
        public BinFactorType BinningFactor
        {
            get { return _BinningFactor; }
            set
            {
                if (value != _BinningFactor)
                {
                    _BinningFactor = value;
                    // The channels take the profile's binning: the camera bins by
                    // SelectedBinFactorType, the saved preset writes BinningFactor.
                    foreach (ImageChannelSettings channel in new[] { _MonoImageChannel, _RedImageChannel, _GreenImageChannel, _BlueImageChannel })
                    {
                        // All four channels are updated with the same object on both properties,
                        // including channels not currently in ImageChannels, so switching capture
                        // mode later keeps the binning.
                        channel.BinningFactor = value;
                        channel.SelectedBinFactorType = value;
                    }
                    this.OnPropertyChanged(nameof(BinningFactor));
                }
            }
        }
        private Double _ExposureTime = 0.090;
        public Double ExposureTime
        {
            get { return _ExposureTime; }
            set
            {
                if (value != _ExposureTime)
                {
                    _ExposureTime = value;
                    this.OnPropertyChanged(nameof(ExposureTime));
                }
            }
        }
        public GelManExposureType DefaultExposureType
        {
            get { return _DefaultExposureType; }
            set
            {
                if (value != _DefaultExposureType)
                {
                    _DefaultExposureType = value;
                    this.OnPropertyChanged(nameof(DefaultExposureType));
                }
            }
        }
        private bool _MarkersAllowed = false;
        public bool MarkersAllowed
        {
            get { return _MarkersAllowed; }
            set
            {
                if (value != _MarkersAllowed)
                {
                    _MarkersAllowed = value;
                    this.OnPropertyChanged(nameof(MarkersAllowed));
                }
            }
        }
        private bool _ShowMarkers = false;
        public bool ShowMarkers
        {
            get { return _ShowMarkers; }
            set
            {
                if (value != _ShowMarkers)
                {
                    _ShowMarkers = value;
                    this.OnPropertyChanged(nameof(ShowMarkers));
                }
            }
        }
        private bool _NegateImage = false;
        public bool NegateImage
        {
            get { return _NegateImage; }
            set
            {
                if (value != _NegateImage)
                {
                    _NegateImage = value;
                    this.OnPropertyChanged(nameof(NegateImage));
                }
            }
        }
        private bool _AutoContrastImage = false;
        public bool AutoContrastImage
        {
            get { return _AutoContrastImage; }
            set
            {
                if (value != _AutoContrastImage)
                {
                    _AutoContrastImage = value;
                    this.OnPropertyChanged(nameof(AutoContrastImage));
                }
            }
        }
        private bool _ShowSaturation = false;
        public bool ShowSaturation
        {
            get { return _ShowSaturation; }
            set
            {
                if (value != _ShowSaturation)
                {
                    _ShowSaturation = value;
                    this.OnPropertyChanged(nameof(ShowSaturation));
                }
            }
        }
        #region ImageChannels
        // For choice of camera color mode: RGB (color), or monocole
        private bool _IsCaptureModeRGB = false;
        /// <summary>
        /// The body runs only on a real change. The list is cleared and refilled with red, green
        /// and blue in that order for RGB, or with the mono channel otherwise, and the selection
        /// then moves to red or mono. The per-colour IsCapture flags do not affect which channels
        /// are listed.
        /// </summary>
        public bool IsCaptureModeRGB
        {
            get { return _IsCaptureModeRGB; }
            set
            {
                if (_IsCaptureModeRGB != value)
                {
                    _IsCaptureModeRGB = value;

                    _ImageChannels.Clear();

                    if (_IsCaptureModeRGB)
                    {
                        _ImageChannels.Add(_RedImageChannel);
                        _ImageChannels.Add(_GreenImageChannel);
                        _ImageChannels.Add(_BlueImageChannel);
                    }
                    else
                    {
                        _ImageChannels.Add(_MonoImageChannel);
                    }

                    // Default to the first
                    SelectedImageChannel = _ImageChannels[0];
                    this.OnPropertyChanged(nameof(IsCaptureModeRGB));
                }
            }
        }
        // If IsCaptureModeRGB, then which channels to use?
        private bool _IsCaptureRedChannel = false;
        public bool IsCaptureRedChannel
        {
            get { return _IsCaptureRedChannel; }
            set
            {
                if (_IsCaptureRedChannel != value)
                {
                    _IsCaptureRedChannel = value;
                    this.OnPropertyChanged(nameof(IsCaptureRedChannel));
                }
            }
        }
        private bool _IsCaptureGreenChannel = false;
        public bool IsCaptureGreenChannel
        {
            get { return _IsCaptureGreenChannel; }
            set
            {
                if (_IsCaptureGreenChannel != value)
                {
                    _IsCaptureGreenChannel = value;
                    this.OnPropertyChanged(nameof(IsCaptureGreenChannel));
                }
            }
        }
        private bool _IsCaptureBlueChannel = false;
        public bool IsCaptureBlueChannel
        {
            get { return _IsCaptureBlueChannel; }
            set
            {
                if (_IsCaptureBlueChannel != value)
                {
                    _IsCaptureBlueChannel = value;
                    this.OnPropertyChanged(nameof(IsCaptureBlueChannel));
                }
            }
        }
        // Image channel types    
        private ImageChannelSettings _MonoImageChannel;
        private ImageChannelSettings _RedImageChannel;
        private ImageChannelSettings _GreenImageChannel;
        private ImageChannelSettings _BlueImageChannel;
        /// <summary>
        /// Replacing a channel here raises no notification and leaves ImageChannels and
        /// SelectedImageChannel untouched. The list therefore keeps the previous object until the
        /// capture mode rebuilds it, which is why Clone rebuilds the list after assigning channels.
        /// </summary>
        public ImageChannelSettings RedImageChannelViewModel
        {
            get { return _RedImageChannel; }
            set
            {
                if (_RedImageChannel != value)
                {
                    _RedImageChannel = value;
                }
            }
        }
        public ImageChannelSettings GreenImageChannelViewModel
        {
            get { return _GreenImageChannel; }
            set
            {
                if (_GreenImageChannel != value)
                {
                    _GreenImageChannel = value;
                }
            }
        }
        public ImageChannelSettings BlueImageChannelViewModel
        {
            get { return _BlueImageChannel; }
            set
            {
                if (_BlueImageChannel != value)
                {
                    _BlueImageChannel = value;
                }
            }
        }
        public ImageChannelSettings MonoImageChannelViewModel
        {
            get { return _MonoImageChannel; }
            set
            {
                if (_MonoImageChannel != value)
                {
                    _MonoImageChannel = value;
                }
            }
        }
        // Image channels considered for captures: either mono or a set of RG&B
        private List<ImageChannelSettings> _ImageChannels = new List<ImageChannelSettings>();
        /// <summary>
        /// Swapping the whole list raises no notification, and SelectedImageChannel may still
        /// reference an entry of the old list.
        /// </summary>
        public List<ImageChannelSettings> ImageChannels
        {
            get { return _ImageChannels; }
            set
            {
                if (_ImageChannels != value)
                {
                    _ImageChannels = value;
                }
            }
        }
        private ImageChannelSettings _SelectedImageChannel;
        public ImageChannelSettings SelectedImageChannel
        {
            get { return _SelectedImageChannel; }
            set
            {
                if (_SelectedImageChannel != value)
                {
                    _SelectedImageChannel = value;
                    this.OnPropertyChanged(nameof(SelectedImageChannel));
                }
            }
        }
        #endregion

        #endregion

        #region Constructors
        /// <summary>
        /// Builds the four channels with the owner, lists only mono and selects its first capture
        /// frame. This needs a new ImageChannelSettings to carry at least one entry in
        /// CaptureFrames. The selection is written through the backing field, so no notification
        /// fires during construction.
        /// </summary>
        public GelManApplication(BaseImagingSystemViewModel owner)
        {
            _Owner = owner;
            _MonoImageChannel = new ImageChannelSettings("Mono", owner);
            _RedImageChannel = new ImageChannelSettings("Red", owner);
            _GreenImageChannel = new ImageChannelSettings("Green", owner);
            _BlueImageChannel = new ImageChannelSettings("Blue", owner);
            _ImageChannels.Add(_MonoImageChannel); // By-default, there is only one mono channel.
            _SelectedImageChannel = _ImageChannels[0];
            _SelectedImageChannel.SelectedCaptureFrame = _SelectedImageChannel.CaptureFrames[0];
        }
        /// <summary>
        /// MemberwiseClone copies field values, so the copy shares the channel objects, the
        /// ImageChannels list, the owner and the BinFactorType with the original. A change made to
        /// a channel through either instance shows in both.
        /// </summary>
        public GelManApplication ShallowCopy()
        {
            return (GelManApplication)this.MemberwiseClone();
        }
        #endregion

        #region ICloneable Members
        public object Clone()
        {

            // Going through the constructor gives the copy its own list and its own channel
            // objects, which the following lines then replace with clones.
            GelManApplication application = new GelManApplication(this._Owner);
            {
                // This runs before the channel clones are assigned, so the setter's write-through
                // reaches only the channels made by the constructor. Each cloned channel keeps the
                // binning it copied from its source channel.
                application.BinningFactor = this._BinningFactor; // the option instance, so the binning combo finds it
                application.MonoImageChannelViewModel = (ImageChannelSettings)this._MonoImageChannel.Clone();
                application.RedImageChannelViewModel = (ImageChannelSettings)this._RedImageChannel.Clone();
                application.GreenImageChannelViewModel = (ImageChannelSettings)this._GreenImageChannel.Clone();
                application.BlueImageChannelViewModel = (ImageChannelSettings)this._BlueImageChannel.Clone();
                application.Name = this.Name;
                application.ExposureTime = this.ExposureTime;
                application.MarkersAllowed = this._MarkersAllowed;
                application.ShowMarkers = this._ShowMarkers;
                application.NegateImage = this._NegateImage;
                application.AutoContrastImage = this._AutoContrastImage;
                application.ShowSaturation = this._ShowSaturation;
                // The copy starts in mono mode. For an RGB source, this setter already rebuilds
                // the list from the cloned colour channels. For a mono source it does nothing,
                // which would leave the constructor's mono channel listed.
                application.IsCaptureModeRGB = this.IsCaptureModeRGB;
                application.IsCaptureRedChannel = this.IsCaptureRedChannel;
                application.IsCaptureGreenChannel = this.IsCaptureGreenChannel;
                application.IsCaptureBlueChannel = this.IsCaptureBlueChannel;
                // Rebuilding here covers both cases, so the list and the selection end up on the
                // cloned channels. For example, a mono source gives a one-entry list holding the
                // cloned mono channel.
                application.ImageChannels.Clear();
                if (application._IsCaptureModeRGB)
                {
                    application.ImageChannels.Add(application.RedImageChannelViewModel);
                    application.ImageChannels.Add(application.GreenImageChannelViewModel);
                    application.ImageChannels.Add(application.BlueImageChannelViewModel);
                }
                else
                {
                    application.ImageChannels.Add(application.MonoImageChannelViewModel);
                }

                // Default to the first!
                application.SelectedImageChannel = application.ImageChannels[0];
            }
            return application;
        }
        #endregion

        #region Command Methods
        /// <summary>
        /// ExposureTime and ShowMarkers are written through their backing fields, so no
        /// PropertyChanged is raised for them and bound views keep the old values until something
        /// else refreshes them. Only the currently selected channel gets one frame and the camera's
        /// minimum exposure; other channels are left as they are.
        /// </summary>
        public void Reset()
        {
            _ExposureTime = _Owner.Camera.MinExposureTime;
            _SelectedImageChannel.NumCaptureFrames = 1;
            _SelectedImageChannel.ExposureTime = _Owner.Camera.MinExposureTime;

            _ShowMarkers = false;
        }

        #endregion
    }

    public static class GelManResources
    {
        /// <summary>
        /// Created empty in the static constructor, and read by key in NormalButtonStyle.
        /// </summary>
        private static ResourceDictionary _Resources;
        static GelManResources()
        {
            _Resources = new ResourceDictionary();
        }

        /// <summary>
        /// The as cast gives null when the entry under this key is not a Style, so callers receive
        /// null rather than a cast exception.
        /// </summary>
        public static Style NormalButtonStyle { get { return _Resources["NormalButtonStyle"] as Style; } }
    }
}
