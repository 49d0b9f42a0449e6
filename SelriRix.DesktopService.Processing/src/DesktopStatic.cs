/*
 * Holds process-wide static state for the desktop service: active client names, the duplex
 * callback to the desktop client, settings, scripts, groups, schedules, status and user identity.
 * It also routes outbound messages to that client. Callers set the properties, notably
 * DesktopClientcallback and ScheduleController, before sending. SendClientSummary takes status
 * from the schedule controller, stores it in Status, wraps it in a StatusCommand and passes it
 * through SendMessageToClient, which drops the message unless the callback channel is open.
 */
using System.Collections.Generic;
using System.ServiceModel;
using SelriRix.ApplicationService.Share;
using SelriRix.ApplicationService.Share.Settings;
using SelriRix.Messaging;
using SelriRix.Messaging.Commands;
using SelriRix.Scheduler;
using SelriRix.Share;
using SelriRix.Share.Scripts;

namespace SelriRix.DesktopService.Processing
{
    public class DesktopStatic
    {
        // used to store active DesktopClient
		private static List<string> _activeClientNames;
		// intercom callback of Desktop.Client
		private static IDesktopServiceCallback _desktopClientcallback;
		// used to store setting of this module
		private static SettingManager _settingManager;
		private static ScriptList _scriptList;
		private static GroupList _groupList;
		private static List<int> _clientGroupMembership;
		private static string[] _status;
		/// <summary>
		/// Starts as null until assigned, and SendClientSummary uses it without a check, so it must
		/// be set before a summary is requested.
		/// </summary>
		private static ScheduleController _scheduleController = null;
		private static ScheduleData _localSchedules;
		private static System.DateTime _keepActiveTime;

        #region Properties
        public static List<string> ActiveClientNames
        {
            get { return _activeClientNames; }
	        set { _activeClientNames = value; }
        }

        public static IDesktopServiceCallback DesktopClientcallback
        {
            get { return _desktopClientcallback; }
	        set { _desktopClientcallback = value; }
        }

        public static SettingManager SettingManager
        {
            get { return _settingManager; }
	        set { _settingManager = value; }
        }
        public static ScriptList ScriptList
        {
            get { return _scriptList; }
	        set { _scriptList = value; }
        }
        public static GroupList GroupList
        {
            get { return _groupList; }
	        set { _groupList = value; }
        }
        public static List<int> ClientGroupMembership
        {
            get { return _clientGroupMembership; }
	        set { _clientGroupMembership = value; }
        }
        public static string[] Status
        {
            get { return _status; }
	        set { _status = value; }
        }
        public static ScheduleController ScheduleController
        {
            get { return _scheduleController; }
	        set { _scheduleController = value; }
        }
        public static ScheduleData LocalSchedules
        {
            get { return _localSchedules; }
	        set { _localSchedules = value; }
        }
        public static System.DateTime KeepActiveTime
        {
            get { return _keepActiveTime; }
	        set { _keepActiveTime = value; }
        }
        private static string _username;

        public static string Username
        {
            get { return _username; }
            set { _username = value; }
        }
        private static string _domain;

        public static string Domain
        {
            get { return _domain; }
            set { _domain = value; }
        }
        #endregion

        #region Callback methods
        /// <summary>
        /// Delivery is best-effort: with no open channel the message is discarded without being
        /// queued and without raising an error.
        /// </summary>
        public static void SendMessageToClient(Message message)
        {
            if (DesktopClientConnected())
            {
                _desktopClientcallback.Message(message);
            }
        }

        /// <summary>
        /// Wraps a bare command in a Message whose header names this server as sender and the
        /// desktop client as recipient, then goes through the same connection check as the Message
        /// overload.
        /// </summary>
        public static void SendMessageToClient(CommandBase command)
        {
            SendMessageToClient(new Message(new Header("DESKTOP_SERVER", "DESKTOP_CLIENT"), command));
        }

        public static bool DesktopClientConnected()
        {
            bool success = false;

            // The null check runs first so the cast to ICommunicationObject never sees null; any
            // state other than Opened, such as Faulted or Closed, counts as disconnected.
            if (_desktopClientcallback != null && ((ICommunicationObject)_desktopClientcallback).State == CommunicationState.Opened)
            {
                success = true; 
            }

            return success;
        }

        public static void SendClientSummary()
        {
            // Status is overwritten on each call, so the property keeps the latest summary even
            // when no client is connected to receive it.
            Status = ScheduleController.GetStatus();
            StatusCommand status = new StatusCommand(Status);
            SendMessageToClient(status);
        }
        #endregion
    }
}
