// The example host: does the desktop client's part for one plug-in, printing what it sees.
// Usage: PluginHost.exe <plugin.dll> <data.json> <RootObjectType> [selected id ...]
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Resources;
using System.Windows.Forms;
using AyaNova.PlugIn;
using GZTW.AyaNova.BLL;

namespace PluginHost
{
    internal static class Program
    {
        [STAThread]
        private static int Main(string[] args)
        {
            if (args.Length < 3)
            {
                Console.Error.WriteLine("usage: PluginHost.exe <plugin.dll> <data.json> <RootObjectType> [selected id ...]");
                return 2;
            }
            HostData.Load(args[1]);
            RootObjectTypes objectType = (RootObjectTypes)Enum.Parse(typeof(RootObjectTypes), args[2], true);
            List<Guid> selected = args.Skip(3).Select(Guid.Parse).ToList();

            // The plug-in classes may be internal, so all types are searched, not only the exported ones.
            Assembly asm = Assembly.LoadFrom(args[0]);
            Type pluginType = asm.GetTypes().First(t => typeof(IAyaNovaPlugin).IsAssignableFrom(t) && !t.IsAbstract && !t.IsInterface);
            IAyaNovaPlugin plugin = (IAyaNovaPlugin)Activator.CreateInstance(pluginType, true);
            Console.WriteLine("loaded " + pluginType.FullName + ": " + plugin.PluginName + " " + plugin.PluginVersion);

            // No one can click under Xvfb: every window the plug-in opens is printed and closed.
            Timer answer = new Timer { Interval = 300 };
            answer.Tick += (s, e) => AnswerDialogs();
            answer.Start();

            plugin.AyaNovaResourceManager = new BlankImages();
            if (!plugin.Initialize(new Version(7, 6), LocalizedTextTable.Load()))
            {
                Console.WriteLine("Initialize refused");
                return 1;
            }

            List<AyaNovaPluginMenuItem> single = plugin.SingleObjectMenuShow(objectType) ? plugin.SingleObjectMenuOptions(objectType, null) : null;
            List<AyaNovaPluginMenuItem> list = plugin.MultipleObjectsMenuShow(objectType) ? plugin.MultipleObjectsMenuOptions(objectType) : null;
            PrintMenu("single object menu", single);
            PrintMenu("list menu", list);

            if (list != null && list.Count > 0)
            {
                // The list object is the business list of that type, read from the data file, looked up under each
                // name of the type (some have aliases); a type with no such list hands on null.
                MethodInfo getList = Enum.GetNames(typeof(RootObjectTypes)).Where(n => objectType.Equals(Enum.Parse(typeof(RootObjectTypes), n)))
                    .Select(n => typeof(HostData).Assembly.GetType("GZTW.AyaNova.BLL." + n + "List"))
                    .Where(t => t != null).Select(t => t.GetMethod("GetList", Type.EmptyTypes)).FirstOrDefault(m => m != null);
                object listObject = getList == null ? null : getList.Invoke(null, null);
                Console.WriteLine("run list item '" + list[0].CommandKey + "' on " + selected.Count + " selected ids");
                plugin.CommandSelectedForList(list[0].CommandKey, objectType, selected, listObject);
            }
            else if (single != null && single.Count > 0)
            {
                Console.WriteLine("run single item '" + single[0].CommandKey + "' with no record");
                plugin.CommandSelectedForSingleObject(single[0].CommandKey, objectType, null);
            }
            plugin.Close();
            return 0;
        }

        private static void PrintMenu(string name, List<AyaNovaPluginMenuItem> items)
        {
            if (items == null || items.Count == 0)
                Console.WriteLine(name + ": no items");
            else
                foreach (AyaNovaPluginMenuItem i in items)
                    Console.WriteLine(name + ": [" + i.CommandKey + "] " + i.MenuItemText);
        }

        private static void AnswerDialogs()
        {
            foreach (Form f in Application.OpenForms.Cast<Form>().ToList())
            {
                // Mono draws a message box's text itself and keeps it in this field.
                FieldInfo text = f.GetType().GetField("msgbox_text", BindingFlags.Instance | BindingFlags.NonPublic);
                Console.WriteLine("dialog '" + f.Text + "'" + (text == null ? "" : ": " + text.GetValue(f)) + " -> closed");
                f.Close();
            }
        }

        /// <summary>The client's own images: a blank placeholder for every name.</summary>
        private class BlankImages : ResourceManager
        {
            public override object GetObject(string name)
            {
                return new Bitmap(16, 16);
            }

            public override object GetObject(string name, CultureInfo culture)
            {
                return new Bitmap(16, 16);
            }
        }
    }
}
