/*
 * Lists the eShops known to an application server and tests whether the selected one can be
 * upgraded on this machine. InitializeComponents starts a worker thread (_LoadData) that requests
 * the eShop list and binds it to the combo box. The test button starts another worker thread
 * (_TestIfEshopCanUpgrade). That thread reads the selected row's eshop and userid and requests the
 * user's connections, which fill the database and server credential fields. It then resolves the
 * eShop URL to a local IIS folder path. Workers change controls only through UpdateGui or Invoke,
 * and the Next button is enabled only after a test passes.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Drawing;
using System.Windows.Forms;
using System.Threading;

using Evvilix.Sys.Lib.Xml;
using Evvilix.Sys.Lib.Collection;
using Evvilix.Sys.Lib.Messaging;
using Evvilix.Fusion.Lib;
using Install.CustomActions;

namespace Evvilix.Lib.WizardGeneral.WizardPages
{
	public class SelectEvvilixClient : System.Windows.Forms.UserControl, IWizardPage
	{
		/// <summary>
		/// Commands that worker threads pass to ChangeGui; only the members with a case in
		/// ChangeGui have any effect, so the progress bar and text members other than the info text
		/// change nothing.
		/// </summary>
		enum GuiChanges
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
		}

		#region Member variables
		/// <summary>
		/// Supplied by the host through ObjectData and used by both worker threads to send
		/// requests; it must be set before InitializeComponents runs, since _LoadData calls it
		/// without a null check.
		/// </summary>
		private FusionConnectionClient	m_FusionClient;
		private bool				m_fBusiness;
		/// <summary>
		/// Set true at the end of a passing test and cleared on every selection change;
		/// InitializeComponents reads it so that Next keeps its state when the page is shown again.
		/// </summary>
		private bool				m_fTestedSuccessfully;
		private string				m_strVersion;
		private string				TXT_DESCRIPTION			= "Select the eShop you want to upgrade";
		private string				TXT_HEADER				= "Select Evvilix eShop";
		private string				m_EvvilixDBLogin			= "";
		private string				m_EvvilixDBName			= "";
		private string				m_EvvilixDBPassword		= "";
		private string				m_EvvilixDBServer		= "";
		private string				m_dbCompanyDatabase		= "";
		private string				m_dbCompanyLogin		= "";
		private string				m_dbCompanyPassword		= "";
		private string				m_dbCompanyServer		= "";
		/// <summary>
		/// Filled only by the FillNonGuiVars command from the selected combo box row.
		/// </summary>
		private string				m_eshop					= "";
		private string				m_globalCompany			= "";
		private string				m_globalLogin			= "";
		private string				m_globalPassword		= "";
		private string				m_globalServer			= "";
		private string				m_strFolderPath			= "";
		private string				m_userid				= "";
		/// <summary>
		/// The test clears this and refills it from the eShop's "url" property; a host part equal
		/// to "&lt;this machine&gt;" is replaced by the default web site id at test time.
		/// </summary>
		private string				m_webUrl				= "http://<this machine>/F0001";
		#endregion

		#region GUI variables
		private System.Windows.Forms.Button btnTest;
		private System.Windows.Forms.ComboBox cboEshopClients;
		private System.Windows.Forms.Label lblInfo;
		private System.Windows.Forms.Label lblSd;
		private System.ComponentModel.Container components = null;
		private System.Windows.Forms.Button	btnFinish;
        private System.Windows.Forms.Button btnNext;
		#endregion

        /// <summary>
        /// Taken from the Owner of the eShop's Database sub-connection; unlike the other credential
        /// fields it is not reset when a test starts, so it keeps its previous value if no such
        /// sub-connection arrives.
        /// </summary>
        public string EvvilixDbOwner { get; private set; }

		#region Constructor
		public SelectEvvilixClient()
		{
			// This call is required by the Windows.Forms Designer.
			InitializeComponent();
		}
		#endregion

		#region Dispose method
		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if(components != null)
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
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
            this.btnTest = new System.Windows.Forms.Button();
            this.cboEshopClients = new System.Windows.Forms.ComboBox();
            this.lblSd = new System.Windows.Forms.Label();
            this.SuspendLayout();
            // 
            // lblInfo
            // 
            this.lblInfo.Location = new System.Drawing.Point(18, 86);
            this.lblInfo.Name = "lblInfo";
            this.lblInfo.Size = new System.Drawing.Size(448, 128);
            this.lblInfo.TabIndex = 7;
            // 
            // btnTest
            // 
            this.btnTest.FlatStyle = System.Windows.Forms.FlatStyle.System;
            this.btnTest.Location = new System.Drawing.Point(290, 46);
            this.btnTest.Name = "btnTest";
            this.btnTest.Size = new System.Drawing.Size(176, 23);
            this.btnTest.TabIndex = 6;
            this.btnTest.Text = "Test if eShop can be upgraded";
            this.btnTest.Click += new System.EventHandler(this.btnTest_Click);
            // 
            // cboEshopClients
            // 
            this.cboEshopClients.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cboEshopClients.Location = new System.Drawing.Point(178, 14);
            this.cboEshopClients.Name = "cboEshopClients";
            this.cboEshopClients.Size = new System.Drawing.Size(288, 21);
            this.cboEshopClients.TabIndex = 5;
            this.cboEshopClients.SelectedIndexChanged += new System.EventHandler(this.cboEshopClients_SelectedIndexChanged);
            // 
            // lblSd
            // 
            this.lblSd.FlatStyle = System.Windows.Forms.FlatStyle.System;
            this.lblSd.Location = new System.Drawing.Point(18, 16);
            this.lblSd.Name = "lblSd";
            this.lblSd.Size = new System.Drawing.Size(152, 16);
            this.lblSd.TabIndex = 4;
            this.lblSd.Text = "Select the eShop to upgrade:";
            // 
            // SelectEvvilixClient
            // 
            this.Controls.Add(this.lblInfo);
            this.Controls.Add(this.btnTest);
            this.Controls.Add(this.cboEshopClients);
            this.Controls.Add(this.lblSd);
            this.Name = "SelectEvvilixClient";
            this.Size = new System.Drawing.Size(484, 240);
            this.ResumeLayout(false);

		}
		#endregion

		#region IWizardPage properties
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
		/// The "as" cast means that any value which is not a FusionConnectionClient leaves the
		/// client null.
		/// </summary>
		public object ObjectData
		{
			get{return m_FusionClient;}
			set{m_FusionClient = value as FusionConnectionClient;}
		}

		/// <summary>
		/// A host-owned button that this page enables and disables; ChangeGui guards it against
		/// null, but InitializeComponents and the selection handler dereference it directly.
		/// </summary>
		public Button Next
		{
			get{return btnNext;}
			set{btnNext = value;}
		}

		public Button Finish
		{
			get{return btnFinish;}
			set{btnFinish = value;}
		}

		public Button Back {get; set;}

		public Button Cancel {get; set;}

		/// <summary>
		/// Sets Next from the last test result, then loads the list on a separate thread so the
		/// page stays responsive; focus is set at once, usually before the list has arrived.
		/// </summary>
		public void InitializeComponents()
		{
			btnNext.Enabled = m_fTestedSuccessfully;
			Thread th = new Thread(new ThreadStart(_LoadData));
			th.Start();

			cboEshopClients.Focus();
		}
		#endregion

		#region Properties

		public string UserId
		{
			get{return m_userid;}
			set{m_userid = value;}
		}

		/// <summary>
		/// The getter casts the DataSource to string[], so after _LoadData binds a DataTable it
		/// returns null. If a string[] is set, no item is a DataRowView and the test reports that
		/// no eShop was selected.
		/// </summary>
		public string[] Eshops
		{
			get{return cboEshopClients.DataSource as string[];}
			set{cboEshopClients.DataSource = value;}
		}

		/// <summary>
		/// Holds the IIS folder path found by the last passing test.
		/// </summary>
		public string FolderPath
		{
			get{return m_strFolderPath;}
			set{m_strFolderPath = value;}
		}

		public string WebUrl
		{
			get{return m_webUrl;}
			set{m_webUrl = value;}
		}

		public string GlobalCompany
		{
			get{return m_globalCompany;}
			set{m_globalCompany = value;}
		}

		public string GlobalLogin
		{
			get{return m_globalLogin;}
			set{m_globalLogin = value;}
		}

		public string GlobalServer
		{
			get{return m_globalServer;}
			set{m_globalServer = value;}
		}

		public string GlobalPassword
		{
			get{return m_globalPassword;}
			set{m_globalPassword = value;}
		}

		public string DBCompanyServer
		{
			get{return m_dbCompanyServer;}
			set{m_dbCompanyServer = value;}
		}

		public string DBCompanyDatabase
		{
			get{return m_dbCompanyDatabase;}
			set{m_dbCompanyDatabase = value;}
		}

		public string DBCompanyLogin
		{
			get{return m_dbCompanyLogin;}
			set{m_dbCompanyLogin = value;}
		}

		public string DBCompanyPassword
		{
			get{return m_dbCompanyPassword;}
			set{m_dbCompanyPassword = value;}
		}

		public bool IsBusinessClient
		{
			get{return m_fBusiness;}
			set{m_fBusiness = value;}
		}

		public string EvvilixDBServer
		{
			get{return m_EvvilixDBServer;}
			set{m_EvvilixDBServer = value;}
		}

		public string EvvilixDBName
		{
			get{return m_EvvilixDBName;}
			set{m_EvvilixDBName = value;}
		}

		public string EvvilixDBLogin
		{
			get{return m_EvvilixDBLogin;}
			set{m_EvvilixDBLogin = value;}
		}

		public string EvvilixDBPassword
		{
			get{return m_EvvilixDBPassword;}
			set{m_EvvilixDBPassword = value;}
		}
		#endregion

		#region Events
		/// <summary>
		/// Each click runs the test on a new thread, so the server request and the IIS lookups do
		/// not block the UI.
		/// </summary>
		private void btnTest_Click(object sender, System.EventArgs e)
		{
			Thread th = new Thread(new ThreadStart(_TestIfEshopCanUpgrade));
			th.Start();
		}
		#endregion

		#region Threads
		private delegate void ChangeGuiCallback(GuiChanges changes, object obj);

		private void UpdateGui(GuiChanges changes)
		{
			UpdateGui(changes, null);
		}

		/// <summary>
		/// Invoke is synchronous, so the worker waits until ChangeGui has finished; FillNonGuiVars
		/// depends on this because its fields are read right after the call returns.
		/// </summary>
		private void UpdateGui(GuiChanges changes, object obj)
		{
			if (this.InvokeRequired)
			{
				ChangeGuiCallback d = new ChangeGuiCallback(ChangeGui);
				this.Invoke(d, new object[]{changes , obj});
			}
			else
			{
				ChangeGui(changes, obj);
			}
		}

		/// <summary>
		/// Runs on the UI thread; commands without a case fall through and do nothing.
		/// </summary>
		private void ChangeGui(GuiChanges changes, object obj)
		{
			string		strTmp = null;

			switch(changes)
			{
				case GuiChanges.SetWaitCursor:
					this.Cursor = Cursors.WaitCursor;
					break;

				case GuiChanges.SetArrowCursor:
					this.Cursor = Cursors.Arrow;
					break;

				case GuiChanges.SetInfoText:
					strTmp = obj as string;
					if(strTmp == null)
						break;

					lblInfo.Text = strTmp;
					break;

				case GuiChanges.SetInfoTextGreen:
					lblInfo.ForeColor = Color.Green;
					break;

				case GuiChanges.SetInfoTextRed:
					lblInfo.ForeColor = Color.Red;
					break;

				case GuiChanges.EnableNext:
					if(btnNext == null)
						break;
					btnNext.Enabled = true;
					break;

				case GuiChanges.DisableFinish:
					if(btnFinish == null)
						break;
					btnFinish.Enabled = false;
					break;

				case GuiChanges.DisableNext:
					if(btnNext == null)
						break;
					btnNext.Enabled = false;
					break;

				case GuiChanges.NextFocus:
					if(btnNext == null)
						break;
					btnNext.Focus();
					break;

				case GuiChanges.FillNonGuiVars:
					// Items are DataRowViews because _LoadData binds a DataTable; a DBNull cell
					// gives null through "as string", which the test then treats as no selection.
					DataRowView rw = cboEshopClients.SelectedItem as DataRowView;
					if(rw != null)
					{
						DataRow dr = rw.Row;
						if(dr != null)
						{
							m_eshop = dr["eshop"] as string;
							m_userid = dr["userid"] as string;
						}
					}
					break;
			}
		}

		/// <summary>
		/// Clears every connection field first so that values from an earlier test cannot carry
		/// over to another eShop. Every failure path sets red text, restores the arrow cursor and
		/// returns before Next is enabled.
		/// </summary>
		private void _TestIfEshopCanUpgrade()
		{
			UpdateGui(GuiChanges.SetWaitCursor);

			// Reset eShop client parameters
			m_webUrl				= "";
			m_globalServer			= "";
			m_globalCompany			= "";
			m_globalLogin			= "";
			m_globalPassword		= "";
			m_dbCompanyServer		= "";
			m_dbCompanyDatabase		= "";
			m_dbCompanyLogin		= "";
			m_dbCompanyPassword		= "";
			m_fBusiness				= false;
			m_EvvilixDBServer		= "";
			m_EvvilixDBName			= "";
			m_EvvilixDBLogin			= "";
			m_EvvilixDBPassword		= "";
			m_userid				= "";

			UpdateGui(GuiChanges.FillNonGuiVars); // Fill Non GUI variables from GIU
			// Both eshop and userid must be non-empty; if either is null or "", the test stops
			// here.
			if((m_eshop == null) || (m_eshop != null && m_eshop.Length == 0) ||
				(m_userid == null || (m_userid != null && m_userid.Length == 0)))
			{
				UpdateGui(GuiChanges.SetInfoTextRed);
				UpdateGui(
					GuiChanges.SetInfoText, 
					"No eShop was selected. Please select an eShop.");
				UpdateGui(GuiChanges.SetArrowCursor);
				return;
			}

			MessageBody			body	= new MessageBody();

			body["userid"] = m_userid;
			// Asks for the connections of the selected row's userid; a null response is treated as
			// a failed connection.
			IMessage response = m_FusionClient.SendRequestMessage(body, "Fusion.User", "GetConnections", 5*1000);
			if(response != null)
			{
				if(response.Head.ErrorCode == 0)
				{
					try
					{
						System.Collections.ICollection connections = response.Body["connections"] as System.Collections.ICollection;
						if(connections != null)
						{
							// The typed loop variable casts each element, and an element of
							// another type throws into the catch below. Later connections
							// overwrite earlier ones: with Business then Global, m_fBusiness ends
							// false and the Global database values win.
							foreach(ConnectionConfiguration con in connections)
							{
								if(con.Type == "Business")
								{
									foreach(ConnectionConfiguration c in con.SubConnections)
									{
										if(c.Type == "Database")
										{
											m_dbCompanyServer = c.Server;
											m_dbCompanyDatabase = c.Source;
											m_dbCompanyLogin = c.LogonId;
											m_dbCompanyPassword = c.Password;
										}
									}
									m_fBusiness = true;
								}
								else if(con.Type == "Global")
								{
									foreach(ConnectionConfiguration c in con.SubConnections)
									{
										if(c.Type == "Database")
										{
											m_dbCompanyServer = c.Server;
											m_dbCompanyDatabase = c.Source;
											m_dbCompanyLogin = c.LogonId;
											m_dbCompanyPassword = c.Password;
										}
										else if(c.Type == "Vaf")
										{
											m_globalServer = c.Server;
											m_globalCompany = c.Company;
											m_globalLogin = c.LogonId;
											m_globalPassword = c.Password;
										}
									}
									m_fBusiness = false;
								}
								else if(con.Type == "eShop")
								{
									foreach(ConnectionConfiguration c in con.SubConnections)
									{
										if(c.Type == "Database")
										{
											m_EvvilixDBServer = c.Server;
											m_EvvilixDBName = c.Source;
											m_EvvilixDBLogin = c.LogonId;
											m_EvvilixDBPassword = c.Password;
                                            EvvilixDbOwner = c.Owner;
										}
									}

									// If the "url" lookup yields no Property, m_webUrl stays empty
									// and the URL check below fails the test.
									Property p1 = ((SmartCollection)con.Props)["url"] as Property;
									if(p1 != null)
									{
										m_webUrl = p1.Value as string;
									}

									Property p2 = ((SmartCollection)con.Props)["versionno"] as Property;
									if(p2 != null)
									{
										m_strVersion = p2.Value as string;
									}
								}
							}
						}
					}
					catch
					{
						UpdateGui(GuiChanges.SetInfoTextRed);
						UpdateGui(
							GuiChanges.SetInfoText, 
							"Error in receiving data from Evvilix Application Server.\n\nPlease restart the Wizard.");
						UpdateGui(GuiChanges.SetArrowCursor);
						return;
					}
				}
				else
				{
					UpdateGui(GuiChanges.SetInfoTextRed);
					UpdateGui(
						GuiChanges.SetInfoText, 
						"Error received from Evvilix Application Server: (" + response.Head.ErrorCode + ") - "
						+ response.Head.ErrorMessage
						+"\n\nPlease restart the Wizard.");
					UpdateGui(GuiChanges.SetArrowCursor);
					return;
				}
			}
			else
			{
				UpdateGui(GuiChanges.SetInfoTextRed);
				UpdateGui(
					GuiChanges.SetInfoText, 
					"Connection with Evvilix Application Server failed.\nPlease restart the Wizard.");
				UpdateGui(GuiChanges.SetArrowCursor);
				return;
			}

			// Verify that client was found on IIS

			if (string.IsNullOrEmpty(m_webUrl))
			{
				UpdateGui(GuiChanges.SetInfoTextRed);
				UpdateGui(
					GuiChanges.SetInfoText, 
					"Error: No URL received for this eShop.\nPlease restart the Wizard.");
				UpdateGui(GuiChanges.SetArrowCursor);
				return;
			}

			// Strips the scheme and splits on '/': "<this machine>/F0001" gives host "<this
			// machine>" and virtual dir "F0001". For "h/a/b", only "a" is used, and "h" alone
			// gives no virtual dir.
			m_webUrl = m_webUrl.Replace("http://", "").Replace("https://", "");
			string[] urlArray = m_webUrl.Split('/');

			string hostHeader = urlArray[0];
			string strVirtualDir = urlArray.Length > 1 ? urlArray[1] : null;

			WebServerTools iis = new WebServerTools();

			// The placeholder host becomes the default web site id as a string, and -1 means no
			// site was found.
			if(hostHeader == "<this machine>")
			{
				int id = iis.GetDefaultWebSite();

				hostHeader = id.ToString();
				if (hostHeader == "-1") // Not found
				{
					UpdateGui(GuiChanges.SetInfoTextRed);
					UpdateGui(
						GuiChanges.SetInfoText, 
						"Cannot find the web site for this eShop. You can only upgrade an existing eShop. Make sure this eShop exists on Internet Information Server.");
					UpdateGui(GuiChanges.SetArrowCursor);
					return;
				}
			}

			// With no virtual directory the site root is used; otherwise the path of that virtual
			// directory is looked up.
			if(string.IsNullOrEmpty(strVirtualDir))
			{
				m_strFolderPath = iis.GetWebSitePath(hostHeader);
			}
			else
			{
				m_strFolderPath = iis.GetVirtualDirPath(hostHeader, strVirtualDir);
			}

			if (string.IsNullOrEmpty(m_strFolderPath)) // Not found
			{
				UpdateGui(GuiChanges.SetInfoTextRed);
				string msg = "Cannot find host: ("+ hostHeader + ") Virtual dir: (" + (strVirtualDir ?? "null") + ")";
				UpdateGui(GuiChanges.SetInfoText, msg);
				UpdateGui(GuiChanges.SetArrowCursor);
				return;
			}

			UpdateGui(GuiChanges.SetInfoTextGreen);
			UpdateGui(
				GuiChanges.SetInfoText,
				"The upgrade test was successful. The selected eShop can be upgraded.\n\nClick the Next button to proceed.");

			// Finished
			m_fTestedSuccessfully = true;
			// Next is enabled only here, after the flag above is set, and focus moves to it so the
			// user can go on.
			UpdateGui(GuiChanges.EnableNext);
			UpdateGui(GuiChanges.NextFocus);
			UpdateGui(GuiChanges.SetArrowCursor);
		}
		#endregion

		#region Work methods

		/// <summary>
		/// Sends an empty request for the eShop list. On success it binds the table to the combo
		/// box; on a server error or no response it shows a red message. The wait cursor is
		/// restored on every path.
		/// </summary>
		private void _LoadData()
		{
			UpdateGui(GuiChanges.SetWaitCursor);
			UpdateGui(
				GuiChanges.SetInfoText, 
				"Please wait, while checking data on Evvilix Application Server.");

			MessageBody			body	= new MessageBody();

			IMessage response = m_FusionClient.SendRequestMessage(body, "eShop.System", "GetEshopList", 5*1000);
			if(response != null)
			{
				if(response.Head.ErrorCode == 0)
				{
					if(response.Body["eshoplist"] is DataTable tb)
					{
						// A computed column used as the display text: eshop "Shop1" with versionno
						// "2.1" shows as "Shop1 (2.1)".
						DataColumn dc = new DataColumn();
						dc.ColumnName = "nameVersion";
						dc.DataType = Type.GetType("System.String");
						dc.Expression = "eshop+' ('+versionno+')'";
						tb.Columns.Add(dc);

						// The binding must happen on the UI thread, so it is invoked directly
						// instead of going through ChangeGui.
						this.Invoke((MethodInvoker)delegate
						{
							cboEshopClients.DataSource = tb;
							cboEshopClients.DisplayMember = "nameVersion";
						});
						// Clears the wait message; if "eshoplist" is not a DataTable, the message
						// stays and the list stays empty.
						UpdateGui(GuiChanges.SetInfoText, "");
					}
				}
				else
				{
					UpdateGui(GuiChanges.SetInfoTextRed);
					UpdateGui(
						GuiChanges.SetInfoText, 
						"Error received from Evvilix Application Server: (" + response.Head.ErrorCode + ") - "
						+ response.Head.ErrorMessage
						+"\n\nPlease restart the Wizard!");
				}
			}
			else
			{
				UpdateGui(GuiChanges.SetInfoTextRed);
				UpdateGui(
					GuiChanges.SetInfoText, 
					"Connection with Evvilix Application Server failed.\nPlease restart the Wizard.");
			}

			UpdateGui(GuiChanges.SetArrowCursor);
		}
		#endregion

		/// <summary>
		/// Any change of selection makes the earlier test invalid, so Next must stay disabled until
		/// the test passes again.
		/// </summary>
		private void cboEshopClients_SelectedIndexChanged(object sender, System.EventArgs e)
		{
			m_fTestedSuccessfully = false;
			btnNext.Enabled = false;
		}
	}
}
