/*
 * Wizard page that collects the store name, the store e-mail, the admin e-mail and the admin
 * password, each exposed as a string property that reads and writes its text box directly. The
 * host wizard assigns the Next and Finish buttons and a connection object through ObjectData, then
 * calls InitializeComponents. After that, a key release in any of the four boxes reruns
 * ValidateFields, which enables Next only while all four boxes hold text and always keeps Finish
 * disabled.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;
using Evvilix.Lib.WizardGeneral;

namespace Evvilix.Lib.WizardGeneral.WizardPages
{
    public class AdminInformation : System.Windows.Forms.UserControl, IWizardPage
    {
        private System.ComponentModel.IContainer components;
        private System.Windows.Forms.Button button1;
        private System.Windows.Forms.Label lblAdminEmail;
        /// <summary>
        /// Holds whatever ObjectData last received, or null when that value was not a
        /// FusionConnectionClient.
        /// </summary>
        FusionConnectionClient m_FusionClient;
        private System.Windows.Forms.TextBox txtStoreName;
        private System.Windows.Forms.Label lblStoreName;
        private System.Windows.Forms.TextBox txtStoreEmail;
        private System.Windows.Forms.Label lblStoreEmail;
        private System.Windows.Forms.ToolTip txtStoreEmailTooltip;
        private System.Windows.Forms.ToolTip txtAdminEmailTooltip;
        private System.Windows.Forms.TextBox txtAdminPassword;
        private System.Windows.Forms.Label lblAdminPassword;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.TextBox txtAdminEmail;
        public string Header { get; set; } = "Store name and contact information";

        public string Description { get; set; } = "Set the store name, email and admin information";

        public AdminInformation()
        {
            InitializeComponent();
        }

        /// <summary>
        /// The setter writes the text box without rerunning ValidateFields, so Next only reflects a
        /// new value after the next key release or InitializeComponents call.
        /// </summary>
        public string AdminEmail
        {
            get
            {
                return txtAdminEmail.Text;
            }
            set
            {
                txtAdminEmail.Text = value;
            }
        }

        public string StoreName
        {
            get
            {
                return txtStoreName.Text;
            }
            set
            {
                txtStoreName.Text = value;
            }
        }

        public string StoreEmail
        {
            get
            {
                return txtStoreEmail.Text;
            }
            set
            {
                txtStoreEmail.Text = value;
            }
        }

        public string AdminPassword
        {
            get
            {
                return txtAdminPassword.Text;
            }
            set
            {
                txtAdminPassword.Text = value;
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
                // The as cast stores null instead of throwing when the value is of another type.
                this.m_FusionClient = value as FusionConnectionClient;
            }
        }

        public System.Windows.Forms.Button Next { get; set; }

        public System.Windows.Forms.Button Finish { get; set; }

        public System.Windows.Forms.Button Back { get; set; }

        public System.Windows.Forms.Button Cancel { get; set; }

        #region IWizardPage Members

        /// <summary>
        /// Next must be assigned before this runs, because ValidateFields uses Next without a null
        /// check.
        /// </summary>
        public void InitializeComponents()
        {
            ValidateFields();
        }

        #endregion

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                // The container owns the two tooltips created in InitializeComponent; the child
                // controls are disposed by base.Dispose.
                if (components != null)
                {
                    components.Dispose();
                }
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Only emptiness is checked, so a box holding a single space counts as filled; clearing
        /// any one of the four boxes disables Next.
        /// </summary>
        private void ValidateFields()
        {
            if (!String.IsNullOrEmpty(this.StoreName) && !String.IsNullOrEmpty(this.AdminPassword) && !String.IsNullOrEmpty(this.AdminEmail) && !String.IsNullOrEmpty(this.StoreEmail))
            {
                this.Next.Enabled = true;
            }
            else
            {
                this.Next.Enabled = false;
            }
            // Finish may be unassigned on this page, hence the null check; when present it is
            // turned off whatever the fields hold.
            if (this.Finish != null)
            {
                this.Finish.Enabled = false;
            }
        }

        #region Component Designer generated code
        /// <summary> 
        /// Required method for Designer support - do not modify 
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            this.txtAdminEmail = new System.Windows.Forms.TextBox();
            this.lblAdminEmail = new System.Windows.Forms.Label();
            this.txtStoreName = new System.Windows.Forms.TextBox();
            this.lblStoreName = new System.Windows.Forms.Label();
            this.txtStoreEmail = new System.Windows.Forms.TextBox();
            this.lblStoreEmail = new System.Windows.Forms.Label();
            this.txtStoreEmailTooltip = new System.Windows.Forms.ToolTip(this.components);
            this.txtAdminEmailTooltip = new System.Windows.Forms.ToolTip(this.components);
            this.txtAdminPassword = new System.Windows.Forms.TextBox();
            this.lblAdminPassword = new System.Windows.Forms.Label();
            this.label1 = new System.Windows.Forms.Label();
            this.SuspendLayout();
            // 
            // txtAdminEmail
            // 
            this.txtAdminEmail.Location = new System.Drawing.Point(146, 72);
            this.txtAdminEmail.Name = "txtAdminEmail";
            this.txtAdminEmail.Size = new System.Drawing.Size(232, 20);
            this.txtAdminEmail.TabIndex = 61;
            this.txtAdminEmail.KeyUp += new System.Windows.Forms.KeyEventHandler(this.TxtStoreName_KeyUp);
            // 
            // lblAdminEmail
            // 
            this.lblAdminEmail.Location = new System.Drawing.Point(18, 72);
            this.lblAdminEmail.Name = "lblAdminEmail";
            this.lblAdminEmail.Size = new System.Drawing.Size(120, 20);
            this.lblAdminEmail.TabIndex = 60;
            this.lblAdminEmail.Text = "Admin e-mail address:";
            // 
            // txtStoreName
            // 
            this.txtStoreName.Location = new System.Drawing.Point(146, 19);
            this.txtStoreName.Name = "txtStoreName";
            this.txtStoreName.Size = new System.Drawing.Size(232, 20);
            this.txtStoreName.TabIndex = 57;
            this.txtStoreName.Text = "Evvilix eShop";
            this.txtStoreName.KeyUp += new System.Windows.Forms.KeyEventHandler(this.TxtStoreName_KeyUp);
            // 
            // lblStoreName
            // 
            this.lblStoreName.Location = new System.Drawing.Point(18, 21);
            this.lblStoreName.Name = "lblStoreName";
            this.lblStoreName.Size = new System.Drawing.Size(120, 16);
            this.lblStoreName.TabIndex = 56;
            this.lblStoreName.Text = "Store name:";
            // 
            // txtStoreEmail
            // 
            this.txtStoreEmail.Location = new System.Drawing.Point(146, 45);
            this.txtStoreEmail.Name = "txtStoreEmail";
            this.txtStoreEmail.Size = new System.Drawing.Size(232, 20);
            this.txtStoreEmail.TabIndex = 59;
            this.txtStoreEmail.KeyUp += new System.Windows.Forms.KeyEventHandler(this.TxtStoreName_KeyUp);
            // 
            // lblStoreEmail
            // 
            this.lblStoreEmail.Location = new System.Drawing.Point(18, 47);
            this.lblStoreEmail.Name = "lblStoreEmail";
            this.lblStoreEmail.Size = new System.Drawing.Size(120, 16);
            this.lblStoreEmail.TabIndex = 58;
            this.lblStoreEmail.Text = "Store e-mail address:";
            // 
            // txtStoreEmailTooltip
            // 
            this.txtStoreEmailTooltip.ToolTipIcon = System.Windows.Forms.ToolTipIcon.Info;
            this.txtStoreEmailTooltip.ToolTipTitle = "This is the e-mail used as sender for order confirmations and forgotten passwords." +
    "";
            // 
            // txtAdminEmailTooltip
            // 
            this.txtAdminEmailTooltip.ToolTipIcon = System.Windows.Forms.ToolTipIcon.Info;
            this.txtAdminEmailTooltip.ToolTipTitle = "This is the e-mail that will receive reminders about license and other important " +
    "messages.";
            // 
            // txtAdminPassword
            // 
            this.txtAdminPassword.Location = new System.Drawing.Point(146, 98);
            this.txtAdminPassword.Name = "txtAdminPassword";
            this.txtAdminPassword.Size = new System.Drawing.Size(232, 20);
            this.txtAdminPassword.TabIndex = 63;
            this.txtAdminPassword.KeyUp += new System.Windows.Forms.KeyEventHandler(this.TxtStoreName_KeyUp);
            // 
            // lblAdminPassword
            // 
            this.lblAdminPassword.Location = new System.Drawing.Point(18, 98);
            this.lblAdminPassword.Name = "lblAdminPassword";
            this.lblAdminPassword.Size = new System.Drawing.Size(120, 20);
            this.lblAdminPassword.TabIndex = 62;
            this.lblAdminPassword.Text = "Admin password:";
            // 
            // label1
            // 
            this.label1.Location = new System.Drawing.Point(143, 121);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(235, 50);
            this.label1.TabIndex = 64;
            this.label1.Text = "Make sure you make note of this password as you\'ll need it to log into Evvilix as" +
    " an administrator.";
            // 
            // AdminInformation
            // 
            this.Controls.Add(this.label1);
            this.Controls.Add(this.txtAdminPassword);
            this.Controls.Add(this.lblAdminPassword);
            this.Controls.Add(this.txtStoreEmail);
            this.Controls.Add(this.lblStoreEmail);
            this.Controls.Add(this.txtStoreName);
            this.Controls.Add(this.lblStoreName);
            this.Controls.Add(this.txtAdminEmail);
            this.Controls.Add(this.lblAdminEmail);
            this.Name = "AdminInformation";
            this.Size = new System.Drawing.Size(484, 240);
            this.ResumeLayout(false);
            this.PerformLayout();

        }
        #endregion

        /// <summary>
        /// Wired to all four text boxes, not only the store name box, so a key release in any of
        /// them rechecks every field.
        /// </summary>
        private void TxtStoreName_KeyUp(object sender, System.Windows.Forms.KeyEventArgs e)
        {
            this.ValidateFields();
        }

    }
}
