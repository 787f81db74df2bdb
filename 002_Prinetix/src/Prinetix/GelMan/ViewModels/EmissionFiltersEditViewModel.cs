/*
 * Edits the display names of the emission filters on a cloned working copy. On save it pushes the
 * edited filters into the owner, into every application's selected image channel and into
 * Filter.xml. Initialize must run before the list is shown, because it fills the working copy;
 * until a save, the owner's filters keep their old names. Picking a filter in the list moves the
 * physical filter wheel to it but leaves the channel's own selection as it was. A rename sets the
 * changed flag, and that flag is the only thing that enables save.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Input;
using System.Windows.Threading;
using System.IO;
using System.Xml;

using Prinetix.ImagingSystem;
using Prinetix.WPF.Framework;
using Prinetix.WPF.Framework.Patterns;

namespace Prinetix.GelMan.ViewModels
{
    public class EmissionFiltersEditViewModel : ViewModelBase
    {
        #region Member variables
        private GelManSystemViewModel _Owner;

        /// <summary>
        /// Starts as an empty filter so DisplayName can be read before any selection is made.
        /// </summary>
        private FilterWheelType _SelectedEmissionFilter = new FilterWheelType();
        private string _DisplayName = string.Empty;

        /// <summary>
        /// Set by a rename and cleared at the end of a save; it alone decides whether save can run.
        /// </summary>
        private bool _IsFilterChanged;

        /// <summary>
        /// Holds the cloned filters being edited; the owner gets them only when save copies them
        /// over.
        /// </summary>
        private ObservableCollection<FilterWheelType> _EmissionFiltersWorkingCopy = new ObservableCollection<FilterWheelType>();
        private ObservableCollection<FilterWheelType> _EmissionFilters = new ObservableCollection<FilterWheelType>();

        private RelayCommand _SaveChangesCommand;

        /// <summary>
        /// Keeps the channel's real selection while the wheel is moved to the chosen filter, so
        /// that selection can be put back.
        /// </summary>
        private FilterWheelType lastSelectedEmissionFilter;

        #endregion

        public EmissionFiltersEditViewModel(GelManSystemViewModel owner)
        {
            _Owner = owner;
        }

        public EmissionFiltersEditViewModel()
        {
        }

        public GelManSystemViewModel Owner
        {
            get { return _Owner; }
        }

        public ObservableCollection<FilterWheelType> EmissionFilters
        {
            get
            {
                // Every read returns a new collection over the working copy's items. The
                // instances, and any rename made on them, are therefore shared with the working
                // copy.
                if (_EmissionFilters != null)
                {
                    _EmissionFilters = null;
                }

                _EmissionFilters =
                    new ObservableCollection<FilterWheelType>(_EmissionFiltersWorkingCopy);

                return _EmissionFilters;
            }
            set
            {
                if (_EmissionFilters != value)
                {
                    _EmissionFilters = value;
                    OnPropertyChanged("EmissionFilters");
                }
            }
        }

        public FilterWheelType SelectedEmissionFilter
        {
            get { return _SelectedEmissionFilter; }
            set
            {
                if (value != _SelectedEmissionFilter)
                {
                    _SelectedEmissionFilter = value;
                    // A new selection is not an edit: only the cached name and the text follow it.
                    _DisplayName = _SelectedEmissionFilter.DisplayName;
                    OnPropertyChanged("DisplayName");

                    // The wheel helper moves to the channel's selected filter. The choice is
                    // swapped into the channel for the move, and the previous selection is
                    // restored after the call.
                    lastSelectedEmissionFilter = _Owner.SelectedApplication.SelectedImageChannel.SelectedEmissionFilter;
                    _Owner.SelectedApplication.SelectedImageChannel.SelectedEmissionFilter = value;

                    ImageChannelSettings imgChannel = _Owner.SelectedApplication.SelectedImageChannel;
                    Dispatcher uiDispatcher = _Owner.ImagingSystemHost.HostDispatcher;
                    ImagingSystemHelper.MoveFilterWheel(imgChannel, uiDispatcher);


                    _Owner.SelectedApplication.SelectedImageChannel.SelectedEmissionFilter = lastSelectedEmissionFilter;

                    OnPropertyChanged("SelectedEmissionFilter");
                }
            }
        }

        /// <summary>
        /// Reads the name from the selected filter and compares against the cached field.
        /// </summary>
        public string DisplayName
        {
            get { return _SelectedEmissionFilter.DisplayName; }
            set
            {
                // The check compares the raw text with the trimmed cache. For example, "GFP "
                // against a cached "GFP" counts as a change and sets the changed flag, yet the
                // stored name stays "GFP".
                if (value != _DisplayName)
                {
                    _DisplayName = value.Trim();
                    OnPropertyChanged("DisplayName");

                    // The trimmed value is stored on the filter; the working copy is rebuilt
                    // from the same instances, which carry the new name.
                    _SelectedEmissionFilter.DisplayName = _DisplayName;
                    _EmissionFiltersWorkingCopy = new ObservableCollection<FilterWheelType>(_EmissionFilters);
                    OnPropertyChanged("EmissionFilters");
                    _IsFilterChanged = true;
                }
            }
        }

        public void Initialize()
        {
            // Each item is cloned, so renames made here do not reach the owner's filters until
            // save.
            _EmissionFiltersWorkingCopy = DeepCopy(Owner.FilterWheelOptions);
        }

        private static ObservableCollection<FilterWheelType> DeepCopy(ObservableCollection<FilterWheelType> list)
        {
            ObservableCollection<FilterWheelType> listDeepCopy = new ObservableCollection<FilterWheelType>();

            foreach (FilterWheelType item in list)
                listDeepCopy.Add((FilterWheelType)item.Clone());


            return listDeepCopy;
        }

        #region Membmer commands
        public ICommand SaveChangesCommand
        {
            get
            {
                if (_SaveChangesCommand == null)
                {
                    _SaveChangesCommand = new RelayCommand(
                        param => this.ExecuteSaveChangesCommand(param),
                        param => this.CanExecuteSaveChangesCommand(param));
                }

                return _SaveChangesCommand;
            }
        }

        #endregion

        #region ICommand Implementation
        protected void ExecuteSaveChangesCommand(object parameter)
        {
            // From here the cloned filters are the owner's options, and every channel below is
            // given these same instances.
            _Owner.FilterWheelOptions = null;
            _Owner.FilterWheelOptions = new ObservableCollection<FilterWheelType>(_EmissionFiltersWorkingCopy);

            List<FilterWheelType> emissionFilterList = new List<FilterWheelType>();
            foreach (FilterWheelType item in _Owner.FilterWheelOptions)
            {
                emissionFilterList.Add(item);
            }

            int iPosition;

            // The selected filter's position is used to find the matching new instance, so the
            // selection keeps its filter but picks up the edited name. If no position matches, the
            // old instance stays selected.
            iPosition = _Owner.SelectedApplication.SelectedImageChannel.SelectedEmissionFilter.Position;

            _Owner.SelectedApplication.SelectedImageChannel.EmissionFilters = emissionFilterList;

            foreach(FilterWheelType type in _Owner.SelectedApplication.SelectedImageChannel.EmissionFilters)
            {
                if(type.Position == iPosition)
                {
                    _Owner.SelectedApplication.SelectedImageChannel.SelectedEmissionFilter = type;
                    break;
                }
            }


            // Each application gets its own list over the same filter instances. A null selection
            // stays null; any other selection is mapped by position against the selected
            // application's list.
            for (int ii = 0; ii < _Owner.Applications.Count; ii++)
            {
                _Owner.Applications[ii].SelectedImageChannel.EmissionFilters = new List<FilterWheelType>(emissionFilterList);

                if(_Owner.Applications[ii].SelectedImageChannel.SelectedEmissionFilter != null)
                {
                    iPosition = _Owner.Applications[ii].SelectedImageChannel.SelectedEmissionFilter.Position;

                    foreach (FilterWheelType type in _Owner.SelectedApplication.SelectedImageChannel.EmissionFilters)
                    {
                        if (type.Position == iPosition)
                        {
                            _Owner.Applications[ii].SelectedImageChannel.SelectedEmissionFilter = type;
                            break;
                        }
                    }
                }

            }
            // Names are written to Filter.xml before the wheel is moved to the selected channel's
            // filter.
            UpdateEmissionFilter();

            ImageChannelSettings imageChannel = _Owner.SelectedApplication.SelectedImageChannel;
            Dispatcher threadDispatcher = _Owner.ImagingSystemHost.HostDispatcher;
            ImagingSystemHelper.MoveFilterWheel(imageChannel, threadDispatcher);

            _IsFilterChanged = false;
        }

        protected bool CanExecuteSaveChangesCommand(object parameter)
        {
            bool bCanExecute = false;

            bCanExecute = _IsFilterChanged;

            return bCanExecute;
        }
        #endregion

        public void UpdateEmissionFilter()
        {
            string strConfigFilePath = Owner.CommonAppDataPath;
            string strConfigFileName = "Filter.xml";

            string sFilePath = Path.Combine(strConfigFilePath, strConfigFileName);

            // If this throws, the owner and the applications already hold the new filters, but the
            // wheel is not moved and the changed flag stays set.
            if (File.Exists(sFilePath) == false)
                throw new Exception("Missing system configuration file.");

            XmlDocument doc = new XmlDocument();
            // With no resolver, loading does not fetch external resources that the file refers to.
            doc.XmlResolver = null;
            doc.Load(sFilePath);

            XmlNodeList nodes = doc.GetElementsByTagName("Filter");

            for (int jj = 0; jj < nodes.Count; jj++)
            {
                // Every Filter element needs Position and DisplayName attributes. Matching is by
                // text, so "3" matches position 3 but "03" does not, and an element with no match
                // keeps its name.
                string strPosition = nodes[jj].Attributes["Position"].Value;

                foreach (FilterWheelType wheelType in Owner.FilterWheelOptions)
                {
                    if (strPosition == wheelType.Position.ToString())
                    {
                        nodes[jj].Attributes["DisplayName"].Value = wheelType.DisplayName;
                        break;
                    }
 
                }
            }

            // The whole file is saved on each call, even when no attribute changed.
            doc.Save(sFilePath);
            
        }
    }
}
