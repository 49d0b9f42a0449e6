/*
 * Stores and loads the processing service's clients, groups, computers, scripts, group
 * memberships, schedules, hourly and end-of-day statistics, benchmarks and settings in a
 * PostgreSQL database, using Npgsql stored-procedure calls. Callers reach one shared DAL through
 * Instance(), which reads the connection string from Configuration once. Each data method opens
 * its own connection, runs one named procedure, and disposes the connection before it returns, so
 * methods share no connection state and can be called in any order. Select methods turn reader
 * rows into the service's collection types, and several of them clear the Modified flag on what
 * they return. Write methods send object fields as named parameters, and each list overload loops
 * over its single-item overload. Nearly every method catches and logs exceptions instead of
 * throwing, so a failure shows up as a partial or empty result, a null, or nothing written;
 * WritePowerReading is the one that lets errors reach its caller.
 */
using System;
using System.Collections.Generic;
using System.Data;
using SqlConnection = Npgsql.NpgsqlConnection;
using SqlCommand = Npgsql.NpgsqlCommand;
using SqlDataReader = Npgsql.NpgsqlDataReader;
using SqlDataAdapter = Npgsql.NpgsqlDataAdapter;
using System.Net;
using SelriRix.ApplicationService.Processing.Statistics;
using SelriRix.ApplicationService.Share;
using SelriRix.ApplicationService.Share.Settings;
using SelriRix.Scheduler;
using SelriRix.Share;
using SelriRix.Share.Scripts;
using log4net;

namespace SelriRix.ApplicationService.Processing
{
    /// <summary>
    /// Single data-access object for the service; every public method maps to one or more
    /// stored-procedure calls against the database named by the configured connection string.
    /// </summary>
    public class DAL
    {
        /// <summary>
        /// Holds the one shared instance; it stays null until the first Instance() call creates it.
        /// </summary>
        private static DAL _intance = null;
        /// <summary>
        /// Logger for the declaring type; every caught exception in this class is written here at
        /// error level with its full ToString() text.
        /// </summary>
        private static readonly ILog log = LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);
        private Configuration _configuration;
        /// <summary>
        /// Copied from Configuration once, in the constructor, and reused for every connection this
        /// object opens; a later change to the configuration value does not reach an existing
        /// instance.
        /// </summary>
        private string _connectionString;

        /// <summary>
        /// Stored-procedure names, passed as command text with CommandType.StoredProcedure, so each
        /// string must match the name of a database routine; a mismatch only surfaces as a logged
        /// exception when the method runs.
        /// </summary>
        private string _client_select = "client_select";
        private string _client_insert = "client_insert";
        private string _client_delete = "client_delete";
        private string _client_update = "client_update";

        private string _computers_select = "computers_select";
        private string _computers_insert = "computers_insert";
        private string _computers_update = "computers_update";
        private string _computers_delete = "computers_delete";

        private string _scripts_select = "scripts_select";
        private string _scripts_insert = "script_insert";
        private string _scripts_delete = "scripts_delete";
        private string _scripts_update = "script_update";

        private string _groups_select = "groups_select";
        private string _groups_insert = "groups_insert";
        private string _groups_delete = "groups_delete";

        private string _groupClients_select = "GroupClients_select";
        private string _groupClients_insert = "GroupClients_insert";
        private string _groupClients_delete = "GroupClients_delete";

        private string _groupSchedules_select = "GroupSchedules_select";
        private string _groupSchedules_insert = "GroupSchedules_insert";
        private string _groupSchedules_delete = "GroupSchedules_delete";

        private string _scheduleData_select = "ScheduleData_select";
        private string _scheduleData_insert = "ScheduleData_insert";
        private string _scheduleData_delete = "ScheduleData_delete";
        private string _scheduleData_update = "ScheduleData_update";

        private string _statsHourly_select = "StatsHourly_select";
        private string _statsHourly_insert = "StatsHourly_insert";
        /// <summary>
        /// Despite its field name, this holds the hourly delete procedure; StatsHourly_Delete is
        /// its only user.
        /// </summary>
        private string _statsIntraday_delete = "StatsHourly_delete";

        private string _statsEOD_select = "StatsEOD_select";
        private string _statsEOD_insert = "StatsEOD_insert";
        private string _statsEOD_delete = "StatsEOD_delete";

        private string _groupSummary_select = "GroupSummary_select";

        private string _benchmark_select = "Benchmark_select";

        private string _settings_select = "Settings_select";
        private string _settings_insert = "Settings_insert";

        /// <summary>
        /// Private, so instances come only from Instance(); Configuration.Instance() must be able
        /// to supply a connection string by the time the first DAL is created.
        /// </summary>
        private DAL()
        {
            _configuration = Configuration.Instance();
            _connectionString = _configuration.ConnectionString;
        }


        /// <summary>
        /// Creates the DAL on the first call and returns that same object on every later call, so
        /// all callers share one connection string.
        /// </summary>
        public static DAL Instance()
        {
            if (_intance == null)
            {
                _intance = new DAL();
            }
            return _intance;
        }

        /// <summary>
        /// Opens and closes one connection and writes the server version, state and timeout to both
        /// the console and the log; failures are caught and only printed and logged, so the caller
        /// cannot tell success from failure by the return.
        /// </summary>
        public void TestDBConnection() {
            try
            {
                log.Info("Testing DB Connection...");
                Console.WriteLine("Testing DB Connection...");
                // The using block disposes the connection even when Open throws, before control
                // reaches the catch.
                using (SqlConnection conn = new SqlConnection(_connectionString))
                {
                    conn.Open();
                    Console.WriteLine("ServerVersion: {0}", conn.ServerVersion);
                    Console.WriteLine("State: {0}", conn.State);
                    Console.WriteLine("ConnectionTimeout: {0}seconds", conn.ConnectionTimeout);

                    log.InfoFormat("ServerVersion: {0}", conn.ServerVersion);
                    log.InfoFormat("State: {0}", conn.State);
                    log.InfoFormat("ConnectionTimeout: {0}seconds", conn.ConnectionTimeout);
                }
            }
            catch (Exception e)
            {
                Console.WriteLine("Error tring to test DB connection: {0}", e.ToString());
                log.ErrorFormat("Error tring to test DB connection: {0}", e.ToString());
            }
        }



