/*
 * Holds one row of the User table in public fields. The id constructor fetches that row through
 * the shared SQLiteDatabase instance with a parameterised query and copies the first match,
 * converting each column. The parameterless constructor leaves every field at its default.
 */
using System;
using System.Collections.Generic;
using System.Data;

namespace Database
{
  public class DboUser
  {
    public int user_id;
    public string userName;
    public string password;
    public DateTime birthday;
    public int fskLimit;
    public bool fskLimitByAge;
    public string searchLimit;
    public int timeLimit;
    public DateTime timeRangeStart;
    public DateTime timeRangeEnd;
    public bool ignoreSeachNames;
    public string searchNames;
    public bool ignoreDeviceNames;
    public string deviceNames;
    public string webConfig;

    /// <summary>
    /// Not read from the table; the loading constructor leaves it false.
    /// </summary>
    public bool GUI_isSelected { get; set; }

    public DboUser()
    {
    }

    /// <summary>
    /// Loads the User row with this user_id. If no row matches, the object keeps its defaults.
    /// </summary>
    public DboUser(int _user_id)
    {
      DataTable dt = SQLiteDatabase.SqlInstance().GetDataTable("SELECT * FROM User WHERE user_id = @id;", new Dictionary<string, object> { { "@id", _user_id } });
      foreach (DataRow row in dt.Rows)
      {
        user_id = Convert.ToInt32(row["user_id"]);
        userName = Convert.ToString(row["userName"]);
        password = Convert.ToString(row["password"]);
        birthday = Convert.ToDateTime(row["birthday"]);
        fskLimit = Convert.ToInt32(row["fskLimit"]);
        // Convert.ToBoolean treats a stored integer as true when it is nonzero; a text value must
        // be "True" or "False", so "1" as text throws.
        fskLimitByAge = Convert.ToBoolean(row["fskLimitByAge"]);
        searchLimit = Convert.ToString(row["searchLimit"]);
        timeLimit = Convert.ToInt32(row["timeLimit"]);
        timeRangeStart = Convert.ToDateTime(row["timeRangeStart"]);
        timeRangeEnd = Convert.ToDateTime(row["timeRangeEnd"]);
        ignoreSeachNames = Convert.ToBoolean(row["ignoreSeachNames"]);
        searchNames = Convert.ToString(row["searchNames"]);
        ignoreDeviceNames = Convert.ToBoolean(row["ignoreDeviceNames"]);
        deviceNames = Convert.ToString(row["deviceNames"]);
        webConfig = Convert.ToString(row["webConfig"]);
        // Only the first matching row is used.
        break;
      }
    }
  }
}
