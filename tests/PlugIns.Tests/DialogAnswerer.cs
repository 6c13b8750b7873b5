/*
 * Each 200 ms tick of a Windows Forms timer, which runs on the UI thread while a modal window's
 * message loop is live, checks every open form. Message boxes, found through a private field, are
 * recorded with their title and closed, and a save dialog is filled only once SavePath is set.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;

namespace PlugIns.Tests
{
    /// <summary>
    /// Answers the plug-in's modal windows from a UI timer (they are managed forms under Mono): message boxes are
    /// noted and closed, a Save As dialog gets SavePath typed in and its Save button pressed.
    /// </summary>
    internal sealed class DialogAnswerer : IDisposable
    {
        private readonly Timer _timer = new Timer { Interval = 200 };
        public readonly List<string> Messages = new List<string>();
        public string SavePath;

        public DialogAnswerer()
        {
            _timer.Tick += (s, e) => Answer();
            _timer.Start();
        }

        private void Answer()
        {
            // ToList snapshots the open forms, since closing one changes the collection.
            foreach (Form f in Application.OpenForms.Cast<Form>().ToList())
            {
                FieldInfo text = f.GetType().GetField("msgbox_text", BindingFlags.Instance | BindingFlags.NonPublic);
                List<Control> all = Descendants(f).ToList();
                // A save dialog is recognised by a combo box whose text ends in .xls together with
                // a button reading Save once its ampersand is dropped.
                ComboBox name = all.OfType<ComboBox>().FirstOrDefault(c => c.Text.EndsWith(".xls"));
                Button save = all.OfType<Button>().FirstOrDefault(b => b.Text.Replace("&", "") == "Save");
                if (text != null)
                {
                    Messages.Add(f.Text + ": " + text.GetValue(f));
                    f.Close();
                }
                else if (name != null && save != null && SavePath != null)
                {
                    name.Text = SavePath;
                    save.PerformClick();
                }
            }
        }

        private static IEnumerable<Control> Descendants(Control c)
        {
            foreach (Control child in c.Controls)
            {
                yield return child;
                foreach (Control d in Descendants(child))
                    yield return d;
            }
        }

        public void Dispose()
        {
            _timer.Dispose();
        }
    }
}
