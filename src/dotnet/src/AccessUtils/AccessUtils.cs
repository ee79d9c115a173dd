/*
 * Builds the empty, typed DataTable schemas that carry user, finger-template and attendance-log
 * rows, and hex-encodes template bytes. Code that fills or reads these tables must use these exact
 * column names, since rows are indexed by name, as in the example program. The fingers, faces and
 * palm columns each hold a whole nested DataTable per user row.
 */
using System;
using System.Data;

namespace AccessUtils
{
    public static class AccessUtils
    {
        public static DataTable GenerateUserInformationTable()
        {
            DataTable table = new DataTable("UserInformation");
            // dwEnrollNumber is a string here but an int in GenerateGeneralLogTable, so matching
            // users to log rows needs a conversion.
            table.Columns.Add("dwEnrollNumber", typeof(string));
            table.Columns.Add("name", typeof(string));
            table.Columns.Add("password", typeof(string));
            table.Columns.Add("privilege", typeof(int));
            table.Columns.Add("enabled", typeof(bool));
            table.Columns.Add("card", typeof(string));
            table.Columns.Add("customID", typeof(int));
            // The example reads fingerId and tmpData from this nested table, which are the columns
            // GenerateFingerTable defines.
            table.Columns.Add("fingers", typeof(DataTable));
            table.Columns.Add("faces", typeof(DataTable));
            table.Columns.Add("palm", typeof(DataTable));
            return table;
        }

        public static DataTable GenerateFingerTable()
        {
            DataTable table = new DataTable("Fingers");
            table.Columns.Add("fingerId", typeof(int));
            table.Columns.Add("tmpData", typeof(string));
            table.Columns.Add("tmpLength", typeof(int));
            table.Columns.Add("tmpDataBytes", typeof(byte[]));
            return table;
        }

        public static DataTable GenerateGeneralLogTable()
        {
            DataTable table = new DataTable("GeneralLog");
            table.Columns.Add("dwEnrollNumber", typeof(int));
            table.Columns.Add("dwInOUTMode", typeof(int));
            // dwDate is stored as a string rather than a DateTime, so it sorts and compares as
            // text.
            table.Columns.Add("dwDate", typeof(string));
            table.Columns.Add("dwVerifyMode", typeof(int));
            table.Columns.Add("doorID", typeof(string));
            table.Columns.Add("tnaEvent", typeof(int));
            table.Columns.Add("eventType", typeof(string));
            return table;
        }
    }

    public static class HexEncoding
    {
        public static string ToString(byte[] bytes)
        {
            // Convert.ToHexString gives two uppercase hex digits per byte with no separators; for
            // example, bytes 0x0A and 0xFF give "0AFF". It throws ArgumentNullException for a null
            // array.
            return Convert.ToHexString(bytes);
        }
    }
}
