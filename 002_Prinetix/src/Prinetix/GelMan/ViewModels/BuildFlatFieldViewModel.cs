/*
 * Builds a flat-field correction image for a chosen emission filter and lighting type. The build
 * command first checks that an application other than Custom has an image channel with that filter
 * and light. It then confirms with the user, removes any existing master flat file and its library
 * entry, sets up a one-channel settings object with 1x1 binning, and moves the filter wheel. For
 * white LED light the capture starts at once, at the camera's minimum exposure. Otherwise the
 * lighting is turned on and an auto-exposure command runs, and its completion handler starts the
 * flat-field capture command. The capture's completion handler reloads the master library and
 * clears the run state, Cancel stops whichever command is active, and IsBuildingFlatField decides
 * which of the two commands is enabled.
 */
using System;
using System.IO;
using System.Threading;
using System.Windows;
using System.Windows.Input;
using System.Collections.ObjectModel;
using System.Windows.Threading;

using Prinetix.WPF.Framework.Patterns;
using Prinetix.ImagingSystem;
using Prinetix.CommandLib;

namespace Prinetix.GelMan.ViewModels
{
    public class BuildFlatFieldViewModel:ViewModelBase
    {
        #region Member Variables...

        /// <summary>
        /// Supplies the options, applications, camera, paths and command execution. The
        /// parameterless constructor leaves it null, yet EmissionFilters, LightingTypes and the
        /// build command use it without a null check.
        /// </summary>
        private GelManSystemViewModel _Owner = null;
        private FilterWheelType _SelectedEmissionFilter = null;
        private ObservableCollection<FilterWheelType> _EmissionFilters = null;
        private LightingType _SelectedLightType = null;
        protected ObservableCollection<LightingType> _LightingTypes = null;

        private bool _IsBuildingFlatField = false;

        private string _BuildFlatFieldStatus=string.Empty;

        private RelayCommand _BuildFlatFieldCommand = null;
        private RelayCommand _CancelFlatFieldCommand = null;

        /// <summary>
        /// Settings for the current run, created by the build command. Both completion handlers and
        /// Cancel use it, for example to turn the lighting off.
        /// </summary>
        private ImageChannelSettings _ImageChannel = null;
        private Dispatcher _Dispatcher = null;

        private AutoExposureCommand _AutoExposureCommand = null;
        private FlatfieldImageCaptureCommand _FlatfiedImageCaptureCommand = null;

        /// <summary>
        /// Set when the matching application is named chemi. It makes the run use a UV light and is
        /// passed to the capture command.
        /// </summary>
        private bool _IsChemiApplication = false;
        /// <summary>
        /// True only on the white LED path; it is passed to the capture command.
        /// </summary>
        private bool _IsFlashLED = false;

        #endregion

        #region Construction / Destruction...

        public BuildFlatFieldViewModel(GelManSystemViewModel owner)
        {
            _Owner = owner;
        }

        public BuildFlatFieldViewModel()
        {
        }
        #endregion

        #region Public Properties...

        public GelManSystemViewModel Owner
        {
            get { return _Owner; }
        }

        /// <summary>
        /// Falls back to the owner's first filter option when nothing is chosen. The build command
        /// reads the field, not this getter, so that default takes effect only once the getter has
        /// been read, for example by a binding.
        /// </summary>
        public FilterWheelType SelectedEmissionFilter
        {
            get 
            {
                if (_SelectedEmissionFilter == null && _Owner != null)
                {
                    _SelectedEmissionFilter = _Owner.FilterWheelOptions[0];
                }
                return _SelectedEmissionFilter; 
            }
            set
            {
                if(value != _SelectedEmissionFilter)
                {
                    _SelectedEmissionFilter = value;
                    OnPropertyChanged("SelectedEmissionFilter");
                }
            }
        }

        /// <summary>
        /// Each read builds a new collection from the owner's options and first clears the previous
        /// one. Anything still holding the old instance sees it emptied.
        /// </summary>
        public ObservableCollection<FilterWheelType> EmissionFilters
        {
            get 
            {
                if (_EmissionFilters != null)
                {
                    _EmissionFilters.Clear();
                    _EmissionFilters = null;
                }
                _EmissionFilters = new ObservableCollection<FilterWheelType>(Owner.FilterWheelOptions);
                return _EmissionFilters; 
            }
        }

