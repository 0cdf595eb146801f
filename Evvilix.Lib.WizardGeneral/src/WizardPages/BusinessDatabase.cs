/*
 * A wizard page that collects a database server, company database name, login and password, and
 * lets the user test them before the wizard's Next button is enabled. The Test button, or Test()
 * in unattended mode, starts a worker thread that runs _TestErpDbConnection. That method sends
 * three requests in order through the client passed in via ObjectData: an existing-shop check, a
 * credential test, then a version check. Every UI change from the worker goes through UpdateGui,
 * which marshals it to the UI thread. Editing any input clears m_fTestedSuccessfully and disables
 * Next and Finish, so a result only counts for the values that were tested.
 */
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using System.Data;
using System.Threading;
using System.Text;
using Evvilix.Sys.Lib.Messaging;
using Evvilix.Fusion.Lib;

namespace Evvilix.Lib.WizardGeneral.WizardPages
{
	/// <summary>
	/// Wizard page for the Business company database connection.
	/// </summary>
	public class BusinessDatabase : System.Windows.Forms.UserControl, IWizardPage
	{
		/// <summary> 
		/// Required designer variable.
		/// </summary>
		private readonly System.ComponentModel.Container components;
		private System.Windows.Forms.Button btnDbTest;
		private System.Windows.Forms.Button btnFinish;
		private System.Windows.Forms.Button btnNext;
		private System.Windows.Forms.ComboBox cboDbServerName;
		private System.Windows.Forms.Label lblDBLogin;
		private System.Windows.Forms.Label lblDBName;
		private System.Windows.Forms.Label lblDBPassword;
		private System.Windows.Forms.Label lblDBServerName;
		private System.Windows.Forms.Label lblInfo;
		/// <summary>
		/// Set only through ObjectData; when it is null, _TestErpDbConnection fails at once without
		/// sending anything.
		/// </summary>
		private FusionConnectionClient m_FusionClient = null;
		/// <summary>
		/// Written by both the UI thread and the worker thread. It is the only thing that decides
		/// whether Next may be enabled.
		/// </summary>
		private bool m_fTestedSuccessfully = false;
		private System.Windows.Forms.TextBox txtDBLogin;
		private System.Windows.Forms.TextBox txtDBName;
		private System.Windows.Forms.TextBox txtDBPassword;

		/// <summary>
		/// Write-only; binds the server list to the combo box, and the user can still type a server
		/// that is not in the list.
		/// </summary>
		public string[] SqlServers
		{
			set
			{
				cboDbServerName.DataSource = value;
			}
		}
		public string DatabaseServer
		{
			get
			{
				return cboDbServerName.Text;
			}
			set
			{
				cboDbServerName.Text = value;
			}
		}
		public string DatabaseName
		{
			get
			{
				return txtDBName.Text;
			}
			set
			{
				txtDBName.Text = value;
			}
		}
		public string Login
		{
			get
			{
				return txtDBLogin.Text;
			}
			set
			{
				txtDBLogin.Text = value;
			}
		}
		public string Password
		{
			get
			{
				return txtDBPassword.Text;
			}
			set
			{
				txtDBPassword.Text = value;
			}
		}
        /// <summary>
        /// Filled by _TestErpVersionOk from the CheckConnection reply, whether or not that check
        /// succeeds.
        /// </summary>
        public string DatabaseCompanyName { get; set; }

        /// <summary>
        /// Backing field for Description; it is mutable so the host can replace the text.
        /// </summary>
        private string TXT_DESCRIPTION = "Which database does your Galbemex Business company use? Select server name, company name and login information";

        private string TXT_HEADER = "Galbemex Business Database";

        #region Constructor/Destructor
        public BusinessDatabase()
		{
			InitializeComponent();
		}

