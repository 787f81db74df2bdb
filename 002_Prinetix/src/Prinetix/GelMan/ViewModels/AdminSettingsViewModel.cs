/*
 * Runs the admin settings page: it shows the signed-in user's name and level, and drives camera
 * and filter-wheel maintenance tasks. Clearing the residual bulk image runs ClearRBI on its own
 * background thread. That thread turns system, fan and camera TEC cooling off, waits for the
 * sensor to warm to 10 °C, turns cooling back on, and waits for the applied cooling power to drop
 * below 0.9 within 180 s. Filter-wheel homing polls the wheel position in place. Diagnostics run
 * as an owner command whose completion handler reports the result. ShowClearRBIControl,
 * _IsFilterWheelHoming and _IsFilterWheelDiagnosticsCommand are the shared state that enable or
 * disable the commands.
 */
using System;
using System.Linq;
using System.Threading;
using System.Windows.Input;

using SELVEZA.Image;

using Prinetix.WPF.Framework.Patterns;
using Prinetix.ImagingSystem;
using Prinetix.CommandLib;
using Prinetix.CameraLib;
using System.Windows;

namespace Prinetix.GelMan.ViewModels
{
    /// <summary>
    /// Nearly every member goes through Owner, so the instance must be built with the constructor
    /// that takes a GelManSystemViewModel; the parameterless constructor leaves the owner null.
    /// </summary>
    public class AdminSettingsViewModel : ViewModelBase
    {
        #region Members
        private GelManSystemViewModel _owner = null;
        private UserProfileViewModel _loggedInUserProfile;

        /// <summary>
        /// Holds the most recently issued TEC on/off command; each TurnOn/TurnOff call replaces it.
        /// </summary>
        private SetTemperatureCommand _SetTemperatureCommand = null;

        bool _ShowClearRBIControl = false;
        bool _IsFilterWheelHoming = false;

        private RelayCommand _ClearRBICommand;
        private RelayCommand _CancelClearRBICommand;
        private RelayCommand _FilterWheelHomeCommand;

        /// <summary>
        /// Worker running ClearRBI; the cancel command and ClearRBI itself abort it through this
        /// field.
        /// </summary>
        Thread _ClearRBIWindowThread = null;

        /// <summary>
        /// Non-null only while a diagnostics run is pending; the completion handler clears it, so a
        /// later cancel does nothing.
        /// </summary>
        private FilterWheelDiagnosticsCommand _FilterWheelDiagnosticsCommand;

        private RelayCommand _FilterWheelDiagCommand;
        private RelayCommand _FilterDiagCancelCommand;

        private bool _IsFilterWheelDiag;

        private string _UserName;
        private string _permission;

        private string _FilterWheelDiagStatus = String.Empty;
        #endregion

        #region Construction and Initialisation

        /// <summary>
        /// Constructor - defer reference setting until we can pass the parameter through...
        /// </summary>
        public AdminSettingsViewModel()
        {
        }

        /// <summary>
        /// Constructor - sets the owner of this view model.
        /// </summary>
        public AdminSettingsViewModel(GelManSystemViewModel owner)
        {
            this._owner = owner;
        }
        #endregion

        #region Public Properties

        /// <summary>
        /// Gets the session user profile.
        /// </summary>
        public UserProfileViewModel LoggedInUserProfile
        {
            get
            {
                return _loggedInUserProfile;
            }
            set
            {
                // The value is read straight away, so a null profile would throw here; the name
                // and level strings are refreshed on every assignment.
                _loggedInUserProfile = value;
                UserName = _loggedInUserProfile.FullName;
                UserPermission = _loggedInUserProfile.UserLevel.ToString() ;
                OnPropertyChanged("LoggedInUserProfile");
            }
        }

        /// <summary>
        /// Gets the logged in user
        /// </summary>
        public string UserName
        {
            get
            {
                return _UserName;
            }
            set
            {
                _UserName = value;
                OnPropertyChanged("UserName");
            }
        }

