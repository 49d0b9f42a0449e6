using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.Serialization;
using SelriRix.Messaging;
using SelriRix.Scheduler.PreConditions;
using SelriRix.Scheduler.Schedules;
using SelriRix.Scheduler.Triggers;
using SelriRix.Scheduler.XmlConfig;
using SelriRix.Share;
using SelriRix.Share.Network;

namespace SelriRix.Scheduler
{
    /// <summary>
    /// Signatures for handlers that receive one task or a batch of tasks.
    /// The power-on handler receives the chosen wake-up task, or null when no wake-up should stay
    /// scheduled.
    /// </summary>
    public delegate void ScheduledTaskHandler(Task task);

    /// <summary>
    /// Receives every task sharing the next due time so that they are fired together.
    /// </summary>
    public delegate void ScheduledTaskListHandler(List<Task> tasks);

    /// <summary>
    /// Serialized by name; the description text is for display and does not travel with the value.
    /// </summary>
    [DataContract]
    public enum TaskState
    {
        [Description("Waiting for conditions")]
        [EnumMember]
        WaitingForPreConditions,
        [Description("Warning sent")]
        [EnumMember]
        WarningSentToClient,
        [Description("Execution stopped by user")]
        [EnumMember]
        ExecutionStoppedByUser,
        [EnumMember]
        [Description("Execution postponed by user")]
        ExecutionPostponed,
        [Description("Execution started")]
        [EnumMember]
        ExecutionStarted,
        [EnumMember]
        [Description("Execution completed")]
        ExecutionCompleted
    }

    /// <summary>
    /// A command with the schedule that runs it, and the rules checked before it runs. Tasks sort
    /// in due order: next occurrence, then time of day.
    /// </summary>
    [DataContract]
    public class Task : IComparable<Task>
    {
        private static readonly log4net.ILog log = log4net.LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

        public Task()
        {
            this.ID = Guid.NewGuid().ToString();
            this.Enabled = true;
            this.Warning = new TaskWarning();
            this.Conditions = new TaskConditions();
        }

        /// <summary>
        /// Key of the task's state on the desktop service and in pre-conditions.
        /// </summary>
        [DataMember]
        public string ID { get; set; }

        [DataMember]
        public ScheduleBase Schedule { get; set; }

        [DataMember]
        public CommandBase Command { get; set; }

        [DataMember]
        public bool Enabled { get; set; }

        [DataMember]
        public bool HasRun { get; set; }

        /// <summary>
        /// Task from the local schedule file of the desktop service; it is not deployed.
        /// </summary>
        [DataMember]
        public bool IsLocal { get; set; }

        /// <summary>
        /// Only such tasks run on a client flagged primary.
        /// </summary>
        [DataMember]
        public bool PrimaryRun { get; set; }

        /// <summary>
        /// A task for the desktop client is skipped, and counts as completed, when no client is
        /// connected.
        /// </summary>
        [DataMember]
        public bool Skip { get; set; }

        /// <summary>
        /// "Run if not logged in": the task is stopped when a desktop client is connected.
        /// </summary>
        [DataMember]
        public bool RunClientNotRunning { get; set; }

        [DataMember]
        public TaskWarning Warning { get; set; }

        [DataMember]
        public TaskConditions Conditions { get; set; }

        [DataMember]
        public bool ProcessConditionsEnabled { get; set; }

        /// <summary>
        /// Comma-separated names of processes that must not be running.
        /// </summary>
        [DataMember]
        public string ProcessConditions { get; set; }

        /// <summary>
        /// Time of day at which the task runs.
        /// </summary>
        public TimeSpan ScheduledTime
        {
            get { return this.Schedule == null ? TimeSpan.Zero : this.Schedule.TimeOfDay; }
        }

        /// <summary>
        /// Kind of schedule, for display.
        /// </summary>
        public string Trigger
        {
            get { return this.Schedule == null ? "" : this.Schedule.Trigger.GetDescription(); }
        }

        public int CompareTo(Task other)
        {
            if (other == null)
                return 1;
            DateTime next = this.Schedule == null ? DateTime.MaxValue : this.Schedule.NextActiveDateTime;
            DateTime otherNext = other.Schedule == null ? DateTime.MaxValue : other.Schedule.NextActiveDateTime;
            int result = next.CompareTo(otherNext);
            if (result == 0)
                result = this.ScheduledTime.CompareTo(other.ScheduledTime);
            return result;
        }

        /// <summary>
        /// The task as XML, the content of a task (.tml) file.
        /// </summary>
        public string ExportXML()
        {
            return XmlConfigHelper.ToXml(this);
        }

        /// <summary>
        /// Reads a task from ExportXML's form; null when the text is not such a task.
        /// </summary>
        public static Task ImportXML(string xml)
        {
            try
            {
                return XmlConfigHelper.FromXml<Task>(xml);
            }
            catch (Exception ex)
            {
                log.ErrorFormat("Error importing task: {0}", ex.Message);
                return null;
            }
        }

        // Members absent from older XML keep their defaults; the warning and conditions are
        // never null.
        [OnDeserializing]
        private void OnDeserializing(StreamingContext context)
        {
            this.Enabled = true;
            this.Warning = new TaskWarning();
            this.Conditions = new TaskConditions();
        }
    }
}
