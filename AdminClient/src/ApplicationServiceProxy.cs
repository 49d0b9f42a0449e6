/*
 * Keeps one duplex WCF connection from the admin client to the application server and wraps server
 * calls so that failures are logged rather than thrown. Instance runs the private constructor,
 * which reads configuration, builds a NetTcp channel factory with this object as the callback
 * target, and blocks until a connection answers a ping. It then pulls server settings and starts a
 * background heartbeat thread. Server callbacks arrive in Message and are passed to their own
 * thread; CallbackProcessor merges heartbeat, hourly and end-of-day broadcasts into the shared
 * AdminClientStatic caches and then raises events for the UI. Calls go through
 * GetApplicationServer, which reconnects when the channel is no longer open, and Stop tears the
 * connection down and clears the singleton.
 */
using System.Collections.Generic;
using System;
using System.Data;
using System.ServiceModel;
using System.Threading;
using System.Reflection;
using System.Net.Security;

using SelriRix.ApplicationService.Share;
using SelriRix.ApplicationService.Share.Settings;
using SelriRix.Messaging;
using SelriRix.Messaging.Commands;
using SelriRix.Scheduler;
using SelriRix.Share;
using SelriRix.Share.Central;
using SelriRix.Share.Scripts;
using SelriRix.WpfControls;

using log4net;

namespace AdminClient
{
    /// <summary>
    /// Multiple concurrency lets the server deliver several callbacks at once, so the handlers
    /// below touch the shared static caches only under locks. The object-graph limit is raised to
    /// its maximum so large broadcasts can be deserialised.
    /// </summary>
    [CallbackBehavior(
        ConcurrencyMode = ConcurrencyMode.Multiple,
        IncludeExceptionDetailInFaults = true,
        MaxItemsInObjectGraph = Int32.MaxValue)]
    public class ApplicationServiceProxy : IApplicationServerCallback
    {
        /// <summary>
        /// The single shared instance, created lazily by Instance and cleared by Stop, so a later
        /// Instance call builds and connects a fresh proxy.
        /// </summary>
        private static ApplicationServiceProxy _intance = null;
        /// <summary>
        /// Appended directly to the configured base URL with no separator in between, so the
        /// configured value must end with its own path separator.
        /// </summary>
        private const string _applicationServiceUrl = "ApplicationService.rem";
        private string _clientServiceURL = string.Empty;
        /// <summary>
        /// Seeded with the current second, so the seed is between 0 and 59. It is used only to vary
        /// the retry waits.
        /// </summary>
        private Random _random;
        private NICHelper _nicHelper;
        private NICList _nicList;
        /// <summary>
        /// Built in the constructor as "Admin_" plus the machine name, so a machine named PC1 gives
        /// Admin_PC1. It identifies this client in the connect, disconnect, heartbeat and
        /// subscription calls.
        /// </summary>
        private string _adminClientName;
        private string _username;
        /// <summary>
        /// _active gates heartbeats and broadcast handling and is set last in the constructor.
        /// _initiated is set first and keeps the heartbeat and reconnect loops running until Stop
        /// clears it.
        /// </summary>
        private bool _active;
        private bool _initiated;
        /// <summary>
        /// Tracks whether the last connect or call succeeded, not the live channel state. Failure
        /// paths clear it before calling EstablishApplicationServerConnection, whose loop runs only
        /// while it is false.
        /// </summary>
        private bool _appServerConnected;
        private Thread _heartBeat;
        private string _manufacturer;
        private string _model;
        private Configuration _configuration;
        /// <summary>
        /// Built once by InitiateApplicationServerChannel and reused by Connect to create each new
        /// channel; it stays null if building it failed.
        /// </summary>
        private DuplexChannelFactory<IApplicationServer> _duplexChannelFactory;
        /// <summary>
        /// The current channel, replaced on every connect attempt and aborted on failure or on
        /// Stop.
        /// </summary>
        private IApplicationServer _applicationServerProxy;
        /// <summary>
        /// Serialises reconnection so that concurrent callers do not each open a channel.
        /// </summary>
        private readonly object _connectLock = new object();
        private static readonly ILog log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        #region Messages from Application Server

        public delegate void ServerMessageDelegate(Message message);
        /// <summary>
        /// Raised for every callback message, including those already merged into the caches, on a
        /// long-running task started for each message.
        /// </summary>
        public event ServerMessageDelegate OnServerMessage;
        /// <summary>
        /// Set to CallbackProcessor in the constructor; Message runs it on a new thread.
        /// </summary>
        private ServerMessageDelegate ProcessCallback;

        /// <summary>
        /// Invoked on a long-running task after each non-empty heartbeat broadcast, with the
        /// heartbeat list and the clients fetched for it. The second argument is null when no IDs
        /// were new or when the fetch failed.
        /// </summary>
        public Action<HeartbeatList, Clients> ClientsStatsUpdate;
        /// <summary>
        /// Raised synchronously on the callback's thread after hourly or end-of-day stats have been
        /// merged.
        /// </summary>
        public event EventHandler OnGraphStatsBroadcast;

        #endregion

