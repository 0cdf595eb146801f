/*
 * Collects an application server address and optional credentials, and on Test logs on from a
 * worker thread, then reads SQL server details and machine names from the server. The worker never
 * touches controls directly. It sends a GuiChanges value through UpdateGui, which runs ChangeGui
 * on the UI thread, and reads control values through ReadGui. Editing any input clears
 * m_fTestedSuccessfully and disables Next, and a successful SubTask enables Next and sets the flag
 * again. Later pages receive the connected client through ObjectData and the fetched values
 * through SqlServers, Machines, SqlServer, Login and Password.
 */
using System;
using System.ComponentModel;
using System.Windows.Forms;
using System.Net;
using System.Threading;
using System.Drawing;

using Evvilix.Sys.Lib.Messaging;
using Evvilix.Lib.WizardGeneral.WizardPages;


namespace Evvilix.Lib.WizardGeneral.WizardPages
{
    /// <summary>
    /// Wizard page that logs on to the application server on a worker thread and then fetches SQL
    /// server names, their credentials and the network's machines for later pages.
    /// </summary>
    public class ConnectToFusion : System.Windows.Forms.UserControl, IWizardPage, IDisposable
    {
        #region Constants
        /// <summary>
        /// These are fields rather than constants because the Description and Header setters
        /// overwrite them for this instance.
        /// </summary>
        private string TXT_DESCRIPTION = "Specify the IP-address of the Evvilix Application Server you will use to connect to your ERP system.";
        private string TXT_HEADER = "Connect To Evvilix Application Server";
        #endregion Constants

        /// <summary>
        /// The signature matches ChangeGui, so Control.Invoke can call it with the changes and obj
        /// pair passed as its argument array.
        /// </summary>
        private delegate void ChangeGuiCallback(GuiChanges changes, Object obj);
        /// <summary>
        /// Each value selects one control update in ChangeGui. Only the four Set…Text values read
        /// the obj argument; all other values ignore it.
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
            NextFocus
        };

        #region Variables
        private System.Windows.Forms.TextBox txtStepPreLoginName;
        private System.Windows.Forms.TextBox txtStepPreFusionServerLocation;
        private System.Windows.Forms.Button btnFinish;
        private System.Windows.Forms.Button btnNext;
        private System.Windows.Forms.Label lblStepPrePassword;
        private System.Windows.Forms.Label lblStepPreLogon;
        private System.Windows.Forms.Label label3;
        private System.Windows.Forms.ProgressBar prgStepPre;
        private System.Windows.Forms.Label lblStepPreInfo;
        private System.Windows.Forms.Button btnTestFusionConnection;
        private System.Windows.Forms.CheckBox chkStepPreUseStandardLogin;
        private System.Windows.Forms.TextBox txtStepPrePassword;

        /// <summary>
        /// Created in _LogonToFusion and replaced on every test, with UnInitialize called on the
        /// old instance first. It is also uninitialized when the page is disposed through
        /// IDisposable.
        /// </summary>
        private FusionConnectionClient m_FusionClient = null;
        /// <summary>
        /// Keeps the last worker, so a Test click while that worker is still alive is ignored.
        /// </summary>
        private Thread m_TestThread = null;
        /// <summary>
        /// Set only after a successful logon and cleared by any edit to server, username or
        /// password, so Next stays disabled until the current inputs have been tested.
        /// </summary>
        private bool m_fTestedSuccessfully = false;
        /// <summary>
        /// Start empty rather than null so callers can enumerate before a test runs; a reply
        /// missing the key still sets them to null.
        /// </summary>
        string[] m_strArrSqlServers = new string[] { };
        /// <summary>
        /// Filled from the "AllComputers" entry of the GetMashines reply in LoadData.
        /// </summary>
        string[] m_strArrMsk = new string[] { };
        #endregion Variables

        #region Public Properties
        /// <summary>
        /// Returns the stored array itself, so callers see whatever LoadData stored last, which can
        /// be null.
        /// </summary>
        public string[] SqlServers
        {
            get
            {
                return m_strArrSqlServers;
            }
        }
        public string[] Machines
        {
            get
            {
                return m_strArrMsk;
            }
        }
        /// <summary>
        /// SqlServer, Login and Password are set only by LoadData from the GetSqlServers reply, and
        /// stay null until then.
        /// </summary>
        public string SqlServer
        {
            get;
            private set;
        }

        public string Login
        {
            get;
            private set;
        }
        public string Password
        {
            get;
            private set;
        }
        #endregion Public Properties

