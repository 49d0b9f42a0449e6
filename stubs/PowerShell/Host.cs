// Stand-in for System.Management.Automation.Host (Windows PowerShell host API): the abstract host
// classes a program derives from to receive a script's host output.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;
using System.Security;

namespace System.Management.Automation.Host
{
    public abstract class PSHost
    {
        public abstract CultureInfo CurrentCulture { get; }
        public abstract CultureInfo CurrentUICulture { get; }
        public abstract Guid InstanceId { get; }
        public abstract string Name { get; }
        public abstract PSHostUserInterface UI { get; }
        public abstract Version Version { get; }
        public abstract void EnterNestedPrompt();
        public abstract void ExitNestedPrompt();
        public abstract void NotifyBeginApplication();
        public abstract void NotifyEndApplication();
        public abstract void SetShouldExit(int exitCode);
    }

    public abstract class PSHostUserInterface
    {
        public abstract PSHostRawUserInterface RawUI { get; }
        public abstract Dictionary<string, PSObject> Prompt(string caption, string message, Collection<FieldDescription> descriptions);
        public abstract int PromptForChoice(string caption, string message, Collection<ChoiceDescription> choices, int defaultChoice);
        public abstract PSCredential PromptForCredential(string caption, string message, string userName, string targetName);
        public abstract PSCredential PromptForCredential(string caption, string message, string userName, string targetName, PSCredentialTypes allowedCredentialTypes, PSCredentialUIOptions options);
        public abstract string ReadLine();
        public abstract SecureString ReadLineAsSecureString();
        public abstract void Write(string value);
        public abstract void Write(ConsoleColor foregroundColor, ConsoleColor backgroundColor, string value);
        public abstract void WriteDebugLine(string message);
        public abstract void WriteErrorLine(string value);
        public virtual void WriteLine()
        {
            WriteLine(string.Empty);
        }
        public abstract void WriteLine(string value);
        public virtual void WriteLine(ConsoleColor foregroundColor, ConsoleColor backgroundColor, string value)
        {
            Write(foregroundColor, backgroundColor, value + "\n");
        }
        public abstract void WriteProgress(long sourceId, ProgressRecord record);
        public abstract void WriteVerboseLine(string message);
        public abstract void WriteWarningLine(string message);
    }

    // Console window properties of the host
    public abstract class PSHostRawUserInterface
    {
        /// <summary>
        /// Only these three members are declared. The real PSHostRawUserInterface also makes a host
        /// implement buffer, cursor, window size and key-reading members.
        /// </summary>
        public abstract ConsoleColor ForegroundColor { get; set; }
        public abstract ConsoleColor BackgroundColor { get; set; }
        public abstract string WindowTitle { get; set; }
    }

    /// <summary>
    /// Both classes here have only a parameterless constructor and no members. The real ones take a
    /// name or label when constructed.
    /// </summary>
    public class FieldDescription
    {
    }

    public class ChoiceDescription
    {
    }
}