        /// <summary>
        /// Gets the logged in user's permissions
        /// </summary>
        public string UserPermission
        {
            get
            {
                return _permission;
            }
            set
            {
                _permission = value;
                OnPropertyChanged("UserPermission");
            }
        }

        /// <summary>
        /// Gets the version string
        /// </summary>
        public string VersionString
        {
            get
            {
                // Reads through Owner, so it fails if the owner was never set.
                return Owner.VersionString;
            }
        }

        /// <summary>
        /// Gets the owner(GelManSystem) of this view model 
        /// </summary>
        public GelManSystemViewModel Owner
        {
            get
            {
                return _owner;
            }
        }

        /// <summary>
        /// Raises change notification only on a real change; it is what enables and disables
        /// ClearRBICommand, and the view presumably shows the clear-RBI panel from it.
        /// </summary>
        public bool ShowClearRBIControl
        {
            get { return _ShowClearRBIControl; }
            set
            {
                if (_ShowClearRBIControl != value)
                {
                    _ShowClearRBIControl = value;
                    OnPropertyChanged("ShowClearRBIControl");
                }
            }
        }

        public bool IsFilterWheelDiag
        {
            get
            {
                return _IsFilterWheelDiag;
            }

            set
            {
                _IsFilterWheelDiag = value;
                OnPropertyChanged("IsFilterWheelDiag");
            }
        }

        public string FilterWheelDiagStatus
        {
            get { return _FilterWheelDiagStatus; }
            set
            {
                _FilterWheelDiagStatus = value;
                OnPropertyChanged("FilterWheelDiagStatus");
            }
        }
        #endregion

        #region Commands

        /// <summary>
        /// Starts clearing the residual bulk image of the camera sensor
        /// </summary>
        public ICommand ClearRBICommand
        {
            get
            {
                if (_ClearRBICommand == null)
                {
                    // Created lazily so that every binding shares one command instance.
                    _ClearRBICommand = new RelayCommand(ExecuteClearRBICommand, CanExecuteClearRBICommand);
                }
                return _ClearRBICommand;
            }
        }

        protected void ExecuteClearRBICommand(Object Parameter)
        {
            // In simulation mode there is no camera to warm or cool, so the command silently does
            // nothing.
            if (Owner.IsSimulationMode == true)
            {
                return;
            }

            if (_ShowClearRBIControl != true)
            {
                // Showing the control first also disables the command through
                // CanExecuteClearRBICommand, so a second worker cannot be started while one runs.
                ShowClearRBIControl = true;
            }

            this._ClearRBIWindowThread = new Thread(new ThreadStart(ClearRBI));
            // STA apartment and IsBackground are set before Start, as they must be; background
            // means an unfinished clear does not keep the process alive on exit.
            this._ClearRBIWindowThread.SetApartmentState(ApartmentState.STA);
            this._ClearRBIWindowThread.IsBackground = true;
            this._ClearRBIWindowThread.Start();
        }

        /// <summary>
        /// Enabled only while no clear-RBI run is showing its control.
        /// </summary>
        protected bool CanExecuteClearRBICommand(Object parameter)
        {
            if (ShowClearRBIControl != true)
            {
                return true;
            }
            return false;
        }

        public ICommand CancelClearRBICommand
        {
            get
            {
                if (_CancelClearRBICommand == null)
                {
                    _CancelClearRBICommand = new RelayCommand(ExecuteCancelClearRBICommand, CanExecuteCancelClearRBICommand);
                }
                return _CancelClearRBICommand;
            }
        }

        /// <summary>
        /// Hides the control, kills the worker mid-wait, then re-enables cooling because ClearRBI
        /// turns cooling off as its first step.
        /// </summary>
        protected void ExecuteCancelClearRBICommand(Object Parameter)
        {
            this.ShowClearRBIControl = false;
            this._ClearRBIWindowThread.Abort();
            TurnOnSystemCooling();
        }

        protected bool CanExecuteCancelClearRBICommand(Object parameter)
        {
            return true;
        }

