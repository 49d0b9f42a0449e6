/*
 * Duplex WCF contract for the desktop service: a caller registers, exchanges messages and
 * commands, and reads groups, scripts, settings, status and schedule tasks. Replies arrive through
 * IDesktopServiceCallback.Message, and SendMessage is inherited from IMessage.
 */
using System;
using System.Collections.Generic;
using System.ServiceModel;
using SelriRix.Messaging;
using SelriRix.Scheduler;
using SelriRix.Share.Scripts;

namespace SelriRix.ApplicationService.Share
{
    [ServiceContract(CallbackContract = typeof(IDesktopServiceCallback))]
    public interface IDesktopService : IMessage
    {
        [OperationContract(IsOneWay = true)]
        void HeartBeat(string clientID);

        [OperationContract]
        DateTime Ping();

        /// <summary>
        /// One-way, so a failed or duplicate registration raises nothing at the caller.
        /// </summary>
        [OperationContract(IsOneWay = true)]
        void RegisterClient(string clientID, string username, string domain);

        [OperationContract(IsOneWay = true)]
        void Disconnect();

        [OperationContract(IsOneWay = true)]
        void SendMessageToClient(Message message);

        [OperationContract]
        List<string> GetActiveAdminClientNames();

        [OperationContract]
        string GetConfiguration();

        [OperationContract]
        Settings.SettingManager GetSettingsManager();

        [OperationContract(IsOneWay = true)]
        void SendCommandToDesktopServer(CommandBase command);

        [OperationContract]
        Clients GetClientsInGroups(List<int> groupIdList);

        [OperationContract]
        string GetScript(int scriptID);

        [OperationContract]
        ScriptList GetScriptList();

        /// <summary>
        /// Here GroupList is a method, while IApplicationServer exposes it as a property getter.
        /// </summary>
        [OperationContract]
        GroupList GroupList();

        [OperationContract]
        List<int> GetGroupsForClient(string clientId);

        [OperationContract]
        void UpdateGroupMembership(string clientId, List<int> memberGroups);

        [OperationContract]
        string[] GetStatus();

        /// <summary>
        /// The returned Task objects sort by next occurrence, then time of day, through
        /// Task.CompareTo.
        /// </summary>
        [OperationContract]
        List<Task> GetScheduleTasks();

        [OperationContract(IsOneWay = true)]
        void LoadLocalSchedules(ScheduleData localSchedules);

        [OperationContract(IsOneWay = true)]
        void KeepActive(DateTime activeTime);
    }

    [ServiceContract]
    public interface IDesktopServiceCallback
    {
        [OperationContract(IsOneWay = true)]
        void Message(Message message);
    }
}