        #region IWizardPage
        /// <summary>
        /// btnNext and btnFinish are not created in InitializeComponent, so they stay null until
        /// the host assigns them here. That is why ChangeGui and the TextChanged handler null-check
        /// them.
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
        /// <summary>
        /// Any object may be assigned, but anything other than a FusionConnectionClient is stored
        /// as null.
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
        /// <summary>
        /// btnBack is likewise only set through this setter.
        /// </summary>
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
        /// <summary>
        /// Stored only; nothing in this page reads Cancel.
        /// </summary>
        public Button Cancel
        {
            get;
            set;
        }
        /// <summary>
        /// Back and Finish are disabled on entry; Next is re-enabled only if an earlier test on
        /// this page's current inputs succeeded.
        /// </summary>
        public void InitializeComponents()
        {
            // Unlike the handlers, this uses btnNext, btnBack and btnFinish without null checks,
            // so all three must be assigned before it runs.
            btnNext.Enabled = m_fTestedSuccessfully;
            txtStepPreFusionServerLocation.Focus();
            btnBack.Enabled = false;
            btnFinish.Enabled = false;
        }
        #endregion IWizardPage

        /// <summary>
        /// Builds only the designer controls; the wizard buttons arrive later through the
        /// IWizardPage setters.
        /// </summary>
        public ConnectToFusion()
        {
            InitializeComponent();
        }
        #region Components Designer Generated Code

        private readonly System.ComponentModel.Container components = null;
        private System.Windows.Forms.Button btnBack;

