/*
 * Checks the model collections in memory: GroupList tree queries and set operations, and the
 * Clients registry with its callbacks and heartbeat-based activity. It also covers HeartbeatList
 * batching, SettingManager lookups, ComputerList and GroupSchedules. FakeCallback implements the
 * callback and ICommunicationObject interfaces, so a test can set channel state directly.
 * HeartbeatManager is reached through a process-wide Instance(), so the tests that feed it use
 * GUID-suffixed client IDs to stay apart from heartbeats other tests left behind.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.ServiceModel;
using SelriRix.ApplicationService.Share;
using SelriRix.ApplicationService.Share.Settings;
using SelriRix.ApplicationService.Share.Utils;
using SelriRix.Messaging;
using Xunit;

namespace SelriRix.Tests
{
    public class ModelTests
    {
        // A callback channel whose state the test sets; Abort closes it, as WCF's does.
        class FakeCallback : IApplicationServerCallback, ICommunicationObject
        {
            /// <summary>
            /// Starts Opened; tests set Faulted to model a broken channel, and Abort switches it to
            /// Closed.
            /// </summary>
            public CommunicationState State { get; set; } = CommunicationState.Opened;
            public void Abort() { State = CommunicationState.Closed; }
            public void Message(Message message) { }
            public void Close() { } public void Close(TimeSpan t) { } public void Open() { } public void Open(TimeSpan t) { }
            public IAsyncResult BeginClose(AsyncCallback c, object s) => null; public IAsyncResult BeginClose(TimeSpan t, AsyncCallback c, object s) => null;
            public IAsyncResult BeginOpen(AsyncCallback c, object s) => null; public IAsyncResult BeginOpen(TimeSpan t, AsyncCallback c, object s) => null;
            public void EndClose(IAsyncResult r) { } public void EndOpen(IAsyncResult r) { }
            public event EventHandler Closed, Closing, Faulted, Opened, Opening;
        }

        static Group G(int id, int parent, string name = "g") => new Group { GroupID = id, ParentGroupID = parent, GroupName = name };

        static NIC Nic(string ip) => new NIC { IPAddress = IPAddress.Parse(ip), SubnetMask = IPAddress.Parse("255.255.255.0"), MAC = "0011223344" + ip.Last(), Type = "Ethernet" };

        [Fact]
        public void GroupListTreeQueries()
        {
            GroupList list = new GroupList();
            foreach (Group g in new[] { G(0, -1), G(2, 0), G(1, 0), G(3, 1), G(5, 5) }) list.Add(g);

            // Children of 0 come back as 1, 2 although 2 was added first, and the self-parented
            // group 5 is not its own child.
            Assert.Equal(new[] { 1, 2 }, list.GetChildren(0).Select(g => g.GroupID));
            Assert.Empty(list.GetChildren(5));
            // Unknown ID 99 is skipped and the result follows ID order, not the order asked for;
            // the indexer returns null rather than throwing for a missing ID.
            Assert.Equal(new[] { 1, 3 }, list.GetGroups(new List<int> { 3, 99, 1 }).Select(g => g.GroupID));
            Assert.Equal(1, list[3].ParentGroupID);
            Assert.Null(list[99]);

            // A data-contract deep copy comes back flagged Modified and still answers tree
            // queries.
            GroupList copy = SelriRix.Share.Copy.DeepCopyDataContract(list);
            Assert.True(copy.Modified);
            Assert.Equal(new[] { 3 }, copy.GetChildren(1).Select(g => g.GroupID));
        }

        [Fact]
        public void GroupListDifferenceSeesEditsAndUnionKeepsBoth()
        {
            GroupList current = new GroupList(), updated = new GroupList();
            current.Add(G(0, -1)); current.Add(G(1, 0, "old"));
            updated.Add(G(0, -1)); updated.Add(G(1, 0, "new")); updated.Add(G(2, 0));

            // Difference returns the receiver's groups that have no equal group in the argument:
            // the edited group 1 one way, and groups 1 and the new 2 the other way. Intersection
            // keeps only the unchanged group 0.
            Assert.Equal(new[] { 1 }, current.Difference(updated).Select(g => g.GroupID));
            Assert.Equal(new[] { 1, 2 }, updated.Difference(current).Select(g => g.GroupID));
            Assert.Equal(new[] { 0 }, current.Intersection(updated).Select(g => g.GroupID));
            // The union takes the updated version of group 1 and adds group 2, giving 3 groups,
            // while current keeps its 2.
            GroupList union = current.UnionGroupList(updated.Difference(current));
            Assert.Equal("new", union[1].GroupName);
            Assert.Equal(3, union.Count);
            Assert.Equal(2, current.Count);
        }

        [Fact]
        public void ClientsAddRegistersAndReportsChanges()
        {
            Clients clients = new Clients();
            NICList nics = new NICList { Nic("10.0.0.1"), Nic("10.0.0.2") };
            Version os = new Version(10, 0);

            // A first registration returns true with isNew set, and the active NIC is the one
            // whose address matches the given IP.
            Assert.True(clients.Add("pc1", new FakeCallback(), IPAddress.Parse("10.0.0.2"), nics, PlatformID.Win32NT, os, out Client c, out bool isNew));
            Assert.True(isNew);
            Assert.Equal("10.0.0.2", c.ActiveNIC.IPAddress.ToString());

            FakeCallback second = new FakeCallback();
            NICList sameNics = new NICList { Nic("10.0.0.1"), Nic("10.0.0.2") };
            // The same address, NICs and OS version report no change, yet the new callback still
            // replaces the old one.
            Assert.False(clients.Add("pc1", second, IPAddress.Parse("10.0.0.2"), sameNics, PlatformID.Win32NT, os, out c, out isNew));
            Assert.False(isNew);
            Assert.Same(second, clients["pc1"].Callback);
            // Moving to the other NIC's address, or to a new OS version, counts as a change and
            // returns true.
            Assert.True(clients.Add("pc1", second, IPAddress.Parse("10.0.0.1"), sameNics, PlatformID.Win32NT, os, out c, out isNew));
            Assert.True(clients.Add("pc1", second, IPAddress.Parse("10.0.0.1"), sameNics, PlatformID.Win32NT, new Version(11, 0), out c, out isNew));

            // Unlike GroupList, the Clients indexer throws for an unknown name, while GetClients
            // skips unknown names.
            Assert.Throws<KeyNotFoundException>(() => clients["nobody"]);
            Assert.Equal(1, clients.GetClients(new List<string> { "nobody", "pc1" }).Count);

            // The clone keeps the latest NIC and OS version but drops callbacks.
            Clients copy = clients.Clone();
            Assert.Null(copy["pc1"].Callback);
            Assert.Equal("10.0.0.1", copy["pc1"].ActiveNIC.IPAddress.ToString());
            Assert.Equal(new Version(11, 0), copy["pc1"].OSVersion);
        }

        [Fact]
        public void ClientEqualityIsSymmetricAndKeepsHashCodes()
        {
            // same differs from withOS only in the last two constructor arguments, which equality
            // ignores; a null OS version makes the pair unequal in both directions.
            Client withOS = new Client("pc1", null, PlatformID.Win32NT, new Version(10, 0), 0, false);
            Client withoutOS = new Client("pc1", null, PlatformID.Win32NT, null, 0, false);
            Client same = new Client("pc1", null, PlatformID.Win32NT, new Version(10, 0), 3, true);

            Assert.False(withOS.Equals(withoutOS));
            Assert.False(withoutOS.Equals(withOS));
            Assert.True(withOS.Equals(same));
            Assert.Equal(withOS.GetHashCode(), same.GetHashCode());
        }

        [Fact]
        public void OSStringNamesNT62()
        {
            Assert.Equal("Windows 8", Utils.GetOSString(new OperatingSystem(PlatformID.Win32NT, new Version(6, 2))));
        }

        [Fact]
        public void ClientsActiveNamesAndCleanUp()
        {
            Clients clients = new Clients();
            string live = "live-" + Guid.NewGuid(), stale = "stale-" + Guid.NewGuid(), closed = "closed-" + Guid.NewGuid();
            FakeCallback closedCallback = new FakeCallback { State = CommunicationState.Faulted };
            clients.Add(new Client(live, new FakeCallback(), PlatformID.Win32NT, null, 0, false));
            clients.Add(new Client(stale, new FakeCallback(), PlatformID.Win32NT, null, 0, false));
            clients.Add(new Client(closed, closedCallback, PlatformID.Win32NT, null, 0, false));
            HeartbeatManager.Instance().HeartbeatRecieved("d", live, "u", DateTimeOffset.Now, 1, 2, true, false, DateTime.MinValue);
            // This heartbeat is five minutes old, well outside the 30000 ms (30 s) window used
            // below.
            HeartbeatManager.Instance().HeartbeatRecieved("d", stale, "u", DateTimeOffset.Now.AddMinutes(-5), 1, 2, true, false, DateTime.MinValue);
            HeartbeatManager.Instance().HeartbeatRecieved("d", closed, "u", DateTimeOffset.Now, 1, 2, true, false, DateTime.MinValue);

            // Only the client with a recent heartbeat and an open callback counts as active; the
            // closed one has a fresh heartbeat but a Faulted channel.
            Assert.Equal(new[] { live }, clients.GetActiveClientNames(30000));

            // CleanUp clears the callbacks of the stale and faulted clients but keeps all three
            // entries.
            clients.CleanUp(30000);
            Assert.NotNull(clients[live].Callback);
            Assert.Null(clients[stale].Callback);
            Assert.Null(clients[closed].Callback);
            Assert.Equal(3, clients.Count);

            clients.Disconnect(live);
            Assert.Empty(clients.GetActiveClientNames(30000));
        }

        [Fact]
        public void HeartbeatsAreSnapshotAndSplitIntoPackets()
        {
            HeartbeatList list = new HeartbeatList();
            for (int i = 0; i < 5; i++) list.Add(new Heartbeat { ClientID = "c" + i, Time = DateTimeOffset.Now });
            // A second heartbeat for c0 replaces the first, leaving 5 entries, which split into
            // sets of at most 2: 2, 2, 1.
            list.Add(new Heartbeat { ClientID = "c0", Username = "again" });

            Assert.Equal(new[] { 2, 2, 1 }, list.GetHeartbeatBroadcastSets(2).Select(s => s.Count));
            Assert.Equal("again", list["c0"].Username);
            Assert.Null(list["none"]);

            string id = "hb-" + Guid.NewGuid();
            HeartbeatManager.Instance().HeartbeatRecieved("d", id, "u", DateTimeOffset.Now, 1, 2, true, false, DateTime.MinValue);
            // GetLatestHeartbeats hands out a copy: clearing it leaves the manager's own entry for
            // id in place.
            HeartbeatManager.Instance().GetLatestHeartbeats().Clear();
            Assert.NotNull(HeartbeatManager.Instance().GetLatestHeartbeats()[id]);
        }

        [Fact]
        public void SettingManagerLookups()
        {
            SettingManager settings = new SettingManager();
            settings.Add(new Setting("HeartbeatInterval", "30000", "ms"));
            settings["CostPerkWh"] = new Setting("CostPerkWh", "0.15", "");
            // Adding an existing name replaces its value without growing the count; lookups are
            // case-sensitive and return null for a missing name, whereas a missing computer ID
            // below throws.
            settings.Add(new Setting("HeartbeatInterval", "60000", "ms"));

            Assert.Equal("60000", settings["HeartbeatInterval"].Value);
            Assert.Equal("0.15", settings["CostPerkWh"].Value);
            Assert.Null(settings["heartbeatinterval"]);
            Assert.Null(settings["EODStatisticsSchedule"]);
            Assert.Equal(2, settings.Count);
        }

        [Fact]
        public void ComputerAndScheduleMapsByID()
        {
            ComputerList computers = new ComputerList();
            computers.Add(0, "Default", 0.1M);
            computers.Add(7, "Dell X", 0.2M);
            Assert.Equal(7, computers.GetMaxID());
            Assert.Equal(7, computers.GetComputerId("Dell X"));
            Assert.False(computers.ContainsDescription("Hp Y"));
            Assert.Throws<KeyNotFoundException>(() => computers[3]);

            ComputerList edited = new ComputerList();
            edited.Add(0, "Default", 0.1M);
            edited.Add(7, "Dell X", 0.3M);
            // Difference reports computer 7 because its cost changed from 0.2 to 0.3.
            Assert.Equal(new[] { 7 }, computers.Difference(edited).Select(c => c.ComputerId));

            GroupSchedules schedules = new GroupSchedules();
            // The duplicate 2→10 pair is accepted. Removing schedule 10 leaves group 1 with 11 and
            // group 2 present but empty, while the unknown group 3 gives null.
            schedules.Add(1, 10); schedules.Add(1, 11); schedules.Add(2, 10); schedules.Add(2, 10);
            schedules.RemoveSchedule(new List<int> { 10 });
            Assert.Equal(new[] { 11 }, schedules.GetSchedules(1));
            Assert.Empty(schedules.GetSchedules(2));
            Assert.Null(schedules.GetSchedules(3));
            Assert.Equal(2, schedules.Count);
            Assert.Equal(new[] { 1 }, schedules[1].GetGroups());
        }
    }
}
