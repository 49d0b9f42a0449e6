using System.Collections.Generic;
using System.IO;
using System.Xml.Serialization;

namespace Quavelix.Data.Exchange
{
    /// <summary>
    /// Root of the exchange XML file: the subjects and the version of the application that wrote
    /// them.
    /// </summary>
    public class ExchangeDataModel
    {
        [XmlAttribute]
        public string AppVersion { get; set; }

        public List<ExchangeSubject> ExchangeSubjects { get; set; }

        /// <summary>
        /// Writes this model to the file, replacing it.
        /// </summary>
        public void ExportDatabase(string file, string appVersion)
        {
            AppVersion = appVersion;
            using (var stream = File.Create(file))
            {
                new XmlSerializer(typeof(ExchangeDataModel)).Serialize(stream, this);
            }
        }
    }
}
