/*
 * A test page for authenticated users. It builds a PaymentRequest from the form fields and passes
 * it to TerminalContext.Current.Execute. Before each render, the payment method list is refilled
 * for the entered currency, and the chosen method is pushed into the context so that its name can
 * be shown.
 */
using System;
using System.Globalization;
using System.Web.UI.WebControls;
using System.Web.Security;
using System.Web.UI;

namespace Galbemex.Payment.Terminal
{
	public class TerminalTest : System.Web.UI.Page
	{
		protected UpdatePanel UpdatePanel1;
		protected Panel PanelPSP;
		protected Label LabelSelectedPSP;
		protected TextBox OrderNumberBox;
		protected TextBox CurrencyBox;
		protected TextBox AmountBox;
		protected TextBox CustomerNoBox;
		protected TextBox CustomerPhoneBox;
		protected TextBox CustomerEmailBox;
		protected DropDownList LanguageDropDown;
		protected DropDownList PaymentMethodDropDown;
		protected Button ButtonPay;

		protected void Page_Load(object sender, EventArgs e)
		{
			if (this.Context.User == null || this.Context.User.Identity == null || !this.Context.User.Identity.IsAuthenticated)
			{
				FormsAuthentication.RedirectToLoginPage();
				Response.End();
			}

			// Runs on post backs too: year, month, day, hour and minute as ten digits. Requests
			// sent within the same minute share a number.
			OrderNumberBox.Text = DateTime.Now.ToString("yyMMddHHmm");
		}

		protected void ButtonPay_Click(object sender, EventArgs e)
		{
			PaymentRequest request = new PaymentRequest();
			request.InternalRef = OrderNumberBox.Text;
			decimal amount;
			// The invariant culture takes "." as the decimal point, so "1,250.50" gives 1250.50.
			// Text that does not parse ends the handler with no request sent.
			if (!decimal.TryParse(AmountBox.Text, NumberStyles.Number, CultureInfo.InvariantCulture, out amount))
				return;
			request.Amount = amount;
			request.Currency = CurrencyBox.Text;
			request.Language = LanguageDropDown.SelectedValue;
			request.Customer.Number = CustomerNoBox.Text;
			request.Customer.Email = CustomerEmailBox.Text;
			request.Customer.Phone = CustomerPhoneBox.Text;

			TerminalContext.Current.Execute(request);
		}

		protected override void OnPreRender(EventArgs e)
		{
			// The list is refilled before its value is read, so the selection matches the current
			// currency.
			PaymentMethodDropDown_Update();

			// Select PSP

			try
			{
				// An empty list gives an empty SelectedValue, so int.Parse throws and method 0 is
				// selected instead.
				TerminalContext.Current.SelectTerminalPaymentMethod(int.Parse(PaymentMethodDropDown.SelectedValue));
			}
			catch
			{
				TerminalContext.Current.SelectTerminalPaymentMethod(0);
			}

			try
			{
				// The name can be used to distuinguish different providers of the same type.
				LabelSelectedPSP.Text = TerminalContext.Current.TerminalPaymentMethodDetails.Name;
			}
			catch
			{
				LabelSelectedPSP.Text = "N/A";
			}
			base.OnPreRender(e);
		}

		protected void PaymentMethodDropDown_Update()
		{
			try
			{
				// The position is kept, not the value, so after a refill the same index is
				// selected again even if the list now holds different methods. Any failure leaves
				// the list as far as it got.
				var selectedIndex = PaymentMethodDropDown.SelectedIndex;
				PaymentMethodDropDown.Items.Clear();
				var paymentMethods = TerminalContext.Current.GetTerminalPaymentMethods(CurrencyBox.Text);

				for (var n = 0; n < paymentMethods.Count; n++)
				{
					ListItem item = new ListItem(paymentMethods[n].Title, paymentMethods[n].Id.ToString());
					PaymentMethodDropDown.Items.Insert(n, item);
				}
				PaymentMethodDropDown.SelectedIndex = selectedIndex;
			}
			catch
			{ }
		}
	}
}
