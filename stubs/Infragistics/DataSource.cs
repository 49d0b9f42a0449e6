// Stand-in for Infragistics.Win.UltraWinDataSource (NetAdvantage Windows Forms, not served): only the
// members 010 uses. A virtual data source: it holds rows without values and asks its CellDataRequested
// handler for each cell; a bound UltraGrid is told when its rows change.
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;

namespace Infragistics.Win.UltraWinDataSource
{
    /// <summary>
    /// Each row keeps a cache keyed by column key. GetCellData returns a cached value, or else
    /// raises CellDataRequested and stores the handler's Data unless the handler cleared CacheData.
    /// ResumeBindingNotifications clears every row's cache and, when reset is true, raises Changed.
    /// Changed fires only while the suspend count is zero. A row's Index always equals its list
    /// position and becomes -1 once the row is removed. RowDeleting can cancel RemoveAt only when
    /// raiseEvents is true.
    /// </summary>
    public class UltraDataColumn
    {
        internal UltraDataColumn(string key, Type dataType)
        {
            Key = key;
            DataType = dataType;
        }

        public string Key { get; private set; }
        public Type DataType { get; private set; }
    }

    public class UltraDataColumnsCollection : IEnumerable<UltraDataColumn>
    {
        private readonly List<UltraDataColumn> _columns = new List<UltraDataColumn>();

        public UltraDataColumn Add(string key, Type dataType)
        {
            var column = new UltraDataColumn(key, dataType);
            _columns.Add(column);
            return column;
        }

        public IEnumerator<UltraDataColumn> GetEnumerator()
        {
            return _columns.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }

    public class UltraDataBand
    {
        internal UltraDataBand()
        {
            Columns = new UltraDataColumnsCollection();
        }

        public UltraDataColumnsCollection Columns { get; private set; }
    }

    public class UltraDataRow
    {
        internal readonly Dictionary<string, object> Cache = new Dictionary<string, object>();

        /// <summary>
        /// Position in the data source; -1 once the row is removed.
        /// </summary>
        public int Index { get; internal set; }
        public object Tag { get; set; }
    }

    public class UltraDataRowsCollection : IEnumerable<UltraDataRow>
    {
        private readonly UltraDataSource _owner;
        private readonly List<UltraDataRow> _rows = new List<UltraDataRow>();

        internal UltraDataRowsCollection(UltraDataSource owner)
        {
            _owner = owner;
        }

        public UltraDataRow this[int index]
        {
            get { return _rows[index]; }
        }

        public void Clear()
        {
            foreach (UltraDataRow row in _rows)
            {
                row.Index = -1;
            }
            _rows.Clear();
            _owner.NotifyChanged();
        }

        /// <summary>
        /// Adds rows at the end (each raising InitializeDataRow) or drops them from the end.
        /// </summary>
        public void SetCount(int count)
        {
            while (_rows.Count > count)
            {
                _rows[_rows.Count - 1].Index = -1;
                _rows.RemoveAt(_rows.Count - 1);
            }
            while (_rows.Count < count)
            {
                var row = new UltraDataRow { Index = _rows.Count };
                _rows.Add(row);
                _owner.OnInitializeDataRow(new InitializeDataRowEventArgs(row));
            }
            _owner.NotifyChanged();
        }

        public void RemoveAt(int index, bool raiseEvents)
        {
            UltraDataRow row = _rows[index];
            if (raiseEvents)
            {
                var args = new RowDeletingEventArgs(row);
                _owner.OnRowDeleting(args);
                if (args.Cancel)
                {
                    return;
                }
            }
            _rows.RemoveAt(index);
            row.Index = -1;
            for (int i = index; i < _rows.Count; i++)
            {
                _rows[i].Index = i;
            }
            _owner.NotifyChanged();
        }

        public IEnumerator<UltraDataRow> GetEnumerator()
        {
            return _rows.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }

    public class InitializeDataRowEventArgs : EventArgs
    {
        public InitializeDataRowEventArgs(UltraDataRow row)
        {
            Row = row;
        }

        public UltraDataRow Row { get; private set; }
    }

    public class CellDataRequestedEventArgs : EventArgs
    {
        public CellDataRequestedEventArgs(UltraDataRow row, UltraDataColumn column)
        {
            Row = row;
            Column = column;
            CacheData = true;
        }

        public UltraDataRow Row { get; private set; }
        public UltraDataColumn Column { get; private set; }
        public object Data { get; set; }
        public bool CacheData { get; set; }
    }

    public class RowDeletingEventArgs : CancelEventArgs
    {
        public RowDeletingEventArgs(UltraDataRow row)
        {
            Row = row;
        }

        public UltraDataRow Row { get; private set; }
    }

    public delegate void InitializeDataRowEventHandler(object sender, InitializeDataRowEventArgs e);
    public delegate void CellDataRequestedEventHandler(object sender, CellDataRequestedEventArgs e);
    public delegate void RowDeletingEventHandler(object sender, RowDeletingEventArgs e);

    public class UltraDataSource : Component, ISupportInitialize
    {
        private int _suspended;

        public UltraDataSource(IContainer container)
        {
            container.Add(this);
            Band = new UltraDataBand();
            Rows = new UltraDataRowsCollection(this);
        }

        public UltraDataBand Band { get; private set; }
        public UltraDataRowsCollection Rows { get; private set; }

        public event InitializeDataRowEventHandler InitializeDataRow;
        public event CellDataRequestedEventHandler CellDataRequested;
        public event RowDeletingEventHandler RowDeleting;

        /// <summary>
        /// Raised when rows or their values change, unless binding notifications are suspended.
        /// </summary>
        internal event EventHandler Changed;

        public void BeginInit()
        {
        }

        public void EndInit()
        {
        }

        public void SuspendBindingNotifications()
        {
            _suspended++;
        }

        public void ResumeBindingNotifications(bool reset)
        {
            if (_suspended > 0)
            {
                _suspended--;
            }
            foreach (UltraDataRow row in Rows)
            {
                row.Cache.Clear();
            }
            if (reset)
            {
                NotifyChanged();
            }
        }

        /// <summary>
        /// The cell's value: cached, or asked of the CellDataRequested handler.
        /// </summary>
        internal object GetCellData(UltraDataRow row, UltraDataColumn column)
        {
            object data;
            if (row.Cache.TryGetValue(column.Key, out data))
            {
                return data;
            }
            var args = new CellDataRequestedEventArgs(row, column);
            CellDataRequestedEventHandler handler = CellDataRequested;
            if (handler != null)
            {
                handler(this, args);
            }
            if (args.CacheData)
            {
                row.Cache[column.Key] = args.Data;
            }
            return args.Data;
        }

        internal void NotifyChanged()
        {
            EventHandler handler = Changed;
            if (_suspended == 0 && handler != null)
            {
                handler(this, EventArgs.Empty);
            }
        }

        internal void OnInitializeDataRow(InitializeDataRowEventArgs e)
        {
            InitializeDataRowEventHandler handler = InitializeDataRow;
            if (handler != null)
            {
                handler(this, e);
            }
        }

        internal void OnRowDeleting(RowDeletingEventArgs e)
        {
            RowDeletingEventHandler handler = RowDeleting;
            if (handler != null)
            {
                handler(this, e);
            }
        }
    }
}
