using System;
using System.IO;
using log4net;

namespace Quavelix.Data
{
    /// <summary>
    /// Places of the data files: the settings, the database (XML or NDB), the version file and the
    /// temporary folder, all in one data folder.
    /// </summary>
    public class DataFileManager
    {
        private static readonly ILog Log = LogManager.GetLogger(typeof(DataFileManager));
        private static DataFileManager _instance;

        private DataFileManager()
        {
        }

        public static DataFileManager Instance
        {
            get
            {
                if (_instance == null)
                {
                    _instance = new DataFileManager();
                }
                return _instance;
            }
        }

        public string DataFolderFullName { get; private set; }
        public string SettingsFileFullName { get; private set; }
        public string DatabaseFileFullName { get; private set; }
        public string NewVersionFileFullName { get; private set; }

        /// <summary>
        /// Empty when the temporary folder could not be created.
        /// </summary>
        public string UserTempFolder { get; private set; }

        /// <summary>
        /// Sets the paths. The data folder is appSettings["DataFolder"] (environment variables
        /// expanded, relative to the application folder), by default Quavelix in the user's
        /// application data; it is created when missing.
        /// </summary>
        public void Initialize(bool isXmlDatabase)
        {
            string dataFolder = System.Configuration.ConfigurationManager.AppSettings["DataFolder"];
            dataFolder = string.IsNullOrEmpty(dataFolder)
                ? Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "Quavelix")
                : Path.Combine(AppDomain.CurrentDomain.BaseDirectory, Environment.ExpandEnvironmentVariables(dataFolder));
            DataFolderFullName = Path.GetFullPath(dataFolder);
            Directory.CreateDirectory(DataFolderFullName);

            SettingsFileFullName = Path.Combine(DataFolderFullName, "settings.xml");
            DatabaseFileFullName = Path.Combine(DataFolderFullName, isXmlDatabase ? "Quavelix.xml" : "Quavelix.db");
            NewVersionFileFullName = Path.Combine(DataFolderFullName, "version.xml");

            try
            {
                UserTempFolder = Directory.CreateDirectory(Path.Combine(DataFolderFullName, "Temp")).FullName;
            }
            catch (Exception ex)
            {
                Log.Error("Impossible de créer le répertoire temporaire", ex);
                UserTempFolder = string.Empty;
            }
        }

        /// <summary>
        /// Replaces the database file by a copy of newDbFile. False, and the database unchanged,
        /// when the file is missing, is the database itself, or cannot be copied.
        /// </summary>
        public bool OverwriteDatabase(string newDbFile)
        {
            if (!File.Exists(newDbFile) || Path.GetFullPath(newDbFile) == DatabaseFileFullName)
            {
                return false;
            }
            try
            {
                File.Copy(newDbFile, DatabaseFileFullName, true);
                return true;
            }
            catch (Exception ex)
            {
                Log.Error("Impossible de remplacer la base de données", ex);
                return false;
            }
        }
    }
}
