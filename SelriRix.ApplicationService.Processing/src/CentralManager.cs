/*
 * Keeps this service authorised with a central server and reports its load there, using two
 * background threads that Start launches and Stop joins. The authorisation thread sends the
 * configured drive's volume serial to the central service. On success it rebuilds the central
 * schedule tasks, syncs scripts into ApplicationStatic.ScriptList and the database, and adopts the
 * intervals and tolerance the server returns. Consecutive failures are counted, and once they
 * reach the tolerance NotAuthorised is raised; a success resets the count and raises Authorised.
 * The heartbeat thread sends the active client count plus processor and memory counters once an
 * authorisation status exists.
 */
#region Using Directives

using System;
using System.Collections.Generic;
using System.Reflection;
using System.Threading;
using System.ServiceModel;
using log4net;
using SelriRix.ApplicationService.Share;
using SelriRix.ApplicationService.Share.Scheduler.PerfCounters;
using SelriRix.ApplicationService.Processing.CentralService;

using SelriRix.Share;
using SelriRix.Share.Scripts;
using ScriptProcessing = SelriRix.Share.Scripts;
using SelriRix.Scheduler;

#endregion

namespace SelriRix.ApplicationService.Processing
{
    public class CentralManager
    {
        #region Fields

        private static readonly ILog log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// Loop flag for both worker threads. They check it only between sleeps, so Stop can wait
        /// up to a full interval for each thread.
        /// </summary>
        private bool _active;
        /// <summary>
        /// Milliseconds between authorisation checks. Stays 60000 until the first success replaces
        /// it with the server's minutes converted to milliseconds.
        /// </summary>
        private int _authorisationInterval;
        private int _heartbeatInterval;
        private Thread _authorisationThread;
        private Thread _heartbeatThread;
        private CounterCache _counterCache;
        /// <summary>
        /// Supplies the volume serial sent to Authorise as this machine's identity.
        /// </summary>
        private HHDSerial _hhdSerial;
        private EventHandler _authFlagChange;
        private EventHandler _authFlagLost;
        /// <summary>
        /// Static, so every CentralManager instance shares it. Each constructor resets it to 1 and
        /// each success overwrites it with the server's value.
        /// </summary>
        private static int _authorisationTolerance;
        /// <summary>
        /// Consecutive failed checks since the last success.
        /// </summary>
        private int _currentAuthorisationTolerance;

        #endregion

        #region Construction

        public CentralManager()
        {
            _hhdSerial = new HHDSerial();
            _authorisationInterval = 60000;
            _heartbeatInterval = 60000;
            _authorisationTolerance = 1;
            _currentAuthorisationTolerance = 0;
        }

        #endregion

        #region Properties

        /// <summary>
        /// Reads and sets the authorisation interval in milliseconds. A successful check overwrites
        /// any value set here.
        /// </summary>
        public int Interval
        {
            get { return _authorisationInterval; }
            set { _authorisationInterval = value; }
        }

        #endregion

        #region Methods

        // PUBLIC METHODS
        public void Start()
        {
            // The counter cache is started before the heartbeat thread, which reads processor and
            // memory values from it.
            _active = true;
            _counterCache = CounterCache.Instance();
            _counterCache.Start();

            _authorisationThread = new Thread(new ThreadStart(AuthoriseWorker));
            _authorisationThread.IsBackground = true;
            _authorisationThread.Name = "Authorisation";
            _authorisationThread.Start();

            _heartbeatThread = new Thread(new ThreadStart(HeartbeatWorker));
            _heartbeatThread.IsBackground = true;
            _heartbeatThread.Name = "Central Heartbeat";
            _heartbeatThread.Start();

            log.DebugFormat("Central Manager Started");
        }

        /// <summary>
        /// Must follow Start, since the thread fields are null until then. Each Join blocks until
        /// that worker finishes its current sleep and sees _active false.
        /// </summary>
        public void Stop()
        {
            _active = false;
            _authorisationThread.Join();
            _heartbeatThread.Join();

            log.DebugFormat("Central Manager Stopped");
        }
        // PUBLIC METHODS

