/*
 * Lets the user choose a repository and a file area on a Fusion server and upload one local file
 * into that area, as a page of a wizard. The host first sets ObjectData to a
 * FusionConnectionClient and then calls InitializeComponents, which fills the repository combo.
 * Choosing a repository requests its file areas, choosing a file area enables the file controls,
 * and Upload sends the file as a stream attachment. Each server call goes through
 * SendRequestMessage on "Fusion.Files" with 5000 passed, and results are shown in lblInfo.
 */
using System;
using System.Collections;
using System.ComponentModel;
using System.Data;
using System.Drawing;
using System.IO;
using System.Windows.Forms;
using Evvilix.Sys.Lib.Messaging;

namespace Evvilix.Lib.WizardGeneral.WizardPages {
	public class FileUpload : UserControl, IWizardPage {
		private string m_strCurrentUser = "";
		public FileUpload()
		{
			InitializeComponent();
		}

		#region Interface-properties..
		public string CurrentUser {
			get { return m_strCurrentUser; }
			set { m_strCurrentUser = value; }
		}
		public string Header {
			get { return null; }   // no header
			set { }
		}
		public string Description {
			get { return TXT_DESCRIPTION; }
			set { }
		}
		public object ObjectData {
			// Should contain FusionConnectionClient
			get { return m_FusionClient; }
			// The "as" cast turns any object that is not a FusionConnectionClient into null, so
			// the page then loads no repositories.
			set { m_FusionClient = value as FusionConnectionClient; }
		}
		public Button Next { get; set; }
		public Button Finish { get; set; }
		public Button Back { get; set; }
		public Button Cancel { get; set; }
		#endregion

		/// <summary>
		/// Must run after ObjectData is set, because _LoadRepositories returns before binding the
		/// combo when the client is null.
		/// </summary>
		public void InitializeComponents() {
			_LoadRepositories();
		}

		/// <summary>
		/// The placeholder always goes in first. The null-client, null-reply and error paths return
		/// before DataSource is assigned, so the combo keeps whatever it showed before.
		/// </summary>
		private void _LoadRepositories() {
			// Load repositories from Fusion server...
			// Clear the current arrays
			m_arrRepositories.Clear();

			// add the first item..
			m_arrRepositories.Add(TXT_SELECT_REPOSITORY);
			if(this.m_FusionClient == null)
				return;
			IMessage messagingReply = this.m_FusionClient.SendRequestMessage(null, "Fusion.Files", "GetAllRepositories", 5000);
			if(messagingReply != null) {
				if(messagingReply.Head.ErrorCode == 0) {
					// ok now load stuff..
					foreach(DataRow rowEntry in (messagingReply.Body["RepositoryTable"] as DataTable).Rows) {
						// Rows whose Name is not a string, such as DBNull, are skipped rather than
						// added.
						string strRepository = rowEntry["Name"] as string;
						if(strRepository != null) {
							m_arrRepositories.Add(strRepository); 
						}
					}
				} else {
					lblInfo.ForeColor = System.Drawing.Color.Red;
					lblInfo.Text = "Error getting repositories: ("+messagingReply.Head.ErrorCode+") "+messagingReply.Head.ErrorMessage;
					return;
				}
			} else {
				lblInfo.ForeColor = System.Drawing.Color.Red;
				lblInfo.Text = "No response from Fusion Server... Please try again later.";
				return;
			}
			// add the arraylist as the combobox datasource...
			cboRepository.DataSource = m_arrRepositories;
		}
		
		private void _LoadFileAreas() {
			// SelectedItem can be null when nothing is selected, so the typed text is used
			// instead. If the value is the placeholder, no request is made and the file areas stay
			// as they were.
			m_strSelectedRep = cboRepository.SelectedItem as string;
			if(m_strSelectedRep == null)
				m_strSelectedRep = cboRepository.Text;
			if(m_strSelectedRep == TXT_SELECT_REPOSITORY)
				return;

			MessageBody body = new MessageBody();
			body["repository"] = m_strSelectedRep;

			// The selected repository is sent in the body under "repository".
			IMessage messagingReply = m_FusionClient.SendRequestMessage(body, "Fusion.Files", "GetRepositoryInfo", 5000);
			if(messagingReply != null) {
				if(messagingReply.Head.ErrorCode == 0) {

					DataTable dtbFileAreas = messagingReply.Body["fileareas"] as DataTable;
					object objTmp = messagingReply.Body["name"];
					objTmp = messagingReply.Body["created"];
					objTmp = messagingReply.Body["createdby"];
					objTmp = messagingReply.Body["description"];

					// ok now load stuff..
					m_arrFileAreas.Clear();
					// The placeholder sits at index 0, so selecting it makes
					// cboFileArea_SelectedIndexChanged disable the file controls.
					m_arrFileAreas.Add(TXT_SELECT_FILEAREA);
					foreach(DataRow rowEntry in dtbFileAreas.Rows) {
						string strFileArea = rowEntry["name"] as string;
						if(strFileArea != null) {
							m_arrFileAreas.Add(strFileArea); 
						}
					}
				} else {
					lblInfo.Text = "Error getting repositories: ("+messagingReply.Head.ErrorCode+") "+messagingReply.Head.ErrorMessage;
					return;
				}
			} else {
				lblInfo.Text = "No response from Fusion Server... Please try again later.";
				return;
			}
			// Clearing DataSource first forces the combo to rebind, because assigning the same
			// ArrayList instance again would not refresh its items.
			cboFileArea.DataSource = null;
			cboFileArea.DataSource = m_arrFileAreas;
			cboFileArea.Enabled	= true;
		}