		/// <summary> 
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if(disposing && components != null)
			{
				components.Dispose();
			}
			base.Dispose(disposing);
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
            this.cboDbServerName = new System.Windows.Forms.ComboBox();
            this.btnDbTest = new System.Windows.Forms.Button();
            this.txtDBName = new System.Windows.Forms.TextBox();
            this.lblDBName = new System.Windows.Forms.Label();
            this.txtDBPassword = new System.Windows.Forms.TextBox();
            this.lblDBPassword = new System.Windows.Forms.Label();
            this.txtDBLogin = new System.Windows.Forms.TextBox();
            this.lblDBLogin = new System.Windows.Forms.Label();
            this.lblDBServerName = new System.Windows.Forms.Label();
            this.SuspendLayout();
            // 
            // lblInfo
            // 
            this.lblInfo.Location = new System.Drawing.Point(18, 136);
            this.lblInfo.Name = "lblInfo";
            this.lblInfo.Size = new System.Drawing.Size(440, 56);
            this.lblInfo.TabIndex = 49;
            // 
            // cboDbServerName
            // 
            this.cboDbServerName.Location = new System.Drawing.Point(146, 16);
            this.cboDbServerName.Name = "cboDbServerName";
            this.cboDbServerName.Size = new System.Drawing.Size(304, 21);
            this.cboDbServerName.TabIndex = 40;
            this.cboDbServerName.SelectedIndexChanged += new System.EventHandler(this.txtDBName_TextChanged);
            this.cboDbServerName.TextChanged += new System.EventHandler(this.txtDBName_TextChanged);
            // 
            // btnDbTest
            // 
            this.btnDbTest.FlatStyle = System.Windows.Forms.FlatStyle.System;
            this.btnDbTest.Location = new System.Drawing.Point(362, 112);
            this.btnDbTest.Name = "btnDbTest";
            this.btnDbTest.Size = new System.Drawing.Size(88, 24);
            this.btnDbTest.TabIndex = 44;
            this.btnDbTest.Text = "Test";
            this.btnDbTest.Click += new System.EventHandler(this.btnDbTest_Click);
            // 
            // txtDBName
            // 
            this.txtDBName.Location = new System.Drawing.Point(146, 40);
            this.txtDBName.Name = "txtDBName";
            this.txtDBName.Size = new System.Drawing.Size(304, 20);
            this.txtDBName.TabIndex = 41;
            this.txtDBName.Text = "F0001";
            this.txtDBName.TextChanged += new System.EventHandler(this.txtDBName_TextChanged);
            // 
            // lblDBName
            // 
            this.lblDBName.FlatStyle = System.Windows.Forms.FlatStyle.System;
            this.lblDBName.Location = new System.Drawing.Point(18, 40);
            this.lblDBName.Name = "lblDBName";
            this.lblDBName.Size = new System.Drawing.Size(120, 16);
            this.lblDBName.TabIndex = 48;
            this.lblDBName.Text = "Company db name:";
            // 
            // txtDBPassword
            // 
            this.txtDBPassword.Location = new System.Drawing.Point(146, 88);
            this.txtDBPassword.Name = "txtDBPassword";
            this.txtDBPassword.PasswordChar = '*';
            this.txtDBPassword.Size = new System.Drawing.Size(304, 20);
            this.txtDBPassword.TabIndex = 43;
            this.txtDBPassword.TextChanged += new System.EventHandler(this.txtDBName_TextChanged);
            // 
            // lblDBPassword
            // 
            this.lblDBPassword.FlatStyle = System.Windows.Forms.FlatStyle.System;
            this.lblDBPassword.Location = new System.Drawing.Point(18, 88);
            this.lblDBPassword.Name = "lblDBPassword";
            this.lblDBPassword.Size = new System.Drawing.Size(120, 16);
            this.lblDBPassword.TabIndex = 47;
            this.lblDBPassword.Text = "Password:";
            // 
            // txtDBLogin
            // 
            this.txtDBLogin.Location = new System.Drawing.Point(146, 64);
            this.txtDBLogin.Name = "txtDBLogin";
            this.txtDBLogin.Size = new System.Drawing.Size(304, 20);
            this.txtDBLogin.TabIndex = 42;
            this.txtDBLogin.TextChanged += new System.EventHandler(this.txtDBName_TextChanged);
            // 
            // lblDBLogin
            // 
            this.lblDBLogin.FlatStyle = System.Windows.Forms.FlatStyle.System;
            this.lblDBLogin.Location = new System.Drawing.Point(18, 64);
            this.lblDBLogin.Name = "lblDBLogin";
            this.lblDBLogin.Size = new System.Drawing.Size(120, 16);
            this.lblDBLogin.TabIndex = 46;
            this.lblDBLogin.Text = "Sql login:";
            // 
            // lblDBServerName
            // 
            this.lblDBServerName.FlatStyle = System.Windows.Forms.FlatStyle.System;
            this.lblDBServerName.Location = new System.Drawing.Point(18, 16);
            this.lblDBServerName.Name = "lblDBServerName";
            this.lblDBServerName.Size = new System.Drawing.Size(120, 16);
            this.lblDBServerName.TabIndex = 45;
            this.lblDBServerName.Text = "Database server:";
            // 
            // BusinessDatabase
            // 
            this.Controls.Add(this.lblInfo);
            this.Controls.Add(this.cboDbServerName);
            this.Controls.Add(this.btnDbTest);
            this.Controls.Add(this.txtDBName);
            this.Controls.Add(this.lblDBName);
            this.Controls.Add(this.txtDBPassword);
            this.Controls.Add(this.lblDBPassword);
            this.Controls.Add(this.txtDBLogin);
            this.Controls.Add(this.lblDBLogin);
            this.Controls.Add(this.lblDBServerName);
            this.Name = "BusinessDatabase";
            this.Size = new System.Drawing.Size(484, 240);
            this.ResumeLayout(false);
            this.PerformLayout();

		}
		#endregion

