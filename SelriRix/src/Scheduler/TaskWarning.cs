using System;
using System.Runtime.Serialization;

namespace SelriRix.Scheduler
{
    /// <summary>
    /// How the user at the desktop client is warned before a task runs.
    /// </summary>
    [DataContract]
    public class TaskWarning
    {
        /// <summary>
        /// Warn the user first; only done when a desktop client is connected.
        /// </summary>
        [DataMember]
        public bool WarnUser { get; set; }

        [DataMember]
        public string WarningMessage { get; set; }

        /// <summary>
        /// How long the warning stays up before the task runs.
        /// </summary>
        [DataMember]
        public TimeSpan WarnPeriod { get; set; }

        /// <summary>
        /// Speak the warning as well as showing it.
        /// </summary>
        [DataMember]
        public bool VocalWarning { get; set; }
    }
}
