/*
 * Serves the detail pane of the show-window admin, one page handling the request kinds selected by
 * 'action'. 'new' shows a blank create form. 'createnew' builds and registers an element, then
 * reloads the parent list with that element selected. 'save' validates the posted fields and
 * writes them into the element found by itemguid. Every other request only renders. Apart from
 * createnew, the same request then rebuilds the create or edit form into litData, so a save
 * answers with the refreshed form and its messages. The form posts back to its own path, carrying
 * action and itemguid as hidden fields, and client script sets action before submitting.
 */
using System;
using System.Drawing;
using System.Text;

using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;
using Evvilix.eShop.Lib;
using Evvilix.eShop.Lib.Configuration;
using Evvilix.eShop.Web.Base;
using Evvilix.eShop.Web.Admin.HtmlBuilder;

namespace Evvilix.eShop.Web.Admin.Pages
{
	public class ShowWindowDetails : System.Web.UI.Page
	{
		protected System.Web.UI.WebControls.Literal litData;

		protected void Page_Load(object sender, System.EventArgs e)
		{
			// The user check comes first; only then is the page built from the request.
			BuildHtmlElement.ValidateLoggedOnUser();
			_BuildWebPage();
		}

		/// <summary>
		/// Build the Web Page
		/// </summary>
		private void _BuildWebPage()
		{
			// Request merges query string and form fields, so the first load reads the query
			// written by ShowWindow and later posts read the form fields.
			string			strAction = Request["action"];
			string			strItemGuid = Request["itemguid"];
			string			strName = Request["name"];
			string			strType = Request["type"];
			string			strShowInArea = Request["showinarea"];
			string			strFromdate = Request["fromdate"];
			string			strToDate = Request["todate"];
			string			strTitle = Request["title"];
			string			strHeading = Request["heading"];
			string			strDescription = Request["description"];
			string			strUseErpDescription = Request["usedescriptioninerp"];
			string			strUseErpImage = Request["useimageinerp"];
			string			strProductNumber = Request["productnumber"];
			string			strMessageArea = "";

			bool			blnIsNew = false;

			ShowElement		showElement = null;

			// A GUID that names something other than a ShowElement yields null through the 'as'
			// cast.
			if(strItemGuid!=null)
				showElement = Domain.Configuration.GetObjectByGuid(strItemGuid) as ShowElement;

			// action=new only switches the rendering to the create form; nothing is built until
			// createnew.
			if(strAction!=null && strAction=="new")
			{
				blnIsNew = true;
			}
			else if(strAction!=null && strAction=="createnew")
			{
				// An empty name gets a fresh GUID string as name; otherwise quotes are stripped,
				// so A'B"C becomes ABC.
				showElement = new ShowElement(string.IsNullOrEmpty(strName)?System.Guid.NewGuid().ToString():strName.Replace("'", "").Replace("\"", ""));
				// Only the exact values 'product' and 'textimage' set a type; any other value
				// leaves the type as the constructor set it.
				if(string.Equals(strType, "product"))
				{
					showElement.ElementType = ShowElementType.Product;
				}
				else if(string.Equals(strType, "textimage"))
				{
					showElement.ElementType = ShowElementType.ImageText;
				}
				
				// The title text takes the posted name as entered, before quote stripping.
				showElement.Title = new Text(null, strName);
				// Visible for one month from creation; AddMonths clamps the day, so a start on the
				// 31st followed by a 30-day month ends on the 30th.
				showElement.FromDate = DateTime.Now;
				showElement.ToDate = DateTime.Now.AddMonths(1);
				
				Domain.Configuration.ShowElements.Add(showElement);
				// Clean response
				Response.Clear();
				Response.Write("<script language='JavaScript'>");
				Response.Write("parent.document.location='");
				Response.Write(Domain.GetApplicationPath("/admin/admin.aspx?load=showwindow&itemselected=") + showElement.Guid); 
				Response.Write("';\n");
				Response.Write("</script>");
				Response.Flush();
				// End finishes the request, and none of the form building below runs for
				// createnew.
				Response.End();
				return;
			}
			else if(strAction!=null && strAction=="save")
			{
				// Each field starts from the element's current value and is replaced only when it
				// parses. Every failure adds a red message, and all checks run, so every problem
				// is reported at once.
				int			intShowInArea = showElement.ShowInArea;
				try
				{
					// A missing showinarea arrives as null, which Int32.Parse rejects just like a
					// non-number.
					intShowInArea = Int32.Parse(strShowInArea);
				}
				catch
				{
					strMessageArea += "<font color='red'><BR><LI>Cant save: Show in area is not a number</font>";
				}

				DateTime	fromDate = showElement.FromDate;
				try
				{
					// DateTime.Parse uses the current culture, the same one ToShortDateString uses
					// when the form is rendered.
					fromDate = DateTime.Parse(strFromdate);
				}
				catch
				{
					strMessageArea += "<font color='red'><BR><LI>Cant save: From date is not a valid date</font>";
				}
				DateTime	newToDate = showElement.ToDate;
				try
				{
					DateTime	toDate = DateTime.Parse(strToDate);
					// The to date is compared with the parsed from date, or with the current one
					// if parsing failed; equal dates pass.
					if(toDate>=fromDate)
					{
						newToDate = toDate;
					}
					else
					{
						strMessageArea += "<font color='red'><BR><LI>Cant save: To date must be after from date</font>";
					}
				}
				catch
				{
					strMessageArea += "<font color='red'><BR><LI>Cant save: To date is not a valid date</font>";
				}

				// Fields are written only when no message was added, so a single bad value leaves
				// the element untouched.
				if(strMessageArea.Length==0)
				{
					showElement.ShowInArea = intShowInArea;
					showElement.FromDate = fromDate;
					showElement.ToDate = newToDate;
					// Texts change only when a value was posted and the element already has that
					// Text, and only DefaultText is written.
					if(strTitle!=null && showElement.Title!=null)
					{
						showElement.Title.TextValues.DefaultText = strTitle;
					}
					if(strDescription!=null && showElement.Description!=null)
					{
						showElement.Description.TextValues.DefaultText = strDescription;
					}
					if(strHeading!=null && showElement.Heading!=null)
					{
						showElement.Heading.TextValues.DefaultText = strHeading;
					}
					// A checked box without a value attribute posts 'on' and an unchecked one
					// posts nothing, so a missing value clears the flag.
					if(strUseErpDescription!=null && strUseErpDescription=="on")
					{
						showElement.UseErpDescription = true;
					}
					else
					{
						showElement.UseErpDescription = false;
					}
					if(strUseErpImage!=null && strUseErpImage=="on")
					{
						showElement.UseErpImage = true;
					}
					else
					{
						showElement.UseErpImage = false;
					}
					// A non-empty product number creates the link if needed, keeps an existing
					// target or defaults it to 'main', and links by number: 'A100' gives name
					// 'ProductNumber_A100' and URL 'A100'. An empty number leaves the link as it
					// is.
					if(!string.IsNullOrEmpty(strProductNumber))
					{
						if(showElement.Link==null)
						{
							showElement.Link = new Link();
						}
						if(String.IsNullOrEmpty(showElement.Link.Target))
						{
							showElement.Link.Target = "main";
						}
						showElement.Link.Name = "ProductNumber_" + strProductNumber;
						showElement.Link.LinkType = LinkType.Product;
						showElement.Link.Url = strProductNumber;
					}
				}

				// The configuration is saved and the green note shown only after a clean pass;
				// otherwise the red messages appear under the form.
				if(strMessageArea.Length==0)
				{
					Domain.MainClass.Library.eShopSession.SaveAdministratorConfiguration( false );
					strMessageArea += "<font color='green'>The showwindow is saved</font>";
				}
			}

			StringBuilder	sbResult = new StringBuilder();

			// Edit element form
			sbResult.Append("<form name='form' id='form' method='post' action=\"");
			// Posting to the bare path drops the query string, which is why action and itemguid
			// travel as hidden fields.
			sbResult.Append(HttpUtility.HtmlAttributeEncode(HttpContext.Current.Request.Path));
			sbResult.Append("\">");
			// Defaults to save; ActionCreateNew switches it to createnew before submitting.
			sbResult.Append("<input type='hidden' name='action' id='action' value='save'>");
			sbResult.Append("<input type='hidden' name='itemguid' id='itemguid' value='");
			if(showElement!=null)
			{
				sbResult.Append(showElement.Guid);
			}
			sbResult.Append("'>");

			// Three renderings: the create form for action=new, a notice when no element was
			// found, or the edit form.
			if(blnIsNew)
			{
				sbResult.Append("<Script><!--\n");
				sbResult.Append("  function ActionCreateNew()\n");
				sbResult.Append("  {  var obj = document.getElementById('form');\n");
				sbResult.Append("     var obj2 = document.getElementById('action');\n");
				sbResult.Append("     if(obj2!=null)\n");
				sbResult.Append("     {  obj2.value='createnew'; } \n");
				sbResult.Append("    if(obj!=null)\n");
				sbResult.Append("    { obj.submit(); }\n");
				sbResult.Append("  }\n");
				sbResult.Append("--></script>\n");
				sbResult.Append("<table border='0'>");
				sbResult.Append("<TR><TD width='150' height='20'>");
				sbResult.Append("Name:");
				sbResult.Append("</TD><TD>");
				// Posted as name and read by createnew; the select below posts type as product or
				// textimage.
				sbResult.Append("<input type='text' name='name'>");
				sbResult.Append("</TD></TR>");

				sbResult.Append("<TR><TD width='150' height='20'>");
				sbResult.Append("Type:");
				sbResult.Append("</TD><TD>");
				sbResult.Append("<Select name='type' style='width:200'>");
				sbResult.Append("<option value='product'>Product</option>");
				sbResult.Append("<option value='textimage'>Text/Image</option>");
				sbResult.Append("</select>");
				sbResult.Append("</TD></TR>");
				sbResult.Append("</table>");
				sbResult.Append(BuildControl.SaveButton("SCSave", "Create new element", "JavaScript:ActionCreateNew();"));
			}
			else if(showElement==null)
			{
				sbResult.Append("No object found!");
			}
			else
			{
				sbResult.Append("<Script><!--\n");
				sbResult.Append("  function ActionSave()\n");
				sbResult.Append("  {  var obj = document.getElementById('form');\n");
				sbResult.Append("     var obj2 = document.getElementById('action');\n");
				sbResult.Append("     if(obj2!=null)\n");
				sbResult.Append("     {  obj2.value='save'; } \n");
				sbResult.Append("    if(obj!=null)\n");
				sbResult.Append("    { obj.submit(); }\n");
				sbResult.Append("  }\n");
				sbResult.Append("--></script>\n");
				sbResult.Append("<table border='0' cellpadding='0' cellspacing'0'>");
				sbResult.Append("<TR>");
				sbResult.Append("<TD width='150' height='20'>");
				sbResult.Append("Name");
				sbResult.Append("</TD>");
				sbResult.Append("<TD>");
				sbResult.Append("<input type='text' name='name' value='");
				if(showElement.Name!=null) sbResult.Append(HttpUtility.HtmlAttributeEncode(showElement.Name));
				sbResult.Append("' class='ADInputNormal' ");
				// A named element shows its name disabled; disabled inputs are not posted, and the
				// save branch does not use the name.
				if(showElement.Name!=null && showElement.Name.Length>0) sbResult.Append("disabled=disabled");
				sbResult.Append(">");
				sbResult.Append("</TD>");
				sbResult.Append("</TR>");

				sbResult.Append("<tr>\n");
				sbResult.Append("<td height='20' width='150'>");
				sbResult.Append("Title");
				sbResult.Append("</td>\n");
				sbResult.Append("<td height='20'>");
				
				// Missing texts are created on the element so BuildControl.TextValues always
				// receives an object; 'title' is the key the save branch reads.
				if(showElement.Title==null)
				{
					showElement.Title = new Text("Title");
				}

				sbResult.Append(BuildControl.TextValues("title", showElement.Title));
				sbResult.Append("</td>");
				sbResult.Append("</tr>");

				// Product elements get the product number and both ERP checkboxes; ImageText
				// elements get heading and link instead.
				if(showElement.ElementType==ShowElementType.Product)
				{
					sbResult.Append("<tr>\n");
					sbResult.Append("<td height='20' width='150'>");
					sbResult.Append("Product number");
					sbResult.Append("</td>\n");
					sbResult.Append("<td height='20'>");
					sbResult.Append("<input type='text' name='productnumber' value='");
					if(showElement!=null && showElement.Link!=null)
					{
						// Pre-filled from Link.Url, where a save stores the product number.
						sbResult.Append(HttpUtility.HtmlAttributeEncode(showElement.Link.Url));
					}
					sbResult.Append("' class='ADInputNormal'>");
					sbResult.Append("</td>");
					sbResult.Append("</tr>");
				}

				if(showElement.ElementType==ShowElementType.Product)
				{
					sbResult.Append("<tr>\n");
					sbResult.Append("<td height='20' width='150'>");
					sbResult.Append("Use Image in ERP");
					sbResult.Append("</td>\n");
					sbResult.Append("<td height='20'>");

					// Toggles imagefiles_Btn between its enabled and disabled styles on each
					// click, and does nothing if that element is absent.
					sbResult.Append("<script>");
					sbResult.Append("function UpdateImageInErp()\n");
					sbResult.Append("{\n");
					sbResult.Append("  var objImageButton = document.getElementById('imagefiles_Btn');\n");
					sbResult.Append("  if(objImageButton!=null)\n");
					sbResult.Append("  {\n");
					sbResult.Append("    if(objImageButton.className=='EditButtonDisabled')\n");
					sbResult.Append("    {\n");
					sbResult.Append("       objImageButton.className='EditButton';\n");
					sbResult.Append("       objImageButton.disabled=false;\n");
					sbResult.Append("    }\n");
					sbResult.Append("    else\n");
					sbResult.Append("    {\n");
					sbResult.Append("       objImageButton.className='EditButtonDisabled';\n");
					sbResult.Append("       objImageButton.disabled=true;\n");
					sbResult.Append("    }\n");
					sbResult.Append("  }\n");
					sbResult.Append("}\n");
					sbResult.Append("</script>");

					sbResult.Append("<input type='checkbox' name='useimageinerp' onclick='UpdateImageInErp();' ");
					if(showElement.UseErpImage)
						sbResult.Append("checked");
					sbResult.Append(">");
					sbResult.Append("</td>");
					sbResult.Append("</tr>");
				}

				sbResult.Append("<tr>\n");
				sbResult.Append("<td height='20' width='150'>");
				sbResult.Append("Image");
				sbResult.Append("</td>\n");
				sbResult.Append("<td height='20'>");

				if(showElement.Image==null)
				{
					showElement.Image = new Lib.Configuration.Image();
				}

				// Receives UseErpImage, the same flag the checkbox starts from.
				sbResult.Append(BuildControl.ImageFiles("imagefiles", showElement.Image, showElement.UseErpImage));
				sbResult.Append("</td>");
				sbResult.Append("</tr>");

				if(showElement.ElementType==ShowElementType.ImageText)
				{
					sbResult.Append("<tr>\n");
					sbResult.Append("<td height='20' width='150'>");
					sbResult.Append("Heading");
					sbResult.Append("</td>\n");
					sbResult.Append("<td height='20'>");
				
					if(showElement.Heading==null)
					{
						showElement.Heading = new Text("Heading");
					}

					sbResult.Append(BuildControl.TextValues("heading", showElement.Heading));
					sbResult.Append("</td>");
					sbResult.Append("</tr>");
				}

				if(showElement.ElementType==ShowElementType.Product)
				{
					sbResult.Append("<tr>\n");
					sbResult.Append("<td height='20' width='150'>");
					sbResult.Append("Use Description in ERP");
					sbResult.Append("</td>\n");
					sbResult.Append("<td height='20'>");

					sbResult.Append("<script>");
					sbResult.Append("function UpdateDescriptionInErp()\n");
					sbResult.Append("{\n");
					// Flips the disabled state of the 'description' element and the style of
					// 'description_Btn', skipping either when absent.
					sbResult.Append("  var objDescrition = document.getElementById('description');\n");
					sbResult.Append("  if(objDescrition!=null)\n");
					sbResult.Append("  {\n");
					sbResult.Append("    objDescrition.disabled=!objDescrition.disabled;\n");
					sbResult.Append("  }\n");
					sbResult.Append("  var objDescriptionButton = document.getElementById('description_Btn');\n");
					sbResult.Append("  if(objDescriptionButton!=null)\n");
					sbResult.Append("  {\n");
					sbResult.Append("    if(objDescriptionButton.className=='EditButtonDisabled')\n");
					sbResult.Append("    {\n");
					sbResult.Append("       objDescriptionButton.className='EditButton';\n");
					sbResult.Append("       objDescriptionButton.disabled=false;\n");
					sbResult.Append("    }\n");
					sbResult.Append("    else\n");
					sbResult.Append("    {\n");
					sbResult.Append("       objDescriptionButton.className='EditButtonDisabled';\n");
					sbResult.Append("       objDescriptionButton.disabled=true;\n");
					sbResult.Append("    }\n");
					sbResult.Append("  }\n");
					sbResult.Append("}\n");
					sbResult.Append("</script>");

					sbResult.Append("<input type='checkbox' name='usedescriptioninerp' onclick='UpdateDescriptionInErp();' ");
					if(showElement.UseErpDescription)
						sbResult.Append("checked");
					sbResult.Append(">");
					sbResult.Append("</td>");
					sbResult.Append("</tr>");
				}

				sbResult.Append("<tr>\n");
				sbResult.Append("<td height='20' width='150'>");
				sbResult.Append("Description");
				sbResult.Append("</td>\n");
				sbResult.Append("<td height='20'>");
				
				if(showElement.Description==null)
				{
					showElement.Description = new Text("Description");
				}

				sbResult.Append(BuildControl.TextValues("description", showElement.Description, showElement.UseErpDescription));
				sbResult.Append("</td>");
				sbResult.Append("</tr>");

				if(showElement.ElementType==ShowElementType.ImageText)
				{
					sbResult.Append("<tr>\n");
					sbResult.Append("<td height='20' width='150'>");
					sbResult.Append("Link");
					sbResult.Append("</td>\n");
					sbResult.Append("<td height='20'>");
				
					if(showElement.Link==null)
					{
						showElement.Link = new Link();
					}

					sbResult.Append(BuildControl.Link("link", showElement.Link));
					sbResult.Append("</td>");
					sbResult.Append("</tr>");
				}

				sbResult.Append("<tr>\n");
				sbResult.Append("<td height='20' width='150'>");
				sbResult.Append("Show in category");
				sbResult.Append("</td>\n");
				sbResult.Append("<td height='20'>");
				
				sbResult.Append(BuildControl.ShowInCategory("showincategory", showElement.ShowInCategory));
				sbResult.Append("</td>");
				sbResult.Append("</tr>");

				sbResult.Append("<tr>\n");
				sbResult.Append("<td height='20' width='150'>");
				sbResult.Append("Show in area");
				sbResult.Append("</td>\n");
				sbResult.Append("<td height='20'>");
				
				sbResult.Append("<input type='text' name='showinarea' class='ADInputNormal' style='width=100px;' value='");
				// Written as plain integer text; the save branch parses it back and rejects
				// anything else.
				sbResult.Append(showElement.ShowInArea.ToString());
				sbResult.Append("'>");
				sbResult.Append("</td>");
				sbResult.Append("</tr>");

				sbResult.Append("<tr>\n");
				sbResult.Append("<td height='20' width='150'>");
				sbResult.Append("From date");
				sbResult.Append("</td>\n");
				sbResult.Append("<td height='20'>");
				
				sbResult.Append("<input type='text' name='fromdate' class='ADInputNormal' style='width=100px;' value='");
				sbResult.Append(showElement.FromDate.ToShortDateString());
				sbResult.Append("'>");
				// Opens the calendar popup with Ctl set to fromdate, the name of the input beside
				// it.
				sbResult.Append("<a id='fromdate_btn' class='EditButton' href=\"JavaScript:CreatePopupIFrame('selectdate','Select date','PopupCalendar.aspx?Ctl=fromdate&id=selectdate', 250, 250);\" title='Click here to edit'>&nbsp;</a>");
				sbResult.Append("</td>");
				sbResult.Append("</tr>");

				sbResult.Append("<tr>\n");
				sbResult.Append("<td height='20' width='150'>");
				sbResult.Append("To date");
				sbResult.Append("</td>\n");
				sbResult.Append("<td height='20'>");
				
				sbResult.Append("<input type='text' name='todate' class='ADInputNormal' style='width=100px;' value='");
				sbResult.Append(showElement.ToDate.ToShortDateString());
				sbResult.Append("'>");
				sbResult.Append("<a id='todate_btn' class='EditButton' href=\"JavaScript:CreatePopupIFrame('selectdate','Select date','PopupCalendar.aspx?Ctl=todate&id=selectdate', 250, 250);\" title='Click here to edit'>&nbsp;</a>");
				sbResult.Append("</td>");
				sbResult.Append("</tr>");

				sbResult.Append("<tr>\n");
				sbResult.Append("<td height='20' width='150'>");
				sbResult.Append("User groups");
				sbResult.Append("</td>\n");
				sbResult.Append("<td height='20'>");
				
				sbResult.Append(BuildControl.UserGroups("usergroups", showElement.UserGroups));
				sbResult.Append("</td>");
				sbResult.Append("</tr>");
				sbResult.Append("</table>");

				sbResult.Append(BuildControl.SaveButton("SCSave", "Save element", "JavaScript:ActionSave();"));
				sbResult.Append("<br>");
				// Save messages, red errors or the green note, follow the save button; the string
				// is empty on a plain load.
				sbResult.Append(strMessageArea);
			}

			sbResult.Append("</form>");

			litData.Text = sbResult.ToString();
		}

		override protected void OnInit(EventArgs e)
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
	}
}
