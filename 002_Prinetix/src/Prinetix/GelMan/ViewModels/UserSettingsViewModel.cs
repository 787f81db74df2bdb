/*
 * Manages the user store and the user-settings form: it reads and writes user entries in one XML
 * file, creates users, logs users in and out, and applies form edits to the logged-in user. Static
 * members do the store work and need no instance. Each write loads the file again, changes or adds
 * the one matching User element and saves, so entries written by others in the meantime are kept.
 * The instance built with the system view model becomes the default owner for instances that views
 * create without one, so those instances pass login state and the current user through the owner's
 * UserSettings.
 */
using System;
using System.Collections.ObjectModel;
using System.IO;
using System.Windows.Input;
using System.Xml;

using Prinetix.WPF.Framework;
using Prinetix.WPF.Framework.Patterns;

namespace Prinetix.GelMan.ViewModels
{
    /// <summary>
    /// Users, login and the user-settings form. The users live in one XML file under the data
    /// folder (Users.xml, shipped in Config with one admin account); each change rewrites only the
    /// entry of the user concerned, so several instances can share the store.
    /// </summary>
    public class UserSettingsViewModel : ViewModelBase
    {
        private const string UserStoreFileName = "Users.xml";
        /// <summary>
        /// The button label names the action a click would take, so "Disable Auto Save" shows while
        /// auto save is on.
        /// </summary>
        private const string DisableAutoSaveLabel = "Disable Auto Save";
        private const string EnableAutoSaveLabel = "Enable Auto Save";

        // The system view model of the program; views build their own instances without one.
        private static GelManSystemViewModel _DefaultOwner;

        /// <summary>
        /// This is null when no system view model has been built yet. Every method that uses the
        /// owner then works on this instance's own CurrentUser instead.
        /// </summary>
        private GelManSystemViewModel _Owner;
        private ObservableCollection<UserProfileViewModel> _UserProfiles = new ObservableCollection<UserProfileViewModel>();
        private UserProfileViewModel _CurrentUser;
        private bool _IsInvalidPassword;
        private string _StatusMessage = string.Empty;

        /// <summary>
        /// The fields from here down back the form's boxes. They are separate from the profile
        /// objects and reach a profile only through ApplySettings or CreateUser.
        /// </summary>
        private string _Username = string.Empty;
        private string _UserFullName = string.Empty;
        private string _UserPassword = string.Empty;
        private string _UserConfirmPassword = string.Empty;
        private string _UserEmail = string.Empty;
        private string _UserProfileImage = string.Empty;
        private string _UserCapturedImagePath = string.Empty;
        private string _UserAutoSavePrefix = string.Empty;
        private bool _IsAutoSaveEnabled;
        private string _AutoSaveButtonLabel = EnableAutoSaveLabel;

        private RelayCommand _ApplySettingsCommand;
        private RelayCommand _CreateUserCommand;
        private RelayCommand _DisableAutoSaveCommand;
        private RelayCommand _DefaultSettingsCommand;
        private RelayCommand _BrowseProfileImageCommand;
        private RelayCommand _BrowseCapturedImagePathCommand;
        private RelayCommand _CaptureProfileImageCommand;

        public UserSettingsViewModel()
        {
            // This picks up whichever owner was built last, or null when none exists yet, so an
            // instance created before the main one stays without an owner.
            _Owner = _DefaultOwner;
        }

        public UserSettingsViewModel(GelManSystemViewModel owner)
        {
            _Owner = owner;
            // Each construction with an owner overwrites the shared default owner.
            _DefaultOwner = owner;
        }

        /// <summary>
        /// Set by the main window: writes a webcam picture to the given file, true when saved.
        /// </summary>
        public static Func<string, bool> CaptureAvatar { get; set; }

        #region User store

        /// <summary>
        /// The data folder of the program, where the user store and the per-user folders live.
        /// </summary>
        public static string DataFolderPath
        {
            get
            {
                // The path is worked out again on every access, from the application name of the
                // system view model.
                return new CommonApplicationData("Prinetix", GelManSystemViewModel.ApplicationName, true).ApplicationFolderPath;
            }
        }

        public static string UserStorePath
        {
            get
            {
                return Path.Combine(DataFolderPath, UserStoreFileName);
            }
        }