        /// <summary>
        /// Builds a Clients collection with one Client per row of the client procedure, each with
        /// an ActiveNIC built from the row's address columns. If any row fails to convert, the
        /// exception ends the read, and the clients added before that row are still returned; the
        /// count is logged in every case.
        /// </summary>
        public Clients Client_Select()
        {
            Clients clients = new Clients();
            string clientId;
            string IP;
            string MAC;
            string SubnetMask;
            string Type;
            string IPv6;

            // Fallback values for rows whose PlatformID or Version column is null; they are reset
            // again inside the loop.
            PlatformID platformId = PlatformID.Win32NT;
            Version osVersion = null;

            try
            {
                using (SqlConnection conn = new SqlConnection(_connectionString))
                {
                    conn.Open();

                    SqlCommand comm = new SqlCommand(_client_select, conn);
                    comm.CommandType = CommandType.StoredProcedure;
                    // Rows are read forward only, one at a time, while the connection stays open
                    // inside the using block.
                    SqlDataReader reader = comm.ExecuteReader();

                    while (reader.Read())
                    {
                        clientId = reader["ClientID"].ToString();
                        IP = reader["IP"].ToString();
                        MAC = reader["MAC"].ToString();
                        SubnetMask = reader["SubnetMask"].ToString();
                        Type = reader["Type"].ToString();
                        IPv6 = reader["IPv6"].ToString();
                        // Resets the per-row defaults because the variables live outside the loop;
                        // without this, a row with a null PlatformID or Version would inherit the
                        // value from the row before it.
                        platformId = PlatformID.Win32NT;
                        osVersion = null;

                        var tempPlatformId = reader["PlatformID"];
                        // A null column keeps Win32NT. Enum.Parse accepts either an enum name or a
                        // number string, so the integer that Client_Insert stores round-trips,
                        // e.g. "2" becomes PlatformID.Win32NT.
                        if(tempPlatformId != DBNull.Value)
                            platformId = (PlatformID)Enum.Parse(typeof (PlatformID), tempPlatformId.ToString());
                        var tempOsVersion = reader["Version"];
                        // A null Version column leaves osVersion null; otherwise the string must
                        // be a dotted version, e.g. "1.2.3" gives Major 1, Minor 2, Build 3, and a
                        // malformed string throws and ends the read.
                        if (tempOsVersion != DBNull.Value)
                            osVersion = new Version(tempOsVersion.ToString());

                        // Convert.ToInt32 and Convert.ToBoolean throw on a null column, so both
                        // ComputerId and IsPrimary must be filled for a row to load.
                        int computerId = Convert.ToInt32(reader["ComputerId"]);
                        bool isPrimary = Convert.ToBoolean(reader["IsPrimary"]);//bit

                        NIC activeNIC = new NIC();
                        // IPAddress.Parse throws FormatException on an empty or malformed string,
                        // so the IP and SubnetMask columns must hold valid addresses or the read
                        // stops at that row.
                        activeNIC.IPAddress = IPAddress.Parse(IP);
                        activeNIC.MAC = MAC;
                        activeNIC.SubnetMask = IPAddress.Parse(SubnetMask);
                        activeNIC.Type = Type;
                        // Skips IPv6 strings of five characters or fewer, which includes the empty
                        // string that the insert and update write when a client has no IPv6; e.g.
                        // "" or "::1" leave IPv6 unset, while "fe80::1" (7 characters) is parsed.
                        if (IPv6 != null && IPv6.Length > 5) {
                            activeNIC.IPv6 = IPAddress.Parse(IPv6);
                        }

                        Client client = new Client(clientId, null,platformId,osVersion, computerId, isPrimary);                       
                        // The NIC is attached after construction, so the Client never reaches the
                        // collection without an ActiveNIC.
                        client.ActiveNIC = activeNIC;
                        clients.Add(client);
                    }//while
                }//conn
            }
            catch (Exception e)
            {
                // Reached on a connection failure or on the first row that fails to convert; the
                // collection returned below then holds only the rows read before that point.
                log.ErrorFormat("Exception whilst retrieving Clients: {0}", e.ToString());
            }
            log.InfoFormat("Clients read from database={0}", clients.Count);
            return clients;
        }

        /// <summary>
        /// Writes one client row from the client's ID, its ActiveNIC fields and its platform
        /// details. A null ActiveNIC, IPAddress, SubnetMask or OSVersion throws while the
        /// parameters are being built, so the procedure is never run and the error is only logged.
        /// </summary>
        public void Client_Insert(Client client)
        {
            try
            {
                NIC activeNIC = client.ActiveNIC;
                using (SqlConnection conn = new SqlConnection(_connectionString))
                {
                    conn.Open();
                    SqlCommand comm = new SqlCommand(_client_insert, conn);
                    comm.CommandType = CommandType.StoredProcedure;

                    comm.Parameters.AddWithValue("@clientID", client.ClientID);
                    comm.Parameters.AddWithValue("@IP", activeNIC.IPAddress.ToString());                     
                    comm.Parameters.AddWithValue("@MAC", activeNIC.MAC);
                    comm.Parameters.AddWithValue("@SubnetMask", activeNIC.SubnetMask.ToString());
                    comm.Parameters.AddWithValue("@Type", activeNIC.Type);
                    // A missing IPv6 is stored as an empty string rather than a database null;
                    // Client_Select treats any string of five characters or fewer as no IPv6.
                    comm.Parameters.AddWithValue("@IPv6", activeNIC.IPv6 != null ? activeNIC.IPv6.ToString() : "");                    
                    // Stored as the enum's integer value, e.g. Win32NT becomes 2, which
                    // Client_Select parses back with Enum.Parse.
                    comm.Parameters.AddWithValue("@PlatformID", (int)client.PlatformID);
                    comm.Parameters.AddWithValue("@Version", client.OSVersion.ToString());
                    comm.Parameters.AddWithValue("@ComputerId", client.ComputerId);
                    comm.Parameters.AddWithValue("@IsPrimary", client.IsPrimary);
                    comm.ExecuteNonQuery();
                }

            }
            catch (Exception e)
            {
                log.ErrorFormat("Exception whilst adding Client: {0}", e.ToString());
            }
        }

        /// <summary>
        /// Removes the client whose ID matches; an ID that matches no row still runs the procedure,
        /// and whether that is an error is left to the procedure.
        /// </summary>
        public void Client_Delete(string clientId)
        {
            try
            {
                using (SqlConnection conn = new SqlConnection(_connectionString))
                {
                    conn.Open();
                    SqlCommand comm = new SqlCommand(_client_delete, conn);
                    comm.CommandType = CommandType.StoredProcedure;
                    comm.Parameters.AddWithValue("@ClientID", clientId);
                    comm.ExecuteNonQuery();
                }
            }
            catch (Exception e)
            {
                log.ErrorFormat("Exception whilst deleting client: {0}", e.ToString());
            }
        }

        /// <summary>
        /// Sends the same parameter set as Client_Insert to the update procedure, so it has the
        /// same null rules for ActiveNIC, its addresses and OSVersion, and the same empty-string
        /// encoding for a missing IPv6.
        /// </summary>
        public void Client_Update(Client client)
        {
            try
            {
                NIC activeNIC = client.ActiveNIC;
                using (SqlConnection conn = new SqlConnection(_connectionString))
                {
                    conn.Open();
                    SqlCommand comm = new SqlCommand(_client_update, conn);
                    comm.CommandType = CommandType.StoredProcedure;

                    comm.Parameters.AddWithValue("@clientID", client.ClientID);
                    comm.Parameters.AddWithValue("@IP", activeNIC.IPAddress.ToString());                    
                    comm.Parameters.AddWithValue("@MAC", activeNIC.MAC);
                    comm.Parameters.AddWithValue("@SubnetMask", activeNIC.SubnetMask.ToString());
                    comm.Parameters.AddWithValue("@Type", activeNIC.Type);
                    comm.Parameters.AddWithValue("@IPv6", activeNIC.IPv6 != null ? activeNIC.IPv6.ToString() : "");                    
                    comm.Parameters.AddWithValue("@PlatformID", (int)client.PlatformID);
                    comm.Parameters.AddWithValue("@Version", client.OSVersion.ToString());
                    comm.Parameters.AddWithValue("@ComputerId", client.ComputerId);
                    comm.Parameters.AddWithValue("@IsPrimary", client.IsPrimary);
                    comm.ExecuteNonQuery();
                }
            }
            catch (Exception e)
            {
                log.ErrorFormat("Exception whilst updating client: {0}", e.ToString());
            }
        }

        /// <summary>
        /// Loads every group row into a GroupList. A null GenerateStatistics becomes false, while a
        /// null GroupID or Parent throws and ends the read, and the groups added before that row
        /// are kept.
        /// </summary>
        public GroupList GroupList_Select()
        {
            GroupList groupList = new GroupList();
            try
            {
                using (SqlConnection conn = new SqlConnection(_connectionString))
                {
                    conn.Open();

                    SqlCommand comm = new SqlCommand(_groups_select, conn);
                    comm.CommandType = CommandType.StoredProcedure;
                    SqlDataReader reader = comm.ExecuteReader();

                    while (reader.Read())
                    {
                        int groupID = Convert.ToInt32(reader["GroupID"]);
                        string groupName = reader["GroupName"].ToString();
                        // Convert.ToInt32 throws InvalidCastException on a database null, so every
                        // group row needs a Parent value.
                        int Parent = Convert.ToInt32(reader["Parent"]);
                        string Description = reader["Description"].ToString();
                        bool doStats;

                        // Only this column tolerates null; the missing value is read as "do not
                        // generate statistics".
                        var tempGenerateStatistics = reader["GenerateStatistics"];
                        if (tempGenerateStatistics != DBNull.Value)
                        {
                            doStats = Convert.ToBoolean(tempGenerateStatistics);
                        }
                        else {
                            doStats = false;
                        }

                        Group group = new Group();
                        group.GroupID = groupID;
                        group.GroupName = groupName;
                        group.ParentGroupID = Parent;
                        group.Description = Description;
                        group.GenerateStatistics = doStats;
                        groupList.Add(group);
                    }//while
                }//conn
            }
            catch (Exception e)
            {
                log.ErrorFormat("Exception whilst retrieving Groups: {0}", e.ToString());
            }
            log.InfoFormat("Groups read from database={0}", groupList.Count);
            // Cleared after loading, so a freshly read list starts out unchanged even though Add
            // was called for every row.
            groupList.Modified = false;
            return groupList;
        }

