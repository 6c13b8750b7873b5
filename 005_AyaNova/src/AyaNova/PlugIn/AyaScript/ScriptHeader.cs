/*
 * Provides a modal dialog that edits the header comment lines of a script's text. The caller
 * assigns Script, shows the dialog and reads Script back when the result is OK. On load the text
 * is parsed through Util.ScriptItem to fill the name box, the menu-location combo and the
 * object-type check list; OK validates those inputs, then UpdateScriptFromUI rewrites or prepends
 * the name, menu and types lines using the Util regexes. A separate static Timestamp class returns
 * fixed build values.
 */
using System;
using System.Text;
using System.Windows.Forms;
using Core;
using GZTW.AyaNova.BLL;
namespace AyaNova.PlugIn.AyaScript
{
    public class ScriptHeader : Form
    {
        private System.ComponentModel.IContainer components = null;
        private Label label1;
        private TextBox txtName;
        private Label label2;
        private CheckedListBox chkBoxes;
        private Label label3;
        private Button btnCancel;
        private Button btnOk;
        private ComboBox lstObjectTypes;

        /// <summary>
        /// Carries the script text in and out; within this form it changes only in
        /// UpdateScriptFromUI, after OK passes validation.
        /// </summary>
        private string _script;

        public ScriptHeader()
        {
            InitializeComponent();
            // One check box per RootObjectTypes value; the item text is parsed back to the enum
            // when loading.
            chkBoxes.DataSource = Enum.GetValues(typeof(RootObjectTypes));
        }

        public string Script
        {
            get { return _script; }
            set { _script = value; }
        }

        //Setup
        private void ScriptHeader_Load(object sender, EventArgs e)
        {
            Icon = ScriptResources.ScriptIco;
            btnOk.Image = (System.Drawing.Image)Util.AYS.AyaNovaResourceManager.GetObject("fileSave");
            btnCancel.Image = (System.Drawing.Image)Util.AYS.AyaNovaResourceManager.GetObject("delete");

            UpdateUIfromScript();
        }
        private void UpdateUIfromScript() //set form data from script
        {
            //isolate header section
            Util.ScriptItem si = new Util.ScriptItem(this.Script);
            txtName.Text = si.ScriptName;
            // The combo holds four strings, All, Single, SingleRow and List, added in
            // InitializeComponent; SelectedItem is matched against those.
            lstObjectTypes.SelectedItem = si.ScriptShowInMenuFor;
            for (int i = 0; i < chkBoxes.Items.Count; i++)
            {
                // Each item's text is parsed back to RootObjectTypes ignoring case, and every item
                // is explicitly checked or unchecked, so no state carries over.
                if (si.ScriptHandlesTypes.Contains((RootObjectTypes)Enum.Parse(typeof(RootObjectTypes), chkBoxes.Items[i].ToString(), true)))
                {
                    chkBoxes.SetItemChecked(i, true);
                    continue;
                }
                chkBoxes.SetItemChecked(i, false);
            }
        }

        /// <summary>
        /// Each of the three header lines is handled the same way: the Util regex finds the
        /// existing line; an empty match prepends the new line, otherwise string.Replace swaps
        /// every occurrence of the matched text. Because each insert goes to the front, a script
        /// with no header ends up starting with the Types line, then Menu Outside, then Script
        /// Name.
        /// </summary>
        private void UpdateScriptFromUI()  //set script for output, move header
        {
            string AyaScriptNameLine = "//Script Name:" + txtName.Text + "\r\n";
            string scriptName = Util.rxName.Match(this.Script).Value;
            if (string.IsNullOrEmpty(scriptName))
                this.Script = AyaScriptNameLine + Script; //insert header at start of script
            else
                this.Script = Script.Replace(scriptName, AyaScriptNameLine); // Replace existing header


            // SelectedItem is not null here because btnOk_Click rejects SelectedIndex -1 before
            // calling this method.
            string AyaScriptShowInMenuForLine = "//Menu Outside:" + lstObjectTypes.SelectedItem.ToString() + "\r\n";
            string scriptShowInMenuFor = Util.rxShowInMenuFor.Match(this.Script).Value;
            if (string.IsNullOrEmpty(scriptShowInMenuFor))
                this.Script = AyaScriptShowInMenuForLine + Script; //insert header at start of script
            else
                this.Script = Script.Replace(scriptShowInMenuFor, AyaScriptShowInMenuForLine); // Replace existing header

            // Matched after the first two rewrites, so it sees the text they produced.
            string scriptTypes = Util.rxHandlesAyaNovaTypes.Match(this.Script).Value;
            StringBuilder sb = new StringBuilder();
            for (int i = 0; i < chkBoxes.Items.Count; i++)
            {
                if (chkBoxes.GetItemChecked(i))
                {
                    sb.Append(chkBoxes.Items[i].ToString());
                    sb.Append(", ");
                }
            }
            // Checked items are joined with ", " and the trailing separator is trimmed: checking
            // two types A and B gives "A, B". Any checked item makes the length exceed 2, so the
            // else branch runs only when none is checked and writes NONE.
            if (sb.Length > 2)
                sb.Length = sb.Length - 2;
            else
                sb.Append("NONE");

            if (string.IsNullOrEmpty(scriptTypes))
                this.Script = "//Types:" + sb.ToString() + "\r\n" + Script; //insert header at start of script
            else
                this.Script = Script.Replace(scriptTypes, "//Types:" + sb.ToString() + "\r\n"); // Replace existing header
        }

