/*
 * Runs a focus calibration for a chosen emission filter, aperture and tray, then stores the focus
 * position it finds in the matching applications and in lens.xml. Each start builds a separate
 * image channel with the white LED at lighting position 3, 1x1 binning and a 0.120 exposure. It
 * moves the filter wheel and the aperture motor, then hands a FocusCalibrationCommand to the
 * owner. While the run lasts, the camera's shutter event fires the white LED: the shutter handler
 * unhooks itself after one call, and each completed grab hooks it again. The Completed handler
 * ends the run, turns off all lighting and detaches the handlers, using _FocusCalibrationCommand
 * to tell whether the sender is still the current run.
 */
using System;
using System.Collections.ObjectModel;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Threading;
using System.Xml;
using System.IO;

using Prinetix.ImagingSystem;
using Prinetix.CommandLib;
using Prinetix.WPF.Framework;
using Prinetix.WPF.Framework.Patterns;

namespace Prinetix.GelMan.ViewModels
{
    public class FocusCalibrationViewModel : ViewModelBase
    {
        #region Member variables
        private GelManSystemViewModel _Owner;

        private FilterWheelType _SelectedEmissionFilter;
        private ObservableCollection<FilterWheelType> _EmissionFilters;
        
        private ApertureType _SelectedApertureType;
        private ObservableCollection<ApertureType> _ApertureTypes;

        private TrayType _SelectedTrayType;
        private ObservableCollection<TrayType> _TrayTypes;

        /// <summary>
        /// True from a start until the run completes or is cancelled; it enables cancel and
        /// disables start.
        /// </summary>
        private bool _IsCalibrating;

        private string _CalibrationStatus = string.Empty;

        /// <summary>
        /// Built anew for each run and read by the shutter handler when it fires the LED.
        /// </summary>
        private ImageChannelSettings _ImageChannel;

        /// <summary>
        /// The running command; the Completed handler compares it with its sender to tell the
        /// current run from a stale one.
        /// </summary>
        FocusCalibrationCommand _FocusCalibrationCommand;

        private RelayCommand _GetFocusPositionCommand;
        private RelayCommand _CancelGetFocusPositionCommand;

        /// <summary>
        /// Delay passed to the LED helper on each shutter event. It is reset to 70 on every start
        /// and lowered to 10 for trays whose name contains "Chemi".
        /// </summary>
        private int _DelayInMsec = 70;

        #endregion

        #region Constructor
        public FocusCalibrationViewModel(GelManSystemViewModel owner)
        {
            _Owner = owner;
        }

        public FocusCalibrationViewModel()
        {
        }
        #endregion

        #region Properties and Bindings
        public GelManSystemViewModel Owner
        {
            get { return _Owner; }
        }

        public FilterWheelType SelectedEmissionFilter
        {
            get
            {
                // On first read this falls back to the owner's first filter, and the aperture
                // getter falls back the same way. Execute and CanExecute check the fields, so
                // these defaults count only after a getter has been read.
                if ((_SelectedEmissionFilter == null) && (_Owner != null))
                {
                    _SelectedEmissionFilter = _Owner.FilterWheelOptions[0];
                }

                return _SelectedEmissionFilter;
            }
            set
            {
                if (value != _SelectedEmissionFilter)
                {
                    _SelectedEmissionFilter = value;
                    OnPropertyChanged("SelectedEmissionFilter");
                }
            }
        }

        public ObservableCollection<FilterWheelType> EmissionFilters
        {
            get
            {
                if (_EmissionFilters != null)
                {
                    // As with the other list properties, each read rebuilds a copy of the owner's
                    // options and empties the previous copy.
                    _EmissionFilters.Clear();
                    _EmissionFilters = null;
                }

                _EmissionFilters =
                    new ObservableCollection<FilterWheelType>(Owner.FilterWheelOptions);

                return _EmissionFilters;
            }
        }

        public ApertureType SelectedApertureType
        {
            get
            {
                if ((_SelectedApertureType == null) && (_Owner != null))
                {
                    _SelectedApertureType = _Owner.ApertureTypeOptions[0];
                }

                return _SelectedApertureType;
            }

            set
            {
                if (_SelectedApertureType != value)
                {
                    _SelectedApertureType = value;
                    OnPropertyChanged("SelectedApertureType");
                }
            }
        }


