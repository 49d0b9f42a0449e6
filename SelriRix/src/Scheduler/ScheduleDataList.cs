using System.Collections.Generic;
using System.Runtime.Serialization;

namespace SelriRix.Scheduler
{
    /// <summary>
    /// Schedules as they travel over WCF. Lists are compared with ScheduleData's equality.
    /// </summary>
    [CollectionDataContract]
    public class ScheduleDataList : List<ScheduleData>
    {
        /// <summary>
        /// Schedules of a that equal none of b.
        /// </summary>
        public static ScheduleDataList ListDifference(ScheduleDataList a, ScheduleDataList b)
        {
            ScheduleDataList result = new ScheduleDataList();
            foreach (ScheduleData data in a)
            {
                if (!b.Contains(data))
                    result.Add(data);
            }
            return result;
        }

        /// <summary>
        /// Schedules of a, then those of b that equal none already taken.
        /// </summary>
        public static ScheduleDataList ListUnion(ScheduleDataList a, ScheduleDataList b)
        {
            ScheduleDataList result = new ScheduleDataList();
            foreach (ScheduleData data in a)
            {
                if (!result.Contains(data))
                    result.Add(data);
            }
            foreach (ScheduleData data in b)
            {
                if (!result.Contains(data))
                    result.Add(data);
            }
            return result;
        }

        public List<int> GetScheduleIdList()
        {
            List<int> ids = new List<int>();
            foreach (ScheduleData data in this)
                ids.Add(data.ScheduleID);
            return ids;
        }
    }
}