        /// <summary>
        /// Reads every user of the store, first copying the shipped store when there is none.
        /// </summary>
        public static ObservableCollection<UserProfileViewModel> LoadUserProfiles()
        {
            ObservableCollection<UserProfileViewModel> users = new ObservableCollection<UserProfileViewModel>();
            XmlDocument doc = LoadStore();
            // GetElementsByTagName matches User elements at any depth, not only direct children of
            // the root.
            foreach (XmlElement e in doc.DocumentElement.GetElementsByTagName("User"))
            {
                UserProfileViewModel user = new UserProfileViewModel();
                user.UserName = e.GetAttribute("UserName");
                user.FullName = e.GetAttribute("FullName");
                // The password is kept as encrypted text and is decrypted only when a password is
                // checked at login.
                user.Password = e.GetAttribute("Password");
                user.Email = e.GetAttribute("Email");
                user.ProfileImage = e.GetAttribute("ProfileImage");
                user.CapturedImgPath = e.GetAttribute("CapturedImgPath");
                user.UserAutoSavePrefix = e.GetAttribute("UserAutoSavePrefix");
                user.IsAutoSaveEnabled = string.Compare(e.GetAttribute("IsAutoSaveEnabled"), "True", true) == 0;
                user.LastUsedApplication = e.GetAttribute("LastUsedApplication");
                UserLevel level;
                // The parse ignores case, and a missing or unknown level becomes User.
                // Enum.TryParse also accepts numeric text, so "0" reads as Admin.
                user.UserLevel = Enum.TryParse(e.GetAttribute("UserLevel"), true, out level) ? level : UserLevel.User;
                users.Add(user);
            }
            return users;
        }

        /// <summary>
        /// Writes one user into the store, replacing the entry with the same user name.
        /// </summary>
        public static void SaveUserProfile(UserProfileViewModel user)
        {
            // Reloading the file right before writing means that only this user's element changes;
            // other entries stay as they are on disk at this moment.
            XmlDocument doc = LoadStore();
            XmlElement entry = null;
            foreach (XmlElement e in doc.DocumentElement.GetElementsByTagName("User"))
            {
                // Names match without regard to case, so "Admin" and "admin" share one entry, and
                // the saved name takes the case of user.UserName.
                if (string.Compare(e.GetAttribute("UserName"), user.UserName, true) == 0)
                {
                    entry = e;
                    break;
                }
            }
            if (entry == null)
            {
                entry = doc.CreateElement("User");
                // A user that is not found is appended at the end of the root element.
                doc.DocumentElement.AppendChild(entry);
            }

            entry.SetAttribute("UserName", user.UserName ?? string.Empty);
            entry.SetAttribute("FullName", user.FullName ?? string.Empty);
            entry.SetAttribute("Password", user.Password ?? string.Empty);
            entry.SetAttribute("Email", user.Email ?? string.Empty);
            entry.SetAttribute("ProfileImage", user.ProfileImage ?? string.Empty);
            entry.SetAttribute("CapturedImgPath", user.CapturedImgPath ?? string.Empty);
            entry.SetAttribute("UserAutoSavePrefix", user.UserAutoSavePrefix ?? string.Empty);
            entry.SetAttribute("IsAutoSaveEnabled", user.IsAutoSaveEnabled.ToString());
            entry.SetAttribute("LastUsedApplication", user.LastUsedApplication ?? string.Empty);
            // The level is written as the enum name, which LoadUserProfiles parses back.
            entry.SetAttribute("UserLevel", user.UserLevel.ToString());
            doc.Save(UserStorePath);
        }

