using System.Collections.Generic;
using System.Runtime.Serialization;

namespace SelriRix.ApplicationService.Share.Settings
{
    /// <summary>
    /// The settings keyed by their exact key (case matters, as in the database).
    /// </summary>
    [DataContract]
    public class SettingManager
    {
        [DataMember]
        Dictionary<string, Setting> _settings = new Dictionary<string, Setting>();

        public SettingManager()
        {
        }

        public int Count
        {
            get { return _settings.Count; }
        }

        /// <summary>
        /// Get returns null for a missing key; set adds or replaces.
        /// </summary>
        public Setting this[string key]
        {
            get
            {
                Setting setting;
                _settings.TryGetValue(key, out setting);
                return setting;
            }
            set { _settings[key] = value; }
        }

        /// <summary>
        /// Adds the setting, or replaces the one with the same key.
        /// </summary>
        public void Add(Setting setting)
        {
            _settings[setting.Key] = setting;
        }
    }
}