		/// <summary>
		/// Opens the file before anything else, and every early return closes the stream. On the
		/// send path the stream is handed to the attachment instead.
		/// </summary>
		private void _UploadFile() {
			// Get the info to upload, start by opening the file...
			System.IO.FileStream fileStream = null;
			try	{
				fileStream = new FileStream(txtFilePath.Text.Trim(), FileMode.Open, FileAccess.Read);
			} catch(Exception ex) {
				lblInfo.ForeColor = Color.Red;
				lblInfo.Text = "Error occured reading the file, upload cancelled: "+ ex.Message;
				if(fileStream != null) fileStream.Close();
				return;
			}
			// get the others...
			string strFileArea = cboFileArea.SelectedItem as string;
			if(strFileArea == null)
				strFileArea = cboFileArea.Text;
			// Sending is refused while the placeholder is still the chosen file area.
			if(strFileArea == TXT_SELECT_FILEAREA) {
				lblInfo.ForeColor = Color.Red;
				lblInfo.Text = "You must specify a valid FileArea.";
				if(fileStream != null) fileStream.Close();
				return;
			}
			MessageBody body = new MessageBody();
			// The repository comes from the last _LoadFileAreas call, not from the combo at upload
			// time.
			body["repository"] = m_strSelectedRep;
			body["filearea"] = strFileArea;
			// Now deal with the file to add...
			string strFileName	= Path.GetFileName(txtFilePath.Text);
			StreamAttachment fileAttachment = new StreamAttachment(strFileName, fileStream, true);
			fileAttachment["name"]			= strFileName;
			// For "report.pdf" the extension ".pdf" becomes "pdf". A name without an extension
			// gives an empty doctype.
			fileAttachment["doctype"]		= Path.GetExtension(txtFilePath.Text).Replace(".","");
			fileAttachment["lastupdateby"]	= m_strCurrentUser; 

			// Add the file to the attachments...
			IMessageAttachments attachments = new MessageAttachments();
			attachments.AddAttachment(fileAttachment);

			IMessage messagingReply = m_FusionClient.SendRequestMessage(body, "Fusion.Files", "PutFiles", 5000, attachments);
			if(messagingReply != null) {
				if(messagingReply.Head.ErrorCode == 0) {
					lblInfo.ForeColor = System.Drawing.Color.Green;
					lblInfo.Text = "File uploaded correctly";
					// Clearing the path means a second click reports "You must specify an file"
					// instead of sending the file again.
					txtFilePath.Text = "";	// Clear the textbox..
				} else {
					lblInfo.ForeColor = System.Drawing.Color.Red;
					lblInfo.Text = "Error recieved from Fusion Server ("+messagingReply.Head.ErrorCode+") - "+messagingReply.Head.ErrorMessage;
				}
			} else {
				lblInfo.ForeColor = System.Drawing.Color.Red;
				lblInfo.Text = "Connection to Fusion Server timed out...";
			}
		}

		/// <summary>
		/// Switches the file-selection controls on or off together. The designer starts them all
		/// disabled until a real file area is chosen.
		/// </summary>
		private void _EnableSelectFile(bool fFlag) {
			lblSelectFile.Enabled = fFlag;
			txtFilePath.Enabled = fFlag;
			btnBrowse.Enabled = fFlag;
			btnUpload.Enabled = fFlag;
			progressBar1.Enabled = fFlag;
		}
		
		#region Events..
		private void cboRepository_SelectedIndexChanged(object sender, System.EventArgs e)
		{
			_LoadFileAreas();
		}

		private void cboFileArea_SelectedIndexChanged(object sender, System.EventArgs e)
		{
			// Uses the same text fallback and placeholder test as _LoadFileAreas.
			string strSelectedItem = cboFileArea.SelectedItem as string;
			if(strSelectedItem == null) strSelectedItem = cboFileArea.Text;
			if(strSelectedItem == TXT_SELECT_FILEAREA) {
				_EnableSelectFile(false);
				return;
			}
			// ok allow the user to select an file..
			_EnableSelectFile(true);
		}

