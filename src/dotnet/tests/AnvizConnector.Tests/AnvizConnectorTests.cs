/*
 * Drives AnvizConnector against the in-memory AnvizNew terminals and checks both its results and
 * the errors it reports. A terminal's users and log outlive a connection, so each test instance
 * takes its own machine number from a static counter to avoid leaking data into the next test.
 * Connector builds the connection and records every DeviceError message in _errors. Connected also
 * requires ConnectEthernet to succeed, and Dispose disconnects the connector built last. The tests
 * act on the terminal's side through AnvizNew's Terminal methods, for example to make someone
 * clock in.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Data;
using System.Threading;
using DeviceConnections;
using Xunit;

// The SDK's connections and real-time queue, and the connector's timer flags, are static: one test at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace AnvizConnector.Tests
{
    public class AnvizConnectorTests : IDisposable
    {
        private static int lastMachineNumber;
        /// <summary>
        /// xUnit builds a new instance per test, so tests get 1, 2, 3 and so on; Interlocked keeps
        /// the numbers distinct even when instances are created on several threads.
        /// </summary>
        private readonly int _machineNumber = Interlocked.Increment(ref lastMachineNumber);
        private readonly List<string> _errors = new List<string>();
        private AnvizConnector _connector;

        /// <summary>
        /// The 17 arguments follow DeviceConnection's constructor order, so _machineNumber lands in
        /// serialNumber and becomes the device number the connector talks to. Storing the instance
        /// lets Dispose disconnect it; a second call in the same test replaces the first.
        /// </summary>
        private AnvizConnector Connector(int anvizMode = 0, string ip = "127.0.0.1", int comPort = 1, int timerBufferInterval = 60000)
        {
            this._connector = new AnvizConnector("7", "Front door", "Lobby", 0, ip, "127.0.0.1", comPort, this._machineNumber, timerBufferInterval, anvizMode, true, true, false, false, false, false, 0);
            this._connector.DeviceError += (sender, e) => this._errors.Add(e.Error);
            return this._connector;
        }

        private AnvizConnector Connected()
        {
            AnvizConnector connector = this.Connector();
            Assert.True(connector.ConnectEthernet());
            return connector;
        }

        private DataTable Log(AnvizConnector connector)
        {
            return connector.GetGeneralLogData(false, DateTime.MinValue, DateTime.MaxValue);
        }

        /// <summary>
        /// Compares only the time of day and accepts one minute either way, including across
        /// midnight. Adding 1440 makes a negative remainder positive, and the extra 1 shifts the
        /// window so that -1..+1 minutes maps to 0..2. For example, expected 23:59:50 with actual
        /// 00:00:30 gives -1439.33 minutes, which becomes 1.67.
        /// </summary>
        private static void AssertTimeOfDay(DateTime expected, DateTime actual)
        {
            double minutes = (actual.TimeOfDay - expected.TimeOfDay).TotalMinutes;
            Assert.InRange(((minutes % 1440) + 1440 + 1) % 1440, 0, 2);
        }

        public void Dispose()
        {
            this._connector?.Disconnect();
        }

        [Fact]
        public void ConnectEthernet_RegistersTheTerminalByItsAddress()
        {
            AnvizConnector connector = this.Connector();
            string connected = null;
            connector.DeviceConnected += (sender, idDevice) => connected = idDevice;

            Assert.True(connector.ConnectEthernet());
            Assert.Equal("7", connected);
            Assert.True(connector.SetUserInfo(1, "Ann", "", 0, true, "", "", ""));
        }

        [Fact]
        public void ConnectEthernet_InServerMode_ReachesTheTerminalWithoutItsAddress()
        {
            // An empty address cannot be registered, so success rests on the server connection
            // mode: AnvizNew treats every terminal as reachable once mode 1 is set and its network
            // daemon runs.
            AnvizConnector connector = this.Connector(anvizMode: 1, ip: string.Empty);

            Assert.True(connector.ConnectEthernet());
            Assert.True(connector.SetUserInfo(1, "Ann", "", 0, true, "", "", ""));
            Assert.Empty(this._errors);
        }

        [Fact]
        public void ConnectCOM_RegistersTheTerminalOnItsPort()
        {
            AnvizConnector connector = this.Connector(comPort: 3);

            Assert.True(connector.ConnectCOM());
            Assert.True(connector.SetUserInfo(1, "Ann", "", 0, true, "", "", ""));
        }

        [Fact]
        public void Connect_WithABadAddressOrPort_FailsWithErrorOnConnect()
        {
            Assert.False(this.Connector(ip: "300.1.2.3").ConnectEthernet());
            Assert.False(this.Connector(comPort: 0).ConnectCOM());
            Assert.Equal(new[] { "Error on connect", "Error on connect" }, this._errors);
        }

        [Fact]
        public void Disconnect_RaisesDisconnectedAndLeavesTheTerminal()
        {
            AnvizConnector connector = this.Connected();
            string disconnected = null;
            connector.DeviceDisconnected += (sender, idDevice) => disconnected = idDevice;

            Assert.True(connector.Disconnect());
            Assert.Equal("7", disconnected);
            Assert.False(connector.Restart());
        }

        [Fact]
        public void CallsToATerminalThatIsNotConnected_FailWithTheirErrors()
        {
            AnvizConnector connector = this.Connector();

            // None of these calls can succeed without a connection, yet the seven calls yield only
            // five errors; the expected list fixes which calls report one and in what order.
            Assert.False(connector.SetUserInfo(1, "Ann", "", 0, true, "", "", ""));
            Assert.False(connector.SetEnrollData(1, 0, 0, "", 0, new byte[] { 1 }));
            Assert.Equal(0, connector.GetUserInfo(1).Rows.Count);
            Assert.Equal(0, this.Log(connector).Rows.Count);
            Assert.False(connector.ClearLog(false, DateTime.MinValue, DateTime.MaxValue));
            Assert.False(connector.SetDeviceTime(99));
            Assert.False(connector.UnlockDoor(5, 1));
            Assert.Equal(new[] { "Error setting user info", "Error putting template", "Error fill memory attendance", "Error setting devtime", "Error open lock" }, this._errors);
        }

        [Fact]
        public void RealTimeReads_RaiseVerifyForEachPunch_AfterSettingTheDeviceTime()
        {
            AnvizConnector connector = this.Connector(timerBufferInterval: 50);
            BlockingCollection<DeviceConnVerifyEventArgs> verified = new BlockingCollection<DeviceConnVerifyEventArgs>();
            connector.UserVerified += (sender, e) =>
            {
                // AnvizNew keeps one real-time queue for all terminals, and clockings from earlier
                // tests may still be in it, so only this test's machine number counts.
                if (e.IdDevice == this._machineNumber.ToString())
                    verified.Add(e);
            };
            Assert.True(connector.ConnectEthernet());
            // Reads are stopped so the punch below stays queued; the 300 ms wait then shows that
            // nothing arrives before StartRealTimeReads.
            Assert.True(connector.StopRealTimeReads());
            // Gives the local standard offset plus six hours, wrapped into -12..11. UTC+1 gives 19
            // % 24 - 12 = 7, and UTC+8 gives 26 % 24 - 12 = -10, that is 14 - 24. Only the time of
            // day is compared, so the terminal's clock should read local time plus six hours.
            int zone = (TimeZoneInfo.Local.BaseUtcOffset.Hours + 18) % 24 - 12;
            Assert.True(connector.SetDeviceTime(zone));

            AnvizNew.TerminalClocking(this._machineNumber, 5, 1);
            Assert.False(verified.TryTake(out DeviceConnVerifyEventArgs punch, 300));
            Assert.True(connector.StartRealTimeReads());
            Assert.True(verified.TryTake(out punch, 5000));
            Assert.Equal(5, punch.EnrollNumber);
            Assert.Equal(1, punch.InOutMode);
            AssertTimeOfDay(DateTime.Now.AddHours(6), punch.Date);

            // AnvizNew's clock offset changes only through CKT_SetDeviceTime, so expecting local
            // time here requires that the connector has set the terminal back to local time by
            // now.
            AnvizNew.TerminalClocking(this._machineNumber, 6, 0);
            Assert.True(verified.TryTake(out punch, 5000));
            Assert.Equal(6, punch.EnrollNumber);
            AssertTimeOfDay(DateTime.Now, punch.Date);
        }

        [Fact]
        public void SetUserInfo_WritesBothOverloadsWithTheNameCutToNineCharacters()
        {
            AnvizConnector connector = this.Connected();

            // The long name must come back as its first nine characters; the second call exercises
            // the overload with hasAccess and group.
            Assert.True(connector.SetUserInfo(1, "Alexander Hamilton", "1234", 1, true, "1001", "", ""));
            Assert.True(connector.SetUserInfo(2, "Bob", "", 0, true, "1002", true, "", "", ""));
            DataRow user = connector.GetUserInfo(1).Rows[0];
            Assert.Equal("Alexander", user["name"]);
            Assert.Equal("1234", user["password"]);
            Assert.Equal("1001", user["card"]);
            Assert.Equal("1002", connector.GetUserInfo(2).Rows[0]["card"]);
        }

        [Fact]
        public void SetUserInfo_WithACardThatIsNotANumber_Fails()
        {
            AnvizConnector connector = this.Connected();

            // A card number that is not numeric must fail with an error rather than be written.
            Assert.False(connector.SetUserInfo(1, "Ann", "", 0, true, "12AB", "", ""));
            Assert.Equal(new[] { "Error setting user info" }, this._errors);
        }

        [Fact]
        public void SetUserInfo_ForADisabledUserOrOneWithoutAccess_FailsAndWritesNothing()
        {
            AnvizConnector connector = this.Connected();

            Assert.False(connector.SetUserInfo(1, "Ann", "", 0, false, "", "", ""));
            Assert.False(connector.SetUserInfo(1, "Ann", "", 0, true, "", false, "", "", ""));
            Assert.Equal(0, connector.GetUserInfo(1).Rows.Count);
            Assert.Equal(new[] { "Error setting user info", "Error setting user info" }, this._errors);
        }

        [Fact]
        public void SetEnrollData_WritesTheTemplateOfFingerZeroOrOne()
        {
            AnvizConnector connector = this.Connected();
            connector.SetUserInfo(1, "Ann", "", 0, true, "", "", "");

            // Backup number 1 selects finger slot 1; AnvizNew stores two slots per person, 0 and
            // 1.
            Assert.True(connector.SetEnrollData(1, 1, 0, "", 0, new byte[] { 0xAB, 0x01 }));
            DataRow finger = ((DataTable)connector.GetUserInfo(1).Rows[0]["fingers"]).Rows[0];
            Assert.Equal(1, finger["fingerId"]);
            Assert.Equal(new byte[] { 0xAB, 0x01 }, finger["tmpDataBytes"]);
        }

        [Fact]
        public void SetEnrollData_ForAnotherFinger_Fails()
        {
            AnvizConnector connector = this.Connected();
            connector.SetUserInfo(1, "Ann", "", 0, true, "", "", "");

            Assert.False(connector.SetEnrollData(1, 2, 0, "", 0, new byte[] { 0xAB }));
            Assert.Equal(new[] { "Error putting template" }, this._errors);
        }

        [Fact]
        public void GetUserInfo_ReturnsOneRowWithItsTemplates()
        {
            AnvizConnector connector = this.Connected();
            connector.SetUserInfo(1, "Ann", "", 0, true, "", "", "");
            connector.SetUserInfo(2, "Bob", "", 0, true, "", "", "");
            connector.SetEnrollData(2, 0, 0, "", 0, new byte[] { 0x0F, 0xA0 });
            connector.SetEnrollData(2, 1, 0, "", 0, new byte[] { 0x11 });

            DataTable users = connector.GetUserInfo(2);
            Assert.Equal(1, users.Rows.Count);
            Assert.Equal("2", users.Rows[0]["dwEnrollNumber"]);
            DataTable fingers = (DataTable)users.Rows[0]["fingers"];
            Assert.Equal(2, fingers.Rows.Count);
            // tmpData is the template as upper-case hex, so 0x0F 0xA0 gives "0FA0", while
            // tmpLength counts bytes, not hex characters.
            Assert.Equal("0FA0", fingers.Rows[0]["tmpData"]);
            Assert.Equal(2, fingers.Rows[0]["tmpLength"]);
            Assert.Equal(new byte[] { 0x11 }, fingers.Rows[1]["tmpDataBytes"]);
        }

        [Fact]
        public void GetAllUserInfo_ReadsEveryUserWithOrWithoutTemplates()
        {
            AnvizConnector connector = this.Connected();
            connector.SetUserInfo(1, "Ann", "", 0, true, "", "", "");
            connector.SetUserInfo(2, "Bob", "", 0, true, "", "", "");
            connector.SetEnrollData(2, 0, 0, "", 0, new byte[] { 0x0F });

            DataTable users = connector.GetAllUserInfo();
            // Rows come back in enroll-number order, Ann then Bob, because AnvizNew keeps persons
            // sorted by PersonID; only Bob has a template.
            Assert.Equal(2, users.Rows.Count);
            Assert.Equal(0, ((DataTable)users.Rows[0]["fingers"]).Rows.Count);
            Assert.Equal(1, ((DataTable)users.Rows[1]["fingers"]).Rows.Count);
            users = connector.GetAllUserInfo(false, false, false);
            Assert.Equal("Bob", users.Rows[1]["name"]);
            Assert.Equal(0, ((DataTable)users.Rows[1]["fingers"]).Rows.Count);
        }

        [Fact]
        public void DeleteEnrollData_RemovesTheUser_AndFailsForZeroOrAnUnknownUser()
        {
            AnvizConnector connector = this.Connected();
            connector.SetUserInfo(3, "Ann", "", 0, true, "", "", "");

            Assert.True(connector.DeleteEnrollData(3, 0));
            Assert.Equal(0, connector.GetUserInfo(3).Rows.Count);
            Assert.False(connector.DeleteEnrollData(3, 0));
            Assert.False(connector.DeleteEnrollData(0, 0));
        }

        [Fact]
        public void GetGeneralLogData_DownloadsEveryClockingInBatches()
        {
            AnvizConnector connector = this.Connected();
            // 250 clockings come back from AnvizNew in batches of 100, 100 and 50. Stat alternates
            // with i % 2, so the first record has mode 1.
            for (int i = 1; i <= 250; i++)
                AnvizNew.TerminalClocking(this._machineNumber, i, i % 2);
            // Each batch is mapped memory that must go back through CKT_FreeMemory, so an
            // unchanged count afterwards shows every block was freed.
            int notFreed = AnvizNew.MemoryNotFreed();

            DataTable log = this.Log(connector);
            Assert.Equal(notFreed, AnvizNew.MemoryNotFreed());
            Assert.Equal(250, log.Rows.Count);
            Assert.Equal(250, log.Rows[249]["dwEnrollNumber"]);
            Assert.Equal(1, log.Rows[0]["dwInOUTMode"]);
            AssertTimeOfDay(DateTime.Now, DateTime.Parse((string)log.Rows[0]["dwDate"]));
        }

        [Fact]
        public void ClearLogAndClearAllData_EmptyTheLog()
        {
            AnvizConnector connector = this.Connected();
            AnvizNew.TerminalClocking(this._machineNumber, 1, 0);
            Assert.True(connector.ClearLog(false, DateTime.MinValue, DateTime.MaxValue));
            Assert.Equal(0, this.Log(connector).Rows.Count);

            AnvizNew.TerminalClocking(this._machineNumber, 1, 0);
            Assert.True(connector.ClearAllData());
            Assert.Equal(0, this.Log(connector).Rows.Count);
        }

        [Fact]
        public void SetDeviceTime_SetsTheZonesTimeOrTheLocalTime()
        {
            AnvizConnector connector = this.Connected();
            int zone = (TimeZoneInfo.Local.BaseUtcOffset.Hours + 18) % 24 - 12;

            Assert.True(connector.SetDeviceTime(zone));
            AnvizNew.TerminalClocking(this._machineNumber, 1, 0);
            // 13 lies outside -12..11, and the second punch is expected at local time, so such a
            // zone sets the terminal to local time.
            Assert.True(connector.SetDeviceTime(13));
            AnvizNew.TerminalClocking(this._machineNumber, 2, 0);
            DataTable log = this.Log(connector);
            AssertTimeOfDay(DateTime.Now.AddHours(6), DateTime.Parse((string)log.Rows[0]["dwDate"]));
            AssertTimeOfDay(DateTime.Now, DateTime.Parse((string)log.Rows[1]["dwDate"]));
        }

        [Fact]
        public void Restart_RestartsTheTerminal()
        {
            Assert.True(this.Connected().Restart());
        }

        [Fact]
        public void UnlockDoor_OpensTheLockForTheDelay()
        {
            Assert.True(this.Connected().UnlockDoor(5, 1));
            // AnvizNew records DoorDelay as the opened time, and only CKT_SetDoor sets DoorDelay,
            // so 5 shows the delay was passed on before the lock opened.
            Assert.Equal(5, AnvizNew.TerminalLockOpenedFor(this._machineNumber));
        }

        [Fact]
        public void InitSDK_StartsTheNetworkDaemon()
        {
            Assert.True(this.Connector().InitSDK());
        }

        [Fact]
        public void GetDeviceInfo_AsksTheDeviceAndReturnsMinusOne()
        {
            Assert.Equal(-1, this.Connected().GetDeviceInfo(1));
            Assert.Empty(this._errors);
        }

        [Fact]
        public void OperationsTheDeviceDoesNotOffer_ReportNotAllowed()
        {
            AnvizConnector connector = this.Connected();

            Assert.False(connector.SetFace(1, 1, 0, "", 0));
            Assert.Equal(0, connector.GetNewRecords().Rows.Count);
            Assert.False(connector.SetUserTZ(1, new System.Collections.ArrayList()));
            Assert.False(connector.EnableUser(1, false));
            Assert.Equal(string.Empty, connector.ReadTag());
            Assert.False(connector.Beep(100));
            // Five unsupported operations each report "Error not allowed", while Beep reports its
            // own "Error beep".
            Assert.Equal(new[] { "Error not allowed", "Error not allowed", "Error not allowed", "Error not allowed", "Error not allowed", "Error beep" }, this._errors);
        }
    }
}
