/*
 * Works out monthly energy and cost savings against a daily benchmark and adds them up per group.
 * The constructor and the SavingsTable setter both call CalculateSavings, which rebuilds the
 * kWhSaved and MoneySaved columns in place on the caller's table. GetSavings and
 * CalculateSavingsTotals then read those columns. Co2PerkW is read only when totals are computed,
 * while the two benchmark values are used only inside CalculateSavings.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Data;
using System.Reflection;
using SelriRix.ApplicationService.Share;
using log4net;

namespace SelriRix.WpfControls
{
    public class SavingCache
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="SavingCache"/> class.
        /// </summary>
        public SavingCache(DataTable savingsTable, decimal benchmarkkWh, decimal benchmarkCost, decimal co2PerkW)
        {
            _savingsTable = savingsTable;
            _benchmarkkWh = benchmarkkWh;
            _benchmarkCost = benchmarkCost;
            _co2PerkW = co2PerkW;

            CalculateSavings();
        }


        public DataTable SavingsTable
        {
            get { return _savingsTable; }
            set
            {
                _savingsTable = value;
                CalculateSavings();
            }
        }

        public decimal BenchmarkkWh
        {
            get { return _benchmarkkWh; }
            // Setting a benchmark leaves existing rows unchanged; call CalculateSavings or
            // reassign SavingsTable to apply it.
            set { _benchmarkkWh = value; }
        }

        public decimal BenchmarkCost
        {
            get { return _benchmarkCost; }
            set { _benchmarkCost = value; }
        }

        public decimal Co2PerkW
        {
            get { return _co2PerkW; }
            set { _co2PerkW = value; }
        }

        public void CalculateSavings()
        {
            // Dropping the columns first lets this run again on the same table, since Columns.Add
            // throws on a duplicate column name.
            if (_savingsTable.Columns.Contains("kWhSaved"))
            {
                _savingsTable.Columns.Remove("kWhSaved");
            }
            if (_savingsTable.Columns.Contains("MoneySaved"))
            {
                _savingsTable.Columns.Remove("MoneySaved");
            }
            _savingsTable.Columns.Add("kWhSaved", typeof(decimal));
            _savingsTable.Columns.Add("MoneySaved", typeof(decimal));

            // Every row must have Year, Month, TotalkWh and TotalCost values that convert to
            // numbers, or the conversion throws.
            foreach (DataRow row in _savingsTable.Rows)
            {
                int year = Convert.ToInt32(row["Year"]);
                int month = Convert.ToInt32(row["Month"]);
                decimal totalkWh = Convert.ToDecimal(row["TotalkWh"]);
                decimal totalCost = Convert.ToDecimal(row["TotalCost"]);

                // For a 30-day month with BenchmarkkWh 10 and TotalkWh 280, kWhSaved is 30*10-280
                // = 20. A negative result means usage was over the benchmark.
                int days = DateTime.DaysInMonth(year, month);
                decimal totalkWhSaved = (days * _benchmarkkWh) - totalkWh;
                decimal totalMoneySaved = (days * _benchmarkCost) - totalCost;

                row["kWhSaved"] = totalkWhSaved;
                row["MoneySaved"] = totalMoneySaved;
            }
        }

        public DataView GetSavings(int year, int groupID)
        {
            // Also needs a GroupID column; rows come back ordered by month.
            string filter = string.Format("Year={0} AND GroupID={1}", year, groupID);

            DataView savings = new DataView(_savingsTable, filter, "Month ASC", DataViewRowState.CurrentRows);
            
            return savings;
        }

        /// <summary>
        /// Calculates the total saved.
        /// </summary>
        /// <param name="groupID">The group ID.</param>
        public void CalculateSavingsTotals(int groupID, out decimal totalSaved, out decimal totalkWhSaved, out decimal totalCO2Saved)
        {
            totalSaved = 0;
            totalkWhSaved = 0;
            totalCO2Saved = 0;
            try
            {

                string filter = string.Format("GroupID = {0}", groupID);
                

                // Compute returns DBNull when no row matches the filter, so the total stays 0.
                object result = _savingsTable.Compute("Sum(MoneySaved)", filter);
                if (result != null && !Convert.IsDBNull(result))
                {
                    totalSaved = Convert.ToDecimal(result);
                }

                result = _savingsTable.Compute("Sum(kWhSaved)", filter);
                if (result != null && !Convert.IsDBNull(result))
                {
                    totalkWhSaved = Convert.ToDecimal(result);
                }

                // Uses the summed kWh, so 20 kWh saved with Co2PerkW 0.5 gives 10.
                totalCO2Saved = totalkWhSaved * _co2PerkW;

                log.DebugFormat("CalculateSavings: GroupID: {0}, totalSaved: {1}, totalkWhSaved: {2}, totalCO2Saved: {3}",
                    groupID, totalSaved, totalkWhSaved, totalCO2Saved);
            }
            catch (Exception ex)
            {
                // The exception is logged and swallowed, so callers get whatever totals were
                // assigned before the failure, starting from zeros.
                log.ErrorFormat("Error calculating savings: {0}", ex.ToString());
            }
        }

        private DataTable _savingsTable = null;
        private decimal _benchmarkkWh;
        private decimal _benchmarkCost;
        private decimal _co2PerkW;

        private static readonly ILog log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
    }
}