		/// <summary>
		/// Only one file can be picked. Cancelling the dialog leaves the current path unchanged.
		/// </summary>
		private void btnBrowse_Click(object sender, System.EventArgs e)
		{
			// Open a dialogbox to select a file that can be uploaded..
			using(OpenFileDialog openFileDialog1 = new OpenFileDialog()) {
				openFileDialog1.Multiselect = false;
				if(openFileDialog1.ShowDialog() == DialogResult.OK) {
					txtFilePath.Text = openFileDialog1.FileName;
				}
			}
		}

		/// <summary>
		/// Checks for a non-empty path and an existing file before _UploadFile opens it. Both
		/// checks use the untrimmed text.
		/// </summary>
		private void btnUpload_Click(object sender, System.EventArgs e)
		{
			if(txtFilePath.Text.Length > 0) {
				if(File.Exists(txtFilePath.Text)) {
					_UploadFile();
				} else {
					lblInfo.ForeColor = System.Drawing.Color.Red;
					lblInfo.Text = "Cant upload the file, becase it does not exsist.";
				}
			} else {
				lblInfo.ForeColor = Color.Red;
				lblInfo.Text = "You must specify an file to upload...";
			}
			
		}
		#endregion


		#region Component Designer generated code
		/// <summary> 
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			// Managed components are disposed only on an explicit Dispose, not during
			// finalization.
			if( disposing )
			{
				if (components != null) 
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}

		/// <summary> 
		/// Required method for Designer support - do not modify 
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.groupBox1 = new System.Windows.Forms.GroupBox();
			this.lblInfo = new System.Windows.Forms.Label();
			this.btnUpload = new System.Windows.Forms.Button();
			this.progressBar1 = new System.Windows.Forms.ProgressBar();
			this.btnBrowse = new System.Windows.Forms.Button();
			this.txtFilePath = new System.Windows.Forms.TextBox();
			this.lblSelectFile = new System.Windows.Forms.Label();
			this.lblSelectFilearea = new System.Windows.Forms.Label();
			this.cboFileArea = new System.Windows.Forms.ComboBox();
			this.label1 = new System.Windows.Forms.Label();
			this.cboRepository = new System.Windows.Forms.ComboBox();
			this.groupBox1.SuspendLayout();
			this.SuspendLayout();
			// 
			// groupBox1
			// 
			this.groupBox1.Controls.Add(this.lblInfo);
			this.groupBox1.Controls.Add(this.btnUpload);
			this.groupBox1.Controls.Add(this.progressBar1);
			this.groupBox1.Controls.Add(this.btnBrowse);
			this.groupBox1.Controls.Add(this.txtFilePath);
			this.groupBox1.Controls.Add(this.lblSelectFile);
			this.groupBox1.Controls.Add(this.lblSelectFilearea);
			this.groupBox1.Controls.Add(this.cboFileArea);
			this.groupBox1.Controls.Add(this.label1);
			this.groupBox1.Controls.Add(this.cboRepository);
			this.groupBox1.Location = new System.Drawing.Point(-2, -6);
			this.groupBox1.Name = "groupBox1";
			this.groupBox1.Size = new System.Drawing.Size(488, 240);
			this.groupBox1.TabIndex = 1;
			this.groupBox1.TabStop = false;
			// 
			// lblInfo
			// 
			this.lblInfo.Location = new System.Drawing.Point(8, 192);
			this.lblInfo.Name = "lblInfo";
			this.lblInfo.Size = new System.Drawing.Size(472, 40);
			this.lblInfo.TabIndex = 9;
			// 
			// btnUpload
			// 
			this.btnUpload.Enabled = false;
			this.btnUpload.Location = new System.Drawing.Point(200, 128);
			this.btnUpload.Name = "btnUpload";
			this.btnUpload.Size = new System.Drawing.Size(72, 23);
			this.btnUpload.TabIndex = 8;
			this.btnUpload.Text = "Upload";
			this.btnUpload.Click += new System.EventHandler(this.btnUpload_Click);
			// 
			// progressBar1
			// 
			this.progressBar1.Enabled = false;
			this.progressBar1.Location = new System.Drawing.Point(8, 168);
			this.progressBar1.Name = "progressBar1";
			this.progressBar1.Size = new System.Drawing.Size(472, 23);
			this.progressBar1.TabIndex = 7;
			// 
			// btnBrowse
			// 
			this.btnBrowse.Enabled = false;
			this.btnBrowse.Location = new System.Drawing.Point(408, 96);
			this.btnBrowse.Name = "btnBrowse";
			this.btnBrowse.Size = new System.Drawing.Size(72, 23);
			this.btnBrowse.TabIndex = 6;
			this.btnBrowse.Text = "Browse";
			this.btnBrowse.Click += new System.EventHandler(this.btnBrowse_Click);
			// 
			// txtFilePath
			// 
			this.txtFilePath.Enabled = false;
			this.txtFilePath.Location = new System.Drawing.Point(8, 96);
			this.txtFilePath.Name = "txtFilePath";
			this.txtFilePath.Size = new System.Drawing.Size(392, 20);
			this.txtFilePath.TabIndex = 5;
			this.txtFilePath.Text = "";
			// 
			// lblSelectFile
			// 
			this.lblSelectFile.Enabled = false;
			this.lblSelectFile.Location = new System.Drawing.Point(8, 72);
			this.lblSelectFile.Name = "lblSelectFile";
			this.lblSelectFile.Size = new System.Drawing.Size(100, 16);
			this.lblSelectFile.TabIndex = 4;
			this.lblSelectFile.Text = "Select file:";
			// 
			// lblSelectFilearea
			// 
			this.lblSelectFilearea.Enabled = false;
			this.lblSelectFilearea.Location = new System.Drawing.Point(8, 48);
			this.lblSelectFilearea.Name = "lblSelectFilearea";
			this.lblSelectFilearea.Size = new System.Drawing.Size(136, 16);
			this.lblSelectFilearea.TabIndex = 3;
			this.lblSelectFilearea.Text = "Select Filearea:";
			// 
			// cboFileArea
			// 
			this.cboFileArea.Enabled = false;
			this.cboFileArea.Location = new System.Drawing.Point(152, 48);
			this.cboFileArea.Name = "cboFileArea";
			this.cboFileArea.Size = new System.Drawing.Size(328, 21);
			this.cboFileArea.TabIndex = 2;
			this.cboFileArea.Text = "Select filearea....";
			this.cboFileArea.SelectedIndexChanged += new System.EventHandler(this.cboFileArea_SelectedIndexChanged);
			// 
			// label1
			// 
			this.label1.Location = new System.Drawing.Point(8, 24);
			this.label1.Name = "label1";
			this.label1.Size = new System.Drawing.Size(136, 16);
			this.label1.TabIndex = 1;
			this.label1.Text = "Select Repository:";
			// 
			// cboRepository
			// 
			this.cboRepository.Location = new System.Drawing.Point(152, 24);
			this.cboRepository.Name = "cboRepository";
			this.cboRepository.Size = new System.Drawing.Size(328, 21);
			this.cboRepository.TabIndex = 0;
			this.cboRepository.Text = "Select repository....";
			this.cboRepository.SelectedIndexChanged += new System.EventHandler(this.cboRepository_SelectedIndexChanged);
			// 
			// FileUpload
			// 
			this.Controls.Add(this.groupBox1);
			this.Name = "FileUpload";
			this.Size = new System.Drawing.Size(484, 240);
			this.groupBox1.ResumeLayout(false);
			this.ResumeLayout(false);
		}
		#endregion

