/*
 * Connects the shared DeviceConnection contract to a time-and-access terminal through the static
 * AnvizNew calls, and returns users, fingerprint templates and clocking records as DataTables
 * built by AccessUtils. ConnectEthernet or ConnectCOM registers the device and starts a timer.
 * Each tick pulls newly pushed clockings, raises UserVerifyAnviz for each one, and resyncs the
 * device clock at most once an hour. Bulk reads start a long-running device job, poll its
 * progress, copy fixed-size records out of native buffers with RtlMoveMemory, and free each
 * buffer. The static running flag lets bulk reads and user writes make any timer tick that starts
 * meanwhile skip its read, while unsupported operations record a LastError, raise
 * ErrorConnectingDevice and return a failure value.
 */
using AccessUtils;
using DeviceConnections;
using System;
using System.Collections;
using System.Data;
using System.Runtime.InteropServices;
using System.Text;
using System.Timers;

namespace AnvizConnector
{
    /// <summary>
    /// Every device call passes the inherited _machineNumber. Native addresses handed back by the
    /// AnvizNew calls are carried as Int32 values, matching the Source parameter of the
    /// RtlMoveMemory imports below.
    /// </summary>
    public class AnvizConnector : DeviceConnection
    {
        /// <summary>
        /// Drives realtime polling. The connect methods replace it with a new instance on each
        /// success and Disconnect disposes it. Its Elapsed handler switches it off while a tick is
        /// being handled, so a slow tick does not queue further ticks behind it.
        /// </summary>
        private System.Timers.Timer _getMovimentsTimer;

        /// <summary>
        /// Copies Length bytes from a native address into a managed destination. The overloads
        /// differ only in destination type, and each takes the source address as Int32.
        /// </summary>
        [DllImport("Kernel32.dll", EntryPoint = "RtlMoveMemory")]
        public static extern bool RtlMoveMemory(ref AnvizNew.CLOCKINGRECORD Destination, Int32 Source, Int32 Length);
        [DllImport("Kernel32.dll", EntryPoint = "RtlMoveMemory")]
        public static extern bool RtlMoveMemory(ref AnvizNew.PERSONINFO Destination, Int32 Source, Int32 Length);
        [DllImport("Kernel32.dll", EntryPoint = "RtlMoveMemory")]
        public static extern bool RtlMoveMemory(ref AnvizNew.PERSONINFOEX Destination, Int32 Source, Int32 Length);
        [DllImport("Kernel32.dll", EntryPoint = "RtlMoveMemory")]
        public static extern bool RtlMoveMemory(ref Int32 Destination, Int32 Source, Int32 Length);
        /// <summary>
        /// Called with the first element of a byte array, this overload fills buffLen consecutive
        /// bytes of that array, which is how fingerprint templates are copied out.
        /// </summary>
        [DllImport("Kernel32.dll", EntryPoint = "RtlMoveMemory")]
        public static extern bool RtlMoveMemory(ref Byte Destination, Int32 Source, Int32 Length);
        /// <summary>
        /// Fills a SYSTEMTIME with the machine's local time through the Windows API.
        /// </summary>
        [DllImport("Kernel32.dll", EntryPoint = "GetLocalTime")]
        public static extern void GetLocalTime(ref AnvizNew.SYSTEMTIME lpSystemTime);

        /// <summary>
        /// Static, so it is shared by every AnvizConnector in the process. One instance's hourly
        /// resync resets the hour for all of them, and each constructor call resets it again.
        /// </summary>
        private static DateTime lastSync;
        /// <summary>
        /// Static busy flag shared by all instances. Bulk reads and user writes set it while they
        /// talk to the device, and a timer tick that finds it set skips its read entirely. Only the
        /// timer handler checks it; the other operations set and clear it but never wait on it.
        /// </summary>
        private static bool running;

        /// <summary>
        /// Passes every setting to the base and then normalizes the polling interval. Zero or
        /// negative becomes 3000 ms, so a timerBufferInterval of -5 yields a 3-second tick. The
        /// timer built here is not started; the connect methods build and start their own.
        /// </summary>
        public AnvizConnector(string idDevice, string name, string location, int password, string ip, string serverIP, int comPort, int serialNumber, int timerBufferInterval, int anvizMode, bool timeDevice, bool accessDevice, bool deleteMovimentsAfterImport, bool isIntegrated, bool needCardConversion, bool needSentTwoCards, int numberToAddTwoCards)
            : base(idDevice, name, location, password, ip, serverIP, comPort, serialNumber, timerBufferInterval, anvizMode, timeDevice, accessDevice, deleteMovimentsAfterImport, isIntegrated, needCardConversion, needSentTwoCards, numberToAddTwoCards)
        {
            this._timerBufferInterval = timerBufferInterval;
            if (this._timerBufferInterval <= 0)
                this._timerBufferInterval = 3000;
            this.initTimer();
            this._getMovimentsTimer.Interval = this._timerBufferInterval;

            this._deviceType = DevicesType.ANVIZ;
            this._timeTrackDeviceType = TimeTrackDevicesType.ANVIZ;
            this._kspIdDevRelations = new Hashtable();
            // Backdating by two hours puts lastSync.AddHours(1) in the past, so the first tick
            // that reads the device clock also resyncs it. Created at 09:00, lastSync is 07:00,
            // and 08:00 < 09:00 triggers the resync.
            lastSync = DateTime.Now.AddHours(-2);
            // Resets the shared flag for every instance, not just this one.
            running = false;
        }

        /// <summary>
        /// Creates a timer with the current interval and hooks the tick handler. AutoReset keeps
        /// its default of true, so ticks repeat until the timer is stopped or disabled.
        /// </summary>
        private void initTimer()
        {
            this._getMovimentsTimer = new System.Timers.Timer(this._timerBufferInterval);
            this._getMovimentsTimer.Elapsed += new System.Timers.ElapsedEventHandler(this._getMovimentsTimer_Elapsed);
        }

        /// <summary>
        /// Removing with a fresh delegate works because delegates compare equal by target and
        /// method. After the dispose this timer cannot be restarted, so StartRealTimeReads needs a
        /// new connect first.
        /// </summary>
        private void UnregisterTimer()
        {
            this._getMovimentsTimer.Elapsed -= new System.Timers.ElapsedEventHandler(this._getMovimentsTimer_Elapsed);
            this._getMovimentsTimer.Dispose();
        }

        /// <summary>
        /// Each tick first reads the device clock as a reachability check. Only if that returns 1
        /// does it resync the clock when due and drain the realtime clocking queue.
        /// </summary>
        private void _getMovimentsTimer_Elapsed(object sender, ElapsedEventArgs e)
        {
            // Disabling first and re-enabling at the end makes the next interval count from the
            // end of this tick, not from its start.
            this._getMovimentsTimer.Enabled = false;
            // A tick that lands while another operation holds running does nothing except
            // re-enable the timer.
            if (!running)
            {
                running = true;
                try
                {
                    int pClockings = 0;
                    AnvizNew.DATETIMEINFO pDateTimeInfo = new AnvizNew.DATETIMEINFO();
                    AnvizNew.CLOCKINGRECORD pClockRecord = new AnvizNew.CLOCKINGRECORD();
                    // Only the success value 1 matters here; the pDateTimeInfo that the call fills
                    // is not read.
                    if (AnvizNew.CKT_GetDeviceClock(this._machineNumber, ref pDateTimeInfo) == 1)
                    {
                        // Resync at most once per hour across all instances. With lastSync at
                        // 10:00, a tick at 10:59 skips; a tick at 11:01 sets lastSync to 11:01 and
                        // pushes the time.
                        if (lastSync.AddHours(1) < DateTime.Now)
                        {
                            lastSync = DateTime.Now;
                            // 99 lies outside the -12..12 range that SetDeviceTime treats as a GMT
                            // offset, so the device receives this PC's local hour, minute and
                            // second unchanged.
                            this.SetDeviceTime(99);
                        }

                        int retCount = AnvizNew.CKT_ReadRealtimeClocking(ref pClockings);//This method Read new clocking record online push, the method can only Get once and it will Get all new clocking record from last GET.
                        // On return, retCount is the number of records and pClockings holds the
                        // native address of the first one; zero or fewer records skip the copy and
                        // the free.
                        if (retCount > 0)
                        {
                            // Records sit back to back, so the marshalled struct size is the
                            // stride. If that size were 40, record 3 would start at the base
                            // address plus 80.
                            var nSizeOfClockingRecord = System.Runtime.InteropServices.Marshal.SizeOf(pClockRecord);
                            // Keeps the batch start, because pClockings is advanced during the
                            // walk and CKT_FreeMemory must receive the original address.
                            var pPointer = pClockings;
                            for (int i = 0; i < retCount; ++i)
                            {
                                RtlMoveMemory(ref pClockRecord, pClockings, nSizeOfClockingRecord);
                                pClockings += nSizeOfClockingRecord;

                                // Negative person IDs are skipped only after the pointer has
                                // advanced, so the walk stays aligned on record boundaries.
                                if (pClockRecord.PersonID < 0)
                                    continue;

                                // Time arrives as a fixed byte array of null-padded text. Trimming
                                // the nulls leaves text that Convert.ToDateTime parses with the
                                // current culture. Text it cannot parse throws, leaving the loop
                                // for the catch below, so the rest of that batch is not raised.
                                var timePunch = System.Convert.ToDateTime(Encoding.Default.GetString(pClockRecord.Time).Trim('\0'));

                                // Forwards the clocking through the base-class event: record ID as
                                // a string, PersonID, the parsed time and Stat. The remaining
                                // arguments are fixed empty strings, zeros and -1 values.
                                this.UserVerifyAnviz(this, new DeviceConnVerifyEventArgs(pClockRecord.ID.ToString(), string.Empty, string.Empty, pClockRecord.PersonID, 0, timePunch, pClockRecord.Stat, "-1", "-1", -1, -1));

                            }
                            // Frees only when the device actually handed back a buffer.
                            if (pPointer != 0)
                                AnvizNew.CKT_FreeMemory(pPointer);
                        }
                    }
                }
                catch (System.Exception e1)
                {
                    // A failing tick is only logged. No ErrorConnectingDevice event is raised, and
                    // polling carries on with the next tick.
                    base.LogMessage("Error timer real time Anviz: " + e1.Message, e1);
                }

                // Cleared after the catch, so an exception cannot leave running set and block
                // every later tick.
                running = false;
            }
            // Re-enabled on every path, including skipped and failed ticks.
            this._getMovimentsTimer.Enabled = true;

        }