        //cancel out
        private void btnCancel_Click(object sender, EventArgs e)
        {
            // Script is left untouched, so the caller can discard the dialog's edits.
            this.DialogResult = DialogResult.Cancel;
            this.Close();
        }

        private void btnOk_Click(object sender, EventArgs e)
        {
            //validate UI and tell the user if they missed anything
            if (String.IsNullOrEmpty(txtName.Text))
            {
                // Each validation failure shows a message and returns, leaving the dialog open and
                // Script unchanged.
                DialogResult err = MessageBox.Show(ScriptResources.msgNoActivityName);
                return;
            }
            if (lstObjectTypes.SelectedIndex == -1)
            {
                MessageBox.Show(ScriptResources.msgNoSelectedObjectType);
                return;
            }

            // A script placed in a SingleRow or List menu must handle at least one object type. All
            // and Single may handle none.
            if (chkBoxes.CheckedItems.Count == 0 && (lstObjectTypes.SelectedItem.ToString().Contains("SingleRow") || lstObjectTypes.SelectedItem.ToString().Contains("List")))
            {
                DialogResult dr = MessageBox.Show(ScriptResources.msgNoTypeSelected);
                return;
            }
            // The script is rewritten only once all three checks pass.
            UpdateScriptFromUI();
            this.DialogResult = DialogResult.OK;
            this.Close();
        }
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.label1 = new Label();
            this.txtName = new TextBox();
            this.label2 = new Label();
            this.chkBoxes = new CheckedListBox();
            this.label3 = new Label();
            this.btnCancel = new Button();
            this.btnOk = new Button();
            this.lstObjectTypes = new ComboBox();
            this.SuspendLayout();
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Location = new System.Drawing.Point(9, 15);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(124, 13);
            this.label1.TabIndex = 0;
            this.label1.Text = "Script name";
            // 
            // txtName
            // 
            this.txtName.Location = new System.Drawing.Point(9, 31);
            this.txtName.Name = "txtName";
            this.txtName.Size = new System.Drawing.Size(472, 20);
            this.txtName.TabIndex = 1;
            // 
            // label2
            // 
            this.label2.AutoSize = true;
            this.label2.Location = new System.Drawing.Point(9, 66);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(52, 13);
            this.label2.TabIndex = 2;
            this.label2.Text = "Show in";
            // 
            // chkBoxes
            // 
            this.chkBoxes.CheckOnClick = true;
            this.chkBoxes.FormattingEnabled = true;
            this.chkBoxes.Location = new System.Drawing.Point(9, 141);
            this.chkBoxes.Name = "chkBoxes";
            this.chkBoxes.Size = new System.Drawing.Size(472, 379);
            this.chkBoxes.Sorted = true;
            this.chkBoxes.TabIndex = 5;
            // 
            // label3
            // 
            this.label3.AutoSize = true;
            this.label3.Location = new System.Drawing.Point(9, 125);
            this.label3.Name = "label3";
            this.label3.Size = new System.Drawing.Size(124, 13);
            this.label3.TabIndex = 4;
            this.label3.Text = "Handles object types";
            // 
            // btnCancel
            // 
            this.btnCancel.Anchor = AnchorStyles.Bottom | AnchorStyles.Left;
            this.btnCancel.Location = new System.Drawing.Point(9, 545);
            this.btnCancel.Name = "btnCancel";
            this.btnCancel.Size = new System.Drawing.Size(75, 35);
            this.btnCancel.TabIndex = 6;
            this.btnCancel.UseVisualStyleBackColor = true;
            this.btnCancel.Click += new EventHandler(this.btnCancel_Click);
            // 
            // btnOk
            // 
            this.btnOk.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
            this.btnOk.Location = new System.Drawing.Point(406, 545);
            this.btnOk.Name = "btnOk";
            this.btnOk.Size = new System.Drawing.Size(75, 35);
            this.btnOk.TabIndex = 7;
            this.btnOk.UseVisualStyleBackColor = true;
            this.btnOk.Click += new EventHandler(this.btnOk_Click);
            // 
            // lstObjectTypes
            // 
            this.lstObjectTypes.FormattingEnabled = true;
            this.lstObjectTypes.Items.AddRange(new object[] {
            "All",
            "Single",
            "SingleRow",
            "List"});
            this.lstObjectTypes.Location = new System.Drawing.Point(9, 82);
            this.lstObjectTypes.Name = "lstObjectTypes";
            this.lstObjectTypes.Size = new System.Drawing.Size(472, 21);
            this.lstObjectTypes.TabIndex = 10;
            // 
            // ScriptHeader
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(497, 592);
            this.Controls.Add(this.lstObjectTypes);
            this.Controls.Add(this.btnOk);
            this.Controls.Add(this.btnCancel);
            this.Controls.Add(this.chkBoxes);
            this.Controls.Add(this.label3);
            this.Controls.Add(this.label2);
            this.Controls.Add(this.txtName);
            this.Controls.Add(this.label1);
            this.FormBorderStyle = FormBorderStyle.FixedToolWindow;
            this.Name = "ScriptHeader";
            this.Text = "Script header";
            this.Load += new EventHandler(this.ScriptHeader_Load);
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
    /// <summary>
    /// Returns fixed build metadata as constants.
    /// </summary>
    public static class Timestamp
    {
        public static DateTime BuildAt
        {
            // Built from a tick count on each read, with DateTimeKind.Unspecified.
            get { return new DateTime(638053345328259253); }
        }

        public static string TimeStampedBy
        {
            get { return "builder@build-host"; }
        }
    }

}
