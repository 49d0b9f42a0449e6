/*
 * Holds the service's shared state in static properties (client registries, groups, schedules,
 * scripts, configuration, data access and managers) and sends messages to connected desktop and
 * admin clients over their callback channels. The properties are plain get/set slots that stay
 * null until startup assigns them, so the methods here need Clients, AdminClients, GroupsClients,
 * GroupList and SettingManager set first. Desktop and group sends go through an asynchronous
 * delegate, so a slow channel does not hold up the caller. Admin sends run synchronously and drop
 * clients whose channel failed. GetActiveClientCount caches its result in LastActiveClientCount,
 * which CentralManager's heartbeat reads while admin clients are connected.
 */
#region Using Directives

using System;
using System.Collections.Generic;
using System.Reflection;
using log4net;
using SelriRix.Share;
using SelriRix.Share.Central;
using SelriRix.Share.Scripts;

using SelriRix.Messaging;

using SelriRix.ApplicationService.Share;
using SelriRix.ApplicationService.Share.Scheduler;
using SelriRix.ApplicationService.Share.Settings;
using SelriRix.ApplicationService.Processing.Statistics;

#endregion

namespace SelriRix.ApplicationService.Processing
{
    public class ApplicationStatic
    {
        #region Fields

        private static readonly ILog log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
        /// <summary>
        /// Signature matches SendMessageToClient so that method can be queued through BeginInvoke
        /// to run on a thread-pool thread.
        /// </summary>
        private delegate bool SendMessageDelegate(Client client, Message message);
        
        [Obsolete("Removed from Use")]
        public static decimal DEFAULT_COMPUTER_KWH = 0.33m;
   
        #region Global

        /// <summary>
        /// Connected desktop clients, looked up by client ID string. SendMessageToDesktopService
        /// locks on this object, so it must be assigned before that call, because locking on null
        /// throws ArgumentNullException.
        /// </summary>
        private static Clients _clients;
        /// <summary>
        /// Connected admin clients. SendMessageToAdminClients locks on it and removes any client
        /// whose send fails, and GetActiveClientCount subtracts its Count from the active total.
        /// </summary>
        private static Clients _adminClients;
        private static GroupList _groupList;
        /// <summary>
        /// Maps group IDs to member client IDs; the group send locks on it only while reading one
        /// group's members.
        /// </summary>
        private static GroupClients _groupsClients;
        private static GroupSchedules _groupSchedules;
        private static ComputerList _computerList;
        private static ScriptList _scriptList;
        private static Configuration _configuration;

        private static DAL _dbAccess;
        private static ScheduleCache _scheduleCache;
        private static StatisticsManager _statisticsManager;

        private static SettingManager _settingManager;
        private static HeartbeatBroadcastManager _heartbeatBroadcastManager;

        private static CentralManager _centralManager;
        private static AuthorisationStatus _authorisationStatus;

        private static EmailProcessor _emailProcessor;
        
        #endregion

        #region Methods

        /// <summary>
        /// Result of the last GetActiveClientCount call. The central heartbeat reuses it while
        /// admin clients are connected instead of recounting.
        /// </summary>
        private static int _lastActiveClientCount = 0;

        /// <summary>
        /// Created once when the type initialises and exposed read-only through PasswordHelper.
        /// </summary>
        private static PasswordHelpers _passwordHelper = new PasswordHelpers();
        
        #endregion

        #endregion

        #region Properties

        public static Clients Clients
        {
            get { return ApplicationStatic._clients; }
            set { ApplicationStatic._clients = value; }
        }
        public static Clients AdminClients
        {
            get { return ApplicationStatic._adminClients; }
            set { ApplicationStatic._adminClients = value; }
        }
        public static GroupList GroupList
        {
            get { return ApplicationStatic._groupList; }
            set { ApplicationStatic._groupList = value; }
        }
        public static GroupClients GroupsClients
        {
            get { return ApplicationStatic._groupsClients; }
            set { ApplicationStatic._groupsClients = value; }
        }
        public static GroupSchedules GroupSchedules
        {
            get { return ApplicationStatic._groupSchedules; }
            set { ApplicationStatic._groupSchedules = value; }
        }
        public static ComputerList ComputerList
        {
            get { return ApplicationStatic._computerList; }
            set { ApplicationStatic._computerList = value; }
        }
        public static ScriptList ScriptList
        {
            get { return ApplicationStatic._scriptList; }
            set { ApplicationStatic._scriptList = value; }
        }

