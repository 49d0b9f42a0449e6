using System;
using System.Runtime.Serialization;

namespace SelriRix.ApplicationService.Share
{
    // Statistics rows as lists. Property names are the column names of the statistics tables, so
    // CollectionHelper maps rows to items and back; the items carry no other public property.

    /// <summary>
    /// One group's figures for one hour of today (the StatisticsCache columns).
    /// </summary>
    [DataContract]
    public class HourlyStatItem
    {
        [DataMember] public DateTime CalcTime { get; set; }
        [DataMember] public int GroupID { get; set; }
        [DataMember] public int ParentGroupID { get; set; }
        [DataMember] public int ClientCount { get; set; }
        [DataMember] public int GroupPCCount { get; set; }
        [DataMember] public decimal PercentActive { get; set; }
        [DataMember] public int TotalClientCount { get; set; }
        [DataMember] public decimal GroupKwh { get; set; }
        [DataMember] public decimal GroupCost { get; set; }
        [DataMember] public decimal TotalKwh { get; set; }
        [DataMember] public decimal TotalCost { get; set; }
    }

    /// <summary>
    /// One group's figures for a whole day. It has no TotalClientCount: StatCache tells historic
    /// from intraday tables by that column.
    /// </summary>
    [DataContract]
    public class EODStatItem
    {
        [DataMember] public DateTime CalcTime { get; set; }
        [DataMember] public int GroupID { get; set; }
        [DataMember] public int ParentGroupID { get; set; }
        [DataMember] public decimal AvgClientCount { get; set; }
        [DataMember] public decimal AvgTotalClientCount { get; set; }
        [DataMember] public int GroupPCCount { get; set; }
        [DataMember] public decimal PercentActive { get; set; }
        [DataMember] public decimal GroupKwh { get; set; }
        [DataMember] public decimal GroupCost { get; set; }
        [DataMember] public decimal TotalKwh { get; set; }
        [DataMember] public decimal TotalCost { get; set; }
        [DataMember] public int TotalHours { get; set; }
    }

    /// <summary>
    /// One group's energy and cost for a month (GroupSummary_select).
    /// </summary>
    [DataContract]
    public class SummaryStatItem
    {
        [DataMember] public int GroupID { get; set; }
        [DataMember] public int Year { get; set; }
        [DataMember] public int Month { get; set; }
        [DataMember] public decimal TotalkWh { get; set; }
        [DataMember] public decimal TotalCost { get; set; }
    }
}
