/*
 * Shows a list of Computer objects in an UltraGrid fed on demand by an UltraDataSource, and lets
 * the user add, edit and remove them before confirming with OK. _computerDetails, keyed by
 * ComputerId, holds the working set. Data source row N is tied to the entry at position N, which
 * InitializeDataRow stores as the row's Tag and CellDataRequested reads whenever a cell is drawn.
 * Every add or removal therefore changes the dictionary and then sets the row count to match.
 * LoadComputerList must run before adding, since it creates the id generator, and GetComputerList
 * returns the edited set afterwards.
 */
namespace SelriRix.SchedulerForms {
    using System;
    using System.Collections.Generic;
    using System.Collections.Specialized;
    using System.ComponentModel;
    using System.Drawing;
    using System.Windows.Forms;
    using SelriRix.ApplicationService.Share;
    using SelriRix.Share;
    using Infragistics.Win.UltraWinDataSource;
    using Infragistics.Win.UltraWinGrid;

    public class ComputerListForm : Form {
        ComputerList _computerList;
        /// <summary>
        /// Insertion order is row order; keys are ComputerId values, so a list holding the same id
        /// twice makes Add throw an ArgumentException.
        /// </summary>
        OrderedDictionary _computerDetails;
        /// <summary>
        /// Created in LoadComputerList, seeded with 0 for a null or empty list or with the list's
        /// GetMaxID otherwise; mnuAdd_Click draws new ids from it.
        /// </summary>
        IdGenerator _idGenerator;
        private SplitContainer splitContainer1;
        private Button btnCancel;
        private Button btnOK;
        private ContextMenuStrip mnuContext;
        private ToolStripMenuItem mnuAdd;
        private ToolStripMenuItem mnuEdit;
        private ToolStripMenuItem mnuRemove;
        private UltraGrid ugComputers;
        private UltraDataSource ultraDataSource1;
        private IContainer components = null;

        public ComputerListForm() {
            _computerDetails = new OrderedDictionary();
            InitializeComponent();
            SetUpGrid();
        }
        
        public void LoadComputerList(ComputerList computerList) {
            // Grid updates are held off until EndUpdate in either branch, so a reload replaces the
            // old rows in one step.
            ugComputers.BeginUpdate();
            ultraDataSource1.Rows.Clear();
            _computerDetails.Clear();
            _computerList = computerList;
            if (_computerList == null || _computerList.Count <= 0)
            {
                _idGenerator = new IdGenerator(0);
                ugComputers.DataSource = ultraDataSource1;
                ugComputers.EndUpdate();
            }
            else
            {
                foreach (Computer comp in _computerList)
                {
                    AddComputerRow(comp);
                }
                // Each AddComputerRow already sets the count; this leaves it equal to the
                // dictionary size once every entry is in.
                ultraDataSource1.Rows.SetCount(_computerDetails.Count);
                ugComputers.DisplayLayout.LoadStyle = LoadStyle.PreloadRows;
                ugComputers.DataSource = ultraDataSource1;
                ugComputers.EndUpdate();            
                _idGenerator = new IdGenerator(_computerList.GetMaxID());
            }
        }

        public ComputerList GetComputerList() {
            ComputerList computers = new ComputerList();
            // Values come back in insertion order, so the result follows the row order with edits
            // and additions included, and is a new list rather than the one passed to
            // LoadComputerList.
            foreach (Computer value in _computerDetails.Values) {
                computers.Add(value);
            }
            return computers;
        }

        /// <summary>
        /// Hides every menu item so the form only picks a row; the caller then reads
        /// SelectedComputerId.
        /// </summary>
        public void SelectComputerOnly() {
            this.Text = "Select a computer";
            mnuAdd.Visible = false;
            mnuEdit.Visible = false;
            mnuRemove.Visible = false;
        }

        public int SelectedComputerId() {
            if (ugComputers.Selected.Rows.Count > 0) {
                // ListIndex is the row's position in the data source, so the Tag there is that
                // row's Computer. Only the first selected row counts, and with none selected the
                // result is 0.
                Computer comp = (Computer)ultraDataSource1.Rows[ugComputers.Selected.Rows[0].ListIndex].Tag;
                return comp.ComputerId;
            }
            return 0;
        }
        
