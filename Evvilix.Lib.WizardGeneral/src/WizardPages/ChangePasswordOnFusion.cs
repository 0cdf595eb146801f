/*
 * Provides a wizard page that changes the current user's password on the server through
 * m_FusionClient. Finish is subscribed each time the page is shown; it compares the two trimmed
 * entries and, if they match, starts a worker thread that sends the request. The worker takes the
 * user name and old password from the client's configuration, and its result reaches the label
 * through UpdateGui, which marshals to the control's thread. After a confirmed change m_fInstalled
 * is set, and the next Finish click closes the parent form with DialogResult.Retry instead of
 * sending again.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using Evvilix.Sys.Lib.Messaging;
using System.Threading;

namespace Evvilix.Lib.WizardGeneral.WizardPages
{
    public class ChangePasswordOnFusion : System.Windows.Forms.UserControl, IWizardPage
    {
        /// <summary>
        /// Each value names one UI change that ChangeGui applies on the control's thread; values
        /// without a case there change nothing.
        /// </summary>
        private enum GuiChanges
        {
            SetWaitCursor,
            SetArrowCursor,
            SetInfoText,
            SetInfoTextRed,
            SetInfoTextGreen,
            SetFinishButtonText
        };

        private delegate void ChangeGuiCallback(GuiChanges changes, Object obj);

        private string TXT_CLOSE = "Close";
        private string TXT_DESCRIPTION = "Enter the new password. Then click Finish to change the password on Evvilix Application Server.";
        private string TXT_FUSION_SERVER_NOT_CONNECTED = "No valid connection to Evvilix Application Server. Please restard the Wizard.";
        private string TXT_HEADER = "Prepare to Upgrade";
        /// <summary>
        /// Shown whenever the server replies without a success value of the string true; this page
        /// itself checks no password length.
        /// </summary>
        private string TXT_PASSWORD_CANNOT_BE_CHANGED = "The new password must be at least 6 characters. . \n\nPlease type a different password.";
        private string TXT_PASSWORD_CHANGED = "The Evvilix Application Server Administrator password has been changed.";

        private Button btnFinish;
        private Button btnNext;
        private Label label1;
        private Label label2;
        private Label lblInfo;

        /// <summary>
        /// Client set by the wizard through ObjectData; its configuration supplies the user name
        /// and current password sent with the request.
        /// </summary>
        private FusionConnectionClient m_FusionClient;
        
        /// <summary>
        /// True after a confirmed change, which turns the next Finish click into closing the form;
        /// every failed attempt sets it back to false.
        /// </summary>
        private bool m_fInstalled = false;
        
        private TextBox txtNewPassword;
        private TextBox txtRetypePassword;

        private System.ComponentModel.Container components = null;

        private void UpdateGui(GuiChanges changes)
        {
            UpdateGui(changes, null);
        }
        /// <summary>
        /// From a worker thread, Invoke blocks until ChangeGui has run on the control's thread; on
        /// that thread the change is applied directly.
        /// </summary>
        private void UpdateGui(GuiChanges changes, Object obj)
        {
            if (InvokeRequired)
            {
                ChangeGuiCallback cb = new ChangeGuiCallback(ChangeGui);
                Invoke(cb, new Object[] { changes, obj });
            }
            else
                ChangeGui(changes, obj);
        }
        /// <summary>
        /// Applies one change; obj is read only by SetInfoText, which ignores any value that is not
        /// a string.
        /// </summary>
        private void ChangeGui(GuiChanges changes, Object obj)
        {
            String strData = null;

            switch (changes)
            {
                case GuiChanges.SetWaitCursor:
                    Cursor = Cursors.WaitCursor;
                    break;
                case GuiChanges.SetArrowCursor:
                    Cursor = Cursors.Arrow;
                    break;

                case GuiChanges.SetInfoText:
                    if (null != (strData = obj as String))
                        lblInfo.Text = strData;
                    break;

                case GuiChanges.SetInfoTextGreen:
                    lblInfo.ForeColor = Color.Green;
                    break;

                case GuiChanges.SetInfoTextRed:
                    lblInfo.ForeColor = Color.Red;
                    break;
            }
        }

        public ChangePasswordOnFusion()
		{
			InitializeComponent();
		}
		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if(components != null)
					components.Dispose();
			}
			base.Dispose( disposing );
		}
		private void InitializeComponent()
		{
            this.txtRetypePassword = new TextBox();
            this.txtNewPassword = new TextBox();
            this.label2 = new Label();
            this.label1 = new Label();
            this.lblInfo = new Label();
            this.SuspendLayout();
            this.txtRetypePassword.Location = new Point(154, 40);
            this.txtRetypePassword.Name = "txtRetypePassword";
            this.txtRetypePassword.PasswordChar = '*';
            this.txtRetypePassword.Size = new Size(288, 20);
            this.txtRetypePassword.TabIndex = 7;
            this.txtNewPassword.Location = new Point(154, 16);
            this.txtNewPassword.Name = "txtNewPassword";
            this.txtNewPassword.PasswordChar = '*';
            this.txtNewPassword.Size = new Size(288, 20);
            this.txtNewPassword.TabIndex = 6;
            this.label2.FlatStyle = FlatStyle.System;
            this.label2.Location = new Point(18, 40);
            this.label2.Name = "label2";
            this.label2.Size = new Size(128, 16);
            this.label2.TabIndex = 5;
            this.label2.Text = "Confirm new password:";
            this.label1.FlatStyle = FlatStyle.System;
            this.label1.Location = new Point(18, 16);
            this.label1.Name = "label1";
            this.label1.Size = new Size(100, 16);
            this.label1.TabIndex = 4;
            this.label1.Text = "New password:";
            this.lblInfo.Location = new Point(18, 67);
            this.lblInfo.Name = "lblInfo";
            this.lblInfo.Size = new Size(424, 145);
            this.lblInfo.TabIndex = 8;
            this.Controls.Add(this.lblInfo);
            this.Controls.Add(this.txtRetypePassword);
            this.Controls.Add(this.txtNewPassword);
            this.Controls.Add(this.label2);
            this.Controls.Add(this.label1);
            this.Name = "ChangePasswordOnFusion";
            this.Size = new System.Drawing.Size(480, 240);
            this.ResumeLayout(false);
            this.PerformLayout();

		}

        #region IWizardPage Members

        public string Header { get { return TXT_HEADER; } set { TXT_HEADER = value; } }
        public string Description { get { return TXT_DESCRIPTION; } set { TXT_DESCRIPTION = value; } }
        public object ObjectData
        {
            get { return m_FusionClient; }
            set { m_FusionClient = value as FusionConnectionClient; }
        }
        /// <summary>
        /// The wizard's own buttons handed in; InitializeComponents uses both without a null check,
        /// so they must be set before the page is shown.
        /// </summary>
        public Button Next
        {
            get { return btnNext; }
            set { btnNext = value; }
        }
        public Button Finish
        {
            get { return btnFinish; }
            set { btnFinish = value; }
        }
        public Button Back { get; set; }
        public Button Cancel { get; set; }

        /// <summary>
        /// Runs each time the page is shown; the click handler is subscribed once.
        /// </summary>
        public void InitializeComponents()
        {
            btnNext.Enabled = false;
            btnFinish.Enabled = true;
            // Shown again on Back/Next: drop the earlier subscription so one click runs Finish once.
            btnFinish.Click -= btnFinish_Click;
            btnFinish.Click += new EventHandler(btnFinish_Click);

            txtNewPassword.Focus();
        }

        #endregion

        /// <summary>
        /// After a successful change this closes the form only when the sender's parent is a Form;
        /// otherwise it falls through and sends the request again.
        /// </summary>
        private void btnFinish_Click(object sender, EventArgs e)
        {
            Button btnSender = sender as Button;

            if (m_fInstalled)
            {
                if (null != btnSender)
                {
                    Form form = btnSender.Parent as Form;
                    if (null != form)
                    {
                        form.DialogResult = DialogResult.Retry;
                        form.Close();
                        return;
                    }
                }
            }

            // If no success from last changing, continue with try again.
            if (txtNewPassword.Text.Trim() == txtRetypePassword.Text.Trim())
            {
                // Clears any earlier message; the worker writes the result when the reply arrives.
                lblInfo.Text = "";
                Cursor = Cursors.WaitCursor;

                // The request runs off the UI thread with a 5000 timeout argument, so the page
                // keeps responding while it waits.
                Thread procThread = new Thread(new ThreadStart(_ChangePasswordOnFusion));
                procThread.Start();
            }
            else
            {
                lblInfo.ForeColor = Color.Red;
                lblInfo.Text = "The passwords you typed do not match. Type the new password in both text boxes and click Finish.";
            }

            Cursor = Cursors.Arrow;
        }

        /// <summary>
        /// Sends the trimmed new password with the user and current password from the client's
        /// configuration. A reply counts as success only when the head error code is 0 and the
        /// body's success entry is the string true. Each outcome writes a message and sets
        /// m_fInstalled.
        /// </summary>
        private void _ChangePasswordOnFusion()
        {
            String strChangedFusionPassword = txtNewPassword.Text.Trim();
            if (null != m_FusionClient)
            {
                MessageBody bodyOut = new MessageBody();
                bodyOut["NewPassword"] = strChangedFusionPassword;
                bodyOut["OldPassword"] = m_FusionClient.m_fusionConnectionConfig.GetPassword();
                bodyOut["UserName"] = m_FusionClient.m_fusionConnectionConfig.User;

                IMessage msgIn = m_FusionClient.SendRequestMessage(bodyOut, "Fusion.User", "ChangePassword", 5000);
                if (null != msgIn)
                {
                    if (0 == msgIn.Head.ErrorCode)
                    {
                        // Only a string equal to true counts; a value of any other type yields
                        // null here and takes the failure branch.
                        string strAnswer = msgIn.Body["success"] as string;
                        if (null != strAnswer && strAnswer.Equals("true"))
                        {
                            UpdateGui(GuiChanges.SetInfoTextGreen);
                            UpdateGui(GuiChanges.SetInfoText, TXT_PASSWORD_CHANGED);
                            UpdateGui(GuiChanges.SetFinishButtonText, TXT_CLOSE);

                            m_fInstalled = true;
                        }
                        else
                        {
                            UpdateGui(GuiChanges.SetInfoTextRed);
                            UpdateGui(GuiChanges.SetInfoText, TXT_PASSWORD_CANNOT_BE_CHANGED);

                            m_fInstalled = false;
                        }
                    }
                    else
                    {
                        UpdateGui(GuiChanges.SetInfoTextRed);
                        // Shows the server's own code and text; for example, code 5 with message
                        // Denied gives "Error: (5) Denied".
                        UpdateGui(GuiChanges.SetInfoText, "Error: (" + msgIn.Head.ErrorCode + ") " + msgIn.Head.ErrorMessage);

                        m_fInstalled = false;
                    }
                }
                else
                {
                    UpdateGui(GuiChanges.SetInfoTextRed);
                    // A null reply means nothing came back within the timeout argument.
                    UpdateGui(GuiChanges.SetInfoText, "No answer from Evvilix Application Server. Please restart the Wizard.");

                    m_fInstalled = false;
                }
            }
            else
            {
                UpdateGui(GuiChanges.SetInfoTextRed);
                UpdateGui(GuiChanges.SetInfoText, TXT_FUSION_SERVER_NOT_CONNECTED);

                m_fInstalled = false;
            }
        }
    }
}
