/*
 * Lets the user write a notification subject and body and choose recipients from a grid bound to
 * the QuickNotification object's NotifyList. On load it binds the grid and marks users missing
 * from Subscribers as read-only rows in strikeout. It also starts an Application.Idle handler that
 * enables Send only while some user is selected and there is text to send; closing the form
 * removes that handler. Checkbox edits are committed at once so CellValueChanged can pass each
 * change to the QuickNotification object. The "all" checkbox, or a click on the check column
 * header, toggles every row through CheckAll.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using App.Resources;

namespace AyaNova.Plugin.QuickNotification 
{
    public class QuickNotificationCompose : Form
    {
        /// <summary>
        /// Shared source of the recipient list, subscriber set and resource manager; every handler
        /// below reads it.
        /// </summary>
        private QuickNotification _QN;
        /// <summary>
        /// Set only while CheckAllForUser runs, so the grid value changes that call causes are
        /// ignored instead of re-entering the handler.
        /// </summary>
        private Boolean _EditingIsCheckedOnAllForUser=false;  


        public QuickNotificationCompose(QuickNotification QN)
        {
            this._QN = QN;
            // Must run before the images are assigned, because it creates the buttons.
            InitializeComponent();
            
            //Set button images:
            _btnSend.Image = (Image)_QN.AyaNovaResourceManager.GetObject("icon_notification_send_16");
            _btnCancel.Image = (Image)_QN.AyaNovaResourceManager.GetObject("icon_notification_cancel_16");

            
            
        }

        #region Startup and close

        private void QuickNotificationCompose_Load(object sender, EventArgs e)
        {
            //Step 1: set focus to checkbox for selecting or deselecting all users.
            this._checkAll.Focus();


            //Set distinguishing watermarks on the text boxes
            Win32Utility.SetCueText(_txtSubject, "Notification subject");
            Win32Utility.SetCueText(this._txtBody, "Write a message");


            //Set icon
            this.Icon = AppResources.QuickNotification;

            //Step 2: Bind the recipient list to the grid
            _gridRecipients.DataSource = this._QN.NotifyList;
            
            //Set DataGridView column properties
            _gridRecipients.Columns[QuickNotification.COL_NAME].ReadOnly = true;
            _gridRecipients.Columns[QuickNotification.COL_LASTNAME].ReadOnly = true;
            _gridRecipients.Columns[QuickNotification.COL_USERNAME].ReadOnly = true;
                        

            //Step 3: Iterate the list and "gray out" any names that didn't accept notifications
            int i = 0;
            DataGridViewRow row;
            DataGridViewCell cell;
            foreach (NotifyItem item in this._QN.NotifyList)
            {
                row = this._gridRecipients.Rows[i];
                if (!this._QN.Subscribers.Contains(item.UserID))
                {
                    
                    row.ReadOnly = true;
                    foreach (DataGridViewCell cell_loopVariable in row.Cells)
                    {
                        cell = cell_loopVariable;
                        // Each cell gets its own strikeout Font built from the grid's default cell
                        // font.
                        cell.Style.Font = new Font(this._gridRecipients.DefaultCellStyle.Font, FontStyle.Strikeout);
                        cell.ToolTipText = item.UserName + " does not accept notifications";
                    }

                }
                i++;
            }        
        
            //Step 4: start enable/disable button system watch on form Idle event
            Application.Idle += new EventHandler(Application_Idle);
        }


        private void QuickNotificationCompose_FormClosing(object sender, FormClosingEventArgs e)
        {
            // Removal matches the handler added on load, because delegates with the same target
            // and method compare equal.
            Application.Idle -= new EventHandler(Application_Idle);

            

        }

        #endregion

        #region Button state

        /// <summary>
        /// Runs whenever the message queue empties, so the Send state follows typing and check
        /// changes without handlers on each control.
        /// </summary>
        private void Application_Idle(object sender, EventArgs e)
        {
            //Set state of the SEND button 
            this._btnSend.Enabled = (this._QN.HasSelectedUsers && this.HasSomethingToSend);
        }
        #endregion

        #region events for proper checkbox checked/unchecked handling

        private void _gridRecipients_CurrentCellDirtyStateChanged(object sender, EventArgs e)
        {
            // A checkbox cell stays dirty until focus leaves it; committing here makes
            // CellValueChanged fire on each click.
            if (this._gridRecipients.IsCurrentCellDirty)
                this._gridRecipients.CommitEdit(DataGridViewDataErrorContexts.Commit);            
        }

        
        private void _gridRecipients_CellValueChanged(object sender, DataGridViewCellEventArgs e)
        {
            if (this._EditingIsCheckedOnAllForUser) return;

            if (this._gridRecipients.Columns[e.ColumnIndex].Name == QuickNotification.COL_CHECK)
            {                
                DataGridViewCheckBoxCell CheckBoxCell = (DataGridViewCheckBoxCell)this._gridRecipients.Rows[e.RowIndex].Cells[QuickNotification.COL_CHECK];
                // The value is negated here and again in the call, so CheckAllForUser gets the
                // cell's current value: ticking a box gives Value true, CheckState false, argument
                // true.
                Boolean CheckState = !(Boolean)CheckBoxCell.Value;
                Guid UserID = this._QN.NotifyList[e.RowIndex].UserID;
                _EditingIsCheckedOnAllForUser = true;
                this._QN.CheckAllForUser(!CheckState, UserID);
                _EditingIsCheckedOnAllForUser = false;
                _gridRecipients.Invalidate();
            }
            

        }


        #endregion

        public String MesageToSend
        {
            get
            {
                // With subject "Hi" and body "Text\r\n" this returns "Re: Hi\r\nText"; with an
                // empty subject the body is returned untrimmed.
                if (!String.IsNullOrEmpty(this._txtSubject.Text))
                    return "Re: " + this._txtSubject.Text.Trim() + "\r\n" + this._txtBody.Text.Trim().TrimEnd('\r','\n');
                else
                    //Sending ONLY the BODY of the notification                
                    return this._txtBody.Text;
            }
        }

        /// <summary>
        /// Return whether there is something to send
        /// </summary>
        public Boolean HasSomethingToSend
        {
            get
            {
                // A subject of spaces alone still counts as something to send, since only null or
                // empty text is rejected.
                if (!String.IsNullOrEmpty(this._txtSubject.Text))
                    return true;
                else
                {
                    return !String.IsNullOrEmpty(this._txtBody.Text);
                }
            }
        }

        private void _btnSend_Click(object sender, EventArgs e)
        {

        }

        private void _gridRecipients_ColumnHeaderMouseClick(object sender, DataGridViewCellMouseEventArgs e)
        {
            // Only the check column header toggles the selection; other headers are ignored.
            if (this._gridRecipients.Columns[e.ColumnIndex].Name != QuickNotification.COL_CHECK)
                return;

            // Flipping the checkbox raises CheckedChanged, which applies the change to every row.
            this._checkAll.Checked = !this._checkAll.Checked;

        }
                

        private void _checkAll_CheckedChanged(object sender, EventArgs e)
        {            
            this._QN.CheckAll(this._checkAll.Checked);
            // Repaints the grid so rows changed through the bound list show their new check state.
            _gridRecipients.Invalidate();
        }

        private void _gridRecipients_CellClick(object sender, DataGridViewCellEventArgs e)
        {
            //Warn if clicking the inkactive ones
            if (e.RowIndex < 0 || !this._gridRecipients.Rows[e.RowIndex].ReadOnly)
                return;

            // The name comes from the username cell's formatted value, as displayed in the grid.
            System.Windows.Forms.DialogResult ret = System.Windows.Forms.MessageBox.Show(this._gridRecipients.Rows[e.RowIndex].Cells[QuickNotification.COL_USERNAME].FormattedValue.ToString() + " does not accept notifications");
                

        }

        #region Windows Form Designer generated code

        protected override void Dispose(bool disposing)
        {
            // The components container is disposed only on an explicit Dispose call, not during
            // finalization.
            if (disposing && components != null)
                components.Dispose();
            base.Dispose(disposing);
        }

        

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this._txtBody = new System.Windows.Forms.TextBox();
            this._gridRecipients = new System.Windows.Forms.DataGridView();
            this._btnSend = new System.Windows.Forms.Button();
            this._btnCancel = new System.Windows.Forms.Button();
            this._checkAll = new System.Windows.Forms.CheckBox();
            this._txtSubject = new System.Windows.Forms.TextBox();
            ((System.ComponentModel.ISupportInitialize)(this._gridRecipients)).BeginInit();
            this.SuspendLayout();
            // 
            // _txtBody
            // 
            this._txtBody.AcceptsReturn = true;
            this._txtBody.Font = new System.Drawing.Font("Microsoft Sans Serif", 10F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this._txtBody.Location = new System.Drawing.Point(0, 38);
            this._txtBody.MaxLength = 1024;
            this._txtBody.Multiline = true;
            this._txtBody.Name = "_txtBody";
            this._txtBody.Size = new System.Drawing.Size(755, 191);
            this._txtBody.TabIndex = 0;
            // 
            // _gridRecipients
            // 
            this._gridRecipients.AllowUserToAddRows = false;
            this._gridRecipients.AllowUserToDeleteRows = false;
            this._gridRecipients.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
                        | System.Windows.Forms.AnchorStyles.Left)
                        | System.Windows.Forms.AnchorStyles.Right)));
            this._gridRecipients.AutoSizeColumnsMode = System.Windows.Forms.DataGridViewAutoSizeColumnsMode.Fill;
            this._gridRecipients.ColumnHeadersHeightSizeMode = System.Windows.Forms.DataGridViewColumnHeadersHeightSizeMode.AutoSize;
            this._gridRecipients.Location = new System.Drawing.Point(0, 258);
            this._gridRecipients.Name = "_gridRecipients";
            this._gridRecipients.RowHeadersVisible = false;
            this._gridRecipients.Size = new System.Drawing.Size(755, 173);
            this._gridRecipients.TabIndex = 1;
            this._gridRecipients.CellValueChanged += new System.Windows.Forms.DataGridViewCellEventHandler(this._gridRecipients_CellValueChanged);
            this._gridRecipients.ColumnHeaderMouseClick += new System.Windows.Forms.DataGridViewCellMouseEventHandler(this._gridRecipients_ColumnHeaderMouseClick);
            this._gridRecipients.CellClick += new System.Windows.Forms.DataGridViewCellEventHandler(this._gridRecipients_CellClick);
            this._gridRecipients.CurrentCellDirtyStateChanged += new System.EventHandler(this._gridRecipients_CurrentCellDirtyStateChanged);
            // 
            // _btnSend
            // 
            this._btnSend.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this._btnSend.DialogResult = System.Windows.Forms.DialogResult.OK;
            this._btnSend.Location = new System.Drawing.Point(673, 454);
            this._btnSend.Name = "_btnSend";
            this._btnSend.Size = new System.Drawing.Size(75, 35);
            this._btnSend.TabIndex = 2;
            this._btnSend.UseVisualStyleBackColor = true;
            this._btnSend.Click += new System.EventHandler(this._btnSend_Click);
            // 
            // _btnCancel
            // 
            this._btnCancel.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this._btnCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this._btnCancel.Location = new System.Drawing.Point(13, 454);
            this._btnCancel.Name = "_btnCancel";
            this._btnCancel.Size = new System.Drawing.Size(75, 35);
            this._btnCancel.TabIndex = 3;
            this._btnCancel.UseVisualStyleBackColor = true;
            // 
            // _checkAll
            // 
            this._checkAll.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this._checkAll.AutoSize = true;
            this._checkAll.Checked = true;
            this._checkAll.CheckState = System.Windows.Forms.CheckState.Checked;
            this._checkAll.Location = new System.Drawing.Point(718, 235);
            this._checkAll.Name = "_checkAll";
            this._checkAll.Size = new System.Drawing.Size(37, 17);
            this._checkAll.TabIndex = 4;
            this._checkAll.Text = "all";
            this._checkAll.UseVisualStyleBackColor = true;
            this._checkAll.CheckedChanged += new System.EventHandler(this._checkAll_CheckedChanged);
            // 
            // _txtSubject
            // 
            this._txtSubject.Location = new System.Drawing.Point(0, 12);
            this._txtSubject.MaxLength = 500;
            this._txtSubject.Name = "_txtSubject";
            this._txtSubject.Size = new System.Drawing.Size(755, 20);
            this._txtSubject.TabIndex = 5;
            // 
            // QuickNotificationCompose
            // 
            this.AcceptButton = this._btnSend;
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.CancelButton = this._btnCancel;
            this.ClientSize = new System.Drawing.Size(755, 496);
            this.Controls.Add(this._txtSubject);
            this.Controls.Add(this._checkAll);
            this.Controls.Add(this._btnCancel);
            this.Controls.Add(this._btnSend);
            this.Controls.Add(this._gridRecipients);
            this.Controls.Add(this._txtBody);
            this.MinimizeBox = false;
            this.Name = "QuickNotificationCompose";
            this.ShowInTaskbar = false;
            this.Text = "QuickNotification";
            this.Load += new System.EventHandler(this.QuickNotificationCompose_Load);
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.QuickNotificationCompose_FormClosing);
            ((System.ComponentModel.ISupportInitialize)(this._gridRecipients)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        private System.Windows.Forms.TextBox _txtBody;
        private System.Windows.Forms.DataGridView _gridRecipients;
        private System.Windows.Forms.Button _btnSend;
        private System.Windows.Forms.Button _btnCancel;
        private System.Windows.Forms.CheckBox _checkAll;
        private System.Windows.Forms.TextBox _txtSubject;
        // NOTE: The following procedure is required by the Windows Form Designer
        // It can be modified using the Windows Form Designer.  
        // Do not modify it using the code editor.
        private System.ComponentModel.IContainer components;

        #endregion

    }

}
