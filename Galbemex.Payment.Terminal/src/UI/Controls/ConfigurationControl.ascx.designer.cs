namespace Galbemex.Payment.Terminal.UI.Controls
{
    public partial class ConfigurationControl
    {
        protected TableDataSource PSPDataSource;

        protected TableDataSource GeneralDataSource;

        protected global::System.Web.UI.WebControls.Panel Panel1;

        protected global::System.Web.UI.WebControls.GridView GridViewPsp;

        protected global::System.Web.UI.HtmlControls.HtmlGenericControl ProviderDetailsPanel;

        protected global::System.Web.UI.WebControls.DetailsView DetailsViewPsp;

        protected global::System.Web.UI.WebControls.DetailsView DetailsViewGeneral;

        protected global::System.Web.UI.WebControls.LinkButton ButtonClone;

        protected global::System.Web.UI.WebControls.LinkButton ButtonDelete;

        protected global::System.Web.UI.WebControls.Panel Panel3;

        protected global::System.Web.UI.WebControls.FileUpload FileUpload1;

        protected global::System.Web.UI.WebControls.Button ButtonRestore;

        protected global::System.Web.UI.WebControls.LinkButton LinkButtonBackup;

        protected global::System.Web.UI.WebControls.Button ButtonSave;

        protected global::System.Web.UI.WebControls.Label LabelInfo;
    }
}
