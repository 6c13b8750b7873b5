/*
 * Tests the quick-notification plug-in against host data loaded from a rewritten copy of
 * schedule.json, with each test instance using its own temp file. Each test calls StartPlugin,
 * which writes the current _data to that file and loads it, so edits to _data take effect only in
 * plug-ins started afterwards. Behind the licence gate, the sending test drives the modal compose
 * form from a WinForms timer. It then checks the queued NotifyEvents both in HostData and in the
 * file on disk. The menu tests count the refusal messages that DialogAnswerer collects.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using AyaNova.Plugin.QuickNotification;
using GZTW.AyaNova.BLL;
using Newtonsoft.Json.Linq;
using Xunit;

namespace PlugIns.Tests
{
    /// <summary>
    /// Plug-in 007. Its own string table is hidden and ships as a blank placeholder, so the texts it reads from it
    /// (messages, command key, the recipient labels) are empty here.
    /// </summary>
    public class QuickNotificationTests : IDisposable
    {
        /// <summary>
        /// Fixed subscriber ids, so the assertions can compare the SubscriberID and RootObjectID of
        /// each queued event directly.
        /// </summary>
        private static readonly Guid Terry = new Guid("a0000000-0000-0000-0000-000000000001");
        private static readonly Guid Sam = new Guid("a0000000-0000-0000-0000-000000000002");
        private static readonly Guid Olive = new Guid("a0000000-0000-0000-0000-000000000003");
        /// <summary>
        /// xUnit builds a new instance for each test, so every test gets its own temp file, and
        /// Dispose deletes it.
        /// </summary>
        private readonly string _dataPath = Path.GetTempFileName();
        /// <summary>
        /// Parsed again for each instance; a test may change this tree and then call StartPlugin
        /// again to run a plug-in on the changed settings.
        /// </summary>
        private readonly JObject _data = JObject.Parse(File.ReadAllText(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "schedule.json")));

        public void Dispose()
        {
            File.Delete(_dataPath);
        }

        /// <summary>
        /// Starts a fresh plug-in on whatever _data holds now. Images come from BlankImages so no
        /// image lookup comes back empty, and Initialize must accept host version 7.6.
        /// </summary>
        private QuickNotification StartPlugin()
        {
            File.WriteAllText(_dataPath, _data.ToString());
            HostData.Load(_dataPath);
            var plugin = new QuickNotification { AyaNovaResourceManager = new BlankImages() };
            Assert.True(plugin.Initialize(new Version(7, 6), LocalizedTextTable.Load()));
            return plugin;
        }

        /// <summary>The test's own step behind the licence gate: the host stand-in refused the plug-in in Initialize.</summary>
        private static void PassLicenceGate()
        {
            // The field is private and static, so the value is set with a null target. A test
            // calls this again after every StartPlugin.
            typeof(QuickNotification).GetField("bRegistered", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, true);
        }

        [Fact]
        public void SendingQueuesOneEventPerDistinctCheckedSubscriber()
        {
            // The WinForms timer below only ticks while a message loop runs, which here is the
            // compose form's loop while ShowQuickNotifyForm blocks.
            QuickNotification plugin = StartPlugin();
            PassLicenceGate();
            // The rows the plug-in lists for a selection: Terry twice (two records), Olive, and Sam, who takes no notifications.
            plugin.NotifyList.Add(new NotifyItem("Scheduled", "1001", "Terry Tech", Terry, true));
            plugin.NotifyList.Add(new NotifyItem("Labor", "1001", "Terry Tech", Terry, true));
            plugin.NotifyList.Add(new NotifyItem("Memo", "", "Olive Office", Olive, true));
            plugin.NotifyList.Add(new NotifyItem("Scheduled", "1001", "Sam Fixer", Sam, false));

            var readOnlyRows = new List<string>();
            using (var timer = new Timer { Interval = 200 })
            {
                int ticks = 0;
                timer.Tick += (s, e) =>
                {
                    // Ticks that run before the compose form is open return early and are not
                    // counted.
                    Form f = Application.OpenForms.OfType<QuickNotificationCompose>().FirstOrDefault();
                    if (f == null)
                        return;
                    // Single throws if a control name is missing or repeated, so a renamed control
                    // fails the test instead of being skipped.
                    Control Find(string name) => f.Controls.Find(name, true).Single();
                    // The first counted tick reads the grid and fills in the message. Later ticks
                    // click Send once it is enabled. Past 25 ticks (about five seconds at 200 ms)
                    // they click it anyway, so the dialog always closes.
                    if (ticks++ == 0)
                    {
                        // A read-only row is one the user cannot tick. The subscriber's display
                        // name is read from the plug-in's username column.
                        readOnlyRows.AddRange(((DataGridView)Find("_gridRecipients")).Rows.Cast<DataGridViewRow>().Where(r => r.ReadOnly).Select(r => (string)r.Cells[QuickNotification.COL_USERNAME].Value));
                        Find("_txtSubject").Text = "Van 3 is in for repair";
                        Find("_txtBody").Text = "Take van 5 today.";
                    }
                    else if (Find("_btnSend").Enabled || ticks > 25)
                        ((Button)Find("_btnSend")).PerformClick();
                };
                timer.Start();
                plugin.ShowQuickNotifyForm();
            }

            Assert.Equal(new[] { "Sam Fixer" }, readOnlyRows);
            JArray events = HostData.Records("NotifyEvents");
            // Four rows give two events: the second row for the same subscriber is merged away and
            // the row without notifications is dropped. The remaining events keep the order in
            // which each subscriber first appears.
            Assert.Equal(new[] { Terry, Olive }, events.Select(e => (Guid)e["SubscriberID"]));
            foreach (JToken e in events)
            {
                Assert.Equal("User", (string)e["RootObjectType"]);
                // The event is filed against the user record itself, so its root id is the
                // subscriber's own id.
                Assert.Equal((Guid)e["SubscriberID"], (Guid)e["RootObjectID"]);
                Assert.Equal(1, (int)e["EventType"]);
                // The message is "Re: " plus the subject, then CRLF, then the body: "Re: Van 3 is
                // in for repair" + "\r\n" + "Take van 5 today.".
                Assert.Equal("Re: Van 3 is in for repair\r\nTake van 5 today.", (string)e["Message"]);
            }
            // Reading the file back checks that the events reached disk, not only the in-memory
            // records.
            Assert.Equal(2, JObject.Parse(File.ReadAllText(_dataPath))["NotifyEvents"].Count());
            // its icons are ordinary resources, read by the framework's own reader with nothing beside the plug-in
            using (var r = new System.Resources.ResourceReader(typeof(QuickNotification).Assembly.GetManifestResourceStream("A.V.resources")))
                Assert.Equal(3, r.Cast<System.Collections.DictionaryEntry>().Count(e => e.Value is System.Drawing.Image || e.Value is System.Drawing.Icon));
        }

        [Fact]
        public void WithoutALicenceTheMenusAreRefused()
        {
            QuickNotification plugin = StartPlugin();
            // No gate is passed here, so each menu call is refused with one message box, which
            // gives two messages for the two calls.
            using (var dialogs = new DialogAnswerer())
            {
                Assert.Null(plugin.SingleObjectMenuOptions(RootObjectTypes.Nothing, null));
                Assert.Null(plugin.MultipleObjectsMenuOptions(RootObjectTypes.User));
                Assert.Equal(2, dialogs.Messages.Count);
            }
        }

        [Fact]
        public void BehindTheGateTheMenuDependsOnNotificationsBeingOnAndSubscribed()
        {
            QuickNotification plugin = StartPlugin();
            PassLicenceGate();
            // A work order selection gets exactly one option, while a multiple selection of the
            // Nothing type gets none.
            Assert.Single(plugin.SingleObjectMenuOptions(RootObjectTypes.Workorder, null));
            Assert.Null(plugin.MultipleObjectsMenuOptions(RootObjectTypes.Nothing));

            // With notifications switched off, the same single-object request that succeeded above
            // is refused, and it shows one message.
            _data["GlobalSettings"]["UseNotification"] = false;
            plugin = StartPlugin();
            PassLicenceGate();
            using (var dialogs = new DialogAnswerer())
            {
                Assert.Null(plugin.SingleObjectMenuOptions(RootObjectTypes.Workorder, null));
                Assert.Single(dialogs.Messages);
            }

            _data["GlobalSettings"]["UseNotification"] = true;
            // Notifications are back on, but no one is subscribed, so a multiple selection of
            // users is refused with one message.
            _data["NotifySubscriptions"] = new JArray();
            plugin = StartPlugin();
            PassLicenceGate();
            using (var dialogs = new DialogAnswerer())
            {
                Assert.Null(plugin.MultipleObjectsMenuOptions(RootObjectTypes.User));
                Assert.Single(dialogs.Messages);
            }
        }

        /// <summary>The client's own images: a blank placeholder for every name.</summary>
        private class BlankImages : System.Resources.ResourceManager
        {
            /// <summary>
            /// Returns a new 16×16 bitmap for any name, so every image the plug-in asks for exists.
            /// </summary>
            public override object GetObject(string name)
            {
                return new System.Drawing.Bitmap(16, 16);
            }
        }
    }
}
