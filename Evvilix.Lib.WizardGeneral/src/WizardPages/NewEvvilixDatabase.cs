/*
 * A wizard page that collects a database server, login and password and has them checked remotely
 * before the wizard may move on. Pressing Test, or calling Test from the host, starts a background
 * thread. That thread snapshots the control values through the UI thread, sends them in a request
 * through the client supplied via ObjectData, and reports the answer in the info label. Every
 * control change from that thread goes through UpdateGui, which marshals a GuiChanges value onto
 * the UI thread. A success flag gates the Next button, and any edit to the server, login or
 * password clears it.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

using System.Data.SqlClient;
using System.Threading;

using Evvilix.Sys.Lib.Messaging;



namespace Evvilix.Lib.WizardGeneral.WizardPages
{
	public class NewEvvilixDatabase : UserControl, IWizardPage
	{
        /// <summary>
        /// Each value names one action for ChangeGui; values with no case in its switch, such as
        /// the progress bar ones, do nothing when passed.
        /// </summary>
        private enum GuiChanges
        {
            SetWaitCursor, // 0
            SetArrowCursor, // 1
            ResetProgressBar, // 2
            IncreaseProgressBar, // 3
            SetFusionServerText, // 4
            SetInfoText, // 5
            SetInfoTextRed, // 6
            SetInfoTextGreen, // 7
            SetLoginText, // 8
            SetPasswordText, // 9
            EnableNext, // 10
            DisableFinish, // 11
            DisableNext, // 12
            MaxProgressbar, // 13
            FillNonGuiVars, // 14
            NextFocus, // 15
        }

        /// <summary>
        /// Matches ChangeGui's signature so it can be handed to Control.Invoke from a worker
        /// thread.
        /// </summary>
        private delegate void ChangeGuiCallback(GuiChanges changes, object obj);

        private readonly System.ComponentModel.Container components = null;
		private System.Windows.Forms.Button btnFinish;
		private System.Windows.Forms.Button btnNext;
        private System.Windows.Forms.Button btnTestAdminRights;
        private System.Windows.Forms.ComboBox cboStep4DbServerName;
        private System.Windows.Forms.Label lblInfo;
        private System.Windows.Forms.Label lblStep4DBLogin;
        private System.Windows.Forms.Label lblStep4DBPassword;
        private System.Windows.Forms.Label lblStep4DBServerName;
        private FusionConnectionClient m_FusionClient;
        /// <summary>
        /// Becomes true only after a successful remote test. It is written by worker threads and by
        /// the UI change handler, and read by InitializeComponents and TestFromOutsideTheGui.
        /// </summary>
        private bool m_fDbCreationTestedSuccessfully;
        private System.Windows.Forms.TextBox txtStep4DBLogin;
        private System.Windows.Forms.TextBox txtStep4DBPassword;

        private string TXT_DESCRIPTION = "eShop uses a database for storing users and order information. Select the database server where this database should be located and a user with sufficent privileges.";
        private string TXT_HEADER = "Evvilix Database";

        /// <summary>
        /// Values exposed to the host through the properties. _TestDbAndFusion overwrites them
        /// before the remote call, so they hold the last tested input even when the test fails.
        /// </summary>
        private string m_EvvilixDBLogin = "";
        private string m_EvvilixDBPassword = "";
        private string m_EvvilixDBServerName = "";

        /// <summary>
        /// Snapshot of the control text, taken on the UI thread by FillNonGuiVars so the worker
        /// thread never reads controls directly.
        /// </summary>
        private string m_dbLogin = "";
        private string m_dbPassword = "";
        private string m_dbServer = "";

		public NewEvvilixDatabase()
		{
			// This call is required by the Windows.Forms Designer.
			InitializeComponent();
		}

        #region Data member access

        public string EvvilixDBServerName
		{
			get { return m_EvvilixDBServerName; }
			set { m_EvvilixDBServerName = value; }
		}

        public string EvvilixDBLogin
		{
			get { return m_EvvilixDBLogin; }
			set { m_EvvilixDBLogin = value; }
		}

        public string EvvilixDBPassword
		{
			get { return m_EvvilixDBPassword; }
			set { m_EvvilixDBPassword = value; }
		}

		/// <summary>
		/// Write-only: the array becomes the combo box's item list.
		/// </summary>
		public string[] SqlServers
		{
			set { cboStep4DbServerName.DataSource = value; }
		}

		#endregion

        #region IWizardPage Members

        public string Header
        {
            get { return TXT_HEADER; }
            set { TXT_HEADER = value; }
        }

        public string Description
        {
            get { return TXT_DESCRIPTION; }
            set { TXT_DESCRIPTION = value; }
        }

        /// <summary>
        /// Any value that is not a FusionConnectionClient is stored as null through the as cast,
        /// and every later test then reports an invalid connection.
        /// </summary>
        public object ObjectData
        {
            get { return m_FusionClient; }
            set
            {
                m_FusionClient = value as FusionConnectionClient;
            }
        }


		public Button Next
		{
			get { return btnNext; }
			set { btnNext = value; }
		}

		public Button Back
		{
			get;
			set;
		}

		public Button Cancel
		{
			get;
			set;
		}

		public Button Finish
		{
			get { return btnFinish; }
			set { btnFinish = value; }
		}

		/// <summary>
		/// Restores the page from the stored values each time it is shown. Next starts enabled only
		/// if the last test succeeded.
		/// </summary>
		public void InitializeComponents()
		{
			btnNext.Enabled = m_fDbCreationTestedSuccessfully;
			// If the assigned text differs from what the box shows, its TextChanged handler fires,
			// clears the tested flag and disables Next again. Next therefore stays enabled only
			// when the text already matches.
			txtStep4DBLogin.Text = m_EvvilixDBLogin;
			txtStep4DBPassword.Text = m_EvvilixDBPassword;
			// An empty stored name leaves the combo box showing whatever it already holds.
			if (m_EvvilixDBServerName != "")
			{
				cboStep4DbServerName.Text = m_EvvilixDBServerName;
			}

			// With a login already filled in, focus goes to the Test button; otherwise it goes to
			// the server box so entry starts there.
			if (txtStep4DBLogin.Text != null && txtStep4DBLogin.Text.Length > 0)
			{
				btnTestAdminRights.Focus();
			}
			else
			{
				cboStep4DbServerName.Focus();
			}
		}

        #endregion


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



        /// <summary>
        /// Runs the check on a new thread so the page stays responsive while the request waits for
        /// its answer. Each click starts its own thread.
        /// </summary>
        private void btnTestAdminRights_Click(object sender, System.EventArgs e)
        {
            Thread thread = new Thread(_TestDatabaseAndAdminRights);
            thread.Start();
        }

        /// <summary>
        /// Shared by the server combo's text and selection events and by both text boxes, so any
        /// edit invalidates an earlier success until Test is run again.
        /// </summary>
        private void txtStep4DBLogin_TextChanged(object sender, System.EventArgs e)
        {
            btnNext.Enabled = false;
            btnFinish.Enabled = false;

            m_fDbCreationTestedSuccessfully = false;
        }


        #region Thread control

	    private void UpdateGui(GuiChanges changes)
	    {
	        UpdateGui(changes, null);
	    }


	    /// <summary>
	    /// On a worker thread, Invoke blocks until ChangeGui has run. This guarantees the
	    /// FillNonGuiVars snapshot is complete before _TestDbAndFusion reads the fields.
	    /// </summary>
	    private void UpdateGui(GuiChanges changes, object obj)
	    {
	        if (InvokeRequired)
	        {
	            // It's on a different thread, so use Invoke.
	            ChangeGuiCallback showMePlease = ChangeGui;
	            this.Invoke(showMePlease, changes, obj);
	        }
	        else
	        {
	            // It's on the same thread, no need for Invoke
	            ChangeGui(changes, obj);
	        }
	    }


		/// <summary>
		/// Runs only on the UI thread. Colour and text are separate actions, so callers send the
		/// colour first and then the message.
		/// </summary>
		private void ChangeGui(GuiChanges changes, object obj)
		{
		    string newString;

			switch (changes)
			{
                case GuiChanges.SetWaitCursor:
                    Cursor = Cursors.WaitCursor;
                    break;
                case GuiChanges.SetArrowCursor:
                    Cursor = Cursors.Arrow;
                    break;

				case GuiChanges.SetInfoText:
                    // A null or non-string obj leaves the label text unchanged.
                    newString = obj as string;
                    if (newString != null)
                    {
                        lblInfo.Text = newString;
                    }
					break;
				case GuiChanges.SetInfoTextGreen:
					lblInfo.ForeColor = Color.Green;
					break;
				case GuiChanges.SetInfoTextRed:
					lblInfo.ForeColor = Color.Red;
					break;

				case GuiChanges.EnableNext:
				    // The Next and Finish buttons come from the host through the properties, so
				    // they may be null here.
				    if (btnNext != null)
				    {
				        btnNext.Enabled = true;
				    }
					break;

				case GuiChanges.DisableFinish:
				    if (btnFinish != null)
				    {
				        btnFinish.Enabled = false;
				    }
					break;
				case GuiChanges.DisableNext:
				    if (btnNext != null)
				    {
				        btnNext.Enabled = false;
				    }
					break;
				case GuiChanges.FillNonGuiVars:
					m_dbServer = cboStep4DbServerName.Text;
					m_dbLogin = txtStep4DBLogin.Text;
					m_dbPassword = txtStep4DBPassword.Text;
					break;
				case GuiChanges.NextFocus:
				    btnNext.Focus();
					break;
			}
		}

        #endregion


        #region Background thread


        /// <summary>
        /// Button path: wait cursor, status text and Next disabled first. Failure also disables
        /// Finish, and the arrow cursor is restored on both outcomes.
        /// </summary>
        private void _TestDatabaseAndAdminRights()
        {
            UpdateGui(GuiChanges.SetWaitCursor);
            UpdateGui(GuiChanges.SetInfoText, "Testing connection, please wait.");
            UpdateGui(GuiChanges.DisableNext);

            if (_TestDbAndFusion())
            {
                m_fDbCreationTestedSuccessfully = true;

                UpdateGui(GuiChanges.EnableNext);
                UpdateGui(GuiChanges.NextFocus);
            }
            else
            {
                m_fDbCreationTestedSuccessfully = false;

                UpdateGui(GuiChanges.DisableFinish);
                UpdateGui(GuiChanges.DisableNext);
            }

            UpdateGui(GuiChanges.SetArrowCursor);
        }


        /// <summary>
        /// Lets the host trigger the same check without a click. It returns at once, and the
        /// outcome shows up only through the flag and the Next button.
        /// </summary>
        public void Test()
        {
            var thread = new Thread(TestFromOutsideTheGui);
            thread.Start();
        }


        /// <summary>
        /// Host path: skips the remote call if a test already succeeded. Unlike the button path, it
        /// neither shows the waiting text nor disables Next beforehand, and on failure it leaves
        /// the buttons as they are.
        /// </summary>
        private void TestFromOutsideTheGui()
        {
            UpdateGui(GuiChanges.SetWaitCursor);
            if (m_fDbCreationTestedSuccessfully)
            {
                UpdateGui(GuiChanges.SetArrowCursor);
                return;
            }

            if (_TestDbAndFusion())
            {
                m_fDbCreationTestedSuccessfully = true;

                UpdateGui(GuiChanges.EnableNext);
                UpdateGui(GuiChanges.NextFocus);
            }
            else
            {
                m_fDbCreationTestedSuccessfully = false;
            }
            UpdateGui(GuiChanges.SetArrowCursor);
        }

        #endregion


        #region Help methods 


        /// <summary>
        /// Returns true only when the answer body carries success equal to true. A missing client,
        /// a null answer, a null body and a failed cast each yield false with a red message.
        /// </summary>
        private bool _TestDbAndFusion()
        {
            // Must come first: all later steps read the m_db fields that this call fills from the
            // controls.
            UpdateGui(GuiChanges.FillNonGuiVars);
            // Cleared up front so a concurrent reader never sees an old success while this test is
            // running.
            m_fDbCreationTestedSuccessfully = false;

            // Set variables for use outside WizardMain Gui thread.
            m_EvvilixDBServerName = m_dbServer;
            m_EvvilixDBLogin = m_dbLogin;
            m_EvvilixDBPassword = m_dbPassword;

            if (m_FusionClient != null)
            {
                IMessageBody fusionRequestBody = new MessageBody();

                fusionRequestBody["dbserver"] = m_dbServer;
                fusionRequestBody["dblogin"] = m_dbLogin;
                fusionRequestBody["dbpassword"] = m_dbPassword;

                // Sends the three values as a "TestDbAdminConnection" request to "Fusion.System"
                // with a timeout argument of 30000; a null answer is reported as a lost
                // connection.
                IMessage answerMessage = m_FusionClient.SendRequestMessage(fusionRequestBody, "Fusion.System", "TestDbAdminConnection", 30000);

                if (answerMessage != null)
                {
                    if (answerMessage.Body != null)
                    {
                        try
                        {
                            // Both values are read before success is checked. Any exception from
                            // reading or casting them falls to the catch below as a parameter
                            // error.
                            var success = (bool) answerMessage.Body["success"];
                            var error = (string) answerMessage.Body["error"];

                            if (success == true)
                            {
                                UpdateGui(GuiChanges.SetInfoTextGreen);
                                UpdateGui(GuiChanges.SetInfoText,
                                          "Connection to the database from Evvilix Application Server " +
                                          "successful. The user has sufficient privileges." + "\n\n" +
                                          "Click the Next button to proceed."
                                    );
                                return true;
                            }

                            // Reached when success is false; the error string from the answer is
                            // appended to the message after a blank line.
                            UpdateGui(GuiChanges.SetInfoTextRed);
                            UpdateGui(GuiChanges.SetInfoText,
                                      "Connection to the database from Evvilix Application Server failed:" + "\n\n" +
                                      error
                                );
                            return false;
                        }
                        catch
                        {
                            // Also covers a null success value, which the bool unboxing cast
                            // rejects with an exception.
                            UpdateGui(GuiChanges.SetInfoTextRed);
                            UpdateGui(GuiChanges.SetInfoText,
                                      "Error in communication with Evvilix Application Server. Error in parameters.");
                            return false;
                        }
                    }
                    else
                    {
                        UpdateGui(GuiChanges.SetInfoTextRed);
                        UpdateGui(GuiChanges.SetInfoText,
                                  "Error in communication with Evvilix Application Server. No body in answer. Please restart the Wizard.");
                        return false;
                    }
                }
                else
                {
                    UpdateGui(GuiChanges.SetInfoTextRed);
                    UpdateGui(GuiChanges.SetInfoText,
                              "Lost connection to Evvilix Application Server. Please restart the Wizard.");
                    return false;
                }
            }
            else
            {
                UpdateGui(GuiChanges.SetInfoTextRed);
                UpdateGui(GuiChanges.SetInfoText,
                          "Error: Not a valid connection to Evvilix Application Server. Please restart the Wizard.");
                return false;
            }

        }

        #endregion


        #region Component Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.lblInfo = new System.Windows.Forms.Label();
            this.btnTestAdminRights = new System.Windows.Forms.Button();
            this.cboStep4DbServerName = new System.Windows.Forms.ComboBox();
            this.txtStep4DBPassword = new System.Windows.Forms.TextBox();
            this.lblStep4DBPassword = new System.Windows.Forms.Label();
            this.txtStep4DBLogin = new System.Windows.Forms.TextBox();
            this.lblStep4DBLogin = new System.Windows.Forms.Label();
            this.lblStep4DBServerName = new System.Windows.Forms.Label();
            this.SuspendLayout();
            // 
            // lblInfo
            // 
            this.lblInfo.Location = new System.Drawing.Point(18, 120);
            this.lblInfo.Name = "lblInfo";
            this.lblInfo.Size = new System.Drawing.Size(432, 88);
            this.lblInfo.TabIndex = 46;
            // 
            // btnTestAdminRights
            // 
            this.btnTestAdminRights.FlatStyle = System.Windows.Forms.FlatStyle.System;
            this.btnTestAdminRights.Location = new System.Drawing.Point(378, 96);
            this.btnTestAdminRights.Name = "btnTestAdminRights";
            this.btnTestAdminRights.Size = new System.Drawing.Size(75, 23);
            this.btnTestAdminRights.TabIndex = 42;
            this.btnTestAdminRights.Text = "Test";
            this.btnTestAdminRights.Click += new System.EventHandler(this.btnTestAdminRights_Click);
            // 
            // cboStep4DbServerName
            // 
            this.cboStep4DbServerName.Location = new System.Drawing.Point(130, 16);
            this.cboStep4DbServerName.Name = "cboStep4DbServerName";
            this.cboStep4DbServerName.Size = new System.Drawing.Size(320, 21);
            this.cboStep4DbServerName.TabIndex = 39;
            this.cboStep4DbServerName.SelectedIndexChanged += new System.EventHandler(this.txtStep4DBLogin_TextChanged);
            this.cboStep4DbServerName.TextChanged += new System.EventHandler(this.txtStep4DBLogin_TextChanged);
            // 
            // txtStep4DBPassword
            // 
            this.txtStep4DBPassword.Location = new System.Drawing.Point(130, 64);
            this.txtStep4DBPassword.Name = "txtStep4DBPassword";
            this.txtStep4DBPassword.PasswordChar = '*';
            this.txtStep4DBPassword.Size = new System.Drawing.Size(320, 20);
            this.txtStep4DBPassword.TabIndex = 41;
            this.txtStep4DBPassword.TextChanged += new System.EventHandler(this.txtStep4DBLogin_TextChanged);
            // 
            // lblStep4DBPassword
            // 
            this.lblStep4DBPassword.FlatStyle = System.Windows.Forms.FlatStyle.System;
            this.lblStep4DBPassword.Location = new System.Drawing.Point(18, 64);
            this.lblStep4DBPassword.Name = "lblStep4DBPassword";
            this.lblStep4DBPassword.Size = new System.Drawing.Size(104, 16);
            this.lblStep4DBPassword.TabIndex = 45;
            this.lblStep4DBPassword.Text = "Password:";
            // 
            // txtStep4DBLogin
            // 
            this.txtStep4DBLogin.Location = new System.Drawing.Point(130, 40);
            this.txtStep4DBLogin.Name = "txtStep4DBLogin";
            this.txtStep4DBLogin.Size = new System.Drawing.Size(320, 20);
            this.txtStep4DBLogin.TabIndex = 40;
            this.txtStep4DBLogin.TextChanged += new System.EventHandler(this.txtStep4DBLogin_TextChanged);
            // 
            // lblStep4DBLogin
            // 
            this.lblStep4DBLogin.FlatStyle = System.Windows.Forms.FlatStyle.System;
            this.lblStep4DBLogin.Location = new System.Drawing.Point(18, 40);
            this.lblStep4DBLogin.Name = "lblStep4DBLogin";
            this.lblStep4DBLogin.Size = new System.Drawing.Size(104, 16);
            this.lblStep4DBLogin.TabIndex = 44;
            this.lblStep4DBLogin.Text = "Username:";
            // 
            // lblStep4DBServerName
            // 
            this.lblStep4DBServerName.FlatStyle = System.Windows.Forms.FlatStyle.System;
            this.lblStep4DBServerName.Location = new System.Drawing.Point(18, 16);
            this.lblStep4DBServerName.Name = "lblStep4DBServerName";
            this.lblStep4DBServerName.Size = new System.Drawing.Size(104, 16);
            this.lblStep4DBServerName.TabIndex = 43;
            this.lblStep4DBServerName.Text = "Database server:";
            // 
            // NewEvvilixDatabase
            // 
            this.Controls.Add(this.lblInfo);
            this.Controls.Add(this.btnTestAdminRights);
            this.Controls.Add(this.cboStep4DbServerName);
            this.Controls.Add(this.txtStep4DBPassword);
            this.Controls.Add(this.lblStep4DBPassword);
            this.Controls.Add(this.txtStep4DBLogin);
            this.Controls.Add(this.lblStep4DBLogin);
            this.Controls.Add(this.lblStep4DBServerName);
            this.Name = "NewEvvilixDatabase";
            this.Size = new System.Drawing.Size(484, 240);
            this.ResumeLayout(false);
            this.PerformLayout();

		    }
		    #endregion
		}
}
