/*
 * Runs a local web administration server by starting IIS Express on a free port and using a tray
 * icon as its control surface. On load it finds the first free TCP port from 1520 upward, rewrites
 * ApplicationHost.config next to the executable with that port and the startup folder, starts
 * iisexpress.exe with that config, and opens the browser at the resulting URL. The window stays
 * hidden: Load makes it transparent, Shown hides it and restores opacity, and a user close only
 * hides it again. The tray menu and the link reopen the browser, show the window or exit, and a
 * close for any other reason kills the IIS Express process.
 */
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Net.NetworkInformation;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using Galbemex.Payment.Launcher.Properties;

namespace Galbemex.Payment.Launcher
{
    public class MainForm : Form
    {
        /// <summary>
        /// First port tried by _FindAvailablePort, and the port GetUrlFromAppConfig falls back to
        /// when the config has no matching binding.
        /// </summary>
        private const int DefaultPort = 1520;

        /// <summary>
        /// Set by StartIisExpress and ended by StopIisExpress; stays null if the server was never
        /// started.
        /// </summary>
        private Process _iisProcess;
        
        public string Url { get; set; }
        

        public MainForm()
        {
            InitializeComponent();
        }


        private void MainForm_Load(object sender, EventArgs e)
        {
            // Must run first, because the browser, the link text and the balloon text all use the
            // URL it returns.
            Url = StartIisExpress();
            StartWebBrowser(Url);
            linkWebAdmin.Text = Url;
            notifySysTray.BalloonTipText = string.Format("is running in the background ({0})", linkWebAdmin.Text);
            VersionLabel.Text = ProductVersion;
            // A transparent window cannot flash on screen before MainForm_Shown hides it.
            Opacity = 0;
            notifySysTray.ShowBalloonTip(10000);
        }


        /// <summary>
        /// Makes the close-to-tray balloon appear only on the first user close of this run.
        /// </summary>
        private bool _displayNotificationBallon;
        private void MainForm_FormClosing(object sender, FormClosingEventArgs e)
        {
            // User closes are cancelled and the window is hidden. Application.Exit and other close
            // reasons fall through and stop IIS Express.
            if (e.CloseReason == CloseReason.UserClosing)
            {
                Visible = false;
                e.Cancel = true;
                if (!_displayNotificationBallon)
                {
                    notifySysTray.ShowBalloonTip(10000);
                    _displayNotificationBallon = true;
                }
            }
            else
                StopIisExpress();
        }


        //
        // Event context menu
        //

        private void contextMenu_ItemClicked(object sender, ToolStripItemClickedEventArgs e)
        {
            // Cases match the item Name values set in InitializeComponent, so renaming an item
            // there silences its case.
            switch (e.ClickedItem.Name)
            {
                case "Stop":
                    // Off the tray while the display is there: Mono's finalizer would do it after and fail on exit.
                    notifySysTray.Visible = false;
                    Application.Exit();
                    break;
                    
                case "OpenWebBrowser":
                    StartWebBrowser(Url);
                    break;

                case "ShowDetails":
                    Visible = true;
                    break;
            }
        }

        private void linkWebAdmin_Click(object sender, EventArgs e)
        {
            StartWebBrowser(Url);
        }

        public static void StartWebBrowser(string url)
        {
            try
            {
                // Shell-executes the URL so the default browser opens it.
                Process.Start(new ProcessStartInfo(url));
            }
            catch (Win32Exception)
            {
                // Mono 6.8's shell hands no URL to a browser ("Cannot find the specified file"); xdg-open does.
                Process.Start("xdg-open", url);
            }
        }


        #region IIS EXPRESS
        //
        // IIS EXPRESS
        //


