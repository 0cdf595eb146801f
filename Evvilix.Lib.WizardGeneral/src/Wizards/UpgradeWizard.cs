/*
 * Runs the wizard for upgrading an existing installation. The connection page passes server and
 * machine lists forward. The client selection page fills either the business database page or the
 * global sub wizard with the chosen client's settings. The summary collects the values shown at
 * the end. InterAct matches the page being left by reference, swaps the third page between the
 * business page and the global sub wizard to suit the selected client, and sets the reload flag
 * whenever the list changes.
 */
using System;
using System.Collections;
using Evvilix.Fusion.Lib;
using Evvilix.Lib.WizardGeneral.WizardPages;

namespace Evvilix.Lib.WizardGeneral.Wizards
{
	/// <summary>
	///   Establishes a wizard for upgrading the existing EVVILIX installations.
	/// 
	///   The wizard is designed to work with EVVILIX 3.0 compatible 
	///   databases.
	/// </summary>
	public class UpgradeWizard : IWizard
    {
		/// <summary>
		/// True while the business page is in the list; it starts false to match the global layout
		/// the constructor builds.
		/// </summary>
		bool fBusiness;
		bool m_fReload;

		/// <summary>
		/// Declared first but placed fourth; a page's position comes from the order of the Add
		/// calls, not the order of the fields.
		/// </summary>
		readonly NewDatabaseLogin m_Step4_EvvilixDb = new NewDatabaseLogin();
        readonly ConnectToFusion m_Step1 = new ConnectToFusion();
        readonly SelectEvvilixClient m_Step2 = new SelectEvvilixClient();
        readonly BusinessDatabaseWithEvvilixCheck m_Step3Business = new BusinessDatabaseWithEvvilixCheck();
        readonly GlobalSubWizardWithEvvilixCheck m_Step3Global = new GlobalSubWizardWithEvvilixCheck();
        readonly UpgradeWizardSummary m_Summary = new UpgradeWizardSummary();
		readonly ArrayList pages = new ArrayList();

        /// <summary>
        ///   Constructs upgrade wizard with default options
        /// </summary>
        public UpgradeWizard ()
        {
            // add pages to the pages collection
            pages.Add (m_Step1);
            // The default layout is [connect, select client, global sub wizard, database login,
            // summary]. The business page joins only after InterAct switches paths.
            pages.Add (m_Step2);
            pages.Add (m_Step3Global);
            pages.Add (m_Step4_EvvilixDb);
            pages.Add (m_Summary);
        }

		#region AbstractWizard Members

		/// <summary>
		/// Gets or sets the pages collection
		/// </summary>
		/// <value></value>
		public object [] Pages
		{
			get
			{
				// Returns an array copied from the current list; the setter ignores any value it
				// is given.
				return (object [])pages.ToArray ();
			}
			set
			{ }
		}

