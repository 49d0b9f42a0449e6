/*
 * Serves a desktop client over WCF. Each call gets a new DesktopServer, so lasting state lives in
 * the static DesktopStatic holder rather than in instance fields. Calls either read or write that
 * shared state (user, callback channel, scripts, schedules, status) or forward to the application
 * server through ApplicationServiceProxy. Most proxy-backed reads catch exceptions, log them and
 * return null, while UpdateGroupMembership logs and rethrows. RegisterClient is what stores the
 * callback channel, and Disconnect clears it.
 */
using System;
using System.Reflection;
using System.ServiceModel;
using System.Collections;
using System.Collections.Generic;

using log4net;

using SelriRix.Share;
using SelriRix.Messaging;
using SelriRix.ApplicationService.Share;
using SelriRix.ApplicationService.Share.Settings;



namespace SelriRix.DesktopService.Processing
{
    /// <summary>
    /// PerCall with ConcurrencyMode.Multiple means overlapping calls can read and write
    /// DesktopStatic at the same time, since no instance state survives between calls.
    /// </summary>
    [ServiceBehavior(
         ConcurrencyMode = ConcurrencyMode.Multiple,
         InstanceContextMode = InstanceContextMode.PerCall,
         IncludeExceptionDetailInFaults = true)]
    public class DesktopServer : IDesktopService, IMessage
    {
        private static readonly ILog log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
        private const string _applicationServiceName = "ApplicationService";
        private const string _applicationServiceUrl = "ApplicationService.rem";


        private Configuration      _configuration;
        private ArrayList       _clients    = new ArrayList(51);
        private List<Client>    _clientList = new List<Client>();


        public DesktopServer()
        {
            // Because instances are per call, this lookup runs once for every incoming operation.
            _configuration = Configuration.Instance();
        }




        //IDesktopService
        //IDesktopService
        //IDesktopService
        #region IDesktopService
        public void HeartBeat(string clientID)
        {
            // The null check keeps heartbeat logging off when the setting is absent; only a value
            // that converts to true turns it on.
            if (_configuration.LogHeartBeat   != null && 
                     Convert.ToBoolean(_configuration.LogHeartBeat) == true) 
            {
                log.Info(string.Format("Desktop Client HeartBeat from={0}", clientID));
            }
        }



        public DateTime Ping()
        {
            // Returns the server's local clock, not UTC.
            return DateTime.Now;
        }

        public void RegisterClient(string clientID, string username, string domain)
        {
            DesktopStatic.Username = username;
            DesktopStatic.Domain = domain;
            // GetCallbackChannel is only valid inside a duplex WCF operation. The stored channel
            // is what DesktopStatic uses to push messages back later. A second registration
            // overwrites the username, domain and channel of the first.
            DesktopStatic.DesktopClientcallback = OperationContext.Current.GetCallbackChannel<IDesktopServiceCallback>();

            Console.WriteLine(string.Format("Desktop Client has established connection: {0}\\{1}\\{2}", domain, clientID, username));
            log.InfoFormat(string.Format("Desktop Client has established connection: {0}\\{1}\\{2}", domain, clientID, username)); 
        }

        public void Disconnect()
        {
            DesktopStatic.Username = "";
            DesktopStatic.Domain = "";
            // Clearing the callback detaches the client, so later pushes through DesktopStatic
            // have no channel to use.
            DesktopStatic.DesktopClientcallback = null;

            Console.WriteLine("Desktop Client has disconnected");
            log.InfoFormat("Desktop Client has disconnected");
        }



        public void SendMessageToClient(Message message)
        {
            DesktopStatic.SendMessageToClient(message);
        }



        public List<string> GetActiveAdminClientNames()
        {
            try
            {
                ApplicationServiceProxy appSrv = ApplicationServiceProxy.Instance();
                // The value this call returns is not used. The names handed back are read from
                // DesktopStatic.ActiveClientNames instead.
                appSrv.GetActiveAdminClients();

                return DesktopStatic.ActiveClientNames;
            }
            catch (Exception ex)
            {
                log.ErrorFormat("Exception retrieving clients from Application Server: {0}", ex.ToString());
            }

            // Reached only after an exception, so callers must treat null as a failed lookup.
            return null;
        }


        public void SendMessage(Message message)
        {
            try
            {
                log.Debug(message.ToString());
                ApplicationServiceProxy appSrv = ApplicationServiceProxy.Instance();
                appSrv.SendMessage(message);
            }
            catch (Exception ex)
            {
                // Failures are logged at debug level and swallowed, so the caller gets no sign
                // that the message was not delivered.
                log.DebugFormat("SendMessage: Exception sending message to Application Server: {0}", ex.ToString());
            }
        }



