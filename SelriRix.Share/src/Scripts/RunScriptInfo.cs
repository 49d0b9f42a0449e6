using System;
using System.Runtime.Serialization;

namespace SelriRix.Share.Scripts
{
    // A script chosen to run, by ScriptID, with its arguments
    [DataContract]
    public class RunScriptInfo
    {
        public RunScriptInfo()
        {
        }

        [DataMember]
        public int ScriptID { get; set; }

        [DataMember]
        public string Args { get; set; }
    }
}
