/*
 * Runs the wizard for a new installation. All page objects are created once, and an ArrayList
 * holds the pages the host shows and their order. InterAct is called with the page being left and
 * the page being entered. It copies values from the page being left into later pages and into the
 * summary, so each page starts filled from earlier answers. The choice on the second page swaps
 * the third page between the business database page and the global sub wizard. It also sets the
 * reload flag so the host can rebuild its page list. Connection tests run only once their inputs
 * are filled in.
 */
using System;
using System.Collections;

using Evvilix.Sys.Lib.Cryptography;
using Evvilix.Lib.WizardGeneral.WizardPages;

namespace Evvilix.Lib.WizardGeneral.Wizards
{
	/// <summary>
	///   Setup wizard for VAF new installations.
	/// </summary>
	public class SetupWizard : IWizard
	{
		/// <summary>
		/// True while the business database page is in the list in place of the global sub wizard;
		/// it starts false to match the layout the constructor builds.
		/// </summary>
		bool m_fBusiness;
		/// <summary>
		/// Backs ReloadPages. It is set whenever InterAct rebuilds the page list and is cleared
		/// only through the setter.
		/// </summary>
		bool m_fReload;
		string m_strUrl = "";

		readonly ConnectToFusion m_step1_connectToFusion = new ConnectToFusion ();
		readonly ChooseBusinessOrGlobal m_step2_selectERP = new ChooseBusinessOrGlobal ();
		/// <summary>
		/// Created up front but added to the page list only when the business path is chosen.
		/// </summary>
		readonly BusinessDatabase m_Step3Business = new BusinessDatabase ();
		readonly GlobalSubWizard m_Step3Global = new GlobalSubWizard ();
		readonly PickUrl m_step4_pickUrl = new PickUrl ();
		readonly WebInstallationPath m_Step4point5 = new WebInstallationPath ();
		readonly NewEvvilixDatabase m_step5_newEvvilixDatabase = new NewEvvilixDatabase ();
		readonly AdminInformation m_step6_adminInformation = new AdminInformation ();
		readonly SetupWizardSummary m_Summary = new SetupWizardSummary ();
		readonly ArrayList pages = new ArrayList ();

		/// <summary>
		///   Constructs VAF new installtion wizard
		/// </summary>
		public SetupWizard ()
		{
			// add pages to the pages collection
			pages.Add (m_step1_connectToFusion);
			// The wizard starts on the global path, with the global sub wizard in third place; the
			// business page stays out until InterAct switches paths.
			pages.Add (m_step2_selectERP);
			pages.Add (m_Step3Global);
			pages.Add (m_step4_pickUrl);
			pages.Add (m_Step4point5);
			pages.Add (m_step5_newEvvilixDatabase);
			pages.Add (m_step6_adminInformation);
			pages.Add (m_Summary);

		}

		#region AbstractWizard Members

		/// <summary>
		/// Gets the wizard pages collection
		/// </summary>
		/// <value></value>
		public object [] Pages
		{
			// Returns a fresh array copied from the list, so it reflects the order at the time of
			// the call; the setter ignores any value it is given.
			get
			{
				return (object [] )pages.ToArray ();
			}
			set
			{ }
		}

