-- Database of the application service (PostgreSQL). DAL.cs calls one function per procedure
-- name through Npgsql with CommandType.StoredProcedure, which runs
--   SELECT * FROM name("Param" := $1, ...)
-- so each function takes its parameters by the names the DAL gives them (less the @, same case)
-- and returns the columns the DAL reads, in their exact case. Keys are assigned by the
-- application and there are no foreign keys: edits are delete-then-insert.
-- Load as the owner of the database: psql -d selririx -f schema.sql

SET client_min_messages = warning;

-- Tables -------------------------------------------------------------------------------------

CREATE TABLE clients (
    clientid    text PRIMARY KEY,
    ip          text,
    mac         text,
    subnetmask  text,
    type        text,
    ipv6        text,
    platformid  integer,
    version     text,
    computerid  integer NOT NULL DEFAULT 0,
    isprimary   boolean NOT NULL DEFAULT false
);

CREATE TABLE groups (
    groupid             integer PRIMARY KEY,
    groupname           text,
    parent              integer NOT NULL DEFAULT -1,
    description         text,
    generatestatistics  boolean
);

CREATE TABLE groupclients (
    groupid   integer NOT NULL,
    clientid  text NOT NULL,
    PRIMARY KEY (groupid, clientid)
);

CREATE TABLE groupschedules (
    groupid     integer NOT NULL,
    scheduleid  integer NOT NULL,
    PRIMARY KEY (groupid, scheduleid)
);

CREATE TABLE computers (
    computerid   integer PRIMARY KEY,
    description  text,
    kwh          numeric NOT NULL
);

CREATE TABLE scripts (
    scriptid      integer PRIMARY KEY,
    name          text,
    description   text,
    script        text,
    datemodified  timestamp NOT NULL,
    scripttype    integer NOT NULL
);

CREATE TABLE scheduledata (
    scheduleid    integer PRIMARY KEY,
    schedulename  text,
    scheduledata  text,
    description   text
);

CREATE TABLE powerreadings (
    clientid      text NOT NULL,
    sampletime    timestamp NOT NULL,
    cpu           real,
    availableram  real
);

CREATE TABLE statshourly (
    calctime          timestamp NOT NULL,
    groupid           integer NOT NULL,
    parentgroupid     integer NOT NULL,
    clientcount       integer NOT NULL,
    grouppccount      integer NOT NULL,
    percentactive     numeric NOT NULL,
    totalclientcount  integer NOT NULL,
    groupkwh          numeric NOT NULL,
    groupcost         numeric NOT NULL,
    totalkwh          numeric NOT NULL,
    totalcost         numeric NOT NULL
);
CREATE INDEX statshourly_calctime ON statshourly (calctime);

CREATE TABLE statseod (
    calctime             timestamp NOT NULL,
    groupid              integer NOT NULL,
    parentgroupid        integer NOT NULL,
    avgclientcount       numeric NOT NULL,
    avgtotalclientcount  numeric NOT NULL,
    grouppccount         integer NOT NULL,
    percentactive        numeric NOT NULL,
    groupkwh             numeric NOT NULL,
    groupcost            numeric NOT NULL,
    totalkwh             numeric NOT NULL,
    totalcost            numeric NOT NULL,
    totalhours           integer NOT NULL
);
CREATE INDEX statseod_calctime ON statseod (calctime);

CREATE TABLE settings (
    settingkey    text PRIMARY KEY,
    settingvalue  text,
    comment       text
);

-- Clients ------------------------------------------------------------------------------------

CREATE FUNCTION client_select()
RETURNS TABLE ("ClientID" text, "IP" text, "MAC" text, "SubnetMask" text, "Type" text, "IPv6" text,
               "PlatformID" integer, "Version" text, "ComputerId" integer, "IsPrimary" boolean)
LANGUAGE sql AS $$
    SELECT clientid, ip, mac, subnetmask, type, ipv6, platformid, version, computerid, isprimary
    FROM clients ORDER BY clientid;
$$;

CREATE FUNCTION client_insert("clientID" text, "IP" text, "MAC" text DEFAULT NULL,
    "SubnetMask" text DEFAULT NULL, "Type" text DEFAULT NULL, "IPv6" text DEFAULT '',
    "PlatformID" integer DEFAULT NULL, "Version" text DEFAULT NULL, "ComputerId" integer DEFAULT 0,
    "IsPrimary" boolean DEFAULT false)
