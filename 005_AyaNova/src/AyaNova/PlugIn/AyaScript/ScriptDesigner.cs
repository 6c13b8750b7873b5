/*
 * Runs a maximized editor window for script source, holding one script at a time in a multiline
 * text box keyed by ScriptID. The Open submenu is rebuilt from Util.ScriptList on load, after each
 * save and after delete, with each item's Tag holding the script Guid. Two flags track the buffer:
 * _scriptchanged is set by any text change and gates saving and the save prompt, while
 * _selectednew marks a Guid not yet saved through Util, so delete skips the store. Opening,
 * creating a script and exiting first call ChangepromptProcedure and stop if it returns false;
 * header metadata is edited in the modal ScriptHeader dialog.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Text;
using System.Windows.Forms;
using Core;
namespace AyaNova.PlugIn.AyaScript
{
    public class ScriptDesigner : Form
    {
        private System.ComponentModel.IContainer components = null;
        private MenuStrip menuStrip1;
        private ToolStripMenuItem fileToolStripMenuItem;
        private ToolStripMenuItem saveScriptToolStripMenuItem;
        private ToolStripMenuItem deleteScriptToolStripMenuItem;
        private ToolStripMenuItem newScriptToolStripMenuItem;
        private ToolStripMenuItem editToolStripMenuItem;
        private ToolStripMenuItem editScriptToolStripMenuItem;
        private ToolStripMenuItem helpToolStripMenuItem;
        private ToolStripMenuItem helpWikiToolStripMenuItem;
        private ToolStripMenuItem helpAboutToolStripMenuItem;
        private TextBox txtBox;
        private ToolStripMenuItem scriptsToolStripMenuItem;
        private ToolStripMenuItem exitToolStripMenuItem;

        public ScriptDesigner()
        {
            InitializeComponent();
        }

        private Guid _scriptid; //the id of the script in the form
        public Guid ScriptID
        {
            get { return _scriptid; }
            set { _scriptid = value; }
        }
        /// <summary>
        /// Set by txtBox_TextChanged, including programmatic Text assignments, so any code that
        /// loads text into the box must clear this afterwards.
        /// </summary>
        private bool _scriptchanged;
        /// <summary>
        /// True while ScriptID has not been saved through Util.SaveScript or opened from the list;
        /// delete then skips Util.DeleteScript.
        /// </summary>
        private bool _selectednew;

        /// <summary>
        /// With no unsaved change no dialog shows and it returns true. Yes saves under ScriptID and
        /// refreshes the Open list, No returns true without saving so the caller goes on to replace
        /// the buffer, and Cancel returns false.
        /// </summary>
        private bool ChangepromptProcedure() //returns false if cancelled so caller knows to not proceed
        {
            if (_scriptchanged == true)
            {
                DialogResult damnit = MessageBox.Show(ScriptResources.msgSavePrompt, "", MessageBoxButtons.YesNoCancel, MessageBoxIcon.Warning);
                if (damnit == DialogResult.Cancel)
                    return false;
                if (damnit == DialogResult.Yes)
                {
                    Util.SaveScript(txtBox.Text, ScriptID);
                    _scriptchanged = false;
                    _selectednew = false;
                    SetScriptList();
                }
            }
            return true;
        }

        //setup new script
        private void ScriptDesigner_Load(object sender, EventArgs e)
        {
            Icon = ScriptResources.ScriptIco;
            _scriptchanged = false;
            _selectednew = true;

            //Add new script
            ScriptID = System.Guid.NewGuid();
            SetScriptList();
        }

        //when form is closing
        private void ScriptDesigner_FormClosing(object sender, FormClosingEventArgs e)
        {
            // Util.WriteScripts runs whether or not the close was cancelled just above.
            if (!ChangepromptProcedure())
                e.Cancel = true;
            Util.WriteScripts();
        }
       

        private void SetScriptList()
        {
            // Clearing first stops entries repeating on each refresh; Tag carries the Guid that
            // the click handler casts back.
            scriptsToolStripMenuItem.DropDownItems.Clear();
            foreach (Util.ScriptItem script in Util.ScriptList)
            {
                ToolStripMenuItem tempTool = new ToolStripMenuItem();
                tempTool.Text = script.ScriptName;
                tempTool.Tag = script.ScriptID;
                int index = scriptsToolStripMenuItem.DropDownItems.Add(tempTool);
            }
        }
        private void scriptsToolStripMenuItem_DropDownItemClicked(object sender, ToolStripItemClickedEventArgs e)
        {
            if (!ChangepromptProcedure())
                return;
            Guid sid = (Guid)e.ClickedItem.Tag;
            // Text is loaded before the flags are reset, because the assignment raises TextChanged
            // and would otherwise mark the freshly opened script as changed.
            txtBox.Text = Util.GetScript(sid);
            ScriptID = sid;
            _scriptchanged = false;
            _selectednew = false;

        }
        private void newScriptToolStripMenuItem_Click(object sender, EventArgs e)
        {
            if (!ChangepromptProcedure())
                return;
            StringBuilder sb = new StringBuilder();
            // A new Guid is taken before the template is built, so the buffer is no longer tied to
            // the script shown before.
            ScriptID = Guid.NewGuid();
            // Header directives are separated by line breaks, and the body lines below use line
            // breaks the same way. ScriptHeader finds and rewrites these #SCRIPTNAME, #SCRIPTMENULOCATION and
            // #SCRIPTTYPE entries.
            sb.Append ("#SCRIPT AyaScript OBJECT"+System.DateTime.Now.ToString()+"\r\n");
            // The date text follows the keyword with no space and uses the current culture's
            // format.
            sb.Append("#PROCEDURE Main" + System.DateTime.Now.ToString() + "\r\n");
            sb.Append("#SCRIPTNAME MY_SCRIPT_NAME\r\n");
            sb.Append("#SCRIPTMENULOCATION GLOBAL");
            sb.Append("\r\n");
            sb.Append("\r\n");
            sb.Append("\r\n");
            sb.Append("\r\n");
            sb.Append("\r\n");
            sb.Append("using GZTW.AyaNova.BLL;\r\npublic class AyaScript\r\n");
            sb.Append("{\r\n   public static void Main(object AyaNovaObject)\r\n");
            sb.Append("    {\r\n");
            sb.Append("         //Don't change\r\n");
            sb.Append("    }\r\n}\r\n");
            // Assigning the template sets _scriptchanged through TextChanged, so even a cancelled
            // header dialog leaves an unsaved template that the next prompt offers to save.
            txtBox.Text = sb.ToString();
            _selectednew = true;
            ScriptHeader sh = new ScriptHeader();
            sh.Script = txtBox.Text;
            // On Cancel the template stays in the box under the new ScriptID; on OK the dialog's
            // rewritten Script replaces it.
            if (sh.ShowDialog() == DialogResult.Cancel)
            {
                sh.Dispose();
                return;
            }
            sh.Dispose();
            txtBox.Text = sh.Script;
        }
        private void editScriptToolStripMenuItem_Click(object sender, EventArgs e)
        {
            // Edits the header lines of whatever is in the box; only OK writes back, and that
            // assignment marks the script as changed.
            ScriptHeader sh = new ScriptHeader();
            sh.Script = txtBox.Text;
            if (sh.ShowDialog() == DialogResult.OK)
            {
                txtBox.Text = sh.Script;
            }
            sh.Dispose();
        }
        private void saveScriptToolStripMenuItem_Click(object sender, EventArgs e)
        {
            // Nothing is written unless the text changed since the last load, open or save.
            if (!_scriptchanged)
                return;
            Util.SaveScript(txtBox.Text, ScriptID);
            _scriptchanged = false;
            _selectednew = false;
            // Refreshes the list so a newly saved script appears under Open.
            SetScriptList();
        }
        private void deleteScriptToolStripMenuItem_Click(object sender, EventArgs e)
        {
            // Button2 makes No the default, so pressing Enter does not delete.
            DialogResult dr = MessageBox.Show(ScriptResources.msgDeletePrompt, ScriptResources.msgDelete, MessageBoxButtons.YesNo, MessageBoxIcon.Hand, MessageBoxDefaultButton.Button2);
            if (dr == DialogResult.No)
                return;
            // A never-saved script has nothing in the store, so the buffer is simply discarded.
            if (!_selectednew)
                Util.DeleteScript(ScriptID);
            txtBox.Text = "";
            // A fresh Guid leaves the blank buffer unrelated to the deleted script.
            ScriptID = System.Guid.NewGuid();
            SetScriptList();
            txtBox.Text = "";
            // The flags are reset after the text is cleared, because that assignment raises
            // TextChanged.
            _scriptchanged = false;
            _selectednew = true;
        }
        private void exitToolStripMenuItem_Click(object sender, EventArgs e)
        {
            // Close raises FormClosing, which prompts again only if _scriptchanged is still true,
            // as after answering No here.
            if (!ChangepromptProcedure())
                return;
            this.Close();
        }
        private void txtBox_TextChanged(object sender, EventArgs e)
        {
            // Any edit, typed or assigned in code, sets the flag; only form load, the save paths,
            // opening a script and delete clear it.
            _scriptchanged = true;
        }
        private void helpAboutToolStripMenuItem_Click(object sender, EventArgs e)
        {
            DialogResult dr = MessageBox.Show(Util.AYS.About + " v: " + Util.AYS.PluginVersion);
        }
        private void helpWikiToolStripMenuItem_Click(object sender, EventArgs e)
        {
            // Hands the page address to the shell, which opens it with the default handler.
            System.Diagnostics.Process.Start("http://www.scriptvendor.example/ayanova/wiki/index.php?title=AyaScript_Editor");
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Builds the File, Edit and Help menus and a multiline text box anchored on all sides that
        /// accepts Return and Tab, and wires every handler above.
        /// </summary>
        private void InitializeComponent()
        {
            this.menuStrip1 = new MenuStrip();
            this.fileToolStripMenuItem = new ToolStripMenuItem();
            this.newScriptToolStripMenuItem = new ToolStripMenuItem();
            this.scriptsToolStripMenuItem = new ToolStripMenuItem();
            this.saveScriptToolStripMenuItem = new ToolStripMenuItem();
            this.deleteScriptToolStripMenuItem = new ToolStripMenuItem();
            this.exitToolStripMenuItem = new ToolStripMenuItem();
            this.editToolStripMenuItem = new ToolStripMenuItem();
            this.editScriptToolStripMenuItem = new ToolStripMenuItem();
            this.helpToolStripMenuItem = new ToolStripMenuItem();
            this.helpWikiToolStripMenuItem = new ToolStripMenuItem();
            this.helpAboutToolStripMenuItem = new ToolStripMenuItem();
            this.txtBox = new TextBox();
            this.menuStrip1.SuspendLayout();
            this.SuspendLayout();
            // 
            // menuStrip1
            // 
            this.menuStrip1.Items.AddRange(new ToolStripItem[] {
            this.fileToolStripMenuItem,
            this.editToolStripMenuItem,
            this.helpToolStripMenuItem});
            this.menuStrip1.Location = new Point(0, 0);
            this.menuStrip1.Name = "menuStrip1";
            this.menuStrip1.Size = new Size(666, 24);
            this.menuStrip1.TabIndex = 0;
            this.menuStrip1.Text = "menuStrip1";
            // 
            // fileToolStripMenuItem
            // 
            this.fileToolStripMenuItem.DropDownItems.AddRange(new ToolStripItem[] {
            this.newScriptToolStripMenuItem,
            this.scriptsToolStripMenuItem,
            this.saveScriptToolStripMenuItem,
            this.deleteScriptToolStripMenuItem,
            this.exitToolStripMenuItem});
            this.fileToolStripMenuItem.Name = "fileToolStripMenuItem";
            this.fileToolStripMenuItem.Size = new Size(46, 20);
            this.fileToolStripMenuItem.Text = "&File";
            // 
            // newScriptToolStripMenuItem
            // 
            this.newScriptToolStripMenuItem.Name = "newScriptToolStripMenuItem";
            this.newScriptToolStripMenuItem.Size = new Size(116, 22);
            this.newScriptToolStripMenuItem.Text = "&New";
            this.newScriptToolStripMenuItem.Click += new EventHandler(this.newScriptToolStripMenuItem_Click);
            // 
            // scriptsToolStripMenuItem
            // 
            this.scriptsToolStripMenuItem.Name = "scriptsToolStripMenuItem";
            this.scriptsToolStripMenuItem.Size = new Size(116, 22);
            this.scriptsToolStripMenuItem.Text = "&Open";
            this.scriptsToolStripMenuItem.DropDownItemClicked += new ToolStripItemClickedEventHandler(this.scriptsToolStripMenuItem_DropDownItemClicked);
            // 
            // saveScriptToolStripMenuItem
            // 
            this.saveScriptToolStripMenuItem.Name = "saveScriptToolStripMenuItem";
            this.saveScriptToolStripMenuItem.Size = new Size(116, 22);
            this.saveScriptToolStripMenuItem.Text = "&Save";
            this.saveScriptToolStripMenuItem.Click += new EventHandler(this.saveScriptToolStripMenuItem_Click);
            // 
            // deleteScriptToolStripMenuItem
            // 
            this.deleteScriptToolStripMenuItem.Name = "deleteScriptToolStripMenuItem";
            this.deleteScriptToolStripMenuItem.Size = new Size(116, 22);
            this.deleteScriptToolStripMenuItem.Text = "&Delete";
            this.deleteScriptToolStripMenuItem.Click += new EventHandler(this.deleteScriptToolStripMenuItem_Click);
            // 
            // exitToolStripMenuItem
            // 
            this.exitToolStripMenuItem.Name = "exitToolStripMenuItem";
            this.exitToolStripMenuItem.Size = new Size(116, 22);
            this.exitToolStripMenuItem.Text = "E&xit";
            this.exitToolStripMenuItem.Click += new EventHandler(this.exitToolStripMenuItem_Click);
            // 
            // editToolStripMenuItem
            // 
            this.editToolStripMenuItem.DropDownItems.AddRange(new ToolStripItem[] {
            this.editScriptToolStripMenuItem});
            this.editToolStripMenuItem.Name = "editToolStripMenuItem";
            this.editToolStripMenuItem.Size = new Size(37, 20);
            this.editToolStripMenuItem.Text = "&Edit";
            // 
            // editScriptToolStripMenuItem
            // 
            this.editScriptToolStripMenuItem.Name = "editScriptToolStripMenuItem";
            this.editScriptToolStripMenuItem.Size = new Size(120, 22);
            this.editScriptToolStripMenuItem.Text = "Script &header";
            this.editScriptToolStripMenuItem.Click += new EventHandler(this.editScriptToolStripMenuItem_Click);
            // 
            // helpToolStripMenuItem
            // 
            this.helpToolStripMenuItem.DropDownItems.AddRange(new ToolStripItem[] {
            this.helpWikiToolStripMenuItem,
            this.helpAboutToolStripMenuItem});
            this.helpToolStripMenuItem.Name = "helpToolStripMenuItem";
            this.helpToolStripMenuItem.Size = new Size(40, 20);
            this.helpToolStripMenuItem.Text = "&Help";
            // 
            // helpWikiToolStripMenuItem
            // 
            this.helpWikiToolStripMenuItem.Name = "helpWikiToolStripMenuItem";
            this.helpWikiToolStripMenuItem.Size = new Size(152, 22);
            this.helpWikiToolStripMenuItem.Text = "&Wiki";
            this.helpWikiToolStripMenuItem.Click += new EventHandler(this.helpWikiToolStripMenuItem_Click);
            // 
            // helpAboutToolStripMenuItem
            // 
            this.helpAboutToolStripMenuItem.Name = "helpAboutToolStripMenuItem";
            this.helpAboutToolStripMenuItem.Size = new Size(152, 22);
            this.helpAboutToolStripMenuItem.Text = "&About";
            this.helpAboutToolStripMenuItem.Click += new EventHandler(this.helpAboutToolStripMenuItem_Click);
            // 
            // txtBox
            // 
            this.txtBox.AcceptsReturn = true;
            this.txtBox.AcceptsTab = true;
            this.txtBox.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
            this.txtBox.Font = new Font("Courier New", 11.25F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(0)));
            this.txtBox.Location = new Point(12, 41);
            this.txtBox.Multiline = true;
            this.txtBox.Name = "txtBox";
            this.txtBox.ScrollBars = ScrollBars.Both;
            this.txtBox.Size = new Size(642, 452);
            this.txtBox.TabIndex = 1;
            this.txtBox.TextChanged += new EventHandler(this.txtBox_TextChanged);
            // 
            // ScriptDesigner
            // 
            this.AutoScaleDimensions = new SizeF(6F, 13F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.ClientSize = new Size(666, 505);
            this.Controls.Add(this.txtBox);
            this.Controls.Add(this.menuStrip1);
            this.MainMenuStrip = this.menuStrip1;
            this.Name = "ScriptDesigner";
            this.Text = "ScriptDesigner";
            this.WindowState = FormWindowState.Maximized;
            this.Load += new EventHandler(this.ScriptDesigner_Load);
            this.FormClosing += new FormClosingEventHandler(this.ScriptDesigner_FormClosing);
            this.menuStrip1.ResumeLayout(false);
            this.menuStrip1.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}
