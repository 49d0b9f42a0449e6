// Stand-in for the AmCharts WPF charts (AmCharts.Windows): PieChart, ColumnChart, LineChart and their graphs,
// plain controls that only hold what the Dashboard assigns; they draw nothing.
using System.Collections;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;
using AmCharts.Windows.Column;
using AmCharts.Windows.Line;

namespace AmCharts.Windows
{
    /// <summary>
    /// Pie chart: one slice per item of SlicesSource.
    /// </summary>
    public class PieChart : Control
    {
        public IEnumerable SlicesSource { get; set; }
        public string ValueMemberPath { get; set; }
        public string TitleMemberPath { get; set; }
    }

    /// <summary>
    /// Category axis grid settings.
    /// </summary>
    public class CategoryAxisGrid
    {
        public int CountHint { get; set; }
    }

    /// <summary>
    /// Members shared by the serial (column and line) charts.
    /// </summary>
    public abstract class SerialChart<TGraph> : Control
    {
        private readonly Collection<TGraph> _graphs = new Collection<TGraph>();
        private readonly CategoryAxisGrid _categoryAxisGrid = new CategoryAxisGrid();

        public Collection<TGraph> Graphs { get { return _graphs; } }
        public IEnumerable SeriesSource { get; set; }
        public string IDMemberPath { get; set; }
        public CategoryAxisGrid CategoryAxisGrid { get { return _categoryAxisGrid; } }
    }

    public class ColumnChart : SerialChart<ColumnChartGraph>
    {
        /// <summary>
        /// Replays the opening animation; the stand-in draws nothing.
        /// </summary>
        public void LaunchStartAnimation()
        {
        }
    }

    public class LineChart : SerialChart<LineChartGraph>
    {
    }

    /// <summary>
    /// Members shared by the graphs of a serial chart.
    /// </summary>
    public abstract class SerialGraph : FrameworkElement
    {
        public IEnumerable DataItemsSource { get; set; }
        public string SeriesIDMemberPath { get; set; }
        public string ValueMemberPath { get; set; }
    }
}

namespace AmCharts.Windows.Column
{
    public class ColumnChartGraph : AmCharts.Windows.SerialGraph
    {
    }
}

namespace AmCharts.Windows.Line
{
    public class LineChartGraph : AmCharts.Windows.SerialGraph
    {
    }
}
