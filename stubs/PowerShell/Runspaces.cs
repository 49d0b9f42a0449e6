// Stand-in for System.Management.Automation.Runspaces (Windows PowerShell): a pipeline is handed
// on to the PowerShell global tool pwsh as a script file. The output objects come back as
// PSObjects (their string form), the host output (Write-Host, warnings) goes to the host's UI
// line by line, and error output goes to the UI's WriteErrorLine, or is thrown as a
// RuntimeException when pwsh ends with a failure.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.IO;
using System.Management.Automation.Host;
using System.Text;

namespace System.Management.Automation.Runspaces
{
    public static class RunspaceFactory
    {
        public static Runspace CreateRunspace()
        {
            // A null host makes Invoke drop all host output and error lines, unlike PowerShell,
            // where a runspace created without a host gets a default host.
            return new Runspace(null);
        }

        public static Runspace CreateRunspace(PSHost host)
        {
            return new Runspace(host);
        }
    }

    public enum RunspaceState
    {
        BeforeOpen,
        Opened,
        Closed
    }

    public class Runspace
    {
        internal Runspace(PSHost host)
        {
            Host = host;
            RunspaceState = RunspaceState.BeforeOpen;
        }

        internal PSHost Host { get; private set; }

        public RunspaceState RunspaceState { get; private set; }

        public void Open()
        {
            RunspaceState = RunspaceState.Opened;
        }

        public void Close()
        {
            RunspaceState = RunspaceState.Closed;
        }

        public Pipeline CreatePipeline()
        {
            if (RunspaceState != RunspaceState.Opened)
            {
                throw new InvalidOperationException("The runspace is not open.");
            }
            return new Pipeline(this);
        }
    }

    public class Command
    {
        public Command(string command) : this(command, false)
        {
        }

        public Command(string command, bool isScript)
        {
            CommandText = command;
            IsScript = isScript;
            Parameters = new CommandParameterCollection();
        }

        public string CommandText { get; private set; }
        public bool IsScript { get; private set; }
        public CommandParameterCollection Parameters { get; private set; }

        public override string ToString()
        {
            return CommandText;
        }
    }

    public class CommandParameter
    {
        public CommandParameter(string name) : this(name, null)
        {
        }

        public CommandParameter(string name, object value)
        {
            Name = name;
            Value = value;
        }

        public string Name { get; private set; }
        public object Value { get; private set; }
    }

    public class CommandParameterCollection : Collection<CommandParameter>
    {
    }

    public class CommandCollection : Collection<Command>
    {
        public void Add(string command)
        {
            Add(new Command(command));
        }
    }

    public class Pipeline
    {
        // Separates output objects in the file pwsh writes them to
        private const char ObjectSeparator = '\0';

        private readonly Runspace _runspace;

        internal Pipeline(Runspace runspace)
        {
            _runspace = runspace;
            Commands = new CommandCollection();
        }

        public CommandCollection Commands { get; private set; }