        /// <summary>
        /// Inserts one group using the caller's GroupID, so the ID is chosen by the caller and not
        /// by this method.
        /// </summary>
        public void GroupList_Insert(Group group)
        {
            try
            {
                using (SqlConnection conn = new SqlConnection(_connectionString))
                {
                    conn.Open();
                    SqlCommand comm = new SqlCommand(_groups_insert, conn);
                    comm.CommandType = CommandType.StoredProcedure;
                    comm.Parameters.AddWithValue("@GroupID", group.GroupID);
                    comm.Parameters.AddWithValue("@GroupName", group.GroupName);
                    comm.Parameters.AddWithValue("@Parent", group.ParentGroupID);
                    comm.Parameters.AddWithValue("@Description", group.Description);
                    comm.Parameters.AddWithValue("@GenerateStatistics", group.GenerateStatistics);
                    comm.ExecuteNonQuery();
                }
            }
            catch (Exception e)
            {
                log.ErrorFormat("Exception whilst adding Group: {0}", e.ToString());
            }
        }

        /// <summary>
        /// Each single-group insert catches its own errors, so one failed group is logged and the
        /// loop goes on to the next; this outer catch sees only errors from enumerating the list
        /// itself.
        /// </summary>
        public void GroupList_Insert(GroupList groupList)
        {
            try
            {
                foreach (Group group in groupList)
                {
                    GroupList_Insert(group);                    
                }//foreach
            }
            catch (Exception e)
            {
                log.ErrorFormat("Exception whilst adding Group: {0}", e.ToString());
            }
        }

        /// <summary>
        /// Deletes by GroupID alone; the other group fields are not sent.
        /// </summary>
        public void GroupList_Delete(Group group)
        {
            try
            {
                using (SqlConnection conn = new SqlConnection(_connectionString))
                {
                    conn.Open();
                    SqlCommand comm = new SqlCommand(_groups_delete, conn);
                    comm.CommandType = CommandType.StoredProcedure;
                    comm.Parameters.AddWithValue("@GroupID", group.GroupID);
                    comm.ExecuteNonQuery();
                }
            }
            catch (Exception e)
            {
                log.ErrorFormat("Exception whilst deleting deleting Group: {0}", e.ToString());
            }
        }

        /// <summary>
        /// Same per-item error handling as the list insert: a failed delete is logged inside the
        /// single-group call and the loop continues.
        /// </summary>
        public void GroupList_Delete(GroupList groupList)
        {
            try
            {
                foreach(Group group in groupList) {
                   GroupList_Delete(group);           
                }//foreach
            }
            catch (Exception e)
            {
                log.ErrorFormat("Exception whilst deleting deleting Group: {0}", e.ToString());
            }
        }

        /// <summary>
        /// Loads every computer row into a ComputerList; when the table has no rows, it seeds a
        /// default computer both in the list and in the database, so callers always get at least
        /// one entry unless the read itself fails.
        /// </summary>
        public ComputerList Computers_Select()
        {
            ComputerList computerList = new ComputerList();
            
            try
            {
                using (SqlConnection conn = new SqlConnection(_connectionString))
                {
                    conn.Open();

                    SqlCommand comm = new SqlCommand(_computers_select, conn);
                    comm.CommandType = CommandType.StoredProcedure;
                    SqlDataReader reader = comm.ExecuteReader();

                    while (reader.Read())
                    {
                        int computerId = Convert.ToInt32(reader["ComputerId"]);
                        string description = reader["Description"].ToString();
                        // kWh is read as decimal, and a null column throws, which ends the read at
                        // that row.
                        decimal kWh = Convert.ToDecimal(reader["kWh"]);
                        computerList.Add(computerId, description, kWh);
                    }//while
                }

                // Runs only when the read completed and returned no rows; a read that throws jumps
                // to the catch, so a failed connection never seeds a default.
                if (computerList.Count == 0) {
                    log.InfoFormat("Creating default computer, kWh: {0}", ApplicationStatic.DEFAULT_COMPUTER_KWH);
                    computerList.Add(0, "Default", ApplicationStatic.DEFAULT_COMPUTER_KWH);
                    // The list holds only the default at this point, so this writes exactly one
                    // row, with ComputerId 0, description "Default" and the kWh constant.
                    Computers_Insert(computerList);
                }

            }
            catch (Exception e)
            {
                log.ErrorFormat("Exception whilst retrieving Computers: {0}", e.ToString());
            }
            log.InfoFormat("Computers read from database={0}", computerList.Count);
            // Cleared after the default may have been added and already written, so the returned
            // list does not report that insert as a pending change.
            computerList.Modified = false;
            return computerList;
        }

        /// <summary>
        /// Inserts one computer with its caller-supplied ComputerId, description and kWh.
        /// </summary>
        public void Computers_Insert(Computer computer)
        {            
            try
            {
                using (SqlConnection conn = new SqlConnection(_connectionString))
                {
                    conn.Open();
                    SqlCommand comm = new SqlCommand(_computers_insert, conn);
                    comm.CommandType = CommandType.StoredProcedure;
                    comm.Parameters.AddWithValue("@ComputerId", computer.ComputerId);
                    comm.Parameters.AddWithValue("@Description", computer.Description);
                    comm.Parameters.AddWithValue("@kWh", computer.kWh);
                    comm.ExecuteNonQuery();
                }
            }
            catch (Exception e)
            {
                log.ErrorFormat("Exception whilst inserting computer: {0}", e.ToString());
            }
        }

        /// <summary>
        /// Each item's errors are caught and logged inside Computers_Insert(Computer), so the loop
        /// keeps going after a failed computer.
        /// </summary>
        public void Computers_Insert(ComputerList computerList)
        {
            try
            {
                foreach (Computer computer in computerList)
                {
                    Computers_Insert(computer);
                }//foreach
            }
            catch (Exception e)
            {
                log.ErrorFormat("Exception whilst inserting computerList: {0}", e.ToString());
            }
        }

        public void Computers_Update(Computer computer)
        {
            try
            {
                using (SqlConnection conn = new SqlConnection(_connectionString))
                {
                    conn.Open();
                    SqlCommand comm = new SqlCommand(_computers_update, conn);
                    comm.CommandType = CommandType.StoredProcedure;
                    comm.Parameters.AddWithValue("@ComputerId", computer.ComputerId);
                    comm.Parameters.AddWithValue("@Description", computer.Description);
                    comm.Parameters.AddWithValue("@kWh", computer.kWh);
                    comm.ExecuteNonQuery();
                }
            }
            catch (Exception e)
            {
                log.ErrorFormat("Exception whilst updating computer: {0}", e.ToString());
            }
        }

        public void Computers_Update(ComputerList computerList)
        {
            try
            {
                foreach (Computer computer in computerList)
                {
                    Computers_Update(computer);
                }//foreach
            }
            catch (Exception e)
            {
                log.ErrorFormat("Exception whilst updating computerList: {0}", e.ToString());
            }
        }

