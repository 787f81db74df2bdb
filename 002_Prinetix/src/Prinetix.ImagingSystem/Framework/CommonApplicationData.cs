using System;
using System.IO;
using System.Security.AccessControl;
using System.Security.Principal;

namespace Prinetix.WPF.Framework
{
    /// <summary>
    /// The per-machine data folder &lt;common application data&gt;\company\application, created on
    /// demand. With allUsers every user of the machine gets full control of it.
    /// </summary>
    public class CommonApplicationData
    {
        /// <summary>
        /// Root the folders are made under; the machine's common application data folder unless
        /// set otherwise (for example by tests).
        /// </summary>
        public static string RootFolder = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData);

        private readonly string _ApplicationFolderPath;

        public CommonApplicationData(string companyFolder, string applicationFolder, bool allUsers)
        {
            _ApplicationFolderPath = Path.Combine(RootFolder, companyFolder, applicationFolder.Replace('\\', Path.DirectorySeparatorChar));
            DirectoryInfo dir = Directory.CreateDirectory(_ApplicationFolderPath);
            if (allUsers && Environment.OSVersion.Platform == PlatformID.Win32NT)
            {
                DirectorySecurity security = dir.GetAccessControl();
                security.AddAccessRule(new FileSystemAccessRule(new SecurityIdentifier(WellKnownSidType.BuiltinUsersSid, null),
                    FileSystemRights.FullControl, InheritanceFlags.ContainerInherit | InheritanceFlags.ObjectInherit,
                    PropagationFlags.None, AccessControlType.Allow));
                dir.SetAccessControl(security);
            }
        }

        public string ApplicationFolderPath
        {
            get { return _ApplicationFolderPath; }
        }
    }
}