        /// <summary>
        /// Builds a PERSONINFO from the arguments and writes it with CKT_ModifyPersonInfo. Returns
        /// true only when enabled and hasAccess are both true and the device returns 1. Any other
        /// outcome, including a false enabled or hasAccess, lands in the catch, sets
        /// ERROR_SETTING_USER_INFO, raises ErrorConnectingDevice and returns false.
        /// </summary>
        private bool PerformSetUserInfo(int dwEnrollNumber, string name, string password, int privilege, bool enabled, string RFIDCardnumber, bool hasAccess)
        {
            try
            {
                // Marks the connector busy so timer ticks skip while the write runs; both exits
                // clear it again.
                running = true;
                AnvizNew.PERSONINFO userinfo = new AnvizNew.PERSONINFO();
                byte[] fp = new byte[12];
                byte[] pw = new byte[8];

                userinfo.PersonID = dwEnrollNumber;
                // Nine characters at most, so 'Christopher' becomes 'Christoph'. A null name
                // throws here and is reported as a failed write.
                if (name.Length > 9)
                {
                    name = name.Substring(0, 9);
                }
                byte[] bname = Encoding.Default.GetBytes(name);
                userinfo.Name = new byte[12];

                // Copies up to 12 encoded bytes and zero-fills the rest. With an encoding that
                // uses several bytes per character, bytes past the twelfth are dropped.
                for (int i = 0; i < 12; i++)
                {
                    if (i < bname.Length)
                    {
                        userinfo.Name[i] = bname[i];
                    }
                    else
                        userinfo.Name[i] = 0;
                }

                // The password goes in as ASCII, at most 8 bytes: '123456789' is stored as
                // '12345678', and '42' as '42' plus six zero bytes. Characters outside ASCII are
                // encoded as '?'.
                byte[] bpassword = Encoding.ASCII.GetBytes(password);
                userinfo.Password = new byte[8];

                for (int i = 0; i < 8; i++)
                {
                    if (i < bpassword.Length)
                    {
                        userinfo.Password[i] = bpassword[i];
                    }
                    else
                        userinfo.Password[i] = 0;
                }

                // An empty card string leaves CardNo at the struct default. Any other text must
                // parse as an Int32: '12345' works, while 'A12' or a value above 2147483647 throws
                // and is reported as a failed write.
                if (RFIDCardnumber != string.Empty)
                {
                    userinfo.CardNo = Convert.ToInt32(RFIDCardnumber);
                }

                // Any positive privilege sets Other to 1, and zero or negative leaves it at the
                // default, so different positive levels are not distinguished on the device.
                if (privilege > 0)
                {
                    userinfo.Other = 1;
                }

                // Short-circuit order means the device is contacted only for users who are both
                // enabled and allowed access.
                if (enabled && hasAccess && AnvizNew.CKT_ModifyPersonInfo(this._machineNumber, ref userinfo) == 1)
                {
                    running = false;
                    return true;
                }
                else
                    throw new Exception();
            }
            catch (Exception)
            {
                // This path covers device failures as well as invalid input such as an unparsable
                // card number or a null password.
                this._lastError = LastError.ERROR_SETTING_USER_INFO;
                this._lastErrorString = base.GetStringFromLastError();
                base.ErrorConnectingDevice(this, new DeviceConnErrorEventArgs(this._idDevice, this._name, this._ip, DateTime.Now,
                    this._lastErrorString));

                running = false;
                return false;
            }
        }

        /// <summary>
        /// Lists every person on the device into a user table and, when getFingerPrints is set,
        /// attaches up to two fingerprint templates per user. Returns an empty table if the listing
        /// cannot start, and null with ERROR_GETTING_USERS if something throws outside the
        /// fingerprint phase.
        /// </summary>
        private DataTable BuildAllUserInfoTable(bool getFingerPrints)
        {
            try
            {
                running = true;
                DataTable userTable = AccessUtils.AccessUtils.GenerateUserInformationTable();
                DataTable fingerprintsTable = AccessUtils.AccessUtils.GenerateFingerTable();


                // pLongRun receives a handle for the listing job. retCount, totalRecordCount and
                // pPersons are refilled by every progress call.
                int pLongRun = 0;
                int totalRecordCount = 0, retCount, pPersons, progressResult;
                retCount = 0;
                AnvizNew.PERSONINFO SPerInfo = new AnvizNew.PERSONINFO();
                pPersons = 0;
                // Only a return of 1 starts the job. Otherwise the method falls through, the
                // fingerprint pass loops over zero rows, and the empty table is returned.
                if (AnvizNew.CKT_ListPersonInfoEx(this._machineNumber, ref pLongRun) == 1)
                {
                    this.LogMessage("_machineNumber: " + _machineNumber);
                    this.LogMessage("pLongRun: " + pLongRun);
                    // Polls the job. Any nonzero result carries a batch of retCount records at
                    // pPersons, and the loop repeats only while the result is 2. A result of 0
                    // stops without reading anything, and any other nonzero value reads its batch
                    // and then stops.
                    while (true)
                    {
                        progressResult = AnvizNew.CKT_ListPersonProgress(pLongRun, ref totalRecordCount, ref retCount, ref pPersons);
                        this.LogMessage("RecordCount: " + totalRecordCount);
                        this.LogMessage("RetCount: " + retCount);
                        this.LogMessage("pPersons: " + pPersons);

                        if (progressResult != 0)
                        {
                            // Uses the same stride walk as the realtime read; pPointer keeps the
                            // batch start for CKT_FreeMemory.
                            var nSizeOfPersonInfo = System.Runtime.InteropServices.Marshal.SizeOf(SPerInfo);
                            var pPointer = pPersons;
                            for (int i = 0; i < retCount; ++i)
                            {
                                AnvizConnector.RtlMoveMemory(ref SPerInfo, pPersons, nSizeOfPersonInfo);
                                pPersons += nSizeOfPersonInfo;

                                if (SPerInfo.PersonID < 0)
                                    continue;

                                var row = userTable.NewRow();

                                row["dwEnrollNumber"] = SPerInfo.PersonID.ToString();
                                // The name is cut at the first null rather than trimmed, so bytes
                                // after the terminator are dropped. For 'Ana\0\0xy' the result is
                                // 'Ana', whereas Trim('\0') would leave 'Ana\0\0xy' untouched
                                // because the string does not end in a null.
                                string temp = System.Text.Encoding.Default.GetString(SPerInfo.Name);
                                var index = temp.IndexOf('\0');
                                if (index >= 0)
                                    temp = temp.Substring(0, index);
                                row["name"] = temp;
                                // The password uses Trim, which removes nulls only at the two
                                // ends.
                                row["password"] = System.Text.Encoding.Default.GetString(SPerInfo.Password).Trim('\0');
                                // privilege, enabled and customID get fixed values; they are not
                                // read from the device record.
                                row["privilege"] = -1;
                                row["enabled"] = true;
                                row["card"] = SPerInfo.CardNo.ToString();
                                row["customID"] = 1;

                                // Every row first points at the same empty fingerprint table. The
                                // fingerprint pass replaces it with a per-user table when
                                // fingerprints are requested.
                                row["fingers"] = fingerprintsTable;
                                row["faces"] = new DataTable();
                                row["palm"] = new DataTable();

                                userTable.Rows.Add(row);
                            }

                            if (pPointer != 0)
                                AnvizNew.CKT_FreeMemory(pPointer);
                        }
                        // Any value other than 2 ends polling, including after a batch has just
                        // been read.
                        if (progressResult != 2)
                        {
                            break;
                        }
                    }


                }

                // Fingerprint errors are caught separately, so the user list is still returned.
                // Rows after the failing one keep the shared empty table.
                try
                {
                    if (getFingerPrints)
                    {
                        for (int j = 0; j < userTable.Rows.Count; j++)
                        {
                            fingerprintsTable = AccessUtils.AccessUtils.GenerateFingerTable();
                            // Finger indices 0 and 1 are tried for each user; a failed read just
                            // adds no row for that index.
                            for (int i = 0; i < 2; i++)
                            {
                                var row = fingerprintsTable.NewRow();

                                int pTemplateBuffer = 0, buffLen = 0;
                                string template = string.Empty;
                                // The enroll number is converted back from the string stored in
                                // the row.
                                if (AnvizNew.CKT_GetFPTemplate(this._machineNumber, Convert.ToInt32(userTable.Rows[j]["dwEnrollNumber"]), i, ref pTemplateBuffer, ref buffLen) == 1)
                                {
                                    // A buffLen of 0 makes templateBytes[0] out of range. That
                                    // throws into the catch below and stops the pass for all
                                    // remaining users.
                                    Byte[] templateBytes = new byte[buffLen];
                                    RtlMoveMemory(ref templateBytes[0], pTemplateBuffer, buffLen);
                                    // Freed right after the copy; from here on the managed array
                                    // holds the only copy.
                                    AnvizNew.CKT_FreeMemory(pTemplateBuffer);
                                    // tmpData gets the hex text form, tmpDataBytes the raw bytes
                                    // and tmpLength the byte count.
                                    template = HexEncoding.ToString(templateBytes);

                                    row["fingerId"] = i;
                                    row["tmpData"] = template;
                                    row["tmpLength"] = buffLen;
                                    row["tmpDataBytes"] = templateBytes;
                                    fingerprintsTable.Rows.Add(row);
                                }


                            }


                            userTable.Rows[j]["fingers"] = fingerprintsTable;
                        }
                    }
                }
                catch (System.Exception e)
                {
                    this.LogMessage("Error import fingerprints from Anviz: " + e.Message, e);
                }

                // running is cleared on both return paths.
                running = false;

                return userTable;
            }
            catch (Exception ex)
            {
                this.LogMessage("Error import users from Anviz: " + ex.Message, ex);
                this._lastError = LastError.ERROR_GETTING_USERS;
                this._lastErrorString = base.GetStringFromLastError();
                base.ErrorConnectingDevice(this, new DeviceConnErrorEventArgs(this._idDevice, this._name, this._ip, DateTime.Now,
                      this._lastErrorString));

                running = false;
                return null;
            }

        }

