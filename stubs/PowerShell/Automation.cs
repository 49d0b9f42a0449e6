// Stand-in for System.Management.Automation (Windows PowerShell): the object and credential
// types the host API names. PSObject wraps one output object of a script.
using System;

namespace System.Management.Automation
{
    public class PSObject
    {
        public PSObject(object obj)
        {
            BaseObject = obj;
        }

        public object BaseObject { get; private set; }

        public override string ToString()
        {
            return BaseObject == null ? string.Empty : BaseObject.ToString();
        }
    }

    public sealed class PSCredential
    {
    }

    [Flags]
    public enum PSCredentialTypes
    {
    }

    [Flags]
    public enum PSCredentialUIOptions
    {
    }

    public class ProgressRecord
    {
    }

    // A terminating error of a script
    public class RuntimeException : Exception
    {
        public RuntimeException(string message) : base(message)
        {
        }
    }
}

namespace System.Management.Automation.Provider
{
    // Base of PowerShell providers; named so the namespace can be imported
    public abstract class CmdletProvider
    {
    }
}
