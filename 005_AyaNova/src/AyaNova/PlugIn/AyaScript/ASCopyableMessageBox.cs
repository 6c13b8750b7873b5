using System;

using System.Drawing;
using System.Windows.Forms;

namespace AyaNova.PlugIn.AyaScript
{
    /// <summary>
    /// Shows text in a box the user can copy from.
    /// </summary>
    public class ASCopyableMessageBox : System.Windows.Forms.Form
    {
        private System.Windows.Forms.TextBox txt;
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.Container components = null;
        private string m_Text = "";
        /// <summary>
        /// The text is kept until Load, when it is copied into the text box, so the caller's string
        /// is not shown before then.
        /// </summary>
        public ASCopyableMessageBox(string Display)
        {
            //
            // Required for Windows Form Designer support
            //
            InitializeComponent();
            m_Text = Display;
        }

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (components != null)
                {
                    components.Dispose();
                }
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code
        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(ASCopyableMessageBox));
            this.txt = new System.Windows.Forms.TextBox();
            this.SuspendLayout();
            // 
            // txt
            // 
            this.txt.Dock = System.Windows.Forms.DockStyle.Fill;
            this.txt.Location = new System.Drawing.Point(0, 0);
            this.txt.Multiline = true;
            this.txt.Name = "txt";
            this.txt.ScrollBars = System.Windows.Forms.ScrollBars.Vertical;
            this.txt.Size = new System.Drawing.Size(488, 357);
            this.txt.TabIndex = 0;
            // 
            // ASCopyableMessageBox
            // 
            this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
            this.ClientSize = new System.Drawing.Size(488, 357);
            this.Controls.Add(this.txt);
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.Name = "ASCopyableMessageBox";
            this.ShowInTaskbar = false;
            this.Load += new System.EventHandler(this.ASCopyableMessageBox_Load);
            this.ResumeLayout(false);
            this.PerformLayout();

        }
        #endregion

        /// <summary>
        /// Text is assigned at Load rather than in the constructor. A multiline text box lets the
        /// user select and copy it.
        /// </summary>
        private void ASCopyableMessageBox_Load(object sender, EventArgs e)
        {
            txt.Text = m_Text;
        }

    }
}