        /// <summary>
        /// The setup order matters. Configuration supplies the URL and binding limits for the
        /// channel factory, and the factory must exist before connecting. The connection must be up
        /// before settings are fetched, and those settings may fill the heartbeat interval that the
        /// heartbeat thread then sleeps on. _initiated is set first because the reconnect loop runs
        /// only while it is true. _active is set last so the heartbeat thread sends nothing until
        /// setup finishes. The constructor blocks until the server answers.
        /// </summary>
        private ApplicationServiceProxy()
        {
            log.Debug("Initaitaing Connection to Service...");

            _random = new Random(DateTime.Now.Second);
            ProcessCallback = new ServerMessageDelegate(CallbackProcessor);
            _initiated = true;
            _nicHelper = new NICHelper();
            _nicList = _nicHelper.GetNICList();

            ComputerInfo computerInfo = new ComputerInfo();
            computerInfo.GetComputerInfo(out _manufacturer, out _model);

            _adminClientName = string.Format("{0}{1}", "Admin_", Environment.MachineName);
            _username = Environment.UserName;
            InitaliseConfigurtion();
            InitiateApplicationServerChannel();
            EstablishApplicationServerConnection();
            LoadSettingsManager();
            InitiateHeartBeat();
            _active = true;
        }

        public static ApplicationServiceProxy Instance()
        {
            // The first call runs the constructor and so blocks until a connection is made. Later
            // calls return the same object until Stop clears it.
            if (_intance == null)
            {
                _intance = new ApplicationServiceProxy();
            }

            return _intance;
        }

        /// <summary>
        /// Reports the flag kept by the connect and failure paths instead of querying the channel.
        /// </summary>
        public bool Connected
        {
            get
            {
                return _appServerConnected;
            }
        }

        #region Incomming Message from Application Serice

        public void Message(Message message)
        {
            // Note: the command is acted on by a thread of its own. Hence a service callback will
            // enter here, start that thread and return to the service. This stops the callback from
            // being blocked by any updates made back through the service connection (under Mono an
            // asynchronous delegate started here did not run until the channel closed).
            Thread process = new Thread(() => ProcessCallback(message));
            // A background thread, so a handler still running does not keep the process alive on
            // exit.
            process.IsBackground = true;
            process.Start();
        }

        /// <summary>
        /// Routes by request type. Statistics and Announcement, and any type not listed, need no
        /// local merge and only reach OnServerMessage.
        /// </summary>
        private void CallbackProcessor(Message message)
        {
            switch (message.Command.Request)
            {
                case RequestType.HeartbeatBroadcast:
                    ProcessHeartbeatBroadcast(message);
                    break;

                case RequestType.HourlyStats:
                    ProcessHourlyStatsBroadcast(message);
                    break;

                case RequestType.EODStats:
                    ProcessEODStatsBroadcast(message);
                    break;

                case RequestType.Statistics:
                    break;

                case RequestType.Announcement:
                    break;
            }

            // A task on a thread of its own, not an asynchronous delegate: under Mono the thread pool
            // is held by the WCF channels and grows too slowly to run one in time.
            if (OnServerMessage != null)
            {
                System.Threading.Tasks.Task.Factory.StartNew(() => OnServerMessage(message), System.Threading.Tasks.TaskCreationOptions.LongRunning);
            }
        }

        #endregion

        /// <summary>
        /// Clearing _initiated ends the heartbeat loop and stops
        /// EstablishApplicationServerConnection from retrying, and a second call returns at the
        /// guard. The server is told of the disconnect only when the channel is open. The channel
        /// is then aborted rather than closed, so Stop does not wait on the server. A failure in
        /// either step is logged so that the remaining steps still run.
        /// </summary>
        public void Stop()
        {
            if (!_initiated)
            {
                return;
            }

            log.Debug("Stopping Service connection...");

            _active = false;
            _initiated = false;

            try
            {
                // Only an Opened channel can carry the disconnect call; in any other state the
                // call is skipped.
                if (((ICommunicationObject)_applicationServerProxy).State == CommunicationState.Opened)
                {
                    _applicationServerProxy.DisconnectDesktopService(_adminClientName);
                }
            }
            catch (Exception execption)
            {
                log.ErrorFormat("Execption disconnecting: {0}", execption.ToString());
            }

            try
            {
                ((ICommunicationObject)_applicationServerProxy).Abort();
            }
            catch (Exception execption)
            {
                log.ErrorFormat("Execption closing connection: {0}", execption.ToString());
            }

            // Clearing the singleton makes the next Instance call construct and connect a new
            // proxy.
            if (_intance != null)
            {
                _intance = null;
            }
        }

        /// <summary>
        /// Any channel state other than Opened, such as faulted or closed, triggers a blocking
        /// reconnect before the channel is returned. After Stop the reconnect loop does not run, so
        /// the existing channel is returned unchanged.
        /// </summary>
        public IApplicationServer GetApplicationServer()
        {
            if (((ICommunicationObject)_applicationServerProxy).State == CommunicationState.Opened)
            {
                return _applicationServerProxy;
            }
            else
            {
                _appServerConnected = false;
                EstablishApplicationServerConnection();
                return _applicationServerProxy;
            }
        }

