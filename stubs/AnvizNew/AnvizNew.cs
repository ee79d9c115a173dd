// Stand-in for Anviz's SDK (its C# declarations and its 32-bit native library) and for the terminals behind it.
// Each terminal, known by its device number (Sno), is kept in memory and its data outlives a connection.
// Like the SDK, it hands out Int32 pointers to arrays of records: the memory is mapped below 2 GB with libc's
// mmap, so that the pointers fit, and CKT_FreeMemory unmaps it.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Runtime.InteropServices;
using System.Text;

public class AnvizNew
{
    private const int BatchSize = 100;
    private const long MapStart = 0x10000000;
    private const long MapStep = 0x100000;
    private const int PROT_READ_WRITE = 0x3;
    private const int MAP_PRIVATE_ANONYMOUS_FIXED_NOREPLACE = 0x02 | 0x20 | 0x100000;

    [StructLayout(LayoutKind.Sequential)]
    public struct CLOCKINGRECORD
    {
        public int ID;
        public int PersonID;
        public int Stat;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 20)]
        public byte[] Time;
    }

    [StructLayout(LayoutKind.Sequential)]
    public struct PERSONINFO
    {
        public int PersonID;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 12)]
        public byte[] Name;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 8)]
        public byte[] Password;
        public int CardNo;
        public int Other;
        public int FPMark;
    }

    /// <summary>
    /// This struct and the three below it are empty here, whereas the SDK's declarations carry
    /// fields, so nothing passed through them holds data.
    /// </summary>
    public struct PERSONINFOEX
    {
    }

    public struct SYSTEMTIME
    {
    }

    public struct DATETIMEINFO
    {
    }

    public struct DEVICEINFO
    {
    }

    private class Person
    {
        public PERSONINFO Info;
        public readonly byte[][] Templates = new byte[2][];
    }

    private class Terminal
    {
        public bool Registered;
        public TimeSpan ClockOffset;
        public int DoorDelay;
        public int LockOpenedFor;
        public readonly SortedDictionary<int, Person> Persons = new SortedDictionary<int, Person>();
        public readonly List<CLOCKINGRECORD> Log = new List<CLOCKINGRECORD>();
    }

    private class Download
    {
        public object[] Records;
        public int Next;
    }

    private static readonly ConcurrentDictionary<int, Terminal> Terminals = new ConcurrentDictionary<int, Terminal>();
    private static readonly ConcurrentQueue<CLOCKINGRECORD> Realtime = new ConcurrentQueue<CLOCKINGRECORD>();
    private static readonly ConcurrentDictionary<int, int> Mapped = new ConcurrentDictionary<int, int>();
    private static readonly Dictionary<int, Download> Downloads = new Dictionary<int, Download>();
    private static int lastDownload;
    private static bool serverMode;
    private static bool netDaemon;

    [DllImport("libc")]
    private static extern IntPtr mmap(IntPtr addr, UIntPtr length, int prot, int flags, int fd, IntPtr offset);
    [DllImport("libc")]
    private static extern int munmap(IntPtr addr, UIntPtr length);

    public static int CKT_RegisterNet(int Sno, string Addr)
    {
        if (!IPAddress.TryParse(Addr, out _) || Addr.Split('.').Length != 4)
            return 0;
        Device(Sno).Registered = true;
        return 1;
    }

    public static int CKT_RegisterSno(int Sno, int ComPort)
    {
        if (ComPort <= 0)
            return 0;
        Device(Sno).Registered = true;
        return 1;
    }

    public static int CKT_ChangeConnectionMode(int Mode)
    {
        serverMode = Mode == 1;
        return 1;
    }

    public static int CKT_NetDaemon()
    {
        netDaemon = true;
        return 1;
    }

    public static int CKT_ComDaemon()
    {
        return 1;
    }

    public static void CKT_Disconnect()
    {
        netDaemon = false;
        foreach (Terminal terminal in Terminals.Values)
            terminal.Registered = false;
    }

    /// <summary>
    /// Leaves DateTimeInfo untouched and only checks the connection, unlike the SDK, which fills it
    /// with the terminal's date and time.
    /// </summary>
    public static int CKT_GetDeviceClock(int Sno, ref DATETIMEINFO DateTimeInfo)
    {
        return Connected(Sno) == null ? 0 : 1;
    }

    public static int CKT_SetDeviceTime(int Sno, byte Hour, byte Minute, byte Second)
    {
        Terminal terminal = Connected(Sno);
        if (terminal == null)
            return 0;
        DateTime now = DateTime.Now;
        terminal.ClockOffset = (now + terminal.ClockOffset).Date.Add(new TimeSpan(Hour, Minute, Second)) - now;
        return 1;
    }

    /// <summary>
    /// Nothing is reset here: the terminal's persons, log and clock offset stay, and the result
    /// only reflects the connection, whereas the SDK's call restarts the device.
    /// </summary>
    public static int CKT_ResetDevice(int Sno)
    {
        return Connected(Sno) == null ? 0 : 1;
    }

    /// <summary>
    /// DevInfo is not filled either, unlike the SDK's call, which reads the device's settings into
    /// it.
    /// </summary>
    public static int CKT_GetDeviceInfo(int Sno, ref DEVICEINFO DevInfo)
    {
        return Connected(Sno) == null ? 0 : 1;
    }

    public static int CKT_SetDoor(int Sno, int Delay)
    {
        Terminal terminal = Connected(Sno);
        if (terminal == null)
            return 0;
        terminal.DoorDelay = Delay;
        return 1;
    }

    public static int CKT_ForceOpenLock(int Sno)
    {
        Terminal terminal = Connected(Sno);
        if (terminal == null)
            return 0;
        terminal.LockOpenedFor = terminal.DoorDelay;
        return 1;
    }

    public static int CKT_ModifyPersonInfo(int Sno, ref PERSONINFO PersonInfo)
    {
        Terminal terminal = Connected(Sno);
        if (terminal == null)
            return 0;
        if (!terminal.Persons.TryGetValue(PersonInfo.PersonID, out Person person))
            terminal.Persons[PersonInfo.PersonID] = person = new Person();
        person.Info = PersonInfo;
        return 1;
    }

    public static int CKT_DeletePersonInfo(int Sno, int PersonID, int BackupID)
    {
        Terminal terminal = Connected(Sno);
        return terminal != null && terminal.Persons.Remove(PersonID) ? 1 : 0;
    }

    public static int CKT_PutFPTemplate(int Sno, int PersonID, int FPID, byte[] FPData, int FPDataLen)
    {
        Terminal terminal = Connected(Sno);
        if (terminal == null || !terminal.Persons.TryGetValue(PersonID, out Person person))
            return 0;
        person.Templates[FPID] = FPData.Take(FPDataLen).ToArray();
        return 1;
    }

    public static int CKT_GetFPTemplate(int Sno, int PersonID, int FPID, ref int pFPData, ref int FPDataLen)
    {
        Terminal terminal = Connected(Sno);
        if (terminal == null || !terminal.Persons.TryGetValue(PersonID, out Person person) || person.Templates[FPID] == null)
            return 0;
        byte[] template = person.Templates[FPID];
        pFPData = Map(template.Length);
        Marshal.Copy(template, 0, (IntPtr)pFPData, template.Length);
        FPDataLen = template.Length;
        return 1;
    }

    public static int CKT_ListPersonInfoEx(int Sno, ref int LongRun)
    {
        Terminal terminal = Connected(Sno);
        if (terminal == null)
            return 0;
        LongRun = BeginDownload(terminal.Persons.Values.Select(person =>
        {
            PERSONINFO info = person.Info;
            info.FPMark = person.Templates.Count(template => template != null);
            return (object)info;
        }));
        return 1;
    }

    public static int CKT_ListPersonProgress(int LongRun, ref int RecordCount, ref int RetCount, ref int pPersons)
    {
        return DownloadProgress(LongRun, ref RecordCount, ref RetCount, ref pPersons);
    }

    public static int CKT_GetClockingRecordEx(int Sno, ref int LongRun)
    {
        Terminal terminal = Connected(Sno);
        if (terminal == null)
            return 0;
        LongRun = BeginDownload(terminal.Log.Cast<object>());
        return 1;
    }

    public static int CKT_GetClockingRecordProgress(int LongRun, ref int RecordCount, ref int RetCount, ref int pClockings)
    {
        return DownloadProgress(LongRun, ref RecordCount, ref RetCount, ref pClockings);
    }

    public static int CKT_ClearClockingRecord(int Sno, int Type, int Count)
    {
        Terminal terminal = Connected(Sno);
        if (terminal == null)
            return 0;
        terminal.Log.Clear();
        return 1;
    }

    public static int CKT_ReadRealtimeClocking(ref int pClockings)
    {
        List<object> records = new List<object>();
        while (Realtime.TryDequeue(out CLOCKINGRECORD record))
            records.Add(record);
        pClockings = MapRecords(records.ToArray());
        return records.Count;
    }

    public static void CKT_FreeMemory(int Memory)
    {
        if (Mapped.TryRemove(Memory, out int length))
            munmap((IntPtr)Memory, (UIntPtr)length);
    }

    // The terminal's own side: a person clocks in or out, stamped with the terminal's clock.
    public static void TerminalClocking(int Sno, int PersonID, int Stat)
    {
        Terminal terminal = Device(Sno);
        string time = (DateTime.Now + terminal.ClockOffset).ToString("yyyy-MM-dd HH:mm:ss");
        CLOCKINGRECORD record = new CLOCKINGRECORD { ID = Sno, PersonID = PersonID, Stat = Stat, Time = Encoding.ASCII.GetBytes(time + "\0") };
        terminal.Log.Add(record);
        Realtime.Enqueue(record);
    }

    // The delay that the terminal's lock was last opened for, 0 while it was not opened.
    public static int TerminalLockOpenedFor(int Sno)
    {
        return Device(Sno).LockOpenedFor;
    }

    // How many of the blocks that the SDK handed out have not been given back with CKT_FreeMemory.
    public static int MemoryNotFreed()
    {
        return Mapped.Count;
    }

    private static Terminal Device(int Sno)
    {
        return Terminals.GetOrAdd(Sno, sno => new Terminal());
    }

    private static Terminal Connected(int Sno)
    {
        Terminal terminal = Device(Sno);
        return terminal.Registered || (serverMode && netDaemon) ? terminal : null;
    }

    private static int BeginDownload(IEnumerable<object> records)
    {
        Downloads[++lastDownload] = new Download { Records = records.ToArray() };
        return lastDownload;
    }

    private static int DownloadProgress(int LongRun, ref int RecordCount, ref int RetCount, ref int pRecords)
    {
        if (!Downloads.TryGetValue(LongRun, out Download download))
            return 0;
        object[] batch = download.Records.Skip(download.Next).Take(BatchSize).ToArray();
        download.Next += batch.Length;
        RecordCount = download.Records.Length;
        RetCount = batch.Length;
        pRecords = MapRecords(batch);
        if (download.Next < download.Records.Length)
            return 2;
        Downloads.Remove(LongRun);
        return 1;
    }

    private static int MapRecords(object[] records)
    {
        if (records.Length == 0)
            return 0;
        int size = Marshal.SizeOf(records[0]);
        int pointer = Map(size * records.Length);
        for (int i = 0; i < records.Length; i++)
            Marshal.StructureToPtr(records[i], (IntPtr)(pointer + i * size), false);
        return pointer;
    }

    private static int Map(int length)
    {
        for (long hint = MapStart; hint + length <= int.MaxValue; hint += MapStep)
        {
            if (mmap((IntPtr)hint, (UIntPtr)length, PROT_READ_WRITE, MAP_PRIVATE_ANONYMOUS_FIXED_NOREPLACE, -1, IntPtr.Zero) == (IntPtr)hint)
            {
                Mapped[(int)hint] = length;
                return (int)hint;
            }
        }
        throw new OutOfMemoryException("no free memory below 2 GB");
    }
}
