/*
 * Reports a migration run to the user. Op and SubOp set the two labels and remember the last
 * non-empty text of each. Append writes each line both to the on-screen log and to a StringBuilder
 * that AllText returns. KeepGoing is the flag that Cancel clears; StartedImport sets it again, and
 * FinishedImport relabels the button.
 */
using System;
using System.Drawing;
using System.Text;
using System.Windows.Forms;

namespace AyaNova.PlugIn.V8
{
    /// <summary>
    /// The migration's progress window: the current operation and sub-operation, a running log (kept whole for
    /// the log memo) and a Cancel button that stops the run between records.
    /// </summary>
    public class ProgressForm : Form
    {
        readonly Label lblOp = new Label { Dock = DockStyle.Top, Height = 20 };
        readonly Label lblSubOp = new Label { Dock = DockStyle.Top, Height = 20 };
        readonly TextBox txtLog = new TextBox { Dock = DockStyle.Fill, Multiline = true, ReadOnly = true, ScrollBars = ScrollBars.Both, WordWrap = false };
        readonly Button btnCancel = new Button { Dock = DockStyle.Bottom, Text = "Cancel" };
        readonly StringBuilder log = new StringBuilder();

        public ProgressForm()
        {
            Text = "V8 Migrate";
            Size = new Size(700, 500);
            // Docked controls are laid out from the last one added back to the first. Adding the
            // Fill log first and the two top labels last therefore puts lblOp above lblSubOp above
            // the log, and gives the log whatever space remains.
            Controls.Add(txtLog);
            Controls.Add(btnCancel);
            Controls.Add(lblSubOp);
            Controls.Add(lblOp);
            btnCancel.Click += (s, e) => Cancel();
        }

        /// <summary>False once the user has cancelled (or the run has finished).</summary>
        public bool KeepGoing { get; private set; } = true;
        public string LastOp { get; private set; } = "";
        public string LastSubOp { get; private set; } = "";
        public string AllText { get { return log.ToString(); } }

        public void Cancel()
        {
            // Calls after cancelling return here, so the cancel message is logged only once.
            if (!KeepGoing) return;
            KeepGoing = false;
            Append("Cancel requested: stopping after the current record");
        }

        public void Op(string s)
        {
            // Empty text clears the label but leaves LastOp at the last real operation.
            if (!string.IsNullOrEmpty(s)) LastOp = s;
            lblOp.Text = s;
        }

        public void SubOp(string s)
        {
            if (!string.IsNullOrEmpty(s)) LastSubOp = s;
            lblSubOp.Text = s;
        }

        public void Append(string s)
        {
            log.AppendLine(s);
            // The memo box gets the same line, so AllText matches what the user saw.
            txtLog.AppendText(s + Environment.NewLine);
        }

        public void StartedImport()
        {
            // Setting KeepGoing back to true lets a form that was cancelled earlier start another
            // run.
            KeepGoing = true;
            btnCancel.Text = "Cancel";
            Append("Started " + DateTime.Now);
        }

        public void FinishedImport()
        {
            Append("Finished " + DateTime.Now);
            btnCancel.Text = "Close";
            btnCancel.Click += (s, e) => Close();
        }
    }
}
