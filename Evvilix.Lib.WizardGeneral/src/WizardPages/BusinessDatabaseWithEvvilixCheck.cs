/*
 * Provides a wizard page that collects a SQL server, company database name, login and password,
 * and checks them through a request-reply server client before the wizard may go on. Clicking
 * Test, or calling Test from outside, starts a worker thread. That thread snapshots the field
 * values and sends a connection test request, then a version check request if the first succeeds,
 * and reports the outcome in the info label. Every UI change from the worker goes through
 * UpdateGui, which marshals a GuiChanges command onto the control's thread. Next is enabled only
 * when a test succeeded and the fields still equal the snapshot taken for it. Any edit to a field
 * clears that state and disables Next and Finish.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Text;
using System.Windows.Forms;
using System.Threading;
using Evvilix.Sys.Lib.Messaging;
using Evvilix.Sys.Lib.Xml;
using System.Data.SqlClient;
using Microsoft.Win32;

namespace Evvilix.Lib.WizardGeneral.WizardPages
{
    public class BusinessDatabaseWithEvvilixCheck : System.Windows.Forms.UserControl, IWizardPage
    {
        /// <summary>
        /// Each value names one UI change that ChangeGui applies on the control's thread; values
        /// without a case in ChangeGui change nothing.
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
        };
        /// <summary>
        /// Delegate type handed to Control.Invoke so ChangeGui runs on the thread that owns the
        /// controls.
        /// </summary>
        private delegate void ChangeGuiCallback(GuiChanges changes, Object obj);

        private readonly System.ComponentModel.Container components = null;
        private Button btnDbTest;
        private Button btnFinish;
        private Button btnNext;
        private ComboBox cboDbServerName;
        private GroupBox groupBox1;
        private Label lblDBLogin;
        private Label lblDBName;
        private Label lblDBPassword;
        private Label lblDBServerName;
        private Label lblInfo;
        /// <summary>
        /// Server client supplied by the wizard through ObjectData; when it is null, the test
        /// reports an invalid connection and sends nothing.
        /// </summary>
        private FusionConnectionClient m_FusionClient;
        /// <summary>
        /// Written by the worker after a test and cleared by any field edit; EnableNext keeps it
        /// true only while the fields still match the snapshot.
        /// </summary>
        private bool m_fTestedSuccessfully;
        private TextBox txtDBLogin;
        private TextBox txtDBName;
        private TextBox txtDBPassword;

        /// <summary>
        /// Replaces the server drop-down entries; a null array leaves the list empty.
        /// </summary>
        public string[] SqlServers
        {
            set
            {
                cboDbServerName.Items.Clear();
                if (null != value)
                    cboDbServerName.Items.AddRange(value);
            }
        }
        public string DatabaseServer
        {
            get { return cboDbServerName.Text; }
            set { cboDbServerName.Text = value; }
        }
        public string DatabaseName
        {
            get { return txtDBName.Text; }
            set { txtDBName.Text = value; }
        }
        public string Login
        {
            get { return txtDBLogin.Text; }
            set { txtDBLogin.Text = value; }
        }
        public string Password
        {
            get { return txtDBPassword.Text; }
            set { txtDBPassword.Text = value; }
        }

        private string TXT_DESCRIPTION = "Which database does your Galbemex Business company use? Select server name, company name and login information.";
        private string TXT_HEADER = "Galbemex Business Database";

        /// <summary>
        /// Snapshot of the four fields, filled on the control's thread by FillNonGuiVars; requests
        /// are built from these, and EnableNext compares the controls against them.
        /// </summary>
        private string m_dbLogin = "";
        private string m_dbName = "";
        private string m_dbPassword = "";
        private string m_dbServer = "";

        public BusinessDatabaseWithEvvilixCheck()
        {
            InitializeComponent();
        }
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (components != null)
                    components.Dispose();
            }
            base.Dispose(disposing);
        }
        /// <summary>
        /// Wires the server combo box and the company name, login and password boxes to
        /// txtDBName_TextChanged, so editing any of them invalidates an earlier test; the company
        /// name box starts disabled with a preset value.
        /// </summary>
        private void InitializeComponent()
        {
            this.groupBox1 = new GroupBox();
            this.lblInfo = new Label();
            this.cboDbServerName = new ComboBox();
            this.btnDbTest = new Button();
            this.txtDBName = new TextBox();
            this.lblDBName = new Label();
            this.txtDBPassword = new TextBox();
            this.lblDBPassword = new Label();
            this.txtDBLogin = new TextBox();
            this.lblDBLogin = new Label();
            this.lblDBServerName = new Label();
            this.groupBox1.SuspendLayout();
            this.SuspendLayout();
            this.groupBox1.Controls.Add(this.lblInfo);
            this.groupBox1.Controls.Add(this.cboDbServerName);
            this.groupBox1.Controls.Add(this.btnDbTest);
            this.groupBox1.Controls.Add(this.txtDBName);
            this.groupBox1.Controls.Add(this.lblDBName);
            this.groupBox1.Controls.Add(this.txtDBPassword);
            this.groupBox1.Controls.Add(this.lblDBPassword);
            this.groupBox1.Controls.Add(this.txtDBLogin);
            this.groupBox1.Controls.Add(this.lblDBLogin);
            this.groupBox1.Controls.Add(this.lblDBServerName);
            this.groupBox1.Location = new Point(-2, -6);
            this.groupBox1.Name = "groupBox1";
            this.groupBox1.Size = new Size(488, 240);
            this.groupBox1.TabIndex = 1;
            this.groupBox1.TabStop = false;
            this.lblInfo.Location = new Point(8, 144);
            this.lblInfo.Name = "lblInfo";
            this.lblInfo.Size = new Size(440, 56);
            this.lblInfo.TabIndex = 39;
            this.cboDbServerName.Enabled = true;
            this.cboDbServerName.Location = new Point(136, 24);
            this.cboDbServerName.Name = "cboDbServerName";
            this.cboDbServerName.Size = new Size(304, 21);
            this.cboDbServerName.TabIndex = 30;
            this.cboDbServerName.SelectedIndexChanged += new EventHandler(this.txtDBName_TextChanged);
            this.cboDbServerName.TextChanged += new EventHandler(this.txtDBName_TextChanged);
            this.btnDbTest.FlatStyle = FlatStyle.System;
            this.btnDbTest.Location = new Point(352, 120);
            this.btnDbTest.Name = "btnDbTest";
            this.btnDbTest.Size = new Size(88, 24);
            this.btnDbTest.TabIndex = 34;
            this.btnDbTest.Text = "Test";
            this.btnDbTest.Click += new EventHandler(this.btnDbTest_Click);
            this.txtDBName.Enabled = false;
            this.txtDBName.Location = new Point(136, 48);
            this.txtDBName.Name = "txtDBName";
            this.txtDBName.Size = new Size(304, 20);
            this.txtDBName.TabIndex = 31;
            this.txtDBName.Text = "F0001";
            this.txtDBName.TextChanged += new EventHandler(this.txtDBName_TextChanged);
            this.lblDBName.FlatStyle = FlatStyle.System;
            this.lblDBName.Location = new Point(8, 48);
            this.lblDBName.Name = "lblDBName";
            this.lblDBName.Size = new Size(120, 16);
            this.lblDBName.TabIndex = 38;
            this.lblDBName.Text = "Company db name:";
            this.txtDBPassword.Location = new Point(136, 96);
            this.txtDBPassword.Name = "txtDBPassword";
            this.txtDBPassword.PasswordChar = '*';
            this.txtDBPassword.Size = new Size(304, 20);
            this.txtDBPassword.TabIndex = 33;
            this.txtDBPassword.TextChanged += new EventHandler(this.txtDBName_TextChanged);
            this.lblDBPassword.FlatStyle = FlatStyle.System;
            this.lblDBPassword.Location = new Point(8, 96);
            this.lblDBPassword.Name = "lblDBPassword";
            this.lblDBPassword.Size = new Size(120, 16);
            this.lblDBPassword.TabIndex = 37;
            this.lblDBPassword.Text = "Password:";
            this.txtDBLogin.Location = new Point(136, 72);
            this.txtDBLogin.Name = "txtDBLogin";
            this.txtDBLogin.Size = new Size(304, 20);
            this.txtDBLogin.TabIndex = 32;
            this.txtDBLogin.TextChanged += new EventHandler(this.txtDBName_TextChanged);
            this.lblDBLogin.FlatStyle = FlatStyle.System;
            this.lblDBLogin.Location = new Point(8, 72);
            this.lblDBLogin.Name = "lblDBLogin";
            this.lblDBLogin.Size = new Size(120, 16);
            this.lblDBLogin.TabIndex = 36;
            this.lblDBLogin.Text = "Sql login:";
            this.lblDBServerName.FlatStyle = FlatStyle.System;
            this.lblDBServerName.Location = new Point(8, 24);
            this.lblDBServerName.Name = "lblDBServerName";
            this.lblDBServerName.Size = new Size(120, 16);
            this.lblDBServerName.TabIndex = 35;
            this.lblDBServerName.Text = "Database server:";
            this.Controls.Add(this.groupBox1);
            this.Name = "BusinessDatabaseWithEvvilixCheck";
            this.Size = new Size(484, 240);
            this.groupBox1.ResumeLayout(false);
            this.groupBox1.PerformLayout();
            this.ResumeLayout(false);
        }

        #region IWizardPage Members

        public string Header { get { return TXT_HEADER; } set { TXT_HEADER = value; } }
        public string Description { get { return TXT_DESCRIPTION; } set { TXT_DESCRIPTION = value; } }
        /// <summary>
        /// The wizard passes its server client here; casting with as turns any other object into
        /// null.
        /// </summary>
        public object ObjectData
        {
            get { return m_FusionClient; }
            set { m_FusionClient = value as FusionConnectionClient; }
        }

        /// <summary>
        /// Next and Finish are the wizard's own buttons handed in; handlers test them for null
        /// because a change event can fire before they are assigned.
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
        /// Called when the page is shown: Next mirrors the last test result, and focus goes to Test
        /// when a login is already filled in, otherwise to the server box.
        /// </summary>
        public void InitializeComponents()
        {
            btnNext.Enabled = m_fTestedSuccessfully;

            if(false == String.IsNullOrEmpty(txtDBLogin.Text))
            {
                btnDbTest.Focus();
                return;
            }
            
            cboDbServerName.Focus();
        }

        #endregion

        /// <summary>
        /// Shared by every input field: a changed value makes the last test stale, so Next and
        /// Finish stay disabled until a new test passes.
        /// </summary>
        private void txtDBName_TextChanged(object sender, EventArgs e)
        {
            m_fTestedSuccessfully = false;
            if (null != btnNext)
                btnNext.Enabled = false;

            if (null != btnFinish)
                btnFinish.Enabled = false;

        }
        /// <summary>
        /// Runs the test on a new thread so the page stays responsive while each request waits,
        /// with a 30000 timeout argument.
        /// </summary>
        private void btnDbTest_Click(object sender, EventArgs e)
        {
            Thread procThread = new Thread(new ThreadStart(SubTask));
            procThread.Start();

        }

        /// <summary>
        /// Starts the same test for callers outside the page; unlike SubTask it neither clears the
        /// info text first nor disables Next beforehand.
        /// </summary>
        public void Test()
        {
            Thread procThread = new Thread(new ThreadStart(TestFromOutsideGui));
            procThread.Start();

        }

        private void UpdateGui(GuiChanges changes)
        {
            UpdateGui(changes, null);
        }
        /// <summary>
        /// Runs ChangeGui directly on the control's thread, or through a blocking Invoke from a
        /// worker; a disposed page drops the change, and the exceptions Invoke throws when the page
        /// closes mid-test are swallowed.
        /// </summary>
        private void UpdateGui(GuiChanges changes, Object obj)
        {
            if (IsDisposed)
                return;
            if (InvokeRequired)
            {
                ChangeGuiCallback cb = new ChangeGuiCallback(ChangeGui);
                try
                {
                    Invoke(cb, new object[] { changes, obj });
                }
                catch (ObjectDisposedException) { }
                catch (InvalidOperationException) { }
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

                case GuiChanges.EnableNext:
                    // Example: the login is changed from sa to sa2 while the request runs; the
                    // worker still sets the flag true, but sa2 differs from the snapshot sa, so
                    // the flag is reset and Next stays disabled.
                    m_fTestedSuccessfully = m_fTestedSuccessfully && cboDbServerName.Text == m_dbServer && txtDBLogin.Text == m_dbLogin && txtDBPassword.Text == m_dbPassword && txtDBName.Text == m_dbName;
                    if (null != btnNext && m_fTestedSuccessfully)
                        btnNext.Enabled = true;
                    break;
                case GuiChanges.DisableFinish:
                    if (null != btnFinish)
                        btnFinish.Enabled = false;
                    break;
                case GuiChanges.DisableNext:
                    if (null != btnNext)
                        btnNext.Enabled = false;
                    break;
                case GuiChanges.NextFocus:
                    if (null != btnNext)
                        btnNext.Focus();
                    break;

                case GuiChanges.FillNonGuiVars:
                    {
                        m_dbServer = "";
                        m_dbServer = cboDbServerName.Text;
                        m_dbLogin = txtDBLogin.Text;
                        m_dbPassword = txtDBPassword.Text;
                        m_dbName = txtDBName.Text;
                    }
                    break;
            }
        }
        /// <summary>
        /// Clears the message and disables Next before testing, then enables and focuses Next on
        /// success or disables Finish on failure; the cursor returns to the arrow either way.
        /// </summary>
        private void SubTask()
        {
            UpdateGui(GuiChanges.SetWaitCursor);
            UpdateGui(GuiChanges.SetInfoText, "");
            UpdateGui(GuiChanges.DisableNext);

            // m_fTestedSuccessfully is written from the worker thread; EnableNext clears it again
            // when a field was edited while the test was running.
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
            }

            UpdateGui(GuiChanges.SetArrowCursor);
        }
        private void TestFromOutsideGui()
        {
            UpdateGui(GuiChanges.SetWaitCursor);

            if (_TestErpDbConnection())
            {
                m_fTestedSuccessfully = true;
                UpdateGui(GuiChanges.EnableNext);
                UpdateGui(GuiChanges.NextFocus);
            }
            else
            {
                m_fTestedSuccessfully = false;
                // Blanks the info label, so the error text written by _TestErpDbConnection does
                // not stay on screen on this path.
                UpdateGui(GuiChanges.SetInfoText, "");
            }

            UpdateGui(GuiChanges.SetArrowCursor);
        }
        /// <summary>
        /// Returns true only when the server reports a successful connection and the version check
        /// passes; every other outcome writes a red message and returns false.
        /// </summary>
        private bool _TestErpDbConnection()
        {
            // Invoke blocks until this has run on the control's thread, so the snapshot holds the
            // current field values before the message below reads them.
            UpdateGui(GuiChanges.FillNonGuiVars);

            if (null != m_FusionClient)
            {
                IMessageBody msgOut = new MessageBody();
                msgOut["dbserver"] = m_dbServer;
                msgOut["dbname"] = m_dbName;
                msgOut["dblogin"] = m_dbLogin;
                msgOut["dbpassword"] = m_dbPassword;

                IMessage ansMsg = m_FusionClient.SendRequestMessage(msgOut, "Fusion.System", "TestDbConnection", 30000);
                if (null != ansMsg)
                {
                    if (ansMsg.Body != null)
                    {
                        try
                        {
                        // A missing key or a value of another type throws here and is reported by
                        // the catch as a parameter error.
                        bool success = (Boolean)ansMsg.Body["success"];
                        String error = (String)ansMsg.Body["error"];
                        if (success)
                        {
                            int minorVersion = 0;
                            int majorVersion = 0;
                            // The version check is a second request; its out values only feed the
                            // message shown when it fails.
                            if (_TestErpVersionOk(m_dbServer, m_dbName, m_dbLogin, m_dbPassword, out majorVersion, out minorVersion))
                            {
                                UpdateGui(GuiChanges.SetInfoTextGreen);
                                UpdateGui(GuiChanges.SetInfoText, "Connection with Business company from Evvilix Application Server was successful.\n\nClick Next button to proceed.");
                                return true;
                            }
                            else
                            {
                                UpdateGui(GuiChanges.SetInfoTextRed);
                                StringBuilder sb = new StringBuilder();
                                sb.Append("The version of this Business Database is not supported by Evvilix. Please upgrade the Business Database.");
                                sb.Append(" This is the version of Business detected:\n");
                                sb.Append("MajorVersion: " + majorVersion);
                                sb.Append("\nMinorVersion: " + minorVersion);

                                UpdateGui(GuiChanges.SetInfoText, sb.ToString());
                                return false;
                            }
                        }
                        else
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
                    else
                    {
                        // Writes the message and falls through to the final return false.
                        UpdateGui(GuiChanges.SetInfoTextRed);
                        UpdateGui(GuiChanges.SetInfoText, "Error in communication with Evvilix Application Server. No body in answer");
                    }
                }
                else
                {
                    UpdateGui(GuiChanges.SetInfoTextRed);
                    UpdateGui(GuiChanges.SetInfoText, "Lost connection to Evvilix Application Server. Please restart the Wizard.");
                    return false;
                }
            }
            else
            {
                UpdateGui(GuiChanges.SetInfoTextRed);
                UpdateGui(GuiChanges.SetInfoText, "Error: Not a valid connection to Evvilix Application Server. Please restart the Wizard.");
                return false;
            }

            return false;
        }

        /// <summary>
        /// Asks the server to check the company database; an error code of 0 in the reply head
        /// means the version is accepted. Otherwise MajorVersion and MinorVersion are copied from
        /// the body for the message, staying 0 when absent or not int, and false is returned, as it
        /// is when no reply arrives.
        /// </summary>
        private bool _TestErpVersionOk(String dbServer, String dbName, String dbLogin, String dbPassword, out int majorVersion, out int minorVersion)
        {
            majorVersion = 0;
            minorVersion = 0;
            IMessageBody msgOut = new MessageBody();
            msgOut["Server"] = dbServer;
            msgOut["Source"] = dbName;
            msgOut["Owner"] = "dbo";

            msgOut["LoginId"] = dbLogin;
            msgOut["Password"] = dbPassword;

            IMessage msgIn = m_FusionClient.SendRequestMessage(msgOut, "Business.System", "CheckConnection", 30000);
            if (null != msgIn)
            {
                if (0 == msgIn.Head.ErrorCode)
                    return true;

                if (null != msgIn.Body)
                {
                    try
                    {
                        majorVersion = (int)msgIn.Body["MajorVersion"];
                        minorVersion = (int)msgIn.Body["MinorVersion"];
                    }
                    catch { }
                }
            }
            return false;
        }
    }
}
