/*
 * Shows the run entries of a schedule in a read-only grid and lets the user change them through an
 * editor dialog. The ScriptList setter stores the scripts and seeds an IdGenerator from their
 * highest ID, and the RunScriptInfoList setter stores the entries and rebuilds the table.
 * ScriptList should be set first, or the rebuild shows nothing.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Reflection;
using System.Windows.Forms;
using log4net;
using SelriRix.Share;
using SelriRix.Share.Scripts;

namespace SelriRix.SchedulerForms.Controls
{
    public partial class ScriptSelectorCtrl : UserControl
    {
        private static readonly ILog log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        private ScriptList          _scriptList;
        private DataTable           _table;
        private IdGenerator         _idGenerator;
        private List<RunScriptInfo> _runScriptInfoList;

        public ScriptSelectorCtrl()
        {
            InitializeComponent();
            // In the designer no table is built or bound, and the run list stays null.
            if (!DesignMode)
            {
                _runScriptInfoList = new List<RunScriptInfo>();
                SetUpGrid();
            }
        }

        public ScriptList ScriptList
        {
            get { return _scriptList; }
            set 
            { 
                _scriptList = value;
                // A null or empty list seeds the generator with 0; otherwise it is seeded with the
                // highest script ID.
                if (_scriptList == null || _scriptList.Count <= 0)
                    _idGenerator = new IdGenerator(0);
                else
                    _idGenerator = new IdGenerator(_scriptList.GetMaxID());
            }
        }

        public List<RunScriptInfo> RunScriptInfoList
        {
            get { return _runScriptInfoList; }
            set 
            { 
                _runScriptInfoList = value;
                LoadRunSciptList();
            }
        }

        public void LoadRunSciptList()
        {
            // Without scripts nothing is loaded; the table is not cleared on this path, so earlier
            // rows stay.
            if (_scriptList == null || _scriptList.Count <= 0)
            {
                _idGenerator = new IdGenerator(0);
                return;
            }

            _table.Clear();
            // Any exception, such as from an entry whose ID has no script or a null entry list, is
            // logged and the rows added before it remain; EndLoadData always runs to resume table
            // notifications.
            try
            {
                _table.BeginLoadData();
                foreach (var rsInfo in _runScriptInfoList)
                {
                    Script script = _scriptList[rsInfo.ScriptID];
                    DataRow row = _table.NewRow();
                    row["ScriptID"] = script.ScriptID;
                    row["Name"] = script.Name;
                    row["Description"] = script.Description;
                    row["Args"] = rsInfo.Args;
                    _table.Rows.Add(row);
                }

            }
            catch(Exception ex)
            {
                log.ErrorFormat("Error loading script list: {0}", ex.ToString());
            }
            finally
            {
                _table.EndLoadData();
            }
        }

        private void SetUpGrid()
        {
            _table = new DataTable("ScriptList");
            _table.Columns.Add("ScriptID");
            _table.Columns.Add("Name");
            _table.Columns.Add("Description");
            _table.Columns.Add("Args");
            dgvRunScriptList.BindDataTable(_table);
        }

        private void mnuEdit_Click(object sender, EventArgs e)
        {
            using (var editor = new RunScriptEditorForm())
            {
                editor.ScriptList = _scriptList;
                editor.RunScriptInfoList = _runScriptInfoList;
                // On Cancel the control keeps its current list; on OK the dialog's list replaces
                // it and the grid is rebuilt.
                if (editor.ShowDialog() == DialogResult.OK)
                {
                    _runScriptInfoList = editor.RunScriptInfoList;
                    LoadRunSciptList();
                }
            }
        }
    }
}
