using System.Collections;
using Evvilix.Lib.WizardGeneral.WizardPages;

namespace Evvilix.Lib.WizardGeneral.Wizards
{
    /// <summary>
    /// Two-page sub-wizard: choose a client connection, then its database; the properties below
    /// read the values entered on those pages.
    /// </summary>
    public class GlobalSubWizard : IWizard
    {
        readonly GlobalClientConnection m_Step1 = new GlobalClientConnection();
        readonly GlobalDatabase m_Step2 = new GlobalDatabase();
        readonly ArrayList pages = new ArrayList();

        public GlobalSubWizard()
        {
            this.pages.Add(this.m_Step1);
            this.pages.Add(this.m_Step2);
        }
        public GlobalSubWizard(IWizard parent)
        {
            this.ParentWizard = parent;
            this.pages.Add(this.m_Step1);
            this.pages.Add(this.m_Step2);
        }

        /// <summary>
        /// Write-only: fills the server list of the database page; set these before the pages are
        /// shown.
        /// </summary>
        public string[] SqlServers
        {
            set { m_Step2.SqlServers = value; }
        }

        public string[] Machines
        {
            set { m_Step1.Machines = value; }
        }

        #region Properties
        /// <summary>
        /// Server name of the global client
        /// </summary>
        public string GlobalServerName
        {
            get
            {
                return m_Step1.GlobalServerName;
            }
        }

        public string GlobalCompanyName
        {
            get
            {
                return m_Step1.GlobalCompanyName;
            }
        }

        public string GlobalLogin
        {
            get
            {
                // The login is exposed under GlobalLogin although the page property is
                // GlobalLogon.
                return this.m_Step1.GlobalLogon;
            }
        }

        public string GlobalPassword
        {
            get
            {
                return this.m_Step1.GlobalPassword;
            }
        }

        public string GlobalDBServerName
        {
            get
            {
                return this.m_Step2.DatabaseServer;
            }
        }

        public string GlobalDBName
        {
            get
            {
                return this.m_Step2.DatabaseName;
            }
        }

        public string GlobalDBLogin
        {
            get
            {
                return this.m_Step2.Login;
            }
        }

        public string GlobalDBPassword
        {
            get
            {
                return this.m_Step2.Password;
            }
        }

        #endregion Properties

        #region IWizard Members

        public object[] Pages
        {
            get
            {
                return pages.ToArray();
            }
            set
            {
                
            }
        }

        public void InterAct(IWizardPage OldPage, IWizardPage NewPage)
        {
            // On leaving the first page, its suggested database settings and connection object are
            // copied to the second page and tested before that page is shown; going Back does the
            // same, overwriting anything edited on page two.
            if (OldPage == (IWizardPage) this.m_Step1)
            {
                this.m_Step2.DatabaseName = this.m_Step1.SuggestedDBName;
                this.m_Step2.DatabaseServer = this.m_Step1.SuggestedDBServer;
                this.m_Step2.Login = this.m_Step1.SuggestedDBLogin;
                this.m_Step2.Password = this.m_Step1.SuggestedDBPassword;
                this.m_Step2.ObjectData = this.m_Step1.ObjectData;
                this.m_Step2.Test();
            }
        }

        public IWizard ParentWizard
        {
            get;
            set;
        }

        public string WindowTitle
        {
            get
            {
                return "Global Select VAF client Wizard";
            }
        }

        public bool ReloadPages
        {
            get;
            set;
        }

        #endregion
    }
}
