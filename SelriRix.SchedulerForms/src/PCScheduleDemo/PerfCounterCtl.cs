/*
 * A user control that links a System Monitor ActiveX chart in the top panel to an editable grid of
 * trigger conditions in the bottom panel. Whenever the monitor adds or deletes a counter, the grid
 * is rebuilt from the monitor's counter collection, and saved Expression, Trigger and Duration
 * values are taken from the schedule set through Schedule. On each collected sample, the Value
 * cells are refreshed and a PerfSchedule built from the grid's bound list is tested.
 * OnConditionsSatisifed fires when that test passes. The constructor must run InitializeComponent
 * before the monitor and grid setup, because both use the controls it creates.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows.Forms;
using SystemMonitor;
using AxSystemMonitor;
using SelriRix.ApplicationService.Share.Scheduler.PerfCounters;
using System.Reflection;
namespace PCScheduleDemo
{
    public class PerfCounterCtl : UserControl
    {
        #region Private members
        /// <summary>
        /// <see cref="log4net.ILog"/> instance used to log entries.
        /// </summary>
        private static readonly log4net.ILog log = log4net.LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
        
        /// <summary>
        /// Schedule given to the Schedule setter. Its counter paths are loaded into the monitor,
        /// and its per-path settings are reapplied when rows are rebuilt. The Schedule getter does
        /// not return it; the getter builds a new schedule from the grid.
        /// </summary>
        private PerfSchedule _perfSchedule;
        /// <summary>
        /// Backing delegate for OnConditionsSatisifed; TestConditions invokes it.
        /// </summary>
        private EventHandler _conditionsSatisfied;
        private AxSystemMonitor.AxSystemMonitor sysMon;
        private System.Windows.Forms.SplitContainer splitContainer1;
        private System.Windows.Forms.DataGridView dgvCounters;
        // Typed from the start, so the grid's columns bind to CounterInfo before the first row (Mono binds them only then).
        private System.Windows.Forms.BindingSource bindingSource1 = new System.Windows.Forms.BindingSource(typeof(CounterInfo), "");
        private System.ComponentModel.IContainer components = null;
        #endregion

        #region Public methods
        /// <summary>
        /// Builds a new PerfSchedule from the CounterInfo items in the grid's bound list, so the
        /// result reflects grid edits rather than _perfSchedule.
        /// </summary>
        public PerfSchedule GetPerfSchedule()
        {
            PerfSchedule ps = new PerfSchedule();
            foreach (CounterInfo counter in bindingSource1.List)
            {
                ps.CounterList.Add(counter);
            }
            return ps;
        }
        public void Clear()
        {
            try
            {
                // A failed Reset is only logged, and the bound list is still cleared afterwards.
                sysMon.Reset();
            }
            catch (Exception ex)
            {
                log.ErrorFormat("Error resetting SysMon: {0}", ex.ToString());
            }
            // Clears the bound list, as Rows.Clear does on Windows for a grid bound to it.
            bindingSource1.Clear();
        }
        /// <summary>
        /// Each teardown step has its own try block, so one failing call does not skip the rest.
        /// Unsubscribing first stops the removals below from rebuilding the grid through the
        /// handlers. sysMon is null afterwards, so Close has to be the last use of the monitor.
        /// </summary>
        public void Close()
        {
            try
            {
                sysMon.OnCounterAdded -= sysMon_OnCounterAdded;
                sysMon.OnCounterDeleted -= sysMon_OnCounterDeleted;
            }
            catch(Exception ex)
            {
                log.ErrorFormat("Error unsubscribing events from SysMon: {0}", ex.ToString());
            }
            try
            {
            sysMon.ClearData();
            }
            catch (Exception ex)
            {
                log.ErrorFormat("Error clearing data from SysMon: {0}", ex.ToString());
            }
            try
            {
                // The counter collection is indexed from 1. Removing from Count down to 1 leaves
                // the lower indices in place as items go; with 3 counters, indices 3, 2 and 1 are
                // removed in that order.
                for (int i = sysMon.Counters.Count; i > 0; i--)
                    sysMon.Counters.Remove(i);
            }
            catch (Exception ex)
            {
                log.ErrorFormat("Error removing counters from SysMon: {0}", ex.ToString());
            }
            try
            {
            sysMon.Reset();
            }
            catch (Exception ex)
            {
                log.ErrorFormat("Error resetting SysMon: {0}", ex.ToString());
            }
            sysMon = null;
        }
        #endregion

        #region Properties
        /// <summary>
        /// Gets/Sets the PerfSchedule for this control.
        /// </summary>
        public PerfSchedule Schedule
        {
            get
            {
                // Commit any unapplied changes
                if (dgvCounters.IsCurrentCellInEditMode)
                {
                    // Commits a value still being typed in the current cell into its bound
                    // CounterInfo, so GetPerfSchedule sees it.
                    dgvCounters.CommitEdit(DataGridViewDataErrorContexts.Commit);
                }
                return GetPerfSchedule();
            }
            set
            {
                _perfSchedule = value;
                // Adds every saved counter path to the monitor. The OnCounterAdded handler
                // rebuilds the grid from the monitor's counters.
                InitializeSchedule();

                // When the monitor is hidden, the grid is rebuilt directly here rather than left
                // to the handler.
                if (!sysMon.Visible)
                    AddCounters();
            }
        }
        #endregion

        #region Events
        public event EventHandler OnConditionsSatisifed
        {
            add { _conditionsSatisfied += value; }
            remove { _conditionsSatisfied -= value; }
        }
        #endregion

        #region Constructors/Destructors
        public PerfCounterCtl()
        {
            _perfSchedule = new PerfSchedule();
            InitializeComponent();
            // Sets chart appearance and subscribes the add/delete handlers; sysMon must already
            // exist from InitializeComponent.
            IniializeSysMon();
            SetUpGrid();
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }
        #endregion

        #region Private methods
        private void InitializeSchedule()
        {
            ICounterItem icounter;
            foreach (CounterInfo counter in _perfSchedule.CounterList)
            {
                sysMon.AddCounter(counter.CounterPath, out icounter);
            }
        }
        private void IniializeSysMon()
        {
            sysMon.BackColor = System.Drawing.Color.Black;
            sysMon.ShowLegend = false;
            sysMon.ShowValueBar = false;
            sysMon.OnCounterAdded += sysMon_OnCounterAdded;
            sysMon.OnCounterDeleted += sysMon_OnCounterDeleted;
        }
        private void SetUpGrid()
        {
            dgvCounters.ReadOnly = false;
            // With no blank new-row placeholder, the last grid row is always the item just added
            // to the binding source, which AddCounters relies on when it indexes Rows.Count - 1.
            dgvCounters.AllowUserToAddRows = false;
            // Only the columns added below appear. Their Name values are the keys used by
            // AddCounters, UpdateCounterValues and GetRow, so renaming a column breaks those
            // lookups.
            dgvCounters.AutoGenerateColumns = false;
            dgvCounters.AutoSize = true;
            dgvCounters.AutoSizeColumnsMode = DataGridViewAutoSizeColumnsMode.Fill;
            
            dgvCounters.DataSource = bindingSource1;
            
            DataGridViewColumn column = new DataGridViewTextBoxColumn();
            column.DataPropertyName = "CounterPath";
            column.Name = "Counter";
            column.ReadOnly = true;
            dgvCounters.Columns.Add(column);
            
            column = new DataGridViewTextBoxColumn();
            column.DataPropertyName = "Value";
            column.Name = "Value";
            column.ReadOnly = true;
            dgvCounters.Columns.Add(column);

            dgvCounters.Columns.Add(CreateExpressionComboBox());

            column = new DataGridViewTextBoxColumn();
            column.DataPropertyName = "Trigger";
            column.Name = "Trigger";
            dgvCounters.Columns.Add(column);
        
            column = new DataGridViewTextBoxColumn();
            column.DataPropertyName = "Duration";
            column.Name = "Duration (secs)";
            dgvCounters.Columns.Add(column);
                                                    
            // Unbound column with no DataPropertyName. AddCounters paints its cell background with
            // the counter's chart colour, so the grid rows can be matched to the chart lines.
            column = new DataGridViewTextBoxColumn();
            column.Name = "Color";
            column.ReadOnly = true;
            dgvCounters.Columns.Add(column);
        }
        private DataGridViewComboBoxColumn CreateExpressionComboBox()
        {
            var combo = new DataGridViewComboBoxColumn();
            // The drop-down offers every value of the Expression enum and binds the chosen one to
            // the row's Expression property.
            combo.DataSource = Enum.GetValues(typeof(Expression));
            combo.DataPropertyName = "Expression";
            combo.Name = "Expression";
            return combo;
        }
        private void sysMon_OnCounterAdded(object sender, DISystemMonitorEvents_OnCounterAddedEvent e)
        {
            AddCounters();
        }
        private void sysMon_OnCounterDeleted(object sender, DISystemMonitorEvents_OnCounterDeletedEvent e)
        {
            AddCounters();
        }
        private void btnAdd_Click(object sender, EventArgs e)
        {
            sysMon.DisplayProperties();
        }
        /// <summary>
        /// Rebuilds every row from the monitor's current counters. New rows get defaults of
        /// GreaterThanEqual, 50.0 and 5, and then take their Expression, Trigger and Duration from
        /// _perfSchedule when it holds the same path. For example, a counter saved with Trigger 80
        /// shows 80 instead of 50.0.
        /// </summary>
        private void AddCounters()
        {
            Counters counters = sysMon.Counters;
            // Update datagrid
            bindingSource1.Clear();
            for (int i = 1; i <= counters.Count; i++)
            {
                CounterInfo counter = new CounterInfo((counters[i] as DICounterItem).Path, Expression.GreaterThanEqual, 50.0, 5);
                // The monitor reports the counter colour as an OLE colour value; FromOle converts
                // it to a Color.
                System.Drawing.Color color = System.Drawing.ColorTranslator.FromOle((int)(counters[i] as DICounterItem).Color);
                bindingSource1.Add(counter);
                // The row just bound is the last one, as no placeholder row follows it.
                dgvCounters.Rows[dgvCounters.Rows.Count - 1].Cells["Color"].Style.BackColor = color;
                if (_perfSchedule.CounterList != null && _perfSchedule.CounterList.ContainsCounter((counters[i] as DICounterItem).Path))
                {
                    CounterInfo ci = _perfSchedule.CounterList[(counters[i] as DICounterItem).Path];
                    dgvCounters.Rows[dgvCounters.Rows.Count - 1].Cells["Expression"].Value = ci.Expression;
                    dgvCounters.Rows[dgvCounters.Rows.Count - 1].Cells["Trigger"].Value = ci.Trigger;
                    dgvCounters.Rows[dgvCounters.Rows.Count - 1].Cells["Duration (secs)"].Value = ci.Duration;
                }
            }
        }
        /// <summary>
        /// Refreshes the displayed values before testing, though the test reads the grid's bound
        /// CounterInfo items, not the Value cells.
        /// </summary>
        private void sysMon_OnSampleCollected(object sender, EventArgs e)
        {
            UpdateCounterValues();
            TestConditions();
        }
        private void TestConditions()
        {
            PerfSchedule ps = GetPerfSchedule();
            // The event is raised on every sample for which all conditions hold, not only on the
            // first.
            if (ps.CheckAllSatisfied())
            {
                if (_conditionsSatisfied != null)
                {
                    _conditionsSatisfied(this, new EventArgs());
                }
            }
        }
        private void UpdateCounterValues()
        {
            Counters counters = sysMon.Counters;
            for (int i = 1; i <= counters.Count; i++)
            {
                DataGridViewRow row = GetRow((counters[i] as DICounterItem).Path);
                // A row with any cell being edited keeps its old Value, so the sample does not
                // disturb an edit in progress.
                bool edit = InEditMode(row);
                if (!edit)
                    row.Cells["Value"].Value = (counters[i] as DICounterItem).Value;
            }
        }
        /// <summary>
        /// Gets row with specified name in the Counter column.
        /// </summary>
        private DataGridViewRow GetRow(string path)
        {
            // Linear search comparing the Counter cell text to the path. It returns the first
            // match, or null when no row has that path.
            foreach (DataGridViewRow row in dgvCounters.Rows)
            {
                if (Convert.ToString(row.Cells["Counter"].Value) == path)
                    return row;
            }
            return null;
        }
        private bool InEditMode(DataGridViewRow row)
        {
            foreach (DataGridViewCell cell in row.Cells)
            {
                if (cell.IsInEditMode)
                    return true;
            }
            return false;
        }
        #endregion

        #region Component Designer generated code
        /// <summary>
        /// Designer layout: the chart fills the top 240 pixels of a horizontal split and the grid
        /// fills the rest. The chart's OnSampleCollected handler is wired here rather than in
        /// IniializeSysMon, so Close does not unsubscribe it.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(PerfCounterCtl));
            this.sysMon = new AxSystemMonitor.AxSystemMonitor();
            this.splitContainer1 = new System.Windows.Forms.SplitContainer();
            this.dgvCounters = new System.Windows.Forms.DataGridView();
            ((System.ComponentModel.ISupportInitialize)(this.sysMon)).BeginInit();
            this.splitContainer1.Panel1.SuspendLayout();
            this.splitContainer1.Panel2.SuspendLayout();
            this.splitContainer1.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.dgvCounters)).BeginInit();
            this.SuspendLayout();
            // 
            // sysMon
            // 
            this.sysMon.Dock = System.Windows.Forms.DockStyle.Fill;
            this.sysMon.Enabled = true;
            this.sysMon.Location = new System.Drawing.Point(0, 0);
            this.sysMon.Name = "sysMon";
            this.sysMon.OcxState = ((System.Windows.Forms.AxHost.State)(resources.GetObject("sysMon.OcxState")));
            this.sysMon.Size = new System.Drawing.Size(586, 240);
            this.sysMon.TabIndex = 0;
            this.sysMon.OnSampleCollected += new System.EventHandler(this.sysMon_OnSampleCollected);
            // 
            // splitContainer1
            // 
            this.splitContainer1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.splitContainer1.Location = new System.Drawing.Point(0, 0);
            this.splitContainer1.Name = "splitContainer1";
            this.splitContainer1.Orientation = System.Windows.Forms.Orientation.Horizontal;
            this.splitContainer1.Panel1.Controls.Add(this.sysMon);
            this.splitContainer1.Panel2.Controls.Add(this.dgvCounters);
            this.splitContainer1.Size = new System.Drawing.Size(586, 399);
            this.splitContainer1.SplitterDistance = 240;
            this.splitContainer1.TabIndex = 3;
            // 
            // dgvCounters
            // 
            this.dgvCounters.ColumnHeadersHeightSizeMode = System.Windows.Forms.DataGridViewColumnHeadersHeightSizeMode.AutoSize;
            this.dgvCounters.Dock = System.Windows.Forms.DockStyle.Fill;
            this.dgvCounters.Location = new System.Drawing.Point(0, 0);
            this.dgvCounters.Name = "dgvCounters";
            this.dgvCounters.RowHeadersVisible = false;
            this.dgvCounters.Size = new System.Drawing.Size(586, 155);
            this.dgvCounters.TabIndex = 0;
            // 
            // PerfCounterCtl
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.splitContainer1);
            this.Name = "PerfCounterCtl";
            this.Size = new System.Drawing.Size(586, 399);
            ((System.ComponentModel.ISupportInitialize)(this.sysMon)).EndInit();
            this.splitContainer1.Panel1.ResumeLayout(false);
            this.splitContainer1.Panel2.ResumeLayout(false);
            this.splitContainer1.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.dgvCounters)).EndInit();
            this.ResumeLayout(false);
        }
        #endregion
    }
}