        // Run the commands in pwsh and wait for it to end
        public Collection<PSObject> Invoke()
        {
            string outFile = Path.Combine(Path.GetTempPath(), "sma-" + Guid.NewGuid().ToString("N") + ".out");
            string scriptFile = Path.Combine(Path.GetTempPath(), "sma-" + Guid.NewGuid().ToString("N") + ".ps1");
            PSHost host = _runspace.Host;
            StringBuilder errors = new StringBuilder();
            try
            {
                File.WriteAllText(scriptFile, BuildScript(outFile), new UTF8Encoding(true));

                ProcessStartInfo psi = new ProcessStartInfo(FindPwsh(), "-NoLogo -NoProfile -NonInteractive -File \"" + scriptFile + "\"");
                psi.UseShellExecute = false;
                psi.RedirectStandardOutput = true;
                psi.RedirectStandardError = true;
                psi.RedirectStandardInput = true;
                psi.StandardOutputEncoding = Encoding.UTF8;
                psi.StandardErrorEncoding = Encoding.UTF8;
                psi.EnvironmentVariables["POWERSHELL_TELEMETRY_OPTOUT"] = "1";
                psi.EnvironmentVariables["POWERSHELL_UPDATECHECK"] = "Off";
                psi.EnvironmentVariables["NO_COLOR"] = "1";

                int exitCode;
                using (Process process = new Process())
                {
                    process.StartInfo = psi;
                    process.OutputDataReceived += (s, e) =>
                    {
                        if (e.Data != null && host != null)
                        {
                            host.UI.WriteLine(e.Data);
                        }
                    };
                    process.ErrorDataReceived += (s, e) =>
                    {
                        if (e.Data != null)
                        {
                            lock (errors)
                            {
                                errors.AppendLine(e.Data);
                            }
                        }
                    };
                    process.Start();
                    process.StandardInput.Close();
                    process.BeginOutputReadLine();
                    process.BeginErrorReadLine();
                    process.WaitForExit();
                    exitCode = process.ExitCode;
                }

                string errorText = errors.ToString().TrimEnd();
                if (exitCode != 0 && errorText.Length > 0)
                {
                    throw new RuntimeException(errorText);
                }
                // When pwsh exits with 0, error output reaches the host's WriteErrorLine. In
                // PowerShell, non-terminating errors of an invoked pipeline go to the pipeline's
                // error stream instead.
                if (errorText.Length > 0 && host != null)
                {
                    foreach (string line in errorText.Split('\n'))
                    {
                        host.UI.WriteErrorLine(line.TrimEnd('\r'));
                    }
                }
                if (exitCode != 0 && host != null)
                {
                    // A failing exit with nothing on stderr, such as a script's own exit
                    // statement, reaches the host as SetShouldExit instead of an exception.
                    host.SetShouldExit(exitCode);
                }

                Collection<PSObject> results = new Collection<PSObject>();
                if (File.Exists(outFile))
                {
                    string output = File.ReadAllText(outFile, Encoding.UTF8);
                    string[] objects = output.Split(ObjectSeparator);
                    // The text after the last separator is empty
                    for (int i = 0; i < objects.Length - 1; i++)
                    {
                        // Each PSObject holds only the output object's string form, as written by
                        // the script, unlike PowerShell, where BaseObject is the output object
                        // itself.
                        results.Add(new PSObject(objects[i]));
                    }
                }
                return results;
            }
            finally
            {
                File.Delete(scriptFile);
                File.Delete(outFile);
            }
        }

        // The pipeline as PowerShell text, each output object written to outFile as its string
        private string BuildScript(string outFile)
        {
            List<string> stages = new List<string>();
            foreach (Command command in Commands)
            {
                StringBuilder stage = new StringBuilder();
                stage.Append(command.IsScript ? "& {\n" + command.CommandText + "\n}" : "& " + Quote(command.CommandText));
                foreach (CommandParameter parameter in command.Parameters)
                {
                    if (parameter.Name != null && parameter.Value != null)
                    {
                        // Values reach the command as quoted text, so a typed parameter gets
                        // PowerShell's conversion of that string, not the object the host API
                        // would bind.
                        stage.Append(" -").Append(parameter.Name).Append(' ').Append(Quote(parameter.Value.ToString()));
                    }
                    else if (parameter.Name != null)
                    {
                        // A parameter with only a name is a switch
                        stage.Append(" -").Append(parameter.Name);
                    }
                    else
                    {
                        // A parameter with only a value is passed as one positional value
                        stage.Append(' ').Append(Quote(parameter.Value.ToString()));
                    }
                }
                stages.Add(stage.ToString());
            }

            StringBuilder script = new StringBuilder();
            script.AppendLine("if ($PSStyle) { $PSStyle.OutputRendering = 'PlainText' }");
            script.AppendLine("$__smaOut = [System.IO.StreamWriter]::new(" + Quote(outFile) + ", $false, [System.Text.UTF8Encoding]::new($false))");
            script.AppendLine("try {");
            script.AppendLine(string.Join(" | ", stages) + " | ForEach-Object { $__smaOut.Write([string]$_); $__smaOut.Write([char]0) }");
            // A terminating error ends pwsh with its message alone on stderr
            script.AppendLine("} catch { [Console]::Error.WriteLine($_.Exception.Message); exit 1 } finally { $__smaOut.Close() }");
            return script.ToString();
        }

        private static string Quote(string value)
        {
            return "'" + value.Replace("'", "''") + "'";
        }

        // pwsh from the PowerShell global tool, else from PATH
        private static string FindPwsh()
        {
            string tool = Path.Combine(Environment.GetEnvironmentVariable("HOME") ?? string.Empty, ".dotnet/tools/pwsh");
            return File.Exists(tool) ? tool : "pwsh";
        }
    }
}
