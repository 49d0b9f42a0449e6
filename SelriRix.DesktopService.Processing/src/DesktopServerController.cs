/*
 * Exposes DesktopServer to the local desktop client through a WCF ServiceHost over net.tcp, taking
 * the port, endpoint name and message limits from Configuration. The constructor reads the
 * configuration and opens the host, so the first Instance() call does all setup, and any open
 * failure propagates out of it with the instance left null. Close shuts the host down and clears
 * the instance.
 */
using System;
using System.Reflection;
using System.ServiceModel;
using System.ServiceModel.Description;

using log4net;

using SelriRix.ApplicationService.Share;

namespace SelriRix.DesktopService.Processing
{
    /// <summary>
    /// Hosts DesktopServer for the desktop client on this machine. The host is opened once, on
    /// the first Instance() call, and stays open until Close.
    /// </summary>
    public class DesktopServerController
    {
        private static readonly ILog log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
        private static DesktopServerController _instance = null;

        private ServiceHost _svh;
        private Configuration _configuration;

        private DesktopServerController()
        {
            _configuration = Configuration.Instance();
            InitialiseWCF();
        }

        public static DesktopServerController Instance()
        {
            if (_instance == null)
            {
                _instance = new DesktopServerController();
            }

            return _instance;
        }

        public void Close()
        {
            try
            {
                _svh.Close();
            }
            catch (Exception ex)
            {
                log.ErrorFormat("Exception closing Desktop Server host: {0}", ex.ToString());
                // Abort releases the host at once when the graceful close has failed.
                _svh.Abort();
            }

            // A closed or aborted ServiceHost cannot be reopened, so clearing the instance makes
            // the next Instance() call build and open a new host.
            _instance = null;
        }

        private void InitialiseWCF()
        {
            // TCP on the loopback address stands in for named pipes, which Mono has no duplex form of.
            string url = string.Format("net.tcp://127.0.0.1:{0}/{1}", _configuration.DesktopServicePort, _configuration.DesktopServiceRemotingName);

            _svh = new ServiceHost(typeof(DesktopServer));

            ServiceBehaviorAttribute behaviour = _svh.Description.Behaviors.Find<ServiceBehaviorAttribute>();
            // Exception details go back to the desktop client inside the faults it receives.
            behaviour.IncludeExceptionDetailInFaults = true;
            behaviour.MaxItemsInObjectGraph = Int32.MaxValue;

            // The session and call throttles are raised to Int32.MaxValue; the binding's
            // MaxConnections below still limits connections.
            ServiceThrottlingBehavior st = new ServiceThrottlingBehavior();
            st.MaxConcurrentSessions = Int32.MaxValue;
            st.MaxConcurrentCalls = Int32.MaxValue;
            _svh.Description.Behaviors.Add(st);

            NetTcpBinding binding = new NetTcpBinding(SecurityMode.None);
            binding.MaxConnections = _configuration.MaxConnections;
            binding.MaxReceivedMessageSize = _configuration.MaxReceivedMessageSize;

            _svh.AddServiceEndpoint(typeof(IDesktopService), binding, url);
            _svh.Open();

            Console.WriteLine("\tRegistered Desktop Server: {0}", url);
            log.InfoFormat("Registered Desktop Server: {0}", url);
        }
    }
}
