using System;
using System.Runtime.Serialization;

namespace SelriRix.Share.Scripts
{
    // Identity and modification date of a central script, used to decide whether to fetch it
    [DataContract]
    public class ScriptHeader
    {
        [DataMember]
        public int ScriptID { get; set; }

        [DataMember]
        public string Name { get; set; }

        [DataMember]
        public DateTime DateModified { get; set; }
    }
}