		/// <summary>
		/// Method that lets pages to interact with its peers
		/// </summary>
		/// <param name="OldPage">The old page.</param>
		/// <param name="NewPage">The new page.</param>
		public void InterAct (IWizardPage OldPage, IWizardPage NewPage)
		{
			// Each branch matches the page being left by reference. Any page not matched falls to
			// the last branch, including the business page, the summary and the global sub
			// wizard's own pages.
			if (OldPage == m_step1_connectToFusion)
			{
				// take sql servers list, and assign to database servers names
				m_step5_newEvvilixDatabase.SqlServers = m_step1_connectToFusion.SqlServers;

				// take sql servers list, and assign to global client server
				m_Step3Global.SqlServers = m_step1_connectToFusion.SqlServers;

				// take sql servers list, and assign to business client server
				m_Step3Business.SqlServers = m_step1_connectToFusion.SqlServers;

                // Login, password and server go to the new database page and the business page
                // only when they are non-empty, so a blank entry does not clear values already
                // there. The server lists above are copied as they are, with no such check.
                if (!String.IsNullOrEmpty (
                    m_step1_connectToFusion.Login))
                {
                    m_step5_newEvvilixDatabase.EvvilixDBLogin =
                                m_step1_connectToFusion.Login;
                    m_Step3Business.Login = m_step1_connectToFusion.Login;
                }

                if (!String.IsNullOrEmpty (
                    m_step1_connectToFusion.Password))
                {
                    m_step5_newEvvilixDatabase.EvvilixDBPassword =
                                m_step1_connectToFusion.Password;
                    m_Step3Business.Password =
                                m_step1_connectToFusion.Password;
                }

                if (!String.IsNullOrEmpty (
                    m_step1_connectToFusion.SqlServer))
                {
                    m_step5_newEvvilixDatabase.EvvilixDBServerName =
                                m_step1_connectToFusion.SqlServer;
                    m_Step3Business.DatabaseServer =
                                m_step1_connectToFusion.SqlServer;
                }

                m_Step3Global.Machines = m_step1_connectToFusion.Machines;
                // Every time the connection page is left, a new value from
                // RandomPassword.Generate(12) replaces whatever the admin page holds.
                m_step6_adminInformation.AdminPassword = RandomPassword.Generate (12);

            }
            else if (OldPage == m_step2_selectERP)
            {
                if (m_step2_selectERP.BusinessChosen)
                {
                    // The list is rebuilt only on a switch from global to business. Choosing
                    // business again leaves the list, the object data and the test untouched.
                    if (!m_fBusiness)
                    {
                        // ArrayList.Add appends, so the tail is removed and re-added to keep the
                        // order. For example, [connect, choose, global, url, path, database,
                        // admin, summary] becomes [connect, choose, business, url, path, database,
                        // admin, summary].
                        pages.Remove (m_Step3Global);
                        pages.Remove (m_step4_pickUrl);
                        pages.Remove (m_Step4point5);
                        pages.Remove (m_step5_newEvvilixDatabase);
                        pages.Remove (m_Summary);
                        pages.Remove (m_step6_adminInformation);

                        // The business page gets the choice page's object data before it is shown.
                        m_Step3Business.ObjectData = m_step2_selectERP.ObjectData;
                        pages.Add (m_Step3Business);
                        pages.Add (m_step4_pickUrl);
                        pages.Add (m_Step4point5);
                        pages.Add (m_step5_newEvvilixDatabase);
                        pages.Add (m_step6_adminInformation);
                        pages.Add (m_Summary);

                        m_fBusiness = true;
                        m_fReload = true;

                        // The business connection is tested only when login, server and password
                        // are all non-empty; the database name is not checked here.
                        if (m_Step3Business.Login != null && m_Step3Business.Login != "" &&
                            m_Step3Business.DatabaseServer != null && m_Step3Business.DatabaseServer != "" &&
                            m_Step3Business.Password != null && m_Step3Business.Password != "")
                            m_Step3Business.Test ();
                    }

                }
                else
                    if (m_fBusiness)
                {
                    // This is the reverse switch and runs only while the business layout is in
                    // place. The tail is again removed and re-added so the global sub wizard
                    // returns to third place.
                    pages.Remove (m_Step3Business);
                    pages.Remove (m_step4_pickUrl);
                    pages.Remove (m_Step4point5);
                    pages.Remove (m_step5_newEvvilixDatabase);
                    pages.Remove (m_step6_adminInformation);
                    pages.Remove (m_Summary);

                    // The object data goes to the first entry of the sub wizard's Pages. If that
                    // entry is not an IWizardPage, the as cast yields null and the copy is
                    // skipped.
                    IWizardPage o3global = m_Step3Global.Pages [0] as IWizardPage;
                    if (o3global != null)
                        o3global.ObjectData = m_step2_selectERP.ObjectData;

                    pages.Add (m_Step3Global);
                    pages.Add (m_step4_pickUrl);
                    pages.Add (m_Step4point5);
                    pages.Add (m_step5_newEvvilixDatabase);
                    pages.Add (m_step6_adminInformation);
                    pages.Add (m_Summary);

                    m_fBusiness = false;
                    m_fReload = true;
                }
                // This is set after any switch, so the summary follows the current layout even
                // when nothing was rebuilt.
                m_Summary.BusinessChosen = m_fBusiness;
            }
            else if (OldPage == m_step4_pickUrl)
            {
                m_strUrl = m_step4_pickUrl.URL;

                // The URL page's settings go straight into the summary; none of them change the
                // page list.
                m_Summary.URL = m_step4_pickUrl.URL;
                m_Summary.VirtualDir = m_step4_pickUrl.VirtualDir;
                m_Summary.HostHeader = m_step4_pickUrl.Hostheader;
                m_Summary.CreateHost = m_step4_pickUrl.CreateHost;
                m_Summary.CreateVirtalDir = m_step4_pickUrl.CreateVirtualDir;
            }
            else if (OldPage == m_Step4point5)
            {
                // Leaving the installation path page also tests the new database page. The test
                // runs only when its server, password and login are all non-empty, and it happens
                // before that page is shown.
                m_Summary.InstallationPath = m_Step4point5.InstallationPath;

                // Test EVVILIX server if new server is set
                if (m_step5_newEvvilixDatabase.EvvilixDBServerName != null && m_step5_newEvvilixDatabase.EvvilixDBServerName != "" &&
                    m_step5_newEvvilixDatabase.EvvilixDBPassword != null && m_step5_newEvvilixDatabase.EvvilixDBPassword != "" &&
                    m_step5_newEvvilixDatabase.EvvilixDBLogin != null && m_step5_newEvvilixDatabase.EvvilixDBLogin != "")
                    m_step5_newEvvilixDatabase.Test ();

            }
            else if (OldPage == m_step5_newEvvilixDatabase)
            {
                // The summary keeps the new database server, login and password as they stood when
                // this page was left.
                m_Summary.EvvilixDBServerName = m_step5_newEvvilixDatabase.EvvilixDBServerName;
                m_Summary.EvvilixDBLogin = m_step5_newEvvilixDatabase.EvvilixDBLogin;
                m_Summary.EvvilixDBPassword = m_step5_newEvvilixDatabase.EvvilixDBPassword;
            }
            else if (OldPage == m_step6_adminInformation)
            {
                // The store name may already have been filled from the business or global company
                // name in the last branch; the summary gets whatever the admin page holds now.
                m_Summary.EvvilixAdminPassword = m_step6_adminInformation.AdminPassword;
                m_Summary.EvvilixAdminEmail = m_step6_adminInformation.AdminEmail;
                m_Summary.EvvilixStoreEmail = m_step6_adminInformation.StoreEmail;
                m_Summary.EvvilixStoreName = m_step6_adminInformation.StoreName;

            }
            else // the page was sub global wizard
            {
                // use old page interaction
                m_Step3Global.InterAct (OldPage, NewPage);

                // based on businesss or global decide the path of summary
                if (m_fBusiness)
                {
                    // The database name is used only when the company name is null; an empty
                    // company name is kept. For example, company null and database "Shop" gives
                    // "Shop".
                    m_step4_pickUrl.ClientName = m_Step3Business.DatabaseCompanyName != null ?
                        m_Step3Business.DatabaseCompanyName : m_Step3Business.DatabaseName;
                    m_Summary.BusinessDBServerName = m_Step3Business.DatabaseServer;
                    m_Summary.BusinessDBName = m_Step3Business.DatabaseName;
                    m_Summary.BusinessDBLogin = m_Step3Business.Login;
                    m_Summary.BusinessDBPassword = m_Step3Business.Password;

                    // try to connect ECOMMERCE server
                    m_step5_newEvvilixDatabase.EvvilixDBServerName = m_Step3Business.DatabaseServer;
                    // The business login and password go to the new database page along with the
                    // server set just above. The test run when the path page is left can then use
                    // them.
                    m_step5_newEvvilixDatabase.EvvilixDBLogin = m_Step3Business.Login;
                    m_step5_newEvvilixDatabase.EvvilixDBPassword = m_Step3Business.Password;
                    m_step6_adminInformation.StoreName = m_Step3Business.DatabaseCompanyName;
                }
                else
                {
                    // On the global path only the server name reaches the new database page. Its
                    // login and password keep what the connection page supplied.
                    m_step4_pickUrl.ClientName = m_Step3Global.GlobalCompanyName;
                    m_Summary.GlobalServerName = m_Step3Global.GlobalServerName;
                    m_Summary.GlobalCompanyName = m_Step3Global.GlobalCompanyName;
                    m_Summary.GlobalLogin = m_Step3Global.GlobalLogin;
                    m_Summary.GlobalPassword = m_Step3Global.GlobalPassword;
                    m_Summary.GlobalDBServerName = m_Step3Global.GlobalDBServerName;
                    m_Summary.GlobalDBName = m_Step3Global.GlobalDBName;
                    m_Summary.GlobalDBLogin = m_Step3Global.GlobalDBLogin;
                    m_Summary.GlobalDBPassword = m_Step3Global.GlobalDBPassword;

                    // try to connect ECOMMERCE server
                    m_step5_newEvvilixDatabase.EvvilixDBServerName = m_Step3Global.GlobalDBServerName;
                    m_step6_adminInformation.StoreName = m_Step3Global.GlobalCompanyName;

                }
            }
        }

        /// <summary>
        /// Gets or sets the parent wizard
        /// </summary>
        /// <value>The parent wizard.</value>
        public IWizard ParentWizard
        {
            get;
            set;
        }

        /// <summary>
        /// Gets the Window title for the wizard
        /// </summary>
        /// <value></value>
        public string WindowTitle
        {
            get { return "eShop Setup Wizard - Create new eShop"; }
        }

        /// <summary>
        /// Gets or sets a value indicating whether [reload pages].
        /// </summary>
        /// <value><c>true</c> if [reload pages]; otherwise, <c>false</c>.</value>
        public bool ReloadPages
        {
            get
            {
                // The host reads this after InterAct to learn that Pages changed; it stays true
                // until the setter clears it.
                return m_fReload;
            }
            set
            {
                m_fReload = value;
            }
        }

        #endregion
    }
}
