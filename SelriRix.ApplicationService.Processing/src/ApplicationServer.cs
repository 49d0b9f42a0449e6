/*
 * Serves the remote calls of desktop and admin clients and passes each request to shared state on
 * ApplicationStatic (clients, groups, schedules, computers, scripts, settings) and to the database
 * layer. A desktop client registers through ConnectDesktopService with its callback channel. The
 * server then records it in memory and in the database and later pushes schedule-update messages
 * back through SendMessage. Each Save method compares the incoming collection with the current one
 * and applies the removed and added items to the database and to the in-memory copy while holding
 * that collection's lock. When asked to, it also gathers the ids of affected clients so they can
 * be told to refresh. Statistics calls read from and delete through DAL, and most failures are
 * logged and turned into null, false or an empty result instead of a fault.
 */
using System;
using System.Net;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Reflection;
using System.ServiceModel;
using SelriRix.ApplicationService.Processing.Statistics;
using SelriRix.ApplicationService.Share;
using SelriRix.ApplicationService.Share.Settings;
using SelriRix.ApplicationService.Share.Utils;
using SelriRix.Messaging;
using SelriRix.Messaging.Commands;
using SelriRix.Share;
using SelriRix.Share.Central;
using SelriRix.Share.Scripts;
using SelriRix.Scheduler;
using System.Threading;

namespace SelriRix.ApplicationService.Processing
{

    /// <summary>
    /// This class is responsible for interacting with Calls from the Desktop Service
    /// if available
    /// </summary>
    [ServiceBehavior(ConcurrencyMode = ConcurrencyMode.Multiple,
                         InstanceContextMode = InstanceContextMode.PerCall,
                         IncludeExceptionDetailInFaults = true)]
    public class ApplicationServer : IApplicationServer, IMessage
    {
        /// <summary>
        /// One logger for the whole class, keyed by the declaring type, shared by every per-call
        /// instance.
        /// </summary>
        private static readonly log4net.ILog log = log4net.LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// The service is per-call, so each request gets a fresh instance with no fields. Any state
        /// that must outlive a call lives on ApplicationStatic.
        /// </summary>
        public ApplicationServer()
        {
        }

        #region Service Calls

        /// <summary>
        /// This method is init state when the Desktop Service instantiates the Monitor Object
        /// since it needs a call in with its callback to be able to facilitate the further call
        /// backs and actions 
        /// </summary>
        /// <returns>False if the client was refused registration</returns>
        public bool ConnectDesktopService(string clientID, NICList clientNICList, PlatformID platformID, Version OSVersion, string manufacturer, string model)
        {
            // Any exception during registration, including a failure to parse the remote address
            // or a database error, lands in the catch below and refuses registration by returning
            // false.
            try
            {
                // The callback channel exists only within a duplex operation context. It is stored
                // with the client so the server can later push messages to this desktop service.
                var callback = OperationContext.Current.GetCallbackChannel<IApplicationServerCallback>();

                // Resolves the address from the transport's remote endpoint, or from the client's
                // own NIC list when no endpoint is reported. A null result means no usable address
                // was found.
                IPAddress registrationIP = GetClientIPAddress(clientNICList);

                if (registrationIP == null)
                {
                    Console.WriteLine(string.Format("ClientID: {0} IP Address could not be resolved - returned null", clientID));
                    log.InfoFormat(string.Format("ClientID: {0} IP Address could not be resolved - returned null", clientID));
                    
                    return false;
                }

                if (registrationIP.ToString().Length > 15) // only IPv4 addresses are accepted
                {
                    Console.WriteLine(string.Format("ClientID: {0} is not using an expected IP address format: {1}", clientID, registrationIP.ToString()));
                    log.InfoFormat(string.Format("ClientID: {0} is not using an expected IP address format: {1}", clientID, registrationIP.ToString()));

                    return false;
                }


                // Registering clears any admin heartbeat-broadcast subscription held under this
                // id. A reconnecting client therefore starts unsubscribed until it calls
                // SubscribeHeartbeatBroadcast again.
                UnsubscribeHeartbeatBroadcast(clientID);

                // enforce the licensed client count if required
                if (ApplicationStatic.AuthorisationStatus.EnforceLicense && ApplicationStatic.Clients.Count >= ApplicationStatic.AuthorisationStatus.LicensedClients && !clientID.StartsWith("Admin_") && !ApplicationStatic.Clients.Contains(clientID))
                {
                    // Reached only when licensing is enforced, the client count has already hit
                    // the licensed limit, the id lacks the "Admin_" prefix and the id is not
                    // already listed. For example, with 10 licensed and 10 present, a new "PC11"
                    // is refused, while "Admin_1" or an existing "PC3" still gets through.
                    log.InfoFormat("License Enforced: Client has not been added: {0}", clientID);
                    log.InfoFormat("License Enforced: Current clients: {0}, Licensed clients: {1}", ApplicationStatic.Clients.Count, ApplicationStatic.AuthorisationStatus.LicensedClients);

                    return false;
                }

                // The add and the matching database write happen together under the client-list
                // lock, so another registration cannot slip between them.
                lock (ApplicationStatic.Clients)
                {
                    // clients is not full, or this client is already on the list; let it register
                    bool result = ApplicationStatic.Clients.Add(clientID, callback, registrationIP, clientNICList, platformID, OSVersion, out Client updatedClient, out bool newClient);

                    // Add reports through its out values whether the id was new and whether
                    // anything changed. A new client is inserted with its computer type resolved,
                    // a changed one is updated, and a call that reports neither writes nothing to
                    // the database but still returns true.
                    if (newClient)
                    {
                        // Manufacturer and model select or create the computer-type record that
                        // this client is linked to.
                        updatedClient.ComputerId = GetComputerId(manufacturer, model);
                        updatedClient.IsPrimary = false; // datbase default to false
                        ApplicationStatic.DbAccess.Client_Insert(updatedClient);
                    }
                    else if(result)
                    {
                        ApplicationStatic.DbAccess.Client_Update(updatedClient);
                    }
                }

                // Success is written both to the console and to the log.
                Console.WriteLine(string.Format("ClientID: {0} has established connection, IP: {1}", clientID, registrationIP.ToString()));
                log.InfoFormat(string.Format("ClientID: {0} has established connection, IP: {1}", clientID, registrationIP.ToString()));

            }
            catch (Exception ex)
            {
                // The client id is logged with the full exception so a refused registration can be
                // traced.
                log.ErrorFormat("Exception whilst registering DesktopService: {0}. {1}", clientID, ex.ToString());
                return false;
            }

            return true;
        }

