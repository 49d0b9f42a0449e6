/*
 * Runs the PowerShell script in Script, with optional Args, inside a new runspace hosted by
 * MyHost. Results are converted to text and appended to a read-only rich text box. Errors are
 * written in red, and ordinary output in dark grey. AppendMessage can be called from any thread,
 * because it re-posts itself to the UI thread when needed.
 */
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Drawing;
using System.Management.Automation;
using System.Management.Automation.Host;
using System.Management.Automation.Runspaces;
using System.Windows.Forms;
using System.Reflection;

namespace SelriRix.SchedulerForms.PowerShell
{
    public class PowerShellCtrl : UserControl
    {
        #region Constants
        /// <summary>
        /// <see cref="log4net.ILog"/> instance used to log entries.
        /// </summary>
        private static readonly log4net.ILog log = log4net.LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
        #endregion
        #region Public methods
        /// <summary>
        /// Runs synchronously on the calling thread. Each call creates a new host and runspace, and
        /// the finally block closes the runspace even when the script fails.
        /// </summary>
        public void RunScript()
        {
            Runspace runspace = null;
            try
            {
                _myHost = new MyHost(rtfOutput);
                runspace = RunspaceFactory.CreateRunspace(_myHost);
                runspace.Open();
                Pipeline pipeline = runspace.CreatePipeline();
                // The second argument marks Script as script text to run, not as the name of a
                // command.
                Command myCommand = new Command(Script, true);
                if (Args != null && Args.Length > 0)
                {
                    // A parameter with a null name is positional, so the whole Args string is
                    // passed as one argument value; "a b" arrives as a single string.
                    CommandParameter argsParam = new CommandParameter(null, Args);
                    myCommand.Parameters.Add(argsParam);
                }
                pipeline.Commands.Add(myCommand);
                // Out-String formats the script's output objects as display text, so each result's
                // ToString is what the console would show.
                pipeline.Commands.Add("Out-String");

                Collection<PSObject> results = pipeline.Invoke();

                foreach (PSObject result in results)
                {
                    AppendMessage(Color.DarkGray, Color.Black, result.ToString());
                }
            }
            catch (Exception e)
            {
                // Only the exception message is shown; it is appended in red to the same box.
                AppendMessage(Color.Red, Color.Black, e.Message);
            }
            finally
            {
                if (runspace != null)
                {
                    runspace.Close();
                }
            }
        }
        public void AppendMessage(Color foregroundColor, Color backgroundColor, string message)
        {
            // Off the UI thread, the call is queued with the same arguments back to this method
            // through _amDelegate, and it returns without waiting. Only these queued messages are
            // logged at Debug level.
            if (rtfOutput.InvokeRequired)
            {
                log.Debug(message);
                rtfOutput.BeginInvoke(_amDelegate, new object[] { foregroundColor, backgroundColor, message });
            }
            else
            {
                // Setting the selection colour on an empty selection at the end before AppendText
                // colours only the newly appended text.
                rtfOutput.Select(rtfOutput.TextLength, 0);
                rtfOutput.SelectionColor = foregroundColor;
                rtfOutput.SelectionBackColor = backgroundColor;
                rtfOutput.AppendText(message);
            }
        }
        #endregion

        #region Private members
        /// <summary>
        /// Points at AppendMessage; it is created in the constructor and used for the BeginInvoke
        /// re-post.
        /// </summary>
        private AppendMessageDelegate _amDelegate;
        /// <summary>
        /// Replaced by a new host on each RunScript call.
        /// </summary>
        private MyHost _myHost;
        private System.Windows.Forms.RichTextBox rtfOutput;
        private System.ComponentModel.IContainer components = null;
        #endregion
        #region Nested types
        private delegate void AppendMessageDelegate(Color foregroundColor, Color backgroundColor, string message);
        #endregion

        #region Properties
        public string Script
        {
            get { return _script; }
            set { _script = value; }
        }
        private string _script;
        public string Args
        {
            get { return _args; }
            set { _args = value; }
        }
        private string _args;
        #endregion

        public PowerShellCtrl()
        {
            InitializeComponent();
            _amDelegate = new AppendMessageDelegate(AppendMessage);
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Component Designer generated code
        private void InitializeComponent()
        {
            this.rtfOutput = new System.Windows.Forms.RichTextBox();
            this.SuspendLayout();
            // 
            // rtfOutput
            // 
            this.rtfOutput.BackColor = System.Drawing.SystemColors.WindowText;
            this.rtfOutput.Dock = System.Windows.Forms.DockStyle.Fill;
            this.rtfOutput.Font = new System.Drawing.Font("Courier New", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.rtfOutput.Location = new System.Drawing.Point(0, 0);
            this.rtfOutput.Name = "rtfOutput";
            this.rtfOutput.ReadOnly = true;
            this.rtfOutput.Size = new System.Drawing.Size(360, 233);
            this.rtfOutput.TabIndex = 0;
            this.rtfOutput.Text = "";
            // 
            // PowerShellCtrl
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.rtfOutput);
            this.Name = "PowerShellCtrl";
            this.Size = new System.Drawing.Size(360, 233);
            this.ResumeLayout(false);
        }
        #endregion
    }
}