        /// <summary>
        /// Releases only the designer container and the base control. The server client is released
        /// by the explicit IDisposable.Dispose.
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
        /// The checkbox starts checked, so the username and password boxes start disabled with
        /// "Administrator" filled in. All three input boxes share one TextChanged handler.
        /// </summary>
        private void InitializeComponent()
        {
            this.btnTestFusionConnection = new System.Windows.Forms.Button();
            this.lblStepPreInfo = new System.Windows.Forms.Label();
            this.prgStepPre = new System.Windows.Forms.ProgressBar();
            this.txtStepPreFusionServerLocation = new System.Windows.Forms.TextBox();
            this.chkStepPreUseStandardLogin = new System.Windows.Forms.CheckBox();
            this.txtStepPrePassword = new System.Windows.Forms.TextBox();
            this.txtStepPreLoginName = new System.Windows.Forms.TextBox();
            this.lblStepPrePassword = new System.Windows.Forms.Label();
            this.lblStepPreLogon = new System.Windows.Forms.Label();
            this.label3 = new System.Windows.Forms.Label();
            this.SuspendLayout();
            // 
            // btnTestFusionConnection
            // 
            this.btnTestFusionConnection.FlatStyle = System.Windows.Forms.FlatStyle.System;
            this.btnTestFusionConnection.Location = new System.Drawing.Point(386, 123);
            this.btnTestFusionConnection.Name = "btnTestFusionConnection";
            this.btnTestFusionConnection.Size = new System.Drawing.Size(80, 24);
            this.btnTestFusionConnection.TabIndex = 49;
            this.btnTestFusionConnection.Text = "Test";
            this.btnTestFusionConnection.Click += new System.EventHandler(this.btnTestFusionConnection_Click);
            // 
            // lblStepPreInfo
            // 
            this.lblStepPreInfo.Location = new System.Drawing.Point(18, 179);
            this.lblStepPreInfo.Name = "lblStepPreInfo";
            this.lblStepPreInfo.Size = new System.Drawing.Size(448, 46);
            this.lblStepPreInfo.TabIndex = 55;
            // 
            // prgStepPre
            // 
            this.prgStepPre.Location = new System.Drawing.Point(18, 151);
            this.prgStepPre.Name = "prgStepPre";
            this.prgStepPre.Size = new System.Drawing.Size(448, 24);
            this.prgStepPre.TabIndex = 54;
            // 
            // txtStepPreFusionServerLocation
            // 
            this.txtStepPreFusionServerLocation.Location = new System.Drawing.Point(202, 15);
            this.txtStepPreFusionServerLocation.Name = "txtStepPreFusionServerLocation";
            this.txtStepPreFusionServerLocation.Size = new System.Drawing.Size(264, 20);
            this.txtStepPreFusionServerLocation.TabIndex = 46;
            this.txtStepPreFusionServerLocation.TextChanged += new System.EventHandler(this.txtStepPreFusionServerLocation_TextChanged);
            this.txtStepPreFusionServerLocation.KeyDown += TxtStepPreFusionServerLocation_KeyDown;
            // 
            // chkStepPreUseStandardLogin
            // 
            this.chkStepPreUseStandardLogin.Checked = true;
            this.chkStepPreUseStandardLogin.CheckState = System.Windows.Forms.CheckState.Checked;
            this.chkStepPreUseStandardLogin.FlatStyle = System.Windows.Forms.FlatStyle.System;
            this.chkStepPreUseStandardLogin.Location = new System.Drawing.Point(18, 35);
            this.chkStepPreUseStandardLogin.Name = "chkStepPreUseStandardLogin";
            this.chkStepPreUseStandardLogin.Size = new System.Drawing.Size(176, 24);
            this.chkStepPreUseStandardLogin.TabIndex = 50;
            this.chkStepPreUseStandardLogin.Text = "Use Default logon credentials";
            this.chkStepPreUseStandardLogin.CheckStateChanged += new System.EventHandler(this.chkStepPreUseStandardLogin_CheckedChanged);
            // 
            // txtStepPrePassword
            // 
            this.txtStepPrePassword.Enabled = false;
            this.txtStepPrePassword.Location = new System.Drawing.Point(202, 95);
            this.txtStepPrePassword.Name = "txtStepPrePassword";
            this.txtStepPrePassword.PasswordChar = '*';
            this.txtStepPrePassword.Size = new System.Drawing.Size(264, 20);
            this.txtStepPrePassword.TabIndex = 48;
            this.txtStepPrePassword.TextChanged += new System.EventHandler(this.txtStepPreFusionServerLocation_TextChanged);
            // 
            // txtStepPreLoginName
            // 
            this.txtStepPreLoginName.Enabled = false;
            this.txtStepPreLoginName.Location = new System.Drawing.Point(202, 71);
            this.txtStepPreLoginName.Name = "txtStepPreLoginName";
            this.txtStepPreLoginName.Size = new System.Drawing.Size(264, 20);
            this.txtStepPreLoginName.TabIndex = 47;
            this.txtStepPreLoginName.Text = "Administrator";
            this.txtStepPreLoginName.TextChanged += new System.EventHandler(this.txtStepPreFusionServerLocation_TextChanged);
            // 
            // lblStepPrePassword
            // 
            this.lblStepPrePassword.Enabled = false;
            this.lblStepPrePassword.FlatStyle = System.Windows.Forms.FlatStyle.System;
            this.lblStepPrePassword.Location = new System.Drawing.Point(50, 97);
            this.lblStepPrePassword.Name = "lblStepPrePassword";
            this.lblStepPrePassword.Size = new System.Drawing.Size(100, 16);
            this.lblStepPrePassword.TabIndex = 53;
            this.lblStepPrePassword.Text = "Password:";
            // 
            // lblStepPreLogon
            // 
            this.lblStepPreLogon.Enabled = false;
            this.lblStepPreLogon.FlatStyle = System.Windows.Forms.FlatStyle.System;
            this.lblStepPreLogon.Location = new System.Drawing.Point(50, 73);
            this.lblStepPreLogon.Name = "lblStepPreLogon";
            this.lblStepPreLogon.Size = new System.Drawing.Size(100, 16);
            this.lblStepPreLogon.TabIndex = 52;
            this.lblStepPreLogon.Text = "Username:";
            // 
            // label3
            // 
            this.label3.FlatStyle = System.Windows.Forms.FlatStyle.System;
            this.label3.Location = new System.Drawing.Point(18, 16);
            this.label3.Name = "label3";
            this.label3.Size = new System.Drawing.Size(176, 16);
            this.label3.TabIndex = 51;
            this.label3.Text = "Evvilix Application Server IP-address:";
            // 
            // ConnectToFusion
            // 
            this.Controls.Add(this.btnTestFusionConnection);
            this.Controls.Add(this.lblStepPreInfo);
            this.Controls.Add(this.prgStepPre);
            this.Controls.Add(this.txtStepPreFusionServerLocation);
            this.Controls.Add(this.chkStepPreUseStandardLogin);
            this.Controls.Add(this.txtStepPrePassword);
            this.Controls.Add(this.txtStepPreLoginName);
            this.Controls.Add(this.lblStepPrePassword);
            this.Controls.Add(this.lblStepPreLogon);
            this.Controls.Add(this.label3);
            this.Name = "ConnectToFusion";
            this.Size = new System.Drawing.Size(484, 240);
            this.ResumeLayout(false);
            this.PerformLayout();

        }