        /// <summary>
        /// Looks up the computer-type id for "manufacturer model", creating and persisting a new
        /// entry when the description is unknown. For example, with a largest id of 7, an unseen
        /// "Acme X1" becomes id 8 and takes its kWh value from the entry at index 0, so the list
        /// must hold at least one entry. Returns 0 if anything throws.
        /// </summary>
        private int GetComputerId(string manufacturer, string model)
        {
            // The key joins the two strings with one space, so an empty manufacturer gives a
            // leading space and the description will not match the same model entered without it.
            string key = string.Format("{0} {1}", manufacturer, model);

            try
            {
                // The check, the new-id calculation and the add all run under one lock, so two
                // callers cannot both take the same maxId.
                lock (ApplicationStatic.ComputerList)
                {
                    if (!ApplicationStatic.ComputerList.ContainsDescription(key))
                    {
                        int maxId = ApplicationStatic.ComputerList.GetMaxID() + 1;

                        // A new type inherits the kWh figure of the list's first entry as its
                        // starting value.
                        Computer computer = new Computer(maxId, key, ApplicationStatic.ComputerList[0].kWh);

                        ApplicationStatic.ComputerList.Add(computer);

                        // The database insert follows the in-memory add. If it throws, the entry
                        // stays in memory and the method returns 0.
                        ApplicationStatic.DbAccess.Computers_Insert(computer);

                        return maxId;
                    }
                    else
                    {
                        return ApplicationStatic.ComputerList.GetComputerId(key);
                    }
                }
            }
            catch (Exception ex)
            {
                log.ErrorFormat("Exception retrieving Computer ID for: {0}, {1}", key, ex.ToString());
            }

            // Returned only after an exception. Callers store 0 as the client's ComputerId.
            return 0;
        }

        public void DisconnectDesktopService(string clientID)
        {
            // Both the disconnect and the removal from the admin subscribers run while the
            // client-list lock is held. UnsubscribeHeartbeatBroadcast takes the AdminClients lock
            // inside it, so this path nests the two locks in that order.
            lock (ApplicationStatic.Clients)
            {
                ApplicationStatic.Clients.Disconnect(clientID);
                UnsubscribeHeartbeatBroadcast(clientID);

                Console.WriteLine("DesktopService: {0} has disconnected", clientID);
                log.InfoFormat("DesktopService: {0} has disconnected", clientID);
            }
        }

        public void SubscribeHeartbeatBroadcast(string clientID)
        {
            // clientId needs to be in the client list first
            Client client = ApplicationStatic.Clients[clientID];
            // Adds the looked-up Client object to the admin subscriber list under that list's own
            // lock.
            lock (ApplicationStatic.AdminClients)
            {
                ApplicationStatic.AdminClients.AddClientOnly(client);
            }
        }

        /// <summary>
        /// Removing an id that is not subscribed is part of normal use, because
        /// ConnectDesktopService calls this for every registration.
        /// </summary>
        public void UnsubscribeHeartbeatBroadcast(string clientID)
        {
            lock (ApplicationStatic.AdminClients)
            {
                ApplicationStatic.AdminClients.Remove(clientID);
            }
        }

        /// <summary>
        /// Hands each heartbeat to the shared HeartbeatManager singleton. Debug logging happens
        /// only when the LogHeartBeats switch, set through UpdateSetting, is on.
        /// </summary>
        public void HeartBeat(string domain, string clientID, string username, DateTimeOffset time, float cpu, float availableRAM, bool desktopClientConnected, bool keepAcive, DateTime keepActiveTime)
        {
            // Errors are logged at debug level and swallowed, so a faulty heartbeat never reaches
            // the caller as a service fault.
            try
            {
                if (ApplicationStatic.LogHeartBeats)
                    log.DebugFormat(string.Format("Client HeartBeat from={0}/{1}, cpuUsage={2}, availRAM={3}", clientID, username, cpu.ToString(), availableRAM.ToString()));
                HeartbeatManager.Instance().HeartbeatRecieved(domain, clientID, username, time, cpu, availableRAM, desktopClientConnected, keepAcive, keepActiveTime);
            }
            catch (Exception ex)
            {
                log.DebugFormat(string.Format("Exception when HeartBeat recieved from={0}: {1}", clientID, ex.ToString()));
            }
        }

        /// <summary>
        /// Returns the shared status object that ConnectDesktopService also reads when enforcing
        /// licences.
        /// </summary>
        public AuthorisationStatus GetAuthorisationStatus()
        {
            return ApplicationStatic.AuthorisationStatus;
        }

        /// <summary>
        /// Returns whatever GetLatestHeartbeats gives. The result is null if that call throws.
        /// </summary>
        public HeartbeatList GetActiveClientHeartbeats()
        {
            HeartbeatList hbList = null;

            try
            {
                hbList = HeartbeatManager.Instance().GetLatestHeartbeats();
            }
            catch (Exception ex)
            {
                log.ErrorFormat("Exception retrieving active client heartbeats: {0}", ex.ToString());
            }

            return hbList;
        }

        /// <summary>
        /// Answers with the server's local time, so a client can check that the service is
        /// reachable.
        /// </summary>
        public DateTime Ping()
        {
            return DateTime.Now;
        }

