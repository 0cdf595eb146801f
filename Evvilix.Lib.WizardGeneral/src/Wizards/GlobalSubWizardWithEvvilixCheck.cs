using System.Collections;
using Evvilix.Fusion.Lib;
using Evvilix.Lib.WizardGeneral.WizardPages;

namespace Evvilix.Lib.WizardGeneral.Wizards
{
    /// <summary>
    ///   This Wizard presents GlobalClient to the user, and gives option
    ///   to check existing data of a databse
    /// </summary>
    public class GlobalSubWizardWithEvvilixCheck : IWizard
    {
        /// <summary>
        /// The two pages are created once and kept for the life of the wizard, so values typed into
        /// them survive moving back and forth between pages.
        /// </summary>
        readonly GlobalClientConnectionWithEvvilixCheck m_Step1;
        readonly GlobalDatabaseWithEvvilixCheck m_Step2;
        /// <summary>
        /// Page order in this list is the order the pages are shown, client connection first and
        /// database second.
        /// </summary>
        readonly ArrayList pages = new ArrayList();

        /// <summary>
        /// Constructs a global sub wizard
        /// </summary>
        public GlobalSubWizardWithEvvilixCheck()
        {
            // Both constructors build the same two pages in the same order; a page added to one
            // must be added to the other.
            m_Step1 = new GlobalClientConnectionWithEvvilixCheck();
            m_Step2 = new GlobalDatabaseWithEvvilixCheck();

            // add pages to the pages collection
            pages.Add(m_Step1);
            pages.Add(m_Step2);
        }
        
        /// <summary>
        /// Constructs a global sub wizard
        /// </summary>
        public GlobalSubWizardWithEvvilixCheck(IWizard parent)
        {
            // The parent is stored so a host wizard can reach this sub wizard; the parameterless
            // constructor leaves it null.
            ParentWizard = parent;
            m_Step1 = new GlobalClientConnectionWithEvvilixCheck();
            m_Step2 = new GlobalDatabaseWithEvvilixCheck();

            // add pages to the pages collection
            pages.Add(m_Step1);
            pages.Add(m_Step2);
        }
        
        /// <summary>
        ///   Sets the SQL servers
        /// </summary>
        /// <value>
        ///   The SQL servers.
        /// </value>
        public string[] SqlServers
        {
            // Write only, and passed straight to the database page; setting it before the page is
            // shown decides which servers it can offer.
            set
            {
                m_Step2.SqlServers = value;
            }
        }

        /// <summary>
        ///   Sets the machines
        /// </summary>
        /// <value>
        ///   The machines.
        /// </value>
        public string[] Machines
        {
            set
            {
                // Write only, and passed to the client connection page as its list of machines to
                // choose from.
                m_Step1.Machines = value;
            }
        }

        /// <summary>
        /// Gets the global server name
        /// </summary>
        /// <value>The global server.</value>
        public string GlobalServerName
        {
            get
            {
                return m_Step1.GlobalServerName;
            }
            set
            {
                m_Step1.GlobalServerName = value;
            }
        }

        /// <summary>
        /// Gets the global client name
        /// </summary>
        /// <value>The global client.</value>
        public string GlobalCompanyName
        {
            get
            {
                return m_Step1.GlobalCompanyName;
            }
            set
            {
                m_Step1.GlobalCompanyName = value;
            }
        }

        /// <summary>
        /// Gets The EVVILIX-admin login for the global client
        /// </summary>
        /// <value>The global login.</value>
        public string GlobalLogin
        {
            get
            {
                // The login and password here belong to the client connection page, not to the
                // database page; the GlobalDB properties below cover the database.
                return m_Step1.GlobalLogon;
            }
            set
            {
                m_Step1.GlobalLogon = value;
            }

        }

        /// <summary>
        /// Gets the EVVILIX-Admin password for the global client
        /// </summary>
        /// <value>The global password.</value>
        public string GlobalPassword
        {
            get
            {
                return m_Step1.GlobalPassword;
            }
            set
            {
                m_Step1.GlobalPassword = value;
            }
        }

        /// <summary>
        /// Gets the database server name
        /// </summary>
        /// <value>The global DB server.</value>
        public string GlobalDBServerName
        {
            get
            {
                // Database values live on the second page, so a caller that sets them before that
                // page is shown keeps them, and the defaults in InterAct are skipped.
                return m_Step2.DatabaseServer;
            }
            set
            {
                m_Step2.DatabaseServer = value;
            }
        }

        /// <summary>
        /// Gets the database name
        /// </summary>
        /// <value>The global DB database.</value>
        public string GlobalDBName
        {
            get
            {
                return m_Step2.DatabaseName;
            }
            set
            {
                m_Step2.DatabaseName = value;
            }
        }

        /// <summary>
        /// Gets the login for the global database
        /// </summary>
        /// <value>The global login.</value>
        public string GlobalDBLogin
        {
            get
            {
                return m_Step2.Login;
            }
            set
            {
                m_Step2.Login = value;
            }
        }

        /// <summary>
        /// Gets the password for the global database
        /// </summary>
        /// <value>The global password.</value>
        public string GlobalDBPassword
        {
            get
            {
                return m_Step2.Password;
            }
            set
            {
                m_Step2.Password = value;
            }
        }

        #region AbstractWizard Members

        /// <summary>
        /// Gets the wizard pages collection
        /// </summary>
        /// <value></value>
        public object[] Pages
        {
            get
            {
                // A fresh array is returned on each call, so changing it does not change the
                // wizard's page list.
                return (object[])pages.ToArray();
            }
            // The setter ignores the value; the page list is fixed by the constructor.
            set
            { }
        }

        /// <summary>
        /// Method that lets pages to interact with its peers
        /// </summary>
        /// <param name="OldPage">The old page.</param>
        /// <param name="NewPage">The new page.</param>
        public void InterAct(IWizardPage OldPage, IWizardPage NewPage)
        {
            // Only leaving the client connection page triggers anything; every other page change
            // is ignored here.
            if (OldPage == m_Step1)
            {
                // update page 2 with suggested DB, user name, password
                if (m_Step2.DatabaseName == null || m_Step2.DatabaseName == "")
                    m_Step2.DatabaseName = m_Step1.SuggestedDBName;

                // Each field is filled from the first page's suggestion only when it is null or
                // empty, so values the user or caller already entered are never overwritten when
                // the user goes back and forward again.
                if (m_Step2.DatabaseServer == null || m_Step2.DatabaseServer == "")
                    m_Step2.DatabaseServer = m_Step1.SuggestedDBServer;

                if (m_Step2.Login == null || m_Step2.Login == "")
                    m_Step2.Login = m_Step1.SuggestedDBLogin;

                if (m_Step2.Password == null || m_Step2.Password == "")
                    m_Step2.Password = m_Step1.SuggestedDBPassword;

                // Object data is copied whenever it differs, so the database page follows the
                // connection currently chosen on the first page.
                if (m_Step2.ObjectData != m_Step1.ObjectData)
                    m_Step2.ObjectData = m_Step1.ObjectData;

                // forward the test after copying Multiclient and
                // connection tabs.
                m_Step2.Test();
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
            // Fixed title, unlike the other wizards it does not change with the chosen path.
            get { return "Global Select VAF client Wizard"; }
        }

        /// <summary>
        /// Gets a value indicating whether [reload pages].
        /// </summary>
        /// <value><c>true</c> if [reload pages]; otherwise, <c>false</c>.</value>
        public bool ReloadPages
        {
            // Nothing in this class sets this flag; its page list never changes after
            // construction.
            get;
            set;
        }

        #endregion
    }
}
