/*
 * Drives the right-hand details frame for one order status. It loads or creates the status, keeps
 * an editable copy in the session under orderstatus_obj across postbacks, applies posted edits,
 * and handles the save, delete, up, down, new and neworderstatusmap actions before redrawing the
 * form. Every postback first copies the posted mapping values into the session copy, so grid edits
 * survive a move or delete request. Only save, or deleting a whole status, writes back to
 * Domain.Configuration and persists it; the other actions change just the session copy.
 * OrderStatusMapComparer orders mappings by Priority, and the redraw renumbers priorities to their
 * sorted positions, which the posted field names and row indexes depend on.
 */
using System;
using System.Web.UI;
using Evvilix.eShop.Web.Base;
using Evvilix.eShop.Lib;
using Evvilix.eShop.Lib.Configuration;
using System.Web.UI.WebControls;
using System.Text;
using System.Collections;
using System.IO;
using System.Security.Principal;
using Evvilix.Sys.Lib;

namespace Evvilix.eShop.Web.Admin
{
	/// <summary>
	/// Page shown inside the details frame; all output goes into lblData and the form posts back to
	/// this same path.
	/// </summary>
	public class SAdm_OrderStatusDetails : System.Web.UI.Page
	{
		#region Fields
		/// <summary>
		/// Height of a row when a control holds only one row, in pixels.
		/// </summary>
		private string ROWHEIGHT = "20px";

		/// <summary>
		/// Height of a row for a button, in pixels.
		/// </summary>
		private string ROWHEIGHTB = "30px";

		/// <summary>
		/// Width of the first column (left), in pixels.
		/// </summary>
		private string ROWWIDTH1 = "125px";

		/// <summary>
		/// Width of the second column (right), in pixels.
		/// </summary>
		private string ROWWIDTH2 = "*";
		
		// Texts for labels.
		private string TXT_NAME = "Name";
		private string TXT_TITLE = "Title";
		private string TXT_DESC = "Description";

		#endregion 

		#region Properties
		/// <summary>
		/// Collects the page output: the normal build appends with +=, while the error path and the
		/// no-selection path replace the text.
		/// </summary>
		protected System.Web.UI.WebControls.Label lblData;

		#endregion 
		#region Public methods


		/// <summary>
		/// Handles the 'load' event of the page.
		/// </summary>
		/// <param name="sender">Event sender</param>
		/// <param name="e">Event arguments</param>
		protected void Page_Load(object sender, System.EventArgs e)
		{
			// Validation runs outside the try, so its exceptions are not shown in the label.
			BuildHtmlElement.ValidateLoggedOnUser();

			// Some input parameters must be not null!
			BuildHtmlElement.ValidateInputParamters();

			// Build html used in right content
			try
			{
				_BuildlblData();
			}
			catch(Exception ex)
			{
				lblData.Text = "Error loading the details: this occured: " + ex.Message;
			}
			
		}
		#endregion // methods