        #endregion Components Designer Generated Code

        #region Public Methods
        /// <summary>
        /// Explicit interface implementation: it runs only when the page is disposed through an
        /// IDisposable reference, and it does not call the control's own Dispose.
        /// </summary>
        void IDisposable.Dispose()
        {
            if (m_FusionClient != null)
            {
                m_FusionClient.UnInitialize();
            }
        }
        #endregion Public Methods

        #region Events
        private void btnTestFusionConnection_Click(object sender, System.EventArgs e)
        {
            // Logon runs off the UI thread so the form keeps painting; every control access from
            // there goes through UpdateGui or ReadGui.
            if (m_TestThread != null && m_TestThread.IsAlive)
            {
                return;
            }
            // A new thread is created for each test. Its IsBackground is left at the default of
            // false, so a logon in progress keeps the process running.
            m_TestThread = new Thread(new ThreadStart(SubTask));
            m_TestThread.Start();
        }
        /// <summary>
        /// Shared by the server, username and password boxes: any change invalidates an earlier
        /// successful test.
        /// </summary>
        private void txtStepPreFusionServerLocation_TextChanged(object sender, System.EventArgs e)
        {
            m_fTestedSuccessfully = false;
            if (btnFinish != null)
            {
                btnFinish.Enabled = false;
            }
            if (btnNext != null)
            {
                btnNext.Enabled = false;
            }
        }
        /// <summary>
        /// Only toggles whether the fields are enabled and leaves their text alone. When the box is
        /// checked, _LogonToFusion overwrites the text at test time.
        /// </summary>
        private void chkStepPreUseStandardLogin_CheckedChanged(object sender, System.EventArgs e)
        {
            if (chkStepPreUseStandardLogin.Checked)
            {
                lblStepPreLogon.Enabled = false;
                lblStepPrePassword.Enabled = false;
                txtStepPreLoginName.Enabled = false;
                txtStepPrePassword.Enabled = false;
            }
            else
            {
                lblStepPreLogon.Enabled = true;
                lblStepPrePassword.Enabled = true;
                txtStepPreLoginName.Enabled = true;
                txtStepPrePassword.Enabled = true;
            }
        }
        /// <summary>
        /// Overload for changes that take no argument. The null obj is ignored by every case that
        /// does not read it.
        /// </summary>
        void UpdateGui(GuiChanges changes)
        {
            UpdateGui(changes, null);
        }
        /// <summary>
        /// Runs read on the UI thread and returns its result to the worker, which blocks until the
        /// lambda finishes. An exception thrown inside read surfaces on the calling thread.
        /// </summary>
        private T ReadGui<T>(Func<T> read)
        {
            return InvokeRequired ? (T)Invoke(read) : read();
        }
        /// <summary>
        /// Marshals the change onto the UI thread with a blocking Invoke, so the worker waits until
        /// each change has been applied in order.
        /// </summary>
        void UpdateGui(GuiChanges changes, Object obj)
        {
            if (InvokeRequired)
            {
                var cb = new ChangeGuiCallback(ChangeGui);
                this.Invoke(cb, new object[] { changes, obj });
            }
            else
            {
                ChangeGui(changes, obj);
            }
        }
        /// <summary>
        /// Runs only on the UI thread. The text cases skip any obj that is not a string, so null
        /// leaves the control unchanged, while "" still clears it.
        /// </summary>
        void ChangeGui(GuiChanges changes, Object obj)
        {
            string s;
            switch (changes)
            {
                case GuiChanges.SetWaitCursor:
                    {
                        Cursor = Cursors.WaitCursor;
                        break;
                    }
                case GuiChanges.SetArrowCursor:
                    {
                        Cursor = Cursors.Arrow;
                        break;
                    }
                // Five steps match the IncreaseProgressBar calls on the success path; Value is
                // zeroed first so it never exceeds the new range.
                case GuiChanges.ResetProgressBar:
                    {
                        prgStepPre.Value = 0;
                        prgStepPre.Maximum = 5;
                        prgStepPre.Minimum = 0;
                        prgStepPre.Step = 1;
                        Refresh();
                        break;
                    }
                case GuiChanges.IncreaseProgressBar:
                    {
                        // PerformStep stops at Maximum, so steps beyond 5 do not throw.
                        prgStepPre.PerformStep();
                        break;
                    }
                case GuiChanges.SetFusionServerText:
                    {
                        s = obj as string;
                        if (s != null)
                        {
                            txtStepPreFusionServerLocation.Text = s;
                        }
                        break;
                    }
                case GuiChanges.SetInfoText:
                    {
                        s = obj as string;
                        if (s != null)
                        {
                            lblStepPreInfo.Text = s;
                        }
                        break;
                    }
                case GuiChanges.SetInfoTextGreen:
                    {
                        // This sets the color only; the message arrives through a separate
                        // SetInfoText call.
                        lblStepPreInfo.ForeColor = Color.Green;
                        break;
                    }
                case GuiChanges.SetInfoTextRed:
                    {
                        lblStepPreInfo.ForeColor = Color.Red;
                        break;
                    }
                case GuiChanges.SetLoginText:
                    {
                        s = obj as string;
                        if (s != null)
                        {
                            txtStepPreLoginName.Text = s;
                        }
                        break;
                    }
                case GuiChanges.SetPasswordText:
                    {
                        s = obj as string;
                        if (s != null)
                        {
                            txtStepPrePassword.Text = s;
                        }
                        break;
                    }
                case GuiChanges.EnableNext:
                    {
                        if (btnNext != null)
                        {
                            btnNext.Enabled = true;
                        }
                        break;
                    }
                case GuiChanges.DisableFinish:
                    {
                        if (btnFinish != null)
                        {
                            btnFinish.Enabled = false;
                        }
                        break;
                    }
                case GuiChanges.DisableNext:
                    {
                        if (btnNext != null)
                        {
                            btnNext.Enabled = false;
                        }
                        break;
                    }
                case GuiChanges.MaxProgressbar:
                    {
                        // On the success path three IncreaseProgressBar calls have run, which
                        // leaves the value at 3 of 5. This jumps it straight to 5.
                        prgStepPre.Value = prgStepPre.Maximum;
                        break;
                    }
                case GuiChanges.NextFocus:
                    {
                        if (btnNext != null)
                        {
                            btnNext.Focus();
                        }
                        break;
                    }
                // No enum value reaches this branch, since every member has a case.
                default:
                    {
                        break;
                    }
            }
        }