		/// <summary>
		/// Enables interaction between the Wizard Step pages
		/// </summary>
		/// <param name="OldPage">The old page.</param>
		/// <param name="NewPage">The new page.</param>
		public void InterAct(IWizardPage OldPage, IWizardPage NewPage)
		{
            #region OldPage is m_Step1 -- Connection Dialog is sending data

            if (OldPage == m_Step1)
            {

                m_Step4_EvvilixDb.SqlServers = m_Step1.SqlServers;
                // The sub wizard passes the server list to its database page and the machine list
                // to its connection page.
                m_Step3Global.SqlServers = m_Step1.SqlServers;

                // The business page gets the server list only when it is not null, while the other
                // two pages get it as it is.
                if (m_Step1.SqlServers != null)
                    m_Step3Business.SqlServers = m_Step1.SqlServers;

                m_Step3Global.Machines = m_Step1.Machines;

            }
            #endregion

            #region OldPage is m_Step2 -- Single Evvilix Client Selection

            else if (OldPage == m_Step2)
            {

                // Set for both kinds of client, before the branch.
                m_Step4_EvvilixDb.ServerName = m_Step2.EvvilixDBServer;

                if (m_Step2.IsBusinessClient)
                {
                    m_Step3Business.DatabaseServer = m_Step2.DBCompanyServer;
                    m_Step3Business.DatabaseName = m_Step2.DBCompanyDatabase;
                    m_Step3Business.Login = m_Step2.DBCompanyLogin;
                    m_Step3Business.Password = m_Step2.DBCompanyPassword;

                    // automatically perform tests
                    if (m_Step3Business.DatabaseServer != null &&
                        m_Step3Business.DatabaseServer != "" &&
                        m_Step3Business.DatabaseName != null &&
                        m_Step3Business.DatabaseName != "" &&
                        m_Step3Business.Login != null &&
                        m_Step3Business.Login != "" &&
                        m_Step3Business.Password != null &&
                        m_Step3Business.Password != "")
                        m_Step3Business.Test();

                    // update Evvilix Database form and perform test
                    if (m_Step4_EvvilixDb.EvvilixDBServerName ==
                        m_Step3Business.DatabaseServer)
                    {
                        // Login and password go to the database login page, and it is tested, only
                        // when that page's server name equals the business database server.
                        // Otherwise it keeps its own values.
                        m_Step4_EvvilixDb.Login = m_Step3Business.Login;
                        m_Step4_EvvilixDb.Password = m_Step3Business.Password;
                        m_Step4_EvvilixDb.Test();
                    }

                    // The list is rebuilt only on a switch from global to business. Removing and
                    // re-adding the tail after the business page gives [connect, select client,
                    // business, database login, summary].
                    if (!fBusiness)
                    {
                        pages.Remove(m_Step3Global);
                        pages.Remove(m_Step4_EvvilixDb);
                        pages.Remove(m_Summary);

                        pages.Add(m_Step3Business);
                        pages.Add(m_Step4_EvvilixDb);
                        pages.Add(m_Summary);
                        fBusiness = true;
                        m_fReload = true;
                    }


                }
                else
                {
                    // The global sub wizard is filled here but not tested. Its own InterAct runs
                    // the test when its connection page is left.
                    m_Step3Global.GlobalServerName = m_Step2.GlobalServer;
                    m_Step3Global.GlobalCompanyName = m_Step2.GlobalCompany;
                    m_Step3Global.GlobalLogin = m_Step2.GlobalLogin;
                    m_Step3Global.GlobalPassword = m_Step2.GlobalPassword;
                    m_Step3Global.GlobalDBServerName = m_Step2.DBCompanyServer;
                    m_Step3Global.GlobalDBName = m_Step2.DBCompanyDatabase;
                    m_Step3Global.GlobalDBLogin = m_Step2.DBCompanyLogin;
                    m_Step3Global.GlobalDBPassword =
                                    m_Step2.DBCompanyPassword;

                    // This is the reverse switch and runs only while the business layout is in
                    // place.
                    if (fBusiness == true)
                    {
                        pages.Remove(m_Step3Business);
                        pages.Remove(m_Step4_EvvilixDb);
                        pages.Remove(m_Summary);

                        pages.Add(m_Step3Global);
                        pages.Add(m_Step4_EvvilixDb);
                        pages.Add(m_Summary);
                        fBusiness = false;
                        m_fReload = true;
                    }
                }
                // These summary fields are set for either kind of client. IsBusinessClient is read
                // after any switch above, so it matches the current layout.
                m_Summary.FolderPath = m_Step2.FolderPath;
                m_Summary.EvvilixEshopLogin = m_Step2.UserId;
                m_Summary.EvvilixEshopPassword = m_Step2.EvvilixDBPassword;
                m_Summary.EvvilixDBName = m_Step2.EvvilixDBName;
                m_Summary.EvvilixDbOwner = m_Step2.EvvilixDbOwner;
                m_Summary.WebUrl = m_Step2.WebUrl;
                m_Summary.IsBusinessClient = fBusiness;
            }
            #endregion 

            #region OldPage is m_Step4_EvvilixDb -- Update summary

            else if (OldPage == m_Step4_EvvilixDb)
            {
                // The summary keeps the database login page's values as they stood when it was
                // left.
                m_Summary.EvvilixDBServer = m_Step4_EvvilixDb.EvvilixDBServerName;
                m_Summary.EvvilixDBLogin = m_Step4_EvvilixDb.EvvilixDBLogin;
                m_Summary.EvvilixDBPassword = m_Step4_EvvilixDb.EvvilixDBPassword;
            }
            #endregion 
            
            else // the page was sub global wizard
            {
				// Every page not matched above ends up here, including the business page and the
				// summary. The sub wizard acts only when its connection page is the one left; then
				// it fills empty database fields from suggestions, copies the object data and runs
				// its test.
				m_Step3Global.InterAct(OldPage, NewPage);
				if (fBusiness == true)
				{
					// On the business path the global summary fields are left as they are; both
					// paths write the company database fields.
					m_Summary.DBCompanyServer = m_Step3Business.DatabaseServer;
					m_Summary.DBCompanyDatabase = m_Step3Business.DatabaseName;
					m_Summary.DBCompanyLogin = m_Step3Business.Login;
					m_Summary.DBCompanyPassword = m_Step3Business.Password;
				}
				else
				{
					m_Summary.GlobalServer = m_Step3Global.GlobalServerName;
					m_Summary.GlobalCompany = m_Step3Global.GlobalCompanyName;
					m_Summary.GlobalLogin = m_Step3Global.GlobalLogin;
					m_Summary.GlobalPassword = m_Step3Global.GlobalPassword;
					m_Summary.DBCompanyServer = m_Step3Global.GlobalDBServerName;
					m_Summary.DBCompanyDatabase = m_Step3Global.GlobalDBName;
					m_Summary.DBCompanyLogin = m_Step3Global.GlobalDBLogin;
					m_Summary.DBCompanyPassword = m_Step3Global.GlobalDBPassword;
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
			get { return "eShop Upgrade Wizard"; }
		}

		/// <summary>
		/// Gets or sets a value indicating whether [reload pages].
		/// </summary>
		/// <value><c>true</c> if [reload pages]; otherwise, <c>false</c>.</value>
		public bool ReloadPages
		{
			get
			{
				// The host reads this to learn that Pages changed; it stays true until the setter
				// clears it.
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