		#region IWizardPage Members
		public string Header
		{
			get
			{
				return TXT_HEADER;
			}
			set
			{
                TXT_HEADER = value;
			}
		}
		public string Description
		{
			get
			{
				return TXT_DESCRIPTION;
			}
			set
			{
                TXT_DESCRIPTION = value;
			}
		}
		/// <summary>
		/// The cast with as means any object that is not a FusionConnectionClient becomes null, and
		/// every later test then reports an invalid connection.
		/// </summary>
		public object ObjectData
		{
			get
			{
				return m_FusionClient;
			}
			set
			{
				m_FusionClient = value as FusionConnectionClient;
			}
		}

		/// <summary>
		/// InitializeComponent never creates btnNext or btnFinish; they stay null until the host
		/// assigns them, which is why every use checks for null.
		/// </summary>
		public System.Windows.Forms.Button Next
		{
			get
			{
				return btnNext;
			}
			set
			{
                btnNext = value;
			}
		}
		public System.Windows.Forms.Button Finish
		{
			get
			{
				return btnFinish;
			}
			set
			{
                btnFinish = value;
			}
		}
		public System.Windows.Forms.Button Back { get; set; } = null;

		public System.Windows.Forms.Button Cancel { get; set; } = null;

        /// <summary>
        /// Called by the host when the page is shown. Next reflects the last test result, and focus
        /// goes to Test if a login is already filled in, otherwise to the server box.
        /// </summary>
        public void InitializeComponents()
		{
            btnNext.Enabled = m_fTestedSuccessfully;
            if ((null != txtDBLogin.Text) && (txtDBLogin.Text.Length > 0))
			{
                if (null != btnDbTest)
                {
                    btnDbTest.Focus();
                }
            }
			else
            {
				cboDbServerName.Focus();
			}
		}

		/// <summary>
		/// Shared handler for the combo's SelectedIndexChanged and TextChanged and for the name,
		/// login and password TextChanged events. Any edit invalidates an earlier successful test.
		/// </summary>
		private void txtDBName_TextChanged(object sender, System.EventArgs e)
		{
			m_fTestedSuccessfully = false;

            if (null != btnNext)
            {
                btnNext.Enabled = false;
            }
            if (null != btnFinish)
            {
                btnFinish.Enabled = false;
            }
		}
		/// <summary>
		/// Fire-and-forget: the caller is not told the result and must watch the Next button state
		/// instead.
		/// </summary>
		public void Test()
		{
			Thread newThread = new Thread(new ThreadStart(TestFromOutsideTheGui));
			newThread.Start();
		}
		private void btnDbTest_Click(object sender, System.EventArgs e)
		{
			Thread newThread = new Thread(new ThreadStart(SubTask));
			newThread.Start();
		}

		/// <summary>
		/// ChangeGui ignores the progress bar, server, login and password members; they fall into
		/// the default branch.
		/// </summary>
		private enum GuiChanges
		{
			SetWaitCursor,
			SetArrowCursor,
			ResetProgressBar,
			IncreaseProgressBar,
			SetFusionServerText,
			SetInfoText,
			SetInfoTextRed,
			SetInfoTextGreen,
			SetLoginText,
			SetPasswordText,
			EnableNext,
			DisableFinish,
			DisableNext,
			MaxProgressbar,
			NextFocus,
			FillNonGuiVars
		}

		// Declare a delegate.
		private delegate void ChangeGuiCallback(GuiChanges changes, object obj);

