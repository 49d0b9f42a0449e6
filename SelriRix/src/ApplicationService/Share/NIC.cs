/*
 * Describes one adapter address for transfer. The three addresses are held as strings in data
 * members, and the IPAddress properties convert on every get and set, so a null or empty string
 * reads back as null. MAC and Type are plain strings. Equality compares all five stored values,
 * while the hash uses only the IPv4 string. NICList gives the collection its own data contract.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Runtime.Serialization;

namespace SelriRix.ApplicationService.Share
{
    /// <summary>
    /// One network adapter address of a client. The addresses travel as text, so the contract does
    /// not depend on the runtime's private IPAddress fields.
    /// </summary>
    [DataContract]
    public class NIC : IEquatable<NIC>
    {
        [DataMember(Name = "IPAddress")]
        private string _ipAddress;
        [DataMember(Name = "SubnetMask")]
        private string _subnetMask;
        [DataMember(Name = "IPv6")]
        private string _ipv6;

        public NIC()
        {
        }

        #region Properties

        public IPAddress IPAddress
        {
            // Parses on every read, so each get returns a new IPAddress; a stored string that
            // IPAddress.Parse cannot read throws FormatException here rather than during
            // deserialization.
            get { return Parse(_ipAddress); }
            set { _ipAddress = value == null ? null : value.ToString(); }
        }

        public IPAddress SubnetMask
        {
            get { return Parse(_subnetMask); }
            set { _subnetMask = value == null ? null : value.ToString(); }
        }

        /// <summary>
        /// Null when the adapter has no IPv6 address.
        /// </summary>
        public IPAddress IPv6
        {
            get { return Parse(_ipv6); }
            set { _ipv6 = value == null ? null : value.ToString(); }
        }

        [DataMember]
        public string MAC { get; set; }

        [DataMember]
        public string Type { get; set; }

        #endregion

        private static IPAddress Parse(string address)
        {
            return string.IsNullOrEmpty(address) ? null : IPAddress.Parse(address);
        }

        public bool Equals(NIC other)
        {
            // Addresses are compared as their stored text, so two different spellings of the same
            // address count as different NICs.
            return other != null && _ipAddress == other._ipAddress && _subnetMask == other._subnetMask &&
                   _ipv6 == other._ipv6 && MAC == other.MAC && Type == other.Type;
        }

        public override bool Equals(object obj)
        {
            return Equals(obj as NIC);
        }

        public override int GetHashCode()
        {
            // Hashing only the IPv4 text keeps equal NICs hashing alike, because Equals requires
            // that text to match.
            return _ipAddress == null ? 0 : _ipAddress.GetHashCode();
        }
    }

    [CollectionDataContract]
    public class NICList : List<NIC>
    {
    }
}