        public void SendCommandToDesktopServer(CommandBase command)
        {
            // Only WarningResponse is acted on. Any other request type falls through the switch
            // and is ignored without error.
            switch (command.Request)
            {
                case RequestType.WarningResponse:
                    TaskStateManager.Instane().ProcessWarningResponse(command);
                    break;
            }
        }

  

        public string GetConfiguration()
        {
            return Configuration.Instance().GetConfiguration();
        }

        public SettingManager GetSettingsManager()
        {
            return DesktopStatic.SettingManager;
        }



        public Clients GetClientsInGroups(List<int> groupIdList)
        {
            Clients clients = null;

            try
            {
                log.Debug("Retrieving Clients in group list from application server");
                ApplicationServiceProxy appSrv = ApplicationServiceProxy.Instance();
                clients = appSrv.GetClientsInGroups(groupIdList);
            }
            catch (Exception ex)
            {
                log.ErrorFormat("Exception retrieving Clients in group list from application server: {0}", ex.ToString());
            }

            return clients;
        }

        public string GetScript(int scriptID)
        {
            // A cache miss reloads the whole script list from the application server. For example,
            // asking for id 7 when it is not cached triggers one GetScripts call, and 7 is then
            // looked up again. Proxy exceptions are not caught here and reach the caller.
            if (DesktopStatic.ScriptList.Contains(scriptID) == false)
            {   // Load the scripts:
                ApplicationServiceProxy appSrv = ApplicationServiceProxy.Instance();
                DesktopStatic.ScriptList = appSrv.GetScripts();
            }

            if (DesktopStatic.ScriptList.Contains(scriptID) == true)
                return DesktopStatic.ScriptList[scriptID].ScriptString;
            else
                return "Write-Host \"Script not found.\"";
        }

        public SelriRix.Share.Scripts.ScriptList GetScriptList()
        {
            // Returns whatever is cached, which stays as it is until GetScript misses.
            return DesktopStatic.ScriptList;
        }


        public GroupList GroupList()
        {
            GroupList groupList = null;

            try
            {
                log.Debug("Retrieving GroupList from application server");
                ApplicationServiceProxy appSrv = ApplicationServiceProxy.Instance();
                groupList = appSrv.GetGroups();
            }
            catch (Exception ex)
            {
                log.ErrorFormat("Exception retrieving GroupList from application server: {0}", ex.ToString());
            }

            return groupList;
        }


        public List<int> GetGroupsForClient(string clientId)
        {
            List<int> groupList = null;

            try
            {
                log.Debug("Retrieving member Groups for Client from application server");
                ApplicationServiceProxy appSrv = ApplicationServiceProxy.Instance();
                groupList = appSrv.GetGroupsForClient(clientId);
            }
            catch (Exception ex)
            {
                log.ErrorFormat("Exception retrieving member Groups for Client from application server: {0}", ex.ToString());
            }

            return groupList;
        }

        public void UpdateGroupMembership(string clientId, List<int> memberGroups)
        {
            try
            {
                log.Debug("Updating Member Groups for client");
                ApplicationServiceProxy appSrv = ApplicationServiceProxy.Instance();
                appSrv.UpdateGroupMembership(clientId, memberGroups);
            }
            catch (Exception ex)
            {
                log.ErrorFormat("Exception Updating Member Groups for client: {0}", ex.ToString());
                // Unlike the read methods, the exception is rethrown, so the client learns that
                // the update failed.
                throw;
            }
        }




        public string[] GetStatus()
        {
            return DesktopStatic.Status;
        }


        public void LoadLocalSchedules(Scheduler.ScheduleData localSchedules)
        {
            // Null schedules, or schedules without a Tasks list, are ignored silently and leave
            // the current local schedules in place.
            if (localSchedules != null && localSchedules.Tasks != null)
            {
                log.InfoFormat("Loading local schedules: {0}", localSchedules.Tasks.Count);
                // The schedules are stored before the controller loads them and before the summary
                // is sent. That order lets the summary reflect the new data.
                DesktopStatic.LocalSchedules   = localSchedules;

                DesktopStatic.ScheduleController.LoadLocalSchedules(localSchedules);
                DesktopStatic.SendClientSummary();
            }
        }

        public void KeepActive(DateTime activeTime)
        {
            log.DebugFormat("KeepActive set by user, tasks will not be executed until: {0}", activeTime.ToString());
            // Only the time is stored here; nothing in this method checks it against the clock.
            DesktopStatic.KeepActiveTime = activeTime;
        }


        public List<Scheduler.Task> GetScheduleTasks()
        {
            // Returns the controller's list itself, not a copy made here.
            return DesktopStatic.ScheduleController.Tasks;
        }





        #endregion
    }
}
