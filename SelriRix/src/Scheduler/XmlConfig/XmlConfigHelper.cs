using System.IO;
using System.Runtime.Serialization;
using System.Text;
using System.Xml;

namespace SelriRix.Scheduler.XmlConfig
{
    /// <summary>
    /// XML form of schedules and tasks: the DataContractSerializer output of the object, with the
    /// known types of its commands and schedules. Used for the database, the central server and
    /// task files.
    /// </summary>
    public static class XmlConfigHelper
    {
        public static string ToXml<T>(T obj)
        {
            DataContractSerializer serializer = new DataContractSerializer(typeof(T));
            StringBuilder sb = new StringBuilder();
            using (XmlWriter writer = XmlWriter.Create(sb, new XmlWriterSettings { Indent = true }))
            {
                serializer.WriteObject(writer, obj);
            }
            return sb.ToString();
        }

        /// <summary>
        /// Throws SerializationException when the text is not such XML.
        /// </summary>
        public static T FromXml<T>(string xml)
        {
            DataContractSerializer serializer = new DataContractSerializer(typeof(T));
            using (XmlReader reader = XmlReader.Create(new StringReader(xml)))
            {
                return (T)serializer.ReadObject(reader);
            }
        }
    }
}
