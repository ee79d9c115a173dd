/*
 * Runs one session against a single device. It builds a connector and attaches console handlers
 * for its error, connection and verification events. It then connects over Ethernet, writes two
 * users and one template, and lists the users with their finger rows. Finally it waits for a
 * verification, reads the attendance log and disconnects. A ManualResetEvent links the
 * UserVerified handler, which runs on whatever thread raises the event, to the main thread's
 * bounded wait.
 */
using System;
using System.Data;
using System.Threading;

namespace AnvizConnectorExample
{
    public static class Program
    {
        /// <summary>
        /// Passed both to the connector constructor and to TerminalClocking, so both calls address
        /// the same machine number.
        /// </summary>
        private const int MachineNumber = 1;

        public static void Main()
        {
            AnvizConnector.AnvizConnector connector = new AnvizConnector.AnvizConnector("1", "Front door", "Lobby", 0, "127.0.0.1", "127.0.0.1", 0, MachineNumber, 200, 0, true, true, false, false, false, false, 0);
            ManualResetEvent verified = new ManualResetEvent(false);
            // Handlers are attached before ConnectEthernet, so a DeviceConnected or DeviceError
            // raised while connecting already has a subscriber.
            connector.DeviceError += (sender, e) => Console.WriteLine("Error on device " + e.IdDevice + ": " + e.Error);
            connector.DeviceConnected += (sender, idDevice) => Console.WriteLine("Connected to device " + idDevice);
            connector.DeviceDisconnected += (sender, idDevice) => Console.WriteLine("Disconnected from device " + idDevice);
            connector.UserVerified += (sender, e) =>
            {
                Console.WriteLine("Verified: person " + e.EnrollNumber + " on device " + e.IdDevice + " at " + e.Date.ToString("yyyy-MM-dd HH:mm:ss") + ", in/out " + e.InOutMode);
                verified.Set();
            };

            // When the connection fails, the program ends at once and never calls Disconnect.
            if (!connector.ConnectEthernet())
                return;
            connector.SetUserInfo(1, "Ann Smith", "1234", 1, true, "1001", string.Empty, string.Empty);
            connector.SetUserInfo(2, "Bob Jones", string.Empty, 0, true, "1002", true, string.Empty, string.Empty, string.Empty);
            connector.SetEnrollData(1, 0, 0, string.Empty, 0, new byte[] { 0x0A, 0x1B, 0x2C, 0x3D });
            foreach (DataRow user in connector.GetAllUserInfo().Rows)
            {
                Console.WriteLine("User " + user["dwEnrollNumber"] + ": " + user["name"] + ", card " + user["card"]);
                // Each user row holds a nested DataTable in its fingers column, the column type
                // GenerateUserInformationTable declares. The cast exposes the per-finger rows,
                // read here by their fingerId and tmpData columns.
                foreach (DataRow finger in ((DataTable)user["fingers"]).Rows)
                    Console.WriteLine("  finger " + finger["fingerId"] + ": " + finger["tmpData"]);
            }

            AnvizNew.TerminalClocking(MachineNumber, 1, 0);
            // Waits at most 5000 ms and ignores the result, so the log is read whether or not a
            // verification arrived.
            verified.WaitOne(5000);
            // DateTime.MinValue and DateTime.MaxValue span every representable date, so this range
            // puts no limit on which log entries are read.
            foreach (DataRow clocking in connector.GetGeneralLogData(false, DateTime.MinValue, DateTime.MaxValue).Rows)
                Console.WriteLine("Log: person " + clocking["dwEnrollNumber"] + " at " + clocking["dwDate"] + ", in/out " + clocking["dwInOUTMode"]);
            connector.Disconnect();
        }
    }
}