        private string StartIisExpress()
        {
            // For example, with listeners on 1520 and 1521 the port is 1522.
            var port = _FindAvailablePort();
            
            string applicationPath = _GetApplicationPath();
            
            FileInfo applicationHost = new FileInfo(Path.Combine(applicationPath, "ApplicationHost.config"));
            string contents = File.ReadAllText(applicationHost.FullName);
            contents = Regex.Replace(contents, "physicalPath=\".+\"", "physicalPath=\"" + applicationPath + "\"");
            // Only bindings with empty address and host match, e.g. bindingInformation=":1520:"
            // becomes ":1522:".
            contents = Regex.Replace(contents, "bindingInformation=\":[0-9]+:\"", "bindingInformation=\":" + port + ":\"");
            // Clears the read-only flag so the rewrite, done on every start, can overwrite the
            // file.
            applicationHost.Attributes = applicationHost.Attributes & ~FileAttributes.ReadOnly;
            File.WriteAllText(applicationHost.FullName, contents);

            // Checks Program Files (x86) first, then Program Files.
            string iisExpress = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ProgramFilesX86), @"IIS Express\iisexpress.exe");
            if (!File.Exists(iisExpress))
            {
                iisExpress = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ProgramFiles), @"IIS Express\iisexpress.exe");
                if (!File.Exists(iisExpress))
                {
                    MessageBox.Show(Resources.MainForm_StartIisExpress_Not_Found, Resources.Caption_IIS_Express_not_found, MessageBoxButtons.OK);
                    Application.Exit();
                }
            }

            // UseShellExecute must be false for CreateNoWindow to take effect; /systray:false
            // leaves out the IIS Express tray icon.
            _iisProcess = Process.Start(new ProcessStartInfo
            {
                FileName = iisExpress,
                Arguments = string.Format("/systray:false /config:\"{0}\"", applicationHost.FullName),
                RedirectStandardOutput = false,
                UseShellExecute = false,
                CreateNoWindow = true
            });

            return string.Format("http://localhost:{0}/", port);
        }


        private void StopIisExpress()
        {
            // Errors from Kill are ignored so closing goes on, and the finally block disposes the
            // process either way.
            if (_iisProcess != null)
            {
                try
                {
                    _iisProcess.Kill();
                }
                catch (Win32Exception)
                {
                    // Ignored
                }
                catch (InvalidOperationException)
                {
                    // Ignored. No process is associated with this object.
                }
                finally
                {
                    _iisProcess.Dispose();
                }
            }
        }
        
        private static string _GetApplicationPath()
        {
            return Application.StartupPath;
        }

        public static string GetUrlFromAppConfig()
        {
            string port = DefaultPort.ToString();
            FileInfo applicationHost = new FileInfo(Path.Combine(_GetApplicationPath(), "ApplicationHost.config"));
            string contents = File.ReadAllText(applicationHost.FullName);
            Match match = Regex.Match(contents, "bindingInformation=\":(?<port>[0-9]+):\"");
            if (match.Success)
                port = match.Groups["port"].Value;

            return string.Format("http://localhost:{0}/", port);
        }

        private static int _FindAvailablePort()
        {
            var port = DefaultPort;

            while (!_IsPortAvailable(port))
            {
                port++;
            }

            return port;
        }

        private static bool _IsPortAvailable(int port)
        {
            IPGlobalProperties ipGlobalProperties = IPGlobalProperties.GetIPGlobalProperties();

            // Checks only active TCP listeners; a port counts as free when none of them uses it.
            return ipGlobalProperties.GetActiveTcpListeners().All(tcpi => tcpi.Port != port);
        }
        #endregion

        /// <summary>
        /// Hides the window once it has been shown
        /// </summary>
        private void MainForm_Shown(object sender, EventArgs e)
        {
            // Runs once after the first display; restoring Opacity here makes later Visible = true
            // show the window normally.
            Visible = false;
            Opacity = 1;
        }

        //
        // Event systray notification
        //

        private void notifySysTray_DoubleClick(object sender, EventArgs e)
        {
            Visible = true;
        }

        #region Windows Form Designer generated code

        /// <summary>
        /// Owns the NotifyIcon and the ContextMenuStrip, so Dispose releases both.
        /// </summary>
        private IContainer components;
        private ContextMenuStrip contextMenu;
        private Label Title;
        private Label VersionLabel;
        private ToolStripMenuItem OpenWebBrowser;
        private ToolStripSeparator toolStripSeparator1;
        private ToolStripMenuItem Stop;
        private ToolStripSeparator toolStripSeparator2;
        private ToolStripMenuItem ShowDetails;
        private Label label1;
        private LinkLabel linkWebAdmin;
        private Label label2;
        /// <summary>
        /// While Visible is true the tray icon stays; the Stop case hides it before exiting.
        /// </summary>
        public NotifyIcon notifySysTray;
        private Label label3;

        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Besides the layout, this wires the Load, Shown, FormClosing, menu ItemClicked, tray
        /// DoubleClick and link Click handlers, and sets the menu item Names the switch matches.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new Container();
            ComponentResourceManager resources = new ComponentResourceManager(typeof(MainForm));
            this.notifySysTray = new NotifyIcon(this.components);
            this.contextMenu = new ContextMenuStrip(this.components);
            this.OpenWebBrowser = new ToolStripMenuItem();
            this.toolStripSeparator1 = new ToolStripSeparator();
            this.Stop = new ToolStripMenuItem();
            this.toolStripSeparator2 = new ToolStripSeparator();
            this.ShowDetails = new ToolStripMenuItem();
            this.Title = new Label();
            this.VersionLabel = new Label();
            this.label1 = new Label();
            this.linkWebAdmin = new LinkLabel();
            this.label2 = new Label();
            this.label3 = new Label();
            this.contextMenu.SuspendLayout();
            this.SuspendLayout();
            // 
            // notifySysTray
            // 
            this.notifySysTray.BalloonTipIcon = ToolTipIcon.Info;
            this.notifySysTray.BalloonTipTitle = "Evvilix Payment Web Administration Server";
            this.notifySysTray.ContextMenuStrip = this.contextMenu;
            this.notifySysTray.Icon = (Icon)resources.GetObject("notifySysTray.Icon");
            this.notifySysTray.Text = "Evvilix Payment";
            this.notifySysTray.Visible = true;
            this.notifySysTray.DoubleClick += new EventHandler(this.notifySysTray_DoubleClick);
            // 
            // contextMenu
            // 
            this.contextMenu.Items.AddRange(new ToolStripItem[] {
            this.OpenWebBrowser,
            this.toolStripSeparator1,
            this.Stop,
            this.toolStripSeparator2,
            this.ShowDetails});
            this.contextMenu.Name = "contextMenu";
            this.contextMenu.Size = new Size(189, 82);
            this.contextMenu.ItemClicked += new ToolStripItemClickedEventHandler(this.contextMenu_ItemClicked);
            // 
            // OpenWebBrowser
            // 
            this.OpenWebBrowser.Name = "OpenWebBrowser";
            this.OpenWebBrowser.Size = new Size(188, 22);
            this.OpenWebBrowser.Text = "Open in Web Browser";
            // 
            // toolStripSeparator1
            // 
            this.toolStripSeparator1.Name = "toolStripSeparator1";
            this.toolStripSeparator1.Size = new Size(185, 6);
            // 
            // Stop
            // 
            this.Stop.Name = "Stop";
            this.Stop.Size = new Size(188, 22);
            this.Stop.Text = "Stop";
            // 
            // toolStripSeparator2
            // 
            this.toolStripSeparator2.Name = "toolStripSeparator2";
            this.toolStripSeparator2.Size = new Size(185, 6);
            // 
            // ShowDetails
            // 
            this.ShowDetails.Name = "ShowDetails";
            this.ShowDetails.Size = new Size(188, 22);
            this.ShowDetails.Text = "Details";
            // 
            // Title
            // 
            this.Title.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
            this.Title.BackColor = Color.White;
            this.Title.BorderStyle = BorderStyle.FixedSingle;
            this.Title.FlatStyle = FlatStyle.Flat;
            this.Title.Font = new Font("Microsoft Sans Serif", 9.75F, FontStyle.Bold, GraphicsUnit.Point, ((byte)(0)));
            this.Title.Image = Resources.Evvilix;
            this.Title.ImageAlign = ContentAlignment.TopRight;
            this.Title.Location = new Point(0, 0);
            this.Title.Name = "Title";
            this.Title.Padding = new Padding(5, 12, 5, 0);
            this.Title.Size = new Size(305, 58);
            this.Title.TabIndex = 2;
            this.Title.Text = "Evvilix Payment";
            // 
            // VersionLabel
            // 
            this.VersionLabel.AutoSize = true;
            this.VersionLabel.BackColor = SystemColors.Control;
            this.VersionLabel.Location = new Point(129, 100);
            this.VersionLabel.Name = "VersionLabel";
            this.VersionLabel.Size = new Size(31, 13);
            this.VersionLabel.TabIndex = 3;
            this.VersionLabel.Text = "3.5.0";
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Location = new Point(64, 77);
            this.label1.Name = "label1";
            this.label1.Size = new Size(58, 13);
            this.label1.TabIndex = 4;
            this.label1.Text = "Root URL:";
            // 
            // linkWebAdmin
            // 
            this.linkWebAdmin.AutoSize = true;
            this.linkWebAdmin.Location = new Point(129, 76);
            this.linkWebAdmin.Name = "linkWebAdmin";
            this.linkWebAdmin.Size = new Size(112, 13);
            this.linkWebAdmin.TabIndex = 5;
            this.linkWebAdmin.TabStop = true;
            this.linkWebAdmin.Text = "http://localhost:1520/";
            this.linkWebAdmin.Click += new EventHandler(this.linkWebAdmin_Click);
            // 
            // label2
            // 
            this.label2.AutoSize = true;
            this.label2.Location = new Point(77, 100);
            this.label2.Name = "label2";
            this.label2.Size = new Size(45, 13);
            this.label2.TabIndex = 6;
            this.label2.Text = "Version:";
            // 
            // label3
            // 
            this.label3.AutoSize = true;
            this.label3.BackColor = Color.White;
            this.label3.Font = new Font("Microsoft Sans Serif", 9F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(0)));
            this.label3.Location = new Point(6, 32);
            this.label3.Name = "label3";
            this.label3.Size = new Size(151, 15);
            this.label3.TabIndex = 7;
            this.label3.Text = "Web Administration Server";
            // 
            // MainForm
            // 
            this.AutoScaleDimensions = new SizeF(6F, 13F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.ClientSize = new Size(305, 133);
            this.Controls.Add(this.label3);
            this.Controls.Add(this.label2);
            this.Controls.Add(this.linkWebAdmin);
            this.Controls.Add(this.label1);
            this.Controls.Add(this.Title);
            this.Controls.Add(this.VersionLabel);
            this.Icon = (Icon)resources.GetObject("$this.Icon");
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "MainForm";
            this.ShowInTaskbar = false;
            this.SizeGripStyle = SizeGripStyle.Hide;
            this.StartPosition = FormStartPosition.CenterScreen;
            this.Text = "Evvilix Payment Web Administration";
            this.FormClosing += new FormClosingEventHandler(this.MainForm_FormClosing);
            this.Load += new EventHandler(this.MainForm_Load);
            this.Shown += new EventHandler(this.MainForm_Shown);
            this.contextMenu.ResumeLayout(false);
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        #endregion
    }
}
