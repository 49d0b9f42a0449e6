namespace SelriRix.SchedulerForms.Controls
{
    partial class ScriptListCtrl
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
            System.Windows.Forms.DataGridViewCellStyle dataGridViewCellStyle1 = new System.Windows.Forms.DataGridViewCellStyle();
            this.dgvScriptList = new SelriRixDataGridView();
            ((System.ComponentModel.ISupportInitialize)(this.dgvScriptList)).BeginInit();
            this.SuspendLayout();
            // 
            // dgvScriptList
            // 
            this.dgvScriptList.AllowUserToAddRows = false;
            this.dgvScriptList.AllowUserToDeleteRows = false;
            this.dgvScriptList.AllowUserToOrderColumns = true;
            this.dgvScriptList.AllowUserToResizeRows = false;
            dataGridViewCellStyle1.BackColor = System.Drawing.Color.LightBlue;
            this.dgvScriptList.AlternatingRowsDefaultCellStyle = dataGridViewCellStyle1;
            this.dgvScriptList.AutoSizeColumnsMode = System.Windows.Forms.DataGridViewAutoSizeColumnsMode.Fill;
            this.dgvScriptList.ColumnHeadersHeightSizeMode = System.Windows.Forms.DataGridViewColumnHeadersHeightSizeMode.AutoSize;
            this.dgvScriptList.Dock = System.Windows.Forms.DockStyle.Fill;
            this.dgvScriptList.Location = new System.Drawing.Point(0, 0);
            this.dgvScriptList.Name = "dgvScriptList";
            this.dgvScriptList.ReadOnly = true;
            this.dgvScriptList.RowHeadersVisible = false;
            this.dgvScriptList.SelectionMode = System.Windows.Forms.DataGridViewSelectionMode.FullRowSelect;
            this.dgvScriptList.Size = new System.Drawing.Size(240, 386);
            this.dgvScriptList.TabIndex = 3;
            // 
            // ScriptListCtrl
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.dgvScriptList);
            this.Name = "ScriptListCtrl";
            this.Size = new System.Drawing.Size(240, 386);
            ((System.ComponentModel.ISupportInitialize)(this.dgvScriptList)).EndInit();
            this.ResumeLayout(false);

        }

        #endregion

        private SelriRixDataGridView dgvScriptList;
    }
}
