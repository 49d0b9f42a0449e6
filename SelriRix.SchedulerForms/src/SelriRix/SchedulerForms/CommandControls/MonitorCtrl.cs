/*
 * Lets a user pick one monitor function for a MonitorCommands object and keeps the two in step.
 * The constructor fills the combo with each function's description and starts with a new command.
 * The Monitor setter replaces that command and pushes its Type into the combo text, and a
 * selection change parses the combo text back into Type. The control changes the command object it
 * holds, so a caller that assigns Monitor sees the choice on that same object.
 */
namespace SelriRix.SchedulerForms.CommandControls {
    using System;
    using System.ComponentModel;
    using System.Drawing;
    using System.Windows.Forms;
    using SelriRix.Messaging.Commands;
    using SelriRix.Commands.Management.Share;
    using SelriRix.Share;

    public class MonitorCtrl : UserControl {
        MonitorCommands _monitor;
        private GroupBox groupBox1;
        private ComboBox cmbMonitorFunction;
        private Label label1;
        private IContainer components = null;

        public MonitorCtrl() {
            InitializeComponent();
            // Runs after InitializeComponent because it adds items to the combo that call creates.
            InitializeMonitorFunctions();
        }

        public MonitorCommands Monitor {
            set {
                _monitor = value;
                UpdateMonitor();
            }
            get { return _monitor; }
        }

        private void InitializeMonitorFunctions()
        {
            _monitor = new MonitorCommands();

            cmbMonitorFunction.Items.Add(MonitorFunctionTypes.MonitorOn.GetDescription());
            cmbMonitorFunction.Items.Add(MonitorFunctionTypes.MonitorPowerOff.GetDescription());
            cmbMonitorFunction.Items.Add(MonitorFunctionTypes.MonitorLowPower.GetDescription());
            cmbMonitorFunction.Items.Add(MonitorFunctionTypes.MonitorDuplicate.GetDescription());
            cmbMonitorFunction.Items.Add(MonitorFunctionTypes.MonitorExtend.GetDescription());
            cmbMonitorFunction.Items.Add(MonitorFunctionTypes.MonitorInternal.GetDescription());
            cmbMonitorFunction.Items.Add(MonitorFunctionTypes.MonitorExternal.GetDescription());
        }

        private void UpdateMonitor() {
            // Puts the current type's description into the combo text, so the shown choice matches
            // the command just assigned.
            cmbMonitorFunction.Text = _monitor.Type.GetDescription();
        }

        private void cmbMonitorFunction_SelectedIndexChanged(object sender, EventArgs e) {
          // Hands the visible text, a description string, to EnumUtils.Parse and casts the result,
          // so the items must stay the texts GetDescription gives for each value.
          _monitor.Type = (MonitorFunctionTypes)EnumUtils.Parse(typeof(MonitorFunctionTypes), cmbMonitorFunction.Text);
        }

        protected override void Dispose(bool disposing) {
            if (disposing && (components != null)) {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent() {
            this.groupBox1 = new GroupBox();
            this.cmbMonitorFunction = new ComboBox();
            this.label1 = new Label();
            this.groupBox1.SuspendLayout();
            this.SuspendLayout();
            // 
            // groupBox1
            // 
            this.groupBox1.Controls.Add(this.cmbMonitorFunction);
            this.groupBox1.Controls.Add(this.label1);
            this.groupBox1.Location = new Point(3, 3);
            this.groupBox1.Name = "groupBox1";
            this.groupBox1.Size = new Size(263, 64);
            this.groupBox1.TabIndex = 5;
            this.groupBox1.TabStop = false;
            this.groupBox1.Text = "Monitor Power Management";
            // 
            // cmbMonitorFunction
            // 
            this.cmbMonitorFunction.FormattingEnabled = true;
            this.cmbMonitorFunction.Location = new Point(120, 11);
            this.cmbMonitorFunction.Name = "cmbMonitorFunction";
            this.cmbMonitorFunction.Size = new Size(131, 21);
            this.cmbMonitorFunction.TabIndex = 2;
            this.cmbMonitorFunction.SelectedIndexChanged += new EventHandler(this.cmbMonitorFunction_SelectedIndexChanged);
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Location = new Point(6, 14);
            this.label1.Name = "label1";
            this.label1.Size = new Size(89, 13);
            this.label1.TabIndex = 0;
            this.label1.Text = "Monitor Function:";
            // 
            // MonitorCtrl
            // 
            this.AutoScaleDimensions = new SizeF(6F, 13F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.Controls.Add(this.groupBox1);
            this.Name = "MonitorCtrl";
            this.Size = new Size(272, 72);
            this.groupBox1.ResumeLayout(false);
            this.groupBox1.PerformLayout();
            this.ResumeLayout(false);
        }
    }
}
