/*
 * Runs the V8 Migrate plug-in's menu command against an in-process HTTP listener that stores and
 * records every request. A WinForms timer answers each window the command opens: login, options,
 * progress and message boxes. The tests then read the progress log and the recorded requests to
 * check the order and content of what was sent. Other tests cover a refused login, a mid-run
 * cancel and, when AYTEST_V8_SERVER is set, a run against a real server.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using AyaNova.PlugIn;
using GZTW.AyaNova.BLL;
using Newtonsoft.Json.Linq;
using Xunit;

namespace PlugIns.Tests
{
    /// <summary>
    /// Plug-in 004 (V8 Migrate): its menu command run as the administrator would, against a stand-in v8 server on
    /// 127.0.0.1 that records every request. The plug-in itself checks no licence.
    /// </summary>
    public class V8MigrateTests : IDisposable
    {
        /// <summary>
        /// Each test instance gets its own listener on a freshly chosen port; Dispose closes it,
        /// which also ends its serving thread.
        /// </summary>
        private readonly RecordingServer _server = new RecordingServer();

        public void Dispose()
        {
            _server.Dispose();
        }

        private static IAyaNovaPlugin StartPlugin()
        {
            HostData.Load(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "v8migrate.json"));
            // The plug-in is loaded by assembly-qualified name with throwOnError set, so a missing
            // assembly fails here. Non-public constructors are allowed.
            Type type = Type.GetType("AyaNova.PlugIn.V8.V8, AyaNova.PlugIn.V8", true);
            var plugin = (IAyaNovaPlugin)Activator.CreateInstance(type, true);
            Assert.True(plugin.Initialize(new Version(7, 6), LocalizedTextTable.Load()));
            // RunCommand selects the command by this exact key, so the key must match it.
            Assert.Equal("V8 Migrate", plugin.SingleObjectMenuOptions(RootObjectTypes.Nothing, null).Single().CommandKey);
            return plugin;
        }

        [Fact]
        public void MigrateCommandPostsEveryKindOfRecordThenTheLogMemo()
        {
            string log = RunCommand(StartPlugin());

            Assert.True(log.Contains("Export completed") && !log.Contains("ERROR"), log);
            List<RecordingServer.Request> posts = _server.Requests.Where(r => r.Method == "POST").ToList();
            // The first POST is the login; the next two must put the server into migrate mode and
            // then erase it, before any record is sent.
            Assert.Equal("server-state", posts[1].Path);
            Assert.Contains("MigrateMode", posts[1].Body);
            Assert.Equal("license/permanently-erase-all-data", posts[2].Path);
            Assert.Equal("Acme Ltd", (string)posts.Single(p => p.Path == "customer").Json["name"]);
            Assert.Equal("Canada", (string)posts.Single(p => p.Path == "customer").Json["postCountry"]);
            Assert.Equal("Canada", (string)posts.Single(p => p.Path == "vendor").Json["postCountry"]);
            JToken smtp = _server.Requests.Last(r => r.Method == "PUT" && r.Path == "global-ops-notification-setting").Json;
            Assert.Equal("mail.example.test", (string)smtp["smtpServerAddress"]);
            Assert.Equal(2525, (int)smtp["smtpServerPort"]);
            // Custom fields are sent as a JSON string whose spacing and line breaks can vary, so
            // they are stripped before comparing.
            Assert.Equal("{\"c1\":\"blue\"}", ((string)posts.Single(p => p.Path == "customer").Json["customFields"]).Replace(" ", "").Replace("\n", "").Replace("\r", ""));
            Assert.Equal(1042, (int)posts.Single(p => p.Path == "work-order").Json["serial"]);
            Assert.Equal(2, posts.Count(p => p.Path == "work-order/items/labors" || p.Path == "work-order/items/parts"));
            // The part-request id comes from the server's reply. Since ids start at 101, the
            // purchase-order item must carry that new id, not the old record's id.
            long partRequest = (long)posts.Single(p => p.Path == "work-order/items/part-requests").Reply["id"];
            Assert.Equal(partRequest, (long)_server.Requests.Last(r => r.Path == "purchase-order").Json["items"][0]["workOrderItemPartRequestId"]);
            foreach (string route in new[] { "vendor", "part", "unit-model", "unit", "service-rate", "travel-rate", "contract", "head-office",
                "project", "purchase-order", "quote", "pm", "reminder", "csr", "unit/meter-reading", "attachment", "task-group",
                "work-order-item-priority", "work-order/items/scheduled-users", "work-order/items/travels", "work-order/states" })
                Assert.True(posts.Any(p => p.Path == route), "nothing posted to " + route);
            // Attachments are posted first; the customer is then updated with a wiki text that
            // refers to them by [ATTACH: markers.
            Assert.Contains("[ATTACH:", (string)_server.Requests.Last(r => r.Method == "PUT" && r.Path == "customer").Json["wiki"]);
            // The run ends with the log memo and then a request that reopens the server.
            Assert.Contains("\"serverState\":\"Open\"", posts.Last().Body);
            Assert.Contains("V8 Migrate log", (string)posts[posts.Count - 2].Json["memo"]["notes"]);
        }

        /// <summary>Run by AyaNova.Tests' MigrationTests against the real server it boots at AYTEST_V8_SERVER.</summary>
        [RealServerFact]
        public void MigrateCommandIntoARealServer()
        {
            string log = RunCommand(StartPlugin(), url: Environment.GetEnvironmentVariable("AYTEST_V8_SERVER"));
            Assert.True(log.Contains("Export completed") && !log.Contains("ERROR"), log);
        }

        public sealed class RealServerFactAttribute : FactAttribute
        {
            /// <summary>
            /// With no server address in the environment, xUnit reports this test as skipped
            /// instead of failing it.
            /// </summary>
            public RealServerFactAttribute() { if (Environment.GetEnvironmentVariable("AYTEST_V8_SERVER") == null) Skip = "run by MigrationTests"; }
        }

        [Fact]
        public void RefusedLoginStopsBeforeAnythingIsErased()
        {
            // The auth reply becomes a 401. The command must stop before opening the progress
            // form, so the only request ever made is the login.
            _server.RefuseLogin = true;
            string log = RunCommand(StartPlugin());

            Assert.Equal("", log);
            Assert.Equal(new[] { "auth" }, _server.Requests.Select(r => r.Path).ToArray());
            Assert.Contains(_messages, m => m.Contains("Login failed") && m.Contains("401"));
        }

        [Fact]
        public void CancelStopsBetweenRecordsAndStillReopensTheServer()
        {
            _server.SlowRoute = "customer";//its reply waits, so the Cancel click lands while the first client is posted
            string log = RunCommand(StartPlugin(), cancelAfter: "customer");

            Assert.True(log.Contains("Export cancelled before completing"), log);
            // Records after the customer must not have been sent, yet the server is still reopened
            // at the end.
            Assert.DoesNotContain(_server.Requests, r => r.Path == "vendor" || r.Path == "part");
            Assert.Contains("\"serverState\":\"Open\"", _server.Requests.Last().Body);
        }

        /// <summary>
        /// Text of every message box the timer answers, in the order seen.
        /// </summary>
        private readonly List<string> _messages = new List<string>();

        /// <summary>
        /// Selects the menu command and answers its windows: the login form gets the stand-in server's address, the
        /// options are taken as they are, every question is answered Yes (a second login form is cancelled). Returns
        /// the progress window's log once the run has ended ("" when it never started).
        /// </summary>
        private string RunCommand(IAyaNovaPlugin plugin, string cancelAfter = null, string url = null)
        {
            // Counts ticks that see a login form, so only the first sighting is filled in and any
            // later one is cancelled.
            int logins = 0;
            using (var timer = new System.Windows.Forms.Timer { Interval = 100 })
            {
                timer.Tick += (s, e) =>
                {
                    // The list of open forms is copied first, because clicks can close forms while
                    // the loop is still running over them.
                    foreach (Form f in Application.OpenForms.Cast<Form>().ToList())
                    {
                        List<Control> all = Descendants(f).ToList();
                        if (f.GetType().Name == "Auth" && logins++ > 0)
                            all.OfType<Button>().First(b => b.Text == "Cancel").PerformClick();
                        else if (f.GetType().Name == "Auth")
                        {
                            // The first text box in control-tree order takes the server address,
                            // and the last one takes the password.
                            all.OfType<TextBox>().First().Text = url ?? _server.Url;
                            all.OfType<TextBox>().Last().Text = "l3tm3in";
                            Button ok = all.OfType<Button>().First(b => b.Text == "OK");
                            f.BeginInvoke(new Action(ok.PerformClick));//after this tick: the click may open a message box
                        }
                        else if (f.GetType().Name == "ProgressForm" && cancelAfter != null && _server.Posted(cancelAfter))
                            all.OfType<Button>().FirstOrDefault(b => b.Text == "Cancel")?.PerformClick();
                        else if (f.GetType().Name == "Opt")
                            all.OfType<Button>().First(b => b.Text == "OK").PerformClick();
                        else if (f.GetType().GetField("msgbox_text", BindingFlags.Instance | BindingFlags.NonPublic) != null)
                        {
                            _messages.Add((string)f.GetType().GetField("msgbox_text", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(f));
                            Button yes = all.OfType<Button>().FirstOrDefault(b => b.Text.Replace("&", "") == "Yes");
                            if (yes != null) yes.PerformClick(); else f.Close();
                        }
                    }
                };
                timer.Start();
                // When this returns, a progress form that is still open means the export is
                // running. Its log is polled while DoEvents keeps the timer and the form working.
                plugin.CommandSelectedForSingleObject("V8 Migrate", RootObjectTypes.Nothing, null);
                Form progress = Application.OpenForms.Cast<Form>().FirstOrDefault(f => f.GetType().Name == "ProgressForm");
                if (progress == null)
                    return "";
                // Waits until the log reports completion or a failure marker, but no longer than
                // 90 seconds.
                DateTime until = DateTime.Now.AddSeconds(90);
                Func<string> log = () => (string)progress.GetType().GetProperty("AllText").GetValue(progress);
                while (DateTime.Now < until && !log().Contains("Export completed") && !log().Contains("FAILED **"))
                {
                    Application.DoEvents();
                    Thread.Sleep(20);
                }
                // The form is closed so it is not found by the next test's timer; its text is
                // still read afterwards.
                progress.Close();
                return log();
            }
        }

        /// <summary>
        /// Depth-first with each parent before its children, which sets what First and Last mean in
        /// RunCommand.
        /// </summary>
        private static IEnumerable<Control> Descendants(Control c)
        {
            foreach (Control child in c.Controls)
            {
                yield return child;
                foreach (Control d in Descendants(child))
                    yield return d;
            }
        }

        /// <summary>
        /// A stand-in for the v8 server's REST API: records each request and answers {"data": ...} the way the
        /// server does (a POST gets the record back with a new id, lists and serials are empty).
        /// </summary>
        internal sealed class RecordingServer : IDisposable
        {
            /// <summary>
            /// Json parses Body again on each access, so it only works for requests whose body is
            /// JSON.
            /// </summary>
            public class Request
            {
                public string Method, Path, Body;
                public JToken Reply;
                public JToken Json { get { return JToken.Parse(Body); } }
            }

            private readonly HttpListener _listener = new HttpListener();
            private readonly Dictionary<string, JObject> _records = new Dictionary<string, JObject>();
            /// <summary>
            /// Pre-incremented, so the first id handed out is 101.
            /// </summary>
            private long _nextId = 100;
            public readonly List<Request> Requests = new List<Request>();
            public readonly string Url;
            /// <summary>
            /// Both flags are set by a test before the command runs and read by the serving thread.
            /// </summary>
            public bool RefuseLogin;
            public string SlowRoute;

            public RecordingServer()
            {
                // Binding to port 0 lets the OS choose a free port, which is released and then
                // reused for the HTTP prefix.
                var probe = new TcpListener(IPAddress.Loopback, 0);
                probe.Start();
                int port = ((IPEndPoint)probe.LocalEndpoint).Port;
                probe.Stop();
                Url = "http://127.0.0.1:" + port;
                _listener.Prefixes.Add(Url + "/");
                _listener.Start();
                // A background thread, so it does not keep the test process alive.
                new Thread(Serve) { IsBackground = true }.Start();
            }

            private void Serve()
            {
                while (_listener.IsListening)
                {
                    HttpListenerContext c;
                    // Closing the listener makes GetContext throw, which ends this loop.
                    try { c = _listener.GetContext(); } catch { return; }
                    string body = new StreamReader(c.Request.InputStream, Encoding.UTF8).ReadToEnd();
                    // Only the route after /api/v8/ is kept, so paths compare as plain names such
                    // as "customer".
                    string path = c.Request.Url.AbsolutePath.Substring("/api/v8/".Length);
                    string method = c.Request.HttpMethod;
                    JToken data;
                    // Answering and recording happen under the same lock that Posted takes, so a
                    // request is visible to the test thread only once it has been answered.
                    lock (Requests)
                    {
                        data = Answer(method, path, body);
                        Requests.Add(new Request { Method = method, Path = path, Body = body, Reply = data });
                    }
                    // The request is recorded before this delay, so Posted is already true while
                    // the client still waits for the reply.
                    if (path == SlowRoute)
                        Thread.Sleep(1000);
                    // A refused login still gets a body; only the status code marks it as failed.
                    if (path == "auth" && RefuseLogin)
                        c.Response.StatusCode = 401;
                    byte[] reply = Encoding.UTF8.GetBytes(new JObject { ["data"] = data }.ToString());
                    c.Response.ContentType = "application/json";
                    c.Response.OutputStream.Write(reply, 0, reply.Length);
                    c.Response.Close();
                }
            }

            private JToken Answer(string method, string path, string body)
            {
                // auth returns a token, attachment returns a one-item array with a new id, and any
                // part/ route returns an empty list. A GET returns the stored record, or a default
                // with id 1. Other methods store the parsed body; a POST also gets a new id. For
                // example, the first POST to customer is stored at "customer/101", and a later GET
                // of that path returns it.
                if (path == "auth") return new JObject { ["token"] = "test-token" };
                if (path == "attachment") return new JArray(new JObject { ["id"] = ++_nextId });
                if (path.StartsWith("part/")) return new JArray();
                if (method == "GET")
                {
                    JObject known;
                    return _records.TryGetValue(path, out known) ? known : new JObject { ["id"] = 1, ["concurrency"] = 1 };
                }
                JObject rec = body.TrimStart().StartsWith("{") ? JObject.Parse(body) : new JObject();
                if (method == "POST")
                {
                    rec["id"] = ++_nextId;
                    rec["concurrency"] = 1;
                    rec["translationItems"] = new JArray();
                }
                _records[path + "/" + rec["id"]] = rec;
                return rec;
            }

            /// <summary>
            /// True once any request, of any method, to that exact route has been recorded.
            /// </summary>
            public bool Posted(string path)
            {
                lock (Requests)
                    return Requests.Any(r => r.Path == path);
            }

            public void Dispose()
            {
                _listener.Close();
            }
        }
    }
}
