/*
 * Tests the desktop app's XML data layer, its container calls and one full uploader run, using the
 * shared Sandbox fixture. Each data test gets its own empty AppData folder through NewXml, which
 * sets XDG_CONFIG_HOME before constructing ConnectionsXml. The container test and the end-to-end
 * test use the Azurite account that the fixture started. The end-to-end test saves a plan as the
 * dialogs do, runs the built uploader, and checks both the uploaded blob and the report mail.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Resources;
using System.Xml.Linq;
using AzureUploader;
using GarnoDor.Logics;
using ConnectionsXml = GarnoDor.Logics.ConnectionsXml;
using Microsoft.WindowsAzure.Storage.Blob;
using Xunit;

namespace Tests
{
    /// <summary>The desktop app's data files and storage calls, which run without its windows.</summary>
    [Collection("sandbox")]
    public class DesktopTests
    {
        /// <summary>
        /// One instance is shared by every test in the collection.
        /// </summary>
        readonly Sandbox sandbox;

        public DesktopTests(Sandbox sandbox)
        {
            this.sandbox = sandbox;
        }

        /// <summary>A ConnectionsXml on an AppData folder of its own, with no data files yet.</summary>
        ConnectionsXml NewXml(out string appData)
        {
            appData = sandbox.NewEmptyAppData();
            // On Mono, roaming AppData resolves from XDG_CONFIG_HOME. The variable is
            // process-wide, and tests in one collection run one at a time, so each test sees only
            // its own folder.
            Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", appData);
            return new ConnectionsXml();
        }

        [Fact]
        public void StartupUri_FindsTheMainWindowAtTheRootOfTheAppsResources()
        {
            // XAML pages are stored in this compiled resource set under lowercase .baml keys. A
            // StartupUri of MainWindow.xaml therefore needs "mainwindow.baml" at the root, not
            // inside a folder.
            using (Stream stream = typeof(ConnectionsXml).Assembly.GetManifestResourceStream("GarnoDor.g.resources"))
            using (var reader = new ResourceReader(stream))
            {
                List<string> names = reader.Cast<System.Collections.DictionaryEntry>().Select(e => (string)e.Key).ToList();
                Assert.Contains("mainwindow.baml", names);
            }
        }

        [Fact]
        public void InitializeXmlFiles_CreatesTheMissingFilesAndKeepsThePresentOne()
        {
            ConnectionsXml xml = NewXml(out string appData);
            // Only Account.xml exists beforehand, and its text must come back byte for byte.
            const string account = "<accounts><account Id=\"1\" AccountName=\"kept\" AccessKey=\"a2V5\" /></accounts>";
            File.WriteAllText(Sandbox.DataFile(appData, "Account"), account);

            xml.InitializeXmlFiles();

            Assert.Equal(account, File.ReadAllText(Sandbox.DataFile(appData, "Account")));
            // Each of the other files must now exist with this root name and no records.
            var roots = new Dictionary<string, string> { { "Scheduler", "schedulers" }, { "FileUpload", "files" }, { "FileRestore", "files" }, { "UploadedHistory", "uploads" } };
            foreach (var file in roots)
            {
                XElement root = XDocument.Load(Sandbox.DataFile(appData, file.Key)).Root;
                Assert.Equal(file.Value, root.Name.LocalName);
                Assert.False(root.HasElements);
            }
        }

        [Fact]
        public void SaveAccountDetails_SavesTheAccountThenUpdatesIt()
        {
            ConnectionsXml xml = NewXml(out string appData);
            xml.InitializeXmlFiles();
            // Freshly initialized files give an account with a null name rather than an exception.
            Assert.Null(xml.GetAccountDetails().AccountName);

            xml.SaveAccountDetails("first", "a2V5MQ==");
            // The second save must replace the first, leaving one account element that holds the
            // second values.
            xml.SaveAccountDetails("second", "a2V5Mg==");

            AccountDetails account = xml.GetAccountDetails();
            Assert.Equal("second", account.AccountName);
            Assert.Equal("a2V5Mg==", account.AccessKey);
            Assert.Single(XDocument.Load(Sandbox.DataFile(appData, "Account")).Root.Elements("account"));
        }

        [Fact]
        public void Plans_AreNumberedFromTheLargestId_ListedByType_AndLookedUpByName()
        {
            ConnectionsXml xml = NewXml(out string appData);
            xml.InitializeXmlFiles();
            // The first plan in an empty file gets id 1.
            Assert.Equal(1, xml.InsertNewScheduler(NewPlan("Docs", "docs", "BackupFile")));
            // A plan with id 5 is written directly, so the next id is the largest plus one, 6, not
            // the count plus one, 3.
            Sandbox.Add(appData, "Scheduler", Sandbox.Plan(5, "Back", "docs", "RestoreFile"));

            Assert.Equal(6, xml.InsertNewScheduler(NewPlan("Photos", "photos", "BackupFile")));
            // File ids are numbered within the upload file from 1, independent of plan ids.
            Assert.Equal(1, xml.InsertNewFileUpload(NewFile(6, "/data/a")));
            Assert.Equal(2, xml.InsertNewFileUpload(NewFile(6, "/data/b")));
            // Restore records are numbered on their own, so this one is 1 even after two uploads.
            Assert.Equal(1, xml.InsertNewFileRestore(new FileRestore { SchedulerId = 5, FilePath = appData, SizeInMB = "0", RestorePath = "/restore" }));

            Assert.True(xml.IsExistsSchedulerName("Photos"));
            // The name lookup is case-sensitive: "photos" is a container name, not a plan name.
            Assert.False(xml.IsExistsSchedulerName("photos"));
            // Plans come back in insertion order, filtered on Type.
            Assert.Equal(new[] { "Docs", "Photos" }, xml.SelectSchedulerList("BackupFile"));
            Assert.Equal(new[] { "Back" }, xml.SelectSchedulerList("RestoreFile"));
            Assert.Equal("photos", xml.SelectContainer("Photos"));
            // An unknown plan name gives null.
            Assert.Null(xml.SelectContainer("Nothing"));
        }

        [Fact]
        public void AzureFunctions_CreatesListsAndDeletesContainers()
        {
            var azure = new AzureFunctions();
            string name = Sandbox.AccountName, key = sandbox.AccountKey;

            azure.CreateContainer(name, key, "hub-one");
            azure.CreateContainer(name, key, "hub-two");

            Assert.True(azure.IsContainerExist(name, key, "hub-one"));
            Assert.False(azure.IsContainerExist(name, key, "hub-three"));
            // Filtering on the hub- prefix ignores containers other tests made in the same
            // Azurite. The listing returns names in order, which the expected arrays rely on.
            Assert.Equal(new[] { "hub-one", "hub-two" }, azure.GetAllContainers(name, key).Where(c => c.StartsWith("hub-")));
            // The lazy listing must yield the same names as the full list.
            Assert.Equal(new[] { "hub-one", "hub-two" }, azure.GetAllContainersOneByOne(name, key).Where(c => c.StartsWith("hub-")));
            azure.DeleteContainers(name, key, new List<string> { "hub-one", "hub-two" });
            Assert.DoesNotContain(azure.GetAllContainers(name, key), c => c.StartsWith("hub-"));
        }

        [Fact]
        public void APlanSavedByTheApp_IsBackedUpByTheUploader()
        {
            ConnectionsXml xml = NewXml(out string appData);
            // The data to back up sits inside the test's own AppData folder.
            string folder = Path.Combine(appData, "photos");
            Directory.CreateDirectory(folder);
            File.WriteAllText(Path.Combine(folder, "p.jpg"), "picture");
            xml.InitializeXmlFiles();
            xml.SaveAccountDetails(Sandbox.AccountName, sandbox.AccountKey);
            // The container is created up front, so the run uploads into one that already exists.
            new AzureFunctions().CreateContainer(Sandbox.AccountName, sandbox.AccountKey, "joined");
            // As BackupCreateDialog's SchedulerSave and InsertFiles save a plan.
            int schedulerId = xml.InsertNewScheduler(NewPlan("Joined", "joined", "BackupFile"));
            // The folder is registered, not the file, so the run must walk the folder to find
            // p.jpg.
            xml.InsertNewFileUpload(NewFile(schedulerId, folder));

            // The argument gives the plan name and its type, separated by a slash.
            string mail = sandbox.Run(appData, "Joined/BackupFile");

            // Single requires exactly one blob in the flat listing, named with the file's full
            // local path.
            CloudBlockBlob blob = sandbox.Container("joined").ListBlobs(null, true).Cast<CloudBlockBlob>().Single();
            Assert.Equal(Path.Combine(folder, "p.jpg"), blob.Name);
            Assert.Equal("picture", blob.DownloadText());
            // Run joins soft-wrapped quoted-printable lines, so the phrase is found whole.
            Assert.Contains("Files uploaded: 1<br/>", mail);
        }

        static Scheduler NewPlan(string name, string container, string type) => new Scheduler
        {
            SchedulerName = name, MailId = "ann@example.com", ContactName = "Ann", ContainerName = container,
            Type = type, CreateDate = DateTime.Now, Active = true
        };

        static FileUpload NewFile(int schedulerId, string path) => new FileUpload
        {
            FilePath = path, SchedulerId = schedulerId, IsUploaded = false, InsertTime = DateTime.Now,
            SizeInMB = "0.01", UploadCount = 0, UploadTime = DateTime.Now
        };
    }
}