        private void AddComputerRow(Computer comp) {
            // The new last row's index equals the position of the entry just appended, so
            // InitializeDataRow tags it with this Computer.
            _computerDetails.Add(comp.ComputerId, comp);
            ultraDataSource1.Rows.SetCount(_computerDetails.Count);
        }

        private void SetUpGrid() {
            ugComputers.DisplayLayout.ViewStyleBand = ViewStyleBand.Vertical;
            ugComputers.DisplayLayout.Override.FilterUIType = FilterUIType.FilterRow;
            ugComputers.DisplayLayout.Override.HeaderClickAction = HeaderClickAction.SortMulti;
            ugComputers.DisplayLayout.Override.FilterEvaluationTrigger = FilterEvaluationTrigger.OnCellValueChange;
            ugComputers.DisplayLayout.Override.CellClickAction = CellClickAction.RowSelect;
            ugComputers.DisplayLayout.AutoFitStyle = AutoFitStyle.ExtendLastColumn;
            ugComputers.DisplayLayout.ScrollBounds = ScrollBounds.ScrollToFill;
            ugComputers.DisplayLayout.ScrollStyle = ScrollStyle.Immediate;
            ugComputers.DisplayLayout.LoadStyle = LoadStyle.PreloadRows;

            // These keys must match the strings CellDataRequested compares against; a column with
            // any other key gets no data.
            ultraDataSource1.Band.Columns.Add("ComputerId", typeof(int));
            ultraDataSource1.Band.Columns.Add("Description", typeof(string));
            ultraDataSource1.Band.Columns.Add("kWh", typeof(decimal));
        }
        
        private void mnuAdd_Click(object sender, EventArgs e) {
            NewComputer newComputer = new NewComputer();
            if (newComputer.ShowDialog() == DialogResult.OK) {
                Computer comp = newComputer.ComputerInfo;
                // Any id the dialog returned is replaced by the generator's next id.
                comp.ComputerId = _idGenerator.GetNextId();
                AddComputerRow(comp);
            }
            // Reached whether the dialog was accepted or not.
            newComputer.Dispose();
        }

        private void mnuEdit_Click(object sender, EventArgs e) {
            EditComputer();
        }

        private void mnuRemove_Click(object sender, EventArgs e) {
            RemoveSelectedComputers();
        }

        private void ugComputers_DoubleClickRow(object sender, DoubleClickRowEventArgs e) {
            EditComputer();
        }

        private void EditComputer() {
            if (ugComputers.Selected.Rows.Count <= 0) {
                return;
            }
            Computer comp = (Computer)ultraDataSource1.Rows[ugComputers.Selected.Rows[0].ListIndex].Tag;
            if (comp == null) {
                return;
            }
            // The dialog edits a copy, so Cancel leaves the stored Computer untouched; on OK only
            // Description and kWh are copied back and ComputerId stays.
            Computer current = new Computer(comp.ComputerId, comp.Description, comp.kWh);
            ugComputers.BeginUpdate();
            ultraDataSource1.SuspendBindingNotifications();
            NewComputer newComputer = new NewComputer();
            newComputer.ComputerInfo = current;
            if (newComputer.ShowDialog() == DialogResult.OK) {
                current = newComputer.ComputerInfo;
                comp.Description = current.Description;
                comp.kWh = current.kWh;
            }
            newComputer.Dispose();
            ugComputers.EndUpdate();
            // Passing true resumes notifications with a refresh, and since CacheData is false the
            // grid asks CellDataRequested again and shows the edited values.
            ultraDataSource1.ResumeBindingNotifications(true);            
        }        
        