        /// <summary>
        /// Deletes by ID only; the list overload below passes each computer's ComputerId here.
        /// </summary>
        public void Computers_Delete(int computerId)
        {
            try
            {
                using (SqlConnection conn = new SqlConnection(_connectionString))
                {
                    conn.Open();
                    SqlCommand comm = new SqlCommand(_computers_delete, conn);
                    comm.CommandType = CommandType.StoredProcedure;
                    comm.Parameters.AddWithValue("@ComputerId", computerId);
                    comm.ExecuteNonQuery();
                }
            }
            catch (Exception e)
            {
                log.ErrorFormat("Exception whilst deleting computers: {0}", e.ToString());
            }
        }

        /// <summary>
        /// Per-item failures are logged inside the single delete and the loop continues with the
        /// next computer.
        /// </summary>
        public void Computers_Delete(ComputerList computerList)
        {
            try
            {
                foreach (Computer computer in computerList)
                {
                   Computers_Delete(computer.ComputerId);
                }//foreach
            }
            catch (Exception e)
            {
                log.ErrorFormat("Exception whilst deleting computerList: {0}", e.ToString());
            }
        }

        /// <summary>
        /// Loads every script row into a ScriptList; any null column except the string ones throws
        /// at that row, and the scripts read before it are still returned.
        /// </summary>
        public ScriptList Scripts_Select()
        {
            ScriptList scriptList = new ScriptList();
            try
            {
                using (SqlConnection conn = new SqlConnection(_connectionString))
                {
                    conn.Open();

                    SqlCommand comm = new SqlCommand(_scripts_select, conn);
                    comm.CommandType = CommandType.StoredProcedure;
                    SqlDataReader reader = comm.ExecuteReader();

                    while (reader.Read())
                    {
                        int scriptId = Convert.ToInt32(reader["ScriptID"]);
                        string name = reader["Name"].ToString();
                        string description = reader["Description"].ToString();
                        string script = reader["Script"].ToString();
                        // Convert.ToDateTime takes the stored value as it is; Script_Insert and
                        // Script_Update write this column in UTC.
                        DateTime dateModified = Convert.ToDateTime(reader["DateModified"]);
                        int scriptType = Convert.ToInt32(reader["ScriptType"]);
                        
                        scriptList.Add(scriptId, name, description, script, dateModified, scriptType);
                    }//while
                }//conn
            }
            catch (Exception e)
            {
                log.ErrorFormat("Exception whilst retrieving scripts: {0}", e.ToString());
            }
            log.InfoFormat("Scripts read from database={0}", scriptList.Count);
            scriptList.Modified = false;
            return scriptList;
        }

        /// <summary>
        /// Inserts one script with its caller-supplied ScriptID; the script text is sent from
        /// ScriptString.
        /// </summary>
        public void Script_Insert(Script script)
        {
            try
            {
                using (SqlConnection conn = new SqlConnection(_connectionString))
                {
                    conn.Open();
                    SqlCommand comm = new SqlCommand(_scripts_insert, conn);
                    comm.CommandType = CommandType.StoredProcedure;
                    comm.Parameters.AddWithValue("@ScriptID", script.ScriptID);
                    comm.Parameters.AddWithValue("@Name", script.Name);
                    comm.Parameters.AddWithValue("@Description", script.Description);
                    comm.Parameters.AddWithValue("@Script", script.ScriptString);
                    // Stamps the row with the current UTC time at the moment of the call, not with
                    // any time carried by the script object, so reloading returns the write time.
                    comm.Parameters.AddWithValue("@DateModified", DateTime.Now.ToUniversalTime());
                    comm.Parameters.AddWithValue("@ScriptType", script.ScriptType);
                    comm.ExecuteNonQuery();
                }
            }
            catch (Exception e)
            {
                log.ErrorFormat("Exception whilst inserting script: {0}", e.ToString());
            }
        }

        /// <summary>
        /// Each script's errors are handled inside Script_Insert, so one failed script does not
        /// stop the rest.
        /// </summary>
        public void Scripts_Insert(ScriptList scriptList)
        {            
            try
            {
                foreach (Script script in scriptList) {
                    Script_Insert(script);
                }
            }
            catch (Exception e)
            {
                log.ErrorFormat("Exception whilst inserting scriptList: {0}", e.ToString());
            }
        }

        /// <summary>
        /// Same parameters as Script_Insert sent to the update procedure; DateModified is again set
        /// to the current UTC time.
        /// </summary>
        public void Script_Update(Script script)
        {
            try
            {
                using (SqlConnection conn = new SqlConnection(_connectionString))
                {
                    conn.Open();
                    SqlCommand comm = new SqlCommand(_scripts_update, conn);
                    comm.CommandType = CommandType.StoredProcedure;
                    comm.Parameters.AddWithValue("@ScriptID", script.ScriptID);
                    comm.Parameters.AddWithValue("@Name", script.Name);
                    comm.Parameters.AddWithValue("@Description", script.Description);
                    comm.Parameters.AddWithValue("@Script", script.ScriptString);
                    comm.Parameters.AddWithValue("@DateModified", DateTime.Now.ToUniversalTime());
                    comm.Parameters.AddWithValue("@ScriptType", script.ScriptType);
                    comm.ExecuteNonQuery();
                }
            }
            catch (Exception e)
            {
                log.ErrorFormat("Exception whilst inserting script: {0}", e.ToString());
            }
        }

        /// <summary>
        /// Deletes by ID only; the error log line includes the ID so a failed delete can be traced
        /// to its script.
        /// </summary>
        public void Script_Delete(int scriptId)
        {
            try
            {
                using (SqlConnection conn = new SqlConnection(_connectionString))
                {
                    conn.Open();
                    SqlCommand comm = new SqlCommand(_scripts_delete, conn);
                    comm.CommandType = CommandType.StoredProcedure;
                    comm.Parameters.AddWithValue("@ScriptID", scriptId);                    
                    comm.ExecuteNonQuery();
                }
            }
            catch (Exception e)
            {
                log.ErrorFormat("Exception whilst deleting scriptId: {0}, {1}", scriptId, e.ToString());
            }
        }

        /// <summary>
        /// Passes each script's ScriptID to Script_Delete; failures are logged per script and the
        /// loop continues.
        /// </summary>
        public void Scripts_Delete(ScriptList scriptList)
        {
            try
            {
                foreach (Script script in scriptList) {
                    Script_Delete(script.ScriptID);
                }//foreach
            }
            catch (Exception e)
            {
                log.ErrorFormat("Exception whilst deleting scriptlist: {0}", e.ToString());
            }
        }

        /// <summary>
        /// Reads every (GroupID, ClientID) row into a GroupClients map, adding pairs in the order
        /// the procedure returns them. The clients and groupList arguments are not read in this
        /// body, so membership rows are loaded whether or not their group or client is known.
        /// </summary>
        public GroupClients GroupClients_Select(Clients clients, GroupList groupList)
        {
            GroupClients groupClients = new GroupClients();
            try
            {
                using (SqlConnection conn = new SqlConnection(_connectionString))
                {
                    conn.Open();
                    SqlCommand comm = new SqlCommand(_groupClients_select, conn);
                    comm.CommandType = CommandType.StoredProcedure;
                    SqlDataReader reader = comm.ExecuteReader();

                    while (reader.Read())
                    {
                        int groupId = Convert.ToInt32(reader["GroupID"]);
                        string clientId = reader["ClientID"].ToString();
                        // A null GroupID throws and ends the read, leaving the pairs added so far;
                        // a null ClientID becomes an empty string through ToString().
                        groupClients.Add(groupId, clientId);
                    }//while
                }//conn
            }
            catch (Exception e)
            {
                log.ErrorFormat("Exception whilst retrieving ClientGroups: {0}", e.ToString());                
            }
            log.InfoFormat("ClientGroups read from database={0}", groupClients.Count());
            // Cleared after loading so the map starts out unchanged.
            groupClients.Modified = false;
            return groupClients;
        }

