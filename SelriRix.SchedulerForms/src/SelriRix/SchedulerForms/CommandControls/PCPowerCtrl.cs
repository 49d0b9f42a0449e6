/*
 * Edits a PCPowerCommand through a combo of power function descriptions and a Force check box. The
 * constructor builds the controls, then starts with a new command. Assigning Power replaces it and
 * copies its Type and Force into the controls. The controls' change handlers write each edit
 * straight back to the held command, which callers read through Power.
 */
namespace SelriRix.SchedulerForms.CommandControls {
    using System;
    using System.ComponentModel;
    using System.Drawing;
    using System.Windows.Forms;
    using SelriRix.Messaging.Commands;
    using SelriRix.Commands.Management.Share;
    using SelriRix.Share;

    public class PCPowerCtrl : UserControl {
        PCPowerCommand _power;
        private Label label1;
        private ComboBox cmbPowerFunction;
        private CheckBox cbForce;
        private GroupBox groupBox1;
        private IContainer components = null;

        public PCPowerCtrl() {
            InitializeComponent();
            // Needs the combo that InitializeComponent creates, so it must come second.
            InitializePowerFunctions();
        }

        public PCPowerCommand Power {
            set {
                _power = value;
                UpdatePower();
            }
            get { return _power; }
        }

        private void InitializePowerFunctions()
        {
            _power = new PCPowerCommand();

            cmbPowerFunction.Items.Add(PCPowerFunctionTypes.PowerOff.GetDescription());
            cmbPowerFunction.Items.Add(PCPowerFunctionTypes.Wake.GetDescription());
            cmbPowerFunction.Items.Add(PCPowerFunctionTypes.GracefulShutdown.GetDescription());
            cmbPowerFunction.Items.Add(PCPowerFunctionTypes.Reboot.GetDescription());
            cmbPowerFunction.Items.Add(PCPowerFunctionTypes.Logoff.GetDescription());
            cmbPowerFunction.Items.Add(PCPowerFunctionTypes.Hibernate.GetDescription());
        }

        private void UpdatePower() {

            cmbPowerFunction.Text = _power.Type.GetDescription();
            // Changing Checked raises CheckedChanged, whose handler writes the same Force value
            // back, so loading a command does not alter it.
            cbForce.Checked = (_power.Force == Force.Yes) ? true : false;
        }

        private void cmbPowerFunction_SelectedValueChanged(object sender, EventArgs e) {
         // The combo text is a description string; it is turned back into a PCPowerFunctionTypes
         // value through EnumUtils.Parse, so the items must stay the texts GetDescription gives.
         _power.Type = (PCPowerFunctionTypes)EnumUtils.Parse(typeof(PCPowerFunctionTypes), cmbPowerFunction.Text);
        }

        private void cbForce_CheckedChanged(object sender, EventArgs e) {
                // Only Force.Yes shows as checked in UpdatePower; unchecking stores Force.No.
                _power.Force = (this.cbForce.Checked) ? Force.Yes : Force.No;
            }

        protected override void Dispose(bool disposing) {
            if (disposing && (components != null)) {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent() {
            this.label1 = new Label();
            this.cmbPowerFunction = new ComboBox();
            this.cbForce = new CheckBox();
            this.groupBox1 = new GroupBox();
            this.groupBox1.SuspendLayout();
            this.SuspendLayout();
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Location = new Point(6, 19);
            this.label1.Name = "label1";
            this.label1.Size = new Size(84, 13);
            this.label1.TabIndex = 0;
            this.label1.Text = "Power Function:";
            // 
            // cmbPowerFunction
            // 
            this.cmbPowerFunction.FormattingEnabled = true;
            this.cmbPowerFunction.Location = new Point(152, 19);
            this.cmbPowerFunction.Name = "cmbPowerFunction";
            this.cmbPowerFunction.Size = new Size(131, 21);
            this.cmbPowerFunction.TabIndex = 2;
            this.cmbPowerFunction.SelectedValueChanged += new EventHandler(this.cmbPowerFunction_SelectedValueChanged);
            // 
            // cbForce
            // 
            this.cbForce.AutoSize = true;
            this.cbForce.Location = new Point(230, 41);
            this.cbForce.Name = "cbForce";
            this.cbForce.RightToLeft = RightToLeft.No;
            this.cbForce.Size = new Size(53, 17);
            this.cbForce.TabIndex = 3;
            this.cbForce.Text = "Force";
            this.cbForce.UseVisualStyleBackColor = true;
            this.cbForce.CheckedChanged += new EventHandler(this.cbForce_CheckedChanged);
            // 
            // groupBox1
            // 
            this.groupBox1.Controls.Add(this.cmbPowerFunction);
            this.groupBox1.Controls.Add(this.cbForce);
            this.groupBox1.Controls.Add(this.label1);
            this.groupBox1.Location = new Point(0, 3);
            this.groupBox1.Name = "groupBox1";
            this.groupBox1.Size = new Size(289, 64);
            this.groupBox1.TabIndex = 4;
            this.groupBox1.TabStop = false;
            this.groupBox1.Text = "PC Power Management";
            // 
            // PCPowerCtrl
            // 
            this.AutoScaleDimensions = new SizeF(6F, 13F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.Controls.Add(this.groupBox1);
            this.Name = "PCPowerCtrl";
            this.Size = new Size(292, 70);
            this.groupBox1.ResumeLayout(false);
            this.groupBox1.PerformLayout();
            this.ResumeLayout(false);
        }
    }
}
