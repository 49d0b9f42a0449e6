/*
 * Routes PowerShell host output into a Windows Forms RichTextBox. Each Write and Write*Line
 * override formats its text and passes it to AppendMessage, which appends it in colour. When
 * AppendMessage is called off the control's thread, it re-posts itself there with BeginInvoke.
 * Debug, error, verbose, warning and plain output are all drawn gray on an empty background and
 * differ only in their prefix and trailing newline. The prompt and ReadLine members throw
 * NotSupportedException, so any script that asks for input fails, and progress records are
 * dropped.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Management.Automation;
using System.Management.Automation.Host;
using System.Security;
using System.Windows.Forms;
using System.Drawing;
using System.Diagnostics;
using System.Security.Principal;
using System.Security.AccessControl;
using System.Management.Automation.Runspaces;
using System.Net.Mail;
using System.Net.NetworkInformation;
using System.Security.Cryptography;
using System.Management.Automation.Provider;
using System.Reflection;
using System.Timers;
using System.CodeDom.Compiler;
using Microsoft.CSharp;
using log4net;
using SelriRix.Share;
namespace SelriRix.SchedulerForms.PowerShell {
    public class WinformHostUserInterface : PSHostUserInterface
    {
        private RichTextBox _rtfOutput;
        private MyRawUserInterface myRawUi;

        private delegate void AppendMessageDelegate(Color foregroundColor, Color backgroundColor, string message);
        /// <summary>
        /// Built once in the constructor so that BeginInvoke can call AppendMessage again on the UI
        /// thread with the same three arguments.
        /// </summary>
        private AppendMessageDelegate _amDelegate;

        private static readonly ILog log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        public WinformHostUserInterface(RichTextBox rtfOutput)
        {
            _rtfOutput = rtfOutput;

            // Wraps the same RichTextBox as the text output; RawUI returns this single instance
            // every time.
            myRawUi = new MyRawUserInterface(_rtfOutput);
            _amDelegate = new AppendMessageDelegate(AppendMessage);
        }

        public override Dictionary<string, PSObject> Prompt(string caption, string message, Collection<FieldDescription> descriptions)
        {
            throw new NotSupportedException("The method or operation is not implemented.");
        }

        public override int PromptForChoice(string caption, string message, Collection<ChoiceDescription> choices, int defaultChoice)
        {
            throw new NotSupportedException("The method or operation is not implemented.");
        }

        public override PSCredential PromptForCredential(string caption, string message, string userName, string targetName)
        {
            throw new NotSupportedException("The method or operation is not implemented.");
        }

        public override PSCredential PromptForCredential(string caption, string message, string userName, string targetName, PSCredentialTypes allowedCredentialTypes, PSCredentialUIOptions options)
        {
            throw new NotSupportedException("The method or operation is not implemented.");
        }

        public override PSHostRawUserInterface RawUI
        {
            get { return myRawUi; }
        }

        public override string ReadLine()
        {
            throw new NotSupportedException("The method or operation is not implemented.");
        }

        public override SecureString ReadLineAsSecureString()
        {
            throw new NotSupportedException("The method or operation is not implemented.");
        }

        public override void Write(string value)
        {
            // No newline is added, so the next write continues on the same line.
            AppendMessage(Color.Gray, Color.Empty, value);
        }

        public override void Write(ConsoleColor foregroundColor, ConsoleColor backgroundColor, string value)
        {
            // Formatting through "{0}" turns a null value into an empty string before it reaches
            // AppendText.
            AppendMessage(PowerShellHelpers.ConvertColor(foregroundColor), PowerShellHelpers.ConvertColor(backgroundColor), string.Format("{0}", value));
        }

        public override void WriteDebugLine(string message)
        {
            // The prefix and the trailing newline give each debug message its own labelled line,
            // for example "DEBUG: x\n".
            AppendMessage(Color.Gray, Color.Empty, string.Format("DEBUG: {0}\n", message));
        }

        public override void WriteErrorLine(string value)
        {
            AppendMessage(Color.Gray, Color.Empty, string.Format("ERROR: {0}\n", value));
        }

        public override void WriteLine()
        {
            AppendMessage(Color.Gray, Color.Empty, "\n");
        }

        public override void WriteLine(string value)
        {
            // The other line writers end with the same "\n", so consecutive calls stack as
            // separate lines in the box.
            AppendMessage(Color.Gray, Color.Empty, string.Format("{0}\n", value));
        }

        public override void WriteLine(ConsoleColor foregroundColor, ConsoleColor backgroundColor, string value)
        {
            AppendMessage(PowerShellHelpers.ConvertColor(foregroundColor), PowerShellHelpers.ConvertColor(backgroundColor), string.Format("{0}\n", value));
        }

        /// <summary>
        /// Progress records are ignored, so no progress display appears in the form.
        /// </summary>
        public override void WriteProgress(long sourceId, ProgressRecord record)
        {
        }

        public override void WriteVerboseLine(string message)
        {
            AppendMessage(Color.Gray, Color.Empty, string.Format("VERBOSE: {0}\n", message));
        }

        public override void WriteWarningLine(string message)
        {
            AppendMessage(Color.Gray, Color.Empty, string.Format("WARNING: {0}\n", message));
        }

        private void AppendMessage(Color foregroundColor, Color backgroundColor, string message)
        {
            // Script output usually arrives on the pipeline thread, and touching the control from
            // that thread is not allowed, so such calls are marshalled.
            if (_rtfOutput.InvokeRequired)
            {
                // Only messages that arrive from another thread are logged; those already on the
                // UI thread go straight to the box.
                log.Debug(message);
                // BeginInvoke queues the append and returns at once, so the calling thread does
                // not wait for the UI to draw the text.
                _rtfOutput.BeginInvoke(_amDelegate, foregroundColor, backgroundColor, message);
            }
            else
            {
                // The colours are set on an empty selection at the end before AppendText, so the
                // appended text takes them and text the user selected keeps its colours. Setting
                // them after appending would leave this message in the previous colours.
                _rtfOutput.Select(_rtfOutput.TextLength, 0);
                _rtfOutput.SelectionColor = foregroundColor;
                _rtfOutput.SelectionBackColor = backgroundColor;
                _rtfOutput.AppendText(message);
            }        
        }
    }
}