        /// <summary>
        /// Writes one membership pair; the same client can be sent for several groups by calling
        /// this once per group.
        /// </summary>
        public void GroupClients_Insert(int groupID, string clientID)
        {
            try
            {
                using (SqlConnection conn = new SqlConnection(_connectionString))
                {
                    conn.Open();
                    SqlCommand comm = new SqlCommand(_groupClients_insert, conn);
                    comm.CommandType = CommandType.StoredProcedure;
                    comm.Parameters.AddWithValue("@GroupID", groupID);
                    comm.Parameters.AddWithValue("@ClientID", clientID);
                    comm.ExecuteNonQuery();
                }
            }
            catch (Exception e)
            {
                log.ErrorFormat("Exception whilst adding Group: {0}", e.ToString());
            }
        }

        /// <summary>
        /// Walks every group and then every client of that group, issuing one insert per pair; e.g.
        /// group 3 with clients "a" and "b" and group 5 with "a" gives three procedure calls.
        /// </summary>
        public void GroupClients_Insert(GroupClients clientGroups)
        {
            try
            {
                foreach (int groupId in clientGroups.GetGroups())
                {
                    foreach (string client in clientGroups.GetClients(groupId))
                    {
                        GroupClients_Insert(groupId, client);
                    }//foreach
                }//foreach   
            }
            catch (Exception e)
            {
                log.ErrorFormat("Exception whilst adding Group: {0}", e.ToString());
            }
        }

        public void GroupClients_Delete(int groupID, string clientID)
        {
            try
            {
                using (SqlConnection conn = new SqlConnection(_connectionString))
                {
                    conn.Open();
                    SqlCommand comm = new SqlCommand(_groupClients_delete, conn);
                    comm.CommandType = CommandType.StoredProcedure;
                    comm.Parameters.AddWithValue("@GroupID", groupID);
                    comm.Parameters.AddWithValue("@ClientID", clientID);
                    comm.ExecuteNonQuery();
                }
            }
            catch (Exception e)
            {
                log.ErrorFormat("Exception whilst deleting deleting GroupClient: {0}", e.ToString());
            }
        }

        public void GroupClients_Delete(int groupID)
        {
            try
            {
                using (SqlConnection conn = new SqlConnection(_connectionString))
                {
                    conn.Open();
                    SqlCommand comm = new SqlCommand(_groupClients_delete, conn);
                    comm.CommandType = CommandType.StoredProcedure;
                    comm.Parameters.AddWithValue("@GroupID", groupID);
                    comm.ExecuteNonQuery();
                }
            }
            catch (Exception e)
            {
                log.ErrorFormat("Exception whilst deleting deleting GroupClient: {0}", e.ToString());
            }
        }

        /// <summary>
        /// Calls the group-only delete for each group in the map, so the clients listed under each
        /// group are not sent; the procedure receives only the group IDs.
        /// </summary>
        public void GroupClients_Delete(GroupClients clientGroups)
        {
            try
            {
                foreach (int groupId in clientGroups.GetGroups())
                {                    
                    GroupClients_Delete(groupId);
                }//foreach
            }
            catch (Exception e)
            {
                log.ErrorFormat("Exception whilst deleting deleting Group: {0}", e.ToString());
            }
        }

        /// <summary>
        /// Same group-only delete, driven by a GroupList instead of a membership map.
        /// </summary>
        public void GroupClients_Delete(GroupList groupList)
        {
            try
            {
                foreach (Group group in groupList)
                {
                    GroupClients_Delete(group.GroupID);
                }//foreach
            }
            catch (Exception e)
            {
                log.ErrorFormat("Exception whilst deleting deleting Group: {0}", e.ToString());
            }
        }

        /// <summary>
        /// Reads every (GroupID, ScheduleID) row into a GroupSchedules map; the groupList argument
        /// is not read in this body.
        /// </summary>
        public GroupSchedules GroupSchedules_Select(GroupList groupList)
        {
            GroupSchedules groupSchedules = new GroupSchedules();
            try
            {
                using (SqlConnection conn = new SqlConnection(_connectionString))
                {
                    conn.Open();
                    SqlCommand comm = new SqlCommand(_groupSchedules_select, conn);
                    comm.CommandType = CommandType.StoredProcedure;
                    SqlDataReader reader = comm.ExecuteReader();

                    while (reader.Read())
                    {
                        int groupId = Convert.ToInt32(reader["GroupID"]);
                        int scheduleId = Convert.ToInt32(reader["ScheduleID"]);
                        // Both IDs go through Convert.ToInt32, so a null in either column throws
                        // and ends the read with the pairs added so far kept.
                        groupSchedules.Add(groupId, scheduleId);
                    }//while
                }//conn
            }
            catch (Exception e)
            {
                log.ErrorFormat("Exception whilst retrieving GroupSchedules: {0}", e.ToString());                
            }
            log.InfoFormat("GroupSchedules read from database={0}", groupSchedules.Count);
            return groupSchedules;
        }

        /// <summary>
        /// Writes one group-to-schedule link.
        /// </summary>
        public void GroupSchedules_Insert(int groupID, int scheduleID)
        {
            try
            {
                using (SqlConnection conn = new SqlConnection(_connectionString))
                {
                    conn.Open();
                    SqlCommand comm = new SqlCommand(_groupSchedules_insert, conn);
                    comm.CommandType = CommandType.StoredProcedure;
                    comm.Parameters.AddWithValue("@GroupID", groupID);
                    comm.Parameters.AddWithValue("@ScheduleID", scheduleID);
                    comm.ExecuteNonQuery();
                }
            }
            catch (Exception e)
            {
                log.ErrorFormat("Exception whilst adding GroupSchedules: {0}", e.ToString());
            }
        }

        /// <summary>
        /// Issues one insert per (group, schedule) pair in the map; e.g. a group with schedules 1
        /// and 4 gives two calls.
        /// </summary>
        public void GroupSchedules_Insert(GroupSchedules groupSchedules)
        {
            try
            {
                foreach (int groupId in groupSchedules.GetGroups())
                {
                    foreach (int scheduleId in groupSchedules.GetSchedules(groupId))
                    {
                        GroupSchedules_Insert(groupId, scheduleId);
                    }//foreach
                }//foreach   
            }
            catch (Exception e)
            {
                log.ErrorFormat("Exception whilst adding GroupSchedules: {0}", e.ToString());
            }
        }
        
        /// <summary>
        /// Deletes one link by sending both IDs.
        /// </summary>
        public void GroupSchedules_Delete(int groupID, int scheduleID)
        {
            try
            {
                using (SqlConnection conn = new SqlConnection(_connectionString))
                {
                    conn.Open();
                    SqlCommand comm = new SqlCommand(_groupSchedules_delete, conn);
                    comm.CommandType = CommandType.StoredProcedure;
                    comm.Parameters.AddWithValue("@GroupID", groupID);
                    comm.Parameters.AddWithValue("@ScheduleID", scheduleID);
                    comm.ExecuteNonQuery();
                }
            }
            catch (Exception e)
            {
                log.ErrorFormat("Exception whilst deleting deleting GroupSchedules: {0}", e.ToString());
            }
        }

        public void GroupSchedules_Delete(int groupID)
        {
            try
            {
                using (SqlConnection conn = new SqlConnection(_connectionString))
                {
                    conn.Open();
                    SqlCommand comm = new SqlCommand(_groupSchedules_delete, conn);
                    comm.CommandType = CommandType.StoredProcedure;
                    comm.Parameters.AddWithValue("@GroupID", groupID);                  
                    comm.ExecuteNonQuery();
                }
            }
            catch (Exception e)
            {
                log.ErrorFormat("Exception whilst deleting deleting GroupSchedule: {0}", e.ToString());
            }
        }

        public void GroupSchedules_DeleteSchedule(int scheduleID)
        {
            try
            {
                using (SqlConnection conn = new SqlConnection(_connectionString))
                {
                    conn.Open();
                    SqlCommand comm = new SqlCommand(_groupSchedules_delete, conn);
                    comm.CommandType = CommandType.StoredProcedure;                    
                    comm.Parameters.AddWithValue("@ScheduleID", scheduleID);
                    comm.ExecuteNonQuery();
                }
            }
            catch (Exception e)
            {
                log.ErrorFormat("Exception whilst deleting deleting GroupSchedule: {0}", e.ToString());
            }
        }

