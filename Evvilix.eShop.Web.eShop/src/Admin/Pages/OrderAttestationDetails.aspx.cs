/*
 * Shows and saves the order attestation settings: an on/off flag and three mail templates for
 * pending, rejected and confirmed attestations. When action is "save", the posted fields are
 * written into GeneralConfiguration and persisted, and the result sets ActionInfo or ActionError.
 * The form is then rendered from the configuration, so it shows the values just assigned. Only
 * table rows are written to litData, with no enclosing table element.
 */
using System;
using System.Configuration;
using System.Web;
using System.Text;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;
using Evvilix.eShop.Web.Base;

namespace Evvilix.eShop.Web.Admin.Pages
{
	/// <summary>
	/// Summary description for OrderAttestationDetails.
	/// </summary>
	public partial class OrderAttestationDetails : System.Web.UI.Page
	{
		protected Literal litScript;
		protected Literal litData;

		public string ActionInfo  { get { return m_actionInfo;   } }
        public string ActionError { get { return m_actionError;  } }

		protected void Page_Load(object sender, System.EventArgs e)
		{
			BuildHtmlElement.ValidateLoggedOnUser();
			_BuildWebPage();
		}

		private void _BuildWebPage()
		{
			string headerHeight = "20px";
			string headerWidth = "150px";
			// "*" is written literally into the width attribute of the value cells.
			string valueWidth = "*";

			// Any value other than exactly "save" (case-sensitive), including a missing one, only
			// renders the form.
			string action = Request["action"];

			// These give the column and row counts of all three template textareas.
			int paramWidthValue = 80;
			int paramHeightValue = 6;

			m_actionInfo = "";
			m_actionError = "";

			if (action == "save")
			{
 				string    attestOptionOn = Request["orderAttestationOption"];
				string pendingTemplate = Request["attestPendingTemplate"];
				string  deniedTemplate = Request["attestDeniedTemplate"];
				string confirmTemplate = Request["attestConfirmedTemplate"];

                // A checkbox is posted only when it is checked, with the default value "on". A
                // missing field is null, so an unchecked box turns the option off.
                bool orderAttestationChecked = (attestOptionOn != null) && (attestOptionOn == "on");

				// The in-memory configuration is changed before saving. If the save fails, the
				// form below still shows the new, unsaved values.
				Domain.Configuration.GeneralConfiguration.OrderAttestation = orderAttestationChecked;

				// A template field absent from the post is stored as null.
				Domain.Configuration.GeneralConfiguration.MailAttestPendingTemplate	= pendingTemplate;
				Domain.Configuration.GeneralConfiguration.MailAttestDeniedTemplate	= deniedTemplate;
				Domain.Configuration.GeneralConfiguration.MailAttestConfirmedTemplate = confirmTemplate;

				// The boolean result alone decides whether the success or the failure message is
				// shown.
				if (Domain.MainClass.Library.eShopSession.SaveAdministratorConfiguration(false))
				{
					m_actionInfo = "The changes are saved.";
				}
				else
				{
					m_actionError = "Save failed, could not save the configuration.";
				}
			}

	
			// The builder starts directly with tr elements, so the surrounding table must come
			// from the page markup.
			StringBuilder html = new StringBuilder();

			// Output order attestation options
			html.Append( "<tr>\n" );
			html.Append( "<td height='" + headerHeight + "' width='" + headerWidth + "'>" );
			html.Append( "Order attestation:" );
			html.Append( "</td>\n" );

			html.Append( "<td height='" + headerHeight + "' width='" + valueWidth + "'>" );
			html.Append( "<input type='checkbox' name='orderAttestationOption'" );
			// The checkbox state is read back from the configuration, not from the posted form.
			if ( Domain.Configuration.GeneralConfiguration.OrderAttestation )
				html.Append(" checked");
			html.Append(">");
			html.Append( "</td>" );
			html.Append( "</tr>" );

			html.Append( "<tr>\n" );
			html.Append( "<td height='" + headerHeight + "' width='" + headerWidth + "'>" );
			html.Append( "Attest pending template:" );
			html.Append( "</td>\n" );

			html.Append( "<td height='" + headerHeight + "' width='" + valueWidth + "'>" );
			html.Append( "<TEXTAREA NAME=\"attestPendingTemplate\" COLS=" + paramWidthValue + " ROWS=" + paramHeightValue + ">\n" );
			// HtmlEncode makes template markup appear as text and stops it from closing the
			// textarea early. The browser decodes it on submit, so the raw template survives a
			// save round trip.
			html.Append( HttpUtility.HtmlEncode(Domain.Configuration.GeneralConfiguration.MailAttestPendingTemplate) );
			html.Append( "</TEXTAREA>\n" );

			html.Append( "</td>" );
			html.Append( "</tr>" );

			html.Append( "<tr>\n" );
			html.Append( "<td height='" + headerHeight + "' width='" + headerWidth + "'>" );
			// The "rejected" label maps to the attestDeniedTemplate field and the
			// MailAttestDeniedTemplate setting.
			html.Append( "Attest rejected template:" );
			html.Append( "</td>\n" );

			html.Append( "<td height='" + headerHeight + "' width='" + valueWidth + "'>" );
			html.Append( "<TEXTAREA NAME=\"attestDeniedTemplate\" COLS=" + paramWidthValue + " ROWS=" + paramHeightValue + ">\n" );
			html.Append( HttpUtility.HtmlEncode(Domain.Configuration.GeneralConfiguration.MailAttestDeniedTemplate) );
			html.Append( "</TEXTAREA>\n" );

			html.Append( "</td>" );
			html.Append( "</tr>" );

			html.Append( "<tr>\n" );
			html.Append( "<td height='" + headerHeight + "' width='" + headerWidth + "'>" );
			html.Append( "Attest confirmed template:" );
			html.Append( "</td>\n" );

			html.Append( "<td height='" + headerHeight + "' width='" + valueWidth + "'>" );
			html.Append( "<TEXTAREA NAME=\"attestConfirmedTemplate\" COLS=" + paramWidthValue + " ROWS=" + paramHeightValue + ">\n" );
			html.Append( HttpUtility.HtmlEncode(Domain.Configuration.GeneralConfiguration.MailAttestConfirmedTemplate) );
			html.Append( "</TEXTAREA>\n" );

			html.Append( "</td>" );
			html.Append( "</tr>" );

			litData.Text = html.ToString();
		}

		#region Web Form Designer generated code
		override protected void OnInit(EventArgs e)
		{
			//
			// CODEGEN: This call is required by the ASP.NET Web Form Designer.
			//
			InitializeComponent();
			base.OnInit(e);
		}
		
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{    

		}
		#endregion

		/// <summary>
		/// These start as empty strings and are reset to "" on each build, so ActionInfo and
		/// ActionError are never null on this page.
		/// </summary>
		private string m_actionError = "";
		private string m_actionInfo = "";
	}
}