        public static Configuration Configuration
        {
            get { return ApplicationStatic._configuration; }
            set { ApplicationStatic._configuration = value; }
        }
        public static DAL DbAccess
        {
            get { return ApplicationStatic._dbAccess; }
            set { ApplicationStatic._dbAccess = value; }
        }

        public static ScheduleCache ScheduleCache
        {
            get { return ApplicationStatic._scheduleCache; }
            set { ApplicationStatic._scheduleCache = value; }
        }

        public static StatisticsManager StatisticsManager
        {
            get { return ApplicationStatic._statisticsManager; }
            set { ApplicationStatic._statisticsManager = value; }
        }

        public static SettingManager SettingManager
        {
            get { return _settingManager; }
            set { _settingManager = value; }
        }
        public static HeartbeatBroadcastManager HeartbeatBroadcastManager
        {
            get { return _heartbeatBroadcastManager; }
            set { _heartbeatBroadcastManager = value; }
        }

        public static CentralManager CentralManager
        {
            get { return ApplicationStatic._centralManager; }
            set { ApplicationStatic._centralManager = value; }
        }

        public static AuthorisationStatus AuthorisationStatus
        {
            get { return ApplicationStatic._authorisationStatus; }
            set { ApplicationStatic._authorisationStatus = value; }
        }

        public static EmailProcessor EmailProcessor
        {
            get { return ApplicationStatic._emailProcessor; }
            set { ApplicationStatic._emailProcessor = value; }
        }


        public static int LastActiveClientCount
        {
            get { return _lastActiveClientCount; }
            set { _lastActiveClientCount = value; }
        }
        public static PasswordHelpers PasswordHelper
        {
            get { return _passwordHelper; }
        }

        

        public static bool LogHeartBeats { get; set; }

        #endregion

        #region Processing Methods

        /// <summary>
        /// Created once at type initialisation. The senders below never call EndInvoke, so the bool
        /// each asynchronous send returns is not observed by them.
        /// </summary>
        private static SendMessageDelegate SendMesssageToDesktop = new SendMessageDelegate(SendMessageToClient);
        /// <summary>
        /// Returns true only when the callback channel exists, is Opened and the call did not throw
        /// a CommunicationException or time out. A closed or missing channel just returns false, and
        /// any other exception type propagates to the caller.
        /// </summary>
        public static bool SendMessageToClient(Client client, Message message)
        {
            try
            {
                // The cast requires the callback to implement ICommunicationObject, as WCF
                // callback channels do. Otherwise the InvalidCastException does not match the
                // filter below and propagates, as does a NullReferenceException for a null client.
                if (client.Callback != null && ((System.ServiceModel.ICommunicationObject)client.Callback).State == System.ServiceModel.CommunicationState.Opened)
                {
                    client.Callback.Message(message);
                    return true;
                }
            }
            catch (Exception cex) when (cex is System.ServiceModel.CommunicationException || cex is TimeoutException)
            {
                Console.WriteLine("Message not send to client: {0}", cex.ToString());
                log.ErrorFormat("Message not send to client: {0}", cex.ToString());
            }
            return false;
        }

        public static void SendMessageToDesktopService(Message message)
        {
            // The lock covers only choosing the clients and queuing the asynchronous sends.
            // Delivery happens later on pool threads, outside the lock.
            lock(ApplicationStatic.Clients)
            {
                // A To of "*" broadcasts to every connected client; any other value is treated as
                // a single client ID.
                if (message.Header.To == "*")
                {
                    foreach (Client client in ApplicationStatic.Clients)
                        SendMesssageToDesktop.BeginInvoke(client, message, null, null);
                }
                else
                {
                    try
                    {
                        // Only a CommunicationException raised while looking up or queuing is
                        // caught here; any other exception from the Clients indexer propagates to
                        // the caller.
                        Client client = ApplicationStatic.Clients[message.Header.To];
                        SendMesssageToDesktop.BeginInvoke(client, message, null, null);
                    }
                    catch (System.ServiceModel.CommunicationException cex)
                    {
                        Console.WriteLine("Message not send to client: {0}", cex.ToString());
                        log.ErrorFormat("Message not send to client: {0}", cex.ToString());
                    }
                }
            }
        }

