/*
 * Holds seven string values for a first-page layout, each backed by a field set to "", so reads
 * return an empty string until a caller assigns a value.
 */
namespace Evvilix.eShop.Web.Admin.DataClasses
{
    public class FirstpageLayoutData
    {
        private string m_CopyActionModule = "";
        private string m_FirstPageName = "";
        private string m_ModuleContent = "";
        private string m_ModuleInformation = "";
        private string m_SelectedContentLayout = "";
        private string m_SelectedInfoLayout = "";
        private string m_WizardAction = "";

        /// <summary>
        /// WizardAction is a free-form string, and nothing here limits which values it may hold.
        /// </summary>
        public string WizardAction
        {
            get { return m_WizardAction; }
            set { m_WizardAction = value; }
        }

        public string CopyActionModule
        {
            get { return m_CopyActionModule; }
            set { m_CopyActionModule = value; }
        }

        public string SelectedContentLayout
        {
            get { return m_SelectedContentLayout; }
            set { m_SelectedContentLayout = value; }
        }

        public string SelectedInfoLayout
        {
            get { return m_SelectedInfoLayout; }
            set { m_SelectedInfoLayout = value; }
        }

        public string FirstPageName
        {
            get { return m_FirstPageName; }
            set { m_FirstPageName = value; }
        }

        /// <summary>
        /// The public names Module_Content and Module_Information keep an underscore that the
        /// backing fields m_ModuleContent and m_ModuleInformation drop, so search for both forms
        /// when tracing uses.
        /// </summary>
        public string Module_Content
        {
            get { return m_ModuleContent; }
            set { m_ModuleContent = value; }
        }

        public string Module_Information
        {
            get { return m_ModuleInformation; }
            set { m_ModuleInformation = value; }
        }

    }
}
