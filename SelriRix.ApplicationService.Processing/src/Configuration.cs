/*
 * Reads the application's appSettings once into a single shared object, decrypting the password
 * entry and echoing most values as it goes. It then builds the service's net.tcp address from the
 * machine name and the loaded port. Instance() creates that object on first use and returns the
 * same one afterwards, so later edits to the config file are not picked up. GetConfiguration()
 * turns the current values into XML, leaving out the connection string and password.
 */
using System;
using System.Collections.Specialized;
using System.Reflection;
using System.Configuration;
using System.IO;
using System.Xml.Serialization;
using log4net;
using SelriRix.Share;

namespace SelriRix.ApplicationService.Processing
{
	[Serializable]
	public class Configuration
	{
		/// <summary>
		/// Private so instances come only from Instance(). The helper is created before loading
		/// because the SelriRixPassword key is decrypted during the load. The URL is built after
		/// loading because it needs the loaded port.
		/// </summary>
		private Configuration()
		{
			_pwHelper = new PasswordHelpers();

			LoadConfiguration();
			
			InitaliseApplicationServiceURL();
		}

		[NonSerializedAttribute]
		private static Configuration _instance = null;

		/// <summary>
		/// Builds the object on the first successful call only; every later caller shares that
		/// object and its setters.
		/// </summary>
		public static Configuration Instance()
		{
			if(_instance == null)
			{
				_instance = new Configuration();
			}

			return _instance;
		}

		public int RemotingPort
		{
			get{ return _remotingPort; }
			set{ _remotingPort = value; }
		}

		[XmlIgnore]
		public string ConnectionString
		{
			get{ return _connectionString; }
			set{ _connectionString = value; }
		}

		public string SelriRixAccount
		{
			get{ return _selriRixAccount; }
			set{ _selriRixAccount = value; }
		}

		[XmlIgnore]
		public string SelriRixPassword
		{
			get{ return _selriRixPassword; }
			set{ _selriRixPassword = value; }
		}

		public string Drive
		{
			get{ return _drive; }
			set{ _drive = value; }
		}

		public string ApplicationServiceURL
		{
			get{ return _applicationServiceURL; }
			set{ _applicationServiceURL = value; }
		}

		public int MaxConnections
		{
			get{ return _maxConnections; }
			// Echoes the value to console and log, and LoadConfiguration assigns through this
			// setter so the loaded value is reported too.
			set
			{
				_maxConnections = value;
				Console.WriteLine("\tMaxConnections={0}",_maxConnections);
				log.InfoFormat("MaxConnections={0}",_maxConnections);
			}
		}

		public long MaxReceivedMessageSize
		{
			get{ return _maxReceivedMessageSize; }
			// Same reporting as MaxConnections; LoadConfiguration also uses this setter.
			set
			{
				_maxReceivedMessageSize = value;
				Console.WriteLine("\tMaxReceivedMessageSize={0}",_maxReceivedMessageSize);
				log.InfoFormat("MaxReceivedMessageSize={0}",_maxReceivedMessageSize);
			}
		}

		#region Private Methods

		private void LoadConfiguration()
		{
			AppSettingsReader reader = new AppSettingsReader();
			NameValueCollection nc = ConfigurationManager.AppSettings;
			string[] keys = ConfigurationManager.AppSettings.AllKeys;
			string value=String.Empty;

			Console.WriteLine("Loading Configuration...");
			// Keys with no matching case are skipped, and a key absent from the file leaves its
			// field at the default, so a missing RemotingPort stays 0 and ends up in the URL.
			for (int i=0; i<nc.Count; i++)
			{

				string key = keys[i];
				// The previous value is used only to pass the string type to the lookup.
				value = (string)(reader.GetValue(key, value.GetType()));

				switch(key)
				{
					case "RemotingPort":
						// Convert.ToInt32 throws FormatException for non-numeric text, which
						// propagates out of the constructor and Instance().
						_remotingPort = Convert.ToInt32(value);
						Console.WriteLine("\tRemotingPort={0}",_remotingPort);
						break;

					case "ConnectionString":
						_connectionString = value;
						Console.WriteLine("\tConnectionString={0}",_connectionString);
						break;

					case "SelriRixAccount":
						_selriRixAccount = value;
						Console.WriteLine("\tSelriRixAccount={0}",_selriRixAccount);
						break;

					case "SelriRixPassword":
						// Only the decrypted form is kept, and unlike the other keys it is not
						// written to the console.
						_selriRixPassword = _pwHelper.DecryptPassword(value);
						break;

					case "Drive":
						_drive = value;
						break;

					case "MaxConnections":
						MaxConnections = Convert.ToInt32(value);
						break;

					case "MaxReceivedMessageSize":
						MaxReceivedMessageSize = Convert.ToInt64(value);
						break;

					default:
						break;
				}
			}
		}

		private void InitaliseApplicationServiceURL()
		{
			ApplicationServiceURL = String.Format("net.tcp://{0}:{1}/{2}",
								Environment.MachineName, 
								_remotingPort,
								_applicationServiceName
				);
		}

		public string GetConfiguration()
		{
			StringWriter writer = new StringWriter();

			// XmlSerializer writes the public read/write properties, so the two marked XmlIgnore
			// are omitted.
			XmlSerializer serializer = new XmlSerializer(typeof(Configuration));
			serializer.Serialize( writer, this );

			// Closing a StringWriter still leaves its text available to ToString.
			writer.Close();

			return writer.ToString();
		}

		#endregion

		#region Constructs

		private const string _applicationServiceName = "ApplicationService.rem";

		[NonSerializedAttribute]
		private PasswordHelpers _pwHelper;

		#endregion

		#region Members

		private string _selriRixAccount;
		private string _selriRixPassword;
		private string _drive;
		private int _remotingPort;
		private string _connectionString;
		private int _maxConnections;
		private long _maxReceivedMessageSize;
		private string _applicationServiceURL = String.Empty;

		/// <summary>
		/// Being static, the logger exists before Instance() first runs the setters that use it.
		/// </summary>
		static readonly ILog log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

		#endregion
	}
}
