using System;
using System.Runtime.Serialization;

namespace SelriRix.ApplicationService.Share
{
    /// <summary>
    /// A computer model and its power use. Equality covers every field, so an edited computer
    /// differs from its stored copy.
    /// </summary>
    [DataContract]
    public class Computer : IEquatable<Computer>
    {
        public Computer()
        {
        }

        public Computer(int computerId, string description, decimal kWh)
        {
            ComputerId = computerId;
            Description = description;
            this.kWh = kWh;
        }

        #region Properties

        [DataMember]
        public int ComputerId { get; set; }

        /// <summary>
        /// "{manufacturer} {model}" for computers registered by clients.
        /// </summary>
        [DataMember]
        public string Description { get; set; }

        [DataMember]
        public decimal kWh { get; set; }

        #endregion

        #region Overrides

        public bool Equals(Computer other)
        {
            return other != null && ComputerId == other.ComputerId && Description == other.Description && kWh == other.kWh;
        }

        public override bool Equals(object obj)
        {
            return Equals(obj as Computer);
        }

        public override int GetHashCode()
        {
            return ComputerId ^ kWh.GetHashCode();
        }

        #endregion
    }
}
