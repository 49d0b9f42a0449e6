using System.IO;
using System.Reflection;
using System.Text;

namespace Quavelix.Domain.Properties
{
    /// <summary>
    /// The assembly's embedded resources (files under Properties/Resources): the Word and Excel
    /// templates and the Annexes norm table.
    /// </summary>
    internal class Resources
    {
        /// <summary>
        /// Excel logbook with the tables ArchivesTable and NotesTable.
        /// </summary>
        internal static byte[] LogbookTemplate
        {
            get { return GetBytes("LogbookTemplate.xlsx"); }
        }

        /// <summary>
        /// Word template of the standard analysis ("Analyse classique").
        /// </summary>
        internal static byte[] SubjectTemplate
        {
            get { return GetBytes("SubjectTemplate.docx"); }
        }

        /// <summary>
        /// Word template of the alternative (CHC) analysis.
        /// </summary>
        internal static byte[] SubjectChcTemplate
        {
            get { return GetBytes("SubjectChcTemplate.docx"); }
        }

        /// <summary>
        /// Word template of the technical synthesis (Lecerf).
        /// </summary>
        internal static byte[] LecerfTemplate
        {
            get { return GetBytes("LecerfTemplate.docx"); }
        }

        /// <summary>
        /// Norm table read by AnnexeManager (a placeholder table, see the file's header).
        /// </summary>
        internal static string Annexes
        {
            get { return Encoding.UTF8.GetString(GetBytes("Annexes.xml")); }
        }

        private static byte[] GetBytes(string name)
        {
            using (Stream stream = Assembly.GetExecutingAssembly().GetManifestResourceStream("Quavelix.Domain.Properties.Resources." + name))
            using (MemoryStream memoryStream = new MemoryStream())
            {
                stream.CopyTo(memoryStream);
                return memoryStream.ToArray();
            }
        }
    }
}