        public ObservableCollection<ApertureType> ApertureTypes
        {
            get
            {
                if (_ApertureTypes != null)
                {
                    _ApertureTypes.Clear();
                    _ApertureTypes = null;
                }

                _ApertureTypes = new ObservableCollection<ApertureType>
                    (Owner.ApertureTypeOptions);

                return _ApertureTypes;
            }
        }

        public TrayType SelectedTrayType
        {
            get
            {
                if ((_SelectedTrayType == null) && (_Owner != null))
                {
                    // The default tray is the owner's second tray option, so that list needs at
                    // least two entries.
                    _SelectedTrayType = _Owner.TrayTypeOptions[1];
                }

                return _SelectedTrayType;
            }

            set
            {
                if (_SelectedTrayType != value)
                {
                    _SelectedTrayType = value;
                    OnPropertyChanged("SelectedTrayType");
                }
            }
        }

        public ObservableCollection<TrayType> TrayTypes
        {
            get
            {
                if (_TrayTypes != null)
                {
                    _TrayTypes.Clear();
                    _TrayTypes = null;
                }

                _TrayTypes = new ObservableCollection<TrayType>(Owner.TrayTypeOptions);
                
                return _TrayTypes;
            }
        }

        public bool IsCalibrating
        {
            get { return _IsCalibrating; }
            set
            {
                if (_IsCalibrating != value)
                {
                    _IsCalibrating = value;
                    OnPropertyChanged("IsCalibrating");
                }
            }
        }

        public string CalibrationStatus
        {
            get { return _CalibrationStatus; }
            set
            {
                if(_CalibrationStatus != value)
                {
                    _CalibrationStatus = value;
                    OnPropertyChanged("CalibrationStatus");
                }
            }
        }

        public ICommand GetFocusPositionCommand
        {
            get
            {
                if (_GetFocusPositionCommand == null)
                {
                    _GetFocusPositionCommand = new RelayCommand(
                        param => this.ExecuteGetFocusPositionCommand(param),
                        param => this.CanExecuteGetFocusPositionCommand(param));
                }

                return _GetFocusPositionCommand;
            }
        }

        public ICommand CancelGetFocusPositionCommand
        {
            get
            {
                if (_CancelGetFocusPositionCommand == null)
                {
                    _CancelGetFocusPositionCommand = new RelayCommand(
                        param => this.ExecuteCancelGetFocusPositionCommand(param),
                        param => this.CanExecuteCancelGetFocusPositionCommand(param));
                }

                return _CancelGetFocusPositionCommand;
            }
        }
        #endregion