        // PRIVATE METHODS
        private void AuthoriseWorker()
        {
            while (_active)
            {
                try
                {
                    // GetCentralService runs outside CheckAuthorisation's try, so an exception
                    // while building the proxy lands in this catch and is not counted as a failed
                    // authorisation.
                    CheckAuthorisation();
                    Thread.Sleep(_authorisationInterval);
                }
                catch (Exception e)
                {
                    log.ErrorFormat("Exception requesting Authorisation: {0}", e.ToString());
                    Thread.Sleep(_authorisationInterval);
                }
            }
        }

        private void CheckAuthorisation()
        {
            // A new proxy is made for each check and closed in the finally below whatever the
            // outcome; errors on Close are ignored.
            ServiceClient centralService = GetCentralService();
            try
            {
                // The endpoint's host must equal this fixed name. Any other configured host counts
                // as a failed check without contacting the server.
                if (centralService.Endpoint.ListenUri.Host != "central-server.example")
                {
                    AuthorisationFailed();
                    return;
                }

                // The result is stored in ApplicationStatic.AuthorisationStatus before Authorised
                // is tested, so a not-authorised reply still replaces the previous status. If
                // Authorise throws, the old status stays.
                if ((ApplicationStatic.AuthorisationStatus = centralService.Authorise(_hhdSerial.GetVolumeSerial(ApplicationStatic.Configuration.Drive))) != null && ApplicationStatic.AuthorisationStatus.Authorised)
                {
                    // Schedules and scripts are refreshed before AuthorisedSuccessfuly.
                    // UpdateCentralSchedules catches its own errors, but GetScriptHeaders in
                    // UpdateScripts does not, so a failure there reaches the catch below and
                    // counts as a failed check.
                    UpdateCentralSchedules(centralService);
                    UpdateScripts(centralService);
                    AuthorisedSuccessfuly();
                }
                else
                {
                    AuthorisationFailed();
                }
            }
            catch
            {
                AuthorisationFailed();
            }
            finally
            {
                try
                {
                    centralService.Close();
                }
                catch
                {
                }
            }
        }

        private void AuthorisedSuccessfuly()
        {
            _currentAuthorisationTolerance = 0;
            // The server gives minutes, so an AuthorisationInterval of 5 becomes 5 * 1000 * 60 =
            // 300000 ms for the next sleep.
            _authorisationInterval = ApplicationStatic.AuthorisationStatus.AuthorisationInterval * 1000 * 60;
            // The heartbeat thread picks up the new value only after its current sleep ends.
            _heartbeatInterval = ApplicationStatic.AuthorisationStatus.HeartbeatInterval * 1000 * 60;
            _authorisationTolerance = ApplicationStatic.AuthorisationStatus.AuthorisationTolerance;

            if (_authFlagChange != null)
            {
                _authFlagChange(this, new EventArgs());
            }
        }

        private void AuthorisationFailed()
        {
            // With a tolerance of 3, the first two consecutive failures only log, and the third
            // and every later one raises NotAuthorised until a success resets the count. With the
            // default tolerance of 1, the first failure raises it.
            _currentAuthorisationTolerance++;
            log.DebugFormat("Current/Tolerance {0}/{1}", _currentAuthorisationTolerance, _authorisationTolerance);
            if (_currentAuthorisationTolerance >= _authorisationTolerance)
            {
                if (_authFlagLost != null)
                {
                    _authFlagLost(this, new EventArgs());
                }
            }
        }
        
        private void HeartbeatWorker()
        {
            while (_active)
            {
                try
                {
                    // Heartbeats start only after CheckAuthorisation has stored a status, whether
                    // or not that status was authorised.
                    if (ApplicationStatic.AuthorisationStatus != null)
                    {
                        SendHeartBeat();
                    }
                    Thread.Sleep(_heartbeatInterval);
                }
                catch (Exception e)
                {
                    log.ErrorFormat("Exception requesting Authorisation: {0}", e.ToString());
                    Thread.Sleep(_heartbeatInterval);
                }
            }
        }

