namespace Galbemex.Payment.Admin
{
    public partial class DemoFollowup
    {
        protected global::System.Web.UI.UpdatePanel UpdatePanel1;
        protected global::System.Web.UI.WebControls.Label ClientLabel;
        protected global::System.Web.UI.WebControls.TextBox ClientTextBox;
        protected global::System.Web.UI.WebControls.Label PasswordLabel;
        protected global::System.Web.UI.WebControls.TextBox PasswordTextBox;
        protected global::System.Web.UI.WebControls.Label TransactionLabel;
        protected global::System.Web.UI.WebControls.DropDownList TransactionDropDownList;
        protected global::System.Web.UI.WebControls.Label CardNumberLabel;
        protected global::System.Web.UI.WebControls.TextBox CardNumberTextBox;
        protected global::System.Web.UI.WebControls.Label CardCodeLabel;
        protected global::System.Web.UI.WebControls.TextBox CardCodeTextBox;
        protected global::System.Web.UI.WebControls.Label CardExpireLabel;
        protected global::System.Web.UI.WebControls.TextBox CardExpireTextBox;
        protected global::System.Web.UI.WebControls.Label AmountLabel;
        protected global::System.Web.UI.WebControls.TextBox AmountTextBox;
        protected global::System.Web.UI.WebControls.Label CurrencyLabel;
        protected global::System.Web.UI.WebControls.TextBox CurrencyTextBox;
        protected global::System.Web.UI.WebControls.Label InternalRefLabel;
        protected global::System.Web.UI.WebControls.TextBox InternalRefTextBox;
        protected global::System.Web.UI.WebControls.Label TransactionIdLabel;
        protected global::System.Web.UI.WebControls.TextBox TransactionIdTextBox;
        protected global::System.Web.UI.WebControls.Label DisconnectedLabel;
        protected global::System.Web.UI.WebControls.TextBox DisconnectedTextBox;
        protected global::System.Web.UI.WebControls.Button ExecuteButton;
        protected global::System.Web.UI.WebControls.Label ResponseLabel;
        protected global::System.Web.UI.WebControls.TextBox ResponseTextBox;
        protected global::System.Web.UI.UpdateProgress UpdateProgress1;
    }
}
