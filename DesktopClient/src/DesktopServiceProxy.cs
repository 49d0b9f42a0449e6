/*
 * Keeps one duplex WCF channel over TCP on the loopback address to a local desktop service, and
 * wraps the service's calls in methods that log failures and return null or nothing instead of
 * throwing. The private constructor starts a background thread that builds the channel factory,
 * connects with retries, merges the service's configuration, fetches the settings manager and then
 * starts a heartbeat thread. The wrapper methods get their channel from GetDesktopServer, which
 * reconnects through a locked retry loop when the channel is not open. Messages the service pushes
 * back arrive at Message, run on a thread-pool thread and reach OnServerMessage subscribers. Stop
 * clears _active, which ends the retry loop and the heartbeat loop.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using System.ServiceModel;
using System.Threading;
using System.Xml;

using log4net;

using SelriRix.Messaging;
using SelriRix.Messaging.Commands;

using SelriRix.ApplicationService.Share;
using SelriRix.Scheduler;

namespace DesktopClient
{
    /// <summary>
    /// Callbacks from the service may be dispatched concurrently on this one instance, so Message
    /// and CallbackProcessor can run on several threads at once.
    /// </summary>
    [CallbackBehavior(ConcurrencyMode = ConcurrencyMode.Multiple, IncludeExceptionDetailInFaults = true, MaxItemsInObjectGraph = Int32.MaxValue)]
    public class DesktopServiceProxy : IDesktopServiceCallback
    {
        #region Declarations...

        /// <summary>
        /// Holds the single instance that Instance creates on first use.
        /// </summary>
        private static DesktopServiceProxy _intance = null;
        private static readonly ILog log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// MinValue means the group list has never been fetched successfully, which forces
        /// GetGroupList to call the service.
        /// </summary>
        private DateTime _groupListRetrieved = DateTime.MinValue;
        private GroupList _groupList;

        private string _url = string.Empty;
        private Random _random;
        /// <summary>
        /// True from construction until Stop; the reconnect loop and the heartbeat loop both test
        /// it on each pass.
        /// </summary>
        private bool _active;

        /// <summary>
        /// Set only after a Ping succeeds, and cleared when the channel is found not open or a
        /// heartbeat fails; the heartbeat sends nothing while it is false.
        /// </summary>
        private bool _desktopServerConnected;
        private Thread _heartBeat;

        public delegate void ServerMessageDelegate(Message message);
        public event ServerMessageDelegate OnServerMessage;
        /// <summary>
        /// Wraps CallbackProcessor so Message can start it asynchronously with BeginInvoke and
        /// collect its outcome with EndInvoke.
        /// </summary>
        private ServerMessageDelegate ProcessCallback;

        private Configuration _configuration;

        private DuplexChannelFactory<IDesktopService> _duplexChannelFactory;
        private IDesktopService _desktopServerProxy;
        /// <summary>
        /// Serializes EstablishDesktopServerConnection so only one thread rebuilds the channel at a
        /// time.
        /// </summary>
        private readonly object _connectLock = new object();
        #endregion

        #region Constructor(s)...
        private DesktopServiceProxy()
        {
            Console.WriteLine("Initaitaing Connection to Service...");

            // The seed is the current second, 0 to 59; the generator only adds jitter to retry
            // waits.
            _random = new Random(DateTime.Now.Second);
            
            ProcessCallback = CallbackProcessor;
            _active = true;

            _configuration = Configuration.Instance();
            _url = string.Format("net.tcp://127.0.0.1:{0}/{1}", _configuration.DesktopServicePort, _configuration.DesktopServiceRemotingName);
            
            // Startup runs on a background thread, so Instance returns before any connection
            // exists and does not keep the process alive.
            Thread doInit = new Thread(InitaliseAsync);
            doInit.IsBackground = true;
            doInit.Start();
        }

        public static DesktopServiceProxy Instance()
        {
            if (_intance == null)
            {
               _intance = new DesktopServiceProxy();
            }

            return _intance;
        }

        #endregion

        /// <summary>
        /// Order matters: the factory must exist before connecting, the connection before config
        /// and settings are fetched, and the heartbeat interval must be settled before the
        /// heartbeat thread sleeps on it.
        /// </summary>
        private void InitaliseAsync()
        {
            InitiateDesktopServiceChannel();
            EstablishDesktopServerConnection();
            LoadDesktopServerConfig();
            GetSettingsManager();

            InitiateHeartBeat();
        }

        // Client will shutdown here...
        public void Stop()
        {
            Console.WriteLine("Stopping Service connection...");

            // The reconnect loop and the heartbeat loop see this after their current pass and
            // stop.
            _active = false;

            // Disconnect is sent only over an open channel. Abort is attempted in every state, also
            // when Disconnect fails, so the channel is released; before the first connection there
            // is none.
            try
            {
                if (_desktopServerProxy != null && ((ICommunicationObject)_desktopServerProxy).State == CommunicationState.Opened)
                {
                    _desktopServerProxy.Disconnect();
                }
            }
            catch (Exception cE)
            {
                log.ErrorFormat("Execption disconnecting: {0}", cE.ToString());
            }

            try
            {
                ((ICommunicationObject)_desktopServerProxy)?.Abort();
            }
            catch (Exception cE)
            {
                log.ErrorFormat("Execption closing connection: {0}", cE.ToString());
            }
        }

        /// <summary>
        /// Returns the channel when it is open; otherwise marks the connection lost and blocks in
        /// the retry loop until a Ping succeeds or Stop is called. Any exception, including a state
        /// check before a channel has been created, is logged and gives null.
        /// </summary>
        public IDesktopService GetDesktopServer()
        {
            try
            {
                if (((ICommunicationObject)_desktopServerProxy).State == CommunicationState.Opened)
                {
                    return _desktopServerProxy;
                }
                else
                {
                    _desktopServerConnected = false;
                    EstablishDesktopServerConnection();

                    return _desktopServerProxy;
                }
            }
            catch (Exception cE)
            {
                log.ErrorFormat("Execption GetDesktopServer: {0}", cE.ToString());
            }

            return null;
        }

        /// <summary>
        /// Like the wrappers that follow, this gets the channel, forwards the call, and on any
        /// exception logs it and returns null, so callers must handle null.
        /// </summary>
        public List<string> GetActiveAdminClientNames()
        {
            try
            {
                IDesktopService server = GetDesktopServer();
                return server.GetActiveAdminClientNames();
            }
            catch (Exception cE)
            {
                log.ErrorFormat("Execption retrieving active admin clients: {0}", cE.ToString());
            }

            return null;
        }

        public string GetScript(int scriptID)
        {
            try
            {
                IDesktopService server = GetDesktopServer();
                return server.GetScript(scriptID);
            }
            catch (Exception cE)
            {
                log.ErrorFormat("Execption retrieving script: {0}", cE.ToString());
            }

            return null;
        }

        public SelriRix.Share.Scripts.ScriptList GetScriptList()
        {
            try
            {
                IDesktopService server = GetDesktopServer();
                return server.GetScriptList();
            }
            catch (Exception cE)
            {
                log.ErrorFormat("Execption retrieving script list: {0}", cE.ToString());
            }

            return null;
        }

        /// <summary>
        /// Returns nothing, so a failed send is only logged and the caller cannot tell it failed.
        /// </summary>
        public void SendCommandToDesktopServer(CommandBase command)
        {
            try
            {
                IDesktopService server = GetDesktopServer();
                server.SendCommandToDesktopServer(command);
            }
            catch (Exception cE)
            {
                log.ErrorFormat("Execption sending cmd to server: {0}", cE.ToString());
            }
        }

        /// <summary>
        /// Passing this as the callback object routes the service's pushed messages to Message.
        /// Connect calls this again to rebuild the factory; if building fails, the previous factory
        /// stays, which is null on the first call.
        /// </summary>
        private void InitiateDesktopServiceChannel()
        {
              try
              {
                  // TCP on the loopback address stands in for named pipes, which Mono has no duplex form of.
                  NetTcpBinding binding = new NetTcpBinding(SecurityMode.None);
                  // Both limits come from the local configuration, not from the service.
                  binding.MaxReceivedMessageSize = _configuration.MaxReceivedMessageSize;
                  binding.MaxConnections = _configuration.MaxConnections;
                  _duplexChannelFactory = new DuplexChannelFactory<IDesktopService>(this, binding, _url);
              }
              catch (EndpointNotFoundException cE)
              {
                  Console.WriteLine(cE.ToString());
                  log.Error(cE.ToString());
              }
              catch (Exception ex)
              {
                  Console.WriteLine(ex.ToString());
                  log.Error(ex.ToString());

              }
        }

        private void EstablishDesktopServerConnection()
        {
            // Retries until a connection is confirmed or Stop clears _active. One thread at a
            // time reconnects; the others wait and then find the connection made.
            lock (_connectLock)
            {
                while (!_desktopServerConnected && _active)     // Keep trying until we start the client back up...
                {
                    try
                    {
                        Connect();

                        // The Ping proves the registered channel works both ways; only after it
                        // succeeds is the connection counted as made.
                        _desktopServerProxy.Ping();

                        _desktopServerConnected = true;

                        // Queues a ConnectionEstablished message through the normal callback path, so
                        // OnServerMessage subscribers see it.
                        ConnectionEstablished();

                        Console.WriteLine("Connection to Desktop Server is valid");
                        log.Debug("Connection to Desktop Server is valid");
                    }
                    catch (Exception ex)
                    {
                        ((ICommunicationObject)_desktopServerProxy)?.Abort();
                        _desktopServerConnected = false;

                        Console.WriteLine("Unable to establish connection to Desktop Server: {0}\nException: {1}", _url, ex.ToString());
                        log.ErrorFormat("Unable to establish connection to Desktop Server: {0}\nException: {1}", _url, ex.ToString());

                        // Next(5000) returns 0 to 4999, so each retry waits 5000 to 9999 ms.
                        Thread.Sleep(5000 + _random.Next(5000));
                    }
                }
            }
        }
  
        /// <summary>
        /// On the first failure, this waits, rebuilds the channel factory and retries once. A
        /// second failure propagates to the caller's retry loop. A channel that failed is aborted.
        /// </summary>
        private void Connect()
        {
            try
            {
                _desktopServerProxy = _duplexChannelFactory.CreateChannel();
                _desktopServerProxy.RegisterClient(Environment.MachineName, Environment.UserName, Environment.UserDomainName);
            }
            catch (Exception)
            {
                ((ICommunicationObject)_desktopServerProxy)?.Abort();
                Thread.Sleep(5000 + _random.Next(5000));
                InitiateDesktopServiceChannel();

                _desktopServerProxy = _duplexChannelFactory.CreateChannel();
                _desktopServerProxy.RegisterClient(Environment.MachineName, Environment.UserName, Environment.UserDomainName);
            }
        }

        private void ConnectionEstablished()
        {
            // The message carries no sender, only a ConnectionEstablished command.
            CommandBase command = new Command(RequestType.ConnectionEstablished);
            Message message = new Message(null, command);

            // Goes through the same asynchronous path as messages from the service, so subscribers
            // handle it the same way.
            Message(message);
        }

        public void Message(Message message)
        {
            // Returns immediately. The message is processed on a thread-pool thread; a failure
            // there is logged when it ends.
            ProcessCallback.BeginInvoke(message, result =>
            {
                try
                {
                    // EndInvoke rethrows anything thrown by CallbackProcessor or by a subscriber,
                    // so those exceptions end up in the log below.
                    ProcessCallback.EndInvoke(result);
                }
                catch (Exception cE)
                {
                    log.ErrorFormat("Exception processing message: {0}", cE.ToString());
                }
            }, null);
        }

        private void CallbackProcessor(Message message)
        {
            // The settings manager is refreshed before the message is forwarded, so handlers of
            // RefreshSettings see the new settings.
            switch (message.Command.Request)
            {
                case RequestType.RefreshSettings:
                {
                    GetSettingsManager();
                }
                break;
            }

            // Subscribers run on the thread-pool thread started by Message and may run alongside
            // handlers of other messages.
            if (OnServerMessage != null)
            {
                OnServerMessage(message);
            }
        }
 
        /// <summary>
        /// Fills HeartBeatInterval and LogHeartBeat from the service's configuration XML, but only
        /// where the local configuration left them unset (0 or null); other elements are ignored.
        /// </summary>
        private void LoadDesktopServerConfig()
        {
            string serverConfigData;
            // Kept outside the try because GetDesktopServer already catches its own exceptions.
            IDesktopService server = GetDesktopServer();

            try
            {
                Console.WriteLine("Fetching configuration settings from Application Server...");
                log.Debug("Fetching configuration settings from Application Server...");

                serverConfigData = server.GetConfiguration();
                // A null or empty reply skips parsing; the default interval below still applies.
                if (serverConfigData != null && serverConfigData != string.Empty && serverConfigData.Length > 0)
                {
                    XmlDocument xmlControllerConfig = new XmlDocument();
                    xmlControllerConfig.LoadXml(serverConfigData);

                    // Resscriced to one config section per configuration file...

                    XmlNodeList xmlConfigList = xmlControllerConfig.GetElementsByTagName("Configuration");
                    // Only the first Configuration element is read; if there is none, Item(0) is
                    // null, reading ChildNodes throws, and the exception is logged.
                    XmlNode xmlConfigNode = xmlConfigList.Item(0);

                    foreach (XmlNode configElement in xmlConfigNode.ChildNodes)
                    {
                        switch (configElement.Name)
                        {
                            case "HeartBeatInterval":
                            {
                                if (_configuration.HeartBeatInterval == 0 &&  // Setting has not been set in Config file, that overrides...
                                    configElement.InnerText != null && 
                                    configElement.InnerText.Length > 0)
                                {
                                    // With local 0 and a service value of "15000", the heartbeat
                                    // runs every 15000 ms; text that is not a number throws, is
                                    // logged, and leaves the remaining elements unread.
                                    _configuration.HeartBeatInterval = Convert.ToInt32(configElement.InnerText);
                                }
                            }
                            break;

                            case "LogHeartBeat":
                            {
                                if (_configuration.LogHeartBeat == null &&  // Setting has not been set in Config file...
                                    configElement.InnerText != null &&
                                    configElement.InnerText.Length > 0)
                                {
                                    // Convert.ToBoolean accepts "true" or "false" in any letter
                                    // case and throws on anything else.
                                    _configuration.LogHeartBeat = Convert.ToBoolean(configElement.InnerText);
                                }
                            }
                            break;
                        }
                    }

                }
            }
            catch (Exception cE)
            {
                log.ErrorFormat("Execption retrieving config from desktop server: {0}", cE.ToString());
            }

            // Given neither here nor by the desktop service: the desktop service's own default is
            // taken, so the heartbeat does not run back to back.
            if (_configuration.HeartBeatInterval == 0)
            {
                _configuration.HeartBeatInterval = 30000;
            }
        }

        /// <summary>
        /// Replaces the shared DesktopClientStatic.SettingManager; called at startup and on every
        /// RefreshSettings message. On failure the previous value stays.
        /// </summary>
        private void GetSettingsManager()
        {
            try
            {
                IDesktopService server = GetDesktopServer();

                Console.WriteLine("Fetching Settings Manager...");
                log.Debug("Fetching Settings Manager....");
                

                DesktopClientStatic.SettingManager = server.GetSettingsManager();
            }
            catch (Exception cE)
            {
                log.ErrorFormat("Execption retrieving settings manager: {0}", cE.ToString());
            }
        }

        public Clients GetClientsInGroups(List<int> groupIdList)
        {
            Clients clients = null;

            try
            {
                IDesktopService server = GetDesktopServer();
                clients = server.GetClientsInGroups(groupIdList);
            }
            catch (Exception cE)
            {
                log.ErrorFormat("Exception retrieving Clients in group list from desktop server: {0}", cE.ToString());
            }

            return clients;
        }

        /// <summary>
        /// Caches the list for DownloadInterval minutes: with 10, a fetch at 12:00 serves every
        /// call until after 12:10. The timestamp moves only on success, so after a failure the next
        /// call retries while the last cached list, or null, is returned.
        /// </summary>
        public GroupList GetGroupList()
        {
            try
            {
                if (_groupListRetrieved == DateTime.MinValue || DateTime.Now > _groupListRetrieved.AddMinutes(Configuration.Instance().DownloadInterval))
                {
                    IDesktopService server = GetDesktopServer();
                    _groupList = server.GroupList();
                    _groupListRetrieved = DateTime.Now;
                }
            }

            catch (Exception cE)
            {
                log.ErrorFormat("Exception retrieving GroupList from desktop server: {0}", cE.ToString());
            }

            return _groupList;
        }

        public List<int> GetGroupsForClient()
        {
            List<int> groupList = null;

            try
            {
                IDesktopService server = GetDesktopServer();
                // The machine name is how this client identifies itself to the service, as in
                // RegisterClient and HeartBeat.
                groupList = server.GetGroupsForClient(Environment.MachineName);
            }
            catch (Exception cE)
            {
                log.ErrorFormat("Exception retrieving groups for client from desktop server: {0}", cE.ToString());
            }

            return groupList;
        }

        public void UpdateGroupMembership(List<int> memberGroups)
        {
            try
            {
                IDesktopService server = GetDesktopServer();
                server.UpdateGroupMembership(Environment.MachineName, memberGroups);
            }
            catch (Exception cE)
            {
                log.ErrorFormat("Exception retrieving groups for client from desktop server: {0}", cE.ToString());
            }
        }

        public string[] GetStatus()
        {
            try
            {
                IDesktopService server = GetDesktopServer();
                return server.GetStatus();
            }
            catch (Exception cE)
            {
                log.ErrorFormat("Exception retrieving schedule status: {0}", cE.ToString());
            }

            return null;
        }

        public List<Task> GetScheduleTasks()
        {
            try
            {
                IDesktopService server = GetDesktopServer();
                return server.GetScheduleTasks();
            }
            catch (Exception cE)
            {
                log.ErrorFormat("Exception returnung Schedule Tasks from DesktopService: {0}", cE.ToString());
            }

            return null;
        }

        public void LoadLocalSchedules(ScheduleData localSchedules)
        {
            try
            {
                IDesktopService server = GetDesktopServer();
                server.LoadLocalSchedules(localSchedules);
            }
            catch (Exception cE)
            {
                log.ErrorFormat("Exception sending local schedules to DesktopService: {0}", cE.ToString());
            }
        }

        public void KeepActive(DateTime activeTime)
        {
            try
            {
                IDesktopService server = GetDesktopServer();
                server.KeepActive(activeTime);
            }
            catch (Exception cE)
            {
                log.ErrorFormat("Exception sending keep active period to DesktopService: {0}", cE.ToString());
            }
        }

        private void InitiateHeartBeat()
        {
            // Not marked as a background thread, so it keeps the process running until its loop
            // ends after Stop.
            _heartBeat = new Thread(HeartBeat);
            _heartBeat.Name = "HeartBeat";

            _heartBeat.Start();
        }

        private void HeartBeat()
        {
            while (_active)
            {
                try
                {
                    // While disconnected the loop only sleeps; a reconnect made through
                    // GetDesktopServer or the catch below sets the flag again.
                    if (_desktopServerConnected)
                    {
                        IDesktopService server = GetDesktopServer();
                        server.HeartBeat(Environment.MachineName);
                    }

                    // The interval is never 0 here once LoadDesktopServerConfig has run, since it
                    // falls back to 30000 ms.
                    Thread.Sleep(_configuration.HeartBeatInterval);
                }
                catch (Exception cE)
                {
                    Console.WriteLine("Exception sending Heartbeat: {0}", cE.ToString());

                    log.ErrorFormat("Exception sending Heartbeat: {0}", cE.ToString());

                    _desktopServerConnected = false;
                    // Blocks this thread in the retry loop until a connection is confirmed or Stop
                    // is called, then the heartbeat loop resumes.
                    EstablishDesktopServerConnection();
                }
            }
        }
    }
}
