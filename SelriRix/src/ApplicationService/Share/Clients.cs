using System;
using System.Collections.Generic;
using System.Net;
using System.Reflection;
using System.Runtime.Serialization;
using System.ServiceModel;
using System.Text;
using log4net;

using SelriRix.Share;

namespace SelriRix.ApplicationService.Share
{
    /// <summary>
    /// The registered clients, keyed by client ID. Callers lock on the instance. Only the clients
    /// travel over WCF; their callbacks are not data members.
    /// </summary>
    [DataContract]
    public class Clients : IEnumerable<Client>
    {
        private static readonly ILog log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        [DataMember]
        Dictionary<string, Client> _clients = new Dictionary<string, Client>();

        public Clients()
        {
        }

        #region Properties

        public int Count
        {
            get { return _clients.Count; }
        }

        /// <summary>
        /// An unknown ID throws KeyNotFoundException.
        /// </summary>
        public Client this[string clientID]
        {
            get { return _clients[clientID]; }
        }

        #endregion

        #region Methods

        public bool Contains(string clientID)
        {
            return _clients.ContainsKey(clientID);
        }

        /// <summary>
        /// Adds the client, or replaces the entry with the same ID.
        /// </summary>
        public void Add(Client client)
        {
            _clients[client.ClientID] = client;
        }

        public void Add(Clients clients)
        {
            foreach (Client client in clients)
            {
                Add(client);
            }
        }

        /// <summary>
        /// Registers a connection: stores the callback, makes the NIC carrying registrationIP the
        /// active NIC and takes the OS details. newClient is true when the ID was not known.
        /// Returns true when a new or changed client needs persisting.
        /// </summary>
        public bool Add(string clientID, IApplicationServerCallback callback, IPAddress registrationIP, NICList nicList,
            PlatformID platformID, Version osVersion, out Client updatedClient, out bool newClient)
        {
            newClient = !_clients.TryGetValue(clientID, out updatedClient);
            bool changed = newClient;

            if (newClient)
            {
                updatedClient = new Client(clientID, callback, platformID, osVersion, 0, false);
                _clients.Add(clientID, updatedClient);
            }
            else
            {
                updatedClient.Callback = callback;
            }

            if (nicList != null)
            {
                foreach (NIC nic in nicList)
                {
                    if (registrationIP.Equals(nic.IPAddress) && !nic.Equals(updatedClient.ActiveNIC))
                    {
                        updatedClient.ActiveNIC = nic;
                        changed = true;
                        break;
                    }
                }
            }

            if (updatedClient.PlatformID != platformID || !Equals(updatedClient.OSVersion, osVersion))
            {
                updatedClient.PlatformID = platformID;
                updatedClient.OSVersion = osVersion;
                changed = true;
            }

            return changed;
        }

        /// <summary>
        /// Adds the same object with no registration logic; used for the admin consoles.
        /// </summary>
        public void AddClientOnly(Client client)
        {
            _clients[client.ClientID] = client;
        }

        public void Remove(string clientID)
        {
            _clients.Remove(clientID);
        }

        /// <summary>
        /// Aborts and drops the callback channel; the client stays in the list.
        /// </summary>
        public void Disconnect(string clientID)
        {
            Client client;
            if (_clients.TryGetValue(clientID, out client) && client.Callback != null)
            {
                try
                {
                    ((ICommunicationObject)client.Callback).Abort();
                }
                catch (Exception ex)
                {
                    log.DebugFormat("Exception aborting callback of {0}: {1}", clientID, ex.Message);
                }
                client.Callback = null;
            }
        }

        /// <summary>
        /// Disconnects every callback whose client has sent no heartbeat within the interval (ms).
        /// </summary>
        public void CleanUp(int interval)
        {
            foreach (Client client in _clients.Values)
            {
                if (client.Callback != null && !client.IsActive(interval))
                {
                    Disconnect(client.ClientID);
                    Console.WriteLine("Disconnected: {0}", client.ClientID);
                    log.InfoFormat("Stale client callback disconnected: {0}", client.ClientID);
                }
            }
        }

        /// <summary>
        /// Copies the editable fields onto the stored clients, keeping their callbacks. Unknown IDs
        /// are skipped.
        /// </summary>
        public void UpdateClient(Clients updated)
        {
            foreach (Client client in updated)
            {
                Client stored;
                if (_clients.TryGetValue(client.ClientID, out stored))
                {
                    stored.ComputerId = client.ComputerId;
                    stored.IsPrimary = client.IsPrimary;
                }
            }
        }

        /// <summary>
        /// The subset with the given IDs; unknown IDs are skipped.
        /// </summary>
        public Clients GetClients(List<string> clientIds)
        {
            Clients clients = new Clients();
            foreach (string clientID in clientIds)
            {
                Client client;
                if (_clients.TryGetValue(clientID, out client))
                {
                    clients.Add(client);
                }
            }
            return clients;
        }

        public List<string> GetActiveClientNames(int heartbeatInterval)
        {
            List<string> names = new List<string>();
            foreach (Client client in _clients.Values)
            {
                if (client.IsActive(heartbeatInterval))
                {
                    names.Add(client.ClientID);
                }
            }
            return names;
        }

        /// <summary>
        /// Deep copy by serialization; the copies have no callbacks.
        /// </summary>
        public Clients Clone()
        {
            Clients to = new Clients();
            Copy.FromByteArray<Clients>(Copy.ConvertToByteArray<Clients>(this), ref to);
            return to;
        }

        public IEnumerator<Client> GetEnumerator()
        {
            return _clients.Values.GetEnumerator();
        }

        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        /// <summary>
        /// One line per client.
        /// </summary>
        public override string ToString()
        {
            StringBuilder retVal = new StringBuilder();
            foreach (Client client in _clients.Values)
            {
                retVal.Append(client.ToString());
            }
            return retVal.ToString();
        }

        #endregion
    }
}
