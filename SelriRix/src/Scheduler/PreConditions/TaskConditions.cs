using System.Collections;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace SelriRix.Scheduler.PreConditions
{
    /// <summary>
    /// Tasks that must have reached a state today before a task may run: each prerequisite task
    /// ID with the minimum TaskState it needs. Enumerates the prerequisite task IDs.
    /// </summary>
    [DataContract]
    public class TaskConditions : IEnumerable<string>
    {
        [DataMember]
        private Dictionary<string, TaskState> _conditions = new Dictionary<string, TaskState>();

        [DataMember]
        public bool ConditionsEnabled { get; set; }

        public int Count
        {
            get { return Conditions.Count; }
        }

        /// <summary>
        /// Minimum state the prerequisite task must have reached.
        /// </summary>
        public TaskState this[string taskId]
        {
            get { return Conditions[taskId]; }
        }

        public void Add(string taskId, TaskState minimumState)
        {
            Conditions[taskId] = minimumState;
        }

        public bool Remove(string taskId)
        {
            return Conditions.Remove(taskId);
        }

        public IEnumerator<string> GetEnumerator()
        {
            return Conditions.Keys.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        // Not set when read back from XML that lacks the member.
        private Dictionary<string, TaskState> Conditions
        {
            get { return _conditions ?? (_conditions = new Dictionary<string, TaskState>()); }
        }
    }
}
