/*
 * Runs the crash and bug reporters against a local RedmineServer that writes each filed issue into
 * a temporary folder. Each test gets a fresh server and folder from the constructor, and Dispose
 * stops the server and deletes the folder. The tests check the filed fields, the zipped
 * attachment's entries and the error raised on rejected credentials.
 */
using System;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Xml.Linq;
using Redmine;
using WELNEVEL.NAVIS.BugReporter;
using Xunit;

namespace Navis.Tests
{
    public class ReporterTests : IDisposable
    {
        private readonly string _folder = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
        private readonly string _uri;
        private readonly RedmineServer _server;

        public ReporterTests()
        {
            // Binding to port 0 lets the system pick a free port; the listener is stopped at once
            // so the server can take that port.
            var free = new TcpListener(IPAddress.Loopback, 0);
            free.Start();
            int port = ((IPEndPoint)free.LocalEndpoint).Port;
            free.Stop();
            _uri = string.Format("http://localhost:{0}/", port);
            _server = new RedmineServer(port, "navis", new[] { "Bug", "Crash" }, "reporter", "secret", Path.Combine(_folder, "tracker"));
            _server.Start();
        }

        public void Dispose()
        {
            _server.Stop();
            Directory.Delete(_folder, true);
        }

        private RedmineRestParams Params(string password)
        {
            return new RedmineRestParams(_uri, "navis", "Crash", "reporter", password, "[Navis] Main Exception", "Unix x64:True", "1.2.3", "ABC-123");
        }

        [Fact]
        public void CrashReportFilesAnIssueWithTheLogsZipped()
        {
            string logs = Directory.CreateDirectory(Path.Combine(_folder, "logs")).FullName;
            File.WriteAllText(Path.Combine(logs, "Navis.log"), "log");
            string data = Directory.CreateDirectory(Path.Combine(_folder, "Data", "routes")).Parent.FullName;
            File.WriteAllText(Path.Combine(data, "routes", "route.xml"), "route");

            // A folder that does not exist is passed among the log folders, so the report is
            // expected to go through without it.
            Reporter.CrashReport(Params("secret"), new InvalidOperationException("chart missing"),
                new[] { logs, Path.Combine(_folder, "none") }, new[] { data }, null);

            XElement issue = XElement.Load(Path.Combine(_folder, "tracker", "issue-1.xml"));
            // The test expects "Crash", the second tracker the server was given, to be filed as
            // tracker 2.
            Assert.Equal("2", (string)issue.Element("tracker_id"));
            Assert.Equal("[Navis] Main Exception", (string)issue.Element("subject"));
            string description = (string)issue.Element("description");
            foreach (string text in new[] { "Unix x64:True", "1.2.3", "ABC-123", "chart missing" })
            {
                Assert.Contains(text, description);
            }
            using (ZipArchive zip = ZipFile.OpenRead(Directory.GetFiles(Path.Combine(_folder, "tracker", "issue-1")).Single()))
            {
                // Entries are sorted ordinally so the check does not depend on archive order;
                // files from the data folder keep their path under "Data", while log files sit at
                // the root.
                Assert.Equal(new[] { "Data/routes/route.xml", "Navis.log" }, zip.Entries.Select(e => e.FullName).OrderBy(n => n, StringComparer.Ordinal));
            }

            Reporter.BugReport(Params("secret"), new InvalidOperationException("chart missing"), new[] { logs }, new[] { data }, null);
            Assert.True(File.Exists(Path.Combine(_folder, "tracker", "issue-2.xml")));
            // The bug report is expected to create the issue folder but attach nothing to it.
            Assert.Empty(Directory.GetFiles(Path.Combine(_folder, "tracker", "issue-2")));
        }

        [Fact]
        public void CrashReportWithRefusedCredentialsThrows()
        {
            Assert.Throws<WebException>(() => Reporter.CrashReport(Params("wrong"), new Exception(), new string[0], new string[0], null));
        }
    }
}