        public ICommand FilterWheelHomeCommand
        {
            get 
            {
                if (_FilterWheelHomeCommand == null)
                {
                    _FilterWheelHomeCommand = new RelayCommand(ExecuteFilterWheelHomeCommand, CanExecuteFilterWheelHomeCommand);
                }
                return _FilterWheelHomeCommand;
            }
        }

        protected void ExecuteFilterWheelHomeCommand(Object Parameter)
        {
            // Hardware is only touched when neither simulation nor stand-alone mode is active;
            // otherwise the command does nothing and shows no message.
            if ((Owner.IsSimulationMode != true) &&
                (Owner.IsStandAloneMode != true))
            {
                // Raised for the duration of the move so CanExecuteFilterWheelHomeCommand reports
                // false while it runs.
                _IsFilterWheelHoming = true;
                ImagingSystemHelper.MoveFilterWheelToHomePosition(Owner, Owner.ImagingSystemHost.HostDispatcher);

                int pos = -1;
                // Polls up to 24 times at 500 ms, so the calling thread is blocked for at most
                // about 12 s; the loop stops early on the first reading of 6 or 0.
                for (int i = 0; i < 24; i++)
                {
                    System.Threading.Thread.Sleep(500);
                    pos = ImagingSystemHelper.GetFilterWheelPosition(Owner, Owner.ImagingSystemHost.HostDispatcher);
                    // Either value counts as the home position; any other reading, including the
                    // initial -1, counts as a failure when the message is chosen below.
                    if ((pos == 6) || (pos == 0))
                    {
                        break; // found a good response
                    }
                }

                // The message tells of completion only when one of the accepted positions was
                // reached within the polling window.
                _IsFilterWheelHoming = false;
                string msgCaption = "Filter Wheel...";
                string msgText = "Moving the filter wheel to the home position completed.";
                if ((pos != 6) && (pos != 0))
                {
                    msgText = "The filter wheel did not report the home position.";
                }
                MessageBox.Show(msgText, msgCaption, MessageBoxButton.OK, MessageBoxImage.Asterisk);

            }
        }

        protected bool CanExecuteFilterWheelHomeCommand(Object parameter)
        {
            if (_IsFilterWheelHoming != true)
            {
                return true;
            }
            return false;
        }

        public ICommand FilterWheelDiagCommand
        {
            get 
            {
                if (_FilterWheelDiagCommand == null)
                {
                    // No CanExecute delegate, so the button stays enabled even while a run is in
                    // progress.
                    _FilterWheelDiagCommand = new RelayCommand(ExecuteFilterWheelDiagCommand, null);
                }
                return _FilterWheelDiagCommand;
            }
        }

        protected void ExecuteFilterWheelDiagCommand(Object Parameter)
        {
            // As with homing, simulation and stand-alone modes skip the run entirely.
            if ((Owner.IsSimulationMode != true) &&
                (Owner.IsStandAloneMode != true))
            {
                FilterWheelDiagStatus = "Status: Filter wheel diagnostics in progress...";
                _FilterWheelDiagnosticsCommand = new FilterWheelDiagnosticsCommand(_owner, _owner.ImagingSystemHost.HostDispatcher);
                // The handler is attached before the command is executed so a quick completion is
                // not missed.
                _FilterWheelDiagnosticsCommand.Completed += new Prinetix.CommandLib.CommandCompletedHandler(FilterWheelDiagnosticsCommand_Completed);
                _owner.ExecuteCommand(_FilterWheelDiagnosticsCommand);

                // Raised after execution has been handed to the owner; the completion handler
                // lowers it again.
                IsFilterWheelDiag = true;
            } 
        }
        
        public ICommand FilterDiagCancelCommand
        {
            get
            {
                if (_FilterDiagCancelCommand == null)
                {
                    _FilterDiagCancelCommand = new RelayCommand(ExecuteFilterDiagCancelCommand, null);
                }
                return _FilterDiagCancelCommand;
            }
        }

        protected void ExecuteFilterDiagCancelCommand(Object Parameter)
        {
            // Stop is only sent when a run is pending, that is, before the completion handler has
            // cleared the field.
            if (_owner.IsSimulationMode != true && 
                _owner.IsStandAloneMode != true && 
                _FilterWheelDiagnosticsCommand != null)
            {
                _FilterWheelDiagnosticsCommand.Stop();
            }
        }
        