RETURNS void LANGUAGE sql AS $$
    INSERT INTO clients (clientid, ip, mac, subnetmask, type, ipv6, platformid, version, computerid, isprimary)
    VALUES ($1, $2, $3, $4, $5, $6, $7, $8, $9, $10);
$$;

CREATE FUNCTION client_update("clientID" text, "IP" text, "MAC" text DEFAULT NULL,
    "SubnetMask" text DEFAULT NULL, "Type" text DEFAULT NULL, "IPv6" text DEFAULT '',
    "PlatformID" integer DEFAULT NULL, "Version" text DEFAULT NULL, "ComputerId" integer DEFAULT 0,
    "IsPrimary" boolean DEFAULT false)
RETURNS void LANGUAGE sql AS $$
    UPDATE clients SET ip = $2, mac = $3, subnetmask = $4, type = $5, ipv6 = $6, platformid = $7,
        version = $8, computerid = $9, isprimary = $10
    WHERE clientid = $1;
$$;

CREATE FUNCTION client_delete("ClientID" text)
RETURNS void LANGUAGE sql AS $$
    DELETE FROM clients WHERE clientid = $1;
    DELETE FROM groupclients WHERE clientid = $1;
$$;

-- Groups -------------------------------------------------------------------------------------

CREATE FUNCTION groups_select()
RETURNS TABLE ("GroupID" integer, "GroupName" text, "Parent" integer, "Description" text,
               "GenerateStatistics" boolean)
LANGUAGE sql AS $$
    SELECT groupid, groupname, parent, description, generatestatistics FROM groups ORDER BY groupid;
$$;

CREATE FUNCTION groups_insert("GroupID" integer, "GroupName" text DEFAULT NULL, "Parent" integer DEFAULT -1,
    "Description" text DEFAULT NULL, "GenerateStatistics" boolean DEFAULT false)
RETURNS void LANGUAGE sql AS $$
    INSERT INTO groups (groupid, groupname, parent, description, generatestatistics)
    VALUES ($1, $2, $3, $4, $5);
$$;

CREATE FUNCTION groups_delete("GroupID" integer)
RETURNS void LANGUAGE sql AS $$
    DELETE FROM groups WHERE groupid = $1;
$$;

-- Group membership and group schedules -------------------------------------------------------

CREATE FUNCTION groupclients_select()
RETURNS TABLE ("GroupID" integer, "ClientID" text)
LANGUAGE sql AS $$
    SELECT groupid, clientid FROM groupclients ORDER BY groupid, clientid;
$$;

CREATE FUNCTION groupclients_insert("GroupID" integer, "ClientID" text)
RETURNS void LANGUAGE sql AS $$
    INSERT INTO groupclients (groupid, clientid) VALUES ($1, $2) ON CONFLICT DO NOTHING;
$$;

-- Without ClientID every client of the group is removed.
CREATE FUNCTION groupclients_delete("GroupID" integer, "ClientID" text DEFAULT NULL)
RETURNS void LANGUAGE sql AS $$
    DELETE FROM groupclients WHERE groupid = $1 AND ($2 IS NULL OR clientid = $2);
$$;

CREATE FUNCTION groupschedules_select()
RETURNS TABLE ("GroupID" integer, "ScheduleID" integer)
LANGUAGE sql AS $$
    SELECT groupid, scheduleid FROM groupschedules ORDER BY groupid, scheduleid;
$$;

CREATE FUNCTION groupschedules_insert("GroupID" integer, "ScheduleID" integer)
RETURNS void LANGUAGE sql AS $$
    INSERT INTO groupschedules (groupid, scheduleid) VALUES ($1, $2) ON CONFLICT DO NOTHING;
$$;

-- Either parameter may be left out: a missing one matches any value.
CREATE FUNCTION groupschedules_delete("GroupID" integer DEFAULT NULL, "ScheduleID" integer DEFAULT NULL)
RETURNS void LANGUAGE sql AS $$
    DELETE FROM groupschedules
    WHERE ($1 IS NULL OR groupid = $1) AND ($2 IS NULL OR scheduleid = $2)
      AND ($1 IS NOT NULL OR $2 IS NOT NULL);
$$;

-- Computers (power models) -------------------------------------------------------------------

