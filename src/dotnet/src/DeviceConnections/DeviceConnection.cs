/*
 * Defines the base that every device connection derives from: a fixed set of abstract operations,
 * a few protected fields filled by the constructor, and four events that subclasses raise through
 * protected helpers. A caller builds a concrete connection and subscribes to its events. It then
 * connects over Ethernet or a COM port and calls the operations. In the tests, calls made before
 * connecting return false or an empty table and raise DeviceError. Results come back as bools,
 * DataTables, strings or ints, and DeviceError carries the reason for a failure.
 */
using System;
using System.Collections;
using System.Data;
using System.Diagnostics;

namespace DeviceConnections
{
    public abstract class DeviceConnection
    {
        protected string _idDevice;
        protected string _name;
        protected string _ip;
        protected int _comPort;
        protected int _anvizMode;
        /// <summary>
        /// Filled from the serialNumber argument; the Anviz tests use it as the SDK's device
        /// number, so each distinct value addresses a separate terminal.
        /// </summary>
        protected int _machineNumber;
        /// <summary>
        /// The tests pass 50 where real-time punches must arrive within seconds, and 60000
        /// otherwise.
        /// </summary>
        protected int _timerBufferInterval;
        /// <summary>
        /// The constructor never sets this field or the ones below it; subclasses keep them
        /// current.
        /// </summary>
        protected bool _connected;
        protected LastError _lastError;
        protected string _lastErrorString;
        protected DevicesType _deviceType;
        protected TimeTrackDevicesType _timeTrackDeviceType;
        protected Hashtable _kspIdDevRelations;

        public event EventHandler<DeviceConnErrorEventArgs> DeviceError;
        public event EventHandler<string> DeviceConnected;
        public event EventHandler<string> DeviceDisconnected;
        public event EventHandler<DeviceConnVerifyEventArgs> UserVerified;

        /// <summary>
        /// Only copies the connection settings into fields and opens nothing, so a new instance
        /// stays disconnected until ConnectEthernet or ConnectCOM succeeds.
        /// </summary>
        protected DeviceConnection(string idDevice, string name, string location, int password, string ip, string serverIP, int comPort, int serialNumber, int timerBufferInterval, int anvizMode, bool timeDevice, bool accessDevice, bool deleteMovimentsAfterImport, bool isIntegrated, bool needCardConversion, bool needSentTwoCards, int numberToAddTwoCards)
        {
            this._idDevice = idDevice;
            this._name = name;
            this._ip = ip;
            this._comPort = comPort;
            this._machineNumber = serialNumber;
            this._timerBufferInterval = timerBufferInterval;
            this._anvizMode = anvizMode;
        }

        /// <summary>
        /// Goes to the System.Diagnostics trace listeners, so the text appears only where a
        /// listener is attached.
        /// </summary>
        protected void LogMessage(string message)
        {
            Trace.WriteLine(message);
        }

        /// <summary>
        /// The exception is appended on its own line through its ToString, which keeps its type,
        /// message and stack trace.
        /// </summary>
        protected void LogMessage(string message, Exception exception)
        {
            Trace.WriteLine(message + Environment.NewLine + exception);
        }

        /// <summary>
        /// Builds a readable sentence from the last error's text. Underscores become spaces, the
        /// whole text is lower-cased, and then only the first letter is upper-cased. For example,
        /// text such as ERROR_ON_CONNECT gives "Error on connect", the form the tests see in
        /// DeviceError. Invariant casing gives the same result whatever the machine's culture.
        /// </summary>
        protected string GetStringFromLastError()
        {
            string text = this._lastError.ToString().Replace('_', ' ').ToLowerInvariant();
            return char.ToUpperInvariant(text[0]) + text.Substring(1);
        }

        /// <summary>
        /// These four raisers work the same way: each forwards the sender it is given rather than
        /// this, does nothing when no handler is attached, and runs the handlers synchronously on
        /// the caller's thread.
        /// </summary>
        protected void ErrorConnectingDevice(object sender, DeviceConnErrorEventArgs e)
        {
            this.DeviceError?.Invoke(sender, e);
        }

        protected void ConnectedDevice(object sender, string idDevice)
        {
            this.DeviceConnected?.Invoke(sender, idDevice);
        }

        protected void DisconnectedDevice(object sender, string idDevice)
        {
            this.DeviceDisconnected?.Invoke(sender, idDevice);
        }

        protected void UserVerifyAnviz(object sender, DeviceConnVerifyEventArgs e)
        {
            this.UserVerified?.Invoke(sender, e);
        }

