using System;
using System.Collections.Specialized;
using System.ComponentModel;
using System.IO;
using System.Net.Mail;
using Quavelix.Data;
using Quavelix.Data.Entities;
using Quavelix.Domain.Exceptions;
using static Quavelix.Domain.Tools.Messages.MessageManager;
using GalaSoft.MvvmLight.Threading;
using log4net;
using System.Xml.Linq;


namespace Quavelix.Domain.Configuration
{
    public class ConfigurationManager
    {
        private static readonly ILog Log = LogManager.GetLogger(typeof(ConfigurationManager));

        #region Constructor

        /// <summary>
        /// Private, so Instance is the only way to get an object.
        /// </summary>
        private ConfigurationManager()
        {
        }

        #endregion

        #region Singleton
        private static ConfigurationManager _instance;

        public static ConfigurationManager Instance
        {
            get
            {
                // First call of the singleton
                if (_instance == null)
                {
                    // Created on first access. Its properties stay at their defaults until
                    // Initialize is called.
                    _instance = new ConfigurationManager();
                }
                return _instance;
            }
        }
        #endregion

        #region Public properties
        /// <summary>
        /// Retourne vrai lorsque l'initialisation de l'application s'est déroulée sans erreurs
        /// </summary>
        public bool InitializationSucceeded { get; private set; }

        /// <summary>
        /// Retourne vrai si c'est la première fois que l'utilisateur utilise l'application
        /// </summary>
        public bool IsFirstUse { get; private set; }

        /// <summary>
        /// Retourne vrai si l'application utilise une base de données XML
        /// </summary>
        public bool IsXmlDatabase { get; private set; }

        /// <summary>
        /// Retourn la version actuelle complète de l'application
        /// </summary>
        public string CurrentVersion
        {
            get
            {
                return QuavelixVersionAttribute.GetVersion();
            }
        }

        /// <summary>
        /// Retourne la date de la version actuelle de l'application
        /// </summary>
        public string CurrentVersionDate
        {
            get
            {
                return QuavelixVersionAttribute.GetVersionDate();
            }
        }
        #endregion

        #region Methods

        /// <summary>
        /// Initialise les paramètres de configuration de l'application
        /// </summary>
        public void Initialize()
        {
            // Ecrire les informations de l'OS et de la version de l'application dans les logs
            string osInfo = GetOsInfo();
            Log.InfoFormat("Système d'exploitation = {0}", osInfo);
            Log.InfoFormat("Version courante = {0}", CurrentVersion);

            // Initialiser l'accès au thread d'origine
            DispatcherHelper.Initialize();

            // Définir le type de base de données à utiliser
            ReadAppSettings();

            // Must come after ReadAppSettings, because the database kind decides which data files
            // are used. The file paths read below come from this call.
            DataFileManager.Instance.Initialize(IsXmlDatabase);

            // Vérifier si c'est la première fois que l'application est utilisée
            // Si oui, l'utilisateur verra le message après la création de nouveaux fichiers de configuration
            IsFirstUse = !File.Exists(DataFileManager.Instance.SettingsFileFullName);
            // IsFirstUse is set before the settings are loaded, which may create the settings
            // file, so it reflects the state before this start.
            Log.InfoFormat("Base de données = {0}", DataFileManager.Instance.DatabaseFileFullName);
            if (IsFirstUse)
            {
                Log.Info("Premier démarrage de l'application");
            }

            // Charger les paramètres utilisateur
            UserSettings = UserSettings.Initialize(DataFileManager.Instance.SettingsFileFullName);
            // Only whether a key is present is logged, never the key itself.
            Log.InfoFormat("Numéro de licence présent = {0}", !string.IsNullOrEmpty(UserSettings.LicenceKey));

            // Vérifier si la base de données n'est pas corrompue (si base de données NDB choisie)
            if (!IsXmlDatabase && new DatabaseInstance().IsDatabaseCorrupted())
            {
                // The exception reaches the caller, and InitializationSucceeded stays false. Any
                // earlier exception leaves it false as well.
                throw new CorruptedDatabaseException();
            }

            // Tout s'est bien passé
            InitializationSucceeded = true;
            Log.Info("Initialisation terminée");
        }

        /// <summary>
        /// Supprimer tous les fichiers du dossier temporaire
        /// </summary>
        public void ClearTempData()
        {
            // Si le dossier temporaire n'a pas pu être créé correctement, on ne vide pas le dossier
            if (string.IsNullOrEmpty(DataFileManager.Instance.UserTempFolder))
            {
                // Without a temp folder there is nothing to clear.
                return;
            }

            // The first file that cannot be deleted ends the loop, and later files stay. The error
            // is logged and not rethrown.
            try
            {
                foreach (string tempFile in Directory.EnumerateFiles(DataFileManager.Instance.UserTempFolder))
                {
                    File.Delete(tempFile);
                }
            }
            catch
            {
                Log.ErrorFormat("Impossible de vider le répertoire temporaire");
            }
        }

