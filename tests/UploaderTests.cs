/*
 * Runs the backup program end to end against a fresh app-data folder and blob containers, then
 * checks what it leaves behind: blobs, XML data files, CSV logs and the mail text it returns. Each
 * test asks the shared sandbox for a new app-data folder, seeds Scheduler and FileUpload or
 * FileRestore records, and runs the program with a "plan/action" argument. One test calls the
 * restore routine directly to reach a case a real listing cannot produce. Tests in the "sandbox"
 * collection share one fixture, so xUnit does not run them in parallel with each other.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Xml.Linq;
using Microsoft.WindowsAzure.Storage.Blob;
using Xunit;

namespace Tests
{
    /// <summary>ZenmezoAzureBackup.exe started as the task scheduler starts it.</summary>
    [Collection("sandbox")]
    public class UploaderTests
    {
        /// <summary>
        /// Shared helper that gives each test its own app-data folder and containers, so records
        /// from one test never reach another.
        /// </summary>
        readonly Sandbox sandbox;

        public UploaderTests(Sandbox sandbox)
        {
            this.sandbox = sandbox;
        }

        [Fact]
        public void BackupFile_SendsAFolderThenOnlyWhatChanged()
        {
            string appData = sandbox.NewAppData();
            string folder = Path.Combine(appData, "docs");
            // The nested folder checks that a folder record is walked into subfolders: a.txt,
            // sub/b.txt and the single c.txt make the three files counted below.
            Directory.CreateDirectory(Path.Combine(folder, "sub"));
            File.WriteAllText(Path.Combine(folder, "a.txt"), "alpha");
            File.WriteAllText(Path.Combine(folder, "sub", "b.txt"), "beta");
            string single = Path.Combine(appData, "c.txt");
            File.WriteAllText(single, "gamma");
            CloudBlobContainer container = sandbox.Container("docs");
            container.Create();
            // Plan 1, named Docs, writes to container "docs"; FileRecord always sets SchedulerId
            // 1, so both records belong to this plan.
            Sandbox.Add(appData, "Scheduler", Sandbox.Plan(1, "Docs", "docs", "BackupFile"));
            Sandbox.Add(appData, "FileUpload", FileRecord(1, folder));
            Sandbox.Add(appData, "FileUpload", FileRecord(2, single));

            string mail = sandbox.Run(appData, "Docs/BackupFile");

            // Blobs are named by the full local path, so lookups use the same Path.Combine
            // results; a flat listing returns every blob, and all of them are expected to be block
            // blobs.
            var blobs = container.ListBlobs(null, true).Cast<CloudBlockBlob>().ToDictionary(b => b.Name, b => b.DownloadText());
            Assert.Equal(3, blobs.Count);
            Assert.Equal("alpha", blobs[Path.Combine(folder, "a.txt")]);
            Assert.Equal("beta", blobs[Path.Combine(folder, "sub", "b.txt")]);
            Assert.Equal("gamma", blobs[single]);
            // Element("file") takes the first record, the folder (FileID 1), whose count moves
            // once per run that sends anything from it.
            XElement record = XDocument.Load(Sandbox.DataFile(appData, "FileUpload")).Root.Element("file");
            Assert.Equal("1", record.Attribute("UploadCount").Value);
            Assert.Equal("true", record.Attribute("IsUploaded").Value);
            XElement history = XDocument.Load(Sandbox.DataFile(appData, "UploadedHistory")).Root.Elements("upload").Single();
            // 3 scanned = 2 files under the folder + 1 single file, all uploaded, none failed, all
            // under plan 1.
            Assert.Equal(new[] { "1", "3", "3", "0" }, new[] { "SchedulerId", "TotalScanFiles", "TotalUploadFiles", "FailedFiles" }.Select(a => history.Attribute(a).Value));
            // The log is named after the plan; Single also proves that only one log exists after
            // the first run.
            string log = Directory.GetFiles(Path.Combine(appData, "T Box", "Logs"), "*-Docs.csv").Single();
            // Column 4 of every log line is "Yes" for a file that was sent.
            Assert.All(File.ReadAllLines(log), line => Assert.Equal("Yes", line.Split(',')[3]));
            Assert.Equal(3, File.ReadAllLines(log).Length);
            Assert.Contains("To: ann@example.com", mail);
            Assert.Contains("Upload report - Docs", mail);
            Assert.Contains("Dear Ann,", mail);
            Assert.Contains("Files scanned: 3<br/>Files failed: 0<br/>Files uploaded: 3<br/>", mail);
            Assert.Contains("filename=" + Path.GetFileName(log), mail);

            // The log is named to the second: the next run must fall in another second.
            Thread.Sleep(1100);
            // Only b.txt changes, so the second run still scans 3 files but sends 1.
            File.WriteAllText(Path.Combine(folder, "sub", "b.txt"), "beta two");
            mail = sandbox.Run(appData, "Docs/BackupFile");

            Assert.Equal("beta two", container.GetBlockBlobReference(Path.Combine(folder, "sub", "b.txt")).DownloadText());
            Assert.Contains("Files scanned: 3<br/>Files failed: 0<br/>Files uploaded: 1<br/>", mail);
            // The new log is told apart from the first only by its name, which the sleep above
            // makes differ.
            string second = Directory.GetFiles(Path.Combine(appData, "T Box", "Logs"), "*-Docs.csv").Single(f => f != log);
            Assert.StartsWith(Path.Combine(folder, "sub", "b.txt") + ",", File.ReadAllLines(second).Single());
            // The folder record goes from 1 to 2 because one of its files was sent again.
            Assert.Equal("2", XDocument.Load(Sandbox.DataFile(appData, "FileUpload")).Root.Element("file").Attribute("UploadCount").Value);
        }

        [Fact]
        public void BackupFile_LeavesARecordWhoseFileFailedUnstamped_AndSendsItNextRun()
        {
            string appData = sandbox.NewAppData();
            string single = Path.Combine(appData, "c.txt");
            File.WriteAllText(single, "gamma");
            Sandbox.Add(appData, "Scheduler", Sandbox.Plan(1, "Retry", "retry", "BackupFile"));
            Sandbox.Add(appData, "FileUpload", FileRecord(1, single));

            // The plan's container is not there yet, so the upload fails.
            string mail = sandbox.Run(appData, "Retry/BackupFile");

            // With the upload failed, UploadCount stays 0, which is what makes the record eligible
            // again once the container exists.
            Assert.Contains("Files failed: 1<br/>", mail);
            Assert.Equal("0", XDocument.Load(Sandbox.DataFile(appData, "FileUpload")).Root.Element("file").Attribute("UploadCount").Value);
            sandbox.Container("retry").Create();
            sandbox.Run(appData, "Retry/BackupFile");
            Assert.Equal("gamma", sandbox.Container("retry").GetBlockBlobReference(single).DownloadText());
        }

        /// <summary>
        /// Builds a record in the state of a file never sent: not uploaded, count 0, plan 1.
        /// </summary>
        static XElement FileRecord(int id, string path) => new XElement("file", new XAttribute("FileID", id), new XAttribute("SchedulerId", 1),
            new XAttribute("FilePath", path), new XAttribute("IsUploaded", false), new XAttribute("UploadTime", DateTime.Now),
            new XAttribute("SizeInMB", "0"), new XAttribute("InsertTime", DateTime.Now), new XAttribute("UploadCount", 0));

        [Fact]
        public void RestoreFile_WritesTheContainerUnderRestorePath()
        {
            string appData = sandbox.NewAppData();
            string restorePath = Path.Combine(appData, "restore");
            CloudBlobContainer container = sandbox.Container("vault");
            container.Create();
            // Names like "C:/data/a.txt" are restored under restorePath as C\data\a.txt, with the
            // drive colon dropped.
            container.GetBlockBlobReference("C:/data/a.txt").UploadText("alpha");
            container.GetBlockBlobReference("C:/data/sub/b.txt").UploadText("beta");
            // A page blob is included so that both blob kinds are restored; its 512 bytes are one
            // full page.
            container.GetPageBlobReference("C:/data/p.bin").UploadFromByteArray(new byte[512], 0, 512);
            // Older, longer files stand where the blobs are restored.
            Directory.CreateDirectory(Path.Combine(restorePath, "C", "data"));
            // These files are longer than the blobs, so the asserts below fail if a restore writes
            // over a file without cutting it to the new length: 512 bytes over 1024 must leave
            // exactly 512.
            File.WriteAllText(Path.Combine(restorePath, "C", "data", "a.txt"), "an older and longer alpha");
            File.WriteAllBytes(Path.Combine(restorePath, "C", "data", "p.bin"), new byte[1024]);
            Sandbox.Add(appData, "Scheduler", Sandbox.Plan(4, "Back", "vault", "RestoreFile"));
            Sandbox.Add(appData, "FileRestore", new XElement("file", new XAttribute("RestoreId", 1), new XAttribute("SchedulerId", 4),
                new XAttribute("FilePath", appData), new XAttribute("IsRestored", false), new XAttribute("RestoredTime", DateTime.Now),
                new XAttribute("SizeInMB", "0"), new XAttribute("InsertTime", DateTime.Now), new XAttribute("RestoreCount", 0),
                new XAttribute("RestorePath", restorePath)));

            string mail = sandbox.Run(appData, "Back/RestoreFile");

            Assert.Equal("alpha", File.ReadAllText(Path.Combine(restorePath, "C", "data", "a.txt")));
            Assert.Equal("beta", File.ReadAllText(Path.Combine(restorePath, "C", "data", "sub", "b.txt")));
            Assert.Equal(512, new FileInfo(Path.Combine(restorePath, "C", "data", "p.bin")).Length);
            XElement record = XDocument.Load(Sandbox.DataFile(appData, "FileRestore")).Root.Element("file");
            Assert.Equal("1", record.Attribute("RestoreCount").Value);
            Assert.Equal("true", record.Attribute("IsRestored").Value);
            Assert.Contains("To: ann@example.com", mail);
            Assert.Contains("Restore report - Back", mail);
            // 3 scanned = two block blobs + one page blob.
            Assert.Contains("Files scanned: 3<br/>Files failed: 0<br/>Files restored: 3<br/>", mail);
        }

        [Fact]
        public void RestoreFilesType_SkipsAndCountsANameThatClimbsOutOfRestorePath()
        {
            // The storage services fold ".." out of the names they store, so the blob is made
            // as a listing makes it.
            string appData = sandbox.NewAppData();
            // A non-public constructor taking name, snapshot and container builds a blob whose
            // name keeps "..". From restore\x, two steps up reach appData, which is where evil.txt
            // would land.
            var blob = (CloudBlockBlob)Activator.CreateInstance(typeof(CloudBlockBlob), BindingFlags.NonPublic | BindingFlags.Instance, null,
                new object[] { "x/../../evil.txt", null, sandbox.Container("vault") }, null);
            // FilesFailed is a static counter kept across calls in this process, so the test
            // checks that it grows by one rather than for a fixed value.
            double failed = AzureUploader.Program.FilesFailed;

            AzureUploader.Program.RestoreFilesType(new[] { blob }, appData, Path.Combine(appData, "restore"));

            Assert.Equal(failed + 1, AzureUploader.Program.FilesFailed);
            Assert.False(File.Exists(Path.Combine(appData, "evil.txt")));
        }

        /// <summary>
        /// Each row gives a command-line argument, the expected recipient and a phrase from the
        /// error mail. An empty argument, a plan name with no action, a plan with an empty
        /// container, and a valid plan with no file records each produce their own mail.
        /// </summary>
        [Theory]
        [InlineData("", "no-reply@mailer.example", "No backup parameter is pass")]
        [InlineData("Docs", "no-reply@mailer.example", "Message - Index was outside the bounds of the array.")]
        [InlineData("NoBox/BackupFile", "ann@example.com", "Invalid account credentials")]
        [InlineData("Docs/BackupFile", "no-reply@mailer.example", "tbl_FileUpload records not found")]
        public void ErrorMails(string argument, string to, string message)
        {
            string appData = sandbox.NewAppData();
            Sandbox.Add(appData, "Scheduler", Sandbox.Plan(1, "Docs", "docs", "BackupFile"));
            // Plan 2 has an empty container name; its error goes to the plan's own recipient,
            // while the other cases go to a fixed address.
            Sandbox.Add(appData, "Scheduler", Sandbox.Plan(2, "NoBox", "", "BackupFile"));

            string mail = sandbox.Run(appData, argument);

            Assert.Contains("To: " + to, mail);
            Assert.Contains(message, mail);
        }
    }
}
