using System.Configuration;

namespace GelMan.Properties
{
    /// <summary>
    /// The program's per-user settings, kept in the user's user.config.
    /// </summary>
    internal sealed class Settings : ApplicationSettingsBase
    {
        private static Settings defaultInstance = (Settings)Synchronized(new Settings());

        public static Settings Default
        {
            get { return defaultInstance; }
        }

        /// <summary>
        /// Set when the user ticked "Do not show again" on the accepted EULA.
        /// </summary>
        [UserScopedSetting]
        [DefaultSettingValue("False")]
        public bool DoNotShowEULA
        {
            get { return (bool)this["DoNotShowEULA"]; }
            set { this["DoNotShowEULA"] = value; }
        }
    }
}
