/*
 * Wizard page that collects a database server, database name, login and password, and checks them
 * through a messaging client before the user may go on. A test runs on a worker thread, started
 * either by the Test button or by the wizard calling Test(). The worker never touches controls
 * directly: every change goes through UpdateGui, which hands it to ChangeGui on the UI thread. The
 * test copies the field texts into private strings and sends a TestDbConnection request; if that
 * succeeds, it sends a CheckConnection request whose reply must carry error code 0. Both threads
 * share m_fTestedSuccessfully: once it is true, the setters ignore new values and later tests
 * return at once, while any edit to a field clears it.
 */
using System;
using System.Drawing;
using System.Text;
using System.Windows.Forms;
using System.Threading;

using Evvilix.Sys.Lib.Messaging;

namespace Evvilix.Lib.WizardGeneral.WizardPages
{
	public class GlobalDatabase : System.Windows.Forms.UserControl, IWizardPage
	{
		#region members
		/// <summary>
		/// Each setter returns early once a test has passed, so values pushed in by the wizard
		/// cannot overwrite a configuration that was already accepted.
		/// </summary>
		public string[] SqlServers { set { if(m_fTestedSuccessfully) return; cboDbServerName.DataSource = value; }}
		public string DatabaseServer { get { return cboDbServerName.Text; } set { if(m_fTestedSuccessfully) return; cboDbServerName.Text = value; } }
		public string DatabaseName { get { return txtDBName.Text; } set { if(m_fTestedSuccessfully) return; txtDBName.Text = value; } }
		public string Login { get { return txtDBLogin.Text; } set { if(m_fTestedSuccessfully) return; txtDBLogin.Text = value; } }
		public string Password { get { return txtDBPassword.Text; } set { if(m_fTestedSuccessfully) return; txtDBPassword.Text = value; } }
		private string TXT_DESCRIPTION	= "Which database does your Galbemex Global company use? Select server name, company name and login information";
		private string TXT_HEADER		= "Galbemex Global Database";
		protected Button btnNext;
		private System.Windows.Forms.Button btnDbTest;
		private System.Windows.Forms.Button btnFinish;
	
		private readonly System.ComponentModel.Container components = null;
		private System.Windows.Forms.Label lblDBLogin;
		protected System.Windows.Forms.TextBox txtDBLogin;
		private System.Windows.Forms.Label lblDBServerName;
		protected System.Windows.Forms.ComboBox cboDbServerName;
		private System.Windows.Forms.Label lblInfo;
		private System.Windows.Forms.Label lblDBName;
		protected System.Windows.Forms.TextBox txtDBName;
		private System.Windows.Forms.Label lblDBPassword;
		protected System.Windows.Forms.TextBox txtDBPassword;
		/// <summary>
		/// Supplied through ObjectData; when it is null (or not a FusionConnectionClient), every
		/// test fails with a red error message and sends no request.
		/// </summary>
		private FusionConnectionClient m_FusionClient;
		protected bool m_fTestedSuccessfully	= false;
		/// <summary>
		/// Copies of the control texts, taken on the UI thread by FillNonGuiVars, so the worker
		/// thread builds requests from plain strings instead of reading controls.
		/// </summary>
		private string m_dbLogin				= "";
		private string m_dbName					= "";
		private string m_dbPassword				= "";
		private string m_dbServer				= "";
		
		/// <summary>
		/// Set only after a successful Test(); InitializeComponents then keeps the inputs and the
		/// Test button disabled.
		/// </summary>
		private bool m_fDissable			= false;

		/// <summary>
		/// Each value names one UI action that ChangeGui performs on the UI thread, optionally with
		/// an argument.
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
			DisableAll,
			EnableAll,
			FillNonGuiVars,
			NextFocus
		}
		#endregion members			