        /// <summary>
        /// Chooses the connection route by _anvizMode. Mode 0 registers this device by machine
        /// number and IP. Any other value switches the library to connection mode 1 and starts its
        /// network daemon without passing the IP. On success it marks the connector connected,
        /// raises ConnectedDevice and starts polling.
        /// </summary>
        public override bool ConnectEthernet()
        {
            try
            {
                int ret = 0;
                if (this._anvizMode == 0)
                {
                    ret = AnvizNew.CKT_RegisterNet(this._machineNumber, this._ip);
                }
                else
                {
                    ret = AnvizNew.CKT_ChangeConnectionMode(1);
                    if (ret == 1)
                    {
                        ret = AnvizNew.CKT_NetDaemon();
                    }
                }
                if (ret == 1)
                {
                    this.LogMessage("Connected true");
                    this._connected = true;
                    base.ConnectedDevice(this, this._idDevice);
                    // A new timer replaces the field each time, carrying the interval normalized
                    // in the constructor.
                    this.initTimer();
                    this._getMovimentsTimer.Start();
                }
                else
                {
                    this.LogMessage("Connected false");
                    this._connected = false;
                    // Thrown to reach the shared failure path, which records ERROR_ON_CONNECT and
                    // returns false.
                    throw new Exception();
                }
                return this._connected;
            }
            catch (Exception)
            {
                this._lastError = LastError.ERROR_ON_CONNECT;
                this._lastErrorString = base.GetStringFromLastError();
                base.ErrorConnectingDevice(this, new DeviceConnErrorEventArgs(this._idDevice, this._name, this._ip, DateTime.Now,
                    this._lastErrorString));
                return false;
            }

        }



        /// <summary>
        /// Registers the device on _comPort by machine number, then starts the serial daemon; both
        /// calls must return 1. Success sets the connected flag and starts polling, but unlike
        /// ConnectEthernet it raises no ConnectedDevice event.
        /// </summary>
        public override bool ConnectCOM()
        {
            try
            {
                if (AnvizNew.CKT_RegisterSno(this._machineNumber, this._comPort) == 1)
                {
                    if (AnvizNew.CKT_ComDaemon() == 1)
                    {
                        this._connected = true;
                        this.initTimer();
                        this._getMovimentsTimer.Start();
                    }
                    else
                    {
                        this._connected = false;
                        throw new Exception();
                    }

                }
                else
                {
                    this._connected = false;
                    throw new Exception();
                }
                return this._connected;
            }
            catch (Exception)
            {
                this._lastError = LastError.ERROR_ON_CONNECT;
                this._lastErrorString = base.GetStringFromLastError();
                base.ErrorConnectingDevice(this, new DeviceConnErrorEventArgs(this._idDevice, this._name, this._ip, DateTime.Now,
                    this._lastErrorString));
                return false;
            }
        }

        /// <summary>
        /// Disconnects, then disposes the timer. If either step throws, the connected flag and
        /// DisconnectedDevice are skipped and ERROR_ON_DISCONNECT is reported instead.
        /// </summary>
        public override bool Disconnect()
        {
            try
            {
                AnvizNew.CKT_Disconnect();
                UnregisterTimer();
                this._connected = false;
                base.DisconnectedDevice(this, this._idDevice);
                return true;
            }
            catch (Exception)
            {
                this._lastError = LastError.ERROR_ON_DISCONNECT;
                this._lastErrorString = base.GetStringFromLastError();
                base.ErrorConnectingDevice(this, new DeviceConnErrorEventArgs(this._idDevice, this._name, this._ip, DateTime.Now,
                    this._lastErrorString));
                return false;
            }
        }

        /// <summary>
        /// Asks the device to reset through CKT_ResetDevice. The connector's own state, timer
        /// included, is left as it is.
        /// </summary>
        public override bool Restart()
        {
            try
            {
                if (AnvizNew.CKT_ResetDevice(this._machineNumber) == 1)
                {
                    return true;
                }
                else
                    throw new Exception();
            }
            catch
            {
                this._lastError = LastError.ERROR_RESTART_DEVICE;
                this._lastErrorString = base.GetStringFromLastError();
                base.ErrorConnectingDevice(this, new DeviceConnErrorEventArgs(this._idDevice, this._name, this._ip, DateTime.Now,
                    this._lastErrorString));
                return false;
            }
        }

        /// <summary>
        /// byPeriod, startDate and endDate are not used. The call is CKT_ClearClockingRecord with
        /// 0, 0, the same as ClearAllData, whatever period is requested.
        /// </summary>
        public override bool ClearLog(bool byPeriod, DateTime startDate, DateTime endDate)
        {
            try
            {
                if (AnvizNew.CKT_ClearClockingRecord(this._machineNumber, 0, 0) == 1)
                {
                    return true;
                }
                else
                    throw new Exception();
            }
            catch
            {
                this._lastError = LastError.ERROR_FILL_MEMORY_ATTENDANCE;
                this._lastErrorString = base.GetStringFromLastError();
                base.ErrorConnectingDevice(this, new DeviceConnErrorEventArgs(this._idDevice, this._name, this._ip, DateTime.Now,
                    this._lastErrorString));
                return false;
            }
        }

        /// <summary>
        /// Sends the same clear as ClearLog; only the recorded error code on failure differs.
        /// </summary>
        public override bool ClearAllData()
        {
            try
            {
                if (AnvizNew.CKT_ClearClockingRecord(this._machineNumber, 0, 0) == 1)
                {
                    return true;
                }
                else
                    throw new Exception();
            }
            catch
            {
                this._lastError = LastError.ERROR_NOT_ALLOWED;
                this._lastErrorString = base.GetStringFromLastError();
                base.ErrorConnectingDevice(this, new DeviceConnErrorEventArgs(this._idDevice, this._name, this._ip, DateTime.Now,
                    this._lastErrorString));
                return false;
            }
        }