CREATE FUNCTION computers_select()
RETURNS TABLE ("ComputerId" integer, "Description" text, "kWh" numeric)
LANGUAGE sql AS $$
    SELECT computerid, description, kwh FROM computers ORDER BY computerid;
$$;

CREATE FUNCTION computers_insert("ComputerId" integer, "Description" text DEFAULT NULL, "kWh" numeric DEFAULT 0)
RETURNS void LANGUAGE sql AS $$
    INSERT INTO computers (computerid, description, kwh) VALUES ($1, $2, $3);
$$;

CREATE FUNCTION computers_update("ComputerId" integer, "Description" text DEFAULT NULL, "kWh" numeric DEFAULT 0)
RETURNS void LANGUAGE sql AS $$
    UPDATE computers SET description = $2, kwh = $3 WHERE computerid = $1;
$$;

CREATE FUNCTION computers_delete("ComputerId" integer)
RETURNS void LANGUAGE sql AS $$
    DELETE FROM computers WHERE computerid = $1;
$$;

-- Scripts ------------------------------------------------------------------------------------

CREATE FUNCTION scripts_select()
RETURNS TABLE ("ScriptID" integer, "Name" text, "Description" text, "Script" text,
               "DateModified" timestamp, "ScriptType" integer)
LANGUAGE sql AS $$
    SELECT scriptid, name, description, script, datemodified, scripttype FROM scripts ORDER BY scriptid;
$$;

CREATE FUNCTION script_insert("ScriptID" integer, "Name" text DEFAULT NULL, "Description" text DEFAULT NULL,
    "Script" text DEFAULT NULL, "DateModified" timestamp DEFAULT now() AT TIME ZONE 'UTC', "ScriptType" integer DEFAULT 0)
RETURNS void LANGUAGE sql AS $$
    INSERT INTO scripts (scriptid, name, description, script, datemodified, scripttype)
    VALUES ($1, $2, $3, $4, $5, $6);
$$;

CREATE FUNCTION script_update("ScriptID" integer, "Name" text DEFAULT NULL, "Description" text DEFAULT NULL,
    "Script" text DEFAULT NULL, "DateModified" timestamp DEFAULT now() AT TIME ZONE 'UTC', "ScriptType" integer DEFAULT 0)
RETURNS void LANGUAGE sql AS $$
    UPDATE scripts SET name = $2, description = $3, script = $4, datemodified = $5, scripttype = $6
    WHERE scriptid = $1;
$$;

CREATE FUNCTION scripts_delete("ScriptID" integer)
RETURNS void LANGUAGE sql AS $$
    DELETE FROM scripts WHERE scriptid = $1;
$$;

-- Power readings -----------------------------------------------------------------------------

CREATE FUNCTION addpowerreading("ClientID" text, "SampleTime" text, "CPU" real DEFAULT NULL,
    "AvailableRAM" real DEFAULT NULL)
RETURNS void LANGUAGE sql AS $$
    INSERT INTO powerreadings (clientid, sampletime, cpu, availableram)
    VALUES ($1, to_timestamp($2, 'YYYYMMDD HH24:MI:SS')::timestamp, $3, $4);
$$;

-- Schedules ----------------------------------------------------------------------------------

CREATE FUNCTION scheduledata_select()
RETURNS TABLE ("ScheduleID" integer, "ScheduleName" text, "ScheduleData" text, "Description" text)
LANGUAGE sql AS $$
    SELECT scheduleid, schedulename, scheduledata, description FROM scheduledata ORDER BY scheduleid;
$$;

CREATE FUNCTION scheduledata_insert("ScheduleID" integer, "Name" text DEFAULT NULL,
    "ScheduleData" text DEFAULT NULL, "Description" text DEFAULT NULL)
RETURNS void LANGUAGE sql AS $$
    INSERT INTO scheduledata (scheduleid, schedulename, scheduledata, description) VALUES ($1, $2, $3, $4);
$$;

CREATE FUNCTION scheduledata_update("ScheduleID" integer, "Name" text DEFAULT NULL,
    "ScheduleData" text DEFAULT NULL, "Description" text DEFAULT NULL)
RETURNS void LANGUAGE sql AS $$
    UPDATE scheduledata SET schedulename = $2, scheduledata = $3, description = $4 WHERE scheduleid = $1;
$$;

