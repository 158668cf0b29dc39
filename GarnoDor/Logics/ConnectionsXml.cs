/*
 * Stores the uploader's account, schedulers, and upload and restore file records as XML files
 * under one application data folder, plus an upload history file that is only created here.
 * InitializeXmlFiles has to run first, because every other method loads its file with
 * XDocument.Load and would throw if the file were missing. Each method reloads its file into the
 * shared document field, changes or queries it, and saves it back at once, so no state carries
 * over between calls. New scheduler, upload and restore rows get an integer id one above the
 * current maximum in their own file.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using AzureUploader;

namespace GarnoDor.Logics
{
    class ConnectionsXml
    {
        private readonly string pathAccount = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData) + "\\T Box\\Data\\Account.xml";
        private readonly string pathScheduler = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData) + "\\T Box\\Data\\Scheduler.xml";
        private readonly string pathFileUpload = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData) + "\\T Box\\Data\\FileUpload.xml";
        private readonly string pathFileRestore = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData) + "\\T Box\\Data\\FileRestore.xml";
        private readonly string pathHistory = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData) + "\\T Box\\Data\\UploadedHistory.xml";
        /// <summary>
        /// Shared scratch slot; each method overwrites it with a fresh load or a new document, so
        /// earlier content is never reused.
        /// </summary>
        private XDocument document;


        /// <summary>
        /// Creates each missing file with a declaration and an empty root element whose name the
        /// later queries expect; existing files are left untouched. Save does not create folders,
        /// so the T Box\Data directory must already exist.
        /// </summary>
        public void InitializeXmlFiles()
        {
            if (!File.Exists(pathAccount))
            {
                document = new XDocument(new XDeclaration("1.0", "utf-8", "yes"), new XElement("accounts"));
                document.Save(pathAccount);

            }

            if (!File.Exists(pathScheduler))
            {
                document = new XDocument(new XDeclaration("1.0", "utf-8", "yes"), new XElement("schedulers"));
                document.Save(pathScheduler);
            }

            if (!File.Exists(pathFileUpload))
            {
                document = new XDocument(new XDeclaration("1.0", "utf-8", "yes"), new XElement("files"));
                document.Save(pathFileUpload);
            }

            if (!File.Exists(pathFileRestore))
            {
                document = new XDocument(new XDeclaration("1.0", "utf-8", "yes"), new XElement("files"));
                document.Save(pathFileRestore);
            }

            if (!File.Exists(pathHistory))
            {
                document = new XDocument(new XDeclaration("1.0", "utf-8", "yes"), new XElement("uploads"));
                document.Save(pathHistory);
            }
        }

        public void SaveAccountDetails(string accountName, string accessKey)
        {
            document = XDocument.Load(pathAccount);
            int rowCount = (from i in document.Element("accounts").Elements("account") select i).Count();
            // With no account yet, the whole document is rebuilt with a single account whose Id is
            // "1", the Id GetAccountDetails searches for.
            if (rowCount == 0)
            {
                document = new XDocument(new XDeclaration("1.0", "utf-8", "yes"),
                    new XElement("accounts",
                        new XElement("account",
                            new XAttribute("Id", "1"),
                            new XAttribute("AccountName", accountName),
                            new XAttribute("AccessKey", accessKey)
                        )
                    )
                );
                document.Save(pathAccount);
            }
            else
            {
                document = XDocument.Load(pathAccount);
                // Element returns the first account child, so only that one is updated; any
                // further account elements keep their old values.
                XElement root = document.Root.Element("account");
                root.SetAttributeValue("AccountName", accountName);
                root.SetAttributeValue("AccessKey", accessKey);
                document.Save(pathAccount);
            }
        }

        public AccountDetails GetAccountDetails()
        {
            document = XDocument.Load(pathAccount);
            AccountDetails account = new AccountDetails();
            // Without any account the default AccountDetails is returned; otherwise Single needs
            // exactly one account with Id "1" and throws on none or several, and an account
            // lacking one of the three attributes throws NullReferenceException.
            if ((from i in document.Descendants("account") select i).Any())
            {
                account = (from e in document.Descendants("account").Where(e => e.Attribute("Id").Value == "1")
                           select new AccountDetails
                           {
                               AccountName = e.Attribute("AccountName").Value,
                               AccessKey = e.Attribute("AccessKey").Value,
                           }).Single();
            }

            return account;
        }

        public bool IsExistsSchedulerName(string schedulername)
        {
            document = XDocument.Load(pathScheduler);
            // The match is exact and case-sensitive; a scheduler without a SchedulerName attribute
            // makes Value throw.
            return (from i in document.Descendants("scheduler").Where(e => e.Attribute("SchedulerName").Value == schedulername)
                    select i).Any();
        }

        public int InsertNewScheduler(Scheduler scheduler)
        {
            int index = 1;

            document = XDocument.Load(pathScheduler);
            // Ids start at 1 on an empty file; with ids 1, 2 and 5 present the new one is 6, so
            // gaps are never refilled. Max converts every scheduler's SchedulerId, so once any
            // scheduler has one, a single element without it throws.
            if ((from i in document.Descendants("scheduler").Attributes("SchedulerId") select i).Any())
            {
                index = document.Descendants("scheduler").Max(i => (int)i.Attribute("SchedulerId")) + 1;
            }

            // The XAttribute constructor throws on a null value, so a null property aborts the
            // insert before Save and the file stays as it was.
            document.Element("schedulers").Add
                (
                    new XElement("scheduler", new XAttribute("SchedulerId", index),
                    new XAttribute("SchedulerName", scheduler.SchedulerName),
                    new XAttribute("MailId", scheduler.MailId),
                    new XAttribute("ContactName", scheduler.ContactName),
                    new XAttribute("ContainerName", scheduler.ContainerName),
                    new XAttribute("Type", scheduler.Type),
                    new XAttribute("CreateDate", scheduler.CreateDate),
                    new XAttribute("Active", scheduler.Active))
                );
            document.Save(pathScheduler);

            return index;
        }

        public List<string> SelectSchedulerList(string type)
        {
            List<string> strlist = new List<string>();

            document = XDocument.Load(pathScheduler);
            if ((from i in document.Descendants("scheduler").Attributes("SchedulerName") select i).Any())
            {
                // Results follow document order; a scheduler with no Type attribute throws here,
                // and an unmatched type leaves the list empty.
                var attributeLists = (from i in document.Element("schedulers").Elements("scheduler").Where(i => i.Attribute("Type").Value == type)
                                      select i.Attribute("SchedulerName")).ToList();

                foreach (var attribute in attributeLists)
                {
                    strlist.Add((string)attribute);
                }
            }

            return strlist;
        }

        public string SelectContainer(string schedulername)
        {
            string str = null;
            document = XDocument.Load(pathScheduler);
            if ((from i in document.Descendants("scheduler").Attributes("SchedulerName") select i).Any())
            {
                var attributeLists = (from i in document.Element("schedulers").Elements("scheduler").Where(i => i.Attribute("SchedulerName").Value == schedulername)
                                      select i.Attribute("ContainerName").Value).ToList();

                // Each match overwrites str, so with two schedulers of the same name the later
                // one's container wins; no match returns null.
                foreach (var attribute in attributeLists)
                {
                    str = attribute;
                }
            }

            return str;
        }

        public int InsertNewFileUpload(FileUpload file)
        {
            int index = 1;

            document = XDocument.Load(pathFileUpload);
            // Same max-plus-one rule as schedulers, counted only within FileUpload.xml; for
            // example, FileIDs 3 and 7 give 8.
            if ((from i in document.Descendants("file").Attributes("FileID") select i).Any())
            {
                index = document.Descendants("file").Max(i => (int)i.Attribute("FileID")) + 1;
            }

            // SchedulerId is stored as given, and nothing here checks it against Scheduler.xml; a
            // null property value throws in the XAttribute constructor before Save.
            document.Element("files").Add
                (
                    new XElement("file", new XAttribute("FileID", index),
                    new XAttribute("SchedulerId", file.SchedulerId),
                    new XAttribute("FilePath", file.FilePath),
                    new XAttribute("IsUploaded", file.IsUploaded),
                    new XAttribute("UploadTime", file.UploadTime),
                    new XAttribute("SizeInMB", file.SizeInMB),
                    new XAttribute("InsertTime", file.InsertTime),
                    new XAttribute("UploadCount", file.UploadCount)
                    )
                );
            document.Save(pathFileUpload);

            return index;
        }

        public int InsertNewFileRestore(FileRestore file)
        {
            int index = 1;

            document = XDocument.Load(pathFileRestore);
            // RestoreId numbering is separate from FileID because each file keeps its own counter,
            // even though both files use the names files and file for root and rows.
            if ((from i in document.Descendants("file").Attributes("RestoreId") select i).Any())
            {
                index = document.Descendants("file").Max(i => (int)i.Attribute("RestoreId")) + 1;
            }

            document.Element("files").Add
                (
                    new XElement("file", new XAttribute("RestoreId", index),
                    new XAttribute("SchedulerId", file.SchedulerId),
                    new XAttribute("FilePath", file.FilePath),
                    new XAttribute("IsRestored", file.IsRestored),
                    new XAttribute("RestoredTime", file.RestoredTime),
                    new XAttribute("SizeInMB", file.SizeInMB),
                    new XAttribute("InsertTime", file.InsertTime),
                    new XAttribute("RestoreCount", file.RestoreCount),
                    new XAttribute("RestorePath", file.RestorePath)
                    )
                );
            document.Save(pathFileRestore);

            return index;
        }

    }
}
