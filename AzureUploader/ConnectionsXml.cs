/*
 * Stores account credentials, upload schedulers, per-file upload and restore records, and upload
 * run history as attributes in five XML files under the user's roaming ApplicationData folder,
 * using LINQ to XML. Every public method loads its file from disk and reads or edits it; the write
 * methods save it back at once, so nothing is cached between calls. The static document field is
 * reassigned by every method and holds whichever file was loaded last. Each file must already
 * exist with its expected root element, because Load and Element(...) are called without checks.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using System.Linq.Expressions;

namespace AzureUploader
{
   /// <summary>
   /// Static-only helper. The insert methods number new records as the largest existing id plus
   /// one, and the lookups compare ids as text.
   /// </summary>
   internal class ConnectionsXml
    {
        /// <summary>
        /// The five paths share one fixed subfolder of ApplicationData and are built once, when the
        /// class is first used.
        /// </summary>
        static readonly  string pathAccount = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData) + "\\T Box\\Data\\Account.xml";
        /// <summary>
        /// Holds scheduler elements under a schedulers root, keyed by SchedulerId and looked up by
        /// SchedulerName.
        /// </summary>
        static readonly string pathScheduler = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData) + "\\T Box\\Data\\Scheduler.xml";
        /// <summary>
        /// Holds file elements under a files root, each tied to a scheduler through its SchedulerId
        /// attribute.
        /// </summary>
        static readonly string pathFileUpload = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData) + "\\T Box\\Data\\FileUpload.xml";
        /// <summary>
        /// Restore records also use file elements under a files root, keyed by RestoreId instead of
        /// FileID.
        /// </summary>
        static readonly string pathFileRestore = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData) + "\\T Box\\Data\\FileRestore.xml";
        /// <summary>
        /// Holds upload elements under an uploads root, one per recorded run.
        /// </summary>
        static readonly string pathHistory = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData) + "\\T Box\\Data\\UploadedHistory.xml";
        
        /// <summary>
        /// Working document reassigned at the start of every method; no later call relies on what
        /// it held before.
        /// </summary>
        static XDocument document;        

        #region SetAccount
        /// <summary>
        /// Keeps a single account record. It creates the record with Id 1 when the file has none,
        /// and otherwise overwrites the name and key of the first account element.
        /// </summary>
        public static void SaveAccountDetails(string accountName, string accessKey)
        {
            document = XDocument.Load(pathAccount);
            // The root must be named accounts, or Element returns null and this throws
            // NullReferenceException before anything is written.
            int count = (from i in document.Element("accounts").Elements("account") select i).Count();
            if (count == 0)
            {
                // Rebuilds the whole file, so anything else under the old root is dropped. The Id
                // is fixed at "1" because GetAccountDetails looks the account up by that value.
                document = new XDocument(new XDeclaration("1.0", "utf-8", "yes"), new XElement("accounts", new XElement("account", new XAttribute("Id", "1"), new XAttribute("AccountName", accountName), new XAttribute("AccessKey", accessKey))));
                document.Save(pathAccount);
            }
            else
            {
                document = XDocument.Load(pathAccount);
                // Root.Element picks only the first account element; any later account elements
                // stay untouched.
                XElement root = document.Root.Element("account");
                root.SetAttributeValue("AccountName", accountName);
                root.SetAttributeValue("AccessKey", accessKey);
                document.Save(pathAccount);
            }
        }        
        #endregion

        #region GetAccount
        public static AccountDetails GetAccountDetails()
        {
            document = XDocument.Load(pathAccount);
            // Returned with unset fields, rather than null, when the file has no account element.
            AccountDetails accDetails = new AccountDetails();
            if (document.Descendants("account").Select(i => i).Any())
            {
                // Single throws InvalidOperationException if no account has Id "1" or if more than
                // one does. An account missing any of the three attributes throws
                // NullReferenceException.
                accDetails = (from e in document.Descendants("account")
                              where e.Attribute("Id").Value == "1"
                              select new AccountDetails
                              {
                                  AccountName = e.Attribute("AccountName").Value,
                                  AccessKey = e.Attribute("AccessKey").Value
                              }).Single();
            }
            return accDetails;
        }
        #endregion

        #region Schedulers

        /// <summary>
        /// This will check given scheduler name available r not
        /// </summary>
        /// <param name="schedulername"></param>
        /// <returns></returns>
        public static bool IsExistsSchedulerName(string schedulername)
        {
            document = XDocument.Load(pathScheduler);
            // Exact, case-sensitive match. Every scheduler element needs a SchedulerName
            // attribute, or the Value access throws.
            return (from e in document.Descendants("scheduler")
                    where e.Attribute("SchedulerName").Value == schedulername
                    select e).Select(i => i).Any();
        }

        /// <summary>
        /// Inserts new scheduler
        /// </summary>
        /// <returns></returns>
        public static int InsertNewScheduler(Scheduler scheduler)
        {
            int newId = 1;
            document = XDocument.Load(pathScheduler);
            // Falls back to id 1 when no scheduler carries a SchedulerId yet.
            if (document.Descendants("scheduler").Attributes("SchedulerId").Select(i => i).Any())
            {
                // Example: existing ids 1, 2 and 5 give 6, so gaps below the maximum are never
                // refilled. The cast runs on every scheduler, so each one must carry SchedulerId.
                newId = document.Descendants("scheduler").Select(i => (int)i.Attribute("SchedulerId")).Max() + 1;

            }
            // The name is written as given, and GetSchedulerDetails needs exactly one scheduler
            // per name. Callers can test with IsExistsSchedulerName first. DateTime and bool
            // values are written as XML text, such as "true" and an ISO 8601 date, which the
            // Convert calls in GetSchedulerDetails parse back.
            document.Element("schedulers").Add(new XElement("scheduler", new XAttribute("SchedulerId", newId), new XAttribute("SchedulerName", scheduler.SchedulerName), new XAttribute("MailId", scheduler.MailId), new XAttribute("ContactName", scheduler.ContactName), new XAttribute("ContainerName", scheduler.ContainerName), new XAttribute("Type", scheduler.Type), new XAttribute("CreateDate", scheduler.CreateDate), new XAttribute("Active", scheduler.Active)));
            document.Save(pathScheduler);
            return newId;
        }

        /// <summary>
        /// Select the names of all schedulers of the given type
        /// </summary>
        /// <returns></returns>
        public static List<string> SelectSchedulerList(string type)
        {
            // Returned empty, never null, when no scheduler exists or none has the requested type.
            List<string> schedulers = new List<string>();
            document = XDocument.Load(pathScheduler);
            if (document.Descendants("scheduler").Attributes("SchedulerName").Select(i => i).Any())
            {
                // The type match is exact and case-sensitive, and the names keep their file order.
                List<XAttribute> xSchedulers = (from i in document.Element("schedulers").Elements("scheduler") where i.Attribute("Type").Value == type select i).Select(i => i.Attribute("SchedulerName")).ToList();
                foreach (var schedname in xSchedulers)
                {
                    // The explicit string conversion yields the attribute's value text.
                    schedulers.Add((string)schedname);
                }

            }
            return schedulers;
        }

        /// <summary>
        /// Select container name
        /// </summary>
        /// <param name="schedulername"></param>
        /// <returns></returns>
        public static string SelectContainer(string schedulername)
        {
            // Stays null when the file has no named schedulers or none has this name.
            string containername = null;
            document = XDocument.Load(pathScheduler);
            if (document.Descendants("scheduler").Attributes("SchedulerName").Select(i => i).Any())
            {
                var schedulers = (from i in document.Element("schedulers").Elements("scheduler") where i.Attribute("SchedulerName").Value == schedulername select i.Attribute("ContainerName").Value);
                // With duplicate names, the first in file order wins, whereas GetSchedulerDetails
                // throws.
                containername = schedulers.FirstOrDefault();
            }
            return containername;
        }

        /// <summary>
        /// Select scheduler details
        /// </summary>
        /// <param name="schedulername"></param>
        /// <returns></returns>
        public static Scheduler GetSchedulerDetails(string schedulername)
        {
            document = XDocument.Load(pathScheduler);
            // Single throws InvalidOperationException for zero or duplicate matches. The Convert
            // calls throw FormatException on malformed id, date or flag text.
            return (from e in document.Descendants("scheduler")
                    where e.Attribute("SchedulerName").Value == schedulername
                    select new Scheduler
                    {
                        SchedulerId = Convert.ToInt32(e.Attribute("SchedulerId").Value),
                        SchedulerName = e.Attribute("SchedulerName").Value,
                        MailId = e.Attribute("MailId").Value,
                        ContactName = e.Attribute("ContactName").Value,
                        ContainerName = e.Attribute("ContainerName").Value,
                        Type = e.Attribute("Type").Value,
                        CreateDate = Convert.ToDateTime(e.Attribute("CreateDate").Value),
                        Active = Convert.ToBoolean(e.Attribute("Active").Value)
                    }).Single();
        }
        #endregion

        #region File_Upload
        /// <summary>
        /// Uses the same max-plus-one numbering as InsertNewScheduler, keyed on FileID. SchedulerId
        /// is stored so that GetFileUploadDetails can list one scheduler's files.
        /// </summary>
        public static int InsertNewFileUpload(FileUpload file)
        {
            int newId = 1;
            document = XDocument.Load(pathFileUpload);
            if (document.Descendants("file").Attributes("FileID").Select(i => i).Any())
            {
                newId = document.Descendants("file").Select(i => (int)i.Attribute("FileID")).Max() + 1;

            }
            // The root must be named files. SizeInMB is stored and read back as text, not as a
            // number.
            document.Element("files").Add(new XElement("file",
                                                new XAttribute("FileID", newId),
                                                new XAttribute("SchedulerId",file.SchedulerId),
                                                new XAttribute("FilePath", file.FilePath),
                                                new XAttribute("IsUploaded", file.IsUploaded),
                                                new XAttribute("UploadTime", file.UploadTime),
                                                new XAttribute("SizeInMB", file.SizeInMB),
                                                new XAttribute("InsertTime", file.InsertTime),
                                                new XAttribute("UploadCount", file.UploadCount)
                ));
            document.Save(pathFileUpload);
            return newId;
        }

        /// <summary>
        /// This will get the file upload details from xml
        /// </summary>
        /// <param name="schedulerid"></param>
        /// <returns></returns>
        public static List<FileUpload> GetFileUploadDetails(string schedulerid)
        {
            document = XDocument.Load(pathFileUpload);
            // The id is compared as text, so a scheduler with id 3 is queried as "3", and "03"
            // matches nothing. The list is empty when nothing matches. Every attribute is parsed,
            // so a file element missing one throws.
            return document.Descendants("file").Where(i => i.Attribute("SchedulerId").Value == schedulerid).Select(x => new FileUpload
            {
                FileID = Convert.ToInt32(x.Attribute("FileID").Value),
                FilePath = x.Attribute("FilePath").Value,
                SchedulerId = Convert.ToInt32(x.Attribute("SchedulerId").Value),
                InsertTime = Convert.ToDateTime(x.Attribute("InsertTime").Value),
                IsUploaded = Convert.ToBoolean(x.Attribute("IsUploaded").Value),
                SizeInMB = x.Attribute("SizeInMB").Value,
                UploadCount = Convert.ToInt32(x.Attribute("UploadCount").Value),
                UploadTime = Convert.ToDateTime(x.Attribute("UploadTime").Value)
            }).ToList();
        }

        /// <summary>
        /// This will update file upload
        /// </summary>
        /// <param name="fileid"></param>
        /// <param name="uploadtime"></param>
        /// <param name="uploadcount"></param>
        /// <param name="isupload"></param>
        public static void UpdateFileUpload(string fileid, DateTime uploadtime, int uploadcount, bool isupload)
        {
            document = XDocument.Load(pathFileUpload);
            // Single throws InvalidOperationException unless exactly one record has this FileID.
            // Only the three status attributes change; the path, size and insert time are kept.
            XElement updfile = document.Descendants("file").Where(i => i.Attribute("FileID").Value == fileid).Single();
            updfile.SetAttributeValue("IsUploaded",isupload);
            updfile.SetAttributeValue("UploadTime", uploadtime);
            updfile.SetAttributeValue("UploadCount",uploadcount);
            // Saved at once, so the next Load by any method sees the change.
            document.Save(pathFileUpload);
        } 
        #endregion

        #region File_Restore
        /// <summary>
        /// Mirrors InsertNewFileUpload, keyed on RestoreId and with an extra RestorePath attribute.
        /// </summary>
        public static int InsertNewFileRestore(FileRestore file)
        {
            int newId = 1;
            document = XDocument.Load(pathFileRestore);
            if (document.Descendants("file").Attributes("RestoreId").Select(i => i).Any())
            {
                // Example: restore ids 1 through 4 give 5, and a files root without restore
                // records gives 1.
                newId = document.Descendants("file").Select(i => (int)i.Attribute("RestoreId")).Max() + 1;

            }
            document.Element("files").Add(new XElement("file",
                                                new XAttribute("RestoreId", newId),
                                                new XAttribute("SchedulerId", file.SchedulerId),
                                                new XAttribute("FilePath", file.FilePath),
                                                new XAttribute("IsRestored", file.IsRestored),
                                                new XAttribute("RestoredTime", file.RestoredTime),
                                                new XAttribute("SizeInMB", file.SizeInMB),
                                                new XAttribute("InsertTime", file.InsertTime),
                                                new XAttribute("RestoreCount", file.RestoreCount),
                                                new XAttribute("RestorePath",file.RestorePath)
                ));
            document.Save(pathFileRestore);
            return newId;
        }

        /// <summary>
        /// This will get the file restore details from xml
        /// </summary>
        /// <param name="schedulerid"></param>
        /// <returns></returns>
        public static List<FileRestore> GetFileRestoreDetails(string schedulerid)
        {
            document = XDocument.Load(pathFileRestore);
            // Follows the same text matching and parsing rules as GetFileUploadDetails, with
            // RestorePath read back as plain text.
            return document.Descendants("file").Where(i => i.Attribute("SchedulerId").Value == schedulerid).Select(x => new FileRestore
            {
                RestoreId = Convert.ToInt32(x.Attribute("RestoreId").Value),
                FilePath = x.Attribute("FilePath").Value,
                SchedulerId = Convert.ToInt32(x.Attribute("SchedulerId").Value),
                InsertTime = Convert.ToDateTime(x.Attribute("InsertTime").Value),
                IsRestored = Convert.ToBoolean(x.Attribute("IsRestored").Value),
                SizeInMB = x.Attribute("SizeInMB").Value,
                RestoreCount = Convert.ToInt32(x.Attribute("RestoreCount").Value),
                RestoredTime = Convert.ToDateTime(x.Attribute("RestoredTime").Value),
                RestorePath = x.Attribute("RestorePath").Value
            }).ToList();
        }

        /// <summary>
        /// This will update file restore
        /// </summary>
        /// <param name="restoreid"></param>
        /// <param name="restoredtime"></param>
        /// <param name="restorecount"></param>
        /// <param name="isrestored"></param>
        public static void UpdateFileRestore(string restoreid, DateTime restoredtime, int restorecount, bool isrestored)
        {
            document = XDocument.Load(pathFileRestore);
            // Throws InvalidOperationException unless exactly one record has this RestoreId. The
            // path and size attributes stay as inserted.
            XElement restorefile = document.Descendants("file").Where(i => i.Attribute("RestoreId").Value == restoreid).Single();
            restorefile.SetAttributeValue("IsRestored", isrestored);
            restorefile.SetAttributeValue("RestoredTime", restoredtime);
            restorefile.SetAttributeValue("RestoreCount", restorecount);
            document.Save(pathFileRestore);
        }

        #endregion

        #region UploadedHistory
        /// <summary>
        /// Appends one run summary. Unlike the other inserts, it does not return the new HistoryId.
        /// </summary>
        public static void InsertNewUploadedHistory(UploadHistory history)
        {
            int newId = 1;
            document = XDocument.Load(pathHistory);
            if (document.Descendants("upload").Attributes("HistoryId").Select(i => i).Any())
            {
                // Every upload element must carry HistoryId, because each one is cast to int here.
                newId = document.Descendants("upload").Select(i => (int)i.Attribute("HistoryId")).Max() + 1;

            }
            // The root must be named uploads, or Element returns null and Add throws
            // NullReferenceException. The counts, sizes and dates are stored as attribute text.
            document.Element("uploads").Add(new XElement("upload",
                                                new XAttribute("HistoryId", newId),
                                                new XAttribute("SchedulerId",history.SchedulerId),
                                                new XAttribute("TotalScanFiles",history.TotalScanFiles),
                                                new XAttribute("TotalUploadFiles",history.TotalUploadFiles),
                                                new XAttribute("FailedFiles",history.FailedFiles),
                                                new XAttribute("ScanSizeInMB",history.ScanSizeInMB),
                                                new XAttribute("UploadSizeInMB",history.UploadSizeInMB),
                                                new XAttribute("StartDate",history.StartDate),
                                                new XAttribute("EndDate",history.EndDate)
                ));
            document.Save(pathHistory);
        } 
        #endregion
    }
}
