/*
 * Runs the plug-in's calendar sync against a JSON calendar file, with the constructor pointing an
 * environment variable at a fresh path. Each test edits a copy of the schedule data and writes it
 * to a temp file for the host data to load. It then creates the plug-in's internal class by name
 * and, where the sync must run, sets its static licence flag. Last it invokes the sync and reads
 * the calendar file back. Dispose removes both temp files.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using AyaNova.PlugIn;
using GZTW.AyaNova.BLL;
using Newtonsoft.Json.Linq;
using Xunit;

namespace PlugIns.Tests
{
    /// <summary>Plug-in 006: its sync writes the signed-in user's schedule into the Outlook stand-in's calendar file.</summary>
    public class OutlookSchedulerTests : IDisposable
    {
        private const string SyncKey = "Outlook Calendar Sync";
        /// <summary>
        /// StartPlugin writes _data here each time, so edits made to _data before a start reach the
        /// plug-in.
        /// </summary>
        private readonly string _dataPath = Path.GetTempFileName();
        private readonly string _calendarPath = Path.Combine(Path.GetTempPath(), "calendar-" + Guid.NewGuid().ToString("N") + ".json");
        private readonly JObject _data = JObject.Parse(File.ReadAllText(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "schedule.json")));

        public OutlookSchedulerTests()
        {
            Environment.SetEnvironmentVariable("OUTLOOK_CALENDAR_FILE", _calendarPath);
            // Appointment n, counting from 1, runs 09:00 to 11:00 n days from today; day++ sits in
            // the second line so both times use the same day. The first thus starts tomorrow at
            // 09:00, as checked in the sync test.
            int day = 1;
            foreach (JObject a in _data["Appointments"])
            {
                a["StartDateTime"] = DateTime.Today.AddDays(day).AddHours(9);
                a["EndDateTime"] = DateTime.Today.AddDays(day++).AddHours(11);
            }
        }

        public void Dispose()
        {
            File.Delete(_dataPath);
            File.Delete(_calendarPath);
        }

        /// <summary>Does the host's part: the data file, then the internal plug-in class created and initialized.</summary>
        private IAyaNovaPlugin StartPlugin()
        {
            File.WriteAllText(_dataPath, _data.ToString());
            HostData.Load(_dataPath);
            Type t = typeof(AyaNova.Plugin.OutlookSchedule.ShadowAppointment).Assembly.GetType("EmbeddedResources.OutlookScheduler", true);
            IAyaNovaPlugin plugin = (IAyaNovaPlugin)Activator.CreateInstance(t, true);
            Assert.True(plugin.Initialize(new Version(7, 6), LocalizedTextTable.Load()));
            return plugin;
        }

        /// <summary>The test's own step behind the licence gate: the host stand-in refused the plug-in in Initialize.</summary>
        private static void PassLicenceGate(IAyaNovaPlugin plugin)
        {
            // The flag is a private static field, so null is passed as the target.
            plugin.GetType().GetField("_PluginGood", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, true);
        }

        private JArray CalendarItems()
        {
            // The calendar must hold exactly one subfolder with this name and description; its
            // appointments are returned.
            JObject calendar = JObject.Parse(File.ReadAllText(_calendarPath));
            JObject folder = (JObject)calendar["Subfolders"].Single();
            Assert.Equal("AyaNova Schedule", (string)folder["Name"]);
            Assert.Equal("AyaNova Schedule Holder", (string)folder["Description"]);
            return (JArray)folder["Appointments"];
        }

        private static JObject Item(JArray items, string subject)
        {
            return (JObject)items.Single(i => (string)i["Subject"] == subject);
        }

        [Fact]
        public void SyncWritesMyWorkAndMarkersIntoTheCalendarAndASecondRunChangesNothing()
        {
            IAyaNovaPlugin plugin = StartPlugin();
            PassLicenceGate(plugin);
            // Disposed by hand before the Messages check so the timer can add nothing after it.
            var dialogs = new DialogAnswerer();
            plugin.CommandSelectedForSingleObject(SyncKey, RootObjectTypes.Blank, null);

            JArray items = CalendarItems();
            // Sorted so the order the sync wrote the items in doesn't matter.
            Assert.Equal(new[] { "1001 ACME Plumbing", "1002 ACME Plumbing", "Stock take" }, items.Select(i => (string)i["Subject"]).OrderBy(s => s));
            JObject work = Item(items, "1001 ACME Plumbing");
            Assert.Equal("AyaNova work order", (string)work["Location"]);
            Assert.Equal("Replace water heater\r\nACME Plumbing\r\n12 Main St, Springfield\r\nPat Lee 555-0101", (string)work["Body"]);
            Assert.Equal("olBusy", (string)work["BusyStatus"]);
            Assert.False((bool)work["ReminderSet"]);
            Assert.Equal(DateTime.Today.AddDays(1).AddHours(9), (DateTime)work["Start"]);
            // The one user property ties the item to its scheduled-user record by type name and
            // id.
            Assert.Equal("WorkorderItemScheduledUser:d0000000-0000-0000-0000-000000000001", (string)work["UserProperties"].Single()["Value"]);
            JObject marker = Item(items, "Stock take");
            Assert.Equal("olTentative", (string)marker["BusyStatus"]);
            Assert.Equal("AyaNova schedule marker", (string)marker["Location"]);
            Assert.Equal("Everyone counts parts", (string)marker["Body"]);

            // Entry ids are sorted and kept; equal ids after the second sync show no item was
            // recreated.
            string[] ids = items.Select(i => (string)i["EntryID"]).OrderBy(s => s).ToArray();
            plugin.CommandSelectedForSingleObject(SyncKey, RootObjectTypes.Blank, null);
            Assert.Equal(ids, CalendarItems().Select(i => (string)i["EntryID"]).OrderBy(s => s));
            dialogs.Dispose();
            Assert.Empty(dialogs.Messages);
        }

        [Fact]
        public void AChangedAppointmentReplacesItsItemAndARemovedOneIsDeleted()
        {
            IAyaNovaPlugin plugin = StartPlugin();
            PassLicenceGate(plugin);
            var dialogs = new DialogAnswerer();
            plugin.CommandSelectedForSingleObject(SyncKey, RootObjectTypes.Blank, null);
            JArray before = CalendarItems();
            string markerEntry = (string)Item(before, "Stock take")["EntryID"];
            string oldEntry = (string)Item(before, "1001 ACME Plumbing")["EntryID"];

            // The first appointment's subject changes and the second is removed; the file is
            // rewritten and reloaded so the same plug-in instance syncs the new data.
            _data["Appointments"][0]["Subject"] = "Replace water heater and valve";
            _data["Appointments"][1].Remove();
            File.WriteAllText(_dataPath, _data.ToString());
            HostData.Load(_dataPath);
            plugin.CommandSelectedForSingleObject(SyncKey, RootObjectTypes.Blank, null);

            JArray after = CalendarItems();
            // The changed work item comes back under a new entry id, the untouched marker keeps
            // its id, and the removed appointment's item is gone.
            Assert.Equal(2, after.Count);
            Assert.Equal(markerEntry, (string)Item(after, "Stock take")["EntryID"]);
            JObject work = Item(after, "1001 ACME Plumbing");
            Assert.NotEqual(oldEntry, (string)work["EntryID"]);
            Assert.StartsWith("Replace water heater and valve\r\n", (string)work["Body"]);
            dialogs.Dispose();
            Assert.Empty(dialogs.Messages);
        }

        [Fact]
        public void ANonSchedulableUserIsToldSoAndNothingIsWritten()
        {
            // Changed before the start, so the plug-in sees this user as the signed-in one.
            _data["CurrentUser"]["ID"] = "a0000000-0000-0000-0000-000000000003";
            IAyaNovaPlugin plugin = StartPlugin();
            PassLicenceGate(plugin);
            using (var dialogs = new DialogAnswerer())
            {
                plugin.CommandSelectedForSingleObject(SyncKey, RootObjectTypes.Blank, null);
                // The message starts with a colon because the box's title is empty and
                // DialogAnswerer prefixes the title and ': '.
                Assert.Equal(": You do not have the aproprite security rights to use this plugin (NonSchedulable).  Must have ScheduleSetInMFG rights", dialogs.Messages.Single());
            }
            // No calendar file exists afterwards, so the refusal came before any write.
            Assert.False(File.Exists(_calendarPath));
        }

        [Fact]
        public void WithoutALicenceTheMenuIsOfferedButTheSyncIsRefused()
        {
            IAyaNovaPlugin plugin = StartPlugin();
            // Without the flag set the menu still offers the sync; only running it is refused.
            Assert.Equal(SyncKey, plugin.SingleObjectMenuOptions(RootObjectTypes.Blank, null).Single().CommandKey);
            using (var dialogs = new DialogAnswerer())
            {
                plugin.CommandSelectedForSingleObject(SyncKey, RootObjectTypes.Blank, null);
                Assert.Equal("Security Alert: You do not have the aproprite security rights to use this plugin", dialogs.Messages.Single());
            }
            Assert.False(File.Exists(_calendarPath));
        }
    }
}
