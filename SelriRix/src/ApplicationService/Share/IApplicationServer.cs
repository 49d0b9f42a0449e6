/*
 * Duplex WCF contract through which remote callers reach the application server: they report
 * heartbeats, connect desktop services, and read or save clients, groups, schedules, scripts,
 * settings and statistics. The server pushes Message objects back to each caller through
 * IApplicationServerCallback, and SendMessage is inherited from IMessage. One-way operations
 * return at once, so the caller gets no confirmation or fault from them; the others block until
 * the reply arrives.
 */
using System;
using System.Collections.Generic;
using System.ServiceModel;
using SelriRix.Messaging;
using SelriRix.Scheduler;
using SelriRix.Share.Central;
using SelriRix.Share.Scripts;

namespace SelriRix.ApplicationService.Share
{
    /// <summary>
    /// Has the same shape as the Message callback and SendMessage, so any of them can be held as a
    /// handler for one Message.
    /// </summary>
    public delegate void ClientMethodDelegate(Message message);

    /// <summary>
    /// Being duplex, this contract needs a binding that supports callbacks; the server replies
    /// through IApplicationServerCallback on the caller's session.
    /// </summary>
    [ServiceContract(CallbackContract = typeof(IApplicationServerCallback))]
    public interface IApplicationServer : IMessage
    {
        /// <summary>
        /// One-way status report; time is a DateTimeOffset but KeepActiveTime is a plain DateTime,
        /// so only time carries its UTC offset.
        /// </summary>
        [OperationContract(IsOneWay = true)]
        void HeartBeat(string domain, string clientID, string username, DateTimeOffset time, float cpuUsage, float availableRAM,
            bool desktopClientConnected, bool keepAcive, DateTime KeepActiveTime);

        [OperationContract]
        DateTime Ping();

        [OperationContract]
        bool ConnectDesktopService(string clientID, NICList nicList, PlatformID platformID, Version OSVersion, string manufacturer,
                                            string model);

        [OperationContract(IsOneWay = true)]
        void DisconnectDesktopService(string clientID);

        [OperationContract(IsOneWay = true)]
        void SubscribeHeartbeatBroadcast(string clientID);

        [OperationContract(IsOneWay = true)]
        void UnsubscribeHeartbeatBroadcast(string clientID);

        [OperationContract]
        AuthorisationStatus GetAuthorisationStatus();

        /// <summary>
        /// WCF exposes only the getter, as an operation named get_Clients; the same holds for
        /// GroupList, GroupClients and GroupSchedules.
        /// </summary>
        Clients Clients { [OperationContract] get; }

        [OperationContract]
        Clients GetClients(List<string> clientIds);

        [OperationContract]
        HeartbeatList GetActiveClientHeartbeats();

        [OperationContract]
        List<string> GetActiveAdminClientNames();

        GroupList GroupList { [OperationContract] get; }

        GroupClients GroupClients { [OperationContract] get; }

        GroupSchedules GroupSchedules { [OperationContract] get; }

        [OperationContract]
        ComputerList GetComputerList();

        [OperationContract(IsOneWay = true)]
        void SaveComputerList(ComputerList computerList);

        [OperationContract]
        ScriptList GetScriptList();

        [OperationContract(IsOneWay = true)]
        void SaveScriptList(ScriptList scriptList);

        [OperationContract]
        string GetConfiguration();

        [OperationContract]
        ScheduleDataList GetAllSchedules();

        /// <summary>
        /// The out value isPrimary is sent back in the same reply as the schedule list.
        /// </summary>
        [OperationContract]
        ScheduleDataList GetClientSchedules(string clientId, out bool isPrimary);

        [OperationContract]
        Clients GetClientsInGroups(List<int> groupIdList);

        [OperationContract]
        List<int> GetGroupsForClient(string clientId);

        /// <summary>
        /// Not one-way, unlike the save operations, so the caller waits until the membership update
        /// finishes and sees any fault.
        /// </summary>
        [OperationContract]
        void UpdateGroupMembership(string clientId, List<int> memberGroups);

        [OperationContract(IsOneWay = true)]
        void SaveScheduleData(ScheduleDataList scheduleData, bool notifyClients);

        /// <summary>
        /// Groups, memberships, schedules, changed clients and deleted client IDs travel together
        /// in one call, and because it is one-way the caller cannot tell whether the save
        /// succeeded.
        /// </summary>
        [OperationContract(IsOneWay = true)]
        void SaveChanges(GroupList groupList, GroupClients groupClients, GroupSchedules groupSchedules, Clients updatedClients, List<string> deleteClientIds, bool notifyClients);

        [OperationContract]
        Settings.SettingManager GetSettingsManager();

        [OperationContract]
        void UpdateSetting(Settings.Setting setting);

        [OperationContract]
        bool WriteEndOfDayStats(DateTime date);

        [OperationContract]
        IList<HourlyStatItem> GetIntradayStats(DateTime from, DateTime to);

        [OperationContract]
        IList<EODStatItem> GetEODStats(DateTime from, DateTime to);

        [OperationContract]
        IList<SummaryStatItem> GroupSummary();

        [OperationContract]
        List<decimal> Benchmark_Select(DateTime from, DateTime to, int groupId);

        [OperationContract(IsOneWay = true)]
        void DeleteIntraDayStats(DateTime from, DateTime to);

        [OperationContract(IsOneWay = true)]
        void DeleteEndOfDayStats(DateTime from, DateTime to);
    }

    [ServiceContract]
    public interface IApplicationServerCallback
    {
        /// <summary>
        /// One-way push, so the server does not wait for the caller to handle the message.
        /// </summary>
        [OperationContract(IsOneWay = true)]
        void Message(Message message);
    }
}
