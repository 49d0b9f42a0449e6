namespace SelriRix.SchedulerForms
{
    partial class ScheduleManagerLocalForm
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
            if ((disposing) && (this.components != null))
            {
                this.components.Dispose();
            } //IF
            base.Dispose(disposing);
        } //Dispose

        #region Windows Form Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            Infragistics.Win.UltraWinToolbars.ButtonTool ultraToolbar_Save_button_tool = new Infragistics.Win.UltraWinToolbars.ButtonTool("Save");
            Infragistics.Win.UltraWinToolbars.RibbonTab ribbon_HomeTab_A = new Infragistics.Win.UltraWinToolbars.RibbonTab("ribbon1");
            Infragistics.Win.UltraWinToolbars.RibbonGroup ribbonGroup_MainA = new Infragistics.Win.UltraWinToolbars.RibbonGroup("ribbonGroup1");
            Infragistics.Win.UltraWinToolbars.ButtonTool butn_Save = new Infragistics.Win.UltraWinToolbars.ButtonTool("Save");
            Infragistics.Win.UltraWinToolbars.ButtonTool ultraToolbarsManager1_ButtonTool1 = new Infragistics.Win.UltraWinToolbars.ButtonTool("Save");
            Infragistics.Win.UltraWinToolbars.ButtonTool butn_Save1 = new Infragistics.Win.UltraWinToolbars.ButtonTool("Save");
            Infragistics.Win.Appearance appearance11 = new Infragistics.Win.Appearance();
            Infragistics.Win.Appearance appearance12 = new Infragistics.Win.Appearance();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(ScheduleManagerLocalForm));
            this.ScheduleManagerLocalForm_Fill_Panel = new Infragistics.Win.Misc.UltraPanel();
            this._ScheduleManagerLocalForm_Toolbars_Dock_Area_Left = new Infragistics.Win.UltraWinToolbars.UltraToolbarsDockArea();
            this._ScheduleManagerLocalForm_Toolbars_Dock_Area_Right = new Infragistics.Win.UltraWinToolbars.UltraToolbarsDockArea();
            this._ScheduleManagerLocalForm_Toolbars_Dock_Area_Top = new Infragistics.Win.UltraWinToolbars.UltraToolbarsDockArea();
            this._ScheduleManagerLocalForm_Toolbars_Dock_Area_Bottom = new Infragistics.Win.UltraWinToolbars.UltraToolbarsDockArea();
            this.scheduleDetail1 = new SelriRix.SchedulerForms.Controls.ScheduleDetail();
            this.ultraToolbarsManager1 = new Infragistics.Win.UltraWinToolbars.UltraToolbarsManager(this.components);
            this.ScheduleManagerLocalForm_Fill_Panel.ClientArea.SuspendLayout();
            this.ScheduleManagerLocalForm_Fill_Panel.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.ultraToolbarsManager1)).BeginInit();
            this.SuspendLayout();
            // 
            // ScheduleManagerLocalForm_Fill_Panel
            // 
            // 
            // ScheduleManagerLocalForm_Fill_Panel.ClientArea
            // 
            this.ScheduleManagerLocalForm_Fill_Panel.ClientArea.Controls.Add(this.scheduleDetail1);
            this.ScheduleManagerLocalForm_Fill_Panel.Cursor = System.Windows.Forms.Cursors.Default;
            this.ScheduleManagerLocalForm_Fill_Panel.Dock = System.Windows.Forms.DockStyle.Fill;
            this.ScheduleManagerLocalForm_Fill_Panel.Location = new System.Drawing.Point(9, 176);
            this.ScheduleManagerLocalForm_Fill_Panel.Name = "ScheduleManagerLocalForm_Fill_Panel";
            this.ScheduleManagerLocalForm_Fill_Panel.Size = new System.Drawing.Size(595, 304);
            this.ScheduleManagerLocalForm_Fill_Panel.TabIndex = 0;
            // 
            // _ScheduleManagerLocalForm_Toolbars_Dock_Area_Left
            // 
            this._ScheduleManagerLocalForm_Toolbars_Dock_Area_Left.AccessibleRole = System.Windows.Forms.AccessibleRole.Grouping;
            this._ScheduleManagerLocalForm_Toolbars_Dock_Area_Left.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(191)))), ((int)(((byte)(219)))), ((int)(((byte)(255)))));
            this._ScheduleManagerLocalForm_Toolbars_Dock_Area_Left.DockedPosition = Infragistics.Win.UltraWinToolbars.DockedPosition.Left;
            this._ScheduleManagerLocalForm_Toolbars_Dock_Area_Left.ForeColor = System.Drawing.SystemColors.ControlText;
            this._ScheduleManagerLocalForm_Toolbars_Dock_Area_Left.InitialResizeAreaExtent = 9;
            this._ScheduleManagerLocalForm_Toolbars_Dock_Area_Left.Location = new System.Drawing.Point(0, 176);
            this._ScheduleManagerLocalForm_Toolbars_Dock_Area_Left.Name = "_ScheduleManagerLocalForm_Toolbars_Dock_Area_Left";
            this._ScheduleManagerLocalForm_Toolbars_Dock_Area_Left.Size = new System.Drawing.Size(9, 304);
            this._ScheduleManagerLocalForm_Toolbars_Dock_Area_Left.StyleSetName = "RibbonStyleSet";
            this._ScheduleManagerLocalForm_Toolbars_Dock_Area_Left.ToolbarsManager = this.ultraToolbarsManager1;
            // 
            // _ScheduleManagerLocalForm_Toolbars_Dock_Area_Right
            // 
            this._ScheduleManagerLocalForm_Toolbars_Dock_Area_Right.AccessibleRole = System.Windows.Forms.AccessibleRole.Grouping;
            this._ScheduleManagerLocalForm_Toolbars_Dock_Area_Right.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(191)))), ((int)(((byte)(219)))), ((int)(((byte)(255)))));
            this._ScheduleManagerLocalForm_Toolbars_Dock_Area_Right.DockedPosition = Infragistics.Win.UltraWinToolbars.DockedPosition.Right;
            this._ScheduleManagerLocalForm_Toolbars_Dock_Area_Right.ForeColor = System.Drawing.SystemColors.ControlText;
            this._ScheduleManagerLocalForm_Toolbars_Dock_Area_Right.InitialResizeAreaExtent = 9;
            this._ScheduleManagerLocalForm_Toolbars_Dock_Area_Right.Location = new System.Drawing.Point(604, 176);
            this._ScheduleManagerLocalForm_Toolbars_Dock_Area_Right.Name = "_ScheduleManagerLocalForm_Toolbars_Dock_Area_Right";
            this._ScheduleManagerLocalForm_Toolbars_Dock_Area_Right.Size = new System.Drawing.Size(9, 304);
            this._ScheduleManagerLocalForm_Toolbars_Dock_Area_Right.StyleSetName = "RibbonStyleSet";
            this._ScheduleManagerLocalForm_Toolbars_Dock_Area_Right.ToolbarsManager = this.ultraToolbarsManager1;
            // 
            // _ScheduleManagerLocalForm_Toolbars_Dock_Area_Top
            // 
            this._ScheduleManagerLocalForm_Toolbars_Dock_Area_Top.AccessibleRole = System.Windows.Forms.AccessibleRole.Grouping;
            this._ScheduleManagerLocalForm_Toolbars_Dock_Area_Top.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(191)))), ((int)(((byte)(219)))), ((int)(((byte)(255)))));
            this._ScheduleManagerLocalForm_Toolbars_Dock_Area_Top.DockedPosition = Infragistics.Win.UltraWinToolbars.DockedPosition.Top;
            this._ScheduleManagerLocalForm_Toolbars_Dock_Area_Top.ForeColor = System.Drawing.SystemColors.ControlText;
            this._ScheduleManagerLocalForm_Toolbars_Dock_Area_Top.Location = new System.Drawing.Point(0, 0);
            this._ScheduleManagerLocalForm_Toolbars_Dock_Area_Top.Name = "_ScheduleManagerLocalForm_Toolbars_Dock_Area_Top";
            this._ScheduleManagerLocalForm_Toolbars_Dock_Area_Top.Size = new System.Drawing.Size(613, 176);
            this._ScheduleManagerLocalForm_Toolbars_Dock_Area_Top.StyleSetName = "RibbonStyleSet";
            this._ScheduleManagerLocalForm_Toolbars_Dock_Area_Top.ToolbarsManager = this.ultraToolbarsManager1;
            // 
            // _ScheduleManagerLocalForm_Toolbars_Dock_Area_Bottom
            // 
            this._ScheduleManagerLocalForm_Toolbars_Dock_Area_Bottom.AccessibleRole = System.Windows.Forms.AccessibleRole.Grouping;
            this._ScheduleManagerLocalForm_Toolbars_Dock_Area_Bottom.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(191)))), ((int)(((byte)(219)))), ((int)(((byte)(255)))));
            this._ScheduleManagerLocalForm_Toolbars_Dock_Area_Bottom.DockedPosition = Infragistics.Win.UltraWinToolbars.DockedPosition.Bottom;
            this._ScheduleManagerLocalForm_Toolbars_Dock_Area_Bottom.ForeColor = System.Drawing.SystemColors.ControlText;
            this._ScheduleManagerLocalForm_Toolbars_Dock_Area_Bottom.InitialResizeAreaExtent = 9;
            this._ScheduleManagerLocalForm_Toolbars_Dock_Area_Bottom.Location = new System.Drawing.Point(0, 480);
            this._ScheduleManagerLocalForm_Toolbars_Dock_Area_Bottom.Name = "_ScheduleManagerLocalForm_Toolbars_Dock_Area_Bottom";
            this._ScheduleManagerLocalForm_Toolbars_Dock_Area_Bottom.Size = new System.Drawing.Size(613, 9);
            this._ScheduleManagerLocalForm_Toolbars_Dock_Area_Bottom.StyleSetName = "RibbonStyleSet";
            this._ScheduleManagerLocalForm_Toolbars_Dock_Area_Bottom.ToolbarsManager = this.ultraToolbarsManager1;
            // 
            // scheduleDetail1
            // 
            this.scheduleDetail1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.scheduleDetail1.HeaderText = "Tasks";
            this.scheduleDetail1.Location = new System.Drawing.Point(0, 0);
            this.scheduleDetail1.Margin = new System.Windows.Forms.Padding(5);
            this.scheduleDetail1.Name = "scheduleDetail1";
            this.scheduleDetail1.Size = new System.Drawing.Size(595, 304);
            this.scheduleDetail1.TabIndex = 2;
            // 
            // ultraToolbarsManager1
            // 
            this.ultraToolbarsManager1.DesignerFlags = 1;
            this.ultraToolbarsManager1.DockWithinContainer = this;
            this.ultraToolbarsManager1.DockWithinContainerBaseType = typeof(System.Windows.Forms.Form);
            this.ultraToolbarsManager1.Ribbon.ApplicationMenu.ToolAreaLeft.NonInheritedTools.AddRange(new Infragistics.Win.UltraWinToolbars.ToolBase[] {
            ultraToolbar_Save_button_tool});
            this.ultraToolbarsManager1.Ribbon.ApplicationMenuButtonImage = ((System.Drawing.Image)(resources.GetObject("ultraToolbarsManager1.Ribbon.ApplicationMenuButtonImage")));
            ribbon_HomeTab_A.Caption = "Home";
            ribbonGroup_MainA.Caption = "Main";
            butn_Save.InstanceProps.MinimumSizeOnRibbon = Infragistics.Win.UltraWinToolbars.RibbonToolSize.ImageOnly;
            butn_Save.InstanceProps.PreferredSizeOnRibbon = Infragistics.Win.UltraWinToolbars.RibbonToolSize.Large;
            ribbonGroup_MainA.Tools.AddRange(new Infragistics.Win.UltraWinToolbars.ToolBase[] {
            butn_Save});
            ribbon_HomeTab_A.Groups.AddRange(new Infragistics.Win.UltraWinToolbars.RibbonGroup[] {
            ribbonGroup_MainA});
            this.ultraToolbarsManager1.Ribbon.NonInheritedRibbonTabs.AddRange(new Infragistics.Win.UltraWinToolbars.RibbonTab[] {
            ribbon_HomeTab_A});
            this.ultraToolbarsManager1.Ribbon.QuickAccessToolbar.NonInheritedTools.AddRange(new Infragistics.Win.UltraWinToolbars.ToolBase[] {
            ultraToolbarsManager1_ButtonTool1});
            this.ultraToolbarsManager1.Ribbon.Visible = true;
            this.ultraToolbarsManager1.StyleSetName = "RibbonStyleSet";
            appearance11.Image = ((object)(resources.GetObject("appearance11.Image")));
            butn_Save1.SharedPropsInternal.AppearancesLarge.Appearance = appearance11;
            appearance12.Image = ((object)(resources.GetObject("appearance12.Image")));
            butn_Save1.SharedPropsInternal.AppearancesSmall.Appearance = appearance12;
            butn_Save1.SharedPropsInternal.Caption = "Save";
            this.ultraToolbarsManager1.Tools.AddRange(new Infragistics.Win.UltraWinToolbars.ToolBase[] {
            butn_Save1});
            this.ultraToolbarsManager1.ToolClick += new Infragistics.Win.UltraWinToolbars.ToolClickEventHandler(this.ultraToolbarsManager1_ToolClick);
            // 
            // ScheduleManagerLocalForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(8F, 16F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(613, 489);
            this.Controls.Add(this.ScheduleManagerLocalForm_Fill_Panel);
            this.Controls.Add(this._ScheduleManagerLocalForm_Toolbars_Dock_Area_Left);
            this.Controls.Add(this._ScheduleManagerLocalForm_Toolbars_Dock_Area_Right);
            this.Controls.Add(this._ScheduleManagerLocalForm_Toolbars_Dock_Area_Top);
            this.Controls.Add(this._ScheduleManagerLocalForm_Toolbars_Dock_Area_Bottom);
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.Name = "ScheduleManagerLocalForm";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "Local Schedule Manager";
            this.ScheduleManagerLocalForm_Fill_Panel.ClientArea.ResumeLayout(false);
            this.ScheduleManagerLocalForm_Fill_Panel.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.ultraToolbarsManager1)).EndInit();
            this.ResumeLayout(false);

        } //InitializeComponent

        #endregion

        private Infragistics.Win.UltraWinToolbars.UltraToolbarsManager ultraToolbarsManager1;
        private Infragistics.Win.Misc.UltraPanel ScheduleManagerLocalForm_Fill_Panel;
        private Infragistics.Win.UltraWinToolbars.UltraToolbarsDockArea _ScheduleManagerLocalForm_Toolbars_Dock_Area_Left;
        private Infragistics.Win.UltraWinToolbars.UltraToolbarsDockArea _ScheduleManagerLocalForm_Toolbars_Dock_Area_Right;
        private Infragistics.Win.UltraWinToolbars.UltraToolbarsDockArea _ScheduleManagerLocalForm_Toolbars_Dock_Area_Top;
        private Infragistics.Win.UltraWinToolbars.UltraToolbarsDockArea _ScheduleManagerLocalForm_Toolbars_Dock_Area_Bottom;
        private SelriRix.SchedulerForms.Controls.ScheduleDetail scheduleDetail1;
    }
}