        void SubTask()
        {
            // Next is enabled before m_fTestedSuccessfully is set, so for a moment the button is
            // on while the flag is still false.
            UpdateGui(GuiChanges.SetInfoText, "Checking... Please wait");
            // Runs entirely on the worker thread. _LogonToFusion has already written any error
            // text and red color before it returns false.
            if (_LogonToFusion())
            {
                UpdateGui(GuiChanges.EnableNext);
                UpdateGui(GuiChanges.MaxProgressbar);
                UpdateGui(GuiChanges.SetInfoTextGreen);
                UpdateGui(GuiChanges.SetInfoText, "The connection and logon to Evvilix Application Server was successful.\n\nClick the Next button to proceed.");
                m_fTestedSuccessfully = true;
                UpdateGui(GuiChanges.NextFocus);
            }
            else
            {
                // A failed test disables Next and Finish even if an earlier test had enabled them.
                UpdateGui(GuiChanges.DisableFinish);
                UpdateGui(GuiChanges.DisableNext);
            }
        }

        /// <summary>
        /// Returns true only when Initialize and LoadData both finish without throwing; every
        /// failure path restores the arrow cursor before returning false.
        /// </summary>
        bool _LogonToFusion()
        {
            // Any client from an earlier test is shut down and replaced, so each test starts from
            // a fresh connection.
            if (m_FusionClient != null)
            {
                m_FusionClient.UnInitialize();
                m_FusionClient = null;
            }
            UpdateGui(GuiChanges.SetWaitCursor);
            UpdateGui(GuiChanges.ResetProgressBar);
            UpdateGui(GuiChanges.IncreaseProgressBar);
            if (m_FusionClient == null)
            {
                m_FusionClient = new FusionConnectionClient();
            }
            // A new config is built for every test, so nothing from an earlier attempt carries
            // over.
            FusionConnectionConfig fusionConConfig = new FusionConnectionConfig();
            // Text is read on the UI thread through ReadGui.
            string server = ReadGui(() => txtStepPreFusionServerLocation.Text.Trim());
            // Blank, ".", "local" and "localhost" (any case) are replaced with this machine's host
            // name, which is then written back to the box.
            if (server == "" || server == "." || server.ToUpper() == "LOCAL" || server.ToUpper() == "LOCALHOST")
            {
                // For example, "LocalHost" upper-cases to "LOCALHOST" and is replaced. Writing the
                // host name back into the box can fire the shared TextChanged handler on the UI
                // thread, which clears the tested flag and disables Next partway through the test.
                // A later success turns both back on.
                server = Dns.GetHostName();
                UpdateGui(GuiChanges.SetFusionServerText, server);
            }
            // Only reachable if the host name lookup itself returns an empty string.
            if (server.Length == 0)
            {
                UpdateGui(GuiChanges.SetInfoTextRed);
                UpdateGui(GuiChanges.SetInfoText, "Please fill in an server before clicking Test.");
                UpdateGui(GuiChanges.SetArrowCursor);
                return false;
            }
            // Username is required only when default credentials are turned off; the password may
            // be empty.
            if (ReadGui(() => txtStepPreLoginName.Text.Trim().Length == 0 && !chkStepPreUseStandardLogin.Checked))
            {
                // Trim only affects this emptiness check. The username sent to the server is read
                // untrimmed below.
                UpdateGui(GuiChanges.SetInfoTextRed);
                UpdateGui(GuiChanges.SetInfoText, "You must fill in an valid Username before clicking Test.");
                UpdateGui(GuiChanges.SetArrowCursor);
                return false;
            }
            UpdateGui(GuiChanges.IncreaseProgressBar);
            // With default credentials the boxes are reset to "Administrator" and an empty
            // password before being read below, so those values are what gets sent.
            if (ReadGui(() => chkStepPreUseStandardLogin.Checked))
            {
                // Like the host-name write-back, these text changes can fire the shared
                // TextChanged handler during the test.
                UpdateGui(GuiChanges.SetLoginText, "Administrator");
                UpdateGui(GuiChanges.SetPasswordText, "");
            }
            // The server value is trimmed, or replaced by the host name. The username and password
            // are passed exactly as typed.
            fusionConConfig.FusionServer = server;
            fusionConConfig.User = ReadGui(() => txtStepPreLoginName.Text);
            fusionConConfig.SetPassword(ReadGui(() => txtStepPrePassword.Text));
            // The client is configured before Initialize because Initialize connects with these
            // settings.
            m_FusionClient.m_fusionConnectionConfig = fusionConConfig;
            try
            {
                // Any exception from Initialize or LoadData skips straight to the catch, so Next
                // is never enabled for a partial connection.
                m_FusionClient.Initialize();
                UpdateGui(GuiChanges.IncreaseProgressBar);
                UpdateGui(GuiChanges.SetArrowCursor);
                // LoadData runs inside the try, so a failed fetch is reported like a failed logon.
                LoadData();
                return true;
            }
            catch (Exception ex)
            {
                UpdateGui(GuiChanges.SetInfoTextRed);
                // The exception's message is shown to the user unchanged.
                UpdateGui(GuiChanges.SetInfoText, ex.Message);
            }
            // The step is followed immediately by a reset, which leaves the bar at 0 after a
            // failure.
            UpdateGui(GuiChanges.IncreaseProgressBar);
            UpdateGui(GuiChanges.ResetProgressBar);
            UpdateGui(GuiChanges.SetArrowCursor);
            return false;
        }