        #endregion

        #region Command Handlers

        private void FilterWheelDiagnosticsCommand_Completed(Prinetix.CommandLib.BaseCommand sender, Prinetix.CommandLib.ExecutionState execState)
        {
            // Completion can arrive on a worker thread, so the handler re-posts itself to the host
            // dispatcher with the same arguments and returns; the second call runs the status
            // logic on the dispatcher thread.
            if (_owner.ImagingSystemHost.HostDispatcher.Thread != System.Threading.Thread.CurrentThread)
            {
                _owner.ImagingSystemHost.HostDispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal,
                                                                    new CommandCompletedHandler(FilterWheelDiagnosticsCommand_Completed), sender, execState);
                return;
            }

            // An error takes priority over a cancelled status; only a run with neither is judged
            // PASSED or FAILED.
            if (execState.Error != null)
            {
                FilterWheelDiagStatus = "Status: Filter wheel diagnostics error...";
            }
            else if (execState.Status == ExecutionState.ExecutionStatus.Cancelled)
            {
                FilterWheelDiagStatus = "Status: Filter wheel diagnostics cancelled...";
            }
            else if (execState.Error == null)
            {
                FilterWheelDiagnosticsCommand cmd = sender as FilterWheelDiagnosticsCommand;

                // Both rotation directions must succeed for PASSED; one failing direction is
                // enough for FAILED.
                if (cmd.IsCWDiagSuccessful == false || cmd.IsCCWDiagSuccessful == false)
                    FilterWheelDiagStatus = "Status: Filter wheel diagnostics completed: FAILED!";
                else
                {
                    FilterWheelDiagStatus = "Status: Filter wheel diagnostics completed: PASSED!";
                }
            }

            if (_FilterWheelDiagnosticsCommand != null)
            {
                // Removing a fresh delegate works because delegate equality compares target and
                // method, so this detaches the handler added at start.
                _FilterWheelDiagnosticsCommand.Completed -= new CommandCompletedHandler(FilterWheelDiagnosticsCommand_Completed);
                _FilterWheelDiagnosticsCommand = null;
            }

            IsFilterWheelDiag = false;

        }
        #endregion

        #region Public Methods

        /// <summary>
        /// Runs on the worker thread started by ExecuteClearRBICommand and ends by aborting that
        /// same thread, so the code after each Abort call is not reached. Each temperature query
        /// reports regulation state, measured and setpoint temperature, and applied power into the
        /// locals below.
        /// </summary>
        public void ClearRBI()
        {
            bool isRegulationEnabled = false;
            double setpointTempDegC = 0.0;
            double measuredTempDegC = 0.0;
            double percentPowerApplied = 0.0;

            // Both wait loops poll every 3 seconds.
            TimeSpan idle = TimeSpan.FromSeconds(3);
            DateTime startTime = DateTime.Now;

            //Step1: Turn Off Cooling System
            TurnOffSystemCooling();

            //Wait until at least 10C
            while (true)
            {
                this.Owner.Camera.QueryTemperatureStatus(out isRegulationEnabled, out measuredTempDegC, out setpointTempDegC, out percentPowerApplied);
                // It keeps polling for as long as the reading stays below 10 °C; the first reading
                // at or above 10 °C moves on to restarting the cooling.
                if (measuredTempDegC < 10.0)
                {
                    Thread.Sleep(idle);
                }
                else if (measuredTempDegC >= 10.0)
                {
                    break;
                }
            }

            //Step3: Turn On Cooling System
            TurnOnSystemCooling();
            startTime = DateTime.Now;

            //Wait until the applied cooling power drops below 0.9
            while (true)
            {
                this.Owner.Camera.QueryTemperatureStatus(out isRegulationEnabled, out measuredTempDegC, out setpointTempDegC, out percentPowerApplied);
                // Power still at 0.9 or above means the cooler is still working hard; if that
                // lasts more than 180 s, the control is hidden and the thread ends without cooling
                // being altered further.
                if (percentPowerApplied >= 0.9)
                {
                    // The 180 s limit is measured from startTime, which is set again once cooling
                    // is turned back on, so time spent warming up does not count against it.
                    if ((DateTime.Now - startTime).TotalMilliseconds > 180000) // 180 seconds
                    {
                        ShowClearRBIControl = false;
                        _ClearRBIWindowThread.Abort();
                        return;
                    }
                    else
                    {
                        Thread.Sleep(idle); 
                    }                    
                }
                else if (percentPowerApplied < 0.9)
                {
                    break;
                }
            }

            // Normal exit once power has dropped below 0.9: the control is hidden, which
            // re-enables ClearRBICommand, then the worker aborts itself.
            ShowClearRBIControl = false;
            _ClearRBIWindowThread.Abort();
            return;
        }