        /// <summary>
        /// Retourne l'architecture du processeur (32 ou 64 bits)
        /// </summary>
        private static int GetOsArchitecture()
        {
            string pa = Environment.GetEnvironmentVariable("PROCESSOR_ARCHITECTURE");
            // Empty or missing PROCESSOR_ARCHITECTURE, or a value whose first three characters are
            // "x86" in any case, gives 32; any other value, such as "AMD64", gives 64.
            return ((!string.IsNullOrEmpty(pa) && string.Compare(pa, 0, "x86", 0, 3, true) != 0) ? 64 : 32);
        }

        /// <summary>
        /// Retourne une chaîne de caractères décrivant le système d'exploitation
        /// </summary>
        public static string GetOsInfo()
        {
            // Get OperatingSystem information from the system namespace.
            OperatingSystem osInfo = Environment.OSVersion;

            // Determine OperatingSystem version.
            Version version = osInfo.Version;
            String operatingSystem = "";

            // Other platforms and versions not listed leave the string empty. Any 6.x other than
            // 6.0 is reported as "7".
            switch (osInfo.Platform)
            {
                case PlatformID.Win32Windows:
                    // Test for the Windows 95, 98, 98SE, ME version.
                    switch (version.Minor)
                    {
                        case 0:
                            operatingSystem = "95";
                            break;
                        case 10:
                            if (version.Build == 2222) operatingSystem = "98SE";
                            else operatingSystem = "98";
                            break;
                        case 90:
                            operatingSystem = "Me";
                            break;
                    }
                    break;

                case PlatformID.Win32NT:
                    // Test for the Windows NT or 2000 or XP or Vista version.
                    switch (version.Major)
                    {
                        case 3:
                            operatingSystem = "NT 3.51";
                            break;
                        case 4:
                            operatingSystem = "NT 4.0";
                            break;
                        case 5:
                            if (version.Minor == 0) operatingSystem = "2000";
                            else operatingSystem = "XP";
                            break;
                        case 6:
                            if (version.Minor == 0) operatingSystem = "Vista";
                            else operatingSystem = "7";
                            break;
                    }
                    break;
            }

            // Append Service Pack version.
            if (operatingSystem != "")
            {
                // The prefix and the suffixes are added only when a version was recognised, so an
                // unknown system gives "". Example result: "Windows XP Service Pack 3 32-bit".
                operatingSystem = "Windows " + operatingSystem;
                if (osInfo.ServicePack != "")
                {
                    operatingSystem += " " + osInfo.ServicePack;
                }
                operatingSystem += " " + GetOsArchitecture() + "-bit";
            }
            
            return operatingSystem;
        }

        /// <summary>
        /// Lecture du fichier de configuration de l'application
        /// </summary>
        private void ReadAppSettings()
        {
            // Only the exact value "xml" selects the XML database. A missing key or any other
            // value selects NDB.
            NameValueCollection appSettings = System.Configuration.ConfigurationManager.AppSettings;

            // Type de base de données utilisée
            if (appSettings["DatabaseType"] == "xml")
            {
                IsXmlDatabase = true;
            }
            else
            {
                IsXmlDatabase = false;
            }
        }

        /// <summary>
        /// Paramètres de l'utilisateur
        /// </summary>
        public UserSettings UserSettings { get; private set; }

        /// <summary>
        /// Sauvegarder les paramètres de l'utilisateur
        /// </summary>
        public void SaveSettings()
        {
            // Needs Initialize to have run first, since UserSettings is null until then.
            UserSettings.SaveSettings(DataFileManager.Instance.SettingsFileFullName);
        }

        /// <summary>
        /// Retourne vrai si une nouvelle version de l'application est disponible
        /// </summary>
        public bool IsNewVersionAvailable { get; private set; }

        /// <summary>
        /// Retourne vrai si la version locale est plus récente que la version en ligne
        /// </summary>
        /// <param name="localVersionString">Numéro de version formaté en chaîne de caractères</param>
        /// <param name="onlineVersionString">Numéro de version formaté en chaîne de caractères</param>
        public static bool IsLocalVersionUpToDate(string localVersionString, string onlineVersionString)
        {
            // Each string must hold two to four numeric parts or the constructor throws; both
            // callers catch this. A missing part counts as lower than zero, so "1.2" is older than
            // "1.2.0".
            Version localVersion = new Version(localVersionString);
            Version onlineVersion = new Version(onlineVersionString);
            // Parts are compared as numbers, so "1.10" is newer than "1.9". Equal versions count
            // as up to date.
            if (localVersion.CompareTo(onlineVersion) == -1)
            {
                return false;
            }
            return true;
        }

