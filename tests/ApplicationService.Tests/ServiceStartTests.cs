/*
 * Starts the application service in-process the way its host starts it, and captures everything it
 * writes to the console. Run swaps Console.Out for a synchronized writer and can poll the output
 * until a message appears. It restores the old writer even if the action throws. The tests check
 * that a start without authorisation still loads the database but never opens the WCF host, that a
 * stop after a failed start completes, and that typed console commands are handled and QUIT ends
 * the service.
 */
using System;
using System.IO;
using SelriRix.ApplicationService.Processing;
using Xunit;

namespace ApplicationService.Tests
{
    /// <summary>AS1 and AS2: the service started in-process as mono-service starts it (OnStart).</summary>
    [Collection("ApplicationStatic")]
    public class ServiceStartTests
    {
        /// <summary>
        /// Runs an action with console output captured, then returns the text. If until is given,
        /// it polls that text for up to 10000 ms before the console is restored.
        /// </summary>
        private static string Run(Action action, Func<string, bool> until = null)
        {
            var output = new StringWriter();
            var old = Console.Out;
            // Writes can come from timer threads as well as the test thread, so the captured
            // writer is wrapped to serialise them.
            Console.SetOut(TextWriter.Synchronized(output));
            try
            {
                action();
                if (until != null) AppServerHost.WaitUntil(() => until(output.ToString()), 10000);
            }
            finally { Console.SetOut(old); }
            return output.ToString();
        }

        [Fact]
        public void StartLoadsDatabaseAndLicenceIsRefused()
        {
            // Clears any authorisation left by an earlier test, so the start has to pass through
            // the licence check itself.
            ApplicationStatic.AuthorisationStatus = null;
            var service = new Service1Controller();
            // Start returns before the check has finished, so the run waits until the refusal
            // message is written.
            string text = Run(() => service.Start(new string[0]),
                o => o.Contains("Not authorised, please contact Contoso Support"));

            Assert.True(service.Active);
            Assert.Contains("Loading Settings...", text);
            Assert.Contains("LogHeartBeat=", text);
            Assert.Equal(-1, ApplicationStatic.GroupList[0].ParentGroupID);
            Assert.NotNull(ApplicationStatic.ComputerList[0]);
            Assert.Contains(ApplicationStatic.ScheduleCache.GetAllSchedules(), s => s.ScheduleID == 0);
            // The stored password is read back already decrypted.
            Assert.Equal("selririx", ApplicationStatic.Configuration.SelriRixPassword); // decrypted
            Assert.NotNull(ApplicationStatic.EmailProcessor);
            // Nothing passed the gate: the WCF host never opened and no reply was stored.
            Assert.Null(ApplicationStatic.AuthorisationStatus);
            Assert.DoesNotContain("Listening for Desktop services", text);
        }

        [Fact]
        public void StopAfterAStartThatFoundNoDatabase()
        {
            // Creates the DAL and schedule cache singletons while the connection string still
            // points at the working database.
            var dal = DAL.Instance();
            ScheduleCache.Instance();
            // Reads the DAL's private connection string so it can be broken for the start and put
            // back afterwards.
            var field = typeof(DAL).GetField("_connectionString", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance);
            string connection = (string)field.GetValue(dal);
            ApplicationStatic.EmailProcessor = null; // as in a fresh process
            ApplicationStatic.CentralManager = null;
            var service = new Service1Controller();
            // Changes the port to 1, where no database is reached, so the start fails to load.
            field.SetValue(dal, connection.Replace("Port=5432", "Port=1"));
            // Record.Exception takes whatever the failed start throws, so the test goes on to
            // Stop.
            try { Record.Exception(() => Run(() => service.Start(new string[0]))); }
            finally { field.SetValue(dal, connection); }

            // Stop has to complete even though the start never loaded anything and the processors
            // set to null above are still null.
            Run(service.Stop);
            Assert.False(service.Active);
        }

        [Fact]
        public void TypedCommands()
        {
            // Fills the shared static tables that the list and clean commands read.
            AppServerHost.Fill();
            var service = new Service1Controller();
            // Marks the controller active without starting it, so commands run against the static
            // tables only.
            typeof(Service1Controller).GetField("_active", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance)
                .SetValue(service, true);
            // Commands are given in mixed case, and one of them is unknown.
            string text = Run(() => { foreach (var c in new[] { "help", "LIST", "CLEAN", "other" }) service.ExecuteCommand(c); });

            Assert.Contains("EXEC: [help]", text);
            Assert.Contains("QUIT - Stop application service and exit", text);
            Assert.Contains("List desktop client status", text);
            Assert.Contains("Disconnect stale client callbacks", text);
            // None of these commands, including the unknown one, stops the service.
            Assert.True(service.Active);
            Run(() => service.ExecuteCommand("QUIT"));
            Assert.False(service.Active);
        }
    }
}