        public void PopulateUserSettingsForm()
        {
            // Copies the signed-in profile into the owner's user-settings form. It needs
            // LoggedInUserProfile to be set first.
            this.Owner.UserSettings.Username = this.LoggedInUserProfile.UserName;
            this.Owner.UserSettings.UserFullName = this.LoggedInUserProfile.FullName;
            // The stored password is passed through EncryptDecrypt.DecryptString before it is put
            // in the form.
            this.Owner.UserSettings.UserPassword = EncryptDecrypt.DecryptString(this.LoggedInUserProfile.Password,true); //decrypt the password 
            this.Owner.UserSettings.UserEmail = this.LoggedInUserProfile.Email;           
            this.Owner.UserSettings.UserProfileImage = this.LoggedInUserProfile.ProfileImage;
            this.Owner.UserSettings.UserCapturedImagePath = this.LoggedInUserProfile.CapturedImgPath;
            this.Owner.UserSettings.UserAutoSavePrefix = this.LoggedInUserProfile.UserAutoSavePrefix;
            this.Owner.UserSettings.IsAutoSaveEnabled = this.LoggedInUserProfile.IsAutoSaveEnabled;

            // Only the enabled case sets the label; when auto save is off the label keeps whatever
            // text it already had.
            if (this.Owner.UserSettings.IsAutoSaveEnabled)
            {
                this.Owner.UserSettings.AutoSaveButtonLabel = "Disable Auto Save";
            }
        }

        #endregion

        #region Support Methods

        /// <summary>
        /// Order: system fan, camera fan, then a TEC-on command at the owner's setpoint. The 1 s
        /// sleep gives the hardware time to act before the caller goes on, which in ClearRBI is the
        /// power polling.
        /// </summary>
        private void TurnOnSystemCooling()
        {
            ImagingSystemHelper.TurnOnSystemFan(this.Owner, this.Owner.ImagingSystemHost.HostDispatcher);
            TurnOnCameraFan();
            //camera TEC ON
            this._SetTemperatureCommand = new SetTemperatureCommand(this.Owner.Camera, true, Owner.SetpointTempDegC);
            // Each issued command gets its own subscription, which SetTemperatureCommand_Completed
            // removes from the sender.
            _SetTemperatureCommand.Completed += new Prinetix.CommandLib.CommandCompletedHandler(SetTemperatureCommand_Completed);
            this.Owner.ExecuteCommand(this._SetTemperatureCommand);
            Thread.Sleep(1000);
        }

        /// <summary>
        /// Mirror of TurnOnSystemCooling with the fans off and the TEC command's enable flag false,
        /// so the sensor can warm up.
        /// </summary>
        private void TurnOffSystemCooling()
        {
            ImagingSystemHelper.TurnOffSystemFan(this.Owner, this.Owner.ImagingSystemHost.HostDispatcher);
            TurnOffCameraFan();
            //camera TEC OFF
            this._SetTemperatureCommand = new SetTemperatureCommand(this.Owner.Camera, false, Owner.SetpointTempDegC);
            this._SetTemperatureCommand.Completed += new Prinetix.CommandLib.CommandCompletedHandler(SetTemperatureCommand_Completed);
            this.Owner.ExecuteCommand(this._SetTemperatureCommand);
            Thread.Sleep(1000);
        }

