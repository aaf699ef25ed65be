/*
 * Maps one row of dbo_directory, keyed by hashHdd together with subPath, to an object a WPF view
 * can bind to. The loading constructor copies the first matching row. Save inserts the fields as a
 * new row, and Delete removes rows matching both keys and then vacuums the database. Two bitmaps
 * built once in the static constructor are shared by all instances, and GUI_flagDoOnlineMatching
 * picks one of them from the doOnlineMatching flag.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Runtime.CompilerServices;
using System.Windows.Media.Imaging;

namespace Database
{
    public class DboDirectory
    {
        public string Gui_Title { get; set; }

        public string Gui_Subtitle { get; set; }

        public string hashHdd;

        public string subPath;

        public bool doOnlineMatching;

        public static BitmapImage flagDoNot;

        public static BitmapImage flagDoMatch;

        /// <summary>
        /// Hands back one of the two shared images rather than creating a new image for each row.
        /// </summary>
        public BitmapImage GUI_flagDoOnlineMatching
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                if (!this.doOnlineMatching)
                {
                    return DboDirectory.flagDoNot;
                }
                return DboDirectory.flagDoMatch;
            }
        }
        [MethodImpl(MethodImplOptions.NoInlining)]
        public DboDirectory()
        {
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public DboDirectory(string _hashHdd, string _subPath)
        {
            // Each double quote is doubled so a quote inside a key cannot end the SQL string
            // literal; a null key becomes an empty literal.
            string str = $"SELECT * FROM `dbo_directory` WHERE `hashHdd` = \"{_hashHdd?.Replace("\"", "\"\"")}\" AND `subPath` = \"{_subPath?.Replace("\"", "\"\"")}\";";
            DataTable dataTable = SQLiteDatabase.SqlInstance().GetDataTable(str, 0);
            foreach (DataRow current in dataTable.Rows)
            {
                // A NULL column leaves its field at the default, null or false.
                if (current["hashHdd"] != DBNull.Value)
                {
                    this.hashHdd = (string)current["hashHdd"];
                }
                if (current["subPath"] != DBNull.Value)
                {
                    this.subPath = (string)current["subPath"];
                }
                if (current["doOnlineMatching"] != DBNull.Value)
                {
                    this.doOnlineMatching = Convert.ToBoolean(current["doOnlineMatching"]);
                }
                // Only the first matching row is read; if nothing matches, every field keeps its
                // default.
                break;
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public bool Save()
        {
            // The flag is written as the text "True" or "False", which Convert.ToBoolean in the
            // loading constructor reads back.
            Dictionary<string, string> strs = new Dictionary<string, string>()
            {
                { "hashHdd", this.hashHdd },
                { "subPath", this.subPath },
                { "doOnlineMatching", (this.doOnlineMatching ? "True" : "False") }
            };
            // Save always inserts and never updates an existing row with the same keys.
            bool flag = SQLiteDatabase.SqlInstance().Insert("dbo_directory", strs);
            return flag;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public bool Delete()
        {
            string str = $"DELETE FROM `dbo_directory` WHERE `hashHdd`=\"{this.hashHdd?.Replace("\"", "\"\"")}\" AND `subPath`=\"{this.subPath?.Replace("\"", "\"\"")}\";";
            bool flag = SQLiteDatabase.SqlInstance().ExecuteNonQuery(str) > 0;
            // VACUUM runs even when nothing was deleted; the return value reflects only the
            // DELETE.
            SQLiteDatabase.SqlInstance().CleanupDB();
            return flag;
        }
        [MethodImpl(MethodImplOptions.NoInlining)]
        static DboDirectory()
        {
            // Built once per process; every instance returns these same two objects.
            DboDirectory.flagDoNot = new BitmapImage(new Uri("/Resources/img/flags.do-not-match.png", UriKind.Relative));
            DboDirectory.flagDoMatch = new BitmapImage(new Uri("/Resources/img/flags.do-match.png", UriKind.Relative));
        }
    }
}
