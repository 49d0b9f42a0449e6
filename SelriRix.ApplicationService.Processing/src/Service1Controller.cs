/*
 * Runs the application service as a Windows service, or as a console process through the public
 * Start and Stop wrappers. Startup loads shared state into ApplicationStatic from configuration
 * and the database, then starts a central manager whose Authorised and NotAuthorised events drive
 * the rest. On authorisation it opens a TCP WCF host for the application server contract, tests
 * the database and starts the statistics and heartbeat managers. Losing authorisation stops those
 * managers and closes the host. The _initiated, _authorised and _active flags track these phases
 * so shutdown only tears down what was started.
 */
namespace SelriRix.ApplicationService.Processing {
    using System;
    using System.Reflection;
    using System.ServiceProcess;
    using log4net; 
    using System.ServiceModel.Channels;
    using System.ServiceModel;
    using SelriRix.Share;
 /// <summary>The Main thread</summary>
    public class Service1Controller : ServiceBase  
    {
        #region Local variables
        /// <summary>
        /// The logger is static and keyed by the declaring type, so all instances share it.
        /// </summary>
        private static readonly ILog log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// Used as the ServiceName, the console title and the console banner.
        /// </summary>
        private const string _applicationServiceName = "ApplicationService";

        /// <summary>
        /// Only created in InitialiseWCF, on the first authorisation, so it stays null until then;
        /// every Close is guarded by _authorised for that reason.
        /// </summary>
        private ServiceHost _svh;
        private ServiceBehaviorAttribute _sbehaviour;

        //Local
        private bool _active;
        /// <summary>
        /// Set before ApplicationStatic is loaded, so OnStop still runs its teardown after a partly
        /// failed Initiate; each Stop helper checks for null managers.
        /// </summary>
        private bool _initiated;
        /// <summary>
        /// True from the end of a handled Authorised event until NotAuthorised or OnStop. It keeps
        /// the WCF host from being opened twice and keeps _svh from being closed when it was never
        /// opened.
        /// </summary>
        private bool _authorised;
        #endregion

        #region Constructors
        /// <summary>
        /// The service name must be set here, before the service is run, because ServiceBase uses
        /// it to identify the service.
        /// </summary>
        public Service1Controller() : base()
        {
            //Set service name
            this.ServiceName = _applicationServiceName;
        }
        #endregion

        #region Public properties
        /// <summary>
        /// Becomes true only after Initiate has started the central manager, and false again on
        /// QUIT or OnStop.
        /// </summary>
        public bool Active
        {
            get { return _active; }
        }
        #endregion

        #region Protected methods
        /// <summary>
        /// OnStart is protected, so this wrapper lets a console host run the same startup path as
        /// the service.
        /// </summary>
        public void Start(string[] args)
        {
            OnStart(args);
        }

        /// <summary>
        /// Console counterpart of Start, running the same teardown as a service stop.
        /// </summary>
        public void Stop()
        {
            OnStop();
        }

        /// <summary>
        /// ServiceBase - Main entrypoint for WinService
        /// </summary>
        /// <param name="args"></param>
        protected override void OnStart(string[] args)
        {
            try
            {
                Initiate(args);
            }
            catch (Exception ex)
            {
                // The exception is written to both the log and the console, then rethrown so the
                // service start fails instead of running half-initialised.
                log.ErrorFormat(ex.ToString());
                Console.WriteLine(ex.ToString());
                throw;
            }
        }

        protected override void OnStop()
        {
            // Initiate never ran, so no manager or host exists to stop.
            if (!_initiated) return;
            
            log.Info("Stopping Service...");
            Console.WriteLine("Stopping Service...");
            
            if (ApplicationStatic.EmailProcessor != null) ApplicationStatic.EmailProcessor.Stop();
            
            // The statistics and heartbeat managers are stopped before the central manager. The
            // host is closed only when authorised, because otherwise it is null or was already
            // closed by the NotAuthorised handler.
            StopStatisticsManager();
            StopHeartbeatBroadcastManager();
            StopCentralManager();
            if (_authorised) _svh.Close();
            // Clearing all three flags returns the controller to its pre-start state, so OnStop
            // and the authorisation handlers treat it as never started.
            _authorised = false;
            _initiated = false;
            _active = false;
        }
        #endregion

