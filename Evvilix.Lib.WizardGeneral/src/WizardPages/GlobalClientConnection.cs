/*
 * Wizard page that collects a server name, login, password and company name, and has a remote
 * application server check them before the wizard may move on. Clicking Test or Fetch starts a
 * background thread. That thread sends request messages through the FusionConnectionClient handed
 * in via ObjectData, and reports back only through UpdateGui, which carries out each GuiChanges
 * step on the UI thread. A successful test sets m_fTestedSuccessfully, enables Next and fills the
 * Suggested* values parsed from the reply. Any edit to the inputs clears the flag and disables
 * Next and Finish again. Fetch binds the returned company names to the company combo.
 */
using System;
using System.Collections;
using System.ComponentModel;
using System.Data;
using System.Drawing;
using System.Windows.Forms;


using Evvilix.Lib.WizardGeneral.WizardPages;
using System.Threading;
using Evvilix.Sys.Lib.Messaging;

namespace Evvilix.Lib.WizardGeneral.WizardPages
{
	public class GlobalClientConnection : System.Windows.Forms.UserControl,  IWizardPage
	{
		#region Private defines
		protected System.Windows.Forms.Button btnCancel;
		protected System.Windows.Forms.Button btnBack;
		protected System.Windows.Forms.Button btnNext;
		protected System.Windows.Forms.Button btnFinish;
		
		protected System.Windows.Forms.TextBox txtGlobalLogin;
		private System.Windows.Forms.Label lblGlobalLogin;
		private System.Windows.Forms.Label lblGlobalClientName;
		private System.Windows.Forms.Label lblGlobalServerName;
		protected System.Windows.Forms.TextBox txtGlobalPassword;
		private System.Windows.Forms.Label lblGlobalPassword;
		private System.Windows.Forms.Label lblInfo;
		/// <summary> 
		/// Required designer variable.
		/// </summary>
		private readonly System.ComponentModel.Container components = null;

		/// <summary>
		/// Copies of the input controls, taken on the UI thread by FillNonGuiVars or
		/// GetCompanies_Click, so the worker threads read plain strings instead of touching
		/// controls.
		/// </summary>
		private string m_globalServer = "";
		private string m_globalCompany = "";
		private string m_globalLogin = "";
		private string m_globalPassword = "";

		/// <summary>
		/// Set only when a test reply carries a non-blank dbnameandowner; otherwise they keep their
		/// previous values (initially empty) and are exposed through the Suggested* properties.
		/// </summary>
		private string m_strDBServerName = "";
		private string m_strDBName = "";
		private string m_strDBLogin = "";
		private string m_strDBPassword = "";

		protected System.Windows.Forms.ComboBox cboGlobalServerName;
		private System.Windows.Forms.Button m_btnClientTest;

        /// <summary>
        /// When null, both the test and the fetch stop early with an error message.
        /// </summary>
        private FusionConnectionClient m_FusionClient = null;

		/// <summary>
		/// Written by the test thread and cleared by every input edit; InitializeComponents uses it
		/// to decide whether Next starts enabled.
		/// </summary>
		protected bool m_fTestedSuccessfully = false;
		/// <summary>
		/// When true, the test first asks for the list of existing eShops and refuses a company
		/// that is already present; the derived page sets this to false.
		/// </summary>
		protected bool m_fCheckForExistingClient = true;

		private System.Windows.Forms.Button btnGetCompanies;
		protected System.Windows.Forms.ComboBox cboCompanyName;
		/// <summary>
		/// Result of the last fetch; null when the reply had no string array under Companies, which
		/// FillCompaniesCombo reports as no companies found.
		/// </summary>
		private string[] m_strArrGlobalCompanies = null;

        private string TXT_DESCRIPTION = "Enter the connection information for the Global company. This username and password will be used by the eShop when integrating with Global.";
        private string TXT_HEADER = "Galbemex Global Company login";
        #endregion Private defines


