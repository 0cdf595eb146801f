/*
 * Sets the heading and intro text of the admin page-or-module details view from the request. It
 * also copies the identifying request values into session state. A page parameter makes it
 * describe a page; otherwise it describes the module named in the request.
 */
namespace Evvilix.eShop.Web.Admin
{
   using System;
   using System.Web;
   using System.Web.UI;
   using System.Web.UI.HtmlControls;
   using System.Web.UI.WebControls;

   using Evvilix.eShop.Web.Base;


    /// <summary>
    ///		Summary description for PageDetails.
    /// </summary>
    public class PageDetails : UserControl
    {
      protected Literal cntDesc;
      protected Label cntTitle;

      protected void Page_Load(object sender, EventArgs e)
      {
         // Validate Logged on User
         BuildHtmlElement.ValidateLoggedOnUser();

         //Validate input parameter(s)
         BuildHtmlElement.ValidateInputParamters();

         // Runs on every load and overwrites earlier session values. A parameter missing from the
         // request stores null.
         this.Session["Page"] = Request["Page"];
         this.Session["guid"] = Request["guid"];
         this.Session["module"] = Request["module"]; ;
         this.Session["type"] = Request["type"];

         // The page parameter takes priority. The module branch is used only when no page value is
         // present.
         if (Request["page"] != null)
         {
            // Request values are HTML-encoded before they are placed in the label and literal.
            this.cntTitle.Text = "Page - " + HttpUtility.HtmlEncode(Request["page"]);
            this.cntDesc.Text = "Administer the " + HttpUtility.HtmlEncode(Request["page"]) + " page for the eShop.";

            if (Domain.Configuration != null)
            {
               Evvilix.eShop.Lib.Configuration.Site site = Domain.Site;
               if (site != null)
               {
                  Evvilix.eShop.Lib.Configuration.Page page = (Evvilix.eShop.Lib.Configuration.Page) site.Pages[Request["page"]];
               }
            }
         }
         else
         {
            // If module is also absent, the text ends up with an empty name.
            this.cntTitle.Text = "Module - " + HttpUtility.HtmlEncode(Request["module"]);
            this.cntDesc.Text = "Administer the " + HttpUtility.HtmlEncode(Request["module"]) + " module for the eShop.";
         }
      }

      #region Web Form Designer generated code

      protected override void OnInit(EventArgs e)
      {
         //
         // CODEGEN: This call is required by the ASP.NET Web Form Designer.
         //
         InitializeComponent();
         base.OnInit(e);
      }

      /// <summary>
      ///		Required method for Designer support - do not modify
      ///		the contents of this method with the code editor.
      /// </summary>
      private void InitializeComponent()
      {
      }

      #endregion
   }
}
