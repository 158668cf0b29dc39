/*
 * Builds the run's notice and report mails and sends them over SMTP using settings read from
 * appSettings. The two report methods pass SendReport a heading word and a past-tense verb.
 * SendReport puts them into an HTML body with Program's contact and plan fields and attaches the
 * run's log when it exists. Both SendReport and SendMailNotification end in SendMail. SendMail
 * adds a tag-stripped plain view beside the HTML view and turns any exception into false.
 */
using System;
using System.Configuration;
using System.IO;
using System.Net.Mail;

namespace AzureUploader
{
    /// <summary>
    /// Mails the run's notices and reports through the SMTP server named in the exe's
    /// appSettings. Every method returns false on any failure and never throws, since Main calls
    /// them from its catch.
    /// </summary>
    static class DataFunctions
    {
        public static bool SendMailNotification(string MailBody, string Subject, string SendMailTo)
        {
            // A notice has no attachment, so SendMail skips the attachment step.
            return SendMail(MailBody, Subject, SendMailTo, null);
        }

        public static bool SendUploadDetails(string LogName, double FilesScan, double FilesFailed, double FilesUpload, double SizeScan)
        {
            // Upload and restore reports differ only in these two words, which give lines such as
            // "Files uploaded: 3".
            return SendReport("Upload", "uploaded", LogName, FilesScan, FilesFailed, FilesUpload, SizeScan);
        }

        public static bool SendRestoreDetails(string LogName, double FilesScan, double FilesFailed, double FilesUpload, double SizeScan)
        {
            // Here FilesUpload holds the count of restored files, printed after "Files restored:".
            return SendReport("Restore", "restored", LogName, FilesScan, FilesFailed, FilesUpload, SizeScan);
        }

        /// <summary>
        /// The report goes to the plan's contact and carries the run's CSV log when one was
        /// written.
        /// </summary>
        static bool SendReport(string kind, string done, string LogName, double FilesScan, double FilesFailed, double FilesUpload, double SizeScan)
        {
            // The doubles are joined with the current culture's number format, so a size of 12.5
            // prints as "12.5" or "12,5" depending on the machine.
            string MailBody = "Dear " + Program.FullName + ",<br/><br/>"
                + kind + " report of the plan <b>" + Program.SchedulerName + "</b>:<br/>"
                + "Files scanned: " + FilesScan + "<br/>"
                + "Files failed: " + FilesFailed + "<br/>"
                + "Files " + done + ": " + FilesUpload + "<br/>"
                + "Size scanned (MB): " + SizeScan + "<br/><br/>T Box Backup";
            // For example, LogName "Run1" looks for Logs\Run1.csv under roaming AppData. A missing
            // file sends the mail without an attachment instead of failing in the Attachment
            // constructor.
            string logPath = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData) + "\\T Box\\Logs\\" + LogName + ".csv";
            return SendMail(MailBody, "T Box Backup - " + kind + " report - " + Program.SchedulerName, Program.MailId, File.Exists(logPath) ? logPath : null);
        }

        static bool SendMail(string MailBody, string Subject, string SendMailTo, string attachmentPath)
        {
            try
            {
                // Settings are read again on every send. In the plain view, the lazy regex removes
                // each tag, even one that spans lines, so "<b>Plan</b><br/>" becomes "Plan".
                var settings = ConfigurationManager.AppSettings;

                //--> Normal Text
                AlternateView plainView = AlternateView.CreateAlternateViewFromString(System.Text.RegularExpressions.Regex.Replace(MailBody, @"<(.|\n)*?>", string.Empty), null, "text/plain");

                //--> Html Text
                AlternateView htmlView = AlternateView.CreateAlternateViewFromString(MailBody, null, "text/html");

                // The MailMessage constructor throws on an empty or malformed From or To address,
                // and the catch turns that into false. Disposing the message also disposes its
                // attachment and views.
                using (MailMessage mail = new MailMessage(settings["MailFrom"], SendMailTo, Subject, MailBody))
                {
                    mail.AlternateViews.Add(plainView);
                    mail.AlternateViews.Add(htmlView);
                    mail.IsBodyHtml = true;
                    if (attachmentPath != null)
                    {
                        mail.Attachments.Add(new Attachment(attachmentPath));
                    }

                    // A missing SmtpPort converts to 0 and a missing SmtpSsl converts to false,
                    // because Convert maps a null string to those values.
                    SmtpClient SmtpServer = new SmtpClient(settings["SmtpHost"], Convert.ToInt32(settings["SmtpPort"]));
                    SmtpServer.EnableSsl = Convert.ToBoolean(settings["SmtpSsl"]);
                    SmtpServer.UseDefaultCredentials = false;
                    SmtpServer.Credentials = new System.Net.NetworkCredential(settings["SmtpUser"], settings["SmtpPassword"]);
                    SmtpServer.Send(mail);
                }
                return true;
            }
            catch (Exception)
            {
                // Any failure, from reading a setting to the send itself, comes back only as
                // false, and the exception is dropped.
                return false;
            }
        }
    }
}