        #region ICommand Implementation
        protected void ExecuteGetFocusPositionCommand(object parameter)
        {
            // All three fields must be set; otherwise the command does nothing.
            if (_SelectedApertureType != null && _SelectedEmissionFilter != null && _SelectedTrayType != null)
            {
                String sMsg = "Please make sure the selected tray type is properly\n" +
                    "placed in the system. If the selected tray type is\n" +
                    "a chemi tray, please do not put a target on the tray.\n" +
                    "Press 'OK' button to proceed...";

                String sTitle = "Focus calibration...";
                // The dialog defaults to Cancel, and choosing it leaves the status and the
                // hardware untouched.
                MessageBoxResult msgBoxResult = MessageBox.Show(
                    sMsg,
                    sTitle,
                    System.Windows.MessageBoxButton.OKCancel,
                    System.Windows.MessageBoxImage.Information,
                    System.Windows.MessageBoxResult.Cancel);

                if (msgBoxResult == MessageBoxResult.Cancel)
                    return;

                this.CalibrationStatus = "Calibrating focus position...please wait...";
                // Blocks the calling thread for 100 ms after the status text is set.
                Thread.Sleep(100);

                // A fresh channel per run keeps the calibration settings off the applications' own
                // channels.
                _ImageChannel = new ImageChannelSettings();
                // The new channel takes its owner from the selected application's first image
                // channel, so that application needs at least one.
                _ImageChannel.Owner = _Owner.SelectedApplication.ImageChannels[0].Owner;

                Dispatcher threadDispatcher = _Owner.ImagingSystemHost.HostDispatcher;
                LightingType lightingType = new LightingType();
                lightingType.DisplayName = "White LED";
                lightingType.Position = 3;

                // These variables end up holding the selected instances themselves, so the channel
                // shares the objects chosen in the lists.
                FilterWheelType emissionFilter = new FilterWheelType();
                emissionFilter = _SelectedEmissionFilter;

                ApertureType apertureType = new ApertureType();
                apertureType = _SelectedApertureType;

                TrayType trayType = new TrayType();
                trayType = _SelectedTrayType;

                BinFactorType binFactor = new BinFactorType();
                binFactor.DisplayName = "1x1";
                binFactor.HorizontalBins = 1;
                binFactor.VerticalBins = 1;

                _ImageChannel.SelectedLightType = lightingType;
                _ImageChannel.SelectedEmissionFilter = emissionFilter;
                _ImageChannel.SelectedApertureType = apertureType;
                _ImageChannel.SelectedTrayType = trayType;
                _ImageChannel.SelectedBinFactorType = binFactor;

                // The hardware is positioned before the command is created: the filter wheel
                // first, then the aperture motor at the aperture's motor position.
                ImagingSystemHelper.MoveFilterWheel(_ImageChannel, threadDispatcher);

                int apertureMotorPosition = apertureType.MotorPosition;
                ImagingSystemHelper.MoveApertureMotorToPosition(apertureMotorPosition, _ImageChannel, threadDispatcher);

                _Owner.LogMessage(string.Format("Emission Filter: {0}\n", _SelectedEmissionFilter.DisplayName));
                _Owner.LogMessage(string.Format("\nTray Type: {0}", _SelectedTrayType.DisplayName));
                _Owner.LogMessage(string.Format("Aperture Type: {0}", _SelectedApertureType.DisplayName));

                // Every run uses the same fixed exposure and resets the LED delay before the tray
                // check.
                _ImageChannel.ExposureTime = 0.120;
                _DelayInMsec = 70;

                // The name test is case-sensitive. For example, a tray named "Chemi Tray" gets 10
                // ms and any other tray gets 70 ms.
                if (_SelectedTrayType.DisplayName.Contains("Chemi"))
                    _DelayInMsec = 10;

                _FocusCalibrationCommand =
                    new FocusCalibrationCommand(_Owner.ImagingSystemHost.HostDispatcher, _Owner.Camera, _ImageChannel);

                // The handlers are attached before the owner executes the command, so the first
                // shutter and grab events are not missed.
                _FocusCalibrationCommand.Completed += new CommandCompletedHandler(FocusCalibrationCommand_Completed);

                _Owner.Camera.ShutterOpened += new Prinetix.CameraLib.ShutterOpenedCallback(Camera_ShutterOpened);
                _FocusCalibrationCommand.ImageGrabCompleted += new Prinetix.ImagingSystem.ImageGrabCompletedCallback(FocusCalibrationCommand_ImageGrabCompleted);

                _Owner.ExecuteCommand(_FocusCalibrationCommand);

                // The flag is raised only after the command has been handed over.
                this.IsCalibrating = true;
            }
        }

        /// <summary>
        /// Needs all three selections and no run in progress.
        /// </summary>
        protected bool CanExecuteGetFocusPositionCommand(object parameter)
        {
            bool bCanExecute = false;

            if((_SelectedApertureType != null) && (_SelectedEmissionFilter != null) && (_SelectedTrayType != null) &&
                (_IsCalibrating == false))
            {
                bCanExecute = true;
            }

            return bCanExecute;
        }
        /// <summary>
        /// Clearing the field means the stopped command's later Completed call is not treated as
        /// stale, so it takes the full clean-up path.
        /// </summary>
        protected void ExecuteCancelGetFocusPositionCommand(object parameter)
        {
            this.IsCalibrating = false;

            if (_FocusCalibrationCommand != null)
            {
                _FocusCalibrationCommand.Stop();
                _FocusCalibrationCommand = null;
            }

            this.CalibrationStatus = "Focus calibration cancelled...";
        }

        protected bool CanExecuteCancelGetFocusPositionCommand(object parameter)
        {
            bool bCanExecute = false;

            bCanExecute = this.IsCalibrating;

            return bCanExecute;
        }
        #endregion

