/*
 * Tests three rules of the application server and its data layer. A new desktop client is refused
 * once the licensed client count is reached, while known and admin clients are still accepted. A
 * client with no IPv4 address is refused. The DAL deletes that take fewer arguments act on every
 * row that matches the arguments they do get. The connection tests open the shared host, connect
 * one callback and abort that connection in a finally block, so a failed assert does not leave it
 * open for later tests in the collection.
 */
using System;
using System.Net;
using SelriRix.ApplicationService.Processing;
using SelriRix.ApplicationService.Share;
using SelriRix.Share.Central;
using Xunit;

namespace ApplicationService.Tests
{
    /// <summary>Rules and error paths under the jobs: the licensed client count, the client address, the DAL's optional deletes.</summary>
    [Collection("ApplicationStatic")]
    public class RulesTests
    {
        /// <summary>
        /// Builds a NIC list with a single IPv4 adapter, the shape a desktop client reports when it
        /// connects.
        /// </summary>
        private static NICList Nic(string ip) => new NICList { new NIC { IPAddress = IPAddress.Parse(ip), SubnetMask = IPAddress.Parse("255.0.0.0"), MAC = "CC" } };

        [Fact]
        public void LicensedClientCountRefusesNewDesktopsButNotKnownOrAdmin()
        {
            // Removes these client IDs first, so that each is a new client to the server and not
            // one already known from an earlier run.
            AppServerHost.Sql("DELETE FROM clients WHERE clientid IN ('AST-R1', 'AST-R2', 'Admin_AST-R')");
            AppServerHost.Open();
            var server = AppServerHost.Connect(new TestCallback());
            try
            {
                Assert.True(server.ConnectDesktopService("AST-R1", Nic("127.0.0.1"), PlatformID.Unix, new Version(6, 1), "C", "M"));
                // Sets the licensed limit to the number of clients now connected, so the limit is
                // already reached, with AST-R1 inside it.
                ApplicationStatic.AuthorisationStatus = new AuthorisationStatus { Authorised = true, EnforceLicense = true, LicensedClients = ApplicationStatic.Clients.Count };

                // A client the server has not seen is over the limit, so the connect returns
                // false.
                Assert.False(server.ConnectDesktopService("AST-R2", Nic("127.0.0.1"), PlatformID.Unix, new Version(6, 1), "C", "M"));
                // The refused client must also be left out of the client table, not only answered
                // false.
                Assert.False(ApplicationStatic.Clients.Contains("AST-R2"));
                // AST-R1 is already counted in the limit, so it can reconnect.
                Assert.True(server.ConnectDesktopService("AST-R1", Nic("127.0.0.1"), PlatformID.Unix, new Version(6, 1), "C", "M"));
                // A name with the Admin_ prefix is accepted even with the limit full.
                Assert.True(server.ConnectDesktopService("Admin_AST-R", Nic("127.0.0.1"), PlatformID.Unix, new Version(6, 1), "C", "M"));
            }
            finally { AppServerHost.Abort(server); }
        }

        [Fact]
        public void ClientWithoutAnIPv4AddressIsRefused()
        {
            AppServerHost.Open();
            var server = AppServerHost.Connect(new TestCallback());
            try
            {
                // The only adapter has an IPv6 address and no IPv4 address.
                var nics = new NICList { new NIC { IPv6 = IPAddress.IPv6Loopback, MAC = "DD" } };
                Assert.False(server.ConnectDesktopService("AST-R3", nics, PlatformID.Unix, new Version(6, 1), "C", "M"));
                // The refused client must not be added to the client table.
                Assert.False(ApplicationStatic.Clients.Contains("AST-R3"));
            }
            finally { AppServerHost.Abort(server); }
        }

        [Fact]
        public void OptionalDeleteParametersMatchAny()
        {
            var dal = DAL.Instance();
            // Clears groups 921 and 922 so the rows inserted below are the only ones in both
            // tables.
            AppServerHost.Sql("DELETE FROM groupclients WHERE groupid IN (921, 922); DELETE FROM groupschedules WHERE groupid IN (921, 922)");
            dal.GroupClients_Insert(921, "A"); dal.GroupClients_Insert(921, "B"); dal.GroupClients_Insert(922, "A");
            // Inserts schedule 921 into both groups and schedule 922 into group 922 only.
            dal.GroupSchedules_Insert(921, 921); dal.GroupSchedules_Insert(922, 921); dal.GroupSchedules_Insert(922, 922);

            // Passing only a group ID removes all of that group's members, here both A and B.
            dal.GroupClients_Delete(921);
            // Passing only a schedule ID removes that schedule from every group, so both the
            // 921/921 row and the 922/921 row go.
            dal.GroupSchedules_DeleteSchedule(921);
            // With both IDs given, only the single row 922/922 goes, which leaves both groups with
            // no schedules.
            dal.GroupSchedules_Delete(922, 922);

            var groups = dal.GroupList_Select();
            var members = dal.GroupClients_Select(dal.Client_Select(), groups);
            Assert.Null(members.GetClients(921));
            Assert.Equal(new[] { "A" }, members.GetClients(922));
            var schedules = dal.GroupSchedules_Select(groups);
            // GetSchedules may return null for a group with no rows, so an empty list stands in
            // for null before the check.
            Assert.Empty(schedules.GetSchedules(921) ?? new System.Collections.Generic.List<int>());
            Assert.Empty(schedules.GetSchedules(922) ?? new System.Collections.Generic.List<int>());
            // Group 922 still holds member A, so it is removed here, after the asserts.
            AppServerHost.Sql("DELETE FROM groupclients WHERE groupid = 922");
        }
    }
}
