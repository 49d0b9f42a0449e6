/*
 * A PowerShell host that sends script UI through a WinformHostUserInterface writing into a
 * supplied RichTextBox. It reports the thread cultures captured when it was created and the same
 * instance id for every host. It records the exit code a script requests without ending anything.
 * Nested prompts are not supported.
 */
using System;
using System.Management.Automation.Host;
using System.Globalization;
using System.Threading;
using System.Windows.Forms;

namespace SelriRix.SchedulerForms.PowerShell
{
    internal class MyHost : PSHost
    {
        private RichTextBox _rtfOutput;
        private int _exitCode;
        /// <summary>
        /// Static, so every MyHost instance reports the same InstanceId.
        /// </summary>
        private static Guid myId = Guid.NewGuid();
        private WinformHostUserInterface myHostUserInterface;

        /// <summary>
        /// Captured from the thread that constructs the host; later culture changes on that thread
        /// are not reflected.
        /// </summary>
        private CultureInfo originalCultureInfo =
            Thread.CurrentThread.CurrentCulture;

        private CultureInfo originalUICultureInfo =
            Thread.CurrentThread.CurrentUICulture;

        public MyHost(RichTextBox rtfOutput)
        {
            _rtfOutput = rtfOutput;
            myHostUserInterface = new WinformHostUserInterface(_rtfOutput);
        }
        public int ExitCode
        {
            get { return _exitCode; }
            set { _exitCode = value; }
        }

        public override CultureInfo CurrentCulture
        {
            get
            {
                return this.originalCultureInfo;
            }
        }

        public override CultureInfo CurrentUICulture
        {
            get
            {
                return this.originalUICultureInfo;
            }
        }

        public override void EnterNestedPrompt()
        {
            // A script that requests a nested prompt gets a NotImplementedException.
            throw new NotImplementedException(
                "The method or operation is not implemented.");
        }

        public override void ExitNestedPrompt()
        {
            throw new NotImplementedException(
                "The method or operation is not implemented.");
        }

        public override Guid InstanceId
        {
            get { return myId; }
        }

        public override string Name
        {
            get { return "MySampleConsoleHostImplementation"; }
        }

        public override void NotifyBeginApplication()
        {
            // Writes to the process console, not to the RichTextBox.
            Console.WriteLine("NotifyBeginApplication");
        }

        public override void NotifyEndApplication()
        {
            Console.WriteLine("NotifyEndApplication");
        }

        public override void SetShouldExit(int exitCode)
        {
            // Only stores the code in ExitCode; the running pipeline is not stopped here.
            this.ExitCode = exitCode;
        }

        public override PSHostUserInterface UI
        {
            get { return myHostUserInterface; }
        }

        public override Version Version
        {
            get { return new Version(1, 0, 0, 0); }
        }
    }
}
