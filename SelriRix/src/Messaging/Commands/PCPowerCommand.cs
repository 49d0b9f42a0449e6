/*
 * Carries one PC power action and a Force level as a serializable command and performs it on the
 * local machine. Execute creates a new PowerMangementAPI and passes Force unchanged to the one
 * call that the Type value selects. The constructor leaves the Service target that the base
 * constructor sets.
 */
using System;
using System.Runtime.Serialization;
using SelriRix.Commands.Management.API;
using SelriRix.Commands.Management.Share;
using SelriRix.Share;

namespace SelriRix.Messaging.Commands
{
    /// <summary>
    /// Powers off, shuts down, reboots, logs off, hibernates or puts the PC to sleep through
    /// PowerMangementAPI.
    /// </summary>
    [DataContract]
    public class PCPowerCommand : CommandBase
    {
        public PCPowerCommand() : base(RequestType.PowerMangement)
        {
        }

        [DataMember]
        public PCPowerFunctionTypes Type { get; set; }

        [DataMember]
        public Force Force { get; set; }

        public override void Execute()
        {
            PowerMangementAPI api = new PowerMangementAPI();
            // A Type with no case below is ignored, with no error and no log entry.
            switch (Type)
            {
                case PCPowerFunctionTypes.PowerOff:
                    api.PowerOff(Force);
                    break;
                case PCPowerFunctionTypes.GracefulShutdown:
                    api.Shutdown(Force);
                    break;
                case PCPowerFunctionTypes.Reboot:
                    api.Reboot(Force);
                    break;
                case PCPowerFunctionTypes.Logoff:
                    api.LogOff(Force);
                    break;
                case PCPowerFunctionTypes.Hibernate:
                    api.Hibernate(Force);
                    break;
                case PCPowerFunctionTypes.Wake:
                    // Sleep, from which the PC can be woken
                    api.Suspend(Force);
                    break;
            }
        }

        public override string ToString()
        {
            // The Force suffix is added only when Force is not Force.No, and shows the enum
            // member's name in brackets; with Force.No the text ends at the Type's description.
            return string.Format("{0}: {1}{2}", base.ToString(), Type.GetDescription(), Force != Force.No ? " (" + Force + ")" : string.Empty);
        }
    }
}
