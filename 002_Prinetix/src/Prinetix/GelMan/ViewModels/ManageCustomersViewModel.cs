/*
 * Backs the user administration views with one static list of user profiles and a form whose
 * fields describe a new profile. Initialize refills that list from
 * UserSettingsViewModel.LoadUserProfiles; because the list is static, this resets it for every
 * instance at once. CreateUser passes the form to UserSettingsViewModel.CreateUser and reports the
 * outcome in StatusMessage. On success it also adds the new profile to the list and clears the
 * form. The browse, capture and defaults commands each fill one form field from a
 * UserSettingsViewModel helper.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Windows.Input;

using Prinetix.WPF.Framework.Patterns;

namespace Prinetix.GelMan.ViewModels
{
    /// <summary>
    /// User administration: the list of stored users (each row resets its password through
    /// ResetPasswordWindow) and the create-user form.
    /// </summary>
    public class ManageCustomersViewModel : ViewModelBase
    {
        // One list for all instances: the user list and the create-user form are separate views,
        // each with its own view model, and a created user must show in the list.
        private static readonly ObservableCollection<UserProfileViewModel> _Users = new ObservableCollection<UserProfileViewModel>();
        /// <summary>
        /// Who is logged in and whether they are an admin; this class only stores and notifies
        /// them.
        /// </summary>
        private string _LoggedInUser = string.Empty;
        private bool _IsAdmin;
        private string _StatusMessage = string.Empty;

        private string _UserName = string.Empty;
        private string _Password = string.Empty;
        private string _Email = string.Empty;
        private string _ProfileImage = string.Empty;
        private string _CapturedImgPath = string.Empty;
        /// <summary>
        /// New users start at the User level, and a successful create resets the form to it.
        /// </summary>
        private UserLevel _Permission = UserLevel.User;

        private RelayCommand _CreateUserCommand;
        private RelayCommand _DefaultsCommand;
        private RelayCommand _BrowseProfileImageCommand;
        private RelayCommand _BrowseCapturedImagePathCommand;
        private RelayCommand _CaptureProfileImageCommand;

        public void Initialize()
        {
            // Clear and refill replace everything in the shared list, including users added since
            // the last load, with what LoadUserProfiles returns.
            _Users.Clear();
            foreach (UserProfileViewModel user in UserSettingsViewModel.LoadUserProfiles())
                _Users.Add(user);
        }

        public ObservableCollection<UserProfileViewModel> Users
        {
            get { return _Users; }
        }

        public string LoggedInUser
        {
            get { return _LoggedInUser; }
            set { _LoggedInUser = value; OnPropertyChanged("LoggedInUser"); }
        }

        public bool IsAdmin
        {
            get { return _IsAdmin; }
            set { _IsAdmin = value; OnPropertyChanged("IsAdmin"); }
        }

        public string StatusMessage
        {
            get { return _StatusMessage; }
            set { _StatusMessage = value; OnPropertyChanged("StatusMessage"); }
        }

        public string UserName
        {
            get { return _UserName; }
            set { _UserName = value; OnPropertyChanged("UserName"); }
        }

        public string Password
        {
            get { return _Password; }
            set { _Password = value; OnPropertyChanged("Password"); }
        }

        public string Email
        {
            get { return _Email; }
            set { _Email = value; OnPropertyChanged("Email"); }
        }

        public string ProfileImage
        {
            get { return _ProfileImage; }
            set { _ProfileImage = value; OnPropertyChanged("ProfileImage"); }
        }

        public string CapturedImgPath
        {
            get { return _CapturedImgPath; }
            set { _CapturedImgPath = value; OnPropertyChanged("CapturedImgPath"); }
        }

        public UserLevel Permission
        {
            get { return _Permission; }
            set { _Permission = value; OnPropertyChanged("Permission"); }
        }

        public IEnumerable<UserLevel> UserLevels
        {
            // Enum.GetValues lists the levels sorted by underlying value, and each read builds a
            // new array.
            get { return (UserLevel[])Enum.GetValues(typeof(UserLevel)); }
        }

        /// <summary>
        /// Stores a new user from the form (the form has one password field) and lists it.
        /// </summary>
        public bool CreateUser()
        {
            string error;
            UserProfileViewModel user = UserSettingsViewModel.CreateUser(UserName, UserName, Password, Password, Email,
                ProfileImage, CapturedImgPath, Permission, out error);
            // A null profile means the create failed; the error text is shown, and the form keeps
            // its values so they can be corrected.
            if (user == null)
            {
                StatusMessage = error;
                return false;
            }
            // The profile is added to the static list, so every view bound to Users shows it.
            Users.Add(user);
            StatusMessage = "User " + user.UserName + " created.";
            // Each chained setter raises its own notification, which clears the bound form fields.
            UserName = Password = Email = ProfileImage = CapturedImgPath = string.Empty;
            Permission = UserLevel.User;
            return true;
        }

        public ICommand CreateUserCommand
        {
            get
            {
                if (_CreateUserCommand == null)
                    _CreateUserCommand = new RelayCommand(p => CreateUser(), null);
                return _CreateUserCommand;
            }
        }

        public ICommand DefaultsCommand
        {
            get
            {
                // Derives the capture folder from the user name currently typed, so the name
                // should be entered first.
                if (_DefaultsCommand == null)
                    _DefaultsCommand = new RelayCommand(p => CapturedImgPath = UserSettingsViewModel.DefaultCapturedImagePath(UserName), null);
                return _DefaultsCommand;
            }
        }

        public ICommand BrowseProfileImageCommand
        {
            get
            {
                // The current value is passed to the helper, and whatever it returns replaces the
                // field.
                if (_BrowseProfileImageCommand == null)
                    _BrowseProfileImageCommand = new RelayCommand(p => ProfileImage = UserSettingsViewModel.BrowseImageFile(ProfileImage), null);
                return _BrowseProfileImageCommand;
            }
        }

        public ICommand BrowseCapturedImagePathCommand
        {
            get
            {
                if (_BrowseCapturedImagePathCommand == null)
                    _BrowseCapturedImagePathCommand = new RelayCommand(p => CapturedImgPath = UserSettingsViewModel.BrowseFolder(CapturedImgPath), null);
                return _BrowseCapturedImagePathCommand;
            }
        }

        public ICommand CaptureProfileImageCommand
        {
            get
            {
                // Uses the typed user name and the current profile image; the returned value
                // replaces the field.
                if (_CaptureProfileImageCommand == null)
                    _CaptureProfileImageCommand = new RelayCommand(p => ProfileImage = UserSettingsViewModel.CaptureProfileImage(UserName, ProfileImage), null);
                return _CaptureProfileImageCommand;
            }
        }
    }
}
