/*
 * Lets the user pick and check the web address an eShop will answer on, against the sites already
 * defined in IIS. When the page is shown untested, a worker thread reads the IIS site bindings
 * through WebServerTools, builds candidate URLs (plus suggestions from ClientName) and binds them
 * to the combo box. The Test button starts another worker that reads the chosen URL on the UI
 * thread, can run the IIS role install, then parses host, port and virtual directory and checks
 * them against existing bindings. The results become Hostheader, VirtualDir, PortNo and the
 * NewHost/NewVirtualDir flags. Worker threads change controls only through UpdateGui, and any edit
 * to the address clears the tested state.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using System.Runtime.InteropServices;
using System.Linq;

using System.Threading;

using Microsoft.Win32;

namespace Evvilix.Lib.WizardGeneral.WizardPages
{
    public class PickUrl : UserControl, IWizardPage, Install.CustomActions.ILogControl
    {
        /// <summary>
        /// Candidate URLs, filled on a worker thread and then bound to the combo box via SetUrls.
        /// The worker skips a URL already in the list, and the list is cleared at the start of
        /// every scan.
        /// </summary>
        private readonly ArrayList m_strArrUrls = new ArrayList();

        /// <summary>
        /// Not constants despite the naming: the Header and Description setters overwrite them.
        /// </summary>
        private string TXT_DESCRIPTION = "Which address (URL) should your eShop respond to?";
        private string TXT_HEADER = "Select eShop address";

        /// <summary>
        /// These three hold the parts of the last tested URL, written by _TestIfUrlIsValid. An
        /// empty m_NewWebSite means the local machine was entered.
        /// </summary>
        private string m_NewVirtualDir = "";
        private string m_NewWebSite = "";
        private string m_newPortNo = "";
        private string m_strClientName = "";
        private string m_strUrl = "";

        public PickUrl()
        {
            InitializeComponent();

            // The tooltip title lists each required package on its own line.
            toolTip_verifyIisRoles.ToolTipTitle = "This will enable the following roles on your system:\n" + String.Join("\n", Install.CustomActions.WebServerTools.RequiredPackages);
        }

        /// <summary> 
        /// Clean up any resources being used.
        /// </summary>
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
        #region IWizardPage

        #region Properties

        /// <summary>
        /// Read by _FindAllPossibleWebUrls for suggestions, so it must be set before
        /// InitializeComponents starts the scan.
        /// </summary>
        public string ClientName
        {
            get { return m_strClientName; }
            set { m_strClientName = value; }
        }

        /// <summary>
        /// The host part of the last tested URL, without port or path; empty when the user chose
        /// the local-machine entry.
        /// </summary>
        public string Hostheader
        {
            get { return m_NewWebSite; }
        }

        public string VirtualDir
        {
            get { return m_NewVirtualDir; }
        }

        public string PortNo
        {
            get { return m_newPortNo; }
        }

        /// <summary>
        /// Reads the same flag as NewHost; the setter lets the caller override what the last test
        /// decided.
        /// </summary>
        public bool CreateHost
        {
            get { return m_fNewWebSite; }
            set { m_fNewWebSite = value; }
        }

        /// <summary>
        /// Reads the same flag as NewVirtualDir, with a setter that overrides the tested result.
        /// </summary>
        public bool CreateVirtualDir
        {
            get { return m_fNewVirtualDir; }
            set { m_fNewVirtualDir = value; }
        }

        public bool NewHost
        {
            get { return m_fNewWebSite; }
        }

        public bool NewVirtualDir
        {
            get { return m_fNewVirtualDir; }
        }

        public string URL
        {
            get { return m_strUrl; }
            set { m_strUrl = value; }
        }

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

        /// <summary>
        /// Any value that is not a FusionConnectionClient is stored as null because of the "as"
        /// cast.
        /// </summary>
        public object ObjectData
        {
            get { return m_FusionClient; }
            set { m_FusionClient = value as FusionConnectionClient; }
        }

        /// <summary>
        /// The wizard host supplies its navigation buttons here so the page can enable or disable
        /// them.
        /// </summary>
        public Button Next
        {
            get { return btnNext; }
            set { btnNext = value; }
        }

        public Button Finish
        {
            get { return btnFinish; }
            set { btnFinish = value; }
        }

        public Button Back { get; set; }

        public Button Cancel { get; set; }

        /// <summary>
        /// Next starts enabled only if a test passed and the address has not been edited since. The
        /// scan runs only when untested, so returning to a tested page keeps its list and URL.
        /// </summary>
        public void InitializeComponents()
        {
            btnNext.Enabled = m_fTestedSuccessfully;

            if (!m_fTestedSuccessfully)
            {
                var worker = new Thread(_FindAllPossibleWebUrls);
                worker.Start();
            }
            cboStep3ToManyUrls.Focus();
        }

        #endregion

        #endregion IWizardPage

        /// <summary>
        /// Same signature as ChangeGui so Invoke can call it on the UI thread.
        /// </summary>
        private delegate void ChangeGuiCallback(GuiChanges changes, object obj);

        /// <summary>
        /// Each value selects one change that ChangeGui applies to the controls or fields.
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

            DisableNext,

            MaxProgressbar,

            NextFocus,

            SetUrl,

            SetUrls,

            FillNonGuiVars,
        }


        #region Methods

        /// <summary>
        /// Control.Invoke is synchronous, so the calling worker waits until the change has been
        /// applied. FillNonGuiVars relies on this: m_strUrl is set before SubTask reads it. Passing
        /// invokeRequired forces the Invoke path even when the flag is false.
        /// </summary>
        private void UpdateGui(GuiChanges changes, object obj = null, bool invokeRequired = false)
        {
            if (this.InvokeRequired | invokeRequired)
            {
                var d = new ChangeGuiCallback(this.ChangeGui);
                Invoke(d, new[] {changes, obj});
            }
            else
            {
                ChangeGui(changes, obj);
            }
        }
        /// <summary>
        /// Always runs on the UI thread, either directly or through UpdateGui's Invoke.
        /// </summary>
        private void ChangeGui(GuiChanges changes, object obj)
        {
            string str = null;
            switch (changes)
            {
                case GuiChanges.SetWaitCursor:
                    Cursor = Cursors.WaitCursor;
                    break;
                case GuiChanges.SetArrowCursor:
                    Cursor = Cursors.Arrow;
                    break;
                case GuiChanges.SetInfoText:
                    // A null or non-string argument leaves the label unchanged; an empty string
                    // clears it.
                    str = obj as string;

                    if (str != null)
                    {
                        lblInfo.Text = str;
                    }
                    break;

                case GuiChanges.SetInfoTextGreen:
                    lblInfo.ForeColor = System.Drawing.Color.Green;
                    break;

                case GuiChanges.SetInfoTextRed:
                    lblInfo.ForeColor = System.Drawing.Color.Red;
                    break;

                // Re-enables Test here as well as in DisableNext, so Test is usable again after
                // either outcome.
                case GuiChanges.EnableNext:
                    if (btnNext != null)
                    {
                        btnNext.Enabled = true;
                    }
                    btnTestUrl.Enabled = true;
                    break;

                case GuiChanges.DisableFinish:
                    if (btnFinish != null)
                    {
                        btnFinish.Enabled = false;
                    }
                    break;

                case GuiChanges.DisableNext:
                    if (btnNext != null)
                    {
                        btnNext.Enabled = false;
                    }

                    btnTestUrl.Enabled = true;
                    break;
                case GuiChanges.NextFocus:
                    if (btnNext != null)
                    {
                        btnNext.Focus();
                    }
                    break;
                // Writes both the combo text and m_strUrl. Changing the combo text can fire
                // cboStep3ToManyUrls_TextChanged, which clears the tested flag. SubTask therefore
                // sets m_fTestedSuccessfully after _TestIfUrlIsValid returns, not before.
                case GuiChanges.SetUrl:
                    str = obj as string;
                    if (str != null)
                    {
                        cboStep3ToManyUrls.Text = str;
                        m_strUrl = str;
                    }
                    break;
                // An ArrayList does not announce changes, so the list is bound only after the scan
                // has finished filling it.
                case GuiChanges.SetUrls:
                    cboStep3ToManyUrls.DataSource = m_strArrUrls;
                    break;
                // Order of preference is the highlighted text, then the selected item, then
                // whatever is typed. Items come from m_strArrUrls and are always strings, so the
                // cast holds.
                case GuiChanges.FillNonGuiVars:
                    var text = cboStep3ToManyUrls.SelectedText;
                    if (string.IsNullOrEmpty(text))
                    {
                        var selectedItem = cboStep3ToManyUrls.SelectedItem;
                        if (selectedItem != null)
                        {
                            text = (string)selectedItem;
                        }
                        else
                        {
                            text = cboStep3ToManyUrls.Text;
                        }
                    }
                    m_strUrl = text;
                    break;
            }
        }

        #region Delegated methods
        /// <summary>
        /// WebServerTools, created with this page as its log target, reports progress here. With no
        /// arguments the text is shown as is, so braces in a message do not reach string.Format.
        /// </summary>
        public void Log(string format, params object[] args)
        {
            if (args == null || args.Length == 0)
            {
                UpdateGui(GuiChanges.SetInfoText, format, true);
            }
            else
            {
                UpdateGui(GuiChanges.SetInfoText, string.Format(format, args), true);
            }
        }

        #endregion

        /// <summary>
        /// Set only when EnableIIS_DISM returns true; until then each Test click with the box
        /// checked runs the role check again.
        /// </summary>
        private bool isIIsRolesAndFeaturesVerified;

        #region Components
        private Button btnTestUrl;
        private ComboBox cboStep3ToManyUrls;
        private Label lblInfo;
        private Label lblStep3EnterTheUrl;
        private CheckBox c_verifyIisRoles;
        private ToolTip toolTip_verifyIisRoles;
        private System.ComponentModel.IContainer components;
        #endregion

        #region Code

        /// <summary>
        /// Runs on the thread started by btnTestUrl_Click, so every control access goes through
        /// UpdateGui or Invoke.
        /// </summary>
        private void SubTask()
        {
            try
            {
                UpdateGui(GuiChanges.SetInfoText, "");

                // Must come before the test: m_strUrl is read from the combo box on the UI thread
                // here.
                UpdateGui(GuiChanges.FillNonGuiVars);


                var iisTools = new Install.CustomActions.WebServerTools(this);

                // The role check runs before the URL test because the test queries IIS for its
                // sites.
                if (c_verifyIisRoles.Checked && !isIIsRolesAndFeaturesVerified)
                {
                    // Check for the needed roles and install if needed.
                    bool rebootRequired = iisTools.EnableIIS_DISM();
                    if (rebootRequired)
                    {
                        isIIsRolesAndFeaturesVerified = true;
                    }
                }

                // A passing test enables Next and moves focus to it. A failing test disables Next
                // and Finish but keeps Test usable.
                if (_TestIfUrlIsValid(m_strUrl))
                {
                    m_fTestedSuccessfully = true;

                    UpdateGui(GuiChanges.EnableNext);
                    UpdateGui(GuiChanges.NextFocus);
                }
                else
                {
                    m_fTestedSuccessfully = false;

                    UpdateGui(GuiChanges.DisableFinish);
                    UpdateGui(GuiChanges.DisableNext);
                }
            }
            catch (COMException ex)
            {
                UpdateGui(GuiChanges.SetInfoTextRed);
                UpdateGui(GuiChanges.SetInfoText,
                          "Error communicating with IIS. It may not be installed.\n\n( " + ex.ErrorCode + " - " +
                          ex.Message + ")");
            }
            catch (Exception ex)
            {
                UpdateGui(GuiChanges.SetInfoTextRed);
                UpdateGui(GuiChanges.SetInfoText,
                          "Error communicating with IIS. It may not be installed.\n\n( " + ex.Message + ")");
            }

            // Runs after success or either error path, so the page never stays with the wait
            // cursor or a dead Test button.
            UpdateGui(GuiChanges.SetArrowCursor);
            Invoke(new MethodInvoker(() => btnTestUrl.Enabled = true));
        }

        private bool _TestIfUrlIsValid(string newPotentialUrl)
        {
            string hostHeader = "";
            string virtualdir = "";

            // Backslashes become slashes so "host\dir" parses the same as "host/dir"; spaces are
            // removed everywhere.
            newPotentialUrl = newPotentialUrl.Replace("http://", "");
            newPotentialUrl = newPotentialUrl.Replace("https://", "");
            newPotentialUrl = newPotentialUrl.Replace(@"\", "/");
            newPotentialUrl = newPotentialUrl.Replace("//", "/");
            newPotentialUrl = newPotentialUrl.Replace(" ", "");

            // The text before the first slash is host plus optional port; the rest is the path.
            if (newPotentialUrl.IndexOf("/") > -1)
            {
                hostHeader = newPotentialUrl.Substring(0, newPotentialUrl.IndexOf("/"));
                newPotentialUrl = newPotentialUrl.Substring(newPotentialUrl.IndexOf("/") + 1);

                // Cuts at each slash until none remain, so only the first path segment survives:
                // "store/extra" becomes "store".
                while (newPotentialUrl.IndexOf("/") > -1)
                {
                    newPotentialUrl = newPotentialUrl.Substring(0, newPotentialUrl.IndexOf("/"));
                }

                if (newPotentialUrl.Length > 0)
                {
                    virtualdir = newPotentialUrl;
                }
            }
            else
            {
                hostHeader = newPotentialUrl;
            }

            hostHeader = hostHeader.Replace("/", "");

            // Keeps only letters, digits, underscore and hyphen, so "my.shop" becomes "myshop".
            virtualdir = Regex.Replace(virtualdir, "[^A-Za-z0-9_-]", "");

            string portNo = "80";

            // Splits at the first colon: "shop.local:8080" gives port "8080" and host
            // "shop.local".
            if (hostHeader.IndexOf(":") > -1)
            {
                portNo = hostHeader.Substring(hostHeader.IndexOf(":") + 1);
                hostHeader = hostHeader.Substring(0, hostHeader.IndexOf(":"));
            }

            // A port that does not parse as an integer falls back to 80, e.g. "host:abc" tests as
            // "host" on port 80.
            try
            {
                int.Parse(portNo);
            }
            catch
            {
                portNo = "80";
            }

            // Spaces were stripped from the input, so a typed "<this machine>" arrives as
            // "<thismachine>". The constant is compared with its space removed for that reason,
            // and the match becomes an empty host.
            if (hostHeader == TXT_LOCAL_MACHINE.Replace(" ", ""))
            {
                hostHeader = "";
            }

            m_NewWebSite = hostHeader;
            m_NewVirtualDir = virtualdir;
            m_newPortNo = portNo;

            // Both flags are reset so a previous test cannot leak into this one.
            m_fNewVirtualDir = false;
            m_fNewWebSite = false;

            try
            {
                var MyWebManager = new Install.CustomActions.WebServerTools();
                var websiteInfos = MyWebManager.GetWebSites();
                foreach (var websiteInfo in websiteInfos)
                {
                    // Bindings are matched as ":port:host", case-insensitively, so only bindings
                    // with an empty address part can match.
                    var grueBryst = ":" + portNo + ":" + hostHeader;
                    if (websiteInfo.Bindings != null)
                        foreach (var binding in websiteInfo.Bindings)
                        {
                            if (grueBryst.Equals(binding, StringComparison.OrdinalIgnoreCase))
                            {
                                // The site already exists and no directory was asked for, so there
                                // is nothing new to create.
                                if (virtualdir.Length == 0)
                                {
                                    UpdateGui(GuiChanges.SetInfoTextRed);
                                    UpdateGui(GuiChanges.SetInfoText,
                                              "Host " + hostHeader + " already exists on the web server. Enter another URL.");

                                    return false;
                                }

                                // The site exists; the URL is accepted only if it names a virtual
                                // directory the site does not have yet.
                                var siteId = websiteInfo.SiteId.ToString();
                                if (MyWebManager.GetAllVirtualDirectories(siteId).Any(virdir =>
                                                    string.Equals(virtualdir, virdir, StringComparison.OrdinalIgnoreCase)))
                                {
                                    UpdateGui(GuiChanges.SetInfoTextRed);
                                    UpdateGui(GuiChanges.SetInfoText,
                                              "Host " + hostHeader + " with virtual directory " + virtualdir +
                                              " already exists on the web server. Enter another URL.");

                                    return false;
                                }

                                // Marks that the directory goes under an existing site, which the
                                // check further down reads.
                                m_fNewVirtualDir = true;
                            }
                        }
                }

                // Only the messages and the shown URL use the placeholder; m_NewWebSite keeps the
                // empty host.
                if (hostHeader == "")
                {
                    hostHeader = TXT_LOCAL_MACHINE;
                }

                // No matching site and no directory: a new site is to be created and NewVirtualDir
                // stays false.
                if (virtualdir.Length == 0)
                {
                    UpdateGui(GuiChanges.SetInfoTextGreen);
                    UpdateGui(GuiChanges.SetInfoText,
                              "Host " + hostHeader +
                              " can be created on the web server.\n\nClick the Next button to proceed.");

                    if (m_newPortNo == "80")
                    {
                        UpdateGui(GuiChanges.SetUrl, "http://" + hostHeader);
                    }
                    else
                    {
                        UpdateGui(GuiChanges.SetUrl, "http://" + hostHeader + ":" + m_newPortNo);
                    }

                    m_fNewWebSite = true;

                    return true;
                }

                UpdateGui(GuiChanges.SetInfoTextGreen);
                UpdateGui(GuiChanges.SetInfoText,
                          "Host " + hostHeader + " with virtual directory " + virtualdir +
                          " can be created on web server.\n\nClick the Next button to proceed.");


                if (m_newPortNo == "80")
                {
                    UpdateGui(GuiChanges.SetUrl, "http://" + hostHeader + "/" + virtualdir);
                }
                else
                {
                    UpdateGui(GuiChanges.SetUrl, "http://" + hostHeader + ":" + m_newPortNo + "/" + virtualdir);
                }

                // Still false here means no binding matched, so the site is new as well as the
                // directory. If a binding matched, only the directory is new.
                if (m_fNewVirtualDir == false)
                {
                    m_fNewWebSite = true;
                }

                m_fNewVirtualDir = true;

                return true;
            }
            catch (COMException ex)
            {
                UpdateGui(GuiChanges.SetInfoTextRed);
                UpdateGui(GuiChanges.SetInfoText,
                          "Error communicating with IIS. It may not be installed.\n\n( " + ex.ErrorCode + " - " +
                          ex.Message + ")");

                return false;
            }
            catch (Exception ex)
            {
                UpdateGui(GuiChanges.SetInfoTextRed);
                UpdateGui(GuiChanges.SetInfoText,
                          "Error communicating with IIS. It may not be installed.\n\n( " + ex.Message + ")");

                return false;
            }
        }

        private void _FindAllPossibleWebUrls()
        {
            try
            {
                Install.CustomActions.WebServerTools MyWebManager = new Install.CustomActions.WebServerTools();

                List<Install.CustomActions.WebServerTools.WebSiteEntry> listOfWebSites = MyWebManager.GetWebSites();

                // Cleaned with the same pattern as virtual directories, so a suggested directory
                // survives the test unchanged.
                string strClientName = Regex.Replace(m_strClientName, "[^A-Za-z0-9_-]", "");

                m_strArrUrls.Clear();

                foreach (Install.CustomActions.WebServerTools.WebSiteEntry webServer in listOfWebSites)
                {
                    foreach (var binding in webServer.Bindings)
                    {
                        // Bindings are read as address:port:host header; one with fewer than three
                        // parts throws and lands in the general catch.
                        string[] sections = binding.Split(':');
                        string host = sections[0];
                        string port = sections[1];
                        string hostHeader = sections[2];
                        string url = "http://";
                        // Port 80 is left out of the URL; any other port is written as ":port".
                        port = port == "80"
                                   ? ""
                                   : ":" + port;

                        // Without a host header the address part is used, and an empty address
                        // becomes the local-machine placeholder.
                        if (string.IsNullOrEmpty(hostHeader))
                        {
                            if (string.IsNullOrEmpty(host))
                            {
                                host = TXT_LOCAL_MACHINE;
                            }

                            url += host + port + "/";
                        }
                        else
                        {
                            url += hostHeader + port + "/";
                        }

                        if (!string.IsNullOrEmpty(m_strClientName))
                        {
                            url += strClientName + "/";
                        }

                        if (m_strArrUrls.IndexOf(url) == -1)
                        {
                            m_strArrUrls.Add(url);
                        }
                    }
                }

                // This bare placeholder root appears only when no client name was appended, and it
                // is dropped from the list.
                if (m_strArrUrls.IndexOf("http://<this machine>/") > -1)
                {
                    m_strArrUrls.Remove("http://<this machine>/");
                }

                if (!string.IsNullOrEmpty(m_strClientName))
                {
                    strClientName = strClientName.ToLower();
                    m_strArrUrls.Add("http://webshop." + strClientName + ".no");
                    m_strArrUrls.Add("http://webshop." + strClientName + ".se");
                    m_strArrUrls.Add("http://webshop." + strClientName + ".dk");
                    m_strArrUrls.Add("http://webshop." + strClientName + ".com");
                }
                UpdateGui(GuiChanges.SetUrls);
            }
            catch (COMException ex)
            {
                UpdateGui(GuiChanges.SetInfoTextRed);
                UpdateGui(GuiChanges.SetInfoText,
                          "Error communicating with IIS. It may not be installed.\n\n( " + ex.ErrorCode + " - " +
                          ex.Message + ")");
            }
            catch (Exception ex)
            {
                UpdateGui(GuiChanges.SetInfoTextRed);
                UpdateGui(GuiChanges.SetInfoText,
                          "Error communicating with IIS. It may not be installed.\n\n( " + ex.Message + ")");
            }
        }

        #endregion
        #endregion Methods


        private FusionConnectionClient m_FusionClient;

        private bool m_fNewVirtualDir;
        private bool m_fNewWebSite;
        private bool m_fTestedSuccessfully;

        /// <summary>
        /// Shown wherever the host part is empty; _TestIfUrlIsValid maps it back to an empty host.
        /// </summary>
        public const string TXT_LOCAL_MACHINE = "<this machine>";

        #region EventHandler

        #region Components
        private Button btnFinish;
        private Button btnNext;
        #endregion

        #region Code
        /// <summary>
        /// Layout for the page's controls. Both SelectedValueChanged and TextChanged on the combo
        /// box go to the same reset handler, and the IIS role check box starts checked.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            this.lblInfo = new System.Windows.Forms.Label();
            this.btnTestUrl = new System.Windows.Forms.Button();
            this.cboStep3ToManyUrls = new System.Windows.Forms.ComboBox();
            this.lblStep3EnterTheUrl = new System.Windows.Forms.Label();
            this.c_verifyIisRoles = new System.Windows.Forms.CheckBox();
            this.toolTip_verifyIisRoles = new System.Windows.Forms.ToolTip( this.components);
            this.SuspendLayout();
            // 
            // lblInfo
            // 
            this.lblInfo.Location = new System.Drawing.Point( 18, 72);
            this.lblInfo.Name = "lblInfo";
            this.lblInfo.Size = new System.Drawing.Size( 440, 144);
            this.lblInfo.TabIndex = 55;
            // 
            // btnTestUrl
            // 
            this.btnTestUrl.FlatStyle = System.Windows.Forms.FlatStyle.System;
            this.btnTestUrl.Location = new System.Drawing.Point( 367, 40);
            this.btnTestUrl.Name = "btnTestUrl";
            this.btnTestUrl.Size = new System.Drawing.Size( 75, 23);
            this.btnTestUrl.TabIndex = 54;
            this.btnTestUrl.Text = "Test";
            this.btnTestUrl.Click += new System.EventHandler(this.btnTestUrl_Click);
            // 
            // cboStep3ToManyUrls
            // 
            this.cboStep3ToManyUrls.Location = new System.Drawing.Point( 114, 16);
            this.cboStep3ToManyUrls.Name = "cboStep3ToManyUrls";
            this.cboStep3ToManyUrls.Size = new System.Drawing.Size( 328, 21);
            this.cboStep3ToManyUrls.TabIndex = 52;
            this.cboStep3ToManyUrls.SelectedValueChanged += new System.EventHandler(this.cboStep3ToManyUrls_TextChanged);
            this.cboStep3ToManyUrls.TextChanged += new System.EventHandler(this.cboStep3ToManyUrls_TextChanged);
            // 
            // lblStep3EnterTheUrl
            // 
            this.lblStep3EnterTheUrl.Location = new System.Drawing.Point( 18, 16);
            this.lblStep3EnterTheUrl.Name = "lblStep3EnterTheUrl";
            this.lblStep3EnterTheUrl.Size = new System.Drawing.Size( 88, 16);
            this.lblStep3EnterTheUrl.TabIndex = 53;
            this.lblStep3EnterTheUrl.Text = "Address:";
            // 
            // c_verifyIisRoles
            // 
            this.c_verifyIisRoles.AutoSize = true;
            this.c_verifyIisRoles.Checked = true;
            this.c_verifyIisRoles.CheckState = System.Windows.Forms.CheckState.Checked;
            this.c_verifyIisRoles.Location = new System.Drawing.Point( 114, 44);
            this.c_verifyIisRoles.Name = "c_verifyIisRoles";
            this.c_verifyIisRoles.Size = new System.Drawing.Size( 205, 17);
            this.c_verifyIisRoles.TabIndex = 56;
            this.c_verifyIisRoles.Text = "Verify and install IIS roles and features";
            this.c_verifyIisRoles.UseVisualStyleBackColor = true;
            // 
            // toolTip_verifyIisRoles
            // 
            this.toolTip_verifyIisRoles.ToolTipIcon = System.Windows.Forms.ToolTipIcon.Info;
            // 
            // PickUrl
            // 
            this.Controls.Add( this.c_verifyIisRoles);
            this.Controls.Add( this.lblInfo);
            this.Controls.Add( this.btnTestUrl);
            this.Controls.Add( this.cboStep3ToManyUrls);
            this.Controls.Add( this.lblStep3EnterTheUrl);
            this.Name = "PickUrl";
            this.Size = new System.Drawing.Size( 480, 240);
            this.ResumeLayout(false);
            this.PerformLayout();

        }


        /// <summary>
        /// Testing runs on its own thread because the IIS queries and the role install can take a
        /// while.
        /// </summary>
        private void btnTestUrl_Click(object sender, EventArgs e)
        {
            // Test stays disabled until the worker re-enables it when it finishes, on every path
            // including the error paths.
            btnTestUrl.Enabled = false;

            var worker = new Thread(SubTask);
            worker.Start();
        }

        /// <summary>
        /// Any edit or new selection invalidates the last test, so Next and Finish stay off until
        /// Test passes again.
        /// </summary>
        private void cboStep3ToManyUrls_TextChanged(object sender, EventArgs e)
        {
            btnFinish.Enabled = false;
            btnNext.Enabled = false;
            m_fTestedSuccessfully = false;
        }
        #endregion

        #endregion EventHandler
    }
}
