/*
 * Holds one duplex WCF connection from this PC to the application service and hands the service's
 * callbacks to subscribers of OnServerMessage. The constructor gathers the machine name, network
 * card list and manufacturer and model, then a background thread builds the channel factory, loops
 * until ConnectDesktopService and Ping both succeed, and starts the heartbeat thread. Every
 * outgoing call goes through GetApplicationServer, which reconnects first when the channel is not
 * open. The init, heartbeat, callback and caller threads share _initiated and _appServerConnected;
 * Stop clears _initiated, which ends the retry and heartbeat loops, and drops the singleton.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using System.ServiceModel;
using System.Threading;

using log4net;

using SelriRix.ApplicationService.Share;
using SelriRix.ApplicationService.Share.Settings;
using SelriRix.Commands.Management;
using SelriRix.Messaging;
using SelriRix.Messaging.Commands;
using SelriRix.Scheduler;
using SelriRix.Share.Scripts;

namespace SelriRix.DesktopService.Processing
{
    /// <summary>
    /// The desktop service's link to the application service. It connects in the background as
    /// this PC, keeps retrying while no application service answers, and after each (re)connect
    /// loads settings and scripts and raises a ConnectionEstablished message through
    /// OnServerMessage. Server messages arrive through the Message callback.
    /// </summary>
    [CallbackBehavior(
        ConcurrencyMode = ConcurrencyMode.Multiple,
        IncludeExceptionDetailInFaults = true,
        MaxItemsInObjectGraph = Int32.MaxValue)]
    public class ApplicationServiceProxy : IApplicationServerCallback
    {
        /// <summary>
        /// Set by the first Instance() call and cleared by Stop, after which the next Instance()
        /// builds a new proxy with new threads.
        /// </summary>
        private static ApplicationServiceProxy _intance = null;
        /// <summary>
        /// Appended directly to the configured service URL, so that URL needs its own trailing
        /// separator.
        /// </summary>
        private const string _applicationServiceUrl = "ApplicationService.rem";
        private string _clientServiceURL = string.Empty;
        /// <summary>
        /// Seeded from the current second and used only for the jitter in the reconnect delay.
        /// </summary>
        private Random _random;
        private NICList _nicList;
        private string _clientName;
        /// <summary>
        /// True from construction until Stop; the retry loop and the heartbeat loop both run only
        /// while it is true.
        /// </summary>
        private bool _initiated;
        /// <summary>
        /// Set after a successful Ping and cleared on any failure; the heartbeat sends only while
        /// it is true.
        /// </summary>
        private bool _appServerConnected;
        private Thread _heartBeat;
        private PCInfo _pcInfo;
        private string _manufacturer;
        private string _model;
        private Configuration _configuration;
        private DuplexChannelFactory<IApplicationServer> _duplexChannelFactory;
        private IApplicationServer _applicationServerProxy;
        /// <summary>
        /// Serialises EstablishApplicationServerConnection so the init, heartbeat and caller
        /// threads never reconnect at the same time.
        /// </summary>
        private readonly object _connectLock = new object();
        private static readonly ILog log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        #region Messages from Application Server

        public delegate void ServerMessageDelegate(Message message);
        public event ServerMessageDelegate OnServerMessage;
        /// <summary>
        /// Bound to CallbackProcessor in the constructor; Message runs it on a new thread for each
        /// message.
        /// </summary>
        private ServerMessageDelegate ProcessCallback;

        #endregion

        private ApplicationServiceProxy()
        {
            log.Debug("Initaitaing Connection to Application Service...");

            _random = new Random(DateTime.Now.Second);
            ProcessCallback = new ServerMessageDelegate(CallbackProcessor);
            _initiated = true;
            _clientName = Environment.MachineName;
            _nicList = new NICHelper().GetNICList();
            _configuration = Configuration.Instance();
            _clientServiceURL = string.Format("{0}{1}", _configuration.ApplicationServiceUrl, _applicationServiceUrl);

            // The configured values are the fallback; GetComputerInfo overwrites both fields
            // through its out arguments when it succeeds.
            _manufacturer = _configuration.Manufacturer;
            _model = _configuration.Model;
            try
            {
                new ComputerInfo().GetComputerInfo(out _manufacturer, out _model);
            }
            catch (Exception ex)
            {
                log.DebugFormat("Computer manufacturer and model unavailable, using configuration: {0}", ex.Message);
            }

            // Connecting can block until an application service answers, so it runs on a
            // background thread; Instance() returns at once and its caller can subscribe first.
            Thread doInit = new Thread(InitaliseAsync);
            doInit.IsBackground = true;
            doInit.Start();
        }

        public static ApplicationServiceProxy Instance()
        {
            if (_intance == null)
            {
                _intance = new ApplicationServiceProxy();
            }

            return _intance;
        }

        /// <summary>
        /// The factory must exist before Connect uses it, and the heartbeat thread starts only once
        /// the connect loop has ended, either connected or stopped.
        /// </summary>
        private void InitaliseAsync()
        {
            InitiateApplicationServerChannel();
            EstablishApplicationServerConnection();
            InitiateHeartBeat();
        }

        /// <summary>
        /// The _initiated guard turns a second call into a no-op. The service is told about the
        /// disconnect only over an open channel, and Abort then drops the channel without waiting.
        /// </summary>
        public void Stop()
        {
            if (!_initiated)
            {
                return;
            }

            log.Debug("Stopping Application Service connection...");
            _initiated = false;

            try
            {
                if (_applicationServerProxy != null && ((ICommunicationObject)_applicationServerProxy).State == CommunicationState.Opened)
                {
                    _applicationServerProxy.DisconnectDesktopService(_clientName);
                }

                if (_applicationServerProxy != null)
                {
                    ((ICommunicationObject)_applicationServerProxy).Abort();
                }
            }
            catch (Exception execption)
            {
                log.ErrorFormat("Execption closing connection: {0}", execption.ToString());
            }

            _intance = null;
        }

        #region Incomming Message from Application Serice

        public void Message(Message message)
        {
            // The callback returns to the service at once; the message is handled on its own
            // thread, so handlers may call back into the service (under Mono a call from a
            // thread-pool thread can wait long for a pool thread to read its reply).
            Thread process = new Thread(() => ProcessCallback(message));
            // A background thread does not keep the process alive at shutdown.
            process.IsBackground = true;
            process.Start();
        }

        /// <summary>
        /// If no one has subscribed yet, the message, including an early ConnectionEstablished, is
        /// dropped without notice.
        /// </summary>
        private void CallbackProcessor(Message message)
        {
            try
            {
                if (OnServerMessage != null)
                {
                    OnServerMessage(message);
                }
            }
            catch (Exception ex)
            {
                // The handler runs on a thread-pool thread, where an exception would go unseen.
                Console.WriteLine("Exception handling server message {0}: {1}", message, ex.ToString());
                log.ErrorFormat("Exception handling server message {0}: {1}", message, ex.ToString());
            }
        }

        #endregion

        #region Connection

        private void InitiateApplicationServerChannel()
        {
            try
            {
                // The second argument turns reliable sessions off; both timeouts are 30 seconds.
                NetTcpBinding netTcpBinding = new NetTcpBinding(SecurityMode.None, false);
                netTcpBinding.MaxConnections = _configuration.MaxConnections;
                netTcpBinding.MaxReceivedMessageSize = _configuration.MaxReceivedMessageSize;
                // WCF needs MaxBufferSize equal to MaxReceivedMessageSize in buffered mode, but it
                // is an int, hence the cast.
                netTcpBinding.MaxBufferSize = (int)_configuration.MaxReceivedMessageSize;
                netTcpBinding.MaxBufferPoolSize = _configuration.MaxReceivedMessageSize;
                netTcpBinding.ReceiveTimeout = new TimeSpan(0, 0, 30);
                netTcpBinding.SendTimeout = new TimeSpan(0, 0, 30);

                // ReliableSession is null under Mono.
                if (netTcpBinding.ReliableSession != null)
                {
                    netTcpBinding.ReliableSession.Enabled = false;
                    netTcpBinding.ReliableSession.InactivityTimeout = TimeSpan.MaxValue;
                }

                netTcpBinding.Security.Message.ClientCredentialType = MessageCredentialType.None;
                netTcpBinding.Security.Transport.ClientCredentialType = TcpClientCredentialType.None;
                // Message and transport security are off under SecurityMode.None, so these
                // credential and protection settings are given explicitly but have no effect.
                netTcpBinding.Security.Transport.ProtectionLevel = System.Net.Security.ProtectionLevel.Sign;

                // Passing this as the callback instance routes the service's callbacks to Message.
                _duplexChannelFactory = new DuplexChannelFactory<IApplicationServer>(this, netTcpBinding, _clientServiceURL);
            }
            catch (Exception ex)
            {
                log.ErrorFormat("ERROR: Could not create channel to application server={0}: {1}", _clientServiceURL, ex.ToString());
            }
        }

        /// <summary>
        /// Retries every 5 to 10 seconds until connected or stopped. Each successful connection
        /// loads settings and scripts and raises ConnectionEstablished.
        /// </summary>
        private void EstablishApplicationServerConnection()
        {
            // The lock covers the whole retry loop, so a second thread waits until the first is
            // done and then rechecks the flags, normally finding the connection in place.
            lock (_connectLock)
            {
                while (!_appServerConnected && _initiated)
                {
                    try
                    {
                        Connect();
                        // Ping confirms the new channel answers before it counts as connected.
                        _applicationServerProxy.Ping();
                        _appServerConnected = true;

                        Console.WriteLine("Connection to Application Server is valid: {0}", _clientServiceURL);
                        log.DebugFormat("Connection to Application Server is valid: {0}", _clientServiceURL);

                        // Settings are loaded before ConnectionEstablished so its handlers can
                        // already read DesktopStatic. A failure here also aborts the channel and
                        // retries.
                        LoadSettingsAndScripts();
                        ConnectionEstablished();
                    }
                    catch (Exception exception)
                    {
                        // An aborted channel cannot be reused; the next Connect creates a fresh
                        // one.
                        if (_applicationServerProxy != null)
                        {
                            ((ICommunicationObject)_applicationServerProxy).Abort();
                        }
                        _appServerConnected = false;
                        Console.WriteLine("Unable to establish connection to Application Server: {0}", _clientServiceURL);
                        log.DebugFormat("Unable to establish connection to Application Server: {0}\nException: {1}", _clientServiceURL, exception.ToString());
                        // The wait is 5000 plus 0 to 4999 ms; Next returning 2300, for example,
                        // gives 7.3 seconds, which spreads out retries from many PCs.
                        Thread.Sleep(5000 + _random.Next(5000));
                    }
                }
            }
        }

        private void Connect()
        {
            Console.WriteLine("Connecting to Application Server...");
            log.Debug("Connecting to Application Server...");

            // A new channel is made on each attempt because a faulted or aborted one cannot be
            // reopened.
            _applicationServerProxy = _duplexChannelFactory.CreateChannel();

            // A false reply is turned into an exception so it takes the same abort, wait and retry
            // path as a network failure.
            if (!_applicationServerProxy.ConnectDesktopService(_clientName, _nicList, Environment.OSVersion.Platform,
                                                               Environment.OSVersion.Version, _manufacturer, _model))
            {
                throw new InvalidOperationException("The application server refused the connection");
            }
        }

        private void LoadSettingsAndScripts()
        {
            DesktopStatic.SettingManager = _applicationServerProxy.GetSettingsManager();
            DesktopStatic.ScriptList = _applicationServerProxy.GetScriptList();

            // A heartbeat interval or logging flag not set in the config file comes from the settings.
            if (_configuration.HeartBeatInterval == 0)
            {
                // Thread.Sleep reads the interval as milliseconds, so a setting of 30000 gives a
                // 30-second heartbeat. Once set, the value is non-zero, so later reconnects keep
                // it unless the setting itself was 0.
                _configuration.HeartBeatInterval = Convert.ToInt32(DesktopStatic.SettingManager["HeartbeatInterval"].Value);
            }

            // A null flag means the config file does not set it; once filled in, later reconnects
            // keep the value.
            if (!_configuration.LogHeartBeat.HasValue)
            {
                _configuration.LogHeartBeat = Convert.ToBoolean(DesktopStatic.SettingManager["LogHeartBeat"].Value);
            }
        }

        /// <summary>
        /// The application service sends no message on connection, so it is made here and goes
        /// the same way as server messages.
        /// </summary>
        private void ConnectionEstablished()
        {
            // Sent with a null sender through Message, so it is handled on its own thread like a
            // real server message.
            Message(new Message(null, new Command(RequestType.ConnectionEstablished)));
        }

        /// <summary>
        /// When the channel is not open, this blocks until the reconnect loop succeeds; after Stop
        /// that loop does not run, and the channel that was not open is returned.
        /// </summary>
        private IApplicationServer GetApplicationServer()
        {
            if (_applicationServerProxy != null && ((ICommunicationObject)_applicationServerProxy).State == CommunicationState.Opened)
            {
                return _applicationServerProxy;
            }

            _appServerConnected = false;
            EstablishApplicationServerConnection();
            return _applicationServerProxy;
        }

        #endregion

        #region Heartbeat

        private void InitiateHeartBeat()
        {
            _heartBeat = new Thread(HeartBeat);
            _heartBeat.Name = "HeartBeat";
            _heartBeat.IsBackground = true;
            _heartBeat.Start();
        }

        /// <summary>
        /// PCInfo is optional; without it, CPU usage and available RAM are reported as 0.
        /// </summary>
        private void HeartBeat()
        {
            try
            {
                _pcInfo = new PCInfo();
            }
            catch (Exception e)
            {
                log.DebugFormat("Performance counters unavailable: {0}", e.Message);
            }

            while (_initiated)
            {
                try
                {
                    if (_appServerConnected)
                    {
                        IApplicationServer applicationServer = GetApplicationServer();

                        // The keep-active flag is true while KeepActiveTime is still in the
                        // future, and the time itself is sent as well.
                        applicationServer.HeartBeat(
                            DesktopStatic.Domain,
                            _clientName,
                            DesktopStatic.Username,
                            DateTimeOffset.Now,
                            _pcInfo != null ? _pcInfo.CpuUsage() : 0,
                            _pcInfo != null ? _pcInfo.AvailableRAM() : 0,
                            DesktopStatic.DesktopClientConnected(),
                            DesktopStatic.KeepActiveTime > DateTime.Now,
                            DesktopStatic.KeepActiveTime);

                        if (_configuration.LogHeartBeat == true)
                        {
                            log.InfoFormat("HeartBeat sent to Application Server: {0}", _clientName);
                        }
                    }

                    // The thread sleeps even when nothing was sent, so a disconnected loop does
                    // not spin.
                    Thread.Sleep(_configuration.HeartBeatInterval);
                }
                catch (Exception e)
                {
                    log.DebugFormat("Exception sending Heartbeat: {0}", e.ToString());
                    _appServerConnected = false;
                    // This blocks the heartbeat thread until reconnected or stopped; the loop then
                    // resumes with the next heartbeat.
                    EstablishApplicationServerConnection();
                }
            }
        }

        #endregion

        #region Calls to Application Server

        /// <summary>
        /// Like every call below, this may block while GetApplicationServer reconnects and throws
        /// if the service call fails.
        /// </summary>
        public void SendMessage(Message message)
        {
            GetApplicationServer().SendMessage(message);
        }

        public SettingManager GetSettingsManager()
        {
            return GetApplicationServer().GetSettingsManager();
        }

        /// <summary>
        /// Stores the names in DesktopStatic.ActiveClientNames, where the desktop server reads them.
        /// </summary>
        public void GetActiveAdminClients()
        {
            // The result is stored rather than returned, for whatever reads ActiveClientNames.
            DesktopStatic.ActiveClientNames = GetApplicationServer().GetActiveAdminClientNames();
        }

        public Clients GetClientsInGroups(List<int> groupIdList)
        {
            return GetApplicationServer().GetClientsInGroups(groupIdList);
        }

        public ScriptList GetScripts()
        {
            return GetApplicationServer().GetScriptList();
        }

        public GroupList GetGroups()
        {
            return GetApplicationServer().GroupList;
        }

        public List<int> GetGroupsForClient(string clientId)
        {
            return GetApplicationServer().GetGroupsForClient(clientId);
        }

        public void UpdateGroupMembership(string clientId, List<int> memberGroups)
        {
            GetApplicationServer().UpdateGroupMembership(clientId, memberGroups);
        }

        public ScheduleDataList GetClientSchedules(out bool isPrimary)
        {
            // The query is always for this PC's own name; the service sets isPrimary.
            return GetApplicationServer().GetClientSchedules(_clientName, out isPrimary);
        }

        #endregion
    }
}