        /// <summary>
        /// Method to retrieve the ClientList
        /// </summary>
        /// <returns>The ClientList</returns>
        public Clients Clients
        {
            // Reads under the client-list lock and returns the Clone result, so callers do not
            // hold the shared list. The result is null if anything throws.
            get
            {
                Clients clients = null;

                try
                {
                    lock (ApplicationStatic.Clients)
                    {
                        log.DebugFormat("Returning {0} Client details", ApplicationStatic.Clients.Count);
                        clients = ApplicationStatic.Clients.Clone();
                    }
                }
                catch (Exception ex)
                {
                    log.ErrorFormat("Exception retrieving clients: {0}", ex.ToString());
                }

                return clients;
            }
        }

        /// <summary>
        /// Selects the clients matching the given ids under the client-list lock. The result is
        /// null if the lookup throws.
        /// </summary>
        public Clients GetClients(List<string> clientIds)
        {
            Clients clients = null;

            try
            {
                log.Debug("GetClients request recieved");
                lock (ApplicationStatic.Clients)
                {
                    clients = ApplicationStatic.Clients.GetClients(clientIds);
                }
                log.Debug("GetClients request completed");
            }
            catch (Exception ex)
            {
                log.ErrorFormat("Exception retrieving clients for clientId list: {0}", ex.ToString());
            }

            return clients;
        }

        /// <summary>
        /// Converts the HeartbeatInterval setting to seconds and passes it as the window for
        /// deciding which admin clients count as active. A missing or non-numeric setting throws to
        /// the caller, because this method has no catch.
        /// </summary>
        public List<string> GetActiveAdminClientNames()
        {
            Setting heartbeatIntervalSetting = ApplicationStatic.SettingManager["HeartbeatInterval"];
            int heartbeatIntervalSeconds = Convert.ToInt32(heartbeatIntervalSetting.Value);
            return ApplicationStatic.AdminClients.GetActiveClientNames(heartbeatIntervalSeconds);
        }

        /// <summary>
        /// The group, membership and schedule collections are returned without taking their locks.
        /// </summary>
        public GroupList GroupList
        {
            get { return ApplicationStatic.GroupList; }
        }

        public GroupClients GroupClients
        {
            get { return ApplicationStatic.GroupsClients; }
        }

        public GroupSchedules GroupSchedules
        {
            get { return ApplicationStatic.GroupSchedules; }
        }

        // retrieve computer list
        public ComputerList GetComputerList()
        {
            // Returns the shared list without a lock. SaveComputerList swaps the reference held on
            // ApplicationStatic rather than changing this object in place.
            return ApplicationStatic.ComputerList;
        }

        //save ComputerList
        public void SaveComputerList(ComputerList computerList)
        {

            // Compares the current list with the incoming one in both directions. For example,
            // current ids {1,2,3} against incoming {2,3,4} delete 1 and insert 4, and the incoming
            // object then becomes the current list. A failure is logged, and the in-memory list is
            // replaced only if both database calls succeed.
            try
            {
                log.Debug("Saving ComputerList to database");
                lock (ApplicationStatic.ComputerList)
                {
                    ComputerList deletedComputerList = ApplicationStatic.ComputerList.Difference(computerList);
                    ComputerList insertedComputerList = computerList.Difference(ApplicationStatic.ComputerList);

                    ApplicationStatic.DbAccess.Computers_Delete(deletedComputerList);
                    ApplicationStatic.DbAccess.Computers_Insert(insertedComputerList);

                    ApplicationStatic.ComputerList = computerList;
                }
            }
            catch (Exception ex)
            {
                log.ErrorFormat("Error: ComputerList to database: {0}", ex.ToString());
            }
        }

        // retrieve script list
        public ScriptList GetScriptList()
        {
            return ApplicationStatic.ScriptList;
        }

        //save ScriptList
        public void SaveScriptList(ScriptList scriptList)
        {

            // Follows the same pattern as SaveComputerList: items only in the current list are
            // deleted, items only in the incoming list are inserted, and the incoming list
            // replaces the current one once both database calls return.
            try
            {
                log.Debug("Saving ScriptList to database");
                lock (ApplicationStatic.ScriptList)
                {
                    ScriptList deletedScriptList = ApplicationStatic.ScriptList.Difference(scriptList);
                    ScriptList insertedScriptList = scriptList.Difference(ApplicationStatic.ScriptList);

                    ApplicationStatic.DbAccess.Scripts_Delete(deletedScriptList);
                    ApplicationStatic.DbAccess.Scripts_Insert(insertedScriptList);

                    ApplicationStatic.ScriptList = scriptList;
                }
            }
            catch (Exception ex)
            {
                log.ErrorFormat("Error: ScriptList to database: {0}", ex.ToString());
            }
        }

        /// <summary>
        /// Method to retrieve the saved Configuration
        /// </summary>
        /// <returns>The saved Configuration</returns>
        public string GetConfiguration()
        {
            // Delegates to the Configuration singleton and returns its content unchanged.
            return Configuration.Instance().GetConfiguration();
        }

        public ScheduleDataList GetAllSchedules()
        {
            // Reads straight from the schedule cache that SaveScheduleData maintains.
            return ApplicationStatic.ScheduleCache.GetAllSchedules();
        }

        public ScheduleDataList GetClientSchedules(string clientId, out bool isPrimary)
        {
            // The out value stays false when the client id is unknown or the lookup throws. The
            // schedules are still returned in that case.
            isPrimary = false;

            try
            {
                lock (ApplicationStatic.Clients)
                {
                    isPrimary = ApplicationStatic.Clients[clientId].IsPrimary;
                }
            }
            catch (Exception ex)
            {
                log.ErrorFormat("Error retrieving primary status for client: {0}. {1}", clientId, ex.ToString());
            }

            // The schedule lookup runs outside the client-list lock and outside the try, so its
            // exceptions reach the caller.
            return ApplicationStatic.ScheduleCache.GetClientSchedules(clientId);
        }

        public Clients GetClientsInGroups(List<int> groupIdList)
        {
            // Delegates to ApplicationStatic, which resolves the clients belonging to any of the
            // given group ids.
            return ApplicationStatic.GetClientsInGroups(groupIdList);
        }

        public List<int> GetGroupsForClient(string clientId)
        {
            return ApplicationStatic.GroupsClients.GetGroups(clientId);
        }