        private void SendHeartBeat()
        {
            ServiceClient centralService = GetCentralService      ();
            int count;
            // With admin clients connected the cached count is sent; otherwise
            // GetActiveClientCount recounts and updates that cache. Either path runs outside the
            // try below, so an exception there reaches HeartbeatWorker's catch.
            if (ApplicationStatic.AdminClients.Count > 0)
            {
                count = ApplicationStatic.LastActiveClientCount;
            }
            else
            {
                count = ApplicationStatic.GetActiveClientCount();
            }
            try
            {
                // Sends the current UTC time, the client count, and the cached values of the total
                // processor-time and available-memory-in-megabytes performance counters.
                centralService.Heartbeat(DateTime.Now.ToUniversalTime(), count, _counterCache["\\Processor(_Total)\\% Processor Time"], _counterCache["\\Memory\\Available MBytes"]);
            }
            catch (Exception e)
            {
                log.Error(e.ToString());
            }
            finally
            {
                try
                {
                    centralService.Close();
                }
                catch (Exception e)
                {
                    log.Error(e.ToString());
                }
            }
        }

        /// <summary>
        /// Syncs local scripts with the central headers. New IDs are fetched and inserted, and
        /// existing ones are fetched and updated only when the header's DateModified is later.
        /// Afterwards, scripts with IDs below 1000 that the headers no longer list are deleted.
        /// Each header is handled in its own try, so one failing script does not stop the rest.
        /// </summary>
        private void UpdateScripts(ServiceClient centralService)
        {
            ScriptHeaderList newScriptHeaders = centralService.GetScriptHeaders();

            ScriptList scriptList = ApplicationStatic.ScriptList;
            Script existingScript, newScript;
            List<int> scriptsToRemove = new List<int>();

            foreach (ScriptHeader header in newScriptHeaders)
            {
                try
                {
                    if (scriptList.Contains(header.ScriptID))
                    {
                        existingScript = scriptList[header.ScriptID];
                        // An equal or older date keeps the local copy without fetching it.
                        if (header.DateModified > existingScript.DateModified)
                        {
                            newScript = centralService.GetScript(header.ScriptID);
                            // A null fetch result leaves both the list and the database unchanged.
                            if (newScript != null)
                            {
                                ApplicationStatic.ScriptList[header.ScriptID] = newScript;
                                ApplicationStatic.DbAccess.Script_Update(newScript);
                                log.DebugFormat("Updated ScriptId: {0}, {1}", header.ScriptID, header.Name);
                            }
                        }
                    }
                    else
                    {
                        newScript = centralService.GetScript(header.ScriptID);
                        if (newScript != null)
                        {
                            ApplicationStatic.ScriptList.Add(newScript);
                            ApplicationStatic.DbAccess.Script_Insert(newScript);
                            log.DebugFormat("New script added ScriptId: {0}, {1}", header.ScriptID, header.Name);
                        }
                    }
                }
                catch (Exception e)
                {
                    log.ErrorFormat("Error updating Scripts from Central: {0}", e.ToString());
                }
            }

            try
            {
                // remove any scripts that are no longer in the central list, but
                // are not system scripts, as we ignore those through the import
                foreach (Script s in ApplicationStatic.ScriptList)
                {
                    // IDs of 1000 and above are kept even when the headers no longer list them.
                    if (s.ScriptID < 1000 && !newScriptHeaders.Contains(s.ScriptID))
                    {
                        scriptsToRemove.Add(s.ScriptID);
                    }
                }
                // IDs are collected first and removed in this second loop, because removing from
                // ScriptList while enumerating it could invalidate the enumerator.
                foreach (int id in scriptsToRemove)
                {
                    ApplicationStatic.ScriptList.Remove(id);
                    ApplicationStatic.DbAccess.Script_Delete(id);
                    log.DebugFormat("Removed ScriptId: {0}", id);
                }
            }
            catch (Exception e)
            {
                log.ErrorFormat("Error removing scripts: {0}", e.ToString());
            }
        }

