// Stand-in for Infragistics.Win.UltraWinGrid (NetAdvantage Windows Forms, not served): only the
// members 010 uses. The grid is a DataGridView in virtual mode over an UltraDataSource: it asks the
// data source for each cell, sorts by the band's sorted columns and selects whole rows.
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using Infragistics.Win.UltraWinDataSource;

namespace Infragistics.Win.UltraWinGrid
{
    /// <summary>
    /// Keeps a shown list of data rows that RefreshRows rebuilds and sorts by the band's
    /// SortedColumns whenever the data source raises Changed outside BeginUpdate and EndUpdate, and
    /// when EndUpdate brings the count to zero. The DataGridView asks for each cell through
    /// CellValueNeeded, and double clicks and selections are mapped through that list back to data
    /// rows, not screen positions.
    /// </summary>
    public enum ViewStyleBand { Vertical, OutlookGroupBy }
    public enum FilterUIType { FilterRow }
    public enum HeaderClickAction { SortMulti }
    public enum FilterEvaluationTrigger { OnCellValueChange }
    public enum CellClickAction { RowSelect }
    public enum AutoFitStyle { None, ResizeAllColumns, ExtendLastColumn }
    public enum ScrollBounds { ScrollToLastItem, ScrollToFill }
    public enum ScrollStyle { Immediate }
    public enum LoadStyle { PreloadRows }

    public class UltraGridOverride
    {
        public FilterUIType FilterUIType { get; set; }
        public HeaderClickAction HeaderClickAction { get; set; }
        public FilterEvaluationTrigger FilterEvaluationTrigger { get; set; }
        public CellClickAction CellClickAction { get; set; }
    }

    public class UltraGridColumn
    {
        private readonly DataGridViewColumn _column;

        internal UltraGridColumn(DataGridViewColumn column)
        {
            _column = column;
        }

        public string Key
        {
            get { return _column.Name; }
        }

        public int Width
        {
            get { return _column.Width; }
            set
            {
                _column.AutoSizeMode = DataGridViewAutoSizeColumnMode.None;
                _column.Width = value;
            }
        }
    }

    public class ColumnsCollection
    {
        internal readonly List<UltraGridColumn> Columns = new List<UltraGridColumn>();

        /// <summary>
        /// Null for a key the band does not have.
        /// </summary>
        public UltraGridColumn this[string key]
        {
            get { return Columns.Find(c => c.Key == key); }
        }
    }

    public class SortedColumnsCollection
    {
        internal readonly List<KeyValuePair<string, bool>> Sorts = new List<KeyValuePair<string, bool>>();

        /// <summary>
        /// Sorts the rows by this column after those already added; a column added again keeps its
        /// place and takes the new direction.
        /// </summary>
        public void Add(string key, bool descending)
        {
            int index = Sorts.FindIndex(s => s.Key == key);
            if (index >= 0)
            {
                Sorts[index] = new KeyValuePair<string, bool>(key, descending);
            }
            else
            {
                Sorts.Add(new KeyValuePair<string, bool>(key, descending));
            }
        }
    }

    public class UltraGridBand
    {
        internal UltraGridBand()
        {
            Columns = new ColumnsCollection();
            SortedColumns = new SortedColumnsCollection();
        }

        public ColumnsCollection Columns { get; private set; }
        public SortedColumnsCollection SortedColumns { get; private set; }
    }

    public class UltraGridLayout
    {
        internal UltraGridLayout()
        {
            Override = new UltraGridOverride();
            Bands = new List<UltraGridBand> { new UltraGridBand() };
        }

        /// <summary>
        /// Only AutoFitStyle is read, once, when DataSource is set, and None acts like
        /// ExtendLastColumn; the other settings change nothing in this stub, whereas the library's
        /// grid applies each of them.
        /// </summary>
        public ViewStyleBand ViewStyleBand { get; set; }
        public UltraGridOverride Override { get; private set; }
        public AutoFitStyle AutoFitStyle { get; set; }
        public ScrollBounds ScrollBounds { get; set; }
        public ScrollStyle ScrollStyle { get; set; }
        public LoadStyle LoadStyle { get; set; }
        public List<UltraGridBand> Bands { get; private set; }
    }

    public class UltraGridCell
    {
        private readonly UltraGridRow _row;
        private readonly string _key;

        internal UltraGridCell(UltraGridRow row, string key)
        {
            _row = row;
            _key = key;
        }

        public object Value
        {
            get { return _row.Grid.GetValue(_row.DataRow, _key); }
        }
    }

    public class CellsCollection
    {
        private readonly UltraGridRow _row;

        internal CellsCollection(UltraGridRow row)
        {
            _row = row;
        }

