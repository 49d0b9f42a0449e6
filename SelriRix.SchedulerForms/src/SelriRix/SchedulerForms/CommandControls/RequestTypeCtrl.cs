/*
 * A Windows Forms user control that lets the user pick a request type from a drop-down list of
 * enum descriptions. The constructor builds the controls and then fills the list. Setting
 * RequestType writes its description into the combo box. A change of selection parses the shown
 * text back into the stored field and raises OnRequestTypeChanged.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using SelriRix.Messaging;
using SelriRix.Share;

namespace SelriRix.SchedulerForms.CommandControls
{   
    public class RequestTypeCtrl : UserControl
    {
        private RequestType _requestType;
        private ComboBox cmbRequestType;
        private GroupBox groupBox1;
        private Label label1;
        private IContainer components = null;

        public RequestTypeCtrl()
        {
            InitializeComponent();
            // Must follow InitializeComponent, which creates the combo box that this fills.
            InitializeRequestTypes();
        }

        public RequestType RequestType
        {
            get { return _requestType; }
            set
            {
                _requestType = value;
                // Because the list uses the DropDownList style, writing Text that matches a listed
                // description changes the selection, so setting this property can also raise
                // OnRequestTypeChanged.
                UpdateRequestType();
            }
        }
        private void InitializeRequestTypes()
        {
            // The request types that carry a description.
            cmbRequestType.Items.Add(EnumUtils.GetDescription(RequestType.PowerMangement));
            cmbRequestType.Items.Add(EnumUtils.GetDescription(RequestType.MonitorMangement));
            cmbRequestType.Items.Add(EnumUtils.GetDescription(RequestType.PowerOn));
            cmbRequestType.Items.Add(EnumUtils.GetDescription(RequestType.RunProgram));
            cmbRequestType.Items.Add(EnumUtils.GetDescription(RequestType.Announcement));
            cmbRequestType.Items.Add(EnumUtils.GetDescription(RequestType.Script));
            cmbRequestType.Items.Add(EnumUtils.GetDescription(RequestType.WakeOnLAN));
            cmbRequestType.Items.Add(EnumUtils.GetDescription(RequestType.WOLListener));
        }

        private void UpdateRequestType()
        {
            cmbRequestType.Text = EnumUtils.GetDescription(_requestType);
        }
        private void cmbRequestType_SelectedIndexChanged(object sender, EventArgs e)
        {
            _requestType = (RequestType)EnumUtils.Parse(typeof(RequestType), cmbRequestType.Text);
            // Copying the delegate to a local first means a handler removed after the null check
            // cannot cause a call on null.
            RequestTypeChanged selectionChanged = OnRequestTypeChanged;
            if (selectionChanged != null)
            {
                selectionChanged(_requestType);
            }
        }

        public event RequestTypeChanged OnRequestTypeChanged;

        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            cmbRequestType = new ComboBox();
            groupBox1 = new GroupBox();
            label1 = new Label();
            groupBox1.SuspendLayout();
            SuspendLayout();
            // 
            // cmbRequestType
            // 
            cmbRequestType.DropDownStyle = ComboBoxStyle.DropDownList;
            cmbRequestType.FormattingEnabled = true;
            cmbRequestType.Location = new Point(98, 19);
            cmbRequestType.Name = "cmbRequestType";
            cmbRequestType.Size = new Size(174, 21);
            cmbRequestType.TabIndex = 0;
            cmbRequestType.SelectedIndexChanged += new EventHandler(cmbRequestType_SelectedIndexChanged);
            // 
            // groupBox1
            // 
            groupBox1.Controls.Add(label1);
            groupBox1.Controls.Add(cmbRequestType);
            groupBox1.Location = new Point(3, 3);
            groupBox1.Name = "groupBox1";
            groupBox1.Size = new Size(278, 54);
            groupBox1.TabIndex = 1;
            groupBox1.TabStop = false;
            groupBox1.Text = "Request Type";
            // 
            // label1
            // 
            label1.AutoSize = true;
            label1.Location = new Point(6, 22);
            label1.Name = "label1";
            label1.Size = new Size(50, 13);
            label1.TabIndex = 1;
            label1.Text = "Request:";
            // 
            // RequestTypeCtrl
            // 
            AutoScaleDimensions = new SizeF(6F, 13F);
            AutoScaleMode = AutoScaleMode.Font;
            Controls.Add(groupBox1);
            Name = "RequestTypeCtrl";
            Size = new Size(284, 61);
            groupBox1.ResumeLayout(false);
            groupBox1.PerformLayout();
            ResumeLayout(false);
        }
    }
}
