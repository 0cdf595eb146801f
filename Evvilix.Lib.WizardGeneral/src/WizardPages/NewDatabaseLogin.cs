/*
 * Provides a wizard page where the user enters a database server, login and password, and has them
 * checked remotely before the wizard may go on. A Test click starts a worker thread. That thread
 * copies the entered values into string fields, sends them as a TestDbAdminConnection request
 * through the client received via ObjectData, and shows the outcome in the info label in green or
 * red. Each control change made from that thread goes through UpdateGui, which marshals it onto
 * the UI thread. This page enables Next only after a successful test, and any edit of the three
 * inputs disables Next and Finish again, forcing a retest.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

using Evvilix.Sys.Lib.Messaging;

namespace Evvilix.Lib.WizardGeneral.WizardPages
{
	public class NewDatabaseLogin : System.Windows.Forms.UserControl, IWizardPage
	{
        #region General_Variables

		private System.Windows.Forms.Button btnFinish;
		private System.Windows.Forms.Button btnNext;
		private System.Windows.Forms.Button btnTestAdminRights;
		private System.Windows.Forms.ComboBox cboServerName;
		private System.Windows.Forms.Label lblInfo;
		private System.Windows.Forms.Label lblStep4DBLogin;
		private System.Windows.Forms.Label lblStep4DBPassword;
		private System.Windows.Forms.Label lblStep4DBServerName;
		private System.Windows.Forms.TextBox txtLogin;
		private System.Windows.Forms.TextBox txtPassword;
		/// <summary> 
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.Container components = null;
        /// <summary>
        /// Client assigned through ObjectData; while it is null, every test fails at once with the
        /// invalid-connection message.
        /// </summary>
        private  FusionConnectionClient m_FusionClient = null;

        /// <summary>
        /// Set true only when the server reports success, and cleared at the start of each test and
        /// on every input edit; InitializeComponents copies it into Next's enabled state.
        /// </summary>
        private bool m_fDbCreationTestedSuccessfully = false;

		/// <summary>
		/// Lets UpdateGui pass a ChangeGui call to Control.Invoke when it is called off the UI
		/// thread.
		/// </summary>
		private delegate void ChangeGuiCallback(GuiChanges changes,  object obj);
        /// <summary>
        /// Commands interpreted by ChangeGui; the optional object argument is read only for
        /// SetInfoText.
        /// </summary>
        private enum GuiChanges
        {
            SetWaitCursor = 0,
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
        }

        #endregion

        public NewDatabaseLogin()
        {
            InitializeComponent();
        }

        #region Section_Main_Properties

		/// <summary>
		/// The setter writes both the text box and the backing field, so the control and the stored
		/// copy agree; if the text actually changes, TextChanged fires and clears the tested flag.
		/// </summary>
		public string Login
		{
			get {
                return txtLogin.Text;
			}
			set {
                txtLogin.Text = m_EvvilixDBLogin = value;
			}
		}

        public string Password
		{
			get {
                return txtPassword.Text;
			}
			set {
                txtPassword.Text = m_EvvilixDBPassword = value;
			}
		}

        public string ServerName
        {
			get {
                return cboServerName.Text;
			}
			set {
                cboServerName.Text = m_EvvilixDBServerName = value;
			}
        }

        /// <summary>
        /// Binds the array as the combo box's list, but ServerName and the test read the combo
        /// text, which the user may edit to a value not in the list.
        /// </summary>
        public string[] SqlServers
        {
            set
            {
                cboServerName.DataSource = value;
            }
        }

        string m_EvvilixDBServerName = "";
        /// <summary>
        /// Holds the last server text copied by FillNonGuiVars or set by the host;
        /// InitializeComponents pushes it back into the combo box only when it is non-empty, so an
        /// empty value leaves the current text alone.
        /// </summary>
        public string EvvilixDBServerName
        {
            get {
                return m_EvvilixDBServerName;
            }
            set
            {
                m_EvvilixDBServerName = value;
            }
        }

        string m_EvvilixDBLogin = "";
        public string EvvilixDBLogin
        {
            get {
                return m_EvvilixDBLogin;
            }
            set {
                m_EvvilixDBLogin = value;
            }
        }

        string m_EvvilixDBPassword = "";
        public string EvvilixDBPassword
        {
            get {
                return m_EvvilixDBPassword;
            }
            set {
                m_EvvilixDBPassword = value;
            }
        }

        string TXT_HEADER = "Evvilix Database";
        public string Header
        {
            get { return TXT_HEADER; }
            set { TXT_HEADER = value; }
        }

        string TXT_DESCRIPTION = "eShop uses a database for storing users and order information. Enter the login information for this database. The user must have sufficient privileges for creating tables.";
        public string Description
        {
            get {
                return TXT_DESCRIPTION;
            }
            set {
                TXT_DESCRIPTION = value;
            }
        }

        /// <summary>
        /// Any object that is not a FusionConnectionClient is stored as null through the as cast,
        /// which makes the next test report an invalid connection.
        /// </summary>
        public Object ObjectData
        {
            get {
                return m_FusionClient;
            }
            set
            {
                m_FusionClient = value as FusionConnectionClient;
            }
        }

        #region Section_Non_GUI_Properties

        /// <summary>
        /// btnNext and btnFinish are not created by InitializeComponent; the host supplies them
        /// through these setters, and InitializeComponents and the edit handler use them directly,
        /// so they must be set before either runs.
        /// </summary>
        public Button Next 
        {
            get {
                return btnNext;
            }
            set {
                btnNext = value;
            }
        }

        public Button Finish
        {
            get {
                return btnFinish;
            }
            set {
                btnFinish = value;
            }
        }

        public Button Back {
            get; set;
        }

        public Button Cancel {
            get; set;
        }
        #endregion

        #endregion

        /// <summary>
        /// Restores the stored values into the controls and sets Next from the tested flag. Focus
        /// goes to Test when a login is already present, otherwise to the login box.
        /// </summary>
        public void InitializeComponents()
        {
            btnNext.Enabled        = m_fDbCreationTestedSuccessfully;

            this.txtLogin.Text     = m_EvvilixDBLogin;
            this.txtPassword.Text  = m_EvvilixDBPassword;
			
            if (m_EvvilixDBServerName != "")
            { 
                this.cboServerName.Text  = m_EvvilixDBServerName;
			} 

            if (!String.IsNullOrEmpty(this.txtLogin.Text))
            {
                btnTestAdminRights.Focus();
            }
            else
            {
                this.txtLogin.Focus();
            }
        }
        
        #region Section_GUI_access

		/// <summary>
		/// Applies one command to the controls and must run on the UI thread; the worker methods
		/// reach it only through UpdateGui.
		/// </summary>
		private void ChangeGui(GuiChanges changes, object obj)
        {
            switch (changes)
            {
                case GuiChanges.SetWaitCursor:
			        this.Cursor = Cursors.WaitCursor;
                    break;

                case GuiChanges.SetArrowCursor:
			        this.Cursor = Cursors.Arrow;
                    break;

                case GuiChanges.ResetProgressBar:
                    break;

                case GuiChanges.IncreaseProgressBar:
                    break;

                case GuiChanges.SetFusionServerText:
                    break;

                case GuiChanges.SetInfoText:
                    // A non-string argument is ignored, so null leaves the label unchanged while
                    // an empty string clears it.
                    string s = obj as string; if (s == null) break;
			        this.lblInfo.Text = s;
                    break;

                case GuiChanges.SetInfoTextGreen:
                    this.lblInfo.ForeColor = Color.Green;
                    break;

                case GuiChanges.SetInfoTextRed:
                    this.lblInfo.ForeColor = Color.Red;
                    break;

                case GuiChanges.SetLoginText:
                    break;

                case GuiChanges.SetPasswordText:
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

                case GuiChanges.MaxProgressbar:
                    break;

                case GuiChanges.NextFocus:
                    if (btnNext != null)
                        btnNext.Focus();
                    break;

                case GuiChanges.FillNonGuiVars:
                    // Copies control text into plain fields on the UI thread, so the worker thread
                    // builds its request from the fields without touching the controls.
                    m_EvvilixDBServerName = cboServerName.Text ?? "";
                    m_EvvilixDBLogin = this.txtLogin.Text;
                    m_EvvilixDBPassword = this.txtPassword.Text;
                    break;
            }
        }

		private void UpdateGui(GuiChanges changes)
        {
			UpdateGui(changes, null);
		}

		/// <summary>
		/// Invoke blocks until ChangeGui finishes, so commands apply in call order, and the fields
		/// filled by FillNonGuiVars are ready before the request is built.
		/// </summary>
		private void UpdateGui(GuiChanges changes,  object obj)
        {
			if (this.InvokeRequired)
            {
				ChangeGuiCallback cb = new ChangeGuiCallback(ChangeGui);
				this.Invoke(cb, new object[] { changes, obj });
			} else
            {
				ChangeGui(changes, obj);
			}
		}

		#endregion

        #region Section_Privates

        /// <summary>
        /// Handles the Test button on a worker thread. It clears the info text and disables Next
        /// first. On success it enables Next and focuses it, otherwise it also disables Finish, and
        /// it restores the arrow cursor in both cases.
        /// </summary>
        public void _TestIfEshopCanUpgrade()
        {
            UpdateGui(GuiChanges.SetWaitCursor);

            UpdateGui(GuiChanges.SetInfoText, "");

            UpdateGui(GuiChanges.DisableNext);
            if (_TestAdminDatabase())
            {
                UpdateGui(GuiChanges.EnableNext);
                UpdateGui(GuiChanges.NextFocus);
            }
            else
            {
                UpdateGui(GuiChanges.DisableFinish);
                UpdateGui(GuiChanges.DisableNext);
            }
			UpdateGui(GuiChanges.SetArrowCursor);
        }

        /// <summary>
        /// Runs the same check for a caller outside the page's own Test button, on a new thread so
        /// the UI stays responsive while waiting for the server.
        /// </summary>
        public void Test()
        {
            System.Threading.Thread t = new System.Threading.Thread(_TestFromOutsideGui);
            t.Start();
        }

        /// <summary>
        /// Unlike the Test button path, this leaves the info text and Next untouched before testing
        /// and changes nothing on failure beyond the message the test itself shows.
        /// </summary>
        public void _TestFromOutsideGui()
        {
            UpdateGui(GuiChanges.SetWaitCursor);
            if (_TestAdminDatabase())
            {
                UpdateGui(GuiChanges.EnableNext);
                UpdateGui(GuiChanges.NextFocus);
            }
			UpdateGui(GuiChanges.SetArrowCursor);
        }

        /// <summary>
        /// Returns true only when the server answers with success set. Each failure path, including
        /// no client, no response, no body and malformed fields, sets red text with its own message
        /// and returns false.
        /// </summary>
        bool _TestAdminDatabase()
        {
            m_fDbCreationTestedSuccessfully = false;

            UpdateGui(GuiChanges.FillNonGuiVars);

            if (m_FusionClient != null)
                {
                    // Get info from Evvilix Server
                    IMessageBody pars = new MessageBody();
                    pars["dbserver"] = m_EvvilixDBServerName;
                    pars["dblogin"] = m_EvvilixDBLogin;
                    pars["dbpassword"] = m_EvvilixDBPassword;

                    // Blocks this worker thread until the reply arrives or the call gives up; a
                    // null reply is reported as a lost connection.
                    IMessage response = m_FusionClient.SendRequestMessage(pars, "Fusion.System", "TestDbAdminConnection", 30000);

                    if (response != null)
                    {
                        if (response.Body != null)
                        {
                            try
                            {
                                // Both values are cast before success is checked, so a wrong type
                                // in either field lands in the catch and is reported as a
                                // parameter error.
                                bool success = (bool)response.Body["success"];
                                string error = (string)response.Body["error"];

                                if (success)
                                {
                                    UpdateGui(GuiChanges.SetInfoTextGreen);
                                    UpdateGui(GuiChanges.SetInfoText, "Connection to the database from Evvilix Application Server was successful. The user has sufficent privileges.\n\nClick the Next button to proceed.");

                                    // Set only here, so Next becomes enabled again in
                                    // InitializeComponents after the page reloads only if this
                                    // path was reached.
                                    m_fDbCreationTestedSuccessfully = true;

                                    return true;
                                } else
                                {
                                    UpdateGui(GuiChanges.SetInfoTextRed);
                                    UpdateGui(GuiChanges.SetInfoText, "Connection to the database from Evvilix Application Server failed:\n\n" + error);

                                    return false;
                                }
                            }
                            catch
                            {
                                UpdateGui(GuiChanges.SetInfoTextRed);
                                UpdateGui(GuiChanges.SetInfoText, "Error in communication with Evvilix Application Server. Error in parameters.");

                                return false;
                            }
                        } else
                        {
                            UpdateGui(GuiChanges.SetInfoTextRed);
                            UpdateGui(GuiChanges.SetInfoText, "Error in communication with Evvilix Application Server. No body in answer. Please restart the Wizard.");

                            return false;
                        }

                    } else {
                        UpdateGui(GuiChanges.SetInfoTextRed);
                        UpdateGui(GuiChanges.SetInfoText, "Lost connection to Evvilix Application Server. Please restart the Wizard.");

                        return false;
                    }
                } else {
                    UpdateGui(GuiChanges.SetInfoTextRed);
                    UpdateGui(GuiChanges.SetInfoText, "Error: Not a valid connection to Evvilix Application Server. Please restart the Wizard.");

                    return false;
                }
            }

        #endregion

        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region GUI_EventHandlers
        // The user clicked the Test button
		private void btnTestAdminRights_Click(object sender, System.EventArgs e)
		{
            // Runs the test on a separate thread because the request waits on the server;
            // UpdateGui carries the results back to the UI thread.
            System.Threading.Thread t = new System.Threading.Thread(_TestIfEshopCanUpgrade);
            t.Start();
		}

		private void txtStep4DBLogin_TextChanged(object sender, System.EventArgs e)
		{
			// The user changed information for the connection to DB, force retest
			btnNext.Enabled = false;	// Set dynamically enabled
			btnFinish.Enabled = false;	// Set dynamically enabled
			// Clearing the flag makes InitializeComponents keep Next disabled until a new
			// successful test.
			m_fDbCreationTestedSuccessfully = false;
		}
        #endregion

        #region Windows_Form_Designer_generated_code

        /// <summary>
        /// Builds the inputs, the Test button and the info label. All three inputs share one change
        /// handler, and the combo box uses it for both selection and text changes, so picking a
        /// listed server also forces a retest.
        /// </summary>
        private void InitializeComponent()
        {
            this.lblInfo = new System.Windows.Forms.Label();
            this.btnTestAdminRights = new System.Windows.Forms.Button();
            this.cboServerName = new System.Windows.Forms.ComboBox();
            this.txtPassword = new System.Windows.Forms.TextBox();
            this.lblStep4DBPassword = new System.Windows.Forms.Label();
            this.txtLogin = new System.Windows.Forms.TextBox();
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
            // cboServerName
            // 
            this.cboServerName.Enabled = true;
            this.cboServerName.Location = new System.Drawing.Point(130, 16);
            this.cboServerName.Name = "cboServerName";
            this.cboServerName.Size = new System.Drawing.Size(320, 21);
            this.cboServerName.TabIndex = 39;
            this.cboServerName.SelectedIndexChanged += new System.EventHandler(this.txtStep4DBLogin_TextChanged);
            this.cboServerName.TextChanged += new System.EventHandler(this.txtStep4DBLogin_TextChanged);
            // 
            // txtPassword
            // 
            this.txtPassword.Location = new System.Drawing.Point(130, 64);
            this.txtPassword.Name = "txtPassword";
            this.txtPassword.PasswordChar = '*';
            this.txtPassword.Size = new System.Drawing.Size(320, 20);
            this.txtPassword.TabIndex = 41;
            this.txtPassword.TextChanged += new System.EventHandler(this.txtStep4DBLogin_TextChanged);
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
            // txtLogin
            // 
            this.txtLogin.Location = new System.Drawing.Point(130, 40);
            this.txtLogin.Name = "txtLogin";
            this.txtLogin.Size = new System.Drawing.Size(320, 20);
            this.txtLogin.TabIndex = 40;
            this.txtLogin.TextChanged += new System.EventHandler(this.txtStep4DBLogin_TextChanged);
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
            // NewDatabaseLogin
            // 
            this.Controls.Add(this.lblInfo);
            this.Controls.Add(this.btnTestAdminRights);
            this.Controls.Add(this.cboServerName);
            this.Controls.Add(this.txtPassword);
            this.Controls.Add(this.lblStep4DBPassword);
            this.Controls.Add(this.txtLogin);
            this.Controls.Add(this.lblStep4DBLogin);
            this.Controls.Add(this.lblStep4DBServerName);
            this.Name = "NewDatabaseLogin";
            this.Size = new System.Drawing.Size(484, 240);
            this.ResumeLayout(false);
            this.PerformLayout();

        }
        #endregion
    }
}
