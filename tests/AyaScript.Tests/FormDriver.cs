using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;

namespace AyaScript.Tests
{
    /// <summary>
    /// Does the user's part in the plug-in's modal windows from a UI timer (they are managed forms under Mono):
    /// message boxes are noted and closed; every other open form is handed to OnForm.
    /// </summary>
    internal sealed class FormDriver : IDisposable
    {
        private readonly Timer _timer = new Timer { Interval = 200 };
        public readonly List<string> Messages = new List<string>();
        public Action<Form> OnForm = f => { };

        public FormDriver()
        {
            _timer.Tick += (s, e) => Answer();
            _timer.Start();
        }

        private void Answer()
        {
            foreach (Form f in Application.OpenForms.Cast<Form>().ToList())
            {
                FieldInfo text = f.GetType().GetField("msgbox_text", BindingFlags.Instance | BindingFlags.NonPublic);
                if (text != null)
                {
                    Messages.Add((string)text.GetValue(f));
                    f.Close();
                }
                else
                    OnForm(f);
            }
        }

        public static T Control<T>(Form f, string name) where T : Control
        {
            return (T)f.Controls.Find(name, true).Single();
        }

        /// <summary>A menu item of the form's main menu, by name, clicked after the timer's tick has returned.</summary>
        public static void Click(Form f, string menuItemName)
        {
            ToolStripItem item = Items(f.MainMenuStrip.Items).Single(i => i.Name == menuItemName);
            f.BeginInvoke((Action)item.PerformClick);
        }

        private static IEnumerable<ToolStripItem> Items(ToolStripItemCollection items)
        {
            foreach (ToolStripItem i in items)
            {
                yield return i;
                if (i is ToolStripMenuItem m)
                    foreach (ToolStripItem d in Items(m.DropDownItems))
                        yield return d;
            }
        }

        public void Dispose()
        {
            _timer.Dispose();
        }
    }
}