        /// <summary>
        /// Unlike the other wrappers, this one asks the server only when the connected flag is set,
        /// so it returns null at once instead of blocking on a reconnect.
        /// </summary>
        public AuthorisationStatus GetAuthorisationStatus()
        {
            AuthorisationStatus authorisationStatus = null;

            try
            {
                if (_appServerConnected)
                {
                    IApplicationServer applicationServer = GetApplicationServer();
                    authorisationStatus = applicationServer.GetAuthorisationStatus();
                }
            }
            catch (Exception e)
            {
                log.ErrorFormat("Error fetching AuthorisationStatus: {0}", e.ToString());
            }

            return authorisationStatus;
        }

        /// <summary>
        /// Like most wrappers below, this gets the channel through GetApplicationServer, which may
        /// block while reconnecting. It logs any failure and returns null, so callers must handle
        /// null.
        /// </summary>
        public Clients GetClients()
        {
            Clients clients = null;

            try
            {
                IApplicationServer applicationServer = GetApplicationServer();
                clients = applicationServer.Clients;
            }
            catch (Exception e)
            {
                log.ErrorFormat("Error fetching clients: {0}", e.ToString());
            }

            return clients;
        }

        /// <summary>
        /// Fetches details only for the given client IDs; ProcessHeartbeatBroadcast uses it for IDs
        /// missing from the cache.
        /// </summary>
        public Clients GetClients(List<string> clientIds)
        {
            Clients clients = null;

            try
            {
                IApplicationServer applicationServer = GetApplicationServer();
                clients = applicationServer.GetClients(clientIds);
            }
            catch (Exception e)
            {
                log.ErrorFormat("Error fetching clients for clientId list: {0}", e.ToString());
            }

            return clients;
        }

        public HeartbeatList GetActiveClientHeartbeats()
        {
            HeartbeatList heartbeatList = null;

            try
            {
                IApplicationServer applicationServer = GetApplicationServer();
                heartbeatList = applicationServer.GetActiveClientHeartbeats();
            }
            catch (Exception e)
            {
                log.ErrorFormat("Error fetching active client heartbeats: {0}", e.ToString());
            }

            return heartbeatList;
        }

        public ScheduleDataList GetAllSchedules()
        {
            ScheduleDataList scheduleDataList = null;

            try
            {
                IApplicationServer applicationServer = GetApplicationServer();
                scheduleDataList = applicationServer.GetAllSchedules();
            }
            catch (Exception e)
            {
                log.ErrorFormat("Error fetching scheduleData: {0}", e.ToString());
            }

            return scheduleDataList;
        }

        /// <summary>
        /// CollectionHelper.ConvertTo turns the server's list into a DataTable. If either the call
        /// or the conversion throws, null is returned.
        /// </summary>
        public DataTable GetIntradayStats(DateTime from, DateTime to)
        {
            IList<HourlyStatItem> hourlyStats = null;
            DataTable hourlyStatsTable = null;

            try
            {
                IApplicationServer applicationServer = GetApplicationServer();
                hourlyStats = applicationServer.GetIntradayStats(from, to);
                hourlyStatsTable = CollectionHelper.ConvertTo(hourlyStats);
            }
            catch (Exception e)
            {
                log.ErrorFormat("Error fetching intrday Stats: {0}", e.ToString());
            }

            return hourlyStatsTable;
        }

        public DataTable GetEODStats(DateTime from, DateTime to)
        {
            IList<EODStatItem> eodStats = null;
            DataTable eodStatsTable = null;

            try
            {
                IApplicationServer applicationServer = GetApplicationServer();
                eodStats = applicationServer.GetEODStats(from, to);
                eodStatsTable = CollectionHelper.ConvertTo(eodStats);
            }
            catch (Exception e)
            {
                log.ErrorFormat("Error fetching EOD Stats: {0}", e.ToString());
            }

            return eodStatsTable;
        }

        /// <summary>
        /// Fetch GroupSummary in one big hit
        /// note: these are treated slightly differently to SavingCache Summary data
        ///  -Deliberate use of CollectionHelper.ConverTo to check model matches current Application server model
        /// </summary>
        /// <returns></returns>
        public DataTable GetGroupSummary()
        {
            IList<SummaryStatItem> summaryStats = null;
            DataTable savingsTable = null;

            try
            {
                log.Debug("GroupSummary for savings calculations");
                IApplicationServer applicationServer = GetApplicationServer();
                summaryStats = applicationServer.GroupSummary();
                savingsTable = CollectionHelper.ConvertTo(summaryStats);
            }
            catch (Exception e)
            {
                log.ErrorFormat("Error fetching group summary: {0}", e.ToString());
            }

            return savingsTable;
        }
        /// <summary>
        /// The outputs start at zero and stay zero unless the server returns exactly three values,
        /// which are read in order as samples, kWh and cost. A null list, a list of any other
        /// length and a thrown exception all leave zeros.
        /// </summary>
        public void Getbenchmark(DateTime from, DateTime to, int groupId, out decimal samples,
            out decimal totalkWh, out decimal totalCost)
        {
            samples = 0;
            totalkWh = 0;
            totalCost = 0;
            
            try
            {
                log.DebugFormat("GetBenchmark: GroupID: {0}, From: {1}, To: {2}", groupId, from.ToString(),to.ToString());

                IApplicationServer applicationServer = GetApplicationServer();
                List<decimal> savings = applicationServer.Benchmark_Select(from, to, groupId);

                if (savings != null && savings.Count == 3)
                {
                    samples = savings[0];
                    totalkWh = savings[1];
                    totalCost = savings[2];
                }
            }
            catch (Exception e)
            {
                log.ErrorFormat("Error fetching benchmarks: {0}", e.ToString());
            }
        }

