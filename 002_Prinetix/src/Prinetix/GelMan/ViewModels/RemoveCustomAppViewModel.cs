/*
 * Keeps a list of the logged-in user's presets in step with the owning system view model and
 * removes one preset on request. The constructor subscribes to the owner's PropertyChanged and
 * fills the list at once, so later changes to UserLoggedIn or HasCustomApplication refill it
 * through Refresh. Remove works on the owner's shared state. It deletes the preset's stored entry
 * first, then drops the preset from Applications, CustomAppList and UserCustomAppList, and last
 * from the local list.
 */
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Windows.Input;

using Prinetix.WPF.Framework.Patterns;

namespace Prinetix.GelMan.ViewModels
{
    /// <summary>
    /// Lists the logged-in user's own presets; Remove deletes the chosen one from the user's config
    /// file and from the program's lists.
    /// </summary>
    public class RemoveCustomAppViewModel : ViewModelBase
    {
        private GelManSystemViewModel _Owner;
        private ObservableCollection<string> _CustomApps = new ObservableCollection<string>();
        private string _SelectedCustomApp;
        private RelayCommand _RemoveCommand;

        public RemoveCustomAppViewModel(GelManSystemViewModel owner)
        {
            _Owner = owner;
            // Subscribing before the first Refresh means that later logins and logouts on the
            // owner rebuild this list without anyone calling Refresh.
            _Owner.PropertyChanged += Owner_PropertyChanged;
            Refresh();
        }

        public ObservableCollection<string> CustomApps
        {
            get { return _CustomApps; }
        }

        public string SelectedCustomApp
        {
            get { return _SelectedCustomApp; }
            set { _SelectedCustomApp = value; OnPropertyChanged("SelectedCustomApp"); }
        }

        /// <summary>
        /// Fills the list again from the owner's list of the user's presets.
        /// </summary>
        public void Refresh()
        {
            // Clearing and copying keeps the same collection instance, so a view bound to
            // CustomApps sees item changes rather than a new object.
            _CustomApps.Clear();
            foreach (string name in _Owner.UserCustomAppList)
                _CustomApps.Add(name);
        }

        public void Remove(string appName)
        {
            _Owner.DeleteUserCustomApplication(appName);

            GelManApplication removed = null;
            // Names are matched exactly and case-sensitively, and only the first preset with that
            // name is removed.
            foreach (GelManApplication app in _Owner.Applications)
            {
                if (app.Name == appName)
                {
                    removed = app;
                    break;
                }
            }
            if (removed != null)
            {
                _Owner.Applications.Remove(removed);
                // When the removed preset was selected, the selection moves to the first remaining
                // preset; when no preset is left, the selection is not touched.
                if (_Owner.SelectedApplication == removed && _Owner.Applications.Count > 0)
                    _Owner.SelectedApplication = _Owner.Applications[0];
            }

            _Owner.CustomAppList.Remove(appName);
            _Owner.UserCustomAppList.Remove(appName);
            // This is derived from the count after the removal, so removing the last preset sets
            // it to false. If the owner raises this change, Refresh rebuilds the list here and the
            // next Remove finds nothing left to remove.
            _Owner.HasCustomApplication = _Owner.UserCustomAppList.Count > 0;
            _CustomApps.Remove(appName);
        }

        public ICommand RemoveCommand
        {
            get
            {
                if (_RemoveCommand == null)
                    _RemoveCommand = new RelayCommand(p => Remove(_SelectedCustomApp), p => !string.IsNullOrEmpty(_SelectedCustomApp));
                return _RemoveCommand;
            }
        }

        private void Owner_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "UserLoggedIn" || e.PropertyName == "HasCustomApplication")
                Refresh();
        }
    }
}
