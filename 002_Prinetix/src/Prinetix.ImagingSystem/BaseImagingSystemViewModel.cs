/*
 * Initialize must run first: it fills the settings, option lists, devices, master library and log
 * that the other members expose. It ends by handing the parsed configuration to
 * LoadConfigurationExtras for a derived class. ExecuteCommand and RunCommands share a queue and a
 * running flag under one lock, so at most one worker thread runs commands, in the order they were
 * queued. IsBusy stays true from the first queued command until that worker finds the queue empty.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.IO.Ports;
using System.Threading;
using System.Xml.XPath;
using Prinetix.CameraLib;
using Prinetix.CommandLib;
using Prinetix.WPF.Framework;
using Prinetix.WPF.Framework.Patterns;

namespace Prinetix.ImagingSystem
{
    /// <summary>
    /// State of the imaging cabinet shared by the view models: the settings read from the system
    /// configuration, the camera and controller board, the master library, the log, and the
    /// command runner that executes one command at a time on its own thread.
    /// </summary>
    public abstract class BaseImagingSystemViewModel : ViewModelBase
    {
        public const string SystemConfigFileName = "SystemConfig.xml";
        public const string FilterFileName = "Filter.xml";
        public const string LensFileName = "lens.xml";
        /// <summary>
        /// These files are copied from the Config folder next to the executable into the data
        /// folder when they are not already there.
        /// </summary>
        private static readonly string[] ShippedFiles = { SystemConfigFileName, FilterFileName, LensFileName };

        protected ICamera _Camera;
        protected ControllerBoard _ControlBoard;
        protected SerialPort _ControlBoardSerialPort;
        protected Rectangle[] _CropRect;
        protected Logger _Logger;
        protected int _RGBChannelIndex;
        protected ObservableCollection<BinFactorType> _BinFactorOptions = new ObservableCollection<BinFactorType>();
        protected ObservableCollection<FilterWheelType> _FilterWheelOptions = new ObservableCollection<FilterWheelType>();
        protected ObservableCollection<LightingType> _LightingTypeOptions = new ObservableCollection<LightingType>();
        protected ObservableCollection<TrayType> _TrayTypeOptions = new ObservableCollection<TrayType>();
        protected ObservableCollection<ApertureType> _ApertureTypeOptions = new ObservableCollection<ApertureType>();

        private string _CommonAppDataPath;
        private readonly CameraSettings _CameraSettings = new CameraSettings();
        private readonly LiveModeSettings _LiveModeSettings = new LiveModeSettings();
        private MasterLibrary _MasterLibrary;
        private bool _IsSimulationMode;
        private bool _IsStandAloneMode;
        private bool _HasControllerBoard;
        private double _SetpointTempDegC;
        private bool _IsConnected;
        private bool _IsLiveMode;
        private bool _IsBusy;
        private bool _IsAcquiring;
        private bool _IsCalculatingAutoExposure;
        private DateTime _CaptureStartTime;
        private double _EstimatedCaptureTime;
        /// <summary>
        /// The queue also serves as the lock object for itself, _CommandThreadRunning and the
        /// in-lock writes to _IsBusy.
        /// </summary>
        private readonly Queue<BaseCommand> _CommandQueue = new Queue<BaseCommand>();
        /// <summary>
        /// True from the moment a worker thread is started until that worker sees an empty queue.
        /// </summary>
        private bool _CommandThreadRunning;

        #region Initialization

        /// <summary>
        /// Makes the data folder (copying the shipped configuration files into it when missing),
        /// opens the log, reads the system configuration and Filter.xml, creates the camera,
        /// the controller board link and the master library, then hands the configuration to
        /// LoadConfigurationExtras.
        /// </summary>
        public void Initialize(string applicationName)
        {
            _CommonAppDataPath = new CommonApplicationData("Prinetix", applicationName, true).ApplicationFolderPath;
            // The log file sits in the data folder and is named after the application, such as
            // "<applicationName>.log".
            _Logger = new Logger(Path.Combine(_CommonAppDataPath, applicationName + ".log"));

            string shippedFolder = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Config");
            // Files are copied only when missing, so edited copies in the data folder are kept
            // across starts. A file missing from both places is skipped, and reading it below then
            // throws.
            foreach (string name in ShippedFiles)
            {
                string target = Path.Combine(_CommonAppDataPath, name);
                if (!File.Exists(target) && File.Exists(Path.Combine(shippedFolder, name)))
                    File.Copy(Path.Combine(shippedFolder, name), target);
            }

            // The /Config/System node must exist. GetAttribute returns an empty string for a
            // missing attribute, and bool.Parse or the Parse helpers then throw, so every
            // attribute read here is required.
            XPathNavigator nav = new XPathDocument(Path.Combine(_CommonAppDataPath, SystemConfigFileName)).CreateNavigator();
            XPathNavigator system = nav.SelectSingleNode("/Config/System");
            _IsSimulationMode = bool.Parse(system.GetAttribute("SimulationMode", ""));
            _IsStandAloneMode = bool.Parse(system.GetAttribute("StandAloneMode", ""));
            _HasControllerBoard = bool.Parse(system.GetAttribute("HasControllerBoard", ""));
            _SetpointTempDegC = ParseDouble(system.GetAttribute("SetpointTempDegC", ""));
            _RGBChannelIndex = ParseInt(system.GetAttribute("RGBChannelIndex", ""));

            XPathNavigator live = nav.SelectSingleNode("/Config/LiveMode");
            _LiveModeSettings.ExposureTime = ParseDouble(live.GetAttribute("ExposureTime", ""));
            _LiveModeSettings.VertAndHorzBins = ParseInt(live.GetAttribute("VertAndHorzBins", ""));

            // The options are appended in document order and the collections are not cleared
            // first. A configuration with no BinFactor elements leaves the list empty.
            foreach (XPathNavigator n in nav.Select("/Config/BinFactors/BinFactor"))
            {
                _BinFactorOptions.Add(new BinFactorType
                {
                    Position = ParseInt(n.GetAttribute("Position", "")),
                    DisplayName = n.GetAttribute("DisplayName", ""),
                    HorizontalBins = ParseInt(n.GetAttribute("HorizontalBins", "")),
                    VerticalBins = ParseInt(n.GetAttribute("VerticalBins", ""))
                });
            }
            foreach (XPathNavigator n in nav.Select("/Config/Lights/Light"))
                _LightingTypeOptions.Add(new LightingType { Position = ParseInt(n.GetAttribute("Position", "")), DisplayName = n.GetAttribute("DisplayName", "") });
            foreach (XPathNavigator n in nav.Select("/Config/Trays/Tray"))
                _TrayTypeOptions.Add(new TrayType { Position = ParseInt(n.GetAttribute("Position", "")), DisplayName = n.GetAttribute("DisplayName", "") });
            foreach (XPathNavigator n in nav.Select("/Config/Apertures/Aperture"))
            {
                _ApertureTypeOptions.Add(new ApertureType
                {
                    Position = ParseInt(n.GetAttribute("Position", "")),
                    DisplayName = n.GetAttribute("DisplayName", ""),
                    MotorPosition = ParseInt(n.GetAttribute("MotorPosition", ""))
                });
            }

            XPathNavigator filters = new XPathDocument(Path.Combine(_CommonAppDataPath, FilterFileName)).CreateNavigator();
            // "//Filter" matches Filter elements at any depth in Filter.xml.
            foreach (XPathNavigator n in filters.Select("//Filter"))
                _FilterWheelOptions.Add(new FilterWheelType { Position = ParseInt(n.GetAttribute("Position", "")), DisplayName = n.GetAttribute("DisplayName", "") });

            _ControlBoard = new ControllerBoard();
            _Camera = new SimulatedCamera(_ControlBoard);
            // The port is only configured here and is not opened. Port name and baud rate come
            // from the System attributes.
            _ControlBoardSerialPort = new SerialPort(system.GetAttribute("SerialPort", ""), ParseInt(system.GetAttribute("BaudRate", "")));
            // ReadLine and WriteLine on this port use a line feed as the line end.
            _ControlBoardSerialPort.NewLine = "\n";
            // Reads and writes throw TimeoutException after 1000 ms instead of blocking.
            _ControlBoardSerialPort.ReadTimeout = 1000;
            _ControlBoardSerialPort.WriteTimeout = 1000;

            // Master data lives in a "Masters" folder under the data folder, and its index is
            // loaded now.
            _MasterLibrary = new MasterLibrary(Path.Combine(_CommonAppDataPath, "Masters"));
            _MasterLibrary.LoadLibraryInfo();

            LogMessage(string.Format("{0} started (simulation: {1}, stand-alone: {2}, controller board: {3}).",
                applicationName, _IsSimulationMode, _IsStandAloneMode, _HasControllerBoard));

            // This call comes last so an override sees the devices, option lists and library
            // already set up. It gets the same navigator, so it can read further nodes of
            // SystemConfig.xml.
            LoadConfigurationExtras(nav);
        }

        /// <summary>
        /// Reads what the derived system needs from the system configuration.
        /// </summary>
        protected virtual void LoadConfigurationExtras(XPathNavigator xpathNav)
        {
        }

        private static int ParseInt(string s)
        {
            // Invariant culture keeps configuration numbers independent of the machine's locale.
            // Empty or malformed text throws FormatException.
            return int.Parse(s, CultureInfo.InvariantCulture);
        }

        private static double ParseDouble(string s)
        {
            // Like ParseInt, this reads "12.5" the same in every locale and throws on empty text.
            return double.Parse(s, CultureInfo.InvariantCulture);
        }

        #endregion

        #region Settings and devices

        public string CommonAppDataPath { get { return _CommonAppDataPath; } }
        public ICamera Camera { get { return _Camera; } }
        public ControllerBoard ControlBoard { get { return _ControlBoard; } }
        public SerialPort ControlBoardSerialPort { get { return _ControlBoardSerialPort; } }
        public CameraSettings CameraSettings { get { return _CameraSettings; } }
        public LiveModeSettings LiveModeSettings { get { return _LiveModeSettings; } }
        public MasterLibrary MasterLibrary { get { return _MasterLibrary; } }
        public Rectangle[] CropRect { get { return _CropRect; } }
        public bool IsSimulationMode { get { return _IsSimulationMode; } }
        public bool IsStandAloneMode { get { return _IsStandAloneMode; } }
        public bool HasControllerBoard { get { return _HasControllerBoard; } }
        public double SetpointTempDegC { get { return _SetpointTempDegC; } }

        public ObservableCollection<BinFactorType> BinFactorOptions { get { return _BinFactorOptions; } }
        public ObservableCollection<LightingType> LightingTypeOptions { get { return _LightingTypeOptions; } }
        public ObservableCollection<TrayType> TrayTypeOptions { get { return _TrayTypeOptions; } }
        public ObservableCollection<ApertureType> ApertureTypeOptions { get { return _ApertureTypeOptions; } }

        /// <summary>
        /// Of the option lists, only this one can be replaced, and replacing it raises a change so
        /// bindings pick up the new collection.
        /// </summary>
        public ObservableCollection<FilterWheelType> FilterWheelOptions
        {
            get { return _FilterWheelOptions; }
            set
            {
                _FilterWheelOptions = value;
                OnPropertyChanged("FilterWheelOptions");
            }
        }

        #endregion

        #region State

        public bool IsConnected
        {
            get { return _IsConnected; }
            internal set { _IsConnected = value; OnPropertyChanged("IsConnected"); }
        }

        public bool IsLiveMode
        {
            get { return _IsLiveMode; }
            set { _IsLiveMode = value; OnPropertyChanged("IsLiveMode"); }
        }

        /// <summary>
        /// True while a command runs or waits to run.
        /// </summary>
        public bool IsBusy
        {
            get { return _IsBusy; }
            // Only the command code below changes this value.
            private set { _IsBusy = value; OnPropertyChanged("IsBusy"); }
        }

        /// <summary>
        /// True while the camera exposes a frame of a capture.
        /// </summary>
        public bool IsAcquiring
        {
            get { return _IsAcquiring; }
            internal set { _IsAcquiring = value; OnPropertyChanged("IsAcquiring"); }
        }

        public bool IsCalculatingAutoExposure
        {
            get { return _IsCalculatingAutoExposure; }
            internal set { _IsCalculatingAutoExposure = value; OnPropertyChanged("IsCalculatingAutoExposure"); }
        }

        public DateTime CaptureStartTime
        {
            get { return _CaptureStartTime; }
            set { _CaptureStartTime = value; OnPropertyChanged("CaptureStartTime"); }
        }

        /// <summary>
        /// Seconds the current exposure is expected to take.
        /// </summary>
        public double EstimatedCaptureTime
        {
            get { return _EstimatedCaptureTime; }
            set { _EstimatedCaptureTime = value; OnPropertyChanged("EstimatedCaptureTime"); }
        }

        #endregion

        #region Commands

        /// <summary>
        /// Queues the command; queued commands run one after another on a background thread.
        /// </summary>
        public void ExecuteCommand(BaseCommand command)
        {
            // Owner is set before queuing, so the command can reach this system when it runs on
            // the worker thread.
            command.Owner = this;
            // Enqueuing and checking the flag under the same lock that the worker uses for its
            // empty check means a new command is either picked up by the running worker or causes
            // a new worker to start. It is never left in the queue with no worker.
            lock (_CommandQueue)
            {
                _CommandQueue.Enqueue(command);
                // The field is written inside the lock; the change is raised at the next step
                // outside it, and only when a new worker starts, because a running worker means
                // IsBusy is already true.
                _IsBusy = true;
                if (_CommandThreadRunning)
                    return;
                _CommandThreadRunning = true;
            }
            OnPropertyChanged("IsBusy");
            // A background thread does not keep the process alive when the application exits.
            var thread = new Thread(RunCommands);
            thread.IsBackground = true;
            thread.Name = "Imaging system commands";
            thread.Start();
        }

        private void RunCommands()
        {
            while (true)
            {
                BaseCommand command;
                lock (_CommandQueue)
                {
                    if (_CommandQueue.Count == 0)
                    {
                        _CommandThreadRunning = false;
                        _IsBusy = false;
                        break;
                    }
                    command = _CommandQueue.Dequeue();
                }
                // Run is called outside the lock, so other threads, or the command itself, can
                // queue more commands while it runs.
                command.Run();
                // After each command, these flags are cleared if the command left them set,
                // raising a change only when one of them was true.
                if (_IsAcquiring)
                    IsAcquiring = false;
                if (_IsCalculatingAutoExposure)
                    IsCalculatingAutoExposure = false;
            }
            // This change notification is raised on the worker thread.
            OnPropertyChanged("IsBusy");
        }

        #endregion

        #region Log

        public void LogMessage(string message)
        {
            _Logger.LogMessage(message);
        }

        public void LogException(string message, Exception ex)
        {
            // Appending the exception uses its ToString, so the log gets its type, message and
            // stack trace.
            _Logger.LogMessage(message + Environment.NewLine + ex);
        }

        public void BackUpLogFile()
        {
            _Logger.BackUp();
        }

        #endregion
    }
}
