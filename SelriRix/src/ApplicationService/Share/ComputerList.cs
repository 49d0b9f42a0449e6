using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;

namespace SelriRix.ApplicationService.Share
{
    /// <summary>
    /// The computers keyed by ComputerId; ID 0 is the "Default" computer. Adding or removing sets
    /// Modified; loaders reset it.
    /// </summary>
    [DataContract]
    public class ComputerList : IEnumerable<Computer>, SelriRix.Share.ISeed
    {
        [DataMember]
        SortedDictionary<int, Computer> _computerList = new SortedDictionary<int, Computer>();

        private bool _modified = false;

        public ComputerList()
        {
        }

        #region Properties

        [DataMember]
        public bool Modified
        {
            get { return _modified; }
            set { _modified = value; }
        }

        public int Count
        {
            get { return _computerList.Count; }
        }

        /// <summary>
        /// By ID, not position. An unknown ID throws KeyNotFoundException.
        /// </summary>
        public Computer this[int computerId]
        {
            get { return _computerList[computerId]; }
        }

        #endregion

        #region Methods

        public void Add(int computerId, string description, decimal kWh)
        {
            Add(new Computer(computerId, description, kWh));
        }

        /// <summary>
        /// Adds the computer, or replaces the one with the same ID.
        /// </summary>
        public void Add(Computer computer)
        {
            _computerList[computer.ComputerId] = computer;
            _modified = true;
        }

        public void Remove(int computerId)
        {
            if (_computerList.Remove(computerId))
            {
                _modified = true;
            }
        }

        public bool ContainsDescription(string description)
        {
            return _computerList.Values.Any(c => c.Description == description);
        }

        /// <summary>
        /// The ID of the first computer with this description, or 0 (the default computer).
        /// </summary>
        public int GetComputerId(string description)
        {
            Computer computer = _computerList.Values.FirstOrDefault(c => c.Description == description);
            return computer == null ? 0 : computer.ComputerId;
        }

        /// <summary>
        /// The highest ComputerId, or 0 for an empty list.
        /// </summary>
        public int GetMaxID()
        {
            return _computerList.Count == 0 ? 0 : _computerList.Keys.Max();
        }

        // Computers of this list with no equal computer (all fields) in other
        public ComputerList Difference(ComputerList other)
        {
            ComputerList list = new ComputerList();
            foreach (Computer computer in _computerList.Values.Except(other))
            {
                list.Add(computer);
            }
            return list;
        }

        public IEnumerator<Computer> GetEnumerator()
        {
            return _computerList.Values.GetEnumerator();
        }

        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        #endregion
    }
}