        /// <summary>
        /// Adds a user to the store. Returns null and sets error when the name is empty or taken,
        /// or the password is empty or differs from its confirmation.
        /// </summary>
        public static UserProfileViewModel CreateUser(string userName, string fullName, string password, string confirmPassword,
            string email, string profileImage, string capturedImgPath, UserLevel level, out string error)
        {
            // The checks run in order and stop at the first failure, so only one message is given.
            // The duplicate check reads the store from disk, not UserProfiles.
            error = null;
            if (string.IsNullOrEmpty(userName))
                error = "Please enter a user name.";
            else if (string.IsNullOrEmpty(password))
                error = "Please enter a password.";
            else if (password != confirmPassword)
                error = "The passwords do not match.";
            else
            {
                foreach (UserProfileViewModel u in LoadUserProfiles())
                {
                    // The compare ignores case, the same rule SaveUserProfile uses, so a name that
                    // differs only in case is refused instead of overwriting the existing entry.
                    if (string.Compare(u.UserName, userName, true) == 0)
                    {
                        error = "The user " + userName + " already exists.";
                        break;
                    }
                }
            }
            if (error != null)
                return null;

            UserProfileViewModel user = new UserProfileViewModel();
            user.UserName = userName;
            // An empty full name falls back to the user name.
            user.FullName = string.IsNullOrEmpty(fullName) ? userName : fullName;
            // The password is encrypted before it is stored, and Login decrypts it to compare with
            // the typed password.
            user.Password = EncryptDecrypt.EncryptString(password, true);
            user.Email = email;
            user.ProfileImage = profileImage;
            // For example, user "ann" with no folder given gets <data folder>\Users\ann\Images.
            user.CapturedImgPath = string.IsNullOrEmpty(capturedImgPath) ? DefaultCapturedImagePath(userName) : capturedImgPath;
            user.UserAutoSavePrefix = string.Empty;
            user.LastUsedApplication = string.Empty;
            user.UserLevel = level;
            SaveUserProfile(user);
            return user;
        }

        /// <summary>
        /// The default folder for a user's saved images: Images in the user's data folder.
        /// </summary>
        public static string DefaultCapturedImagePath(string userName)
        {
            // This only builds the path; the folder is not created here.
            return Path.Combine(Path.Combine(Path.Combine(DataFolderPath, "Users"), userName), "Images");
        }

