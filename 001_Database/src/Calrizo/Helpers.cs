using System;
using System.Windows.Threading;

namespace Calrizo
{
    public static class Helpers
    {
        /// <summary>
        /// The metadata provider selected in the GUI, such as "TheMovieDb" or "TPDB".
        /// </summary>
        public static string SelProvider = "";

        private static Dispatcher appDispatcher;

        /// <summary>
        /// The dispatcher of the application's UI thread. The GUI's App sets it at start; unset, it
        /// is the dispatcher of the thread that first reads it.
        /// </summary>
        public static Dispatcher AppDispatcher
        {
            get { return appDispatcher ?? (appDispatcher = Dispatcher.CurrentDispatcher); }
            set { appDispatcher = value; }
        }

        public static string BoolToString(bool value)
        {
            return value ? "True" : "False";
        }

        public static string SurroundWith(string text, string with)
        {
            return with + text + with;
        }

        /// <summary>
        /// The same moment with seconds and fractions cut off.
        /// </summary>
        public static DateTime zeroSec(DateTime dateTime)
        {
            return new DateTime(dateTime.Year, dateTime.Month, dateTime.Day, dateTime.Hour, dateTime.Minute, 0, dateTime.Kind);
        }

        /// <summary>
        /// The column a search condition names. The search topics carry the column names of the
        /// archive query, so the name is the column.
        /// </summary>
        public static string GetLabelByName(string name)
        {
            return name;
        }
    }
}
