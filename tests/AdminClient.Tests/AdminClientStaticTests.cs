using System;
using AdminClient.Properties;
using Xunit;

namespace AdminClient.Tests
{
    /// <summary>
    /// AC4: benchmark and plot values are kept in the user settings; the "not loaded" markers fall
    /// back to saved values, then to defaults that are saved in turn.
    /// </summary>
    [Collection("AdminServer")]
    public class AdminClientStaticTests
    {
        [Fact]
        public void BenchmarkAndPlotValuesAreKeptInUserSettings()
        {
            DateTime from = new DateTime(2023, 4, 5);
            AdminClientStatic.BenchmarkFrom = from;
            AdminClientStatic.BenchmarkTo = from.AddDays(7);
            AdminClientStatic.BenchmarkGroupID = 42;
            Settings.Default.Reload();
            Assert.Equal(from, Settings.Default.BenchmarkFrom);
            Assert.Equal(from.AddDays(7), Settings.Default.BechmarkTo);
            Assert.Equal(42, Settings.Default.BenchmarkGroupId);

            // A marker value written through the setter makes the next read go back to the settings.
            AdminClientStatic.PlotYearSavings = 0;
            Assert.Equal(DateTime.Now.Year, AdminClientStatic.PlotYearSavings);
            AdminClientStatic.BenchmarkFrom = DateTime.MinValue;
            Assert.Equal(DateTime.Today, AdminClientStatic.BenchmarkFrom);
            AdminClientStatic.BenchmarkGroupID = -1;
            Assert.Equal(-1, AdminClientStatic.BenchmarkGroupID);
            Settings.Default.Reload();
            Assert.Equal(DateTime.Now.Year, Settings.Default.PlotYearSavings);
            Assert.Equal(DateTime.Today, Settings.Default.BenchmarkFrom);
        }
    }
}