        /// <summary>
        /// Falls back to the owner's first lighting option, with the same field-versus-getter
        /// caveat as SelectedEmissionFilter.
        /// </summary>
        public LightingType SelectedLightType
        {
            get 
            {
                if (_SelectedLightType == null && _Owner != null)
                {
                    _SelectedLightType = _Owner.LightingTypeOptions[0];
                }
                return _SelectedLightType; 
            }
            set
            {
                if (value != _SelectedLightType)
                {
                    _SelectedLightType = value;
                    OnPropertyChanged("SelectedLightType");
                }
            }
        }

        /// <summary>
        /// Rebuilt on every read, like EmissionFilters.
        /// </summary>
        public ObservableCollection<LightingType> LightingTypes
        {
            get 
            {
                if (_LightingTypes != null)
                {
                    _LightingTypes.Clear();
                    _LightingTypes = null;
                }
                _LightingTypes = new ObservableCollection<LightingType>(Owner.LightingTypeOptions);
                return _LightingTypes; 
            }
        }

        public bool IsBuildingFlatField
        {
            get { return _IsBuildingFlatField; }
            set
            {
                if (_IsBuildingFlatField != value)
                {
                    _IsBuildingFlatField = value;
                    OnPropertyChanged("IsBuildingFlatField");
                }
            }
        }

        public string BuildFlatFieldStatus
        {
            get { return _BuildFlatFieldStatus; }
            set
            {
                if(_BuildFlatFieldStatus != value)
                {
                    _BuildFlatFieldStatus = value;
                    OnPropertyChanged("BuildFlatFieldStatus");
                }
            }
        }

        public ICommand BuildFlatFieldCommand
        {
            get 
            {
                if(_BuildFlatFieldCommand == null)
                {
                    _BuildFlatFieldCommand = new RelayCommand(ExecuteBuildFlatFieldCommand, CanExecuteBuildFlatFieldCommand);
                }
                return _BuildFlatFieldCommand; 
            }
        }

