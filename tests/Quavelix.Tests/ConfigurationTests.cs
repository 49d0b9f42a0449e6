/*
 * Tests the configuration singleton's start-up, settings round trip, refusal of a corrupted
 * database, version check and the mailing of the log file. Each test begins with
 * TestData.FreshStart, so the data folder is rebuilt from nothing before the checks. The checks
 * read state on the same ConfigurationManager and DataFileManager instances that later tests
 * reuse.
 */
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading.Tasks;
using Quavelix.Data;
using Quavelix.Data.Entities;
using Quavelix.Domain.Configuration;
using Quavelix.Domain.Exceptions;
using Xunit;

namespace Quavelix.Tests
{
    [Collection("Quavelix")]
    public class ConfigurationTests
    {
        [Fact]
        public void StartUpCreatesSettingsAndDatabaseThenIsNoLongerFirstUse()
        {
            TestData.FreshStart();
            var configuration = ConfigurationManager.Instance;
            Assert.True(configuration.InitializationSucceeded);
            // A start with no data folder is first use and creates the non-XML database.
            Assert.True(configuration.IsFirstUse);
            Assert.False(configuration.IsXmlDatabase);
            Assert.True(File.Exists(DataFileManager.Instance.SettingsFileFullName));
            Assert.True(File.Exists(DataFileManager.Instance.DatabaseFileFullName));
            Assert.Equal("1.0.0", configuration.CurrentVersion);

            File.WriteAllText(Path.Combine(DataFileManager.Instance.UserTempFolder, "screenshot.png"), "x");
            // Everything put in the user temp folder, such as the screenshot written here, is
            // expected to be removed.
            configuration.ClearTempData();
            Assert.Empty(Directory.GetFiles(DataFileManager.Instance.UserTempFolder));

            // The settings file now exists, so a second start is no longer first use.
            configuration.Initialize();
            Assert.False(configuration.IsFirstUse);
        }

        [Fact]
        public void OptionsAreSavedAndReadBackAtNextStart()
        {
            TestData.FreshStart();
            var infos = new UserInfos { Titre = "Psychologue", Nom = "Martin", Prenom = "Anne", Email = "anne@example.org", NumeroAdeli = "123", Adresse = "1 rue A", Telephone = "0102", Institution = "CMP" };
            ConfigurationManager.Instance.UserSettings.SetUserInfos(infos);
            ConfigurationManager.Instance.SaveSettings();

            // Initialize is run again so the values read back come from the saved settings.
            ConfigurationManager.Instance.Initialize();
            UserInfos read = ConfigurationManager.Instance.UserSettings.GetUserInfos();
            Assert.Equal(new[] { "Psychologue", "Martin", "Anne", "anne@example.org", "123", "1 rue A", "0102", "CMP" },
                         new[] { read.Titre, read.Nom, read.Prenom, read.Email, read.NumeroAdeli, read.Adresse, read.Telephone, read.Institution });
        }

        [Fact]
        public void CorruptedDatabaseStopsStartUp()
        {
            TestData.FreshStart();
            // A 16384-byte file of one repeated byte is not a usable database, so start-up must
            // throw CorruptedDatabaseException.
            File.WriteAllBytes(DataFileManager.Instance.DatabaseFileFullName, System.Linq.Enumerable.ToArray(System.Linq.Enumerable.Repeat((byte)0xAB, 16384)));
            try
            {
                Assert.Throws<CorruptedDatabaseException>(() => ConfigurationManager.Instance.Initialize());
            }
            finally
            {
                // Removed even when the assertion fails, so the broken file cannot reach later
                // starts.
                File.Delete(DataFileManager.Instance.DatabaseFileFullName);
            }
        }

        [Fact]
        public void VersionCheckUsesTheSavedVersionFile()
        {
            TestData.FreshStart();
            var configuration = ConfigurationManager.Instance;
            string versionFile = DataFileManager.Instance.NewVersionFileFullName;

            // Local version is 1.0.0; components compare as numbers, so the 10 in 1.10 beats 0 and
            // a new version is reported while the file is kept.
            File.WriteAllText(versionFile, "<version>1.10</version>");
            configuration.CheckNewVersionAvailable();
            Assert.True(configuration.IsNewVersionAvailable);
            Assert.True(File.Exists(versionFile));

            // The same version as the local one is not new, and the saved file is deleted.
            File.WriteAllText(versionFile, "<version>1.0.0</version>");
            configuration.CheckNewVersionAvailable();
            Assert.False(configuration.IsNewVersionAvailable);
            Assert.False(File.Exists(versionFile));

            // Compared as numbers, 9 < 10, so 1.9 is older than 1.10, although as text "1.9" sorts
            // after "1.10".
            Assert.False(ConfigurationManager.IsLocalVersionUpToDate("1.9", "1.10"));
            // A missing component counts as zero, so 1.2.0 equals 1.2 and is up to date.
            Assert.True(ConfigurationManager.IsLocalVersionUpToDate("1.2.0", "1.2"));
        }

        [Fact]
        public async Task LogFileIsMailedToSupport()
        {
            TestData.FreshStart();
            string logFile = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "quavelix-log.txt");
            File.WriteAllText(logFile, "ligne de log");
            var listener = new TcpListener(IPAddress.Loopback, 52525);
            listener.Start();
            try
            {
                // The session is received on a background task while SendLogfileBySupport runs on
                // this thread.
                Task<string> server = Task.Run(() => FakeSmtpServer.ReceiveOne(listener));
                ConfigurationManager.Instance.SendLogfileBySupport();
                // A 5 s delay wins the race if no mail arrives, so the test fails instead of
                // hanging.
                Assert.Same(server, await Task.WhenAny(server, Task.Delay(5000)));
                Assert.Contains("RCPT TO:<support@helpdesk.example>", await server);
                Assert.Contains("quavelix-log.txt", await server);
            }
            finally
            {
                listener.Stop();
            }

            // Nobody listens any more: the failure reaches the caller (the error screen reports it).
            Assert.ThrowsAny<Exception>(() => ConfigurationManager.Instance.SendLogfileBySupport());
        }
    }
}