        public GlobalClientConnection()
		{
			InitializeComponent();
		}

		public string SuggestedDBServer
		{
			get
			{
				return m_strDBServerName;
			}
		}

		public string SuggestedDBName
		{
			get
			{
				return m_strDBName;
			}
		}

		public string SuggestedDBLogin
		{
			get
			{
				return m_strDBLogin;
			}
		}
		public string SuggestedDBPassword
		{
			get
			{
				return m_strDBPassword;
			}
		}

		/// <summary>
		/// Write-only; binding the array as DataSource fills the server drop-down list.
		/// </summary>
		public string[] Machines
		{
			set
			{
				cboGlobalServerName.DataSource = value;
			}
		}

		public string GlobalServerName
		{
			get
			{
				return cboGlobalServerName.Text;
			}
			set
			{
				cboGlobalServerName.Text = value;
			}
		}

		/// <summary>
		/// Both accessors keep m_globalCompany in step with the combo text; the getter refreshes
		/// the field from the control on every read.
		/// </summary>
		public string GlobalCompanyName
		{
			set
			{
				cboCompanyName.Text = m_globalCompany = value;
			}
			get
			{
				return m_globalCompany = cboCompanyName.Text;
			}
		}

		public string GlobalLogon
		{
			set
			{
				txtGlobalLogin.Text = value;
			}
			get
			{
				return txtGlobalLogin.Text;
			}
		}

		public string GlobalPassword
		{
			set
			{
				txtGlobalPassword.Text = value;
			}
			get
			{
				return txtGlobalPassword.Text;
			}
		}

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
		/// Carries the messaging client in and out of the page; because of the as cast, a value of
		/// any other type is stored as null.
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
        /// The setters let the host supply its own navigation buttons; this page only enables,
        /// disables and focuses btnNext and btnFinish.
        /// </summary>
        public Button Next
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

        public Button Finish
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

        public Button Back
		{
			get
			{
				return btnBack;
			}
			set
			{
				btnBack = value;
			}
		}

        public Button Cancel
		{
			get
			{
				return btnCancel;
			}
			set
			{
				btnCancel = value;
			}
		}

		/// <summary>
		/// Called when the page is shown: Next starts enabled only if a test succeeded and nothing
		/// has been edited since.
		/// </summary>
		public virtual void InitializeComponents()
		{
			btnNext.Enabled = m_fTestedSuccessfully;
			cboGlobalServerName.Focus();
		}

        /// <summary>
        /// Wired to the server, login, password and company controls. Any edit to
        /// those invalidates the earlier test and disables Next and Finish.
        /// </summary>
        private void txtGlobalClientName_TextChanged(object sender, System.EventArgs e)
        {
            m_fTestedSuccessfully = false;
            btnNext.Enabled = false;
            btnFinish.Enabled = false;
        }

        private void m_btnClientTest_Click(object sender, System.EventArgs e)
        {
            // The test runs off the UI thread so the blocking request (timeout argument up to
            // 30000) does not freeze the form; SubTask reports back through UpdateGui.
            Thread testGlobalConn = new Thread(new ThreadStart(SubTask));
            testGlobalConn.Name = "TestingGlobalConnectionThread";
            testGlobalConn.Start();
        }
		/// <summary> 
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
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

