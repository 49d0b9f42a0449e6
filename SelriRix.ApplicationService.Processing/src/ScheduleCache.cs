using System;
using System.Collections.Generic;
using System.Reflection;
using SelriRix.Scheduler;
using SelriRix.ApplicationService.Share;
using log4net;

namespace SelriRix.ApplicationService.Processing
{
	public class ScheduleCache
	{
		#region Class level variables

		static ScheduleCache _instance = null;
		DAL _dbAccess;
		Dictionary<int,ScheduleData> _scheduleData;
		ScheduleData _centralSchedules;
		private static readonly ILog log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
   
		#endregion
		#region Instance Creation
		private ScheduleCache()
		{
			log.Debug("Initalizing ScheduleCache...");
			_dbAccess = DAL.Instance();
			// The cache is filled from the database only once, here; after that, Add and Remove
			// update both.
			RetrieveSchedules();
		}
		public static ScheduleCache Instance()
		{
			if(_instance == null)
			{
				_instance = new ScheduleCache();
			}
			return _instance;
		}
		#endregion

		#region Public Properties
		public ScheduleData CentralSchedules
		{
			get{return _centralSchedules;}
			set{_centralSchedules = value;}
		}
		#endregion

		#region Schedule Related Methods

		public ScheduleDataList GetAllSchedules()
		{
			// The list is new, but it holds the same ScheduleData objects as the cache.
			ScheduleDataList results = new ScheduleDataList();
			foreach(ScheduleData sd in _scheduleData.Values)
				results.Add(sd);

			return results;
		}

		/// <summary>
		/// This is the version that's called by the client.  The others
		/// have been retained as a contingency that we might want to 
		/// include all or some schedules in the results.
		/// </summary>
		public ScheduleDataList GetClientSchedules(string clientId)
		{
			ScheduleDataList results = new ScheduleDataList();
			//select all schedule ids of schedules that are assigned to the specified udid
			List<int> sched_ids = new List<int>();
			try
			{
				//first, get groups for this device/client
				List<int> groups = ApplicationStatic.GroupsClients.GetGroups(clientId);
				//then, get schedule ids for each of those groups
				foreach(int group_id in groups)
				{
					List<int> s_ids = ApplicationStatic.GroupSchedules.GetSchedules(group_id);
					if(s_ids != null && s_ids.Count > 0)
					{
						sched_ids.AddRange(s_ids);
					}
				}
				//this has the potential to be a big number so leaving a general table of schedules active
				//but need this in place so that low end operators have some functionality.
				if(sched_ids.Count == 0)
				{
					// When no group yields a schedule, id 0 is looked up instead, so the client
					// still gets the schedule stored under id 0 if one exists.
					sched_ids.Add(0);
				}
				//filter out duplicate entries
				sched_ids = Share.Utils.Utils.ListDistinctInt(sched_ids);

				// The central schedule, when set, always comes first in the results, ahead of the
				// group schedules.
				if (CentralSchedules != null)
				{
					results.Add(CentralSchedules);
				}
			
				//now, add the schedule data objects that correspond to those id's
				foreach(int sched_id in sched_ids)
				{
					// Ids with no cached schedule, or with a null entry, are skipped.
					if(_scheduleData.ContainsKey(sched_id))
					{
						ScheduleData sd = _scheduleData[sched_id];
						if(sd != null)
							results.Add(sd);
					}
				}

			}
			catch(Exception ex)
			{
				// Any failure is only logged, and the caller gets whatever was added to the
				// results before the exception.
				log.ErrorFormat("Exception returning group schedules for clientId: {0}: {1}",clientId, ex.ToString());
			}
			return results;
		}


		private void RetrieveSchedules()
		{
			log.Debug("Retrieving Schedules from database...");
			_scheduleData = _dbAccess.ScheduleData_Select();
		}
		
		public string AddSchedule(string scheduleDataXML)
		{
			ScheduleData schedule = new ScheduleData();
			schedule.ParseScheduleDataXML(scheduleDataXML);
			AddSchedule(schedule);
			return schedule.Name;
		}
		public string AddSchedule(ScheduleData sd)
		{
			// An existing id is removed from memory and the database before the insert, since
			// Dictionary.Add throws on a duplicate key.
			if (_scheduleData.ContainsKey(sd.ScheduleID))
			{
				log.DebugFormat("Removing existing schedule: {0}",sd.Name);
				_scheduleData.Remove(sd.ScheduleID);
				_dbAccess.ScheduleData_Delete(sd.ScheduleID);

			}
			log.DebugFormat("Adding  schedule: {0}",sd.Name);
			sd.Modified = false;
			_scheduleData.Add(sd.ScheduleID,sd);
			_dbAccess.ScheduleData_Insert(sd.ScheduleID, sd.Name, sd.GetScheduleDataXML(), sd.Description);
			return sd.Name;

			
		}
        
		public void RemoveSchedule(ScheduleData sd)
		{
			if (_scheduleData.ContainsKey(sd.ScheduleID))
			{
				log.DebugFormat("Removing schedule: {0}",sd.Name);
				_scheduleData.Remove(sd.ScheduleID);
				_dbAccess.ScheduleData_Delete(sd.ScheduleID);
			}
		}
		public List<String> GetClientsForSchedules(ScheduleDataList schedules)
		{
			List<int> groups = ApplicationStatic.GroupSchedules.GetGroupsForSchedules(schedules);
			List<String> client_ids = null;
			if(groups != null)
			{
				GroupList glist = ApplicationStatic.GroupList.GetGroups(groups);
				client_ids = ApplicationStatic.GroupsClients.GetClientsInGroups(glist);
			}
			// Null when no groups are found for the given schedules.
			return client_ids;
		}
		#endregion
	}
}
