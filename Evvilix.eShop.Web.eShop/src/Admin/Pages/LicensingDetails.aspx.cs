/*
 * Renders the admin view of the installed license and its modules, and offers upload, download and
 * online update actions. Page_Load checks the logged-on user and then calls _BuildWebPage, which
 * writes three client-side action functions into litScript. If the query asks for it, it sends an
 * "UpdateLicenseFile" request to the eShop.License service first. It then sends a "GetLicenseData"
 * request and renders the reply as table rows into litData. Outcome messages are collected in
 * m_actionInfo and m_actionError, which are exposed through ActionInfo and ActionError.
 */
using System;
using System.Data;
using System.Linq;
using System.Text;
using System.Web;
using System.Web.Configuration;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using Evvilix.eShop.Web.Base;
using Evvilix.Sys.Lib.Messaging;
using Evvilix.Fusion.Lib;

namespace Evvilix.eShop.Web.Admin.Pages
{
	/// <summary>
	/// Summary description for LicensingDetails.
	/// </summary>
	public partial class LicensingDetails : System.Web.UI.Page
	{
		/// <summary>
		/// Both are reset to null at the start of every build, so null means there is nothing to
		/// report for this request.
		/// </summary>
		public string ActionInfo { get { return m_actionInfo; } }
		public string ActionError { get { return m_actionError; } }

		protected void Page_Load(object sender, System.EventArgs e)
		{

			// The user check runs before _BuildWebPage, so it comes before any license request is
			// sent to the service.
			BuildHtmlElement.ValidateLoggedOnUser();
			_BuildWebPage();
		}

