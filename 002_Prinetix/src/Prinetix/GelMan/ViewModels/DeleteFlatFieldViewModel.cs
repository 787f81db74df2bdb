/*
 * Lets the user pick an emission filter and a lighting type, looks up a flat field image for that
 * pair in the owner's master library, and deletes its file on request. The pair forms a key of the
 * form position "x" position, e.g. filter 2 and light 3 give "2x3", which is checked against
 * FlatDictionary. The IsMatchingFlatFound getter does the lookup and sets the status text, and the
 * flag it caches is what enables the delete command. After a delete the key leaves the dictionary,
 * and _IsFileDeleted keeps the success message shown until a selection changes.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Input;
using System.IO;

using Prinetix.ImagingSystem;
using Prinetix.WPF.Framework;
using Prinetix.WPF.Framework.Patterns;

namespace Prinetix.GelMan.ViewModels
{
    public class DeleteFlatFieldViewModel : ViewModelBase
    {
        #region Member variables
        private GelManSystemViewModel _Owner;

        private FilterWheelType _SelectedEmissionFilter;
        private ObservableCollection<FilterWheelType> _EmissionFilters;

        private LightingType _SelectedLightType;
        protected ObservableCollection<LightingType> _LightingTypes;

        /// <summary>
        /// Cached result of the last lookup done by the IsMatchingFlatFound getter; the delete
        /// command's enabling check reads it.
        /// </summary>
        private bool _IsMatchingFlatFound;

        private string _DeleteFlatFieldStatus = string.Empty;

        /// <summary>
        /// Set after a successful delete, so the next lookup fails without overwriting the success
        /// message. Each selection change clears it.
        /// </summary>
        private bool _IsFileDeleted;

        private RelayCommand _DeleteFlatFieldImageCommand;

        #endregion

        #region Constructor
        /// <summary>
        /// Needs the owner, because the lists, the lookup and the delete all read its options and
        /// master library.
        /// </summary>
        public DeleteFlatFieldViewModel(GelManSystemViewModel owner)
        {
            _Owner = owner;
        }

        public DeleteFlatFieldViewModel()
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
            get { return _SelectedEmissionFilter; }
            set
            {
                if (value != _SelectedEmissionFilter)
                {
                    _SelectedEmissionFilter = value;
                    // A new selection drops the deleted state and raises IsMatchingFlatFound, so
                    // the lookup and the status text are redone for the new pair.
                    _IsFileDeleted = false;
                    OnPropertyChanged("SelectedEmissionFilter");
                    OnPropertyChanged("IsMatchingFlatFound");
                }
            }
        }

        public ObservableCollection<FilterWheelType> EmissionFilters
        {
            get
            {
                // Each read builds a new collection from the owner's current options. The previous
                // copy is emptied first, which leaves the owner's collection untouched because the
                // constructor copies the items.
                if (_EmissionFilters != null)
                {
                    _EmissionFilters.Clear();
                    _EmissionFilters = null;
                }

                _EmissionFilters =
                    new ObservableCollection<FilterWheelType>(Owner.FilterWheelOptions);

                return _EmissionFilters;
            }
        }

        public LightingType SelectedLightType
        {
            get { return _SelectedLightType; }
            set
            {
                if (value != _SelectedLightType)
                {
                    _SelectedLightType = value;
                    _IsFileDeleted = false;
                    OnPropertyChanged("SelectedLightType");
                    OnPropertyChanged("IsMatchingFlatFound");
                }
            }
        }

        public ObservableCollection<LightingType> LightingTypes
        {
            get
            {
                if (_LightingTypes != null)
                {
                    _LightingTypes.Clear();
                    _LightingTypes = null;
                }

                _LightingTypes = new ObservableCollection<LightingType>
                    (_Owner.LightingTypeOptions);

                return _LightingTypes;
            }
        }

        public bool IsMatchingFlatFound
        {
            get
            {
                // With either choice null the lookup is skipped and the last cached result is
                // returned unchanged.
                if ((_SelectedEmissionFilter != null) && (_SelectedLightType != null))
                {
                    string strFilterKey = 
                        string.Format("{0}x{1}", _SelectedEmissionFilter.Position, _SelectedLightType.Position);
                    if (_Owner.MasterLibrary.FlatDictionary.ContainsKey(strFilterKey))
                    {
                        _IsMatchingFlatFound = true;
                        DeleteFlatFieldStatus = "A matching flat field image found.";
                    }
                    else
                    {
                        _IsMatchingFlatFound = false;
                        // Example: right after "2x3" is deleted the key is gone, so this branch
                        // runs. _IsFileDeleted is still true, so the success message stays.
                        if (!_IsFileDeleted)
                            DeleteFlatFieldStatus = "No matching flat field image found.";
                    }
                }
                return _IsMatchingFlatFound;
            }
            set
            {
                if (_IsMatchingFlatFound != value)
                {
                    _IsMatchingFlatFound = value;
                    OnPropertyChanged("IsMatchingFlatFound");
                }
            }
        }

        public string DeleteFlatFieldStatus
        {
            get { return _DeleteFlatFieldStatus; }
            set
            {
                if (_DeleteFlatFieldStatus != value)
                {
                    _DeleteFlatFieldStatus = value;
                    OnPropertyChanged("DeleteFlatFieldStatus");
                }
            }
        }

        public ICommand DeleteFlatFieldImageCommand
        {
            get
            {
                if (_DeleteFlatFieldImageCommand == null)
                {
                    _DeleteFlatFieldImageCommand = new RelayCommand(
                        param => this.ExecuteDeleteFlatFieldImageCommand(param),
                        param => this.CanExecuteDeleteFlatFieldImageCommand(param));
                }

                return _DeleteFlatFieldImageCommand;
            }
        }

        #endregion

        #region ICommand Implementation
        protected void ExecuteDeleteFlatFieldImageCommand(object parameter)
        {
            // Rebuilds the same key as the lookup from the current selections.
            string strFilterKey =
                string.Format("{0}x{1}", _SelectedEmissionFilter.Position, _SelectedLightType.Position);

            if (_Owner.MasterLibrary.FlatDictionary.ContainsKey(strFilterKey))
            {
                MasterFileViewModel fileViewModel = _Owner.MasterLibrary.FlatDictionary[strFilterKey];
                // On failure the error is shown and the dictionary entry is kept, so the flat
                // still counts as found.
                try
                {
                    File.Delete(fileViewModel.FileInfo.FullName);
                    _IsFileDeleted = true;
                    DeleteFlatFieldStatus = "Successfully delete the flat field image file.";
                }
                catch (Exception ex)
                {
                    MessageBox.Show(string.Format("Error deleting the flat field file: {0}", ex.Message));
                    return;
                }

                // The entry is removed only after the file is gone. Raising IsMatchingFlatFound
                // then reruns the lookup, which turns the flag false and so disables the command.
                _Owner.MasterLibrary.FlatDictionary.Remove(strFilterKey);
                OnPropertyChanged("IsMatchingFlatFound");
                return;
            }
        }

        /// <summary>
        /// Returns the cached flag rather than doing a fresh lookup, so it changes only when the
        /// IsMatchingFlatFound getter or setter runs.
        /// </summary>
        protected bool CanExecuteDeleteFlatFieldImageCommand(object parameter)
        {
            return _IsMatchingFlatFound;
        }
        #endregion
    }
}
