namespace SelriRix.SchedulerForms.Controls
{
    partial class ScriptSelectorCtrl
    {
        /// <summary> 
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary> 
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Component Designer generated code

        /// <summary> 
        /// Required method for Designer support - do not modify 
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.Windows.Forms.DataGridViewCellStyle dataGridViewCellStyle1 = new System.Windows.Forms.DataGridViewCellStyle();
            this.mnuRunScript = new System.Windows.Forms.ContextMenuStrip(this.components);
            this.mnuEdit = new System.Windows.Forms.ToolStripMenuItem();
            this.dgvRunScriptList = new SelriRixDataGridView();
            this.mnuRunScript.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.dgvRunScriptList)).BeginInit();
            this.SuspendLayout();
            // 
            // mnuRunScript
            // 
            this.mnuRunScript.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.mnuEdit});
            this.mnuRunScript.Name = "mnuRunScript";
            this.mnuRunScript.Size = new System.Drawing.Size(95, 26);
            // 
            // mnuEdit
            // 
            this.mnuEdit.Name = "mnuEdit";
            this.mnuEdit.Size = new System.Drawing.Size(94, 22);
            this.mnuEdit.Text = "Edit";
            this.mnuEdit.Click += new System.EventHandler(this.mnuEdit_Click);
            // 
            // dgvRunScriptList
            // 
            this.dgvRunScriptList.AllowUserToAddRows = false;
            this.dgvRunScriptList.AllowUserToDeleteRows = false;
            this.dgvRunScriptList.AllowUserToOrderColumns = true;
            this.dgvRunScriptList.AllowUserToResizeRows = false;
            dataGridViewCellStyle1.BackColor = System.Drawing.Color.LightBlue;
            this.dgvRunScriptList.AlternatingRowsDefaultCellStyle = dataGridViewCellStyle1;
            this.dgvRunScriptList.AutoSizeColumnsMode = System.Windows.Forms.DataGridViewAutoSizeColumnsMode.Fill;
            this.dgvRunScriptList.ColumnHeadersHeightSizeMode = System.Windows.Forms.DataGridViewColumnHeadersHeightSizeMode.AutoSize;
            this.dgvRunScriptList.ContextMenuStrip = this.mnuRunScript;
            this.dgvRunScriptList.Dock = System.Windows.Forms.DockStyle.Fill;
            this.dgvRunScriptList.Location = new System.Drawing.Point(0, 0);
            this.dgvRunScriptList.Name = "dgvRunScriptList";
            this.dgvRunScriptList.ReadOnly = true;
            this.dgvRunScriptList.RowHeadersVisible = false;
            this.dgvRunScriptList.SelectionMode = System.Windows.Forms.DataGridViewSelectionMode.FullRowSelect;
            this.dgvRunScriptList.Size = new System.Drawing.Size(323, 219);
            this.dgvRunScriptList.TabIndex = 2;
            // 
            // ScriptSelectorCtrl
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.dgvRunScriptList);
            this.Name = "ScriptSelectorCtrl";
            this.Size = new System.Drawing.Size(323, 219);
            this.mnuRunScript.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.dgvRunScriptList)).EndInit();
            this.ResumeLayout(false);

        }

        #endregion

        private SelriRixDataGridView dgvRunScriptList;
        private System.Windows.Forms.ContextMenuStrip mnuRunScript;
        private System.Windows.Forms.ToolStripMenuItem mnuEdit;
    }
}
