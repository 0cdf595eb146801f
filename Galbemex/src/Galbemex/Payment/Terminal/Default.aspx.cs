/*
 * The terminal start page shows the finish view when the current TerminalContext holds a payment
 * request, and the welcome view otherwise. Void stores the context's VoidTransaction result back
 * on the context, and Clear resets it. Page_Load runs before the click handlers, so the view is
 * chosen from the state before they act.
 */
using System;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.WebControls;

namespace Galbemex.Payment.Terminal
{
	public class Default : System.Web.UI.Page
	{
		protected Literal LiteralContent;
		protected MultiView MultiViewControl;
		protected View ViewWelcome;
		protected View ViewFinish;
		protected Button ButtonVoid;
		protected Button ButtonClear;

		protected TerminalContext CurrentContext
		{
			get { return TerminalContext.Current; }
		}

		protected void Page_Load(object sender, EventArgs e)
		{
			if (TerminalContext.Current.PaymentRequest != null)
				MultiViewControl.SetActiveView(ViewFinish);
			else
				MultiViewControl.SetActiveView(ViewWelcome);
		}

		protected void ButtonVoid_Click(object sender, EventArgs e)
		{
			PaymentResponse response = CurrentContext.VoidTransaction();
			TerminalContext.Current.PaymentResponse = response;
		}

		protected void ButtonClear_Click(object sender, EventArgs e)
		{
			CurrentContext.Clear();
		}
	}
}