        /// <summary>
        /// Has no try block of its own, but each call below catches and logs its own errors; a null
        /// list throws to the caller before any delete runs.
        /// </summary>
        public void GroupSchedules_DeleteSchedule(List<int> scheduleIdList)  
        {   
            foreach (int scheduleId in scheduleIdList)
            {
                GroupSchedules_DeleteSchedule(scheduleId);
            }//foreach
        }

        /// <summary>
        /// Calls the group-only delete once per group in the map; the schedule IDs held for each
        /// group are not sent.
        /// </summary>
        public void GroupSchedules_Delete(GroupSchedules groupSchedules)
        {
            try
            {
                foreach (int groupId in groupSchedules.GetGroups())
                {
                    GroupSchedules_Delete(groupId);
                }//foreach
            }
            catch (Exception e)
            {
                log.ErrorFormat("Exception whilst deleting deleting GroupSchedules: {0}", e.ToString());
            }
        }

        /// <summary>
        /// Same group-only delete, driven by a GroupList.
        /// </summary>
        public void GroupSchedules_Delete(GroupList groupList)
        {
            try
            {
                foreach (Group group in groupList)
                {
                    GroupSchedules_Delete(group.GroupID);
                }//foreach
            }
            catch (Exception e)
            {
                log.ErrorFormat("Exception whilst deleting deleting Group: {0}", e.ToString());
            }
        }

        /// <summary>
        /// Records one CPU and available-RAM sample for a client. Unlike the other writes it has no
        /// try/catch, so a connection or procedure error propagates to the caller.
        /// </summary>
        public void WritePowerReading(string clientID, DateTimeOffset sampleTime, float cpu, float availRAM)
        {
            // The procedure name is a literal here rather than one of the name fields above.
            string sp = "AddPowerReading";
            using (SqlConnection conn = new SqlConnection(_connectionString))
            {
                conn.Open();
                SqlCommand comm = new SqlCommand(sp, conn);
                comm.CommandType = CommandType.StoredProcedure;
                comm.Parameters.AddWithValue("@ClientID", clientID);
                // Converts to UTC and formats with the invariant culture as yyyyMMdd HH:mm:ss, so
                // the string does not depend on the machine's locale; e.g. 14:30:05 at +02:00 is
                // sent with a time part of 12:30:05. Sub-second precision is dropped.
                comm.Parameters.AddWithValue("@SampleTime", sampleTime.ToUniversalTime().ToString("yyyyMMdd HH:mm:ss", System.Globalization.CultureInfo.InvariantCulture));
                comm.Parameters.AddWithValue("@CPU", cpu);
                comm.Parameters.AddWithValue("@AvailableRAM", availRAM);
                comm.ExecuteNonQuery();
            }
        }

        //
        // Schedule Data Stuff
        //
        public Dictionary<int , ScheduleData> ScheduleData_Select()
        {
            // The 51 is only an initial capacity; the dictionary grows past it as needed and a
            // smaller count is fine.
            Dictionary<int, ScheduleData> scheduleData = new Dictionary<int, ScheduleData>(51);
            try
            {
                using (SqlConnection conn = new SqlConnection(_connectionString))
                {
                    conn.Open();
                    SqlCommand comm = new SqlCommand(_scheduleData_select, conn);
                    comm.CommandType = CommandType.StoredProcedure;
                    // Each row becomes one ScheduleData keyed by its ScheduleID.
                    SqlDataReader reader = comm.ExecuteReader();

                    while (reader.Read())
                    {
                        int scheduleId = Convert.ToInt32(reader["ScheduleID"]);
                        string name = reader["ScheduleName"].ToString(); // this column might be null
                        string scheduleDataXML = reader["ScheduleData"].ToString();
                        string description = reader["Description"].ToString();

                        ScheduleData data = new ScheduleData();
                        data.ScheduleID = scheduleId;
                        data.Description = description;
                        // The schedule's contents come from the XML text in the ScheduleData
                        // column; a parse error throws and ends the read at this row.
                        data.ParseScheduleDataXML(scheduleDataXML);                        
                        // Cleared after parsing because filling the object from XML would
                        // otherwise leave it marked as changed.
                        data.Modified = false;
                        // Dictionary.Add throws on a repeated ScheduleID, which ends the read and
                        // skips the default check below; the schedules added before it are
                        // returned.
                        scheduleData.Add(scheduleId, data);
                    }//while
                }//conn

                // Runs only when the read completed with no rows, giving clients without an
                // assigned schedule a schedule with ID 0.
                if (scheduleData.Count == 0)
                {
                    log.Info("Creating Default schedule");
                    ScheduleData data = new ScheduleData("Default");
                    data.ScheduleID = 0;
                    data.Description = "Used by clients with no assigned schedules.";

                    scheduleData.Add(data.ScheduleID, data);
                    // The default is added to the dictionary before this insert, so it is returned
                    // even if the insert fails; that failure is only logged inside
                    // ScheduleData_Insert.
                    ScheduleData_Insert(data.ScheduleID, data.Name, data.GetScheduleDataXML(), data.Description);
                }
            }
            catch (Exception e)
            {
                log.ErrorFormat("Exception whilst retrieving ScheduleData: {0}", e.ToString());
            }
            log.InfoFormat("Schedules read from database={0}", scheduleData.Count);
            return scheduleData;
        }

        /// <summary>
        /// Takes the schedule already serialised to XML by the caller, as the default-schedule path
        /// above does with GetScheduleDataXML().
        /// </summary>
        public void ScheduleData_Insert(int scheduleID, string name, string scheduleData, string description)
        {
            try
            {
                using (SqlConnection conn = new SqlConnection(_connectionString))
                {
                    conn.Open();
                    SqlCommand comm = new SqlCommand(_scheduleData_insert, conn);
                    comm.CommandType = CommandType.StoredProcedure;
                    comm.Parameters.AddWithValue("@ScheduleID", scheduleID);
                    comm.Parameters.AddWithValue("@Name", name);
                    comm.Parameters.AddWithValue("@ScheduleData", scheduleData);
                    comm.Parameters.AddWithValue("@Description", description);
                    comm.ExecuteNonQuery();
                }
            }
            catch (Exception e)
            {
                log.ErrorFormat("Exception whilst adding ScheduleData: {0}", e.ToString());
            }
        }

        /// <summary>
        /// Deletes the schedule row by ID; links in the group-schedule table are removed separately
        /// through the GroupSchedules_Delete methods.
        /// </summary>
        public void ScheduleData_Delete(int scheduleID)
        {
            try
            {
                using (SqlConnection conn = new SqlConnection(_connectionString))
                {
                    conn.Open();
                    SqlCommand comm = new SqlCommand(_scheduleData_delete, conn);
                    comm.CommandType = CommandType.StoredProcedure;
                    comm.Parameters.AddWithValue("@ScheduleID", scheduleID);
                    comm.ExecuteNonQuery();
                }
            }
            catch (Exception e)
            {
                log.ErrorFormat("Exception whilst deleting ScheduleData: {0}", e.ToString());
            }
        }
        /// <summary>
        /// Same parameters as ScheduleData_Insert sent to the update procedure.
        /// </summary>
        public void ScheduleData_Update(int scheduleID, string name, string scheduleData, string description)
        {
            try
            {
                using (SqlConnection conn = new SqlConnection(_connectionString))
                {
                    conn.Open();
                    SqlCommand comm = new SqlCommand(_scheduleData_update, conn);
                    comm.CommandType = CommandType.StoredProcedure;
                    comm.Parameters.AddWithValue("@ScheduleID", scheduleID);
                    comm.Parameters.AddWithValue("@Name", name);
                    comm.Parameters.AddWithValue("@ScheduleData", scheduleData);
                    comm.Parameters.AddWithValue("@Description", description);
                    comm.ExecuteNonQuery();
                }
            }
            catch (Exception e)
            {
                log.ErrorFormat("Exception whilst updating ScheduleData: {0}", e.ToString());
            }
        }

