/*
 * Shows the tasks of one schedule in a virtual-mode grid and lets the user add, edit, remove,
 * enable, disable, cut, copy, paste, import and export them. The data source holds no task values
 * itself: its row count is set to the size of the schedule's task list, each row is tagged with
 * the task at its index, and every cell is fetched from that tag on demand. Every change goes to
 * the shared schedule object, which is flagged as modified. InitaliseScheduleDetails must run
 * before any menu action or add call, because those read the stored schedule and lists.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Windows.Forms;
using Infragistics.Win.UltraWinGrid;
using log4net;

namespace SelriRix.SchedulerForms.Controls
{
    public partial class ScheduleDetail : UserControl
    {
        /// <summary>
        /// The grid columns are defined here, before any data is bound, so later loads only need to
        /// set the row count.
        /// </summary>
        public ScheduleDetail()
        {
            InitializeComponent();
            SetUpGrid();
        }
        #region Class level Declarations

        /// <summary>
        /// This field, _scheduleDataList and _scriptList are only passed on to the editor dialog
        /// when a task is added or edited.
        /// </summary>
        private ApplicationService.Share.GroupList _groupList;
        /// <summary>
        /// The schedule whose task list backs the grid rows; row index n of the data source reads
        /// task n of this list.
        /// </summary>
        private Scheduler.ScheduleData _scheduleData;
        private Scheduler.ScheduleDataList _scheduleDataList;
        private Share.Scripts.ScriptList _scriptList;
        /// <summary>
        /// One logger is shared by all instances and named after this control's type.
        /// </summary>
        private static readonly ILog log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
        #endregion

        #region Public Procedures
        /// <summary>
        /// Stores the references it is given and rebuilds the grid from them, so calling it again
        /// with another schedule replaces the displayed tasks.
        /// </summary>
        public void InitaliseScheduleDetails(ApplicationService.Share.GroupList groupList, Scheduler.ScheduleData scheduleData, Scheduler.ScheduleDataList scheduleDataList, Share.Scripts.ScriptList scriptList)
        {
            _groupList = groupList;
            _scheduleData = scheduleData;
            _scheduleDataList = scheduleDataList;
            _scriptList = scriptList;
            LoadScheduleData();
        }

        /// <summary>
        /// Reads and writes the grid's caption, so a host can label the grid without reaching into
        /// the control.
        /// </summary>
        public string HeaderText
        {
            get { return ugDetails.Text; }
            set { ugDetails.Text = value; }
        }

        /// <summary>
        /// Maps each selected grid row to its data source row through ListIndex, which stays
        /// correct when the grid is sorted or grouped. For example, a grid row shown first after
        /// sorting but with ListIndex 3 yields the task tagged on data row 3. The result is empty
        /// when nothing is selected.
        /// </summary>
        public List<Scheduler.Task> GetSelectedTasks()
        {
            var tasks = new List<Scheduler.Task>();

            Scheduler.Task task;
            foreach (UltraGridRow row in ugDetails.Selected.Rows)
            {
                task = (Scheduler.Task)ultraDataSource1.Rows[row.ListIndex].Tag;
                tasks.Add(task);
            }
            return tasks;
        }
        #endregion

        #region Grid Procedures

        /// <summary>
        /// Sets up the grid.
        /// </summary>
        private void SetUpGrid()
        {
            // Outlook-style grouping, a filter row and multi-column header sorting let the user
            // regroup and filter the rows without changing the underlying task order.
            ugDetails.DisplayLayout.ViewStyleBand = ViewStyleBand.OutlookGroupBy;
            ugDetails.DisplayLayout.Override.FilterUIType = FilterUIType.FilterRow;
            ugDetails.DisplayLayout.Override.HeaderClickAction = HeaderClickAction.SortMulti;
            ugDetails.DisplayLayout.Override.FilterEvaluationTrigger = FilterEvaluationTrigger.OnCellValueChange;
            ugDetails.DisplayLayout.Override.CellClickAction = CellClickAction.RowSelect;
            ugDetails.DisplayLayout.AutoFitStyle = AutoFitStyle.ResizeAllColumns;
            ugDetails.DisplayLayout.ScrollBounds = ScrollBounds.ScrollToLastItem;
            ugDetails.DisplayLayout.ScrollStyle = ScrollStyle.Immediate;
            ugDetails.DisplayLayout.LoadStyle = LoadStyle.PreloadRows;
            // These column keys must match exactly the keys tested in
            // ultraDataSource1_CellDataRequested, or that column's cells stay empty.
            ultraDataSource1.Band.Columns.Add("ID", typeof(string));
            ultraDataSource1.Band.Columns.Add("Trigger", typeof(string));
            ultraDataSource1.Band.Columns.Add("Schedule Time", typeof(string));
            // Next Run Time is typed as DateTime rather than string so that sorting on it follows
            // date order, not text order.
            ultraDataSource1.Band.Columns.Add("Next Run Time", typeof(DateTime));
            ultraDataSource1.Band.Columns.Add("Command", typeof(string));
            ultraDataSource1.Band.Columns.Add("Enabled", typeof(Boolean));
        }

        /// <summary>
        /// Formates the grid.
        /// </summary>
        private void FormateGrid()
        {
            // The lookup is checked for null before the width is set.
            UltraGridColumn id = ugDetails.DisplayLayout.Bands[0].Columns["ID"];
            if (id != null)
            {
                id.Width = 40;
            }
        }

        /// <summary>
        /// Sorts the grid.
        /// </summary>
        private void SortGrid()
        {
            try
            {
                // The second argument is the descending flag, so rows are ordered by next run time
                // ascending, with schedule time breaking ties. Any exception from the grid is
                // logged and the load carries on.
                ugDetails.DisplayLayout.Bands[0].SortedColumns.Add("Next Run Time", false);
                ugDetails.DisplayLayout.Bands[0].SortedColumns.Add("Schedule Time", false);
            }
            catch (Exception ex)
            {
                log.ErrorFormat("Error sorting Task grid: {0}", ex.ToString());
            }
        }
        #endregion

        #region Schedule Details

        private void LoadScheduleData()
        {
            try
            {
                ugDetails.BeginUpdate();
                // Clearing first means a reload with a different schedule does not keep rows from
                // the previous one.
                ultraDataSource1.Rows.Clear();
                // A null schedule or a null task list leaves the grid with zero rows rather than
                // failing.
                if (_scheduleData != null)
                {
                    if (_scheduleData.Tasks != null)
                    {
                        // Setting the count creates that many empty rows; their tags and cell
                        // values are supplied later by the InitializeDataRow and CellDataRequested
                        // handlers.
                        ultraDataSource1.Rows.SetCount(_scheduleData.Tasks.Count);
                    }
                }
                ugDetails.DisplayLayout.LoadStyle = LoadStyle.PreloadRows;
                // BeginUpdate and EndUpdate(true) bracket the rebind, sort and column sizing, so
                // the grid repaints once at the end.
                ugDetails.DataSource = ultraDataSource1;
                SortGrid();
                FormateGrid();
                ugDetails.EndUpdate(true);
            }
            catch (Exception ex)
            {
                log.ErrorFormat("Error loading schedule data: {0}", ex.ToString());
            }
        }


        /// <summary>
        /// Requires that InitaliseScheduleDetails has run with a non-null schedule. Raising the row
        /// count by one adds a data row whose tag is filled from the task list at its index when
        /// that row is initialized.
        /// </summary>
        public void AddNewTask(Scheduler.Task task)
        {
            _scheduleData.AddTask(task);
            _scheduleData.Modified = true;
            ultraDataSource1.Rows.SetCount(_scheduleData.Tasks.Count);
        }

        /// <summary>
        /// Only the schedule object is updated here; callers that change a row's tag or shown
        /// values must refresh the grid themselves.
        /// </summary>
        public void UpdateTask(Scheduler.Task task)
        {
            _scheduleData.UpdateTask(task);
            _scheduleData.Modified = true;
        }

        #endregion

        #region Event Procedures

        /// <summary>
        /// Each RemoveAt raises the data source's RowDeleting event, whose handler removes the task
        /// at the same index from the schedule.
        /// </summary>
        private void RemoveSelectedTask()
        {
            ugDetails.BeginUpdate();
            // The selected rows' ListIndex values are sorted and removed from the highest down,
            // whatever the order of selection, so no removal shifts an index still to be removed.
            var indexes = new List<int>();
            foreach (UltraGridRow row in ugDetails.Selected.Rows)
            {
                indexes.Add(row.ListIndex);
            }
            indexes.Sort();
            // For example, selected indexes 5, 1 and 3 sort to 1, 3, 5 and are removed as 5, then
            // 3, then 1.
            for (int i = indexes.Count; i > 0; i--)
            {
                ultraDataSource1.Rows.RemoveAt(indexes[i - 1], true);
            }
            ugDetails.EndUpdate(true);
        }

        /// <summary>
        /// Handles the Opening event of the contextMenu control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="System.ComponentModel.CancelEventArgs"/> instance containing the event data.</param>
        private void contextMenu_Opening(object sender, System.ComponentModel.CancelEventArgs e)
        {

            // The Enable and Disable items follow the Enabled value of the first selected row
            // only. With nothing selected, enabled stays true, so Disable is offered and Enable is
            // not.
            bool rowsSelected;
            var enabled = true;
            if (ugDetails.Selected.Rows.Count > 0)
                {
                    rowsSelected = true;
                    enabled = Convert.ToBoolean(ugDetails.Selected.Rows[0].Cells["Enabled"].Value);
                }
                else
                {
                    rowsSelected = false;
                }
            this.mnuCopy.Enabled = rowsSelected;
            this.mnuCut.Enabled = rowsSelected;
            // Paste is offered whenever the clipboard holds data in the custom TASKLIST format
            // written by CopyTasks.
            this.mnuPaste.Enabled = Clipboard.ContainsData("TASKLIST");
            mnuEnable.Enabled = !enabled;
            mnuDisable.Enabled = enabled;
            
        }

        private void mnuAddDailyTask_Click(object sender, EventArgs e)
        {
            AddDaily();
        }

        private void mnuAddWeeklyTask_Click(object sender, EventArgs e)
        {
            AddWeekly();
        }


        private void mnuRemoveTask_Click(object sender, EventArgs e)
        {
            RemoveSelectedTask();
        }

        private void mnuEnable_Click(object sender, EventArgs e)
        {
            EnableTasks();
        }
        private void mnuDisable_Click(object sender, EventArgs e)
        {
            DisableTasks();
        }

        /// <summary>
        /// Changes the task object held in each selected row's tag and passes it to UpdateTask.
        /// Because cell values are not cached, the repaint from EndUpdate shows the new Enabled
        /// value.
        /// </summary>
        private void EnableTasks()
        {
            try
            {
                ugDetails.BeginUpdate();
                Scheduler.Task task;
                foreach (UltraGridRow row in ugDetails.Selected.Rows)
                {
                    task = (Scheduler.Task)ultraDataSource1.Rows[row.ListIndex].Tag;
                    task.Enabled = true;
                    UpdateTask(task); 
                }
                ugDetails.EndUpdate(true);
            }
            catch (Exception ex)
            {
                log.ErrorFormat("Exception whilst enabling tasks: {0}", ex.ToString());
            }
        }

        /// <summary>
        /// Mirrors EnableTasks with the flag set to false; a failure on any row is logged and
        /// leaves the rest of the selection unchanged.
        /// </summary>
        private void DisableTasks()
        {
            try
            {
                ugDetails.BeginUpdate();
                Scheduler.Task task;
                foreach (UltraGridRow row in ugDetails.Selected.Rows)
                {
                    task = (Scheduler.Task)ultraDataSource1.Rows[row.ListIndex].Tag;
                    task.Enabled = false;
                    UpdateTask(task);
                }
                ugDetails.EndUpdate(true);
            }
            catch (Exception ex)
            {
                log.ErrorFormat("Exception whilst disabling tasks: {0}", ex.ToString());
            }
        }

        private void mnuCut_Click(object sender, EventArgs e)
        {
            // Cut copies first, then removes only if the copy succeeded, so the tasks are on the
            // clipboard before their rows and schedule entries are deleted.
            if (CopyTasks())
            {
                RemoveSelectedTask();
            }
        }

        private void mnuCopy_Click(object sender, EventArgs e)
        {
            CopyTasks();
        }

        private void mnuPaste_Click(object sender, EventArgs e)
        {
            PasteTasks();
        }

        private void mnuImport_Click(object sender, EventArgs e)
        {
            ImportTask();
        }

        private void mnuExport_Click(object sender, EventArgs e)
        {
            ExportTask();
        }
        
        #endregion
        #region View Event Procedures

        /// <summary>
        /// Handles the DoubleClickRow event of the ugDetails control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="Infragistics.Win.UltraWinGrid.DoubleClickRowEventArgs"/> instance containing the event data.</param>
        private void ugDetails_DoubleClickRow(object sender, DoubleClickRowEventArgs e)
        {
            // Each grid row's ListIndex selects the data row whose tag holds the task being
            // edited.
            var task = (Scheduler.Task)ultraDataSource1.Rows[e.Row.ListIndex].Tag;
            Scheduler.Task newTask;
            if (task != null)
            {
                newTask = EditTask(task);
                if (newTask != null)
                {
                    // The row's tag is replaced with the edited copy and the grid is invalidated,
                    // so the next repaint requests the new cell values.
                    ultraDataSource1.Rows[e.Row.ListIndex].Tag = newTask;
                    ugDetails.Invalidate();
                }

            }
        }

        /// <summary>
        /// The editor works on a deep copy, so cancelling the dialog leaves the original task
        /// untouched. On OK the edited copy is written to the schedule and returned; otherwise the
        /// result is null and the caller changes nothing.
        /// </summary>
        private Scheduler.Task EditTask(Scheduler.Task task)
        {
            Scheduler.Task newTask = Share.Copy.DeepCopyDataContract<Scheduler.Task>(task);
            using (var scheduleEditorForm = new ScheduleEditorForm(_groupList, _scheduleDataList, _scriptList))
            {
                scheduleEditorForm.Task = newTask;
                if (scheduleEditorForm.ShowDialog(this) == DialogResult.OK)
                {
                    Scheduler.Task editedTask = scheduleEditorForm.Task;
                    UpdateTask(editedTask);
                    return editedTask;
                }
            }
            return null;
        }


        /// <summary>
        /// The selected tasks are serialised to a byte array and put on the clipboard under the
        /// TASKLIST format. Success is returned even when nothing is selected and the clipboard is
        /// not touched; false is returned only when an exception was caught and logged.
        /// </summary>
        private bool CopyTasks()
        {
            try
            {
                List<Scheduler.Task> tasksToCopy = GetSelectedTasks();
                if (tasksToCopy.Count > 0)
                {
                    var taskArray = Share.Copy.ConvertToByteArray<List<Scheduler.Task>>(tasksToCopy);
                    Clipboard.SetData("TASKLIST", taskArray);
                }
                return true;
            }
            catch (Exception ex)
            {
                log.ErrorFormat("Error copying Tasks to the clipboard: {0}", ex.ToString());
                return false;
            }
        }

        /// <summary>
        /// Reads back the byte array written by CopyTasks. An empty array, or a deserialised list
        /// that comes back null, makes the method return without adding anything.
        /// </summary>
        private void PasteTasks()
        {
            try
            {
                if (Clipboard.ContainsData("TASKLIST"))
                {
                    var taskArray = (byte[])Clipboard.GetData("TASKLIST");
                    if (taskArray.Length == 0)
                    {
                        return;
                    }
                    List<Scheduler.Task> TasksToPaste = new List<Scheduler.Task>();
                    Share.Copy.FromByteArray<List<Scheduler.Task>>(taskArray, ref TasksToPaste);
                    if (TasksToPaste == null)
                    {
                        return;
                    }
                    foreach (var task in TasksToPaste)
                    {
                        // dont use the same ID for the pasted Tasks
                        task.ID = Guid.NewGuid().ToString();
                        // Each pasted task goes through AddNewTask, so the schedule is flagged
                        // modified and the grid grows by one row per task.
                        AddNewTask(task);
                    }

                }
            }
            catch (Exception ex)
            {
                log.ErrorFormat("Error pasting Tasks from the clipboard: {0}", ex.ToString());
            }
        }


        /// <summary>
        /// An empty FileName after the dialog closes is treated as a cancelled dialog. Empty file
        /// contents or a null parse result add nothing, and read or parse exceptions are logged.
        /// </summary>
        private void ImportTask()
        {
            try
            {
                using (var fileDialog = new OpenFileDialog())
                {
                    fileDialog.Filter = "Task TML File|*.tml";
                    fileDialog.Title = "Import an Task from File";
                    fileDialog.ShowDialog();
                    if (fileDialog.FileName != "")
                    {
                        var taskData = System.IO.File.ReadAllText(fileDialog.FileName);
                        if (!string.IsNullOrEmpty(taskData))
                        {
                            var task = Scheduler.Task.ImportXML(taskData);
                            if (task != null)
                            {
                                // dont use the same ID for the imported Tasks
                                task.ID = Guid.NewGuid().ToString();
                                AddNewTask(task);
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                log.ErrorFormat("Error importing Tasks from file: {0}", ex.ToString());
            }
        }

        /// <summary>
        /// Only the first selected task is exported, even when several rows are selected. Nothing
        /// is written when its XML is empty or when the save dialog returns no file name.
        /// </summary>
        private void ExportTask()
        {
            try
            {
                var tasks = GetSelectedTasks();
                if (tasks.Count > 0)
                {
                    var exportString = tasks[0].ExportXML();
                    if (!string.IsNullOrEmpty(exportString))
                    {
                        using (var dialog = new SaveFileDialog())
                        {
                            dialog.Filter = "Task TML File|*.tml";
                            dialog.Title = "Save task to File";
                            dialog.ShowDialog();
                            if (dialog.FileName != "")
                            {
                                System.IO.File.WriteAllText(dialog.FileName, exportString);
                            }
                        }
                    }

                }
            }
            catch (Exception ex)
            {
                log.ErrorFormat("Error exporting Tasks to file: {0}", ex.ToString());
            }
        }
        /// <summary>
        /// A new task is added only when the editor dialog closes with OK; its Task property is
        /// then passed to AddNewTask.
        /// </summary>
        private void mnuAddScheduleTask_Click(object sender, EventArgs e)
        {

            using (var form = new ScheduleEditorForm(_groupList, _scheduleDataList, _scriptList))
            {
                if (form.ShowDialog(this) == DialogResult.OK)
                {
                    AddNewTask(form.Task);
                }
            }
        }

        /// <summary>
        /// This item and the daily, weekly and monthly items follow the same pattern with their own
        /// dialogs; the designer code hides these four items in the menu.
        /// </summary>
        private void mnuAddOneTimeTask_Click(object sender, EventArgs e)
        {
            using (var form = new OneTimeScheduleForm())
            {
                if (form.ShowDialog() == DialogResult.OK)
                {
                    AddNewTask(form.Task);
                }
            }
        }
        
        private void AddDaily()
        {
            using (var form = new DailyScheduleForm())
            {
                if (form.ShowDialog() == DialogResult.OK)
                {
                    AddNewTask(form.Task);
                }
            }
        }

        private void AddWeekly()
        {
            using (var form = new WeeklyScheduleForm())
            {
                if (form.ShowDialog() == DialogResult.OK)
                {
                    AddNewTask(form.Task);
                }
            }
        }

        private void mnuAddMonthlyTask_Click(object sender, EventArgs e)
        {
            using (var form = new MontlyScheduleForm())
            {
                if (form.ShowDialog() == DialogResult.OK)
                {
                    AddNewTask(form.Task);
                }
            }
        }

        /// <summary>
        /// Links the data row to the schedule task at the same index, so the order of the
        /// schedule's task list and of the data rows must stay in step.
        /// </summary>
        private void ultraDataSource1_InitializeDataRow(object sender, Infragistics.Win.UltraWinDataSource.InitializeDataRowEventArgs e)
        {
            e.Row.Tag = _scheduleData.Tasks[e.Row.Index];
        }

        /// <summary>
        /// Each requested cell is computed from the task in the row's tag, keyed by the column
        /// names set up in SetUpGrid. For example, a request for the Next Run Time column returns
        /// the date worked out by the task's schedule at that moment.
        /// </summary>
        private void ultraDataSource1_CellDataRequested(object sender, Infragistics.Win.UltraWinDataSource.CellDataRequestedEventArgs e)
        {
            var task = (Scheduler.Task)e.Row.Tag;

            if (e.Column.Key == "ID")
            {
                e.Data = task.ID;
            }
            else if (e.Column.Key == "Trigger")
            {
                e.Data = task.Trigger;
            }
            else if (e.Column.Key == "Schedule Time")
            {
                e.Data = task.ScheduledTime.ToString();
            }
            else if (e.Column.Key == "Next Run Time")
            {
                e.Data = task.Schedule.CalculateNextActiveDate();
            }
            else if (e.Column.Key == "Command")
            {
                e.Data = task.Command.ToString();
            }
            else if (e.Column.Key == "Enabled")
            {
                e.Data = task.Enabled;
            }
            // Turning off caching makes the grid ask again on every read, so changes made to the
            // tagged task show on the next repaint without rebuilding the rows.
            e.CacheData = false;
        }

        private void ugDetails_BeforeRowFilterDropDownPopulate(object sender, BeforeRowFilterDropDownPopulateEventArgs e)
        {
            // Marking the event handled stops the grid from filling the filter drop-down with its
            // own list of values.
            e.Handled = true;
        }

        /// <summary>
        /// Removes the task at the deleted row's index from the schedule before the row goes,
        /// keeping the remaining rows and tasks aligned by index.
        /// </summary>
        private void ultraDataSource1_RowDeleting(object sender, Infragistics.Win.UltraWinDataSource.RowDeletingEventArgs e)
        {
            Scheduler.Task task = _scheduleData.Tasks[e.Row.Index];
            _scheduleData.Tasks.Remove(task);
            _scheduleData.Modified = true;
        }

        #endregion
    }
}