        /// <summary>
        /// Sends only hour, minute and second, never the date. Values from -12 to 12 are treated as
        /// a target GMT offset, while anything outside that range, such as the 99 used by the
        /// timer, sends local time unchanged.
        /// </summary>
        public override bool SetDeviceTime(int timeZoneGMT)
        {
            try
            {
                if (timeZoneGMT > 12 || timeZoneGMT < -12)
                {
                    // Convert.ToByte cannot overflow here, since hours run 0-23 and minutes and
                    // seconds 0-59.
                    if (AnvizNew.CKT_SetDeviceTime(this._machineNumber, Convert.ToByte(DateTime.Now.Hour),
                        Convert.ToByte(DateTime.Now.Minute), Convert.ToByte(DateTime.Now.Second)) == 1)
                    {
                        return true;
                    }
                    else
                        throw new Exception();
                }
                else
                {
                    TimeZoneInfo localZone = TimeZoneInfo.Local;
                    TimeSpan localTimeSpan = localZone.BaseUtcOffset;
                    // Rebuilds the current local time without fractional seconds.
                    DateTime localTime = new DateTime(DateTime.Now.Year, DateTime.Now.Month, DateTime.Now.Day, DateTime.Now.Hour, DateTime.Now.Minute, DateTime.Now.Second);

                    // Shifts by the target offset minus this machine's standard offset, using
                    // whole hours only. On a UTC+1 machine with timeZoneGMT 3, 14:20:00 becomes
                    // 16:20:00. BaseUtcOffset ignores daylight saving, and for UTC+05:30 its Hours
                    // is 5, so the half hour is dropped.
                    localTime = localTime.AddHours(timeZoneGMT - localTimeSpan.Hours);

                    if (AnvizNew.CKT_SetDeviceTime(this._machineNumber, Convert.ToByte(localTime.Hour),
                        Convert.ToByte(localTime.Minute), Convert.ToByte(localTime.Second)) == 1)
                    {
                        return true;
                    }
                    else
                        throw new Exception();
                }
            }
            catch
            {
                this._lastError = LastError.ERROR_SETTING_DEVTIME;
                this._lastErrorString = base.GetStringFromLastError();
                base.ErrorConnectingDevice(this, new DeviceConnErrorEventArgs(this._idDevice, this._name, this._ip, DateTime.Now,
                    this._lastErrorString));
                return false;
            }
        }

        /// <summary>
        /// This overload reports success without sending anything to the device; nothing in the try
        /// can throw, so the catch is not reached.
        /// </summary>
        public override bool SetEnrollData(int dwEnrollNumber, int dwBackupNumber, int dwMachinePrivilege, string dwEnrollData, int dwPassword)
        {
            try
            {
                return true;
            }
            catch
            {
                this._lastError = LastError.ERROR_PUTTING_TEMPLATE;
                this._lastErrorString = base.GetStringFromLastError();
                base.ErrorConnectingDevice(this, new DeviceConnErrorEventArgs(this._idDevice, this._name, this._ip, DateTime.Now,
                    this._lastErrorString));
                return false;
            }
        }

        /// <summary>
        /// Writes one fingerprint template. dwBackupNumber selects slot 0 or 1; any other value, or
        /// a null templateBytes, fails with ERROR_PUTTING_TEMPLATE. dwEnrollData,
        /// dwMachinePrivilege and dwPassword are not used.
        /// </summary>
        public override bool SetEnrollData(int dwEnrollNumber, int dwBackupNumber, int dwMachinePrivilege, string dwEnrollData, int dwPassword, byte[] templateBytes)
        {
            try
            {
                int backupNumber = 0;
                // Only 0 and 1 pass through unchanged, matching the two finger indices that the
                // read methods fetch.
                if (dwBackupNumber == 0)
                    backupNumber = 0;
                else if (dwBackupNumber == 1)
                    backupNumber = 1;
                else
                    throw new Exception();

                if (AnvizNew.CKT_PutFPTemplate(this._machineNumber, dwEnrollNumber, backupNumber, templateBytes, templateBytes.Length) == 1)
                {
                    return true;
                }
                else
                    throw new Exception();
            }
            catch
            {
                this._lastError = LastError.ERROR_PUTTING_TEMPLATE;
                this._lastErrorString = base.GetStringFromLastError();
                base.ErrorConnectingDevice(this, new DeviceConnErrorEventArgs(this._idDevice, this._name, this._ip, DateTime.Now,
                    this._lastErrorString));
                return false;
            }
        }

        /// <summary>
        /// Always fails: it throws into its own catch, records ERROR_NOT_ALLOWED, raises
        /// ErrorConnectingDevice and returns false.
        /// </summary>
        public override bool SetFace(int machineNumber, int dwEnrollNumber, int faceIndex, string strFaceData, int length)
        {
            try
            {
                throw new Exception();
            }
            catch
            {
                this._lastError = LastError.ERROR_NOT_ALLOWED;
                this._lastErrorString = base.GetStringFromLastError();
                base.ErrorConnectingDevice(this, new DeviceConnErrorEventArgs(this._idDevice, this._name, this._ip, DateTime.Now,
                    this._lastErrorString));
                return false;
            }
        }

        /// <summary>
        /// startTime and endTime are not used. hasAccess is fixed to true, so whether the write
        /// happens depends only on enabled and the device reply.
        /// </summary>
        public override bool SetUserInfo(int dwEnrollNumber, string name, string password, int privilege, bool enabled, string RFIDCardnumber, string startTime, string endTime)
        {
            return PerformSetUserInfo(dwEnrollNumber, name, password, privilege, enabled, RFIDCardnumber, true);
        }

        /// <summary>
        /// group, startTime and endTime are not used.
        /// </summary>
        public override bool SetUserInfo(int dwEnrollNumber, string name, string password, int privilege, bool enabled, string RFIDCardnumber, bool hasAccess, string group, string startTime, string endTime)
        {
            return PerformSetUserInfo(dwEnrollNumber, name, password, privilege, enabled, RFIDCardnumber, hasAccess);
        }

        /// <summary>
        /// Finds one user by walking the complete person list, so its cost grows with everyone on
        /// the device, not with the single match. Returns a table holding the match, an empty table
        /// if nobody matches or the listing cannot start, and null with ERROR_GETTING_SINGLE_USER
        /// on an exception.
        /// </summary>
        public override DataTable GetUserInfo(int dwEnrollNumber)
        {
            try
            {
                running = true;
                DataTable userTable = AccessUtils.AccessUtils.GenerateUserInformationTable();
                // Stays null unless the matching person has an FPMark above zero; otherwise that
                // null is what the fingers column receives.
                DataTable fingerprintsTable = null;

                int pLongRun = 0;
                int totalRecordCount = 0, retCount, pPersons, progressResult;
                retCount = 0;
                AnvizNew.PERSONINFO SPerInfo = new AnvizNew.PERSONINFO();
                pPersons = 0;
                
                
                    // Follows the same start-then-poll protocol as BuildAllUserInfoTable,
                    // including stopping on any progress value other than 2.
                    if (AnvizNew.CKT_ListPersonInfoEx(this._machineNumber, ref pLongRun)==1)
                    {
                        
                        while (true )
                        {
                            progressResult = AnvizNew.CKT_ListPersonProgress(pLongRun, ref totalRecordCount, ref retCount, ref pPersons);
                            if (progressResult != 0)
                            {
                                var nSizeOfPersonInfo = System.Runtime.InteropServices.Marshal.SizeOf(SPerInfo);
                                var pPointer = pPersons;
                                for (int j = 0; j < retCount; ++j)
                                {
                                AnvizConnector.RtlMoveMemory(ref SPerInfo, pPersons, nSizeOfPersonInfo);
                                pPersons += nSizeOfPersonInfo;

                                if (SPerInfo.PersonID < 0)
                                    continue;

                                // Every person is still copied so the pointer stays aligned; only
                                // a matching ID builds a row. A duplicate ID on the device would
                                // add a second row.
                                if (SPerInfo.PersonID == dwEnrollNumber)
                                {
                                    var row = userTable.NewRow();

                                    row["dwEnrollNumber"] = SPerInfo.PersonID.ToString();
                                    string temp = System.Text.Encoding.Default.GetString(SPerInfo.Name);
                                    var index=temp.IndexOf('\0');
                                    if(index>=0)
                                    temp = temp.Substring(0,index);
                                    row["name"] = temp;
                                    row["password"] = System.Text.Encoding.Default.GetString(SPerInfo.Password).Trim('\0');
                                    row["privilege"] = -1;
                                    row["enabled"] = true;
                                    row["card"] = SPerInfo.CardNo.ToString();
                                    row["customID"] = 1;
                                    // Templates are fetched only when FPMark is positive, inside
                                    // the batch loop and before that batch's buffer is freed.
                                    if (SPerInfo.FPMark > 0)
                                    {
                                        fingerprintsTable = AccessUtils.AccessUtils.GenerateFingerTable();
                                        for (int i = 0; i < 2; i++)
                                        {
                                            var rowFp = fingerprintsTable.NewRow();

                                            int pTemplateBuffer = 0, buffLen = 0;
                                            string template = string.Empty;
                                            if (AnvizNew.CKT_GetFPTemplate(this._machineNumber, SPerInfo.PersonID, i, ref pTemplateBuffer, ref buffLen) == 1)
                                            {
                                                Byte[] templateBytes = new byte[buffLen];
                                                // Same buffLen 0 edge as the bulk read, but here the
                                                // throw reaches the outer catch and the whole call
                                                // returns null.
                                                RtlMoveMemory(ref templateBytes[0], pTemplateBuffer, buffLen);

                                                template = HexEncoding.ToString(templateBytes);

                                                rowFp["fingerId"] = i;
                                                rowFp["tmpData"] = template;
                                                rowFp["tmpLength"] = buffLen;
                                                rowFp["tmpDataBytes"] = templateBytes;
                                                fingerprintsTable.Rows.Add(rowFp);
                                                // Freed after the row is added, once the bytes are
                                                // already in the managed array.
                                                AnvizNew.CKT_FreeMemory(pTemplateBuffer);
                                            }
                                        }
                                    }

                                    row["fingers"] = fingerprintsTable;
                                    row["faces"] = new DataTable();
                                    row["palm"] = new DataTable();

                                    userTable.Rows.Add(row);
                                }
                                }

                                if (pPointer != 0)
                                    AnvizNew.CKT_FreeMemory(pPointer);
                            }
                            if (progressResult != 2)
                            {
                                break;
                            }
                        }
                   
                    
                }

                running = false;

                return userTable;
            }
            catch (Exception)
            {
                this._lastError = LastError.ERROR_GETTING_SINGLE_USER;
                this._lastErrorString = base.GetStringFromLastError();
                base.ErrorConnectingDevice(this, new DeviceConnErrorEventArgs(this._idDevice, this._name, this._ip, DateTime.Now,
                        this._lastErrorString));

                running = false;
                return null;
            }
        }