        /// <summary>
        /// Loads hourly statistic rows between the two dates into a StatisticsCache through
        /// LoadStatRow, one call per row. Every column is converted without a null check, so a null
        /// in any of them ends the read, and the rows loaded before it stay in the cache.
        /// </summary>
        public StatisticsCache StatsHourly_Select(DateTime from, DateTime to)
        {
            DateTime calcTime;
            int groupID;
            int parentGroup;
            int clientCount;
            int groupPCCount;
            decimal percentActive;
            int totalClientCount;
            decimal groupKwh;
            decimal groupCost;
            decimal totalKwh;
            decimal totalCost;
            
            StatisticsCache cache = new StatisticsCache();
            
            try
            {

                // Only the date parts are logged, while the full DateTime values, times included,
                // are sent as parameters.
                log.DebugFormat("Loading hourly stats from: {0} to: {1}", from.Date, to.Date);

                using (SqlConnection conn = new SqlConnection(_connectionString))
                {
                    conn.Open();
                    SqlCommand comm = new SqlCommand(_statsHourly_select, conn);
                    comm.CommandType = CommandType.StoredProcedure;
                    // The range is passed as DateTime values; whether the ends are inclusive is
                    // decided by the procedure.
                    comm.Parameters.AddWithValue("@FromCalcDate", from);
                    comm.Parameters.AddWithValue("@ToCalcDate", to);
                    SqlDataReader reader = comm.ExecuteReader();
                    // loop population of cache loader
                    while (reader.Read())
                    {
                        calcTime = Convert.ToDateTime(reader["CalcTime"]);
                        groupID = Convert.ToInt32(reader["GroupID"]);
                        parentGroup = Convert.ToInt32(reader["ParentGroupID"]);
                        clientCount = Convert.ToInt32(reader["ClientCount"]);
                        groupPCCount = Convert.ToInt32(reader["GroupPCCount"]);
                        percentActive = Convert.ToDecimal(reader["PercentActive"]);
                        totalClientCount = Convert.ToInt32(reader["TotalClientCount"]);
                        groupKwh = Convert.ToDecimal(reader["GroupKwh"]);
                        groupCost = Convert.ToDecimal(reader["GroupCost"]);
                        totalKwh = Convert.ToDecimal(reader["TotalKwh"]);
                        totalCost = Convert.ToDecimal(reader["TotalCost"]);

                        // Passes the row's eleven values in the same order as StatsHourly_Insert
                        // takes them.
                        cache.LoadStatRow(calcTime, groupID, parentGroup, clientCount, groupPCCount, percentActive, totalClientCount, groupKwh, groupCost, totalKwh, totalCost);
                    }//while                    
                }//conn
            }
            catch (Exception e)
            {
                log.ErrorFormat("Exception retrieving hourly Statistics : {0}", e.ToString());
            }
            log.InfoFormat("Hourly Statistics read from database={0}", cache.Count);
            return cache;                       
        }

        /// <summary>
        /// Writes one hourly statistic row; the parameter order matches the columns that
        /// StatsHourly_Select reads back.
        /// </summary>
        public void StatsHourly_Insert(DateTime calcTime, int groupID, int parentGroupId, int clientCount, int groupPCCount, decimal percentActive, int totalClientCount, decimal groupKwh, decimal groupCost, decimal totalKwh, decimal totalCost) {
            try
            {
                using (SqlConnection conn = new SqlConnection(_connectionString))
                {
                    conn.Open();
                    SqlCommand comm = new SqlCommand(_statsHourly_insert, conn);
                    comm.CommandType = CommandType.StoredProcedure;
                    comm.Parameters.AddWithValue("@CalcTime", calcTime);
                    comm.Parameters.AddWithValue("@GroupID", groupID);
                    comm.Parameters.AddWithValue("@ParentGroupID", parentGroupId);
                    comm.Parameters.AddWithValue("@ClientCount", clientCount);
                    comm.Parameters.AddWithValue("@GroupPCCount", groupPCCount);
                    comm.Parameters.AddWithValue("@PercentActive", percentActive);
                    comm.Parameters.AddWithValue("@TotalClientCount", totalClientCount);
                    comm.Parameters.AddWithValue("@GroupKwh", groupKwh);
                    comm.Parameters.AddWithValue("@GroupCost", groupCost);
                    comm.Parameters.AddWithValue("@TotalKwh", totalKwh);
                    comm.Parameters.AddWithValue("@TotalCost", totalCost);
                    comm.ExecuteNonQuery();
                }
            }
            catch (Exception e)
            {
                log.ErrorFormat("Exception writing Hourly Statistics: {0}", e.ToString());
            }
        }

        /// <summary>
        /// Deletes hourly rows in the given date range through the hourly delete procedure.
        /// </summary>
        public void StatsHourly_Delete(DateTime from, DateTime to)
        {
            try
            {
                using (SqlConnection conn = new SqlConnection(_connectionString))
                {
                    conn.Open();
                    SqlCommand comm = new SqlCommand(_statsIntraday_delete, conn);
                    comm.CommandType = CommandType.StoredProcedure;
                    comm.Parameters.AddWithValue("@FromCalcDate", from);
                    comm.Parameters.AddWithValue("@ToCalcDate", to);
                    comm.ExecuteNonQuery();
                }
            }
            catch (Exception e)
            {
                log.ErrorFormat("Exception deleting EOD Statistics: {0}", e.ToString());
            }
        }


        /// <summary>
        /// Fills a disconnected DataTable named StatisticsEOD with the end-of-day rows in the
        /// range. Returns null on any failure, so callers must check the result before use.
        /// </summary>
        public DataTable StatsEOD_Select(DateTime from, DateTime to)
        {
            try
            {
                log.DebugFormat("Loading EOD stats from: {0} to: {1}", from.Date, to.Date);
                using (SqlConnection conn = new SqlConnection(_connectionString))
                {
                    conn.Open();
                    SqlCommand comm = new SqlCommand(_statsEOD_select, conn);
                    comm.CommandType = CommandType.StoredProcedure;
                    comm.Parameters.AddWithValue("@FromCalcDate", from);
                    comm.Parameters.AddWithValue("@ToCalcDate", to);
                    DataSet dataSet = new DataSet("StatisticsEOD");
                    SqlDataAdapter dataAdapter = new SqlDataAdapter(comm);
                    // Fill runs the stored procedure and copies all rows into memory while the
                    // connection is still open.
                    dataAdapter.Fill(dataSet, "StatisticsEOD");
                    log.InfoFormat("EOD Statistics read from database={0}", dataSet.Tables["StatisticsEOD"].Rows.Count);
                    // Returning inside the using block still disposes the connection; the
                    // DataTable keeps its rows because it does not depend on the connection.
                    return dataSet.Tables["StatisticsEOD"];
                }
            }
            catch (Exception e)
            {
                log.ErrorFormat("Exception retrieving EOD Statistics : {0}", e.ToString());
            }
            return null;
        }