        /// <summary>
        /// The fan setting is sent only if querying the command status succeeds; on a query error
        /// the fan is left unchanged and nothing is reported.
        /// </summary>
        private void TurnOnCameraFan()
        {
            CameraError err;
            MiscellaneousControlParams mcp = new MiscellaneousControlParams();
            QueryCommandStatusParams qcsp = new QueryCommandStatusParams();
            QueryCommandStatusResults qcsr = new QueryCommandStatusResults();

            // get the current state from the camera
            qcsp.command = (ushort)CameraCommand.SBIG_MISCELLANEOUS_CONTROL;
            err = SBIGUniversalDriver.DriverCommand(CameraCommand.QUERY_COMMAND_STATUS, qcsp, typeof(QueryCommandStatusResults));

            if (err == CameraError.CE_NO_ERROR)
            {
                qcsr = (QueryCommandStatusResults)SBIGUniversalDriver.CommandResults;

                // turn on the cooling fan
                mcp.fanEnable = 1;
                // Shutter command 0 and LED state 1 are sent with the fan setting;
                // TurnOffCameraFan sends the same values and differs only in fanEnable.
                mcp.shutterCommand = 0;
                mcp.ledState = 1;
                // set up cooling
                err = SBIGUniversalDriver.DriverCommand(CameraCommand.SBIG_MISCELLANEOUS_CONTROL, mcp, null);
            }
        }

        private void TurnOffCameraFan()
        {
            CameraError err;
            MiscellaneousControlParams mcp = new MiscellaneousControlParams();
            QueryCommandStatusParams qcsp = new QueryCommandStatusParams();
            QueryCommandStatusResults qcsr = new QueryCommandStatusResults();

            // get the current state from the camera
            qcsp.command = (ushort)CameraCommand.SBIG_MISCELLANEOUS_CONTROL;
            err = SBIGUniversalDriver.DriverCommand(CameraCommand.QUERY_COMMAND_STATUS, qcsp, typeof(QueryCommandStatusResults));

            if (err == CameraError.CE_NO_ERROR)
            {
                qcsr = (QueryCommandStatusResults)SBIGUniversalDriver.CommandResults;

                // turn off the cooling fan
                mcp.fanEnable = 0;
                mcp.shutterCommand = 0;
                mcp.ledState = 1;
                // set up cooling
                err = SBIGUniversalDriver.DriverCommand(CameraCommand.SBIG_MISCELLANEOUS_CONTROL, mcp, null);
            }
        }
        #endregion

        #region Command Handlers
        /// <summary>
        /// Runs its body on the UI thread because it shows message boxes and updates bound camera
        /// settings.
        /// </summary>
        private void SetTemperatureCommand_Completed(BaseCommand sender, ExecutionState execState)
        {
            Owner.ImagingSystemHost.InvokeOnUI(() =>
            {
                // clean up
                SetTemperatureCommand cmd = (SetTemperatureCommand)sender;
                // Detaching from the sender instead of the field means the right command is
                // cleaned up even after the field has moved on to a newer one.
                cmd.Completed -= new Prinetix.CommandLib.CommandCompletedHandler(SetTemperatureCommand_Completed);

                if (execState.Error != null)
                {
                    string caption = "Error setting camera temperature";
                    string messageBoxText = execState.Error.ToString();
                    MessageBox.Show(messageBoxText, caption, MessageBoxButton.OK, MessageBoxImage.Error);
                }
                else
                {
                    Owner.CameraSettings.IsTempControlEnabled = cmd.IsTempRegulationEnabled;
                    Owner.CameraSettings.SetpointTempDegC = cmd.SetpointTempDegC;
                    Owner.CameraSettings.MeasuredTempDegC = cmd.MeasuredTempDegC;
                    // The command reports power as a fraction, scaled here to a percentage for
                    // display, for example 0.45 becomes 45.0.
                    Owner.CameraSettings.PercentAppliedPowerToTE = 100.0 * cmd.PercentPowerApplied;

                }
            });
        }
        #endregion
    }
}
