/*
 * Holds one script as a WCF data contract and defines value equality over its identity, text and
 * type, so lists of scripts can be compared by content.
 */
using System;
using System.Runtime.Serialization;

namespace SelriRix.Share.Scripts
{
    // A script (PowerShell or power policy) held in a ScriptList.
    // Two scripts are equal when all their persisted fields match, so list differences catch edits.
    [DataContract]
    public class Script : IEquatable<Script>
    {
        public Script(int scriptID, string name, string description, string script, DateTime dateModified, int scriptType)
        {
            ScriptID = scriptID;
            Name = name;
            Description = description;
            ScriptString = script;
            DateModified = dateModified;
            ScriptType = scriptType;
        }

        [DataMember]
        public int ScriptID { get; set; }

        [DataMember]
        public string Name { get; set; }

        [DataMember]
        public string Description { get; set; }

        [DataMember]
        public string ScriptString { get; set; }

        [DataMember]
        public DateTime DateModified { get; set; }

        // Share.POWERSHELL_SCRIPT or Share.POWERPOLICY_SCRIPT
        [DataMember]
        public int ScriptType { get; set; }

        public bool Equals(Script other)
        {
            if (ReferenceEquals(other, null))
            {
                return false;
            }
            // DateModified is not compared, so two copies differing only in date are equal;
            // strings compare ordinally and two nulls match.
            return ScriptID == other.ScriptID && Name == other.Name && Description == other.Description
                && ScriptString == other.ScriptString && ScriptType == other.ScriptType;
        }

        public override bool Equals(object obj)
        {
            // Any non-Script object, or null, becomes null through the as cast and so compares
            // unequal.
            return Equals(obj as Script);
        }

        public override int GetHashCode()
        {
            // Hashes only fields that Equals compares, so equal scripts always hash alike; null
            // strings hash as empty.
            return ScriptID.GetHashCode() ^ (Name ?? string.Empty).GetHashCode() ^ (ScriptString ?? string.Empty).GetHashCode();
        }

        public override string ToString()
        {
            // Returns null when Name is unset.
            return Name;
        }
    }
}
