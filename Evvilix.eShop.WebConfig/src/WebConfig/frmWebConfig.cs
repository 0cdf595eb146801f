/*
 * Shows a borderless 480x260 menu with three choices, each offered as a link and as an icon, and
 * reports which wizard the user picked. Every choice handler stores a Wizards value, sets
 * DialogResult to OK and closes, so a caller reads WizardSelected after ShowDialog returns OK; the
 * Exit button returns Cancel instead. The constructor replaces designer images with embedded
 * resources when they load, and dragging the header panel moves the window because the form has no
 * title bar.
 */
using System;
using System.Diagnostics;
using System.Drawing;
using System.Reflection;
using System.Windows.Forms;

namespace WebConfig
{
    /// <summary>
    /// Menu choices read by the caller; none is the value until a handler sets one.
    /// </summary>
    public enum Wizards
    {
        none = 0,
        new_eshop,
        add_urlToEshop,
        delete_eshop,
        list_eshop,
        ChangePassword
    } ;

    public class frmWebConfig : Form
    {
        private Button btnCancel;
        private Panel HeaderPanel;
        private Label label1;
        private Label label2;
        private Label label3;
        private LinkLabel linkChangePassword;
        private LinkLabel linkCreateEshop;
        private LinkLabel LinkUpgradeEshop;
        private Label lVersion;
        /// <summary>
        /// Set while a mouse button is held on the header, so only drags that start there move the
        /// window.
        /// </summary>
        private bool m_WindowMove;
        private Wizards m_WizardToStart;
        /// <summary>
        /// Pointer offset inside the header, captured at mouse-down.
        /// </summary>
        private int m_X;
        private int m_Y;
        private Panel panel1;
        private Panel panel3;
        private PictureBox pixChangePassword;
        private PictureBox pixCreate;
        private PictureBox pixLargeInstall;
        private PictureBox pixUpgrade;

        public frmWebConfig()
        {
            InitializeComponent();

            // Each resource that is missing or fails to decode is skipped, leaving the image set
            // in InitializeComponent.
            Assembly RunAssembly = GetType().Assembly;
            System.IO.Stream header = RunAssembly.GetManifestResourceStream("Evvilix.eShop.WebConfig.Resources.header-480-gradient.jpg");
            if (header != null)
            {
                try
                {
                    HeaderPanel.BackgroundImage = new Bitmap(header);
                }
                catch
                {
                }
            }

            header = RunAssembly.GetManifestResourceStream("Evvilix.eShop.WebConfig.Resources.eshop.ico");
            if (header != null)
            {
                try
                {
                    Icon = new Icon(header);
                }
                catch
                {
                }
            }

            header = RunAssembly.GetManifestResourceStream("Evvilix.eShop.WebConfig.Resources.Install.gif");
            if (header != null)
            {
                try
                {
                    pixCreate.Image = Image.FromStream(header);
                }
                catch
                {
                }
            }

            header = RunAssembly.GetManifestResourceStream("Evvilix.eShop.WebConfig.Resources.Upgrade.bmp");
            if (header != null)
            {
                try
                {
                    // One bitmap is shared by both the upgrade and change-password icons.
                    pixChangePassword.Image = pixUpgrade.Image = new Bitmap(header);
                }
                catch
                {
                }
            }
            FileVersionInfo ver = FileVersionInfo.GetVersionInfo(RunAssembly.Location);
            // Overrides the placeholder version text set in InitializeComponent with the assembly
            // file's version.
            lVersion.Text = string.Format("v{0}",  ver.FileVersion.ToString());
        }

        public Wizards WizardSelected
        {
            get { return m_WizardToStart; }            
        }
        
        private void btnCreateNew_Click(object sender, EventArgs e)
        {
            m_WizardToStart = Wizards.new_eshop;
            DialogResult = DialogResult.OK;
            Close();
        }

        private void btnAddNewUrl_Click(object sender, EventArgs e)
        {
            m_WizardToStart = Wizards.add_urlToEshop;
            DialogResult = DialogResult.OK;
            Close();
        }

