/*
 * Pushes administrator edits to the application server while keeping the process-wide
 * AdminClientStatic cache in step. Each save updates the cache first, then sends the data to the
 * server with a true flag, then clears the Modified flags. If the server call throws, the cache
 * already holds the new data but the flags stay set.
 */
using System;
using System.Collections.Generic;
using SelriRix.ApplicationService.Share;
using SelriRix.Scheduler;
using SelriRix.Share;

namespace AdminClient
{
    public class AdminClientController
    {
        private string _adminClientName;

        public AdminClientController(string adminClientName)
        {
            _adminClientName = adminClientName;
        }

        /// <summary>
        /// Deleted ids leave the cached clients before the updates are merged in. The three group
        /// objects replace the cached ones outright instead of being merged.
        /// </summary>
        public void SaveChanges(GroupList groupList, GroupClients groupClients, GroupSchedules groupSchedules, Clients updatedClients, List<String> deleteClientIds)
        {
            IApplicationServer applicationServer = GetApplicationServer();
            RemoveClients(deleteClientIds);
            AdminClientStatic.GroupList = groupList;
            AdminClientStatic.GroupClients = groupClients;
            AdminClientStatic.GroupSchedules = groupSchedules;
            AdminClientStatic.Clients.UpdateClient(updatedClients);
            applicationServer.SaveChanges(groupList, groupClients, groupSchedules, updatedClients, deleteClientIds, true);
            groupList.Modified = false;
            groupClients.Modified = false;
            groupSchedules.Modified = false;
        }

        /// <summary>
        /// An empty list changes nothing, and a null list throws. A non-empty list needs
        /// AdminClientStatic.Clients to be assigned already.
        /// </summary>
        private void RemoveClients(List<String> deleteClientIds)
        {
            foreach (String clientId in deleteClientIds)
            {
                AdminClientStatic.Clients.Remove(clientId);
            }
        }

        public void SaveScheduleData(ScheduleDataList scheduleData)
        {
            IApplicationServer applicationServer = GetApplicationServer();
            AdminClientStatic.ScheduleData = scheduleData;
            applicationServer.SaveScheduleData(scheduleData, true);
            foreach (ScheduleData ds in scheduleData)
            {
                ds.Modified = false;
            }
            // After the save, the cached group schedules are reloaded from the server's current
            // value instead of keeping the local copy.
            AdminClientStatic.GroupSchedules = applicationServer.GroupSchedules;
        }

        private IApplicationServer GetApplicationServer()
        {
            return ApplicationServiceProxy.Instance().GetApplicationServer();
        }
    }
}