        /// <summary>
        /// Each request waits up to 30000 ms; a null reply leaves the earlier values unchanged
        /// rather than clearing them.
        /// </summary>
        public void LoadData()
        {
            // The first argument is null, and the call names the "Fusion.System" target and the
            // "GetSqlServers" request. One reply carries both the server list and the credentials.
            IMessage reply = m_FusionClient.SendRequestMessage(null, "Fusion.System", "GetSqlServers", 30000);
            if (reply != null)
            {
                // Keys missing from the reply or of the wrong type yield null here, not an
                // exception.
                m_strArrSqlServers = reply.Body["SqlServers"] as string[];
                Login = reply.Body["Username"] as string;
                Password = reply.Body["Password"] as string;
                SqlServer = reply.Body["Server"] as string;
            }

            // The second request runs even if the first reply was null. An exception from either
            // request reaches the caller. LoadData is public, so calling it directly requires
            // m_FusionClient to be set and initialized first.
            reply = m_FusionClient.SendRequestMessage(null, "Fusion.System", "GetMashines", 30000);
            if (reply != null)
            {
                m_strArrMsk = reply.Body["AllComputers"] as string[];
            }
        }
        /// <summary>
        /// Enter clears the tested state as an edit would; it does not start a test.
        /// </summary>
        private void TxtStepPreFusionServerLocation_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.KeyCode == Keys.Return)
            {
                // The EventArgs is passed as null; the handler does not read its arguments.
                txtStepPreFusionServerLocation_TextChanged(sender, null);
            }
        }
        #endregion Events
    }
}
