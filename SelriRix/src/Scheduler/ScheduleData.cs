using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using SelriRix.Scheduler.XmlConfig;

namespace SelriRix.Scheduler
{
    /// <summary>
    /// A named schedule: the list of tasks deployed to the groups it is assigned to. Saved as
    /// XML; the ID and description are kept in their own columns and are not read from the XML.
    /// </summary>
    [DataContract]
    public class ScheduleData : IEquatable<ScheduleData>
    {
        public ScheduleData()
            : this("")
        {
        }

        public ScheduleData(string name)
        {
            this.Name = name;
            this.Tasks = new List<Task>();
        }

        [DataMember]
        public int ScheduleID { get; set; }

        [DataMember]
        public string Name { get; set; }

        [DataMember]
        public string Description { get; set; }

        /// <summary>
        /// Set when edited and not yet saved; a modified schedule equals no other.
        /// </summary>
        [DataMember]
        public bool Modified { get; set; }

        [DataMember]
        public List<Task> Tasks { get; private set; }

        /// <summary>
        /// Appends the task; grid rows follow the order of Tasks.
        /// </summary>
        public void AddTask(Task task)
        {
            this.Tasks.Add(task);
        }

        /// <summary>
        /// Replaces the task with the same ID, keeping its place.
        /// </summary>
        public void UpdateTask(Task task)
        {
            int index = this.Tasks.FindIndex(t => t.ID == task.ID);
            if (index >= 0)
                this.Tasks[index] = task;
        }

        /// <summary>
        /// Takes the name and tasks from the XML of GetScheduleDataXML.
        /// </summary>
        public void ParseScheduleDataXML(string xml)
        {
            ScheduleData data = XmlConfigHelper.FromXml<ScheduleData>(xml);
            this.Name = data.Name;
            this.Tasks = data.Tasks ?? new List<Task>();
        }

        public string GetScheduleDataXML()
        {
            return XmlConfigHelper.ToXml(this);
        }

        /// <summary>
        /// Equal to itself, and when both have the same ID and neither is modified, so that a schedule edited in
        /// place counts as both removed and inserted when lists are compared.
        /// </summary>
        public bool Equals(ScheduleData other)
        {
            return ReferenceEquals(this, other)
                || other != null && this.ScheduleID == other.ScheduleID && !this.Modified && !other.Modified;
        }

        public override bool Equals(object obj)
        {
            return Equals(obj as ScheduleData);
        }

        public override int GetHashCode()
        {
            return this.ScheduleID;
        }
    }
}