        private void RemoveSelectedComputers() {
            ugComputers.BeginUpdate();
            // The selected rows' ListIndex values are sorted and removed from the highest down, so
            // no removal shifts an index still to be removed. Passing true raises RowDeleting,
            // which drops the matching entry from _computerDetails.
            List<int> indexes = new List<int>();
            foreach (UltraGridRow row in ugComputers.Selected.Rows) {
                indexes.Add(row.ListIndex);
            }
            indexes.Sort();
            for (int i = indexes.Count; i > 0; --i) {
                ultraDataSource1.Rows.RemoveAt(indexes[i - 1], true);
            }
            // The deletions already shrank the dictionary, so this sets the row count to what is
            // left.
            ultraDataSource1.Rows.SetCount(_computerDetails.Count);
            ugComputers.EndUpdate();
        }

        private void btnOK_Click(object sender, EventArgs e) {
            // Setting DialogResult on a modal form closes it with that result.
            DialogResult = DialogResult.OK;
        }

        private void btnCancel_Click(object sender, EventArgs e) {
            DialogResult = DialogResult.Cancel;
        }

        private void ultraDataSource1_InitializeDataRow(object sender, InitializeDataRowEventArgs e) {
            // The argument is an int, so C# picks OrderedDictionary's positional indexer rather
            // than the key lookup: row 2 gets the third entry, not the Computer whose id is 2.
            e.Row.Tag = _computerDetails[e.Row.Index];
        }

        private void ultraDataSource1_CellDataRequested(object sender, CellDataRequestedEventArgs e) {
            Computer comp = (Computer)e.Row.Tag;
            if (e.Column.Key == "ComputerId") {
                e.Data = comp.ComputerId;
            } else if (e.Column.Key == "Description") {
                e.Data = comp.Description;
            } else if (e.Column.Key == "kWh") {
                e.Data = comp.kWh;
            }
            // Not caching means every paint reads the Computer fields again, which is what lets
            // EditComputer change them in place.
            e.CacheData = false;
        }

        private void ultraDataSource1_RowDeleting(object sender, RowDeletingEventArgs e) {
            // Removing the entry at the row's own index keeps the remaining rows lined up with
            // their entries. The caller's list is left as it was; GetComputerList returns the result.
            _computerDetails.RemoveAt(e.Row.Index);
        }