        #region Command implemenation
        /// <summary>
        /// Handles the end of a run, whether it finished, failed or was stopped. It is the only
        /// place in this class that turns the lighting off.
        /// </summary>
        private void FocusCalibrationCommand_Completed(BaseCommand sender, ExecutionState execState)
        {
            // A cancelled run that ends after a new one started only drops its own shutter hook;
            // the new run's command, state and status are left alone.
            if (_FocusCalibrationCommand != null && _FocusCalibrationCommand != sender)
            {
                _Owner.Camera.ShutterOpened -= new Prinetix.CameraLib.ShutterOpenedCallback(Camera_ShutterOpened);
                return;
            }

            this.IsCalibrating = false;

            // An error takes precedence over a stopped state; only a run with neither reads the
            // focus position.
            if (execState.Error != null)
            {
                MessageBox.Show(execState.Error.Message, "Focus calibration Error...");
                this.CalibrationStatus = "Focus calibrating failed...";
            }
            else
            {
                if (execState.Status == ExecutionState.ExecutionStatus.Stopped)
                {
                    this.CalibrationStatus = "Focus calibrating cancelled...";
                }
                else if (execState.Error == null)
                {
                    // The result is applied through InvokeOnUI. Example: a found position of 1500
                    // is stored as 1502 on a "Chemi" tray and as 1500 on any other tray.
                    this.Owner.ImagingSystemHost.InvokeOnUI(delegate
                        {
                            FocusCalibrationCommand command = (FocusCalibrationCommand) sender;
                            int offset = command.FocusPosition;

                            if (_SelectedTrayType.DisplayName.Contains("Chemi"))
                                offset = offset + 2;
                            
                            UpdateApplicationFocusPosition(offset);
                            this.CalibrationStatus = "Focus calibrating completed...";
                        });
                }
            }

            // These clean-up steps run for every outcome of the current run: error, stop or
            // success.
            ImagingSystemHelper.TurnOffAllSystemLighting(_Owner, _Owner.ImagingSystemHost.HostDispatcher);

            // A new delegate can remove the earlier one because delegates to the same method on
            // the same object compare equal.
            _Owner.Camera.ShutterOpened -= new Prinetix.CameraLib.ShutterOpenedCallback(Camera_ShutterOpened);

            // The field is null when cancel has already cleared it; in that case only the lighting
            // and the shutter hook are handled here.
            if (_FocusCalibrationCommand != null)
            {
                _FocusCalibrationCommand.Completed -= new CommandCompletedHandler(FocusCalibrationCommand_Completed);
                _FocusCalibrationCommand.ImageGrabCompleted -= new Prinetix.ImagingSystem.ImageGrabCompletedCallback(FocusCalibrationCommand_ImageGrabCompleted);


                _FocusCalibrationCommand.Stop();
                _FocusCalibrationCommand = null;
            }
        }

        private void Camera_ShutterOpened()
        {
            // Unhooking first makes each hook fire the LED once; ImageGrabCompleted adds the hook
            // back for the next grab.
            _Owner.Camera.ShutterOpened -= new Prinetix.CameraLib.ShutterOpenedCallback(Camera_ShutterOpened);

            // Without a controller board, the handler only unhooks itself.
            if (_Owner.HasControllerBoard == true)
            {
                // Off the host dispatcher thread, the LED call is queued with BeginInvokeOnUI and
                // the handler returns without waiting. On that thread, or when there is no
                // dispatcher, it runs directly.
                if (_Owner.ImagingSystemHost.HostDispatcher != null && _Owner.ImagingSystemHost.HostDispatcher.Thread != Thread.CurrentThread)
                {
                    Action action = delegate()
                    {
                        ImagingSystemHelper.TurnWhiteLEDOnOff(_DelayInMsec, _ImageChannel, _Owner.ImagingSystemHost.HostDispatcher);
                    };

                    _Owner.ImagingSystemHost.BeginInvokeOnUI(action);
                }
                else
                {
                    ImagingSystemHelper.TurnWhiteLEDOnOff(_DelayInMsec, _ImageChannel, _Owner.ImagingSystemHost.HostDispatcher);
                }

            }
        }

        private void FocusCalibrationCommand_ImageGrabCompleted()
        {
            // Re-arms the shutter handler so the next grab's shutter opening fires the LED again.
            _Owner.Camera.ShutterOpened += new Prinetix.CameraLib.ShutterOpenedCallback(Camera_ShutterOpened);
        }
        #endregion