        /// <summary>
        /// Does nothing unless both selection fields are set, which happens through the setters or
        /// through the getter defaults.
        /// </summary>
        protected void ExecuteBuildFlatFieldCommand(object parameter)
        {
            if (_SelectedEmissionFilter != null && _SelectedLightType != null)
            {
                bool filterFound = false;
                GelManApplication app = null;
                ImageChannelSettings channel = null;

                _IsChemiApplication = false;

                // The scan stops at the first channel whose filter and light both match by ==, in
                // the first matching application not named Custom. If that application is named
                // chemi (any letter case), the chemi flag is set.
                for (int i = 0; i < _Owner.Applications.Count; i++)
                {
                    app = _Owner.Applications[i];
                    if (app.Name != "Custom")
                    {
                        for (int j = 0; j < app.ImageChannels.Count; j++)
                        {
                            channel = app.ImageChannels[j];
                            if (_SelectedEmissionFilter == channel.SelectedEmissionFilter && _SelectedLightType == channel.SelectedLightType)
                            {
                                filterFound = true;
                                // Both branches break out of the loop; they differ only in setting
                                // the chemi flag.
                                if (!String.Equals(app.Name, "chemi", StringComparison.OrdinalIgnoreCase))
                                {
                                    break;
                                }
                                _IsChemiApplication = true;
                                break;
                            }
                        }
                        if (filterFound)
                        {
                            break;
                        }
                    }
                }
                
                string message = string.Empty;
                string title = string.Empty;

                if (!filterFound)
                {
                    message = "Did not find a matching application with the selected settings.\nPlease make sure an application with selected settings exist.";
                    title = "Matching application not found...";

                    MessageBox.Show(message, title, MessageBoxButton.OK, MessageBoxImage.Hand);

                    return;
                }

                message = "Please make sure the selected tray type is properly\nplaced in the system with a plain piece of white\nprinter paper on the tray.\n\nPress 'OK' button to proceed...";
                title = "Build flat field...";
                // Cancel is the default button, so dismissing the dialog ends the command.
                MessageBoxResult result = MessageBox.Show(message, title, MessageBoxButton.OKCancel, MessageBoxImage.Asterisk, MessageBoxResult.Cancel);

                if (result == MessageBoxResult.Cancel)
                    return;

                var masterLoc = Path.Combine(_Owner.CommonAppDataPath, "Masters");
                // For example, filter Position 3 and light Position 1 give Masters\Flat_3x1.tif
                // under the common app data path. The same "3x1" text is the FlatDictionary key.
                var flatFile = string.Format("Flat_{0}x{1}", _SelectedEmissionFilter.Position, _SelectedLightType.Position);
                flatFile = Path.Combine(masterLoc, flatFile + ".tif");

                if (File.Exists(flatFile))
                {
                    message = "The flat-field correction image already exist for the selected settings.\nWould you like to replaced the existing flat-field correction image?\n";
                    title = "File already exists...";
                    result = MessageBox.Show(message, title, MessageBoxButton.YesNo, MessageBoxImage.Exclamation);

                    if (result == MessageBoxResult.Cancel || result == MessageBoxResult.No)
                        return;

                    // On Yes, the old entry is removed from AllMasterFiles and FlatDictionary
                    // before the file itself is deleted.
                    string key = string.Format("{0}x{1}", _SelectedEmissionFilter.Position, _SelectedLightType.Position);
                    MasterFileViewModel master;
                    if (_Owner.MasterLibrary.FlatDictionary.TryGetValue(key, out master))
                        _Owner.MasterLibrary.AllMasterFiles.Remove(master);
                    _Owner.MasterLibrary.FlatDictionary.Remove(key);
                    File.Delete(flatFile);
                }

                BuildFlatFieldStatus = "Building flat-field correction image...";
                Thread.Sleep(100);

                _ImageChannel = new ImageChannelSettings();
                // Borrows the owner from the selected application's first channel, so a selected
                // application with at least one channel is required.
                _ImageChannel.Owner = _Owner.SelectedApplication.ImageChannels[0].Owner;
                _Dispatcher = _Owner.ImagingSystemHost.HostDispatcher;
                FilterWheelType filter = new FilterWheelType();
                // The new FilterWheelType is replaced at once, so filter is the selected filter
                // object itself.
                filter = _SelectedEmissionFilter;

                LightingType light = new LightingType();
                // For chemi, a new UV light at position 2 is used for the capture, while the file
                // name and key still use the selected light's position.
                if (_IsChemiApplication)
                {
                    light.Position = 2;
                    light.DisplayName = "UV";
                }
                else
                {
                    // Otherwise the channel shares the selected light object.
                    light = _SelectedLightType;
                }

                // The flat image is always captured unbinned.
                BinFactorType bin = new BinFactorType();
                bin.DisplayName = "1x1";
                bin.HorizontalBins = 1;
                bin.VerticalBins = 1;

                _ImageChannel.SelectedLightType = light;
                _ImageChannel.SelectedEmissionFilter = filter;
                _ImageChannel.SelectedBinFactorType = bin;
                _ImageChannel.IsAutoExposure = true;

                // The filter wheel is moved before either branch, so the white LED path also uses
                // the selected filter.
                ImagingSystemHelper.MoveFilterWheel(_ImageChannel, _Dispatcher);

                // Compares the light actually used, so the chemi UV substitute never takes this
                // path. IsBuildingFlatField is set before the capture starts so that Cancel is
                // enabled.
                if (light.DisplayName.Equals("white led", StringComparison.OrdinalIgnoreCase))
                {
                    _ImageChannel.IsAutoExposure = false;
                    IsBuildingFlatField = true;
                    CreateWhiteLEDFlatImage();
                    return;
                }

                // The lighting turned on here is turned off again in the auto-exposure completion
                // handler or in Cancel.
                ImagingSystemHelper.TurnOnSystemLighting(_ImageChannel, _Dispatcher);

                System.Collections.Generic.List<ImageChannelSettings> channels = new System.Collections.Generic.List<ImageChannelSettings>();
                channels.Add(_ImageChannel);

                _Owner.LogMessage("Start building flat-field correction image...");
                _Owner.LogMessage(string.Format("Emission Filter: {0}\n", _SelectedEmissionFilter.DisplayName));
                // Logs the selected light's name, which for chemi differs from the UV light
                // actually used.
                _Owner.LogMessage(string.Format("\nLighting Type: {0}", _SelectedLightType.DisplayName));

                // The list holds only _ImageChannel, so the exposure the command finds is read
                // back from it afterwards.
                _AutoExposureCommand = new AutoExposureCommand(_Owner.ImagingSystemHost.HostDispatcher, _Owner.Camera, channels);
                _AutoExposureCommand.Completed += new CommandCompletedHandler(_AutoExposureCommand_Completed);
                _Owner.ExecuteCommand(_AutoExposureCommand);

                // With this flag set, CanExecute disables Build and CancelFlatFieldCommand becomes
                // available.
                IsBuildingFlatField = true;
            }
        }