        protected override void Dispose(bool disposing) {
            if (disposing && (components != null)) {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// The Add, Edit and Remove menu hangs on the grid; OK is the accept button and Cancel the
        /// cancel button, and the data source events are wired here.
        /// </summary>
        private void InitializeComponent() {
            this.components = new Container();
            ComponentResourceManager resources = new ComponentResourceManager(typeof(ComputerListForm));
            this.splitContainer1 = new SplitContainer();
            this.ugComputers = new UltraGrid();
            this.mnuContext = new ContextMenuStrip(this.components);
            this.mnuAdd = new ToolStripMenuItem();
            this.mnuEdit = new ToolStripMenuItem();
            this.mnuRemove = new ToolStripMenuItem();
            this.btnCancel = new Button();
            this.btnOK = new Button();
            this.ultraDataSource1 = new UltraDataSource(this.components);
            this.splitContainer1.Panel1.SuspendLayout();
            this.splitContainer1.Panel2.SuspendLayout();
            this.splitContainer1.SuspendLayout();
            ((ISupportInitialize)(this.ugComputers)).BeginInit();
            this.mnuContext.SuspendLayout();
            ((ISupportInitialize)(this.ultraDataSource1)).BeginInit();
            this.SuspendLayout();
            // 
            // splitContainer1
            // 
            this.splitContainer1.Dock = DockStyle.Fill;
            this.splitContainer1.IsSplitterFixed = true;
            this.splitContainer1.Location = new Point(0, 0);
            this.splitContainer1.Name = "splitContainer1";
            this.splitContainer1.Orientation = Orientation.Horizontal;
            this.splitContainer1.Panel1.Controls.Add(this.ugComputers);
            this.splitContainer1.Panel2.Controls.Add(this.btnCancel);
            this.splitContainer1.Panel2.Controls.Add(this.btnOK);
            this.splitContainer1.Size = new Size(476, 373);
            this.splitContainer1.SplitterDistance = 327;
            this.splitContainer1.TabIndex = 0;
            // 
            // ugComputers
            // 
            this.ugComputers.ContextMenuStrip = this.mnuContext;
            this.ugComputers.Dock = DockStyle.Fill;
            this.ugComputers.Location = new Point(0, 0);
            this.ugComputers.Name = "ugComputers";
            this.ugComputers.Size = new Size(476, 327);
            this.ugComputers.TabIndex = 4;
            this.ugComputers.DoubleClickRow += new DoubleClickRowEventHandler(this.ugComputers_DoubleClickRow);
            // 
            // mnuContext
            // 
            this.mnuContext.Items.AddRange(new ToolStripItem[] {
                this.mnuAdd,
                this.mnuEdit,
                this.mnuRemove});
            this.mnuContext.Name = "mnuContext";
            this.mnuContext.Size = new Size(154, 70);
            // 
            // mnuAdd
            // 
            this.mnuAdd.Name = "mnuAdd";
            this.mnuAdd.Size = new Size(153, 22);
            this.mnuAdd.Text = "Add Computer";
            this.mnuAdd.Click += new EventHandler(this.mnuAdd_Click);
            // 
            // mnuEdit
            // 
            this.mnuEdit.Name = "mnuEdit";
            this.mnuEdit.Size = new Size(153, 22);
            this.mnuEdit.Text = "Edit Computer";
            this.mnuEdit.Click += new EventHandler(this.mnuEdit_Click);
            // 
            // mnuRemove
            // 
            this.mnuRemove.Name = "mnuRemove";
            this.mnuRemove.Size = new Size(153, 22);
            this.mnuRemove.Text = "Remove";
            this.mnuRemove.Click += new EventHandler(this.mnuRemove_Click);
            // 
            // btnCancel
            // 
            this.btnCancel.DialogResult = DialogResult.Cancel;
            this.btnCancel.Location = new Point(398, 7);
            this.btnCancel.Name = "btnCancel";
            this.btnCancel.Size = new Size(75, 23);
            this.btnCancel.TabIndex = 1;
            this.btnCancel.Text = "Cancel";
            this.btnCancel.UseVisualStyleBackColor = true;
            this.btnCancel.Click += new EventHandler(this.btnCancel_Click);
            // 
            // btnOK
            // 
            this.btnOK.Location = new Point(317, 7);
            this.btnOK.Name = "btnOK";
            this.btnOK.Size = new Size(75, 23);
            this.btnOK.TabIndex = 0;
            this.btnOK.Text = "OK";
            this.btnOK.UseVisualStyleBackColor = true;
            this.btnOK.Click += new EventHandler(this.btnOK_Click);
            // 
            // ultraDataSource1
            // 
            this.ultraDataSource1.InitializeDataRow += new InitializeDataRowEventHandler(this.ultraDataSource1_InitializeDataRow);
            this.ultraDataSource1.RowDeleting += new RowDeletingEventHandler(this.ultraDataSource1_RowDeleting);
            this.ultraDataSource1.CellDataRequested += new CellDataRequestedEventHandler(this.ultraDataSource1_CellDataRequested);
            // 
            // ComputerListForm
            // 
            this.AcceptButton = this.btnOK;
            this.AutoScaleDimensions = new SizeF(6F, 13F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.CancelButton = this.btnCancel;
            this.ClientSize = new Size(476, 373);
            this.Controls.Add(this.splitContainer1);
            this.Icon = ((Icon)(resources.GetObject("$this.Icon")));
            this.Name = "ComputerListForm";
            this.StartPosition = FormStartPosition.CenterParent;
            this.Text = "Computer Management";
            this.splitContainer1.Panel1.ResumeLayout(false);
            this.splitContainer1.Panel2.ResumeLayout(false);
            this.splitContainer1.ResumeLayout(false);
            ((ISupportInitialize)(this.ugComputers)).EndInit();
            this.mnuContext.ResumeLayout(false);
            ((ISupportInitialize)(this.ultraDataSource1)).EndInit();
            this.ResumeLayout(false);
        }
    }
}