        public UltraGridCell this[string key]
        {
            get { return new UltraGridCell(_row, key); }
        }
    }

    public class UltraGridRow
    {
        internal UltraGridRow(UltraGrid grid, UltraDataRow dataRow)
        {
            Grid = grid;
            DataRow = dataRow;
            Cells = new CellsCollection(this);
        }

        internal UltraGrid Grid { get; private set; }
        internal UltraDataRow DataRow { get; private set; }

        /// <summary>
        /// The row's index in the data source, whatever the sort.
        /// </summary>
        public int ListIndex
        {
            get { return DataRow.Index; }
        }

        public CellsCollection Cells { get; private set; }
    }

    public class SelectedRowsCollection : IEnumerable<UltraGridRow>
    {
        private readonly List<UltraGridRow> _rows;

        internal SelectedRowsCollection(List<UltraGridRow> rows)
        {
            _rows = rows;
        }

        public int Count
        {
            get { return _rows.Count; }
        }

        public UltraGridRow this[int index]
        {
            get { return _rows[index]; }
        }

        public IEnumerator<UltraGridRow> GetEnumerator()
        {
            return _rows.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }

    public class Selected
    {
        private readonly UltraGrid _grid;

        internal Selected(UltraGrid grid)
        {
            _grid = grid;
        }

        /// <summary>
        /// The selected rows still in the data source, top to bottom.
        /// </summary>
        public SelectedRowsCollection Rows
        {
            get { return new SelectedRowsCollection(_grid.GetSelectedRows()); }
        }
    }

    public class DoubleClickRowEventArgs : EventArgs
    {
        public DoubleClickRowEventArgs(UltraGridRow row)
        {
            Row = row;
        }

        public UltraGridRow Row { get; private set; }
    }

    public class BeforeRowFilterDropDownPopulateEventArgs : EventArgs
    {
        public bool Handled { get; set; }
    }

    public delegate void DoubleClickRowEventHandler(object sender, DoubleClickRowEventArgs e);
    public delegate void BeforeRowFilterDropDownPopulateEventHandler(object sender, BeforeRowFilterDropDownPopulateEventArgs e);

    public class UltraGrid : UserControl, ISupportInitialize
    {
        private readonly Label _caption;
        private readonly DataGridView _view;
        private UltraDataSource _dataSource;
        private List<UltraDataRow> _shown = new List<UltraDataRow>();
        private int _updating;

        public UltraGrid()
        {
            DisplayLayout = new UltraGridLayout();
            Selected = new Selected(this);
            _view = new DataGridView
            {
                Dock = DockStyle.Fill,
                VirtualMode = true,
                ReadOnly = true,
                AllowUserToAddRows = false,
                AllowUserToDeleteRows = false,
                RowHeadersVisible = false,
                SelectionMode = DataGridViewSelectionMode.FullRowSelect,
                AutoSizeColumnsMode = DataGridViewAutoSizeColumnsMode.Fill
            };
            _view.CellValueNeeded += (s, e) =>
            {
                if (e.RowIndex < _shown.Count && _dataSource != null)
                {
                    e.Value = GetValue(_shown[e.RowIndex], _view.Columns[e.ColumnIndex].Name);
                }
            };
            _view.CellDoubleClick += (s, e) =>
            {
                DoubleClickRowEventHandler handler = DoubleClickRow;
                if (e.RowIndex >= 0 && e.RowIndex < _shown.Count && handler != null)
                {
                    handler(this, new DoubleClickRowEventArgs(new UltraGridRow(this, _shown[e.RowIndex])));
                }
            };
            _caption = new Label { Dock = DockStyle.Top, Visible = false, BackColor = Color.FromArgb(191, 219, 255), TextAlign = ContentAlignment.MiddleLeft };
            Controls.Add(_view);
            Controls.Add(_caption);
        }

        public UltraGridLayout DisplayLayout { get; private set; }
        public Selected Selected { get; private set; }

        public object DataSource
        {
            get { return _dataSource; }
            set
            {
                if (_dataSource != null)
                {
                    _dataSource.Changed -= OnDataChanged;
                }
                // Only an UltraDataSource is taken: another list source fails the cast and null
                // fails at the event hookup, whereas the library's grid binds other sources and
                // takes null to unbind.
                _dataSource = (UltraDataSource)value;
                _dataSource.Changed += OnDataChanged;
                BuildColumns();
                RefreshRows();
            }
        }

        /// <summary>
        /// The caption shown above the rows.
        /// </summary>
        public override string Text
        {
            get { return base.Text; }
            set
            {
                base.Text = value;
                _caption.Text = value;
                _caption.Visible = !string.IsNullOrEmpty(value);
            }
        }

