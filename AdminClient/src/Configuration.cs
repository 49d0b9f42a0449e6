using System;
using System.Configuration;

namespace AdminClient
{
    /// <summary>
    /// Admin client configuration, read once from the appSettings of the host program's config file.
    /// HeartBeatInterval and LogHeartBeat left blank there are filled in from the server's settings.
    /// </summary>
    public class Configuration
    {
        private static Configuration _instance = null;

        private Configuration()
        {
            ApplicationServiceUrl = ConfigurationManager.AppSettings["ApplicationServiceUrl"];
            MaxConnections = Convert.ToInt32(ConfigurationManager.AppSettings["MaxConnections"]);
            MaxReceivedMessageSize = Convert.ToInt64(ConfigurationManager.AppSettings["MaxReceivedMessageSize"]);
            string heartBeatInterval = ConfigurationManager.AppSettings["HeartBeatInterval"];
            if (!string.IsNullOrEmpty(heartBeatInterval))
            {
                HeartBeatInterval = Convert.ToInt32(heartBeatInterval);
            }

            string logHeartBeat = ConfigurationManager.AppSettings["LogHeartBeat"];
            if (!string.IsNullOrEmpty(logHeartBeat))
            {
                LogHeartBeat = Convert.ToBoolean(logHeartBeat);
            }
        }

        public static Configuration Instance()
        {
            if (_instance == null)
            {
                _instance = new Configuration();
            }

            return _instance;
        }

        /// <summary>
        /// Base address of the application service, e.g. net.tcp://host:8001/ ("ApplicationService.rem" is appended).
        /// </summary>
        public string ApplicationServiceUrl { get; private set; }

        public int MaxConnections { get; private set; }

        public long MaxReceivedMessageSize { get; private set; }

        /// <summary>
        /// Milliseconds between heartbeats; 0 = take the server's "HeartbeatInterval" setting.
        /// </summary>
        public int HeartBeatInterval { get; set; }

        /// <summary>
        /// null = take the server's "LogHeartBeat" setting.
        /// </summary>
        public bool? LogHeartBeat { get; set; }
    }
}