		#region Private members..
		private readonly System.ComponentModel.Container components = null;
		private System.Windows.Forms.Button btnBrowse;
		private System.Windows.Forms.Button btnUpload;
		private System.Windows.Forms.ComboBox cboFileArea;
		private System.Windows.Forms.ComboBox cboRepository;
		private System.Windows.Forms.GroupBox groupBox1;
		private System.Windows.Forms.Label label1;
		private System.Windows.Forms.Label lblInfo;
		private System.Windows.Forms.Label lblSelectFile;
		private System.Windows.Forms.Label lblSelectFilearea;
		private System.Windows.Forms.ProgressBar progressBar1;
		private System.Windows.Forms.TextBox txtFilePath;
		/// <summary>
		/// Set through ObjectData and used by all three server requests.
		/// </summary>
		private FusionConnectionClient m_FusionClient = null;
		/// <summary>
		/// Written by _LoadFileAreas and read by _UploadFile, tying the upload to the last
		/// repository whose file areas were loaded.
		/// </summary>
		private string m_strSelectedRep = null;
		/// <summary>
		/// Both lists are reused as combo data sources. They are cleared and refilled in place
		/// rather than replaced, which is why they can be readonly.
		/// </summary>
		private readonly ArrayList m_arrFileAreas = new ArrayList();
		private readonly ArrayList m_arrRepositories = new ArrayList();
		// Constants
		private const string TXT_SELECT_REPOSITORY = "Select repository...";
		private const string TXT_SELECT_FILEAREA   = "Select filearea...";
		private const string TXT_DESCRIPTION	   = "Select Repository and FileArea, then select the file to upload";
		#endregion
	}
}
