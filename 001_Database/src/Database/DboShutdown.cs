/*
 * Keeps a weekly shutdown schedule, one time string per weekday, in the single row of
 * dbo_shutdown, and drives a delayed power-off. The constructor loads that row; if the table is
 * empty, it sets every day to "00:00" and saves. GetUpcommingDatetime turns the schedule into the
 * next moment due. TryShutdownNow starts a background thread that waits, sends power-off commands
 * through HDCmd and finally asks the UI dispatcher to quit the app. lastTryShutdown and
 * tryShutdownIsActive are static, so every instance shares them.
 */
using Calrizo;
using System;
using System.Collections.Generic;
using System.Data;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Windows.Threading;
using static Calrizo.Helpers;

namespace Database
{
    public class DboShutdown
    {
        /// <summary>
        /// Time of the last TryShutdownNow call, truncated to the minute; DateTime.MinValue until
        /// the first call.
        /// </summary>
        private static DateTime lastTryShutdown;

        private static bool tryShutdownIsActive;

        /// <summary>
        /// Each day field holds an "HH:mm" time, or "" or null for a day without a time.
        /// </summary>
        public string monday;

        public string tuesday;

        public string wednesday;

        public string thursday;

        public string friday;

        public string saturday;

        public string sunday;

        public static bool TryShutdownIsActive
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                return DboShutdown.tryShutdownIsActive;
            }
            [MethodImpl(MethodImplOptions.NoInlining)]
            set
            {
                DboShutdown.tryShutdownIsActive = value;
            }
        }

        /// <summary>
        /// Records the current time truncated to the minute, marks a shutdown attempt as active and,
        /// when CanShutdown allows it, runs the shutdown sequence on a background thread.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void TryShutdownNow()
        {
            MyDebug.WriteLine("DboShutdown.TryShutdownNow");
            DboShutdown.lastTryShutdown = Helpers.zeroSec(DateTime.Now);
            DboShutdown.TryShutdownIsActive = true;
            if (DboShutdown.CanShutdown())
            {
                new Thread(DboShutdown.RunShutdownSequence) { IsBackground = true }.Start();
            }
        }

        /// <summary>
        /// Scans the days from today up to the same weekday next week for the first set time that
        /// is still ahead: today's if it has not passed, else the next day with a time, else today's
        /// time next week. For example, if today is Wednesday (3), wednesday is "" and thursday is
        /// "22:00", then i is 4 and the result is tomorrow at 22:00. A day without a time ("" or
        /// NULL) is skipped. With no day set, the result is now plus one day.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public DateTime GetUpcommingDatetime()
        {
            string str;
            // The list is ordered like DayOfWeek, with Sunday as 0, so a DayOfWeek value indexes
            // straight into it.
            List<string> days = new List<string> { "sunday", "monday", "tuesday", "wednesday", "thursday", "friday", "saturday" };
            for (int i = (int)DateTime.Now.DayOfWeek; true; i++)
            {
                str = null;
                // Reflection reads the public field whose name matches the day, so the field names
                // must stay exactly as spelled in the list.
                str = this.GetType().GetField(days[i % 7]).GetValue(this) as string;
                if (!string.IsNullOrEmpty(str))
                {
                    if (str != "")
                    {
                        // i minus today's index is the number of days ahead; on a Tuesday (2), i =
                        // 9 gives 7, so the same weekday next week.
                        DateTime dateTime = DateTime.Now.AddDays((double)(i - (int)DateTime.Now.DayOfWeek));
                        // A set time must contain a colon, since the hour and minute are taken
                        // from the two sides of it.
                        string[] strArrays = str.Split(new char[] { ':' });
                        str = string.Format("{0:0000}-{1:00}-{2:00} {3}:{4}:00", new object[] { dateTime.Year, dateTime.Month, dateTime.Day, strArrays[0], strArrays[1] });
                        dateTime = DateTime.Parse(str);
                        if (dateTime > DateTime.Now)
                        {
                            return dateTime;
                        }
                    }
                }
                else if (i >= (int)DateTime.Now.DayOfWeek + 7)
                {
                    break;
                }
            }
            return DateTime.Now.AddDays(1);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public DboShutdown()
        {
            // Only the first row is used; Save keeps the table at one row.
            DataTable dataTable = SQLiteDatabase.SqlInstance().GetDataTable("SELECT * FROM `dbo_shutdown`;", 0);
            bool found = false;
            foreach (DataRow current in dataTable.Rows)
            {
                found = true;
                // The as-cast turns a NULL column (DBNull) into null.
                this.monday = current["monday"] as string;
                this.tuesday = current["tuesday"] as string;
                this.wednesday = current["wednesday"] as string;
                this.thursday = current["thursday"] as string;
                this.friday = current["friday"] as string;
                this.saturday = current["saturday"] as string;
                this.sunday = current["sunday"] as string;
                break;
            }
            if (!found)
            {
                MyDebug.WriteLine("dbo_shutdown is empty=>newRow");
                this.sunday = "00:00";
                this.monday = "00:00";
                this.tuesday = "00:00";
                this.wednesday = "00:00";
                this.thursday = "00:00";
                this.friday = "00:00";
                this.saturday = "00:00";
                MyDebug.WriteLine("row values default now");
                // Saving the defaults at once means the next load finds a row.
                this.Save();
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private static void RunShutdownSequence()
        {
            MyDebug.WriteLine("DboShutdown.s");
            // Waits 60 s before the power-off command, 20 s before the forced one and 30 s more
            // before the UI step, 110 s in total.
            Thread.Sleep(60000);
            HDCmd.PwrOffCmd();

            Thread.Sleep(20000);
            HDCmd.ForcePwrOffCmd();

            Thread.Sleep(30000);
            // The quit runs on the UI dispatcher at ContextIdle priority, after pending UI work.
            // The forced power-off is sent once more whether or not goShutdown is set.
            AppDispatcher.BeginInvoke(DispatcherPriority.ContextIdle, new ThreadStart(() =>
            {
                if (HDCmd.goShutdown)
                {
                    App.NoMsgBox = true;
                    App.AppQuit();
                }
                HDCmd.ForcePwrOffCmd();
            }));
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public bool Save()
        {
            // Every old row is removed before the insert, so after a successful insert the table
            // holds exactly one row.
            bool flag = SQLiteDatabase.SqlInstance().ExecuteNonQuery("DELETE FROM `dbo_shutdown`;") > 0;
            Dictionary<string, string> strs = new Dictionary<string, string>()
            {
                { "sunday", this.sunday },
                { "monday", this.monday },
                { "tuesday", this.tuesday },
                { "wednesday", this.wednesday },
                { "thursday", this.thursday },
                { "friday", this.friday },
                { "saturday", this.saturday }
            };
            return SQLiteDatabase.SqlInstance().Insert("dbo_shutdown", strs);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private static bool CanShutdown()
        {
            // When goShutdown is false the shutdown may proceed at once; otherwise
            // HDCmd.TryShutdown(1000) decides.
            return (!HDCmd.goShutdown ? true : HDCmd.TryShutdown(1000));
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        static DboShutdown()
        {
            DboShutdown.lastTryShutdown = DateTime.MinValue;
            DboShutdown.tryShutdownIsActive = false;
        }
    }
}
