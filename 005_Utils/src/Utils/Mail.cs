/*
 * Sends a single SMTP message with the server, port, sender and credentials that Preferences
 * holds, optionally attaching one file. Failure is reported as false, and the exception text is
 * stored for GetLastErr.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Mail;
using System.Net.Mime;
using System.Resources;
using log4net.Plugin;

namespace Utils
{
    public class Mail
    {
        /// <summary>
        /// Shared by all callers: it is null after a successful send and holds the message from the
        /// most recent failure.
        /// </summary>
        private static string LastErr;

        public static void SetConfig()
        {
        }

        /// <summary>
        /// The mail settings (Server, Port, From, User, Password) from Preferences.Settings.
        /// </summary>
        private static Dictionary<string, string> GetEmailConfig()
        {
            var settings = Preferences.Settings;
            return new Dictionary<string, string>
            {
                { "Server", settings.MailServer },
                { "Port", settings.MailPort.ToString() },
                { "From", settings.MailFrom },
                { "User", settings.MailUser },
                { "Password", settings.MailPassword }
            };
        }

        public static string GetLastErr()
        {
            return LastErr;
        }

        public static bool SendMail(string toMails, string subject, string message, string filePath = "", bool isHtml = false)
        {
            var config = GetEmailConfig();
            try
            {
                // Semicolons become commas because MailMessage reads the recipient string as a
                // comma-separated list: "a@x;b@y" becomes "a@x,b@y".
                using (var mail = new MailMessage(config["From"], toMails.Replace(';', ','), subject, message))
                using (var client = new SmtpClient(config["Server"], int.Parse(config["Port"])))
                {
                    mail.IsBodyHtml = isHtml;
                    if (!string.IsNullOrEmpty(filePath))
                        mail.Attachments.Add(new Attachment(filePath, MediaTypeNames.Application.Octet));
                    // With an empty user no credentials are set, and the client connects without
                    // logging in.
                    if (config["User"] != "")
                        client.Credentials = new NetworkCredential(config["User"], config["Password"]);
                    client.Send(mail);
                }
                LastErr = null;
                return true;
            }
            catch (Exception ex)
            {
                // Only one inner exception level is appended, after a space, to the outer message.
                LastErr = ex.InnerException != null ? ex.Message + " " + ex.InnerException.Message : ex.Message;
                return false;
            }
        }

        public static string GetFrom()
        {
            return GetEmailConfig()["From"];
        }
    }
}