		private void GetCompanies_Click(object sender, System.EventArgs e)
		{
			// Copied here on the UI thread because _FindGlobalCompanies runs on a worker thread
			// and reads only these fields; the fetch does not use the company name.
			m_globalServer			= cboGlobalServerName.Text; 
			m_globalLogin			= txtGlobalLogin.Text;
			m_globalPassword		= txtGlobalPassword.Text;

			Thread testGlobalConn = new Thread(new ThreadStart(_FindGlobalCompanies));
			testGlobalConn.Name = "GetCompaniesThread";
			testGlobalConn.Start();
		}
		#region Windows Form Designer generated code
		/// <summary> 
		/// Required method for Designer support - do not modify 
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.lblInfo = new System.Windows.Forms.Label();
			this.cboGlobalServerName = new System.Windows.Forms.ComboBox();
			this.lblGlobalServerName = new System.Windows.Forms.Label();
			this.m_btnClientTest = new System.Windows.Forms.Button();
			this.txtGlobalPassword = new System.Windows.Forms.TextBox();
			this.lblGlobalPassword = new System.Windows.Forms.Label();
			this.txtGlobalLogin = new System.Windows.Forms.TextBox();
			this.lblGlobalLogin = new System.Windows.Forms.Label();
			this.lblGlobalClientName = new System.Windows.Forms.Label();
			this.btnGetCompanies = new System.Windows.Forms.Button();
			this.cboCompanyName = new System.Windows.Forms.ComboBox();
			this.SuspendLayout();
			// 
			// lblInfo
			// 
			this.lblInfo.Location = new System.Drawing.Point(18, 136);
			this.lblInfo.Name = "lblInfo";
			this.lblInfo.Size = new System.Drawing.Size(440, 72);
			this.lblInfo.TabIndex = 40;
			// 
			// cboGlobalServerName
			// 
			this.cboGlobalServerName.Location = new System.Drawing.Point(218, 16);
			this.cboGlobalServerName.Name = "cboGlobalServerName";
			this.cboGlobalServerName.Size = new System.Drawing.Size(232, 21);
			this.cboGlobalServerName.TabIndex = 0;
			this.cboGlobalServerName.TextChanged += new System.EventHandler(this.txtGlobalClientName_TextChanged);
			this.cboGlobalServerName.SelectedIndexChanged += new System.EventHandler(this.txtGlobalClientName_TextChanged);
			// 
			// lblGlobalServerName
			// 
			this.lblGlobalServerName.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.lblGlobalServerName.Location = new System.Drawing.Point(18, 16);
			this.lblGlobalServerName.Name = "lblGlobalServerName";
			this.lblGlobalServerName.Size = new System.Drawing.Size(192, 16);
			this.lblGlobalServerName.TabIndex = 39;
			this.lblGlobalServerName.Text = "Global server name:";
			// 
			// m_btnClientTest
			// 
			this.m_btnClientTest.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.m_btnClientTest.Location = new System.Drawing.Point(362, 112);
			this.m_btnClientTest.Name = "m_btnClientTest";
			this.m_btnClientTest.Size = new System.Drawing.Size(88, 24);
			this.m_btnClientTest.TabIndex = 5;
			this.m_btnClientTest.Text = "Test";
			this.m_btnClientTest.Click += new System.EventHandler(this.m_btnClientTest_Click);
			// 
			// txtGlobalPassword
			// 
			this.txtGlobalPassword.Location = new System.Drawing.Point(218, 64);
			this.txtGlobalPassword.Name = "txtGlobalPassword";
			this.txtGlobalPassword.PasswordChar = '*';
			this.txtGlobalPassword.Size = new System.Drawing.Size(232, 20);
			this.txtGlobalPassword.TabIndex = 2;
			this.txtGlobalPassword.Text = "";
			this.txtGlobalPassword.TextChanged += new System.EventHandler(this.txtGlobalClientName_TextChanged);
			// 
			// lblGlobalPassword
			// 
			this.lblGlobalPassword.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.lblGlobalPassword.Location = new System.Drawing.Point(18, 64);
			this.lblGlobalPassword.Name = "lblGlobalPassword";
			this.lblGlobalPassword.Size = new System.Drawing.Size(192, 16);
			this.lblGlobalPassword.TabIndex = 38;
			this.lblGlobalPassword.Text = "Global company password:";
			// 
			// txtGlobalLogin
			// 
			this.txtGlobalLogin.Location = new System.Drawing.Point(218, 40);
			this.txtGlobalLogin.Name = "txtGlobalLogin";
			this.txtGlobalLogin.Size = new System.Drawing.Size(232, 20);
			this.txtGlobalLogin.TabIndex = 1;
			this.txtGlobalLogin.Text = "";
			this.txtGlobalLogin.TextChanged += new System.EventHandler(this.txtGlobalClientName_TextChanged);
			// 
			// lblGlobalLogin
			// 
			this.lblGlobalLogin.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.lblGlobalLogin.Location = new System.Drawing.Point(18, 40);
			this.lblGlobalLogin.Name = "lblGlobalLogin";
			this.lblGlobalLogin.Size = new System.Drawing.Size(192, 16);
			this.lblGlobalLogin.TabIndex = 37;
			this.lblGlobalLogin.Text = "Global company login name:";
			// 
			// lblGlobalClientName
			// 
			this.lblGlobalClientName.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.lblGlobalClientName.Location = new System.Drawing.Point(18, 88);
			this.lblGlobalClientName.Name = "lblGlobalClientName";
			this.lblGlobalClientName.Size = new System.Drawing.Size(192, 16);
			this.lblGlobalClientName.TabIndex = 36;
			this.lblGlobalClientName.Text = "Global company name:";
			// 
			// btnGetCompanies
			// 
			this.btnGetCompanies.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.btnGetCompanies.Location = new System.Drawing.Point(408, 88);
			this.btnGetCompanies.Name = "btnGetCompanies";
			this.btnGetCompanies.Size = new System.Drawing.Size(42, 20);
			this.btnGetCompanies.TabIndex = 3;
			this.btnGetCompanies.Text = "Fetch";
			this.btnGetCompanies.Click += new System.EventHandler(this.GetCompanies_Click);
			// 
			// cboCompanyName
			// 
			this.cboCompanyName.Location = new System.Drawing.Point(218, 88);
			this.cboCompanyName.Name = "cboCompanyName";
			this.cboCompanyName.Size = new System.Drawing.Size(186, 21);
			this.cboCompanyName.TabIndex = 4;
			this.cboCompanyName.TextChanged += new System.EventHandler(this.txtGlobalClientName_TextChanged);
			this.cboCompanyName.SelectedIndexChanged += new System.EventHandler(this.txtGlobalClientName_TextChanged);
			// 
			// GlobalClientConnection
			// 
			this.Controls.Add(this.cboCompanyName);
			this.Controls.Add(this.btnGetCompanies);
			this.Controls.Add(this.lblInfo);
			this.Controls.Add(this.cboGlobalServerName);
			this.Controls.Add(this.lblGlobalServerName);
			this.Controls.Add(this.m_btnClientTest);
			this.Controls.Add(this.txtGlobalPassword);
			this.Controls.Add(this.lblGlobalPassword);
			this.Controls.Add(this.txtGlobalLogin);
			this.Controls.Add(this.lblGlobalLogin);
			this.Controls.Add(this.lblGlobalClientName);
			this.Name = "GlobalClientConnection";
			this.Size = new System.Drawing.Size(480, 240);
			this.ResumeLayout(false);
		}
		#endregion

