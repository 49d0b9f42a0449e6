/*
 * Builds the shared environment for the desktop tests and tears it down after them. The
 * constructor sets up the application server's configuration, fills its static state, sets an
 * authorisation status and opens its WCF host by calling the controller's private methods. It then
 * starts the desktop service against that server and connects the desktop client to the service,
 * waiting for each step to complete. Fixed local ports and a fresh work directory keep the pieces
 * apart. The static helpers poll conditions, call private methods, read the native call log and
 * send messages as the server would.
 */
using System;
using System.Collections.Concurrent;
using System.IO;
using System.Linq;
using System.Reflection;
using System.ServiceModel;
using System.Threading;
using DesktopClient;
using SelriRix.ApplicationService.Processing;
using SelriRix.DesktopService.Processing;
using SelriRix.Messaging;
using SelriRix.Share.Central;
using Xunit;
using AppConfiguration = SelriRix.ApplicationService.Processing.Configuration;
using AppController = SelriRix.ApplicationService.Processing.Service1Controller;
using DeskConfiguration = SelriRix.DesktopService.Processing.Configuration;
using DeskController = SelriRix.DesktopService.Processing.Service1Controller;

namespace DesktopService.Tests
{
    [CollectionDefinition("Desktop")]
    public class DesktopCollection : ICollectionFixture<DesktopFixture> { }

    /// <summary>
    /// An application server opened behind the licence gate (ApplicationStatic filled and the WCF
    /// host opened the way its Service1Controller does once authorised), the desktop service
    /// started on it, and a desktop client connected to the desktop service.
    /// </summary>
    public class DesktopFixture : IDisposable
    {
        /// <summary>
        /// The application server, desktop service and wake-on-LAN use fixed loopback ports.
        /// </summary>
        public const int AppPort = 18741, DesktopPort = 18742, WolPort = 18743;
        /// <summary>
        /// A new directory for each run, so files from earlier runs cannot satisfy a wait.
        /// </summary>
        public static readonly string WorkDir = Path.Combine(Path.GetTempPath(), "ds-tests-" + Guid.NewGuid().ToString("N"));

        private readonly AppController _appController;
        public readonly DeskController Service;
        public readonly DesktopServiceProxy Client;
        public readonly ConcurrentQueue<Message> ClientMessages = new ConcurrentQueue<Message>();

        public DesktopFixture()
        {
            Directory.CreateDirectory(WorkDir);
            // Sends the native call log into the work directory, where NativeRecord reads it.
            Environment.SetEnvironmentVariable("SELRIRIX_NATIVE_LOG", Path.Combine(WorkDir, "native.log"));

            AppConfiguration appConfiguration = AppConfiguration.Instance();
            appConfiguration.ConnectionString = "Host=127.0.0.1;Username=selririx;Password=selririx;Database=selririx";
            appConfiguration.MaxConnections = 100;
            appConfiguration.MaxReceivedMessageSize = 10485760;
            appConfiguration.ApplicationServiceURL = string.Format("net.tcp://127.0.0.1:{0}/ApplicationService.rem", AppPort);
            _appController = new AppController();
            Invoke(_appController, "InitialiseApplicationStatic");
            // Sets the authorisation status before InitialiseWCF, which opens the host only after
            // the licence gate.
            ApplicationStatic.AuthorisationStatus = new AuthorisationStatus();
            Invoke(_appController, "InitialiseWCF");

            DeskConfiguration configuration = DeskConfiguration.Instance();
            configuration.ApplicationServiceUrl = string.Format("net.tcp://127.0.0.1:{0}/", AppPort);
            configuration.DesktopServicePort = DesktopPort;
            configuration.HeartBeatInterval = 30000;
            Service = new DeskController();
            Service.Start(new string[0]);
            FieldInfo host = typeof(DeskController).GetField("_desktopServerController", BindingFlags.Instance | BindingFlags.NonPublic);
            // Start returns before the service's host exists, so this polls the private field for
            // up to 30 seconds.
            Assert.True(WaitFor(() => host.GetValue(Service) != null, 30), "desktop service host not opened");

            DesktopClient.Configuration clientConfiguration = DesktopClient.Configuration.Instance();
            clientConfiguration.DesktopServicePort = DesktopPort;
            clientConfiguration.HeartBeatInterval = 30000;
            Client = DesktopServiceProxy.Instance();
            // Every message the client receives is queued, so tests can count or search them
            // later.
            Client.OnServerMessage += m => ClientMessages.Enqueue(m);
            Assert.True(WaitFor(DesktopStatic.DesktopClientConnected, 20), "desktop client not connected");
        }

        /// <summary>The calls the native stand-in recorded for this test run.</summary>
        public static string NativeRecord()
        {
            string log = Path.Combine(WorkDir, "native.log");
            // Returns an empty string until the first native call writes the log.
            return File.Exists(log) ? File.ReadAllText(log) : "";
        }

        public static void Invoke(object target, string method)
        {
            // Finds non-public instance methods only, and calls them with no arguments.
            target.GetType().GetMethod(method, BindingFlags.Instance | BindingFlags.NonPublic).Invoke(target, null);
        }

        /// <summary>
        /// Polls every 100 ms until the deadline, and then checks once more. Exceptions are taken
        /// as false while polling, but the last check lets them through.
        /// </summary>
        public static bool WaitFor(Func<bool> condition, double seconds)
        {
            DateTime end = DateTime.Now.AddSeconds(seconds);
            while (DateTime.Now < end)
            {
                try { if (condition()) return true; } catch (Exception) { }
                Thread.Sleep(100);
            }
            return condition();
        }

        public T WaitForClientMessage<T>(Func<T, bool> match, double seconds) where T : CommandBase
        {
            T found = null;
            // Returns the first received command of type T that matches, or null once the time
            // runs out.
            WaitFor(() => (found = ClientMessages.Select(m => m.Command).OfType<T>().FirstOrDefault(match)) != null, seconds);
            return found;
        }

        /// <summary>The application server's relay to this PC's desktop service.</summary>
        public static void SendFromServer(CommandBase command)
        {
            // Addresses the message from ADMIN to this machine's name, so the server relays it to
            // the local desktop service.
            new ApplicationServer().SendMessage(new Message(new Header("ADMIN", Environment.MachineName), command));
        }

        public void Dispose()
        {
            // Shuts down in reverse order: client, then desktop service, then the application
            // server's host.
            Client.Stop();
            Service.Stop();
            ServiceHost host = (ServiceHost)typeof(AppController).GetField("_svh", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(_appController);
            host.Abort();
            // A failure to delete the work directory is ignored, so the run still finishes.
            try { Directory.Delete(WorkDir, true); } catch (Exception) { }
        }
    }
}
