/*
 * Periodically pushes the latest heartbeats and an active-client count to the admin clients. Start
 * runs the loop on a background thread. Each pass holds a lock on ApplicationStatic.AdminClients
 * and does work only if at least one admin client exists. It fetches the latest heartbeats and
 * sends them in one message, or in sets of HeartbeatsPerBroadcast. It then clears the list and
 * sends the statistics. Stop clears the flag and waits for the thread to finish.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Reflection;
using log4net;
using SelriRix.ApplicationService.Share;
using SelriRix.Messaging;
using SelriRix.Messaging.Commands;

namespace SelriRix.ApplicationService.Processing
{
    public class HeartbeatBroadcastManager
    {
        // Get a logger instance using the declaring type of the current method.
        private static readonly ILog log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
        
        private bool _active;
        /// <summary>
        /// Milliseconds, because it is passed straight to Thread.Sleep. Both values are read on
        /// every pass, so the setters take effect while the loop runs.
        /// </summary>
        private int _interval;
        private int _heartbeatsPerBroadcast;
        private Thread _worker;

        public HeartbeatBroadcastManager()
        {
            _interval = Convert.ToInt32(ApplicationStatic.SettingManager["BroadcastHeartbeatInterval"].Value);
            _heartbeatsPerBroadcast = Convert.ToInt32(ApplicationStatic.SettingManager["HeartbeatsPerBroadcast"].Value);
        }

        public int Interval
        {
            get { return _interval; }
            set { _interval = value; }
        }

        public int HeartbeatsPerBroadcast
        {
            get { return _heartbeatsPerBroadcast; }
            set { _heartbeatsPerBroadcast = value; }
        }

        public void Start()
        {
            _active = true;
            _worker = new Thread(Broadcast);
            _worker.IsBackground = true;
            _worker.Name = "HeartbeatBroadcastManager";
            _worker.Start();

            log.DebugFormat("HeartbeatBroadcastManager Started");
        }

        public void Stop()
        {
            _active = false;

            if (_worker != null)
            {
                // Join has no timeout, so Stop blocks until the current send and sleep finish.
                _worker.Join();
            }

            log.DebugFormat("HeartbeatBroadcastManager Stopped");
        }

        private void Broadcast()
        {
            int packetNumber = 1;
            HeartbeatList hbList = null;
            List<HeartbeatList> hbSets;
            
            // One command and one message are reused for every send; only HeartbeatList and
            // Command are reassigned before each call.
            HeartbeatBroadcastCommand hbCommand = new HeartbeatBroadcastCommand();
            Message hbMessage = new Message();
            hbMessage.Header = new Header("APP_SERVER", "ADMIN_CLIENTS");
            
            while (_active)
            {
                try
                {
                    // The lock on the admin client collection is held through every send, the
                    // statistics included, so other code locking it waits until the pass ends.
                    lock (ApplicationStatic.AdminClients)
                    {
                        if (ApplicationStatic.AdminClients.Count > 0)
                        {
                            hbList = HeartbeatManager.Instance().GetLatestHeartbeats();

                            // A count equal to the limit still goes as a single packet. Above it,
                            // the list is split by GetHeartbeatBroadcastSets, and the packets are
                            // logged as n of total.
                            if (hbList.Count > _heartbeatsPerBroadcast)
                            {
                                hbSets = hbList.GetHeartbeatBroadcastSets(_heartbeatsPerBroadcast);
                                packetNumber = 1;

                                foreach (HeartbeatList hbSet in hbSets)
                                {
                                    log.DebugFormat("Sending Heartbeat Broadcast packet: {0}/{1}", packetNumber, hbSets.Count);
                                    packetNumber++;
                                    hbCommand.HeartbeatList = hbSet;
                                    hbMessage.Command = hbCommand;
                                    ApplicationStatic.SendMessageToAdminClients(hbMessage);
                                }

                                hbSets.Clear();
                            }
                            else
                            {
                                log.DebugFormat("Sending Heartbeat Broadcast in single packet");
                                hbCommand.HeartbeatList = hbList;
                                hbMessage.Command = hbCommand;
                                ApplicationStatic.SendMessageToAdminClients(hbMessage);
                            }

                            // The list is emptied after sending, whichever branch sent it.
                            hbList.Clear();

                            SendStatistics();
                        }
                    }

                    // Sleeps outside the lock, so admin clients can be added or removed between
                    // passes.
                    Thread.Sleep(_interval);
                }
                catch (Exception e)
                {
                    log.ErrorFormat("Exception sending heartbeat broads to Admin clients: {0}", e.ToString());
                    // Sleeping after a failure keeps a persistent error from turning the loop into
                    // a busy spin.
                    Thread.Sleep(_interval);
                }
            }
        }

        /// <summary>
        /// Sends the active-client count as its own message after the heartbeats; errors are logged
        /// so the broadcast loop continues.
        /// </summary>
        private void SendStatistics()
        {
            try
            {
                StatisticsCommand statisticsCommand = new StatisticsCommand();

                Message msg = new Message();
                msg.Header = new Header("APP_SERVER", "ADMIN_CLIENTS");
                msg.Command = statisticsCommand;

                int activeClients = ApplicationStatic.GetActiveClientCount();
                log.DebugFormat("Active clients: {0}", activeClients);

                statisticsCommand.ActiveClientCount = activeClients;

                ApplicationStatic.SendMessageToAdminClients(msg);
            }
            catch (Exception e)
            {
                log.ErrorFormat("Error sending statistics: {0}", e.ToString());
            }
        }
    }
}