        /// <summary>
        /// Writes one end-of-day row; client counts are decimals here because they are averages,
        /// and totalHours is stored beside them.
        /// </summary>
        public void StatsEOD_Insert(DateTime calcTime, int groupID, int parentGroupId, decimal avgClientCount, decimal avgTotalClientCount, int groupPCCount, decimal percentActive, decimal groupKwh, decimal groupCost, decimal totalKwh, decimal totalCost, int totalHours)
        {
            try
            {
                using (SqlConnection conn = new SqlConnection(_connectionString))
                {
                    conn.Open();
                    SqlCommand comm = new SqlCommand(_statsEOD_insert, conn);
                    comm.CommandType = CommandType.StoredProcedure;
                    comm.Parameters.AddWithValue("@CalcTime", calcTime);
                    comm.Parameters.AddWithValue("@GroupID", groupID);
                    comm.Parameters.AddWithValue("@ParentGroupID", parentGroupId);
                    comm.Parameters.AddWithValue("@AvgClientCount", avgClientCount);
                    comm.Parameters.AddWithValue("@AvgTotalClientCount", avgTotalClientCount);
                    comm.Parameters.AddWithValue("@GroupPCCount", groupPCCount);
                    comm.Parameters.AddWithValue("@PercentActive", percentActive);
                    comm.Parameters.AddWithValue("@GroupKwh", groupKwh);
                    comm.Parameters.AddWithValue("@GroupCost", groupCost);
                    comm.Parameters.AddWithValue("@TotalKwh", totalKwh);
                    comm.Parameters.AddWithValue("@TotalCost", totalCost);
                    comm.Parameters.AddWithValue("@TotalHours", totalHours);
                    comm.ExecuteNonQuery();
                }
            }
            catch (Exception e)
            {
                log.ErrorFormat("Exception writing EOD Statistics: {0}", e.ToString());
            }
        }

        /// <summary>
        /// Deletes end-of-day rows in the given date range.
        /// </summary>
        public void StatsEOD_Delete(DateTime from, DateTime to)
        {
            try
            {
                using (SqlConnection conn = new SqlConnection(_connectionString))
                {
                    conn.Open();
                    SqlCommand comm = new SqlCommand(_statsEOD_delete, conn);
                    comm.CommandType = CommandType.StoredProcedure;
                    comm.Parameters.AddWithValue("@FromCalcDate", from);
                    comm.Parameters.AddWithValue("@ToCalcDate", to);
                    comm.ExecuteNonQuery();
                }
            }
            catch (Exception e)
            {
                log.ErrorFormat("Exception deleting EOD Statistics: {0}", e.ToString());
            }            
        }

        /// <summary>
        /// Fills a DataTable named Summary from the group-summary procedure, which takes no
        /// parameters; returns null when the call fails.
        /// </summary>
        public DataTable GroupSummary_Select()
        {
            try
            {
                log.Debug("Loading Group Summary");
                using (SqlConnection conn = new SqlConnection(_connectionString))
                {
                    conn.Open();
                    SqlCommand comm = new SqlCommand(_groupSummary_select, conn);                    
                    comm.CommandType = CommandType.StoredProcedure;
                    DataSet dataSet = new DataSet("Summary");
                    SqlDataAdapter dataAdapter = new SqlDataAdapter(comm);
                    dataAdapter.Fill(dataSet, "Summary");
                    log.InfoFormat("Group Summary read from database={0}", dataSet.Tables["Summary"].Rows.Count);
                    return dataSet.Tables["Summary"];
                }
            }
            catch (Exception e)
            {
                log.ErrorFormat("Exception retrieving Group Summary : {0}", e.ToString());                
            }
            return null;
        }


        /// <summary>
        /// Returns a three-item list: sample count, total kWh and total cost, in that order. A
        /// query with no rows gives [0, 0, 0]; a failure gives null.
        /// </summary>
        public List<decimal> Benchmark_Select(DateTime from, DateTime to, int groupId)
        {
            try
            {
                log.DebugFormat("Loading benchmark GroupID: {0}, from: {1}, to: {2}", groupId, from.Date, to.Date);
                
                decimal samples = 0;
                decimal totalKwh = 0;
                decimal totalCost = 0;
                List<decimal> benchmarkResult = new List<decimal>();

                using (SqlConnection conn = new SqlConnection(_connectionString))
                {
                    conn.Open();
                    SqlCommand comm = new SqlCommand(_benchmark_select, conn);
                    comm.CommandType = CommandType.StoredProcedure;
                    comm.Parameters.AddWithValue("@FromCalcDate", from);
                    comm.Parameters.AddWithValue("@ToCalcDate", to);
                    comm.Parameters.AddWithValue("@GroupId", groupId);
                    SqlDataReader reader = comm.ExecuteReader();

                    // When several rows come back, each one overwrites the totals, so the last row
                    // wins. A null kWh or cost keeps the previous row's value, or 0 if there was
                    // none; e.g. rows (4, 10, 2) then (6, null, 3) give [6, 10, 3].
                    while (reader.Read())
                    {
                        // Samples has no null check, so a null here throws and the method returns
                        // null.
                        samples = Convert.ToDecimal(reader["Samples"]);
                        Object temp = reader["TotalkWh"];
                        if (temp != null && temp != DBNull.Value)
                        {
                            totalKwh = Convert.ToDecimal(reader["TotalkWh"]);
                        }

                        temp = reader["TotalCost"];
                        if (temp != null && temp != DBNull.Value)
                        {
                            totalCost = Convert.ToDecimal(reader["TotalCost"]);
                        }
                    }

                    // Callers read these by position, so the order samples, kWh, cost must not
                    // change.
                    benchmarkResult.Add(samples);
                    benchmarkResult.Add(totalKwh);
                    benchmarkResult.Add(totalCost);

                    log.InfoFormat("Benchmarks read samples: {0}, total kWh: {1}, total cost: {2}", samples, totalKwh, totalCost);

                    return benchmarkResult;

                }//using
            }
            catch (Exception e)
            {
                log.ErrorFormat("Exception retreiving Benchmarks : {0}", e.ToString());
            }
            // Reached only after an exception; a successful call has already returned from inside
            // the using block.
            return null;
        }


        /// <summary>
        /// Loads every setting row into a SettingManager, writing each one to the debug log and to
        /// the console as it is added; on failure, the settings read before the error are returned.
        /// </summary>
        public SettingManager SettingsManager_Select()
        {
            string SettingKey;
            string SettingValue;
            string Comment;
            SettingManager settingsManager = new SettingManager();

            log.Debug("Loading Settings...");
            Console.WriteLine("Loading Settings...");
            try
            {
                using (SqlConnection conn = new SqlConnection(_connectionString))
                {
                    conn.Open();

                    SqlCommand comm = new SqlCommand(_settings_select, conn);
                    comm.CommandType = CommandType.StoredProcedure;
                    SqlDataReader reader = comm.ExecuteReader();

                    while (reader.Read())
                    {
                        SettingKey = reader["SettingKey"].ToString();
                        SettingValue = reader["SettingValue"].ToString();
                        Comment = reader["Comment"].ToString();
                        // All three columns go through ToString(), so a null value becomes an
                        // empty string instead of failing the row.
                        Setting setting = new Setting(SettingKey, SettingValue, Comment);

                        // How a repeated SettingKey is handled depends on SettingManager.Add.
                        settingsManager.Add(setting);
                        log.Debug(setting.ToString());
                        Console.WriteLine(setting.ToString());
                    }//while
                }//conn
            }
            catch (Exception e)
            {
                log.ErrorFormat("Exception retrieving SettingManager: {0}", e.ToString());
            }
            log.InfoFormat("Settings read from database={0}", settingsManager.Count);
            return settingsManager;
        }

        /// <summary>
        /// Writes one setting's key, value and comment; there is no update method here, so any
        /// replacing of an existing key is up to the insert procedure.
        /// </summary>
        public void SettingsManager_Insert(Setting setting)
        {
            try
            {
                using (SqlConnection conn = new SqlConnection(_connectionString))
                {
                    conn.Open();
                    SqlCommand comm = new SqlCommand(_settings_insert, conn);
                    comm.CommandType = CommandType.StoredProcedure;
                    comm.Parameters.AddWithValue("@SettingKey", setting.Key);
                    comm.Parameters.AddWithValue("@SettingValue", setting.Value);
                    comm.Parameters.AddWithValue("@Comment", setting.Comment);
                    comm.ExecuteNonQuery();
                }
            }
            catch (Exception e)
            {
                log.ErrorFormat("Exception whilst adding Setting: {0}", e.ToString());                
            }
        }     

    }//DAL
} //namespace
