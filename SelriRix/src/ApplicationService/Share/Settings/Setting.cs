/*
 * Holds one setting's key, its text value and a comment as a data contract, so all three
 * properties travel when the setting is serialized.
 */
using System.Runtime.Serialization;

namespace SelriRix.ApplicationService.Share.Settings
{
    /// <summary>
    /// One row of the Settings table. Values are text; callers convert them.
    /// </summary>
    [DataContract]
    public class Setting
    {
        public Setting()
        {
        }

        public Setting(string key, string value, string comment)
        {
            Key = key;
            Value = value;
            Comment = comment;
        }

        [DataMember]
        public string Key { get; set; }

        [DataMember]
        public string Value { get; set; }

        [DataMember]
        public string Comment { get; set; }

        public override string ToString()
        {
            // Null members format as empty text, so key Timeout, value 30 and no comment give
            // "Timeout=30 ()".
            return string.Format("{0}={1} ({2})", Key, Value, Comment);
        }
    }
}
