using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace SelriRix.Share.Scripts
{
    // Class holds a list of script headers
    // Serializable to XML using DataContract
    [DataContract]
    public class ScriptHeaderList : IEnumerable<ScriptHeader>
    {
        // List of ScriptHeaders
        [DataMember]
        SortedDictionary<int, ScriptHeader> _scriptHeaderList = new SortedDictionary<int, ScriptHeader>();

        // default constructor
        public ScriptHeaderList()
        {

        }

        // Check if item exists in list, based on ScriptID
        public bool Contains(int scriptID)
        {
            return _scriptHeaderList.ContainsKey(scriptID);
        }

        // Enumerator
        public IEnumerator<ScriptHeader> GetEnumerator()
        {
            foreach (var item in _scriptHeaderList)
            {
                yield return item.Value;
            }
        }

        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }
}
