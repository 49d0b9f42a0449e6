using SelriRix.ApplicationService.Share.Settings;

namespace DesktopClient
{
    /// <summary>
    /// State shared across the desktop client.
    /// </summary>
    public class DesktopClientStatic
    {
        private static SettingManager _settingManager;

        /// <summary>
        /// The settings last fetched from the desktop service; null until then.
        /// </summary>
        public static SettingManager SettingManager
        {
            get { return _settingManager; }
            set { _settingManager = value; }
        }
    }
}