        #region Private methods
        /// <summary>
        /// The order matters. ApplicationStatic must be filled before the central manager starts,
        /// because its event handlers read ApplicationStatic.Configuration and AuthorisationStatus.
        /// </summary>
        public void Initiate(string[] args)
        {
            //Handle Console instances
            if (Environment.UserInteractive) SetupConsole();
            _initiated = true;

            //Static initiation
            InitialiseApplicationStatic();
            
            //Central manager start
            StartCentralManager();
            // Reached only if nothing above threw, so Active stays false after a failed start.
            _active = true;
        }

        /// <summary>
        /// Called only when Environment.UserInteractive is true; a service session has no console
        /// to style.
        /// </summary>
        private void SetupConsole()
        {
            Console.ForegroundColor = ConsoleColor.Yellow;
            Console.Title = _applicationServiceName;
            Console.WriteLine(_applicationServiceName);
            Console.WriteLine("================");
        }

        /// <summary>
        /// Each step depends on the ones before it. DbAccess must exist before any select, Clients
        /// and GroupList feed GroupClients_Select, and GroupList feeds GroupSchedules_Select.
        /// SettingManager must be loaded before the LogHeartBeat setting is read. The statistics
        /// cache covers midnight today up to midnight tomorrow, one day of hourly rows. The
        /// managers are only constructed here; the authorisation handler starts them later.
        /// </summary>
        private void InitialiseApplicationStatic()
        {
            //Configuration
            ApplicationStatic.Configuration = Configuration.Instance();

            //Database
            ApplicationStatic.DbAccess = DAL.Instance();
            
            //Local Cache
            ApplicationStatic.ScheduleCache = ScheduleCache.Instance();

            //Clients
            ApplicationStatic.Clients = ApplicationStatic.DbAccess.Client_Select();
            // Admin clients start as an empty collection rather than being read from the database
            // like Clients.
            ApplicationStatic.AdminClients = new SelriRix.ApplicationService.Share.Clients();

            //Group lists
            ApplicationStatic.GroupList = ApplicationStatic.DbAccess.GroupList_Select();
            
            //groups
            ApplicationStatic.GroupsClients =
                ApplicationStatic.DbAccess.GroupClients_Select(ApplicationStatic.Clients, ApplicationStatic.GroupList);

            //Group Schedules
            ApplicationStatic.GroupSchedules = ApplicationStatic.DbAccess.GroupSchedules_Select(ApplicationStatic.GroupList);

            //Computer lists
            ApplicationStatic.ComputerList = ApplicationStatic.DbAccess.Computers_Select();

            //Scripts
            ApplicationStatic.ScriptList = ApplicationStatic.DbAccess.Scripts_Select();

            //Stats manager
            ApplicationStatic.StatisticsManager = new SelriRix.ApplicationService.Processing.Statistics.StatisticsManager();
            //Hourly stats - pre-load todays' data
            ApplicationStatic.StatisticsManager.StatisticsCache = ApplicationStatic.DbAccess.StatsHourly_Select(DateTime.Today, DateTime.Today.AddDays(1));

            //Settings
            ApplicationStatic.SettingManager = ApplicationStatic.DbAccess.SettingsManager_Select();
            
            //Heartbeat logging
            ApplicationStatic.LogHeartBeats = Convert.ToBoolean(ApplicationStatic.SettingManager["LogHeartBeat"].Value);
            
            //Heartbeat Processor
            ApplicationStatic.HeartbeatBroadcastManager = new HeartbeatBroadcastManager();
            
            //Central manager
            ApplicationStatic.CentralManager = new CentralManager();

            //Email processor
            ApplicationStatic.EmailProcessor = new EmailProcessor();
        }