		/// <summary>
		/// Runs only on the UI thread, reached through UpdateGui; each handled GuiChanges value
		/// maps to one control change, and values without a case do nothing.
		/// </summary>
		private void ChangeGui(GuiChanges changes, object obj)
		{
			switch (changes)
			{
				case GuiChanges.SetWaitCursor:
					Cursor = Cursors.WaitCursor;
					break;
				case GuiChanges.SetArrowCursor:
					Cursor = Cursors.Arrow;
					break;

				case GuiChanges.SetInfoText:
					// A non-string argument leaves the text unchanged, while an empty string
					// clears it.
					string info = obj as string;
					if (info != null)
						lblInfo.Text = info;
					break;
				case GuiChanges.SetInfoTextGreen:
					lblInfo.ForeColor = Color.Green;
					break;
				case GuiChanges.SetInfoTextRed:
					lblInfo.ForeColor = Color.Red;
					break;

				case GuiChanges.EnableNext:
					if (btnNext != null)
						btnNext.Enabled = true;
					break;
				case GuiChanges.DisableFinish:
					if (btnFinish != null)
						btnFinish.Enabled = false;
					break;
				case GuiChanges.DisableNext:
					if (btnNext != null)
						btnNext.Enabled = false;
					break;
				case GuiChanges.NextFocus:
					if (btnNext != null)
						btnNext.Focus();
					break;
				// Snapshots all four inputs at once so the test thread works with one consistent
				// set.
				case GuiChanges.FillNonGuiVars:
					m_globalServer = cboGlobalServerName.Text;
					m_globalLogin = txtGlobalLogin.Text;
					m_globalPassword = txtGlobalPassword.Text;
					m_globalCompany = cboCompanyName.Text;
					break;
				case GuiChanges.FillCompaniesCombo:
					if (m_strArrGlobalCompanies != null)
						cboCompanyName.DataSource = m_strArrGlobalCompanies;
					else
					{
						// An empty list clears the previous items; the colour is reset so this
						// message does not appear in the green that _FindGlobalCompanies set just
						// before.
						cboCompanyName.DataSource = new ArrayList();
						lblInfo.ForeColor = Color.Empty;
						lblInfo.Text = "No companies found.";
					}
					break;
			}
		}

