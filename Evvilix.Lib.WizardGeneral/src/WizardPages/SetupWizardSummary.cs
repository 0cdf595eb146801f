/*
 * Shows a summary of the settings a setup wizard collected and, when Finish is clicked, creates
 * the eShop on a worker thread. The host wizard must first assign the connection client through
 * ObjectData, the navigation buttons, and the settings properties, and then call
 * InitializeComponents. The worker, SubTask, opens SetupReport.txt under the installation path and
 * calls _InstallEShop. _InstallEShop asks the application server to create the shop, sets up an
 * IIS site, virtual directory and application pool, downloads the web files into the web folder,
 * and writes a connection config. All screen changes from the worker pass through UpdateGui to
 * ChangeGui on the UI thread. After a successful run, m_fInstalled turns the Finish button into
 * Close.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Text;
using System.Windows.Forms;
using System.Net;
using System.IO;
using Install.CustomActions;
using Evvilix.Sys.Lib.Utils;
using Evvilix.Sys.Lib;
using Evvilix.Sys.Lib.Messaging;
using Evvilix.Sys.Lib.Xml;
using MessageBody=Evvilix.Sys.Lib.Messaging.MessageBody;

namespace Evvilix.Lib.WizardGeneral.WizardPages
{
	public class SetupWizardSummary : System.Windows.Forms.UserControl, IWizardPage, ILogControl
	{
		/// <summary>
		/// Prefix of every application pool name that _InstallEShop builds after a site or virtual
		/// directory is created.
		/// </summary>
		public const string ApplicationPoolId = "Evvilix 4.0 CLR";
		
		
		/// <summary>
		/// Has the same signature as ChangeGui, so UpdateGui can hand ChangeGui to Control.Invoke.
		/// </summary>
		private delegate void ChangeGuiCallback(GuiChanges changes, object obj);
        /// <summary>
        /// These are the wizard host's shared navigation buttons, assigned through the Next,
        /// Finish, Back and Cancel properties. The page only enables them, disables them, relabels
        /// them and focuses them.
        /// </summary>
        private Button btnBack;
        private Button btnCancel;
        private Button btnFinish;
        private Button btnNext;
        private bool fBusiness;
        private Label lblInfo;
        private Label lblSummary;
        private LinkLabel lnkStep5Url;
        private bool m_CreateVirtualDir;
        /// <summary>
        /// Assigned through ObjectData. Both server requests go through this client, and the server
        /// name is read from its config for the summary and for the written connection config.
        /// </summary>
        private FusionConnectionClient m_FusionClient;
        private string m_URL;
        private string m_VirtualDir;
        /// <summary>
        /// SubTask sets this to true only after _InstallEShop succeeds. From then on, Finish closes
        /// the form and _InstallEShop returns at once.
        /// </summary>
        private bool m_fInstalled;
        private string m_host;
        private ProgressBar prgStep5;

        // Required designer variable.
        private readonly System.ComponentModel.Container components;
		/// <summary>
		/// Captions put on the host's Finish button: Close after success, Retry after a failed
		/// install.
		/// </summary>
		private string TXT_CLOSE = "Close";
		private string TXT_RETRY = "Retry";
		private string TXT_DESCRIPTION = "You have successfully specified all the information required to create a new eShop. Review the information below and click the Finish button to create the new eShop.";
		private string TXT_HEADER = "Creating the new eShop";
		private string m_strBusinessDBLogin = "";
		private string m_strBusinessDBName = "";
		private string m_strBusinessDBPassword = "";
		private string m_strBusinessDBServerName = "";
		private string m_strGlobalCompanyName = "";
		private string m_strGlobalDBLogin = "";
		private string m_strGlobalDBName = "";
		private string m_strGlobalDBPassword = "";
		private string m_strGlobalDBServerName = "";
		private string m_strGlobalLogin = "";
		private string m_strGlobalPassword = "";
		private string m_strGlobalServerName = "";
		private string m_strInstallationPath = "";
		private string m_strEvvilixDBLogin = "";
		private string m_strEvvilixDBPassword = "";
		private string m_strEvvilixDBServerName = "";

		public SetupWizardSummary()
		{
			//
			// Required for Windows Form Designer support
			//
			InitializeComponent();

		}

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if( disposing && components != null )
			{
				components.Dispose();
			}
			
			base.Dispose(disposing);
		}

		#region Component Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
            this.prgStep5 = new System.Windows.Forms.ProgressBar();
            this.lblSummary = new System.Windows.Forms.Label();
            this.lnkStep5Url = new System.Windows.Forms.LinkLabel();
            this.lblInfo = new System.Windows.Forms.Label();
            this.SuspendLayout();
            // 
            // prgStep5
            // 
            this.prgStep5.Location = new System.Drawing.Point(5, 172);
            this.prgStep5.Name = "prgStep5";
            this.prgStep5.Size = new System.Drawing.Size(432, 16);
            this.prgStep5.TabIndex = 41;
            // 
            // lblSummary
            // 
            this.lblSummary.Location = new System.Drawing.Point(5, 13);
            this.lblSummary.Name = "lblSummary";
            this.lblSummary.Size = new System.Drawing.Size(432, 156);
            this.lblSummary.TabIndex = 40;
            this.lblSummary.Text = "Urls are shown here....";
            // 
            // lnkStep5Url
            // 
            this.lnkStep5Url.Location = new System.Drawing.Point(4, 219);
            this.lnkStep5Url.Name = "lnkStep5Url";
            this.lnkStep5Url.Size = new System.Drawing.Size(432, 16);
            this.lnkStep5Url.TabIndex = 39;
            this.lnkStep5Url.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.lnkStep5Url_LinkClicked);
            // 
            // lblInfo
            // 
            this.lblInfo.Location = new System.Drawing.Point(4, 191);
            this.lblInfo.Name = "lblInfo";
            this.lblInfo.Size = new System.Drawing.Size(473, 30);
            this.lblInfo.TabIndex = 38;
            // 
            // SetupWizardSummary
            // 
            this.Controls.Add(this.prgStep5);
            this.Controls.Add(this.lblSummary);
            this.Controls.Add(this.lnkStep5Url);
            this.Controls.Add(this.lblInfo);
            this.Name = "SetupWizardSummary";
            this.Size = new System.Drawing.Size(480, 240);
            this.ResumeLayout(false);

		}
		#endregion

		/// <summary>
		/// Later paths are built by plain concatenation, such as the path plus "log\\", so the
		/// setter ensures a trailing separator. "C:\Webs" becomes "C:\Webs\", and "C:/Webs/" is
		/// kept as it is. The value must be non-null and non-empty, because its last character is
		/// read.
		/// </summary>
		public string InstallationPath
		{
			get
			{
				return this.m_strInstallationPath;
			}
			set
			{
				this.m_strInstallationPath = value;
				if (((this.m_strInstallationPath[this.m_strInstallationPath.Length - 1] != '/') && (this.m_strInstallationPath[this.m_strInstallationPath.Length - 1] != '\\')))
				{
					this.m_strInstallationPath = (this.m_strInstallationPath + "\\");
				}
			}
		}
		public bool BusinessChosen
		{
			get
			{
				return this.fBusiness;
			}
			set
			{
				this.fBusiness = value;
			}
		}
		public string BusinessDBName
		{
			get
			{
				return this.m_strBusinessDBName;
			}
			set
			{
				this.m_strBusinessDBName = value;
			}
		}
		public string BusinessDBServerName
		{
			get
			{
				return this.m_strBusinessDBServerName;
			}
			set
			{
				this.m_strBusinessDBServerName = value;
			}
		}
		public string BusinessDBLogin
		{
			get
			{
				return this.m_strBusinessDBLogin;
			}
			set
			{
				this.m_strBusinessDBLogin = value;
			}
		}
		public string BusinessDBPassword
		{
			get
			{
				return this.m_strBusinessDBPassword;
			}
			set
			{
				this.m_strBusinessDBPassword = value;
			}
		}
		public string GlobalDBName
		{
			get
			{
				return this.m_strGlobalDBName;
			}
			set
			{
				this.m_strGlobalDBName = value;
			}
		}
		public string GlobalDBServerName
		{
			get
			{
				return this.m_strGlobalDBServerName;
			}
			set
			{
				this.m_strGlobalDBServerName = value;
			}
		}
		public string GlobalDBLogin
		{
			get
			{
				return this.m_strGlobalDBLogin;
			}
			set
			{
				this.m_strGlobalDBLogin = value;
			}
		}
		public string GlobalDBPassword
		{
			get
			{
				return this.m_strGlobalDBPassword;
			}
			set
			{
				this.m_strGlobalDBPassword = value;
			}
		}
		public string GlobalCompanyName
		{
			get
			{
				return this.m_strGlobalCompanyName;
			}
			set
			{
				this.m_strGlobalCompanyName = value;
			}
		}
		public string GlobalServerName
		{
			get
			{
				return this.m_strGlobalServerName;
			}
			set
			{
				this.m_strGlobalServerName = value;
			}
		}
		public string GlobalLogin
		{
			get
			{
				return this.m_strGlobalLogin;
			}
			set
			{
				this.m_strGlobalLogin = value;
			}
		}
		public string GlobalPassword
		{
			get
			{
				return this.m_strGlobalPassword;
			}
			set
			{
				this.m_strGlobalPassword = value;
			}
		}
		public string EvvilixDBServerName
		{
			get
			{
				return this.m_strEvvilixDBServerName;
			}
			set
			{
				this.m_strEvvilixDBServerName = value;
			}
		}
		public string EvvilixDBLogin
		{
			get
			{
				return this.m_strEvvilixDBLogin;
			}
			set
			{
				this.m_strEvvilixDBLogin = value;
			}
		}
		public string EvvilixDBPassword
		{
			get
			{
				return this.m_strEvvilixDBPassword;
			}
			set
			{
				this.m_strEvvilixDBPassword = value;
			}
		}
		public string URL
		{
			get
			{
				return m_URL;
			}
			set
			{
				m_URL = value;
			}
		}
		public string HostHeader
		{
			get { return m_host; }
			set { m_host = value; }
		}
		public string VirtualDir
		{
			get { return m_VirtualDir; }
			set { m_VirtualDir = value; }
		}
		/// <summary>
		/// When true, _InstallEShop creates a new IIS site on port 80, named after HostHeader and
		/// bound to it.
		/// </summary>
		public bool CreateHost { get; set; }
		/// <summary>
		/// When true, and VirtualDir is non-empty after trimming '/', _InstallEShop creates a
		/// virtual directory that points at the DefaultWeb folder under the installation path.
		/// </summary>
		public bool CreateVirtalDir
		{
			get { return m_CreateVirtualDir; }
			set { m_CreateVirtualDir = value; }
		}


		#region IWizardPage Members
		public string Header
		{
			get{return TXT_HEADER;}
			set{TXT_HEADER = value;}
		}
		public string Description
		{
			get{return TXT_DESCRIPTION;}
			set{TXT_DESCRIPTION = value;}
		}
		/// <summary>
		/// Any value that is not a FusionConnectionClient is stored as null. _InstallEShop then
		/// stops with the "Not a valid connection" message.
		/// </summary>
		public object ObjectData
		{
			get
			{
				return this.m_FusionClient;
			}
			set
			{
				this.m_FusionClient = value as FusionConnectionClient;
			}
		}
		public Button Next
		{
			get
			{
				return this.btnNext;
			}
			set
			{
				this.btnNext = value;
			}
		}
		public Button Finish
		{
			get
			{
				return this.btnFinish;
			}
			set
			{
				this.btnFinish = value;
			}
		}
		public Button Back
		{
			get
			{
				return this.btnBack;
			}
			set
			{
				this.btnBack = value;
			}
		}
		public Button Cancel
		{
			get
			{
				return this.btnCancel;
			}
			set
			{
				this.btnCancel = value;
			}
		}
		#endregion

		/// <summary>
		/// Called by the host when the page is shown. The Next, Finish and Back buttons must
		/// already be assigned, because they are used here without null checks. The summary is
		/// rebuilt from scratch each time. The progress bar is reset only while nothing is
		/// installed, so a finished install keeps its full bar.
		/// </summary>
		public void InitializeComponents()
		{
			this.btnNext.Enabled = false;
			this.btnFinish.Enabled = true;
			// Shown again on Back/Next: drop the earlier subscription so one click runs Finish once.
			btnFinish.Click -= btnFinish_Click;
			this.btnFinish.Click+=new EventHandler(btnFinish_Click);
			this.btnBack.Enabled = true;

			if(this.m_fInstalled==false)
			{
				prgStep5.Value = 0;
			}
			lblSummary.Text = "Summary:\n";

            if (this.m_FusionClient != null)
            {
                lblSummary.Text += "Evvilix Application Server: " + this.m_FusionClient.m_fusionConnectionConfig.FusionServer;
            }
            else
            {
                lblSummary.Text += "Evvilix Application Server: none";
            }

            lblSummary.Text += "\nStore Name: " + EvvilixStoreName;
			
			// The database shown follows the same business/global choice that _InstallEShop uses
			// to pick the connection it sends to the server.
			if(fBusiness)
			{
				lblSummary.Text += "\nGalbemex System: Business";
				lblSummary.Text += "\nGalbemex Business database: " + m_strBusinessDBServerName + " (" + m_strBusinessDBName + ")";
			}
			else
			{
				lblSummary.Text += "\nGalbemex System: Global";
				lblSummary.Text += "\nGlobal Client: " + m_strGlobalCompanyName;
				lblSummary.Text += "\nGlobal Database: " + m_strGlobalDBName;
			}
			lblSummary.Text += "\nURL: " + m_URL;
			lblSummary.Text += "\nWeb file path: " + m_strInstallationPath;
			lblSummary.Text += "\neShop database server: " + m_strEvvilixDBServerName;
			lblSummary.Text += "\n\nClick Finish to create this eShop";
			lblInfo.Text = "";

            // set initial focus for button
            this.btnFinish.Focus();
		}
		/// <summary>
		/// The link holds the shop URL after a success or the report path after a failure. Either
		/// one is opened with the shell after the admin password is copied. A failure in the
		/// clipboard call or the launch shows the warning instead.
		/// </summary>
		private void lnkStep5Url_LinkClicked(object sender, System.Windows.Forms.LinkLabelLinkClickedEventArgs e)
		{
			try
			{
				Clipboard.SetText(EvvilixAdminPassword);
				System.Diagnostics.Process.Start(lnkStep5Url.Text);
				MessageBox.Show(this, "The administrator password was copied to your clipboard.");
			}
			catch
			{
				MessageBox.Show(this, "Error opening, please do it manually", "Warning", MessageBoxButtons.OK, MessageBoxIcon.Warning);
			}
		}

		/// <summary>
		/// Back and Finish are disabled first, so that a second click cannot start another worker
		/// while one is running. When the install is done and the sender sits directly on a Form,
		/// the form closes with OK. Otherwise a worker starts, and after a finished install
		/// _InstallEShop returns true at once.
		/// </summary>
		private void btnFinish_Click(object sender, System.EventArgs e)
		{
			this.btnBack.Enabled = false;
			this.btnFinish.Enabled = false;
			
			if(this.m_fInstalled==true)
			{
				Button btnClicked = sender as Button;

				if((btnClicked != null) && (btnClicked.Parent as System.Windows.Forms.Form != null))
				{
					Form frmParent = btnClicked.Parent as System.Windows.Forms.Form;
					frmParent.DialogResult = DialogResult.OK;
					frmParent.Close();
					return;
				}
			}

			// The install runs off the UI thread so the page keeps repainting. Every control
			// change the worker makes goes through UpdateGui.
			System.Threading.Thread thrInstallThread;
			thrInstallThread = new System.Threading.Thread(new System.Threading.ThreadStart(SubTask));
			thrInstallThread.Start();
		}
		/// <summary>
		/// Commands that ChangeGui applies on the UI thread. A value that has no case in ChangeGui
		/// has no effect.
		/// </summary>
		private enum GuiChanges
		{
			SetWaitCursor, SetArrowCursor, ResetProgressBar, IncreaseProgressBar,
			SetFusionServerText, SetInfoText, SetInfoTextRed, SetInfoTextGreen, SetLoginText, SetPasswordText,
			EnableNext, DisableFinish, DisableNext, MaxProgressbar, SetSummaryText, DisableBack, SetFinishButtonText,
			DisableCancel, SetLinkText, FinishFocus, SetSummaryTextRed, FillNonGuiVars, EnableFinish, EnableRetry, EnableBack,
			SetInfoTextNormal
		}
		// hide the update of the GUI from the actual install code
		private void UpdateGui(GuiChanges changes, object obj = null, bool invokeRequired = false)
		{
			// Control.Invoke blocks until the UI thread has run ChangeGui, so the worker's updates
			// appear in the order it issued them. Passing invokeRequired as true forces Invoke
			// even on the UI thread, where it runs synchronously.
			if(InvokeRequired | invokeRequired)
			{
				ChangeGuiCallback cc = ChangeGui;
				this.Invoke(cc, new object[]{changes, obj});
			}
			else
			{
				ChangeGui(changes, obj);
			}
		}

		/// <summary>
		/// Host buttons are null-checked because the host may not have assigned every one. The text
		/// cases accept only a string obj; anything else leaves the text unchanged.
		/// </summary>
		private void ChangeGui(GuiChanges changes, object obj)
		{
			string sz = null;
			switch (changes)
			{
				case GuiChanges.SetWaitCursor:
					this.Cursor = Cursors.WaitCursor;
					break;
				case GuiChanges.SetArrowCursor:
					this.Cursor = Cursors.Arrow;
					break;
				case GuiChanges.ResetProgressBar:
					prgStep5.Value = 0;
					// The bar runs from 0 to 11. A full successful run performs nine
					// IncreaseProgressBar steps in _InstallEShop, and MaxProgressbar then fills
					// the remaining two.
					prgStep5.Maximum = 11;
					prgStep5.Minimum = 0;
					prgStep5.Step = 1;
					Refresh();
					break;
				case GuiChanges.IncreaseProgressBar:
					prgStep5.PerformStep();
					break;
				case GuiChanges.SetInfoText:
					sz = obj as string;
					if (sz != null)
						lblInfo.Text = sz;
					break;
				case GuiChanges.SetInfoTextGreen:
					lblInfo.ForeColor = System.Drawing.Color.Green;
					break;
				case GuiChanges.SetInfoTextRed:
					lblInfo.ForeColor = System.Drawing.Color.Red;
					break;
				case GuiChanges.SetInfoTextNormal:
					lblInfo.ForeColor = System.Drawing.Color.Black;
					break;
				case GuiChanges.EnableNext:
					if (btnNext != null)
						btnNext.Enabled = true;
					break;
				case GuiChanges.DisableFinish:
					if (btnFinish != null)
						btnFinish.Enabled = false;
					break;
				case GuiChanges.EnableFinish:
					if (btnFinish != null)
						btnFinish.Enabled = true;
					break;
				// Has the same effect as EnableFinish. The Retry caption is set separately through
				// SetFinishButtonText.
				case GuiChanges.EnableRetry:
					if (btnFinish != null)
						btnFinish.Enabled = true;
					break;
				case GuiChanges.DisableNext:
					if (btnNext != null)
						btnNext.Enabled = false;
					break;
				case GuiChanges.MaxProgressbar:
					prgStep5.Value = prgStep5.Maximum;
					break;
				case GuiChanges.SetSummaryText:
					sz = obj as string;
					if (sz != null)
						lblSummary.Text = sz;
					break;
				case GuiChanges.DisableBack:
					if (btnBack != null)
						btnBack.Enabled = false;
					break;
				case GuiChanges.EnableBack:
					if (btnBack != null)
						btnBack.Enabled = true;
					break;
				case GuiChanges.SetFinishButtonText:
					sz = obj as string;
					if (sz != null && btnFinish != null)
						btnFinish.Text = sz;
					break;
				case GuiChanges.DisableCancel:
					if (btnCancel != null)
						btnCancel.Enabled = false;
					break;
				case GuiChanges.SetLinkText:
					sz = obj as string;
					if (sz != null)
						lnkStep5Url.Text = sz;
					break;
				case GuiChanges.FinishFocus:
					if (btnFinish != null)
						btnFinish.Focus();
					break;
				case GuiChanges.SetSummaryTextRed:
					lblSummary.ForeColor = Color.Red;
					break;
			}
		}

		/// <summary>
		/// Lets other code write status lines to the info label from any thread, because it always
		/// marshals through Invoke. string.Format runs only when args are given, so a plain message
		/// that contains braces is shown unchanged instead of throwing.
		/// </summary>
		public void Log(string format, params object[] args)
		{
			if (args == null || args.Length == 0)
				UpdateGui(GuiChanges.SetInfoText, format, true);
			else
				UpdateGui(GuiChanges.SetInfoText, string.Format(format, args), true);
		}

		/// <summary>
		/// Runs on the worker thread started by btnFinish_Click. It turns the result of
		/// _InstallEShop into the final button states, link text and report footer.
		/// </summary>
		private void SubTask()
		{
			try
			{
				UpdateGui(GuiChanges.SetWaitCursor);
				UpdateGui(GuiChanges.SetInfoText, "Checking... Please wait");

                Directory.CreateDirectory(this.m_strInstallationPath + "log\\");
                // The old report is deleted first; File.Delete does not fail when the file is
                // missing. Without the delete, OpenOrCreate would write over the start of an
                // older, longer report and leave its tail in place.
                File.Delete(this.m_strInstallationPath + "log\\SetupReport.txt");

                using (FileStream fs = new FileStream(this.m_strInstallationPath + "log\\SetupReport.txt", FileMode.OpenOrCreate))
                {
                    using (TextWriter ts = new StreamWriter(fs))
                    {
                        if (_InstallEShop(ts) == true)
                        {

                            m_fInstalled = true;
                            // The next SetSummaryText call replaces this empty text with the
                            // reboot note.
                            UpdateGui(GuiChanges.SetSummaryText,"");
                            UpdateGui(GuiChanges.DisableNext);
                            UpdateGui(GuiChanges.DisableBack);
                            UpdateGui(GuiChanges.EnableFinish);
                            UpdateGui(GuiChanges.SetFinishButtonText, TXT_CLOSE);
                            UpdateGui(GuiChanges.DisableCancel);
                            UpdateGui(GuiChanges.SetSummaryText, "\n\nNOTE: If the site is not working you need to reboot the computer. (This is because the IIS need to reload some of the copied dll's)");
                            m_URL = m_URL.Replace("<this machine>", Dns.GetHostName());
                            if (!m_URL.StartsWith("http://", StringComparison.InvariantCultureIgnoreCase))
                                m_URL = "http://" + m_URL;
                            UpdateGui(GuiChanges.SetLinkText, m_URL);
                           UpdateGui(GuiChanges.FinishFocus);
                            UpdateGui(GuiChanges.MaxProgressbar);
                            UpdateGui(GuiChanges.SetInfoTextGreen);
                            UpdateGui(GuiChanges.SetInfoText, "The eShop was created successfully. Click the link below to launch the eShop.\n" +
                                "Login with user 'Administrator' and password '" + EvvilixAdminPassword + "' to administer the eShop.");
                            ts.WriteLine("\n\n" + DateTime.Now.ToShortDateString() + " - " + DateTime.Now.ToLongTimeString() + " : Install Client and Server completed successfully");
                        }
                        else
                        {
                            // m_fInstalled stays false, so clicking Retry starts a new worker and
                            // a new install attempt. Back is enabled so settings can be changed,
                            // and the link opens the report.
                            UpdateGui(GuiChanges.SetFinishButtonText, TXT_RETRY);
                            UpdateGui(GuiChanges.EnableFinish);
                            UpdateGui(GuiChanges.EnableBack);
                            UpdateGui(GuiChanges.DisableNext);
                            ts.WriteLine("\n\n" + DateTime.Now.ToShortDateString() + " - " + DateTime.Now.ToLongTimeString() + " : Install failed!");

                            UpdateGui(GuiChanges.MaxProgressbar);
                            UpdateGui(GuiChanges.SetLinkText, m_strInstallationPath + "log\\SetupReport.txt");
                        }
                        ts.Flush();
                        ts.Close();
                        fs.Close();
                    }
                }

                UpdateGui(GuiChanges.SetArrowCursor);
            }
            catch (System.Exception exp)
            {
                // Exceptions from preparing the report or from the install bookkeeping end here.
                // The buttons stay as btnFinish_Click left them, with Back and Finish disabled.
                UpdateGui(GuiChanges.SetInfoTextRed);
	            UpdateGui(GuiChanges.SetInfoText, "Unexpected error: " + exp.Message);
			}
		}

		/// <summary>
		/// Returns true only when the server created the shop, the web files were fetched, and the
		/// IIS setup produced a site or directory. Along the way it sends the create request,
		/// configures IIS, copies the returned files into the web folder and saves the connection
		/// config. Each failure path sets the info text itself before returning false.
		/// </summary>
		private bool _InstallEShop(TextWriter ts)
		{
			if (m_fInstalled == true)
			{
				return true;
			}

			try
			{
				UpdateGui(GuiChanges.SetInfoTextNormal);
				UpdateGui(GuiChanges.SetInfoText, "Installing, please wait."); 

				UpdateGui(GuiChanges.ResetProgressBar);
// Start 
				string globalServerName = m_strGlobalServerName;
				string globalUserId = m_strGlobalLogin;
				string globalPassword = m_strGlobalPassword;
				string globalCompany = m_strGlobalCompanyName;
				string dbconnectionServerName;
				string dbconnectionName;
				string dbconnectionLogin;
				string dbconnectionPassword;

				// A business install sends the business database connection, and a global install
				// sends the global one. The global server, login and company are sent in both
				// cases.
				if(fBusiness)
				{
					dbconnectionServerName = m_strBusinessDBServerName;
					dbconnectionName = m_strBusinessDBName;
					dbconnectionLogin = m_strBusinessDBLogin;
					dbconnectionPassword = m_strBusinessDBPassword;
				}
				else
				{
					dbconnectionServerName = m_strGlobalDBServerName;
					dbconnectionName = m_strGlobalDBName;
					dbconnectionLogin = m_strGlobalDBLogin;
					dbconnectionPassword = m_strGlobalDBPassword;
				}
				string evvilixDatabaseServer = m_strEvvilixDBServerName;
				string evvilixDatabaseLogin = m_strEvvilixDBLogin;
				string evvilixDatabasePassword = m_strEvvilixDBPassword;
				string url = URL;
				bool businessSystemChosen = fBusiness;

				// Without a connection client nothing can be sent, so the method stops before
				// building the request.
				if(m_FusionClient==null)
				{
					UpdateGui(GuiChanges.SetInfoTextRed);
					UpdateGui(GuiChanges.SetInfoText, "Error: Not a valid connection to Evvilix Application Server. Please restart the Wizard.");
					return false;
				}
				MessageBody body = new MessageBody();

				body["globalserver"] = globalServerName;
				body["globalcompany"] = globalCompany;
				body["globallogin"] = globalUserId;
				body["globalpassword"] = globalPassword;
				body["dbconnectionserver"] = dbconnectionServerName;
				body["dbconnectionname"]= dbconnectionName;
				body["dbconnectionlogin"] = dbconnectionLogin;
				body["dbconnectionpassword"] = dbconnectionPassword;
				body["zpiderdbserver"] = evvilixDatabaseServer;
				body["zpiderdblogin"] = evvilixDatabaseLogin;
				body["zpiderdbpassword"] = evvilixDatabasePassword;
				body["url"] = url;
				// The server receives the choice as the text "Business" or "Global".
				body["erp"]=businessSystemChosen==true?"Business":"Global";
				// ?? skips only nulls. The company name starts out as "", so it wins unless the
				// host set it to null; only then does the store name, and after it the database
				// name, take its place.
				body["fullname"]=globalCompany??EvvilixStoreName??dbconnectionName;
				body["email"]=EvvilixAdminEmail;
                body["storeemail"] = EvvilixStoreEmail;
                body["storename"] = EvvilixStoreName;
                body["adminpassword"] = EvvilixAdminPassword;

				UpdateGui(GuiChanges.IncreaseProgressBar);
				UpdateGui(GuiChanges.SetInfoText, "Creating eShop on Evvilix Application Server...");
                ts.WriteLine(DateTime.Now.ToShortDateString() + " - " + DateTime.Now.ToLongTimeString() + " : Starting install on Evvilix Application Server");
				// The method waits for the reply here. A null reply is handled after the if-block
				// below as a lost connection.
				IMessage message = m_FusionClient.SendRequestMessage(body, "eShop.System", "CreateeShop", 360000);

				UpdateGui(GuiChanges.IncreaseProgressBar);

				if(message != null)
				{
					// A nonzero error code is checked before the body, because an error reply may
					// still carry a body with the rollback status.
					if(message.Head.ErrorCode!=0)
					{
						UpdateGui(GuiChanges.SetInfoTextRed);
						string strInfoData = "Error received from Evvilix Application Server: (" + message.Head.ErrorCode + ") " + message.Head.ErrorMessage;
						if(message.Body!=null)
						{
							// Only the exact string "complete" counts as a finished rollback. A
							// missing or different value is reported as a failed rollback.
							object rollback = message.Body["rollback"];
							if(rollback != null && rollback as string == "complete")
							{
								strInfoData += " Rollback completed successfully.";
							}
							else
							{
								strInfoData += " Rollback failed.";
							}
						}
						UpdateGui(GuiChanges.SetInfoText, strInfoData);
						return false;
					}

					if(message.Body==null)
					{
						UpdateGui(GuiChanges.SetInfoTextRed);
						UpdateGui(GuiChanges.SetInfoText, "Error in communication with Evvilix Application Server. No body in answer.");
						return false;
					}
					try
					{
						string installsuccess = message.Body["installsuccess"] as string;

						// These are direct casts, so a value that is present but not a string
						// throws. That exception lands in the catch below that reports "Error in
						// parameters".
						string userid = (string)message.Body["userid"];
						string password = (string)message.Body["password"];
						string client = (string)message.Body["client"];
						string repository = (string)message.Body["repository"];
						// Anything other than the exact string "true", including a missing key,
						// counts as a failed create on the server.
						if(installsuccess==null ||installsuccess!="true")
						{
							UpdateGui(GuiChanges.SetInfoTextRed);
							StringBuilder sbInfoData = new StringBuilder();
							sbInfoData.Append("Create eShop failed on Application Server. Installation aborted.");
							object rollback = message.Body["rollback"];
							if(rollback != null && rollback as string == "complete")
							{
								sbInfoData.Append(" Rollback completed successfully.");
							}
							else
							{
								sbInfoData.Append(" Rollback failed.");
							}
							UpdateGui(GuiChanges.SetInfoText, sbInfoData.ToString());
							return false;
						}
						ts.WriteLine(DateTime.Now.ToShortDateString() + " - " + DateTime.Now.ToLongTimeString() + " : Install on server completed successfully.");


						string strInstallationPath = m_strInstallationPath;
						string serverPath = FileUtil.JoinPath(m_strInstallationPath, "DefaultWeb");
						bool fIisConfigSuccess = false;
						string strErrorMessage = null;
						string strDefaultWebPath = null;
						UpdateGui(GuiChanges.IncreaseProgressBar);

						WebServerTools webServerTools = new WebServerTools(this);
						int iDefaultWebSite = webServerTools.GetDefaultWebSite();

						try
						{
							WebServerTools.WebApplicationEntry webApp = null;

							// The new site is bound by host header on port 80, with the
							// installation path as its root.
							if (this.CreateHost)
							{
								ts.WriteLine("Creating host " + this.m_host);
								{
									webApp = webServerTools.CreateWebSite(this.m_host, this.m_strInstallationPath, 80,
										new string[] { this.m_host }, null);	
								}
							}

							if (this.m_CreateVirtualDir)
							{
								// A null, empty or slash-only name skips creating the directory.
								// For example, "/shop/" trims to "shop" and is created.
								if (!string.IsNullOrEmpty(VirtualDir?.Trim('/')))
								{
									ts.WriteLine("Creating virtual dir " + m_host + "/" + this.VirtualDir);
									// The site comes from the new site if one was just created,
									// then the host header if any, then the default web site id. A
									// virtual directory is therefore placed under the new host
									// when CreateHost is set.
									string siteId = webApp?.SiteId ?? (string.IsNullOrEmpty(this.m_host) ? null : this.m_host) ?? iDefaultWebSite.ToString();
									webApp = webServerTools.CreateVirtualDirectory(siteId, this.VirtualDir, serverPath);
								}
							}
							// A null webApp means neither a site nor a directory was created.
							// fIisConfigSuccess then stays false, and the method later ends in the
							// IIS-failure branch.
							if (webApp != null)
							{
								fIisConfigSuccess = true;
								strDefaultWebPath = webApp.PhysicalPath;
								// Each site or directory gets its own pool name. For a web named
								// "Shop" on site "3" the name is "Evvilix 4.0 CLR Shop 3".
								var appPool = $"{ApplicationPoolId} {webApp.Name} {webApp.SiteId}";
								UpdateGui(GuiChanges.SetInfoText, "Creating application pool " + appPool);
								ts.WriteLine("Create or update the application pool: " + appPool);
								// The pool is assigned only when creating it reports true.
								// Otherwise the site keeps whatever pool it already had.
								if(webServerTools.CreateApplicationPool(appPool))
								{
									ts.WriteLine("Application pool created successfuly");
									webServerTools.AssignApplicationPoolToSite(appPool, webApp.SiteId, webApp.Name);
								}

								UpdateGui(GuiChanges.SetInfoText, "Setting directory access rights...");
								ts.WriteLine("Setting directory access rights for: " + webApp.PhysicalPath);
								webServerTools.SetDirectoryAccessRights(strDefaultWebPath);
								// A failure to update the script maps is logged, but it does not
								// count as an IIS failure.
								try
								{
									UpdateGui(GuiChanges.SetInfoText, "Updating IIS script maps...");
									ts.WriteLine("Updating script maps for " + webApp.Name + " with metabase path " + webApp.Path);
									UpdateGui(GuiChanges.SetInfoText, "Updating IIS script maps for " + webApp.Path);
									var scriptMapsUpdated = webServerTools.UpdateIisScriptMaps(webApp.Path);
									ts.WriteLine(scriptMapsUpdated ? "Script maps successfully updated." : "Script maps update failed");
								}
								catch(Exception smEx)
								{
									ts.WriteLine("Failed to update script maps, but that's probably ok");
									ts.WriteLine(smEx.ToString());	
								}
							}
						}
						catch (Exception ex)
						{
							// The text is kept for the error message box shown later when IIS
							// setup has failed.
							fIisConfigSuccess = false;
							strErrorMessage = ex + "\n\nStacktrace: " + ex.StackTrace;
							ts.WriteLine(ex.ToString());
							ts.Flush();
						}

						// set path to failed path if IIS failed
						if(strDefaultWebPath == null || strDefaultWebPath.Trim().Length == 0)
						{
							// With no IIS path, the files still go to a fallback folder. For
							// example, "C:\Webs\" gives "C:\Webs\FailedWeb", which the IIS-failure
							// message asks the user to set up by hand.
							strDefaultWebPath = strInstallationPath+"FailedWeb";
						}

						// The Config folder must exist before eShopConnection.config is saved into
						// it below.
						Directory.CreateDirectory(strDefaultWebPath + "\\Config");
						Directory.CreateDirectory(strDefaultWebPath + "\\App_Data");

						UpdateGui(GuiChanges.IncreaseProgressBar);
						UpdateGui(GuiChanges.IncreaseProgressBar);
						ts.WriteLine(DateTime.Now.ToShortDateString() + " - " + DateTime.Now.ToLongTimeString() + " : Retriving files from Evvilix Application Server");
						UpdateGui(GuiChanges.IncreaseProgressBar);

						MessageBody body2 = new MessageBody();

						body2["repository"] = repository;
						body2["filearea"] = "Web";

						// The repository named in the create reply says which files the server
						// should return for the web area.
						IMessage fileMessage = m_FusionClient.SendRequestMessage(body2, "Fusion.Files", "GetFiles", 240000);

						// A reply with no attachments is treated like no reply at all: a lost
						// connection that disables every navigation button.
						if(fileMessage != null && fileMessage.Attachments != null)
						{
							UpdateGui(GuiChanges.IncreaseProgressBar);
							if(fileMessage.Head.ErrorCode!=0)
							{
								UpdateGui(GuiChanges.SetInfoTextRed);
								UpdateGui(GuiChanges.SetInfoText, "Error occured while copying files. Error from Evvilix Application Server:\n\n(" + fileMessage.Head.ErrorCode + ") " + fileMessage.Head.ErrorMessage + "\nNo rollback on Evvilix Application server done.");
								return false;
							}

							UpdateGui(GuiChanges.IncreaseProgressBar);
							// recieved files
							bool fFileCopyingError = false;


							ts.WriteLine(DateTime.Now.ToShortDateString() + " - " + DateTime.Now.ToLongTimeString()+" : Recieved all files from Evvilix Application Server");
							ts.WriteLine("File copying started: " + DateTime.Now.ToShortDateString() + " - " + DateTime.Now.ToLongTimeString());
							UpdateGui(GuiChanges.SetInfoText, "Copying files. This may take several minutes. Please wait...");

							int nFiles = 0;

							UpdateGui(GuiChanges.IncreaseProgressBar);
							// copy the attached files
							for (int i = 0; i < fileMessage.Attachments.AttachmentCount; i++)
							{
								try
								{
									IAttachment currentAttatchment = fileMessage.Attachments[i];
									string currentDocgroupname = (string)currentAttatchment["docgroup"];
									string targetDirectory = strDefaultWebPath + "\\" + currentDocgroupname;
									string currentName = currentAttatchment.Name;
									// The name is cut after its first underscore, so
									// "12_default.aspx" becomes "default.aspx". A name with no
									// underscore gives an index of -1 and is kept whole.
									int index = currentName.IndexOf('_');
									currentName = currentName.Substring(index+1);
									
									string targetFileName = strDefaultWebPath + "\\" + currentDocgroupname + "\\" + currentName;

									// The docgroup and the name both come from the server. A value
									// such as "..\" that would resolve outside the web folder is
									// refused through the per-file catch below.
									if (!IsWithinFolder(strDefaultWebPath, targetDirectory) || !IsWithinFolder(strDefaultWebPath, targetFileName))
									{
										throw new IOException("Target path is outside the web folder: " + targetFileName);
									}
									Directory.CreateDirectory(targetDirectory);

									UpdateGui(GuiChanges.SetInfoText, "installing: " + targetFileName);

									// handle by content type
									switch (currentAttatchment.ContentType)
									{
										// Each of the three handled content types writes one file
										// and counts it. An attachment of any other type writes
										// nothing and is not counted.
										case AttachmentContentType.Byte:	// write bytes to file
											using (FileStream fs = new FileStream(targetFileName, FileMode.Create))
											{
												BinaryWriter bw = new BinaryWriter(fs);
												bw.Write((byte[])currentAttatchment.Content);
												bw.Flush();
												fs.Close();
												nFiles++;
											}
											break;
										case AttachmentContentType.File:	// swap to file
											string filePath = (string)currentAttatchment.Content;
											File.Copy(filePath, targetFileName, true);
											// The downloaded copy is removed once it is in place,
											// so the temporary files do not build up.
											File.Delete(filePath); // delete in source
											nFiles++;
											break;
										case AttachmentContentType.Stream:	// write from stream
											using (FileStream fs = new FileStream(targetFileName, FileMode.Create))
											{
												BinaryWriter bw = new BinaryWriter(fs);
												byte[] buffer = new byte[65536];
												int nRead;
												// The loop reads blocks of up to 64 KB until Read
												// returns 0. The final zero-length write adds
												// nothing.
												do
												{
													nRead = ((Stream)currentAttatchment.Content).Read(buffer, 0, 65536);
													bw.Write(buffer, 0, nRead);
												} while (nRead > 0);

												((Stream)currentAttatchment.Content).Close();
												bw.Flush();
												fs.Close();
												nFiles++;
											}
											break;
									}
								}
								catch (Exception exp)
								{
									// A failed file is logged with its original name and marks the
									// whole copy as failed. The loop then continues with the next
									// attachment.
									IAttachment file = fileMessage.Attachments[i];
									string fileName = file.Name;
									string downloadId = (string)file["docgroup"];
									string target = strDefaultWebPath + "\\" + downloadId + "\\" + fileName;
									ts.WriteLine("Error copying file: " + file.Name + " to be renamed to: " + target + " . File copy aborted.");
									ts.WriteLine("   Error: " + exp.Message);
									fFileCopyingError = true;
								}
							}
							ts.WriteLine("File copying Stopped: " + DateTime.Now.ToShortDateString() + " - " + DateTime.Now.ToLongTimeString());
							ts.WriteLine("\nNumber of files copied: " + nFiles);

							// write config file for user
							
							FusionConnectionConfig fusionConnectionConfig = new FusionConnectionConfig();
							// The saved config connects with the user and password from the create
							// reply, on the same server that this wizard is using.
							fusionConnectionConfig.User = userid;
							fusionConnectionConfig.SetPassword(password);
							fusionConnectionConfig.FusionServer = m_FusionClient.m_fusionConnectionConfig.FusionServer;
							ConfigFile<FusionConnectionConfig> fusCon = new ConfigFile<FusionConnectionConfig>(strDefaultWebPath + @"\Config\eShopConnection.config");
							fusCon.SaveConfiguration(fusionConnectionConfig);

							UpdateGui(GuiChanges.DisableCancel);
							UpdateGui(GuiChanges.EnableFinish);
							// When files failed and IIS succeeded, the method returns false here
							// with the copy-failure text. When IIS also failed, it falls through
							// to the IIS block, which replaces that summary and also returns
							// false.
							if (fFileCopyingError)
							{
								UpdateGui(GuiChanges.SetSummaryTextRed);

								StringBuilder sb = new StringBuilder();
								sb.Append("The Setup Wizard created the eShop successfully on Evvilix Application Server\n");
								sb.Append("and it created the web site successfully.\n");
								sb.Append("However the Setup Wizard failed to copy all files. Click the link to view the error.\n");
								sb.Append("Run the Upgrade Wizard to reinstall the files on the web\n");
								UpdateGui(GuiChanges.SetSummaryText, sb.ToString());

								UpdateGui(GuiChanges.SetInfoTextRed);
								UpdateGui(GuiChanges.SetInfoText, "Setup Wizard failed. Run Upgrade Wizard to reinstall files.");
								UpdateGui(GuiChanges.SetLinkText, strInstallationPath+@"log\SetupReport.txt");
								if (fIisConfigSuccess)
								{
									return false;
								}
							}
						}
						else
						{
							UpdateGui(GuiChanges.SetInfoTextRed);
							UpdateGui(GuiChanges.SetInfoText, "Cannot get files from Evvilix Application Server. Lost connection to Evvilix Application Server. Please restart the Wizard.");
							UpdateGui(GuiChanges.DisableNext);
							UpdateGui(GuiChanges.DisableBack);
							UpdateGui(GuiChanges.DisableFinish);
							return false;
						}

						// The shop exists on the server and the files are in place, but there is
						// no IIS site or directory. Details are shown in a modal message box
						// before returning false.
						if (!fIisConfigSuccess)
						{
							UpdateGui(GuiChanges.DisableBack);
							UpdateGui(GuiChanges.SetSummaryTextRed);

							UpdateGui(GuiChanges.SetSummaryText, "The Setup Wizard created the eShop successfully on Evvilix Application Server \nBut failed to create the web in IIS. Create this manually by refereing to the FailedWeb(rename this) folder under c:\\EvvilixWebs.\n");
							UpdateGui(GuiChanges.SetInfoTextRed);
							UpdateGui(GuiChanges.SetInfoText, "IIS config failed, all other succeded.");

							string strIisConfigInfo = "Tried to create web on:";
							strIisConfigInfo += "\nHost: " + m_host;
							strIisConfigInfo += "\nVirtualDir: " + m_VirtualDir;
							strIisConfigInfo += "\nDefault WebsiteID: " + iDefaultWebSite;

							System.Windows.Forms.MessageBox.Show(this, "Error occured: " + strErrorMessage + "\n" + strIisConfigInfo, "Error occured", MessageBoxButtons.OK, MessageBoxIcon.Error);
							UpdateGui(GuiChanges.SetArrowCursor);
							return false;
						}
						
						UpdateGui(GuiChanges.SetArrowCursor);
						return true;
					}
					catch(Exception exp)
					{
						UpdateGui(GuiChanges.SetInfoTextRed);
						UpdateGui(GuiChanges.SetInfoText, "Error in communication with Evvilix Application Server. Error in parameters.\n" + exp.Message);
						return false;
					}
				}
				// Reached only when the create request returned null.
				UpdateGui(GuiChanges.SetInfoTextRed);
				UpdateGui(GuiChanges.SetInfoText, "Lost connection to Evvilix Application Server. Please restart the Wizard.");
				UpdateGui(GuiChanges.DisableNext);
				UpdateGui(GuiChanges.DisableBack);
				UpdateGui(GuiChanges.DisableFinish);
				return false;
				
			}
			catch (Exception exp)
			{
				// The full exception text, including its stack trace, is shown in the info label.
				UpdateGui(GuiChanges.SetInfoTextRed);
				UpdateGui(GuiChanges.SetInfoText, exp.ToString());
				return false;
			}
		}

		/// <summary>
		/// Both paths are normalised and given exactly one trailing separator before comparing,
		/// ignoring case. With base "C:\Web", "C:\Web\a.txt" and "C:\Web" itself pass, while
		/// "C:\Web2\a.txt" and "C:\Web\..\x" fail.
		/// </summary>
		private static bool IsWithinFolder(string baseFolder, string path)
		{
			string fullBase = Path.GetFullPath(baseFolder).TrimEnd('\\', '/') + Path.DirectorySeparatorChar;
			string fullPath = Path.GetFullPath(path).TrimEnd('\\', '/') + Path.DirectorySeparatorChar;
			return fullPath.StartsWith(fullBase, StringComparison.OrdinalIgnoreCase);
		}

		/// <summary>
		/// Only code in this assembly can set these. They feed the server request, the summary, the
		/// success message and the clipboard copy made on a link click.
		/// </summary>
		public string EvvilixAdminPassword { get; internal set; }
		public string EvvilixAdminEmail { get; internal set; }
		public string EvvilixStoreEmail { get; internal set; }
		public string EvvilixStoreName { get; internal set; }
	}
}
