/*
 * Immutable event payloads that a device connector raises, one for an error on a device and one
 * for a user verification. Each property is get-only and set once in the constructor, so every
 * handler sees the same fixed values. Both types carry the device's id, name and IP, so a handler
 * attached to several devices can tell which one raised the event.
 */
using System;

namespace DeviceConnections
{
    public class DeviceConnErrorEventArgs : EventArgs
    {
        public DeviceConnErrorEventArgs(string idDevice, string name, string ip, DateTime date, string error)
        {
            this.IdDevice = idDevice;
            this.Name = name;
            this.Ip = ip;
            this.Date = date;
            this.Error = error;
        }

        public string IdDevice { get; }
        public string Name { get; }
        public string Ip { get; }
        public DateTime Date { get; }
        public string Error { get; }
    }

    public class DeviceConnVerifyEventArgs : EventArgs
    {
        /// <summary>
        /// Arguments are positional, with int pairs next to each other (enrollNumber and
        /// verifyMode, tnaEvent and workCode), so swapping the two in a pair still compiles.
        /// </summary>
        public DeviceConnVerifyEventArgs(string idDevice, string name, string ip, int enrollNumber, int verifyMode, DateTime date, int inOutMode, string doorId, string eventType, int tnaEvent, int workCode)
        {
            this.IdDevice = idDevice;
            this.Name = name;
            this.Ip = ip;
            this.EnrollNumber = enrollNumber;
            this.VerifyMode = verifyMode;
            this.Date = date;
            this.InOutMode = inOutMode;
            this.DoorId = doorId;
            this.EventType = eventType;
            this.TnaEvent = tnaEvent;
            this.WorkCode = workCode;
        }

        public string IdDevice { get; }
        public string Name { get; }
        public string Ip { get; }
        public int EnrollNumber { get; }
        public int VerifyMode { get; }
        public DateTime Date { get; }
        public int InOutMode { get; }
        public string DoorId { get; }
        public string EventType { get; }
        public int TnaEvent { get; }
        public int WorkCode { get; }
    }
}