        private static XmlDocument LoadStore()
        {
            string path = UserStorePath;
            if (!File.Exists(path))
            {
                // File.Copy throws when the shipped copy in Config is missing or when the data
                // folder does not exist.
                File.Copy(Path.Combine(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Config"), UserStoreFileName), path);
            }
            XmlDocument doc = new XmlDocument();
            doc.Load(path);
            return doc;
        }

        #endregion

        public void Initialize()
        {
            // Replacing the collection, rather than refilling it, raises UserProfiles so bound
            // views switch to the new list. CreateUser then adds to whichever collection is
            // current.
            UserProfiles = LoadUserProfiles();
        }

        public ObservableCollection<UserProfileViewModel> UserProfiles
        {
            get
            {
                return _UserProfiles;
            }
            private set
            {
                _UserProfiles = value;
                OnPropertyChanged("UserProfiles");
            }
        }

        public UserProfileViewModel CurrentUser
        {
            get
            {
                return _CurrentUser;
            }
            set
            {
                _CurrentUser = value;
                OnPropertyChanged("CurrentUser");
            }
        }

        /// <summary>
        /// True after a failed login; the login view shows its invalid-password text from it.
        /// </summary>
        public bool IsInvalidPassword
        {
            get
            {
                return _IsInvalidPassword;
            }
            set
            {
                _IsInvalidPassword = value;
                OnPropertyChanged("IsInvalidPassword");
            }
        }

        /// <summary>
        /// The outcome of the last form action (create user, apply settings, reset password).
        /// </summary>
        public string StatusMessage
        {
            get
            {
                return _StatusMessage;
            }
            set
            {
                _StatusMessage = value;
                OnPropertyChanged("StatusMessage");
            }
        }

        #region Login / Logout

        /// <summary>
        /// Checks the password of the chosen user. On success the user becomes the current user of
        /// the system, the user's presets are loaded and the program leaves the Login page.
        /// </summary>
        public bool Login(UserProfileViewModel user, string password)
        {
            // A null user, an empty typed password and a mismatch after decrypting the stored text
            // all fail the same way. The compare is exact and case-sensitive.
            if (user == null || string.IsNullOrEmpty(password) || EncryptDecrypt.DecryptString(user.Password, true) != password)
            {
                IsInvalidPassword = true;
                return false;
            }

            IsInvalidPassword = false;
            CurrentUser = user;
            // Without an owner, the login only sets this instance's CurrentUser.
            if (_Owner == null)
                return true;

            // The user is handed to the owner's UserSettings and Settings before UserLoggedIn is
            // set. Handlers of that change, such as the preset list refresh, therefore see the new
            // user.
            _Owner.UserSettings.CurrentUser = user;
            _Owner.Settings.LoggedInUserProfile = user;
            _Owner.Settings.PopulateUserSettingsForm();
            _Owner.UserLoggedIn = true;
            // The preset used last is reselected by exact name; with no match, the current
            // selection stays.
            foreach (GelManApplication app in _Owner.Applications)
            {
                if (app.Name == user.LastUsedApplication)
                {
                    _Owner.SelectedApplication = app;
                    break;
                }
            }
            // The mode changes last, so the Login page is left only after everything above is set.
            _Owner.GelManMode = GelManMode.DarkRoom;
            return true;
        }

        /// <summary>
        /// Keeps the user's last preset in the store, removes the user's presets and returns to
        /// the Login page.
        /// </summary>
        public void Logout()
        {
            // With an owner, the logged-in user is the one held by the owner's UserSettings, which
            // may be a different instance from this one.
            UserProfileViewModel user = (_Owner != null) ? _Owner.UserSettings.CurrentUser : CurrentUser;
            // The whole profile is written, including LastUsedApplication as it stands on the
            // object.
            if (user != null)
                SaveUserProfile(user);
            if (_Owner == null)
                return;

            _Owner.RemoveCustomApps();
            _Owner.GelManMode = GelManMode.Login;
        }

        #endregion

        #region Form

        public string Username
        {
            get { return _Username; }
            set { _Username = value; OnPropertyChanged("Username"); }
        }

        public string UserFullName
        {
            get { return _UserFullName; }
            set { _UserFullName = value; OnPropertyChanged("UserFullName"); }
        }

        public string UserPassword
        {
            get { return _UserPassword; }
            set { _UserPassword = value; OnPropertyChanged("UserPassword"); }
        }

        public string UserConfirmPassword
        {
            get { return _UserConfirmPassword; }
            set { _UserConfirmPassword = value; OnPropertyChanged("UserConfirmPassword"); }
        }

        public string UserEmail
        {
            get { return _UserEmail; }
            set { _UserEmail = value; OnPropertyChanged("UserEmail"); }
        }

        public string UserProfileImage
        {
            get { return _UserProfileImage; }
            set { _UserProfileImage = value; OnPropertyChanged("UserProfileImage"); }
        }

        public string UserCapturedImagePath
        {
            get { return _UserCapturedImagePath; }
            set { _UserCapturedImagePath = value; OnPropertyChanged("UserCapturedImagePath"); }
        }

        public string UserAutoSavePrefix
        {
            get { return _UserAutoSavePrefix; }
            set { _UserAutoSavePrefix = value; OnPropertyChanged("UserAutoSavePrefix"); }
        }

        public bool IsAutoSaveEnabled
        {
            get { return _IsAutoSaveEnabled; }
            set { _IsAutoSaveEnabled = value; OnPropertyChanged("IsAutoSaveEnabled"); }
        }

        public string AutoSaveButtonLabel
        {
            get { return _AutoSaveButtonLabel; }
            set { _AutoSaveButtonLabel = value; OnPropertyChanged("AutoSaveButtonLabel"); }
        }

        public void ClearFormObjects()
        {
            Username = string.Empty;
            UserFullName = string.Empty;
            UserPassword = string.Empty;
            UserConfirmPassword = string.Empty;
            UserEmail = string.Empty;
            UserProfileImage = string.Empty;
            UserCapturedImagePath = string.Empty;
            UserAutoSavePrefix = string.Empty;
            IsAutoSaveEnabled = false;
            AutoSaveButtonLabel = EnableAutoSaveLabel;
            StatusMessage = string.Empty;
        }

        /// <summary>
        /// Writes the form into the logged-in user; the User Name box serves Create User only. An
        /// empty password field keeps the stored password.
        /// </summary>
        public bool ApplySettings()
        {
            // Edits go to the logged-in user object itself, so other bindings to it update before
            // the store is written.
            UserProfileViewModel user = (_Owner != null) ? _Owner.UserSettings.CurrentUser : CurrentUser;
            if (user == null)
            {
                StatusMessage = "No user is logged in.";
                return false;
            }
            // The confirmation is compared only when a new password was typed. For example, an
            // empty password with text in the confirm box passes and keeps the stored password.
            if (!string.IsNullOrEmpty(UserPassword) && UserPassword != UserConfirmPassword)
            {
                StatusMessage = "The passwords do not match.";
                return false;
            }

            // Every other field is copied as it is, so an empty box clears that value; the user
            // name and the level are never changed here.
            user.FullName = UserFullName;
            if (!string.IsNullOrEmpty(UserPassword))
                user.Password = EncryptDecrypt.EncryptString(UserPassword, true);
            user.Email = UserEmail;
            user.ProfileImage = UserProfileImage;
            user.CapturedImgPath = UserCapturedImagePath;
            user.UserAutoSavePrefix = UserAutoSavePrefix;
            user.IsAutoSaveEnabled = IsAutoSaveEnabled;
            SaveUserProfile(user);
            StatusMessage = "Settings saved.";
            return true;
        }

        public bool CreateUser()
        {
            string error;
            // Users created from the form always get the User level, so the form cannot create
            // admins.
            UserProfileViewModel user = CreateUser(Username, UserFullName, UserPassword, UserConfirmPassword, UserEmail,
                UserProfileImage, UserCapturedImagePath, UserLevel.User, out error);
            if (user == null)
            {
                StatusMessage = error;
                return false;
            }
            // The user is added to the in-memory list after the store write, so the login list
            // shows the user without reloading.
            UserProfiles.Add(user);
            StatusMessage = "User " + user.UserName + " created.";
            return true;
        }

        /// <summary>
        /// Sets a new password for the user; both entries must be equal and not empty.
        /// </summary>
        public bool ResetPassword(UserProfileViewModel user, string newPassword, string confirmPassword)
        {
            // The two entries are compared exactly and case-sensitively.
            if (user == null || string.IsNullOrEmpty(newPassword) || newPassword != confirmPassword)
            {
                StatusMessage = "The passwords are empty or do not match.";
                return false;
            }
            user.Password = EncryptDecrypt.EncryptString(newPassword, true);
            // The store is written from the given object before any other copy of the user is
            // updated.
            SaveUserProfile(user);
            // The logged-in user is saved again at logout, so it must not keep the old password.
            UserProfileViewModel current = FindUser(user.UserName);
            if (current != null)
                current.Password = user.Password;
            // The form of the logged-in user holds the old password, which Apply Settings would write back.
            UserSettingsViewModel form = (_Owner != null) ? _Owner.UserSettings : this;
            // This is a reference comparison: the form's password boxes are updated only when the
            // found object is the very one that is logged in.
            if (current != null && current == form.CurrentUser)
                form.UserPassword = form.UserConfirmPassword = newPassword;
            StatusMessage = "Password changed.";
            return true;
        }

        /// <summary>
        /// Turns auto save off for the logged-in user when it is on, else on, and stores it.
        /// </summary>
        public void ToggleAutoSave()
        {
            // The flag flips from the form's value, not from the stored one. For example, on with
            // the label "Disable Auto Save" becomes off with "Enable Auto Save".
            IsAutoSaveEnabled = !IsAutoSaveEnabled;
            AutoSaveButtonLabel = IsAutoSaveEnabled ? DisableAutoSaveLabel : EnableAutoSaveLabel;
            // With no logged-in user, only the form changes and nothing is stored.
            UserProfileViewModel user = (_Owner != null) ? _Owner.UserSettings.CurrentUser : CurrentUser;
            if (user != null)
            {
                user.IsAutoSaveEnabled = IsAutoSaveEnabled;
                SaveUserProfile(user);
            }
        }

        private UserProfileViewModel FindUser(string userName)
        {
            // The logged-in user is checked first, so the object held by the owner wins over a
            // separate copy with the same name in UserProfiles.
            UserProfileViewModel current = (_Owner != null) ? _Owner.UserSettings.CurrentUser : CurrentUser;
            if (current != null && string.Compare(current.UserName, userName, true) == 0)
                return current;
            foreach (UserProfileViewModel u in UserProfiles)
            {
                if (string.Compare(u.UserName, userName, true) == 0)
                    return u;
            }
            return null;
        }

        #endregion

        #region Commands

        public ICommand ApplySettingsCommand
        {
            get
            {
                if (_ApplySettingsCommand == null)
                    _ApplySettingsCommand = new RelayCommand(p => ApplySettings(), null);
                return _ApplySettingsCommand;
            }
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

        public ICommand DisableAutoSaveCommand
        {
            get
            {
                if (_DisableAutoSaveCommand == null)
                    _DisableAutoSaveCommand = new RelayCommand(p => ToggleAutoSave(), null);
                return _DisableAutoSaveCommand;
            }
        }

        public ICommand DefaultSettingsCommand
        {
            get
            {
                // This uses the name in the User Name box, which may be empty; an empty box gives
                // <data folder>\Users\Images.
                if (_DefaultSettingsCommand == null)
                    _DefaultSettingsCommand = new RelayCommand(p => UserCapturedImagePath = DefaultCapturedImagePath(Username), null);
                return _DefaultSettingsCommand;
            }
        }

        public ICommand BrowseProfileImageCommand
        {
            get
            {
                if (_BrowseProfileImageCommand == null)
                    _BrowseProfileImageCommand = new RelayCommand(p => UserProfileImage = BrowseImageFile(UserProfileImage), null);
                return _BrowseProfileImageCommand;
            }
        }

        public ICommand BrowseCapturedImagePathCommand
        {
            get
            {
                if (_BrowseCapturedImagePathCommand == null)
                    _BrowseCapturedImagePathCommand = new RelayCommand(p => UserCapturedImagePath = BrowseFolder(UserCapturedImagePath), null);
                return _BrowseCapturedImagePathCommand;
            }
        }

        public ICommand CaptureProfileImageCommand
        {
            get
            {
                // The picture goes under the folder of the name typed in the User Name box, which
                // need not be the logged-in user.
                if (_CaptureProfileImageCommand == null)
                    _CaptureProfileImageCommand = new RelayCommand(p => UserProfileImage = CaptureProfileImage(Username, UserProfileImage), null);
                return _CaptureProfileImageCommand;
            }
        }

        /// <summary>
        /// Lets the user pick a picture file; returns current when cancelled.
        /// </summary>
        internal static string BrowseImageFile(string current)
        {
            Microsoft.Win32.OpenFileDialog dlg = new Microsoft.Win32.OpenFileDialog();
            // The first filter entry is selected by default, so only common image types show until
            // "All files" is chosen.
            dlg.Filter = "Image files|*.jpg;*.jpeg;*.png;*.bmp;*.gif;*.tif|All files|*.*";
            bool? result = dlg.ShowDialog();
            // ShowDialog returns a nullable bool, and both false and null count as cancelled.
            return (result == true) ? dlg.FileName : current;
        }

        /// <summary>
        /// Lets the user pick a folder; returns current when cancelled.
        /// </summary>
        internal static string BrowseFolder(string current)
        {
            using (System.Windows.Forms.FolderBrowserDialog dlg = new System.Windows.Forms.FolderBrowserDialog())
            {
                // The dialog starts in the current folder; an empty value leaves it at its default
                // start.
                dlg.SelectedPath = current;
                return (dlg.ShowDialog() == System.Windows.Forms.DialogResult.OK) ? dlg.SelectedPath : current;
            }
        }

        /// <summary>
        /// Takes a webcam picture into the user's data folder; returns current when none was saved.
        /// </summary>
        internal static string CaptureProfileImage(string userName, string current)
        {
            // Without a capture hook or a user name, nothing is taken and the current image stays.
            if (CaptureAvatar == null || string.IsNullOrEmpty(userName))
                return current;
            string folder = Path.Combine(Path.Combine(DataFolderPath, "Users"), userName);
            // CreateDirectory does nothing when the folder already exists, so repeated captures
            // need no check.
            Directory.CreateDirectory(folder);
            // Every capture for the same user uses this same file name.
            string path = Path.Combine(folder, "ProfileImage.png");
            // The new path is returned only when the hook reports success.
            return CaptureAvatar(path) ? path : current;
        }

        #endregion
    }
}
