/*
 * Renders the show-window list in the admin area and the client script behind it. The control
 * first writes script functions for loading, creating, deleting and filtering elements. It then
 * applies any delete named in the query. Next it keeps the configured show elements that pass the
 * search text or product-group filter and writes them into a tree, under the Product and
 * Text/Image nodes. Clicking a node loads ShowWindowDetails in the SCDetails frame, while delete
 * and filter reload admin.aspx with action and value in the query. When itemselected names a
 * listed element, the tree opens to it and detailsUrl points at its details page.
 */
using System;
using System.Drawing;
using System.Text;
using System.Collections;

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
	public class ShowWindow : System.Web.UI.UserControl
	{
		/// <summary>
		/// Set only when itemselected matches an element in the filtered list; otherwise it stays
		/// empty.
		/// </summary>
		protected System.String m_strDetailsUrl = "";

		public string detailsUrl { get {return m_strDetailsUrl;} set {m_strDetailsUrl = value;}}

		protected System.Web.UI.WebControls.Label			lblTitle;
		protected System.Web.UI.WebControls.Literal			litDesc;
		protected System.Web.UI.WebControls.Literal			litSelect;
		protected System.Web.UI.WebControls.Literal			litHelpButton;
		protected System.Web.UI.WebControls.Literal			litScript;

		/// <summary>
		/// The logged-on-user check runs before any request value is read or any markup is built.
		/// </summary>
		protected void Page_Load(object sender, System.EventArgs e)
		{
			BuildHtmlElement.ValidateLoggedOnUser();
			RunShowWindow();
		}

		/// <summary>
		/// Runs the ShowWindow administration
		/// </summary>
		private void RunShowWindow()
		{
			// Query values: action and deleteitem drive deletion, searchstring and filter narrow
			// the list, and itemselected opens a tree node; any of them may be null.
			string	strAction = Request["action"];
			string	strSearchString = Request["searchstring"];
			string	strFilter = Request["filter"];
			string	strItemSelected = Request["itemselected"];
			string	strDeleteItem = Request["deleteitem"];

			// Appended rather than assigned, so markup already in the literal stays in front of
			// the help icon.
			litHelpButton.Text += _GetHelpMenuUrl("ShowWindow");
			StringBuilder	sbResult = null;

			sbResult = new StringBuilder();
			sbResult.Append("<script language=\"javascript\">");
			// ActionLoad stores the clicked GUID in the hidden itemclicked field, which
			// ActionDelete later reads, and points the SCDetails frame at the details page for
			// that GUID.
			sbResult.Append("function ActionLoad(guid) {\n"); 
			sbResult.Append("var objClicked = document.getElementById('itemclicked');\n");
			sbResult.Append("if(objClicked!=null)\n");
			sbResult.Append(" { objClicked.value=guid; } \n");
			sbResult.Append("var oFrame = document.getElementById('SCDetails');\n");
			sbResult.Append("if (oFrame) {\n");
			sbResult.Append("oFrame.src = 'Pages/ShowWindowDetails.aspx?");
			sbResult.Append("itemguid=' + guid;\n");
			sbResult.Append("}\n}\n");
			sbResult.Append("function ActionNew() {\n"); 
			sbResult.Append("var oFrame = document.getElementById('SCDetails');\n");
			sbResult.Append("if (oFrame) {\n");
			sbResult.Append("oFrame.src = 'Pages/ShowWindowDetails.aspx?");
			sbResult.Append("action=new';\n");
			sbResult.Append("}\n}\n");
			// ActionDelete stops with an alert when no node has been clicked; otherwise it reloads
			// with action=delete and the stored GUID.
			sbResult.Append("function ActionDelete() {\n");
			sbResult.Append("var objToDelete = document.getElementById('itemclicked');\n");
			sbResult.Append("if(objToDelete!=null && confirm('Are you sure? This action will delete the selected item in the treeView.'))\n");
			sbResult.Append("{\n");
			sbResult.Append("  if(objToDelete.value=='')\n");
			sbResult.Append("    { alert('You must select an object to delete'); return; }\n");
			sbResult.Append("  document.location.href='" + Domain.GetApplicationPath("/admin/admin.aspx?load=ShowWindow&action=delete&deleteitem=") + "' + objToDelete.value;\n");
			sbResult.Append("  \n");
			sbResult.Append("}\n}\n");
			// ActionFilter reloads with the chosen option value, for example 'Shoes (id=12)',
			// which the filter parsing below turns back into a group id.
			sbResult.Append("function ActionFilter() {\n");
			sbResult.Append("var objToDelete = document.getElementById('filter');\n");
			sbResult.Append("if(objToDelete!=null)\n");
			sbResult.Append("{\n");
			sbResult.Append("  document.location.href='" + Domain.GetApplicationPath("/admin/admin.aspx?load=ShowWindow&action=filter&filter=") + "' + objToDelete.options[objToDelete.selectedIndex].value;\n");
			sbResult.Append("  \n");
			sbResult.Append("}\n}\n");

			sbResult.Append("</script>");

			litScript.Text = sbResult.ToString();

			// Deletion runs before the list is built, so the removed element is already absent
			// from this response; an unknown GUID is ignored and nothing is saved.
			if(strAction!=null && strAction=="delete" && strDeleteItem!=null && strDeleteItem.Length>0)
			{
				System.Object	objectToDelete = Domain.Configuration.GetObjectByGuid(strDeleteItem);
				if(objectToDelete!=null)
				{
					Domain.Configuration.ShowElements.Remove(objectToDelete);
					Domain.MainClass.Library.eShopSession.SaveAdministratorConfiguration( false );
				}
			}

			ArrayList	alElementsFiltered = new ArrayList();

			ShowWindowConfiguration	swc = Domain.Configuration.ShowWindowConfiguration;

			// Every element starts as a match. A search string keeps only names that contain it,
			// case-sensitively, and a non-empty filter then sets the match from the categories
			// alone.
			foreach (ShowElement element in Domain.Configuration.ShowElements)
			{
				bool	blnIsMatch = true;

				if(strSearchString!=null)
				{
					blnIsMatch = false;

					if(element.Name.IndexOf(strSearchString)>=0)
						blnIsMatch = true;
				}
				if(strFilter!=null && strFilter.Length>0)
				{
					blnIsMatch = false;

					// The group id sits between '(id=' and the next ')'. For 'Shoes (id=12)' the
					// start is 6+4=10 and the ')' is at 12, so '12' is compared with each
					// ShowInCategory entry; a value without that pattern matches nothing.
					int		intStartIndex = strFilter.IndexOf("(id=");

					if(intStartIndex>=0)
					{
						intStartIndex += "(id=".Length;	

						int		intEndIndex = strFilter.IndexOf(")", intStartIndex);

						if(intEndIndex>intStartIndex)
						{
							string		productgroupid = strFilter.Substring(intStartIndex, intEndIndex-intStartIndex);

							foreach (string category in element.ShowInCategory)
							{
								if(category==productgroupid)
								{
									blnIsMatch = true;
									break;
								}
							}
						}
					}
				}

				if(blnIsMatch)
				{
					if(blnIsMatch)
						alElementsFiltered.Add(element);
				}
			}

			lblTitle.Text = "Show window - Management";
			litDesc.Text = "Set up the elements in a show window and link it to correct page.";

			sbResult = new StringBuilder();

			// Filter form
			sbResult.Append("<form name='form' id='form' method='post'>");
			sbResult.Append("<select name='filter' id='filter' style='width=100%' onChange='ActionFilter();'>");
			sbResult.Append("<option value=''>(No filter)</option>");

			ArrayList	alFilters = new ArrayList();

			// Option text uses the group title in the site's default culture and falls back to the
			// name; groups without title values are listed only when their Id is above zero.
			foreach (Lib.Configuration.ProductGroupItem productGroupItem in Domain.Configuration.ProductGroup.GetAllProductGroupItems())
			{
				if(productGroupItem.Title!=null && productGroupItem.Title.TextValues!=null)
				{
					if(productGroupItem.Title.TextValues.GetText(Domain.Site.DefaultCulture)!=null)
						alFilters.Add(productGroupItem.Title.TextValues.GetText(Domain.Site.DefaultCulture)+" (id="+productGroupItem.Id+")");
					else
						alFilters.Add(productGroupItem.Name+" (id="+productGroupItem.Id+")");
				}
				else if(productGroupItem.Id>0)
				{
					alFilters.Add(productGroupItem.Name+" (id="+productGroupItem.Id+")");
				}
			}

			// Sorting before the insert keeps 'First Page(id=0)' at the top; the filter compares
			// its id 0 like any other.
			alFilters.Sort();
			alFilters.Insert(0,"First Page(id=0)");

			foreach (string filterElement in alFilters)
			{
				sbResult.Append("<option value='");
				sbResult.Append(HttpUtility.HtmlAttributeEncode(filterElement));
				sbResult.Append("'");
				// Marked selected only on an exact text match with the posted filter, so the
				// dropdown shows the filter in effect after the reload.
				if(strFilter==filterElement)
				{
					sbResult.Append(" Selected");
				}
				sbResult.Append(">");
				sbResult.Append(HttpUtility.HtmlEncode(filterElement));
				sbResult.Append("</option>");
			}
			
			sbResult.Append("</select>");
	
			// Show elements in tree view
			sbResult.Append("<div id=\"ShowWindowList\" class=\"TreeList\">\n");
			sbResult.Append("<link href=\"Styles/zpidertree.css\" type=\"text/css\" rel=\"stylesheet\">");
			sbResult.Append("<script src=\"Scripts/zpidertree.js\" type=\"text/javascript\"></script>");

			// Hidden field that ActionLoad writes and ActionDelete reads.
			sbResult.Append("<form name='formen'><input type='hidden' name='itemclicked' id='itemclicked'></form>");

			sbResult.Append("<script language=\"JavaScript\">\n");
			sbResult.Append("var zm = new EvvilixTree('zm');\n");
			sbResult.Append("//The root tree node\n");
			sbResult.Append("zm.add(0,-1,'','','root');\n");

			// Node 0 is the root. Elements are numbered from 3 and pass 1 or 2, the Product or
			// Text/Image node, as their second argument.
			sbResult.Append("zm.add(1,null,'Product',null);");
			sbResult.Append("zm.add(2,null,'Text/Image',null);");

			// Next free node number; an element's number is kept for openTo when its GUID equals
			// itemselected.
			int	intIndex = 3;
			string	strOpenToIndex = "";

			foreach (ShowElement showElement in alElementsFiltered)
			{
				if(strItemSelected!=null && strItemSelected.Length>0 && showElement.Guid==strItemSelected)
				{
					strOpenToIndex = intIndex.ToString();
				}
				sbResult.Append("zm.add(");
				sbResult.Append(intIndex++); sbResult.Append(", ");
				if(showElement.ElementType==ShowElementType.Product)
				{
					sbResult.Append("1");
				}
				else if(showElement.ElementType==ShowElementType.ImageText)
				{
					sbResult.Append("2");
				}
				// The name goes in twice, as label and tooltip, both through _EncodeTreeText; the
				// GUID sits inside a double-quoted javascript: link that calls ActionLoad.
				sbResult.Append(", '"); sbResult.Append(_EncodeTreeText(showElement.Name)); sbResult.Append("',\"javaScript:ActionLoad('");
				sbResult.Append(showElement.Guid);
				sbResult.Append("');\",'");
				sbResult.Append(_EncodeTreeText(showElement.Name));
				sbResult.Append("');\n");
			}

			// The tree is written first and then opened to the selected node, and that same
			// selection sets detailsUrl.
			sbResult.Append("document.write(zm);\n");
			if(strOpenToIndex.Length>0)
			{
				sbResult.Append("zm.openTo(");
				sbResult.Append(strOpenToIndex);
				sbResult.Append(");\n");
				
				m_strDetailsUrl = "Pages/ShowWindowDetails.aspx?itemguid=" + strItemSelected;
			}
			sbResult.Append("</script>\n");
			sbResult.Append("</div>\n");
			sbResult.Append(BuildControl.NewButton("SCNewItem", "New show window", "JavaScript:ActionNew();"));
			sbResult.Append(BuildControl.DeleteButton("SCDeleteItem", "Delete show window", "JavaScript:ActionDelete();"));

			sbResult.Append("</form>");

			litSelect.Text = sbResult.ToString();
		}

		/// <summary>
		/// HTML-encodes for display, then JavaScript-encodes so that quotes and backslashes in a
		/// name cannot end the single-quoted literal in the add call.
		/// </summary>
		private static string _EncodeTreeText(string text)
		{
			return HttpUtility.JavaScriptStringEncode(HttpUtility.HtmlEncode(text));
		}

		/// <summary>
		/// Builds a help icon whose click passes the AdminMenu item's help URL to ToggleInfoPopup;
		/// if the module, menu or item is missing, or has no URL, the quoted argument is left
		/// empty.
		/// </summary>
		private string _GetHelpMenuUrl(string MenuItemName)
		{
			string	strResult = "<img src=\"../Images/help24.gif\" class=\"PresInfo\" onclick=\"JavaScript:ToggleInfoPopup('";
			Lib.Configuration.MenuItem	menuItem = null;
			if(Domain.Configuration!=null && Domain.Configuration.Modules!=null)
			{
				Module		menuItemModule = Domain.Configuration.Modules["Admin_MainPage"] as Module;
				if(menuItemModule!=null)
				{
					Lib.Configuration.Menu	menu = menuItemModule.Menus["AdminMenu"] as Lib.Configuration.Menu;
					if(menu!=null)
					{
						menuItem = menu.GetMenuItem(MenuItemName, null);
					}
				}
			}

			if(menuItem!=null && menuItem.HelpMenuUrl!=null)
			{
				strResult += menuItem.HelpMenuUrl;
			}
			strResult += "');\" title=\"Click here for help\" />";

			return strResult;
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