		public GlobalDatabase()
		{
			InitializeComponent();
		}
		
		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if (components != null) components.Dispose();
			}
			base.Dispose( disposing );
		}

		#region Windows Form Designer generated code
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
			this.lblInfo.Location = new System.Drawing.Point(18, 134);
			this.lblInfo.Name = "lblInfo";
			this.lblInfo.Size = new System.Drawing.Size(440, 72);
			this.lblInfo.TabIndex = 49;
			// 
			// cboDbServerName
			// 
			this.cboDbServerName.Location = new System.Drawing.Point(146, 14);
			this.cboDbServerName.Name = "cboDbServerName";
			this.cboDbServerName.Size = new System.Drawing.Size(304, 21);
			this.cboDbServerName.TabIndex = 40;
			this.cboDbServerName.SelectedIndexChanged += new System.EventHandler(this.txtDBName_TextChanged);
			this.cboDbServerName.TextChanged += new System.EventHandler(this.txtDBName_TextChanged);
			// 
			// btnDbTest
			// 
			this.btnDbTest.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.btnDbTest.Location = new System.Drawing.Point(362, 110);
			this.btnDbTest.Name = "btnDbTest";
			this.btnDbTest.Size = new System.Drawing.Size(88, 24);
			this.btnDbTest.TabIndex = 44;
			this.btnDbTest.Text = "Test";
			this.btnDbTest.Click += new System.EventHandler(this.btnDbTest_Click);
			// 
			// txtDBName
			// 
			this.txtDBName.Location = new System.Drawing.Point(146, 38);
			this.txtDBName.Name = "txtDBName";
			this.txtDBName.Size = new System.Drawing.Size(304, 20);
			this.txtDBName.TabIndex = 41;
			this.txtDBName.TextChanged += new System.EventHandler(this.txtDBName_TextChanged);
			// 
			// lblDBName
			// 
			this.lblDBName.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.lblDBName.Location = new System.Drawing.Point(18, 40);
			this.lblDBName.Name = "lblDBName";
			this.lblDBName.Size = new System.Drawing.Size(120, 16);
			this.lblDBName.TabIndex = 48;
			this.lblDBName.Text = "Database  name:";
			// 
			// txtDBPassword
			// 
			this.txtDBPassword.Location = new System.Drawing.Point(146, 86);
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
			this.txtDBLogin.Location = new System.Drawing.Point(146, 62);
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
			this.lblDBLogin.Text = "Username:";
			// 
			// lblDBServerName
			// 
			this.lblDBServerName.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.lblDBServerName.Location = new System.Drawing.Point(18, 16);
			this.lblDBServerName.Name = "lblDBServerName";
			this.lblDBServerName.Size = new System.Drawing.Size(120, 16);
			this.lblDBServerName.TabIndex = 45;
			this.lblDBServerName.Text = "Server  name:";
			// 
			// GlobalDatabase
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
			this.Name = "GlobalDatabase";
			this.Size = new System.Drawing.Size(484, 240);
			this.ResumeLayout(false);
			this.PerformLayout();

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

		public object ObjectData
		{
			get { return m_FusionClient; }
			set { m_FusionClient = value as FusionConnectionClient; }
		}

		public System.Windows.Forms.Button Next
		{
			get { return this.btnNext; }
			set { this.btnNext = value; }
		}

		public System.Windows.Forms.Button Finish
		{
			get { return this.btnFinish; }
			set { this.btnFinish = value; }
		}

		public System.Windows.Forms.Button Back
		{
			get;
			set;
		}

		public System.Windows.Forms.Button Cancel
		{
			get;
			set;
		}


		/// <summary>
		/// Next is enabled only if a test has already passed. btnNext is used here without a null
		/// check, so Next must be assigned before this runs.
		/// </summary>
		public virtual void InitializeComponents()
		{
			btnNext.Enabled	= m_fTestedSuccessfully;
			if(m_fDissable)
			{
				cboDbServerName.Enabled	= false;
				txtDBLogin.Enabled		= false;
				txtDBName.Enabled		= false;
				txtDBPassword.Enabled	= false;
				btnDbTest.Enabled		= false;
			}
			cboDbServerName.Focus();
		
		}

		#endregion

		#region visuals
		/// <summary>
		/// Shared handler for all four inputs, including selection changes in the server combo. Any
		/// change invalidates the earlier test, disables Next and Finish, and re-enables Test. The
		/// Test button is re-enabled only inside the null checks, so when neither wizard button is
		/// assigned it stays as it was.
		/// </summary>
		private void txtDBName_TextChanged(object sender, System.EventArgs e)
		{
			m_fTestedSuccessfully	= false;
			if(btnNext	!= null)
			{
				btnNext.Enabled			= false;
				btnDbTest.Enabled		= true;
			}
			if(btnFinish != null)
			{
				btnFinish.Enabled		= false;
				btnDbTest.Enabled		= true;
			}
		}

		#endregion visuals

		#region IWizardPage Test methods		
		/// <summary>
		/// Returns at once; the result shows up later as an enabled Next button or as info text.
		/// </summary>
		public void Test()
		{
			Thread t = new Thread(new ThreadStart(TestFromOutsideTheGui));
			t.Start();
		}

		/// <summary>
		/// The requests can each wait up to 30000 ms, so they run on a new thread to keep the UI
		/// thread responsive.
		/// </summary>
		private void btnDbTest_Click(object sender, System.EventArgs e)
		{
			Thread t = new Thread(new ThreadStart(TestFromInsideTheGui));
			t.Start();
		}

		private delegate void ChangeGuiCallback(GuiChanges changes, object obj);
		
		private void UpdateGui(GuiChanges changes)
		{
			UpdateGui(changes, null);
		}
		/// <summary>
		/// On the worker threads InvokeRequired is true. Invoke blocks until ChangeGui has
		/// finished, so each step completes before the worker goes on; this is what guarantees the
		/// FillNonGuiVars copies exist before a request is built.
		/// </summary>
		private void UpdateGui(GuiChanges changes, object obj)
		{
			if(this.InvokeRequired)
			{
				ChangeGuiCallback c = new ChangeGuiCallback(ChangeGui);
				this.Invoke(c, new object[] { changes, obj });
			}
			else
			{
				ChangeGui(changes,obj);
			}
		}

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

				case GuiChanges.SetInfoText:
					// A non-string obj, including null, leaves the label as it is, while an empty
					// string clears it.
					string newInfoText = obj as string;
					if(newInfoText != null)
						lblInfo.Text = newInfoText;
					break;

				case GuiChanges.SetInfoTextGreen:
					lblInfo.ForeColor	= Color.Green;
					break;

				case GuiChanges.SetInfoTextRed:
					lblInfo.ForeColor		= Color.Red;
					break;

				case GuiChanges.EnableNext:
					if(btnNext	!= null)
						btnNext.Enabled			= true;
					break;

				case GuiChanges.DisableFinish:
					if(btnFinish != null)
						btnFinish.Enabled		= false;
					break;

				case GuiChanges.DisableNext:
					if(btnNext	!= null)
						btnNext.Enabled			= false;
					break;

				case GuiChanges.DisableAll:
					txtDBLogin.Enabled		= false;
					txtDBName.Enabled		= false;
					txtDBPassword.Enabled	= false;
					cboDbServerName.Enabled	= false;
					break;
	
				case GuiChanges.EnableAll:
					txtDBLogin.Enabled		= true;
					txtDBName.Enabled		= true;
					txtDBPassword.Enabled	= true;
					cboDbServerName.Enabled	= true;
					break;

				case GuiChanges.FillNonGuiVars:
					m_dbServer		= cboDbServerName.Text;
					m_dbLogin		= txtDBLogin.Text;
					m_dbPassword	= txtDBPassword.Text;
					m_dbName		= txtDBName.Text;
					break;
					
				case GuiChanges.NextFocus:
					if(btnNext != null)
						btnNext.Focus();
					break;

				default:
					break;
			}
		}

		/// <summary>
		/// Locks the inputs and clears the info text during the test, then unlocks the inputs
		/// whatever the outcome. On failure, the red message set by _TestErpDbConnection stays
		/// visible.
		/// </summary>
		private void TestFromInsideTheGui()
		{
			UpdateGui(GuiChanges.SetWaitCursor);
			UpdateGui(GuiChanges.DisableAll);
			UpdateGui(GuiChanges.SetInfoText, "");
			UpdateGui(GuiChanges.DisableNext);

			if(_TestErpDbConnection())
			{
				m_fTestedSuccessfully = true;
				UpdateGui(GuiChanges.EnableNext);
				UpdateGui(GuiChanges.SetInfoTextGreen);
				UpdateGui(GuiChanges.SetInfoText, "Connection with Global company from Evvilix Application Server was successful.\n\n" + "Click the Next button to proceed.");
			}
			else
			{
				m_fTestedSuccessfully	= false;
				UpdateGui(GuiChanges.DisableFinish);
				UpdateGui(GuiChanges.DisableNext);
			}

			UpdateGui(GuiChanges.EnableAll);
			UpdateGui(GuiChanges.SetArrowCursor);
		}

		/// <summary>
		/// Enables the inputs first; if a test already passed, it only restores the cursor. On
		/// success it sets m_fDissable, so later InitializeComponents calls lock the fields, and it
		/// moves focus to Next.
		/// </summary>
		private void TestFromOutsideTheGui()
		{
			UpdateGui(GuiChanges.SetWaitCursor);
			UpdateGui(GuiChanges.EnableAll);
			
			if(m_fTestedSuccessfully)
			{
				UpdateGui(GuiChanges.SetArrowCursor);
				return;
			}

			if(_TestErpDbConnection())
			{
				m_fTestedSuccessfully	= true;
				m_fDissable				= true;
				UpdateGui(GuiChanges.EnableNext);
				UpdateGui(GuiChanges.NextFocus);
			}
			else
			{
				m_fTestedSuccessfully	= false;
			}
			UpdateGui(GuiChanges.SetArrowCursor);
		}

		/// <summary>
		/// Returns true without sending anything once a test has passed. Every failure path sets
		/// red info text and returns false: no client, no answer, no body, a bad reply value,
		/// success false, or a rejected version.
		/// </summary>
		private bool _TestErpDbConnection()
		{
			if(m_fTestedSuccessfully)
				return true;

			// Must run before the message body is built, because the request uses the copied
			// strings rather than the controls.
			UpdateGui(GuiChanges.FillNonGuiVars);

			if(m_FusionClient != null)
			{
				IMessageBody msgbody	= new MessageBody();
				msgbody["dbserver"]		= this.m_dbServer;
				msgbody["dbname"]		= this.m_dbName;
				msgbody["dblogin"]		= this.m_dbLogin;
				msgbody["dbpassword"]	= this.m_dbPassword;

				// Sends the request with a 30000 ms timeout; a null answer is reported as a lost
				// connection.
				IMessage msgAnswer = m_FusionClient.SendRequestMessage(msgbody,"Fusion.System", "TestDbConnection", 30000);
				if(msgAnswer != null)
				{
					if(msgAnswer.Body != null)
					{
						try
						{
							// If success is not a bool, or error is neither a string nor null, the
							// cast throws and the catch below reports an error in parameters. For
							// example, a reply with success=false and error="E42" shows the
							// failure text ending in "E42" and returns false.
							bool ret	= (bool)msgAnswer.Body["success"];
							string err	= (string)msgAnswer.Body["error"];
							if(ret)
							{
								// Check if Global version is OK
								int minorVersion	= 0;
								int majorVersion	= 0;
								// The version check reuses the same copied credentials as the
								// connection test.
								bool version_ok		= _TestErpVersionOk(m_dbServer, m_dbName, m_dbLogin, m_dbPassword, out majorVersion, out minorVersion);

								if(version_ok)
								{
									m_fTestedSuccessfully = true;

									UpdateGui(GuiChanges.SetInfoTextGreen);
									UpdateGui(GuiChanges.SetInfoText, "Connection with Global company from Evvilix Application Server was successful.\n\n" + "Click the Next button to proceed.");
									return true;
								}
								else
								{
									UpdateGui(GuiChanges.SetInfoTextRed);
									StringBuilder errorMsg = new StringBuilder();
									errorMsg.Append("The version of this Global database is not supported by Evvilix. Please upgrade the Global Company.");
									errorMsg.Append(" This is the version of Global database detected:\n");
									errorMsg.Append("MajorVersion: " + majorVersion);
									errorMsg.Append("\nMinorVersion: " + minorVersion);
									UpdateGui(GuiChanges.SetInfoText, errorMsg.ToString());
									return false;
								}
							}
							else
							{
								UpdateGui(GuiChanges.SetInfoTextRed);
								UpdateGui(GuiChanges.SetInfoText, "Connection with Global company from Evvilix Application Server failed.\nSee Global technical documentation for error code descriptions.\n\n" + err);
								return false;
							}
						}
						catch
						{
							UpdateGui(GuiChanges.SetInfoTextRed);
							UpdateGui(GuiChanges.SetInfoText, "Error in communication with Evvilix Application Server. Error in parameters.");
							return false;
						}
					}
					else
					{
						UpdateGui(GuiChanges.SetInfoTextRed);
						UpdateGui(GuiChanges.SetInfoText, "Error in communication with Evvilix Application Server. No body in answer.");
						return false;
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
		}

		/// <summary>
		/// Check if Global version is OK
		/// </summary>
		/// <param name="dbServer"></param>
		/// <param name="dbName"></param>
		/// <param name="dbLogin"></param>
		/// <param name="dbPassword"></param>
		/// <param name="majorVersion"></param>
		/// <param name="minorVersion"></param>
		/// <returns></returns>
		private bool _TestErpVersionOk(string dbServer, string dbName, string dbLogin, string dbPassword, out int majorVersion, out int minorVersion)
		{
			// Both versions start at 0, so the error message shows 0 for any version the reply
			// does not supply.
			majorVersion = 0;
			minorVersion = 0;
			//Check if correct Global version is used..
			MessageBody msgbody	= new MessageBody();
			msgbody["Server"]			= dbServer;
			msgbody["Source"]			= dbName;
			msgbody["Owner"]			= dbLogin;
			// The login is sent under both the Owner and LoginId keys.
			msgbody["LoginId"]			= dbLogin;
			msgbody["Password"]			= dbPassword;

			IMessage msgAnswer = m_FusionClient.SendRequestMessage(msgbody,"Global.System", "CheckConnection", 30000);
			if(msgAnswer != null)
			{
				// A header error code of 0 is the only success. Any other code reads the versions
				// from the body only to report them, and still returns false.
				if(msgAnswer.Head.ErrorCode == 0)
				{
					return true;
				}
				else
				if(msgAnswer.Body != null)
				{
					try
					{
						// If MajorVersion casts but MinorVersion throws, the major value stays set
						// and the minor value stays 0.
						majorVersion			= (int)msgAnswer.Body["MajorVersion"];
						minorVersion			= (int)msgAnswer.Body["MinorVersion"];
					}
					catch { }
				}
			}
			return false;
		}
		#endregion

	}
}