        public ComputerList GetComputerList()
        {
            ComputerList computerList = null;

            try
            {
                IApplicationServer applicationServer = GetApplicationServer();
                computerList = applicationServer.GetComputerList();
            }
            catch (Exception e)
            {
                log.ErrorFormat("Error fetching ComputerList: {0}", e.ToString());
            }

            return computerList;
        }

        /// <summary>
        /// The static cache is updated before the server call, so it holds the new list even when
        /// the save fails.
        /// </summary>
        public void SaveComputerList(ComputerList computerList)
        {
            try
            {
                IApplicationServer applicationServer = GetApplicationServer();
                AdminClientStatic.ComputerList = computerList;
                applicationServer.SaveComputerList(computerList);
            }
            catch (Exception e)
            {
                log.ErrorFormat("Error saving ComputerList: {0}", e.ToString());
            }
        }

        public ScriptList GetScriptList()
        {
            ScriptList scriptList = null;

            try
            {
                IApplicationServer applicationServer = GetApplicationServer();
                scriptList = applicationServer.GetScriptList();
            }
            catch (Exception e)
            {
                log.ErrorFormat("Error fetching ScriptList: {0}", e.ToString());
            }

            return scriptList;
        }

        /// <summary>
        /// As in SaveComputerList, the cached list changes before the server is asked to save it.
        /// </summary>
        public void SaveScriptList(ScriptList scriptList)
        {
            try
            {
                IApplicationServer applicationServer = GetApplicationServer();
                AdminClientStatic.ScriptList = scriptList;
                applicationServer.SaveScriptList(scriptList);
            }
            catch (Exception e)
            {
                log.ErrorFormat("Error saving ScriptList: {0}", e.ToString());
            }
        }

        /// <summary>
        /// The whole message is logged at info level before sending. Send failures are logged, not
        /// rethrown.
        /// </summary>
        public void SendMessage(Message message)
        {
            try
            {
                log.Info(message.ToString());

                IApplicationServer applicationServer = GetApplicationServer();
                applicationServer.SendMessage(message);
            }
            catch (Exception e)
            {
                log.ErrorFormat("Error sending message {0}", e.ToString());
            }
        }

        public SettingManager GetSettingsManager()
        {
            SettingManager settingManager = null;

            try
            {
                IApplicationServer applicationServer = GetApplicationServer();
                settingManager = applicationServer.GetSettingsManager();
            }
            catch (Exception e)
            {
                log.ErrorFormat("Error fetching SettingManager: {0}", e.ToString());
            }

            return settingManager;
        }

        public void UpdateSetting(Setting setting)
        {
            try
            {
                IApplicationServer applicationServer = GetApplicationServer();
                applicationServer.UpdateSetting(setting);
            }
            catch (Exception e)
            {
                log.ErrorFormat("Error updating setting: {0}", e.ToString());
            }
        }

        /// <summary>
        /// Returns the server's answer, or false when the call throws, so false covers both a
        /// refusal and a failure.
        /// </summary>
        public bool WriteEndOfDayStats(DateTime date)
        {
            try
            {
                IApplicationServer applicationServer = GetApplicationServer();
               return applicationServer.WriteEndOfDayStats(date);
            }
            catch (Exception e)
            {
                log.ErrorFormat("Error writing End Of Day Statistics: {0}", e.ToString());
                return false;
            }
        }

        public void DeleteIntraDayStats(DateTime from, DateTime to)
        {
            try
            {
                IApplicationServer applicationServer = GetApplicationServer();
                applicationServer.DeleteIntraDayStats(from, to);
            }
            catch (Exception e)
            {
                log.ErrorFormat("Error deleting Intraday Statistics: {0}", e.ToString());
            }
        }

        public void DeleteEndOfDayStats(DateTime from, DateTime to)
        {
            try
            {
                IApplicationServer applicationServer = GetApplicationServer();
                applicationServer.DeleteEndOfDayStats(from, to);
            }
            catch (Exception e)
            {
                log.ErrorFormat("Error deleting End Of Day Statistics: {0}", e.ToString());
            }
        }
        
        /// <summary>
        /// Must run before InitiateApplicationServerChannel, which reads the URL and size limits
        /// set up here.
        /// </summary>
        private void InitaliseConfigurtion()
        {
            _configuration = Configuration.Instance();
            _clientServiceURL = string.Format("{0}{1}", _configuration.ApplicationServiceUrl, _applicationServiceUrl);
            log.DebugFormat("InitaliseConfigurtion: ApplicationService URL: {0}",
                _clientServiceURL);
        }