        /// <summary>
        /// Includes fingerprints.
        /// </summary>
        public override DataTable GetAllUserInfo()
        {
            return BuildAllUserInfoTable(true);
        }

        /// <summary>
        /// getFaces and getPalm are ignored; the faces and palm columns always receive empty
        /// tables.
        /// </summary>
        public override DataTable GetAllUserInfo(bool getFingerPrints, bool getFaces, bool getPalm)
        {
            return BuildAllUserInfoTable(getFingerPrints);
        }

        /// <summary>
        /// dwInfo is not used, and the DEVICEINFO filled by the call is not read, so the result is
        /// -1 whether or not the device answers. Only an exception records
        /// ERROR_GETTING_DEVICE_INFO.
        /// </summary>
        public override int GetDeviceInfo(int dwInfo)
        {
            try
            {
                int infoReturn = -1;

                AnvizNew.DEVICEINFO pDevInfo = new AnvizNew.DEVICEINFO();
                AnvizNew.CKT_GetDeviceInfo(this._machineNumber, ref pDevInfo);
                return infoReturn;

            }
            catch
            {
                this._lastError = LastError.ERROR_GETTING_DEVICE_INFO;
                this._lastErrorString = base.GetStringFromLastError();
                base.ErrorConnectingDevice(this, new DeviceConnErrorEventArgs(this._idDevice, this._name, this._ip, DateTime.Now,
                        this._lastErrorString));
                return -1;
            }
        }

        /// <summary>
        /// Downloads the device's clocking records into a general log table. byPeriod, startDate
        /// and endDate are not applied, so every record the job returns is included. Returns null
        /// with ERROR_GETTING_MOVIMENTS if anything throws, including a time text that cannot be
        /// parsed.
        /// </summary>
        public override DataTable GetGeneralLogData(bool byPeriod, DateTime startDate, DateTime endDate)
        {
            try
            {
                running = true;
                DataTable movimentsTable = AccessUtils.AccessUtils.GenerateGeneralLogTable();

                int pLongRun = 0, progressResult = 0, totalRecordCount = 0, retCount = 0, buffPointer = 0;
                AnvizNew.CLOCKINGRECORD buff = new AnvizNew.CLOCKINGRECORD();

                this.LogMessage("CKT_GetClockingRecordEx");
                // Any nonzero return starts this job, while the user listings require exactly 1.
                if (AnvizNew.CKT_GetClockingRecordEx(this._machineNumber, ref pLongRun) != 0)
                {
                    while (true)
                    {
                        progressResult = AnvizNew.CKT_GetClockingRecordProgress(pLongRun, ref totalRecordCount, ref retCount, ref buffPointer);

                        if (progressResult != 0)
                        {

                            var nSizeOfClockingRecord = System.Runtime.InteropServices.Marshal.SizeOf(buff);
                            var pPointer = buffPointer;
                            for (int i = 0; i < retCount; ++i)
                            {
                                AnvizConnector.RtlMoveMemory(ref buff, buffPointer, nSizeOfClockingRecord);
                                // Advances before the PersonID check so skipped records keep the
                                // walk aligned.
                                buffPointer += nSizeOfClockingRecord;

                                if (buff.PersonID < 0)
                                    continue;

                                var row = movimentsTable.NewRow();
                                // The time text is parsed with the current culture and written
                                // back out in one fixed 24-hour layout, so every row has the same
                                // date format.
                                var timePunch = System.Convert.ToDateTime(Encoding.Default.GetString(buff.Time).Trim('\0'));

                                row["dwEnrollNumber"] = buff.PersonID;
                                row["dwInOUTMode"] = buff.Stat;
                                row["dwDate"] = timePunch.ToString("yyyy-MM-dd HH:mm:ss");
                                // Verify mode, door, TNA event and event type are fixed values;
                                // the clocking record is not consulted for them.
                                row["dwVerifyMode"] = 1;
                                row["doorID"] = "-1";
                                row["tnaEvent"] = -1;
                                row["eventType"] = "-1";
                                movimentsTable.Rows.Add(row);
                            }

                            if (pPointer != 0)
                                AnvizNew.CKT_FreeMemory(pPointer);
                        }

                        if (progressResult != 2)
                        {
                            break;
                        }
                    }
                }

                running = false;
                return movimentsTable;
            }
            catch (Exception ex)
            {
                this.LogMessage("Error import moviments from Anviz: " + ex.Message, ex);
                this._lastError = LastError.ERROR_GETTING_MOVIMENTS;
                this._lastErrorString = base.GetStringFromLastError();
                base.ErrorConnectingDevice(this, new DeviceConnErrorEventArgs(this._idDevice, this._name, this._ip, DateTime.Now,
                        this._lastErrorString));

                running = false;

                return null;
            }
        }

        /// <summary>
        /// Needs a timer that Disconnect has not disposed. Starting a disposed timer throws, and
        /// that exception reaches the caller.
        /// </summary>
        public override bool StartRealTimeReads()
        {
            this._getMovimentsTimer.Start();
            return true;
        }

        /// <summary>
        /// Stops future ticks, but a tick already inside the handler re-enables the timer when it
        /// finishes, which resumes polling.
        /// </summary>
        public override bool StopRealTimeReads()
        {
            this._getMovimentsTimer.Stop();
            return true;
        }

        /// <summary>
        /// Sets the door delay and ignores that call's result, then forces the lock open; only the
        /// second call decides success. doorNumber is not used.
        /// </summary>
        public override bool UnlockDoor(int delay, int doorNumber)
        {
            try
            {
                AnvizNew.CKT_SetDoor(this._machineNumber, delay);
                if (AnvizNew.CKT_ForceOpenLock(this._machineNumber) == 1)
                {
                    return true;
                }
                else
                    throw new Exception();
            }
            catch
            {
                this._lastError = LastError.ERROR_OPEN_LOCK;
                this._lastErrorString = base.GetStringFromLastError();
                base.ErrorConnectingDevice(this, new DeviceConnErrorEventArgs(this._idDevice, this._name, this._ip, DateTime.Now,
                    this._lastErrorString));
                return false;
            }

        }

        /// <summary>
        /// Always fails with ERROR_NOT_ALLOWED, yet it returns an empty general log table rather
        /// than null, so callers can still iterate the result.
        /// </summary>
        public override DataTable GetNewRecords()
        {
            try
            {
                throw new Exception();
            }
            catch
            {
                this._lastError = LastError.ERROR_NOT_ALLOWED;
                this._lastErrorString = base.GetStringFromLastError();
                base.ErrorConnectingDevice(this, new DeviceConnErrorEventArgs(this._idDevice, this._name, this._ip, DateTime.Now,
                    this._lastErrorString));

                return AccessUtils.AccessUtils.GenerateGeneralLogTable();
            }

        }

        /// <summary>
        /// Always fails, records ERROR_ON_CONNECT and returns an empty string.
        /// </summary>
        public override string ReadFingerPrint()
        {
            try
            {
                throw new Exception();
            }
            catch
            {
                this._lastError = LastError.ERROR_ON_CONNECT;
                this._lastErrorString = base.GetStringFromLastError();
                base.ErrorConnectingDevice(this, new DeviceConnErrorEventArgs(this._idDevice, this._name, this._ip,
                    DateTime.Now, this._lastErrorString));

                return string.Empty;
            }
        }

        /// <summary>
        /// Always fails, records ERROR_ON_CONNECT and returns a DataTable with no columns.
        /// </summary>
        public override DataTable ReadFingerPrintZKUSBv10()
        {
            try
            {
                throw new Exception();
            }
            catch
            {
                this._lastError = LastError.ERROR_ON_CONNECT;
                this._lastErrorString = base.GetStringFromLastError();
                base.ErrorConnectingDevice(this, new DeviceConnErrorEventArgs(this._idDevice, this._name, this._ip,
                    DateTime.Now, this._lastErrorString));

                return new DataTable();
            }

        }

        /// <summary>
        /// Reports success without contacting the device; none of the arguments are used.
        /// </summary>
        public override bool SwitchRelay(string idDevice, int doorNumber, bool activate)
        {
            try
            {
                return true;
            }
            catch
            {
                this._lastError = LastError.ERROR_NOT_ALLOWED;
                this._lastErrorString = base.GetStringFromLastError();
                base.ErrorConnectingDevice(this, new DeviceConnErrorEventArgs(this._idDevice, this._name, this._ip,
                    DateTime.Now, this._lastErrorString));
                return false;
            }
        }