        private void CheckOnlineVersion()
        {
            BackgroundWorker downloadWorker = new BackgroundWorker();
            downloadWorker.DoWork += (o, ea) =>
            {
                try
                {
                    // Télécharger le fichier de version contenant le numéro de version
                    // disponible en ligne
                    XDocument versionXml = null;
                    // This runs on the worker thread, so a slow or failed download never blocks
                    // startup. Any failure is only logged.
                    versionXml = XDocument.Load(System.Configuration.ConfigurationManager.AppSettings["VersionUrl"] ?? "http://updates.example/version.xml");

                    // Récupérer le numéro de version
                    string xmlVersion = versionXml.Root.Value.Trim();

                    // Comparer la version locale et la version en ligne
                    if (!IsLocalVersionUpToDate(CurrentVersion, xmlVersion))
                    {
                        // La version locale est moins récente que la version en ligne
                        Log.InfoFormat("Nouvelle version disponible. Version courante = {0}, version en ligne = {1}", CurrentVersion, xmlVersion);
                        // Sauvegarde du numéro de version en local afin d'afficher le message sur l'écran d'accueil au prochain démarrage
                        versionXml.Save(DataFileManager.Instance.NewVersionFileFullName);
                    }
                }
                catch (Exception ex)
                {
                    Log.Error("Erreur lors de la recherche d'une mise à jour en ligne", ex);
                }
            };

            // BackgroundWorker raises this on the context captured by RunWorkerAsync, which is the
            // UI thread when it is started from there.
            downloadWorker.RunWorkerCompleted += (o, ea) =>
            {
                if (ea.Error != null)
                {
                    ErrorMessageHelper.Send(ea.Error);
                }
            };

            // Returns at once; the download finishes later.
            downloadWorker.RunWorkerAsync();
        }

        /// <summary>
        /// Vérifier en ligne si une nouvelle version est disponible
        /// </summary>
        public void CheckNewVersionAvailable()
        {
            // Reset first, so that any failure below leaves the flag false.
            IsNewVersionAvailable = false;

            try
            {
                // Vérification de la version locale
                if (File.Exists(DataFileManager.Instance.NewVersionFileFullName))
                {
                    // Si le fichier de version xml existe en local, vérifier si la version est plus
                    // récente que la version actuelle et afficher/notifier à l'ouverture suivante de l'application
                    XDocument versionXml = XDocument.Load(DataFileManager.Instance.NewVersionFileFullName);
                    string xmlVersion = versionXml.Root.Value.Trim();
                    // The flag comes only from a file saved by an earlier start. The online check
                    // below runs afterwards and in the background, so what it finds shows up only
                    // on the next start.
                    if (!IsLocalVersionUpToDate(CurrentVersion, xmlVersion))
                    {
                        IsNewVersionAvailable = true;
                    }
                    else
                    {
                        // Supprimer le fichier de version local car la version locale est à jour.
                        File.Delete(DataFileManager.Instance.NewVersionFileFullName);
                    }
                }

                // Vérification de la version en ligne
                CheckOnlineVersion();
            }
            catch (Exception ex)
            {
                Log.Error("Erreur lors de la vérification de mise à jour", ex);
            }
        }

        /// <summary>
        /// Envoie le fichier de log (quavelix-log.txt, dans le répertoire de l'application) au support
        /// par mail, à appSettings["SupportMailAddress"] par le serveur appSettings["SmtpHost"] et
        /// ["SmtpPort"]. Any failure (no log file, no server) reaches the caller.
        /// </summary>
        public void SendLogfileBySupport()
        {
            NameValueCollection appSettings = System.Configuration.ConfigurationManager.AppSettings;
            string supportAddress = appSettings["SupportMailAddress"];
            string logFile = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "quavelix-log.txt");

            // The log file stays open for writing by log4net, so it is read with shared access.
            MemoryStream logContent = new MemoryStream();
            using (FileStream logStream = new FileStream(logFile, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
            {
                logStream.CopyTo(logContent);
            }
            logContent.Position = 0;

            string sender = UserSettings != null && !string.IsNullOrEmpty(UserSettings.Email) ? UserSettings.Email : supportAddress;
            using (MailMessage message = new MailMessage(sender, supportAddress))
            using (SmtpClient client = new SmtpClient(appSettings["SmtpHost"], int.Parse(appSettings["SmtpPort"] ?? "25")))
            {
                message.Subject = string.Format("Quavelix {0} - fichier de log", CurrentVersion);
                message.Body = string.Format("Système d'exploitation = {0}{1}Utilisateur = {2} {3}",
                                             GetOsInfo(), Environment.NewLine,
                                             UserSettings != null ? UserSettings.Prenom : null, UserSettings != null ? UserSettings.Nom : null);
                message.Attachments.Add(new Attachment(logContent, "quavelix-log.txt"));
                client.Send(message);
            }
            Log.Info("Fichier de log envoyé au support");
        }
        #endregion
    }

}
