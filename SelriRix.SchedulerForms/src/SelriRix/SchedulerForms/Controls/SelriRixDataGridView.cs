using System.Data;
using System.Windows.Forms;

namespace SelriRix.SchedulerForms.Controls
{
    /// <summary>
    /// Grid of the script controls, showing the rows of a DataTable.
    /// </summary>
    public class SelriRixDataGridView : DataGridView
    {
        /// <summary>
        /// Shows the table's rows; removing a grid row removes its table row.
        /// </summary>
        public void BindDataTable(DataTable table)
        {
            DataSource = table;
        }

        protected override DataGridViewRowCollection CreateRowsInstance()
        {
            return new TableRowCollection(this);
        }

        /// <summary>
        /// Removes a row through the table, which then takes it out of the grid.
        /// </summary>
        private class TableRowCollection : DataGridViewRowCollection
        {
            public TableRowCollection(DataGridView owner) : base(owner)
            {
            }

            public override void Remove(DataGridViewRow dataGridViewRow)
            {
                DataRowView rowView = dataGridViewRow.DataBoundItem as DataRowView;
                if (rowView != null)
                {
                    rowView.Delete();
                }
                else
                {
                    base.Remove(dataGridViewRow);
                }
            }
        }
    }
}
