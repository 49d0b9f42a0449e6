using System;
using System.Collections.Specialized;
using System.Configuration;
using System.IO;
using System.Xml.Serialization;
using log4net;
using log4net.Config;

namespace SelriRix.DesktopService.Processing
{
	/// <summary>
	/// Settings of the desktop service, read once from the appSettings of the exe config file.
	/// GetConfiguration hands them to the desktop client as XML.
	/// </summary>
	[Serializable]
	public class Configuration
	{
		/// <summary>
		/// Private so instances come only from Instance(). log4net is configured from the exe
		/// config file here unless the host has configured it already.
		/// </summary>
		private Configuration()
		{
			if (!LogManager.GetRepository().Configured)
			{
				XmlConfigurator.Configure();
			}

			LoadConfiguration();
		}

		[NonSerializedAttribute]
		private static Configuration _instance = null;

		public static Configuration Instance()
		{
			if(_instance == null)
			{
				_instance = new Configuration();
			}

			return _instance;
		}

		/// <summary>
		/// Service name given to the service control manager; the installer registers "UPM Service".
		/// </summary>
		public string DesktopServiceName
		{
			get{ return _desktopServiceName; }
			set{ _desktopServiceName = value; }
		}

		/// <summary>
		/// Base address of the application service, e.g. net.tcp://127.0.0.1:8001/; the proxy
		/// appends ApplicationService.rem.
		/// </summary>
		public string ApplicationServiceUrl
		{
			get{ return _applicationServiceUrl; }
			set{ _applicationServiceUrl = value; }
		}

		/// <summary>
		/// Name under which IDesktopService is hosted for the desktop client.
		/// </summary>
		public string DesktopServiceRemotingName
		{
			get{ return _desktopServiceRemotingName; }
			set{ _desktopServiceRemotingName = value; }
		}

		/// <summary>
		/// Localhost port of the IDesktopService host.
		/// </summary>
		public int DesktopServicePort
		{
			get{ return _desktopServicePort; }
			set{ _desktopServicePort = value; }
		}

		/// <summary>
		/// Heartbeat period in milliseconds, to the application service and for the desktop client.
		/// </summary>
		public int HeartBeatInterval
		{
			get{ return _heartBeatInterval; }
			set{ _heartBeatInterval = value; }
		}

		/// <summary>
		/// Null when not set.
		/// </summary>
		public bool? LogHeartBeat
		{
			get{ return _logHeartBeat; }
			set{ _logHeartBeat = value; }
		}

		public int MaxConnections
		{
			get{ return _maxConnections; }
			set{ _maxConnections = value; }
		}

		public long MaxReceivedMessageSize
		{
			get{ return _maxReceivedMessageSize; }
			set{ _maxReceivedMessageSize = value; }
		}

		/// <summary>
		/// Reported to the application service when WMI cannot tell them.
		/// </summary>
		public string Manufacturer
		{
			get{ return _manufacturer; }
			set{ _manufacturer = value; }
		}

		public string Model
		{
			get{ return _model; }
			set{ _model = value; }
		}

		#region Private Methods

		private void LoadConfiguration()
		{
			NameValueCollection nc = ConfigurationManager.AppSettings;

			Console.WriteLine("Loading Configuration...");
			foreach (string key in nc.AllKeys)
			{
				string value = nc[key];

				switch(key)
				{
					case "DesktopServiceName":
						_desktopServiceName = value;
						break;

					case "ApplicationServiceUrl":
						_applicationServiceUrl = value;
						Console.WriteLine("\tApplicationServiceUrl={0}", _applicationServiceUrl);
						break;

					case "DesktopServiceRemotingName":
						_desktopServiceRemotingName = value;
						break;

					case "DesktopServicePort":
						_desktopServicePort = Convert.ToInt32(value);
						Console.WriteLine("\tDesktopServicePort={0}", _desktopServicePort);
						break;

					case "HeartBeatInterval":
						_heartBeatInterval = Convert.ToInt32(value);
						break;

					case "LogHeartBeat":
						_logHeartBeat = Convert.ToBoolean(value);
						break;

					case "MaxConnections":
						_maxConnections = Convert.ToInt32(value);
						break;

					case "MaxReceivedMessageSize":
						_maxReceivedMessageSize = Convert.ToInt64(value);
						break;

					case "Manufacturer":
						_manufacturer = value;
						break;

					case "Model":
						_model = value;
						break;

					// Keys not listed here are ignored.
					default:
						break;
				}
			}
		}

		public string GetConfiguration()
		{
			StringWriter writer = new StringWriter();

			XmlSerializer serializer = new XmlSerializer(typeof(Configuration));
			serializer.Serialize( writer, this );

			writer.Close();

			return writer.ToString();
		}

		#endregion

		#region Members

		private string _desktopServiceName = "UPM Service";
		private string _applicationServiceUrl = "net.tcp://127.0.0.1:8001/";
		private string _desktopServiceRemotingName = "DesktopService.rem";
		private int _desktopServicePort = 8732;
		private int _heartBeatInterval = 30000;
		private bool? _logHeartBeat;
		private int _maxConnections = 100;
		private long _maxReceivedMessageSize = 10485760;
		private string _manufacturer = "Unknown";
		private string _model = "Unknown";

		#endregion
	}
}