        /// <summary>
        /// Wired to the change-password link and icon clicks, and stores ChangePassword.
        /// </summary>
        private void btnDeleteAnEshop_Click(object sender, EventArgs e)
        {
            m_WizardToStart = Wizards.ChangePassword;
            DialogResult = DialogResult.OK;
            Close();
        }
        
        private void HeaderPanel_MouseDown(object sender, MouseEventArgs e)
        {
            m_WindowMove = true;
            m_X = e.X;
            m_Y = e.Y;
        }

        private void HeaderPanel_MouseMove(object sender, MouseEventArgs e)
        {
            if (m_WindowMove == true)
            {
                // Shifts the form by how far the pointer moved from its grab point: pressed at
                // (10,5) and now at (14,5) moves the form 4 pixels right, which brings the pointer
                // back to offset (10,5).
                Location = new Point((Location.X + e.X) - m_X, (Location.Y + e.Y) - m_Y);
            }
        }

        private void HeaderPanel_MouseUp(object sender, MouseEventArgs e)
        {
            m_WindowMove = false;
        }

        private void linkCreateEshop_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
        {
            m_WizardToStart = Wizards.new_eshop;
            DialogResult = DialogResult.OK;
            Close();
        }

        private void LinkUpgradeEshop_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
        {
            // The backup notice appears only through this link-clicked path; the upgrade icon goes
            // straight to btnAddNewUrl_Click without it.
            ShowWarningMessage();
            m_WizardToStart = Wizards.add_urlToEshop;
            DialogResult = DialogResult.OK;
            Close();
        }

        private void ShowWarningMessage()
        {
            MessageBox.Show("You should perform a full backup before upgrade.", "Information", MessageBoxButtons.OK,
                MessageBoxIcon.Asterisk);
        }

        private void linkChangePassword_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
        {
            m_WizardToStart = Wizards.ChangePassword;
            DialogResult = DialogResult.OK;
            Close();
        }

