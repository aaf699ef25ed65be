using System.Collections.Generic;
using System.Data;

public partial class SQLiteDatabase
{
    /// <summary>
    /// The database file named by the settings' DatabasePath.
    /// </summary>
    public static string GetDbPath()
    {
        return Utils.Preferences.Settings.DatabasePath;
    }

    /// <summary>
    /// GetDataTable with the values bound as parameters, for example "@id".
    /// </summary>
    public DataTable GetDataTable(string sql, Dictionary<string, object> parameters)
    {
        lock (_locker)
        {
            this.digikamSqlCommand.Parameters.Clear();
            foreach (KeyValuePair<string, object> parameter in parameters)
            {
                this.digikamSqlCommand.Parameters.AddWithValue(parameter.Key, parameter.Value);
            }
            try
            {
                return this.GetDataTable(sql, 0);
            }
            finally
            {
                this.digikamSqlCommand.Parameters.Clear();
            }
        }
    }
}
