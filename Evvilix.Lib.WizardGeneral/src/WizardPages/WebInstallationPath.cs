/*
 * Wizard page that asks for the file-system folder the web is installed into, exposed as
 * InstallationPath and backed directly by a text box that starts with a preset path. The path can
 * be typed in or picked through a folder browser opened by the Browse button. The host wizard
 * assigns the navigation buttons and a connection object, and InitializeComponents then enables
 * Next whatever the path holds, even when it is empty.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;
using Evvilix.Lib.WizardGeneral;

namespace Evvilix.Lib.WizardGeneral.WizardPages
{
    public class WebInstallationPath : System.Windows.Forms.UserControl, IWizardPage
    {
        /// <summary>
        /// Never assigned, so Dispose skips it; the button, text box and label are disposed through
        /// the Controls collection by base.Dispose.
        /// </summary>
        private readonly System.ComponentModel.Container components = null;
        private System.Windows.Forms.Button button1;
        private System.Windows.Forms.Label lblPath;
        FusionConnectionClient m_FusionClient;
        /// <summary>
        /// Backing field for Next; it stays null until the wizard assigns Next, which
        /// InitializeComponents requires.
        /// </summary>
        private System.Windows.Forms.Button m_btnNext;
        private System.Windows.Forms.TextBox txtPath;

        /// <summary>
        /// Backing fields for Description and Header; the wizard may overwrite both through their
        /// setters.
        /// </summary>
        private string TXT_DESCRIPTION = "This is the folder on the file system where the web will be installed.";
        private string TXT_HEADER = "Choose install folder";

        public WebInstallationPath()
        {
            // This call is required by the Windows.Forms Designer.
            InitializeComponent();
        }

        public string InstallationPath
        {
            get
            {
                return this.txtPath.Text;
            }
            set
            {
                this.txtPath.Text = value;
            }
        }

        public string Header
        {
            get
            {
                return this.TXT_HEADER;
            }
            set
            {
                this.TXT_HEADER = value;
            }
        }

        public string Description
        {
            get
            {
                return this.TXT_DESCRIPTION;
            }
            set
            {
                this.TXT_DESCRIPTION = value;
            }
        }

        public object ObjectData
        {
            get
            {
                return m_FusionClient;
            }
            set
            {
                // A value of any other type is stored as null instead of throwing.
                this.m_FusionClient = value as FusionConnectionClient;
            }
        }

        public System.Windows.Forms.Button Next
        {
            get
            {
                return m_btnNext;
            }
            set
            {
                m_btnNext = value;
            }
        }

        public System.Windows.Forms.Button Finish { get; set; }

        public System.Windows.Forms.Button Back { get; set; }

        public System.Windows.Forms.Button Cancel { get; set; }

        public void InitializeComponents()
        {
            m_btnNext.Enabled = true;
        }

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

        private void button1_Click(object sender, System.EventArgs e)
        {
            // A new dialog is created on each click; on Cancel or close the text box keeps its
            // current value.
            FolderBrowserDialog dialog = new FolderBrowserDialog();
            if (dialog.ShowDialog() == DialogResult.OK)
            {
                txtPath.Text = dialog.SelectedPath;
            }
        }

        #region Component Designer generated code
        /// <summary> 
        /// Required method for Designer support - do not modify 
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.button1 = new System.Windows.Forms.Button();
            this.txtPath = new System.Windows.Forms.TextBox();
            this.lblPath = new System.Windows.Forms.Label();
            this.SuspendLayout();
            // 
            // button1
            // 
            this.button1.Location = new System.Drawing.Point(386, 16);
            this.button1.Name = "button1";
            this.button1.Size = new System.Drawing.Size(75, 23);
            this.button1.TabIndex = 56;
            this.button1.Text = "Browse";
            this.button1.Click += new System.EventHandler(this.button1_Click);
            // 
            // txtPath
            // 
            this.txtPath.Location = new System.Drawing.Point(146, 16);
            this.txtPath.Name = "txtPath";
            this.txtPath.Size = new System.Drawing.Size(232, 20);
            this.txtPath.TabIndex = 55;
            this.txtPath.Text = "c:\\zpiderwebs\\";
            // 
            // lblPath
            // 
            this.lblPath.Location = new System.Drawing.Point(18, 16);
            this.lblPath.Name = "lblPath";
            this.lblPath.Size = new System.Drawing.Size(120, 16);
            this.lblPath.TabIndex = 54;
            this.lblPath.Text = "Web installation path::";
            // 
            // WebInstallationPath
            // 
            this.Controls.Add(this.button1);
            this.Controls.Add(this.txtPath);
            this.Controls.Add(this.lblPath);
            this.Name = "WebInstallationPath";
            this.Size = new System.Drawing.Size(484, 240);
            this.ResumeLayout(false);
            this.PerformLayout();

        }
        #endregion
    }
}