        public void UpdateGroupMembership(string clientId, List<int> updatedMemberGroups)
        {
            log.DebugFormat("Update group members for: {0}", clientId);
            try
            {
                // Holding the membership lock keeps the read of the current groups and the
                // following changes consistent with one another.
                lock (ApplicationStatic.GroupsClients)
                {
                    // get current clients from storage model
                    List<int> groupsToAdjust = GetGroupsForClient(clientId);

                    // add groups removed from the groups list
                    List<int> deleteClientGroupIdList = Utils.ListDifference(groupsToAdjust, updatedMemberGroups);
                    // For example, current groups {1,2} and requested {2,5} delete membership 1
                    // and insert 5, and group 2 is left alone.
                    List<int> insertClientGroupIdList = Utils.ListDifference(updatedMemberGroups, groupsToAdjust);


                    // persist changes
                    foreach (int deleteId in deleteClientGroupIdList)
                    {
                        // Each change goes to the database first and then to the in-memory map. If
                        // a database call throws, the in-memory map is never touched for that id.
                        ApplicationStatic.DbAccess.GroupClients_Delete(deleteId, clientId);
                        ApplicationStatic.GroupsClients.Remove(deleteId, clientId);
                    }

                    foreach (int insertId in insertClientGroupIdList)
                    {
                        ApplicationStatic.DbAccess.GroupClients_Insert(insertId, clientId);
                        ApplicationStatic.GroupsClients.Add(insertId, clientId);
                    }

                    //inform affectedclients
                    List<string> informClients = new List<string>();
                    // Only this client is told to reload its schedules, because its own group set
                    // is the only one that changed.
                    informClients.Add(clientId);
                    InformClientsScheduleUpdated(informClients);
                }
            }
            catch (Exception ex)
            {
                log.ErrorFormat("Exception updaing groupClient membership for client: {0}, {1}", clientId, ex.ToString());
            }
        }

        /// <summary>
        /// Applies an admin's edits step by step: delete clients, update clients, then group
        /// memberships, group schedules and finally the group list itself. The membership and
        /// schedule steps look up current groups in ApplicationStatic.GroupList, so that list is
        /// updated last. Each step has its own try, so one failing step does not stop the rest. The
        /// ids collected along the way are notified once at the end, and duplicates are removed
        /// there.
        /// </summary>
        public void SaveChanges(GroupList groupList, GroupClients groupClients, GroupSchedules groupSchedules, Clients updatedClients, List<string> deleteClientIds, bool notifyClients)
        {
            List<string> clientIdsToInform = new List<string>();

            // DeleteClients catches its own exceptions, so it needs no try here.
            DeleteClients(deleteClientIds);

            List<string> informList = null;

            try
            {
                informList = SaveUpdatedClients(updatedClients, notifyClients);

                // Each Save helper returns an empty list when notifyClients is false. The flag
                // check here stops any of those ids from being added in that case.
                if (notifyClients && informList != null)
                {
                    clientIdsToInform.AddRange(informList);
                }
            }
            catch(Exception ex)
            {
                log.ErrorFormat("Exception saving client updates: {0}", ex.ToString());
            }

            try
            {
                informList = SaveGroupClients(groupClients, groupList, notifyClients);

                if (notifyClients && informList != null)
                {
                    clientIdsToInform.AddRange(informList);
                }
            }
            catch (Exception ex)
            {
                log.ErrorFormat("Exception saving group clients: {0}", ex.ToString());
            }

            try
            {
                informList = SaveGroupSchedules(groupSchedules, groupList, notifyClients);

                if (notifyClients && informList != null)
                {
                    clientIdsToInform.AddRange(informList);
                }
            }
            catch (Exception ex)
            {
                log.ErrorFormat("Exception saving group schedules: {0}", ex.ToString());
            }

            try
            {
                informList = SaveGroupList(groupList, notifyClients);

                if (notifyClients && informList != null)
                {
                    clientIdsToInform.AddRange(informList);
                }
            }
            catch (Exception ex)
            {
                log.ErrorFormat("Exception saving group list: {0}", ex.ToString());
            }

            // One combined notification pass covers every affected client, whichever step named
            // it.
            if (notifyClients && clientIdsToInform != null && clientIdsToInform.Count > 0)
            {
                InformClientsScheduleUpdated(clientIdsToInform);
            }
        }

        /// <summary>
        /// For each id, the client is disconnected, then removed from the client list and from all
        /// group memberships, then deleted from the database. An exception, including one from a
        /// null list, stops the remaining ids and is only logged.
        /// </summary>
        private void DeleteClients(List<string> deleteClientIds)
        {
            try
            {
                lock (ApplicationStatic.Clients)
                {
                    foreach (string clientId in deleteClientIds)
                    {
                        ApplicationStatic.Clients.Disconnect(clientId);
                        ApplicationStatic.Clients.Remove(clientId);
                        ApplicationStatic.GroupsClients.Remove(clientId);
                        ApplicationStatic.DbAccess.Client_Delete(clientId);
                    }
                }
            }
            catch (Exception ex)
            {
                log.ErrorFormat("Exception removing clients: {0}", ex.ToString());
            }
        }

        /// <summary>
        /// Applies all updated clients to the in-memory list in one call, then writes each client
        /// to the database. When notifying, it returns every updated client's id, or the ids
        /// handled before a failure.
        /// </summary>
        private List<string> SaveUpdatedClients(Clients updatedClients, bool notifyClients)
        {
            List<string> clientIdsToInform = new List<string>();

            try
            {
                log.Debug("Updating Clients");
                ApplicationStatic.Clients.UpdateClient(updatedClients);

                foreach (Client client in updatedClients)
                {
                    if (notifyClients)
                    {
                        clientIdsToInform.Add(client.ClientID);
                    }

                    ApplicationStatic.DbAccess.Client_Update(client);
                }
            }
            catch (Exception ex)
            {
                log.ErrorFormat("Exception saving clients: {0}", ex.ToString());
            }

            return clientIdsToInform;
        }