		/// <summary>
		/// Initiates delegate to Gui thread. Changes Gui.
		/// </summary>
		/// <param name="changes">What to change. Enum</param>
		private void UpdateGui(GuiChanges changes)
		{
			UpdateGui(changes, null);
		}

		/// <summary>
		/// Initiates delegate to Gui thread. Changes Gui.
		/// </summary>
		/// <param name="changes">What to change. Enum</param>
		/// <param name="obj">inparameter. vad som helst</param>
		private void UpdateGui(GuiChanges changes, object obj)
		{
			// Control.Invoke is synchronous, so the worker waits until the change is applied. This
			// ordering matters for FillNonGuiVars, whose snapshot must exist before the requests
			// read it.
			if (this.InvokeRequired == true)
			{
				ChangeGuiCallback d = new ChangeGuiCallback(ChangeGui);
				this.Invoke(d, new object[] { changes, obj });
			}
			else
			{
				ChangeGui(changes, obj);
			}
		}
		/// <summary>
		/// Called from UpdateGui. Do A Gui update
		/// </summary>
		/// <param name="changes">what should be changed</param>
		/// <param name="obj">inparameter. vad som helst</param>
		private void ChangeGui(GuiChanges changes, object obj)
		{
			string tmpString;
			switch (changes)
			{
				case GuiChanges.SetWaitCursor:
					this.Cursor = Cursors.WaitCursor;
					break;
				case GuiChanges.SetArrowCursor:
					this.Cursor = Cursors.Arrow;
					break;
				case GuiChanges.SetInfoText:
					tmpString = obj as string;
					if (null != tmpString)
					{
						lblInfo.Text = tmpString;
					}
					break;
				case GuiChanges.SetInfoTextGreen:
					lblInfo.ForeColor =  Color.Green;
					break;
				case GuiChanges.SetInfoTextRed:
					lblInfo.ForeColor = Color.Red;
					break;
				case GuiChanges.EnableNext:
					// The worker sets the flag to true after the test returns, which overwrites
					// the false written by a TextChanged event during the test. Comparing the
					// current inputs with the snapshot restores the false. For example, a login
					// changed from "sa" to "sb" mid-test no longer equals m_dbLogin, so Next stays
					// disabled.
					m_fTestedSuccessfully = m_fTestedSuccessfully && cboDbServerName.Text == m_dbServer && txtDBLogin.Text == m_dbLogin && txtDBPassword.Text == m_dbPassword && txtDBName.Text == m_dbName;
                    if (null != btnNext && m_fTestedSuccessfully)
                    {
                        btnNext.Enabled = true;
                    }
					break;
				case GuiChanges.DisableFinish:
                    if (null != btnFinish)
                    {
                        btnFinish.Enabled = false;
                    }
					break;
				case GuiChanges.DisableNext:
                    if (null != btnNext)
                    {
                        btnNext.Enabled = false;
                    }
					break;
				case GuiChanges.NextFocus:
                    if (null != btnNext)
                    {
                        btnNext.Focus();
                    }
					break;
				case GuiChanges.FillNonGuiVars:
					// Runs on the UI thread so the worker never reads controls directly; the four
					// m_db fields are the values that are actually tested.
					m_dbServer = cboDbServerName.Text;
					m_dbLogin = txtDBLogin.Text;
					m_dbPassword = txtDBPassword.Text;
					m_dbName = txtDBName.Text;

					break;
				default:  // ResetProgressBar, IncreaseProgressBar, SetFusionServerText, SetLoginText, SetPasswordText, MaxProgressbar
					break;
			}
		}

