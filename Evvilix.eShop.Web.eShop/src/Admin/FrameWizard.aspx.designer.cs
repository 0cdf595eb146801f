namespace Evvilix.eShop.Web.Admin {
    
    
    public partial class FrameWizard {
        
        /// <summary>
        /// PageNav control.
        /// </summary>
        /// <remarks>
        /// Auto-generated field.
        /// To modify move field declaration from designer file to code-behind file.
        /// </remarks>
        protected global::System.Web.UI.HtmlControls.HtmlForm PageNav;

        /// <summary>
        /// WizardStepTitle control.
        /// </summary>
        /// <remarks>
        /// Auto-generated field.
        /// To modify move field declaration from designer file to code-behind file.
        /// </remarks>
        protected global::Evvilix.eShop.Web.Admin.Controls.WizardStepTitle WizardStepTitle;

        /// <summary>
        /// ProgressTable control.
        /// </summary>
        /// <remarks>
        /// Auto-generated field.
        /// To modify move field declaration from designer file to code-behind file.
        /// </remarks>
        protected global::Evvilix.eShop.Web.Admin.Controls.ProgressTable ProgressTable;

        /// <summary>
        /// PageContent control.
        /// </summary>
        /// <remarks>
        /// Auto-generated field.
        /// To modify move field declaration from designer file to code-behind file.
        /// </remarks>
        protected global::System.Web.UI.WebControls.PlaceHolder PageContent;
        
        /// <summary>
        /// PageNavWizard control.
        /// </summary>
        /// <remarks>
        /// Auto-generated field.
        /// To modify move field declaration from designer file to code-behind file.
        /// </remarks>
        protected global::Evvilix.eShop.Web.Admin.Controls.PageNavWizardClose PageNavWizard;
        
        /// <summary>
        /// Information control.
        /// </summary>
        /// <remarks>
        /// Auto-generated field.
        /// To modify move field declaration from designer file to code-behind file.
        /// </remarks>
        protected global::Evvilix.eShop.Web.Admin.Controls.Information Information;
    }
}