		private void UpdateGui(GuiChanges changes)
		{
			UpdateGui(changes, null);
		}

		/// <summary>
		/// Invoke blocks the worker until the UI thread has applied the change, so steps take
		/// effect in call order, e.g. SetInfoTextRed before SetInfoText.
		/// </summary>
		private void UpdateGui(GuiChanges changes, object obj)
		{
			if (InvokeRequired)
			{
				ChangeGuiCallback d = new ChangeGuiCallback(ChangeGui);
				Invoke(d, new object[] { changes, obj });
			}
			else
			{
				ChangeGui(changes, obj);
			}
		}

		/// <summary>
		/// Worker entry point for Test. It wraps the test in the wait and arrow cursors, and on
		/// failure disables both Next and Finish in addition to the message the test already
		/// showed.
		/// </summary>
		private void SubTask()
        {
            UpdateGui(GuiChanges.SetWaitCursor);
            if (_TestConnectionToGlobal())
            {
                UpdateGui(GuiChanges.EnableNext);
            }
            else
            {
                UpdateGui(GuiChanges.DisableFinish);
                UpdateGui(GuiChanges.DisableNext);
                m_fTestedSuccessfully = false;
            }

            UpdateGui(GuiChanges.SetArrowCursor);
        }

		/// <summary>
		/// Makes two request/reply calls: the optional eShop.System GetEshopList check (timeout
		/// argument 5000), then Fusion.System TestGlobalConnection (30000). A null reply counts as
		/// a failed connection, and each false return comes with a red message.
		/// </summary>
		private bool _TestConnectionToGlobal()
		{
			// Clears the old message and snapshots the inputs before any request, so the checks
			// below compare against the company name currently entered.
			UpdateGui(GuiChanges.SetInfoText, "");
			UpdateGui(GuiChanges.FillNonGuiVars);

            #region check already used companies if needed
            if (m_fCheckForExistingClient && m_FusionClient != null)
            {
                MessageBody mbd = new MessageBody();

                IMessage message = m_FusionClient.SendRequestMessage(
                          mbd, "eShop.System", "GetEshopList", 5000);

                if (message != null)
                {
                    if (message.Head.ErrorCode == 0)
                    {
                        DataTable lDt = message.Body["eshoplist"] as DataTable;
                        if (lDt != null)
                        {
                            // The match is exact and case-sensitive: "Shop" does not match "shop".
                            // Rows whose eshop value is not a string are skipped.
                            foreach (DataRow row in lDt.Rows)
                            {
                                string eshopcompanyname = row["eshop"] as string;
                                if (eshopcompanyname != null && eshopcompanyname == m_globalCompany)
                                {

                                    UpdateGui(GuiChanges.SetInfoTextRed);
                                    UpdateGui(GuiChanges.SetInfoText, "There is already an eShop registered for this company. Can not proceed.");
                                    return false;
                                }
                            }
                        }
                    }
                    else
                    {
                        UpdateGui(GuiChanges.SetInfoTextRed);
                        UpdateGui(GuiChanges.SetInfoText,
                                    "Error received from Evvilix Application Server. (" + message.Head.ErrorCode + ") - " + message.Head.ErrorMessage
                                    + "\n\nPlease restart the Wizard!");
                        return false;
                    }
                }
                else
                {
                    UpdateGui(GuiChanges.SetInfoTextRed);
                    UpdateGui(GuiChanges.SetInfoText,
                                "Connection with Evvilix Application Server failed. \n\nPlease restart the Wizard.");
                    return false;
                }
            }
            #endregion

            if (m_FusionClient != null)
            {
                MessageBody mbd = new MessageBody();
                mbd["globalserver"] = m_globalServer;
                mbd["globalcompany"] = m_globalCompany;
                mbd["globallogin"] = m_globalLogin;
                mbd["globalpassword"] = m_globalPassword;

                IMessage message = m_FusionClient.SendRequestMessage(
                            mbd, "Fusion.System", "TestGlobalConnection", 30000);

                if (message != null)
                {
                    if (message.Body != null)
                    {
                        // If success is null or not a bool, or a string field holds another type,
                        // the cast throws and the catch below reports a parameter error.
                        try
                        {
                            bool success = (bool)message.Body["success"];

                            String errorString = (string)message.Body["error"];
                            String dbnameandowner = (string)message.Body["dbnameandowner"];
                            String sqlservername = (string)message.Body["sqlservername"];

                            // Runs before success is checked, so suggestions are updated even by a
                            // failed test. The value is split at its first dot: "ShopDb.dbo" gives
                            // name ShopDb and login dbo. With no dot, name and login keep their
                            // old values, but the server and password are still set. A blank
                            // sqlservername falls back to the server the user typed.
                            if (!String.IsNullOrWhiteSpace(dbnameandowner))
                            {
                                int pos = dbnameandowner.IndexOf(".");
                                if (pos > -1)
                                {
                                    m_strDBName = dbnameandowner.Substring(0, pos);
                                    m_strDBLogin = dbnameandowner.Substring(pos + 1);
                                }
                                m_strDBServerName = !String.IsNullOrWhiteSpace(sqlservername) ? sqlservername : m_globalServer;
                                m_strDBPassword = "<db-password>"; //from DBCPool, shold be configurable
                            }

                            if (success)
                            {
                                m_fTestedSuccessfully = true;

                                UpdateGui(GuiChanges.SetInfoTextGreen);
                                // errorString is appended even on success, so any extra text from
                                // the server is still shown.
                                UpdateGui(GuiChanges.SetInfoText, "Connection with Global company from Evvilix Application Server was successful.\n\nClick the Next button to proceed.\n\n" + errorString);
                                UpdateGui(GuiChanges.EnableNext);
                                UpdateGui(GuiChanges.NextFocus);
                                return true;
                            }
                            else
                            {
                                m_fTestedSuccessfully = false;
                                UpdateGui(GuiChanges.SetInfoTextRed);
                                UpdateGui(GuiChanges.SetInfoText, "Connection with Global company from Evvilix Application Server failed.\nSee Global technical documentation for error code descriptions.\n\n" + errorString);

                                return false;
                            }
                        }
                        catch
                        {
                            m_fTestedSuccessfully = false;
                            UpdateGui(GuiChanges.SetInfoTextRed);
                            UpdateGui(GuiChanges.SetInfoText, "Error in communication with Evvilix Application Server. Error in parameters.");
                            return false;
                        }
                    }
                    else
                    {
                        // A reply without a body is reported using the error code and message from
                        // its head.
                        m_fTestedSuccessfully = false;
                        UpdateGui(GuiChanges.SetInfoTextRed);
                        UpdateGui(GuiChanges.SetInfoText, "Error received from Evvilix Application Server: (" + message.Head.ErrorCode + ") " + message.Head.ErrorMessage);
                        return false;
                    }
                }
                else
                {
                    m_fTestedSuccessfully = false;
                    UpdateGui(GuiChanges.SetInfoTextRed);
                    UpdateGui(GuiChanges.SetInfoText, "Lost connection to Evvilix Application Server. Please restart the Wizard.");
                    return false;
                }
            }
            else
            {
                m_fTestedSuccessfully = false;
                UpdateGui(GuiChanges.SetInfoTextRed);
                UpdateGui(GuiChanges.SetInfoText, "Error: Not a valid connection to Evvilix Application Server. Please restart the Wizard.");
                return false;
            }
        }

