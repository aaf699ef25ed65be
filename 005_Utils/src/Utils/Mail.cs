using System.Collections.Generic;
using System.Net.Mail;
using System.Net.Mime;
using System.Resources;
using log4net.Plugin;

namespace Utils
{
    public class Mail
    {
        /// <summary>
        /// Holds only the most recent error, shared by all callers, so it can be overwritten by a
        /// concurrent send.
        /// </summary>
        private static string LastErr;

        public static void SetConfig()
        {
        }

        private static Dictionary<string, string> GetEmailConfig()
        {
            return null;
        }

        public static string GetLastErr()
        {
            return LastErr;
        }

        /// <summary>
        /// toMails is one string that may carry several recipients; an empty filePath means no
        /// attachment.
        /// </summary>
        public static bool SendMail(string toMails, string subject, string message, string filePath = "", bool isHtml = false)
        {
            return false;
        }

        public static string GetFrom()
        {
            return null;
        }
    }
}