        /// <summary>
        /// Builds the controls and wires the Click and LinkClicked handlers; it must run before the
        /// constructor's resource loading, which writes into these controls.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(frmWebConfig));
            panel1 = new System.Windows.Forms.Panel();
            lVersion = new System.Windows.Forms.Label();
            linkChangePassword = new System.Windows.Forms.LinkLabel();
            LinkUpgradeEshop = new System.Windows.Forms.LinkLabel();
            HeaderPanel = new Panel();
            label3 = new System.Windows.Forms.Label();
            pixLargeInstall = new PictureBox();
            pixChangePassword = new PictureBox();
            pixUpgrade = new PictureBox();
            pixCreate = new PictureBox();
            linkCreateEshop = new LinkLabel();
            panel3 = new Panel();
            btnCancel = new Button();
            label2 = new Label();
            label1 = new Label();
            panel1.SuspendLayout();
            HeaderPanel.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(pixLargeInstall)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(pixChangePassword)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(pixUpgrade)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(pixCreate)).BeginInit();
            SuspendLayout();
            // 
            // panel1
            // 
            panel1.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            panel1.Controls.Add(lVersion);
            panel1.Controls.Add(linkChangePassword);
            panel1.Controls.Add(LinkUpgradeEshop);
            panel1.Controls.Add(HeaderPanel);
            panel1.Controls.Add(pixLargeInstall);
            panel1.Controls.Add(pixChangePassword);
            panel1.Controls.Add(pixUpgrade);
            panel1.Controls.Add(pixCreate);
            panel1.Controls.Add(linkCreateEshop);
            panel1.Controls.Add(panel3);
            panel1.Controls.Add(btnCancel);
            panel1.Dock = System.Windows.Forms.DockStyle.Fill;
            panel1.Location = new System.Drawing.Point(0, 0);
            panel1.Name = "panel1";
            panel1.Size = new System.Drawing.Size(480, 260);
            panel1.TabIndex = 11;
            // 
            // lVersion
            // 
            lVersion.BackColor = System.Drawing.Color.Transparent;
            lVersion.Enabled = false;
            lVersion.ForeColor = System.Drawing.Color.Silver;
            lVersion.Location = new System.Drawing.Point(10, 234);
            lVersion.Name = "lVersion";
            lVersion.Size = new System.Drawing.Size(63, 19);
            lVersion.TabIndex = 127;
            lVersion.Text = "v12.0.238";
            lVersion.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // linkChangePassword
            // 
            linkChangePassword.FlatStyle = System.Windows.Forms.FlatStyle.System;
            linkChangePassword.LinkBehavior = System.Windows.Forms.LinkBehavior.HoverUnderline;
            linkChangePassword.LinkColor = System.Drawing.Color.Black;
            linkChangePassword.Location = new System.Drawing.Point(80, 160);
            linkChangePassword.Name = "linkChangePassword";
            linkChangePassword.Size = new System.Drawing.Size(192, 32);
            linkChangePassword.TabIndex = 126;
            linkChangePassword.TabStop = true;
            linkChangePassword.Text = "Change Evvilix Application Server Administrator password";
            linkChangePassword.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            linkChangePassword.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(linkChangePassword_LinkClicked);
            linkChangePassword.Click += new System.EventHandler(btnDeleteAnEshop_Click);
            // 
            // linkUpgradeEshop
            // 
            LinkUpgradeEshop.FlatStyle = System.Windows.Forms.FlatStyle.System;
            LinkUpgradeEshop.LinkBehavior = System.Windows.Forms.LinkBehavior.HoverUnderline;
            LinkUpgradeEshop.LinkColor = System.Drawing.Color.Black;
            LinkUpgradeEshop.Location = new System.Drawing.Point(80, 120);
            LinkUpgradeEshop.Name = "LinkUpgradeEshop";
            LinkUpgradeEshop.Size = new System.Drawing.Size(192, 32);
            LinkUpgradeEshop.TabIndex = 125;
            LinkUpgradeEshop.TabStop = true;
            LinkUpgradeEshop.Text = "Upgrade existing eShop";
            LinkUpgradeEshop.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            LinkUpgradeEshop.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(LinkUpgradeEshop_LinkClicked);
            LinkUpgradeEshop.Click += new System.EventHandler(btnAddNewUrl_Click);
            // 
            // HeaderPanel
            // 
            HeaderPanel.BackgroundImage = ((System.Drawing.Image)(resources.GetObject("HeaderPanel.BackgroundImage")));
            HeaderPanel.Controls.Add(label3);
            HeaderPanel.Location = new System.Drawing.Point(-1, 0);
            HeaderPanel.Name = "HeaderPanel";
            HeaderPanel.Size = new System.Drawing.Size(480, 68);
            HeaderPanel.TabIndex = 124;
            HeaderPanel.MouseDown += new System.Windows.Forms.MouseEventHandler(HeaderPanel_MouseDown);
            HeaderPanel.MouseMove += new System.Windows.Forms.MouseEventHandler(HeaderPanel_MouseMove);
            HeaderPanel.MouseUp += new System.Windows.Forms.MouseEventHandler(HeaderPanel_MouseUp);
            // 
            // label3
            // 
            label3.BackColor = System.Drawing.Color.Transparent;
            label3.Font = new System.Drawing.Font("Tahoma", 14.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            label3.Location = new System.Drawing.Point(8, 24);
            label3.Name = "label3";
            label3.Size = new System.Drawing.Size(296, 24);
            label3.TabIndex = 0;
            label3.Text = "Welcome to eShop Setup Wizard";
            label3.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // pixLargeInstall
            // 
            pixLargeInstall.Image = ((System.Drawing.Image)(resources.GetObject("pixLargeInstall.Image")));
            pixLargeInstall.Location = new System.Drawing.Point(352, 80);
            pixLargeInstall.Name = "pixLargeInstall";
            pixLargeInstall.Size = new System.Drawing.Size(120, 128);
            pixLargeInstall.SizeMode = PictureBoxSizeMode.Zoom;
            pixLargeInstall.TabIndex = 123;
            pixLargeInstall.TabStop = false;
            // 
            // pixChangePassword
            // 
            pixChangePassword.Cursor = System.Windows.Forms.Cursors.Hand;
            pixChangePassword.Location = new System.Drawing.Point(24, 160);
            pixChangePassword.Name = "pixChangePassword";
            pixChangePassword.Size = new System.Drawing.Size(32, 32);
            pixChangePassword.TabIndex = 122;
            pixChangePassword.TabStop = false;
            pixChangePassword.Click += new System.EventHandler(btnDeleteAnEshop_Click);
            // 
            // pixUpgrade
            // 
            pixUpgrade.Cursor = System.Windows.Forms.Cursors.Hand;
            pixUpgrade.Location = new System.Drawing.Point(24, 120);
            pixUpgrade.Name = "pixUpgrade";
            pixUpgrade.Size = new System.Drawing.Size(32, 32);
            pixUpgrade.TabIndex = 121;
            pixUpgrade.TabStop = false;
            pixUpgrade.Click += new System.EventHandler(btnAddNewUrl_Click);
            // 
            // pixCreate
            // 
            pixCreate.Cursor = System.Windows.Forms.Cursors.Hand;
            pixCreate.Location = new System.Drawing.Point(24, 80);
            pixCreate.Name = "pixCreate";
            pixCreate.Size = new System.Drawing.Size(32, 32);
            pixCreate.TabIndex = 120;
            pixCreate.TabStop = false;
            pixCreate.Click += new System.EventHandler(btnCreateNew_Click);
            // 
            // linkCreateEshop
            // 
            linkCreateEshop.FlatStyle = System.Windows.Forms.FlatStyle.System;
            linkCreateEshop.LinkBehavior = System.Windows.Forms.LinkBehavior.HoverUnderline;
            linkCreateEshop.LinkColor = System.Drawing.Color.Black;
            linkCreateEshop.Location = new System.Drawing.Point(80, 80);
            linkCreateEshop.Name = "linkCreateEshop";
            linkCreateEshop.Size = new System.Drawing.Size(192, 32);
            linkCreateEshop.TabIndex = 119;
            linkCreateEshop.TabStop = true;
            linkCreateEshop.Text = "Create new eShop";
            linkCreateEshop.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            linkCreateEshop.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(linkCreateEshop_LinkClicked);
            linkCreateEshop.Click += new System.EventHandler(btnCreateNew_Click);
            // 
            // panel3
            // 
            panel3.BackColor = System.Drawing.Color.LightGray;
            panel3.Location = new System.Drawing.Point(-16, 224);
            panel3.Name = "panel3";
            panel3.Size = new System.Drawing.Size(512, 1);
            panel3.TabIndex = 118;
            // 
            // btnCancel
            // 
            btnCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            btnCancel.FlatStyle = System.Windows.Forms.FlatStyle.System;
            btnCancel.Location = new System.Drawing.Point(392, 232);
            btnCancel.Name = "btnCancel";
            btnCancel.Size = new System.Drawing.Size(75, 23);
            btnCancel.TabIndex = 117;
            btnCancel.Text = "Exit";
            // 
            // label2
            // 
            label2.Location = new System.Drawing.Point(0, 0);
            label2.Name = "label2";
            label2.Size = new System.Drawing.Size(100, 23);
            label2.TabIndex = 0;
            // 
            // label1
            // 
            label1.Location = new System.Drawing.Point(0, 0);
            label1.Name = "label1";
            label1.Size = new System.Drawing.Size(100, 23);
            label1.TabIndex = 0;
            // 
            // frmWebConfig
            // 
            AutoScaleBaseSize = new System.Drawing.Size(5, 13);
            ClientSize = new System.Drawing.Size(480, 260);
            Controls.Add(panel1);
            FormBorderStyle = System.Windows.Forms.FormBorderStyle.None;
            Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            Name = "frmWebConfig";
            StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            Text = "eShop Setup Wizard";
            panel1.ResumeLayout(false);
            HeaderPanel.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(pixLargeInstall)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(pixChangePassword)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(pixUpgrade)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(pixCreate)).EndInit();
            ResumeLayout(false);
        }
    }
}