        /// <summary>
        /// The guard makes repeat Authorised events no-ops while already authorised. The host,
        /// database test and managers start in that order, and the flag is set last, so an
        /// exception part way leaves _authorised false.
        /// </summary>
        private void CentralManager_Authorised(object sender, EventArgs e)
        {
            if (!_authorised)
            {
                log.InfoFormat("Authorised");
                // Company, address and country are logged as they are, and the licence fields that
                // follow are formatted into labelled lines.
                log.InfoFormat(ApplicationStatic.AuthorisationStatus.Company);
                log.InfoFormat(ApplicationStatic.AuthorisationStatus.Address);
                log.InfoFormat(ApplicationStatic.AuthorisationStatus.Country);
                log.InfoFormat("Trial: {0}", ApplicationStatic.AuthorisationStatus.IsTrial.ToString());
                log.InfoFormat("Licensed clients: {0}", ApplicationStatic.AuthorisationStatus.LicensedClients);
                log.InfoFormat("Enforce License count: {0}", ApplicationStatic.AuthorisationStatus.EnforceLicense);
                log.InfoFormat("License Start: {0}", ApplicationStatic.AuthorisationStatus.LicenseStart.ToString());
                log.InfoFormat("License End: {0}", ApplicationStatic.AuthorisationStatus.LicenseEnd.ToString());

                Console.WriteLine("Authorised");
                Console.WriteLine(ApplicationStatic.AuthorisationStatus.Company);
                Console.WriteLine(ApplicationStatic.AuthorisationStatus.Address);
                Console.WriteLine(ApplicationStatic.AuthorisationStatus.Country);
                Console.WriteLine("Trial: {0}", ApplicationStatic.AuthorisationStatus.IsTrial.ToString());
                Console.WriteLine("Licensed clients: {0}", ApplicationStatic.AuthorisationStatus.LicensedClients);
                Console.WriteLine("Enforce License count: {0}", ApplicationStatic.AuthorisationStatus.EnforceLicense);
                Console.WriteLine("License Start: {0}", ApplicationStatic.AuthorisationStatus.LicenseStart.ToString());
                Console.WriteLine("License End: {0}", ApplicationStatic.AuthorisationStatus.LicenseEnd.ToString());

                //WCF
                InitialiseWCF();
                
                // The database connection is checked only after the WCF host is already listening.
                TestDB();

                //Start stats manager
                StartStatisticsManager();

                //Start heartbeat processor
                StartHeartbeatBroadcastManager();

                Console.WriteLine("Listening for Desktop services...");
                log.Debug("Listening for Desktop services...");

                // Only now will a later NotAuthorised event tear the host down, or OnStop close
                // it.
                _authorised = true;
            }
        }

        /// <summary>
        /// The message is written on every NotAuthorised event, but teardown happens only when
        /// currently authorised. Failures while stopping are logged at debug level and swallowed,
        /// and the flag is cleared anyway, so a later Authorised event builds a new host.
        /// </summary>
        private void CentralManager_NotAuthorised(object sender, EventArgs e)
        {
            Console.WriteLine("Not authorised, please contact Contoso Support");
            log.Error("Not authorised, please contact Contoso Support");

            if (_authorised)
            {
                //Stop listening only if not authorised and currently listening
                try
                {
                    StopStatisticsManager();
                    StopHeartbeatBroadcastManager();
                    _svh.Close();
                }
                catch(Exception ex)
                {
                    log.Debug(ex.ToString());
                }
                _authorised = false;
            }
        }