		/// <summary>
		/// This metod runs in its own thread. Calls UpdateGui() delegate to change Gui
		/// Testoperation is done by _TestErpDbConnection() local metod
		/// </summary>
		private void SubTask()
		{
			//Cursor work
			UpdateGui(GuiChanges.SetWaitCursor);

			//Function work
			UpdateGui(GuiChanges.SetInfoText, "Testing ERP connection, please wait");
			// Disables Next before the test starts, so a result from earlier values cannot be used
			// while the new test runs.
			UpdateGui(GuiChanges.DisableNext);
			if (_TestErpDbConnection())
			{
				m_fTestedSuccessfully = true;
				UpdateGui(GuiChanges.EnableNext);
				UpdateGui(GuiChanges.NextFocus);
			}
			else
			{
				m_fTestedSuccessfully = false;
				UpdateGui(GuiChanges.DisableFinish);
				UpdateGui(GuiChanges.DisableNext);
			}

			//Cursor work
			UpdateGui(GuiChanges.SetArrowCursor);
		}
		/// <summary>
		/// This metod runs in its checks user input automatically when wizard is run in unattended mode, so no Gui visible
		/// Calls UpdateGui() delegate to change Gui
		/// Testoperation is done by _TestErpDbConnection() local metod
		/// </summary>
		private void TestFromOutsideTheGui()
		{
			//Cursor work
			UpdateGui(GuiChanges.SetWaitCursor);

			// In unattended mode a page that already passed and has not been edited is not tested
			// again.
			if (m_fTestedSuccessfully)
			{
				UpdateGui(GuiChanges.SetArrowCursor);
				return;
			}
			//Function work
			if (_TestErpDbConnection())
			{
				m_fTestedSuccessfully = true;
				UpdateGui(GuiChanges.EnableNext);
				UpdateGui(GuiChanges.NextFocus);
			}
			else
			{
				m_fTestedSuccessfully = false;
				// Unlike SubTask, a failure here leaves Next and Finish as they are and clears the
				// message text.
				UpdateGui(GuiChanges.SetInfoText, "");
			}
			//Cursor work
			UpdateGui(GuiChanges.SetArrowCursor);
		}
		#endregion

		#region Privates
		/// <summary>
		/// Snapshot of the inputs taken by FillNonGuiVars; EnableNext compares these fields against
		/// the controls.
		/// </summary>
		private string m_dbLogin = "";
		private string m_dbName = "";
		private string m_dbPassword = "";
		private string m_dbServer = "";
		/// <summary>
		/// Returns true only if all three stages pass. First, no existing shop may use m_dbName.
		/// Second, the server must report success for the credentials. Third, _TestErpVersionOk
		/// must accept the database. Each failure path writes its own red message and returns
		/// false.
		/// </summary>
		private bool _TestErpDbConnection()
		{
			UpdateGui(GuiChanges.FillNonGuiVars);

			UpdateGui(GuiChanges.SetInfoText, "Testing if an eShop already exists...");

			Evvilix.Sys.Lib.Messaging.MessageBody sendBody = new MessageBody();
			if (null != m_FusionClient)
			{
				IMessage replyMess = m_FusionClient.SendRequestMessage(sendBody, "eShop.System", "GetEshopList",
					5000);
				if (null != replyMess)
				{
					if (0 == replyMess.Head.ErrorCode)
					{
						// A missing table or one without a matching row counts as no conflict, and
						// the code moves on to the credential test.
						DataTable tableObj = replyMess.Body["eshoplist"] as DataTable;
						if (null != tableObj)
						{
							foreach (DataRow row in tableObj.Rows)
							{
								string tmp = row["eshop"] as string;
								if (null != tmp)
								{
									// An exact, case-sensitive comparison; "f0001" does not match
									// an existing "F0001".
									if (tmp == m_dbName)
									{
										UpdateGui(GuiChanges.SetInfoTextRed);
										UpdateGui(GuiChanges.SetInfoText, "An eShop for this Company already exists. Choose another company or use the Upgrade Wizard if you want to upgrade this eShop or change database connection information.");
										return false;
									}
								}
							}
						}
					}
					else  // error received
					{
						UpdateGui(GuiChanges.SetInfoTextRed);
						UpdateGui(GuiChanges.SetInfoText, "Error received from Evvilix Application Server. (" + replyMess.Head.ErrorCode + ") - " + replyMess.Head.ErrorMessage + "\n\nPlease restart the Wizard!");
						return false;
					}
				}
				else  // null == replyMess
				{
					UpdateGui(GuiChanges.SetInfoTextRed);
					UpdateGui(GuiChanges.SetInfoText, "The connection with Evvilix Application Server failed. \n\nPlease restart the Wizard.");
					return false;
				}
				// A fresh body, so nothing from the shop-list request is sent with the
				// credentials.
				sendBody = new MessageBody();
				sendBody["dbserver"] = m_dbServer;
				sendBody["dbname"] = m_dbName;
				sendBody["dblogin"] = m_dbLogin;
				sendBody["dbpassword"] = m_dbPassword;
				UpdateGui(GuiChanges.SetInfoText, "Testing username and password");
				replyMess = m_FusionClient.SendRequestMessage(sendBody, "Fusion.System", "TestDbConnection",
					30000);
				if (null != replyMess)
				{
					if (null != replyMess.Body)
					{
						try
						{
							// A null or non-bool success value, or an error value that is not a
							// string, throws here. The catch below reports that as a parameter
							// error.
							bool success = (bool)replyMess.Body["success"];
							string error = (string)replyMess.Body["error"];
							if (true == success)
							{
								int minorVersion = 0;
								int majorVersion = 0;
                                // The version numbers come back through out parameters only so the
                                // failure message can show them; they stay 0 when the server sent
                                // none.
                                if (_TestErpVersionOk(m_dbServer, m_dbName, m_dbLogin, m_dbPassword, out majorVersion, out minorVersion))
                                {
									UpdateGui(GuiChanges.SetInfoTextGreen);
									UpdateGui(GuiChanges.SetInfoText, "Connection with Business company from Evvilix Application Server was successful.\n\nClick Next button to proceed.");
									return true;
								}
								else
								{
									UpdateGui(GuiChanges.SetInfoTextRed);
									StringBuilder tmpStringB = new StringBuilder();
									tmpStringB.Append("The version of this Business Database is not supported by Evvilix. Please upgrade the Business Database.");
									tmpStringB.Append(" This is the version of Business detected:\n");
									tmpStringB.Append("MajorVersion: " + majorVersion);
									tmpStringB.Append("\nMinorVersion: " + minorVersion);
									UpdateGui(GuiChanges.SetInfoText, tmpStringB.ToString());
									//Cursor work
									UpdateGui(GuiChanges.SetArrowCursor);
									return false;
								}
							}
							else  // ERROR
							{
								UpdateGui(GuiChanges.SetInfoTextRed);
								UpdateGui(GuiChanges.SetInfoText, "Connection with Business company from Evvilix Application Server failed.\n\n" + error);
								return false;
							}
						}
						catch
						{
							UpdateGui(GuiChanges.SetInfoTextRed);
							UpdateGui(GuiChanges.SetInfoText, "Error in communication with Evvilix Application Server. Error in parameters");
							return false;
						}
					}
					else  // null == replyMess.Body
					{
						UpdateGui(GuiChanges.SetInfoTextRed);
						UpdateGui(GuiChanges.SetInfoText, "Error in communication with Evvilix Application Server. No body in answer");
						return false;
					}
				}
				else  // null == replyMess
				{
					UpdateGui(GuiChanges.SetInfoTextRed);
					UpdateGui(GuiChanges.SetInfoText, "Lost connection to Evvilix Application Server. Please restart the Wizard.");
					return false;
				}
			}
			else  // null = m_fusionClient
			{
				UpdateGui(GuiChanges.SetInfoTextRed);
				UpdateGui(GuiChanges.SetInfoText, "Error: Not a valid connection to Evvilix Application Server. Please restart the Wizard.");
				return false;
			}
		}

