using System;
using System.Collections.Generic;
using System.Data;

namespace Database
{
    /// <summary>
    /// Plain SQL text on the shared SQLiteDatabase instance.
    /// </summary>
    public static class SQL_Core
    {
        public static DataTable ReadTable(string sql)
        {
            return SQLiteDatabase.SqlInstance().GetDataTable(sql);
        }

        /// <summary>
        /// One dictionary per row, column name to text, each with "result" = "ok". With no row the
        /// list holds one entry whose "result" is "no data"; when the query fails, "Error when
        /// accessing database." (a failed query leaves a table without columns).
        /// </summary>
        public static List<Dictionary<string, string>> ReadQuery(string sql)
        {
            DataTable dt = ReadTable(sql);
            List<Dictionary<string, string>> rows = new List<Dictionary<string, string>>();
            if (dt.Columns.Count == 0)
            {
                rows.Add(new Dictionary<string, string> { { "result", "Error when accessing database. " + sql } });
                return rows;
            }
            foreach (DataRow row in dt.Rows)
            {
                Dictionary<string, string> values = new Dictionary<string, string> { { "result", "ok" } };
                foreach (DataColumn column in dt.Columns)
                {
                    values[column.ColumnName] = CheckDBNull(row[column]);
                }
                rows.Add(values);
            }
            if (rows.Count == 0)
            {
                rows.Add(new Dictionary<string, string> { { "result", "no data" } });
            }
            return rows;
        }

        /// <summary>
        /// The first value the statements return as a number, such as the id from an appended
        /// "SELECT LAST_INSERT_ROWID()"; 0 when they return none.
        /// </summary>
        public static int ExecuteQuery(string sql)
        {
            int result;
            return int.TryParse(SQLiteDatabase.SqlInstance().ExecuteScalar(sql), out result) ? result : 0;
        }

        public static string CheckDBNull(object value)
        {
            return value == null || value == DBNull.Value ? "" : value.ToString();
        }
    }
}