        #region Helper functions
        private void UpdateApplicationFocusPosition(int iFocusPosition)
        {
            string strConfigFilePath = Owner.CommonAppDataPath;
            string strConfigFileName = "lens.xml";

            string sFilePath = Path.Combine(strConfigFilePath, strConfigFileName);


            // Applications are matched on the selected tray, aperture and filter objects with ==.
            // Each match gets the new focus position in memory, whether or not lens.xml exists.
            for (int i = 0; i < _Owner.Applications.Count; i++)
            {
                if (_SelectedTrayType == _Owner.Applications[i].SelectedImageChannel.SelectedTrayType &&
                    _SelectedApertureType == _Owner.Applications[i].SelectedImageChannel.SelectedApertureType &&
                    _SelectedEmissionFilter == _Owner.Applications[i].SelectedImageChannel.SelectedEmissionFilter)
                {
                    _Owner.Applications[i].SelectedImageChannel.FocusPosition = iFocusPosition;
                }
            }

            // Without lens.xml, only the in-memory positions change.
            if (File.Exists(sFilePath))
            {
                XmlDocument doc = new XmlDocument();
                doc.XmlResolver = null;
                doc.Load(sFilePath);

                XmlNodeList nodes = doc.GetElementsByTagName("LensSetting");

                // Each LensSetting needs the three default attributes as integers, or
                // Convert.ToInt32 throws. Only the first match is updated and saved.
                for (int jj = 0; jj < nodes.Count; jj++)
                {
                    string strDefaultFilterPos = nodes[jj].Attributes["DefaultFilterPosition"].Value;
                    string strDefaultTrayType = nodes[jj].Attributes["DefaultTrayType"].Value;
                    string strDefaultApertureType = nodes[jj].Attributes["DefaultApertureType"].Value;

                    if (_SelectedEmissionFilter.Position == Convert.ToInt32(strDefaultFilterPos) &&
                        _SelectedTrayType.Position == Convert.ToInt32(strDefaultTrayType) &&
                        _SelectedApertureType.Position == Convert.ToInt32(strDefaultApertureType))
                    {
                        nodes[jj].Attributes["FocusPosition"].Value = iFocusPosition.ToString();
                        doc.Save(sFilePath);
                        break;
                    }
                }
            }


        }

        /// <summary>
        /// Uses the same matching as the lens.xml update, against Application or Channel elements
        /// depending on bIsConfigRGB. A missing file returns without doing anything.
        /// </summary>
        private void UpdateConfigFileFocusPosition(string strConfigFilePath, int iFocusPosition, bool bIsConfigRGB = false)
        {
            if (File.Exists(strConfigFilePath) == false)
                return;

            XmlDocument docConfigFile = new XmlDocument();
            docConfigFile.XmlResolver = null;
            docConfigFile.Load(strConfigFilePath);

            XmlNodeList configFileChNodes = null;
            bool bConfigUpdated = false;

            if (bIsConfigRGB == false)
                configFileChNodes = docConfigFile.GetElementsByTagName("Application");
            else
                configFileChNodes = docConfigFile.GetElementsByTagName("Channel");

            // Unlike the lens.xml update, every matching element is changed. The file is saved
            // once, and only if at least one element matched.
            for (int jj = 0; jj < configFileChNodes.Count; jj++)
            {
                String strDefaultApertureType = configFileChNodes[jj].Attributes["DefaultApertureType"].Value;
                String strDefaultTrayType = configFileChNodes[jj].Attributes["DefaultTrayType"].Value;
                String strDefaultFilterPos = configFileChNodes[jj].Attributes["DefaultFilterPosition"].Value;

                if (_SelectedTrayType.Position == Convert.ToInt32(strDefaultTrayType) &&
                    _SelectedApertureType.Position == Convert.ToInt32(strDefaultApertureType) &&
                    _SelectedEmissionFilter.Position == Convert.ToInt32(strDefaultFilterPos))
                {
                    configFileChNodes[jj].Attributes["FocusPosition"].Value = iFocusPosition.ToString();
                    bConfigUpdated = true;
                }
            }
            if (bConfigUpdated == true)
                docConfigFile.Save(strConfigFilePath);
        }

        #endregion
    }
}