        public event DoubleClickRowEventHandler DoubleClickRow;
        /// <summary>
        /// Nothing raises this event and no filter row is shown in this stub, whatever FilterUIType
        /// says, unlike the library's grid.
        /// </summary>
        public event BeforeRowFilterDropDownPopulateEventHandler BeforeRowFilterDropDownPopulate;

        public void BeginInit()
        {
        }

        public void EndInit()
        {
        }

        public void BeginUpdate()
        {
            _updating++;
        }

        public void EndUpdate()
        {
            EndUpdate(true);
        }

        /// <summary>
        /// The invalidate argument is ignored, and the rows are rebuilt either way once no update
        /// is left open.
        /// </summary>
        public void EndUpdate(bool invalidate)
        {
            if (_updating > 0)
            {
                _updating--;
            }
            if (_updating == 0)
            {
                RefreshRows();
            }
        }

        protected override void OnContextMenuStripChanged(EventArgs e)
        {
            base.OnContextMenuStripChanged(e);
            _view.ContextMenuStrip = ContextMenuStrip;
        }

        internal object GetValue(UltraDataRow row, string key)
        {
            foreach (UltraDataColumn column in _dataSource.Band.Columns)
            {
                if (column.Key == key)
                {
                    return _dataSource.GetCellData(row, column);
                }
            }
            return null;
        }

        internal List<UltraGridRow> GetSelectedRows()
        {
            var rows = new List<UltraGridRow>();
            for (int i = 0; i < _shown.Count && i < _view.Rows.Count; i++)
            {
                if (_view.Rows[i].Selected && _shown[i].Index >= 0)
                {
                    rows.Add(new UltraGridRow(this, _shown[i]));
                }
            }
            return rows;
        }

        private void OnDataChanged(object sender, EventArgs e)
        {
            if (_updating == 0)
            {
                RefreshRows();
            }
        }

        private void BuildColumns()
        {
            ColumnsCollection columns = DisplayLayout.Bands[0].Columns;
            _view.Columns.Clear();
            columns.Columns.Clear();
            foreach (UltraDataColumn column in _dataSource.Band.Columns)
            {
                // Header clicks do not sort in this stub, so rows follow only the SortedColumns
                // added in code, while the library's grid sorts on header click under SortMulti.
                var viewColumn = new DataGridViewTextBoxColumn { Name = column.Key, HeaderText = column.Key, ValueType = column.DataType, SortMode = DataGridViewColumnSortMode.NotSortable };
                _view.Columns.Add(viewColumn);
                columns.Columns.Add(new UltraGridColumn(viewColumn));
            }
            if (DisplayLayout.AutoFitStyle != AutoFitStyle.ResizeAllColumns)
            {
                _view.AutoSizeColumnsMode = DataGridViewAutoSizeColumnsMode.None;
                if (_view.Columns.Count > 0)
                {
                    _view.Columns[_view.Columns.Count - 1].AutoSizeMode = DataGridViewAutoSizeColumnMode.Fill;
                }
            }
        }

        /// <summary>
        /// Shows the data source's rows in sorted order, keeping the selection of rows still there.
        /// </summary>
        private void RefreshRows()
        {
            if (_dataSource == null)
            {
                return;
            }
            var selected = new List<UltraDataRow>();
            foreach (UltraGridRow row in GetSelectedRows())
            {
                selected.Add(row.DataRow);
            }
            var rows = new List<UltraDataRow>(_dataSource.Rows);
            List<KeyValuePair<string, bool>> sorts = DisplayLayout.Bands[0].SortedColumns.Sorts;
            if (sorts.Count > 0)
            {
                // A stable sort, so rows with equal keys keep their data source order.
                var keys = new Dictionary<UltraDataRow, int>();
                for (int i = 0; i < rows.Count; i++)
                {
                    keys[rows[i]] = i;
                }
                rows.Sort((a, b) =>
                {
                    foreach (KeyValuePair<string, bool> sort in sorts)
                    {
                        int result = Comparer.Default.Compare(GetValue(a, sort.Key), GetValue(b, sort.Key));
                        if (result != 0)
                        {
                            return sort.Value ? -result : result;
                        }
                    }
                    return keys[a].CompareTo(keys[b]);
                });
            }
            _shown = rows;
            _view.RowCount = 0;
            _view.RowCount = rows.Count;
            _view.ClearSelection();
            for (int i = 0; i < rows.Count; i++)
            {
                _view.Rows[i].Selected = selected.Contains(rows[i]);
            }
            _view.Invalidate();
        }
    }
}
