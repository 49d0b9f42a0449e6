using System;
using System.Collections.Generic;
using log4net;
using System.Reflection;
using System.Runtime.Serialization;
using System.Linq;

namespace SelriRix.Share.Scripts
{
    // Class holds a list of scripts
    // Serializable to XML using DataContract
    [DataContract]
    public class ScriptList : IEnumerable<Script>, ISeed
    {

        private static readonly ILog log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        // List of Scripts
        [DataMember]
        SortedDictionary<int, Script> _scriptList = new SortedDictionary<int, Script>();

        // default constructor
        public ScriptList()
        {

        }

        // Add script
        public void Add(int scriptID, string name, string description, string script, DateTime dateModified, int scriptType)
        {
            // Failures are logged and swallowed, so callers never get an exception from Add.
            try
            {
                lock (_scriptList)
                {
                    if (_scriptList.ContainsKey(scriptID))
                    {
                        // An existing ID is updated in place, so every holder of that Script
                        // object sees the new values.
                        _scriptList[scriptID].Name = name;
                        _scriptList[scriptID].Description = description;
                        _scriptList[scriptID].ScriptString = script;
                        _scriptList[scriptID].DateModified = dateModified;
                        _scriptList[scriptID].ScriptType = scriptType;
                    }
                    else
                    {
                        Script newScript = new Script(scriptID, name, description, script, dateModified, scriptType);
                        _scriptList.Add(scriptID, newScript);
                    }
                }
            }
            catch (Exception ex)
            {
                log.ErrorFormat("Error adding script to list: {0}", ex.ToString());
            }
        }

        public void Add(Script script)
        {
            // A null script fails on script.ScriptID and ends up only in the log.
            try
            {
                lock (_scriptList)
                {
                    if (_scriptList.ContainsKey(script.ScriptID))
                    {
                        _scriptList[script.ScriptID].Name = script.Name;
                        _scriptList[script.ScriptID].Description = script.Description;
                        _scriptList[script.ScriptID].ScriptString = script.ScriptString;
                        _scriptList[script.ScriptID].DateModified = script.DateModified;
                        _scriptList[script.ScriptID].ScriptType = script.ScriptType;
                    }
                    else
                    {
                        // The caller's own instance is stored, so later changes to it show up in
                        // this list.
                        _scriptList.Add(script.ScriptID, script);
                    }
                }
            }
            catch (Exception ex)
            {
                log.ErrorFormat("Error adding script to list: {0}", ex.ToString());
            }
        }

        // Remove script by scriptID, doesn't throw exception when it doesn't exist
        public void Remove(int scriptID)
        {
            // An unknown ID is a silent no-op. Locked as Add is.
            lock (_scriptList)
            {
                if (_scriptList.ContainsKey(scriptID))
                {
                    _scriptList.Remove(scriptID);
                    Console.WriteLine("ScriptId={0} has been removed", scriptID);
                }
            }
           
        }

        // . return the count of scripts in the collection
        public int Count
        {
            get { return _scriptList.Count; }
        }

        // Can set and get the modified status of a script list
        // This doesn't throw an exception
        [DataMember]
        public bool Modified
        {
            // The flag is a DataMember, so it is written out alongside the scripts.
            get { return _modified; }
            set { _modified = value; }
        }
        private bool _modified = false;
    
        // Get or Set 
        public Script this[int scriptID]
        {
            get
            {                
                // An unknown ID returns null and logs a warning instead of throwing.
                if (_scriptList.ContainsKey(scriptID))
                {
                    return _scriptList[scriptID];
                }
                else
                {
                    log.WarnFormat("ScriptId: {0} was not found", scriptID);
                    return null;
                }
            }
            set
            {
                // This adds or replaces under the given key, which is not checked against
                // value.ScriptID.
                _scriptList[scriptID] = value;
            }
        }

        // Check if item exists in list, based on ScriptID
        public bool Contains(int scriptID)
        {
           
            return _scriptList.ContainsKey(scriptID);
        }

        // Return a list of scripts which exist in given and 'other' list
        public ScriptList Intersection(ScriptList other)
        {
            ScriptList list = new ScriptList();

            // Matching uses EqualityComparer<Script>.Default, so it follows Script's own Equals
            // rather than the dictionary keys, and the result holds the same instances, not
            // copies.
            IEnumerable<Script> items = _scriptList.Values.Intersect(other);

            foreach (var item in items)
            {
                list.Add(item);
            }
            return list;
        }

        // Returns a list of scripts which appear in given list only,
        // does not appear in other list
        public ScriptList Difference(ScriptList other)
        {
            ScriptList list = new ScriptList();

            // This uses the same equality as Intersection, and the result again shares instances
            // with this list.
            IEnumerable<Script> items = _scriptList.Values.Except(other);

            foreach (var item in items)
            {
                list.Add(item);
            }
            return list;
        }

        // Produce the union of a list with another.
        // Return a new list with the union of those items
        // Return this if second in null or empty
        // Return second if this is empty
         public ScriptList UnionScriptList(ScriptList second)
        { // create anew and populate with the union of the 2 lists
          // unique set only is returned
            ScriptList list;
            try
            {
                // The shortcuts return an existing list rather than a copy, and return null when
                // this list is empty and second is null.
                if (this.Count == 0)
                {
                    return second;
                }
                else if (second == null || second.Count == 0)
                {
                    return this;
                }

                list = new ScriptList();
                IEnumerable<Script> items = _scriptList.Values.Union(second);

                foreach (var item in items)
                {
                    // If two distinct objects share a ScriptID, Add copies the later one's fields
                    // onto the instance taken from this list.
                    list.Add(item);
                }

                return list;
            }
            catch (Exception ex)
            {
                log.ErrorFormat("Error returning UNION of ScriptList: {0}", ex.ToString());
                // Callers get null on any failure.
                return null;
            }
        }

        // Clone
        public ScriptList Clone()
        {
            byte[] serializedBytes = Copy.ConvertToByteArray(this);
            ScriptList clonedObject = new ScriptList(); // create an instance of this type
            // FromByteArray takes the target by ref, so the returned object is whatever it leaves
            // there.
            Copy.FromByteArray(serializedBytes, ref clonedObject);
            return clonedObject;
        }

        // Return the maximim ScriptID used - this is used when seeding a new script ID
        public int GetMaxID()
        {
            var maxId = 0;
            // IDs 5 and 1200 give 1200, while IDs 5 and 30, or an empty list, give the floor of
            // 1000.
            foreach (var item in _scriptList)
            {
                if (item.Value.ScriptID > maxId)
                {
                    maxId = item.Value.ScriptID;
                }
            }
            // ensure minimum is client script base id
            if (maxId < Share.CLIENT_SCRIPTID_START)
            {
                maxId = Share.CLIENT_SCRIPTID_START;
            }

            return maxId;
        }

        // Enumerator
        public IEnumerator<Script> GetEnumerator()
        {
            // Scripts come out in ascending ScriptID order, and changing the list during
            // enumeration throws InvalidOperationException.
            foreach (var item in _scriptList)
            {
                yield return item.Value;
            }
        }

        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        public void Clear()
        {
            this._scriptList.Clear();
        }
    }
}