        /// <summary>
        /// Builds a new ServiceHost on each call, and each call follows a teardown that has closed
        /// the previous host.
        /// </summary>
        private void InitialiseWCF()
        {
            Console.WriteLine("Initiate Application Server WCF...");
            
            NetTcpBinding binding;
            MessageSecurityOverTcp messageSecurity;
            TcpTransportSecurity transportSecurity;
            _svh = new ServiceHost(typeof(ApplicationServer));

            //Service behaviour
            _sbehaviour = _svh.Description.Behaviors.Find<ServiceBehaviorAttribute>();
            // Fault messages carry server exception details, and object graphs are not limited by
            // item count.
            _sbehaviour.IncludeExceptionDetailInFaults = true;
            _sbehaviour.MaxItemsInObjectGraph = Int32.MaxValue;

            //Throttling
            System.ServiceModel.Description.ServiceThrottlingBehavior st = new System.ServiceModel.Description.ServiceThrottlingBehavior();
            // Sessions and concurrent calls are throttled only by the Int32 maximum, so connection
            // limits come from the binding's MaxConnections instead.
            st.MaxConcurrentSessions = Int32.MaxValue;
            st.MaxConcurrentCalls = Int32.MaxValue;
            _svh.Description.Behaviors.Add(st);

            // the endpoints for the service host..
            binding = new NetTcpBinding(SecurityMode.None, false);
            // Connection and message size limits come from configuration, and the buffer pool is
            // sized to match the largest message.
            binding.MaxConnections = ApplicationStatic.Configuration.MaxConnections;
            binding.MaxReceivedMessageSize = ApplicationStatic.Configuration.MaxReceivedMessageSize;
            // NetTcpBinding requires MaxBufferSize to equal MaxReceivedMessageSize in buffered
            // transfer mode, so both come from the same setting.
            binding.MaxBufferSize = (int)ApplicationStatic.Configuration.MaxReceivedMessageSize;
            binding.MaxBufferPoolSize = ApplicationStatic.Configuration.MaxReceivedMessageSize;
            // Infinite timeouts keep idle client sessions from being closed by the binding.
            binding.ReceiveTimeout = TimeSpan.MaxValue;
            binding.SendTimeout = TimeSpan.MaxValue;
            if (binding.ReliableSession != null) // null under Mono
            {
                binding.ReliableSession.Enabled = false;
                binding.ReliableSession.InactivityTimeout = TimeSpan.MaxValue;
            }
            // The credential and protection settings below are echoed to the log after the host
            // opens.
            binding.Security.Message.ClientCredentialType = MessageCredentialType.None;
            binding.Security.Transport.ClientCredentialType = TcpClientCredentialType.None;
            binding.Security.Transport.ProtectionLevel = System.Net.Security.ProtectionLevel.Sign;

            // The contract type and the listening address both come from shared code and
            // configuration.
            _svh.AddServiceEndpoint(typeof(SelriRix.ApplicationService.Share.IApplicationServer),
                                    binding,
                                    ApplicationStatic.Configuration.ApplicationServiceURL);

            // Logging happens only after Open succeeds, so the log reflects a host that is
            // actually listening.
            _svh.Open();
            log.Info("TCP Binding");
            log.InfoFormat("MaxConnections: {0}", binding.MaxConnections);
            log.InfoFormat("MaxConcurrentSessions: {0}", st.MaxConcurrentSessions);
            log.InfoFormat("MaxConcurrentCalls: {0}", st.MaxConcurrentCalls);

            // Integer division truncates: 67108864 bytes logs as 64MB, and 1.5MB logs as 1MB.
            log.InfoFormat("MaxReceivedMessageSize: {0}MB", binding.MaxReceivedMessageSize/1024/1024);
            log.InfoFormat("MaxBufferSize: {0}MB", binding.MaxBufferSize/1024/1024);
            log.InfoFormat("MaxBufferPoolSize: {0}MB", binding.MaxBufferPoolSize/1024/1024);
            log.InfoFormat("ReceiveTimeout: {0}", binding.ReceiveTimeout);
            log.InfoFormat("SendTimeout: {0}", binding.SendTimeout);
            // Logs false when ReliableSession is null as well as when it is disabled.
            log.InfoFormat("ReliableSession: {0}", binding.ReliableSession != null && binding.ReliableSession.Enabled);

            messageSecurity = binding.Security.Message;
            log.Info("NetTcpSecurity: MessageSecurityOverTcp");
            log.InfoFormat("Algorithm Suite: {0}", messageSecurity.AlgorithmSuite);
            log.InfoFormat("Client Credential Type: {0}", messageSecurity.ClientCredentialType);
            log.InfoFormat("Security Mode: {0}", binding.Security.Mode);

            transportSecurity = binding.Security.Transport;
            log.InfoFormat("NetTcpSecurity: TcpTransportSecurity:");
            log.InfoFormat("Client Credential Type: {0}", transportSecurity.ClientCredentialType);
            log.InfoFormat("ProtectionLevel: {0}", transportSecurity.ProtectionLevel);

            Console.WriteLine(string.Format("\tRegistered server: {0}", ApplicationStatic.Configuration.ApplicationServiceURL));
            log.InfoFormat(string.Format("Registered server: {0}", ApplicationStatic.Configuration.ApplicationServiceURL));
        }

        #endregion

