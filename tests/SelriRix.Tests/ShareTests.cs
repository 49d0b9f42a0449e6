/*
 * Tests shared helpers: CollectionHelper mapping between DataTable rows and typed objects,
 * ScriptList cloning, difference and use from two threads, and enum descriptions through
 * EnumUtils. The conversion test feeds columns whose name casing and types differ from the target
 * properties. The ScriptList tests check that equality follows content across cloned objects and
 * that concurrent removes and adds lose nothing.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Threading;
using SelriRix.Commands.Management.Share;
using SelriRix.Share;
using SelriRix.Share.Scripts;
using Xunit;

namespace SelriRix.Tests
{
    public class ShareTests
    {
        /// <summary>
        /// Target type whose property names match the table's columns only when case is ignored.
        /// </summary>
        public class StatRow
        {
            public DateTime CalcTime { get; set; }
            public int GroupID { get; set; }
            public decimal TotalKwh { get; set; }
        }

        [Fact]
        public void CollectionHelper_ConvertsTablesAndListsByColumnName()
        {
            // Database columns come back with their own casing and wider types (bigint, double)
            DataTable table = new DataTable();
            table.Columns.Add("calctime", typeof(DateTime));
            table.Columns.Add("GroupID", typeof(long));
            table.Columns.Add("TotalkWh", typeof(double));
            table.Columns.Add("Unmapped", typeof(string));
            table.Rows.Add(new DateTime(2024, 1, 2, 3, 0, 0), 7L, 1.5, "x");
            // A DBNull cell leaves the property at its default, 0 for the decimal.
            table.Rows.Add(new DateTime(2024, 1, 2, 4, 0, 0), 8L, DBNull.Value, "y");

            // Columns map to properties by name regardless of case, values convert from long and
            // double, and the Unmapped column is ignored.
            IList<StatRow> rows = CollectionHelper.ConvertTo<StatRow>(table);
            Assert.Equal(2, rows.Count);
            Assert.Equal(new DateTime(2024, 1, 2, 3, 0, 0), rows[0].CalcTime);
            Assert.Equal(7, rows[0].GroupID);
            Assert.Equal(1.5m, rows[0].TotalKwh);
            Assert.Equal(0m, rows[1].TotalKwh);

            // The DataRow array overload converts only the selected row; a null table gives null
            // rather than an empty list.
            Assert.Single(CollectionHelper.ConvertTo<StatRow>(table.Select("GroupID = 8")));
            Assert.Null(CollectionHelper.ConvertTo<StatRow>((DataTable)null));

            // And back: one column per property, typed as the property
            DataTable back = CollectionHelper.ConvertTo(rows);
            Assert.Equal(new[] { "CalcTime", "GroupID", "TotalKwh" }, new[] { back.Columns[0].ColumnName, back.Columns[1].ColumnName, back.Columns[2].ColumnName });
            Assert.Equal(typeof(decimal), back.Columns["TotalKwh"].DataType);
            // The value read back is a boxed int matching GroupID's type, since a boxed long 8
            // would not equal int 8.
            Assert.Equal(8, back.Rows[1]["GroupID"]);
        }

        [Fact]
        public void ScriptList_DifferenceSeesEditsAndCloneCopies()
        {
            ScriptList current = new ScriptList();
            current.Add(1, "a", "", "Get-Date", DateTime.Today, Share.Share.POWERSHELL_SCRIPT);
            current.Add(2, "b", "", "Get-Host", DateTime.Today, Share.Share.POWERSHELL_SCRIPT);

            // A clone is what arrives over WCF: equal scripts, distinct objects
            ScriptList edited = current.Clone();
            Assert.NotSame(current[1], edited[1]);
            Assert.Empty(current.Difference(edited));

            edited[2].ScriptString = "Get-Process";
            // Difference compares by content, so only script 2, whose ScriptString changed, is
            // reported.
            ScriptList changed = edited.Difference(current);
            Assert.Equal(1, changed.Count);
            Assert.True(changed.Contains(2));
        }

        /// <summary>
        /// Each round fills even IDs 0 to 3998, then removes every even ID while another thread
        /// adds odd IDs 1 to 3999; exactly the 2000 odd IDs must remain in the order added, and ten
        /// rounds give the race more chances to show.
        /// </summary>
        [Fact]
        public void ScriptList_RemoveWhileAnotherThreadAdds()
        {
            for (int round = 0; round < 10; round++)
            {
                ScriptList list = new ScriptList();
                for (int i = 0; i < 2000; i++)
                    list.Add(2 * i, "s", "", "", DateTime.Today, Share.Share.POWERSHELL_SCRIPT);
                list.Remove(0);
                Thread adder = new Thread(() => { for (int i = 0; i < 2000; i++) list.Add(2 * i + 1, "s", "", "", DateTime.Today, Share.Share.POWERSHELL_SCRIPT); });
                adder.Start();
                for (int i = 1; i < 2000; i++)
                    list.Remove(2 * i);
                adder.Join();

                Assert.Equal(2000, list.Count);
                Assert.Equal(Enumerable.Range(0, 2000).Select(i => 2 * i + 1), list.Select(s => s.ScriptID));
            }
        }

        [Fact]
        public void EnumUtils_DescriptionsParseBack()
        {
            foreach (PCPowerFunctionTypes type in Enum.GetValues(typeof(PCPowerFunctionTypes)))
            {
                // Every PCPowerFunctionTypes value's description parses back to that value.
                Assert.Equal(type, (PCPowerFunctionTypes)EnumUtils.Parse(typeof(PCPowerFunctionTypes), type.GetDescription()));
            }
            Assert.Equal("Power Off", PCPowerFunctionTypes.PowerOff.GetDescription());
            // Force.Yes and Force.Force are the same value.
            Assert.Equal(Force.Force, Force.Yes);
        }
    }
}