        /// <summary>
        /// Returns true exactly when the reply's ErrorCode is 0, in which case the out versions
        /// stay 0. On a non-zero code it tries to read the versions the server reported, and
        /// returns false.
        /// </summary>
        private bool _TestErpVersionOk(string dbServer, string dbName, string dbLogin, string dbPassword, out int majorVersion, out int minorVersion)
        {
			majorVersion = 0;
			minorVersion = 0;
            MessageBody sendBody = new MessageBody();
            sendBody["Server"] = dbServer;
            sendBody["Source"] = dbName;
            sendBody["Owner"] = "dbo";
            sendBody["LoginId"] = dbLogin;
            sendBody["Password"] = dbPassword;
            IMessage replyMess = m_FusionClient.SendRequestMessage(sendBody, "Business.System", "CheckConnection", 30000);
            if (null != replyMess)
            {
				// Read before the error check, so the company name is set, or set to null if the
				// body is missing, on success and failure alike.
				DatabaseCompanyName = replyMess.Body?["CompanyName"] as string;
				if (0 == replyMess.Head.ErrorCode)
				{
					return true;
				}
				if (null != replyMess.Body)
                {
                    // Missing or non-int values are swallowed. If MajorVersion fails, both stay 0;
                    // if only MinorVersion fails, the major value is kept.
                    try
                    {

                        majorVersion = (int)replyMess.Body["MajorVersion"];
                        minorVersion = (int)replyMess.Body["MinorVersion"];
					}
                    catch
                    {
                    }
				}

            }
            return false;
        }

        #endregion
    }
}
