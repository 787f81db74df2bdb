/*
 * Holds one user's record as bindable properties, one for each attribute of a User entry in the
 * user store. Each setter raises PropertyChanged with its own name so that bound views update. The
 * class has no logic of its own. UserSettingsViewModel fills it when reading the store, writes it
 * back entry by entry and matches users by UserName without regard to case.
 */
using Prinetix.WPF.Framework.Patterns;

namespace Prinetix.GelMan.ViewModels
{
    /// <summary>
    /// One user of the user store. Password holds the encrypted text (EncryptDecrypt).
    /// </summary>
    public class UserProfileViewModel : ViewModelBase
    {
        /// <summary>
        /// This is the key of the record; the store looks up entries by this name without regard to
        /// case.
        /// </summary>
        private string _UserName;
        private string _FullName;
        private string _Password;
        private string _Email;
        private string _ProfileImage;
        /// <summary>
        /// This is the folder for the user's saved images; CreateUser fills it with the Images
        /// folder under the user's data folder when it is left empty.
        /// </summary>
        private string _CapturedImgPath;
        private string _UserAutoSavePrefix;
        /// <summary>
        /// The flag is stored as the text True or False, and reading the store treats any other
        /// text as false.
        /// </summary>
        private bool _IsAutoSaveEnabled;
        /// <summary>
        /// This names the preset to reselect at the next login, matched exactly against preset
        /// names.
        /// </summary>
        private string _LastUsedApplication;
        /// <summary>
        /// A new instance starts as Admin, the first enum member, until a level is set. Reading the
        /// store falls back to User for text that cannot be parsed.
        /// </summary>
        private UserLevel _UserLevel;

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

        public string FullName
        {
            get
            {
                return _FullName;
            }
            set
            {
                _FullName = value;
                OnPropertyChanged("FullName");
            }
        }

        public string Password
        {
            get
            {
                return _Password;
            }
            set
            {
                _Password = value;
                OnPropertyChanged("Password");
            }
        }

        public string Email
        {
            get
            {
                return _Email;
            }
            set
            {
                _Email = value;
                OnPropertyChanged("Email");
            }
        }

        public string ProfileImage
        {
            get
            {
                return _ProfileImage;
            }
            set
            {
                _ProfileImage = value;
                OnPropertyChanged("ProfileImage");
            }
        }

        public string CapturedImgPath
        {
            get
            {
                return _CapturedImgPath;
            }
            set
            {
                _CapturedImgPath = value;
                OnPropertyChanged("CapturedImgPath");
            }
        }

        public string UserAutoSavePrefix
        {
            get
            {
                return _UserAutoSavePrefix;
            }
            set
            {
                _UserAutoSavePrefix = value;
                OnPropertyChanged("UserAutoSavePrefix");
            }
        }

        public bool IsAutoSaveEnabled
        {
            get
            {
                return _IsAutoSaveEnabled;
            }
            set
            {
                _IsAutoSaveEnabled = value;
                OnPropertyChanged("IsAutoSaveEnabled");
            }
        }

        public string LastUsedApplication
        {
            get
            {
                return _LastUsedApplication;
            }
            set
            {
                _LastUsedApplication = value;
                OnPropertyChanged("LastUsedApplication");
            }
        }

        public UserLevel UserLevel
        {
            get
            {
                return _UserLevel;
            }
            set
            {
                _UserLevel = value;
                OnPropertyChanged("UserLevel");
            }
        }
    }
}
