/*
 * Represents one dbo_person row: a named person tied to an external source and that source's id,
 * plus an image path. Rows are found by source with source_id, by person_id, or in bulk for a list
 * of source_ids. Save inserts when person_id is not set yet and updates otherwise, and after an
 * insert it stores the new rowid in person_id. The two GUI properties choose an icon and an image
 * link from the provider currently held in Helpers.SelProvider.
 */
using Calrizo;
using System;
using System.Collections.Generic;
using System.Data;
using System.Runtime.CompilerServices;

namespace Database
{
    public class DboPerson
    {
        public int person_id;

        public string source;

        public string source_id;

        public string name;

        public string imagePath;

        /// <summary>
        /// NULLTV, TPDB and any provider starting with "Stash-" get the second icon, and every
        /// other provider gets the first. SelProvider must not be null, because StartsWith is
        /// called on it.
        /// </summary>
        public string GUI_imagePath
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                if (!(Helpers.SelProvider == "NULLTV") && !(Helpers.SelProvider == "TPDB") &&
                    !Helpers.SelProvider.StartsWith("Stash-"))
                {
                    return "/DigiKamMetaWatermark;component/Resources/img/theMovieDatabase.png";
                }
                return "/DigiKamMetaWatermark;component/Resources/img/theporndb.png";
            }
        }

        public string GUI_link
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                // For those same providers imagePath is already a full link. For any other
                // provider it is a relative path appended to a fixed image-host prefix.
                if (Helpers.SelProvider == "NULLTV" || Helpers.SelProvider == "TPDB" ||
                    Helpers.SelProvider.StartsWith("Stash-"))
                {
                    return this.imagePath;
                }
                return "https://image.tmdb.org/t/p/w276" + this.imagePath;
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public DboPerson()
        {
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public DboPerson(string _source, string _source_id)
        {
            // Single quotes are doubled because both values sit inside single-quoted SQL literals.
            string str = "SELECT person_id FROM dbo_person WHERE `source` = '" + _source?.Replace("'", "''") + "' AND `source_id` = '" + _source_id?.Replace("'", "''") + "';";
            DataTable dataTable = SQLiteDatabase.SqlInstance().GetDataTable(str, 0);
            // Only person_id is filled here and the other fields stay null. With no match
            // person_id stays 0, which Save treats as a new person.
            foreach (DataRow current in dataTable.Rows)
            {
                this.person_id = Convert.ToInt32(current[0]);
                break;
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static List<DboPerson> GetDboPersonList(string _source, List<string> _source_ids)
        {
            string str = "";
            // Builds a comma-separated list of escaped ids, each wrapped by Helpers.SurroundWith
            // in single quotes, for the IN clause; two ids a and b become 'a', 'b'.
            foreach (string str1 in _source_ids)
            {
                str = string.Concat(str, (str == "" ? "" : ", "), Helpers.SurroundWith(str1?.Replace("'", "''"), "'"));
            }
            // An empty id list returns an empty result without querying, since IN () would not be
            // valid SQL.
            if (str == "")
            {
                return new List<DboPerson>();
            }
            string str2 = "SELECT * FROM dbo_person " + $"WHERE `source` = '{_source?.Replace("'", "''")}' " + $"AND `source_id` in ({str});";
            DataTable dataTable = SQLiteDatabase.SqlInstance().GetDataTable(str2, 0);
            List<DboPerson> dboPersons = new List<DboPerson>();
            foreach (DataRow current in dataTable.Rows)
            {
                // Each row goes through the DataRow constructor, which expects all five columns to
                // be present.
                dboPersons.Add(new DboPerson(current));
            }
            return dboPersons;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public DboPerson(DataRow row)
        {
            // DBNull.ToString() returns an empty string, so NULL text columns become "" here
            // rather than null.
            this.person_id = Convert.ToInt32(row["person_id"]);
            this.source = row["source"].ToString();
            this.source_id = row["source_id"].ToString();
            this.name = row["name"].ToString();
            this.imagePath = row["imagePath"].ToString();
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public DboPerson(int _person_id)
        {
            // person_id is an int, so it is placed in the SQL without quotes.
            string str = "SELECT * FROM dbo_person " + $"WHERE `person_id` = {_person_id};";
            DataTable dataTable = SQLiteDatabase.SqlInstance().GetDataTable(str, 0);
            foreach (DataRow current in dataTable.Rows)
            {
                this.person_id = Convert.ToInt32(current["person_id"]);
                this.source = current["source"].ToString();
                this.source_id = current["source_id"].ToString();
                this.name = current["name"].ToString();
                this.imagePath = current["imagePath"].ToString();
                // Only the first row is copied; with no match every field keeps its default.
                break;
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public override string ToString()
        {
            return $"(Person '{this.name}' (id = {this.person_id}) from source: {this.source}, source_id: {this.source_id})";
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public bool Delete()
        {
            // True when at least one row was deleted; an error also yields false through the 0
            // that ExecuteNonQuery returns.
            bool flag = SQLiteDatabase.SqlInstance().ExecuteNonQuery($"DELETE FROM `dbo_person` WHERE `person_id`=\"{this.person_id}\";") > 0;
            return flag;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public int Save()
        {
            int num;
            Dictionary<string, string> strs = new Dictionary<string, string>()
            {
                { "source", this.source },
                { "source_id", this.source_id },
                { "name", this.name },
                { "imagePath", this.imagePath }
            };
            // A person_id of 0 or below marks a person that has never been saved.
            if (this.person_id <= 0)
            {
                SQLiteDatabase sqLiteDatabase = SQLiteDatabase.SqlInstance();
                num = (sqLiteDatabase.Insert("dbo_person", strs) ? 1 : 0);
                bool flag = num > 0;
                if (flag)
                {
                    // last_insert_rowid() is read from the same shared connection right after the
                    // insert, which gives the id of the new row.
                    this.person_id = int.Parse(sqLiteDatabase.ExecuteScalar("SELECT last_insert_rowid()"));
                }
            }
            else
            {
                // Returns 1 or 0 for success or failure, not a count of rows.
                num = (SQLiteDatabase.SqlInstance().Update("dbo_person", strs, $"`person_id` = {this.person_id};") ? 1 : 0);
            }
            return num;
        }
    }
}
