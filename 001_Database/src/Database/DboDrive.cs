/*
 * Holds one dbo_drive row, keyed by hashHdd, that describes a drive by its physical and logical
 * identifiers, volume name, size, model, serial and network flag. The constructor loads the first
 * row with that key. Save inserts every field and then vacuums the database, and Delete removes
 * all rows with the key. Every value except isNetDrive is kept as a string, size included,
 * matching how rows come back from SQLiteDatabase.GetDataTable.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Runtime.CompilerServices;

namespace Database
{
    public class DboDrive
    {
        public string hashHdd;

        public string physicalSignature;

        public string physicalSerial;

        public string logicalVolSerial;

        public string volumeName;

        /// <summary>
        /// Kept as text exactly as stored; nothing here converts it to a number.
        /// </summary>
        public string size;

        public string model;

        public string serial;

        public bool isNetDrive;

        [MethodImpl(MethodImplOptions.NoInlining)]
        public DboDrive()
        {
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public DboDrive(string _hashHdd)
        {
            // Double quotes inside the key are doubled so the key stays one SQL string literal.
            string str = $"SELECT * FROM `dbo_drive` WHERE `hashHdd` = \"{_hashHdd?.Replace("\"", "\"\"")}\";";
            DataTable dataTable = SQLiteDatabase.SqlInstance().GetDataTable(str, 0);
            foreach (DataRow current in dataTable.Rows)
            {
                // A NULL column leaves its field at its default.
                if (current["hashHdd"] != DBNull.Value)
                {
                    this.hashHdd = (string)current["hashHdd"];
                }
                if (current["physicalSignature"] != DBNull.Value)
                {
                    this.physicalSignature = (string)current["physicalSignature"];
                }
                if (current["physicalSerial"] != DBNull.Value)
                {
                    this.physicalSerial = (string)current["physicalSerial"];
                }
                if (current["logicalVolSerial"] != DBNull.Value)
                {
                    this.logicalVolSerial = (string)current["logicalVolSerial"];
                }
                if (current["volumeName"] != DBNull.Value)
                {
                    this.volumeName = (string)current["volumeName"];
                }
                if (current["size"] != DBNull.Value)
                {
                    this.size = (string)current["size"];
                }
                if (current["model"] != DBNull.Value)
                {
                    this.model = (string)current["model"];
                }
                if (current["serial"] != DBNull.Value)
                {
                    this.serial = (string)current["serial"];
                }
                if (current["isNetDrive"] != DBNull.Value)
                {
                    // Convert.ToBoolean accepts the "True"/"False" text that Save writes.
                    this.isNetDrive = Convert.ToBoolean(current["isNetDrive"]);
                }
                // Only the first row is read; with no match every field keeps its default and
                // hashHdd stays null.
                break;
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public bool Save()
        {
            // The dictionary's order sets the column order and the @p0…@p8 parameter names in
            // SQLiteDatabase.Insert.
            Dictionary<string, string> strs = new Dictionary<string, string>()
            {
                { "hashHdd", this.hashHdd },
                { "physicalSignature", this.physicalSignature },
                { "physicalSerial", this.physicalSerial },
                { "logicalVolSerial", this.logicalVolSerial },
                { "volumeName", this.volumeName },
                { "size", this.size },
                { "model", this.model },
                { "serial", this.serial },
                { "isNetDrive", (this.isNetDrive ? "True" : "False") }
            };
            bool flag = SQLiteDatabase.SqlInstance().Insert("dbo_drive", strs);
            // The vacuum runs whether or not the insert succeeded; only the insert decides the
            // returned value.
            SQLiteDatabase.SqlInstance().CleanupDB();
            return flag;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public bool Delete()
        {
            // True when at least one row was removed. A query error also gives false, because
            // ExecuteNonQuery returns 0 in that case.
            bool flag = SQLiteDatabase.SqlInstance().ExecuteNonQuery($"DELETE FROM `dbo_drive` WHERE `hashHdd`=\"{this.hashHdd?.Replace("\"", "\"\"")}\";") > 0;
            return flag;
        }
    }
}
