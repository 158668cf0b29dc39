/*
 * Runs one scheduled job named by the first argument: it backs up local files or SQL Server
 * databases to an Azure blob container, or restores blobs from that container into local folders.
 * Main passes the argument to CheckValidationDetails, which fills the static account, scheduler
 * and container fields that the later transfer calls depend on, so it must succeed before
 * RunScript runs. RunScript walks the job's records. The upload, restore and folder helpers all
 * add to the same static counters for scanned, uploaded and failed files and their byte sizes. At
 * the end those counters are reported and written as a history row.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Microsoft.WindowsAzure.Storage;
using Microsoft.WindowsAzure.Storage.Blob;

namespace AzureUploader
{
    class Program
    {
        
        /// <summary>
        /// Captured once at startup. It is the run's start in the history row and the time stamped
        /// on each record, so the next run's write-time checks compare against it.
        /// </summary>
        public static DateTime StartDateTime = DateTime.Now;
        /// <summary>
        /// The current local time with spaces and slashes turned into dashes and colons removed, so
        /// it can form a file name. The exact form depends on the machine's culture. Each run's CSV
        /// log is named from it plus the scheduler name.
        /// </summary>
        public static string LogFileName = DateTime.Now.ToString().Replace(" ", "-").Replace(":", "").Replace("/", "-");
        /// <summary>
        /// Filled by CheckValidationDetails from its argument and from the stored account and
        /// scheduler details.
        /// </summary>
        public static String AccountName, AccountKey, SetTime, ContainerName, connection, SchedulerName, SchedulerId;
        public static String FullName, MailId, Type, DatabaseBackupName;
        /// <summary>
        /// Run totals shared by every upload, restore and folder method. Sizes stay in bytes until
        /// RunScript divides them by 1048576 to get megabytes.
        /// </summary>
        public static double FilesScan = 0;
        public static double FilesFailed = 0;
        public static double FilesUpload = 0;
        public static double SizeScan = 0,SizeUpload=0;
        /// <summary>
        /// Set only when CheckValidationDetails returns true; until then they are null, so any
        /// transfer call made earlier throws.
        /// </summary>
        static CloudStorageAccount account;
        static CloudBlobClient blobclient;
        static CloudBlobContainer container;

        /// <summary>
        /// Expects args[0] in the form 'SchedulerName/Type'. Valid details run the job. Invalid
        /// details, a missing argument or any uncaught exception send a mail notification instead,
        /// and nothing is rethrown.
        /// </summary>
        static void Main(string[] args)
        {
            try
            {
                if (args.Length> 0)
                {
                    if (CheckValidationDetails(args[0]))
                    {
                        RunScript();
                    }
                    else
                    {
                        // MailId was already read from the scheduler record inside
                        // CheckValidationDetails, before the credential check failed.
                        DataFunctions.SendMailNotification("Invalid account credentials, please check your account credentials", "T Box Backup", MailId);
                    }
                }
                else
                {
                    DataFunctions.SendMailNotification("No backup parameter is pass", Environment.UserName, "no-reply@mailer.example");
                }
            }
            catch(Exception ex)
            {
                // Exceptions from validation, from the job and from SqlBackup all end here, with
                // the message and stack trace mailed.
                DataFunctions.SendMailNotification("Message - "+ex.Message+"<br/>Stack Trace - "+ex.StackTrace, "Exception -" + Environment.UserName, "no-reply@mailer.example");
            }
        }
        /// <summary>
        /// Dispatches on Type, compared case-sensitively with three values. Any other value leaves
        /// the counters at zero, so nothing is reported or recorded.
        /// </summary>
        public static void RunScript()
        {
            if (Type == "BackupFile")
            {
                List<FileUpload> fileuploadlist = ConnectionsXml.GetFileUploadDetails(SchedulerId);
                if (fileuploadlist.Count > 0)
                {
                    foreach (FileUpload upload in fileuploadlist)
                    {
                        // Snapshot of the failure count, so this record's own failures can be told
                        // apart from earlier records' failures after the upload.
                        double failedBefore = FilesFailed;
                        // A path naming an existing file is sent directly. Anything else,
                        // including a missing path, is treated as a folder, and a missing folder
                        // makes UploadDirectory count one failure.
                        if (File.Exists(upload.FilePath))
                        {
                            // A single file counts as scanned, as each file of a folder does.
                            SizeScan += new FileInfo(upload.FilePath).Length;
                            FilesScan++;
                            // The record's upload count and stored time decide whether an
                            // unchanged file is skipped.
                            UploadFile(upload.FilePath, upload.FileID.ToString(), upload.UploadCount,upload.UploadTime);
                        }
                        else
                        {
                            UploadDirectory(upload.FilePath, upload.FileID.ToString(), upload.UploadCount, upload.UploadTime);
                        }
                        // The record is stamped with the run's start time, not the end time, so
                        // files changed during the run have a later write time and are sent again
                        // next run. A record with a failure keeps its time and count, so its
                        // failed files are sent again next run.
                        if (FilesFailed == failedBefore)
                        {
                            ConnectionsXml.UpdateFileUpload(upload.FileID.ToString(),StartDateTime, upload.UploadCount+ 1,true);
                        }
                    }
                    // Bytes become megabytes with two decimals, e.g. 3670016 / 1048576 = 3.5. The
                    // report gets only the scanned size; the uploaded size goes into history.
                    SizeScan = Math.Round((SizeScan / 1048576), 2);
                    SizeUpload = Math.Round((SizeUpload / 1048576), 2);
                    DataFunctions.SendUploadDetails(LogFileName + "-" + SchedulerName, FilesScan, FilesFailed, FilesUpload, SizeScan);
                }
                else
                {
                    Console.Write("Upload files missing");
                    DataFunctions.SendMailNotification("tbl_FileUpload records not found", Environment.UserName+"- Job : "+SchedulerName, "no-reply@mailer.example");
                }
            }
            else if(Type == "RestoreFile")
            {
                List<FileRestore> filerestorelist = ConnectionsXml.GetFileRestoreDetails(SchedulerId);
                if (filerestorelist.Count > 0)
                {
                    foreach (FileRestore restore in filerestorelist)
                    {
                        // Each record downloads every blob that the container lists into its
                        // RestorePath.
                        RestoreFiles(restore.FilePath,restore.RestorePath);
                        // Unlike backup records, restore records are stamped and counted whether
                        // or not any file failed.
                        ConnectionsXml.UpdateFileRestore(restore.RestoreId.ToString(), StartDateTime, restore.RestoreCount + 1,true);
                    }

                    SizeScan = Math.Round((SizeScan / 1048576), 2);
                    SizeUpload = Math.Round((SizeUpload / 1048576), 2);
                    // Here FilesUpload counts files downloaded and SizeScan counts the blob bytes
                    // listed.
                    DataFunctions.SendRestoreDetails(LogFileName + "-" + SchedulerName, FilesScan, FilesFailed, FilesUpload, SizeScan);
                }
                else
                {
                    Console.Write("Restore files missing");
                    DataFunctions.SendMailNotification("tbl_FileUpload records not found", Environment.UserName+"- Job : "+SchedulerName, "no-reply@mailer.example");
                }
            }
            else if (Type == "BackupSql")
            {
                // In this mode FilePath holds the SQL Server instance name that SqlBackup connects
                // to.
                System.Data.DataTable dt = Connetions.GetDataTable("select FileID, FilePath, SizeInMB, UploadTime, UploadCount from tbl_FileUpload where SchedulerId=" + SchedulerId);
                if (dt.Rows.Count > 0)
                {
                    for (int i = 0; i < dt.Rows.Count; i++)
                    {
                        // Backs up every user database on that server; an exception from it
                        // propagates to Main.
                        List<string> filenames = SqlBackup.CreateBackup(dt.Rows[i]["FilePath"].ToString());
                        if(filenames.Count>0)
                        {
                            for (int j = 0; j < filenames.Count; j++)
                            {
                                // SqlBackup returns bare file names, so the local path is rebuilt
                                // from this fixed folder, which must be where the server wrote
                                // them.
                                String FileName = "C:\\Program Files\\Microsoft SQL Server\\MSSQL10_50.SQLEXPRESS\\MSSQL\\Backup\\" + filenames[j];
                                UploadSqlBackup(FileName);
                                // Runs once per backup file, so a server with three user databases
                                // adds three to UploadCount.
                                Connetions.ExecuteNonQuery("update tbl_FileUpload set IsUploaded=Yes, UploadTime='" + StartDateTime + "', [UploadCount]=[UploadCount] + 1 where tbl_FileUpload.FileID=" + dt.Rows[i]["FileID"].ToString());
                            }
                        }
                        
                    }
                }
                else
                {
                    Console.Write("Upload files missing");
                    DataFunctions.SendMailNotification("tbl_FileUpload records not found", Environment.UserName + "- Job : " + SchedulerName, "no-reply@mailer.example");
                }
            }
            // History is written only when at least one file was scanned. SQL backups never
            // increase FilesScan, so those runs never add a history row.
            if (FilesScan > 0)
            {
                // Sizes are already in megabytes here, because only the file branches raise
                // FilesScan and both of them convert.
                UploadHistory uphistory = new UploadHistory();
                uphistory.SchedulerId = Convert.ToInt32(SchedulerId);
                uphistory.TotalScanFiles = FilesScan;
                uphistory.TotalUploadFiles = FilesUpload;
                uphistory.FailedFiles = FilesFailed;
                uphistory.ScanSizeInMB = SizeScan;
                uphistory.UploadSizeInMB = SizeUpload;
                uphistory.StartDate = StartDateTime;
                // Taken after all transfers have finished, so StartDate to EndDate spans the whole
                // job.
                uphistory.EndDate= DateTime.Now;
                ConnectionsXml.InsertNewUploadedHistory(uphistory);
            }
        }
        /// <summary>
        /// Uploads the backup to a block blob named by its full local path, replacing any blob of
        /// that name. It then counts the file and logs a success row. It has no try/catch, so a
        /// failure stops the SQL job and reaches Main.
        /// </summary>
        public static void UploadSqlBackup(String filename)
        {
            CloudBlockBlob blockBlob = container.GetBlockBlobReference(filename);
            FileInfo fi = new FileInfo(filename);
            
            using (var fileStream = System.IO.File.OpenRead(filename))
            {
                blockBlob.UploadFromStream(fileStream);
            }
            FilesUpload++;
            SizeUpload += fi.Length;


            // CSV row columns: path, bytes, time, success flag, and error text, which is '-' when
            // there is none.
            List<String> logLst = new List<string> { filename, fi.Length.ToString(), DateTime.Now.ToString(), "Yes", "-" };
            Connetions.WriteLog(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData) + "\\T Box\\Logs\\" + LogFileName + "-" + SchedulerName + ".csv", logLst);
        }
        /// <summary>
        /// Lists only the top level of the container, so folders come back as directory items that
        /// RestoreFilesType recurses into.
        /// </summary>
        public static void RestoreFiles(String filename, string restorePath)
        {
            var blobs = container.ListBlobs().ToList();
            RestoreFilesType(blobs, filename, restorePath);
        }

        /// <summary>
        /// Downloads each block or page blob under restorePath, turning the '/' segments of the
        /// blob name into subfolders. Every blob counts as scanned. A name that would resolve
        /// outside restorePath counts as failed and is skipped.
        /// </summary>
        public static void RestoreFilesType(IEnumerable<IListBlobItem> blobs,String filename, string restorePath)
        {
            string filePath = "";
            string[] sourcefilepath = filename.Replace("\\", "/").Split('/');
            foreach (var blobItem in blobs)
            {
                if (blobItem.GetType() == typeof(CloudBlockBlob))
                {
                    var blockBlob = (CloudBlockBlob)blobItem;
                    FilesScan++;
                    SizeScan += blockBlob.Properties.Length;
                    // Example with restorePath D:\R and blob 'C:/data/x.txt': dropping the colon
                    // gives D:\R\C/data/x.txt, and the split below makes folder D:\R\C\data\ and
                    // file x.txt.
                    filePath = restorePath + "\\" + blockBlob.Name.Replace(":", "");
                    String[] filepath = filePath.Split('/'); 
                    String folderpathdir= string.Empty;
                    for (int i = 0; i < filepath.Length - 1; i++)
                    {
                        folderpathdir = folderpathdir + filepath[i]+"\\";
                    }
                    filePath = folderpathdir+"\\"+ filepath[filepath.Length - 1];
                    // Blocks '..' segments that climb out, e.g. blob '../x' under D:\R resolves to
                    // D:\x, which lacks the D:\R\ prefix.
                    if (!IsInsideFolder(restorePath, filePath))
                    {
                        FilesFailed++;
                        continue;
                    }
                    if(!Directory.Exists(folderpathdir))
                    {
                        Directory.CreateDirectory(folderpathdir);
                    }
                    // Create truncates, so a shorter blob written over a longer existing file
                    // leaves none of the old bytes in place.
                    using (var fileStream = File.Create(filePath))
                    {
                        blockBlob.DownloadToStream(fileStream);
                        // Measured from the stream after the download, so it counts the bytes
                        // actually written.
                        SizeUpload += fileStream.Length;
                        FilesUpload++;

                    }
                }
                else if (blobItem.GetType() == typeof(CloudPageBlob))
                {
                    // Page blobs take the same path, bounds and folder steps as block blobs.
                    var pageBlob = (CloudPageBlob)blobItem;
                    FilesScan++;
                    SizeScan += pageBlob.Properties.Length;
                    filePath = restorePath + "\\" + pageBlob.Name.Replace(":", "");

                    String[] filepath = filePath.Split('/');
                    String folderpathdir = string.Empty;
                    for (int i = 0; i < filepath.Length - 1; i++)
                    {
                        folderpathdir = folderpathdir + filepath[i] + "\\";
                    }
                    filePath = folderpathdir+ "\\" + filepath[filepath.Length - 1];
                    if (!IsInsideFolder(restorePath, filePath))
                    {
                        FilesFailed++;
                        continue;
                    }
                    if (!Directory.Exists(folderpathdir))
                    {
                        Directory.CreateDirectory(folderpathdir);
                    }
                    using (var fileStream = File.Create(filePath))
                    {
                        pageBlob.DownloadToStream(fileStream);
                        SizeUpload += fileStream.Length;
                        FilesUpload++;

                    }
                }
                // Recurses with the directory's own listing and the same restorePath, so nested
                // folders are restored as they are met.
                if (blobItem.GetType() == typeof(CloudBlobDirectory))
                {
                    var blobDirectory = (CloudBlobDirectory)blobItem;

                    RestoreFilesType(blobDirectory.ListBlobs(), filename, restorePath);
                }
            }

        }

        /// <summary>
        /// Normalises both paths and tests the prefix ignoring case. The trailing backslash on the
        /// base keeps D:\Rx from passing as inside D:\R.
        /// </summary>
        private static bool IsInsideFolder(string baseFolder, string path)
        {
            string baseFull = Path.GetFullPath(baseFolder + "\\");
            string full = Path.GetFullPath(path);
            return full.StartsWith(baseFull, StringComparison.OrdinalIgnoreCase);
        }
        /// <summary>
        /// Lists subfolders first, uploads this folder's files, then recurses with the same record
        /// id, count and time. A listing error counts one failure for this folder and appends its
        /// message to a plain text log. Errors on single files are caught inside UploadFile
        /// instead.
        /// </summary>
        public static void UploadDirectory(String path,String fileid,int uploadcount, DateTime uploadedtime)
        {
            try
            {
                DirectoryInfo dir = new DirectoryInfo(path);
                DirectoryInfo[] dirs = dir.GetDirectories();

                FileInfo[] files = dir.GetFiles();
                foreach (FileInfo file in files)
                {
                    // A file that vanished after listing is neither scanned nor counted as failed.
                    if (File.Exists(file.FullName))
                    {
                        SizeScan += file.Length;
                        FilesScan++;
                        UploadFile(file.FullName,fileid,uploadcount,uploadedtime);
                    }

                }
                foreach (DirectoryInfo item in dirs)
                {
                    UploadDirectory(item.FullName, fileid,uploadcount, uploadedtime);
                }
            }
            catch(Exception ex)
            {
                FilesFailed++;

                System.IO.StreamWriter file;
                // Creates the log on first use and appends afterwards. The Logs folder must
                // already exist, or the writer throws out of this catch.
                if (!System.IO.File.Exists(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData) + "\\T Box\\Logs\\" + "log.txt"))
                {
                    file = new System.IO.StreamWriter(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData) + "\\T Box\\Logs\\" + "log.txt");
                }
                else
                {
                    file = System.IO.File.AppendText(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData) + "\\T Box\\Logs\\" + "log.txt");
                }
                file.WriteLine(" Date Time : " + DateTime.Now.ToString());
                file.WriteLine(" Exception : " + ex.Message);
                file.Close();
            }
        }
        /// <summary>
        /// Uploads one file to a block blob named by its full local path. On a record's first run
        /// (count 0) every file is sent; after that only files written since the stored time are
        /// sent. Skipped files count as neither uploaded nor failed. An error counts one failure
        /// and logs a 'No' row.
        /// </summary>
        public static void UploadFile(String filename,String fileid, int uploadcount,DateTime uploadedtime)
        {
            try
            {
                FileInfo fi = new FileInfo(filename);
                if (uploadcount > 0)
                {
                    // With a stored time of 10:00, a file last written at 10:05 is sent and one
                    // last written at 09:59 is skipped.
                    if (fi.LastWriteTime > uploadedtime)
                    {

                        CloudBlockBlob blockBlob = container.GetBlockBlobReference(filename);
                        using (var fileStream = System.IO.File.OpenRead(filename))
                        {
                            blockBlob.UploadFromStream(fileStream);
                        }
                        FilesUpload++;
                        SizeUpload += fi.Length;


                        List<String> logLst = new List<string> { filename, fi.Length.ToString(), DateTime.Now.ToString(), "Yes", "-" };
                        Connetions.WriteLog(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData) + "\\T Box\\Logs\\" + LogFileName + "-" + SchedulerName + ".csv", logLst);
                    }
                }
                else
                {
                    CloudBlockBlob blockBlob = container.GetBlockBlobReference(filename);
                    using (var fileStream = System.IO.File.OpenRead(filename))
                    {
                        blockBlob.UploadFromStream(fileStream);
                    }
                    FilesUpload++;
                    SizeUpload += fi.Length;


                    List<String> logLst = new List<string> { filename, fi.Length.ToString(), DateTime.Now.ToString(), "Yes", "-" };
                    Connetions.WriteLog(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData) + "\\T Box\\Logs\\" + LogFileName + "-" + SchedulerName + ".csv", logLst);
                }
            }
            catch(Exception ex)
            {
                FilesFailed++;

                // Commas are removed from the message so the CSV columns stay aligned.
                List<String> logLst = new List<string> { filename, "", DateTime.Now.ToString(), "No", ex.Message.Replace(",", "") };
                Connetions.WriteLog(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData) + "\\T Box\\Logs\\" + LogFileName + "-" + SchedulerName + ".csv", logLst);
            }
        }
        /// <summary>
        /// Splits 'Name/Type', e.g. 'Nightly/BackupFile' gives SchedulerName 'Nightly' and Type
        /// 'BackupFile'. An argument without '/' throws at argsSplit[1] and reaches Main's catch.
        /// The method returns true only when all four required values are non-empty.
        /// </summary>
        public static bool CheckValidationDetails(String args)
        {
            String[] argsSplit = args.Split('/');
            SchedulerName = argsSplit[0];
            Type = argsSplit[1];

            AccountDetails accountdetails = ConnectionsXml.GetAccountDetails();
            AccountName = accountdetails.AccountName;
            AccountKey = accountdetails.AccessKey;
            Scheduler st = ConnectionsXml.GetSchedulerDetails(SchedulerName);
            ContainerName = st.ContainerName;
            SchedulerId = Convert.ToString(st.SchedulerId);
            FullName = st.ContactName;
            MailId = st.MailId;

            if (!string.IsNullOrEmpty(AccountName) && !string.IsNullOrEmpty(AccountKey) && !string.IsNullOrEmpty(ContainerName) && !string.IsNullOrEmpty(SchedulerId))
            {
                connection = "DefaultEndpointsProtocol=https;AccountName=" + AccountName + ";AccountKey=" + AccountKey;
                // A BlobEndpoint setting points the run at another blob service, such as the
                // storage emulator on this machine.
                string blobEndpoint = System.Configuration.ConfigurationManager.AppSettings["BlobEndpoint"];
                if (!string.IsNullOrEmpty(blobEndpoint))
                {
                    // The account name is added as a path segment after the configured endpoint.
                    connection += ";BlobEndpoint=" + blobEndpoint + "/" + AccountName;
                }
                account = CloudStorageAccount.Parse(connection);
                blobclient = account.CreateCloudBlobClient();
                // Getting a container reference makes no network call, so a wrong key or a missing
                // container only shows up at the first transfer.
                container = blobclient.GetContainerReference(ContainerName);
                return true;
            }
            else
            {
                return false;
            }
        }
    }
}
