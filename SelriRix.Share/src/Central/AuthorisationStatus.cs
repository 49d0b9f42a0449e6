using System;
using System.Runtime.Serialization;

namespace SelriRix.Share.Central
{
    // Licence status returned by the central server's Authorise call and passed on to admin clients.
    // Member names form the data contract the central server uses.
    [DataContract]
    public class AuthorisationStatus
    {
        [DataMember]
        public bool Authorised { get; set; }

        // Minutes between authorisation calls
        [DataMember]
        public int AuthorisationInterval { get; set; }

        // Minutes between heartbeats to the central server
        [DataMember]
        public int HeartbeatInterval { get; set; }

        // Failed authorisations allowed before the licence lapses
        [DataMember]
        public int AuthorisationTolerance { get; set; }

        [DataMember]
        public bool EnforceLicense { get; set; }

        [DataMember]
        public int LicensedClients { get; set; }

        [DataMember]
        public string Company { get; set; }

        [DataMember]
        public string Address { get; set; }

        [DataMember]
        public string Country { get; set; }

        [DataMember]
        public bool IsTrial { get; set; }

        [DataMember]
        public DateTime LicenseStart { get; set; }

        [DataMember]
        public DateTime LicenseEnd { get; set; }
    }
}
