/*
 * Coordinates an imaging cabinet's user interface state: it creates the child view models, each
 * given this instance, and keeps the list of application presets that drive image capture. Presets
 * come from the system configuration, through the base Initialize and LoadConfigurationExtras, and
 * then from per-user config.xml files. The admin's file is read at every login, and the logged-in
 * user's own file is read too. Choosing a preset in SelectedApplication copies its saturation,
 * negative and auto-contrast flags into DarkRoom and ImageProcessing, and switching GelManMode
 * moves those flags between the screens. Custom presets are appended to, renamed in or removed
 * from the user's config.xml with XmlDocument. Connect runs a connect command; its completion
 * handler retries over the serial ports or shuts the application down, and on success turns on the
 * fan, sets the camera temperature and fills the per-binning crop rectangles.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.IO.Ports;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using System.Windows.Input;
using System.Xml;
using System.Xml.XPath;

using SELVEZA.Image;

using Prinetix.CameraLib;
using Prinetix.CommandLib;
using Prinetix.Common.Interfaces;
using Prinetix.ImagingSystem;
using Prinetix.WPF.Framework;
using System.Xml.Linq;

namespace Prinetix.GelMan.ViewModels
{
    /// <summary>
    /// Handles the state of the GelMan imaging system.
    /// </summary>
    public class GelManSystemViewModel : BaseImagingSystemViewModel
    {
        /// <summary>
        /// Name of the configuration set passed to base.Initialize, and the folder under which
        /// GetLogginUserConfigPath builds each user's directory.
        /// </summary>
        public static readonly string ApplicationName = "OmegaLumG";

        /// <summary>
        /// Display name of the placeholder preset that LoadApplicationDef appends. Selecting it in
        /// SelectedApplication starts a new custom application.
        /// </summary>
        private const string CUSTOMAPP = "Custom";
        /// <summary>
        /// Set once the CUSTOMAPP placeholder has been appended, so later loads of admin or user
        /// presets do not add a second placeholder.
        /// </summary>
        private bool bCustomAppCreated = false; // bool to check CUSTOMAPP is created or not

        private IImagingSystemHost _UIHost;

        /// <summary>
        /// Starts in Login mode. The private field is set directly here, so the GelManMode setter's
        /// logout side effects do not run at construction.
        /// </summary>
        private GelManMode _GelManMode = GelManMode.Login;

        #region GelMan Camera
        GelManExposureType _GelManExposureType;
        #endregion


        #region Applications
        /// <summary>
        /// Holds every preset shown to the user: built-in presets first, then the CUSTOMAPP
        /// placeholder, then any admin and user custom presets. After login the whole list is
        /// sorted.
        /// </summary>
        private ObservableCollection<GelManApplication> _Applications = new ObservableCollection<GelManApplication>();
        #endregion

        private ImageProcessingViewModel _ImageProcessingViewModel;
        private DarkRoomViewModel _DarkRoomViewModel;
        private ImageGalleryViewModel _ImageGalleryViewModel;
        private UserSettingsViewModel _UserSettingsViewModel;
        private GelManApplication _SelectedApplication;

        /// <summary>
        /// Backing value for HasCustomApplication. The getter overwrites it from _UserCustomAppList
        /// whenever that list is not null.
        /// </summary>
        bool _HasCustomApplication = false;

        //List<string> collections of user having Custom_Application
        private List<string> _customAppList = new List<string>();

        //List<string> collection of logged in user
        private List<string> _UserCustomAppList = new List<string>();

        #region Login Mode
        private bool _UserLoggedIn = false;

        private string _LoginHeaderText = "Login";
        #endregion

        private string _VersionString = string.Empty;
        private MainWindowViewModel _MainWindowViewModel;

        private List<IImage> _MarkerImageList = new List<IImage>();
        private AdminSettingsViewModel _AdminSettingsViewModel;
        private SendMailSettingsViewModel _SendMailSettingsViewModel;
        private RemoveCustomAppViewModel _RemoveCustomApplication;
        private EmissionFiltersEditViewModel _EmissionFiltersEdit;

        private BuildFlatFieldViewModel _BuildFlatFieldViewModel;
        private DeleteFlatFieldViewModel _DeleteFlatField;
        private FocusCalibrationViewModel _FocusCalibrationViewModel;

        private string _ChemiResolution = string.Empty;
        private bool _IsChemiApplication = false;

        private ApplyMarkerViewModel _ApplyMarkerViewModel;

        private SystemUtilitiesViewModel _SystemUtilitiesViewModel;

        public string LoginHeaderText
        {
            get
            {
                return _LoginHeaderText;
            }
            set
            {
                _LoginHeaderText = value;
                OnPropertyChanged("LoginHeaderText");
            }
        }

        /// <summary>
        /// Setting true loads the custom presets and sorts the list. Setting false only changes the
        /// header text, because removing custom presets is left to RemoveCustomApps.
        /// </summary>
        public bool UserLoggedIn
        {
            get
            {
                return _UserLoggedIn;
            }
            set
            {
                _UserLoggedIn = value;
                if (value == true)
                {
                    LoginHeaderText = "Logout";
                    // Runs before the sort below, so the admin and user presets appended by
                    // LoadUserCustomApps end up in the sorted list.
                    LoadUserCustomApps();


                    // Appends the names found in the user's own file to _UserCustomAppList, which
                    // then drives HasCustomApplication.
                    GetCustomApplicationList();
                    HasCustomApplication = (_UserCustomAppList.Count > 0);

                    // Uses the default ordering of GelManApplication. The result is a new
                    // collection that replaces Applications, so bindings receive a single
                    // Applications change notification rather than one per item.
                    var VM = from d in _Applications
                             orderby d
                             select d;

                    ObservableCollection<GelManApplication> newApps;
                    newApps = new ObservableCollection<GelManApplication>(VM);

                    Applications = newApps;
                }
                else
                {
                    LoginHeaderText = "Login";
                }
                OnPropertyChanged("UserLoggedIn");
            }
        }

        public string VersionString
        {
            get
            {
                return _VersionString;
            }
            set
            {
                _VersionString = value;
                OnPropertyChanged("VersionString");
            }
        }

        public IImagingSystemHost ImagingSystemHost
        {
            get
            {
                return _UIHost;
            }
        }

        /// <summary>
        /// Each mode change carries image display flags into ImageProcessing from the screen the
        /// user is entering or leaving, so the processing tool matches what was shown.
        /// </summary>
        public GelManMode GelManMode
        {
            get
            {
                return _GelManMode;
            }
            set
            {
                _GelManMode = value;

                // Entering Login logs the user out through UserLoggedIn and clears the user
                // settings form.
                if (value == GelManMode.Login)
                {
                    UserLoggedIn = false;
                    UserSettings.ClearFormObjects();
                }
                else if (value == GelManMode.Setup)
                {
                    // On the way to Setup, the processing tool takes the dark room's current
                    // flags, and then the dark room's image is released.
                    ImageProcessing.EnableSaturation = DarkRoom.IsSaturated;
                    ImageProcessing.EnableNegativeImage = DarkRoom.IsNegative;
                    ImageProcessing.EnableAutoContrast = DarkRoom.IsAutoContrast;
                    _DarkRoomViewModel.IImage = null;
                    _DarkRoomViewModel.ImageSource = null;
                }
                else if (value == GelManMode.ImageGallerySELVEZA)
                {
                    // The gallery may have no open document, in which case the processing flags
                    // are left as they are.
                    if (ImageGallerySELVEZA.ActiveDocument != null)
                    {
                        ImageProcessing.EnableSaturation = ImageGallerySELVEZA.ActiveDocument.AcquireState.SaturationEnabled;
                        ImageProcessing.EnableNegativeImage = ImageGallerySELVEZA.ActiveDocument.AcquireState.NegativeDisplay;
                        ImageProcessing.EnableAutoContrast = ImageGallerySELVEZA.ActiveDocument.AcquireState.AutoContrast;
                    }
                }
                // Both names are raised so that bindings on the enum and bindings on the integer
                // index each refresh.
                OnPropertyChanged("GelManMode");
                OnPropertyChanged("GelManModeIndex");
            }
        }

        /// <summary>
        /// Integer view of GelManMode, for index-based controls. The set casts the value without
        /// checking it, so an integer with no matching mode skips every branch in the GelManMode
        /// setter.
        /// </summary>
        public Int32 GelManModeIndex
        {
            get
            {
                return (Int32)_GelManMode;
            }
            set
            {
                this.GelManMode = (GelManMode)value;
                // Leaving Setup while live mode is active turns live mode off in the dark room.
                if (this.GelManMode != GelManMode.Setup)
                {
                    if (IsLiveMode)
                        DarkRoom.EnableLiveMode = false;
                }
            }
        }

        private bool _isCustomApp = false;

        private bool _showAppConfig = false;

        private string _customAppName;

        /// <summary>
        /// Does nothing when the same instance is set again. Selecting CUSTOMAPP starts a custom
        /// preset from the previously selected preset's settings. Every non-null selection then
        /// pushes its display flags to DarkRoom and ImageProcessing.
        /// </summary>
        public GelManApplication SelectedApplication
        {
            get
            {
                return _SelectedApplication;
            }
            set
            {
                if (value != _SelectedApplication)
                {                    
                    // The custom path needs a previous selection to copy from. For that reason the
                    // first selection, made while _SelectedApplication is still null, never starts
                    // a custom preset.
                    if (_SelectedApplication != null && value != null)
                    {
                        // Leaving custom mode happens on any other selection, including selecting
                        // CUSTOMAPP while IsCustomApp is already true.
                        if (value.Name == CUSTOMAPP && !IsCustomApp)
                        {
                            // Both calls run before _SelectedApplication changes, so the generated
                            // name and the copied settings come from the preset being left. For
                            // example, leaving "DNA" gives a name such as "DNA 1" and DNA's
                            // settings.
                            CustomAppName = GenerateDefaultAppName();
                            UpdateCustomApp(value);
                            IsCustomApp = true;
                            // A new custom preset is never treated as chemi, and this clears
                            // ChemiResolution.
                            IsChemiApplication = false;
                        }                        
                        else
                        {
                            IsCustomApp = false;
                        }
                    }

                    _SelectedApplication = value;
                    if (_SelectedApplication != null)
                    {
                        // Channel choice and chemi detection are skipped for custom presets, which
                        // keep the channel that UpdateCustomApp filled.
                        if (!IsCustomApp)
                        {
                            // RGB presets use the channel at _RGBChannelIndex; all others use
                            // channel 0.
                            if (_SelectedApplication.IsCaptureModeRGB == true)
                            {
                                _SelectedApplication.IsCaptureModeRGB = true;
                                _SelectedApplication.SelectedImageChannel = _SelectedApplication.ImageChannels[_RGBChannelIndex];
                            }
                            else
                            {
                                _SelectedApplication.IsCaptureModeRGB = false;
                                _SelectedApplication.SelectedImageChannel = _SelectedApplication.ImageChannels[0];
                            }

                            // The match is a case-insensitive substring test, so "Chemi Blot" and
                            // "chemiluminescence" both count. Setting IsChemiApplication after
                            // _SelectedApplication is assigned lets its setter read the new
                            // preset's binning.
                            if (_SelectedApplication.Name.ToLower().Contains("chemi"))
                            {
                                IsChemiApplication = true;
                            }
                            else
                            {
                                IsChemiApplication = false;
                            }
                        }

                        // The configuration panel is shown for custom presets, and for every
                        // preset in simulation mode.
                        if (_isCustomApp || IsSimulationMode)
                            ShowAppConfig = true;
                        else
                            ShowAppConfig = false;

                        DarkRoom.IsSaturated = _SelectedApplication.ShowSaturation;
                        DarkRoom.IsNegative = _SelectedApplication.NegateImage;
                        DarkRoom.IsAutoContrast = _SelectedApplication.AutoContrastImage;

                        ImageProcessing.EnableSaturation = _SelectedApplication.ShowSaturation;
                        ImageProcessing.EnableNegativeImage = _SelectedApplication.NegateImage;
                        ImageProcessing.EnableAutoContrast = _SelectedApplication.AutoContrastImage;
                    }
                    OnPropertyChanged("SelectedApplication");
                }
            }
        }

        /// <summary>
        /// Copies the currently selected preset's application-level flags and its selected
        /// channel's settings onto customApp. It must be called while _SelectedApplication still
        /// holds the source preset, as the SelectedApplication setter does. Lists such as
        /// ExposureTypes and CaptureFrames are assigned, not rebuilt.
        /// </summary>
        public void UpdateCustomApp(GelManApplication customApp)
        {
            // BinningFactor, ExposureTime and DefaultExposureType on customApp are taken from the
            // source's selected channel, not from the source preset's own properties.
            customApp.BinningFactor = _SelectedApplication.SelectedImageChannel.BinningFactor;
            customApp.ExposureTime = _SelectedApplication.SelectedImageChannel.ExposureTime;
            customApp.DefaultExposureType = _SelectedApplication.SelectedImageChannel.SelectedExposureType;
            customApp.MarkersAllowed = _SelectedApplication.MarkersAllowed;
            customApp.ShowSaturation = _SelectedApplication.ShowSaturation;
            customApp.NegateImage = _SelectedApplication.NegateImage;
            customApp.AutoContrastImage = _SelectedApplication.AutoContrastImage;
            customApp.ShowMarkers = _SelectedApplication.ShowMarkers;

            customApp.IsCaptureModeRGB = _SelectedApplication.IsCaptureModeRGB;
            customApp.IsCaptureRedChannel = _SelectedApplication.IsCaptureRedChannel;
            customApp.IsCaptureGreenChannel = _SelectedApplication.IsCaptureGreenChannel;
            customApp.IsCaptureBlueChannel = _SelectedApplication.IsCaptureBlueChannel;

            // customApp.SelectedImageChannel must already be set, because every line from here on
            // writes through it.
            customApp.SelectedImageChannel.IsAutoExposure = _SelectedApplication.SelectedImageChannel.IsAutoExposure;
            customApp.SelectedImageChannel.IsAutoExpLowSignalMode = _SelectedApplication.SelectedImageChannel.IsAutoExpLowSignalMode;

            customApp.SelectedImageChannel.BinningFactor = _SelectedApplication.SelectedImageChannel.BinningFactor;
            customApp.SelectedImageChannel.ExposureTypes = _SelectedApplication.SelectedImageChannel.ExposureTypes;
            customApp.SelectedImageChannel.LightTypes = _SelectedApplication.SelectedImageChannel.LightTypes;
            customApp.SelectedImageChannel.EmissionFilters = _SelectedApplication.SelectedImageChannel.EmissionFilters;
            customApp.SelectedImageChannel.TrayTypes = _SelectedApplication.SelectedImageChannel.TrayTypes;
            customApp.SelectedImageChannel.ApertureTypes = _SelectedApplication.SelectedImageChannel.ApertureTypes;

            customApp.SelectedImageChannel.DefaultExposureType = _SelectedApplication.SelectedImageChannel.SelectedExposureType;
            customApp.SelectedImageChannel.SelectedBinFactorType = _SelectedApplication.SelectedImageChannel.SelectedBinFactorType;
            customApp.SelectedImageChannel.SelectedExposureType = _SelectedApplication.SelectedImageChannel.SelectedExposureType;
            customApp.SelectedImageChannel.SelectedLightType = _SelectedApplication.SelectedImageChannel.SelectedLightType;
            customApp.SelectedImageChannel.SelectedEmissionFilter = _SelectedApplication.SelectedImageChannel.SelectedEmissionFilter;
            customApp.SelectedImageChannel.SelectedTrayType = _SelectedApplication.SelectedImageChannel.SelectedTrayType;
            customApp.SelectedImageChannel.SelectedApertureType = _SelectedApplication.SelectedImageChannel.SelectedApertureType;

            customApp.SelectedImageChannel.ExposureTime = _SelectedApplication.SelectedImageChannel.ExposureTime;
            customApp.SelectedImageChannel.FocusPosition = _SelectedApplication.SelectedImageChannel.FocusPosition;

            customApp.SelectedImageChannel.NumCaptureFrames = _SelectedApplication.SelectedImageChannel.NumCaptureFrames;

            customApp.SelectedImageChannel.CaptureFrames = _SelectedApplication.SelectedImageChannel.CaptureFrames;
            customApp.SelectedImageChannel.SelectedFrameNumber = _SelectedApplication.SelectedImageChannel.SelectedFrameNumber;
            customApp.SelectedImageChannel.SelectedCaptureFrame = _SelectedApplication.SelectedImageChannel.SelectedCaptureFrame;
        }

        /// <summary>
        /// Builds a name from the selected preset's name plus a space and the smallest counter not
        /// already used in _Applications. For example, with "DNA 1" present and "DNA 2" free, "DNA"
        /// gives "DNA 2".
        /// </summary>
        private string GenerateDefaultAppName()
        {
            int i = 0;
            string old1 = _SelectedApplication.Name;
            string sOld = null;
            bool bFound = false;
            do
            {
                i++;
                // The counter starts at 1, so the bare base name is never returned even when it is
                // free.
                sOld = old1 + " " + i;
                bFound = false;
                foreach (GelManApplication gelmanapp in _Applications)
                {
                    if (gelmanapp.Name == sOld)
                    {
                        bFound = true;
                        break;
                    }
                }
            } while (bFound == true);

            return sOld;
        }
        public string CustomAppName
        {
            get
            {
                return _customAppName;
            }
            set
            {
                _customAppName = value;
                OnPropertyChanged("CustomAppName");
            }
        }

        public bool IsCustomApp
        {
            get
            {
                return _isCustomApp;
            }
            set
            {
                _isCustomApp = value;
                OnPropertyChanged("IsCustomApp");
            }
        }

        public string ChemiResolution
        {
            get
            {
                return _ChemiResolution;
            }
            set
            {
                _ChemiResolution = value;
                OnPropertyChanged("ChemiResolution");
            }
        }

        /// <summary>
        /// When set true, shows the crop size for the selected preset's vertical binning. The crop
        /// table exists only after a connect has completed, so before that ChemiResolution is left
        /// unchanged.
        /// </summary>
        public bool IsChemiApplication
        {
            get
            {
                return _IsChemiApplication;
            }
            set
            {
                _IsChemiApplication = value;
                if (_IsChemiApplication)
                {
                    // The vertical bin count is used directly as the index into _CropRect; index 0
                    // is a placeholder so that bin count and index agree.
                    int vertBins = _SelectedApplication.SelectedImageChannel.BinningFactor.VerticalBins;
                    if (_CropRect != null)
                    {
                        Rectangle cropRect = _CropRect[vertBins];
                        // Worked example: with 2x2 binning, vertBins is 2 and the non-STT table
                        // gives "1266 x 1676".
                        ChemiResolution = string.Format("{0} x {1}", cropRect.Width, cropRect.Height);
                    }
                }
                else
                    ChemiResolution = string.Empty;
                OnPropertyChanged("IsChemiApplication");
            }
        }

        public bool ShowAppConfig
        {
            get
            {
                return _showAppConfig;
            }
            set
            {
                _showAppConfig = value;
                OnPropertyChanged("ShowAppConfig");
            }
        }

        public ObservableCollection<GelManApplication> Applications
        {
            get
            {
                return _Applications;
            }
            set
            {
                _Applications = value;
                OnPropertyChanged("Applications");
            }
        }

        /// <summary>
        /// Raises SelectedExposureType as well, because that property is a string view of this one.
        /// </summary>
        public GelManExposureType ExposureType
        {
            get
            {
                return _GelManExposureType;
            }
            set
            {
                if (_GelManExposureType != value)
                {
                    _GelManExposureType = value;
                    OnPropertyChanged("ExposureType");
                    OnPropertyChanged("SelectedExposureType");
                }
            }
        }

        /// <summary>
        /// A string view of ExposureType for text-bound controls. The set uses a case-sensitive
        /// TryParse, so a name that does not match leaves the exposure type unchanged.
        /// </summary>
        public string SelectedExposureType
        {
            get
            {
                return this.ExposureType.ToString();
            }
            set
            {
                GelManExposureType exposureType;
                if (Enum.TryParse<GelManExposureType>(value, out exposureType))
                {
                    this.ExposureType = exposureType;
                }
            }
        }

        public List<string> ExposureTypeOptions
        {
            get
            {
                // Builds a new list of the enum's names on every read, in declaration order.
                return new List<string>(Enum.GetNames(typeof(GelManExposureType)));
            }
        }

        public UserSettingsViewModel UserSettings
        {
            get
            {
                return _UserSettingsViewModel;
            }
        }

        /// <summary>
        /// Handles UI for Image Capture 
        /// </summary>
        public DarkRoomViewModel DarkRoom
        {
            get
            {
                return _DarkRoomViewModel;
            }
        }

        /// <summary>
        /// Handles UI for Image Gallery
        /// </summary>
        public ImageGalleryViewModel ImageGallery
        {
            get
            {
                return _ImageGalleryViewModel;
            }
        }

        public MainWindowViewModel ImageGallerySELVEZA
        {
            get
            {
                return _MainWindowViewModel;
            }
        }


        /// <summary>
        /// Handles UI for ImageProcessing Tool        
        /// </summary>
        public ImageProcessingViewModel ImageProcessing
        {
            get
            {
                return _ImageProcessingViewModel;
            }
        }

        /// <summary>
        /// Admin Settings for AdminSettingShellView window
        /// </summary>
        public AdminSettingsViewModel Settings
        {
            get
            {
                return _AdminSettingsViewModel;
            }
        }

        /// <summary>
        /// Site Alert Email
        /// </summary>
        public SendMailSettingsViewModel SendMailSettingsVM
        {
            get
            {
                return _SendMailSettingsViewModel;
            }
        }

        /// <summary>
        /// Remove Custom App
        /// </summary>
        public RemoveCustomAppViewModel RemoveCustomApplication
        {
            get
            {
                return _RemoveCustomApplication;
            }
        }

        /// <summary>
        /// Create new Emission Filter
        /// </summary>
        public EmissionFiltersEditViewModel EmissionFiltersEdit
        {
            get
            {
                return _EmissionFiltersEdit;
            }
        }

        /// <summary>
        /// Build Flat Field
        /// </summary>
        public BuildFlatFieldViewModel BuildFlatField
        {
            get
            {
                return _BuildFlatFieldViewModel;
            }
        }

        /// <summary>
        /// Delete Flat Field
        /// </summary>
        public DeleteFlatFieldViewModel DeleteFlatField
        {
            get
            {
                return _DeleteFlatField;
            }
        }

        /// <summary>
        /// Focus Calibration
        /// </summary>
        public FocusCalibrationViewModel FocusCalibration
        {
            get
            {
                return _FocusCalibrationViewModel;
            }
        }

        /// <summary>
        /// Apply Markers to the Overlay
        /// </summary>        
        public ApplyMarkerViewModel ApplyMarkerViewModel
        {
            get
            {
                return _ApplyMarkerViewModel;
            }
        }

        /// <summary>
        /// System Utilities 
        /// </summary>
        public SystemUtilitiesViewModel SystemUtilities
        {
            get
            {
                return _SystemUtilitiesViewModel;
            }
        }

        /// <summary>
        /// Builds every child view model and then runs the base configuration load. The children
        /// receive this instance, so they can reach the shared state through it.
        /// </summary>
        public GelManSystemViewModel(IImagingSystemHost uiHost)
        {
            _UIHost = uiHost;

            // UserSettings is created and initialized before any other child view model is
            // constructed.
            _UserSettingsViewModel = new UserSettingsViewModel(this);
            _UserSettingsViewModel.Initialize();

            _DarkRoomViewModel = new DarkRoomViewModel(this);
            _ImageGalleryViewModel = new ImageGalleryViewModel(this);
            _ImageProcessingViewModel = new ImageProcessingViewModel(this);
            _MainWindowViewModel = new MainWindowViewModel(this);
            _AdminSettingsViewModel = new AdminSettingsViewModel(this);
            _SendMailSettingsViewModel = new SendMailSettingsViewModel(this);
            _RemoveCustomApplication = new RemoveCustomAppViewModel(this);
            _EmissionFiltersEdit = new EmissionFiltersEditViewModel(this);
            _BuildFlatFieldViewModel = new BuildFlatFieldViewModel(this);
            _DeleteFlatField = new DeleteFlatFieldViewModel(this);
            _FocusCalibrationViewModel = new FocusCalibrationViewModel(this);
            _ApplyMarkerViewModel = new ApplyMarkerViewModel(this);
            _SystemUtilitiesViewModel = new SystemUtilitiesViewModel(this);

            // Base configuration loading runs last: LoadConfigurationExtras ends by selecting the
            // first preset, which writes to the child view models above.
            base.Initialize(ApplicationName);
        }

        /// <summary>
        /// Returns the folder ApplicationName\Users\&lt;loginUser&gt; under the common application
        /// data location. Callers append "\config.xml" to reach the user's preset file.
        /// </summary>
        public string GetLogginUserConfigPath(string loginUser)
        {
            CommonApplicationData appData = new CommonApplicationData("Prinetix", ApplicationName + "\\Users\\" + loginUser, true);
            return appData.ApplicationFolderPath;
        }

        public List<string> CustomAppList
        {
            get
            {
                return _customAppList;
            }
        }

        public List<string> UserCustomAppList
        {
            get
            {
                return _UserCustomAppList;
            }
            set
            {
                // Only the reference is compared, so assigning the same list again is a no-op. No
                // change notification is raised here.
                if (value != _UserCustomAppList)
                {
                    _UserCustomAppList = value;
                }
            }
        }
        public List<IImage> MarkerImageList
        {
            get
            {
                return _MarkerImageList;
            }
            set
            {
                if (_MarkerImageList != value)
                {
                    _MarkerImageList = value;
                    OnPropertyChanged("MarkerImageList");
                }
            }
        }

        /// <summary>
        /// The get recomputes the value from _UserCustomAppList whenever that list is not null, so
        /// a value set here lasts only until the next read.
        /// </summary>
        public bool HasCustomApplication
        {
            get
            {
                if (_UserCustomAppList != null)
                    _HasCustomApplication = (_UserCustomAppList.Count > 0);

                return _HasCustomApplication;
            }
            set
            {
                if (value != _HasCustomApplication)
                {
                    _HasCustomApplication = value;
                    OnPropertyChanged("HasCustomApplication");
                }
            }
        }

        #region create new custom apps per user login

        /// <summary>
        /// Appends one Application element describing gelManApp to the current user's config.xml,
        /// creating a Config/Applications document when the file is missing. The attributes are the
        /// ones LoadApplicationDef reads back. A file that exists but has no Applications element
        /// leaves OldAppNode null, and the append throws.
        /// </summary>
        public void CreateCustomAppEntry(GelManApplication gelManApp)
        {
            string UserName = UserSettings.CurrentUser.UserName;
            string strPath = GetLogginUserConfigPath(UserName) + "\\config.xml";

            XmlDocument doc = new XmlDocument();
            XmlNode OldAppNode = null;

            bool bFileExist = false;

            XmlNodeList nodeList;
            XmlNode xApp = null;

            // An existing file is loaded and its first Applications element is reused, so entries
            // already in the file are kept.
            if (File.Exists(strPath))
            {
                doc.Load(strPath);
                bFileExist = true;

                nodeList = doc.GetElementsByTagName("Applications");
                OldAppNode = nodeList.Item(0);
            }

            if (!bFileExist)
            {
                doc.CreateComment("<?xml version=\"1.0\" encoding=\"utf-8\" ?>");
                XmlNode xConfig = doc.CreateElement("Config");
                doc.AppendChild(xConfig);

                OldAppNode = doc.CreateElement("Applications");
                xConfig.AppendChild(OldAppNode);
            }

            {
                // A new element is appended even when an entry with the same name already exists.
                // Duplicate names are resolved at load time by ResolveConflictAppName.
                xApp = doc.CreateElement("Application");
                OldAppNode.AppendChild(xApp);

                XmlAttribute xAttr = doc.CreateAttribute("Name");
                xAttr.Value = gelManApp.Name;
                xApp.Attributes.Append(xAttr);

                xAttr = doc.CreateAttribute("BinMode");
                xAttr.Value = gelManApp.SelectedImageChannel.BinningFactor.DisplayName;
                xApp.Attributes.Append(xAttr);

                xAttr = doc.CreateAttribute("DefaultExposureType");
                xAttr.Value = gelManApp.SelectedImageChannel.SelectedExposureType.ToString();
                xApp.Attributes.Append(xAttr);

                // A list that covers every enum name is written as "All". Otherwise the names are
                // joined with commas, so two types A and B give "A,B".
                xAttr = doc.CreateAttribute("ExposureTypes");
                string[] TypeNames = Enum.GetNames(typeof(GelManExposureType));
                int expTypeCount = gelManApp.SelectedImageChannel.ExposureTypes.Count;

                if (expTypeCount == TypeNames.Length)
                {
                    xAttr.Value = "All";
                }
                else
                {
                    xAttr.Value = "";
                    foreach (GelManExposureType t in gelManApp.SelectedImageChannel.ExposureTypes)
                    {
                        xAttr.Value += t.ToString();
                        xAttr.Value += ",";
                    }
                    // Drops the trailing comma. With an empty list the value is "" and
                    // Substring(0, -1) throws, so the file is not saved.
                    xAttr.Value = xAttr.Value.Substring(0, xAttr.Value.Length-1);
                }
                xApp.Attributes.Append(xAttr);

                xAttr = doc.CreateAttribute("DefaultLightSource");
                xAttr.Value = gelManApp.SelectedImageChannel.SelectedLightType.DisplayName;
                xApp.Attributes.Append(xAttr);

                // "All" here means the count equals the full light option list. Otherwise the
                // display names are written comma-separated, which is what SetApplicationLightType
                // splits.
                xAttr = doc.CreateAttribute("LightSources");
                int lightTypeCount = gelManApp.SelectedImageChannel.LightTypes.Count;

                if (lightTypeCount == _LightingTypeOptions.Count)
                {
                    xAttr.Value = "All";
                }
                else
                {
                    xAttr.Value = "";
                    foreach (LightingType t in gelManApp.SelectedImageChannel.LightTypes)
                    {
                        xAttr.Value += t.DisplayName;
                        xAttr.Value += ",";
                    }
                    xAttr.Value = xAttr.Value.Substring(0, xAttr.Value.Length - 1);
                }
                xApp.Attributes.Append(xAttr);

                // Filters are stored by wheel position, not by name. SetApplicationFilterType
                // parses these numbers back.
                xAttr = doc.CreateAttribute("DefaultFilterPosition");
                xAttr.Value = gelManApp.SelectedImageChannel.SelectedEmissionFilter.Position.ToString();
                xApp.Attributes.Append(xAttr);

                // Worked example: filters at positions 1 and 3 out of a larger wheel give "1,3"; a
                // full wheel gives "All".
                xAttr = doc.CreateAttribute("FilterPositions");
                int filterWheelCount = gelManApp.SelectedImageChannel.EmissionFilters.Count;

                if (filterWheelCount == _FilterWheelOptions.Count)
                {
                    xAttr.Value = "All";
                }
                else
                {
                    xAttr.Value = "";
                    foreach (FilterWheelType t in gelManApp.SelectedImageChannel.EmissionFilters)
                    {
                        xAttr.Value += t.Position + "";
                        xAttr.Value += ",";
                    }
                    xAttr.Value = xAttr.Value.Substring(0, xAttr.Value.Length - 1);
                }
                xApp.Attributes.Append(xAttr);

                // Written only when set, as the loader reads them only when present.
                if (gelManApp.SelectedImageChannel.SelectedApertureType != null)
                {
                    xAttr = doc.CreateAttribute("DefaultApertureType");
                    xAttr.Value = gelManApp.SelectedImageChannel.SelectedApertureType.Position.ToString();
                    xApp.Attributes.Append(xAttr);
                }

                if (gelManApp.SelectedImageChannel.SelectedTrayType != null)
                {
                    xAttr = doc.CreateAttribute("DefaultTrayType");
                    xAttr.Value = gelManApp.SelectedImageChannel.SelectedTrayType.Position.ToString();
                    xApp.Attributes.Append(xAttr);
                }

                xAttr = doc.CreateAttribute("ExposureTime");
                xAttr.Value = gelManApp.SelectedImageChannel.ExposureTime.ToString();
                xApp.Attributes.Append(xAttr);

                xAttr = doc.CreateAttribute("MarkersAllowed");
                xAttr.Value = gelManApp.MarkersAllowed.ToString();
                xApp.Attributes.Append(xAttr);

                xAttr = doc.CreateAttribute("NumCaptureFrames");
                xAttr.Value = gelManApp.SelectedImageChannel.NumCaptureFrames.ToString();
                xApp.Attributes.Append(xAttr);

                xAttr = doc.CreateAttribute("ShowMarkers");
                xAttr.Value = gelManApp.ShowMarkers.ToString();
                xApp.Attributes.Append(xAttr);

                // The three display flags below are taken from the dark room's current state, not
                // from gelManApp.
                xAttr = doc.CreateAttribute("NegateImage");
                xAttr.Value = DarkRoom.IsNegative.ToString();
                xApp.Attributes.Append(xAttr);

                xAttr = doc.CreateAttribute("AutoContrastImage");
                xAttr.Value = DarkRoom.IsAutoContrast.ToString();
                xApp.Attributes.Append(xAttr);

                xAttr = doc.CreateAttribute("ShowSaturation");
                xAttr.Value = DarkRoom.IsSaturated.ToString();
                xApp.Attributes.Append(xAttr);

                // Per-frame times are written only for multi-frame MultipleExposure captures,
                // matching the condition under which LoadApplicationDef reads them. For example,
                // frames of 0.5 and 2 give "0.5,2".
                if (gelManApp.SelectedImageChannel.NumCaptureFrames > 1 &&
                    gelManApp.SelectedImageChannel.SelectedExposureType == GelManExposureType.MultipleExposure)
                {
                    string sMultipleExpTime = string.Empty;
                    foreach (ImageCaptureFrame frame in gelManApp.SelectedImageChannel.CaptureFrames)
                    {
                        if (string.IsNullOrEmpty(sMultipleExpTime))
                        {
                            sMultipleExpTime = frame.ExposureTime.ToString();
                        }
                        else
                        {
                            sMultipleExpTime = sMultipleExpTime + "," + frame.ExposureTime.ToString();
                        }
                    }

                    xAttr = doc.CreateAttribute("MultipleExposureTime");
                    xAttr.Value = sMultipleExpTime;
                    xApp.Attributes.Append(xAttr);
                }

                // Overwrites the file in place with the whole document.
                doc.Save(strPath);
            }
        }

        /// <summary>
        /// Rebuilds _customAppList and appends custom presets to _Applications: first the admin's,
        /// which every user sees, then the current user's own. Names are made unique against
        /// everything already in _customAppList.
        /// </summary>
        public void LoadUserCustomApps()
        {
            XPathDocument doc=null;
            XPathNavigator navigator=null;
            // Cleared here and not in RemoveCustomApps, so between a removal and the next login
            // the list still names the removed presets.
            _customAppList.Clear();

            //has admin user created any custom app??
            string AdminUserPath = GetLogginUserConfigPath("admin") + "\\config.xml";

            if (File.Exists(AdminUserPath))
            {
                doc = new XPathDocument(AdminUserPath);
                navigator = doc.CreateNavigator();

                LoadApplicationDef(navigator, _customAppList, true);
            }

            string UserName = UserSettings.CurrentUser.UserName;
            // The admin's file has just been read, so reading it again as the user's own file
            // would add every admin preset twice.
            if (String.Equals(UserName, "admin", StringComparison.OrdinalIgnoreCase))
                return;

            string strPath = GetLogginUserConfigPath(UserName) + "\\config.xml";

            if (File.Exists(strPath))
            {
                doc = new XPathDocument(strPath);
                navigator = doc.CreateNavigator();

                // The same list is passed as for the admin file, so a user preset named like an
                // admin preset is renamed. For example, a second "Blot" becomes "Blot1".
                LoadApplicationDef(navigator, _customAppList, false);
            }
        }

        #endregion

        #region remove custom apps per user login
        /// <summary>
        /// Removes from _Applications the presets that the last LoadUserCustomApps added, clears
        /// the user's name list and selects the first remaining preset.
        /// </summary>
        public void RemoveCustomApps()
        {
            // With nothing to remove, the selection and HasCustomApplication are left unchanged.
            if (_customAppList.Count == 0)
                return;

            foreach (string sApp in _customAppList)
            {
                foreach (GelManApplication gelmanapp in _Applications)
                {
                    if (sApp == gelmanapp.Name)
                    {
                        // The break right after the Remove is needed, because continuing the inner
                        // foreach after changing the collection would throw. Only the first preset
                        // with each name is removed.
                        _Applications.Remove(gelmanapp);
                        break;
                    }
                }
            }
            _UserCustomAppList.Clear();

            HasCustomApplication = false;
            // Reselecting runs the SelectedApplication setter, which refreshes the display flags.
            // An empty _Applications throws here.
            SelectedApplication = _Applications[0];
        }

        #endregion

        /// <summary>
        /// Called during base.Initialize with the system configuration. Passing null means built-in
        /// names are neither renamed nor recorded as custom.
        /// </summary>
        protected override void LoadConfigurationExtras(XPathNavigator xpathNav)
        {
            _Applications.Clear();

            //load all built-in application of the system
            LoadApplicationDef(xpathNav, null, false);
        }

        // Loads the applicaiton definitions from the xpath navigator
        private void LoadApplicationDef(XPathNavigator xpathNav, List<string> customAppList, bool bIsCustomApplication)
        {
            // Builds one GelManApplication per Application element and appends each to
            // _Applications. When customAppList is given, each name is made unique against that
            // list and then recorded. The CUSTOMAPP placeholder is added on the first call only,
            // and the first preset is reselected at the end.
            XPathNodeIterator AppDef = xpathNav.Select("/Config/Applications/Application");
            string ErrMessage = "undefined";
            string sBinMode = "1x1";
            string sDefUseExpType = string.Empty;
            string sUseExpType = string.Empty;
            string sDefLightSource = string.Empty;
            string sLightSource = string.Empty;
            string sDefFilterPos = "1";
            string sDefFilterList = string.Empty;
            XPathNavigator SubSection = null;
            GelManApplication gelApp = null;

            // Each element is handled on its own, so one malformed entry drops only that preset.
            while (AppDef.MoveNext())
            {
                SubSection = AppDef.Current;
                // A failing attribute parse (bin mode, exposure type, filter position, aperture,
                // tray, ShowMarkers, NegateImage, AutoContrastImage) is logged and the half-built
                // gelApp is dropped.
                try
                {
                    gelApp = new GelManApplication(this);
                    gelApp.Name = SubSection.GetAttribute("Name", "");
                    sBinMode = SubSection.GetAttribute("BinMode", "");
                    sDefUseExpType = SubSection.GetAttribute("DefaultExposureType", "");
                    sUseExpType = SubSection.GetAttribute("ExposureTypes", "");
                    sDefLightSource = SubSection.GetAttribute("DefaultLightSource", "");
                    sLightSource = SubSection.GetAttribute("LightSources", "");
                    sDefFilterPos = SubSection.GetAttribute("DefaultFilterPosition", "");
                    sDefFilterList = SubSection.GetAttribute("FilterPositions", "");

                    // All channel settings below are written to the mono channel, because
                    // IsCaptureModeRGB is set false next.
                    ImageChannelSettings ImageChannel = gelApp.MonoImageChannelViewModel;

                    gelApp.IsCaptureModeRGB = false;
                    // GetBinMode throws on an unknown name, which drops the preset.
                    gelApp.BinningFactor = GetBinMode(sBinMode);
                    ImageChannel.BinningFactor = gelApp.BinningFactor;
                    ImageChannel.SelectedBinFactorType = gelApp.BinningFactor;

                    // Parsed ignoring case, and it throws on a missing or unknown name. The
                    // setters that follow read ImageChannel.DefaultExposureType, so this must come
                    // first.
                    ImageChannel.DefaultExposureType = (GelManExposureType)System.Enum.Parse(typeof(GelManExposureType), sDefUseExpType, true);
                    //set Exposures types
                    SetApplicationExposureType(ImageChannel, sDefUseExpType, sUseExpType);
                    //Set Exposure
                    gelApp.DefaultExposureType = ImageChannel.DefaultExposureType;
                    //Set Lighting
                    SetApplicationLightType(ImageChannel, sDefLightSource, sLightSource);
                    //Set Emission Filter type
                    SetApplicationFilterType(ImageChannel, sDefFilterPos, sDefFilterList);
                    //Set Aperture and Tray type (the focus calibration finds presets by these)
                    SetApplicationApertureType(ImageChannel, SubSection.GetAttribute("DefaultApertureType", ""));
                    SetApplicationTrayType(ImageChannel, SubSection.GetAttribute("DefaultTrayType", ""));

                    // A missing or non-numeric ExposureTime falls back to the camera's minimum.
                    // Presets whose name contains "Chemi" in any case get 10.0 instead.
                    try
                    {
                        gelApp.ExposureTime = double.Parse(SubSection.GetAttribute("ExposureTime", ""));
                        ImageChannel.ExposureTime = gelApp.ExposureTime;
                    }
                    catch
                    {
                        gelApp.ExposureTime = _Camera.MinExposureTime;
                        ImageChannel.ExposureTime = _Camera.MinExposureTime;

                        if (gelApp.Name.IndexOf("Chemi", StringComparison.OrdinalIgnoreCase) >= 0)
                        {
                            gelApp.ExposureTime = 10.0;
                            ImageChannel.ExposureTime = 10.0;
                        }
                    }
                    // A missing MarkersAllowed means false. A missing NumCaptureFrames means 1.
                    try
                    {
                        gelApp.MarkersAllowed = Boolean.Parse(SubSection.GetAttribute("MarkersAllowed", ""));
                    }
                    catch
                    {
                        gelApp.MarkersAllowed = false;
                    }

                    try
                    {
                        gelApp.SelectedImageChannel.NumCaptureFrames = Convert.ToInt32(SubSection.GetAttribute("NumCaptureFrames", ""));
                    }
                    catch
                    {
                        gelApp.SelectedImageChannel.NumCaptureFrames = 1;
                    }

                    // ShowMarkers has no fallback: a missing or non-boolean value drops the whole
                    // preset. The same holds for NegateImage and AutoContrastImage.
                    gelApp.ShowMarkers = Boolean.Parse(SubSection.GetAttribute("ShowMarkers", ""));

                    // A preset that allows markers always shows them, whatever the file says.
                    if (gelApp.MarkersAllowed == true && gelApp.ShowMarkers == false)
                        gelApp.ShowMarkers = true;

                    gelApp.NegateImage = Boolean.Parse(SubSection.GetAttribute("NegateImage", ""));
                    gelApp.AutoContrastImage = Boolean.Parse(SubSection.GetAttribute("AutoContrastImage", ""));
                    // ShowSaturation is optional and defaults to false.
                    try
                    {
                        gelApp.ShowSaturation = Boolean.Parse(SubSection.GetAttribute("ShowSaturation", ""));
                    }
                    catch
                    {
                        gelApp.ShowSaturation = false;
                    }
                    
                    // Per-frame times are applied only to multi-frame MultipleExposure presets.
                    // Otherwise the single ExposureTime above is used.
                    if (ImageChannel.DefaultExposureType == GelManExposureType.MultipleExposure
                        && ImageChannel.NumCaptureFrames > 1)
                    {
                        // Any error while parsing the times is swallowed, so frames set before the
                        // failure keep their new values and the rest keep their old ones.
                        try
                        {
                            string sMultipleExpTime = string.Empty;
                            sMultipleExpTime = SubSection.GetAttribute("MultipleExposureTime", "");
                            string[] exposureTimes = sMultipleExpTime.Split(new char[] { ',' });
                            for (int i = 0; i < exposureTimes.Length; i++)
                            {
                                // Times are assigned by position: "0.5,2" puts 0.5 in frame 0 and
                                // 2 in frame 1. A list longer than CaptureFrames throws into the
                                // empty catch.
                                ImageChannel.CaptureFrames[i].ExposureTime = Convert.ToDouble(exposureTimes[i]);
                            }

                            // The first frame's time becomes the preset's displayed exposure time.
                            ImageChannel.SelectedFrameNumber = 1;
                            ImageChannel.ExposureTime = gelApp.SelectedImageChannel.CaptureFrames[0].ExposureTime;
                            gelApp.ExposureTime = gelApp.SelectedImageChannel.CaptureFrames[0].ExposureTime;
                        }
                        catch
                        {
                        }
                    }

                    if (customAppList != null)
                    {
                        // Renaming also rewrites the current user's config.xml. The recorded name
                        // is what RemoveCustomApps later matches on.
                        gelApp.Name = ResolveConflictAppName(gelApp.Name, customAppList);
                        customAppList.Add(gelApp.Name);
                    }
                }
                catch (Exception ex)
                {
                    LogException("Error loading application \"" + ErrMessage + "\".", ex);
                    gelApp = null;
                }

                // Presets that failed to parse are set to null in the catch, so they are skipped
                // here.
                if (gelApp != null)
                    this._Applications.Add(gelApp);
            }

            // The placeholder goes after the built-in presets of the first load and before any
            // custom presets.
            if (!bCustomAppCreated)
            {
                gelApp = new GelManApplication(this);
                gelApp.Name = CUSTOMAPP; // sets name of just created custom app

                this._Applications.Add(gelApp);
                bCustomAppCreated = true;
            }

            // Each load reselects the first preset, which runs the SelectedApplication setter and
            // pushes its display flags. If that preset is already selected, the setter does
            // nothing.
            if (_Applications != null && _Applications.Count > 0)
                SelectedApplication = _Applications[0];
        }

        //create list of CustomApp of the logged-in user
        private void GetCustomApplicationList()
        {
            // Appends the names in the current user's config.xml to _UserCustomAppList without
            // clearing it first; RemoveCustomApps is what clears the list. Entries with an empty
            // name are skipped. A missing file adds nothing.
            string UserName = UserSettings.CurrentUser.UserName;
            string strPath = GetLogginUserConfigPath(UserName) + "\\config.xml";
            if (!File.Exists(strPath))
                return;

            XPathDocument doc = new XPathDocument(strPath);
            XPathNavigator nav = doc.CreateNavigator();

            XPathNodeIterator AppDef = nav.Select("/Config/Applications/Application");
            XPathNavigator XPathNav = null;

            string strCusAppName = string.Empty;
            while (AppDef.MoveNext())
            {
                XPathNav = AppDef.Current;
                strCusAppName = XPathNav.GetAttribute("Name", "");

                if (!string.IsNullOrEmpty(strCusAppName))
                    _UserCustomAppList.Add(strCusAppName);
            }
        }

        /// <summary>
        /// Removes the first Application element whose Name matches strSelectedApp exactly,
        /// including case, from the current user's config.xml. Only this file changes;
        /// _Applications is left as it is.
        /// </summary>
        public void DeleteUserCustomApplication(string strSelectedApp)
        {
            string UserName = UserSettings.CurrentUser.UserName;
            string strPath = GetLogginUserConfigPath(UserName) + "\\config.xml";

            bool IsNodeRemoved = false;
            if (File.Exists(strPath))
            {
                XmlDocument doc = new XmlDocument();
                doc.Load(strPath);

                XmlNodeList AppNodeList = doc.GetElementsByTagName("Application");
                for (int i = 0; i < AppNodeList.Count; ++i)
                {
                    string AppName = AppNodeList[i].Attributes["Name"].Value;
                    if (AppName == strSelectedApp)
                    {
                        AppNodeList[i].ParentNode.RemoveChild(AppNodeList[i]);
                        IsNodeRemoved = true;
                        break;
                    }
                }

                // The file is rewritten only when an element was actually removed.
                if (IsNodeRemoved)
                    doc.Save(strPath);
            }
        }
        /// <summary>
        /// Renames the first Application whose Name equals oldName in the current user's
        /// config.xml. The file is saved even when no element matched.
        /// </summary>
        private void UpdateUserAppConfigFile(string oldName, string newName)
        {
            string UserName = UserSettings.CurrentUser.UserName;
            string strPath = GetLogginUserConfigPath(UserName) + "\\config.xml";
            if (!File.Exists(strPath))
                return;

            XmlDocument doc = new XmlDocument();
            doc.Load(strPath);

            XmlNodeList AppNodeList = doc.GetElementsByTagName("Application");
            for (int i = 0; i < AppNodeList.Count; ++i)
            {
                string AppName = AppNodeList[i].Attributes["Name"].Value;
                if (AppName == oldName)
                {
                    AppNodeList[i].Attributes["Name"].Value = newName;
                    break;
                }
            }

            doc.Save(strPath);
        }

        //Ensures the default application names are unique. 
        private string ResolveConflictAppName(string appName, List<string> customAppList)
        {
            // Returns appName unchanged if customAppList does not contain it. Otherwise it appends
            // the smallest counter, with no space, that makes the name unique: with "Blot" and
            // "Blot1" taken, "Blot" gives "Blot2".
            string sAppName = appName;
            if (customAppList.Contains(appName))
            {
                int iCounter = 0;
                do
                {
                    iCounter++;
                    sAppName = appName + iCounter;
                } while (customAppList.Contains(sAppName));

                //update the appName inside of the configuration file 
                UpdateUserAppConfigFile(appName, sAppName);
            }

            return sAppName;
        }

        /// <summary>
        /// Starts connecting asynchronously. The result arrives in ConnectCommand_Completed, which
        /// calls Connect again on Retry.
        /// </summary>
        public void Connect()
        {
            ConnectCommand cmd = new ConnectCommand(this._UIHost.HostDispatcher,
                this.Camera, this.ControlBoardSerialPort, this.HasControllerBoard);

            // Subscribes before executing, so the completion event cannot be missed. The handler
            // unsubscribes itself, so each attempt has exactly one handler.
            cmd.Completed += new CommandCompletedHandler(ConnectCommand_Completed);
            this.ExecuteCommand(cmd);
        }

        /// <summary>
        /// Handles a finished connect on the UI thread. On failure it offers Retry, which
        /// re-detects the control board port and reconnects, or Cancel, which shuts the application
        /// down. On success it starts fan and temperature control. In both cases it then fills
        /// _CropRect for the camera type.
        /// </summary>
        private void ConnectCommand_Completed(BaseCommand sender, ExecutionState execState)
        {
            this._UIHost.InvokeOnUI(() =>
            {
                ConnectCommand cmd = (ConnectCommand)sender;
                // A new delegate for the same instance and method compares equal, so this removes
                // the subscription made in Connect.
                cmd.Completed -= new CommandCompletedHandler(ConnectCommand_Completed);

                // The decision rests on IsConnected, not on execState.Error, so a command that
                // ends without an error but also without a connection still shows the dialog.
                if (!this.IsConnected)
                {
                    if (execState.Error != null)
                    {
                        this.LogException("Error connecting to imaging system.", (Exception)execState.Error);
                    }

                    string title = "Cabinet not detected...";
                    string mainInstruction = "Cabinet not detected.\nPlease power on the cabinet, then press Retry. If your cabinet is on already, please restart your tablet and launch the application after the cabinet is recognized by the tablet.";
                    MessageBoxButtons buttons = MessageBoxButtons.RetryCancel;
                    MessageBoxIcon icon = MessageBoxIcon.Error;
                    DialogResult dialogResult = DialogResult.Cancel;

                    dialogResult = MessageBox.Show(mainInstruction, title, buttons, icon);

                    if (dialogResult == DialogResult.Retry)
                    {
                        // On Retry, the ports are tried from the last name to the first. The first
                        // port that opens is kept as PortName and closed again for the connect
                        // command.
                        string[] ports = SerialPort.GetPortNames();
                        if (ports.Length > 0)
                        {
                            // The port is closed first so that its PortName can be changed.
                            if (_ControlBoardSerialPort.IsOpen == true)
                                _ControlBoardSerialPort.Close();

                            for (int i = ports.Length - 1; i >= 0; --i)
                            {
                                try
                                {
                                    // A port that fails to open is skipped. If none opens,
                                    // PortName keeps the last one that was tried.
                                    _ControlBoardSerialPort.PortName = ports[i];
                                    _ControlBoardSerialPort.Open();
                                }
                                catch { continue; }

                                _ControlBoardSerialPort.Close();
                                _ControlBoardSerialPort.PortName = ports[i];
                                break;
                            }
                        }

                        // Blocks the UI thread for 4 seconds before reconnecting.
                        Thread.Sleep(4000);

                        // try to re-connect.
                        this.Connect();
                    }
                    else
                    {
                        // Cancel ends the whole WPF application.
                        System.Windows.Application.Current.Shutdown();
                    }
                }
                else
                {
                    // Refreshes command CanExecute states now that IsConnected has changed.
                    CommandManager.InvalidateRequerySuggested();

                    // Simulation mode skips all hardware start-up.
                    if (!base.IsSimulationMode)
                    {
                        ImagingSystemHelper.TurnOnSystemFan(this, this.ImagingSystemHost.HostDispatcher);

                        // The result is applied to CameraSettings in
                        // SetTemperatureCommand_Completed.
                        SetTemperatureCommand setTempCmd = new SetTemperatureCommand(_Camera, true, this.SetpointTempDegC);
                        setTempCmd.Completed += new CommandCompletedHandler(SetTemperatureCommand_Completed);
                        this.ExecuteCommand(setTempCmd);
                    }
                }

                // List Index (multiply factor for CropRect Height) = 0[N/A], 1[1x1], 2[2x2], 3[3x3],
                // 4[4x4], 5[5x5], 6[6x6], 7[7x7], 8[8x8], 9[9x9], 10[10x10]
                if (_Camera.CameraType == CameraType.GelmanSTT)
                {
                    // Entries are indexed by vertical bin count, with index 0 as an unused
                    // placeholder: index 3 is the 3x3 rectangle. This runs whether or not the
                    // connect succeeded, and _Camera is read in both cases.
                    _CropRect = new[] {
                        new Rectangle(0, 0, 0, 0),              // N/A, multiple index bug fix
                        new Rectangle(0, 134, 2532, 3352),      // 1x1
                        new Rectangle(0, 67, 1266, 1676),       // 2x2
                        new Rectangle(0, 45, 843, 1117),        // 3x3
                        new Rectangle(0, 33, 633, 838),         // 4x4
                        new Rectangle(0, 27, 506, 670),         // 5x5
                        new Rectangle(0, 23, 421, 558),         // 6x6
                        new Rectangle(0, 20, 361, 478),         // 7x7
                        new Rectangle(0, 16, 316, 419),         // 8x8
                        new Rectangle(0, 16, 280, 371),         // 9x9
                        new Rectangle(0, 13, 253, 335)          // 10x10
                    };

                    _Logger.LogMessage("Set crop rectangles for STT Camera (Readout OverscanRows = 128)");
                }
                else
                {
                    // Same widths and heights as the STT table; only the Y offsets differ.
                    _CropRect = new[] {
                        new Rectangle(0, 0, 0, 0),              // N/A, multiple index bug fix
                        new Rectangle(0, 200, 2532, 3352),      // 1x1
                        new Rectangle(0, 100, 1266, 1676),      // 2x2
                        new Rectangle(0, 67, 843, 1117),        // 3x3
                        new Rectangle(0, 50, 633, 838),         // 4x4
                        new Rectangle(0, 40, 506, 670),         // 5x5
                        new Rectangle(0, 34, 421, 558),         // 6x6
                        new Rectangle(0, 29, 361, 478),         // 7x7
                        new Rectangle(0, 25, 316, 419),         // 8x8
                        new Rectangle(0, 23, 280, 371),         // 9x9
                        new Rectangle(0, 20, 253, 335)          // 10x10
                    };

                    _Logger.LogMessage("Set crop rectangles for STF Camera (Readout OverscanRows = 200)");
                }
            });
        }

        /// <summary>
        /// Copies the temperature command's results into CameraSettings on the UI thread. On error
        /// it only logs, leaving the previous settings in place.
        /// </summary>
        private void SetTemperatureCommand_Completed(BaseCommand sender, ExecutionState execState)
        {
            this._UIHost.InvokeOnUI(() =>
            {
                var cmd = (SetTemperatureCommand)sender;
                cmd.Completed -= new CommandCompletedHandler(SetTemperatureCommand_Completed);

                if (execState.Error != null)
                {
                    this.LogException("Error setting cammera temperature.", (Exception)execState.Error);
                    return;
                }

                base.CameraSettings.IsTempControlEnabled = cmd.IsTempRegulationEnabled;
                base.CameraSettings.SetpointTempDegC = cmd.SetpointTempDegC;
                base.CameraSettings.MeasuredTempDegC = cmd.MeasuredTempDegC;
                // The command reports a fraction of power, which is scaled to a percentage: 0.42
                // becomes 42.0.
                base.CameraSettings.PercentAppliedPowerToTE = 100.0 * cmd.PercentPowerApplied;
            }
            );
        }

        /// <summary>
        /// Finds the bin option whose DisplayName equals binMode, ignoring case, so "2X2" matches
        /// "2x2". It throws when there is no match, which makes LoadApplicationDef drop the preset.
        /// </summary>
        private BinFactorType GetBinMode(string binMode)
        {
            BinFactorType result = null;
            foreach (BinFactorType name in _BinFactorOptions)
            {
                if (string.Compare(name.DisplayName, binMode, true) == 0)
                {
                    result = name;
                    break;
                }
            }

            if (result == null)
                throw new Exception("Application binning mode not defined: " + binMode);

            return result;
        }

        private void SetApplicationApertureType(ImageChannelSettings imageChannel, string defApertureType)
        {
            // A missing attribute leaves the channel without an aperture selection, matching
            // CreateCustomAppEntry, which writes the attribute only when one is set.
            if (string.IsNullOrEmpty(defApertureType))
                return;

            // A non-numeric value throws here and drops the preset.
            int defPosition = Convert.ToInt32(defApertureType);
            foreach (ApertureType type in _ApertureTypeOptions)
            {
                if (type.Position == defPosition)
                {
                    imageChannel.SelectedApertureType = type;
                    break;
                }
            }
            // The channel gets its own copy of the full option list, whatever the default was.
            imageChannel.ApertureTypes = new List<ApertureType>(_ApertureTypeOptions);

            // An unknown position throws only after the option list has been assigned; the preset
            // is dropped either way.
            if (imageChannel.SelectedApertureType == null)
                throw new Exception(string.Format("Application aperture type not defined: {0}", defPosition));
        }

        /// <summary>
        /// Works like SetApplicationApertureType, for tray positions: empty means no tray, and an
        /// unknown or non-numeric position drops the preset.
        /// </summary>
        private void SetApplicationTrayType(ImageChannelSettings imageChannel, string defTrayType)
        {
            if (string.IsNullOrEmpty(defTrayType))
                return;

            int defPosition = Convert.ToInt32(defTrayType);
            foreach (TrayType type in _TrayTypeOptions)
            {
                if (type.Position == defPosition)
                {
                    imageChannel.SelectedTrayType = type;
                    break;
                }
            }
            imageChannel.TrayTypes = new List<TrayType>(_TrayTypeOptions);

            if (imageChannel.SelectedTrayType == null)
                throw new Exception(string.Format("Application tray type not defined: {0}", defPosition));
        }

        /// <summary>
        /// Sets the selected emission filter to the option whose position is defFilterPos, and
        /// appends the allowed filters to EmissionFilters. Filters are added in option order, not
        /// list order: "3,1" adds position 1 and then 3. An unknown default leaves the selection
        /// unset without an error.
        /// </summary>
        private void SetApplicationFilterType(ImageChannelSettings imageChannel, string defFilterPos, string filterPositions)
        {
            // A missing or non-numeric default position throws and drops the preset.
            int DefFWPos = int.Parse(defFilterPos);
            int[] filterList = null;

            // "All" is matched ignoring case. Any other value, including an empty one, is split on
            // commas, and int.Parse of an empty entry throws.
            if (String.Compare(filterPositions, "All", true) != 0)
            {
                string[] list = filterPositions.Split(new char[] { ',' });
                filterList = new int[list.Length];
                for (int i = 0; i < list.Length; ++i)
                {
                    // Entries are trimmed, so "1, 3" parses the same as "1,3".
                    filterList[i] = int.Parse(list[i].Trim());
                }
            }

            foreach (FilterWheelType fw in _FilterWheelOptions)
            {
                if (fw.Position == DefFWPos)
                {
                    imageChannel.SelectedEmissionFilter = fw;
                }

                if (String.Compare(filterPositions, "All", true) != 0)
                {
                    for (int i = 0; i < filterList.Length; ++i)
                    {
                        if (fw.Position == filterList[i])
                        {
                            imageChannel.EmissionFilters.Add(fw);
                            break;
                        }
                    }
                }
                else
                {
                    imageChannel.EmissionFilters.Add(fw);
                }
            }
        }

        /// <summary>
        /// Selects the light whose DisplayName matches defLightSource, ignoring case, and appends
        /// the allowed lights in option order. Unlike filter positions, names are not trimmed, so "
        /// UV" does not match "UV". An unknown default leaves the selection unset.
        /// </summary>
        private void SetApplicationLightType(ImageChannelSettings imageChannel, string defLightSource, string lightSources)
        {
            string[] lightList = null;
            if (String.Compare(lightSources, "All", true) != 0)
            {
                lightList = lightSources.Split(new char[] { ',' });
            }

            foreach (LightingType light in _LightingTypeOptions)
            {
                if (String.Compare(light.DisplayName, defLightSource, true) == 0)
                {
                    imageChannel.SelectedLightType = light;
                }

                // lightList is null only for "All", so the second test repeats the first; for
                // "All" every option is added.
                if (lightList != null && String.Compare(lightSources, "All", true) != 0)
                {
                    foreach (string s in lightList)
                    {
                        if (String.Compare(light.DisplayName, s, true) == 0)
                        {
                            imageChannel.LightTypes.Add(light);
                            break;
                        }
                    }
                }
                else
                {
                    imageChannel.LightTypes.Add(light);
                }
            }
        }

        /// <summary>
        /// Walks the enum's names in declaration order, selecting the one that matches
        /// defExposureType and appending each allowed one, all ignoring case. Entries are not
        /// trimmed, and names with no enum match are ignored silently.
        /// </summary>
        private void SetApplicationExposureType(ImageChannelSettings imageChannel, string defExposureType, string exposureTypes)
        {
            string[] expList = null;
            if (String.Compare(exposureTypes, "All", true) != 0)
            {
                expList = exposureTypes.Split(new char[] { ',' });
            }

            // Iterating over the enum rather than over the list drops duplicates and unknown
            // names, and gives the declaration order: "B,A" yields A before B if A is declared
            // first.
            string[] TypeNames = Enum.GetNames(typeof(GelManExposureType));
            foreach (String name in TypeNames)
            {
                if (String.Compare(name, defExposureType, true) == 0)
                {
                    imageChannel.SelectedExposureType = (GelManExposureType)Enum.Parse(typeof(GelManExposureType), name, true);
                }
 
                if (expList != null && String.Compare(exposureTypes, "All", true) != 0)
                {
                    foreach (string expType in expList)
                    {
                        if (String.Compare(name, expType, true) == 0)
                        {
                            imageChannel.ExposureTypes.Add((GelManExposureType)Enum.Parse(typeof(GelManExposureType), name, true));
                            break;
                        }
                    }
                }
                else
                {
                    imageChannel.ExposureTypes.Add((GelManExposureType)Enum.Parse(typeof(GelManExposureType), name, true));
                }
            }
        }
    }
}