CREATE FUNCTION scheduledata_delete("ScheduleID" integer)
RETURNS void LANGUAGE sql AS $$
    DELETE FROM scheduledata WHERE scheduleid = $1;
$$;

-- Hourly statistics (ranges are from inclusive, to exclusive) --------------------------------

CREATE FUNCTION statshourly_select("FromCalcDate" timestamp, "ToCalcDate" timestamp)
RETURNS TABLE ("CalcTime" timestamp, "GroupID" integer, "ParentGroupID" integer, "ClientCount" integer,
               "GroupPCCount" integer, "PercentActive" numeric, "TotalClientCount" integer,
               "GroupKwh" numeric, "GroupCost" numeric, "TotalKwh" numeric, "TotalCost" numeric)
LANGUAGE sql AS $$
    SELECT calctime, groupid, parentgroupid, clientcount, grouppccount, percentactive, totalclientcount,
           groupkwh, groupcost, totalkwh, totalcost
    FROM statshourly WHERE calctime >= $1 AND calctime < $2 ORDER BY calctime, groupid;
$$;

CREATE FUNCTION statshourly_insert("CalcTime" timestamp, "GroupID" integer, "ParentGroupID" integer,
    "ClientCount" integer, "GroupPCCount" integer, "PercentActive" numeric, "TotalClientCount" integer,
    "GroupKwh" numeric, "GroupCost" numeric, "TotalKwh" numeric, "TotalCost" numeric)
RETURNS void LANGUAGE sql AS $$
    INSERT INTO statshourly (calctime, groupid, parentgroupid, clientcount, grouppccount, percentactive,
        totalclientcount, groupkwh, groupcost, totalkwh, totalcost)
    VALUES ($1, $2, $3, $4, $5, $6, $7, $8, $9, $10, $11);
$$;

CREATE FUNCTION statshourly_delete("FromCalcDate" timestamp, "ToCalcDate" timestamp)
RETURNS void LANGUAGE sql AS $$
    DELETE FROM statshourly WHERE calctime >= $1 AND calctime < $2;
$$;

-- End-of-day statistics ----------------------------------------------------------------------

CREATE FUNCTION statseod_select("FromCalcDate" timestamp, "ToCalcDate" timestamp)
RETURNS TABLE ("CalcTime" timestamp, "GroupID" integer, "ParentGroupID" integer, "AvgClientCount" numeric,
               "AvgTotalClientCount" numeric, "GroupPCCount" integer, "PercentActive" numeric,
               "GroupKwh" numeric, "GroupCost" numeric, "TotalKwh" numeric, "TotalCost" numeric,
               "TotalHours" integer)
LANGUAGE sql AS $$
    SELECT calctime, groupid, parentgroupid, avgclientcount, avgtotalclientcount, grouppccount, percentactive,
           groupkwh, groupcost, totalkwh, totalcost, totalhours
    FROM statseod WHERE calctime >= $1 AND calctime < $2 ORDER BY calctime, groupid;
$$;

CREATE FUNCTION statseod_insert("CalcTime" timestamp, "GroupID" integer, "ParentGroupID" integer,
    "AvgClientCount" numeric, "AvgTotalClientCount" numeric, "GroupPCCount" integer, "PercentActive" numeric,
    "GroupKwh" numeric, "GroupCost" numeric, "TotalKwh" numeric, "TotalCost" numeric, "TotalHours" integer)
RETURNS void LANGUAGE sql AS $$
    INSERT INTO statseod (calctime, groupid, parentgroupid, avgclientcount, avgtotalclientcount, grouppccount,
        percentactive, groupkwh, groupcost, totalkwh, totalcost, totalhours)
    VALUES ($1, $2, $3, $4, $5, $6, $7, $8, $9, $10, $11, $12);
$$;

CREATE FUNCTION statseod_delete("FromCalcDate" timestamp, "ToCalcDate" timestamp)
RETURNS void LANGUAGE sql AS $$
    DELETE FROM statseod WHERE calctime >= $1 AND calctime < $2;
$$;

-- Monthly totals per group, from the end-of-day rows.
CREATE FUNCTION groupsummary_select()
RETURNS TABLE ("Year" integer, "Month" integer, "GroupID" integer, "TotalkWh" numeric, "TotalCost" numeric)
LANGUAGE sql AS $$
    SELECT extract(year FROM calctime)::integer, extract(month FROM calctime)::integer, groupid,
           sum(groupkwh), sum(groupcost)
    FROM statseod GROUP BY 1, 2, 3 ORDER BY 1, 2, 3;
