using System.Globalization;
using System.Threading;

namespace TORBENIX.AppLogic
{
    /// <summary>
    /// The user's language choice and the two texts the option views show before any translation.
    /// </summary>
    public static class UAC
    {
        public static string eventNumberInTextString = "Event number in text";

        public static string searchInTreeString = "Search in tree";

        /// <summary>
        /// Switches the user interface of this thread to the given language.
        /// </summary>
        public static void setSelLang(string lang)
        {
            Thread.CurrentThread.CurrentUICulture = new CultureInfo(lang);
        }
    }
}
