/*
 * Runs the script plug-in inside the test process while a FormDriver answers the windows its
 * commands open and records every message box. The constructor deletes the plug-in's store file
 * and loads client data. Each test then starts the plug-in, stores or designs scripts and picks
 * menu commands. Scripts reach the store through Util.SaveScript and then Util.WriteScripts, and
 * only a fresh Initialize reads them back, so StartWithStored starts the plug-in twice. Dispose
 * deletes the store again so no test sees another's scripts.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Resources;
using System.Windows.Forms;
using AyaNova.PlugIn;
using AyaNova.PlugIn.AyaScript;
using GZTW.AyaNova.BLL;
using Xunit;

namespace AyaScript.Tests
{
    public class AyaScriptPluginTests : IDisposable
    {
        /// <summary>
        /// The list command below gets both ids in this order, and the single-record command loads
        /// the first.
        /// </summary>
        private static readonly Guid Acme = new Guid("11111111-1111-1111-1111-111111111111");
        private static readonly Guid Bayside = new Guid("22222222-2222-2222-2222-222222222222");

        // The plug-in keeps its store beside itself, the path built as it builds it.
        private static readonly string Store = Path.GetDirectoryName(typeof(AyaNova.PlugIn.AyaScript.AyaScript).Assembly.Location) + @"\ScriptStoreV2.xml";

        /// <summary>
        /// MainClass must declare this method to run; the entry-point test shows a class without it
        /// is refused.
        /// </summary>
        private const string Entry = "public void Execute(bool IsList, RootObjectTypes objectType, object ayaNovaObject, List<Guid> objectIDList)";

        /// <summary>
        /// Reports everything Execute receives in one message box, so Messages show the object
        /// type, the list flag, the object's runtime type name and the ids joined by commas.
        /// </summary>
        private const string ShowWhatItGets =
            "public class MainClass\r\n{\r\n    " + Entry + "\r\n    {\r\n" +
            "        MessageBox.Show(\"type=\" + objectType + \" list=\" + IsList + \" object=\" + ayaNovaObject.GetType().Name + \" ids=\" + string.Join(\",\", objectIDList));\r\n" +
            "    }\r\n}\r\n";

        public AyaScriptPluginTests()
        {
            File.Delete(Store);
            HostData.Load(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "clients.json"));
        }

        public void Dispose()
        {
            File.Delete(Store);
        }

        /// <summary>Does the host's part: the client's images, then Initialize (which reads the store).</summary>
        private static IAyaNovaPlugin StartPlugin()
        {
            // Every image lookup returns null, so Initialize runs without the client's images.
            IAyaNovaPlugin plugin = new AyaNova.PlugIn.AyaScript.AyaScript { AyaNovaResourceManager = new NoImages() };
            // Any message box shown during Initialize is recorded; the empty check means it
            // started without one, and the messages explain a failed start.
            using (var user = new FormDriver())
            {
                // Under Mono the store's backslash path needs MONO_IOMAP=all, else reading it back fails here.
                Assert.True(plugin.Initialize(new Version(7, 6), LocalizedTextTable.Load()), string.Join("\n", user.Messages));
                Assert.Empty(user.Messages);
            }
            return plugin;
        }

        /// <summary>Stores scripts as the designer's save and close do, then starts the plug-in afresh on that store.</summary>
        private static IAyaNovaPlugin StartWithStored(params string[] scripts)
        {
            // The scripts are saved with fresh ids and written to the store between two starts,
            // and the second instance is returned so its menus come from the store as read back.
            StartPlugin();
            foreach (string s in scripts)
                Util.SaveScript(s, Guid.NewGuid());
            Util.WriteScripts();
            return StartPlugin();
        }

        private static string MenuKey(List<AyaNovaPluginMenuItem> menu, string text)
        {
            return menu.Single(i => i.MenuItemText == text).CommandKey;
        }

        [Fact]
        public void StoredScriptRunsOnAListAndOnARecordAndSeesTypeObjectAndIds()
        {
            // Header comment lines before the class give the script's name, menu placement and
            // types.
            IAyaNovaPlugin plugin = StartWithStored("//Script Name:Show ids\r\n//Menu Outside:All\r\n//Types:Client\r\n" + ShowWhatItGets);

            using (var user = new FormDriver())
            {
                string key = MenuKey(plugin.MultipleObjectsMenuOptions(RootObjectTypes.Client), "Show ids");
                // The list command receives both ids and a ClientList; the single-record command
                // below receives a Client and an empty id list, shown as nothing after ids=.
                Assert.True(plugin.CommandSelectedForList(key, RootObjectTypes.Client, new List<Guid> { Acme, Bayside }, ClientList.GetList()));

                key = MenuKey(plugin.SingleObjectMenuOptions(RootObjectTypes.Client, null), "Show ids");
                plugin.CommandSelectedForSingleObject(key, RootObjectTypes.Client, Client.GetItemNoMRU(Acme));

                Assert.Equal(new[]
                {
                    "type=" + RootObjectTypes.Client + " list=True object=ClientList ids=" + Acme + "," + Bayside,
                    "type=" + RootObjectTypes.Client + " list=False object=Client ids="
                }, user.Messages);
            }
        }

        [Fact]
        public void ScriptThatDoesNotCompileShowsTheCompilerError()
        {
            // undefinedName is never declared, so compiling fails with CS0103 and the plug-in
            // reports it in one prefixed message instead of running.
            IAyaNovaPlugin plugin = StartWithStored("//Script Name:Broken\r\npublic class MainClass { " + Entry + " { undefinedName++; } }\r\n");

            using (var user = new FormDriver())
            {
                plugin.CommandSelectedForList(MenuKey(plugin.MultipleObjectsMenuOptions(RootObjectTypes.Client), "Broken"), RootObjectTypes.Client, new List<Guid>(), ClientList.GetList());

                string message = user.Messages.Single();
                Assert.StartsWith("Error executing script: ", message);
                Assert.Contains("CS0103", message);
            }
        }

        [Fact]
        public void ScriptWithoutTheEntryPointIsNotRun()
        {
            // Run is the only method, so the plug-in shows its fixed refusal and the script's own
            // message box never appears.
            IAyaNovaPlugin plugin = StartWithStored("//Script Name:No entry\r\npublic class MainClass { public void Run() { MessageBox.Show(\"ran\"); } }\r\n");

            using (var user = new FormDriver())
            {
                plugin.CommandSelectedForSingleObject(MenuKey(plugin.SingleObjectMenuOptions(RootObjectTypes.Nothing, null), "No entry"), RootObjectTypes.Nothing, null);

                Assert.Equal(new[] { "This script is not executable in this context, because it doesnt contain the standard entry point method." }, user.Messages);
            }
        }

        [Fact]
        public void DesignerSaveStoresAScriptThatTheListMenuOffersForItsTypes()
        {
            IAyaNovaPlugin plugin = StartPlugin();
            // step goes 0 → 1 → 2 → 3 as each window is handled, so a window still open on a later
            // tick is not handled twice.
            int step = 0;
            using (var user = new FormDriver())
            {
                // The designer opens first and gets the script text, then its edit item opens the
                // header form. That form gets a name, List placement and only Client checked, and
                // OK returns to the designer for save and exit.
                user.OnForm = f =>
                {
                    if (f is ScriptDesigner && step == 0)
                    {
                        step = 1;
                        FormDriver.Control<TextBox>(f, "txtBox").Text = ShowWhatItGets;
                        FormDriver.Click(f, "editScriptToolStripMenuItem");
                    }
                    else if (f is ScriptHeader && step == 1)
                    {
                        step = 2;
                        FormDriver.Control<TextBox>(f, "txtName").Text = "Show ids";
                        FormDriver.Control<ComboBox>(f, "lstObjectTypes").SelectedItem = "List";
                        CheckedListBox types = FormDriver.Control<CheckedListBox>(f, "chkBoxes");
                        for (int i = 0; i < types.Items.Count; i++)
                            types.SetItemChecked(i, (RootObjectTypes)types.Items[i] == RootObjectTypes.Client);
                        FormDriver.Control<Button>(f, "btnOk").PerformClick();
                    }
                    else if (f is ScriptDesigner && step == 2)
                    {
                        step = 3;
                        // Both clicks are queued through BeginInvoke, so save runs before exit,
                        // each after this tick returns.
                        FormDriver.Click(f, "saveScriptToolStripMenuItem");
                        FormDriver.Click(f, "exitToolStripMenuItem");
                    }
                };
                // The command opens the designer and returns once exit has closed it, so step is
                // checked only after all three windows were handled.
                plugin.CommandSelectedForList("<Designer>", RootObjectTypes.Client, new List<Guid>(), ClientList.GetList());
                Assert.Equal(3, step);
                Assert.Empty(user.Messages);
            }

            // A fresh start reads what the designer saved: Client's list menu offers the script,
            // User's doesn't, nor does Client's single-record menu, since it was placed under
            // List.
            plugin = StartPlugin();
            Assert.Contains("Show ids", plugin.MultipleObjectsMenuOptions(RootObjectTypes.Client).Select(i => i.MenuItemText));
            Assert.DoesNotContain("Show ids", plugin.MultipleObjectsMenuOptions(RootObjectTypes.User).Select(i => i.MenuItemText));
            Assert.DoesNotContain("Show ids", plugin.SingleObjectMenuOptions(RootObjectTypes.Client, null).Select(i => i.MenuItemText));
        }

        /// <summary>The client's own images (fileSave, delete): none here.</summary>
        private class NoImages : ResourceManager
        {
            public override object GetObject(string name)
            {
                return null;
            }

            public override object GetObject(string name, CultureInfo culture)
            {
                return null;
            }
        }
    }
}