        /// <summary>
        /// Builds the factory only; no connection is opened here. Security is off and reliable
        /// sessions are disabled, message and buffer limits come from configuration, and sends and
        /// receives time out after 30 seconds. The buffer size is cast to int because MaxBufferSize
        /// is an int, and buffered mode needs it to match MaxReceivedMessageSize. Passing this
        /// object to the factory makes Message the target of server callbacks on every channel it
        /// creates. If anything throws, the error is logged and the factory stays null.
        /// </summary>
        private void InitiateApplicationServerChannel()
        {
            try
            {
                log.Debug("InitiateApplicationServerChannel...");

                // Configure the bindings that will be used to communicate with the singleton service
                NetTcpBinding netTcpBinding = new NetTcpBinding(SecurityMode.None, false); // Use the netTCP binding and turn off security and make reliableSession false

                // Configure the maximum number of associations allowed the pool connections
                netTcpBinding.MaxConnections = _configuration.MaxConnections;

                // Configure the maximum number of bytes read from the message
                netTcpBinding.MaxReceivedMessageSize = _configuration.MaxReceivedMessageSize;

                // Configure the Channel's internal buffer size
                netTcpBinding.MaxBufferSize = (int)_configuration.MaxReceivedMessageSize;

                // Configure the Channel's buffer pool size
                netTcpBinding.MaxBufferPoolSize =  _configuration.MaxReceivedMessageSize;

                // Configure the connection timeouts
                netTcpBinding.ReceiveTimeout = new TimeSpan(0, 0, 30);
                netTcpBinding.SendTimeout = new TimeSpan(0, 0, 30);

                // Disable reliable session (Mono's NetTcpBinding has none)
                if (netTcpBinding.ReliableSession != null)
                {
                    netTcpBinding.ReliableSession.Enabled = false;
                    // An InactivityTimeout of TimeSpan.MaxValue keeps any session from idling out.
                    netTcpBinding.ReliableSession.InactivityTimeout = TimeSpan.MaxValue;
                }

                // Configure security
                netTcpBinding.Security.Message.ClientCredentialType = MessageCredentialType.None;
                netTcpBinding.Security.Transport.ClientCredentialType = TcpClientCredentialType.None;
                netTcpBinding.Security.Transport.ProtectionLevel = ProtectionLevel.Sign;
            
                // log properties...
                log.Info("TCP Binding");
                log.InfoFormat("MaxConnections: {0}", netTcpBinding.MaxConnections);
                // Dividing by 1024 twice with integer arithmetic gives whole megabytes: 67108864
                // bytes logs as 64, and anything under 1 MB logs as 0.
                log.InfoFormat("MaxReceivedMessageSize: {0}MB", (netTcpBinding.MaxReceivedMessageSize / 1024 / 1024));
                log.InfoFormat("MaxBufferSize: {0}MB", (netTcpBinding.MaxBufferSize / 1024 / 1024));
                log.InfoFormat("MaxBufferPoolSize: {0}MB", (netTcpBinding.MaxBufferPoolSize / 1024 / 1024));
                log.InfoFormat("ReceiveTimeout: {0}", netTcpBinding.ReceiveTimeout);
                log.InfoFormat("SendTimeout: {0}", netTcpBinding.SendTimeout);
                // The null-conditional guards against a binding that has no ReliableSession.
                log.InfoFormat("ReliableSession: {0}", netTcpBinding.ReliableSession?.Enabled);

                MessageSecurityOverTcp messageSecurityOverTcp = netTcpBinding.Security.Message;
                log.Info("NetTcpSecurity: MessageSecurityOverTcp");
                log.InfoFormat("Algorithm Suite: {0}", messageSecurityOverTcp.AlgorithmSuite);
                log.InfoFormat("Client Credential Type: {0}", messageSecurityOverTcp.ClientCredentialType);
                log.InfoFormat("Security Mode: {0}", netTcpBinding.Security.Mode);

                TcpTransportSecurity tcpTransportSecurity = netTcpBinding.Security.Transport;
                log.InfoFormat("NetTcpSecurity: TcpTransportSecurity:");
                log.InfoFormat("Client Credential Type: {0}", tcpTransportSecurity.ClientCredentialType);
                log.InfoFormat("ProtectionLevel: {0}", tcpTransportSecurity.ProtectionLevel);

                // Establish the Duplex chanel...
                _duplexChannelFactory = new DuplexChannelFactory<IApplicationServer>(
                    this,
                    netTcpBinding,
                    _clientServiceURL);
            }
            catch (EndpointNotFoundException)
            {
                log.DebugFormat("ERROR: Could not locate application server={0}", _clientServiceURL); 
            }
            catch (Exception)
            {
                log.DebugFormat("ERROR: Could not locate application server={0}", _clientServiceURL); 
            }
        }

