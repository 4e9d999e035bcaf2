/*
 * Runs StorQMLoader against a local SqmServer process. The fixture writes two reports into a temp
 * directory and starts the server on a free port with a username and password. It then routes all
 * WebRequest traffic to that server by setting the default proxy. One server is shared by the
 * whole class through IClassFixture, but each test builds its own loader, and every Status change
 * is recorded into _statuses. The tests cover login, report listing, downloading and saving by
 * date, session persistence, and logoff.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Threading.Tasks;
using Day2Checking.Class;
using Day2Checking.Exceptions;
using Xunit;

namespace Day2Checking.Tests
{
    /// <summary>
    /// stubs/SqmServer on a free loopback port, reached as the program reaches it: through the proxy.
    /// </summary>
    public sealed class SqmServerFixture : IDisposable
    {
        public static readonly DateTime Date = new DateTime(2026, 3, 5);
        /// <summary>
        /// A GUID-named directory keeps each fixture's reports apart from other runs.
        /// </summary>
        public string ReportsDir { get; } = Path.Combine(Path.GetTempPath(), "sqm-" + Guid.NewGuid().ToString("N"));
        /// <summary>
        /// 130 lines, long enough that the download must span more than one page.
        /// </summary>
        public string LongReport { get; } = string.Concat(Enumerable.Range(1, 130).Select(i => $"XC0122 LINE {i:000}\r\n"));
        private readonly Process _server;

        public SqmServerFixture()
        {
            Directory.CreateDirectory(Path.Combine(ReportsDir, "2026-03-05"));
            File.WriteAllText(Path.Combine(ReportsDir, "2026-03-05", "XC0122.txt"), LongReport);
            File.WriteAllText(Path.Combine(ReportsDir, "2026-03-05", "XS0404.txt"), "XS0404 ONE LINE\r\n");
            // Binding port 0 makes the OS choose a free port, which is read back and released so
            // the server can take it.
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            // Passes the port, the reports directory and the login pair; run from BaseDir, where
            // SqmServer.exe is expected.
            _server = Process.Start(new ProcessStartInfo("mono", $"SqmServer.exe {port} \"{ReportsDir}\" user01 secret")
            { UseShellExecute = false, WorkingDirectory = TestEnv.BaseDir });
            // Every WebRequest now goes through the stub, whatever host the loader names.
            WebRequest.DefaultWebProxy = new WebProxy($"http://127.0.0.1:{port}");
            // Tries to connect up to 100 times, 200 ms apart (about 20 seconds), before giving up.
            for (int i = 0; i < 100; i++)
            {
                try
                {
                    new TcpClient("127.0.0.1", port).Close();
                    return;
                }
                catch (SocketException)
                {
                    Thread.Sleep(200);
                }
            }
            throw new TimeoutException("SqmServer did not start.");
        }

        public void Dispose()
        {
            // Kills the server only if it is still running, then removes the temp reports.
            if (!_server.HasExited) _server.Kill();
            Directory.Delete(ReportsDir, true);
        }
    }

    public class StorQMTests : IClassFixture<SqmServerFixture>
    {
        private readonly SqmServerFixture _server;
        private readonly ListLogger _log = new ListLogger();
        private readonly List<SqmStatus> _statuses = new List<SqmStatus>();

        public StorQMTests(SqmServerFixture server)
        {
            _server = server;
        }

        private StorQMLoader NewLoader()
        {
            var loader = new StorQMLoader(_log);
            // The handler reads Status when the event fires, so _statuses lists every state in
            // order.
            loader.statusChanted += () => _statuses.Add(loader.Status);
            return loader;
        }

        private static SQReport Report(StorQMLoader loader, string name)
        {
            // Single throws unless the list holds exactly one report of that name.
            return loader.ReportList.Single(x => x.ReportName == name);
        }

        [Fact]
        public async Task Login_TakesTheLoginPageCredentials_ListsReports_AndRaisesTheStatusChange()
        {
            var loader = NewLoader();
            Assert.Equal(SqmStatus.Disconnected, loader.Status);

            var session = await loader.Login();

            // Only one status event is raised. A second Login returns the same session object
            // without raising another.
            Assert.Equal(new[] { SqmStatus.Connected }, _statuses.ToArray());
            Assert.Equal("user01", loader.Username);
            Assert.Contains($"SessionID:{session.SessionId}", _log.Lines);
            Assert.Equal(new[] { "XC0122", "XS0404" }, loader.ReportList.Select(x => x.ReportName).OrderBy(x => x));
            Assert.Same(session, await loader.Login());
        }

        [Fact]
        public async Task Login_WithAWrongUser_FailsAndStaysDisconnected()
        {
            var loader = NewLoader();
            // GetLoginInfo fills the credentials; overwriting Username afterwards makes the server
            // refuse the login.
            Assert.True(loader.GetLoginInfo());
            loader.Username = "intruder";

            var error = await Assert.ThrowsAsync<Exception>(() => loader.Login());

            Assert.Equal("Login failed", error.Message);
            Assert.Equal(SqmStatus.Disconnected, loader.Status);
            // A failed login raises no status event, and the server's reason is logged with a
            // StorQM: prefix.
            Assert.Empty(_statuses);
            Assert.Contains(_log.Lines, x => x.StartsWith("StorQM:Invalid user id"));
        }

        [Fact]
        public async Task LoadReport_ReturnsEveryPage_AndSaveReportKeepsItByDate()
        {
            var loader = NewLoader();
            await loader.Login();
            var env = new TestEnv();

            string text = loader.LoadReport(Report(loader, "XC0122"), SqmServerFixture.Date);
            // SaveReport writes to BaseDir/Report/yyyy-MM-dd/name.txt, which the next two asserts
            // read back.
            env.Service.SaveReport("XC0122", text, SqmServerFixture.Date);

            Assert.Equal(_server.LongReport, text);
            Assert.Equal(_server.LongReport, File.ReadAllText(Path.Combine(TestEnv.BaseDir, "Report", "2026-03-05", "XC0122.txt")));
            Assert.Equal(_server.LongReport, env.Service.LoadReport("XC0122", SqmServerFixture.Date));
        }

        [Fact]
        public async Task LoadReport_OfADateWithNoReport_ThrowsTheServersReason()
        {
            var loader = NewLoader();
            await loader.Login();

            var error = Assert.Throws<SQMException>(() => loader.LoadReport(Report(loader, "XS0404"), SqmServerFixture.Date.AddDays(1)));

            // The server's reason reaches the caller as an SQMException message, with the date
            // written month first.
            Assert.Equal("Report XS0404 has no data for 03/06/2026.", error.Message);
        }

        [Fact]
        public async Task Session_IsKeptAcrossRuns_UsedByKnownId_AndLoggedOff()
        {
            var first = NewLoader();
            var session = await first.Login();
            // SaveSession writes session.ini in BaseDir; DeleteLocalSession removes it again.
            first.SaveSession();

            var second = NewLoader();
            // Restores the connected status, session id and report list without logging in.
            second.LoadLocalSession();
            Assert.Equal(SqmStatus.Connected, second.Status);
            Assert.Equal(session.SessionId, second.Session.SessionId);
            Assert.Equal(first.ReportList.Select(x => x.ToString()), second.ReportList.Select(x => x.ToString()));
            Assert.Equal("XS0404 ONE LINE\r\n", second.LoadReport(Report(second, "XS0404"), SqmServerFixture.Date));
            second.DeleteLocalSession();
            Assert.False(File.Exists(Path.Combine(TestEnv.BaseDir, "session.ini")));

            var third = NewLoader();
            // A loader given only a session id can download, here using the first loader's report
            // entry.
            third.FakeSession(session.SessionId);
            Assert.Equal("XS0404 ONE LINE\r\n", third.LoadReport(Report(first, "XS0404"), SqmServerFixture.Date));

            Assert.True(await third.Logoff());
            Assert.Equal(SqmStatus.Disconnected, third.Status);
            Assert.Equal("Already logged off", (await Assert.ThrowsAsync<Exception>(() => third.Logoff())).Message);
            // The first loader still holds the same session id, so this shows the server ended the
            // session on logoff.
            Assert.Throws<SQMException>(() => first.LoadReport(Report(first, "XS0404"), SqmServerFixture.Date));
        }

        [Fact]
        public async Task LoadReport_AfterLogoffAndLoginAgain_SendsTheNewSession()
        {
            var loader = NewLoader();
            await loader.Login();
            // The report is loaded once before logoff; after logging in again the loader must send
            // the new session rather than the old one.
            loader.LoadReport(Report(loader, "XS0404"), SqmServerFixture.Date);
            await loader.Logoff();
            await loader.Login();

            Assert.Equal("XS0404 ONE LINE\r\n", loader.LoadReport(Report(loader, "XS0404"), SqmServerFixture.Date));
            Assert.Equal(new[] { SqmStatus.Connected, SqmStatus.Disconnected, SqmStatus.Connected }, _statuses.ToArray());
        }
    }
}
