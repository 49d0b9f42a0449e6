using System;
using System.Runtime.Serialization;

namespace SelriRix.ApplicationService.Share
{
    /// <summary>
    /// A node of the group tree. The root group has GroupID 0 and ParentGroupID -1. Equality covers
    /// every field, so an edited group differs from its stored copy.
    /// </summary>
    [DataContract]
    public class Group : IEquatable<Group>
    {
        public Group()
        {
        }

        #region Properties

        [DataMember]
        public int GroupID { get; set; }

        [DataMember]
        public string GroupName { get; set; }

        [DataMember]
        public int ParentGroupID { get; set; }

        [DataMember]
        public string Description { get; set; }

        [DataMember]
        public bool GenerateStatistics { get; set; }

        #endregion

        #region Overrides

        public bool Equals(Group other)
        {
            return other != null && GroupID == other.GroupID && GroupName == other.GroupName &&
                   ParentGroupID == other.ParentGroupID && Description == other.Description &&
                   GenerateStatistics == other.GenerateStatistics;
        }

        public override bool Equals(object obj)
        {
            return Equals(obj as Group);
        }

        public override int GetHashCode()
        {
            return GroupID ^ (GroupName == null ? 0 : GroupName.GetHashCode()) ^ ParentGroupID.GetHashCode();
        }

        #endregion
    }
}
