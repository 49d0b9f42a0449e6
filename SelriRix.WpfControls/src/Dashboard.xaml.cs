/*
 * Shows energy-use statistics on a dashboard of tabs: intraday and historic pie charts per group,
 * intraday and historic time-series charts with total text boxes, and monthly savings charts with
 * totals and fuel equivalents. The host first hands over the group list, the stats tables, the CO2
 * factor, the saving cache and the energy conversion through the two InitalizeX methods, which
 * only store data and fill the caches. SelectedGroupChanged then records the group and redraws
 * only the selected tab. OnTabPageChanged redraws a tab when the user moves to it, comparing
 * against _tpCurrent, which each tab's Display method sets. Each Display method catches and logs
 * its own exceptions, so a failure leaves the earlier chart contents in place.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Reflection;
using System.Windows.Markup;
using SelriRix.ApplicationService.Share;
using SelriRix.ApplicationService.Share.Utils;
using System.Data;


using log4net;

namespace SelriRix.WpfControls
{
    /// <summary>
    /// Interaction logic for Dashboard.xaml
    /// </summary>
    public partial class Dashboard
    {
        /// <summary>
        /// Year passed to the saving cache and shown in the savings titles; stays 0 until
        /// InitalizeSavingsCharts is called.
        /// </summary>
        int _plotYearSavings = 0;
        /// <summary>
        /// Group whose stats are drawn; defaults to 0, the same id the savings methods pass as
        /// rootGroupId, until SelectedGroupChanged sets it.
        /// </summary>
        int _selectedGroupId;
        GroupList _groupList;
        /// <summary>
        /// The raw tables are kept only for the null checks in DisplayIntraday and DisplayHistoric;
        /// the charts read the views the caches return.
        /// </summary>
        DataTable _intradayStats;
        DataTable _EODStats;
        SavingCache _savingCache;
        decimal _co2PerkW;
        /// <summary>
        /// Both caches are created in the constructor, so the public properties return an object
        /// even before InitalizeCharts fills it.
        /// </summary>
        StatCache _intradayStatCache;
        StatCache _historicStatCache;
        /// <summary>
        /// Last tab a Display method drew; null until the first draw, and OnTabPageChanged ignores
        /// every event while it is null.
        /// </summary>
        TabItem _tpCurrent = null;
        /// <summary>
        /// Read only by the two savings-totals methods; if it is null they throw after setting the
        /// money and CO2 text, and the error is logged.
        /// </summary>
        EnergyConversion _energyConversion;

        private static readonly ILog log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        public Dashboard()
        {
            // Must run first: it creates the named charts and text boxes that every Display method
            // writes to.
            InitializeComponent();

            _intradayStatCache = new StatCache();
            _historicStatCache = new StatCache();
        }

        /// <summary>
        /// Returns the same instance that InitalizeCharts later fills, so callers holding it see
        /// the filled data.
        /// </summary>
        public StatCache IntradayStatCache
        {
            get { return _intradayStatCache; }
        }

        public StatCache HistoricStatCache
        {
            get { return _historicStatCache; }
        }

        /// <summary>
        /// Only stores the data and builds both caches; nothing is redrawn until
        /// SelectedGroupChanged runs or the tab changes. A second call reinitializes the same cache
        /// objects rather than replacing them.
        /// </summary>
        public void InitalizeCharts(GroupList groupList, DataTable intradayStats, DataTable EODStats, decimal co2PerkW)
        {
            _groupList = groupList;
            _intradayStats = intradayStats;
            _EODStats = EODStats;
            _co2PerkW = co2PerkW;
            // Both caches get the same group list and CO2 factor; only the source table differs,
            // intraday versus end-of-day.
            _intradayStatCache.InitalizeCache(_groupList, intradayStats, co2PerkW);
            _historicStatCache.InitalizeCache(_groupList, _EODStats, co2PerkW);
        }

        /// <summary>
        /// Only stores references; the savings tab stays empty until this runs, because both
        /// savings Display methods return early while _savingCache is null.
        /// </summary>
        public void InitalizeSavingsCharts(SavingCache savingCache, int plotYearSavings, EnergyConversion energyConversion)
        {
            _savingCache = savingCache;
            _plotYearSavings = plotYearSavings;
            _energyConversion = energyConversion;
        }

        /// <summary>
        /// Only the selected tab is redrawn; the others pick up the new group when the user
        /// switches to them. If no tab is selected, the id is stored and nothing is drawn.
        /// </summary>
        public void SelectedGroupChanged(int groupId)
        {
            _selectedGroupId = groupId;

            if (utpIntradayOverview.IsSelected)
            {
                DisplayIntradayOverview();
            }
            else if (utpIntraday.IsSelected)
            {
                DisplayIntraday();
            }
            else if (utpHistoricOverview.IsSelected)
            {
               DisplayHistoricOverview();
            }
            else if (utpHistoric.IsSelected)
            {
                DisplayHistoric();
            }
            else if (utpSavings.IsSelected)
            {
                // The savings tab holds two chart sets, one for the selected group and one for
                // group 0, so both are refreshed.
                DisplayGroupSavings();
                DisplayRootGroupSavings();
            }
        }

        /// <summary>
        /// SelectionChanged is a routed event, so this handler can also receive events from
        /// selectors nested inside the tabs. Redrawing happens only when the selected tab differs
        /// from _tpCurrent, so those events and reselecting the current tab draw nothing.
        /// </summary>
        private void OnTabPageChanged(object sender, SelectionChangedEventArgs e)
        {
            if (_tpCurrent != null)
            {
                if ((_tpCurrent != utpIntradayOverview) && (utpIntradayOverview.IsSelected))
                {
                    DisplayIntradayOverview();
                    // Marking the event handled stops it bubbling further to parent elements.
                    e.Handled = true;
                }
                else if ((_tpCurrent != utpIntraday) && (utpIntraday.IsSelected))
                {
                    DisplayIntraday();
                    e.Handled = true;
                }
                else if ((_tpCurrent != utpHistoricOverview) && (utpHistoricOverview.IsSelected))
                {
                    DisplayHistoricOverview();
                    e.Handled = true;
                }
                else if ((_tpCurrent != utpHistoric) && (utpHistoric.IsSelected))
                {
                    DisplayHistoric();
                    e.Handled = true;
                }
                else if ((_tpCurrent != utpSavings) && (utpSavings.IsSelected))
                {
                    DisplayGroupSavings();
                    DisplayRootGroupSavings();
                    e.Handled = true;
                }
            }

        }

        /// <summary>
        /// All four pies share one view of per-group totals; each reads a different value column
        /// and labels its slices with GroupName.
        /// </summary>
        private void DisplayIntradayOverview()
        {
            try
            {
                // Set before the null check, so a tab with no data still counts as current and is
                // not redrawn on the next selection event.
                _tpCurrent = utpIntradayOverview;

                DataView dvGroup = _intradayStatCache.GetParentGroupStatsOverview(_selectedGroupId);
                // A null view leaves the previous pie contents unchanged.
                if (dvGroup == null) { return; }

                PieChartIntradayHours.SlicesSource = dvGroup;
                PieChartIntradayHours.ValueMemberPath = "TotalHours";
                PieChartIntradayHours.TitleMemberPath = "GroupName";

                PieChartIntradaykWh.SlicesSource = dvGroup;
                PieChartIntradaykWh.ValueMemberPath = "TotalkWh";
                PieChartIntradaykWh.TitleMemberPath = "GroupName";

                PieChartIntradayCost.SlicesSource = dvGroup;
                PieChartIntradayCost.ValueMemberPath = "TotalCost";
                PieChartIntradayCost.TitleMemberPath = "GroupName";

                PieChartIntradayCO2.SlicesSource = dvGroup;
                PieChartIntradayCO2.ValueMemberPath = "CO2";
                PieChartIntradayCO2.TitleMemberPath = "GroupName";
            }
            catch (Exception ex)
            {
                log.ErrorFormat("Error: Displaying Intraday Overview charts: {0}", ex.ToString());
            }

        }

        private void DisplayHistoricOverview()
        {
            try
            {
                _tpCurrent = utpHistoricOverview;

                // Same as the intraday overview, but the view comes from the end-of-day cache.
                DataView dvGroup = _historicStatCache.GetParentGroupStatsOverview(_selectedGroupId);
                if (dvGroup == null) { return; }

                PieChartHistoricHours.SlicesSource = dvGroup;
                PieChartHistoricHours.ValueMemberPath = "TotalHours";
                PieChartHistoricHours.TitleMemberPath = "GroupName";

                PieChartHistorickWh.SlicesSource = dvGroup;
                PieChartHistorickWh.ValueMemberPath = "TotalkWh";
                PieChartHistorickWh.TitleMemberPath = "GroupName";

                PieChartHistoricCost.SlicesSource = dvGroup;
                PieChartHistoricCost.ValueMemberPath = "TotalCost";
                PieChartHistoricCost.TitleMemberPath = "GroupName";

                PieChartHistoricCO2.SlicesSource = dvGroup;
                PieChartHistoricCO2.ValueMemberPath = "CO2";
                PieChartHistoricCO2.TitleMemberPath = "GroupName";
            }
            catch (Exception ex)
            {
                log.ErrorFormat("Error: Displaying Historic Overview charts: {0}", ex.ToString());
            }

        }
        private void DisplayIntraday()
        {
            try
            {
                _tpCurrent = utpIntraday;

                // Null when InitalizeCharts has not run or was given no intraday table.
                if (_intradayStats == null) { return; }

                DataView dvGroup = _intradayStatCache.GetGroupIdView(_selectedGroupId);
                if (dvGroup == null) { return; }

                // For an empty view the sources are still rebound so the charts show nothing.
                // Member paths and animation are skipped, and the total text boxes are blanked
                // instead of filled.
                if (dvGroup.Count == 0)
                {
                    lineChart1.SeriesSource = dvGroup;
                    PCCount.DataItemsSource = dvGroup;
                    TotalPCCount.DataItemsSource = dvGroup;
                    ActivePercentage.DataItemsSource = dvGroup;

                    powerChart.SeriesSource = dvGroup;
                    powerGraph.DataItemsSource = dvGroup;
                    TotalCost.DataItemsSource = dvGroup;

                    ClearIntradayTotals();
                }
                else
                {
                    lineChart1.SeriesSource = dvGroup;
                    // CalcTime is the category key for every series in this tab, so points from
                    // the different value columns line up on the same axis positions.
                    lineChart1.IDMemberPath = "CalcTime";

                    PCCount.DataItemsSource = dvGroup;
                    PCCount.SeriesIDMemberPath = "CalcTime";
                    PCCount.ValueMemberPath = "GroupPCCount";
                   
                    TotalPCCount.DataItemsSource = dvGroup;
                    TotalPCCount.SeriesIDMemberPath = "CalcTime";
                    TotalPCCount.ValueMemberPath = "TotalClientCount";
                   
                    ActivePercentage.DataItemsSource = dvGroup;
                    ActivePercentage.SeriesIDMemberPath = "CalcTime";
                    ActivePercentage.ValueMemberPath = "PercentActive";

                    // The grid may be null (for example before the chart's template is applied),
                    // so CountHint is set only when it exists.
                    if (lineChart1.CategoryAxisGrid != null)
                    {
                        lineChart1.CategoryAxisGrid.CountHint = 20;
                    }
                    // Only lineChart1 animates; powerChart is rebound without an animation call.
                    lineChart1.LaunchStartAnimation();

                    powerChart.SeriesSource = dvGroup;
                    powerChart.IDMemberPath = "CalcTime";
                    if (powerChart.CategoryAxisGrid != null)
                    {
                        powerChart.CategoryAxisGrid.CountHint = 20;
                    }

                    powerGraph.DataItemsSource = dvGroup;
                    powerGraph.SeriesIDMemberPath = "CalcTime";
                    powerGraph.ValueMemberPath = "TotalKwh";

                    TotalCost.DataItemsSource = dvGroup;
                    TotalCost.SeriesIDMemberPath = "CalcTime";
                    TotalCost.ValueMemberPath = "TotalCost";
                    
                    DisplayIntradayTotals(dvGroup);
                }
            }
            catch (Exception ex)
            {
                log.ErrorFormat("Error displaying Hourly Statistics: {0}", ex.ToString());
            }

        }

        private void ClearIntradayTotals()
        {
            txtIntradayTotalHours.Text = "";
            txtIntradayCost.Text = "";
            txtIntradayEnergy.Text = "";
            txtIntradayCO2.Text = "";
        }

        private void DisplayIntradayTotals(DataView dvGroup)
        {
            try
            {
                // The parent's totals are computed lazily in the cache, at most once per parent
                // id, before the selected group's row is read. A group id missing from _groupList
                // or a null row throws here; the error is logged and the old text stays.
                int parentGroupId = _groupList[_selectedGroupId].ParentGroupID;
                if (!_intradayStatCache.IsParentGroupIdCalculated(parentGroupId)) { _intradayStatCache.CalculateParent(parentGroupId); };
                DataRow drGrp = _intradayStatCache.GetGroupStats(_selectedGroupId);
                // TotalHours is shown as stored, while the other values are converted to decimal.
                // {0:C} uses the current culture's currency format, and "#0.00" always gives two
                // decimals, e.g. 3.456 becomes "3.46" and 0.5 becomes "0.50".
                txtIntradayTotalHours.Text = string.Format("Total Hours: {0}", drGrp["TotalHours"].ToString());
                txtIntradayCost.Text = string.Format("Total Cost: {0:C}", Convert.ToDecimal(drGrp["TotalCost"]));
                txtIntradayEnergy.Text = string.Format("Total kWh: {0}", Convert.ToDecimal(drGrp["TotalkWh"]).ToString("#0.00"));
                txtIntradayCO2.Text = string.Format("kgCO2e: {0}", Convert.ToDecimal(drGrp["CO2"]).ToString("#0.00"));
            }
            catch (Exception ex)
            {
                log.ErrorFormat("Error calculating Intraday totals: {0}", ex.ToString());
            }
        }
        /// <summary>
        /// Mirrors DisplayIntraday for end-of-day data, with an extra HTotalHours series and the
        /// historic cache and controls.
        /// </summary>
        private void DisplayHistoric()
        {
            try
            {
                _tpCurrent = utpHistoric;

                if (_EODStats == null) { return; }

                DataView dvEODGroup = _historicStatCache.GetGroupIdView(_selectedGroupId);
                if (dvEODGroup == null) { return; }
                // Empty view: the sources are rebound and the totals blanked, as in the intraday
                // branch.
                if (dvEODGroup.Count == 0)
                {
                    EODChart.SeriesSource = dvEODGroup;
                    HPCCount.DataItemsSource = dvEODGroup;
                    HTotalPCCount.DataItemsSource = dvEODGroup;
                    HActivePercentage.DataItemsSource = dvEODGroup;

                    HTotalHours.DataItemsSource = dvEODGroup;

                    HistoricPowerChart.SeriesSource = dvEODGroup;
                    HpowerGraph.DataItemsSource = dvEODGroup;
                    HTotalCost.DataItemsSource = dvEODGroup;

                    ClearHistoricTotals();
                }
                else
                {
                    EODChart.SeriesSource = dvEODGroup;
                    EODChart.IDMemberPath = "CalcTime";

                    HTotalHours.DataItemsSource = dvEODGroup;
                    HTotalHours.SeriesIDMemberPath = "CalcTime";
                    HTotalHours.ValueMemberPath = "TotalHours";

                    HPCCount.DataItemsSource = dvEODGroup;
                    HPCCount.SeriesIDMemberPath = "CalcTime";
                    HPCCount.ValueMemberPath = "GroupPCCount";

                    HTotalPCCount.DataItemsSource = dvEODGroup;
                    HTotalPCCount.SeriesIDMemberPath = "CalcTime";
                    // Historic rows carry AvgTotalClientCount where the intraday rows carry
                    // TotalClientCount.
                    HTotalPCCount.ValueMemberPath = "AvgTotalClientCount";

                    HActivePercentage.DataItemsSource = dvEODGroup;
                    HActivePercentage.SeriesIDMemberPath = "CalcTime";
                    HActivePercentage.ValueMemberPath = "PercentActive";

                    if (EODChart.CategoryAxisGrid != null)
                    {
                        EODChart.CategoryAxisGrid.CountHint = 20;
                    }

                    EODChart.LaunchStartAnimation();

                    HistoricPowerChart.SeriesSource = dvEODGroup;
                    HistoricPowerChart.IDMemberPath = "CalcTime";
                    if (HistoricPowerChart.CategoryAxisGrid != null)
                    {
                        HistoricPowerChart.CategoryAxisGrid.CountHint = 20;
                    }

                    HpowerGraph.DataItemsSource = dvEODGroup;
                    HpowerGraph.SeriesIDMemberPath = "CalcTime";
                    HpowerGraph.ValueMemberPath = "TotalKwh";

                    HTotalCost.DataItemsSource = dvEODGroup;
                    HTotalCost.SeriesIDMemberPath = "CalcTime";
                    HTotalCost.ValueMemberPath = "TotalCost";

                    DisplayHistoricTotals(dvEODGroup);
                }
            }
            catch (Exception ex)
            {
                log.ErrorFormat("Error displaying Historic Statistics: {0}", ex.ToString());
            }

        }

        private void ClearHistoricTotals()
        {
            txtHistoricTotalHours.Text = "";
            txtHistoricCost.Text = "";
            txtHistoricEnergy.Text = "";
            txtHistoricCO2.Text = "";
        }

        private void DisplayHistoricTotals(DataView dvEODGroup)
        {
            try
            {
                int parentGroupId = _groupList[_selectedGroupId].ParentGroupID;
                // Same lazy parent calculation as the intraday totals, run against the historic
                // cache.
                if (!_historicStatCache.IsParentGroupIdCalculated(parentGroupId)) { _historicStatCache.CalculateParent(parentGroupId); };
                DataRow drGrp = _historicStatCache.GetGroupStats(_selectedGroupId);
                txtHistoricTotalHours.Text = string.Format("Total Hours: {0}", drGrp["TotalHours"].ToString());
                txtHistoricCost.Text = string.Format("Total Cost: {0:C}", Convert.ToDecimal(drGrp["TotalCost"]));
                txtHistoricEnergy.Text = string.Format("Total kWh: {0}", Convert.ToDecimal(drGrp["TotalkWh"]).ToString("#0.00"));
                txtHistoricCO2.Text = string.Format("kgCO2e: {0}", Convert.ToDecimal(drGrp["CO2"]).ToString("#0.00"));
            }
            catch (Exception ex)
            {
                log.ErrorFormat("Error calculating Historic totals: {0}", ex.ToString());
            }
        }

        /// <summary>
        /// Plots the saved money for _selectedGroupId by month for _plotYearSavings, then fills the
        /// selected group's totals.
        /// </summary>
        private void DisplayGroupSavings()
        {
            try
            {
                _tpCurrent = utpSavings;

                if (_savingCache == null) { return; }

                DataView dvSavings = _savingCache.GetSavings(_plotYearSavings, _selectedGroupId);
                int rowcount = dvSavings.Count;

                // The title shows the stored year even while it is still the default 0.
                txtMonthlySavingsTitle.Text = string.Format("Monthly Savings for selected group: Year {0}", _plotYearSavings);

                lcMonthlySavings.SeriesSource = dvSavings;
                lcMonthlySavings.IDMemberPath = "Month";

                GroupSaving.DataItemsSource = dvSavings;
                GroupSaving.SeriesIDMemberPath = "Month";
                GroupSaving.ValueMemberPath = "MoneySaved";

                // Animation starts only after the source and both member paths are set.
                lcMonthlySavings.LaunchStartAnimation();

                // CalculateSavingsTotals receives only the group id, not _plotYearSavings.
                DisplaySavingsTotals();
            }
            catch (Exception ex)
            {
                log.ErrorFormat("Error displaying Savings: {0}", ex.ToString());
            }

        }

        private void DisplaySavingsTotals()
        {
            try
            {
                decimal moneySaved, kWhSaved, co2;
                _savingCache.CalculateSavingsTotals(_selectedGroupId, out moneySaved, out kWhSaved, out co2);

                // Money and CO2 are written before any conversion call, so if a later call throws,
                // these two boxes are updated and the rest keep their old text.
                txtMoneySaved.Text = String.Format("{0:C}", moneySaved);
                txtCO2Saved.Text = co2.ToString("#0.00");
                // Each fuel and car equivalent is derived from the same CO2 figure through
                // _energyConversion and shown with two decimals plus its unit.
                txtPetrolSaved.Text = String.Format("{0:0.00} Litres", _energyConversion.GetPetrolLitres(co2));
                txtCoalSaved.Text = String.Format("{0:0.00} Tonnes", _energyConversion.GetCoalTonnes(co2));
                txtWoodSaved.Text = String.Format("{0:0.00} Tonnes", _energyConversion.GetWoodPelletesTonnes(co2));
                txtLPGSaved.Text = String.Format("{0:0.00} Litres", _energyConversion.GetLPGLitres(co2));
                txtCarsSaved.Text = String.Format("{0:0.00}", _energyConversion.GetCars(co2));
            }
            catch (Exception ex)
            {
                log.ErrorFormat("Error displaying Savings totals: {0}", ex.ToString());
            }
        }

        /// <summary>
        /// Same layout as DisplayGroupSavings, but it always uses group 0 and the root controls, so
        /// this chart does not follow the group selection.
        /// </summary>
        private void DisplayRootGroupSavings()
        {
            try
            {
                int rootGroupId = 0;
                // Set again here so that calling this method on its own still marks the savings
                // tab as drawn.
                _tpCurrent = utpSavings;

                if (_savingCache == null) { return; }

                // The id is fixed at 0 and ignores _selectedGroupId; only the year changes what is
                // shown.
                DataView dvSavings = _savingCache.GetSavings(_plotYearSavings, rootGroupId);
                int rowcount = dvSavings.Count;

                txtRootMonthlySavingsTitle.Text = string.Format("Total Monthly Savings: Year {0}", _plotYearSavings);

                lcRootSavings.SeriesSource = dvSavings;
                lcRootSavings.IDMemberPath = "Month";

                RootSaving.DataItemsSource = dvSavings;
                RootSaving.SeriesIDMemberPath = "Month";
                RootSaving.ValueMemberPath = "MoneySaved";

                lcRootSavings.LaunchStartAnimation();

                DisplayRootSavingsTotals();
            }
            catch (Exception ex)
            {
                log.ErrorFormat("Error displaying Savings: {0}", ex.ToString());
            }

        }

        /// <summary>
        /// Fills the root totals the same way as DisplaySavingsTotals, with group 0 instead of the
        /// selected group.
        /// </summary>
        private void DisplayRootSavingsTotals()
        {
            try
            {
                int rootGroupId = 0;
                decimal moneySaved, kWhSaved, co2;
                // The totals call takes no year, as in DisplaySavingsTotals.
                _savingCache.CalculateSavingsTotals(rootGroupId, out moneySaved, out kWhSaved, out co2);

                txtRootMoneySaved.Text = String.Format("{0:C}", moneySaved);
                txtRootCO2Saved.Text = co2.ToString("#0.00");
                // The equivalents are computed from the root group's CO2 figure, in the same units
                // and format as the selected group's boxes.
                txtRootPetrolSaved.Text = String.Format("{0:0.00} Litres", _energyConversion.GetPetrolLitres(co2));
                txtRootCoalSaved.Text = String.Format("{0:0.00} Tonnes", _energyConversion.GetCoalTonnes(co2));
                txtRootWoodSaved.Text = String.Format("{0:0.00} Tonnes", _energyConversion.GetWoodPelletesTonnes(co2));
                txtRootLPGSaved.Text = String.Format("{0:0.00} Litres", _energyConversion.GetLPGLitres(co2));
                txtRootCarsSaved.Text = String.Format("{0:0.00}", _energyConversion.GetCars(co2));
            }
            catch (Exception ex)
            {
                log.ErrorFormat("Error displaying Savings totals: {0}", ex.ToString());
            }
        }
    }
}