        private void UpdateCentralSchedules(ServiceClient centralService)
        {
            try
            {
                string[] sdList = centralService.GetCampaignScheduleData();

                // The cache is replaced with an empty ScheduleData only after the central call
                // returns. A failing call therefore keeps the previous central tasks, while a
                // successful one drops tasks the server no longer sends.
                ApplicationStatic.ScheduleCache.CentralSchedules = new ScheduleData();
                foreach (String sd in sdList)
                {
                    AddCentralTasks(sd);
                }
            }
            catch (Exception e)
            {
                log.Error(e.ToString());
            }
        }

        /// <summary>
        /// Parses one schedule XML into a scratch ScheduleData and appends its tasks only if
        /// parsing succeeded. A malformed entry adds nothing, and the remaining entries still load.
        /// </summary>
        private void AddCentralTasks(string sdXML)
        {
            ScheduleData sd = new ScheduleData();
            try
            {
                sd.ParseScheduleDataXML(sdXML);
                ApplicationStatic.ScheduleCache.CentralSchedules.Tasks.AddRange(sd.Tasks);
            }
            catch (Exception e)
            {
                log.ErrorFormat("Error adding central tasks: {0}", e.ToString());
            }
        }

        /// <summary>
        /// Builds a new proxy with the configured account name and password as username
        /// credentials; each caller closes it when done.
        /// </summary>
        private ServiceClient GetCentralService()
        {
            ServiceClient cs = new ServiceClient();

            cs.ClientCredentials.UserName.UserName = ApplicationStatic.Configuration.SelriRixAccount;
            cs.ClientCredentials.UserName.Password = ApplicationStatic.Configuration.SelriRixPassword;

            return cs;
        }

        // PRIVATE METHODS

        #region events
        
        public event EventHandler Authorised
        {
            // Lock-free add: combines the handler with the delegate that was read and swaps the
            // result in only if the field still holds that delegate. If another thread changed it
            // meanwhile, CompareExchange returns the newer value and the loop retries with it.
            add
            {
                EventHandler handler = this._authFlagChange;
                EventHandler comparand;
                do
                {
                    comparand = handler;
                    EventHandler value2 = (EventHandler)System.Delegate.Combine(comparand, value);
                    handler = System.Threading.Interlocked.CompareExchange<EventHandler>(ref this._authFlagChange , value2, comparand);
                }
                while ((handler != comparand));
            }
            // Same retry loop as add, using Delegate.Remove; removing a handler that is not
            // subscribed leaves the delegate unchanged.
            remove
            {
                EventHandler handler = this._authFlagChange;
                EventHandler comparand;
                do
                {
                    comparand = handler;
                    EventHandler value2 = (EventHandler)System.Delegate.Remove(comparand, value);
                    handler = System.Threading.Interlocked.CompareExchange<EventHandler>(ref this._authFlagChange , value2, comparand);
                }
                while ((handler != comparand));
            }
        }
        
        /// <summary>
        /// Raised on each failed check once the consecutive failure count reaches the tolerance.
        /// Uses the same lock-free add and remove as Authorised.
        /// </summary>
        public event EventHandler NotAuthorised
        {
            add
            {
                EventHandler handler = this._authFlagLost;
                EventHandler comparand;
                do
                {
                    comparand = handler;
                    EventHandler value2 = (EventHandler)System.Delegate.Combine(comparand, value);
                    handler = System.Threading.Interlocked.CompareExchange<EventHandler>(ref this._authFlagLost, value2, comparand);
                }
                while ((handler != comparand));
            }
            remove
            {
                EventHandler handler = this._authFlagLost;
                EventHandler comparand;
                do
                {
                    comparand = handler;
                    EventHandler value2 = (EventHandler)System.Delegate.Remove(comparand, value);
                    handler = System.Threading.Interlocked.CompareExchange<EventHandler>(ref this._authFlagLost, value2, comparand);
                }
                while ((handler != comparand));
            }
        }
        #endregion

        #endregion
    }
}
