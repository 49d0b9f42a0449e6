/*
 * Starts one program with optional arguments on the local machine and blocks the calling thread
 * until it ends, then raises CommandExited with TaskId. A failure to start or wait is logged, not
 * thrown.
 */
using System;
using System.Diagnostics;
using System.Reflection;
using System.Runtime.Serialization;
using log4net;

namespace SelriRix.Messaging.Commands
{
    /// <summary>
    /// Starts a program and waits for it to end, then raises CommandExited. The program belongs to
    /// the user's session, so the desktop client runs it when one is connected.
    /// </summary>
    [DataContract]
    public class RunProgramCommand : CommandBase
    {
        private static readonly ILog log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        public RunProgramCommand() : base(RequestType.RunProgram)
        {
            ExecutionTargetEnum = ExecutionTargetEnum.Auto;
        }

        [DataMember]
        public string Program { get; set; }

        [DataMember]
        public string Arguments { get; set; }

        public override void Execute()
        {
            try
            {
                // A null Arguments becomes an empty string, so the process always gets an argument
                // string.
                ProcessStartInfo startInfo = new ProcessStartInfo(Program, Arguments ?? string.Empty);
                // Without the shell, Program must name an executable that is started directly;
                // documents or links cannot be opened this way.
                startInfo.UseShellExecute = false;
                using (Process process = Process.Start(startInfo))
                {
                    process.WaitForExit();
                    log.DebugFormat("{0} exited with code {1}", Program, process.ExitCode);
                }
            }
            catch (Exception e)
            {
                log.ErrorFormat("Error running {0}: {1}", Program, e.ToString());
            }
            finally
            {
                // In finally, so CommandExited fires even when the program could not start, and a
                // listener cannot tell success from failure by the event alone.
                OnCommandExited();
            }
        }

        public override string ToString()
        {
            // TrimEnd removes the trailing space that is left when Arguments is null or empty.
            return string.Format("{0}: {1} {2}", base.ToString(), Program, Arguments).TrimEnd();
        }
    }
}
