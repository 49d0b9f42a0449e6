/*
 * Runs a list of PowerShell scripts in order and then signals that the command has ended. Execute
 * walks RunScriptInfoList and looks up each script ID in ScriptSourceList, which has to be set
 * before Execute is called. IDs that are not found are logged and skipped. Each script that is
 * found goes to RunScript with its argument string. RunScript opens a fresh runspace for each
 * script and logs the text results.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Management.Automation;
using System.Management.Automation.Runspaces;
using System.Reflection;
using System.Runtime.Serialization;
using log4net;
using SelriRix.Share.Scripts;

namespace SelriRix.Messaging.Commands
{
    /// <summary>
    /// Runs scripts from ScriptSourceList, in the order of RunScriptInfoList, each with its
    /// arguments, through PowerShell; raises CommandExited when all have ended.
    /// </summary>
    [DataContract]
    public class ScriptCommand : CommandBase
    {
        private static readonly ILog log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        public ScriptCommand() : base(RequestType.Script)
        {
            RunScriptInfoList = new List<RunScriptInfo>();
        }

        [DataMember]
        public List<RunScriptInfo> RunScriptInfoList { get; set; }

        // Scripts by ID, set by the executor before Execute
        public ScriptList ScriptSourceList { get; set; }

        public override void Execute()
        {
            try
            {
                foreach (RunScriptInfo runScriptInfo in RunScriptInfoList)
                {
                    // When ScriptSourceList is null, every lookup yields null, so each entry is
                    // logged and skipped instead of throwing.
                    Script script = ScriptSourceList == null ? null : ScriptSourceList[runScriptInfo.ScriptID];
                    if (script == null)
                    {
                        log.ErrorFormat("ScriptId: {0} is not in the script list", runScriptInfo.ScriptID);
                        continue;
                    }
                    RunScript(script, runScriptInfo.Args);
                }
            }
            finally
            {
                // This sits in finally so that listeners learn the command has ended even if the
                // loop throws.
                OnCommandExited();
            }
        }

        private void RunScript(Script script, string args)
        {
            try
            {
                Runspace runspace = RunspaceFactory.CreateRunspace();
                runspace.Open();
                Pipeline pipeline = runspace.CreatePipeline();
                // Passing true makes PowerShell run the text as a script body instead of resolving
                // it as a command name.
                System.Management.Automation.Runspaces.Command command = new System.Management.Automation.Runspaces.Command(script.ScriptString, true);
                if (args != null && args.Length > 0)
                {
                    // A parameter with no name passes the whole args string as one positional
                    // argument. A null or empty string adds no argument.
                    command.Parameters.Add(new CommandParameter(null, args));
                }
                pipeline.Commands.Add(command);
                // Out-String turns the script's output objects into text, so each result logs as
                // readable output.
                pipeline.Commands.Add("Out-String");

                Collection<PSObject> results = pipeline.Invoke();
                foreach (PSObject result in results)
                {
                    log.InfoFormat("Script {0}: {1}", script.Name, result.ToString());
                }
                runspace.Close();
            }
            catch (Exception e)
            {
                // A failure in one script is logged here, and Execute goes on with the next
                // script.
                log.ErrorFormat("Error running script {0}: {1}", script.Name, e.ToString());
            }
        }

        public override string ToString()
        {
            return string.Format("{0}: {1} script(s)", base.ToString(), RunScriptInfoList == null ? 0 : RunScriptInfoList.Count);
        }
    }
}