		//Get list of companies
		private void _FindGlobalCompanies()
		{
			// Validation runs on the worker thread against the fields copied in
			// GetCompanies_Click; these early returns happen before the wait cursor is set, so no
			// cursor needs restoring.
			if (	m_globalServer == null || m_globalServer.Length == 0 ||
					m_globalLogin == null || m_globalLogin.Length == 0)
			{
				UpdateGui(GuiChanges.SetInfoTextRed);
				UpdateGui(GuiChanges.SetInfoText, "Server name, company login name and company password must be specified before fetching available companies");
				return;
			}

			if (m_FusionClient == null)
			{
				UpdateGui(GuiChanges.SetInfoTextRed);
				UpdateGui(GuiChanges.SetInfoText, "Error: Not a valid connection to Evvilix Application Server. Please restart the Wizard.");
				return;
			}

			UpdateGui(GuiChanges.SetWaitCursor);
			MessageBody mbd = new MessageBody();

			mbd["GlobalServer"] = m_globalServer;
            mbd["Login"] = m_globalLogin;
			mbd["Password"] = m_globalPassword;

			IMessage message = m_FusionClient.SendRequestMessage(
						mbd, "Fusion.System", "FindGlobalCompanies", 5000);

			if (message != null)
			{
				if (message.Head.ErrorCode == 0)
				{
					// The as cast leaves the array null when Companies is missing or not a string
					// array, and FillCompaniesCombo then shows no companies found.
					m_strArrGlobalCompanies = message.Body["Companies"] as string[];

					UpdateGui(GuiChanges.SetInfoTextGreen);
					UpdateGui(GuiChanges.SetInfoText, "");
					UpdateGui(GuiChanges.FillCompaniesCombo);
				}
				else
				{
					UpdateGui(GuiChanges.SetInfoTextRed);
					UpdateGui(GuiChanges.SetInfoText, "Error from Evvilix Application Server: (" + message.Head.ErrorCode + ") " + message.Head.ErrorMessage);
				}
			}
			else
			{
				UpdateGui(GuiChanges.SetInfoTextRed);
				UpdateGui(GuiChanges.SetInfoText, "Connection to Evvilix Application Server timed out. Maybe server died? Restart the wizard and try again");
			}

			// Reached on every path after the wait cursor was set, including error replies and
			// timeouts.
			UpdateGui(GuiChanges.SetArrowCursor);
		}

		/// <summary>
		/// Matches ChangeGui's signature so UpdateGui can pass it to Control.Invoke.
		/// </summary>
		private delegate void ChangeGuiCallback(GuiChanges changes, object obj);

        /// <summary>
        /// Steps a worker thread can ask the UI thread to perform; only the members that ChangeGui
        /// has a case for change anything.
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
			FillNonGuiVars,
			FillCompaniesCombo
        }
    }
}