        /// <summary>
        /// Build is allowed only when both selection fields are set and no build is running.
        /// </summary>
        protected bool CanExecuteBuildFlatFieldCommand(object parameter)
        {
            bool canExecute = false;

            if (_SelectedEmissionFilter != null && _SelectedLightType != null && !_IsBuildingFlatField)
            {
                canExecute = true;
            }

            return canExecute;
        }
        
        public ICommand CancelFlatFieldCommand
        {
            get 
            {
                if(_CancelFlatFieldCommand == null)
                {
                    _CancelFlatFieldCommand = new RelayCommand(ExecuteCancelFlatFieldCommand, CanExecuteCancelFlatFieldCommand);
                }
                return _CancelFlatFieldCommand; 
            }
        }

        protected void ExecuteCancelFlatFieldCommand(object parameter)
        {
            // Clearing the flag first re-enables Build right away, whatever the commands then do.
            IsBuildingFlatField = false;
            if(_AutoExposureCommand != null)
            {
                // The handler is unsubscribed before Stop, so a stopped command does not go on to
                // start the capture step; the lighting it would turn off is turned off here.
                _AutoExposureCommand.Completed -= new CommandCompletedHandler(_AutoExposureCommand_Completed);
                _AutoExposureCommand.Stop();
                _AutoExposureCommand = null;
                ImagingSystemHelper.TurnOffAllSystemLighting(_ImageChannel, _Dispatcher);
            }
            if(_FlatfiedImageCaptureCommand != null)
            {
                // As with auto-exposure, the handler is detached before Stop, so the completion
                // handler does not run for this cancelled capture.
                _FlatfiedImageCaptureCommand.Completed -= new CommandCompletedHandler(FlatfiedImageCaptureCommand_Completed);
                _FlatfiedImageCaptureCommand.Stop();
                _FlatfiedImageCaptureCommand = null;
            }

            BuildFlatFieldStatus = "Build flat-field correction image cancelled...";
        }

        protected bool CanExecuteCancelFlatFieldCommand(object parameter)
        {
            return IsBuildingFlatField;
        }

        #endregion

        #region Private Methods...

        /// <summary>
        /// On an error or a cancel, this ends the build. On success, it starts the capture on the
        /// UI thread with the exposure found. In every case it then turns the lighting off and
        /// detaches, stops and drops the auto-exposure command.
        /// </summary>
        private void _AutoExposureCommand_Completed(BaseCommand sender, ExecutionState execState)
        {
            if (execState.Error != null)
            {
                MessageBox.Show(execState.Error.Message, "Auto-Exposure Error...");
                BuildFlatFieldStatus = "Build flat-field correction image failed...";
                IsBuildingFlatField = false;
            }
            else if (execState.Status == ExecutionState.ExecutionStatus.Cancelled)
            {
                BuildFlatFieldStatus = "Build flat-field correction image cancelled...";
                IsBuildingFlatField = false;
            }
            else if (execState.Error == null) // command completed execution.
            {
                Owner.ImagingSystemHost.InvokeOnUI(() =>
                {
                    var aeCmd = sender as AutoExposureCommand;
                    // Index 0 is _ImageChannel, the only channel passed in; its exposure time is
                    // what the capture below uses.
                    double expoTime = aeCmd.ImageChannels[0].ExposureTime;
                    _Owner.LogMessage(string.Format("\nAuto-Exposure Time: {0}", expoTime));
                    // Auto-exposure is turned off so the capture keeps the measured time, and the
                    // flash flag is false on this path.
                    _ImageChannel.IsAutoExposure = false;
                    _IsFlashLED = false;

                    BuildFlatFieldStatus = "Building flat-field correction image...";
                    string masterLocation = Path.Combine(_Owner.CommonAppDataPath, "Masters");                    

                    _FlatfiedImageCaptureCommand = new FlatfieldImageCaptureCommand(_Owner.ImagingSystemHost.HostDispatcher, _Owner.Camera, _ImageChannel, masterLocation, _IsChemiApplication, _IsFlashLED);
                    _FlatfiedImageCaptureCommand.Completed += new CommandCompletedHandler(FlatfiedImageCaptureCommand_Completed);
                    _Owner.ExecuteCommand(_FlatfiedImageCaptureCommand);
                });
            }

            ImagingSystemHelper.TurnOffAllSystemLighting(_ImageChannel, _Dispatcher);

            if (_AutoExposureCommand != null)
            {
                _AutoExposureCommand.Completed -= new CommandCompletedHandler(_AutoExposureCommand_Completed);
                _AutoExposureCommand.Stop();
                _AutoExposureCommand = null;
            }
        }