		private string m_actionError;
		private string m_actionInfo;
		private void _BuildWebPage()
		{
			// These are cleared per build, so a message from an earlier step in this request is
			// the only one that survives.
			m_actionError = null;
			m_actionInfo = null;

			string headerHeight = "20px";
			string headerWidth = "150px";
			string valueWidth = "150px";

			StringBuilder builder = new StringBuilder();
			// ActionDownload navigates to the license download handler, and ActionUpload opens the
			// upload handler in a popup frame. ActionUpdate reloads this page with
			// UpdateLicense=true, which triggers the update branch below.
			builder.Append("<script language=\"javascript\">");
			builder.Append("function ActionDownload() {\n");
			builder.Append("var url = '../FileDownload.aspx?license=true&filename=evvilix.zlic';");
			builder.Append("document.location.href = url;");
			builder.Append("}\n");

			builder.Append("function ActionUpload() {\n");
			builder.Append("CreatePopupIFrame('fileupload', 'Upload file', '../FileUpload.aspx?license=true&updatefilename=false&filename=evvilix.zlic', 300, 200);\n");
			builder.Append("}\n");

			builder.Append("function ActionUpdate(){");
			builder.Append(" document.location.href = '?UpdateLicense=true';");
			builder.Append("}");

			builder.Append("</script>");

			litScript.Text = builder.ToString();

			StringBuilder html = new StringBuilder();
			html.Append("<table class=\"detailsframe\" border=\"0\">\n");

			// This overrides the 150px set above before any use, so label cells are actually 200px
			// wide.
			headerWidth = "200px";
            
		    // The match ignores case, so "TRUE" also triggers it. The update is sent before the
		    // GetLicenseData request, so the table shown afterwards reflects the updated license.
		    // It uses the larger timeout argument (30000 against 10000 for the read).
		    if (string.Equals(Request["UpdateLicense"], "true", StringComparison.InvariantCultureIgnoreCase))
		    {
			    IMessage response = Base.Domain.eShopClient.SendRequestMessage( (IMessageBody)null, "eShop.License", "UpdateLicenseFile", 30000, (IMessageAttachments)null );

			    // A null response or a nonzero ErrorCode counts as failure. With the
			    // null-conditional operator, a missing Head yields null, and null is not equal to
			    // 0, so that case also fails.
			    if (response == null || response.Head?.ErrorCode != 0)
			    {
				    m_actionError = "License update failed.";
			    }
			    else
			    {
				    m_actionInfo  = "License update successful.";
			    }
            }

		    IMessage requestResponse = Base.Domain.eShopClient.SendRequestMessage( (IMessageBody)null, "eShop.License", "GetLicenseData", 10000, (IMessageAttachments)null );

			// There are three outcomes. No reply asks the user to retry. A nonzero error code is
			// shown as "no license" and offers only the upload button. Success renders the
			// details.
			if (requestResponse == null)
			{				
				html.Append("<tr><td>No license information available. Please try again.</td></tr>\n");
            }
			else if (requestResponse.Head.ErrorCode != 0)
			{
				html.Append("<tr><td>No license installed.</td></tr>\n");
				html.Append("<tr><td>&nbsp;</td></tr>\n");

				html.Append("<tr><td class=\"fmActions\">\n");

				html.Append(BuildControl.UploadButton("upload", null, "JavaScript:ActionUpload();"));

				html.Append("</td></tr>\n");
            }
			else
			{
				// The reply body carries two DataTables keyed "License" and "Modules". Only the
				// first license row is displayed.
				DataTable licenseTable = (DataTable)requestResponse.Body["License"];
				DataTable moduleTable  = (DataTable)requestResponse.Body["Modules"];

				if (licenseTable != null && licenseTable.Rows.Count > 0)
				{
					DataRow licenseRow  = licenseTable.Rows[0];

					html.AppendFormat( "<tr><td height='{0}' width='{1}'>License number:</td>", headerHeight, headerWidth );
					html.AppendFormat( "<td height='{0}' width='{1}'>{2}</td></tr>\n", headerHeight, valueWidth, licenseRow["LicenseNumber"] );

					html.AppendFormat( "<tr><td height='{0}' width='{1}'>Customer name:</td>", headerHeight, headerWidth );
					html.AppendFormat( "<td height='{0}' width='{1}'>{2}</td></tr>\n", headerHeight, valueWidth, licenseRow["CustomerName"] );

					html.AppendFormat( "<tr><td height='{0}' width='{1}'>Customer number:</td>", headerHeight, headerWidth );
					html.AppendFormat( "<td height='{0}' width='{1}'>{2}</td></tr>\n", headerHeight, valueWidth, licenseRow["CustomerNumber"] );

					html.AppendFormat( "<tr><td height='{0}' width='{1}'>Orders:</td>", headerHeight, headerWidth );
					// This shows usage against the cap, e.g. a total of 120 and a limit of 500
					// renders as "120 / 500".
					html.AppendFormat( "<td height='{0}' width='{1}'>{2} / {3}</td></tr>\n", headerHeight, valueWidth, licenseRow["TransactionTotal"], licenseRow["TransactionLimit"] );

					html.Append("<tr><td>&nbsp;</td></tr>\n");
					html.AppendFormat( "<tr><td height='{0}' width='{1}'><b>Module</b></td>", headerHeight, headerWidth );
					html.AppendFormat( "<td height='{0}' width='{1}'><b>Expiration date</b></td></tr>\n", headerHeight, valueWidth );

					foreach( DataRow moduleRow in moduleTable.Rows )
					{
						string moduleName  = (string)moduleRow["Name"];
						DateTime expireDate = (DateTime)moduleRow["RealExpireDate"];
						// The Available flag colours both cells of the module row: green when
						// true, red when false. The expiry is formatted as day, abbreviated month
						// name and four-digit year.
						string color = ((bool)moduleRow["Available"]) ? "green" : "red";

						html.AppendFormat( "<tr><td height='{0}' width='{1}'><font color='{2}'>{3}</font></td>", headerHeight, headerWidth, color, moduleName );
						html.AppendFormat( "<td height='{0}' width='{1}'><font color='{2}'>{3}</font></td></tr>\n", headerHeight, valueWidth, color, expireDate.ToString("dd-MMM-yyyy"), color );
                    }

					html.Append("<tr><td>&nbsp;</td></tr>\n");

					html.AppendLine("<tr><td class=\"fmActions\">");
					html.Append(BuildControl.UploadButton("upload", null, "JavaScript:ActionUpload();"));
					html.Append(BuildControl.DownloadButton("download", null, "JavaScript:ActionDownload();"));
					html.AppendLine("</td></tr><tr><td class='fmActions' style='padding-top: 13px'>");
					// The online update button sits in its own actions row, with extra top
					// padding, below the upload and download buttons.
					html.Append(BuildControl.UploadButton("update", "Run online license update", "Update license from evvilix.io", null, "JavaScript:ActionUpdate();", false));
					html.Append("</td></tr>\n");

					// "uploadcode" is converted to int with -1 passed as the fallback value. 0
					// reports success, and a positive code reports failure with the code attached,
					// e.g. uploadcode=3 gives "License file uploading failed. (3)". Negative
					// values, including the fallback, add no message. This check runs only when a
					// license row was returned.
					int uploadError = Evvilix.Sys.Lib.Convert.ObjectExtension.Convert<int>(Request["uploadcode"], -1, (IFormatProvider)null);
					if (uploadError == 0)
					{
						m_actionInfo = "License file uploaded successfully.";
					}
					else if (uploadError > 0)
					{
						m_actionError = "License file uploading failed. (" + uploadError + ")";
					}
                }
				else
				{
					// The service reported success, but the license table was missing or had no
					// rows.
					m_actionError = "Invalid response from Evvilix Application Server, unknown response format.";
                }
			}

			html.Append("</table>\n");

			// Every branch ends here, so the table always closes and litData is always assigned,
			// even when only a message row was written.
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

        protected Literal litScript; 
        protected Literal litData;
    }
}