        /// <summary>
        /// Loops until a connect attempt's Ping succeeds or Stop clears _initiated. Each failure
        /// aborts the partly made channel and waits 5000 ms plus 0 to 4999 ms, so 5 to 10 seconds,
        /// before the next try. A thread that waited for the lock finds _appServerConnected already
        /// set and skips the loop.
        /// </summary>
        private void EstablishApplicationServerConnection()
        {
            // One thread at a time reconnects; the others wait and then find the connection made.
            lock (_connectLock)
            {
                while (!_appServerConnected && _initiated)
                {
                    try
                    {
                        Connect();
                        // The connection counts as made once Ping returns without throwing.
                        _applicationServerProxy.Ping();
                        _appServerConnected = true;
                        log.Debug("Connection to Application Server is valid");
                    }
                    catch (Exception exception)
                    {
                        ((ICommunicationObject)_applicationServerProxy).Abort();
                        _appServerConnected = false;
                        log.DebugFormat("Unable to establish connection to Application Server: {0}\nException: {1}", _clientServiceURL, exception.ToString());
                        Thread.Sleep(5000 + _random.Next(5000));
                    }
                }
            }
        }

        /// <summary>
        /// Creates a new channel from the factory and registers with the server. If the server
        /// answers false, it waits 5 to 10 seconds and tries once more on another new channel, then
        /// returns the second answer. Exceptions are not caught here; the loop in
        /// EstablishApplicationServerConnection catches them.
        /// </summary>
        private bool Connect()
        {
            bool result = false;

            Console.WriteLine("Connecting to Application Server...");
            log.Debug("Connecting to Application Server...");

            _applicationServerProxy = _duplexChannelFactory.CreateChannel();

            result = _applicationServerProxy.ConnectDesktopService(
                _adminClientName,
                _nicList,
                Environment.OSVersion.Platform, 
                Environment.OSVersion.Version, 
                _manufacturer, 
                _model);

            if (!result)
            {
                // failed to initiate session with application server, wait a few milli seconds then 
                // try once more
                int wait = 5000 + _random.Next(5000);
                Console.WriteLine("First attempt failed connecting to Application Server, re-trying in {0}ms", wait);
                log.DebugFormat("First attempt failed connecting to Application Server, re-trying in {0}ms", wait);

                Thread.Sleep(wait);
                // The retry uses a freshly created channel rather than the one that was refused.
                _applicationServerProxy = _duplexChannelFactory.CreateChannel();

                result = _applicationServerProxy.ConnectDesktopService(
                   _adminClientName,
                    _nicList,
                    Environment.OSVersion.Platform, 
                    Environment.OSVersion.Version,
                    _manufacturer,
                    _model);
            }

            return result;
        }

        /// <summary>
        /// Registers this client by name for heartbeat broadcasts, which then arrive through
        /// Message.
        /// </summary>
        public void SubscribeHeartbeatBroadcast()
        {
            try
            {
                IApplicationServer applicationServer = GetApplicationServer();
                applicationServer.SubscribeHeartbeatBroadcast(_adminClientName);
            }
            catch (Exception e)
            {
                log.ErrorFormat("Error SubscribeHeartbeatBroadcast: {0}", e.ToString());
            }
        }

        public void UnsubscribeHeartbeatBroadcast()
        {
            try
            {
                IApplicationServer applicationServer = GetApplicationServer();
                applicationServer.UnsubscribeHeartbeatBroadcast(_adminClientName);
            }
            catch (Exception e)
            {
                log.ErrorFormat("Error UnsubscribeHeartbeatBroadcast: {0}", e.ToString());
            }
        }

        /// <summary>
        /// Runs after the connection is made because it fetches settings from the server. The
        /// settings are stored in AdminClientStatic. They fill the heartbeat interval when
        /// configuration left it at 0, and LogHeartBeat when it was unset; values already
        /// configured are kept. Convert parses the stored values, so they must read as an integer
        /// and a boolean.
        /// </summary>
        private void LoadSettingsManager()
        {
            AdminClientStatic.SettingManager = GetSettingsManager();

            Console.WriteLine("Fetching SettingsManager from Application Server...");

            // reset configuration if blank
            if (_configuration.HeartBeatInterval == 0)
            {
                // For example, a configured interval of 0 and a server setting of 30000 give a
                // heartbeat sleep of 30000 ms.
                _configuration.HeartBeatInterval =
                    Convert.ToInt32(AdminClientStatic.SettingManager["HeartbeatInterval"].Value);
            }

            if (!_configuration.LogHeartBeat.HasValue)
            {
                _configuration.LogHeartBeat =
                    Convert.ToBoolean(AdminClientStatic.SettingManager["LogHeartBeat"].Value);
            }

            // Built only after the settings are stored in AdminClientStatic, since it is created
            // from them.
            AdminClientStatic.EnergyConversion = new SelriRix.ApplicationService.Share.Utils.EnergyConversion(AdminClientStatic.SettingManager);
        }

        /// <summary>
        /// A background thread, so it does not keep the process alive on exit.
        /// </summary>
        private void InitiateHeartBeat()
        {
            _heartBeat = new Thread(HeartBeat);
            _heartBeat.Name = "HeartBeat";
            _heartBeat.IsBackground = true;
            _heartBeat.Start();
        }

