using System;
using System.Management.Automation.Host;
using System.Windows.Forms;

namespace SelriRix.SchedulerForms.PowerShell
{
    /// <summary>
    /// Raw console settings of the host; the output box stands in for the console window.
    /// </summary>
    internal class MyRawUserInterface : PSHostRawUserInterface
    {
        private RichTextBox _rtfOutput;
        private ConsoleColor _foregroundColor = ConsoleColor.Gray;
        private ConsoleColor _backgroundColor = ConsoleColor.Black;

        public MyRawUserInterface(RichTextBox rtfOutput)
        {
            _rtfOutput = rtfOutput;
        }

        public override ConsoleColor ForegroundColor
        {
            get { return _foregroundColor; }
            set { _foregroundColor = value; }
        }

        public override ConsoleColor BackgroundColor
        {
            get { return _backgroundColor; }
            set { _backgroundColor = value; }
        }

        /// <summary>
        /// The title of the form that holds the output box.
        /// </summary>
        public override string WindowTitle
        {
            get
            {
                Form form = _rtfOutput.FindForm();
                return form == null ? string.Empty : form.Text;
            }
            set
            {
                Form form = _rtfOutput.FindForm();
                if (form != null)
                {
                    form.Text = value;
                }
            }
        }
    }
}
