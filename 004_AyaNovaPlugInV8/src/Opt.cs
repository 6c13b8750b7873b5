/*
 * Shows a modal options dialog; its four read-only properties give the controls' current values,
 * so the caller reads them after ShowDialog returns.
 */
using System.Drawing;
using System.Windows.Forms;

namespace AyaNova.PlugIn.V8
{
    /// <summary>The migration's options: assigned docs, part number and name combined, import tag, HTTP time-out.</summary>
    public class Opt : Form
    {
        readonly CheckBox chkDocs = new CheckBox { Text = "Migrate assigned documents", Checked = true, Width = 300 };
        readonly CheckBox chkPartName = new CheckBox { Text = "Part name = part number and name combined", Checked = true, Width = 300 };
        readonly TextBox txtTag = new TextBox { Text = "v7-import", Width = 300 };
        /// <summary>
        /// The spin box keeps the time-out between 10 and 3600 seconds, starting at 100.
        /// </summary>
        readonly NumericUpDown numTimeOut = new NumericUpDown { Minimum = 10, Maximum = 3600, Value = 100 };

        public Opt()
        {
            Text = "V8 Migrate options";
            // Both buttons carry a DialogResult, so either one closes the dialog with no click
            // handler, and the caller tells them apart by what ShowDialog returns.
            var ok = new Button { Text = "OK", DialogResult = DialogResult.OK };
            var cancel = new Button { Text = "Cancel", DialogResult = DialogResult.Cancel };
            var p = new FlowLayoutPanel { Dock = DockStyle.Fill, FlowDirection = FlowDirection.TopDown };
            p.Controls.AddRange(new Control[] { chkDocs, chkPartName, new Label { Text = "Tag every migrated record with" }, txtTag,
                new Label { Text = "HTTP time-out (seconds)" }, numTimeOut, ok, cancel });
            Controls.Add(p);
            Size = new Size(340, 320);
            AcceptButton = ok;
            CancelButton = cancel;
        }

        public bool ExportAssignedDocs { get { return chkDocs.Checked; } }
        public bool PartNumberNameCombined { get { return chkPartName.Checked; } }
        /// <summary>
        /// The tag is returned exactly as typed: it is not trimmed and may be empty.
        /// </summary>
        public string Tags { get { return txtTag.Text; } }
        /// <summary>
        /// The spin box holds a decimal, so it is cast to int here.
        /// </summary>
        public int HTTPTimeOut { get { return (int)numTimeOut.Value; } }
    }
}