        /// <summary>
        /// Sends one heartbeat per pass while the proxy is active and connected, then sleeps
        /// HeartBeatInterval milliseconds. An exception marks the connection lost and reconnects on
        /// this thread, which blocks until the server answers or Stop runs. The loop ends once Stop
        /// clears _initiated.
        /// </summary>
        private void HeartBeat()
        {
            while (_initiated)
            {
                try
                {
                    if (_active && _appServerConnected)
                    {
                        IApplicationServer applicationServer = GetApplicationServer();

                        // The numeric, flag and trailing time arguments are fixed values; only the
                        // domain, client name, user and current time vary.
                        applicationServer.HeartBeat(
                            Environment.UserDomainName,
                            _adminClientName,
                            _username,
                            DateTimeOffset.Now,
                            0,
                            0,
                            false,
                            false,
                            DateTime.MinValue);
                    }

                    // Sleeps even on passes that sent nothing, so while disconnected the thread
                    // just waits out each interval.
                    Thread.Sleep(_configuration.HeartBeatInterval);
                }
                catch (Exception e)
                {
                    Console.WriteLine("Exception sending Heartbeat: {0}", e.ToString());
                    log.DebugFormat("Exception sending Heartbeat: {0}", e.ToString());
                    _appServerConnected = false;
                    EstablishApplicationServerConnection();
                }
            }
        }

        /// <summary>
        /// A command has been sent from the Application Service, containing a list of heartbeats for each client.
        /// </summary>
        /// <param name="heartbeatBroadcastMessage"></param>
        private void ProcessHeartbeatBroadcast(Message heartbeatBroadcastMessage)
        {
            var command = heartbeatBroadcastMessage.Command as HeartbeatBroadcastCommand;

            HeartbeatList heartbeatList = command.HeartbeatList;
            Clients clients = null;

            log.Debug("HeartbeatBroadcast recieved");

            try
            {
                // Broadcasts are ignored until the constructor has finished and while the
                // connection is flagged lost.
                if (_active && _appServerConnected)
                {
                    if (heartbeatList != null && heartbeatList.Count > 0)
                    {
                        clients = null;
                        // Client IDs not yet cached are looked up in one call. The fetched Clients
                        // either become the cache or are appended under a lock on the existing
                        // cache object.
                        List<string> newClientList = FindNewClients(heartbeatList);

                        if (newClientList != null && newClientList.Count > 0)
                        {
                            log.DebugFormat("Request new clients: {0}", newClientList.Count);

                            // new client to the environment, need to open a channel
                            clients = GetClients(newClientList);

                            if (clients != null)
                            {
                                log.DebugFormat("Returned new clients: {0}", clients.Count);

                                if (clients.Count > 0)
                                {
                                    if (AdminClientStatic.Clients == null)
                                    {
                                        AdminClientStatic.Clients = clients;
                                    }
                                    else
                                    {
                                        lock (AdminClientStatic.Clients)
                                        {
                                            AdminClientStatic.Clients.Add(clients);
                                        }
                                    }
                                }
                            }
                            else
                            {
                                // Problem retrieving new clients, don't force re-connect as might be fixed with next attempt
                                log.DebugFormat("Requested clients not returned");
                            }
                        }

                        // Only update AdminClientStatic List after above client adds
                        // otherwise AdminClientProxy control might over interrogate AAS
                        lock (AdminClientStatic.HeartbeatList)
                        {
                            AdminClientStatic.HeartbeatList.Add(heartbeatList);
                        }

                        if (ClientsStatsUpdate != null)
                        {
                            System.Threading.Tasks.Task.Factory.StartNew(() => ClientsStatsUpdate(heartbeatList, clients), System.Threading.Tasks.TaskCreationOptions.LongRunning);
                        }
                    }
                }
            }
            catch (Exception e)
            {
                Console.WriteLine("Exception processing heartbeat broadcast: {0}", e.ToString());
                log.DebugFormat("Exception processing heartbeat broadcast: {0}", e.ToString());
                // Any failure in the merge is treated as a lost connection and blocks this
                // callback's thread until reconnected.
                _appServerConnected = false;
                EstablishApplicationServerConnection();
            }
        }

       /// <summary>
        /// Lazy initiate the clients dictionary find physical clients from newly connected AdminClient.
        /// 
        /// -Called when a new Heartbeat list is receieved.  New Heartbeat list contains clientIds that 
        /// will not need retrieving, as they have already been requested while trying to create the latest list.
        /// </summary>
        private List<string> FindNewClients(HeartbeatList heartbeatList)
        {
            // Without a cache, every heartbeat's ID counts as new. For example, with A and B
            // cached and heartbeats for A and C, the result is C. An ID that appears twice in the
            // list is added twice, and a failure partway returns the IDs found so far.
            Clients clients = AdminClientStatic.Clients;
            List<string> newClientsList = new List<string>();

            try
            {
                foreach (Heartbeat heartbeat in heartbeatList)
                {
                    if (clients == null || !clients.Contains(heartbeat.ClientID))
                    {
                        newClientsList.Add(heartbeat.ClientID);
                    }
                }
            }
            catch (Exception e)
            {
                log.ErrorFormat("Exception calculating new clients from latest heartbeats: {0}", e.ToString());
            }

            return newClientsList;
        }