        public static void SendMessageToDesktopServiceGroup(Message message)
        {
            // The target group comes from the header's GroupId, not from To.
            int groupId = message.Header.GroupId;
            try
            {
                List<String> groupClients;
                // The lock covers only reading the member list; the Clients lookups below run
                // without it.
                lock (ApplicationStatic.GroupsClients)
                {
                    groupClients = ApplicationStatic.GroupsClients.GetClients(groupId);
                }
                
                // An unknown group, which gives a null member list, sends nothing.
                if (groupClients == null) return;

                foreach (String clientId in groupClients)
                {
                    if (!ApplicationStatic.Clients.Contains(clientId)) continue;
                    Client client = ApplicationStatic.Clients[clientId];
                    SendMesssageToDesktop.BeginInvoke(client, message, null, null);
                }
            }
            catch (Exception e)
            {
                // Any failure stops the remaining sends in the loop; a member ID with no client
                // entry is skipped above.
                log.ErrorFormat("Exception sending message to group: {0}", e.ToString());
            }
        }

        /// <summary>
        /// Sends synchronously to each admin client in turn, so a slow channel delays the rest. A
        /// client is dropped when SendMessageToClient returns false, meaning its channel is
        /// missing, not Opened, or failed with a communication error or timeout.
        /// </summary>
        public static void SendMessageToAdminClients(Message message)
        {
            try
            {
                lock (ApplicationStatic.AdminClients)
                {
                    List<String> toRemove = new List<String>();
                    foreach (Client client in ApplicationStatic.AdminClients)
                    {
                        if (!SendMessageToClient(client, message))
                        {
                            toRemove.Add(client.ClientID);
                        }
                    }

                    // Removal waits until after the loop because removing from AdminClients inside
                    // the foreach over it could invalidate the enumerator.
                    foreach (string clientID in toRemove)
                    {
                        ApplicationStatic.AdminClients.Remove(clientID);
                    }
                    toRemove.Clear();
                }
            }
            catch (Exception e)
            {
                log.ErrorFormat("Error sending message to Admin Clients: {0}", e.ToString());
            }
        }

        /// <summary>
        /// Call this method to get the latest count of active clients
        /// </summary>
        public static int GetActiveClientCount()
        {
            int count = 0;
            // Admin connections are counted here and subtracted below, so 12 active names with 2
            // admin clients gives 10.
            int adminClientsCnt = ApplicationStatic.AdminClients.Count;

            // A non-numeric Value makes Convert.ToInt32 throw FormatException, which nothing here
            // catches. A null Value converts to 0.
            Setting hbSetting = ApplicationStatic.SettingManager["HeartbeatInterval"];
            int interval = Convert.ToInt32(hbSetting.Value);
            // The interval is passed to GetActiveClientNames, which decides from it which clients
            // count as active.
            List<String> clients = ApplicationStatic.Clients.GetActiveClientNames(interval);
            // With no list returned the count stays 0, so the stored result becomes minus the
            // admin count (0 - 2 = -2).
            if (clients != null)
            {
                count = clients.Count;
                clients.Clear();
                clients = null;
                
            }
            // Stored as well as returned so SendHeartBeat can reuse it without recounting.
            ApplicationStatic._lastActiveClientCount = count - adminClientsCnt;
            return ApplicationStatic._lastActiveClientCount;
        }

        /// <summary>
        /// Resolves group IDs to group objects, then to member client IDs, then to Client entries.
        /// Returns null when no groups are found, no member IDs come back, or any step throws; an
        /// exception is logged, not rethrown.
        /// </summary>
        public static Clients GetClientsInGroups(List<int> groupIdList)
        {
            GroupList gl = null;
            List<String> clientIdList = null;
            Clients clients = null;
            try
            {
                gl = ApplicationStatic.GroupList.GetGroups(groupIdList);
                if (gl != null)
                {
                    clientIdList = ApplicationStatic.GroupsClients.GetClientsInGroups(gl);
                }

                if (clientIdList != null)
                {
                    clients = ApplicationStatic.Clients.GetClients(clientIdList);
                }
            }
            catch (Exception e)
            {
                log.ErrorFormat("Exception when retieving clients in groupIdList: {0}", e.ToString());
            }
            return clients;
        }
        

        #endregion
    }
}
