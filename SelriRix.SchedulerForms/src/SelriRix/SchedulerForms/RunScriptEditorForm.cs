using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using SelriRix.SchedulerForms.Controls;
using SelriRix.Share.Scripts;

namespace SelriRix.SchedulerForms
{
    /// <summary>
    /// Chooses the scripts a script command runs, their order and their arguments: scripts are
    /// added from the list of all scripts on the left to the run list on the right.
    /// </summary>
    public class RunScriptEditorForm : Form
    {
        private ScriptListCtrl scriptListCtrl;
        private ScriptListCtrl runScriptListCtrl;
        private Button btnAdd;
        private Button btnRemove;
        private Button btnUp;
        private Button btnDown;
        private Button btnOK;
        private Button btnCancel;

        public RunScriptEditorForm()
        {
            InitializeComponent();
        }

        /// <summary>
        /// The scripts to choose from; set before RunScriptInfoList.
        /// </summary>
        public ScriptList ScriptList
        {
            set
            {
                scriptListCtrl.ScriptList = value;
                runScriptListCtrl.ScriptList = value;
                scriptListCtrl.LoadScriptList();
            }
        }

        /// <summary>
        /// The scripts to run, in the order of the run list.
        /// </summary>
        public List<RunScriptInfo> RunScriptInfoList
        {
            get { return runScriptListCtrl.GetRunScriptInfoList(); }
            set { runScriptListCtrl.LoadRunScriptInfoList(value); }
        }

        private void RunScriptEditorForm_Load(object sender, EventArgs e)
        {
            // The grid makes its columns when it is shown.
            scriptListCtrl.HideArgs();
        }

        private void btnAdd_Click(object sender, EventArgs e)
        {
            foreach (int scriptId in scriptListCtrl.GetSelectedScriptIds())
            {
                runScriptListCtrl.AddRunScriptRow(new RunScriptInfo { ScriptID = scriptId });
            }
        }

        private void btnRemove_Click(object sender, EventArgs e)
        {
            runScriptListCtrl.RemoveSelecteRows();
        }

        private void btnUp_Click(object sender, EventArgs e)
        {
            runScriptListCtrl.MoveRowsUp();
        }

        private void btnDown_Click(object sender, EventArgs e)
        {
            runScriptListCtrl.MoveRowsDown();
        }

        private void InitializeComponent()
        {
            scriptListCtrl = new ScriptListCtrl { Name = "scriptListCtrl", Location = new Point(12, 12), Size = new Size(240, 300) };
            runScriptListCtrl = new ScriptListCtrl { Name = "runScriptListCtrl", Location = new Point(340, 12), Size = new Size(300, 300) };
            btnAdd = new Button { Name = "btnAdd", Text = "Add >", Location = new Point(258, 60), Size = new Size(75, 23) };
            btnRemove = new Button { Name = "btnRemove", Text = "< Remove", Location = new Point(258, 90), Size = new Size(75, 23) };
            btnUp = new Button { Name = "btnUp", Text = "Up", Location = new Point(258, 150), Size = new Size(75, 23) };
            btnDown = new Button { Name = "btnDown", Text = "Down", Location = new Point(258, 180), Size = new Size(75, 23) };
            btnOK = new Button { Name = "btnOK", Text = "OK", DialogResult = DialogResult.OK, Location = new Point(484, 322), Size = new Size(75, 23) };
            btnCancel = new Button { Name = "btnCancel", Text = "Cancel", DialogResult = DialogResult.Cancel, Location = new Point(565, 322), Size = new Size(75, 23) };
            btnAdd.Click += new EventHandler(btnAdd_Click);
            btnRemove.Click += new EventHandler(btnRemove_Click);
            btnUp.Click += new EventHandler(btnUp_Click);
            btnDown.Click += new EventHandler(btnDown_Click);
            Load += new EventHandler(RunScriptEditorForm_Load);
            AcceptButton = btnOK;
            CancelButton = btnCancel;
            ClientSize = new Size(652, 357);
            Controls.AddRange(new Control[] { scriptListCtrl, runScriptListCtrl, btnAdd, btnRemove, btnUp, btnDown, btnOK, btnCancel });
            StartPosition = FormStartPosition.CenterParent;
            Text = "Scripts to Run";
        }
    }
}
