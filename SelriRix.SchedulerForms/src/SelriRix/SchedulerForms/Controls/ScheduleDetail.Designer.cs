namespace SelriRix.SchedulerForms.Controls
{
    partial class ScheduleDetail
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
        /// Required method for Designer support.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(ScheduleDetail));
            this.contextMenu = new System.Windows.Forms.ContextMenuStrip(this.components);
            this.mnuAddScheduleTask = new System.Windows.Forms.ToolStripMenuItem();
            this.mnuAddOneTimeTask = new System.Windows.Forms.ToolStripMenuItem();
            this.mnuAddDailyTask = new System.Windows.Forms.ToolStripMenuItem();
            this.mnuAddWeeklyTask = new System.Windows.Forms.ToolStripMenuItem();
            this.mnuAddMonthlyTask = new System.Windows.Forms.ToolStripMenuItem();
            this.mnuRemoveTask = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripSeparator2 = new System.Windows.Forms.ToolStripSeparator();
            this.mnuEnable = new System.Windows.Forms.ToolStripMenuItem();
            this.mnuDisable = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripSeparator3 = new System.Windows.Forms.ToolStripSeparator();
            this.mnuCut = new System.Windows.Forms.ToolStripMenuItem();
            this.mnuCopy = new System.Windows.Forms.ToolStripMenuItem();
            this.mnuPaste = new System.Windows.Forms.ToolStripMenuItem();
            this.ugDetails = new Infragistics.Win.UltraWinGrid.UltraGrid();
            this.ultraDataSource1 = new Infragistics.Win.UltraWinDataSource.UltraDataSource(this.components);
            this.toolStripSeparator1 = new System.Windows.Forms.ToolStripSeparator();
            this.mnuImport = new System.Windows.Forms.ToolStripMenuItem();
            this.mnuExport = new System.Windows.Forms.ToolStripMenuItem();
            this.contextMenu.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.ugDetails)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.ultraDataSource1)).BeginInit();
            this.SuspendLayout();
            // 
            // contextMenu
            // 
            this.contextMenu.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.mnuAddScheduleTask,
            this.mnuAddOneTimeTask,
            this.mnuAddDailyTask,
            this.mnuAddWeeklyTask,
            this.mnuAddMonthlyTask,
            this.mnuRemoveTask,
            this.toolStripSeparator2,
            this.mnuEnable,
            this.mnuDisable,
            this.toolStripSeparator3,
            this.mnuCut,
            this.mnuCopy,
            this.mnuPaste,
            this.toolStripSeparator1,
            this.mnuImport,
            this.mnuExport});
            this.contextMenu.Name = "contextMenu";
            this.contextMenu.Size = new System.Drawing.Size(213, 362);
            this.contextMenu.Opening += new System.ComponentModel.CancelEventHandler(this.contextMenu_Opening);
            // 
            // mnuAddScheduleTask
            // 
            this.mnuAddScheduleTask.Name = "mnuAddScheduleTask";
            this.mnuAddScheduleTask.Size = new System.Drawing.Size(212, 24);
            this.mnuAddScheduleTask.Text = "Add Scheduled Task";
            this.mnuAddScheduleTask.Click += new System.EventHandler(this.mnuAddScheduleTask_Click);
            // 
            // mnuAddOneTimeTask
            // 
            this.mnuAddOneTimeTask.Name = "mnuAddOneTimeTask";
            this.mnuAddOneTimeTask.Size = new System.Drawing.Size(212, 24);
            this.mnuAddOneTimeTask.Text = "Add One Time Task";
            this.mnuAddOneTimeTask.Visible = false;
            this.mnuAddOneTimeTask.Click += new System.EventHandler(this.mnuAddOneTimeTask_Click);
            // 
            // mnuAddDailyTask
            // 
            this.mnuAddDailyTask.Name = "mnuAddDailyTask";
            this.mnuAddDailyTask.Size = new System.Drawing.Size(212, 24);
            this.mnuAddDailyTask.Text = "Add Daily Task";
            this.mnuAddDailyTask.Visible = false;
            this.mnuAddDailyTask.Click += new System.EventHandler(this.mnuAddDailyTask_Click);
            // 
            // mnuAddWeeklyTask
            // 
            this.mnuAddWeeklyTask.Name = "mnuAddWeeklyTask";
            this.mnuAddWeeklyTask.Size = new System.Drawing.Size(212, 24);
            this.mnuAddWeeklyTask.Text = "Add Weekly Task";
            this.mnuAddWeeklyTask.Visible = false;
            this.mnuAddWeeklyTask.Click += new System.EventHandler(this.mnuAddWeeklyTask_Click);
            // 
            // mnuAddMonthlyTask
            // 
            this.mnuAddMonthlyTask.Name = "mnuAddMonthlyTask";
            this.mnuAddMonthlyTask.Size = new System.Drawing.Size(212, 24);
            this.mnuAddMonthlyTask.Text = "Add Monthly Task";
            this.mnuAddMonthlyTask.Visible = false;
            this.mnuAddMonthlyTask.Click += new System.EventHandler(this.mnuAddMonthlyTask_Click);
            // 
            // mnuRemoveTask
            // 
            this.mnuRemoveTask.Name = "mnuRemoveTask";
            this.mnuRemoveTask.Size = new System.Drawing.Size(212, 24);
            this.mnuRemoveTask.Text = "Remove Task";
            this.mnuRemoveTask.Click += new System.EventHandler(this.mnuRemoveTask_Click);
            // 
            // toolStripSeparator2
            // 
            this.toolStripSeparator2.Name = "toolStripSeparator2";
            this.toolStripSeparator2.Size = new System.Drawing.Size(209, 6);
            // 
            // mnuEnable
            // 
            this.mnuEnable.Name = "mnuEnable";
            this.mnuEnable.Size = new System.Drawing.Size(212, 24);
            this.mnuEnable.Text = "Enable";
            this.mnuEnable.Click += new System.EventHandler(this.mnuEnable_Click);
            // 
            // mnuDisable
            // 
            this.mnuDisable.Name = "mnuDisable";
            this.mnuDisable.Size = new System.Drawing.Size(212, 24);
            this.mnuDisable.Text = "Disable";
            this.mnuDisable.Click += new System.EventHandler(this.mnuDisable_Click);
            // 
            // toolStripSeparator3
            // 
            this.toolStripSeparator3.Name = "toolStripSeparator3";
            this.toolStripSeparator3.Size = new System.Drawing.Size(209, 6);
            // 
            // mnuCut
            // 
            this.mnuCut.Image = ((System.Drawing.Image)(resources.GetObject("mnuCut.Image")));
            this.mnuCut.Name = "mnuCut";
            this.mnuCut.ShortcutKeys = ((System.Windows.Forms.Keys)((System.Windows.Forms.Keys.Control | System.Windows.Forms.Keys.X)));
            this.mnuCut.Size = new System.Drawing.Size(212, 24);
            this.mnuCut.Text = "Cut";
            this.mnuCut.Click += new System.EventHandler(this.mnuCut_Click);
            // 
            // mnuCopy
            // 
            this.mnuCopy.Image = ((System.Drawing.Image)(resources.GetObject("mnuCopy.Image")));
            this.mnuCopy.Name = "mnuCopy";
            this.mnuCopy.ShortcutKeys = ((System.Windows.Forms.Keys)((System.Windows.Forms.Keys.Control | System.Windows.Forms.Keys.C)));
            this.mnuCopy.Size = new System.Drawing.Size(212, 24);
            this.mnuCopy.Text = "Copy";
            this.mnuCopy.Click += new System.EventHandler(this.mnuCopy_Click);
            // 
            // mnuPaste
            // 
            this.mnuPaste.Image = ((System.Drawing.Image)(resources.GetObject("mnuPaste.Image")));
            this.mnuPaste.Name = "mnuPaste";
            this.mnuPaste.ShortcutKeys = ((System.Windows.Forms.Keys)((System.Windows.Forms.Keys.Control | System.Windows.Forms.Keys.V)));
            this.mnuPaste.Size = new System.Drawing.Size(212, 24);
            this.mnuPaste.Text = "Paste";
            this.mnuPaste.Click += new System.EventHandler(this.mnuPaste_Click);
            // 
            // ugDetails
            // 
            this.ugDetails.ContextMenuStrip = this.contextMenu;
            this.ugDetails.Dock = System.Windows.Forms.DockStyle.Fill;
            this.ugDetails.Location = new System.Drawing.Point(0, 0);
            this.ugDetails.Margin = new System.Windows.Forms.Padding(4, 4, 4, 4);
            this.ugDetails.Name = "ugDetails";
            this.ugDetails.Size = new System.Drawing.Size(651, 357);
            this.ugDetails.TabIndex = 5;
            this.ugDetails.DoubleClickRow += new Infragistics.Win.UltraWinGrid.DoubleClickRowEventHandler(this.ugDetails_DoubleClickRow);
            this.ugDetails.BeforeRowFilterDropDownPopulate += new Infragistics.Win.UltraWinGrid.BeforeRowFilterDropDownPopulateEventHandler(this.ugDetails_BeforeRowFilterDropDownPopulate);
            // 
            // ultraDataSource1
            // 
            this.ultraDataSource1.CellDataRequested += new Infragistics.Win.UltraWinDataSource.CellDataRequestedEventHandler(this.ultraDataSource1_CellDataRequested);
            this.ultraDataSource1.InitializeDataRow += new Infragistics.Win.UltraWinDataSource.InitializeDataRowEventHandler(this.ultraDataSource1_InitializeDataRow);
            this.ultraDataSource1.RowDeleting += new Infragistics.Win.UltraWinDataSource.RowDeletingEventHandler(this.ultraDataSource1_RowDeleting);
            // 
            // toolStripSeparator1
            // 
            this.toolStripSeparator1.Name = "toolStripSeparator1";
            this.toolStripSeparator1.Size = new System.Drawing.Size(209, 6);
            // 
            // mnuImport
            // 
            this.mnuImport.Name = "mnuImport";
            this.mnuImport.Size = new System.Drawing.Size(212, 24);
            this.mnuImport.Text = "Import Task";
            this.mnuImport.Click += new System.EventHandler(this.mnuImport_Click);
            // 
            // mnuExport
            // 
            this.mnuExport.Name = "mnuExport";
            this.mnuExport.Size = new System.Drawing.Size(212, 24);
            this.mnuExport.Text = "Export Task";
            this.mnuExport.Click += new System.EventHandler(this.mnuExport_Click);
            // 
            // ScheduleDetail
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(8F, 16F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.ugDetails);
            this.Margin = new System.Windows.Forms.Padding(4, 4, 4, 4);
            this.Name = "ScheduleDetail";
            this.Size = new System.Drawing.Size(651, 357);
            this.contextMenu.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.ugDetails)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.ultraDataSource1)).EndInit();
            this.ResumeLayout(false);

        }

        #endregion

        private System.Windows.Forms.ContextMenuStrip contextMenu;
        private System.Windows.Forms.ToolStripMenuItem mnuAddDailyTask;
        private System.Windows.Forms.ToolStripMenuItem mnuAddWeeklyTask;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator2;
        private System.Windows.Forms.ToolStripMenuItem mnuCut;
        private System.Windows.Forms.ToolStripMenuItem mnuCopy;
        private System.Windows.Forms.ToolStripMenuItem mnuPaste;
        private System.Windows.Forms.ToolStripMenuItem mnuRemoveTask;
        private System.Windows.Forms.ToolStripMenuItem mnuAddMonthlyTask;
        private System.Windows.Forms.ToolStripMenuItem mnuAddOneTimeTask;
        private System.Windows.Forms.ToolStripMenuItem mnuEnable;
        private System.Windows.Forms.ToolStripMenuItem mnuDisable;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator3;
        private System.Windows.Forms.ToolStripMenuItem mnuAddScheduleTask;
        private Infragistics.Win.UltraWinGrid.UltraGrid ugDetails;
        private Infragistics.Win.UltraWinDataSource.UltraDataSource ultraDataSource1;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator1;
        private System.Windows.Forms.ToolStripMenuItem mnuImport;
        private System.Windows.Forms.ToolStripMenuItem mnuExport;
    }
}