        /// <summary>
        /// Clears the building flag first, so Build is enabled again whatever the outcome. On
        /// success it reloads the master library on the UI thread before reporting completion.
        /// </summary>
        private void FlatfiedImageCaptureCommand_Completed(BaseCommand sender, ExecutionState execState)
        {
            IsBuildingFlatField = false;
            _IsFlashLED = false;
            if (execState.Error != null)
            {
                MessageBox.Show(execState.Error.Message, "Build flat-field correction image error...");
                BuildFlatFieldStatus = "Build flat-field correction image failed...";
            }
            else if (execState.Status == ExecutionState.ExecutionStatus.Cancelled)
            {
                BuildFlatFieldStatus = "Build flat-field corrrection image cancelled...";
            }
            else if (execState.Error == null)
            {
                Owner.ImagingSystemHost.InvokeOnUI(() =>
                {
                    _Owner.MasterLibrary.LoadLibraryInfo();
                    BuildFlatFieldStatus = "Build flat-field corrrection image completed...";
                });
            }

            // This overload takes the owner rather than the channel used elsewhere.
            ImagingSystemHelper.TurnOffAllSystemLighting(_Owner, _Owner.ImagingSystemHost.HostDispatcher);

            // Restores the selected light on the shared channel after the chemi UV substitution,
            // and clears the flag for the next run.
            if (_IsChemiApplication)
            {
                _ImageChannel.SelectedLightType = _SelectedLightType;
                _IsChemiApplication = false;
            }

            if (_FlatfiedImageCaptureCommand != null)
            {
                _FlatfiedImageCaptureCommand.Completed -= new CommandCompletedHandler(FlatfiedImageCaptureCommand_Completed);
                _FlatfiedImageCaptureCommand.Stop();
                _FlatfiedImageCaptureCommand = null;
            }
        }

        /// <summary>
        /// White LED path: the flash flag is set, and the exposure is forced to the camera minimum
        /// on both the channel and the camera. No lighting is turned on here and no auto-exposure
        /// runs; completion goes to the same handler as the other path.
        /// </summary>
        private void CreateWhiteLEDFlatImage()
        {
            _IsFlashLED = true;
            _ImageChannel.ExposureTime = Owner.Camera.MinExposureTime;
            _Owner.Camera.ExposureTime = Owner.Camera.MinExposureTime;
            
            _Owner.LogMessage(string.Format("\nExposure Time: {0}",_Owner.Camera.ExposureTime));
            BuildFlatFieldStatus = "Building flat-field correction image...";
            string masterLocation = Path.Combine(_Owner.CommonAppDataPath, "Masters");
            
            _FlatfiedImageCaptureCommand = new FlatfieldImageCaptureCommand(_Owner.ImagingSystemHost.HostDispatcher, _Owner.Camera, _ImageChannel, masterLocation, _IsChemiApplication, _IsFlashLED);
            _FlatfiedImageCaptureCommand.Completed += new CommandCompletedHandler(FlatfiedImageCaptureCommand_Completed);
            _Owner.ExecuteCommand(_FlatfiedImageCaptureCommand);
        }
        #endregion
    }
}
