/*
 * Holds the desktop client's settings in one lazily created instance. The field initializers give
 * the defaults, then LoadConfiguration overwrites each field whose key appears in appSettings.
 * DesktopServicePort, HeartBeatInterval and LogHeartBeat have setters, so other code can change
 * them after loading; the other values stay as loaded.
 */
using System;
using System.Collections.Specialized;
using System.Configuration;

namespace DesktopClient
{
    /// <summary>
    /// Settings of the desktop client, read once from the appSettings of the host's config file.
    /// A HeartBeatInterval of 0 and a null LogHeartBeat mean "not set here": the desktop service's
    /// values are taken instead.
    /// </summary>
    public class Configuration
    {
        /// <summary>
        /// Set by the first Instance() call. If the constructor throws on a bad value, this stays
        /// null and the next call reads the file again.
        /// </summary>
        private static Configuration _instance = null;

        private string _desktopServiceRemotingName = "DesktopService.rem";
        private int _desktopServicePort = 8732;
        /// <summary>
        /// 10485760 bytes is 10 × 1024 × 1024.
        /// </summary>
        private long _maxReceivedMessageSize = 10485760;
        private int _maxConnections = 10;
        private int _heartBeatInterval;
        private bool? _logHeartBeat;
        private int _downloadInterval = 10;

        private Configuration()
        {
            LoadConfiguration();
        }

        public static Configuration Instance()
        {
            if (_instance == null)
            {
                _instance = new Configuration();
            }

            return _instance;
        }

        public string DesktopServiceRemotingName
        {
            get { return _desktopServiceRemotingName; }
        }

        /// <summary>
        /// Localhost port the desktop service listens on.
        /// </summary>
        public int DesktopServicePort
        {
            get { return _desktopServicePort; }
            set { _desktopServicePort = value; }
        }

        public long MaxReceivedMessageSize
        {
            get { return _maxReceivedMessageSize; }
        }

        public int MaxConnections
        {
            get { return _maxConnections; }
        }

        /// <summary>
        /// Milliseconds between heartbeats to the desktop service.
        /// </summary>
        public int HeartBeatInterval
        {
            get { return _heartBeatInterval; }
            set { _heartBeatInterval = value; }
        }

        public bool? LogHeartBeat
        {
            get { return _logHeartBeat; }
            set { _logHeartBeat = value; }
        }

        /// <summary>
        /// Minutes a downloaded group list is kept before it is fetched again.
        /// </summary>
        public int DownloadInterval
        {
            get { return _downloadInterval; }
        }

        private void LoadConfiguration()
        {
            NameValueCollection nc = ConfigurationManager.AppSettings;

            // Keys are matched exactly and case-sensitively by the switch. Any other key falls to
            // default and is ignored, and a key absent from the file keeps its field's default.
            foreach (string key in nc.AllKeys)
            {
                string value = nc[key];

                switch (key)
                {
                    case "DesktopServiceRemotingName":
                        _desktopServiceRemotingName = value;
                        break;
                    case "DesktopServicePort":
                        // Convert.ToInt32 and Convert.ToInt64 throw FormatException on text that
                        // isn't a whole number, an empty value included, and OverflowException
                        // when the number doesn't fit. Either exception leaves the constructor, so
                        // no instance is stored.
                        _desktopServicePort = Convert.ToInt32(value);
                        break;
                    case "MaxReceivedMessageSize":
                        _maxReceivedMessageSize = Convert.ToInt64(value);
                        break;
                    case "MaxConnections":
                        _maxConnections = Convert.ToInt32(value);
                        break;
                    case "HeartBeatInterval":
                        _heartBeatInterval = Convert.ToInt32(value);
                        break;
                    case "LogHeartBeat":
                        // Convert.ToBoolean accepts only "True" or "False", in any case and with
                        // surrounding spaces; anything else, such as "1", throws FormatException.
                        _logHeartBeat = Convert.ToBoolean(value);
                        break;
                    case "DownloadInterval":
                        _downloadInterval = Convert.ToInt32(value);
                        break;
                    default:
                        break;
                }
            }
        }
    }
}