        /// <summary>
        /// Converts the broadcast's hourly items to a table and appends each row to the intraday
        /// cache. ImportRow copies each row, so the broadcast table itself is not shared. A failure
        /// before the event is logged and skips the event.
        /// </summary>
        private void ProcessHourlyStatsBroadcast(Message message)
        {
            try
            {
                log.Debug("Hourly Stats broadcast recieved");

                IList<HourlyStatItem> broadcastStats = null;
                DataTable broadcastStatsTable = null;

                var command = message.Command as HourlyStatsCommand;
                broadcastStats = command.HourlyStats;
    
                broadcastStatsTable = CollectionHelper.ConvertTo(broadcastStats);

                // Combine new stats with current records
                lock(AdminClientStatic.IntradayStats)
                {
                    foreach (DataRow broadcastStatsRow in broadcastStatsTable.Rows)
                    {
                        AdminClientStatic.IntradayStats.ImportRow(broadcastStatsRow);
                    }
                }

                // ClientHeader for Cleintgraphs
                if (OnGraphStatsBroadcast != null)
                {
                    OnGraphStatsBroadcast(this, new EventArgs());
                }
            }
            catch (Exception e)
            {
                log.ErrorFormat("Error updating Intrday stats following broadcast: {0}", e.ToString());
            }
        }

        /// <summary>
        /// Replaces the savings table as a whole, so it changes even if the end-of-day part later
        /// fails. It then swaps the cached end-of-day rows for the broadcast's day: rows whose
        /// CalcTime falls on that day are removed before the new rows are imported, so repeating a
        /// broadcast does not duplicate the day. If the table has no rows, reading Rows[0] throws,
        /// the outer catch logs it and no event is raised. A failed removal is logged and the
        /// import still runs.
        /// </summary>
        private void ProcessEODStatsBroadcast(Message message)
        {
            try
            {
                log.Debug("EOD Stats broadcast recieved");

                IList<EODStatItem> broadcastStats = null;
                DataTable broadcastStatsTable = null;
                IList<SummaryStatItem> broadcastSavingStats;
                DataTable broadcastSavingsTable = null;

                var command = message.Command as EODStatsCommand;

                broadcastStats = command.EODStats;
                broadcastStatsTable = CollectionHelper.ConvertTo(broadcastStats);
                broadcastSavingStats = command.GroupSummary;
                broadcastSavingsTable = CollectionHelper.ConvertTo(broadcastSavingStats);

                // update static cache
                lock (AdminClientStatic.SavingCache)
                {
                    // The whole table is swapped rather than merged; the lock is taken on the
                    // SavingCache object, not on the table.
                    AdminClientStatic.SavingCache.SavingsTable = broadcastSavingsTable;
                }

                lock (AdminClientStatic.EodStats)
                {
                    // there will only ever be one day in a single EOD broadcast, so find to the first CalcTime
                    DateTime calcDateTime = Convert.ToDateTime(broadcastStatsTable.Rows[0]["CalcTime"]);

                    // Remove all records for same day
                    log.DebugFormat("Clear EOD stats for: {0}", calcDateTime.ToString());

                    DataRow[] matchedDayRows = GetEODStatRows(calcDateTime);

                    if (matchedDayRows != null && matchedDayRows.Length > 0)
                    {
                        try
                        {
                            foreach (var matchedRow in matchedDayRows)
                            {
                                AdminClientStatic.EodStats.Rows.Remove(matchedRow);
                            }
                        }
                        catch (Exception e)
                        {
                            log.ErrorFormat("Error removing old stats: {0}", e.ToString());
                        }
                    }

                    // Combine new stats with current stats
                    try
                    {
                        foreach (DataRow broadcastStatsRow in broadcastStatsTable.Rows)
                        {
                            AdminClientStatic.EodStats.ImportRow(broadcastStatsRow);
                        }
                    }
                    catch (Exception e)
                    {
                        log.ErrorFormat("Error importing new stats: {0}", e.ToString());
                    }
                }

                // ClientHeader for ClientGraphs/ UltraReportHeader
                if (OnGraphStatsBroadcast != null)
                {
                    OnGraphStatsBroadcast(this, new EventArgs());
                }
            }
            catch (Exception e)
            {
                log.ErrorFormat("Error updating EOD stats following broadcast: {0}", e.ToString());
            }
        }

        /// <summary>
        /// Regardless of the number of stats, only a single cached EODStat record will exist
        /// for a given day (for which the time portion is ignored). Hence when storing records
        /// the same CalcTime should be used.
        /// </summary>
        /// <param name="calcDateTime"></param>
        /// <returns></returns>
        private DataRow[] GetEODStatRows(DateTime calcDateTime)
        {
            // Builds a half-open range from midnight of the given day to midnight of the next. A
            // CalcTime of 14:30 on day D selects rows from D at 00:00 up to but not including D+1
            // at 00:00. The dates go into the filter in DateTime's default string form, so the
            // DataTable filter parser must read that form back. A failed Select is logged and
            // returns null, which the caller checks.
            DataRow[] rows = null;

            // selecting on dates that are midnight
            String expression = string.Format(
                "CalcTime>='{0}' AND CalcTime<'{1}'",
                calcDateTime.Date,
                calcDateTime.AddDays(1).Date);

            try
            {
                rows = AdminClientStatic.EodStats.Select(expression);
            }
            catch (Exception e)
            {
                log.ErrorFormat("Error selecting EOD rows for {0}: {1}", calcDateTime.Date, e.ToString());
            }

            return rows;
        }
    }
}