        /// <summary>
        /// Starts the network daemon, the same call ConnectEthernet makes for a nonzero _anvizMode.
        /// A return other than 1 gives false with no error event; only an exception records
        /// ERROR_NOT_ALLOWED.
        /// </summary>
        public override bool InitSDK()
        {
            try
            {
                int ret = AnvizNew.CKT_NetDaemon();
                if (ret == 1)
                    return true;
                return false;
            }
            catch
            {
                this._lastError = LastError.ERROR_NOT_ALLOWED;
                this._lastErrorString = base.GetStringFromLastError();
                base.ErrorConnectingDevice(this, new DeviceConnErrorEventArgs(this._idDevice, this._name, this._ip,
                    DateTime.Now, this._lastErrorString));
                return false;
            }
        }

        /// <summary>
        /// Calls CKT_DeletePersonInfo for dwEnrollNumber with 255 as the third argument;
        /// dwBackupNumber is not used. Zero or negative numbers and a device reply other than 1
        /// return false silently. Only an exception sets ERROR_DELETING_ENROLL_DATA and raises the
        /// error event.
        /// </summary>
        public override bool DeleteEnrollData(int dwEnrollNumber, int dwBackupNumber)
        {
            try
            {
                if (dwEnrollNumber > 0)
                {
                    if (AnvizNew.CKT_DeletePersonInfo(this._machineNumber, dwEnrollNumber, 255) == 1)
                    {
                        return true;
                    }
                }
            }
            catch
            {
                this._lastError = LastError.ERROR_DELETING_ENROLL_DATA;
                this._lastErrorString = base.GetStringFromLastError();
                base.ErrorConnectingDevice(this, new DeviceConnErrorEventArgs(this._idDevice, this._name, this._ip, DateTime.Now,
                    this._lastErrorString));
            }

            return false;
        }

        /// <summary>
        /// Always fails with ERROR_UNDEFINED and returns null, not an empty table.
        /// </summary>
        public override DataTable GetEnrollDataStr(int dwEnrollNumber, int dwEMachineNumber, int dwBackupNumber)
        {
            try
            {
                throw new Exception();
            }
            catch
            {
                this._lastError = LastError.ERROR_UNDEFINED;
                this._lastErrorString = base.GetStringFromLastError();
                base.ErrorConnectingDevice(this, new DeviceConnErrorEventArgs(this._idDevice, this._name, this._ip, DateTime.Now,
                    this._lastErrorString));

                return null;
            }

        }

        /// <summary>
        /// Always fails, records ERROR_NOT_ALLOWED, raises the error event and returns false.
        /// </summary>
        public override bool ClearAdministrators()
        {
            try
            {
                throw new Exception();
            }
            catch
            {
                this._lastError = LastError.ERROR_NOT_ALLOWED;
                this._lastErrorString = base.GetStringFromLastError();
                base.ErrorConnectingDevice(this, new DeviceConnErrorEventArgs(this._idDevice, this._name, this._ip, DateTime.Now,
                    this._lastErrorString));
                return false;
            }
        }

