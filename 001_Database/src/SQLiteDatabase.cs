/*
 * Wraps one SQLite connection and one reusable command behind a lazily created shared instance.
 * SqlInstance builds the instance only when the database file exists. The constructor opens the
 * connection and, if the table DboPatternDrive is missing, runs an external helper and then feeds
 * five SQL script files to sqlite3. Every query method takes the static _locker, reopens a closed
 * connection when the config allows it, sets the shared command's text and runs it. On an error
 * most methods return an empty table, "", 0 or false and set instanceRequests to -10 instead of
 * throwing.
 */
using Calrizo;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SQLite;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;

public partial class SQLiteDatabase
{
    private string dbPath;

    private SQLiteConnection DigikambdCon;

    private SQLiteCommand digikamSqlCommand;

    /// <summary>
    /// Raised by each SqlInstance call while the file exists; query errors set it to -10.
    /// </summary>
    private static int instanceRequests;

    private int openCount;

    private static SQLiteDatabase instance;

    /// <summary>
    /// One lock for every query method, since they all share the same command object.
    /// </summary>
    public static readonly object _locker;

    [MethodImpl(MethodImplOptions.NoInlining)]
    public static bool IsDbPathValid()
    {
        MyDebug.WriteLine(String.Concat("file exits: ", SQLiteDatabase.GetDbPath()));
        return File.Exists(SQLiteDatabase.GetDbPath());
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public static bool CreateBackup()
    {
        string[] strArrays = Directory.GetFiles(Path.GetDirectoryName(SQLiteDatabase.GetDbPath()), "*backup");
        List<string> strs = new List<string>();
        string[] strArrays1 = Directory.GetFiles(Path.GetDirectoryName(SQLiteDatabase.GetDbPath()), "*.digiKam-database-backup");
        for (int i = 0; i < (int)strArrays1.Length; i++)
        {
            FileInfo fileInfo = new FileInfo(strArrays1[i]);
            // A backup made less than 30 minutes ago ends the method with false, so at most one
            // new backup is started per half hour.
            bool flag = DateTime.Now.Subtract(fileInfo.CreationTime) < new TimeSpan(0, 30, 0);
            MyDebug.WriteLine(string.Concat(new string[] { fileInfo.Name, " exists: ", Helpers.BoolToString(fileInfo.Exists), " isNewEnough: ", Helpers.BoolToString(flag) }));
            if (flag)
            {
                return false;
            }
            else
            {
                if (fileInfo.Exists)
                {
                    strs.Add(fileInfo.Name);
                }
            }
        }
        // The name is the database file name, then the time as yy-MM-dd_H-mm, then the backup
        // suffix; an existing file with that name is not copied over.
        string oFileName = string.Concat(Path.GetFileName(SQLiteDatabase.GetDbPath()), ".", DateTime.Now.ToString("yy-MM-dd_H-mm"), ".digiKam-database-backup");
        string oFilePath = Path.Combine(Path.GetDirectoryName(SQLiteDatabase.GetDbPath()), oFileName);
        bool alreadyExists = File.Exists(oFilePath);
        if (!alreadyExists)
        {
            File.Copy(SQLiteDatabase.GetDbPath(), oFilePath, true);
        }
        for (int i = 0; i < (int)strArrays1.Length; i++)
        {
            if (strArrays1[i].ToLower().StartsWith(SQLiteDatabase.GetDbPath().ToLower()) && strArrays1[i] != oFileName)
            {
                strs.Add(strArrays1[i]);
            }
        }
        // Returns true even when the copy was skipped because the file already existed.
        return true;
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public SQLiteDatabase()
    {
        this.dbPath = SQLiteDatabase.GetDbPath();
        this.DigikambdCon = new SQLiteConnection(new SQLiteConnectionStringBuilder { DataSource = this.dbPath }.ToString());
        this.digikamSqlCommand = this.DigikambdCon.CreateCommand();
        this.DigikambdCon.Open();
        // In the "Tables" schema collection, column index 2 holds the table name.
        DataTable mMasterTable = this.DigikambdCon.GetSchema("Tables");
        bool initiated = false;
        foreach (DataRow dbTable in mMasterTable.Rows)
        {
            string str = dbTable[2].ToString();
            MyDebug.WriteLine(str);
            if (str == "DboPatternDrive")
            {
                initiated = true;
                break;
            }
        }
        // A schema without DboPatternDrive counts as uninitialized, and only then do the helper
        // and scripts run.
        if (!initiated)
        {
            Process process1 = new Process();
            string path = Directory.GetCurrentDirectory();
            string workingdir = Path.Combine(path, "DB");
            path = Path.Combine(path, "DB\\getdbpath");
            // The helper gets the database's folder followed directly by its quoted file name. Its
            // first output line gives the base folder of the scripts, and "." is used when it
            // prints nothing.
            string[] strArrays = new string[] { new FileInfo(SQLiteDatabase.GetDbPath()).DirectoryName, "\"", new FileInfo(SQLiteDatabase.GetDbPath()).Name, "\"" };
            string args = string.Concat(strArrays);
            // Changing the current directory affects the whole process; afterwards it is left at
            // the DB folder under the starting directory.
            Directory.SetCurrentDirectory(MyConfig.sqlite3Dir);
            process1.StartInfo.WorkingDirectory = MyConfig.sqlite3Dir;
            process1.StartInfo.FileName = path;
            process1.StartInfo.Arguments = args;
            process1.StartInfo.RedirectStandardOutput = true;
            process1.StartInfo.UseShellExecute = false;
            process1.Start();
            string str1 = process1.StandardOutput.ReadLine();
            Directory.SetCurrentDirectory(workingdir);
            if (string.IsNullOrEmpty(str1))
            {
                str1 = ".";
            }
            // Scripts db_pv0.sql to db_pv4.sql run in that order; each run is waited on for up to
            // 10 s, and its exit code is not read.
            for (int i = 0; i < 5; i++)
            {
                string fileName = Path.Combine(str1, "DB", string.Concat("db_pv", i.ToString(), ".sql"));
                Process process = new Process();
                process.StartInfo.FileName = MyConfig.Path_cmd;
                // cmd's /c switch closes the shell when the batch file finishes; the paths are
                // quoted so that a space in them keeps each one a single argument.
                process.StartInfo.Arguments = string.Concat(new string[] { "/c ", MyConfig.Path_sqlite3_exe_batPath, " \"", SQLiteDatabase.GetDbPath(), "\" \"", fileName, "\"" });
                process.StartInfo.RedirectStandardOutput = true;
                process.StartInfo.UseShellExecute = false;
                process.StartInfo.WorkingDirectory = MyConfig.sqlite3Dir;
                process.Start();
                process.WaitForExit(10000);
                process.Close();
            }
        }
    }

    static SQLiteDatabase()
    {
        SQLiteDatabase.instanceRequests = 0;
        SQLiteDatabase.instance = null;
        SQLiteDatabase._locker = new object();
    }

    /// <summary>
    /// Lazy shared instance. While the database file exists, every call raises a counter (a query
    /// error resets it to -10). When the file is missing and no instance exists yet, it returns
    /// null.
    /// </summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public static SQLiteDatabase SqlInstance()
    {
        // The file check runs on every call, so each call hits the file system and writes a debug
        // line.
        bool flag = SQLiteDatabase.IsDbPathValid();
        if (flag)
        {
            SQLiteDatabase.instanceRequests++;
        }
        // Once created, the instance is kept and returned even if the file later disappears.
        if (flag && SQLiteDatabase.instance == null)
        {
            SQLiteDatabase.instance = new SQLiteDatabase();
        }
        return SQLiteDatabase.instance;
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    private void CheckMd5Column()
    {
        bool flag;
        try
        {
            // Reopens only a closed connection, and only when setlocation returns true; an
            // exception counts as false.
            flag = (this.DigikambdCon.State != ConnectionState.Closed ? false : MyConfig.config.setlocation("SQLiteDatabase.CreateConn"));
        }
        catch (Exception exception)
        {
            flag = false;
        }
        if (flag)
        {
            this.DigikambdCon.Open();
        }
        this.digikamSqlCommand.CommandText = "PRAGMA table_info(DboFile);";
        DataTable tbl = new DataTable();
        tbl.Load(this.digikamSqlCommand.ExecuteReader());
        bool flag1 = (
            from row in Enumerable.Cast<DataRow>(tbl.Rows)
            select row
        ).Any<DataRow>((DataRow row) => Convert.ToString(row["name"]) == "md5");
        if (!flag)
        {
            this.DigikambdCon.Close();
        }
        if (flag1)
        {
            this.digikamSqlCommand.Dispose();
        }
        this.digikamSqlCommand.Dispose();
        this.DigikambdCon.Dispose();
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public DataTable GetDataTable(string sql)
    {
        return this.GetDataTable(sql, 0);
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public DataTable GetDataTable(string sql, int cnt)
    {
        lock (_locker)
        {
            // The same open rule appears in each query method: a closed connection is reopened
            // only when MyConfig.config.setlocation returns true.
            if (this.DigikambdCon.State == ConnectionState.Closed && MyConfig.config.setlocation("SQLiteDatabase.CreateConn"))
            {
                this.DigikambdCon.Open();
            }
            this.digikamSqlCommand.CommandText = sql;
            DataTable dt = new DataTable();
            try
            {
                DataTable dataTable = new DataTable();
                using (SQLiteDataReader digikamSqlReader = this.digikamSqlCommand.ExecuteReader())
                {
                    foreach (DataRow str in digikamSqlReader.GetSchemaTable().Rows)
                    {
                        // Column names are lowercased, so callers must index rows by lowercase
                        // names.
                        string item = ((string)str[0]).ToLower();
                        // Columns are added with no type, so they default to string. Every value,
                        // numbers included, is stored as text, and NULL stays DBNull.Value.
                        dataTable.Columns.Add(item);
                    }
                    while (digikamSqlReader.Read())
                    {
                        DataRow str1 = dataTable.NewRow();
                        for (int i = 0; i < digikamSqlReader.FieldCount; i++)
                        {
                            str1[i] = digikamSqlReader.GetValue(i);
                        }
                        dataTable.Rows.Add(str1);
                    }
                }
                return dataTable;
            }
            catch (Exception exception)
            {
                // On error the caller gets an empty table with no columns, so indexing a column by
                // name fails, while looping over rows just does nothing.
                SQLiteDatabase.instanceRequests = -10;
                return dt;
            }
        }
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public int ExecuteNonQuery(string sql)
    {
        lock (_locker)
        {
            int num;
            if (this.DigikambdCon.State == ConnectionState.Closed && MyConfig.config.setlocation("SQLiteDatabase.CreateConn"))
            {
                this.DigikambdCon.Open();
            }
            this.digikamSqlCommand.CommandText = sql;
            try
            {
                num = this.digikamSqlCommand.ExecuteNonQuery();
                this.digikamSqlCommand.Cancel();
            }
            catch (Exception exc)
            {
                SQLiteDatabase.instanceRequests = -10;
                // Returning 0 on error makes callers that test for a count above 0 see false.
                return 0;
            }
            return num;
        }
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public string ExecuteScalar(string sql)
    {
        lock (_locker)
        {
            if (this.DigikambdCon.State == ConnectionState.Closed && MyConfig.config.setlocation("SQLiteDatabase.CreateConn"))
            {
                this.DigikambdCon.Open();
            }
            this.digikamSqlCommand.CommandText = sql;
            try
            {
                object obj = this.digikamSqlCommand.ExecuteScalar();
                // When the query returns no row, the scalar is null and the method falls through
                // to ""; a failure also returns "".
                if (obj != null)
                {
                    return obj.ToString();
                }
                this.digikamSqlCommand.Cancel();
            }
            catch (Exception exc)
            {
                MyDebug.WriteLine(exc.StackTrace);
                SQLiteDatabase.instanceRequests = -10;
            }
            return "";
        }
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public bool Update(string tableName, Dictionary<string, string> data, string where)
    {
        lock (_locker)
        {
            bool flag;
            if (this.DigikambdCon.State == ConnectionState.Closed && MyConfig.config.setlocation("SQLiteDatabase.CreateConn"))
            {
                this.DigikambdCon.Open();
            }
            String vals = "";
            int index = 0;
            this.digikamSqlCommand.Parameters.Clear();
            foreach (KeyValuePair<String, String> val in data)
            {
                // Values are bound as @p0, @p1 and so on in dictionary order, while column names
                // are wrapped in backticks. For example, {name, source} gives "`name` = @p0,
                // `source` = @p1". The table name and where go in as raw text.
                string paramName = "@p" + index++;
                vals += " " + Helpers.SurroundWith(val.Key, "`") + " = " + paramName + ",\n";
                this.digikamSqlCommand.Parameters.AddWithValue(paramName, val.Value);
            }
            // Cuts off the final ",\n"; data must hold at least one entry, or Substring gets a
            // negative length.
            vals = vals.Substring(0, vals.Length - 2);
            // An empty where clause updates every row of the table.
            if (where != string.Empty)
            {
                this.digikamSqlCommand.CommandText = String.Format("UPDATE {0} SET {1} WHERE {2};", tableName, vals, where);
            }
            else
            {
                this.digikamSqlCommand.CommandText = String.Format("UPDATE {0} SET {1};", tableName, vals);
            }
            try
            {
                flag = this.digikamSqlCommand.ExecuteNonQuery() <= 0 ? false : true;
                this.digikamSqlCommand.Cancel();
            }
            catch (Exception exc)
            {
                SQLiteDatabase.instanceRequests = -10;
                return false;
            }
            finally
            {
                // Clearing in finally keeps parameters from leaking into the next statement on the
                // shared command.
                this.digikamSqlCommand.Parameters.Clear();
            }
            return flag;
        }
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public bool Delete(string tableName, string where)
    {
        lock (_locker)
        {
            bool flag;
            if (this.DigikambdCon.State == ConnectionState.Closed && MyConfig.config.setlocation("SQLiteDatabase.CreateConn"))
            {
                this.DigikambdCon.Open();
            }
            if (where != string.Empty)
            {
                // where is inserted as raw SQL, and an empty string deletes every row.
                this.digikamSqlCommand.CommandText = String.Format("DELETE FROM {0} WHERE {1};", tableName, where);
            }
            else
            {
                this.digikamSqlCommand.CommandText = String.Format("DELETE FROM {0};", tableName);
            }
            try
            {
                flag = this.digikamSqlCommand.ExecuteNonQuery() <= 0 ? false : true;
                this.digikamSqlCommand.Cancel();
            }
            catch (Exception exc)
            {
                SQLiteDatabase.instanceRequests = -10;
                return false;
            }
            return flag;
        }
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public bool Insert(string tableName, Dictionary<string, string> data)
    {
        bool flag;
        lock (_locker)
        {
            if (this.DigikambdCon.State == ConnectionState.Closed && MyConfig.config.setlocation("SQLiteDatabase.CreateConn"))
            {
                this.DigikambdCon.Open();
            }
            string keys = "";
            string vals = "";
            int index = 0;
            this.digikamSqlCommand.Parameters.Clear();
            foreach (KeyValuePair<string, string> val in data)
            {
                string paramName = "@p" + index++;
                // Column names go in unquoted. For example, {hashHdd, subPath} on t gives "INSERT
                // INTO t(hashHdd, subPath) VALUES(@p0, @p1);".
                keys = keys + val.Key + ", ";
                vals = vals + paramName + ", ";
                this.digikamSqlCommand.Parameters.AddWithValue(paramName, val.Value);
            }
            keys = keys.Substring(0, keys.Length - 2);
            vals = vals.Substring(0, vals.Length - 2);
            this.digikamSqlCommand.CommandText = String.Format("INSERT INTO {0}({1}) VALUES({2});", tableName, keys, vals);
            // The logged text shows the parameter names, not the values.
            MyDebug.WriteLine(this.digikamSqlCommand.CommandText);
            try
            {
                flag = this.digikamSqlCommand.ExecuteNonQuery() <= 0 ? false : true;
                this.digikamSqlCommand.Cancel();
            }
            catch (Exception exc)
            {
                SQLiteDatabase.instanceRequests = -10;
                return false;
            }
            finally
            {
                this.digikamSqlCommand.Parameters.Clear();
            }
        }
        return flag;
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public bool ClearDB()
    {
        lock (_locker)
        {
            if (this.DigikambdCon.State == ConnectionState.Closed && MyConfig.config.setlocation("SQLiteDatabase.CreateConn"))
            {
                this.DigikambdCon.Open();
            }
            DataTable tables = new DataTable();
            // A separate command is used so the shared command's text and parameters stay
            // untouched.
            using (SQLiteCommand cmd = new SQLiteCommand("SELECT name FROM sqlite_master WHERE type='table' ORDER BY name;", this.DigikambdCon))
            {
                tables.Load(cmd.ExecuteReader());
            }
            foreach (DataRow row in tables.Rows)
            {
                string name = row[0].ToString();
                // StartsWith here is case-sensitive, so tables starting with "Dbo", such as
                // DboFile, are not cleared.
                if (name.StartsWith("dbo"))
                {
                    // ClearTable takes _locker again; C# locks are reentrant on the same thread,
                    // so this does not deadlock.
                    this.ClearTable(name);
                }
            }
            // Returns true whatever the individual clears returned.
            return true;
        }
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public bool ClearTable(string table)
    {
        bool flag;
        lock (_locker)
        {
            if (this.DigikambdCon.State == ConnectionState.Closed && MyConfig.config.setlocation("SQLiteDatabase.CreateConn"))
            {
                this.DigikambdCon.Open();
            }
            // Backticks in the name are doubled so it stays one quoted identifier.
            this.digikamSqlCommand.CommandText = String.Format("DELETE FROM `{0}`;", table.Replace("`", "``"));
            // There is no try block here, so an SQL error reaches the caller instead of turning
            // into false.
            flag = this.digikamSqlCommand.ExecuteNonQuery() <= 0 ? false : true;
        }
        return flag;
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public bool CleanupDB()
    {
        bool flag;
        lock (_locker)
        {
            MyDebug.WriteLine("DB.CleanupDB");
            if (this.DigikambdCon.State == ConnectionState.Closed && MyConfig.config.setlocation("SQLiteDatabase.CreateConn"))
            {
                this.DigikambdCon.Open();
            }
            // VACUUM rebuilds the database file, reclaiming the space left by deleted rows.
            this.digikamSqlCommand.CommandText = "VACUUM;";
            try
            {
                flag = this.digikamSqlCommand.ExecuteNonQuery() <= 0 ? false : true;
                this.digikamSqlCommand.Cancel();
            }
            catch (Exception exc)
            {
                SQLiteDatabase.instanceRequests = -10;
                return false;
            }
        }
        return flag;
    }
}