		#region Private methods
		/// <summary>
		/// Reads request and session, changes the status copy, then writes the HTML; later steps
		/// read what earlier steps changed, so their order matters.
		/// </summary>
		private void _BuildlblData()
		{
			string strDesc					= "";
						
			OrderStatus parOrderStatus	= null;
			OrderStatus status			= null;

			// Name of the page
			string strPageURL		= Request.Path;
			string sOutput			= "";
			string strAction			= Request["action"];				// action to perform on the property
			bool bNew					= false;

			// ERP client type of the current configuration
			Evvilix.eShop.Lib.Configuration.ErpClientType erpClientType = Domain.Configuration.GeneralConfiguration.ClientType;
				
			// build a reference to the selected object the user wants to modify and display...
			string OrderStatusName	= Request["itemselected"];			// which order status was selected
			
			// -------------------------------------------
			// Load the selected OrderStatus from the configuration
			// -------------------------------------------
			if(Domain.Configuration != null)
			{
				// A name in itemselected selects an existing status, or starts a new one if that
				// name isn't configured; with no name at all, a fresh unsaved status is used and
				// nothing is cached in the session.
				if (OrderStatusName != null)
				{
					status = Domain.Configuration.OrderStatuses[OrderStatusName] as OrderStatus;
					// parOrderStatus keeps the configuration's own instance, or null for an
					// unknown name, while status becomes the editable copy that save later copies
					// back.
					parOrderStatus = status;
					if (status == null)
					{
						status			= new OrderStatus();
						status.Title	= new Evvilix.eShop.Lib.Configuration.Text();
						bNew = true;
					}

					// -------------------------------------------
					// Check and update the session cached item
					// -------------------------------------------
					OrderStatus obj = Session["orderstatus_obj"] as OrderStatus;
					if (obj != null)
					{
						// is the session object equal to the new selected object - no update required!
						if (obj.Guid == status.Guid)
						{
							// The cached copy is reused only when its Guid equals the loaded
							// status, so edits from earlier postbacks carry over while a different
							// selection gets a fresh Clone.
							status = obj;
						}
						else
						{
							status = status.Clone();
						}
					}
					else
					{
						status = status.Clone();
					}
					// Stored back on every request, so the session always holds the status being
					// shown.
					Session["orderstatus_obj"] = status;
					// -------------------------------------------
				}
				else
				{
					status			= new OrderStatus();
					status.Title		= new Evvilix.eShop.Lib.Configuration.Text();
					bNew = true;
				}

				// Before any browsing through the available itemss, check and update information...
				if (status != null && status.OrderStatusMaps != null)
				{
					OrderStatusMapCollection maps = status.OrderStatusMaps;
					// Sorting by Priority first makes index i match the row index that the
					// previous redraw used in the field names.
					maps.Sort(new Evvilix.eShop.Web.Admin.OrderStatusMapComparer());


					for (int i = 0; i < maps.Count; i++)
					{
						OrderStatusMap map = maps[i] as OrderStatusMap;
						if (map.ClientType == erpClientType)
						{	
							// A missing or non-numeric field makes int.Parse throw and the empty
							// catch skips the rest of that mapping; if the select posted but the
							// value box didn't, BitOrValue is updated and OrderStatusRef stays as
							// it was.
							try
							{
								// Field names mirror the redraw: the Bit/Value select is named
								// after the status plus _i and the value box just i, for example
								// Shipped_2 and 2 for the third mapping.
								string bValue		= Request[status.Name + "_" + i];
								map.BitOrValue		= int.Parse(bValue);

								string vValue		= Request[i.ToString()];

								map.OrderStatusRef	= int.Parse(vValue);
							}
							catch{}
						}
					}
				}
			}
			
			// New heading for the properties from the regular 
			string bitorvalue		= Request["newbitorvalue"];
			// Both come from the extra row drawn under neworderstatusmap and are read on the next
			// posted action.
			string objstatusref		= Request["newobjstatusref"];

			// Every action except itemclicked, including save, up, down and delete, first applies
			// the posted description, title and any pending new mapping.
			if (strAction != null && strAction != "itemclicked")
			{
				string strName					= Request["name"];
				string strTitle					= Request["title"];
				string strDescription			= Request["desc"];				

				// The new mapping gets the current ERP client type and the parsed select and text
				// values; non-numeric input makes int.Parse throw and nothing is added.
				if(bitorvalue != null && objstatusref != null)
				{
					if (status.OrderStatusMaps == null)
					{
						status.OrderStatusMaps = new OrderStatusMapCollection();
					}
					try
					{
						status.OrderStatusMaps.Add(new OrderStatusMap(erpClientType,int.Parse(bitorvalue),int.Parse(objstatusref), 100));
					}
					catch{}
				}

				// Description is always overwritten, with null when desc wasn't posted.
				status.Description						= strDescription;
							if (status.Title == null)
				{
					status.Title			= new Evvilix.eShop.Lib.Configuration.Text("Title");
				}

				// Title texts are saved through BuildControl under the session key
				// orderstatustitle, the same key the title editor below is rendered with.
				BuildControl.SaveTextValues("orderstatustitle" /* Used as session value */, status.Title, null, true);
			}

			// Without an action nothing is drawn and the session copy is dropped, so the next
			// selection starts again from the configured status.
			if (strAction == null || status == null)
			{
				lblData.Text = "No item is selected yet!";
				Session["orderstatus_obj"] = null;
			} 
			else
			{
				if (strAction == "neworderstatusmap")
				{
					// Setting bNew here only affects this request; save arrives on a later
					// postback and works bNew out again.
					bNew = true;
					// possible new name for map
					string strName		= Request["name"];
					if (strName != null && strName.Length > 0)
					{
						status.Name		= strName;
					}
				}
				else if (strAction == "save")
				{
					Main _main = Domain.MainClass;
					if (_main != null)
					{
						// A status not yet in the configuration stores the session copy itself;
						// otherwise its fields are copied onto the configured instance, which
						// stays in the collection.
						if (parOrderStatus == null)
						{
							parOrderStatus = status;
						}
						else
						{
							parOrderStatus.Description			= status.Description;
							parOrderStatus.Title				= status.Title;
							parOrderStatus.OrderStatusMaps			= status.OrderStatusMaps;
							parOrderStatus.Name					= status.Name;
						}

						// possible new name for status
						string strName		= Request["name"];
						if (strName != null && strName.Length > 0)
						{
							parOrderStatus.Name		= strName;
						}	

						// if new then add to collection
						if (bNew)
						{
							// bNew is true only when itemselected named no configured status, so
							// only then is the object added; renaming an existing status changes
							// it in place.
							Domain.Configuration.OrderStatuses.Add(parOrderStatus);
						}
						// save configuration
						_main.Library.eShopSession.SaveAdministratorConfiguration(false);
					}

					// The name is URL-encoded and apostrophes become %27 because the URL sits
					// inside a single-quoted script string; the script reloads the parent with the
					// saved status selected.
					string configpage = Domain.GetApplicationPath("/admin/admin.aspx?load=OrderStatus&selectitem=" + Server.UrlEncode(status.Name).Replace("'", "%27"));
					sOutput += "<script>parent.location='" + configpage + "';</script>";

					sOutput += "OrderStatus is saved!";

					// -------------------------------
					// always clear the session object
					// -------------------------------
					Session["orderstatus_obj"] = null;
					// -------------------------------
				}
				else if (strAction == "up")
				{
					// item is the sorted row index i sent by the Up link.
					string strItem			= Request["item"];
					if (strItem != null)
					{
						try
						{
							int index = int.Parse(strItem);
							// get first the appropriate collection
							OrderStatusMapCollection collection = status.OrderStatusMaps;
							collection.Sort(new Evvilix.eShop.Lib.Configuration.OrderStatusComparer());
							
							// Row 0 cannot move up; from the row above downward, the first mapping
							// of the current client type swaps Priority with the chosen one, so
							// moving index 3 past an other-type row 2 swaps it with row 1.
							if (index > 0 && index < collection.Count)
							{
								collection.Sort(new Evvilix.eShop.Web.Admin.OrderStatusMapComparer());
								OrderStatusMap otherItem = collection[index] as OrderStatusMap;
								for (int i = index - 1; i >= 0; i--)
								{
									OrderStatusMap item = collection[i] as OrderStatusMap;
									if (item.ClientType == erpClientType)
									{
										int iPriority	= item.Priority;
										item.Priority		= otherItem.Priority;
										// Only priorities are exchanged; the new order appears
										// when the redraw sorts and renumbers.
										otherItem.Priority	= iPriority;
										break;
									}			
								}
							}
						}
						catch{}
					}
				}
				else if (strAction == "down")
				{
					string strItem			= Request["item"];
					if (strItem != null)
					{
						try
						{
							int index = int.Parse(strItem);
							// get first the appropriate collection
							OrderStatusMapCollection collection = status.OrderStatusMaps;
							collection.Sort(new Evvilix.eShop.Lib.Configuration.OrderStatusComparer());
							
							// The last row cannot move down; otherwise the nearest following row
							// of the same client type exchanges Priority with it.
							if (index >= 0 && index < collection.Count - 1)
							{
								collection.Sort(new Evvilix.eShop.Web.Admin.OrderStatusMapComparer());
								OrderStatusMap otherItem = collection[index] as OrderStatusMap;
								for (int i = index + 1; i < collection.Count; i++)
								{
									OrderStatusMap item = collection[i] as OrderStatusMap;
									if (item.ClientType == erpClientType)
									{
										int iPriority		= item.Priority;
										item.Priority		= otherItem.Priority;
										otherItem.Priority	= iPriority;
										break;
									}			
								}
							}
						}
						catch{}
					}
				}
				else if (strAction == "delete")
				{
					string strItem			= Request["item"];
					if (strItem != null)
					{
						try
						{
							int index = int.Parse(strItem);
							OrderStatusMapCollection collection = status.OrderStatusMaps;
							// The mapping is only flagged Disabled, not removed: it stays in the
							// collection but is left out of the grid.
							if (index >= 0 && index < collection.Count)
							{
								(collection[index] as OrderStatusMap).Disabled = true;
							}
						}
						catch{}
					}
					else if (parOrderStatus != null)
					{
						// The list's Delete names no mapping: the selected status leaves the configuration.
						Domain.Configuration.OrderStatuses.Remove(parOrderStatus);
						// Removing a whole status is persisted at once, while mapping changes wait
						// for save.
						Domain.MainClass.Library.eShopSession.SaveAdministratorConfiguration(false);
						// Reloading the parent without selectitem returns to the list with no
						// status chosen.
						sOutput += "<script>parent.location='" + Domain.GetApplicationPath("/admin/admin.aspx?load=OrderStatus") + "';</script>";
						Session["orderstatus_obj"] = null;
					}
				}

				// Top element for checking if a save function has been called from javascript
				StringBuilder sb = new StringBuilder();
				sb.Append("<div id='rightcontent'>\n");
				// The row links and buttons set the hidden action and item fields before
				// submitting; itemselected carries the status name so the next request reloads the
				// same status.
				sb.Append("<form name='detailsform' id='detailsform' method='post' action='" + strPageURL + "'>\n");
				sb.Append("<input type='hidden' name='action' id='action' value='' />");
				sb.Append("<input type='hidden' name='itemselected' id='itemselected' value='" + Server.HtmlEncode(status.Name).Replace("'", "&#39;") + "' />");
				// The default -1 fails the range checks of up, down and delete, so a submit
				// without a chosen row moves or disables nothing.
				sb.Append("<input type='hidden' name='item' id='item' value='-1'>");

				// Element to draw a selected system interfce object
				sb.Append("<table height='100%' width='100%'>\n");
				sb.Append("<tr>\n");
				sb.Append("<td height='" + ROWHEIGHT + "' width='" + ROWWIDTH1 + "'>\n");
				sb.Append(TXT_NAME + "\n");
				sb.Append("</td>\n");
				sb.Append("<td height='" + ROWHEIGHT + "' width='" + ROWWIDTH2 + "'>\n");
				sb.Append(BuildControl.InputBoxRO("name",status.Name));
				sb.Append("</td>\n");
				sb.Append("</tr>\n");

				sb.Append("<tr>\n");
				sb.Append("<td height='" + ROWHEIGHT + "' width='" + ROWWIDTH1 + "'>\n");
				sb.Append(TXT_TITLE + "\n");
				sb.Append("</td>\n");
				sb.Append("<td height='" + ROWHEIGHT + "' width='" + ROWWIDTH2 + "'>\n");
				// A new status gets a title editor named title; an existing one uses the
				// orderstatustitle editor, keyed the same as the SaveTextValues call above.
				if (strAction == "new")
				{
					sb.Append(BuildControl.TextValues("title",status.Title,true));
				}
				else
				{
					if (status.Title == null)
					{
						status.Title			= new Evvilix.eShop.Lib.Configuration.Text();
						status.Title.Name		= "Title";
					}
					sb.Append(BuildControl.TextValues("orderstatustitle",status.Title));
				}
				sb.Append("</td>\n");
				sb.Append("</tr>\n");


				sb.Append("<tr>\n");
				sb.Append("<td height='" + ROWHEIGHT + "' width='" + ROWWIDTH1 + "'>\n");
				sb.Append(TXT_DESC + "\n");
				sb.Append("</td>\n");
				sb.Append("<td height='" + ROWHEIGHT + "' width='" + ROWWIDTH2 + "'>\n");
				// The description is HTML-decoded before being handed to the editor.
				sb.Append(BuildControl.LargeTextEdit3L("desc",Server.HtmlDecode(status.Description), "Description"));
				sb.Append("</td>\n");
				sb.Append("</tr>\n");


				//---------------------------------------------------------------------------------------
				// RowNo : {1}, Field : Mapping, NULL : NO, Type : varchar, Key : NULL, Default : NULL
				//---------------------------------------------------------------------------------------
				sb.Append("<tr>\n");
				sb.Append("<td height='" + ROWHEIGHT + "' width='" + ROWWIDTH1 + "'>\n");
				sb.Append("Mapping:\n");
				sb.Append("</td>\n");
				sb.Append("<td height='" + ROWHEIGHT + "' width='" + ROWWIDTH2 + "'>\n");

				// draw the order status maps
				sb.Append("<div style='{overflow:auto;height:200;width:100%;}'><table border='0' width='100%'>");
				string clienttype = "Business";
				// Header label: the global ERP client type shows Global and every other type shows
				// Business.
				if (erpClientType == ErpClientType.GalbemexGlobal)
				{
					clienttype = "Global";
				}
				sb.Append("<TR bgcolor='#dddddd'><TD><B>Type</B></TD><TD><B>Value in " + clienttype + "</B></TD><TD><B>Delete</B></TD><TD><B>Up</B></TD><TD><B>Down</B></TD></TR>");
				OrderStatusMapCollection maps = status.OrderStatusMaps;
				maps.Sort(new Evvilix.eShop.Web.Admin.OrderStatusMapComparer());
				
				for (int i = 0; i < maps.Count; i ++)
				{
					OrderStatusMap map = maps[i] as OrderStatusMap;
					// Every mapping, hidden ones included, is renumbered to its sorted position,
					// so on the next request Priority equals the index i used in field names and
					// links.
					map.Priority = i;
					// Only enabled mappings of the current client type are drawn, but i counts all
					// mappings, so visible rows can be numbered 0, 2, 3.
					if (map.ClientType == erpClientType && !map.Disabled )
					{
						// determine link
						string link;

						// Open answer element
						sb.Append("<TR>");
						sb.Append("<TD>");
						sb.Append("<select name='" + Server.HtmlEncode(status.Name).Replace("'", "&#39;") + "_" + i + "'>");
						// BitOrValue 0 preselects Value; any other number preselects Bit, which
						// posts back as 1.
						if (map.BitOrValue == 0)
						{
							sb.Append("<option value='1'>Bit</option>");
							sb.Append("<option value='0' selected>Value</option>");
						}
						else
						{
							sb.Append("<option value='1' selected>Bit</option>");
							sb.Append("<option value='0'>Value</option>");
						}
						sb.Append("</select>");
						sb.Append("</TD>");

						sb.Append("<TD>");
						sb.Append("<input type='text' name='" + i + "' value='" + map.OrderStatusRef + "'>");
						sb.Append("</TD>");

						link = "JavaScript:document.detailsform.action.value=\"delete\";document.detailsform.item.value=\"" + i + "\";document.detailsform.submit();";
						sb.Append("<TD>");
						sb.Append("<A href='" + link + "'>Delete</A>");
						sb.Append("</TD>");

						link = "JavaScript:document.detailsform.action.value=\"up\";document.detailsform.item.value=\"" + i + "\";document.detailsform.submit();";
						sb.Append("<TD>");
						sb.Append("<A href='" + link + "'>Up</A>");
						sb.Append("</TD>");

						link = "JavaScript:document.detailsform.action.value=\"down\";document.detailsform.item.value=\"" + i + "\";document.detailsform.submit();";
						sb.Append("<TD>");
						sb.Append("<A href='" + link + "'>Down</A>");
						sb.Append("</TD>");

						sb.Append("</TR>");
						//  Close answer element
					}
				}
				
				// if this is a new status add the new map
				// create new
				if (strAction != "neworderstatusmap")
				{
					// Option element to start a new mapping
					string link = "JavaScript:document.detailsform.action.value='neworderstatusmap';document.detailsform.submit();";
					// Outside neworderstatusmap the grid ends with a button that posts that
					// action; under it, an empty row with newbitorvalue and newobjstatusref
					// appears instead and is read on the following submit.
					sb.Append("<TR><TD colspan='5'>");
					sb.Append(BuildControl.InsertButton("addnew","Add new mapping", link));
					sb.Append("</TD></TR>");
				}
				else
				{
					sb.Append("<TR>");
					sb.Append("<TD>");
					sb.Append("<select name='newbitorvalue'>");
					sb.Append("<option value='1'>Bit</option>");
					sb.Append("<option value='0'>Value</option>");
					sb.Append("</select>");
					sb.Append("</TD>");
					sb.Append("<TD>");
					sb.Append("<input type='text' name='newobjstatusref'>");
					sb.Append("</TD>");
					sb.Append("<TD>");
					sb.Append("&nbsp;");
					sb.Append("</TD>");
					sb.Append("<TD>");
					sb.Append("&nbsp;");
					sb.Append("</TD>");
					sb.Append("<TD>");
					sb.Append("&nbsp;");
					sb.Append("</TD>");
					sb.Append("</TR>");
				}
						
				// close order status table
				sb.Append("</TABLE></div>");
				sb.Append("</td>\n");
				sb.Append("</tr>\n");

				//---------------------------------------------------------------------------------------
				// RowNo : {1}, Field : submit, NULL : N/A, Type : N/A, Key : NULL, Default : NULL
				//---------------------------------------------------------------------------------------
				sb.Append("<tr>\n");
				sb.Append("<td height='" + ROWHEIGHTB + "' width='" + ROWWIDTH2 + "' colspan='2'>\n");
				sb.Append(BuildControl.SaveButton("save","Save orderstatus","JavaScript:ActionSave();"));
				sb.Append("</td>\n");
				sb.Append("</tr>\n");

				//---------------------------------------------------------------------------------------
				// RowNo : {1}, Field : sOutput, NULL : N/A, Type : N/A, Key : NULL, Default : NULL
				//---------------------------------------------------------------------------------------
				sb.Append("<tr>\n");
				sb.Append("<td height='*' colspan='2'>\n");
				// sOutput carries the save confirmation or the parent-reload script, so that
				// script runs as soon as the form is displayed.
				sb.Append(sOutput + "&nbsp;\n");
				sb.Append("</td>\n");
				sb.Append("</tr>\n");
		
		
				//---------------------------------------------------------------------------------------
				// CLOSE TABLE
				//---------------------------------------------------------------------------------------
				sb.Append("</table>\n");

				// Close loading form 
				sb.Append("</form>\n");

				//---------------------------------------------------------------------------------------
				// OUTPUT RESULT
				//---------------------------------------------------------------------------------------
				lblData.Text += sb.ToString();

			}
		}
		#endregion 

		#region Web Form Designer generated code
		/// <summary>
		/// Raises the <see cref="E:System.Web.UI.Control.Init"></see> event.
		/// </summary>
		/// <param name="e">An <see cref="T:System.EventArgs"></see> that contains the event data.</param>
		protected override void OnInit(EventArgs e)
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
			this.ID = "ConfigPage";
		}
		#endregion
	}

	/// <summary>
	/// Orders OrderStatusMap objects by ascending Priority; a null on either side, or equal
	/// priorities, compares as 0.
	/// </summary>
	public class OrderStatusMapComparer : System.Collections.IComparer
	{
		public int Compare(object x, object y)
		{

			// Items that are not OrderStatusMap throw InvalidCastException here; null passes the
			// cast and is handled below.
			OrderStatusMap or1 = (OrderStatusMap) x;
			OrderStatusMap or2 = (OrderStatusMap) y;

			if (or1 != null && or2 != null)
			{
				if (or1.Priority < or2.Priority)
				{
					return -1;
				}
				else if(or1.Priority > or2.Priority)
				{
					return 1;
				}
				else
				{
					return 0;
				}
			}
			return 0;
		}
	}
}
