/*
 * Holds one row of the Client table: address fields, pre and post commands with their pauses, and
 * a comma list of user ids. An instance is filled by LoadFromRow, from a DataRow or from a lookup
 * by client_id. Save writes it back by finding an existing row through mac and then ip, or by
 * inserting a new one. The flags integer uses the same decimal-digit scheme as DboArchive, and the
 * GUI_ properties turn the state into Visibility values and an id list for binding.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Windows;

namespace Database
{
    public class DboClient
    {
        public int client_id;
        public string name;
        public string ip;
        public string mac;
        public string description;
        public int flags;
        public string userIds;
        /// <summary>
        /// Set to true only by LoadFromRow. GUI_isAlreadyAdded shows Visible for it and Collapsed
        /// for a client built with the empty constructor.
        /// </summary>
        public bool isAlreadyAdded = false;
        /// <summary>
        /// IsHsUpnpPlayer is digit index 1 of flags, the second digit from the right, not a bit
        /// value.
        /// </summary>
        public enum FLAG
        {
            IsHsUpnpPlayer = 1,
        };
        public string commandPre;
        public int commandPrePause;
        public string commandPost;
        public int commandPostPause;

        public Visibility GUI_isAlreadyAdded
        {
            get
            {
                if (isAlreadyAdded)
                {
                    return Visibility.Visible;
                }
                else
                {
                    return Visibility.Collapsed;
                }
            }
        }
        public string GUI_name
        {
            get
            {
                return name;
            }
        }
        /// <summary>
        /// Both command fields are hidden when digit 1 of flags is '1'. They are shown otherwise,
        /// including when flags has fewer than two digits.
        /// </summary>
        public Visibility GUI_showCommandPre
        {
            get
            {
                return GetFlag(DboClient.FLAG.IsHsUpnpPlayer) ? Visibility.Collapsed : Visibility.Visible;
            }
        }
        public Visibility GUI_showCommandPost
        {
            get
            {
                return GetFlag(DboClient.FLAG.IsHsUpnpPlayer) ? Visibility.Collapsed : Visibility.Visible;
            }
        }
        /// <summary>
        /// Splits userIds on commas and parses each piece, so "3,7" gives 3 and 7, and null gives
        /// an empty list. An empty piece, as in "3,,7", or a non-numeric one makes Convert.ToInt32
        /// throw from the getter.
        /// </summary>
        public List<int> GUI_userIds
        {
            get
            {
                List<int> list = new List<int>();
                if (null != userIds)
                {
                    string[] strIds = this.userIds.Split(',');

                    foreach (string str in strIds)
                    {
                        list.Add(Convert.ToInt32(str));
                    }
                }
                return list;
            }
        }

        public DboClient()
        {
        }

        public DboClient(System.Data.DataRow row)
        {
            LoadFromRow(row);
        }

        /// <summary>
        /// Loads the first row with this client_id. On a null table or no row, the fields keep
        /// their defaults and isAlreadyAdded stays false.
        /// </summary>
        public DboClient(int _client_id)
        {
            string sqlStr = "SELECT * FROM Client" +
                " WHERE client_id = '" + _client_id + "'";

            System.Data.DataTable dt = SQL_Core.ReadTable(sqlStr);
            if (dt == null)
            {
                return;
            }

            foreach (System.Data.DataRow row in dt.Rows)
            {
                LoadFromRow(row);
                break;
            }
        }

        /// <summary>
        /// Text columns pass through SQL_Core.CheckDBNull, while flags and the pause columns go
        /// through Convert.ToInt32, which throws on a database NULL. NormalizeUserIds runs right
        /// after userIds is read, so a loaded empty or null-spelled value becomes null before
        /// GUI_userIds parses it.
        /// </summary>
        private void LoadFromRow(System.Data.DataRow row)
        {
            this.client_id = Convert.ToInt32(row["client_id"]);
            this.name = SQL_Core.CheckDBNull(row["name"]);
            this.ip = SQL_Core.CheckDBNull(row["ip"]);
            this.mac = SQL_Core.CheckDBNull(row["mac"]);
            this.description = SQL_Core.CheckDBNull(row["description"]);
            this.flags = Convert.ToInt32(row["flags"]);
            this.userIds = SQL_Core.CheckDBNull(row["userId"]);
            NormalizeUserIds();
            this.isAlreadyAdded = true;
            this.commandPre = Convert.ToString(row["commandPre"]);
            this.commandPrePause = Convert.ToInt32(row["commandPrePause"]);
            this.commandPost = Convert.ToString(row["commandPost"]);
            this.commandPostPause = Convert.ToInt32(row["commandPostPause"]);
        }

        /// <summary>
        /// Uses the same digit scheme as DboArchive.GetFlag. For example, flags 10 reads "10", and
        /// IsHsUpnpPlayer (1) takes split[0], '1', so the result is true. Flags 1 has only index 0,
        /// so position 1 is out of range and the result is false.
        /// </summary>
        public bool GetFlag(FLAG _flag)
        {
            try
            {
                bool value = false;

                char[] split = flags.ToString().ToCharArray();

                if ((int)_flag <= split.GetUpperBound(0))
                {
                    char _char = split[split.Length - 1 - (int)_flag];

                    if (_char == '1')
                    {
                        value = true;
                    }
                    else if (_char == '0')
                    {
                        value = false;
                    }
                }

                return value;
            }
            catch (System.Exception exc)
            {
                throw new System.ApplicationException("DboClient.GetFlag failed. " + exc.Message, exc);
            }
        }

        /// <summary>
        /// Same left-padding and parse-back as DboArchive.SetFlag; the leading zeros dropped when
        /// the value is stored are unset flags only.
        /// </summary>
        public void SetFlag(FLAG _flag, bool _bool)
        {
            try
            {
                string flagString = this.flags.ToString();

                // For example, flags 0 with IsHsUpnpPlayer: "0" has length 1 and iDiff is 0, so
                // the string becomes "00". Index 0 is then set to '1', and flags becomes 10.
                if (flagString.Length <= (int)_flag)
                {
                    System.Text.StringBuilder chars = new StringBuilder();
                    int iDiff = (int)_flag - flagString.Length;
                    for (int n = 1; n <= iDiff; ++n)
                    {
                        chars.Append("0");
                    }
                    chars.Append("0" + flagString);
                    flagString = chars.ToString();
                }

                char[] split = flagString.ToCharArray();

                if (_bool)
                {
                    split[split.Length - 1 - (int)_flag] = '1';
                }
                else
                {
                    split[split.Length - 1 - (int)_flag] = '0';
                }

                this.flags = Convert.ToInt32(new string(split));
            }
            catch (System.Exception exc)
            {
                throw new System.ApplicationException("DboClient.SetFlag failed. " + exc.Message, exc);
            }
        }

        /// <summary>
        /// Turns an empty string and the three spellings of null text into a real null. Any other
        /// value, including one with spaces, is kept as it is.
        /// </summary>
        private void NormalizeUserIds()
        {
            this.userIds = this.userIds == "" || this.userIds == "null" || this.userIds == "Null" || this.userIds == "NULL" ? null : this.userIds;
        }

        /// <summary>
        /// Deletes the client's row by client_id and returns whether a row was deleted.
        /// </summary>
        public bool Delete()
        {
            // RETURNING makes the DELETE yield one row per removed client, so Rows.Count counts
            // deletions. The id is bound as the @id parameter.
            return SQLiteDatabase.SqlInstance().GetDataTable("DELETE FROM Client WHERE client_id = @id RETURNING client_id;", new Dictionary<string, object> { { "@id", this.client_id } }).Rows.Count > 0;
        }

        private static string SqlEscape(string value)
        {
            return value == null ? null : value.Replace("'", "''");
        }

        /// <summary>
        /// Finds an existing client by MAC address, then by IP if the MAC gives no match, and
        /// updates it. If neither matches, it inserts a new client. Without a MAC only the IP is
        /// looked up.
        /// </summary>
        public int Save()
        {
            try
            {
                // Runs first, so userIds is null rather than empty or null text when the statement
                // is built. SqlEscape passes the null on, and the literal is written as ''.
                NormalizeUserIds();

                int client_id = 0;
                Dictionary<String, String> read = null;
                string sqlString = "SELECT * FROM Client" +
                    " WHERE mac = '" + SqlEscape(this.mac) + "'";

                List<Dictionary<String, String>> strings;
                int returnValue;

                // The mac lookup runs only for a non-empty mac; otherwise read stays null and the
                // ip lookup below runs.
                if (this.mac != null && this.mac != "")
                {
                    strings = SQL_Core.ReadQuery(sqlString);

                    if (strings != null)
                    {
                        read = strings[0];
                    }
                }

                    // Falls back to ip when the mac lookup was skipped, returned null, or reported
                    // no data or a database error.
                    if (read == null || read["result"] == "no data" || read["result"].StartsWith("Error when accessing database."))
                    {
                        sqlString = "SELECT * FROM Client WHERE ip = '" + SqlEscape(this.ip) + "'";

                        strings = SQL_Core.ReadQuery(sqlString);

                        if (strings != null)
                        {
                            read = strings[0];
                        }
                    }

                if (read == null || read["result"] == "no data" || read["result"].StartsWith("Error when accessing database."))
                {
                    // An insert writes hsScene as '0', a column the update leaves untouched, and
                    // takes the new client_id from the LAST_INSERT_ROWID result.
                    client_id = returnValue = SQL_Core.ExecuteQuery("INSERT INTO Client (name, ip, mac, description, hsScene, userId, commandPre, commandPrePause, commandPost, commandPostPause, flags) " +
                            " VALUES ('" + SqlEscape(this.name) + "', '" + SqlEscape(this.ip) + "', '" + SqlEscape(this.mac) + "', '" + SqlEscape(this.description) + "', '0', '" + SqlEscape(this.userIds) + "', '" + SqlEscape(this.commandPre) + "', '" + this.commandPrePause + "', '" + SqlEscape(this.commandPost) + "', '" + this.commandPostPause + "', '" + this.flags + "'); SELECT LAST_INSERT_ROWID()");
                }
                else
                {
                    // The matched row's id is used, so the update targets the row found by mac or
                    // ip rather than this object's own client_id.
                    client_id = Convert.ToInt32(read["client_id"]);
                    returnValue = SQL_Core.ExecuteQuery("UPDATE Client SET name = '" + SqlEscape(this.name) + "', ip = '" + SqlEscape(this.ip) + "', mac = '" + SqlEscape(this.mac) + "', description = '" + SqlEscape(this.description) + "', userId = '" + SqlEscape(this.userIds) + "', commandPre = '" + SqlEscape(this.commandPre) + "', commandPrePause = '" + this.commandPrePause + "', commandPost = '" + SqlEscape(this.commandPost) + "', commandPostPause = '" + this.commandPostPause + "', flags = '" + this.flags + "' WHERE client_id = '" + read["client_id"] + "'");
                }

                // Both paths set client_id: the update from the found row, the insert from
                // LAST_INSERT_ROWID.
                if (client_id != 0 && client_id != this.client_id)
                    this.client_id = client_id;

                return this.client_id;
            }
            catch (System.Exception systemException)
            {
                throw new System.ApplicationException("DboClient.Save failed. " + systemException.Message, systemException);
            }
        }
    }
}
