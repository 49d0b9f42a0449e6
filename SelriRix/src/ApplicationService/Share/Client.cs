/*
 * Describes one client of the application service as a data contract: its ID, platform, OS
 * version, computer ID, primary flag and active NIC are serialized, but the callback and the
 * cached OperatingSystem are not. GetOS builds that OperatingSystem lazily from platform and
 * version, and setting OSVersion clears it. IsActive combines the shared HeartbeatManager's record
 * for this client ID with the callback channel's state. Equality and hashing use the client ID
 * together with the OS version string.
 */
using System;
using System.Runtime.Serialization;
using System.Xml.Serialization;
using System.ServiceModel;

namespace SelriRix.ApplicationService.Share
{
	/// <summary>
    /// Summary description for Client.
	/// </summary>
    [DataContract]
    public class Client : IEquatable<Client>
    {
        #region Fields

        private string _clientID = string.Empty;
        /// <summary>
        /// Not a data member, so a deserialized copy has no callback, and IsActive returns false
        /// for it until one is assigned.
        /// </summary>
        private IApplicationServerCallback _callback = null;
        private NIC _activeNIC;
        private NICList _nicList;
        private PlatformID _platformID;
        private Version _osVersion;
        private int _computerId;
        private bool _isPrimary;

        // custom fields
        private OperatingSystem _os;

        #endregion

        #region Constructors

		/// <summary>
        /// Constructor.
		/// </summary>
        public Client()
		{
            // Both constructors reach this line through the this() chain, so either one starts
            // with an empty NIC list.
            _nicList = new NICList();
        }

        public Client(string clientID, IApplicationServerCallback callback, PlatformID platformID, Version OSVersion, int computerId, bool isPrimary) 
            : this()
        {
            _clientID = clientID;
            _callback = callback;
            _platformID = platformID;
            _osVersion = OSVersion;
            _computerId = computerId;
            _isPrimary = isPrimary;
        }
        #endregion

        #region Properties

        [DataMember]
        public string ClientID
        {
            get { return _clientID; }
            set { _clientID = value; }
        }

        [XmlIgnore()]
        public IApplicationServerCallback Callback
        {
            get { return _callback; }
            set { _callback = value; }
        }

        [DataMember]
        public NIC ActiveNIC
        {
            get { return _activeNIC; }
            set { _activeNIC = value; }
        }

        [DataMember]
        public PlatformID PlatformID
        {
            get { return _platformID; }
            set { _platformID = value; }
        }

        [DataMember]
        public Version OSVersion
        {
            get { return _osVersion; }
            set 
            { 
                // if the OS version is changed, get rid of the os object
                // so it gets reset the next time it's needed.
                _osVersion = value;
                _os = null;
            }
        }

        [DataMember]
        public int ComputerId
        {
            get { return _computerId; }
            set { _computerId = value; }
        }

        [DataMember]
        public bool IsPrimary
        {
            get { return _isPrimary; }
            set { _isPrimary = value; }
        }
        #endregion

        #region Public Methods

        /// <summary>
        /// Returns null while OSVersion is null. Otherwise the first call builds the object, and
        /// later calls return that same instance until the OSVersion setter clears it.
        /// </summary>
        public OperatingSystem GetOS()
        {
            // if the OS object has not been instantiated, do it now.
            if (_os == null)
            {
                // make sure we have something to pass in.
                if (OSVersion != null)
                {
                    _os = new OperatingSystem(_platformID, OSVersion);
                }
            }

            return _os;
        }

        /// <summary>
        /// True only when three checks pass in order: a heartbeat is found for this client ID, it
        /// is active for heartbeatInterval, and the callback is non-null with its channel, seen as
        /// ICommunicationObject, in the Opened state. A fresh heartbeat with a Faulted or Closed
        /// channel still counts as inactive.
        /// </summary>
        public bool IsActive(int heartbeatInterval)
        {
            Heartbeat heartbeat = HeartbeatManager.Instance().AllHeartbeats[_clientID];
            if (heartbeat == null)
            {
                return false;
            }

            if (heartbeat.IsActive(heartbeatInterval) == false)
            {
                return false;
            }

            if (Callback != null &&
                ((ICommunicationObject)Callback).State == CommunicationState.Opened == true)
            {
                return true;
            }

            return false;
        }

        #endregion Public Methods

        #region Overrides

        public override string ToString()
        {
            System.Text.StringBuilder retVal = new System.Text.StringBuilder();

            retVal.AppendFormat("ClientId={0}\n", this._clientID);

            return retVal.ToString();
        }

        /// <summary>
        /// XORs the ClientID hash with the hash of the OS version string, using 0 for either part
        /// when it is missing. The GetOS call may build and cache the OS object.
        /// </summary>
        public override int GetHashCode()
        {
            int clientHash = ClientID == null ? 0 : ClientID.GetHashCode();
            OperatingSystem os = GetOS();
            int osHash = os == null ? 0 : os.VersionString.GetHashCode();
            return clientHash ^ osHash;
        }

        #endregion Overrides

        #region Operators / Operator Overrides

        /// <summary>
        /// A client whose OSVersion is null and one with a version set are unequal before their IDs
        /// are even compared. With matching IDs, two OS objects must also have equal VersionString
        /// values.
        /// </summary>
        public bool Equals(Client other)
        {
            // one object has an OS and the other doesn't return false
            if ((this.GetOS() == null) != (other.GetOS() == null))
                return false;

            if (string.Compare(this.ClientID, other.ClientID) == 0)
            {
                // if neither object has an OS, skip the os equality check.
                if (this.GetOS() != null && other.GetOS() != null)
                {
                    if (this.GetOS().VersionString.Equals(other.GetOS().VersionString) == false)
                    {
                        return false;
                    }
                }
                return true;
            }

            return false;
        }

        #endregion
    }
}
