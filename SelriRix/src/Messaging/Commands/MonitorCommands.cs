/*
 * Carries one monitor action as a serializable command and performs it on the local machine.
 * Execute creates a new MonitorMangementAPI and makes the single call that the Type value selects.
 * The constructor fixes the request type and starts the command with the Auto target.
 */
using System;
using System.Runtime.Serialization;
using SelriRix.Commands.Management.API;
using SelriRix.Commands.Management.Share;
using SelriRix.Share;

namespace SelriRix.Messaging.Commands
{
    /// <summary>
    /// Switches the monitor on, off or to low power, or changes the display topology, through
    /// MonitorMangementAPI. The monitor belongs to the user's session, so the desktop client runs
    /// it when one is connected.
    /// </summary>
    [DataContract]
    public class MonitorCommands : CommandBase
    {
        public MonitorCommands() : base(RequestType.MonitorMangement)
        {
            // Set after the base constructor, which assigns Service, so this replaces that
            // default; the setter is public, so a sender may still change it.
            ExecutionTargetEnum = ExecutionTargetEnum.Auto;
        }

        [DataMember]
        public MonitorFunctionTypes Type { get; set; }

        public override void Execute()
        {
            MonitorMangementAPI api = new MonitorMangementAPI();
            // A Type with no case below falls through and does nothing, with no error and no log
            // entry.
            switch (Type)
            {
                case MonitorFunctionTypes.MonitorOn:
                    api.MonitorOn();
                    break;
                case MonitorFunctionTypes.MonitorPowerOff:
                    api.MonitorOff();
                    break;
                case MonitorFunctionTypes.MonitorLowPower:
                    api.MonitorLowPower();
                    break;
                case MonitorFunctionTypes.MonitorDuplicate:
                    api.Duplicate();
                    break;
                case MonitorFunctionTypes.MonitorExtend:
                    api.Extend();
                    break;
                case MonitorFunctionTypes.MonitorInternal:
                    api.Internal();
                    break;
                case MonitorFunctionTypes.MonitorExternal:
                    api.External();
                    break;
            }
        }

        public override string ToString()
        {
            // base.ToString gives Description when set, otherwise the request's description, and
            // the Type's description follows after ": ".
            return string.Format("{0}: {1}", base.ToString(), Type.GetDescription());
        }
    }
}