        /// <summary>
        /// Skips all work when the incoming list is not flagged as modified. Otherwise it deletes
        /// the groups found only in the current list and inserts those found only in the incoming
        /// list, in memory and in the database. Groups with matching ids in both lists are not
        /// rewritten here.
        /// </summary>
        public List<string> SaveGroupList(GroupList updateGroupList, bool notifyClients)
        {
            log.Debug("Updating GroupList");

            List<string> clientIdsToInform = new List<string>();

            try
            {
                //if the group list was not modified then no database updates required, return empty list
                if (!updateGroupList.Modified)
                {
                    log.Debug("GroupList update not required.");
                    return clientIdsToInform;
                }

                // The affected clients are found while the deleted groups still have their
                // memberships, which is why that lookup comes before the Remove below.
                lock (ApplicationStatic.GroupList)
                {
                    // Stays empty unless notifying, in which case it holds both the inserted and
                    // the deleted groups.
                    GroupList groupList = new GroupList();

                    // get deleted groups, hence current -> updated 
                    GroupList groupToDelete = ApplicationStatic.GroupList.Difference(updateGroupList);
                    // get inserted groups, hence updated -> current
                    GroupList groupToInsert = updateGroupList.Difference(ApplicationStatic.GroupList);

                    // find clients impacted by the change to the group list, used if we are going to inform relevant clients
                    if (notifyClients)
                    {
                        //combine lists for clients list
                        groupList = groupToInsert.UnionGroupList(groupToDelete);
                        //get the list of clients that will be inmpacted by the grouplist changes
                        clientIdsToInform = ApplicationStatic.GroupsClients.GetClientsInGroups(groupList);
                    }

                    //perform updates
                    ApplicationStatic.GroupList.Remove(groupToDelete);
                    // The in-memory list is changed before the database. If a database call
                    // throws, memory already reflects the change.
                    ApplicationStatic.GroupList.Add(groupToInsert);

                    ApplicationStatic.DbAccess.GroupList_Delete(groupToDelete);
                    ApplicationStatic.DbAccess.GroupList_Insert(groupToInsert);

                }
            }
            catch (Exception ex)
            {
                log.ErrorFormat("Exception updaing GroupList: {0}", ex.ToString());
            }

            return clientIdsToInform;
        }