        /// <summary>
        /// Every concrete device must override all of these, even for features it lacks; the Anviz
        /// connector in the tests answers such calls with false or an empty result plus an "Error
        /// not allowed".
        /// </summary>
        public abstract bool ConnectEthernet();
        public abstract bool ConnectCOM();
        public abstract bool Disconnect();
        public abstract bool Restart();
        public abstract bool ClearLog(bool byPeriod, DateTime startDate, DateTime endDate);
        public abstract bool ClearAllData();
        public abstract bool SetDeviceTime(int timeZoneGMT);
        public abstract bool SetEnrollData(int dwEnrollNumber, int dwBackupNumber, int dwMachinePrivilege, string dwEnrollData, int dwPassword);
        /// <summary>
        /// This is the overload the Anviz tests use: dwBackupNumber picks finger slot 0 or 1, and
        /// slot 2 fails.
        /// </summary>
        public abstract bool SetEnrollData(int dwEnrollNumber, int dwBackupNumber, int dwMachinePrivilege, string dwEnrollData, int dwPassword, byte[] templateBytes);
        public abstract bool SetFace(int machineNumber, int dwEnrollNumber, int faceIndex, string strFaceData, int length);
        public abstract bool SetUserInfo(int dwEnrollNumber, string name, string password, int privilege, bool enabled, string RFIDCardnumber, string startTime, string endTime);
        /// <summary>
        /// Adds hasAccess and group; in the tests, hasAccess false refuses the user just as enabled
        /// false does, and writes nothing.
        /// </summary>
        public abstract bool SetUserInfo(int dwEnrollNumber, string name, string password, int privilege, bool enabled, string RFIDCardnumber, bool hasAccess, string group, string startTime, string endTime);
        public abstract DataTable GetUserInfo(int dwEnrollNumber);
        public abstract DataTable GetAllUserInfo();
        public abstract DataTable GetAllUserInfo(bool getFingerPrints, bool getFaces, bool getPalm);
        public abstract int GetDeviceInfo(int dwInfo);
        /// <summary>
        /// With byPeriod false the tests pass DateTime.MinValue and MaxValue and get the whole log,
        /// with dwEnrollNumber, dwInOUTMode and dwDate (as text) in each row.
        /// </summary>
        public abstract DataTable GetGeneralLogData(bool byPeriod, DateTime startDate, DateTime endDate);
        public abstract bool StartRealTimeReads();
        public abstract bool StopRealTimeReads();
        public abstract bool UnlockDoor(int delay, int doorNumber);
        public abstract DataTable GetNewRecords();
        public abstract string ReadFingerPrint();
        public abstract DataTable ReadFingerPrintZKUSBv10();
        public abstract bool SwitchRelay(string idDevice, int doorNumber, bool activate);
        public abstract bool InitSDK();
        public abstract bool DeleteEnrollData(int dwEnrollNumber, int dwBackupNumber);
        public abstract DataTable GetEnrollDataStr(int dwEnrollNumber, int dwEMachineNumber, int dwBackupNumber);
        public abstract bool ClearAdministrators();
        public abstract bool RefreshData();
        public abstract void SetCardNumber(int index, uint cardNumber);
        public abstract bool ReleaseMovimentsOnBuffer();
        public abstract bool RemoveIDFromHashTable(string key);
        public abstract bool StartIdentifyMode();
        public abstract bool StartEnroll(int userId, int fingerID);
        public abstract bool EnableDevice(bool enable);
        public abstract bool CancelOperation();
        public abstract string FirmwareVersion();
        public abstract string ProductCode();
        public abstract bool Beep(int delayMS);
        public abstract bool PlaySound(int index);
        public abstract bool ClearLCD();
        public abstract bool WriteToLCD(int row, int col, string text);
        public abstract int GetDeviceStatus(int dwInfo);
        public abstract bool SetAccessPeriodOfTime(DateTime startTime1, DateTime stopTime1, DateTime startTime2, DateTime stopTime2, DateTime startTime3, DateTime stopTime3);
        public abstract bool SetUserTZ(int enrollNumber, ArrayList timeZoneIds);
        public abstract bool EnableUser(int enrollNumber, bool enable);
        public abstract bool SetUserGroup(int enrollNumber, string idGroup, int userGroup);
        public abstract bool SetGroupTZ(int groupId, ArrayList timeZoneIds);
        public abstract bool SetTZInfo(int timeZoneNumber, Hashtable weekTimeZone);
        public abstract bool SetCompleteUserInfo(int enrollNumber, string name, int password, bool enabled, int privilege, uint RFIDCardnumber, int numberOfFingers, byte[] templates, int rfidCustomID, byte[] faceTemplates);
        public abstract bool SetCompleteUserInfo(int enrollNumber, string name, int password, bool enabled, int privilege, uint RFIDCardnumber, int numberOfFingers, byte[] templates, int rfidCustomID, int scheduleGroup, byte[] faceTemplates);
        public abstract bool Restart(string idDevice);
        public abstract bool UnlockDoor(string idDevice, int delay, int doorNumber, bool manualClosing);
        public abstract bool ReadCard();
        public abstract bool SetTimeZone(string idTimeZone, int Sun1, int Sun2, int Sun3, int Mon1, int Mon2, int Mon3, int Tue1, int Tue2, int Tue3, int Wed1, int Wed2, int Wed3, int Thu1, int Thu2, int Thu3, int Fri1, int Fri2, int Fri3, int Sat1, int Sat2, int Sat3, int Hol1Time1, int Hol1Time2, int Hol1Time3, int Hol2Time1, int Hol2Time2, int Hol2Time3, int Hol3Time1, int Hol3Time2, int Hol3Time3);
        public abstract bool SetUserAuthorize(string idEmployee, string idTimeZone, int AuthorizeDoorId);
        public abstract bool SetEnrollData(int dwEnrollNumber, int dwBackupNumber, int dwMachinePrivilege, string dwEnrollData, int dwPassword, byte[] templateBytes, int versionFingerPrint);
        public abstract bool CheckConnection();
        public abstract string ReadTag();
        public abstract bool WriteTag(string tagNumber);
        public abstract byte[] StartEnrollWithReturn(int userId, int fingerID);
        public abstract string ReadCardWithReturn();
        public abstract string ReadSystemInfo();
        public abstract string ReadConfig();
        public abstract bool SetConfigurations(bool dhcp, bool useServer, bool syncTime, string ipAddress, string gateway, string subnetMask, string serverIP, string port);
        public abstract bool setInbioMultiCard(string index, string doorId, string group1, string group2, string group3, string group4, string group5);
        public abstract bool deleteInbioMultiCard(string index, string group);
        public abstract bool SetPalm(int machineNumber, int dwEnrollNumber, int index, string template);
        public abstract bool InbioData(int type, string tableName, string data, string filter, string options, out string strResult);
    }
}
