/*
 * Starts, once per test collection, the external services the tests need, and gives each test
 * helpers to build data folders and run the uploader. The constructor finds the stubs folder by
 * walking up from the test binaries. It starts Azurite with a random account key and Python's
 * debugging SMTP server on ports from FreePort, and collects the server's printed lines into
 * smtpLines. It waits until both ports accept connections before writing local.config beside the
 * binaries. Run finds the new message in smtpLines by counting END MESSAGE markers before and
 * after the uploader process. Dispose kills both processes and removes local.config and the temp
 * root.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Xml.Linq;
using Microsoft.WindowsAzure.Storage;
using Microsoft.WindowsAzure.Storage.Blob;
using Xunit;

namespace Tests
{
    /// <summary>
    /// xUnit creates one Sandbox for all classes marked [Collection("sandbox")] and disposes it
    /// after the last of their tests.
    /// </summary>
    [CollectionDefinition("sandbox")]
    public class SandboxCollection : ICollectionFixture<Sandbox> { }

    /// <summary>
    /// Azurite and an SMTP sink on free loopback ports for the whole run, the built uploader
    /// pointed at them by a local.config beside it, and a fresh AppData folder per test.
    /// </summary>
    public sealed class Sandbox : IDisposable
    {
        public const string AccountName = "tboxtest";
        /// <summary>
        /// Two GUIDs give 32 random bytes, which base64-encode to a 44-character key.
        /// </summary>
        public readonly string AccountKey = Convert.ToBase64String(Guid.NewGuid().ToByteArray().Concat(Guid.NewGuid().ToByteArray()).ToArray());
        public readonly string Root = Path.Combine(Path.GetTempPath(), "tbox-" + Guid.NewGuid().ToString("N"));
        public readonly int BlobPort = FreePort(), SmtpPort = FreePort();
        /// <summary>
        /// This is the test binaries' folder, where Run looks for the uploader exe and where
        /// local.config is written.
        /// </summary>
        public static readonly string Bin = AppDomain.CurrentDomain.BaseDirectory;
        readonly Process azurite, smtp;
        readonly List<string> smtpLines = new List<string>();

        public Sandbox()
        {
            string stubs = Bin;
            // Walks up one folder at a time until stubs/node_modules appears. TrimEnd('/') lets
            // GetDirectoryName step past a trailing slash instead of returning the same folder.
            while (!Directory.Exists(Path.Combine(stubs, "stubs", "node_modules")))
            {
                stubs = Path.GetDirectoryName(stubs.TrimEnd('/'));
            }
            var az = new ProcessStartInfo(Path.Combine(stubs, "stubs", "node_modules", ".bin", "azurite-blob"),
                "--blobHost 127.0.0.1 --blobPort " + BlobPort + " --location \"" + Path.Combine(Root, "azurite") + "\" --skipApiVersionCheck --silent")
            { UseShellExecute = false, RedirectStandardOutput = true };
            // Azurite takes the account from this variable as name:key, so the tests' key signs
            // its requests.
            az.EnvironmentVariables["AZURITE_ACCOUNTS"] = AccountName + ":" + AccountKey;
            azurite = Process.Start(az);
            // Azurite's output is read and discarded so its stdout pipe cannot fill up and stall
            // it.
            azurite.BeginOutputReadLine();
            // -u keeps Python's output unbuffered, so each printed line reaches the handler at
            // once.
            smtp = Process.Start(new ProcessStartInfo("python3", "-u -m smtpd -n -c DebuggingServer 127.0.0.1:" + SmtpPort)
            { UseShellExecute = false, RedirectStandardOutput = true });
            // Lines arrive on another thread, hence the lock shared with Run and MailCount.
            smtp.OutputDataReceived += (s, e) => { if (e.Data != null) lock (smtpLines) smtpLines.Add(e.Data); };
            smtp.BeginOutputReadLine();
            // Both services must accept connections before the config that points at them is
            // written.
            WaitForPort(BlobPort);
            WaitForPort(SmtpPort);
            // SSL off and an empty user and password suit the debugging server.
            // AzureFunctions.BlobEndpoint appends the account name to this BlobEndpoint value.
            File.WriteAllText(Path.Combine(Bin, "local.config"), "<appSettings>"
                + "<add key=\"SmtpHost\" value=\"127.0.0.1\"/><add key=\"SmtpPort\" value=\"" + SmtpPort + "\"/>"
                + "<add key=\"SmtpSsl\" value=\"false\"/><add key=\"SmtpUser\" value=\"\"/><add key=\"SmtpPassword\" value=\"\"/>"
                + "<add key=\"BlobEndpoint\" value=\"" + BlobEndpoint + "\"/></appSettings>");
        }

        /// <summary>
        /// Azurite serves accounts by path, so clients append "/tboxtest" to this URL.
        /// </summary>
        public string BlobEndpoint => "http://127.0.0.1:" + BlobPort;

        public CloudBlobContainer Container(string name)
        {
            // This is the connection string AzureFunctions.GetClient builds when BlobEndpoint is
            // set, so the test reads the same container the app wrote.
            var account = CloudStorageAccount.Parse("DefaultEndpointsProtocol=https;AccountName=" + AccountName + ";AccountKey=" + AccountKey
                + ";BlobEndpoint=" + BlobEndpoint + "/" + AccountName);
            return account.CreateCloudBlobClient().GetContainerReference(name);
        }

        /// <summary>A new roaming AppData folder with empty T Box data and log folders.</summary>
        public string NewEmptyAppData()
        {
            // A new GUID folder under Root keeps each test's files apart.
            string appData = Path.Combine(Root, Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(Path.Combine(appData, "T Box", "Data"));
            Directory.CreateDirectory(Path.Combine(appData, "T Box", "Logs"));
            return appData;
        }

        /// <summary>A new roaming AppData folder holding the data files with the test account.</summary>
        public string NewAppData()
        {
            string appData = NewEmptyAppData();
            new XElement("accounts", new XElement("account", new XAttribute("Id", "1"), new XAttribute("AccountName", AccountName),
                new XAttribute("AccessKey", AccountKey))).Save(DataFile(appData, "Account"));
            new XElement("schedulers").Save(DataFile(appData, "Scheduler"));
            new XElement("files").Save(DataFile(appData, "FileUpload"));
            new XElement("files").Save(DataFile(appData, "FileRestore"));
            new XElement("uploads").Save(DataFile(appData, "UploadedHistory"));
            return appData;
        }

        /// <summary>
        /// For example, DataFile(a, "Account") gives a/T Box/Data/Account.xml.
        /// </summary>
        public static string DataFile(string appData, string name) => Path.Combine(appData, "T Box", "Data", name + ".xml");

        /// <summary>Adds a record to one of the data files, in the shape the desktop app writes.</summary>
        public static void Add(string appData, string file, XElement record)
        {
            // The record is appended last, after anything already in the file.
            XDocument doc = XDocument.Load(DataFile(appData, file));
            doc.Root.Add(record);
            doc.Save(DataFile(appData, file));
        }

        public static XElement Plan(int id, string name, string container, string type) => new XElement("scheduler",
            new XAttribute("SchedulerId", id), new XAttribute("SchedulerName", name), new XAttribute("MailId", "ann@example.com"),
            new XAttribute("ContactName", "Ann"), new XAttribute("ContainerName", container), new XAttribute("Type", type),
            new XAttribute("CreateDate", DateTime.Now), new XAttribute("Active", true));

        /// <summary>
        /// Runs the uploader as the task scheduler does, one process a run, and returns the one
        /// mail that the run sends, its quoted-printable lines joined.
        /// </summary>
        public string Run(string appData, string argument)
        {
            // Counted before the run so that only a mail from this run is accepted.
            int before = MailCount();
            var psi = new ProcessStartInfo("mono", "\"" + Path.Combine(Bin, "ZenmezoAzureBackup.exe") + "\" " + argument) { UseShellExecute = false };
            // Points the uploader's roaming AppData at this test's folder. MONO_IOMAP=all lets
            // backslash-joined paths resolve on Unix.
            psi.EnvironmentVariables["XDG_CONFIG_HOME"] = appData;
            psi.EnvironmentVariables["MONO_IOMAP"] = "all";
            using (Process p = Process.Start(psi))
            {
                Assert.True(p.WaitForExit(120000), "the uploader did not end");
            }
            // Polls up to 100 × 100 ms, about 10 s, for the sink to print the mail.
            for (int i = 0; i < 100 && MailCount() == before; i++)
            {
                Thread.Sleep(100);
            }
            // Exactly one new mail, the run's report, must have arrived.
            Assert.Equal(before + 1, MailCount());
            lock (smtpLines)
            {
                // The last MESSAGE FOLLOWS marks the newest mail. The lines after it, up to END
                // MESSAGE, are its headers and body.
                int start = smtpLines.FindLastIndex(l => l.Contains("MESSAGE FOLLOWS"));
                var mail = new StringBuilder();
                foreach (string line in smtpLines.Skip(start + 1).TakeWhile(l => !l.Contains("END MESSAGE")))
                {
                    // The sink prints each line as a Python bytes literal: b'...'.
                    string text = line.Substring(2, line.Length - 3).Replace("\\'", "'").Replace("\\\\", "\\");
                    // A trailing = is a quoted-printable soft break, so "Files upl=" followed by
                    // "oaded: 1" becomes "Files uploaded: 1". Other lines end with a newline.
                    mail.Append(text.EndsWith("=") ? text.Substring(0, text.Length - 1) : text + "\n");
                }
                return mail.ToString();
            }
        }

        int MailCount()
        {
            // Each printed mail ends with one END MESSAGE line, so this counts mails.
            lock (smtpLines) return smtpLines.Count(l => l.Contains("END MESSAGE"));
        }

        static int FreePort()
        {
            // Port 0 lets the OS pick a free port. The listener stops at once so the service can
            // bind that port.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }

        static void WaitForPort(int port)
        {
            // 300 tries 100 ms apart give about 30 s before the timeout.
            for (int i = 0; i < 300; i++)
            {
                try
                {
                    // A successful connect means something now listens there.
                    using (new TcpClient("127.0.0.1", port)) return;
                }
                catch (SocketException)
                {
                    Thread.Sleep(100);
                }
            }
            throw new TimeoutException("nothing listens on port " + port);
        }

        public void Dispose()
        {
            foreach (Process p in new[] { azurite, smtp })
            {
                // Kill on a process that has already exited throws InvalidOperationException,
                // which is ignored.
                try { p.Kill(); p.WaitForExit(5000); } catch (InvalidOperationException) { }
            }
            File.Delete(Path.Combine(Bin, "local.config"));
            // A file still held open can make the delete fail, and that IOException is ignored.
            try { Directory.Delete(Root, true); } catch (IOException) { }
        }
    }
}
