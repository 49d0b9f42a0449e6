using System;
using System.Collections.Generic;
using System.Windows.Forms;
using Infragistics.Win.UltraWinGrid;
using SelriRix.Scheduler;
using log4net;
using System.Reflection;
using SelriRix.ApplicationService.Share;
using SelriRix.SchedulerForms.Controls;
using SelriRix.Share.Scripts;

namespace SelriRix.SchedulerForms
{
    /// <summary>
    /// Schedule Manager to edit schedules locally
    /// </summary>
    public partial class ScheduleManagerLocalForm : Form
    {
        /// <summary>
        /// Logger
        /// </summary>
        static readonly ILog log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// List of groups
        /// </summary>
        GroupList _groupList;
        /// <summary>
        /// Local schedule Tasks
        /// </summary>
        ScheduleData _localSchedules;
        /// <summary>
        /// All schedules
        /// </summary>
        ScheduleDataList _schedules;
        /// <summary>
        /// List of scripts
        /// </summary>
        ScriptList _scriptList;

        /// <summary>
        /// Default constructor
        /// </summary>
        public ScheduleManagerLocalForm()
        {
            InitializeComponent();
        } //Constructor
        #region Properties

        /// <summary>
        /// Gets or sets the local schedule
        /// </summary>
        public ScheduleData LocalSchedules
        {
            get { return _localSchedules; }
            // The setter replaces the object that Save flags but does not reload scheduleDetail1,
            // which keeps showing the schedule passed to Initalize.
            set { _localSchedules = value; }
        }

        #endregion

        #region Public Methods

        /// <summary>
        /// Initialise the form with the lists
        /// </summary>
        /// <param name="groupList">List of groups</param>
        /// <param name="localSchedules">List of local schedules to edit</param>
        /// <param name="schedules">List of all schedules</param>
        /// <param name="scriptList">List of scripts</param>
        public void Initalize(GroupList groupList, ScheduleData localSchedules, ScheduleDataList schedules, ScriptList scriptList)
        {
            _groupList = groupList;
            _localSchedules = localSchedules;
            _schedules = schedules;
            _scriptList = scriptList;

            // Initalize must run before Save can flag anything.
            scheduleDetail1.InitaliseScheduleDetails(_groupList, localSchedules, _schedules, _scriptList);
        } //Initalize
        #endregion

        #region Private Methods
        /// <summary>
        /// On toolbar click
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void ultraToolbarsManager1_ToolClick(object sender, Infragistics.Win.UltraWinToolbars.ToolClickEventArgs e)
        {
            switch (e.Tool.Key)
            {
                // This key must match the "Save" key of the toolbar tools in the designer;
                // renaming either stops the save.
                case "Save":                    
                    // Tasks are flagged before the OK result is set, so a caller reading
                    // LocalSchedules after the dialog returns sees every task marked local.
                    SetIsLocal();
                    DialogResult = DialogResult.OK;
                    Close();
                    break;

            } //Switch
        } //ultraToolbarsManager1_ToolClick

        /// <summary>
        /// Set all Local Schedules to indicate they are local schedules (i.e. can't deploy). Usefull when creating new commands for Local Schedules
        /// </summary>
        private void SetIsLocal()
        {
            try
            {
                // A schedule with no task list is saved as is, with nothing to flag.
                if (_localSchedules.Tasks != null)
                {
                    foreach (Task task in _localSchedules.Tasks)
                    {
                        //Can't deploy
                        task.IsLocal = true;
                    } //Foreach
                } //If
            }
            catch (Exception ex)
            {
                // A failure here is only logged; the dialog still closes with OK, even when
                // _localSchedules is null because Initalize was never called.
                log.ErrorFormat("Error setting IsLocal = True, {0}", ex.ToString());
            }
        } //SetIsLocal
        #endregion
    }
}