$$;

-- Daily benchmark of one group: the number of end-of-day rows and their kWh and cost totals.
CREATE FUNCTION benchmark_select("FromCalcDate" timestamp, "ToCalcDate" timestamp, "GroupId" integer)
RETURNS TABLE ("Samples" numeric, "TotalkWh" numeric, "TotalCost" numeric)
LANGUAGE sql AS $$
    SELECT count(*)::numeric, sum(groupkwh), sum(groupcost)
    FROM statseod WHERE groupid = $3 AND calctime >= $1 AND calctime < $2;
$$;

-- Settings -----------------------------------------------------------------------------------

CREATE FUNCTION settings_select()
RETURNS TABLE ("SettingKey" text, "SettingValue" text, "Comment" text)
LANGUAGE sql AS $$
    SELECT settingkey, settingvalue, comment FROM settings ORDER BY settingkey;
$$;

-- An existing key is updated (UpdateSetting writes every change through this function).
CREATE FUNCTION settings_insert("SettingKey" text, "SettingValue" text DEFAULT NULL, "Comment" text DEFAULT NULL)
RETURNS void LANGUAGE sql AS $$
    INSERT INTO settings (settingkey, settingvalue, comment) VALUES ($1, $2, $3)
    ON CONFLICT (settingkey) DO UPDATE SET settingvalue = EXCLUDED.settingvalue, comment = EXCLUDED.comment;
$$;

-- Seed rows ----------------------------------------------------------------------------------

-- The root of the group tree: the hourly writer walks the tree from GroupID 0.
INSERT INTO groups (groupid, groupname, parent, description, generatestatistics)
VALUES (0, 'All Computers', -1, 'Root group', true);

-- Passwords are stored encrypted by SelriRix.Share.PasswordHelpers ('selririx' here).
INSERT INTO settings (settingkey, settingvalue, comment) VALUES
    ('LogHeartBeat',               'false',      'Log every heartbeat received (debug)'),
    ('HeartbeatInterval',          '30000',      'Milliseconds between desktop heartbeats; a client with a heartbeat this recent counts as active'),
    ('BroadcastHeartbeatInterval', '5000',       'Milliseconds between heartbeat broadcasts to admin clients'),
    ('HeartbeatsPerBroadcast',     '100',        'Heartbeats per broadcast message'),
    ('CostPerkWh',                 '0.15',       'Cost of one kWh'),
    ('EODStatisticsSchedule',      '23:55',      'Times of day at which end-of-day statistics are written (comma separated)'),
    ('ProcessEmails',              'false',      'Read the mailbox for WOL and HELP requests'),
    ('ProcessEmailInterval',       '5',          'Minutes between mailbox checks'),
    ('EmailProtocol',              'IMAP',       'IMAP or POP3'),
    ('IMapServer',                 '127.0.0.1',  ''),
    ('IMapUsername',               'selririx',   ''),
    ('IMapPassword',               'AoDw9iHbSh2utEdUHE1/LA==', 'Encrypted'),
    ('IMapPort',                   '143',        ''),
    ('IMapUseSSL',                 'false',      ''),
    ('IMapProcessedAction',        'Move',       'Move or Delete'),
    ('POP3Server',                 '127.0.0.1',  ''),
    ('POP3Username',               'selririx',   ''),
    ('POP3Password',               'AoDw9iHbSh2utEdUHE1/LA==', 'Encrypted'),
    ('POP3Port',                   '110',        ''),
    ('POP3UseSSL',                 'false',      ''),
    ('POP3DeleteProcessed',        'true',       ''),
    ('SMTPServer',                 '127.0.0.1',  ''),
    ('SMTPUsername',               'selririx',   ''),
    ('SMTPPassword',               'AoDw9iHbSh2utEdUHE1/LA==', 'Encrypted'),
    ('SMTPPort',                   '25',         ''),
    ('SMTPUseSSL',                 'false',      ''),
    ('SMTPResponse',               'false',      'Reply to processed mail'),
    ('SecureIDEnabled',            'false',      'Require SecureID in the mail body'),
    ('SecureID',                   '',           '');