        /// <summary>
        /// Only groups with at least one client entry are compared. Groups present in only one side
        /// are dropped or inserted as a whole. Then each group in the incoming side has its member
        /// ids compared one by one. For example, members {a,b} becoming {b,c} delete a and insert
        /// c, and both count as affected.
        /// </summary>
        public List<string> SaveGroupClients(GroupClients groupClients, GroupList groupList, bool notifyClients)
        {
            log.Debug("Updating groupClients");

            List<string> clientIdsToInform = new List<string>();

            try
            {
                //if the group clients was not modified then no database updates required, return empty list
                if (!groupClients.Modified)
                {
                    log.Debug("GroupClients update not required.");
                    return clientIdsToInform;
                }

                lock (ApplicationStatic.GroupsClients)
                {
                    GroupList groupListCommonToCurrentAndUpdated = new GroupList();

                    // get current group clients, and also updated group clients
                    List<int> currentClientsGroupIdList = ApplicationStatic.GroupsClients.GetGroups();
                    // The current group ids are resolved against the stored group list and the
                    // updated ones against the incoming list. A group new in this save is
                    // therefore found only in the incoming list.
                    List<int> updatedClientsGroupIdList = groupClients.GetGroups();

                    GroupList currentClientsGroupList = ApplicationStatic.GroupList.GetGroups(currentClientsGroupIdList);
                    GroupList updatedClientsGroupList = groupList.GetGroups(updatedClientsGroupIdList);


                    // get deleted groups, hence current -> updated 
                    GroupList updatedGroupsToDelete = currentClientsGroupList.Difference(updatedClientsGroupList);
                    // get inserted groups, hence updated -> current
                    GroupList updatedGroupsToInsert = updatedClientsGroupList.Difference(currentClientsGroupList);


                    // find clients impacted by the change to the group list, used if we are going to inform relevant clients
                    if (notifyClients)
                    {
                        //combine lists for clients list
                        clientIdsToInform.AddRange(ApplicationStatic.GroupsClients.GetClientsInGroups(updatedGroupsToDelete));
                    }

                    //perform updated deletes
                    ApplicationStatic.DbAccess.GroupClients_Delete(updatedGroupsToDelete);
                    // The members of deleted groups were gathered above, before this removal
                    // cleared them.
                    ApplicationStatic.GroupsClients.Remove(updatedGroupsToDelete);

                    // perform updated inserts
                    foreach (Group group in updatedGroupsToInsert)
                    {
                        // The indexer yields the incoming memberships of one group, which are
                        // written to the database and merged into memory as a unit.
                        GroupClients gc = groupClients[group.GroupID];

                        if (notifyClients)
                        {
                            clientIdsToInform.AddRange(gc.GetClients(group.GroupID));
                        }

                        ApplicationStatic.DbAccess.GroupClients_Insert(gc);
                        ApplicationStatic.GroupsClients.Add(gc);
                    }


                    // perform insert/deletes on affected (exist in both current and updated) groups
                    currentClientsGroupList.Intersection(updatedClientsGroupList);

                    //for each group update client membership
                    foreach (Group intersectedGroup in updatedClientsGroupList)
                    {
                        // The stored members are read after any insert above, so this compares the
                        // state as it stands now with the requested one.
                        List<string> currentGroupClients = ApplicationStatic.GroupsClients.GetClients(intersectedGroup.GroupID);
                        List<string> updatedGroupClients = groupClients.GetClients(intersectedGroup.GroupID);

                        //client IDs to be removed from the group
                        List<string> idsToDelete = Utils.ListDifference(currentGroupClients, updatedGroupClients);

                        // Removed members are notified, because they lose this group's schedules.
                        foreach (string clientId in idsToDelete)
                        {
                            if (notifyClients)
                            {
                                clientIdsToInform.Add(clientId);
                            }

                            ApplicationStatic.DbAccess.GroupClients_Delete(intersectedGroup.GroupID, clientId);
                            ApplicationStatic.GroupsClients.Remove(intersectedGroup.GroupID, clientId);
                        }

                        //client ids to be inserted into the group
                        List<string> idsToInsert = Utils.ListDifference(updatedGroupClients, currentGroupClients);

                        // Added members are notified, because they gain this group's schedules.
                        foreach (string clientId in idsToInsert)
                        {
                            if (notifyClients)
                            {
                                clientIdsToInform.Add(clientId);
                            }

                            ApplicationStatic.DbAccess.GroupClients_Insert(intersectedGroup.GroupID, clientId);
                            ApplicationStatic.GroupsClients.Add(intersectedGroup.GroupID, clientId);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                log.ErrorFormat("Exception updaing groupClients: {0}", ex.ToString());
            }

            return clientIdsToInform;
        }

        /// <summary>
        /// Mirrors SaveGroupClients, but for schedule ids attached to groups. Groups are deleted or
        /// inserted as a whole, and groups on both sides have their schedule ids compared. When
        /// notifying, the clients of every group that gained or lost schedules are returned, found
        /// through the group-membership map.
        /// </summary>
        public List<string> SaveGroupSchedules(GroupSchedules groupSchedules, GroupList groupList, bool notifyClients)
        {
            log.Debug("Updating GroupSchedules");

            GroupList updatedScheduleGroups = new GroupList();
            List<string> clientIdsToInform = new List<string>();

            try
            {
                //if the group schedules was not modified then no database updates required, return empty list
                if (!groupSchedules.Modified)
                {
                    log.Debug("GroupSchedules update not required.");
                    return clientIdsToInform;
                }

                GroupList updatedGroupsToDelete;
                GroupList updatedGroupsToInsert;

                lock (ApplicationStatic.GroupSchedules)
                {


                    // get current group schedules, and also updated group schedules
                    List<int> currentClientsGroupIdList = ApplicationStatic.GroupSchedules.GetGroups();
                    // Only groups that already have schedule entries appear in these id lists.
                    List<int> updatedClientsGroupIdList = groupSchedules.GetGroups();

                    GroupList currentClientsGroupList = ApplicationStatic.GroupList.GetGroups(currentClientsGroupIdList);
                    GroupList updatedClientsGroupList = groupList.GetGroups(updatedClientsGroupIdList);


                    // get deleted groups, hence current -> updated 
                    updatedGroupsToDelete = currentClientsGroupList.Difference(updatedClientsGroupList);
                    // get inserted groups, hence updated -> current
                    updatedGroupsToInsert = updatedClientsGroupList.Difference(currentClientsGroupList);

                    //perform updated deletes
                    ApplicationStatic.DbAccess.GroupSchedules_Delete(updatedGroupsToDelete);
                    // The database delete runs before the in-memory removal, matching the order
                    // used for inserts.
                    ApplicationStatic.GroupSchedules.Remove(updatedGroupsToDelete);

                    // perform updated inserts
                    foreach (Group group in updatedGroupsToInsert)
                    {
                        // The indexer yields the incoming schedule set of a newly scheduled group,
                        // which is stored as one unit.
                        GroupSchedules gs = groupSchedules[group.GroupID];

                        ApplicationStatic.DbAccess.GroupSchedules_Insert(gs);
                        ApplicationStatic.GroupSchedules.Add(gs);
                    }


                    // perform insert/deletes on affected (exist in both current and updated) groups
                    currentClientsGroupList.Intersection(updatedClientsGroupList);

                    //for each group update schedules
                    foreach (Group intersectedGroup in updatedClientsGroupList)
                    {
                        // For example, schedules {3,4} becoming {4,9} delete 3 and insert 9, and
                        // the group is marked as changed.
                        List<int> currentGroupSchedules = ApplicationStatic.GroupSchedules.GetSchedules(intersectedGroup.GroupID);
                        List<int> updatedGroupSchedules = groupSchedules.GetSchedules(intersectedGroup.GroupID);

                        //schedule IDs to be removed from the group
                        List<int> idsToDelete = Utils.ListDifference(currentGroupSchedules, updatedGroupSchedules);

                        //schedule ids to be inserted into the group
                        List<int> idsToInsert = Utils.ListDifference(updatedGroupSchedules, currentGroupSchedules);

                        // Changed groups are recorded only when notifying, so the client lookup
                        // below has something to work from.
                        if (notifyClients)
                        {
                            if ((idsToDelete != null && idsToDelete.Count > 0) || (idsToInsert != null && idsToInsert.Count > 0))
                            {
                                updatedScheduleGroups.Add(intersectedGroup);
                            }
                        }

                        foreach (int scheduleID in idsToDelete)
                        {
                            ApplicationStatic.DbAccess.GroupSchedules_Delete(intersectedGroup.GroupID, scheduleID);
                            ApplicationStatic.GroupSchedules.Remove(intersectedGroup.GroupID, scheduleID);
                        }

                        foreach (int scheduleID in idsToInsert)
                        {
                            ApplicationStatic.DbAccess.GroupSchedules_Insert(intersectedGroup.GroupID, scheduleID);
                            ApplicationStatic.GroupSchedules.Add(intersectedGroup.GroupID, scheduleID);
                        }
                    }
                }

                // The lookup runs after the lock is released and uses group memberships, which
                // this method never changes, so deleted groups still resolve to their clients.
                if (notifyClients)
                {
                    updatedScheduleGroups = updatedScheduleGroups.UnionGroupList(updatedGroupsToInsert);
                    updatedScheduleGroups = updatedScheduleGroups.UnionGroupList(updatedGroupsToDelete);

                    clientIdsToInform = ApplicationStatic.GroupsClients.GetClientsInGroups(updatedScheduleGroups);
                }
            }
            catch (Exception ex)
            {
                log.ErrorFormat("Exception updaing groupClients: {0}", ex.ToString());
            }

            return clientIdsToInform;
        }

        /// <summary>
        /// Brings the schedule cache in line with the incoming list. Entries only in the cache are
        /// removed and entries only in the incoming list are added. Group mappings are removed only
        /// for schedule ids that vanish entirely, and the affected clients are then told to
        /// refresh.
        /// </summary>
        public void SaveScheduleData(ScheduleDataList updatedScheduleData, bool notifyClients)
        {
            log.Debug("Updating ScheduleData");

            List<string> clientIdsToInform = new List<string>();

            try
            {
                lock (ApplicationStatic.ScheduleCache)
                {
                    // get delta
                    ScheduleDataList scheduleDataToDelete = ScheduleDataList.ListDifference(ApplicationStatic.ScheduleCache.GetAllSchedules(), updatedScheduleData);
                    // Both differences are taken against the cache before either is applied.
                    ScheduleDataList scheduleDataToInsert = ScheduleDataList.ListDifference(updatedScheduleData, ApplicationStatic.ScheduleCache.GetAllSchedules());

                    // if required to inform clients, get union of the delta schedules and determine affected clients
                    if (notifyClients)
                    {
                        ScheduleDataList allAffectedSchedules = ScheduleDataList.ListUnion(scheduleDataToDelete, scheduleDataToInsert);
                        // The clients are resolved before the cache changes, so schedules about to
                        // be removed still map to their clients.
                        clientIdsToInform = ApplicationStatic.ScheduleCache.GetClientsForSchedules(allAffectedSchedules);
                    }

                    // determine schedule delta ids
                    List<int> deleteIdList = scheduleDataToDelete.GetScheduleIdList();
                    // A schedule whose data changed appears in both lists with the same id.
                    List<int> insertIdList = scheduleDataToInsert.GetScheduleIdList();

                    // remove insert and delete schedule
                    List<int> deleteFromGroupScheduleIdList = Utils.ListDifference(deleteIdList, insertIdList);

                    // For example, delete ids {3,7} and insert ids {7,9} leave only 3. Schedule 7
                    // was edited, not removed, so its group mappings stay.
                    log.DebugFormat("No. of Schedule data mappings removed from GroupSchedules: {0} ", deleteFromGroupScheduleIdList.Count);

                    // perform database and in-memory cached re-schedules
                    ApplicationStatic.DbAccess.GroupSchedules_DeleteSchedule(deleteFromGroupScheduleIdList);
                    // The database and the in-memory GroupSchedules lose the same ids, so both
                    // stay in step.
                    ApplicationStatic.GroupSchedules.RemoveSchedule(deleteFromGroupScheduleIdList);

                    foreach (ScheduleData scheduleData in scheduleDataToDelete)
                    {
                        // The removals run before the inserts, so an edited schedule is replaced
                        // by its new data rather than removed after the add.
                        ApplicationStatic.ScheduleCache.RemoveSchedule(scheduleData);
                    }

                    foreach (ScheduleData scheduleData in scheduleDataToInsert)
                    {
                        ApplicationStatic.ScheduleCache.AddSchedule(scheduleData);
                    }
                }

                // The notification is sent after the cache lock is released.
                if (notifyClients && clientIdsToInform != null && clientIdsToInform.Count > 0)
                {
                    InformClientsScheduleUpdated(clientIdsToInform);
                }
            }
            catch (Exception ex)
            {
                log.ErrorFormat("Exception updaing ScheduleData: {0}", ex.ToString());
            }
        }

        /// <summary>
        /// Removes duplicate ids first, then sends one ScheduleUpdate command to each client. If
        /// sending throws, the remaining clients are skipped and the error is logged.
        /// </summary>
        private void InformClientsScheduleUpdated(List<string> clientsToInform)
        {
            try
            {

                List<string> informList = Utils.ListDistinct(clientsToInform);

                // One header is reused for every send, with only its To field changed for each
                // client. Each Message is built just before SendMessage is called.
                Header h = new Header("AppServer", "*");
                CommandBase rt = new Command(RequestType.ScheduleUpdate);
                log.DebugFormat("Informing desktop clients to refresh schedules following updates. No. updated: {0}", informList.Count);
                foreach (string clientId in informList)
                {
                    // A non-empty To makes SendMessage deliver to this one desktop service, not to
                    // a group.
                    h.To = clientId;

                    Message m = new Message(h, rt);
                    log.DebugFormat("Informing client: {0}", clientId);
                    SendMessage(m);
                }
            }
            catch (Exception ex)
            {
                log.ErrorFormat("Exception whilst informing clients to refresh: {0}", ex.ToString());
            }
        }
        #endregion

        #region Service Callbacks if available
        /// <summary>
        /// Works out the client's IPv4 address for registration. An IPv4 remote endpoint is parsed
        /// directly. An IPv6 endpoint is matched against the IPv6 values in the client's NIC list,
        /// and that NIC's IPAddress is used. With no endpoint, the first IPv4 address in the list
        /// is taken.
        /// </summary>
        private IPAddress GetClientIPAddress(NICList clientNICList)
        {
            string clientIPString;
            IPAddress clientIP = null;

            OperationContext op = OperationContext.Current;
            System.ServiceModel.Channels.MessageProperties messageProperties = op.IncomingMessageProperties;

            System.ServiceModel.Channels.RemoteEndpointMessageProperty endpointProp =
                messageProperties[System.ServiceModel.Channels.RemoteEndpointMessageProperty.Name] as System.ServiceModel.Channels.RemoteEndpointMessageProperty;

            if (endpointProp == null) // Mono's net.tcp sets no remote endpoint: take the first IPv4 address the client sent
                return clientNICList.Select(n => n.IPAddress).FirstOrDefault(a => a != null && a.AddressFamily == System.Net.Sockets.AddressFamily.InterNetwork);

            clientIPString = endpointProp.Address; //get IP e.g address = "192.168.0.203"
            int iPort = endpointProp.Port;

            // Only IPv6 text contains a colon, so this splits the two address families.
            if (clientIPString.Contains(":")) // ipv6
            {
                // Every NIC is checked. If several share the remote IPv6 address, the last one
                // wins, and if none does, null is returned and registration is refused.
                foreach (NIC n in clientNICList)
                {
                    if (n.IPv6 != null)
                        if (clientIPString == n.IPv6.ToString())
                            clientIP = n.IPAddress;
                }
            }
            else // ipv4
                clientIP = IPAddress.Parse(clientIPString);

            // IPAddress.Parse throws on text it cannot read. ConnectDesktopService catches that
            // and returns false.
            return clientIP;
        }
        #endregion

        public SettingManager GetSettingsManager()
        {
            // Returns the shared settings object itself.
            return ApplicationStatic.SettingManager;
        }

        /// <summary>
        /// Stores the setting in memory and in the database, then updates any component that caches
        /// that value. Keys not listed in the switch are only stored.
        /// </summary>
        public void UpdateSetting(Setting setting)
        {
            try
            {
                ApplicationStatic.SettingManager[setting.Key] = setting;
                ApplicationStatic.DbAccess.SettingsManager_Insert(setting);

                // A Convert failure in any case below happens after the setting is already saved
                // in memory and in the database. The exception is only logged, so the running
                // component keeps its old value.
                switch (setting.Key)
                {
                    case "EODStatisticsSchedule":
                        ApplicationStatic.StatisticsManager.EODScheduleUpdated();
                        break;
                    case "BroadcastHeartbeatInterval":
                        // The value must be an integer string, or Convert.ToInt32 throws.
                        ApplicationStatic.HeartbeatBroadcastManager.Interval = Convert.ToInt32(setting.Value);
                        break;
                    case "HeartbeatsPerBroadcast":
                        ApplicationStatic.HeartbeatBroadcastManager.HeartbeatsPerBroadcast = Convert.ToInt32(setting.Value);
                        break;
                    case "LogHeartBeat":
                        // Takes effect at once for the HeartBeat logging check.
                        ApplicationStatic.LogHeartBeats = Convert.ToBoolean(setting.Value);
                        break;
                    case "ProcessEmails":
                        ApplicationStatic.EmailProcessor.SettingsUpdated();
                        break;
                    default:
                        break;
                }

                log.DebugFormat("Setting updated: {0}", setting.ToString());
                // The update is also echoed to the console.
                Console.WriteLine("Setting updated: {0}", setting.ToString());
            }
            catch (Exception ex)
            {
                log.ErrorFormat("Exception updating setting: {0}", ex.ToString());
            }
        }

        public bool WriteEndOfDayStats(DateTime date)
        {
            // Delegates to the statistics manager and returns its success flag.
            return ApplicationStatic.StatisticsManager.WriteEndOfDayStats(date);
        }

        /// <summary>
        /// A non-empty To goes to that one desktop service. A null or empty To is sent to the group
        /// path instead.
        /// </summary>
        public void SendMessage(Message message)
        {
            if (message.Header.To != null && message.Header.To.Length > 0) // specific
            {
                ApplicationStatic.SendMessageToDesktopService(message);
            }
            else // broadcast (to group)
            {
                ApplicationStatic.SendMessageToDesktopServiceGroup(message);
            }
        }

        /// <summary>
        /// When the start date is today, the live hourly cache is returned and the end date is
        /// ignored. Any other range is read from the database, so a range from yesterday to today
        /// comes entirely from storage. The result is null on failure.
        /// </summary>
        public IList<HourlyStatItem> GetIntradayStats(DateTime from, DateTime to)
        {
            try
            {
                if (from.Date == DateTime.Today.Date)
                    return CollectionHelper.ConvertTo<HourlyStatItem>(ApplicationStatic.StatisticsManager.StatisticsCache.StatCacheDataTable);

                // Loads the stored hourly rows for the range into a StatisticsCache, whose table
                // is converted to items below.
                StatisticsCache c = DAL.Instance().StatsHourly_Select(from, to);

                return CollectionHelper.ConvertTo<HourlyStatItem>(c.StatCacheDataTable);
            }
            catch (Exception ex)
            {
                log.ErrorFormat("Error returning HourlyStatItem list: {0}", ex.ToString());
                return null;
            }
        }

        public IList<EODStatItem> GetEODStats(DateTime from, DateTime to)
        {
            try
            {
                // Errors in the query or in the row conversion return null, not a fault.
                DataTable dt = DAL.Instance().StatsEOD_Select(from, to);

                return CollectionHelper.ConvertTo<EODStatItem>(dt);
            }
            catch (Exception ex)
            {
                log.ErrorFormat("Error returning EODStatItem list: {0}", ex.ToString());
                return null;
            }
        }

        public IList<SummaryStatItem> GroupSummary()
        {
            try
            {
                // Runs with no filter and maps every returned row to a summary item.
                DataTable dt = DAL.Instance().GroupSummary_Select();

                return CollectionHelper.ConvertTo<SummaryStatItem>(dt);
            }
            catch (Exception ex)
            {
                log.ErrorFormat("Error returning SummaryStatItem list: {0}", ex.ToString());
                return null;
            }
        }

        public List<decimal> Benchmark_Select(DateTime from, DateTime to, int groupId)
        {
            try
            {
                // Returns the DAL list as it comes, or null if the query throws.
                return DAL.Instance().Benchmark_Select(from, to, groupId);
            }
            catch (Exception ex)
            {
                log.ErrorFormat("Error returning benchmark list: {0}", ex.ToString());
                return null;
            }
        }

        public void DeleteIntraDayStats(DateTime from, DateTime to)
        {
            // Both bounds are cut to their date part before deleting. This method has no catch, so
            // database errors reach the caller as faults.
            log.InfoFormat("About to delete Intraday statistics for: {0}-{1}", from.Date, to.Date);
            DAL.Instance().StatsHourly_Delete(from.Date, to.Date);
        }

        public void DeleteEndOfDayStats(DateTime from, DateTime to)
        {
            // Follows the same date truncation and lack of error handling as DeleteIntraDayStats,
            // but acts on the end-of-day table.
            log.InfoFormat("About to delete EOD statistics for: {0}-{1}", from.Date, to.Date);
            DAL.Instance().StatsEOD_Delete(from.Date, to.Date);
        }
    }
}