        #region Testing API
        /// <summary>
        /// Matching is case-insensitive through ToUpper, and unrecognised commands are echoed and
        /// then ignored. QUIT only clears _active and stops nothing itself.
        /// </summary>
        public void ExecuteCommand(string command)
        {
            Console.WriteLine("EXEC: [{0}]", command);
            switch (command.ToUpper())
            {
                case "QUIT": _active = false; break;
                // The help text lists LIST and QUIT.
                case "HELP": _Help(); break;
                case "LIST": _List(); break;
                case "CLEAN": _Clean(); break;
            }
        }
        private void _Help()
        {
            Console.WriteLine("Help");
            Console.WriteLine("===========================");
            Console.WriteLine("LIST - Output desktop client status");
            Console.WriteLine("QUIT - Stop application service and exit");
            Console.WriteLine("===========================");
        }
        private void _List()
        {
            Console.WriteLine("List desktop client status");
            Console.WriteLine("===========================");
            // The output is whatever the Clients collection's ToString produces.
            Console.WriteLine(ApplicationStatic.Clients.ToString());
            Console.WriteLine("===========================");
        }

        private void _Clean()
        {
            //Disconnect stale client connections based on last message > heartbeat interval
            Console.WriteLine("Disconnect stale client callbacks");
            Console.WriteLine("===========================");
            // The HeartbeatInterval setting must parse as an integer, because Convert.ToInt32
            // throws on other text. The value goes to CleanUp unchanged.
            var heartbeatInterval = ApplicationStatic.SettingManager["HeartbeatInterval"];
            var interval = Convert.ToInt32(heartbeatInterval.Value);
            ApplicationStatic.Clients.CleanUp(interval);
            Console.WriteLine("===========================");
        }
        #endregion


        #region Test methods
        /// <summary>
        /// Any failure propagates out of the Authorised handler before the managers start and
        /// before _authorised is set.
        /// </summary>
        private void TestDB()
        {
            ApplicationStatic.DbAccess.TestDBConnection();
        }
        #endregion

        #region Statistics
        /// <summary>
        /// The null check lets start and stop run even if static initialisation failed before this
        /// manager was created.
        /// </summary>
        private void StartStatisticsManager()
        {
            if (ApplicationStatic.StatisticsManager != null)
            {
                ApplicationStatic.StatisticsManager.Start();
            }
        }
        /// <summary>
        /// Called from both OnStop and the NotAuthorised handler, so it may run when the manager
        /// was never started.
        /// </summary>
        private void StopStatisticsManager()
        {
            if (ApplicationStatic.StatisticsManager != null)
            {
                ApplicationStatic.StatisticsManager.Stop();
            }

        }
        #endregion

        #region Heartbeat broadcoast
        /// <summary>
        /// Runs only from the Authorised handler, after the WCF host is open.
        /// </summary>
        private void StartHeartbeatBroadcastManager()
        {
            if (ApplicationStatic.HeartbeatBroadcastManager != null)
            {
                ApplicationStatic.HeartbeatBroadcastManager.Start();
            }
        }
        /// <summary>
        /// Called from both OnStop and the NotAuthorised handler.
        /// </summary>
        private void StopHeartbeatBroadcastManager()
        {
            if (ApplicationStatic.HeartbeatBroadcastManager != null)
            {
                ApplicationStatic.HeartbeatBroadcastManager.Stop();
            }
        }
        #endregion

        #region Central Manager
        /// <summary>
        /// Handlers are attached before Start, so authorisation events raised during Start reach
        /// them.
        /// </summary>
        private void StartCentralManager()
        {
            if (ApplicationStatic.CentralManager != null)
            {
                ApplicationStatic.CentralManager.Authorised += CentralManager_Authorised;
                ApplicationStatic.CentralManager.NotAuthorised += CentralManager_NotAuthorised;
                ApplicationStatic.CentralManager.Start();
            }
        }
        /// <summary>
        /// Called last in OnStop, after the managers that depend on authorisation have stopped.
        /// </summary>
        private void StopCentralManager()
        {
            if (ApplicationStatic.CentralManager != null)
            {
                ApplicationStatic.CentralManager.Stop();
            }
        }
        #endregion
    }
}
