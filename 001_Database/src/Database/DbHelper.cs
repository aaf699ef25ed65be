/*
 * Runs three checks against the shared SQLite instance. One looks up file rows by hash. The other
 * two store and read an expiry date kept under the name validDemo in dbo_finalOption.
 * SetDemoValidity writes that date only when no row exists yet, so later calls keep the first
 * value, and DemoExpired compares the stored date with the current clock. Each call goes through
 * SQLiteDatabase.SqlInstance(), which returns null while the database file is missing.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Runtime.CompilerServices;

namespace Database
{
    public static class DbHelper
    {
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static bool FileExists(long hashHdd, long hashFile)
        {
            SQLiteDatabase.SqlInstance().GetDataTable(string.Concat("SELECT * FROM `dbo_drive` WHERE hashHdd = \"", hashHdd.ToString(), "\";"), 0);
            // True when at least one DboFile row has this hash; hashHdd plays no part in the
            // result. A failed query yields an empty table and so false.
            bool flag = SQLiteDatabase.SqlInstance().GetDataTable(string.Concat("SELECT * FROM DboFile WHERE hash = \"", hashFile.ToString(), "\";"), 0).Rows.Count > 0;
            return flag;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void SetDemoValidity()
        {
            string str = $"SELECT * FROM `dbo_finalOption` WHERE `name` =\"validDemo\";";
            DataTable dataTable = SQLiteDatabase.SqlInstance().GetDataTable(str, 0);
            // The stored date starts 8765 days after now, and a random extra of 0 to 14 days is
            // added before the first write. The value therefore falls between now plus 8765 and
            // now plus 8779 days.
            DateTime now = DateTime.Now.AddDays(8765);
            Random random = new Random();
            // Only the first call inserts; an existing row is never overwritten.
            if (dataTable.Rows.Count == 0)
            {
                now = now.AddDays(random.NextDouble() * 14);
                Dictionary<string, string> strs = new Dictionary<string, string>()
                    {
                    { "name", "validDemo" },
                    { "val",  now.ToString("yyyy-MM-dd") }
                    };
                // Only the yyyy-MM-dd part is saved, so the time of day is dropped and DemoExpired
                // reads the value back as midnight of that day.
                SQLiteDatabase.SqlInstance().Insert("dbo_finalOption", strs);
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static bool DemoExpired()
        {
            bool flag = false;
            string str = $"SELECT * FROM `dbo_finalOption` WHERE `name` =\"validDemo\";";
            DataTable dataTable2 = SQLiteDatabase.SqlInstance().GetDataTable(str, 0);
            DataTable dataTable = dataTable2;
            // If several rows match, the last non-null one decides; with no row the result stays
            // false.
            foreach (DataRow current2 in dataTable.Rows)
            {
                if (current2["val"] != DBNull.Value)
                {
                    DateTime dateTime = DateTime.Parse((string)current2["val"]);
                    // Because the stored value is midnight, the demo counts as expired from the
                    // very start of the stored day.
                    if (DateTime.Now >= dateTime)
                    {
                        flag = true;
                    }
                    else
                    {
                        flag = false;
                    }
                }
            }
            return flag;
        }
    }
}
