/*
 * Shows scripts in a read-only, full-row-select grid bound to a DataTable with ScriptID, Name,
 * Description and Args columns, built once by SetUpGrid in the constructor. Callers set ScriptList
 * first, then fill the table with plain scripts through LoadScriptList or with run entries through
 * LoadRunScriptInfoList, whose rows are resolved against that list. GetRunScriptInfoList reads the
 * table back, so the move methods reorder by reinserting rows into the table.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Windows.Forms;
using SelriRix.Share.Scripts;

namespace SelriRix.SchedulerForms.Controls
{
    public partial class ScriptListCtrl : UserControl
    {
        /// <summary>
        /// Source of names and descriptions for run rows; AddRunScriptRow looks entries up in it by
        /// ScriptID, so it must be set first.
        /// </summary>
        private ScriptList          _scriptList;
        /// <summary>
        /// Last list passed in; later edits live only in _table, which GetRunScriptInfoList reads.
        /// </summary>
        private List<RunScriptInfo> _runScriptInfoList;
        /// <summary>
        /// Its columns are added without a type, so every cell holds a string.
        /// </summary>
        private DataTable           _table;

        public ScriptListCtrl()
        {
            InitializeComponent();
            SetUpGrid();
        }

        public ScriptList ScriptList
        {
            get { return _scriptList; }
            set { _scriptList = value; }
        }

        public void LoadScriptList()
        {
            // Rows are appended, not replaced, so calling this twice lists each script twice; a
            // null or empty list adds nothing.
            if (_scriptList == null || _scriptList.Count <= 0)
                return;

            foreach (var script in _scriptList)
            {
                AddScriptRow(script);
            }
        }

        /// <summary>
        /// Leaves Args as DBNull, which GetRunScriptInfoList turns into an empty string.
        /// </summary>
        public void AddScriptRow(Script script)
        {
            DataRow row = _table.NewRow();
            row["ScriptID"]    = script.ScriptID;
            row["Name"]        = script.Name;
            row["Description"] = script.Description;

            _table.Rows.Add(row);
        }

        public List<int> GetSelectedScriptIds()
        {
            var selectedScriptIds = new List<int>();
            DataGridViewSelectedRowCollection selRows = dgvScriptList.SelectedRows;
            foreach (DataGridViewRow row in selRows)
            {
                // Cell values are strings such as "7", parsed back to 7 here.
                var scriptId = Convert.ToInt32(row.Cells["ScriptID"].Value);
                selectedScriptIds.Add(scriptId);
            }

            return selectedScriptIds;
        }

        public void LoadRunScriptInfoList(List<RunScriptInfo> runScriptInfoList)
        {
            // Clears the read-only flag set in the designer, and it stays cleared afterwards.
            dgvScriptList.ReadOnly = false;
            _runScriptInfoList = runScriptInfoList;
            foreach (var rsInfo in _runScriptInfoList)
            {
                AddRunScriptRow(rsInfo);
            }
        }

        public void AddRunScriptRow(RunScriptInfo rsInfo)
        {
            Script script = _scriptList[rsInfo.ScriptID];
            // An entry whose ScriptID the lookup maps to null is dropped silently, so the table
            // can hold fewer rows than the list.
            if (script != null)
            {
                DataRow row = _table.NewRow();
                row["ScriptID"]    = script.ScriptID;
                row["Name"]        = script.Name;
                row["Description"] = script.Description;
                row["Args"]        = rsInfo.Args;

                _table.Rows.Add(row);
            }
        }

        /// <summary>
        /// Inserts at a table position instead of appending; the move methods use it to put a row
        /// back one place higher or lower.
        /// </summary>
        public void AddRunScriptRow(RunScriptInfo rsInfo, int index)
        {
            Script script = _scriptList[rsInfo.ScriptID];
            DataRow row = _table.NewRow();
            row["ScriptID"] = script.ScriptID;
            row["Name"] = script.Name;
            row["Description"] = script.Description;
            row["Args"] = rsInfo.Args;
            _table.Rows.InsertAt(row, index);
        }

        public List<RunScriptInfo> GetRunScriptInfoList()
        {
            var runScriptInfoList = new List<RunScriptInfo>();
            RunScriptInfo rsInfo;
            
            // Walks the table in row order, so inserts made by the move methods decide the order
            // of the returned list.
            foreach (DataRow row in _table.Rows)
            {
                rsInfo = new RunScriptInfo();
                rsInfo.ScriptID = Convert.ToInt32(row["ScriptID"]);
                rsInfo.Args = Convert.ToString(row["Args"]);
                runScriptInfoList.Add(rsInfo);

            }

            return runScriptInfoList;
        }

        public void RemoveSelecteRows()
        {
            DataGridViewSelectedRowCollection selRows = dgvScriptList.SelectedRows;
            foreach (DataGridViewRow row in selRows)
            {
                dgvScriptList.Rows.Remove(row);    
            }
        }

        public void HideArgs()
        {
            dgvScriptList.Columns["Args"].Visible = false;
        }

        /// <summary>
        /// Only the first row in the selection moves. Example: the row at index 2 has its ID and
        /// Args copied, is removed and reinserted at index 1; then all rows are deselected and row
        /// 1 is selected so repeated calls keep moving it. A row at index 0 stays put.
        /// </summary>
        public void MoveRowsUp()
        {
            DataGridViewSelectedRowCollection selRows = dgvScriptList.SelectedRows;
            if (selRows != null && selRows.Count > 0)
            {
                var rsInfo = new RunScriptInfo();
                int index = selRows[0].Index;
                
                if (index > 0)
                {
                    rsInfo.ScriptID = Convert.ToInt32(selRows[0].Cells["ScriptID"].Value);
                    rsInfo.Args = Convert.ToString(selRows[0].Cells["Args"].Value);
                    dgvScriptList.Rows[index].Selected = false;
                    dgvScriptList.Rows.Remove(selRows[0]);
                    index = index - 1;
                    AddRunScriptRow(rsInfo, index);
                    foreach (DataGridViewRow row in dgvScriptList.Rows)
                    {
                        row.Selected = false;
                    }
                    dgvScriptList.Rows[index].Selected = true;
                }
            }
        }

        /// <summary>
        /// Mirror of MoveRowsUp: with 4 rows, the row at index 1 is reinserted at index 2, while
        /// the row at index 3 is not moved.
        /// </summary>
        public void MoveRowsDown()
        {
            DataGridViewSelectedRowCollection selRows = dgvScriptList.SelectedRows;
            if (selRows != null && selRows.Count > 0)
            {
                var rsInfo = new RunScriptInfo();
                int index = selRows[0].Index;
                if (index < dgvScriptList.Rows.Count - 1)
                {
                    rsInfo.ScriptID = Convert.ToInt32(selRows[0].Cells["ScriptID"].Value);
                    rsInfo.Args = Convert.ToString(selRows[0].Cells["Args"].Value);
                    dgvScriptList.Rows.Remove(selRows[0]);
                    dgvScriptList.Rows[index].Selected = false;
                    index = index + 1;
                    AddRunScriptRow(rsInfo, index);
                    foreach (DataGridViewRow row in dgvScriptList.Rows)
                    {
                        row.Selected = false;
                    }
                    dgvScriptList.Rows[index].Selected = true;
                }
            }
        }

        private void SetUpGrid()
        {
            _table = new DataTable("ScriptList");
            _table.Columns.Add("ScriptID");
            _table.Columns.Add("Name");
            _table.Columns.Add("Description");
            _table.Columns.Add("Args");
            dgvScriptList.BindDataTable(_table);
        }
    }
}
