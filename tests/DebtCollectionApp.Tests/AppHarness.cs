/*
 * Runs the back office server as a child process on a free loopback port, shared by every test in
 * the "app" collection, and drives the app through one PhoneSession per AppPhone, where each text
 * command returns the new screen as text. BackOffice must be up first: its constructor waits for
 * /Portal to answer and only then sets DEBTCOLLECTION_API, while each AppPhone sets its own
 * DEBTCOLLECTION_* variables and resets static InfoData before starting its session. These
 * variables and statics are process-wide, and test parallelization is turned off for the whole
 * assembly. SignIn, PickClient, Open and VisitTo chain commands and return the phone, and
 * DeviceCulture switches the current culture for a test's scope.
 */
using System;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Sockets;
using System.Text.RegularExpressions;
using System.Threading;
using DebtCollectionApp.Services;
using DebtCollectionApp.Utility;
using Newtonsoft.Json.Linq;
using Phone;
using Xamarin.Forms;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace DebtCollectionApp.Tests
{
    /// <summary>
    /// xUnit builds one BackOffice for all test classes marked [Collection("app")] and disposes it
    /// after the last of them, so the server process starts once per run.
    /// </summary>
    [CollectionDefinition("app")]
    public class AppCollection : ICollectionFixture<BackOffice> { }

    /// <summary>
    /// The back office stand-in on a free 127.0.0.1 port, for every test of the run.
    /// </summary>
    public class BackOffice : IDisposable
    {
        readonly Process _server;
        readonly HttpClient _http = new HttpClient();

        public BackOffice()
        {
            // Binding to port 0 makes the OS choose a free port; the listener is stopped at once
            // so the server process can bind the same number through --urls.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            var port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            Address = $"http://127.0.0.1:{port}/";
            var root = AppDomain.CurrentDomain.BaseDirectory;
            while (!File.Exists(Path.Combine(root, "DebtCollectionApp.sln"))) root = Path.GetDirectoryName(root);
            var server = Path.Combine(root, "stubs", "Server", "bin", "Debug", "net10.0", "Server.dll");
            _server = Process.Start(new ProcessStartInfo("dotnet", $"\"{server}\" --urls http://127.0.0.1:{port}")
            {
                UseShellExecute = false,
                RedirectStandardOutput = true,
                RedirectStandardError = true
            });
            // Both streams are redirected, so they are drained asynchronously by handlers that
            // drop each line; an unread pipe can fill up and stall the child process on its next
            // write.
            _server.OutputDataReceived += (sender, e) => { };
            _server.ErrorDataReceived += (sender, e) => { };
            _server.BeginOutputReadLine();
            _server.BeginErrorReadLine();
            // Polls /Portal until it answers: the filter catches failures while tries is below
            // 150, sleeping 200 ms each time, so up to 151 attempts and about 30 s of sleep; the
            // next failure escapes from Wait as an AggregateException and the fixture fails to
            // build.
            for (var tries = 0; ; tries++)
            {
                try { _http.GetStringAsync(Address + "Portal").Wait(); break; }
                catch when (tries < 150) { Thread.Sleep(200); }
            }
            // Set only after the server has answered, so anything in this process that reads
            // DEBTCOLLECTION_API gets an address that is already listening.
            Environment.SetEnvironmentVariable("DEBTCOLLECTION_API", Address);
        }

        public string Address { get; }

        /// <summary>
        /// Reads the server's in-memory lists of collections, follow-ups and orders, serialized as
        /// JSON under those names, blocking until the reply arrives.
        /// </summary>
        public JObject Store() => JObject.Parse(_http.GetStringAsync(Address + "Store").Result);

        /// <summary>
        /// DELETE /Store empties the posted collections, follow-ups and orders; seed data and the
        /// id counter are left as they are, so ids keep rising across tests.
        /// </summary>
        public void Forget() => _http.DeleteAsync(Address + "Store").Wait();

        /// <summary>
        /// Throws only on a non-success status; a save the server refuses still comes back as 200
        /// with status false in the body, which this does not check.
        /// </summary>
        public void Post(string path, HttpContent content) => _http.PostAsync(Address + path, content).Result.EnsureSuccessStatusCode();

        public void Dispose()
        {
            // Kills the server if it is still running once the collection is done.
            if (!_server.HasExited) _server.Kill();
        }
    }

    /// <summary>
    /// One phone, with its own storage, GPS fix and printer, running the app against the back office.
    /// </summary>
    public class AppPhone : IDisposable
    {
        readonly PhoneSession _session = new PhoneSession();

        /// <summary>
        /// Without home a fresh temp folder is used; passing the Home of an earlier phone reopens
        /// that phone's storage. gps is passed on as DEBTCOLLECTION_GPS text in latitude,longitude
        /// form.
        /// </summary>
        public AppPhone(string home = null, string gps = "31.9541,35.9106", bool offline = false)
        {
            Home = home ?? Path.Combine(Path.GetTempPath(), "debtcollection-" + Guid.NewGuid().ToString("N"));
            Environment.SetEnvironmentVariable("DEBTCOLLECTION_HOME", Home);
            Environment.SetEnvironmentVariable("DEBTCOLLECTION_GPS", gps);
            // A null value removes the variable, so a phone is online unless offline is asked for,
            // even right after an offline phone.
            Environment.SetEnvironmentVariable("DEBTCOLLECTION_OFFLINE", offline ? "1" : null);
            Environment.SetEnvironmentVariable("DEBTCOLLECTION_PRINTER_OUT", PrinterOut);
            // InfoData is static and outlives each session in this process, so the signed-in user,
            // page status, ClientAccountSelected and IsCheckDouble are cleared before the session
            // starts; the last two are set through reflection by property name.
            InfoData.userData = null;
            InfoData.StatusPage = StatusPage.None;
            typeof(InfoData).GetProperty(nameof(InfoData.ClientAccountSelected)).SetValue(null, null);
            typeof(InfoData).GetProperty(nameof(InfoData.IsCheckDouble)).SetValue(null, false);
            // Start returns the first screen's text, kept in Screen like the result of every later
            // command.
            Screen = _session.Start();
        }

        public string Home { get; }
        /// <summary>
        /// The app is given this file through DEBTCOLLECTION_PRINTER_OUT; the receipt test reads
        /// the printed text back from it.
        /// </summary>
        public string PrinterOut => Path.Combine(Home, "printer.txt");
        public string Screen { get; private set; }
        public Page Page => _session.VisiblePage;

        public string Do(params string[] lines)
        {
            // Sends the lines one by one in order; only the screen after the last one is kept and
            // returned.
            foreach (var line in lines) Screen = _session.Send(line);
            return Screen;
        }

        /// <summary>
        /// The number of the first line of the last screen that holds the text.
        /// </summary>
        public int Line(string text, int after = 0)
        {
            // Screen lines are numbered as "N. text"; this takes the first whose number is above
            // after and whose text holds the given text. For example Line("Entry", Line("Item
            // Orange Juice 1L")) finds the item's line and then the first Entry line below it. A
            // missing match fails the test with the whole screen in the message.
            var match = Regex.Matches(Screen, @"^\s*(\d+)\. (.*)$", RegexOptions.Multiline).Cast<Match>()
                .FirstOrDefault(m => int.Parse(m.Groups[1].Value) > after && m.Groups[2].Value.Contains(text));
            Assert.True(match != null, $"no line with \"{text}\" in:\n{Screen}");
            return int.Parse(match.Groups[1].Value);
        }

        public AppPhone SignIn(bool remember = false)
        {
            Do("type Email collector@example.com", "type Password pass123");
            // With remember, ticks the first CheckBox on the sign-in screen before Login; the
            // start test then expects the next phone on the same Home to open on MainPage.
            if (remember) Do("tap " + Line("CheckBox"));
            Do("tap Login");
            Assert.Contains("== MainPage", Screen);
            return this;
        }

        public AppPhone PickClient(string name)
        {
            Do("tap Select Client Name", "tap " + name);
            return this;
        }

        public AppPhone Open(string menuItem)
        {
            Do("menu", "tap " + menuItem);
            return this;
        }

        /// <summary>
        /// Signs in, picks a client in range and walks the visit to the given step by skipping.
        /// </summary>
        public AppPhone VisitTo(string step)
        {
            SignIn().PickClient("Al Noor Supermarket").Do("tap Order");
            // Walks the visit pages in order, stopping as soon as the screen header shows the
            // asked step; each earlier page is skipped, the order page also needs a note and Send,
            // and each page's prompt is dismissed with ok. VisitTo("FollowupSeedingPage") skips
            // the order and expiry pages and stops; a step never reached fails the assertion
            // below.
            foreach (var page in new[] { "OrderPage", "FllowupExpiryPage", "FollowupSeedingPage", "FollowupComplainPage" })
            {
                if (Screen.Contains("== " + step)) break;
                Do("tap Skip");
                if (page == "OrderPage") Do("type NoteEditor the client was closed for the holiday", "tap Send");
                Do("ok");
            }
            Assert.Contains("== " + step, Screen);
            return this;
        }

        public void Dispose() => _session.End();
    }

    /// <summary>
    /// The phone's culture for a test, e.g. "de-DE" with dotted dates and a decimal comma; put back when disposed.
    /// </summary>
    public sealed class DeviceCulture : IDisposable
    {
        /// <summary>
        /// The culture in force at construction is kept and put back on Dispose.
        /// </summary>
        readonly CultureInfo _before = CultureInfo.CurrentCulture;

        public DeviceCulture(string name) => CultureInfo.CurrentCulture = new CultureInfo(name);

        public void Dispose() => CultureInfo.CurrentCulture = _before;
    }
}
