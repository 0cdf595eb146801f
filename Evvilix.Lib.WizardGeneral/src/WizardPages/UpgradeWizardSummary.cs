/*
 * Runs the last page of a wizard that upgrades an installed web shop. The page shows a summary of
 * settings that earlier pages set through its properties. Finish then starts SubTask on a new
 * thread. That thread first asks the application server, through m_FusionClient, to upgrade the
 * shop data. It then prepares IIS for the shop folder, fetches the web files as attachments and
 * writes each one under m_strFolderPath, following the first matching UpgradeConditions entry.
 * While it runs, an app_offline.htm page is in place, a report is written under log, and every
 * control change goes through UpdateGui. The host must supply the buttons and the connection
 * client before InitializeComponents runs. After a run, m_fInstalled turns Finish into a Close
 * button.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;
using System.IO;
using System.Reflection;
using System.Net;
using System.Diagnostics;
using System.Runtime.InteropServices;
using System.Text.RegularExpressions;

using Evvilix.Fusion.Lib;
using Evvilix.Sys.Lib.Messaging;
using Evvilix.Sys.Lib.Utils;
using Evvilix.Sys.Lib.Xml;
using Install.CustomActions;

namespace Evvilix.Lib.WizardGeneral.WizardPages
{
	/// <summary>
	/// Summary description for UpgradeWizardSummary.
	/// </summary>
	public class UpgradeWizardSummary : System.Windows.Forms.UserControl, IWizardPage
	{
		/// <summary>
		/// These are flags and can be combined. Upgrade writes the file, Override lets it replace
		/// an existing file, and Backup copies the existing file to BackupCatalog before anything
		/// else happens.
		/// </summary>
		[FlagsAttribute]
		private enum UpgradeActions
		{
			/// <summary>
			/// An entry whose action lacks the Upgrade bit, such as NoAction, makes _UpgradeFile
			/// log the file as excluded and skip it instead of writing it.
			/// </summary>
			NoAction	= 0,
			Upgrade		= 0x01,
			/// <summary>
			/// Override is only tested inside the Upgrade branch of _UpgradeFile, so this flag on
			/// its own writes nothing. It only widens what Upgrade may replace.
			/// </summary>
			Override	= 0x02,
			Backup		= 0x04
		}
		/// <summary>
		/// Pairs one regular expression with the actions for files whose relative path matches it.
		/// Both fields are readonly and are set only by the constructor, so a table entry cannot
		/// change after it is built.
		/// </summary>
		private struct UpgradeCondition
		{
			public readonly UpgradeActions Action;
			public readonly string Pattern;

			public UpgradeCondition(string pattern, UpgradeActions action)
			{
				this.Pattern = pattern;
				this.Action = action;
			}
			/// <summary>
			/// The input is the path relative to the shop folder, such as "Themes\site.css", not
			/// the full disk path. A pattern anchored with ^ therefore starts at the first folder
			/// name inside the shop.
			/// </summary>
			public bool IsMatch(string input)
			{
				return Regex.IsMatch(input, Pattern, RegexOptions.IgnoreCase);
			}
		}
        /// <summary>
        /// Only the first matching entry applies to a file. The patterns are not anchored unless
        /// written with ^ and $, and case is ignored. For example, "EvvilixDefault.css" also
        /// matches "Themes\EvvilixDefault.css". The entries with Upgrade only do not overwrite a
        /// file that already exists; the catch-all overwrites everything else. No entry sets
        /// Backup, so BackupCatalog is only used if such an entry is added.
        /// </summary>
        private static readonly UpgradeCondition[] UpgradeConditions =
            new UpgradeCondition[] { 
		    new UpgradeCondition(@"EvvilixDefault\.css", UpgradeActions.Upgrade),
		    new UpgradeCondition(@"Terminal\.Configuration\.xml", UpgradeActions.Upgrade),
		    new UpgradeCondition(@"^Themes\\.*$", UpgradeActions.Upgrade),
		    new UpgradeCondition(@".+", UpgradeActions.Upgrade|UpgradeActions.Override)
		                                 };
        
        /// <summary>
        /// Each value names one control change that the worker thread asks for. ChangeGui maps it
        /// to the matching control update, and the text values read their string from the extra
        /// argument of UpdateGui.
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
			EnableFinish,
			DisableNext,
			MaxProgressbar,
			SetSummaryText,
			DisableBack,
			SetFinishButtonText,
			DisableCancel,
			SetLinkText,
			FinishFocus,
			SetSummaryTextRed,
			FillNonGuiVars
		};

		/// <summary>
		/// These texts are fields, not constants, because the Header and Description setters
		/// replace them. TXT_CLOSE becomes the Finish button text when a run ends.
		/// </summary>
		private string TXT_HEADER = "Prepare to Upgrade";
		private string TXT_DESCRIPTION = "Press Finish to upgrade the eShop. Files will be copied and login information will be updated.";
		private string TXT_CLOSE = "Close";

		/// <summary>
		/// The connection to the application server that the host passes in through ObjectData.
		/// Both requests of an upgrade go through it, and its FusionServer setting is shown in the
		/// summary and saved into the shop's connection config.
		/// </summary>
		private FusionConnectionClient m_FusionClient;

		/// <summary>
		/// The four buttons are not built by InitializeComponent. The host hands them in through
		/// Next, Finish, Back and Cancel. InitializeComponents uses them without a null check,
		/// while ChangeGui checks each one before use.
		/// </summary>
		private System.Windows.Forms.Button btnBack;
		private System.Windows.Forms.Button btnCancel;
		private System.Windows.Forms.Button btnFinish;
		private System.Windows.Forms.Button btnNext;
		/// <summary>
		/// lblInfo carries progress and result messages and lblSummary the settings summary, later
		/// a note. After a run, lnkUrl shows either the shop address or the report path.
		/// </summary>
		private System.Windows.Forms.Label lblInfo;
		private System.Windows.Forms.Label lblSummary;
		private System.Windows.Forms.LinkLabel lnkUrl;
		private System.Windows.Forms.ProgressBar prgInstall;

		/// <summary>
		/// The shop's root folder on disk. The report, the offline page, web.config, every written
		/// file and the backup and version folders are all placed relative to it.
		/// </summary>
		private string m_strFolderPath = "";
		/// <summary>
		/// Only the part after an "eShop." prefix is sent to the server, as the shop name.
		/// </summary>
		private string m_strEshopUserId = "";		//Eshop login user id
		private string m_strEshopPassword = "";		//Eshop login password
		/// <summary>
		/// Picks the "Business" or "Global" value sent under "erp" and which fields the summary
		/// lists. The global and company database values below are copied one to one into the
		/// upgrade request.
		/// </summary>
		private bool m_fBusiness = false;
		private string m_globalServer = "";
		private string m_globalCompany = "";
		private string m_globalLogin = "";
		private string m_globalPassword = "";
		private string m_dbCompanyServer = "";
		private string m_dbCompanyDatabase = "";
		private string m_dbCompanyLogin = "";
		private string m_dbCompanyPassword = "";
		/// <summary>
		/// The shop database settings go into the request under the "zpider..." keys. Only the
		/// server name appears in the summary.
		/// </summary>
		private string m_EvvilixDBServer = "";
		private string m_EvvilixDBName = "";
		private string m_EvvilixDBLogin = "";
		private string m_EvvilixDBPassword = "";

		private string m_webUrl = "http://<this machine>/F0001";
		/// <summary>
		/// Both stay null until BackupCatalog or VersionCatalog first computes them. After that the
		/// same folder is returned for the rest of this instance's life.
		/// </summary>
		private string m_backupCatalog;
		private string m_versionCatalog;

		/// <summary>
		/// Set by the worker thread at the end of every run. btnFinish_Click reads it on the UI
		/// thread, and _InstallEShop reads it on the worker, where it cuts a second upgrade short.
		/// </summary>
		private bool m_fInstalled = false;

		/// <summary>
		/// Dispose releases this container when it exists. InitializeComponent does not create it,
		/// so it stays null unless other code sets it.
		/// </summary>
		private System.ComponentModel.Container components = null;

		/// <summary>
		/// Plain accessors for the values that earlier wizard pages collect. Nothing is checked
		/// here, and each value is read only when the summary is built or the upgrade runs.
		/// </summary>
		public string FolderPath
		{
			get { return m_strFolderPath; }
			set { m_strFolderPath = value; }
		}

		public string EvvilixEshopLogin
		{
			get { return m_strEshopUserId; }
			set { m_strEshopUserId = value; }
		}

		public string EvvilixEshopPassword
		{
			get { return m_strEshopPassword; }
			set { m_strEshopPassword = value; }
		}

		public string WebUrl
		{
			get { return m_webUrl; }
			set { m_webUrl = value; }
		}

		public string GlobalCompany
		{
			get { return m_globalCompany; }
			set { m_globalCompany = value; }
		}

		public string GlobalLogin
		{
			get { return m_globalLogin; }
			set { m_globalLogin = value; }
		}

		public string GlobalServer
		{
			get { return m_globalServer; }
			set { m_globalServer = value; }
		}

		public string GlobalPassword
		{
			get { return m_globalPassword; }
			set { m_globalPassword = value; }
		}

		public string DBCompanyServer
		{
			get { return m_dbCompanyServer; }
			set { m_dbCompanyServer = value; }
		}

		public string DBCompanyDatabase
		{
			get { return m_dbCompanyDatabase; }
			set { m_dbCompanyDatabase = value; }
		}

		public string DBCompanyLogin
		{
			get { return m_dbCompanyLogin; }
			set { m_dbCompanyLogin = value; }
		}

		public string DBCompanyPassword
		{
			get { return m_dbCompanyPassword; }
			set { m_dbCompanyPassword = value; }
		}

		public bool IsBusinessClient
		{
			get { return m_fBusiness ; }
			set { m_fBusiness = value; }
		}
		public string EvvilixDBServer 
		{
			get { return m_EvvilixDBServer ; }
			set { m_EvvilixDBServer = value; }
		}

		public string EvvilixDBName
		{
			get { return m_EvvilixDBName ; }
			set { m_EvvilixDBName = value; }
		}

		public string EvvilixDBLogin
		{
			get { return m_EvvilixDBLogin ; }
			set { m_EvvilixDBLogin = value; }
		}

		public string EvvilixDBPassword
		{
			get { return m_EvvilixDBPassword ; }
			set { m_EvvilixDBPassword = value; }
		}


		/// <summary>
		/// Builds only the labels, the link and the progress bar. The summary text is filled in
		/// later by InitializeComponents, once the host has set the buttons and data.
		/// </summary>
		public UpgradeWizardSummary()
		{
			// This call is required by the Windows.Forms Designer.
			InitializeComponent();
		}

		/// <summary> 
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			// Child components are released only on an explicit Dispose, not from a finalizer. The
			// base class then releases the control itself.
			if( disposing )
			{
				if(components != null)
					components.Dispose();
			}
			base.Dispose( disposing );
		}

		#region Component Designer generated code
		/// <summary> 
		/// Required method for Designer support - do not modify 
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.lnkUrl = new System.Windows.Forms.LinkLabel();
			this.lblInfo = new System.Windows.Forms.Label();
			this.lblSummary = new System.Windows.Forms.Label();
			this.prgInstall = new System.Windows.Forms.ProgressBar();
			this.SuspendLayout();
			// 
			// lnkUrl
			// 
			this.lnkUrl.Location = new System.Drawing.Point(16, 206);
			this.lnkUrl.Name = "lnkUrl";
			this.lnkUrl.Size = new System.Drawing.Size(432, 16);
			this.lnkUrl.TabIndex = 41;
			this.lnkUrl.Click += new System.EventHandler(this.lnkUrl_Click);
			// 
			// lblInfo
			// 
			this.lblInfo.Location = new System.Drawing.Point(16, 166);
			this.lblInfo.Name = "lblInfo";
			this.lblInfo.Size = new System.Drawing.Size(432, 40);
			this.lblInfo.TabIndex = 40;
			// 
			// lblSummary
			// 
			this.lblSummary.Location = new System.Drawing.Point(8, 14);
			this.lblSummary.Name = "lblSummary";
			this.lblSummary.Size = new System.Drawing.Size(464, 128);
			this.lblSummary.TabIndex = 39;
			// 
			// prgInstall
			// 
			this.prgInstall.Location = new System.Drawing.Point(8, 142);
			this.prgInstall.Name = "prgInstall";
			this.prgInstall.Size = new System.Drawing.Size(464, 16);
			this.prgInstall.TabIndex = 38;
			// 
			// UpgradeWizardSummary
			// 
			this.Controls.Add(this.lnkUrl);
			this.Controls.Add(this.lblInfo);
			this.Controls.Add(this.lblSummary);
			this.Controls.Add(this.prgInstall);
			this.Name = "UpgradeWizardSummary";
			this.Size = new System.Drawing.Size(480, 240);
			this.ResumeLayout(false);

		}
		#endregion

		#region IWizardPage Members

		/// <summary>
		/// The IWizardPage header and description are backed by the TXT_ fields, so a caller can
		/// replace the default texts before the page is shown.
		/// </summary>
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

		public object ObjectData
		{
			// Returns the client that was set, or null after a value of another type or before any
			// value was set.
			get
			{
				return m_FusionClient;
			}
			set
			{
				// Anything that is not a FusionConnectionClient becomes null, and the upgrade then
				// stops with the "Not a valid connection" message.
				m_FusionClient = value as FusionConnectionClient;
			}
		}

		/// <summary>
		/// The host sets these so this page can enable, disable, relabel and focus the shared
		/// wizard buttons. Each getter returns whatever was last set.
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
		/// Called when the page is shown. It builds the summary from the settings already filled in
		/// and lets Finish start the upgrade.
		/// </summary>
		public void InitializeComponents()
		{
			// Next stays off on this last page, and Finish is enabled so the user can start the
			// upgrade.
			btnNext.Enabled = false;
			btnFinish.Enabled = true;

			// Shown again on Back/Next: drop the earlier subscription so one click runs Finish once.
			btnFinish.Click -= btnFinish_Click;
			btnFinish.Click+= new EventHandler(btnFinish_Click);

			// The summary is rebuilt from scratch each time the page is shown, so values changed
			// on earlier pages appear here rather than being appended to the old text.
			lblSummary.Text = "Summary:\n";

			// Without a client the summary says "none". The upgrade itself then stops in
			// _InstallEShop with an error message.
			if(m_FusionClient!=null)
			{
				lblSummary.Text += "Evvilix Application Server: " + m_FusionClient.m_fusionConnectionConfig.FusionServer;
			}
			else
			{
				lblSummary.Text += "Evvilix Application Server: none";
			}

			// The Business branch shows the company server followed by the database in brackets,
			// for example "SRV(ShopDb)". The Global branch shows the global company and the
			// database name on separate lines.
			if (m_fBusiness)
			{
				lblSummary.Text += "\nGalbemex System: Business";
				lblSummary.Text += "\nGalbemex Business database: " + m_dbCompanyServer + "(" + m_dbCompanyDatabase + ")";
			}
			else
			{
				lblSummary.Text += "\nGalbemex System: Global";
				lblSummary.Text += "\nGlobal Client: " + m_globalCompany;
				lblSummary.Text += "\nGlobal database: " + m_dbCompanyDatabase;
			}

			lblSummary.Text += "\nURL: " + m_webUrl;

			lblSummary.Text += "\neShop database server: " + m_EvvilixDBServer;

			lblSummary.Text += "\n\nClick Finish to upgrade this eShop";

			// Clears any message left from an earlier visit to the page.
			lblInfo.Text = "";

			this.btnFinish.Focus();
		}

		#endregion

		/// <summary>
		/// The first click starts the upgrade on a background thread so the UI stays responsive.
		/// After m_fInstalled is set, a click closes the wizard with OK. That only happens when the
		/// button sits directly on a Form; otherwise the upgrade thread is started again.
		/// </summary>
		private void btnFinish_Click(object sender, EventArgs e)
		{
			// Back is turned off on every click, before the branch, so the user cannot leave the
			// page while a run starts or while the dialog closes.
			btnBack.Enabled = false;

			if(m_fInstalled)
			{
				//Just finish the wizard, not do an install
				Button btnSender = sender as Button;
				if(btnSender!=null)
				{
					Form f = btnSender.Parent as Form;
					if(f !=null)
					{
						// DialogResult is set before Close, so a caller that opened the wizard
						// with ShowDialog gets OK as the result.
						f.DialogResult = DialogResult.OK;
						f.Close();
						return;
					}
				}
			}

			// A new thread is created for each click, and no reference to it is kept or joined.
			// SubTask reports back only through UpdateGui, so this handler returns at once.
			System.Threading.Thread newThread = new System.Threading.Thread(new System.Threading.ThreadStart(SubTask));

			newThread.Start();
		}

		private void lnkUrl_Click(object sender, EventArgs e)
		{
			try
			{
				// Process.Start hands the link text to the shell. After success the link opens the
				// shop URL; after a failure it opens the report text file. Any exception from the
				// shell shows a warning box instead.
				System.Diagnostics.Process.Start(lnkUrl.Text);
			}
			catch
			{
				System.Windows.Forms.MessageBox.Show(this, "Error opening, please do it manually", "Warning", System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Exclamation);
			}
		}
		
		/// <summary>
		/// This can be called from any thread. Invoke blocks the worker until the UI thread has
		/// applied the change, so the calls take effect in order.
		/// </summary>
		private void UpdateGui(GuiChanges changes)
		{
			this.UpdateGui(changes, null);
		}

		/// <summary>
		/// Control.Invoke takes the delegate arguments as an object array, hence the array here. On
		/// the UI thread ChangeGui runs directly, because Invoke is only needed from another
		/// thread.
		/// </summary>
		private void UpdateGui(GuiChanges changes, object obj)
		{
			if (this.InvokeRequired)
			{
				ChangeGuiCallback callback = new ChangeGuiCallback(ChangeGui);
				this.Invoke(callback, new object[] {changes, obj});
			}
			else
			{
				ChangeGui(changes, obj);
			}
		}

		/// <summary>
		/// The delegate shape that Invoke needs for ChangeGui. Its parameters match ChangeGui
		/// exactly.
		/// </summary>
		private delegate void ChangeGuiCallback(GuiChanges changes, object obj);

		/// <summary>
		/// Must run on the UI thread. The text cases accept only a string in obj: a null or
		/// non-string value leaves the control as it was, while an empty string clears it.
		/// </summary>
		private void ChangeGui(GuiChanges changes, object obj)
		{
			string str = null;

			switch (changes)
			{
				case GuiChanges.SetWaitCursor:
					this.Cursor = Cursors.WaitCursor;
					break;

				case GuiChanges.SetArrowCursor:
					this.Cursor = Cursors.Arrow;
					break;

				case GuiChanges.ResetProgressBar:
					prgInstall.Value = 0;
					// The maximum of 8 covers the IncreaseProgressBar steps in a full run, which
					// are 7. MaxProgressbar then fills the rest.
					prgInstall.Maximum = 8;
					prgInstall.Minimum = 0;
					prgInstall.Step = 1;
					// Refresh repaints at once, so the emptied bar shows before the worker moves
					// on to the server call.
					this.Refresh();
					break;

				case GuiChanges.IncreaseProgressBar:
					// PerformStep adds Step, which is 1, to Value and stops at Maximum. Extra
					// steps therefore cannot push the bar past 8.
					prgInstall.PerformStep();
					break;

				case GuiChanges.SetInfoText:
					str = obj as string;
					if (str != null)
					{
						lblInfo.Text = str;
					}
					break;

				case GuiChanges.SetInfoTextGreen:
					// Colour changes are separate from text changes, so callers send
					// SetInfoTextRed or SetInfoTextGreen first and then the message. A colour
					// stays until another colour change arrives.
					lblInfo.ForeColor = Color.Green;
					break;

				case GuiChanges.SetInfoTextRed:
					lblInfo.ForeColor = Color.Red;
					break;

				case GuiChanges.EnableNext:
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

				case GuiChanges.EnableFinish:
					if (btnFinish != null)
					{
						btnFinish.Enabled = true;	
					}
					break;

				case GuiChanges.DisableNext:
					if (btnNext != null)
					{
						btnNext.Enabled = false;
					}
					break;

				case GuiChanges.MaxProgressbar:
					// Fills the bar whatever step count was reached, so a run that failed early
					// still ends with a full bar.
					prgInstall.Value = prgInstall.Maximum;
					break;

				case GuiChanges.SetSummaryText:
					str = obj as string;
					if (str != null)
					{
						lblSummary.Text = str;
					}
					break;

				case GuiChanges.DisableBack:
					if (btnBack != null)
					{
						btnBack.Enabled = false;
					}
					break;

				case GuiChanges.SetFinishButtonText:
					str = obj as string;
					if ((str != null) && (btnFinish != null))
					{
						btnFinish.Text = str;
					}
					break;

				case GuiChanges.DisableCancel:
					if (btnCancel != null)
					{
						btnCancel.Enabled = false;
					}
					break;

				case GuiChanges.SetLinkText:
					str = obj as string;
					if (str != null)
					{
						lnkUrl.Text = str;
					}
					break;

				case GuiChanges.FinishFocus:
					if (btnFinish != null)
					{
						btnFinish.Focus();
					}
					break;

				case GuiChanges.SetSummaryTextRed:
					lblSummary.ForeColor = Color.Red;
					break;
			}
		}

		/// <summary>
		/// Returns true only if this call wrote the file. An existing file is left as it is, so the
		/// caller knows whether it owns the file and should remove it.
		/// </summary>
		private bool CreateOfflineFile(string offlineFilePath)
		{
			if(File.Exists(offlineFilePath))
				return false;

			// The page content is fixed text written as is; nothing in it depends on the shop's
			// settings or on the run.
			string htmlString = @"<!doctype html>
<html lang=""en"">
  <head>
    <meta charset=""utf-8"">
    <meta name=""refresh"" content=""5;"">
    <meta name=""viewport"" content=""width=device-width, initial-scale=1, shrink-to-fit=no"">
    <link rel=""stylesheet"" href=""https://stackpath.bootstrapcdn.com/bootstrap/4.5.0/css/bootstrap.min.css"" integrity=""sha384-9aIt2nRpC12Uk9gS9baDl411NQApFmC26EwAOH8WgZl5MYYxFfc+NcPb1dKGj7Sk"" crossorigin=""anonymous"" />
    <title>Evvilix eShop Upgrading</title>
    <style>
      .animated {
  border: 5px solid transparent;
  background-image: linear-gradient(white, white),
    linear-gradient(180deg, #fff, #91ccae 50%, #fff);

  background-repeat: no-repeat;
  background-size: 100% 100%, 100% 200%;
  background-position: 0 0, 0 100%;
  background-origin: padding-box, border-box;
  animation: highlight 5s infinite alternate;
}

@keyframes highlight {
  100% {
    background-position: 0 0, 0 0;
  }
}
    </style>
  </head>
  <body>
    <div class=""container d-flex align-items-center"" style=""min-height: 100vh"">
        <div class=""jumbotron animated w-100"">
        <div class=""row inner"">
          <div class=""col-9 col-sm-8 align-items-center d-flex"">
            <div>
              <h1 class=""d-none d-sm-block display-4"">Evvilix eShop Upgrading</h1>
              <p class=""lead"">Hey! We are upgrading our version of Evvilix eShop and we'll be back in a bit.</p>
            </div>
          </div>
          <div class=""col-3 p0 col-sm-4"">
        <svg xmlns=""http://www.w3.org/2000/svg"" xml:space=""preserve"" style=""shape-rendering:geometricPrecision; text-rendering:geometricPrecision; image-rendering:optimizeQuality; fill-rule:evenodd; clip-rule:evenodd;"" class=""float-right""
viewBox=""0 0 53.4384 66.3468""
 xmlns:xlink=""http://www.w3.org/1999/xlink"">
 <defs>
  <style type=""text/css"">
   <![CDATA[
    .fil7 {fill:none}
    .fil4 {fill:#FEFEFE}
    .fil5 {fill:#030303}
    .fil1 {fill:#164228}
    .fil2 {fill:#1C7F46}
    .fil9 {fill:#4BAF7D}
    .fil3 {fill:#91CCAE}
    .fil8 {fill:#B5E5D7}
    .fil0 {fill:#DBDBDB}
    .fil6 {fill:white}
    .fil11 {fill:#164228;fill-rule:nonzero}
    .fil10 {fill:#1C7F46;fill-rule:nonzero}
   ]]>
  </style>
 </defs>
 <g id=""Layer_x0020_1"">
  <metadata id=""CorelCorpID_0Corel-Layer""/>
  <g id=""_423933328"">
   <ellipse id=""_411606200"" class=""fil0"" cx=""32.4882"" cy=""64.5948"" rx=""20.9502"" ry=""1.75199""/>
   <path id=""_1108008808"" class=""fil1"" d=""M34.1701 41.4492c1.17877,10.074 4.25719,14.1703 5.32973,21.5197 0.11546,0.661847 9.83641,3.0975 10.1531,2.28949 -0.11546,-2.52892 -2.46854,-4.12378 -5.773,-3.48175 -1.31052,0.254261 -2.32974,-0.00601679 -2.50381,-0.623256 0.0618277,-0.687988 -5.42195,-10.4463 -2.92654,-21.8898 -1.39672,0.927415 -1.98575,0.0409764 -4.27949,2.18565z""/>
   <path id=""_1108008784"" class=""fil1"" d=""M26.2552 42.6319c-1.17877,10.074 4.50273,12.2427 3.43019,19.5921 -0.11546,0.661847 -10.7125,2.10453 -11.0293,1.29651 0.11546,-2.52902 3.3443,-3.1307 6.64917,-2.48867 1.31052,0.254572 2.32974,-0.00601679 2.50381,-0.62336 -0.0618277,-0.687885 -0.13351,-6.22291 -7.4575,-20.9592 1.39672,0.927311 3.60986,1.0379 5.90361,3.18257z""/>
   <path id=""_1028054040"" class=""fil1"" d=""M29.1804 43.7804c-1.17888,10.074 4.50263,12.2427 3.43019,19.5921 -0.115564,0.661847 -9.83641,3.0975 -10.1531,2.28949 0.11546,-2.52892 2.46844,-4.12378 5.7729,-3.48175 1.31062,0.254261 2.32974,-0.00601679 2.50392,-0.623256 -0.0618277,-0.687988 -0.13351,-6.22291 -7.4576,-20.9593 1.39672,0.927415 3.60997,1.0379 5.90371,3.18267z""/>
   <path id=""_1028053272"" class=""fil1"" d=""M33.8529 39.449c-1.19298,7.78769 5.08927,19.4202 4.77349,23.1488 0.124381,1.1379 1.7513,1.56167 1.66582,2.69811 -0.0211625,0.279677 -1.34652,0.774091 -2.5119,0.727098 -1.68491,-0.0677407 -2.89584,-0.685395 -2.84117,-1.04702 0.10353,-0.685914 0.964449,-1.00335 1.43812,-1.92122 0.191707,-1.17493 -0.320757,-12.0855 -8.06924,-20.0018 -2.59531,-2.83826 3.30446,-3.75821 5.54488,-3.60395z""/>
   <path id=""_1028052552"" class=""fil2"" d=""M30.2419 44.846l0.328745 0.795564 -1.00885 -0.214011c-1.91178,-0.405303 -3.69441,-1.51291 -5.08128,-2.9392l-0.604376 -0.0135896c-2.79687,-0.0626576 -5.68981,-0.760812 -7.75284,-2.76513l-0.45738 -0.444412c-2.81389,-0.650954 -4.91188,-2.3369 -6.13401,-5.41137 -0.682802,-1.7181 -0.99972,-2.55838 -0.714649,-4.35045l-0.92866 1.03644 0.0369306 -1.47546c0.0307064,-1.23189 0.257062,-2.37144 0.745044,-3.38175l-0.766622 0.651473 0.277291 -1.5014c0.187454,-1.01507 0.831354,-1.95878 1.45731,-2.75776 0.536946,-0.685499 1.6376,-1.84197 1.94757,-2.60838 0.0859986,-0.212351 0.147204,-0.430926 0.187039,-0.656452 0.120647,-0.684565 0.0551885,-1.46104 0.0255195,-2.15401 -0.0483418,-1.12638 -0.0329886,-2.18845 0.112867,-3.31017l0.0626576 -0.482173 0.0965798 0.0016598c-0.755003,-0.167536 -1.4627,-0.474289 -2.05764,-0.978454 -1.15647,-0.979906 -1.57277,-2.46792 -1.40917,-3.93799l0.149797 -1.34672 0.352501 0.461633c-0.642966,-1.43863 -0.65085,-3.27946 -0.0605828,-5.33544l0.282685 -0.98416 0.656763 0.785606c0.60365,0.722118 1.32017,1.2405 2.23804,1.47785 2.09426,0.541511 5.2899,-0.592965 7.39121,-1.05501 2.71876,-0.597944 5.18771,-0.720147 7.6381,0.161935 -0.129257,-0.140357 -0.265672,-0.287665 -0.411942,-0.449599l-1.11196 -1.23209 1.62547 0.335488c0.812889,0.167951 1.64227,0.286524 2.45952,0.440263 1.09257,0.205608 2.17196,0.456238 3.2306,0.798054 2.39416,0.772535 4.52908,1.96095 6.28339,3.73663 0.168574,-0.539747 0.207164,-1.11082 0.179466,-1.68875l-0.0571595 -1.19122 0.936648 0.738405c0.926481,0.730728 1.299,1.50461 1.46851,2.38151 0.383207,-1.09163 0.433312,-2.01905 0.602612,-3.61028l0.115149 -1.08064 0.795564 0.740272c1.03136,0.959677 1.87641,2.0039 2.17019,3.41224 0.185587,0.889966 0.142017,1.83315 0.120751,2.73712 -0.00892144,0.373767 -0.0131747,0.741517 -0.0107887,1.10688 0.436217,-0.792141 0.99443,-1.49517 1.62806,-1.84778l0.916523 -0.510493 -0.111829 1.04308c-0.189218,1.76624 0.142432,4.02523 0.324388,5.8062 0.143884,1.40969 0.34389,3.26784 0.220339,4.89549 0.529996,-0.280922 1.14641,-0.398145 1.85203,-0.364327l0.816001 0.0390054 -0.351256 0.737575c-0.162246,0.340571 -0.267747,0.697429 -0.344305,1.0659 -0.169922,0.816934 -0.21453,1.64663 -0.407897,2.46574 -0.169404,0.717657 -0.427296,1.35637 -0.790896,1.95162 0.109547,-0.000829902 0.224073,0.00446072 0.346484,0.0198139l0.699711 0.0882808 -0.263494 0.654066c-0.570765,1.41706 -1.22286,2.91856 -2.51512,3.70489 0.435802,0.248556 0.886854,0.469621 1.35315,0.658838l0.667137 0.270548 -0.443271 0.567445c-0.341608,0.437566 -0.738197,0.795876 -1.18022,1.0853 0.0299802,0.0148345 0.0597529,0.0299802 0.0894219,0.0456446l0.847226 0.447109 -0.818387 0.497941c-0.978661,0.595351 -1.88637,2.24789 -2.61896,3.17033 -0.855317,1.0769 -1.78865,1.83636 -2.91368,2.29592l-0.235173 0.448666c-0.179259,0.341816 -0.40271,0.656037 -0.662054,0.941627 -0.725956,0.799195 -1.69507,1.33873 -2.66979,1.77547 -1.05927,0.474704 -2.84148,1.02337 -3.69929,1.73885l-0.965176 0.805108 0.0746911 -1.25491c0.0125523,-0.212144 0.0612052,-0.445035 0.124485,-0.678133 -1.35523,0.906564 -2.9504,1.24216 -3.7969,2.65216l-0.331546 0.552299 -0.246999 -0.212247z""/>
   <path id=""_1028052528"" class=""fil3"" d=""M29.6746 44.8959c-0.680623,-1.64684 -1.39901,-3.25539 -0.873575,-4.14328 0.188388,1.42608 1.12981,3.10964 1.55358,3.47366 1.33956,-2.23171 4.14878,-1.98077 5.40401,-4.39972 -0.0411839,0.691204 -0.682075,2.04654 -0.723259,2.73774 1.64922,-1.37556 5.55889,-1.73615 6.89783,-4.2908 -0.493065,-0.0326774 -1.05584,-0.0746911 -1.5265,-0.236107 4.81177,-0.393581 5.3066,-4.56072 7.49318,-5.89085 -0.490887,-0.259137 -1.01933,-0.364119 -1.58055,-0.334243 1.00615,-0.287976 1.85908,-0.795253 2.49676,-1.61188 -0.768696,-0.311939 -1.54372,-0.723985 -2.3258,-1.25896 1.74694,-0.425117 2.49323,-2.08637 3.18796,-3.81143 -0.652095,-0.0821603 -0.828034,0.0732388 -1.38199,0.0279054 2.01967,-2.33368 1.24133,-4.38447 2.15598,-6.30393 -1.2462,-0.0595454 -2.06282,0.409245 -2.6421,1.36301 0.939137,-3.03443 -0.618173,-9.04364 -0.269199,-12.3011 -1.33085,0.741102 -2.12973,3.16141 -2.27798,3.98591 -0.618173,-5.01987 0.983018,-6.44927 -2.2648,-9.47125 -0.258929,2.43327 -0.223036,3.31847 -1.50638,5.60526 -0.0780107,-1.40741 0.0287353,-2.8475 -1.44185,-4.00728 0.0459558,0.95698 -0.0811229,1.86863 -0.560184,2.68764 -3.93373,-4.50139 -9.61742,-4.87256 -12.2457,-5.41532 0.785191,0.869841 1.16995,1.16964 1.78553,2.26708 -7.95544,-4.80752 -15.0334,3.60737 -19.4614,-1.68947 -1.40917,4.90804 0.847744,7.4159 4.73345,7.76321 -1.34216,0.142017 -3.61515,0.387564 -5.15753,-1.63262 -0.273764,2.45993 1.22141,5.3677 6.92086,4.2241 -0.977728,0.900339 -2.67405,1.20004 -3.61443,1.18292 -0.406341,3.12375 0.292955,4.63884 -0.360488,6.25424 -0.561117,1.38708 -3.01005,3.28869 -3.37428,5.26106 0.660187,-0.561013 1.43148,-0.968288 2.31377,-1.22276 -1.8178,1.324 -2.5063,3.19377 -2.56077,5.36936 0.564541,-0.629999 0.830524,-0.787369 1.44227,-1.20439 -1.65119,3.46142 0.210484,5.77248 3.46494,7.49878 -1.22867,-0.174279 -2.34582,-0.732077 -3.3389,-1.71935 1.1325,2.84905 3.34492,5.32672 8.48232,5.38679 -0.565993,0.275942 -1.25772,0.33611 -2.01739,0.279988 1.95452,1.89892 4.72224,2.55195 7.38623,2.6117 -0.261212,-0.409556 -0.294719,-1.00159 -0.295652,-1.40399 1.75171,2.64438 4.24526,3.97896 6.08204,4.36839z""/>
   <path id=""_1028052432"" class=""fil2"" d=""M38.5743 23.7648c-0.22065,1.55326 -7.0024,2.83546 -9.61327,2.18067 -3.0586,-0.767037 -2.18503,-10.1314 1.59881,-10.6675 3.65229,-0.517547 8.99987,1.55492 8.01446,8.48678z""/>
   <path id=""_1028052264"" class=""fil2"" d=""M13.0741 22.3642c0.0377605,1.4903 4.90503,4.46643 6.63444,3.72896 2.02589,-0.863928 1.66509,-10.2151 -0.740998,-10.5792 -2.32248,-0.351567 -6.06243,0.201147 -5.89344,6.85022z""/>
   <path id=""_1028051208"" class=""fil4"" d=""M38.217 23.3628c-0.194301,1.40212 -6.6971,2.97509 -9.01211,2.38171 -2.71212,-0.695146 -2.02569,-9.1034 1.32815,-9.58412 3.23724,-0.464122 8.55162,0.944843 7.68395,7.2024z""/>
   <path id=""_1028051160"" class=""fil5"" d=""M34.2317 25.3775c2.89138,-1.149 3.03422,-8.17318 -1.38645,-9.04894 -4.47504,-1.11445 -6.08453,4.87827 -4.60865,7.75387 1.13634,2.21407 3.98622,2.09353 5.99511,1.29506z""/>
   <path id=""_1028051136"" class=""fil2"" d=""M33.871 24.6814c0.986649,-0.392025 1.59227,-1.5987 1.71437,-2.94252 -0.435595,-0.129983 -0.908224,-0.229779 -1.40845,-0.294511 -0.0704379,0.825752 -0.439952,1.56997 -1.04526,1.81053 -1.0268,0.408104 -2.48379,0.469828 -3.06462,-0.662158 -0.123967,-0.241294 -0.205089,-0.525639 -0.244406,-0.829694 -0.501676,0.144092 -0.965176,0.322209 -1.3793,0.527921 0.0673258,0.476778 0.198243,0.922332 0.393581,1.30284 0.954283,1.85908 3.3473,1.75794 5.03408,1.08759z""/>
   <path id=""_1028051040"" class=""fil6"" d=""M13.4541 22.5021c0.0343372,1.35232 4.57286,4.10615 6.14221,3.43693 1.83834,-0.783946 1.50264,-9.22093 -0.672428,-9.59978 -2.67062,-0.46516 -5.623,0.129465 -5.46978,6.16285z""/>
   <path id=""_1028050896"" class=""fil5"" d=""M19.2527 25.9911c2.06054,-0.161001 2.40817,-7.86259 0.398145,-9.03286 -3.64119,-1.24195 -5.623,3.36349 -4.51975,6.45757 0.675229,1.89425 2.14955,2.72965 4.1216,2.57529z""/>
   <path id=""_1028050224"" class=""fil2"" d=""M19.3437 25.3224c0.693175,-0.0542548 1.15315,-1.13468 1.34444,-2.46647 -0.129465,-0.0737575 -0.265776,-0.144403 -0.408104,-0.211625 -0.138075,0.748986 -0.417855,1.32898 -0.822329,1.36062 -1.04526,0.081849 -1.82682,-0.360903 -2.18472,-1.36498 -0.0893182,-0.250423 -0.140357,-0.519622 -0.156021,-0.79349 -0.466716,-0.0424287 -0.952416,-0.0598567 -1.45088,-0.0496904 0.0141083,0.477608 0.0955424,0.949096 0.250941,1.38438 0.561221,1.57495 1.78699,2.26947 3.42666,2.14125z""/>
   <ellipse id=""_1028050200"" class=""fil7"" transform=""matrix(1.20389 0.281337 -0.26604 1.65559 30.7151 19.521)"" rx=""0.62004"" ry=""0.92783""/>
   <ellipse id=""_1028050080"" class=""fil4"" transform=""matrix(1.32888 0.0613839 -0.0647019 0.865942 33.9442 22.5326)"" rx=""0.62004"" ry=""0.92783""/>
   <ellipse id=""_1028050056"" class=""fil6"" transform=""matrix(1.35109 0.0637767 -0.0653085 0.88942 19.7018 23.4273)"" rx=""0.62004"" ry=""0.92783""/>
   <path id=""_1028049720"" class=""fil8"" d=""M12.4492 13.4265c-0.403332,3.11659 0.293266,4.63023 -0.359244,6.24387 -0.561013,1.38708 -3.01005,3.28869 -3.37428,5.26095 0.66029,-0.56091 1.43148,-0.96808 2.31377,-1.22265 -1.8178,1.324 -2.5063,3.19367 -2.56066,5.36936 0.564541,-0.629999 0.83042,-0.787369 1.44216,-1.2045 -1.3794,2.89179 -0.306856,4.98034 1.98077,6.59616 -2.43607,-3.0392 -1.51872,-5.82964 -0.0969947,-7.62026 -0.442752,1.4128 -0.0179466,2.53774 0.561636,3.09107 0.475741,-1.65742 1.35419,-3.32002 2.8699,-3.28351 0.766414,0.184653 2.8754,3.70302 3.63061,3.84701 0.754588,0.143988 0.657593,-1.89664 1.40181,-1.79269 3.64814,0.510182 7.17035,0.536324 10.5742,0.0705416 0.996401,-0.136208 0.985716,1.82329 1.83834,1.30108 0.704483,-0.431445 3.03889,-0.259033 3.74742,-0.784464 -0.071994,-0.213596 -0.144299,-0.426984 -0.216293,-0.64058 1.55212,-0.615372 2.83318,-0.187143 4.11517,0.237663 -0.376775,-0.914966 -0.979076,-1.56063 -2.00826,-1.69528 0.325218,-0.515473 0.922539,-0.869841 1.7431,-1.0907 -1.05999,-1.1573 -2.94885,-1.61986 -5.62528,-1.17234 -4.81104,0.804693 -3.24637,1.5571 -7.17854,2.64365 -1.91925,0.530203 -5.54582,0.72606 -8.55566,-0.737782 -3.11338,-1.51405 -5.82259,-3.78062 -7.28104,-4.29277 1.53117,-2.56222 2.17227,-4.15801 1.80441,-8.62102 -0.337874,-0.0896294 -0.547735,-0.259552 -0.767037,-0.502817z""/>
   <path id=""_1028049456"" class=""fil8"" d=""M35.5689 3.64441c-3.17448,-1.66966 -6.49232,-1.9651 -8.32474,-2.34354 0.784983,0.869737 1.16995,1.16975 1.78543,2.26708 -7.95544,-4.80752 -15.0333,3.60748 -19.4614,-1.68937 -0.341919,1.19091 -0.467442,2.24032 -0.406756,3.15197 2.04145,4.45512 7.22263,1.04516 11.9143,2.61616 -0.948992,-0.989658 -2.49043,-1.81748 -4.64869,-2.47777 5.83276,-1.00584 9.72116,-0.851064 16.635,0.693798 -0.872434,-0.955632 -1.91562,-1.88502 -3.27977,-3.06898 1.51737,-0.0754173 4.20916,0.673569 5.7867,0.850649z""/>
   <path id=""_1028049432"" class=""fil9"" d=""M29.6745 44.896c-0.680519,-1.64694 -1.3988,-3.25539 -0.873471,-4.14339 0.188388,1.42608 1.12991,3.10964 1.55358,3.47355 1.33956,-2.23171 4.14878,-1.98066 5.40411,-4.39972 -0.0412876,0.691308 -0.682283,2.04674 -0.723363,2.73785 1.64922,-1.37556 5.55889,-1.73626 6.89783,-4.2908 -0.493065,-0.0325736 -1.05584,-0.0747949 -1.5265,-0.236003 4.81177,-0.393685 5.3067,-4.56083 7.49318,-5.89106 -0.490887,-0.259033 -1.01943,-0.364119 -1.58055,-0.334139 1.00615,-0.287872 1.85898,-0.795253 2.49676,-1.61188 -0.768696,-0.311939 -1.54372,-0.723985 -2.3258,-1.25886 1.74705,-0.425325 2.49323,-2.08648 3.18796,-3.81153 -0.652095,-0.0821603 -0.828138,0.0732388 -1.38189,0.0279054 2.01957,-2.33368 1.24133,-4.38437 2.15577,-6.30393 -1.2461,-0.0595454 -2.06272,0.409245 -2.64199,1.36311 0.939241,-3.03464 -0.618277,-9.04364 -0.269199,-12.3011 -1.33085,0.740998 -2.12984,3.1613 -2.27787,3.98591 -0.61838,-5.01997 0.982811,-6.44927 -2.26491,-9.47136 -0.258929,2.43327 -0.223036,3.31847 -1.50648,5.60526 -0.077907,-1.40741 0.0288391,-2.8475 -1.44175,-4.00718 0.0458521,0.956877 -0.0812266,1.86852 -0.560184,2.68743 -1.19091,-1.3628 -2.5422,-2.34675 -3.92077,-3.07167 3.21556,3.44886 5.77487,7.24504 6.08079,12.2334 0.373871,-0.648672 0.637261,-1.43044 0.841105,-2.28368 0.704171,2.28804 0.634356,4.46892 -0.0583006,6.56265 1.23635,1.12421 2.22714,2.40194 2.53359,4.1077 -0.639854,-0.360177 -1.33147,-0.630207 -2.19125,-0.605724 1.32193,1.24091 2.19104,2.7089 1.84892,4.78335 -0.303536,-0.30198 -0.593898,-0.614335 -1.00304,-0.827827 0.198035,3.80738 -1.77184,5.82539 -4.25345,7.42108 0.9381,-0.11795 1.78066,-0.423042 2.59946,-0.775336 -3.28205,4.35512 -10.658,4.70876 -12.4116,7.44567 -0.55676,-0.885609 -0.786021,-1.84363 -0.867351,-2.83463 -0.997749,1.25699 -1.31809,2.41035 -1.25751,3.5053 -2.63483,-0.639854 -4.18519,-2.17237 -5.63669,-3.78632 -0.0140046,0.683113 0.143988,1.31 0.418789,1.89809 -2.02102,0.289532 -3.89462,-0.27283 -5.71045,-1.16819 1.95463,1.89892 4.72224,2.55195 7.38633,2.61149 -0.261315,-0.409453 -0.294823,-1.00138 -0.295652,-1.40388 1.75161,2.64438 4.24515,3.97907 6.08183,4.3685z""/>
   <ellipse id=""_1028049384"" class=""fil1"" transform=""matrix(-1.14353 2.26521 -2.26521 -1.14353 29.8019 9.8842)"" rx=""0.62004"" ry=""0.92783""/>
   <ellipse id=""_1028049264"" class=""fil1"" transform=""matrix(-1.14104 -2.11906 -2.11906 1.14104 18.7117 10.4622)"" rx=""0.62004"" ry=""0.92783""/>
   <ellipse id=""_1028049120"" class=""fil3"" transform=""matrix(-0.353623 -0.656724 -0.656724 0.353623 18.8618 9.62454)"" rx=""0.62004"" ry=""0.92783""/>
   <ellipse id=""_1028049096"" class=""fil3"" transform=""matrix(-0.379679 0.752104 -0.752104 -0.379679 29.2746 9.11018)"" rx=""0.62004"" ry=""0.92783""/>
   <path id=""_1028048736"" class=""fil10"" d=""M39.2245 11.8473c0.347003,-0.938619 0.324388,-2.00079 0.156955,-2.97219 1.43158,0.655415 1.94394,1.81043 1.81863,3.32241 1.06404,-0.398871 2.35163,0.0115149 3.04968,0.876065 -0.784672,0.273245 -1.854,0.556656 -2.33638,1.29174 -0.175835,-1.00667 0.969947,-1.3405 1.49974,-1.47567 -1.15387,-0.598463 -1.71904,-0.64224 -2.71793,0.0128635 0.18818,-1.27473 0.25395,-2.08191 -0.734152,-3.12012 0.0483418,0.681453 -0.000207475,1.82817 -0.736538,2.0649z""/>
   <path id=""_1028048688"" class=""fil10"" d=""M41.7174 31.6986c0.553544,0.551988 0.885401,1.3128 1.08489,2.0566 0.800648,-0.933743 0.785709,-1.92081 0.201666,-2.95217 0.885298,-0.065666 1.66416,-0.778448 1.87599,-1.62028 -0.645975,0.0631763 -1.49735,0.212455 -2.08025,-0.150938 0.205089,0.771601 1.12711,0.633111 1.54704,0.555412 -0.622219,0.802411 -1.00885,1.0186 -1.93191,0.881148 0.551055,0.842454 0.862164,1.39351 0.501364,2.4535 -0.18901,-0.499082 -0.598981,-1.29662 -1.19879,-1.22327z""/>
   <path id=""_1028048352"" class=""fil2"" d=""M46.0521 17.505c-1.53833,-0.295445 -2.78577,-0.0374493 -3.61889,1.00792 1.33998,-0.598981 2.52923,-0.903555 3.61889,-1.00792z""/>
   <path id=""_1028048256"" class=""fil2"" d=""M46.6412 19.4224c-1.85172,-0.701993 -3.46142,-0.651576 -4.72619,0.469413 1.79902,-0.454994 3.34637,-0.576055 4.72619,-0.469413z""/>
   <path id=""_1028048160"" class=""fil2"" d=""M46.4667 23.0513c-1.18769,-1.0213 -2.39821,-1.41778 -3.64088,-0.925237 1.46032,0.146685 2.64365,0.473874 3.64088,0.925237z""/>
   <path id=""_1028048112"" class=""fil2"" d=""M49.3184 17.3379c1.05947,-2.19644 1.16995,-4.17648 -0.0697117,-5.84801 0.365468,2.25557 0.348351,4.16673 0.0697117,5.84801z""/>
   <path id=""_1028047656"" class=""fil2"" d=""M6.11191 23.0359c0.228742,-2.40329 2.32227,-3.39938 4.38198,-3.32386 -2.04664,0.965694 -3.42718,1.66551 -4.38198,3.32386z""/>
   <path id=""_1028047632"" class=""fil2"" d=""M31.0929 0.578441c2.18793,-1.33127 4.36362,-0.184134 5.60702,1.61447 -2.12009,-1.12649 -3.5913,-1.85566 -5.60702,-1.61447z""/>
   <ellipse id=""_1028047368"" class=""fil1"" transform=""matrix(-0.783478 1.15905 -1.15905 -0.783478 33.345 13.1811)"" rx=""0.62004"" ry=""0.92783""/>
   <ellipse id=""_1028046192"" class=""fil1"" transform=""matrix(0.440135 1.32798 1.32798 -0.440135 15.8044 14.1528)"" rx=""0.62004"" ry=""0.92783""/>
   <path id=""_852362320"" class=""fil2"" d=""M17.46 35.2724c-1.53117,0.330612 -2.57788,1.05657 -2.93515,2.34468 0.998372,-1.07586 1.9734,-1.82184 2.93515,-2.34468z""/>
   <path id=""_852355288"" class=""fil2"" d=""M16.773 34.7362c-1.5653,-0.058923 -2.75922,0.385074 -3.42438,1.54455 1.23375,-0.795046 2.36314,-1.27628 3.42438,-1.54455z""/>
   <path id=""_656239464"" class=""fil11"" d=""M25.9289 36.5604c-9.04282,0.0612052 -9.92718,-8.45971 -10.4401,-8.23397 -0.766103,0.336318 -0.966628,0.313392 -0.627613,-0.375945 0.185587,-0.37719 1.11995,-0.986442 1.78284,-0.567341 0.255817,0.161105 -0.46765,0.404266 -0.293993,0.598255 0.363808,0.925444 1.41716,2.50122 2.67031,2.91389 0.418478,-0.0907705 1.11072,-1.6765 1.29143,-2.11843 0.172516,0.214322 0.26007,0.837786 0.345447,0.927208 2.36231,0.563296 7.69298,0.47626 9.95083,0.139216 0.0682594,-0.273141 -0.0164943,-0.702927 0.0687781,-0.983537 0.187039,0.439329 1.08167,1.60347 1.50171,1.68875 1.24662,-0.429785 2.87717,-1.76748 3.24969,-2.6754 0.18289,-0.14461 -0.564437,-0.450844 -0.311836,-0.615165 0.657075,-0.427814 1.59974,0.168781 1.79051,0.543274 0.348351,0.684876 0.120958,0.68332 -0.649709,0.35748 -0.515991,-0.218679 -1.28552,8.34041 -10.3283,8.40172z""/>
   <path id=""_642728312"" class=""fil6"" d=""M18.6279 32.8612c1.48895,0.713093 8.51904,1.54808 11.4508,0.222829 0,0 0.187765,-1.85193 0.676888,-2.01874 0.48902,-0.166706 1.73781,1.03063 1.73781,1.03063 0,0 1.20564,-0.129153 1.78792,-0.616824 -1.36996,2.17797 -4.85638,4.33323 -8.36095,4.35698 -3.50457,0.0236522 -6.24418,-1.53698 -7.29245,-2.97489z""/>
   <path id=""_642728168"" class=""fil4"" d=""M17.3741 30.8971c0.341712,0.619625 0.693383,1.17327 1.07057,1.56094 4.36424,0.861334 8.18418,1.03561 11.2487,0.253327 0.215567,-0.680104 0.515265,-1.28023 1.06207,-1.64611 0.649087,0.114526 1.29558,0.269925 1.92838,0.638194 0.644004,-0.0538399 1.20823,-0.227186 1.62038,-0.627509 0.183408,-0.476882 0.245651,-0.922021 0.250838,-1.35129 -0.782078,0.71745 -1.54424,1.22307 -2.27269,1.39714 -0.51236,-0.0717865 -1.01632,-0.269718 -1.5126,-0.59421 -3.4083,0.251045 -6.84171,0.340052 -10.3314,0.0394203 -0.43964,0.436839 -0.881148,0.866106 -1.3821,1.02327 -0.607695,-0.0651473 -1.15066,-0.360074 -1.68211,-0.693175z""/>
   <path id=""_634875008"" class=""fil1"" d=""M44.3841 33.4451c-0.777099,-1.02866 -1.30502,-1.79746 -1.75846,-1.49061 -1.22213,0.826478 -0.792452,1.23728 -0.0408727,2.50682 1.40399,2.37072 3.19554,4.63687 5.13325,6.68558 -0.880214,-0.281959 -3.99359,-1.43687 -5.69219,-2.00836 -0.539332,0.687781 -1.41156,1.24361 -1.93014,1.59995 3.0002,-0.309864 5.69727,1.929 9.90456,2.58442 2.75475,0.406548 -5.51304,-9.7417 -5.61615,-9.8778z""/>
   <path id=""_634872416"" class=""fil1"" d=""M43.6999 32.5531c-0.766725,-1.16165 0.204986,-2.56709 0.951793,-3.22852 0.548565,-0.80905 -0.97223,-3.57947 -2.65226,-3.58922 -0.43352,-0.0024897 -0.723778,0.528129 -0.723778,0.528129 0.419826,0.213907 1.43635,0.798262 1.96324,1.50316 0,0 -1.49113,-1.03406 -1.85773,-1.18883 -1.03063,-0.435076 -1.90317,0.275942 -0.773676,1.02897 1.9818,1.3212 0.677096,2.05784 0.226771,3.04927 -0.503958,1.10937 -0.100522,2.4368 1.13728,2.73556 0.413913,-0.0986545 1.72837,-0.838512 1.72837,-0.838512z""/>
   <polygon id=""_475891512"" class=""fil4"" points=""29.9556,16.8278 30.5128,18.3447 32.1439,18.4176 30.8735,19.4163 31.308,20.9901 29.9657,20.0905 28.6033,20.9901 29.044,19.4354 27.7674,18.4176 29.3823,18.3565 ""/>
   <polygon id=""_475891464"" class=""fil4"" points=""17.1599,16.6764 17.717,18.1932 19.3481,18.2661 18.0777,19.2648 18.5122,20.8386 17.1698,19.939 15.8076,20.8386 16.2482,19.2839 14.9716,18.2661 16.5865,18.205 ""/>
   <path id=""_470232424"" class=""fil1"" d=""M7.00198 33.2739c0.776995,-1.02866 1.30492,-1.79757 1.75835,-1.49061 1.22213,0.826478 0.792452,1.23728 0.0408727,2.50682 -1.40399,2.37072 -2.27455,3.36297 -2.98588,4.24381 0.880214,-0.281959 3.48974,-1.52868 5.18834,-2.10017 0.539229,0.687781 1.51467,1.42971 2.03326,1.78605 -3.0002,-0.309864 -5.29654,1.83481 -9.50383,2.49022 -2.75465,0.406444 3.36567,-7.30002 3.46888,-7.43613z""/>
   <path id=""_611443456"" class=""fil1"" d=""M7.68603 32.3818c0.766725,-1.16165 -0.204986,-2.56709 -0.951793,-3.22852 -0.548565,-0.80905 0.97223,-3.57947 2.65226,-3.58922 0.43352,-0.00259344 0.723882,0.528129 0.723882,0.528129 -0.41993,0.213907 -1.43646,0.798158 -1.96334,1.50316 0,0 1.49113,-1.03406 1.85773,-1.18883 1.03063,-0.435076 1.90317,0.275942 0.773676,1.02897 -1.9817,1.3212 -0.677096,2.05784 -0.226771,3.04916 0.503958,1.10947 0.100626,2.4369 -1.13728,2.73567 -0.41381,-0.0986545 -1.72837,-0.838512 -1.72837,-0.838512z""/>
   <path id=""_555840504"" class=""fil1"" d=""M47.0705 30.7587c-0.777099,-1.02866 -1.30502,-1.79757 -1.75846,-1.49061 -1.22213,0.826374 -0.792452,1.23728 -0.0408727,2.50682 1.40399,2.37072 3.19554,4.63687 5.13325,6.68548 -0.880214,-0.281959 -3.5276,-1.65078 -5.2262,-2.22227 -0.539332,0.687781 -1.87755,1.45762 -2.39603,1.81396 3.0002,-0.309864 5.69727,1.929 9.90456,2.58442 2.75465,0.406444 -5.51314,-9.7417 -5.61626,-9.8778z""/>
   <path id=""_634873784"" class=""fil1"" d=""M46.3864 29.8666c-0.766829,-1.16155 0.204986,-2.56699 0.95169,-3.22842 0.548669,-0.80905 -0.97223,-3.57947 -2.65226,-3.58922 -0.43352,-0.00259344 -0.723778,0.528129 -0.723778,0.528129 0.41993,0.213907 1.43646,0.798158 1.96324,1.50316 0,0 -1.49113,-1.03416 -1.85763,-1.18883 -1.03063,-0.43518 -1.90317,0.275839 -0.773676,1.02897 1.9817,1.3211 0.676992,2.05784 0.226667,3.04916 -0.503958,1.10947 -0.100522,2.4369 1.13738,2.73567 0.41381,-0.0986545 1.72837,-0.838616 1.72837,-0.838616z""/>
   <path id=""_411606056"" class=""fil1"" d=""M5.64458 29.4547c0.98696,-0.829383 1.67308,-1.46115 2.04664,-1.06072 1.00698,1.07825 0.496489,1.38282 -0.519103,2.45257 -1.89788,1.99788 -2.96783,2.77083 -3.8578,3.47086 0.920983,-0.0785294 4.24391,-0.768593 6.02685,-0.946503 0.372626,0.790689 0.661432,1.51685 1.08271,2.25142 -2.85538,-0.9714 -5.57269,0.606969 -9.81981,0.307064 -2.77592,-0.218368 4.90959,-6.36503 5.04051,-6.47468z""/>
   <path id=""_857124344"" class=""fil1"" d=""M6.51047 28.7376c1.00657,-0.961233 0.372833,-2.54801 -0.207475,-3.35944 -0.354264,-0.911024 1.74632,-3.2723 3.38621,-2.90704 0.423146,0.0942976 0.587674,0.67637 0.587674,0.67637 -0.456965,0.114838 -1.57827,0.457587 -2.24914,1.02721 0,0 1.68429,-0.675332 2.0761,-0.744318 1.1018,-0.194301 1.79373,0.693487 0.524602,1.17566 -2.22652,0.84567 -1.11912,1.85493 -0.901273,2.92167 0.24368,1.19392 -0.445657,2.3979 -1.71904,2.41294 -0.38134,-0.188491 -1.49766,-1.20305 -1.49766,-1.20305z""/>
  </g>
 </g>
            </svg>
          </div>
      </div>
    </div>
    </div>
  </body>
</html>";

			// WriteAllText creates or overwrites a file, but the existence check above means it
			// only ever creates one here.
			File.WriteAllText(offlineFilePath, htmlString);
			return true;
		}

		/// <summary>
		/// Runs on a worker thread started by btnFinish_Click, so every control change must go
		/// through UpdateGui. The report file is always rewritten from scratch. Whether the upgrade
		/// succeeds or fails, m_fInstalled ends up true, so the next Finish click closes the wizard
		/// instead of upgrading again.
		/// </summary>
		private void SubTask()
		{
			// These are the worker's first messages. UpdateGui blocks until each one is shown, so
			// the waiting state is visible before any file work starts.
			UpdateGui(GuiChanges.SetInfoText, "Upgrading please wait...");
			UpdateGui(GuiChanges.SetWaitCursor);

			// The delete and the open below need the log directory. File.Delete ignores a missing
			// file but throws when the directory itself is missing.
			Directory.CreateDirectory(FileUtil.JoinPath(m_strFolderPath, "log"));
			// The old report is removed first, so the log only describes this run.
			File.Delete(m_strFolderPath+"\\log\\UpgradeReport.txt");
			// Because the old report was just deleted, OpenOrCreate starts an empty file. The
			// writer wraps this stream, and both are closed near the end of the method.
			FileStream f = new FileStream(m_strFolderPath+"\\log\\UpgradeReport.txt",FileMode.OpenOrCreate);
			TextWriter ts = new StreamWriter(f);

            // While app_offline.htm exists in the site root, ASP.NET shuts the application down
            // and serves this page instead. That keeps the site from running while its files are
            // replaced.
            var offlineFilePath = Path.Combine(m_strFolderPath, "app_offline.htm");
			// Starts false, so the finally block removes nothing when CreateOfflineFile throws
			// before it can return.
			var offlineFileCreated = false;

			try
			{
				// Returns false if a page was already there. In that case the finally block leaves
				// it alone, so an offline page that existed before this run survives it.
				offlineFileCreated = CreateOfflineFile(offlineFilePath);

                // _InstallEShop does all messaging and file work and sets the red error text
                // itself. This branch only finishes the UI and writes the last log line.
                if (_InstallEShop(ts))
                {
                    UpdateGui(GuiChanges.EnableFinish);
                    // Set after EnableFinish has been applied. From now on a Finish click closes
                    // the wizard, and a call to _InstallEShop returns true at once.
                    m_fInstalled = true;

                    // The summary is emptied before the reboot note replaces it, so the settings
                    // list from InitializeComponents is gone.
                    UpdateGui(GuiChanges.SetSummaryText, "");

                    UpdateGui(GuiChanges.MaxProgressbar);

                    UpdateGui(GuiChanges.SetInfoTextGreen);
                    UpdateGui(GuiChanges.SetInfoText, "eShop was upgraded successfully. Click the link below to launch the eShop.\nLogin with User: Administrator, Password: (blank), to administer the eShop.");

                    UpdateGui(GuiChanges.SetSummaryText, "\n\nNOTE: If the site is not working you may need to reboot the computer. This is because the IIS needs to reload some of the copied DLL's)");

                    // Dns.GetHostName gives the local computer name. A URL without the marker is
                    // left unchanged.
                    m_webUrl = m_webUrl.Replace("<this machine>", Dns.GetHostName());

                    if (!m_webUrl.StartsWith("http://", StringComparison.InvariantCultureIgnoreCase))
                    {
                        m_webUrl = "http://" + m_webUrl;
                    }

                    // The empty string passes ChangeGui's null check, so this clears the success
                    // message set a few lines above and leaves the link as the visible result.
                    UpdateGui(GuiChanges.SetInfoText, string.Empty);
                    UpdateGui(GuiChanges.SetLinkText, m_webUrl);
                    UpdateGui(GuiChanges.FinishFocus);

                    ts.WriteLine("\n\n" + DateTime.Now.ToShortDateString() + " - " + DateTime.Now.ToLongTimeString() + " : Upgrade Client and Server completed successfully");
                }
                else
                {
                    ts.WriteLine("\n\n" + DateTime.Now.ToShortDateString() + " - " + DateTime.Now.ToLongTimeString() + " : Upgrade failed abnomally.");
                    UpdateGui(GuiChanges.EnableFinish);
                    // This is set on failure too, so Finish then closes the dialog. The link shows
                    // the report path instead of the shop URL.
                    m_fInstalled = true;
                    UpdateGui(GuiChanges.MaxProgressbar);
                    UpdateGui(GuiChanges.SetLinkText, m_strFolderPath + "\\log\\UpgradeReport.txt");
                }
			}
			finally
			{
				// The offline page is removed on both success and failure, including when an
				// exception escapes. Only a page this run created is removed.
				if(offlineFileCreated && File.Exists(offlineFilePath))
					File.Delete(offlineFilePath);

				// Update web.config to trigger App domain reload !
				try
				{
					// Touching web.config makes ASP.NET reload the application domain, so the new
					// binaries and config are picked up. Failure is ignored because the upgrade
					// result is already decided.
					File.SetLastWriteTimeUtc(Path.Combine(m_strFolderPath, "web.config"), DateTime.UtcNow);
				}
				catch {}
			}

			// Closing the writer also closes the FileStream under it, so the following f.Close has
			// no further effect.
			ts.Flush();
			ts.Close();
			f.Close();


			// These run after both outcomes. Back, Next and Cancel are turned off and Finish is
			// relabelled, so the only way out is the Close button that btnFinish_Click now
			// handles.
			UpdateGui(GuiChanges.DisableBack);
			UpdateGui(GuiChanges.DisableNext);
			UpdateGui(GuiChanges.SetFinishButtonText, TXT_CLOSE);
			UpdateGui(GuiChanges.DisableCancel);
			UpdateGui(GuiChanges.SetArrowCursor);
		}

        /// <summary>
        /// The upgrade has two phases. First the application server upgrades the shop data. Then
        /// the files are written locally by _InstallFiles. It returns false after putting a red
        /// message in lblInfo; the caller only writes the log line.
        /// </summary>
        private bool _InstallEShop(TextWriter ts)
		{
			// Both buttons stay disabled for the whole run. SubTask turns Finish back on when the
			// run ends, on success and on failure.
			UpdateGui(GuiChanges.DisableNext);
			UpdateGui(GuiChanges.DisableFinish);

			// If the shop is already installed, this returns success without sending anything to
			// the server again.
			if(m_fInstalled)
				return true;

			// The reset happens only when a real run starts, so the early return above leaves the
			// bar as it was.
			UpdateGui(GuiChanges.ResetProgressBar);

			if(m_FusionClient == null)
			{
				UpdateGui(GuiChanges.SetInfoTextRed);
				UpdateGui(GuiChanges.SetInfoText, "Error: Not a valid connection to Evvilix Application Server. Please restart the Wizard!");
				
				return false;
			}

			// Every setting collected by the wizard is sent in one request. Empty strings are sent
			// as they are, not left out.
			IMessageBody body = new MessageBody();

			body["globalserver"] = m_globalServer;
			body["globalcompany"] = m_globalCompany;
			body["globallogin"] = m_globalLogin;
			body["globalpassword"] = m_globalPassword;

			body["dbconnectionserver"] = m_dbCompanyServer;
			body["dbconnectionname"] = m_dbCompanyDatabase;
			body["dbconnectionlogin"] = m_dbCompanyLogin;
			body["dbconnectionpassword"] = m_dbCompanyPassword;

			body["zpiderdbserver"] = m_EvvilixDBServer;
			body["zpiderdblogin"] = m_EvvilixDBLogin;
			// EvvilixDbOwner is null unless code inside the assembly has set it through its
			// internal setter.
			body["zpiderowner"] = EvvilixDbOwner;
			body["zpiderdbpassword"] = m_EvvilixDBPassword;
			body["zpiderdbname"] = m_EvvilixDBName;

			// The URL is sent before the "<this machine>" marker is replaced, because SubTask
			// replaces it only after a successful upgrade.
			body["url"] = m_webUrl;

			// An id of "eShop.Shop1" gives the name "Shop1". The 6 is the length of "eShop.".
			// Without that prefix, no name is sent.
			if(!string.IsNullOrEmpty(m_strEshopUserId) && m_strEshopUserId.StartsWith("eShop.", StringComparison.InvariantCulture))
			{
				body["name"] = m_strEshopUserId.Substring(6);
			}

			if(m_fBusiness)
			{
				body["erp"] = "Business";			
			}
			else
			{
				body["erp"] = "Global";
			}

			// The first of the seven IncreaseProgressBar steps of a full run. Two happen in this
			// method and five in _InstallFiles.
			UpdateGui(GuiChanges.IncreaseProgressBar);
			UpdateGui(GuiChanges.SetInfoText, "Upgrading on Evvilix Application Server...");

			// Log lines carry the local short date and long time, formatted by the current
			// culture.
			ts.WriteLine(DateTime.Now.ToShortDateString() + " - " + DateTime.Now.ToLongTimeString() + " : Upgrade of eShop started");

			// The call blocks this worker thread for up to 180000 units. A null answer is treated
			// as a lost connection.
			IMessage answer = m_FusionClient.SendRequestMessage(body, "eShop.System", "UpgradeEshop", 180000);

			UpdateGui(GuiChanges.IncreaseProgressBar);
			UpdateGui(GuiChanges.SetInfoText, "Upgrade on Evvilix Application Server complete!");

			// The three checks run in this order, so an error code is only read from an answer
			// that exists, and the body only from an answer that reports no error.
			if(answer == null)
			{
				UpdateGui(GuiChanges.SetInfoTextRed);
				UpdateGui(GuiChanges.SetInfoText, "Lost connection to Evvilix Application Server. Please restart the Wizard!");
				return false;
			}
			if(answer.Head.ErrorCode!= 0)
			{
				UpdateGui(GuiChanges.SetInfoTextRed);
				UpdateGui(GuiChanges.SetInfoText, "Error received from Evvilix Application Server: (" + answer.Head.ErrorCode + ") " + answer.Head.ErrorMessage);
				return false;
			}
			if(answer.Body == null)
			{
				UpdateGui(GuiChanges.SetInfoTextRed);
				UpdateGui(GuiChanges.SetInfoText, "Error in communication with Evvilix Application Server. No body in answer");
				return false;
			}
			try
			{
				// The server's answer supplies the account and repository for the file phase.
				// userid and password end up in the saved connection config.
				string userId = (string)answer.Body["userid"];
				string pwd = (string)answer.Body["password"];
				string client = (string)answer.Body["client"];
				// Uses "as" here, so a missing repository arrives as null. The other three values
				// use a direct cast, so a value of another type throws and lands in the catch
				// below.
				string repository = (answer.Body["repository"] as string);

				ts.WriteLine(DateTime.Now.ToShortDateString() + " - " + DateTime.Now.ToLongTimeString() + " : Upgrade Evvilix Application Server complete");

				ts.WriteLine(DateTime.Now.ToShortDateString() + " - " + DateTime.Now.ToLongTimeString() + " : Upgrade files started");

				// When _InstallFiles returns false, it has already shown its own message, so
				// control falls through to the final return false without a second message.
				if (_InstallFiles(repository, userId, pwd, client, ts))
				{
					return true;
				}
			}
			catch (Exception ex)
			{
				UpdateGui(GuiChanges.SetInfoTextRed);
				UpdateGui(GuiChanges.SetInfoText, "Error occurred during upgrade.\n" + ex.ToString());
			}

			return false;
		}

        /// <summary>
        /// Prepares IIS for the shop folder, fetches the "Web" file area from the server and writes
        /// every attachment. It then saves the connection config. It returns false when the server
        /// reports an error or any single file failed. Files that did succeed stay written.
        /// </summary>
        private bool _InstallFiles(string repository, string userId, string password, string client, TextWriter ts)
		{
			WebServerTools  functions= new WebServerTools();
			UpdateGui(GuiChanges.SetInfoText, "Check or update ASP.NET on IIS...");
			// Each IIS step is announced in lblInfo and written to the report before it runs, so
			// after an exception the report shows the last step reached.
			ts.WriteLine("Check or update ASP.NET on IIS");
			functions.InstallAspNet();
			UpdateGui(GuiChanges.SetInfoText, "Setting directory access rights...");
			ts.WriteLine("Setting directory access rights for: " + m_strFolderPath);
			functions.SetDirectoryAccessRights(m_strFolderPath);
			UpdateGui(GuiChanges.SetInfoText, "Updating IIS script maps...");
			// Each IIS application mapped to the shop folder gets its script maps updated and is
			// moved to its own pool, named by application name and site id.
			foreach (WebServerTools.WebApplicationEntry entry in functions.SearchWebApplication(null, this.m_strFolderPath))
			{
				ts.WriteLine("Updating script maps for " + entry.Name + " with metabase path " + entry.Path);
				UpdateGui(GuiChanges.SetInfoText, "Updating IIS script maps for " + entry.Path);

				bool ok = functions.UpdateIisScriptMaps(entry.Path);

				// The result only picks the report line. A failed script map update does not stop
				// the loop or fail the upgrade.
				ts.WriteLine(ok ? "Script maps successfully updated." : "Script maps update failed");

				// assign to version specific application pool

				string appPool = String.Format("Evvilix 4.0 CLR {0} {1}", entry.Name, entry.SiteId);

				try
				{
					UpdateGui(GuiChanges.SetInfoText, "Creating application pool " + appPool);

					ts.WriteLine("Create or update the application pool: " + appPool);

					// A failure to create the pool is only logged. The assignment below still
					// runs, because the pool may already exist.
					if (functions.CreateApplicationPool(appPool))
					{
						ts.WriteLine(String.Format("Application pool {0} created successfully", appPool));
					}
				}
				catch (Exception e)
				{
					ts.WriteLine("Unable to created application pool: " + e.Message);
				}

                UpdateGui(GuiChanges.SetInfoText, "Setting application pool " + appPool + " to " + entry.Path);
				// This call sits outside the try above, so an exception here leaves _InstallFiles
				// and is caught by _InstallEShop, which fails the upgrade.
				functions.AssignApplicationPoolToSite(appPool, entry.SiteId, entry.Name);
			}

			// Config must exist before the connection config is saved into it below.
			// CreateDirectory does nothing for a folder that already exists.
			Directory.CreateDirectory(m_strFolderPath+"\\Config");
			Directory.CreateDirectory(m_strFolderPath+"\\App_Data");

			UpdateGui(GuiChanges.IncreaseProgressBar);
			UpdateGui(GuiChanges.SetInfoText, "Getting files from Evvilix Application Server");

			// The second request asks for the "Web" file area of the repository that the first
			// answer named. The files come back as attachments of the answer.
			MessageBody body = new MessageBody();
			body["repository"] = repository;
			body["filearea"] = "Web";


			//Request a file from server
			IMessage answer =   m_FusionClient.SendRequestMessage(body, "Fusion.Files", "GetFiles", 240000);

			UpdateGui(GuiChanges.IncreaseProgressBar);
			UpdateGui(GuiChanges.SetInfoText, "Files gotten from Evvilix Application Server");


			// The same message is shown when no answer arrives and when the answer has no
			// attachments.
			if (answer != null && answer.Attachments != null)
			{
				UpdateGui(GuiChanges.IncreaseProgressBar);
				// An answer that has attachments but also reports an error still fails here,
				// before any file is written.
				if (answer.Head.ErrorCode != 0)
				{
					UpdateGui(GuiChanges.SetInfoTextRed);
					UpdateGui(GuiChanges.SetInfoText, "Error occurred while copying files. Error from Evvilix Application Server:\n\n(" + answer.Head.ErrorCode + ") " + answer.Head.ErrorMessage);
					return false;
				}
				UpdateGui(GuiChanges.IncreaseProgressBar);

				ts.WriteLine(DateTime.Now.ToShortDateString() + " - " + DateTime.Now.ToLongTimeString() + " : Files received from Evvilix Application Server");

				bool hasErrors = false;

				ts.WriteLine("File copying started: " + DateTime.Now.ToShortDateString() + " - " + DateTime.Now.ToLongTimeString());
				// Counts only attachments that _UpgradeFile finished without throwing; an excluded
				// one still counts. For example, 10 attachments with 2 failures log "Number of
				// files copied: 8", and the run fails.
				int number_of_files = 0;
				UpdateGui(GuiChanges.IncreaseProgressBar);
				//Copy the files
				for (int i = 0; i < answer.Attachments.AttachmentCount; i++)
				{
					// One bad file does not stop the loop. The error is logged, the rest are still
					// copied, and the whole upgrade is then reported as failed.
					try
					{
						IAttachment att = answer.Attachments[i];

                        // The returned path is not used here. An excluded file returns null
                        // without throwing, so it does not set hasErrors.
                        _UpgradeFile(att, ts);
						number_of_files++;
					}
					catch (Exception ex)
					{
						ts.WriteLine(ex.Message);
						// _UpgradeFile wraps every failure in an ApplicationException with the
						// original as InnerException. This line therefore logs the underlying
						// cause after the wrapper's line, which names the attachment and target.
						ts.WriteLine(" -> " + ex.InnerException.Message);
						hasErrors = true;
					}
				}
				ts.WriteLine("File copy ended at " + DateTime.Now.ToShortDateString() + " - " + DateTime.Now.ToLongTimeString());

				ts.WriteLine("Number of files copied: " + number_of_files);

				// Save connection info to eshop

				FusionConnectionConfig config = new FusionConnectionConfig();

				// The connection settings come from the server's first answer. Only the server
				// address is taken from the current client connection. They are saved even when
				// some files failed.
				config.User = userId;
				config.SetPassword(password);
				config.FusionServer = m_FusionClient.m_fusionConnectionConfig.FusionServer;
				
				// The file is written under Config in the shop folder, which was created earlier
				// in this method.
				ConfigFile<FusionConnectionConfig> connConfig = new ConfigFile<FusionConnectionConfig>(m_strFolderPath + "\\Config\\eShopConnection.config");

				connConfig.SaveConfiguration(config);

                // Runs even when some files failed, and before the result is decided, so the two
                // assemblies are gone in both cases.
                _PostUpgradeActions();

				if (hasErrors)
				{
					UpdateGui(GuiChanges.SetInfoTextRed);
					UpdateGui(GuiChanges.SetInfoText, "The eShop upgrade failed. Click the link below to view the Upgrade Report.");
					// The failure message and the report link are set here. SubTask's failure
					// branch then adds only its log line and sets the same link again.
					UpdateGui(GuiChanges.SetLinkText, m_strFolderPath+"\\log\\UpgradeReport.txt");
					return false;
				}
				else
				{
					return true;
				}
				
			}
			else
			{
				UpdateGui(GuiChanges.SetInfoTextRed);
				UpdateGui(GuiChanges.SetInfoText, "Lost connection to Evvilix Application Server. Please restart the Wizard!");

				return false;
			}
		}

		/// <summary>
		/// Created once per instance and then reused, so every backup from one run lands in the
		/// same folder. "hh" is the 12-hour clock, so 02:15 and 14:15 both give "...-0215".
		/// </summary>
		private string BackupCatalog
		{
			get
			{
                if (string.IsNullOrEmpty(m_backupCatalog))
                {
                    // With m_strFolderPath "C:\shop", backups go to "C:\shop\_backup\" followed by
                    // the time stamp folder.
                    m_backupCatalog = Path.Combine(m_strFolderPath, "_backup");
                    m_backupCatalog = Path.Combine(m_backupCatalog, DateTime.Now.ToString("ddMMyyyy-hhmm"));
                }
                return m_backupCatalog;
			}
		}

		private string VersionCatalog
		{
			get
			{
                if (string.IsNullOrEmpty(m_versionCatalog))
                {
                    m_versionCatalog = Path.Combine(m_strFolderPath, "_versions");
                    // The folder is named after the file version of the assembly that contains
                    // this class. For example, a held-back theme file from one run sits under
                    // "C:\shop\_versions\<that version>\Themes\site.css".
                    m_versionCatalog = Path.Combine(m_versionCatalog, FileVersionInfo.GetVersionInfo(this.GetType().Assembly.Location).FileVersion);
                }
                return m_versionCatalog;
			}
		}

        /// <summary>
        /// Sent to the server as "zpiderowner". Only code inside the same assembly can set it.
        /// </summary>
        public string EvvilixDbOwner { get; internal set; }

        /// <summary>
        /// Removes two assemblies from bin after the upgrade. The attributes are reset first
        /// because deleting a read-only file throws.
        /// </summary>
        private void _PostUpgradeActions()
        {
            // Cleanup obsolete files
            FileInfo file = new FileInfo(Path.Combine(m_strFolderPath, @"bin\Evvilix.eShop.Web.Admin.dll"));

            // Each file is removed only if present, so running the cleanup on a folder that never
            // had these assemblies does nothing.
            if (file.Exists)
            {
                file.Attributes = FileAttributes.Normal;
                file.Delete();
            }

            file = new FileInfo(Path.Combine(m_strFolderPath, @"bin\Win32Security.dll"));

            if (file.Exists)
            {
                file.Attributes = FileAttributes.Normal;
                file.Delete();
            }
        }

		/// <summary>
		/// Writes one attachment under m_strFolderPath. It returns the path written, or null when
		/// the file was excluded. Any failure is wrapped in an ApplicationException that carries
		/// the attachment name and target path, and the caller logs the inner message.
		/// </summary>
		private string _UpgradeFile(IAttachment att, TextWriter logFile)
		{
            // docgroup names the subfolder the attachment belongs in. A missing or non-string
            // value and an empty name both become empty strings, so Path.Combine below never gets
            // null.
            var docGroup = att["docgroup"] as string;
            var name = att.Name;

            if (string.IsNullOrEmpty(docGroup))
                docGroup = string.Empty;

            if (string.IsNullOrEmpty(name))
                name = string.Empty;

            // remove leading "default_"
            var sep = name.IndexOf('_');

            // Everything up to and including the first underscore is dropped, whatever comes
            // before it. "default_site.css" becomes "site.css", "default_my_file.css" becomes
            // "my_file.css", and a name with no underscore stays as it is.
            if (sep >= 0)
                name = name.Substring(sep + 1);
            
            // construct target path
            var folder = Path.Combine(docGroup, name);
            var targetPath = Path.Combine(m_strFolderPath, folder);
            // FileInfo caches its state on first use, so Exists tells whether the file was there
            // before this call wrote anything. It serves both the backup test and the overwrite
            // choice.
            var file = new FileInfo(targetPath);
            try
            {
                // Rooted paths and paths that use ".." to climb out of the shop folder are
                // refused, so an attachment name can only write inside m_strFolderPath.
                if (Path.IsPathRooted(folder) || !IsInsideFolder(m_strFolderPath, targetPath))
                    throw new InvalidOperationException("Target path is outside the eShop folder: " + folder);

                // UpgradeConditions are tried in array order and only the first match counts, so
                // the specific patterns must stay ahead of the ".+" catch-all.
                foreach (var entry in UpgradeConditions)
                {
                    if (entry.IsMatch(folder))
                    {
                        // The current file is copied to the same relative path under
                        // BackupCatalog, overwriting any copy made earlier in the same run.
                        if ((entry.Action & UpgradeActions.Backup) == UpgradeActions.Backup && file.Exists)
                        {
                            var copy = Path.Combine(BackupCatalog, folder);
                            Directory.CreateDirectory(Path.GetDirectoryName(copy));
                            File.Copy(targetPath, copy, true);
                        }
                        
                        if ((entry.Action & UpgradeActions.Upgrade) == UpgradeActions.Upgrade)
                        {
                            // A new file is always written in place. An existing file is replaced
                            // only when Override is set; otherwise the new copy goes under
                            // VersionCatalog, so the site's own version stays untouched.
                            if (!file.Exists || (entry.Action & UpgradeActions.Override) == UpgradeActions.Override)
                            {
                                // FullName is the absolute form of the target, so the write below
                                // uses the resolved path.
                                targetPath = file.FullName;
                                break;
                            }
                            else
                            {
                                // For an existing "Themes\site.css", the third table entry matches
                                // with Upgrade only. The new file therefore goes to
                                // VersionCatalog\Themes\site.css, and the file in the shop is left
                                // as it was.
                                targetPath = Path.Combine(VersionCatalog, folder);
                                break;
                            }
                        }

                        // This is reached only when the entry that matched carries no Upgrade
                        // flag.
                        logFile.WriteLine("Excluded from upgrade " + name);
                        return null;
                    }
                }

				// Creates the parent folders of whichever target was chosen, either the shop path
				// or the version copy.
				Directory.CreateDirectory(Path.GetDirectoryName(targetPath));

                // Shows the path being written, so the label follows the copy file by file.
                UpdateGui(GuiChanges.SetInfoText, targetPath);
                // The attachment content is a byte array, a path to a file on disk or an open
                // stream, and each case casts Content to that type.
                switch (att.ContentType)
                {
                    case AttachmentContentType.Binary:
                        // FileMode.Create replaces any existing file, truncating it first.
                        using (FileStream fs = new FileStream(targetPath, FileMode.Create))
                        {
                            BinaryWriter bw = new BinaryWriter(fs);
                            // Write(byte[]) writes the raw bytes with no length prefix, so the
                            // file holds exactly the attachment content.
                            bw.Write((byte[])att.Content);
                            bw.Flush();
                            fs.Close();
                        }
                        break;
                    case AttachmentContentType.FilePath:
                        string filePath = (string)att.Content;
                        //Copy the file.
                        File.Copy(filePath, targetPath, true);
                        // The temporary file that the attachment pointed to is deleted after the
                        // copy.
                        File.Delete(filePath);
                        break;
                    case AttachmentContentType.Stream:
                        using (FileStream fs = new FileStream(targetPath, FileMode.Create))
                        {
                            BinaryWriter bw = new BinaryWriter(fs);
                            // The stream is copied in 64 KiB chunks, so a large attachment is
                            // never held in memory at once.
                            byte[] buffer = new byte[65536];
                            int i = 0;
                            do
                            {
                                // Read returns 0 at end of stream. That final write of 0 bytes
                                // does nothing, and then the loop ends.
                                i = ((Stream)att.Content).Read(buffer, 0, 65536);
                                bw.Write(buffer, 0, i);
                            } while (i > 0);
                            ((Stream)att.Content).Close();
                            bw.Flush();
                            fs.Close();
                        }
                        break;
                }

                return targetPath;
            }
            catch (Exception e)
            {
                // The message names the final target, which is the VersionCatalog path when the
                // file was held back rather than written in place.
                throw new ApplicationException("Error while upgrading file: " + att.Name + ". Target file name: " + targetPath + ".", e);
            }
		}

		/// <summary>
		/// Returns true when path resolves to a location under baseFolder. An empty baseFolder
		/// means the current directory. A separator is appended to the root so that a sibling such
		/// as "C:\shop2" does not pass a prefix test against "C:\shop". The comparison ignores
		/// case, as Windows paths do.
		/// </summary>
		private static bool IsInsideFolder(string baseFolder, string path)
		{
			var root = Path.GetFullPath(string.IsNullOrEmpty(baseFolder) ? "." : baseFolder);
			if (!root.EndsWith(Path.DirectorySeparatorChar.ToString()))
				root += Path.DirectorySeparatorChar;
			// GetFullPath resolves ".." first, so "Themes\..\..\x.css" under "C:\shop" becomes
			// "C:\x.css" and fails the prefix test. The shop folder itself fails too unless its
			// path already ends in a separator.
			return Path.GetFullPath(path).StartsWith(root, StringComparison.OrdinalIgnoreCase);
		}
    }
}