        /// <summary>
        /// Always returns false and, unlike the other calls that always fail, records no error and
        /// raises no event.
        /// </summary>
        public override bool RefreshData()
        {
            try
            {
                throw new Exception();
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Always fails. As a void method, its only visible outcome is ERROR_NOT_ALLOWED plus the
        /// error event.
        /// </summary>
        public override void SetCardNumber(int index, uint cardNumber)
        {
            try
            {
                throw new Exception();
            }
            catch
            {
                this._lastError = LastError.ERROR_NOT_ALLOWED;
                this._lastErrorString = base.GetStringFromLastError();
                base.ErrorConnectingDevice(this, new DeviceConnErrorEventArgs(this._idDevice, this._name, this._ip, DateTime.Now,
                    this._lastErrorString));
            }
        }

        /// <summary>
        /// Always fails with ERROR_NOT_ALLOWED and returns false; the device buffer is not touched.
        /// </summary>
        public override bool ReleaseMovimentsOnBuffer()
        {
            try
            {
                throw new Exception();
            }
            catch
            {
                this._lastError = LastError.ERROR_NOT_ALLOWED;
                this._lastErrorString = base.GetStringFromLastError();
                base.ErrorConnectingDevice(this, new DeviceConnErrorEventArgs(this._idDevice, this._name, this._ip, DateTime.Now,
                    this._lastErrorString));
                return false;
            }
        }

        /// <summary>
        /// Leaves the _kspIdDevRelations table created in the constructor untouched; it always
        /// fails with ERROR_NOT_ALLOWED and returns false.
        /// </summary>
        public override bool RemoveIDFromHashTable(string key)
        {
            try
            {
                throw new Exception();
            }
            catch
            {
                this._lastError = LastError.ERROR_NOT_ALLOWED;
                this._lastErrorString = base.GetStringFromLastError();
                base.ErrorConnectingDevice(this, new DeviceConnErrorEventArgs(this._idDevice, this._name, this._ip, DateTime.Now,
                    this._lastErrorString));
                return false;
            }
        }

        /// <summary>
        /// Always fails with ERROR_NOT_ALLOWED and returns false.
        /// </summary>
        public override bool StartIdentifyMode()
        {
            try
            {
                throw new Exception();
            }
            catch
            {
                this._lastError = LastError.ERROR_NOT_ALLOWED;
                this._lastErrorString = base.GetStringFromLastError();
                base.ErrorConnectingDevice(this, new DeviceConnErrorEventArgs(this._idDevice, this._name, this._ip, DateTime.Now,
                    this._lastErrorString));
                return false;
            }

        }

        /// <summary>
        /// Always fails with ERROR_NOT_ALLOWED and returns false; userId and fingerID are not used.
        /// </summary>
        public override bool StartEnroll(int userId, int fingerID)
        {
            try
            {
                throw new Exception();
            }
            catch
            {
                this._lastError = LastError.ERROR_NOT_ALLOWED;
                this._lastErrorString = base.GetStringFromLastError();
                base.ErrorConnectingDevice(this, new DeviceConnErrorEventArgs(this._idDevice, this._name, this._ip, DateTime.Now,
                    this._lastErrorString));
                return false;
            }
        }

        /// <summary>
        /// Always fails with ERROR_NOT_ALLOWED and returns false, whatever enable is.
        /// </summary>
        public override bool EnableDevice(bool enable)
        {
            try
            {
                throw new Exception();
            }
            catch
            {
                this._lastError = LastError.ERROR_NOT_ALLOWED;
                this._lastErrorString = base.GetStringFromLastError();
                base.ErrorConnectingDevice(this, new DeviceConnErrorEventArgs(this._idDevice, this._name, this._ip, DateTime.Now,
                    this._lastErrorString));
                return false;
            }
        }

        /// <summary>
        /// Always fails with ERROR_NOT_ALLOWED and returns false.
        /// </summary>
        public override bool CancelOperation()
        {
            try
            {
                throw new Exception();
            }
            catch
            {
                this._lastError = LastError.ERROR_NOT_ALLOWED;
                this._lastErrorString = base.GetStringFromLastError();
                base.ErrorConnectingDevice(this, new DeviceConnErrorEventArgs(this._idDevice, this._name, this._ip, DateTime.Now,
                    this._lastErrorString));
                return false;
            }
        }

        /// <summary>
        /// Always fails, records ERROR_FIRMWARE_VERSION and returns an empty string.
        /// </summary>
        public override string FirmwareVersion()
        {
            try
            {
                throw new Exception();
            }
            catch
            {
                this._lastError = LastError.ERROR_FIRMWARE_VERSION;
                this._lastErrorString = base.GetStringFromLastError();
                base.ErrorConnectingDevice(this, new DeviceConnErrorEventArgs(this._idDevice, this._name, this._ip, DateTime.Now,
                    this._lastErrorString));
                return string.Empty;
            }
        }

        /// <summary>
        /// Always fails, records ERROR_GETTING_PRODUCT_CODE and returns an empty string.
        /// </summary>
        public override string ProductCode()
        {
            try
            {
                throw new Exception();
            }
            catch
            {
                this._lastError = LastError.ERROR_GETTING_PRODUCT_CODE;
                this._lastErrorString = base.GetStringFromLastError();
                base.ErrorConnectingDevice(this, new DeviceConnErrorEventArgs(this._idDevice, this._name, this._ip, DateTime.Now,
                    this._lastErrorString));
                return string.Empty;
            }
        }

        /// <summary>
        /// Always fails with ERROR_BEEP and returns false; delayMS is not used.
        /// </summary>
        public override bool Beep(int delayMS)
        {
            try
            {
                throw new Exception();
            }
            catch
            {
                this._lastError = LastError.ERROR_BEEP;
                this._lastErrorString = base.GetStringFromLastError();
                base.ErrorConnectingDevice(this, new DeviceConnErrorEventArgs(this._idDevice, this._name, this._ip, DateTime.Now,
                    this._lastErrorString));
                return false;
            }
        }

        /// <summary>
        /// Always fails with ERROR_REPRODUCE_SOUND and returns false.
        /// </summary>
        public override bool PlaySound(int index)
        {
            try
            {
                throw new Exception();
            }
            catch
            {
                this._lastError = LastError.ERROR_REPRODUCE_SOUND;
                this._lastErrorString = base.GetStringFromLastError();
                base.ErrorConnectingDevice(this, new DeviceConnErrorEventArgs(this._idDevice, this._name, this._ip, DateTime.Now,
                    this._lastErrorString));
                return false;
            }
        }

        /// <summary>
        /// Always fails with ERROR_CLEAR_LCD and returns false.
        /// </summary>
        public override bool ClearLCD()
        {
            try
            {
                throw new Exception();
            }
            catch
            {
                this._lastError = LastError.ERROR_CLEAR_LCD;
                this._lastErrorString = base.GetStringFromLastError();
                base.ErrorConnectingDevice(this, new DeviceConnErrorEventArgs(this._idDevice, this._name, this._ip, DateTime.Now,
                    this._lastErrorString));
                return false;
            }
        }

        /// <summary>
        /// Always fails with ERROR_WRITE_LCD and returns false; row, col and text are not used.
        /// </summary>
        public override bool WriteToLCD(int row, int col, string text)
        {
            try
            {
                throw new Exception();
            }
            catch
            {
                this._lastError = LastError.ERROR_WRITE_LCD;
                this._lastErrorString = base.GetStringFromLastError();
                base.ErrorConnectingDevice(this, new DeviceConnErrorEventArgs(this._idDevice, this._name, this._ip, DateTime.Now,
                    this._lastErrorString));
                return false;
            }
        }

        /// <summary>
        /// Always returns -1 after recording ERROR_GETTING_DEVICE_STATUS.
        /// </summary>
        public override int GetDeviceStatus(int dwInfo)
        {
            int deviceStatus = -1;
            try
            {
                throw new Exception();
            }
            catch
            {
                this._lastError = LastError.ERROR_GETTING_DEVICE_STATUS;
                this._lastErrorString = base.GetStringFromLastError();
                base.ErrorConnectingDevice(this, new DeviceConnErrorEventArgs(this._idDevice, this._name, this._ip, DateTime.Now,
                    this._lastErrorString));
                return deviceStatus;
            }
        }

        #region INBIO INTERFACE

        /// <summary>
        /// Always fails with ERROR_SETTING_TIME_ATRIBUTES and returns false; none of the periods
        /// are sent.
        /// </summary>
        public override bool SetAccessPeriodOfTime(DateTime startTime1, DateTime stopTime1, DateTime startTime2, DateTime stopTime2, DateTime startTime3, DateTime stopTime3)
        {
            try
            {
                throw new Exception();
            }
            catch
            {
                this._lastError = LastError.ERROR_SETTING_TIME_ATRIBUTES;
                this._lastErrorString = base.GetStringFromLastError();
                base.ErrorConnectingDevice(this, new DeviceConnErrorEventArgs(this._idDevice, this._name, this._ip, DateTime.Now,
                    this._lastErrorString));
                return false;
            }
        }

        /// <summary>
        /// Always fails with ERROR_NOT_ALLOWED and returns false.
        /// </summary>
        public override bool SetUserTZ(int enrollNumber, ArrayList timeZoneIds)
        {
            try
            {
                throw new Exception();
            }
            catch
            {
                this._lastError = LastError.ERROR_NOT_ALLOWED;
                this._lastErrorString = base.GetStringFromLastError();
                base.ErrorConnectingDevice(this, new DeviceConnErrorEventArgs(this._idDevice, this._name, this._ip, DateTime.Now,
                    this._lastErrorString));
                return false;
            }
        }

        /// <summary>
        /// Always fails with ERROR_NOT_ALLOWED and returns false, so users cannot be enabled or
        /// disabled through this connector.
        /// </summary>
        public override bool EnableUser(int enrollNumber, bool enable)
        {
            try
            {
                throw new Exception();
            }
            catch
            {
                this._lastError = LastError.ERROR_NOT_ALLOWED;
                this._lastErrorString = base.GetStringFromLastError();
                base.ErrorConnectingDevice(this, new DeviceConnErrorEventArgs(this._idDevice, this._name, this._ip, DateTime.Now,
                    this._lastErrorString));
                return false;
            }
        }

        /// <summary>
        /// Always fails with ERROR_NOT_ALLOWED and returns false.
        /// </summary>
        public override bool SetUserGroup(int enrollNumber, string idGroup, int userGroup)
        {
            try
            {
                throw new Exception();
            }
            catch
            {
                this._lastError = LastError.ERROR_NOT_ALLOWED;
                this._lastErrorString = base.GetStringFromLastError();
                base.ErrorConnectingDevice(this, new DeviceConnErrorEventArgs(this._idDevice, this._name, this._ip, DateTime.Now,
                    this._lastErrorString));
                return false;
            }
        }

        /// <summary>
        /// Always fails with ERROR_NOT_ALLOWED and returns false.
        /// </summary>
        public override bool SetGroupTZ(int groupId, ArrayList timeZoneIds)
        {
            try
            {
                throw new Exception();
            }
            catch
            {
                this._lastError = LastError.ERROR_NOT_ALLOWED;
                this._lastErrorString = base.GetStringFromLastError();
                base.ErrorConnectingDevice(this, new DeviceConnErrorEventArgs(this._idDevice, this._name, this._ip, DateTime.Now,
                    this._lastErrorString));
                return false;
            }
        }

        /// <summary>
        /// Always fails with ERROR_NOT_ALLOWED and returns false.
        /// </summary>
        public override bool SetTZInfo(int timeZoneNumber, Hashtable weekTimeZone)
        {
            try
            {
                throw new Exception();
            }
            catch
            {
                this._lastError = LastError.ERROR_NOT_ALLOWED;
                this._lastErrorString = base.GetStringFromLastError();
                base.ErrorConnectingDevice(this, new DeviceConnErrorEventArgs(this._idDevice, this._name, this._ip, DateTime.Now,
                    this._lastErrorString));
                return false;
            }
        }

        /// <summary>
        /// Always fails with ERROR_NOT_ALLOWED and returns false; user writes go through
        /// SetUserInfo and templates through SetEnrollData.
        /// </summary>
        public override bool SetCompleteUserInfo(int enrollNumber, string name, int password, bool enabled, int privilege, uint RFIDCardnumber, int numberOfFingers, byte[] templates, int rfidCustomID, byte[] faceTemplates)
        {
            try
            {
                throw new Exception();
            }
            catch
            {
                this._lastError = LastError.ERROR_NOT_ALLOWED;
                this._lastErrorString = base.GetStringFromLastError();
                base.ErrorConnectingDevice(this, new DeviceConnErrorEventArgs(this._idDevice, this._name, this._ip, DateTime.Now,
                    this._lastErrorString));
                return false;
            }
        }

        /// <summary>
        /// Same result as the overload without scheduleGroup: ERROR_NOT_ALLOWED and false.
        /// </summary>
        public override bool SetCompleteUserInfo(int enrollNumber, string name, int password, bool enabled, int privilege, uint RFIDCardnumber, int numberOfFingers, byte[] templates, int rfidCustomID, int scheduleGroup, byte[] faceTemplates)
        {
            try
            {
                throw new Exception();
            }
            catch
            {
                this._lastError = LastError.ERROR_NOT_ALLOWED;
                this._lastErrorString = base.GetStringFromLastError();
                base.ErrorConnectingDevice(this, new DeviceConnErrorEventArgs(this._idDevice, this._name, this._ip, DateTime.Now,
                    this._lastErrorString));
                return false;
            }
        }

        /// <summary>
        /// Unlike the parameterless Restart, this overload never calls the device; it records
        /// ERROR_NOT_ALLOWED and returns false.
        /// </summary>
        public override bool Restart(string idDevice)
        {
            try
            {
                throw new Exception();
            }
            catch (Exception)
            {
                this._lastError = LastError.ERROR_NOT_ALLOWED;
                this._lastErrorString = base.GetStringFromLastError();
                base.ErrorConnectingDevice(this, new DeviceConnErrorEventArgs(this._idDevice, this._name, this._ip, DateTime.Now,
                    this._lastErrorString));
                return false;
            }
        }

        /// <summary>
        /// Unlike the two-argument UnlockDoor, this overload never calls the device; it records
        /// ERROR_NOT_ALLOWED and returns false.
        /// </summary>
        public override bool UnlockDoor(string idDevice, int delay, int doorNumber, bool manualClosing)
        {
            try
            {
                throw new Exception();
            }
            catch (Exception)
            {
                this._lastError = LastError.ERROR_NOT_ALLOWED;
                this._lastErrorString = base.GetStringFromLastError();
                base.ErrorConnectingDevice(this, new DeviceConnErrorEventArgs(this._idDevice, this._name, this._ip, DateTime.Now,
                    this._lastErrorString));
                return false;
            }
        }

        /// <summary>
        /// Always fails with ERROR_NOT_ALLOWED and returns false.
        /// </summary>
        public override bool ReadCard()
        {
            try
            {
                throw new Exception();
            }
            catch
            {
                this._lastError = LastError.ERROR_NOT_ALLOWED;
                this._lastErrorString = base.GetStringFromLastError();
                base.ErrorConnectingDevice(this, new DeviceConnErrorEventArgs(this._idDevice, this._name, this._ip, DateTime.Now,
                    this._lastErrorString));
                return false;
            }
        }

        /// <summary>
        /// Always fails with ERROR_NOT_ALLOWED and returns false; none of the day or holiday slots
        /// are sent.
        /// </summary>
        public override bool SetTimeZone(string idTimeZone, int Sun1, int Sun2, int Sun3, int Mon1, int Mon2, int Mon3, int Tue1, int Tue2, int Tue3, int Wed1, int Wed2, int Wed3, int Thu1, int Thu2, int Thu3, int Fri1, int Fri2, int Fri3, int Sat1, int Sat2, int Sat3, int Hol1Time1, int Hol1Time2, int Hol1Time3, int Hol2Time1, int Hol2Time2, int Hol2Time3, int Hol3Time1, int Hol3Time2, int Hol3Time3)
        {
            try
            {
                throw new Exception();
            }
            catch (Exception)
            {
                this._lastError = LastError.ERROR_NOT_ALLOWED;
                this._lastErrorString = base.GetStringFromLastError();
                base.ErrorConnectingDevice(this, new DeviceConnErrorEventArgs(this._idDevice, this._name, this._ip, DateTime.Now,
                    this._lastErrorString));
                return false;
            }
        }

        /// <summary>
        /// Always fails with ERROR_NOT_ALLOWED and returns false.
        /// </summary>
        public override bool SetUserAuthorize(string idEmployee, string idTimeZone, int AuthorizeDoorId)
        {
            try
            {
                throw new Exception();
            }
            catch (Exception)
            {
                this._lastError = LastError.ERROR_NOT_ALLOWED;
                this._lastErrorString = base.GetStringFromLastError();
                base.ErrorConnectingDevice(this, new DeviceConnErrorEventArgs(this._idDevice, this._name, this._ip, DateTime.Now,
                    this._lastErrorString));
                return false;
            }
        }

        /// <summary>
        /// Always fails, records ERROR_ON_CONNECT and returns false; only the six-argument overload
        /// sends templates to the device.
        /// </summary>
        public override bool SetEnrollData(int dwEnrollNumber, int dwBackupNumber, int dwMachinePrivilege, string dwEnrollData, int dwPassword, byte[] templateBytes, int versionFingerPrint)
        {
            try
            {
                throw new Exception();
            }
            catch
            {
                this._lastError = LastError.ERROR_ON_CONNECT;
                this._lastErrorString = base.GetStringFromLastError();
                base.ErrorConnectingDevice(this, new DeviceConnErrorEventArgs(this._idDevice, this._name, this._ip, DateTime.Now,
                    this._lastErrorString));
                return false;
            }
        }

        /// <summary>
        /// Returns true without contacting the device, whether or not a connect has succeeded.
        /// </summary>
        public override bool CheckConnection()
        {
            return true;
        }

        /// <summary>
        /// Always fails with ERROR_NOT_ALLOWED and returns an empty string.
        /// </summary>
        public override string ReadTag()
        {
            try
            {
                throw new Exception();
            }
            catch
            {
                this._lastError = LastError.ERROR_NOT_ALLOWED;
                this._lastErrorString = base.GetStringFromLastError();
                base.ErrorConnectingDevice(this, new DeviceConnErrorEventArgs(this._idDevice, this._name, this._ip, DateTime.Now,
                    this._lastErrorString));
                return "";
            }
        }

        /// <summary>
        /// Always fails with ERROR_NOT_ALLOWED and returns false.
        /// </summary>
        public override bool WriteTag(string tagNumber)
        {
            try
            {
                throw new Exception();
            }
            catch
            {
                this._lastError = LastError.ERROR_NOT_ALLOWED;
                this._lastErrorString = base.GetStringFromLastError();
                base.ErrorConnectingDevice(this, new DeviceConnErrorEventArgs(this._idDevice, this._name, this._ip, DateTime.Now,
                    this._lastErrorString));
                return false;
            }
        }

        /// <summary>
        /// Always fails with ERROR_NOT_ALLOWED and returns null rather than an empty array.
        /// </summary>
        public override byte[] StartEnrollWithReturn(int userId, int fingerID)
        {
            try
            {
                throw new Exception();
            }
            catch
            {
                this._lastError = LastError.ERROR_NOT_ALLOWED;
                this._lastErrorString = base.GetStringFromLastError();
                base.ErrorConnectingDevice(this, new DeviceConnErrorEventArgs(this._idDevice, this._name, this._ip, DateTime.Now,
                    this._lastErrorString));
                return null;
            }
        }

        /// <summary>
        /// Always fails with ERROR_NOT_ALLOWED and returns an empty string.
        /// </summary>
        public override string ReadCardWithReturn()
        {
            try
            {
                throw new Exception();
            }
            catch
            {
                this._lastError = LastError.ERROR_NOT_ALLOWED;
                this._lastErrorString = base.GetStringFromLastError();
                base.ErrorConnectingDevice(this, new DeviceConnErrorEventArgs(this._idDevice, this._name, this._ip, DateTime.Now,
                    this._lastErrorString));
                return "";
            }
        }

        /// <summary>
        /// Always fails with ERROR_NOT_ALLOWED and returns an empty string.
        /// </summary>
        public override string ReadSystemInfo()
        {
            try
            {
                throw new Exception();
            }
            catch
            {
                this._lastError = LastError.ERROR_NOT_ALLOWED;
                this._lastErrorString = base.GetStringFromLastError();
                base.ErrorConnectingDevice(this, new DeviceConnErrorEventArgs(this._idDevice, this._name, this._ip, DateTime.Now,
                    this._lastErrorString));
                return "";
            }
        }

        /// <summary>
        /// Always fails with ERROR_NOT_ALLOWED and returns an empty string.
        /// </summary>
        public override string ReadConfig()
        {
            try
            {
                throw new Exception();
            }
            catch
            {
                this._lastError = LastError.ERROR_NOT_ALLOWED;
                this._lastErrorString = base.GetStringFromLastError();
                base.ErrorConnectingDevice(this, new DeviceConnErrorEventArgs(this._idDevice, this._name, this._ip, DateTime.Now,
                    this._lastErrorString));
                return "";
            }
        }

        /// <summary>
        /// Always fails with ERROR_NOT_ALLOWED and returns false; none of the network settings are
        /// sent.
        /// </summary>
        public override bool SetConfigurations(bool dhcp, bool useServer, bool syncTime, string ipAddress,
            string gateway, string subnetMask, string serverIP, string port)
        {
            try
            {
                throw new Exception();
            }
            catch
            {
                this._lastError = LastError.ERROR_NOT_ALLOWED;
                this._lastErrorString = base.GetStringFromLastError();
                base.ErrorConnectingDevice(this, new DeviceConnErrorEventArgs(this._idDevice, this._name, this._ip, DateTime.Now,
                    this._lastErrorString));
                return false;
            }
        }

        /// <summary>
        /// Always fails with ERROR_NOT_ALLOWED and returns false.
        /// </summary>
        public override bool setInbioMultiCard(string index, string doorId, string group1, string group2, string group3, string group4, string group5)
        {
            try
            {
                throw new Exception();
            }
            catch
            {
                this._lastError = LastError.ERROR_NOT_ALLOWED;
                this._lastErrorString = base.GetStringFromLastError();
                base.ErrorConnectingDevice(this, new DeviceConnErrorEventArgs(this._idDevice, this._name, this._ip, DateTime.Now,
                    this._lastErrorString));
                return false;
            }
        }

        /// <summary>
        /// Always fails with ERROR_NOT_ALLOWED and returns false.
        /// </summary>
        public override bool deleteInbioMultiCard(string index, string group)
        {
            try
            {
                throw new Exception();
            }
            catch
            {
                this._lastError = LastError.ERROR_NOT_ALLOWED;
                this._lastErrorString = base.GetStringFromLastError();
                base.ErrorConnectingDevice(this, new DeviceConnErrorEventArgs(this._idDevice, this._name, this._ip, DateTime.Now,
                    this._lastErrorString));
                return false;
            }
        }

        /// <summary>
        /// Always fails with ERROR_NOT_ALLOWED and returns false.
        /// </summary>
        public override bool SetPalm(int machineNumber, int dwEnrollNumber, int index, string template)
        {
            try
            {
                throw new Exception();
            }
            catch
            {
                this._lastError = LastError.ERROR_NOT_ALLOWED;
                this._lastErrorString = base.GetStringFromLastError();
                base.ErrorConnectingDevice(this, new DeviceConnErrorEventArgs(this._idDevice, this._name, this._ip, DateTime.Now,
                    this._lastErrorString));
                return false;
            }
        }

        public override bool InbioData(int type, string tableName, string data, string filter, string options, out string strResult)
        {
            // An out parameter must be assigned on every path, so it is set before the try. The
            // call then always fails with ERROR_NOT_ALLOWED and returns false.
            strResult = "";
            try
            {
                throw new Exception();
            }
            catch
            {
                this._lastError = LastError.ERROR_NOT_ALLOWED;
                this._lastErrorString = base.GetStringFromLastError();
                base.ErrorConnectingDevice(this, new DeviceConnErrorEventArgs(this._idDevice, this._name, this._ip, DateTime.Now,
                    this._lastErrorString));
                return false;
            }
        }

        #endregion
    }
}
