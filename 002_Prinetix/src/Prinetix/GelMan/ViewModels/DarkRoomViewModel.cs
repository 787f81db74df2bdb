namespace Prinetix.GelMan.ViewModels
{
  #region Using ...
  using System;
  using System.Collections.Generic;
  using System.Collections.ObjectModel;
  using System.Diagnostics;
  using System.Drawing;
  using System.IO;
  using System.Linq;
  using System.Runtime.InteropServices;
  using System.Threading;
  using System.Windows;
  using System.Windows.Input;
  using System.Windows.Media.Imaging;
  using System.Windows.Threading;
  using Prinetix.CameraLib;
  using Prinetix.CommandLib;
  using Prinetix.Common.Interfaces;
  using Prinetix.Imaging.Processing;
  using Prinetix.ImagingSystem;
  using Prinetix.WPF.Framework;
  using Prinetix.WPF.Framework.Patterns;
  using SELVEZA.Image;
  using Image = SELVEZA.Image.Image;
  using Size = System.Drawing.Size;

  #endregion

  /// <summary>
  /// Holds no camera or hardware state of its own: camera, lighting, selected application, gallery,
  /// user settings and the command runner are all reached through _Owner, so the owner must be
  /// fully built before any command or handler here runs.
  /// </summary>
  public class DarkRoomViewModel : ViewModelBase
  {
    #region Private Fields ...

    /// <summary>
    /// Renders an IImage plus an AcquireState into a System.Drawing Bitmap; one instance is reused
    /// for both live frames and multi-frame previews.
    /// </summary>
    private UpdateImage updateImage = new UpdateImage();
    private GelManSystemViewModel _Owner;
    private Bitmap _SELVEZACapturedImageFileVM;

    private string _UserName = "";
    /// <summary>
    /// ZoomLevel starts at the minimum of the 0.28 to 10.0 range held in the next two fields; none
    /// of the zoom setters clamp a value into that range.
    /// </summary>
    private double _ZoomLevel = 0.28;
    private double _minimumZoom = 0.28;
    private double _maximumZoom = 10.0;
    private string _Status = "Ready";
    private string _EstimatedTimeRemaining = "";
    private BitmapSource imageSource;

    // Private because the live images are created under a different thread in our 
    // system and the dispose method could take too much coding and slow down the 
    // application or cause errors if we aren't carefull.
    private IImage _iImage;

    /// <summary>
    /// Interval is set to one second in the constructor; it is started only after a capture or
    /// marker command has been handed to the owner and stopped at the start of each completion
    /// handler.
    /// </summary>
    private DispatcherTimer dispatcherTimer = new DispatcherTimer();

    private string _SupportPassword;
    private bool _ShowGrid;
    private int _WindowHeight;
    private int _WindowWidth;
    /// <summary>
    /// These three are overwritten by the ImageSource getter whenever zoom-to-fit applies, so
    /// values bound from the view last only until ImageSource is next read.
    /// </summary>
    private double _BasicViewerZoomFactor = 1.0d;
    private double _BasicViewerMinimumZoom = 1.0d;
    private double _BasicViewerMaximumZoom = 10.0d;
    private double _ProgressBarBorderHeight;

    private bool _IsSaturated;
    private bool _IsNegative;
    private bool _IsAutoContrast;

    /// <summary>
    /// Snapshot of the application's MarkersAllowed taken when a capture starts;
    /// ImageCaptureCommmand_Completed reads it to decide whether a marker capture follows.
    /// </summary>
    private bool markerImage = false;
    private bool _IsCapturingImage;
    private bool _IsAutoExposing;
    private bool _IsDoorOpen;
    private bool _bIsWhiteLightOn;
    /// <summary>
    /// Per-file counters inside one cumulative or multiple-exposure set; reset to 1 at each capture
    /// start and appended to file names, then incremented once per named file.
    /// </summary>
    private int _CumulativeIndex = 1;
    private int _MultipleIndex = 1;
    /// <summary>
    /// Size of the first image of the main capture, stored by CaptureMarkerImage so
    /// MarkerCaptureCommmand_Completed can resize the marker image to match it.
    /// </summary>
    private int _chemiWidth;
    private int _chemiHeight;
    private double _PercentComplete;

    private DateTime _LiveModeStartTime;

    private GelManExposureType _GelManExposureType;

    private bool _EnableLiveMode;

    private ImageCaptureCommand _ImageCaptureCommmand;

    private MarkerCaptureCommand _MarkerCaptureCommmand;

    private LiveImageCommand _LiveImageCommand;

    private RelayCommand _ShowFilterWheelControlCommand;
    private RelayCommand _ShowSupportControlCommand;

    private RelayCommand _CaptureImageCommand;

    private RelayCommand _StopCaptureImageCommand;

    private RelayCommand _DisplayExposureEditCommand;

    private RelayCommand _CloseExposureEditCommand;

    private RelayCommand _NumFrameIncrementCommand;

    private RelayCommand _NumFrameDecrementCommand;

    private RelayCommand _LeftImageSelectionCommand;

    private RelayCommand _RightImageSelectionCommand;

    private RelayCommand _DecrementExposureTimeCommand;

    private RelayCommand _IncrementExposureTimeCommand;

    private bool _ShowExposureEditPanel;
    private double _BasicViewerWidth;
    private double _BasicViewerHeight;
    private bool _IsZoomFit;

    private bool _IsLEDBlinkEnabled = true;

    /// <summary>
    /// Set numbers used in file names; each completed cumulative or multiple-exposure capture adds
    /// one to the matching counter before its files are named.
    /// </summary>
    private int _CumulativeSetIndex;
    private int _MultipleSetIndex;
    private bool _ShowSupportPassword;
    private bool _ShowFilterWheel;

    private RelayCommand _saveCustomAppCmd;

    /// <summary>
    /// State of the three-click gesture in ExecuteShowSupportControlCommand: -1 means no gesture in
    /// progress, the window is 10000 milliseconds, and the start field holds the time of the first
    /// click in milliseconds.
    /// </summary>
    private int filterWheelBtnClickCount = -1;
    private long maxMilliSec = 10000;
    private long startMilliSec4WFilterheel;

    /// <summary>
    /// Fallback value returned by SelectedEmissionFilter while no application is selected.
    /// </summary>
    private FilterWheelType _SelectedEmissionFilter;
    /// <summary>
    /// Last Bitmap rendered for display; it is disposed before each new render so only one is held
    /// at a time.
    /// </summary>
    private Bitmap bitmapImage;

    #endregion

    #region Public Fields

    public GelManSystemViewModel Owner
    {
      get
      {
        return _Owner;
      }
    }

    #endregion

    /// <summary>
    /// Gets or sets Exposure Type.
    /// </summary>
    /// <value>Integer representing the type of Exposure.</value>
    /// <remarks>Multiple ,or single, sequence exposure type implies numbers greater than 1 for NumFrames.</remarks>
    public GelManExposureType ExposureType
    {
      get
      {
        return _GelManExposureType;
      }

      set
      {
        // SelectedExposureType is the string view of the same field, so both names are raised to
        // keep combo boxes bound to either one in step.
        if (_GelManExposureType != value)
        {
          _GelManExposureType = value;
          this.OnPropertyChanged("ExposureType");
          this.OnPropertyChanged("SelectedExposureType");
        }
      }
    }

    public List<string> ExposureTypeOptions
    {
      get
      {
        // A new list is built on every read, holding the enum member names in declaration order;
        // these are the strings SelectedExposureType accepts.
        return new List<string>(Enum.GetNames(typeof(GelManExposureType)));
      }
    }

    public string SelectedExposureType
    {
      get
      {
        return ExposureType.ToString();
      }

      set
      {
        GelManExposureType result;
        // Unparsable strings are ignored and leave the exposure type unchanged; this overload of
        // Enum.TryParse is case-sensitive and also accepts numeric strings.
        if (Enum.TryParse(value, out result))
        {
          this.ExposureType = result;
        }
      }
    }


    /// <summary>
    /// Captured image bitmap
    /// </summary>
    public Bitmap SELVEZACapturedImageFile
    {
      get
      {
        return this._SELVEZACapturedImageFileVM;
      }

      set
      {
        if (_SELVEZACapturedImageFileVM != value)
        {
          _SELVEZACapturedImageFileVM = value;
          this.OnPropertyChanged("SELVEZACapturedImageFile");
        }
      }
    }

    /// <summary>
    ///  UserName
    /// </summary>
    public string UserName
    {
      get
      {
        return _UserName;
      }

      set
      {
        // A null value falls back to the current user's full name, which needs
        // _Owner.UserSettings.CurrentUser; an empty string is stored as is, and the change is
        // raised in either case.
        if (value != null)
        {
          _UserName = value;
        }
        else
        {
          _UserName = _Owner.UserSettings.CurrentUser.FullName;
        }

        this.OnPropertyChanged("UserName");
      }
    }

    /// <summary>
    /// Support Password
    /// </summary>
    public string SupportPassword
    {
      get
      {
        return _SupportPassword;
      }

      set
      {
        // A null value leaves the stored password unchanged, yet the change notification is still
        // raised.
        if (value != null)
        {
          _SupportPassword = value;
        }

        this.OnPropertyChanged("SupportPassword");
      }
    }

    /// <summary>
    /// Property to show the Grid in the image display canvus
    /// </summary>
    public bool ShowGrid
    {
      get
      {
        return _ShowGrid;
      }

      set
      {
        // ImageSource is raised as well, so the view reads the image again and the zoom-to-fit
        // calculation in its getter runs again.
        _ShowGrid = value;
        this.OnPropertyChanged("ShowGrid");
        this.OnPropertyChanged("ImageSource");
      }
    }

    /// <summary>
    /// ZoomLevel changed
    /// </summary>
    public double ZoomLevel
    {
      get
      {
        return _ZoomLevel;
      }

      // The value is not limited to MinimumZoom and MaximumZoom here; any range check has to be
      // done by the binding or the control.
      set
      {
        if (_ZoomLevel != value)
        {
          _ZoomLevel = value;
          this.OnPropertyChanged("ZoomLevel");
        }
      }
    }

    /// <summary>
    /// MinimumZoom changed
    /// </summary>
    public double MinimumZoom
    {
      get
      {
        return _minimumZoom;
      }

      set
      {
        _minimumZoom = value;
      }
    }

    /// <summary>
    /// MaximumZoom changed
    /// </summary>
    public double MaximumZoom
    {
      get
      {
        return _maximumZoom;
      }

      set
      {
        _maximumZoom = value;
      }
    }

    /// <summary>
    ///  Status changed
    /// </summary>
    public string Status
    {
      get
      {
        return _Status;
      }

      set
      {
        _Status = value;
        this.OnPropertyChanged("Status");
      }
    }

    /// <summary>
    /// Estimated Time Remaining
    /// </summary>
    public string EstimatedTimeRemaining
    {
      get
      {
        return _EstimatedTimeRemaining;
      }

      set
      {
        _EstimatedTimeRemaining = value;
        this.OnPropertyChanged("EstimatedTimeRemaining");
      }
    }

    /// <summary>
    /// It holds the window width
    /// </summary>
    public int WindowWidth
    {
      get
      {
        return this._WindowWidth;
      }

      set
      {
        // None of the size setters below raise change notifications; they only record what the
        // view reports, and the ImageSource getter reads the viewer width and height.
        if (value != this._WindowWidth)
        {
          this._WindowWidth = value;
        }
      }
    }

    /// <summary>
    /// It holds the window height
    /// </summary>
    public int WindowHeight
    {
      get
      {
        return this._WindowHeight;
      }

      set
      {
        if (value != this._WindowHeight)
        {
          this._WindowHeight = value;
        }
      }
    }

    public double BasicViewerWidth
    {
      get { return _BasicViewerWidth; }
      set
      {
        if (value != this._BasicViewerWidth)
        {
          this._BasicViewerWidth = value;
        }
      }
    }

    public double BasicViewerHeight
    {
      get { return _BasicViewerHeight; }
      set
      {
        if (value != this._BasicViewerHeight)
        {
          this._BasicViewerHeight = value;
        }
      }
    }

    /// <summary>
    /// BasicViewerZoomFactor
    /// </summary>
    public double BasicViewerZoomFactor
    {
      get
      {
        return _BasicViewerZoomFactor;
      }

      set
      {
        if (_BasicViewerZoomFactor != value)
        {
          _BasicViewerZoomFactor = value;
          this.OnPropertyChanged("BasicViewerZoomFactor");
        }
      }
    }

    /// <summary>
    /// BasicViewerMinimumZoom
    /// </summary>
    public double BasicViewerMinimumZoom
    {
      get
      {
        return _BasicViewerMinimumZoom;
      }

      set
      {
        _BasicViewerMinimumZoom = value;
      }
    }

    /// <summary>
    /// BasicViewerMaximumZoom
    /// </summary>
    public double BasicViewerMaximumZoom
    {
      get
      {
        return _BasicViewerMaximumZoom;
      }

      set
      {
        _BasicViewerMaximumZoom = value;
      }
    }

    /// <summary>
    /// Read by the ImageSource getter to decide whether the basic viewer zoom is recalculated; live
    /// start and multi-frame previews set it to true.
    /// </summary>
    public bool IsZoomFit
    {
      get
      {
        return _IsZoomFit;
      }
      set
      {
        if (this._IsZoomFit != value)
        {
          this._IsZoomFit = value;
        }
      }
    }

    /// <summary>
    /// Subtracted from the viewer height when the image fits by height, so that the progress bar
    /// does not cover the bottom of the image.
    /// </summary>
    public double ProgressBarBorderHeight
    {
      get
      {
        return _ProgressBarBorderHeight;
      }

      set
      {
        _ProgressBarBorderHeight = value;
      }
    }

    /// <summary>
    /// The three display toggles are read when building the AcquireState for live frames and
    /// previews, combined with OR with the application's own flags after a capture, and copied into
    /// a saved custom application; none of them raise notifications.
    /// </summary>
    public bool IsNegative
    {
      get
      {
        return this._IsNegative;
      }

      set
      {
        this._IsNegative = value;
      }
    }

    public bool IsSaturated
    {
      get
      {
        return this._IsSaturated;
      }

      set
      {
        this._IsSaturated = value;
      }
    }

    public bool IsAutoContrast
    {
      get
      {
        return this._IsAutoContrast;
      }

      set
      {
        this._IsAutoContrast = value;
      }
    }

    /// <summary>
    /// ImageSource of the image displayed in the image canvus. This property contain the
    /// salient informatin to show the image and grid (if required) 
    /// </summary>
    public BitmapSource ImageSource
    {
      get
      {
        // Zoom-to-fit runs only in dark-room mode with IsZoomFit set: it takes the width ratio,
        // and if the height ratio is smaller, uses height minus the progress border instead.
        // Viewer 800×600, border 40: a 1600×1000 image gives 0.5 (height ratio 0.6 is larger); a
        // 1000×1600 image gives 0.8, then 0.375 is smaller, so (600−40)/1600 = 0.35.
        if (imageSource is BitmapSource && _Owner.GelManMode == GelManMode.DarkRoom && this.IsZoomFit)
        {
          _BasicViewerMinimumZoom = BasicViewerWidth / imageSource.Width;
          if (BasicViewerHeight / imageSource.Height < _BasicViewerMinimumZoom)
          {
            _BasicViewerMinimumZoom = (BasicViewerHeight - ProgressBarBorderHeight) / imageSource.Height;
          }
          // The backing fields are written directly, so no zoom change notification is raised from
          // inside this getter.
          _BasicViewerZoomFactor = _BasicViewerMinimumZoom;
        }

        return imageSource;
      }

      set
      {
        // The comparison is by reference, so assigning a newly converted frame always raises the
        // change, which makes the view call the getter and refit.
        if (imageSource == value)
        {
          return;
        }

        imageSource = value;
        this.OnPropertyChanged("ImageSource");
      }
    }

    /// <summary>
    /// Not used for now.
    /// </summary>
    public IImage IImage
    {
      get
      {
        return _iImage;
      }
      set
      {
        if (_iImage == value)
        {
          return;
        }

        _iImage = value;
      }
    }

    public bool IsCapturingImage
    {
      get
      {
        return _IsCapturingImage;
      }

      // Set true when a capture starts and false on a start failure, when a capture ends without a
      // marker pass, or when the marker pass ends; ExecuteStopCaptureImageCommand reads it to
      // decide what Stop means.
      set
      {
        if (_IsCapturingImage != value)
        {
          _IsCapturingImage = value;
          this.OnPropertyChanged("IsCapturingImage");
        }
      }
    }

    public bool IsAutoExposing
    {
      get
      {
        return _IsAutoExposing;
      }

      set
      {
        if (_IsAutoExposing != value)
        {
          _IsAutoExposing = value;
        }
      }
    }

    public bool IsDoorOpen
    {
      get
      {
        return this._IsDoorOpen;
      }

      private set
      {
        if (_IsDoorOpen != value)
        {
          _IsDoorOpen = value;
          this.OnPropertyChanged("IsDoorOpen");
        }
      }
    }

    public double PercentComplete
    {
      get
      {
        return this._PercentComplete;
      }

      set
      {
        if (_PercentComplete != value)
        {
          _PercentComplete = value;
          this.OnPropertyChanged("PercentComplete");
        }
      }
    }

    public bool IsWhiteLightOn
    {
      get
      {
        return _bIsWhiteLightOn;
      }

      private set
      {
        if (_bIsWhiteLightOn != value)
        {
          _bIsWhiteLightOn = value;
        }
      }
    }

    public bool ShowExposureEditPanel
    {
      get
      {
        return _ShowExposureEditPanel;
      }

      set
      {
        _ShowExposureEditPanel = value;
        this.OnPropertyChanged("ShowExposureEditPanel");
      }
    }

    public bool EnableLiveMode
    {
      get
      {
        return _EnableLiveMode;
      }

      set
      {
        // Owner.IsLiveMode is written first because the branch below reads it back to choose
        // between starting and stopping live view; the grid and the owner's image-processing flag
        // follow the same value. No change notification is raised for EnableLiveMode itself.
        if (this._EnableLiveMode != value)
        {
          this._EnableLiveMode = value;

          this.Owner.IsLiveMode = value;

          this.Owner.DarkRoom.ShowGrid = this.Owner.IsLiveMode;

          if (this.Owner.IsLiveMode)
          {
            this.Owner.DarkRoom.TurnOnLiveMode();
          }
          else
          {
            this.Owner.DarkRoom.TurnOffLiveMode();
          }
          Owner.ImageProcessing.IsLiveEnabled = Owner.IsLiveMode;
        }
      }
    }

    public int CumulativeSetIndex
    {
      get
      {
        return _CumulativeSetIndex;
      }

      set
      {
        if (_CumulativeSetIndex != value)
        {
          _CumulativeSetIndex = value;
        }
      }
    }

    public int MultipleSetIndex
    {
      get
      {
        return _MultipleSetIndex;
      }
       set
      {
        if (_MultipleSetIndex != value)
        {
          _MultipleSetIndex = value;
        }
      }
    }

    /// <summary>
    /// Used to debug blinking white light.  if this is enabled (true) then the light will blink (flash) for every image capture.  If disabled, then the light must be 
    /// manually disabled in Preferences->Light Source later.
    /// </summary>
    public bool IsLEDBlinkEnabled
    {
      get
      {
        return _IsLEDBlinkEnabled;
      }

      set
      {
        if (_IsLEDBlinkEnabled != value)
        {
          _IsLEDBlinkEnabled = value;
          this.OnPropertyChanged("IsLEDBlinkEnabled");
        }
      }
    }

    public bool ShowSupportPassword
    {
      get
      {
        return _ShowSupportPassword;
      }

      set
      {
        _ShowSupportPassword = value;
        this.OnPropertyChanged("ShowSupportPassword");
      }
    }

    public bool ShowFilterWheel
    {
      get
      {
        return _ShowFilterWheel;
      }

      set
      {
        // Raising SelectedEmissionFilter here goes with the setter of that property, which only
        // acts while the wheel is shown.
        _ShowFilterWheel = value;
        OnPropertyChanged("ShowFilterWheel");
        // The wheel combo shows the selected channel's filter when it appears.
        OnPropertyChanged("SelectedEmissionFilter");
      }
    }

    #region Commands

    /// <summary>
    /// Show the filter wheel control.
    /// </summary>
    public ICommand ShowFilterWheelControlCommand
    {
      get
      {
        // Each command is created on first read and cached, so the view always binds to the same
        // instance; the same pattern is repeated for every command below.
        if (this._ShowFilterWheelControlCommand == null)
        {
          this._ShowFilterWheelControlCommand = new RelayCommand(
                  new Action<object>(this.ExecuteShowFilterWheelControlCommand), new Predicate<object>(this.CanExecuteShowFilterWheelControlCommand));
        }

        return this._ShowFilterWheelControlCommand;
      }
    }

    /// <summary>
    /// Show the support controls.
    /// </summary>
    public ICommand ShowSupportControlCommand
    {
      get
      {
        if (this._ShowSupportControlCommand == null)
        {
          this._ShowSupportControlCommand = new RelayCommand(
                  new Action<object>(this.ExecuteShowSupportControlCommand), new Predicate<object>(this.CanExecuteShowSupportControlCommand));
        }

        return this._ShowSupportControlCommand;
      }
    }

    /// <summary>
    /// Gets a command intializing the image capture process
    /// </summary>
    public ICommand CaptureImageCommand
    {
      get
      {
        if (this._CaptureImageCommand == null)
        {
          this._CaptureImageCommand = new RelayCommand(
                  new Action<object>(this.ExecuteCaptureImageCommand), new Predicate<object>(this.CanExecuteCaptureImageCommand));
        }

        return this._CaptureImageCommand;
      }
    }

    public ICommand StopCaptureImageCommand
    {
      get
      {
        if (this._StopCaptureImageCommand == null)
        {
          this._StopCaptureImageCommand = new RelayCommand(
                  new Action<object>(this.ExecuteStopCaptureImageCommand), new Predicate<object>(this.CanExecuteStopCaptureImageCommand));
        }

        return this._StopCaptureImageCommand;
      }
    }

    public ICommand SaveCustomAppCommand
    {
      get
      {
        if (this._saveCustomAppCmd == null)
        {
          this._saveCustomAppCmd = new RelayCommand(
                  new Action<object>(this.ExecuteSaveCustomAppCommand), new Predicate<object>(this.CanExecuteCustomAppCommand));
        }

        return this._saveCustomAppCmd;
      }
    }

    /// <summary>
    /// Saves the current application, with this screen's negative, saturation and auto-contrast
    /// toggles, as a new named custom application. The name comes from the owner's CustomAppName
    /// and must be non-empty and unlike any existing name regardless of case; either failure shows
    /// a message box and changes nothing.
    /// </summary>
    private void ExecuteSaveCustomAppCommand(object parameter)
    {
      #region Validate application name
      if (String.IsNullOrEmpty(_Owner.CustomAppName))
      {
        MessageBox.Show("Application name cannot be empty!", "Empty application name", MessageBoxButton.OK, MessageBoxImage.Hand);
        return;
      }

      foreach (GelManApplication app in _Owner.Applications)
      {
        if (String.Equals(app.Name, this.Owner.CustomAppName, StringComparison.OrdinalIgnoreCase))
        {
          string msg = String.Format("Application name ({0}) already exists.\nPlease enter a different name.",
                                      _Owner.CustomAppName);
          MessageBox.Show(msg, "Duplicate application name...");
          return;
        }
      }
      #endregion

      #region Set custom application... basically identical to selected application...
      // The clone supplies every other setting of the selected application; only the capture mode,
      // the three display toggles and the name are set explicitly afterwards.
      GelManApplication selectedApp = (GelManApplication)_Owner.SelectedApplication.Clone();

      selectedApp.IsCaptureModeRGB = _Owner.SelectedApplication.IsCaptureModeRGB;
      selectedApp.ShowSaturation = this.IsSaturated;
      selectedApp.NegateImage = this.IsNegative;
      selectedApp.AutoContrastImage = this.IsAutoContrast;
      string appName = _Owner.CustomAppName;
      selectedApp.Name = appName;

      // Clearing IsCustomApp makes CanExecuteCustomAppCommand return false, so the save command is
      // disabled until the owner sets the flag again.
      _Owner.IsCustomApp = false;

      _Owner.CreateCustomAppEntry(selectedApp);

      _Owner.CustomAppList.Add(appName);
      _Owner.UserCustomAppList.Add(appName);
      // HasCustomApplication is recalculated from the user's list, which now holds at least this
      // entry.
      _Owner.HasCustomApplication = Owner.UserCustomAppList.Count > 0;

      _Owner.Applications.Add(selectedApp);

      // A new sorted collection replaces the old one instead of being sorted in place; the order
      // comes from the applications' own comparison, and the view sees the new collection through
      // the Applications setter.
      var apps = new ObservableCollection<GelManApplication>(from GelManApplication d in _Owner.Applications
                                             orderby d
                                             select d);
      _Owner.Applications = apps;
      
      // The duplicate check above ensured no earlier application has this name, so the match found
      // here is the entry just added, which becomes the selection.
      foreach (GelManApplication app in _Owner.Applications)
      {
        if (String.Equals(app.Name, appName, StringComparison.OrdinalIgnoreCase))
        {
          _Owner.SelectedApplication = app;
        }
      }
      #endregion
    }

    private bool CanExecuteCustomAppCommand(object parameter)
    {
      return _Owner.IsCustomApp;
    }

    /// <summary>
    /// Gets a command enabling to display the exposure editing info.
    /// </summary>
    public ICommand DisplayExposureEditCommand
    {
      get
      {
        if (this._DisplayExposureEditCommand == null)
        {
          this._DisplayExposureEditCommand = new RelayCommand(
                  new Action<object>(this.ExecuteDisplayExposureEditCommand), new Predicate<object>(this.CanExecuteDisplayExposureEditCommand));
        }

        return this._DisplayExposureEditCommand;
      }
    }
    /// <summary>
    /// Gets a command enabling to close the exposure editing info.
    /// </summary>
    public ICommand CloseExposureEditCommand
    {
      get
      {
        if (this._CloseExposureEditCommand == null)
        {
          this._CloseExposureEditCommand = new RelayCommand(
                  new Action<object>(this.ExecuteCloseExposureEditCommand), null);
        }

        return this._CloseExposureEditCommand;
      }
    }
    /// <summary>
    /// Gets a command to increment number of multiple frames.
    /// </summary>
    public ICommand NumFrameIncrementCommand
    {
      get
      {
        if (this._NumFrameIncrementCommand == null)
        {
          this._NumFrameIncrementCommand = new RelayCommand(
                  new Action<object>(this.ExecuteNumFrameIncrementCommand), new Predicate<object>(this.CanExecuteNumFrameIncrementCommand));
        }

        return this._NumFrameIncrementCommand;
      }
    }
    /// <summary>
    /// Gets a command to decrement number of multiple frames.
    /// </summary>
    public ICommand NumFrameDecrementCommand
    {
      get
      {
        if (this._NumFrameDecrementCommand == null)
        {
          this._NumFrameDecrementCommand = new RelayCommand(
                  new Action<object>(this.ExecuteNumFrameDecrementCommand), new Predicate<object>(this.CanExecuteNumFrameDecrementCommand));
        }

        return this._NumFrameDecrementCommand;
      }
    }
    /// <summary>
    /// Gets a command to show image probed at left.
    /// </summary>
    public ICommand LeftImageSelectionCommand
    {
      get
      {
        if (this._LeftImageSelectionCommand == null)
        {
          this._LeftImageSelectionCommand = new RelayCommand(
                  new Action<object>(this.ExecuteLeftImageSelectionCommand), new Predicate<object>(this.CanExecuteLeftImageSelectionCommand));
        }

        return this._LeftImageSelectionCommand;
      }
    }
    /// <summary>
    /// Gets a command to show image probed at right.
    /// </summary>
    public ICommand RightImageSelectionCommand
    {
      get
      {
        if (this._RightImageSelectionCommand == null)
        {
          this._RightImageSelectionCommand = new RelayCommand(
                  new Action<object>(this.ExecuteRightImageSelectionCommand), new Predicate<object>(this.CanExecuteRightImageSelectionCommand));
        }

        return this._RightImageSelectionCommand;
      }
    }
    /// <summary>
    /// Gets a command to allow the user to decrease exposure time.
    /// </summary>
    public ICommand DecrementExposureTimeCommand
    {
      get
      {
        if (this._DecrementExposureTimeCommand == null)
        {
          this._DecrementExposureTimeCommand = new RelayCommand(
                  new Action<object>(this.ExecuteDecrementExposureTimeCommand), new Predicate<object>(this.CanExecuteDecrementExposureTimeCommand));
        }

        return this._DecrementExposureTimeCommand;
      }
    }
    /// <summary>
    /// Gets a command to allow the user to increase exposure time.
    /// </summary>
    public ICommand IncrementExposureTimeCommand
    {
      get
      {
        if (this._IncrementExposureTimeCommand == null)
        {
          this._IncrementExposureTimeCommand = new RelayCommand(
                  new Action<object>(this.ExecuteIncrementExposureTimeCommand), new Predicate<object>(this.CanExecuteIncrementExposureTimeCommand));
        }

        return this._IncrementExposureTimeCommand;
      }
    }
    #endregion Commands

    public FilterWheelType SelectedEmissionFilter
    {
      get
      {
        // With no application selected, the last value stored by the setter is returned; otherwise
        // the selected channel's filter is returned, which can differ from the stored field.
        if (_Owner.SelectedApplication == null)
        {
          return _SelectedEmissionFilter;
        }

        return Owner.SelectedApplication.SelectedImageChannel.SelectedEmissionFilter;
      }

      set
      {
        // Values written while the filter wheel panel is hidden are ignored. While it is shown the
        // filter is stored on the selected channel and the wheel is moved through the host
        // dispatcher, which requires a selected application.
        if (ShowFilterWheel)
        {
          _SelectedEmissionFilter = value;
          var m = _Owner.SelectedApplication.SelectedImageChannel;
          m.SelectedEmissionFilter = value;
          var dispatcher = _Owner.ImagingSystemHost.HostDispatcher;

          ImagingSystemHelper.MoveFilterWheel(m, dispatcher);
        }
      }
    }

    #region Constructor

    public DarkRoomViewModel(GelManSystemViewModel owner)
    {
      // The timer is wired here but not started; only a capture or marker capture starts it.
      _Owner = owner;

      dispatcherTimer.Tick += new EventHandler(dispatcherTimer_Tick);
      dispatcherTimer.Interval = new TimeSpan(0, 0, 1);
    }

    #endregion Constructor

    #region Destructor

    ~DarkRoomViewModel()
    {
      // Runs when the garbage collector finalizes this instance; it stops live mode only if the
      // owner still reports live mode.
      if (_Owner.IsLiveMode)
      {
        this.TurnOffLiveMode();
      }
    }

    #endregion Destructor

    #region Command and event functions

    /// <summary>
    /// Counts clicks toward a three-click gesture that shows the filter wheel. The first click
    /// records a start time; the second resets the gesture if more than 10000 ms have passed; the
    /// third shows the wheel if it came within 10000 ms of the first. Clicks at 0, 3 and 6 seconds
    /// show it; clicks at 0, 3 and 12 seconds do not, and the gesture starts over.
    /// </summary>
    private void ExecuteShowSupportControlCommand(object parameter)
    {
      filterWheelBtnClickCount++;

      // Milliseconds since the DateTime epoch, read from the local wall clock; only the
      // differences between clicks matter.
      long curMilliSec = DateTime.Now.Ticks / TimeSpan.TicksPerMillisecond;

      if (filterWheelBtnClickCount == 0)
      {
        startMilliSec4WFilterheel = curMilliSec;
        ShowFilterWheel = false;
        ShowSupportPassword = false;
      }
      else if (filterWheelBtnClickCount < 2)
      {
        if ((curMilliSec - startMilliSec4WFilterheel) > maxMilliSec)
        {
          filterWheelBtnClickCount = -1;
        }

        ShowFilterWheel = false;
        ShowSupportPassword = false;
      }
      else if (filterWheelBtnClickCount == 2)
      {
        if ((curMilliSec - startMilliSec4WFilterheel) <= maxMilliSec)
        {
          ShowFilterWheel = true;
        }

        // The gesture is reset after the third click whether or not it succeeded.
        filterWheelBtnClickCount = -1;
      }
    }

    private void ExecuteShowFilterWheelControlCommand(object parameter)
    {
      // The entered password is compared by exact, case-sensitive string equality; a match shows
      // the wheel, and the password entry is hidden in both cases.
      if (SupportPassword == "SUPPORT_PASSWORD")
      {
        ShowFilterWheel = true;
        ShowSupportPassword = false;
        return;
      }
      else
      {
        ShowFilterWheel = false;
        ShowSupportPassword = false;
      }
    }
    /// <summary>
    /// Starts a capture for the selected application. A null or busy owner returns silently, a
    /// missing application throws, and a manual exposure below the camera minimum shows a message
    /// and returns. Otherwise it resets progress and counters, estimates the run time, builds an
    /// ImageCaptureCommand with its three handlers, hands it to the owner and starts the progress
    /// timer.
    /// </summary>
    protected void ExecuteCaptureImageCommand(object parameter)
    {
      if (_Owner == null || _Owner.IsBusy)
      {
        return;
      }

      if (_Owner.SelectedApplication == null)
      {
        throw (new Exception("No application selected."));
      }
      
      var app = _Owner.SelectedApplication;
      // The application name is recorded on the current user before validation, so it is
      // remembered even when the exposure check below rejects the capture.
      Owner.UserSettings.CurrentUser.LastUsedApplication = app.Name;
      
      var imageChannels = _Owner.SelectedApplication.ImageChannels;
      // MarkersAllowed is copied now because ImageCaptureCommmand_Completed clears it on the
      // application after a marker pass is started.
      this.markerImage = app.MarkersAllowed;


      #region Validate exposure time ...

      // Auto exposure is exempt because the time is chosen during the capture. MinExposureTime is
      // in seconds and the message shows it in whole milliseconds: 0.0125 s becomes (int)12.5 =
      // 12.
      if (app.SelectedImageChannel.SelectedExposureType != GelManExposureType.Auto)
      {
        if (app.SelectedImageChannel.ExposureTime < _Owner.Camera.MinExposureTime)
        {
          string caption = "Exposure time too low";
          string msg = String.Format("Minimum exposure time is {0} milliseconds", (int)(_Owner.Camera.MinExposureTime * 1000));
          MessageBox.Show(msg, caption);
          return;
        }
      }

      #endregion Validate exposure time ...

      ShowExposureEditPanel = false;

      PercentComplete = 0;
      // The generic text is replaced for channels named Red, Blue or Green (in any case), which
      // always show image 1 of 1 whatever the frame count.
      Status = string.Format( "Capturing Image ...");
      if (app.SelectedImageChannel.ChannelName.Equals("Red", StringComparison.OrdinalIgnoreCase))
      {
        Status = String.Format("Capturing Red Image #{0} of {1}", 1, 1);
      }
      else if (app.SelectedImageChannel.ChannelName.Equals("Blue", StringComparison.OrdinalIgnoreCase))
      {
        Status = String.Format("Capturing Blue Image #{0} of {1}", 1, 1);
      }
      else if (app.SelectedImageChannel.ChannelName.Equals("Green", StringComparison.OrdinalIgnoreCase))
      {
        Status = String.Format("Capturing Green Image #{0} of {1}", 1, 1);
      }

      this.IsCapturingImage = true;
      // Written to the backing field without notification, so the view keeps its old text until
      // the timer or a status handler sets the property.
      this._EstimatedTimeRemaining = string.Empty;
      this._CumulativeIndex = 1;
      this._MultipleIndex = 1;
      try
      {

        if (_Owner.IsSimulationMode)
        {
          // In simulation, this method sets a 5-second estimate and the start time itself, so the
          // timer's progress runs from the moment the command starts.
          _Owner.EstimatedCaptureTime = 5; // for simulation, use a 5 seconds to emulate the fake image capture
          _Owner.CaptureStartTime = DateTime.Now;
        }
        else
        {
          // Each pass overwrites EstimatedCaptureTime, so the last channel's value is the one
          // kept. With a Standard channel of 2 s followed by an Auto channel whose
          // AutoExposureTime is 0.12, the estimate ends at 0.12 s.
          for (int channelIndx = 0; channelIndx < imageChannels.Count; channelIndx++)
          {
            _Owner.EstimatedCaptureTime = imageChannels[channelIndx].ExposureTime;
            if (imageChannels[channelIndx].SelectedExposureType == GelManExposureType.Auto)
            {
              // An Auto channel is marked IsAutoExposure here, and nothing in this method clears
              // that flag.
              imageChannels[channelIndx].IsAutoExposure = true;
            }

            if (imageChannels[channelIndx].IsAutoExposure)
            {
              _Owner.EstimatedCaptureTime = imageChannels[channelIndx].AutoExposureTime;
              this.IsAutoExposing = true;
              
              // Low-signal auto exposure is chosen when the application name contains "Faint
              // Bands" in any case, and turned off otherwise.
              if (app.Name.IndexOf("Faint Bands", StringComparison.OrdinalIgnoreCase) >= 0)
              {
                imageChannels[channelIndx].IsAutoExpLowSignalMode = true;
              }
              else
              {
                imageChannels[channelIndx].IsAutoExpLowSignalMode = false;
              }
            }
            else if (imageChannels[channelIndx].SelectedExposureType == GelManExposureType.Standard)
            {
              // The Standard branch reads channel 0's exposure time whatever the loop index is.
              _Owner.EstimatedCaptureTime = imageChannels[0].ExposureTime;
            }
            else if (imageChannels[channelIndx].SelectedExposureType == GelManExposureType.Cumulative)
            {
              // Cumulative and multiple exposures estimate from the first capture frame only, so
              // the channel's CaptureFrames must contain at least one entry or the indexer throws.
              _Owner.EstimatedCaptureTime = imageChannels[channelIndx].CaptureFrames[0].ExposureTime;
            }
            else if (imageChannels[channelIndx].SelectedExposureType == GelManExposureType.MultipleExposure)
            {
              _Owner.EstimatedCaptureTime = imageChannels[channelIndx].CaptureFrames[0].ExposureTime;
            }
          }
        }

        // Applications whose name contains "Chemi" in any case use flat correction and all others
        // use dark correction; CaptureMarkerImage applies the same rule.
        CorrectionType correction = CorrectionType.Dark;
        if (app.Name.IndexOf("Chemi", StringComparison.OrdinalIgnoreCase) >= 0)
        {
          correction = CorrectionType.Flat;
        }

        // The channel list comes from the application, while the frames and frame count come from
        // its selected channel; where this call passes false, CaptureMarkerImage passes the
        // application's MarkersAllowed.
        this._ImageCaptureCommmand = new ImageCaptureCommand(_Owner.ImagingSystemHost.HostDispatcher, _Owner.Camera, app.ImageChannels, app.SelectedImageChannel.CaptureFrames, app.SelectedImageChannel.NumCaptureFrames, false, correction, true);

        // All three subscriptions are removed in ImageCaptureCommmand_Completed; removing with a
        // new delegate works because delegates to the same method on the same target compare
        // equal.
        this._ImageCaptureCommmand.Completed += new CommandLib.CommandCompletedHandler(ImageCaptureCommmand_Completed);

        this._ImageCaptureCommmand.ImageFrameCapturedStatus += new ImageFrameCapturedStatusDelegate(this.imageCaptureCommmand_ImageFrameCapturedStatus);

        this._ImageCaptureCommmand.MultiCapturedFrameUpdated += new MultiCapturedFrameUpdatedDelegate(ImageCaptureCommmand_MultiCapturedFrameUpdated);

        _Owner.ExecuteCommand(this._ImageCaptureCommmand);

        // The timer starts after the command has been handed over, so the first progress update
        // comes about one second later.
        this.dispatcherTimer.Start();
      }
      catch (Exception ex)
      {
        // Clears the progress and capturing flags so the UI does not stay in capture state, then
        // rethrows to the caller.
        this.PercentComplete = 0;
        this.IsCapturingImage = false;

        throw ex;
      }
    }

    protected bool CanExecuteShowFilterWheelControlCommand(object parameter)
    {
      return true;
    }

    protected bool CanExecuteShowSupportControlCommand(object parameter)
    {
      return true;
    }

    protected bool CanExecuteCaptureImageCommand(object parameter)
    {
      return true;
    }

    /// <summary>
    /// Acts only in dark-room mode. During a capture it asks for confirmation, then stops the image
    /// and marker commands, whichever exist, and resets an Auto channel's AutoExposureTime to the
    /// camera minimum. Outside a capture it leaves live mode through EnableLiveMode so the owner's
    /// flags and the grid follow.
    /// </summary>
    protected void ExecuteStopCaptureImageCommand(object parameter)
    {
      if (this.Owner.GelManMode == GelManMode.DarkRoom)
      {
        if (this.IsCapturingImage)
        {
          // Ask the user how he wants to stop the image capturing.
          MessageBoxResult result = MessageBox.Show("Are you sure you want to stop the image capturing??", "System is acquring image...", MessageBoxButton.YesNo, MessageBoxImage.Question);

          if (result != MessageBoxResult.Yes)
          {
            return;
          }

          if (this._ImageCaptureCommmand != null)
          {
            this._ImageCaptureCommmand.Stop();
          }

          if (_MarkerCaptureCommmand != null)
          {
            _MarkerCaptureCommmand.Stop();
          }

          if (_Owner.SelectedApplication.SelectedImageChannel.SelectedExposureType == GelManExposureType.Auto)
          {
            _Owner.SelectedApplication.SelectedImageChannel.AutoExposureTime = _Owner.Camera.MinExposureTime;
          }
        }
        else if (this.Owner.IsLiveMode)
        {
          this.EnableLiveMode = false;
        }
      }
    }

    protected bool CanExecuteStopCaptureImageCommand(object parameter)
    {
      return true;
    }

    protected void ExecuteDisplayExposureEditCommand(object parameter)
    {
      if (this.Owner.GelManMode == GelManMode.DarkRoom)
      {
        // Toggles the panel; ShowExposureEdit does the same for a mouse click from the view.
        ShowExposureEditPanel = !ShowExposureEditPanel;
      }
    }

    protected bool CanExecuteDisplayExposureEditCommand(object parameter)
    {
      return true;
    }

    protected void ExecuteCloseExposureEditCommand(object Parameter)
    {
      // A time below the camera minimum is replaced before closing: Chemi applications get 10 s,
      // the others get the minimum in whole milliseconds (0.0125 s becomes 12), with minutes and
      // seconds left as they were.
      if(Owner.SelectedApplication.SelectedImageChannel.ExposureTime < _Owner.Camera.MinExposureTime)
      {
         if (Owner.SelectedApplication.Name.IndexOf("Chemi", StringComparison.OrdinalIgnoreCase) >= 0)
        {
          //....otherwise use factory default exposure time which is 10 seconds
          Owner.SelectedApplication.SelectedImageChannel.TimeMilliseconds = 0;
          Owner.SelectedApplication.SelectedImageChannel.TimeSeconds = 10;
        }
        else
        {
          Owner.SelectedApplication.SelectedImageChannel.TimeMilliseconds = (int)(_Owner.Camera.MinExposureTime * 1000);
        }
      }

      ShowExposureEditPanel = false;
    }

    protected void ExecuteNumFrameIncrementCommand(object Parameter)
    {
      // There is no upper limit on the frame count; the decrement below stops at 1.
      Owner.SelectedApplication.SelectedImageChannel.NumCaptureFrames += 1;
    }

    protected bool CanExecuteNumFrameIncrementCommand(object parameter)
    {
      return true;
    }

    protected void ExecuteNumFrameDecrementCommand(object Parameter)
    {
      if (Owner.SelectedApplication.SelectedImageChannel.NumCaptureFrames > 1)
      {
        Owner.SelectedApplication.SelectedImageChannel.NumCaptureFrames -= 1;
      }
    }

    protected bool CanExecuteNumFrameDecrementCommand(object parameter)
    {
      return true;
    }

    protected void ExecuteLeftImageSelectionCommand(object Parameter)
    {
      // Steps to the previous frame, never below frame 1; the step is refused with a message while
      // the current exposure time is below the camera minimum, so a frame is not left holding an
      // invalid time.
      if (Owner.SelectedApplication.SelectedImageChannel.SelectedFrameNumber > 1)
      {
        if (Owner.SelectedApplication.SelectedImageChannel.ExposureTime < _Owner.Camera.MinExposureTime)
        {
          string caption = "Exposure time too low";

          string msg = String.Format("Minimum exposure time is {0} milliseconds", (int)(_Owner.Camera.MinExposureTime * 1000));
          MessageBox.Show(msg, caption);
          return;
        }

        Owner.SelectedApplication.SelectedImageChannel.SelectedFrameNumber -= 1;
      }
    }

    protected bool CanExecuteLeftImageSelectionCommand(object parameter)
    {
      return true;
    }
    protected void ExecuteRightImageSelectionCommand(object Parameter)
    {
      // Steps to the next frame, up to NumCaptureFrames, with the same minimum-exposure guard as
      // the left step.
      if (Owner.SelectedApplication.SelectedImageChannel.SelectedFrameNumber < Owner.SelectedApplication.SelectedImageChannel.NumCaptureFrames)
      {
        if (Owner.SelectedApplication.SelectedImageChannel.ExposureTime < _Owner.Camera.MinExposureTime)
        {
          string caption = "Exposure time too low";

          string msg = String.Format("Minimum exposure time is {0} milliseconds", (int)(_Owner.Camera.MinExposureTime * 1000));
          MessageBox.Show(msg, caption);
          return;
        }
        Owner.SelectedApplication.SelectedImageChannel.SelectedFrameNumber += 1;
      }
    }
    protected bool CanExecuteRightImageSelectionCommand(object parameter)
    {
      return true;
    }
    /// <summary>
    /// Lowers the exposure by 10%, rounds to milliseconds and clamps at the camera minimum, then
    /// writes the value to the application and channel and splits it into minutes, seconds and
    /// milliseconds. From 2.5 s: 2.25 s gives 0 min, 2 s, (2250+0.5)%1000 = 250 ms. A time already
    /// at or below the minimum is left unchanged.
    /// </summary>
    protected void ExecuteDecrementExposureTimeCommand(object Parameter)
    {
      double val = _Owner.Camera.MinExposureTime;
      if (Owner.SelectedApplication.SelectedImageChannel.ExposureTime > val)
      {
        double exposureTime = _Owner.Camera.MinExposureTime;

        exposureTime = Owner.SelectedApplication.SelectedImageChannel.ExposureTime * .9;


        exposureTime = Math.Round(exposureTime, 3);

        if (exposureTime < val)
        {
          exposureTime = val;
        }

        Owner.SelectedApplication.ExposureTime = exposureTime;
        Owner.SelectedApplication.SelectedImageChannel.ExposureTime = exposureTime;
        // The cast applies before the division, so these are integer operations on whole seconds:
        // 75.3 s gives 75/60 = 1 minute and 75%60 = 15 seconds.
        Owner.SelectedApplication.SelectedImageChannel.TimeMinutes = (int)exposureTime / 60;
        Owner.SelectedApplication.SelectedImageChannel.TimeSeconds = (int)exposureTime % 60;
        // Adding 0.5 before truncating rounds to the nearest millisecond, so a product such as
        // 299.9999 becomes 300 and not 299.
        Owner.SelectedApplication.SelectedImageChannel.TimeMilliseconds = (int)((exposureTime * 1000 + .5) % 1000);
      }

    }
    protected bool CanExecuteDecrementExposureTimeCommand(object parameter)
    {
      return true;
    }
    /// <summary>
    /// Raises the exposure by 10% and rounds to milliseconds, with no upper limit and no minimum
    /// check: 1.0 s becomes 1.1 s, split into 0 min, 1 s, 100 ms. A stored time of 0 stays 0.
    /// </summary>
    protected void ExecuteIncrementExposureTimeCommand(object Parameter)
    {
      double exposureTime = _Owner.Camera.MinExposureTime;
      
      exposureTime = Owner.SelectedApplication.SelectedImageChannel.ExposureTime * 1.1;

      exposureTime = Math.Round(exposureTime, 3);

      Owner.SelectedApplication.ExposureTime = exposureTime;
      
      Owner.SelectedApplication.SelectedImageChannel.ExposureTime = exposureTime;
      
      Owner.SelectedApplication.SelectedImageChannel.TimeMinutes = (int)exposureTime / 60;
      Owner.SelectedApplication.SelectedImageChannel.TimeSeconds = (int)exposureTime % 60;
      Owner.SelectedApplication.SelectedImageChannel.TimeMilliseconds = (int)((exposureTime * 1000 + .5) % 1000);
    }

    protected bool CanExecuteIncrementExposureTimeCommand(object parameter)
    {
      return true;
    }

    /// <summary>
    /// Runs when the capture command finishes. Calls from another thread are posted to the host
    /// dispatcher and return at once, so everything below runs on that dispatcher's thread. It
    /// reports errors or cancellation, processes and files the images, turns lighting off, releases
    /// the command, then either starts the marker pass or returns the screen to Ready.
    /// </summary>
    private void ImageCaptureCommmand_Completed(CommandLib.BaseCommand sender, CommandLib.ExecutionState execState)
    {
      if (_Owner.ImagingSystemHost.HostDispatcher.Thread != Thread.CurrentThread)
      {
        _Owner.ImagingSystemHost.HostDispatcher.BeginInvoke((DispatcherPriority.Normal), new CommandLib.CommandCompletedHandler(ImageCaptureCommmand_Completed), sender, execState);

        return;
      }

      this.dispatcherTimer.Stop();

      // The auto-exposure time is reset to 0.12 after every capture;
      // MarkerCaptureCommmand_Completed sets the same value.
      _Owner.SelectedApplication.SelectedImageChannel.AutoExposureTime = .12;
      bool bCapturedWithMarker = _Owner.SelectedApplication.MarkersAllowed;
      
      int chemiWidth = 0;
      int chemiHeight = 0;

      List<IImage> capturedImages = new List<IImage>();

      AcquireState acquireState = null;
      IImage capturedImage = null;
      string prefixOfMultipleImages = String.Empty;

      // After a multi-frame multiple exposure, frame selection returns to the first frame.
      if (_Owner.SelectedApplication.SelectedImageChannel.SelectedExposureType == GelManExposureType.MultipleExposure && _Owner.SelectedApplication.SelectedImageChannel.NumCaptureFrames > 1)
      {
        _Owner.SelectedApplication.SelectedImageChannel.SelectedFrameNumber = 1;
      }

      var sw = new Stopwatch();
      sw.Reset();
      sw.Start();

      _Owner.LogMessage("ImageCaptureCommand Completed!");

      // Written to the backing field, so the view does not see this text until a later property
      // change.
      this._EstimatedTimeRemaining = "Processing the captured image...";

      // An error shows a dialog and skips image processing entirely; a cancelled run only sets
      // Status, and whatever images it returned are still processed below.
      if (execState.Error != null)
      {
        this._Owner.ImagingSystemHost.ShowErrorDialog("Image Capture Error...", execState.Error.Message);
      }
      else if (execState.Status == CommandLib.ExecutionState.ExecutionStatus.Cancelled)
      {
        Status = "Cancelled";
      }

      if (execState.Error == null)
      {
        _Owner.ImagingSystemHost.InvokeOnUI(() => 
        {
          // The direct cast means a sender of another type throws here; a null sender reaches the
          // check below and ends processing with an error dialog.
          ImageCaptureCommand ptr = (ImageCaptureCommand)sender;
          if (ptr == null)
          {
            _Owner.ImagingSystemHost.ShowErrorDialog("Error", "Image Capture command is null");
            return;
          }

          if (_Owner.IsSimulationMode)
          {
            // Before loading more than two simulated frames, the gallery closes every open file if
            // the total would exceed 21 documents; 5 frames with 17 documents open gives 22, so
            // all are closed first.
            if (ptr.NumCaptureFrames > 2 && (ptr.NumCaptureFrames + _Owner.ImageGallerySELVEZA.NumberOfDocuments) > 21)
            {
              _Owner.ImageGallerySELVEZA.CloseAllFiles(false);
            }

            // Each frame loads a sample image chosen by exact application name; names not listed
            // keep the default EtBr sample.
            for (int index = 0; index < ptr.NumCaptureFrames; index++)
            {
              string simualtionImgName = "EtBrSample.tif";
              var simulationApp = _Owner.SelectedApplication;
              switch (simulationApp.Name)
              {
                case "EtBr":
                 simualtionImgName = "EtBrSample.tif";
                 break;
                case "Chemi":
                  simualtionImgName = "ChemiSample.tif";
                  break;
                case "Chemi (Faint Bands)":
                  simualtionImgName = "ChemiFaintSample.tif";
                  break;
                case "Coomassie Blue":
                  simualtionImgName = "CoomassieSample.tif";
                  break;
                case "SYBR Safe":
                  simualtionImgName = "SYBRSafeSample.tif";
                  break;
              }

              // Simulation mode, we want to load a file from disk to display
              // instead of getting a camera generated image
              string imagepath = Path.Combine(Environment.CurrentDirectory, "SimulationImages\\" + simualtionImgName);

              // The sample is looked up in a SimulationImages folder under the current working
              // directory; if it is missing, the frame is skipped without a message.
              if (File.Exists(imagepath))
              {
                // Any exception while loading or filing one simulated frame is caught and
                // discarded, and the loop goes on to the next frame.
                try
                {
                  // Frames are loaded only while the screen is still in dark-room mode; otherwise
                  // the loop runs without adding anything.
                  if (_Owner.GelManMode == GelManMode.DarkRoom)
                  {
                    if (Path.GetExtension(imagepath).ToLower() != ".tif")
                    {
                      try
                      {
                        var reader = new ImageReader();
                        _iImage = reader.Load(imagepath);
                      }
                      catch (Exception ex)
                      {
                        MessageBox.Show(ex.Message, "Error", MessageBoxButton.OK, MessageBoxImage.Error);
                        return;
                      }
                    }
                    else
                    {
                      Stream imageStreamSource = new FileStream(imagepath, FileMode.Open, FileAccess.Read, FileShare.Read);
                      var decoder = new TiffBitmapDecoder(imageStreamSource, BitmapCreateOptions.PreservePixelFormat, BitmapCacheOption.OnLoad);
                      BitmapSource bitmapSource = decoder.Frames[0];

                      // Draw the Image
                      int stride = ((bitmapSource.PixelWidth * bitmapSource.Format.BitsPerPixel) / 8);
                      // The stride above is width × bits per pixel / 8; a 16-bit frame 1000 pixels
                      // wide gives 2000 bytes per row, the row pitch handed to CopyPixels.
                      int myDataSize = ((((stride) * bitmapSource.PixelHeight) * bitmapSource.Format.BitsPerPixel) / 8);
                      byte[] myData = new byte[myDataSize];

                      bitmapSource.CopyPixels(myData, stride, 0);
                      imageStreamSource.Dispose(); // OnLoad has read the whole file

                      unsafe
                      {
                        // Pinning the array keeps its address fixed while
                        // CreateImageFromUshortBuffer reads through the raw pointer, which is why
                        // the call sits inside this block; unsafe code also requires the project
                        // to allow it.
                        fixed (byte* ptrControlData = &(myData[0]))
                        {
                          Size fsize = new Size(bitmapSource.PixelWidth, bitmapSource.PixelHeight);
                          bool invert = false;
                          bool isRGB = true;
                          Rectangle irect = new Rectangle(0, 0, fsize.Width, fsize.Height);
                        
                          try
                          {
                            var reader = new ImageReader();
                            _iImage = reader.CreateImageFromUshortBuffer(fsize, 16, ImageKind.GrayScale, irect, invert, isRGB, new System.IntPtr(ptrControlData));
                          }
                          catch (Exception ex)
                          {
                            MessageBox.Show(ex.Message);
                            return;
                          }
                        }
                      }
                    }

                    // Simulated frames take their display flags from the application only, whereas
                    // real captures also OR in this screen's toggles.
                    acquireState = new AcquireState();
                    if (simulationApp != null)
                    {
                      if (simulationApp.AutoContrastImage)
                      {
                        acquireState.AutoContrast = true; // if everything is fine 
                      }

                      if (simulationApp.NegateImage)
                      {
                        acquireState.NegativeDisplay = true;
                      }

                      if (simulationApp.ShowSaturation)
                      {
                        acquireState.SaturationEnabled = true;
                      }
                    }

                    if (_iImage != null)
                    {
                      SELVEZAImageMetadata imageMetaData = new SELVEZAImageMetadata();
                      if (simulationApp != null)
                      {
                        imageMetaData.Application = simulationApp.Name;
                        imageMetaData.LightSource = simulationApp.SelectedImageChannel.SelectedLightType.DisplayName;
                        imageMetaData.FilterWheel = simulationApp.SelectedImageChannel.SelectedEmissionFilter.DisplayName;
                        imageMetaData.ExposureType = simulationApp.SelectedImageChannel.SelectedExposureType.ToString();
                        imageMetaData.Binning = simulationApp.SelectedImageChannel.BinningFactor.DisplayName;
                        imageMetaData.ExposureTime = simulationApp.SelectedImageChannel.ExposureTime;
                        // The capture time is stored as text in the current culture's general
                        // format, and DateTime.Parse reads it back with the same culture to build
                        // the prefix.
                        imageMetaData.CapturedDateTime = string.Format("{0:G}", DateTime.Now);
                        imageMetaData.Calibration = "None";
                      }

                      string userName = _Owner.UserSettings.CurrentUser.FullName;
                      imageMetaData.Author = userName;
                      _iImage.ImageMetadata = imageMetaData;


                      acquireState.User = _Owner.UserSettings.CurrentUser.FullName;
                      ((ImageData)_iImage.Data).Info.AcquireState = acquireState;
                     
                      // The prefix is taken from the first frame only when there are several
                      // frames and is reused for the rest, so a single-frame capture passes an
                      // empty prefix; the format is month, day, four-digit year, then 24-hour hour
                      // and minute.
                      if (index == 0 && ptr.NumCaptureFrames > 1)
                      {
                        prefixOfMultipleImages = DateTime.Parse(_iImage.ImageMetadata.CapturedDateTime).ToString("MMddyyyy HHmm");
                      }

                      _Owner.ImageGallerySELVEZA.NewImage(userName, _iImage, prefixOfMultipleImages);

                      // The gallery now holds the image, so the screen's references are dropped so
                      // they do not keep it alive.
                      _iImage = null;
                      imageSource = null;
                    }
                  }
                }
                catch
                {
                }
              }
            }

            // This return ends only the lambda; the handler still goes on to turn lighting off and
            // release the command. The simulation path never fills capturedImages, so no marker
            // pass follows it.
            return;
          }

          if (ptr.CaptureImage.Count > 0)
          {
            // The first image's size is kept so a marker image can be resized to match it, and its
            // capture time supplies the prefix shared by every file in this batch.
            capturedImages = ptr.CaptureImage;
            chemiWidth = capturedImages[0].Width;
            chemiHeight = capturedImages[0].Height;
            prefixOfMultipleImages = DateTime.Parse(capturedImages[0].ImageMetadata.CapturedDateTime).ToString("MMddyyyy HHmm");
            var capturedApplication = _Owner.SelectedApplication;

            // The set number for the exposure type is increased once per completed capture, before
            // any file name in the batch is built.
            if (capturedApplication.SelectedImageChannel.SelectedExposureType == GelManExposureType.Cumulative)
            {
              this.CumulativeSetIndex += 1;
            }
            else if (capturedApplication.SelectedImageChannel.SelectedExposureType == GelManExposureType.MultipleExposure)
            {
              this.MultipleSetIndex += 1;
            }
            //// IMPORTANT: some app may capture so many image, it will be killed becaused of not enought resource to handle image into memory
            //// alse, it would take a very long time to response when there are some hundreds of files in the program, so we should try to close()
            //// the previous image gallery.
            
            
            if (capturedApplication.Name.Contains("Hi-Res") || _Owner.UserSettings.CurrentUser.IsAutoSaveEnabled)
            {
              // For Hi-Res applications, or when the user has auto-save on, the gallery closes all
              // files if there are more than two new images and the total would exceed 11: 4
              // images with 8 documents open gives 12, so everything is closed first.
              if ((capturedImages.Count > 2) && (capturedImages.Count + _Owner.ImageGallerySELVEZA.NumberOfDocuments) > 11)
              {
                _Owner.ImageGallerySELVEZA.CloseAllFiles(false);
              }
            }
            
            System.GC.Collect();

            int captureNum = capturedImages.Count;
            _Owner.LogMessage(captureNum + " images have been captured, memory occupied before showing them in Gallery is: " + Utility.GetMemoryInfo());
            for (int index = 0; index < capturedImages.Count; index++)
            {
              // Null entries are skipped and do not use up a cumulative or multiple file number.
              if (capturedImages[index] != null)
              {
                acquireState = new AcquireState();
                capturedImage = (capturedImages[index] as Image);


                // When a run that allowed markers was cancelled, the image is marked as having no
                // marker image.
                if (bCapturedWithMarker && execState.Status == CommandLib.ExecutionState.ExecutionStatus.Cancelled)
                {
                  capturedImage.HasMarkerImage = false;
                }

                // A marker image is resized to the size of the first image of the batch so the two
                // line up.
                if (capturedImage.IsMarkerImage)
                {
                  int width = chemiWidth;
                  int height = chemiHeight;

                  Size size = new Size(width, height);

                  capturedImage.Resize(size, true);
                }

                // Overscan is cropped with the rectangle the owner stores for the current vertical
                // binning, so CropRect must have an entry for that binning value.
                capturedImage = ImageProcessingHelper.CropOverscanPixels(capturedImage, _Owner.CropRect[capturedApplication.BinningFactor.VerticalBins]);

                if (capturedApplication.BinningFactor.DisplayName == "1x1")
                {
                  var sw1 = new Stopwatch();
                  sw1.Reset();
                  sw1.Start();

                  // Only 1x1 captures from the STX16803 camera are resized, to a fixed 2130×2820;
                  // the time taken is logged.
                  if (Owner.Camera.CameraType == CameraType.STX16803)
                  {
                    Size size = new Size(2130, 2820);
                    capturedImage.Resize(size, true);
                  }
                  sw1.Stop();
                  _Owner.LogMessage(string.Format("Image resize: {0}", sw1.ElapsedMilliseconds));
                }

                if(capturedApplication != null)
                {
                  // Each display flag is on if either the application or this screen's toggle asks
                  // for it.
                  if (capturedApplication.AutoContrastImage || this.IsAutoContrast)
                  {
                    acquireState.AutoContrast = true; // if everything is fine 
                  }

                  if (capturedApplication.NegateImage || this.IsNegative)
                  {
                    acquireState.NegativeDisplay = true;
                  }

                  if (capturedApplication.ShowSaturation || this.IsSaturated)
                  {
                    acquireState.SaturationEnabled = true;
                  }
                }

                capturedImage.ImageMetadata.Application = capturedApplication.Name;
                capturedImage.ImageMetadata.Author = _Owner.UserSettings.CurrentUser.FullName;
                
                var data = capturedImage.Data as ImageData;
                data.Info.AcquireState = acquireState;
                
                if (capturedImage.FileName.IndexOf("Cumulative", StringComparison.OrdinalIgnoreCase) >= 0)
                {
                  // FileName will be show the Image Gallery Tab Header. The number indicates the set index & the file index in that set
                  capturedImage.FileName = string.Format("{0}_{1:00}-{2:00}", capturedImage.FileName, this.CumulativeSetIndex, this._CumulativeIndex);
                  // A file whose name contains "Cumulative" gets the set and file numbers in two
                  // digits, for example set 3, file 1 becomes name_03-01; a name containing both
                  // words receives both suffixes and advances both counters.
                  this._CumulativeIndex++;
                }

                if (capturedImage.FileName.IndexOf("Multiple", StringComparison.OrdinalIgnoreCase) >= 0)
                {
                  // FileName will be show the Image Gallery Tab Header. The number indicates the set index & the file index in that set
                  capturedImage.FileName = string.Format("{0}_{1:00}-{2:00}", capturedImage.FileName, this.MultipleSetIndex, this._MultipleIndex);
                  this._MultipleIndex++;
                }

                // Hi-Res captures save and close every image except the last ten, which stay open:
                // with 25 images, indices 0 to 14 are saved and closed and 15 to 24 are opened.
                if (capturedApplication.Name.Contains("Hi-Res") && index < (captureNum - 10))
                {
                  _Owner.ImageGallerySELVEZA.SaveAndCloseFile(capturedImage, prefixOfMultipleImages);
                }
                else
                {
                  _Owner.ImageGallerySELVEZA.NewFile(capturedImage, prefixOfMultipleImages);
                }

                // References are dropped and a collection forced after each image so that large
                // frames do not pile up in memory during long batches.
                capturedImage = null;
                capturedImages[index] = null;

                System.GC.Collect();
              }
            }
          }
        }); 
      }

      sw.Stop();

      // Lighting is turned off whether the capture succeeded, failed or was cancelled.
      ImagingSystemHelper.TurnOffAllSystemLighting(_Owner, _Owner.ImagingSystemHost.HostDispatcher);

      // The handlers are detached and the command is stopped and cleared, so a later Stop press or
      // capture does not act on this finished command.
      if (_ImageCaptureCommmand != null)
      {
        _ImageCaptureCommmand.Completed -= new CommandLib.CommandCompletedHandler(ImageCaptureCommmand_Completed);
        _ImageCaptureCommmand.ImageFrameCapturedStatus -= new ImageFrameCapturedStatusDelegate(this.imageCaptureCommmand_ImageFrameCapturedStatus);

        _ImageCaptureCommmand.MultiCapturedFrameUpdated -= new MultiCapturedFrameUpdatedDelegate(ImageCaptureCommmand_MultiCapturedFrameUpdated);
        _ImageCaptureCommmand.Stop();
        _ImageCaptureCommmand = null;
      }

      System.GC.Collect();
      System.GC.WaitForPendingFinalizers();



      _Owner.LogMessage(string.Format("ImageCaptureCommanded_Completed: Convert and Display on the screen: {0}", sw.ElapsedMilliseconds));


      // When markers were allowed and images came back, the marker pass starts with the first
      // image's size, and IsCapturingImage stays true until it ends. The call comes before
      // MarkersAllowed is cleared because CaptureMarkerImage reads that flag when building its
      // command.
      if (this.markerImage && capturedImages != null && capturedImages.Count > 0)
      {
        CaptureMarkerImage(chemiWidth, chemiHeight);

        _Owner.SelectedApplication.MarkersAllowed = false; // shut off marker image for this application, need to reenable it later
      }
      else
      {
        // Without a marker pass the capture ends here: flags cleared, progress at 100, status
        // Ready, and the owner switches to the gallery view.
        this.IsCapturingImage = false;
        this.IsAutoExposing = false;
        this.PercentComplete = 100;
        this.Status = "Ready";
        if (capturedImages != null)
        {
          capturedImages = new List<IImage>();
          System.GC.Collect();

          _Owner.GelManMode = GelManMode.ImageGallerySELVEZA;
        }

        this.EstimatedTimeRemaining = string.Empty;
      }
    }

    #region Marker Image functions
    /// <summary>
    /// Starts the second, single-frame pass that produces the marker image, using the same
    /// correction rule as the main capture. The width and height are stored in fields because
    /// MarkerCaptureCommmand_Completed needs them later; it shares the main capture's preview
    /// handler but has its own status handler.
    /// </summary>
    private void CaptureMarkerImage(int width, int height)
    {
      GelManApplication app = _Owner.SelectedApplication;
      CorrectionType correction = CorrectionType.Dark;
      if (app.Name.IndexOf("Chemi", StringComparison.OrdinalIgnoreCase) >= 0)
      {
        correction = CorrectionType.Flat;
      }

      _chemiHeight = height;
      _chemiWidth = width;

      this._MarkerCaptureCommmand = new MarkerCaptureCommand(_Owner.ImagingSystemHost.HostDispatcher, _Owner.Camera, app.ImageChannels, app.SelectedImageChannel.CaptureFrames, 1, app.MarkersAllowed, correction, true);

      this._MarkerCaptureCommmand.Completed += new CommandLib.CommandCompletedHandler(MarkerCaptureCommmand_Completed);

      this._MarkerCaptureCommmand.ImageFrameCapturedStatus += new ImageFrameCapturedStatusDelegate(markerCaptureCommmand_ImageFrameCapturedStatus);

      this._MarkerCaptureCommmand.MultiCapturedFrameUpdated += new MultiCapturedFrameUpdatedDelegate(this.ImageCaptureCommmand_MultiCapturedFrameUpdated);

      _Owner.ExecuteCommand(this._MarkerCaptureCommmand);

      this.dispatcherTimer.Start();
    }

    /// <summary>
    /// Posts itself to the host dispatcher when called from another thread, like
    /// ImageCaptureCommmand_Completed. Unlike the main handler, it clears the capturing flags and
    /// sets Ready at once, because no further pass follows.
    /// </summary>
    private void MarkerCaptureCommmand_Completed(CommandLib.BaseCommand sender, CommandLib.ExecutionState execState)
    {
      if (_Owner.ImagingSystemHost.HostDispatcher.Thread != Thread.CurrentThread)
      {
        _Owner.ImagingSystemHost.HostDispatcher.BeginInvoke((DispatcherPriority.Normal), new CommandLib.CommandCompletedHandler(MarkerCaptureCommmand_Completed), sender, execState);

        return;
      }

      this.IsCapturingImage = false;
      this.IsAutoExposing = false;
      this.dispatcherTimer.Stop();

      _Owner.SelectedApplication.SelectedImageChannel.AutoExposureTime = .12;
      // Every image in this pass counts as captured with a marker, so a cancelled run marks each
      // one as having no marker image.
      bool bCapturedWithMarker = true; 
      _Owner.SelectedApplication.MarkersAllowed = false; // this will bring the aux pannting button back because we finish the "marker image".
      this.PercentComplete = 100;
      this.Status = "Ready";

      List<IImage> capturedImages = null;

      AcquireState acquireState = null;
      IImage capturedImage = null;
      GelManApplication capturedApplication = null;

      if (_Owner.SelectedApplication.SelectedImageChannel.SelectedExposureType == GelManExposureType.MultipleExposure && _Owner.SelectedApplication.SelectedImageChannel.NumCaptureFrames > 1)
      {
        _Owner.SelectedApplication.SelectedImageChannel.SelectedFrameNumber = 1;
      }

      var sw = new Stopwatch();
      sw.Reset();
      sw.Start();

      _Owner.LogMessage("MarkerCaptureCommand Completed!");

      this._EstimatedTimeRemaining = "Processing the captured marker image...";

      if (execState.Error != null)
      {
        this._Owner.ImagingSystemHost.ShowErrorDialog("Marker image Capture Error...", execState.Error.Message);
      }
      else if (execState.Status == CommandLib.ExecutionState.ExecutionStatus.Cancelled)
      {
        Status = "Cancelled";
      }

      if (execState.Error == null)
      {
        _Owner.ImagingSystemHost.InvokeOnUI(() =>
        {
          MarkerCaptureCommand ptr = (MarkerCaptureCommand)sender;
          if (ptr == null)
          {
            _Owner.ImagingSystemHost.ShowErrorDialog("Error", "Marker image Capture command is null");
            return;
          }

          // Simulation loads one fixed marker sample instead of one per frame, and switches to the
          // gallery as soon as it has been filed.
          if (_Owner.IsSimulationMode)
          {
            // Simulation mode, we want to load a file from disk to display
            // instead of getting a camera generated image
            string simualtionImgName = "MarkerSample.tif";
            var simulationApp = _Owner.SelectedApplication;

            string imagepath = Path.Combine(Environment.CurrentDirectory, "SimulationImages\\" + simualtionImgName);
            if (File.Exists(imagepath))
            {
              try
              {
                if (_Owner.GelManMode == GelManMode.DarkRoom)
                {
                  if (Path.GetExtension(imagepath).ToLower() != ".tif")
                  {
                    try
                    {
                      var reader = new ImageReader();
                      _iImage = reader.Load(imagepath);
                    }
                    catch (Exception ex)
                    {
                      MessageBox.Show(ex.Message, "Error", MessageBoxButton.OK, MessageBoxImage.Error);
                      return;
                    }
                  }
                  else
                  {
                    Stream imageStreamSource = new FileStream(imagepath, FileMode.Open, FileAccess.Read, FileShare.Read);
                    var decoder = new TiffBitmapDecoder(imageStreamSource, BitmapCreateOptions.PreservePixelFormat, BitmapCacheOption.OnLoad);
                    BitmapSource bitmapSource = decoder.Frames[0];

                    // Draw the Image
                    int stride = ((bitmapSource.PixelWidth * bitmapSource.Format.BitsPerPixel) / 8);
                    int myDataSize = ((((stride) * bitmapSource.PixelHeight) * bitmapSource.Format.BitsPerPixel) / 8);
                    byte[] myData = new byte[myDataSize];

                    bitmapSource.CopyPixels(myData, stride, 0);
                    imageStreamSource.Dispose(); // OnLoad has read the whole file

                    unsafe
                    {
                      fixed (byte* ptrControlData = &(myData[0]))
                      {
                        Size fsize = new Size(bitmapSource.PixelWidth, bitmapSource.PixelHeight);
                        bool invert = false;
                        bool isRGB = true;
                        Rectangle irect = new Rectangle(0, 0, fsize.Width, fsize.Height);

                        try
                        {
                          var reader = new ImageReader();
                          _iImage = reader.CreateImageFromUshortBuffer(fsize, 16, ImageKind.GrayScale, irect, invert, isRGB, new System.IntPtr(ptrControlData));
                        }
                        catch (Exception ex)
                        {
                          MessageBox.Show(ex.Message);
                          return;
                        }
                      }
                    }
                  }

                  acquireState = new AcquireState();
                  if (simulationApp != null)
                  {
                    if (simulationApp.AutoContrastImage)
                    {
                      acquireState.AutoContrast = true; // if everything is fine 
                    }

                    if (simulationApp.NegateImage)
                    {
                      acquireState.NegativeDisplay = true;
                    }

                    if (simulationApp.ShowSaturation)
                    {
                      acquireState.SaturationEnabled = true;
                    }
                  }

                  if (_iImage != null)
                  {
                    SELVEZAImageMetadata imageMetaData = new SELVEZAImageMetadata();
                    if (simulationApp != null)
                    {
                      imageMetaData.Application = simulationApp.Name;
                      imageMetaData.LightSource = simulationApp.SelectedImageChannel.SelectedLightType.DisplayName;
                      imageMetaData.FilterWheel = simulationApp.SelectedImageChannel.SelectedEmissionFilter.DisplayName;
                      imageMetaData.ExposureType = simulationApp.SelectedImageChannel.SelectedExposureType.ToString();
                      imageMetaData.Binning = simulationApp.SelectedImageChannel.BinningFactor.DisplayName;
                      imageMetaData.ExposureTime = simulationApp.SelectedImageChannel.ExposureTime;
                      imageMetaData.CapturedDateTime = string.Format("{0:G}", DateTime.Now);
                      imageMetaData.Calibration = "None";
                    }

                    string userName = _Owner.UserSettings.CurrentUser.FullName;
                    imageMetaData.Author = userName;
                    _iImage.ImageMetadata = imageMetaData;


                    acquireState.User = _Owner.UserSettings.CurrentUser.FullName;
                    ((ImageData)_iImage.Data).Info.AcquireState = acquireState;

                    _Owner.ImageGallerySELVEZA.NewImage(userName, _iImage, string.Empty);

                    _Owner.GelManMode = GelManMode.ImageGallerySELVEZA;

                    _iImage = null;
                    imageSource = null;
                  }
                }
              }
              catch
              {
              }
            }
          }
          else if (ptr.CaptureImage.Count > 0)
          {
            capturedApplication = _Owner.SelectedApplication;
            capturedImages = ptr.CaptureImage;

            // if it isn't cumulative or multiple...  We don't care about the number of frames.
            if (capturedApplication.SelectedImageChannel.SelectedExposureType == GelManExposureType.Cumulative)
            {
              this.CumulativeSetIndex += 1;
            }
            else if (capturedApplication.SelectedImageChannel.SelectedExposureType == GelManExposureType.MultipleExposure)
            {
              this.MultipleSetIndex += 1;
            }

            foreach (IImage image in capturedImages)
            {
              if (image != null)
              {
                acquireState = new AcquireState();
                capturedImage = new Image();
                capturedImage = image as Image;

                if (bCapturedWithMarker && execState.Status == CommandLib.ExecutionState.ExecutionStatus.Cancelled)
                {
                  capturedImage.HasMarkerImage = false;
                }

                if (capturedImage.IsMarkerImage)
                {
                  int width = _chemiWidth;
                  int height = _chemiHeight;

                  Size size = new Size(width, height);

                  capturedImage.Resize(size, true);
                }

                capturedImage = ImageProcessingHelper.CropOverscanPixels(capturedImage, _Owner.CropRect[capturedApplication.BinningFactor.VerticalBins]);

                if (capturedApplication.BinningFactor.DisplayName == "1x1")
                {
                  var sw1 = new Stopwatch();
                  sw1.Reset();
                  sw1.Start();

                  if (Owner.Camera.CameraType == CameraType.STX16803)
                  {
                    Size size = new Size(2130, 2820);
                    capturedImage.Resize(size, true);
                  }
                  sw1.Stop();
                  _Owner.LogMessage(string.Format("Image resize: {0}", sw1.ElapsedMilliseconds));
                }

                if (capturedApplication != null)
                {
                  if (capturedApplication.AutoContrastImage || this.IsAutoContrast)
                  {
                    acquireState.AutoContrast = true; // if everything is fine 
                  }

                  if (capturedApplication.NegateImage || this.IsNegative)
                  {
                    acquireState.NegativeDisplay = true;
                  }

                  if (capturedApplication.ShowSaturation || this.IsSaturated)
                  {
                    acquireState.SaturationEnabled = true;
                  }
                }

                capturedImage.ImageMetadata.Application = capturedApplication.Name;
                capturedImage.ImageMetadata.Author = _Owner.UserSettings.CurrentUser.FullName;

                var data = capturedImage.Data as ImageData;
                data.Info.AcquireState = acquireState;

                if (capturedImage.FileName.IndexOf("Cumulative", StringComparison.OrdinalIgnoreCase) >= 0)
                {
                  // FileName will be show the Image Gallery Tab Header. The number indicates the set index & the file index in that set
                  capturedImage.FileName = string.Format("{0}_{1:00}-{2:00}", capturedImage.FileName, this.CumulativeSetIndex, this._CumulativeIndex);
                  this._CumulativeIndex++;
                }

                if (capturedImage.FileName.IndexOf("Multiple", StringComparison.OrdinalIgnoreCase) >= 0)
                {
                  // FileName will be show the Image Gallery Tab Header. The number indicates the set index & the file index in that set
                  capturedImage.FileName = string.Format("{0}_{1:00}-{2:00}", capturedImage.FileName, this.MultipleSetIndex, this._MultipleIndex);
                  this._MultipleIndex++;
                }

                _Owner.ImageGallerySELVEZA.NewFile(capturedImage, string.Empty);
                // A copy is kept for Apply Marker, so closing the marker's document leaves it usable.
                _Owner.MarkerImageList.Add((IImage)capturedImage.Clone());
                // The name is added after the cumulative or multiple suffix has been applied, so
                // it matches the gallery tab header.
                _Owner.ApplyMarkerViewModel.ItemList.Add(capturedImage.FileName);
                _Owner.LogMessage("New marker image document created.");
                // The view switches to the gallery inside the loop, so this happens once per filed
                // marker image.
                _Owner.GelManMode = GelManMode.ImageGallerySELVEZA;
                this.EstimatedTimeRemaining = string.Empty;
              }
            }
          }
        });
      }

      sw.Stop();

      // As after the main capture, lighting goes off and the command is detached, stopped and
      // cleared.
      ImagingSystemHelper.TurnOffAllSystemLighting(_Owner, _Owner.ImagingSystemHost.HostDispatcher);

      if (_MarkerCaptureCommmand != null)
      {
        _MarkerCaptureCommmand.Completed -= new CommandLib.CommandCompletedHandler(MarkerCaptureCommmand_Completed);
        _MarkerCaptureCommmand.ImageFrameCapturedStatus -= new ImageFrameCapturedStatusDelegate(this.markerCaptureCommmand_ImageFrameCapturedStatus);

        _MarkerCaptureCommmand.MultiCapturedFrameUpdated -= new MultiCapturedFrameUpdatedDelegate(this.ImageCaptureCommmand_MultiCapturedFrameUpdated);
        _MarkerCaptureCommmand.Stop();
        _MarkerCaptureCommmand = null;
      }

      System.GC.Collect();
      System.GC.WaitForPendingFinalizers();

      _Owner.LogMessage(string.Format("MarkerCaptureCommanded_Completed: Convert and Display on the screen: {0}", sw.ElapsedMilliseconds));
    }

    /// <summary>
    /// Status updates from the marker command are posted to the UI without waiting; the status text
    /// is fixed and the command's string shows as the remaining-time text.
    /// </summary>
    void markerCaptureCommmand_ImageFrameCapturedStatus(BaseCommand sender, string strStatus)
    {
      if (_Owner.ImagingSystemHost != null)
      {
        _Owner.ImagingSystemHost.BeginInvokeOnUI(() =>
        {
          this.EstimatedTimeRemaining = strStatus;
          this.Status = string.Format("Capturing marker image");

        });
      }
    }
    #endregion

    /// <summary>
    /// Posts the command's status string to the UI and shows the frame number counting from one:
    /// sequence 2 of 5 frames shows "#3 of 5". Red, Blue or Green channels override this with 1 of
    /// 1.
    /// </summary>
    void imageCaptureCommmand_ImageFrameCapturedStatus(CommandLib.BaseCommand sender, string strStatus)
    {
      if (_Owner.ImagingSystemHost != null)
      {
        _Owner.ImagingSystemHost.BeginInvokeOnUI(() =>
        {
          this.EstimatedTimeRemaining = strStatus;
          ImageCaptureCommand ptr = sender as ImageCaptureCommand;
          this.Status = string.Format("Capturing Image #{0} of {1}", (ptr.ImageFrameSequence + 1), ptr.NumCaptureFrames);
          if (_Owner.SelectedApplication.SelectedImageChannel.ChannelName.Equals("Red", StringComparison.OrdinalIgnoreCase))
          {
            this.Status = String.Format("Capturing Red Image #{0} of {1}", 1, 1);
          }
          else if (_Owner.SelectedApplication.SelectedImageChannel.ChannelName.Equals("Blue", StringComparison.OrdinalIgnoreCase))
          {
            this.Status = String.Format("Capturing Blue Image #{0} of {1}", 1, 1);
          }
          else if (_Owner.SelectedApplication.SelectedImageChannel.ChannelName.Equals("Green", StringComparison.OrdinalIgnoreCase))
          {
            this.Status = String.Format("Capturing Green Image #{0} of {1}", 1, 1);
          }
        });
      }
    }

    /// <summary>
    /// Receives each live frame. Calls from other threads are posted to the host dispatcher. Frames
    /// that arrive outside dark-room mode are dropped. Note that height comes before width in this
    /// signature, while the conversion call takes width first.
    /// </summary>
    private void _LiveImageCommand_ImageUpdated(ushort[] imageData, int imageHeight, int imageWidth)
    {
      if (_Owner.ImagingSystemHost.HostDispatcher.Thread != Thread.CurrentThread)
      {
        _Owner.ImagingSystemHost.HostDispatcher.BeginInvoke(DispatcherPriority.Normal, new ImageUpdatedHandler(this._LiveImageCommand_ImageUpdated), imageData, imageHeight, imageWidth);
        return;
      }

      if (_Owner.GelManMode == GelManMode.DarkRoom)
      {
        try
        {
          // The previous live image is disposed before being replaced, so only the current frame's
          // image is held.
          if (_iImage != null)
          {
            ((IDisposable)_iImage).Dispose();
            _iImage = null;
          }

          _iImage = Utility.SBIGImage2IImage(imageData, imageWidth, imageHeight);
          AcquireState acquireState = new AcquireState();
          acquireState.SaturationEnabled = Owner.DarkRoom.IsSaturated;
          acquireState.NegativeDisplay = Owner.DarkRoom.IsNegative;
          acquireState.AutoContrast = Owner.DarkRoom.IsAutoContrast;
          // Live frames use this screen's toggles plus a fixed gamma value of 2.2.
          acquireState.GammaValue = "2.2";

          if (bitmapImage != null)
          {
            bitmapImage.Dispose();
          }

          bitmapImage = updateImage.UpdateDisplayImage(_iImage, acquireState);

          this.ImageSource = Utility.Bitmap2BitmapImage(bitmapImage);

          if (_IsLEDBlinkEnabled)
          {
            // Camera_ShutterOpened removes itself when it fires, so each subscription made here
            // serves one shutter opening.
            this._Owner.Camera.ShutterOpened += new ShutterOpenedCallback(Camera_ShutterOpened);
          }
        }
        catch (System.Exception ex)
        {
          // A failure on one frame shows a message box but does not stop live mode.
          MessageBox.Show(ex.Message + "\n\nStack Tace:\n" + ex.StackTrace, "Error: Unhandled Application Exception", MessageBoxButton.OK, MessageBoxImage.Exclamation);
        }
      }
    }

    /// <summary>
    /// Teardown after the live command ends. It writes _EnableLiveMode directly so that the
    /// EnableLiveMode setter's start and stop logic does not run again, then resets the owner
    /// flags, grid, handlers, lighting and status.
    /// </summary>
    private void _LiveImageCommand_Completed(CommandLib.BaseCommand sender, CommandLib.ExecutionState execState)
    {
      if (_Owner.ImagingSystemHost.HostDispatcher.Thread != Thread.CurrentThread)
      {
        _Owner.ImagingSystemHost.HostDispatcher.BeginInvoke((DispatcherPriority.Normal), new CommandLib.CommandCompletedHandler(_LiveImageCommand_Completed), sender, execState);

        return;
      }

      this.ImageSource = null;
      this._iImage = null;

      this.Owner.IsLiveMode = false;
      this._EnableLiveMode = false;
      Owner.ImageProcessing.IsLiveEnabled = false;
      this.ShowGrid = false;
      if (this._LiveImageCommand != null)
      {
        this._LiveImageCommand.ImageUpdated -= new ImageUpdatedHandler(this._LiveImageCommand_ImageUpdated);
        this._LiveImageCommand.Completed -= new CommandLib.CommandCompletedHandler(this._LiveImageCommand_Completed);

        this._LiveImageCommand.Stop();
        this._LiveImageCommand = null;
      }

      ImagingSystemHelper.TurnOffAllSystemLighting(_Owner, _Owner.ImagingSystemHost.HostDispatcher);

      this.Status = "Ready";
    }

    /// <summary>
    /// Shows intermediate frames sent by the capture and marker commands. Calls from other threads
    /// are posted to the host dispatcher. IsZoomFit is set before ImageSource so the getter refits
    /// the zoom for each new frame.
    /// </summary>
    private void ImageCaptureCommmand_MultiCapturedFrameUpdated(IImage image)
    {
      if (_Owner.ImagingSystemHost.HostDispatcher.Thread != Thread.CurrentThread)
      {
        _Owner.ImagingSystemHost.HostDispatcher.BeginInvoke(DispatcherPriority.Normal, new MultiCapturedFrameUpdatedDelegate(this.ImageCaptureCommmand_MultiCapturedFrameUpdated), image);
        return;
      }

      try
      {
        if (image != null)
        {
          AcquireState acquireState = new AcquireState();
          acquireState.SaturationEnabled = Owner.DarkRoom.IsSaturated;
          acquireState.NegativeDisplay = Owner.DarkRoom.IsNegative;
          acquireState.AutoContrast = Owner.DarkRoom.IsAutoContrast;

          if (bitmapImage != null)
          {
            bitmapImage.Dispose();
          }

          this._iImage = image;
          bitmapImage = updateImage.UpdateDisplayImage(this._iImage, acquireState);

          this.IsZoomFit = true;

          this.ImageSource = Utility.Bitmap2BitmapImage(bitmapImage);
        }
      }
      catch (System.Exception ex)
      {
        MessageBox.Show(ex.Message + "\n\nStack Tace:\n" + ex.StackTrace, "Error: Unhandled Application Exception", MessageBoxButton.OK, MessageBoxImage.Exclamation);
      }
    }

    /// <summary>
    /// Does nothing while the owner is busy. With a control board, live mode runs only if its
    /// serial port is open. Chemi applications use LED blinking instead of steady lighting, and
    /// other applications turn the channel light on and move the filter wheel first. In stand-alone
    /// mode, live view starts only in dark-room mode; otherwise any running live command is
    /// stopped.
    /// </summary>
    public void TurnOnLiveMode()
    {
      if (!Owner.IsBusy)
      {
        _Owner.ImagingSystemHost.InvokeOnUI(() =>
        {
          if (!Owner.IsStandAloneMode)
          {
            if (_Owner.ControlBoardSerialPort.IsOpen)
            {
              // Move the filter wheels... That needs to be taken care of before live mode starts... We can't move on in
              // the middle of one of them, so we just do it before starting
              ImageChannelSettings channel = new ImageChannelSettings("Live", _Owner);
              // A throwaway "Live" channel is used to turn all lighting off first, so no light
              // from earlier is left on.
              ImagingSystemHelper.TurnOffAllSystemLighting(channel, _Owner.ImagingSystemHost.HostDispatcher);

              if (_Owner.HasControllerBoard)
              {
                var ic = _Owner.SelectedApplication.SelectedImageChannel;
                var dispatcher = _Owner.ImagingSystemHost.HostDispatcher;

                if (_Owner.IsChemiApplication)
                {
                  _IsLEDBlinkEnabled = true;
                }
                else
                {
                  _IsLEDBlinkEnabled = false;
                  ImagingSystemHelper.TurnOnSystemLighting(ic, dispatcher);
                }

                this.Status = "Preparing to go to live mode...";

                // Brief pause after the lighting changes before the filter wheel is moved.
                Thread.Sleep(20);

                ImagingSystemHelper.MoveFilterWheel(ic, dispatcher);
              }

              BinFactorType binningFactor = new BinFactorType();
              // Binning is square and taken from the live settings: a value of 2 gives 2×2 and a
              // display name of "2x2".
              binningFactor.VerticalBins = Owner.LiveModeSettings.VertAndHorzBins;
              binningFactor.HorizontalBins = Owner.LiveModeSettings.VertAndHorzBins;
              binningFactor.DisplayName = Owner.LiveModeSettings.VertAndHorzBins.ToString() + "x" + Owner.LiveModeSettings.VertAndHorzBins.ToString();
              binningFactor.Position = 1;

              channel.SelectedBinFactorType = binningFactor;

              channel.ExposureTime = Owner.LiveModeSettings.ExposureTime;

              channel.ExposureType = Prinetix.ImagingSystem.ExposureType.Standard;

              this._LiveImageCommand = new LiveImageCommand(_Owner.ImagingSystemHost.HostDispatcher, _Owner.Camera, channel);

              this._LiveImageCommand.ImageUpdated += new ImageUpdatedHandler(_LiveImageCommand_ImageUpdated);
              this._LiveImageCommand.Completed += new CommandLib.CommandCompletedHandler(this._LiveImageCommand_Completed);
              
              this._LiveModeStartTime = System.DateTime.Now;
            
            
              // The command is told not to switch lights itself, because the lighting has already
              // been set above.
              this._LiveImageCommand.IgnoreSystemLighting = true;
              if (_Owner.IsChemiApplication)
              {
                // Chemi live view arms the shutter callback so the white LED blinks when the
                // shutter opens.
                _Owner.Camera.ShutterOpened += new ShutterOpenedCallback(Camera_ShutterOpened);
              }

              _Owner.ExecuteCommand(this._LiveImageCommand);

              this.Status = "Live";
              this.Owner.IsLiveMode = true;
              this.IsZoomFit = true;
            }
          }
          else
          {
            if (Owner.GelManMode == GelManMode.DarkRoom)
            {
              // Start the camera from the multiple controller call..
              ImageChannelSettings channel = new ImageChannelSettings("Live", _Owner);
              ImagingSystemHelper.TurnOffAllSystemLighting(channel, _Owner.ImagingSystemHost.HostDispatcher);

              BinFactorType binningFactor = new BinFactorType();
              binningFactor.VerticalBins = Owner.LiveModeSettings.VertAndHorzBins;
              binningFactor.HorizontalBins = Owner.LiveModeSettings.VertAndHorzBins;
              binningFactor.DisplayName = Owner.LiveModeSettings.VertAndHorzBins.ToString() + "x" + Owner.LiveModeSettings.VertAndHorzBins.ToString();
              binningFactor.Position = 1;

              channel.SelectedBinFactorType = binningFactor;

              channel.ExposureTime = Owner.LiveModeSettings.ExposureTime;

              channel.ExposureType = Prinetix.ImagingSystem.ExposureType.Standard;
              
              // In stand-alone mode, the command uses the main window's dispatcher and skips the
              // lighting, filter wheel and shutter steps.
              this._LiveImageCommand = new LiveImageCommand(System.Windows.Application.Current.MainWindow.Dispatcher, _Owner.Camera, channel);

              this._LiveImageCommand.ImageUpdated += new ImageUpdatedHandler(_LiveImageCommand_ImageUpdated);
              this._LiveImageCommand.Completed += new CommandLib.CommandCompletedHandler(this._LiveImageCommand_Completed);
             
              this._LiveModeStartTime = System.DateTime.Now;
             
              this._LiveImageCommand.IgnoreSystemLighting = true;

              _Owner.ExecuteCommand(this._LiveImageCommand);

              this.Status = "Live";
              this.Owner.IsLiveMode = true;
              this.IsZoomFit = true;
              return;
            }

            if (this._LiveImageCommand != null)
            {
              this._LiveImageCommand.ImageUpdated -= new ImageUpdatedHandler(_LiveImageCommand_ImageUpdated);
              this._LiveImageCommand.Stop();
            }

            this.Owner.IsLiveMode = false;
          }
        });
      }
    }

    /// <summary>
    /// Detaches the shutter callback, which has no effect if it was not attached, and stops the
    /// live command; the rest of the teardown is in _LiveImageCommand_Completed, which runs when
    /// the command reports completion.
    /// </summary>
    public void TurnOffLiveMode()
    {
      _Owner.Camera.ShutterOpened -= new ShutterOpenedCallback(Camera_ShutterOpened);
      if (this._LiveImageCommand != null)
      {
        this._LiveImageCommand.Stop();
      }
    }

    /// <summary>
    /// Updates progress once a second. On hardware it skips ticks while auto exposure is being
    /// calculated and works only while the owner is acquiring. Remaining time is max(0, total −
    /// elapsed) and percent is 100 × elapsed / total, not capped: a 10 s estimate at 4 s shows 6.0
    /// s and 40%, and at 12 s shows 0.0 s and 120%. An estimate of zero or less shows 0 and 0%.
    /// </summary>
    private void dispatcherTimer_Tick(object sender, EventArgs e)
    {
      double estTimeRemain = 0;
      double percentCompete = 0;
      double totalTIme = 0;

      if (!_Owner.IsSimulationMode)
      {
        if (_Owner.IsCalculatingAutoExposure)
        {
          return;
        }

        if (_Owner.IsAcquiring)
        {
          TimeSpan ts = DateTime.Now - _Owner.CaptureStartTime;
          totalTIme = _Owner.EstimatedCaptureTime;
          if (totalTIme > 0)
          {
            var app = _Owner.SelectedApplication;
            estTimeRemain = Math.Max(0, totalTIme - ts.TotalSeconds);
            percentCompete = 100 * (ts.TotalSeconds) / (totalTIme);
          }
          else
          {
            estTimeRemain = 0;
            percentCompete = 0;
          }

          if (_Owner.ImagingSystemHost != null)
          {
            _Owner.ImagingSystemHost.BeginInvokeOnUI(() =>
            {
              this.EstimatedTimeRemaining = "Capturing Image... Estimated Time Remaining: " + estTimeRemain.ToString("F1") + " [sec]";
              this.PercentComplete = percentCompete;
            });
          }

          // Asks WPF to query the commands' CanExecute again so buttons follow the changing
          // capture state.
          System.Windows.Input.CommandManager.InvalidateRequerySuggested();
        }
      }
      else
      {
        // Simulation relies on the 5-second estimate set by ExecuteCaptureImageCommand, so there
        // is no zero check here.
        if (IsCapturingImage == true && _Owner.IsSimulationMode)
        {
          TimeSpan ts = DateTime.Now - _Owner.CaptureStartTime;
          totalTIme = _Owner.EstimatedCaptureTime;
          estTimeRemain = Math.Max(0, totalTIme - ts.TotalSeconds);
          percentCompete = 100 * (ts.TotalSeconds) / (totalTIme);

          if (_Owner.ImagingSystemHost != null)
          {
            _Owner.ImagingSystemHost.BeginInvokeOnUI(() =>
            {
              this.EstimatedTimeRemaining = "Capturing Image... Estimated Time Remaining: " + estTimeRemain.ToString("F1") + " [sec]";
              this.PercentComplete = percentCompete;
            });
          }
        }
      }
    }

    /// <summary>
    /// A one-shot callback: it unsubscribes itself first, then, on systems with a controller board,
    /// blinks the white LED with a 10 ms delay. The blink runs on the host dispatcher thread,
    /// posted there if the callback came from another thread.
    /// </summary>
    private void Camera_ShutterOpened()
    {
      this._Owner.Camera.ShutterOpened -= new ShutterOpenedCallback(Camera_ShutterOpened);

      if (_Owner.HasControllerBoard)
      {
        int iDelayInMsec = 10;
        if (_Owner.ImagingSystemHost.HostDispatcher != null && _Owner.ImagingSystemHost.HostDispatcher.Thread != System.Threading.Thread.CurrentThread)
        {
          _Owner.ImagingSystemHost.BeginInvokeOnUI(() =>
          {
            ImagingSystemHelper.TurnWhiteLEDOnOff(iDelayInMsec, _Owner, _Owner.ImagingSystemHost.HostDispatcher);
          });
        }
        else
        {
          ImagingSystemHelper.TurnWhiteLEDOnOff(iDelayInMsec, _Owner, _Owner.ImagingSystemHost.HostDispatcher);
        }
      }
    }

    /// <summary>
    /// Toggles between blinking and steady white light. If blinking is on, it stops reacting to the
    /// shutter and turns the white LED on steadily through a clone of the mono channel, so the
    /// application's own channel is not changed. Otherwise it re-arms the shutter callback.
    /// </summary>
    public void WhiteLEDBlinkEnable()
    {
      if (_IsLEDBlinkEnabled == true)
      {
        this._Owner.Camera.ShutterOpened -= new ShutterOpenedCallback(Camera_ShutterOpened);

        // On because we use it for imaging
        LightingType lightingType = new LightingType();
        // The light type is built here by display name and position instead of being taken from
        // the application's channel.
        lightingType.DisplayName = "White LED";
        lightingType.Position = 3;

        ImageChannelSettings channel = (ImageChannelSettings)_Owner.SelectedApplication.MonoImageChannelViewModel.Clone();
        channel.SelectedLightType = lightingType;
        ImagingSystemHelper.TurnOnSystemLighting(channel, _Owner.ImagingSystemHost.HostDispatcher);
        _IsLEDBlinkEnabled = false;
      }
      else
      {
        this._Owner.Camera.ShutterOpened += new ShutterOpenedCallback(Camera_ShutterOpened);
        _IsLEDBlinkEnabled = true;
      }
    }

    /// <summary>
    /// Allows user to edit exposure time by click on the browswer
    /// of showing the image controls (image on the left & image on the right)
    /// </summary>
    public void ShowExposureEdit(object sender, MouseButtonEventArgs e)
    {
      // Mouse-event counterpart of DisplayExposureEditCommand for the view's image browser; it
      // toggles the panel only in dark-room mode.
      if (this.Owner.GelManMode == GelManMode.DarkRoom)
      {
        ShowExposureEditPanel = !ShowExposureEditPanel;
      }
    }
    #endregion
  }
}
