/*
 * Builds HTML and JavaScript fragments for the admin pages as plain strings, using StringBuilder.
 * Two methods write a small script straight to the current HTTP response and end it, either to
 * close a popup or to reload the parent window. The rest return markup for the caller to place in
 * a page. One is a searchable list box whose search button and list events post back through
 * client script. The others are the parts of a step-by-step wizard (header with progress bar, info
 * and error areas, a footer of navigation buttons) and the homepage wizard's layout, show-window
 * and content pages. The layout page offers the layout codes TxtImg, ImgImg, ImgTxtImg and
 * ImgImgImg, which are the codes WizHP_BuildPgInput switches on.
 */
using System;
using System.Text;
using System.Web;

namespace Evvilix.eShop.Web.Admin
{
	/// <summary>
	/// A static class containing commonly used HTML blocks.
	/// </summary>
	public sealed class HtmlBlock
	{
		/// <summary>
		/// A JavScript method to close the Html window (Only used for the popup HtmlEditor).
		/// </summary>
		public static void CloseHtmlWindow() {
			// The script focuses the window that opened this popup, if there is one, and then
			// closes itself, so the user lands back on the opener.
			StringBuilder sScript = new StringBuilder();
			sScript.Append("<script language=\"JavaScript\">\n");
			sScript.Append("if (window.opener)");
			sScript.Append("{ window.opener.focus(); }");
			sScript.Append("window.close();");
			sScript.Append("</script>");

			// Clear discards any page output already buffered, so the browser receives only the
			// script. End then stops the request, so nothing the calling page would render
			// afterwards is sent and code after this call does not run.
			HttpResponse responseObject = HttpContext.Current.Response;
			responseObject.Clear();
			responseObject.Write(sScript.ToString());
			responseObject.End();
		}

		/// <summary>
		/// A JavScript method to reload the parent window
		/// </summary>
		public static void ReloadParent() {
			// Assigning a location its own href makes the browser load the same URL again. This
			// reloads the parent frame's page, or this page when the else branch runs.
			StringBuilder sScript = new StringBuilder();
			sScript.Append("<script language=\"JavaScript\">\n");
			sScript.Append("if (parent)");
			sScript.Append("{ parent.document.location.href = parent.document.location.href; }");
			sScript.Append("else ");
			sScript.Append("{ document.location.href = document.location.href; }");
			sScript.Append("</script>");

			// As in CloseHtmlWindow, the buffered output is replaced by the script alone and the
			// request ends here.
			HttpResponse responseObject = HttpContext.Current.Response;
			responseObject.Clear();
			responseObject.Write(sScript.ToString());
			responseObject.End();
		}

		/// <summary>
		/// Creates a searchable selection control to be used with full pages.
		/// </summary>
		/// <param name="itemsCollection">Collection of items for the control</param>
		/// <param name="itemSelected">Current selected item.  To be used when control is on a full page.</param>
		/// <param name="itemOnClickEvent">Java event for when an item is clicked.  To be used when control is on a full page.</param>
		public static string BuildSelectControl(string[] itemsCollection, string itemSelected, string itemOnClickEvent) {
			// Passing null for the double-click handler means the generated list gets no
			// ondblclick attribute.
			return BuildSelectControl(itemsCollection, itemSelected, itemOnClickEvent, null);
		}

		/// <summary>
		/// Builds a search text box and button above a 10-row list box. The caller's click handler
		/// is attached to both onclick and onkeyup, so moving through the list with the arrow keys
		/// runs the same script as a mouse click. Returns an empty string when there is no request
		/// object.
		/// </summary>
		public static string BuildSelectControl(string[] itemsCollection, string itemSelected, string itemOnClickEvent, string itemOnDblClickEvent) {
			// Prepare Localized Strings
			string localSearchHeader = "Search";
			string localSearchGo = "Search";

            // These class and id values tie the markup to the admin style sheet. searchcriteria
            // and selectitem are also the names under which the search text and the chosen option
            // are posted.
            string controlClassSearchDiv = "searchdiv";
            string controlClassSearchCriteria = "searchcriteria";
            string controlClassSearchCriteriaInput = "TextInput100";
            string controlClassSearchGoInput = "InputButton";
            string controlClassSelectDiv = "selectdiv";
            string controlClassSelectItemSelect = "selectitem";
            string controlClassSelectItemList = "SelectList";

			// Return empty string is the request object can not be found.  If this is the case, the control is not used in a request.
			HttpRequest requestObject = HttpContext.Current.Request;
			if (requestObject == null) {
				return "";
			}
			string sRequestPath = requestObject.Url.PathAndQuery;

			StringBuilder controlHtml = new StringBuilder();

			// Search div
			controlHtml.Append("<div id=\"" + controlClassSearchDiv + "\">\n");
			controlHtml.Append(localSearchHeader + "<br />\n");
			// The value comes from Params.Get, which looks in the query string, posted form,
			// cookies and server variables, so text typed before a search post survives the round
			// trip. It is attribute-encoded so that quotes in it cannot end the value attribute.
			controlHtml.Append("<input type=\"text\" class=\"" + controlClassSearchCriteriaInput + "\" name=\"" + controlClassSearchCriteria + "\" value=\"" + HttpUtility.HtmlAttributeEncode(requestObject.Params.Get(controlClassSearchCriteria)) + "\" />\n");
			// The button does not submit by itself. It calls the page's UpdateInputValue script to
			// set a field named action to 'search' and then calls submit(), so the page must
			// provide that function and an enclosing form.
			controlHtml.Append("<input type=\"button\" class=\"" + controlClassSearchGoInput + "\" value=\"" + localSearchGo + "\" onclick=\"JavaScript:UpdateInputValue('action', 'search');submit();\" />");
			controlHtml.Append("</div>\n");

			// Select div
			controlHtml.Append("<div id=\"" + controlClassSelectDiv + "\">\n");
			// The onclick attribute is left open here. The handler appended below fills it in, and
			// the closing quote is written just before ondblclick or onkeyup.
			controlHtml.Append("<select id=\"" + controlClassSelectItemSelect + "\" name=\"" + controlClassSelectItemSelect + "\" size=\"10\" class=\"" + controlClassSelectItemList + "\" onclick=\"");

			// This is a case-insensitive check for a leading "JavaScript:" in the first 11
			// characters. If the prefix is missing it is added, so "Pick()" and
			// "javascript:Pick()" both render with exactly one prefix. A null handler compares as
			// unequal, so it gets the prefix followed by nothing.
			if (string.Compare(itemOnClickEvent, 0, "JavaScript:", 0, 11, true, System.Globalization.CultureInfo.InvariantCulture) != 0) {
				controlHtml.Append("JavaScript:");
			}

			controlHtml.Append(itemOnClickEvent);

			// The double-click attribute is written only for a non-empty handler, using the same
			// prefix rule as the click handler.
			if (itemOnDblClickEvent != null && itemOnDblClickEvent.Length > 0) {
				controlHtml.Append("\" ondblclick=\"");
				if (string.Compare(itemOnDblClickEvent, 0, "JavaScript:", 0, 11, true, System.Globalization.CultureInfo.InvariantCulture) != 0) {
					controlHtml.Append("JavaScript:");
				}
				controlHtml.Append(itemOnDblClickEvent);
			}

			// Uses the same handler and prefix rule as onclick.
			controlHtml.Append("\" onkeyup=\"");
			if (string.Compare(itemOnClickEvent, 0, "JavaScript:", 0, 11, true, System.Globalization.CultureInfo.InvariantCulture) != 0) {
				controlHtml.Append("JavaScript:");
			}
			controlHtml.Append(itemOnClickEvent);

			// Closes the select's opening tag; the options are written inside it.
			controlHtml.Append("\">\n");

			// Items in collections are in format "DisplayName" or "DisplayName;Value"
			if (itemsCollection != null && itemsCollection.Length > 0) {
				// Walks the array from its lower to its upper bound. Null or empty entries are
				// skipped and produce no option, and a null or empty array gives an empty list.
				for (int i = itemsCollection.GetLowerBound(0); i <= itemsCollection.GetUpperBound(0); i++) {
					if (itemsCollection[i] != null && itemsCollection[i].Length > 0) {
						string itemTextValue;
						string itemIntValue;

						// A separator counts only after the first character, so an entry starting
						// with ';' is used whole as both value and text. For "Red;7" the option
						// value is "7" and the visible text is "Red"; parts after a second ';' are
						// ignored.
						if (itemsCollection[i].IndexOf(";") > 0) {
							string[] arrOptionData = itemsCollection[i].Split(';');
							itemTextValue = arrOptionData[1];
							itemIntValue = arrOptionData[0];
						} else {
							itemTextValue = itemsCollection[i];
							itemIntValue = itemsCollection[i];
						}

						controlHtml.Append("<option value=\"" + itemTextValue + "\"");
						// The selection test is an exact, case-sensitive match against the option
						// value, not the display text, so for "Red;7" itemSelected must be "7".
						if (itemSelected != null && itemSelected == itemTextValue) {
							controlHtml.Append(" selected=\"selected\"");
						}
						controlHtml.Append(">" + itemIntValue + "</option>\n");
					}
				}
			}
			controlHtml.Append("</select>\n");
			controlHtml.Append("</div>\n");

			return controlHtml.ToString();
		}

		/// <summary>
		/// Constructs a HTML section containing a progress bar containing all the steps in the process.  The style used for creating this section
		/// is very specific.  Please see the style sheet for more information.
		/// </summary>
		/// <param name="currentStep">Current step in the process.  This number should be between 1 and the total number of steps</param>
		/// <param name="totalSteps">The total number of steps in the process</param>
		public static string Wiz_BuildProgressBar(int currentStep, int totalSteps) {
			string wizardStepComplete = "ProgComplete";
			string wizardStepActive = "ProgActive";
			string wizardStepIncomplete = "ProgIncomplete";

			StringBuilder strProgBar = new StringBuilder();

			strProgBar.Append("<table><tr>\n");
			// Writes one cell per step: steps before currentStep get the complete class, the
			// current step the active class and later steps the incomplete class. With currentStep
			// 2 and totalSteps 4 the row is complete, active, incomplete, incomplete. A
			// currentStep above totalSteps marks every cell complete, and a totalSteps of 0 or
			// less gives an empty row.
			for (int i = 1; i <= totalSteps; i++) {
				if (i < currentStep) {
					strProgBar.Append("<td class=\"" + wizardStepComplete + "\"></td>\n");
				} else if (i == currentStep) {
					strProgBar.Append("<td class=\"" + wizardStepActive + "\"></td>\n");
				} else {
					strProgBar.Append("<td class=\"" + wizardStepIncomplete + "\"></td>\n");
				}
			}
			strProgBar.Append("</tr></table>\n");
			return strProgBar.ToString();
		}

		/// <summary>
		/// Constructs a HTML section containing the header area for use in our Wizards.  This section contains the current step, the title description and a progress bar.
		/// </summary>
		/// <param name="currentStep">Current step in the process.  This number should be between 1 and the total number of steps</param>
		/// <param name="currentTitle">Description of the step.  This is the page's title</param>
		/// <param name="totalSteps">The total number of steps in the process</param>
		public static string Wiz_BuildHeaderArea(int currentStep, string currentTitle, int totalSteps) {
			string wizardHeaderInfo = "wizardheader";
			string progressBar = Wiz_BuildProgressBar(currentStep, totalSteps);

			// Build HTML for the header
			StringBuilder strHeader = new StringBuilder();

			strHeader.Append("<div id=\"" + wizardHeaderInfo + "\">\n");
			// For currentStep 2 and totalSteps 4 the heading reads "<title> - Step 2 of 4",
			// followed by the progress bar built above.
			strHeader.Append("<h1>" + currentTitle + " - Step " + currentStep.ToString() + " of " + totalSteps.ToString() + "</h1>\n");
			strHeader.Append(progressBar);
			strHeader.Append("</div>\n");

			return strHeader.ToString();
		}



		/// <summary>
		/// Constructs a HTML section containing the info area for use in our Wizards.  It's purpose is to display informational messages for the user.
		/// Passed string can contain HTML code.
		/// </summary>
		/// <param name="infoText">Informational text to be displayed within the info area. Passed data not validated for acceptability.</param>
		public static string Wiz_BuildInfoArea(string infoText) {
			string wizardInfo = "wizardinfo";

			// Build HTML for the info area
			StringBuilder strInfo = new StringBuilder();

			// The div is written even when there is no text, so the info area's element is always
			// in the page. Only the paragraph is left out for null or empty text.
			strInfo.Append("<div id=\"" + wizardInfo + "\">\n");
			if (infoText != null && infoText.Length > 0) {
				strInfo.Append("<p>" + infoText + "</p>\n");
			}
			strInfo.Append("</div>\n");

			return strInfo.ToString();
		}

		/// <summary>
		/// Constructs a HTML section containing the info area for use in our Wizards.  It's purpose is to display informational messages for the user.
		/// Each line is rendered as its own paragraph.
		/// </summary>
		/// <param name="infoText">Informational text to be displayed within the info area. Passed data not validated for acceptability.</param>
		public static string Wiz_BuildInfoArea(string[] infoText) {
			string wizardInfo = "wizardinfo";

			// Build HTML for the info area
			StringBuilder strInfo = new StringBuilder();

			strInfo.Append("<div id=\"" + wizardInfo + "\">\n");
			if (infoText != null && infoText.Length > 0) {
				// Each array entry becomes its own paragraph, in array order. A null or empty
				// entry yields an empty paragraph.
				foreach (string msgLine in infoText) {
					strInfo.Append("<p>" + msgLine + "</p>\n");
				}
			}
			strInfo.Append("</div>\n");

			return strInfo.ToString();
		}

		/// <summary>
		/// Constructs a HTML section containing the error area for use in our Wizards.  It's purpose is to display error messages for the user.
		/// </summary>
		/// <param name="errorText">Error text to be displayed within the error area</param>
		public static string Wiz_BuildErrorArea(string errorText) {
			string wizardError = "wizarderror";

			// Build HTML for the error area
			StringBuilder strError = new StringBuilder();

			// As with the info area, the error div is always written and only the paragraph
			// depends on the text.
			strError.Append("<div id=\"" + wizardError + "\">\n");
			if (errorText != null && errorText.Length > 0) {
				strError.Append("<p>" + errorText + "</p>\n");
			}
			strError.Append("</div>\n");

			return strError.ToString();
		}

		/// <summary>
		/// Constructs a HTML section containing the footer area for use in our Wizards.  It's purpose is to render all the needed navigation buttons and also
		/// our submit button that contains the information entered by the user.
		/// </summary>
		/// <param name="currentStep">Current step in the process.  This number should be between 1 and the total number of steps</param>
		/// <param name="totalSteps">The total number of steps in the process</param>
		public static string Wiz_BuildFooterArea(int currentStep, int totalSteps) {
			string wizardFooter = "wizardfooter";
			string buttonStyle = "ButtonNavigate";

			string wizardInputForm = "wizardinput";

			string backBtnText = "< Back";
			string nextBtnText = "Next >";
			string finishBtnText = "Finish";
			string cancelBtnText = "Cancel";

			// Build HTML for the footer
			StringBuilder strFooter = new StringBuilder();

			strFooter.Append("<div id=\"" + wizardFooter + "\">\n");

			// The buttons only set this hidden field to back, next, finish or cancel and then
			// submit, so the server learns which button was pressed by reading wizardaction.
			// wizardstep posts the step the page was built for.
			strFooter.Append("<input type=\"hidden\" id=\"wizardaction\" name=\"wizardaction\" value=\"\" />\n");
			strFooter.Append("<input type=\"hidden\" id=\"wizardstep\" name=\"wizardstep\" value=\"" + currentStep.ToString() + "\" />\n");
			strFooter.Append("<input type=\"button\" id=\"wizardback\" name=\"wizardback\" class=\"" + buttonStyle + "\" value=\"" + backBtnText + "\" onclick=\"JavaScript:");
			// The script addresses the form as document.wizardinput, so the page must contain a
			// form named wizardinput that holds these fields.
			strFooter.Append("document." + wizardInputForm + ".wizardaction.value='back';");
			strFooter.Append("document." + wizardInputForm + ".submit();");
			strFooter.Append("\"");
			// Back is disabled on step 1, Next on the last step, and Finish on every step except
			// the last; Cancel is always enabled. With totalSteps 3, step 1 enables Next and
			// Cancel, step 2 adds Back, and step 3 enables Back, Finish and Cancel. With
			// totalSteps 1 only Finish and Cancel are enabled.
			if (currentStep == 1) {
				strFooter.Append(" disabled=\"true\"");
			}
			strFooter.Append(" />");

			strFooter.Append("<input type=\"button\" id=\"wizardnext\" name=\"wizardnext\" class=\"" + buttonStyle + "\" value=\"" + nextBtnText + "\" onclick=\"JavaScript:");
			strFooter.Append("document." + wizardInputForm + ".wizardaction.value='next';");
			strFooter.Append("document." + wizardInputForm + ".submit();");
			strFooter.Append("\"");
			if (currentStep == totalSteps) {
				strFooter.Append(" disabled=\"true\"");
			}
			strFooter.Append(" />");

			strFooter.Append("<input type=\"button\" id=\"wizardfinish\" name=\"wizardfinish\" class=\"" + buttonStyle + "\" value=\"" + finishBtnText + "\" onclick=\"JavaScript:");
			strFooter.Append("document." + wizardInputForm + ".wizardaction.value='finish';");
			strFooter.Append("document." + wizardInputForm + ".submit();");
			strFooter.Append("\"");
			if (currentStep != totalSteps) {
				strFooter.Append(" disabled=\"true\"");
			}
			strFooter.Append(" />");

			strFooter.Append("<input type=\"button\" id=\"wizardcancel\" name=\"wizardcancel\" class=\"" + buttonStyle + "\" value=\"" + cancelBtnText + "\" onclick=\"JavaScript:");
			strFooter.Append("document." + wizardInputForm + ".wizardaction.value='cancel';");
			strFooter.Append("document." + wizardInputForm + ".submit();");
			strFooter.Append("\" />");

			strFooter.Append("</div>\n");

			return strFooter.ToString();
		}

		/// <summary>
		/// Builds the layout-choice page as a 2 by 2 grid of radio buttons named hplayout. Each
		/// button sits above a small preview table, drawn over a background picture, that marks
		/// where the text and image blocks go. The radio whose value equals currentType is checked;
		/// if currentType matches none of the four codes, none is checked.
		/// </summary>
		public static string WizHP_BuildPgSelectLayout(string currentType, bool showWindowSelected) {
			// Local String Objects
			string wizardContent = "wizardcontent";
			string hpLayout = "hplayout";
			string localSelectLayoutText = "Select this layout";

			StringBuilder strInput = new StringBuilder();
			strInput.Append("<div id=\"" + wizardContent + "\">\n");
			strInput.Append("<table style=\"{width:100%; height:100%; vertical-align:top;}\">\n");
			
			strInput.Append("<tr>");
			strInput.Append("<td style=\"{vertical-align:top;}\">");
			// Each preview starts with a 17px spacer row. Its 63px and 45px side cells span the
			// two content rows, so the framed cells sit between them.
			strInput.Append("<input type=\"radio\" name=\"" + hpLayout + "\" value=\"TxtImg\"" + (currentType == "TxtImg" ? " checked=\"checked\"" : "") + ">" + localSelectLayoutText + "</input>");
				strInput.Append("<table border=\"0\" cellspacing=\"0\" cellpadding=\"0\" style=\"{width:250px; height:138px; background: transparent url(../Images/HomePagePic250.jpg) top left no-repeat;}\"");
				strInput.Append("<tr>");
				strInput.Append("<td height=\"17px\" colspan=\"3\">");
				strInput.Append("</td>");
				strInput.Append("</tr>");
				strInput.Append("<tr>");
				strInput.Append("<td width=\"63px\" rowspan=\"2\">");
				strInput.Append("</td>");
				strInput.Append("<td style=\"{border: 1 solid black; text-align: center; vertical-align: middle;}\">");
				strInput.Append("Text");
				strInput.Append("</td>");
				strInput.Append("<td width=\"45px\" rowspan=\"2\">");
				strInput.Append("</td>");
				strInput.Append("</tr>");
				strInput.Append("<tr>");
				strInput.Append("<td style=\"{border: 1 solid black; text-align: center; vertical-align: middle;}\">");
				strInput.Append("Image");
				strInput.Append("</td>");
				strInput.Append("</tr>");
				strInput.Append("</table>\n");
				strInput.Append("</td>");
			strInput.Append("<td style=\"{vertical-align:top;}\">");
			strInput.Append("<input type=\"radio\" name=\"" + hpLayout + "\" value=\"ImgImg\"" + (currentType == "ImgImg" ? " checked=\"checked\"" : "") + ">" + localSelectLayoutText + "</input>");
				strInput.Append("<table border=\"0\" cellspacing=\"0\" cellpadding=\"0\" style=\"{width:250px; height:138px; background: transparent url(../Images/HomePagePic250.jpg) top left no-repeat;}\"");
				strInput.Append("<tr>");
				strInput.Append("<td height=\"17px\" colspan=\"3\">");
				strInput.Append("</td>");
				strInput.Append("</tr>");
				strInput.Append("<tr>");
				strInput.Append("<td width=\"63px\" rowspan=\"2\">");
				strInput.Append("</td>");
				strInput.Append("<td style=\"{border: 1 solid black; text-align: center; vertical-align: middle;}\">");
				strInput.Append("Image");
				strInput.Append("</td>");
				strInput.Append("<td width=\"45px\" rowspan=\"2\">");
				strInput.Append("</td>");
				strInput.Append("</tr>");
				strInput.Append("<tr>");
				strInput.Append("<td style=\"{border: 1 solid black; text-align: center; vertical-align: middle;}\">");
				strInput.Append("Image");
				strInput.Append("</td>");
				strInput.Append("</tr>");
				strInput.Append("</table>\n");
				strInput.Append("</td>");
			strInput.Append("</tr>");

			// The second row holds the layouts whose top area is split into two cells, so their
			// spacer row spans four columns instead of three.
			strInput.Append("<tr>");
			strInput.Append("<td style=\"{vertical-align:top;}\">");
			strInput.Append("<input type=\"radio\" name=\"" + hpLayout + "\" value=\"ImgTxtImg\"" + (currentType == "ImgTxtImg" ? " checked=\"checked\"" : "") + ">" + localSelectLayoutText + "</input>");
				strInput.Append("<table border=\"0\" cellspacing=\"0\" cellpadding=\"0\" style=\"{width:250px; height:138px; background: transparent url(../Images/HomePagePic250.jpg) top left no-repeat;}\"");
				strInput.Append("<tr>");
				strInput.Append("<td height=\"17px\" colspan=\"4\">");
				strInput.Append("</td>");
				strInput.Append("</tr>");
				strInput.Append("<tr>");
				strInput.Append("<td width=\"63px\" rowspan=\"2\">");
				strInput.Append("</td>");
				strInput.Append("<td width=\"71px\" style=\"{border: 1 solid black; text-align: center; vertical-align: middle;}\">");
				strInput.Append("Image");
				strInput.Append("</td>");
				strInput.Append("<td width=\"71px\" style=\"{border: 1 solid black; text-align: center; vertical-align: middle;}\">");
				strInput.Append("Text");
				strInput.Append("</td>");
				strInput.Append("<td width=\"45px\" rowspan=\"2\">");
				strInput.Append("</td>");
				strInput.Append("</tr>");
				strInput.Append("<tr>");
				strInput.Append("<td colspan=\"2\" style=\"{border: 1 solid black; text-align: center; vertical-align: middle;}\">");
				strInput.Append("Image");
				strInput.Append("</td>");
				strInput.Append("</tr>");
				strInput.Append("</table>\n");
				strInput.Append("</td>");
			strInput.Append("<td style=\"{vertical-align:top;}\">");
			strInput.Append("<input type=\"radio\" name=\"" + hpLayout + "\" value=\"ImgImgImg\"" + (currentType == "ImgImgImg" ? " checked=\"checked\"" : "") + ">" + localSelectLayoutText + "</input>");
				strInput.Append("<table border=\"0\" cellspacing=\"0\" cellpadding=\"0\" style=\"{width:250px; height:138px; background: transparent url(../Images/HomePagePic250.jpg) top left no-repeat;}\"");
				strInput.Append("<tr>");
				strInput.Append("<td height=\"17px\" colspan=\"4\">");
				strInput.Append("</td>");
				strInput.Append("</tr>");
				strInput.Append("<tr>");
				strInput.Append("<td width=\"63px\" rowspan=\"2\">");
				strInput.Append("</td>");
                strInput.Append("<td style=\"{border: 1 solid black; text-align: center; vertical-align: middle;}\">");
				strInput.Append("Image");
				strInput.Append("</td>");
				strInput.Append("<td style=\"{border: 1 solid black; text-align: center; vertical-align: middle;}\">");
				strInput.Append("Image");
				strInput.Append("</td>");
				strInput.Append("<td width=\"45px\" rowspan=\"2\">");
				strInput.Append("</td>");
				strInput.Append("</tr>");
				strInput.Append("<tr>");
				strInput.Append("<td colspan=\"2\" style=\"{border: 1 solid black; text-align: center; vertical-align: middle;}\">");
				strInput.Append("Image");
				strInput.Append("</td>");
				strInput.Append("</tr>");
				strInput.Append("</table>\n");
				strInput.Append("</td>");
			strInput.Append("</tr>");
			strInput.Append("</table>\n");

			// A checkbox is posted only when it is checked, so a missing useshowwindow field means
			// the show window was left unselected.
			strInput.Append("<input type='checkbox' name='useshowwindow' " + (showWindowSelected ? "checked" : "") + "> Use Show window");
			strInput.Append("</div>\n");

			return strInput.ToString();
		}

		/// <summary>
		/// Builds the page for sizing the show window: a numberofcolumns list offering 1 to 3 and a
		/// numberofrows list offering 1 to 50, framed over a 600x334 background picture. thisData
		/// must not be null, because its NumberOfColumns and NumberOfRows are read to preselect
		/// options.
		/// </summary>
		public static string WizHP_BuildShowWindow(WizardDataHomepage thisData) {
			StringBuilder strInput = new StringBuilder();

			string wizardContent = "wizardcontent";
			strInput.Append("<div id=\"" + wizardContent + "\">\n");
			strInput.Append("<table border=\"0\" cellspacing=\"0\" cellpadding=\"0\" style=\"{width:600px; height:334px; background: transparent url(../Images/HomePagePic600.jpg) top left no-repeat;}\">");
				strInput.Append("<tr>");
				// The 41px top row and the 151px and 108px side cells are spacers that place the
				// content cell inside the picture. WizHP_BuildPgInput uses the same frame.
				strInput.Append("<td height=\"41px\" colspan=\"4\">");
				strInput.Append("</td>");
				strInput.Append("</tr>");
				strInput.Append("<tr>");
				strInput.Append("<td width=\"151px\" rowspan=\"2\">");
				strInput.Append("</td>");
				strInput.Append("<td height=\"286px\" colspan=\"2\" style=\"{border: 1 solid black; text-align: left; vertical-align: top;}\">");
					strInput.Append("<table border='0' cellpadding='0' cellspacing='0'>");
					strInput.Append("<TR>");
					strInput.Append("<TD colspan='2'>");
					strInput.Append("<h2>Show window size</h2>");
					strInput.Append("</TD>");
					strInput.Append("</TR>");
					strInput.Append("<TR>");
					strInput.Append("<TD width='150'>");
					strInput.Append("Number of columns");
					strInput.Append("</TD>");
					strInput.Append("<TD>");
					strInput.Append("<select name='numberofcolumns'>");
					for (int sc = 1; sc <= 3; sc++) {
						strInput.Append("<option value='" + sc.ToString() + "' ");
						// The option equal to the stored value gets the Selected attribute. If the
						// stored count is outside 1 to 3, no option is marked and the browser
						// shows the first one.
						if (sc == thisData.NumberOfColumns) {
							strInput.Append("Selected");
						}
						strInput.Append(">" + sc.ToString() + "</option>");
					}
					strInput.Append("</TD>");
					strInput.Append("</TR>");
					strInput.Append("<TR>");
					strInput.Append("<TD>");
					strInput.Append("Number of rows");
					strInput.Append("</TD>");
					strInput.Append("<TD>");
					strInput.Append("<select name='numberofrows'>");
					for (int sr = 1; sr <= 50; sr++) {
						strInput.Append("<option value='" + sr.ToString() + "' ");
						// The same rule applies to rows: a stored value outside 1 to 50 leaves no
						// option marked.
						if (sr == thisData.NumberOfRows) {
							strInput.Append("Selected");
						}
						strInput.Append(">" + sr.ToString() + "</option>");
					}
					strInput.Append("</TD>");
					strInput.Append("</TR>");
					strInput.Append("</table>");
				strInput.Append("</TD>");
				strInput.Append("<td width=\"108px\" rowspan=\"2\">");
				strInput.Append("</td>");
				strInput.Append("</tr>");
			strInput.Append("</table>\n");
			strInput.Append("</div>\n");

			return strInput.ToString();
		}

		/// <summary>
		/// Builds the content section of the homepage wizard where the user enters the text and images for the selected layout.
		/// </summary>
		/// <param name="thisData">The current homepage wizard data.</param>
		public static string WizHP_BuildPgInput(WizardDataHomepage thisData) {
			string wizardContent = "wizardcontent";

			// Local String Objects
			string localTextTextAreaInput = "texttop";
			// These names are the form fields under which the text and image choices are posted.
			// The top image fields are rendered only for the layouts that use them.
			string localImgBottomFileInput = "imagebottom";
			string localImgTop1FileInput = "imagetop1";
			string localImgTop2FileInput = "imagetop2";
            string localImageFolder = "Images";

			StringBuilder strInput = new StringBuilder();
			strInput.Append("<div id=\"" + wizardContent + "\">\n");

				strInput.Append("<table border=\"0\" cellspacing=\"0\" cellpadding=\"0\" style=\"{width:600px; height:334px; background: transparent url(../Images/HomePagePic600.jpg) top left no-repeat;}\">");
				strInput.Append("<tr>");
				strInput.Append("<td height=\"41px\" colspan=\"4\">");
				strInput.Append("</td>");
				strInput.Append("</tr>");

				strInput.Append("<tr>");
				strInput.Append("<td width=\"151px\" rowspan=\"2\">");
				strInput.Append("</td>");

				// The top row depends on the layout. TxtImg gives one wide text area, ImgImg one
				// image selector, ImgTxtImg an image selector beside a text area, and ImgImgImg
				// two image selectors. A Layout matching none of these leaves the top row with
				// only its side spacer cells.
				switch (thisData.Layout) {
					case "TxtImg":
				strInput.Append("<td height=\"146px\" colspan=\"2\" style=\"{border: 1 solid black; text-align: left; vertical-align: top;}\">");
					// The stored text is HTML-encoded inside the textarea, so markup in it shows
					// as typed text and cannot end the textarea early. The browser decodes it
					// again for display and posting.
					strInput.Append("<textarea style=\"{width:335px; height:140px;}\" name=\"" + localTextTextAreaInput + "\">" + HttpUtility.HtmlEncode(thisData.Text) + "</textarea>");
				strInput.Append("</td>");
						break;

					case "ImgImg":
				strInput.Append("<td height=\"146px\" colspan=\"2\" style=\"{border: 1 solid black; text-align: left; vertical-align: top;}\">");
					// The selector markup comes from BuildControl.FileSelect, which is given the
					// field name, the Images folder and the currently stored image name.
					strInput.Append(BuildControl.FileSelect(localImgTop1FileInput, localImageFolder, thisData.ImageT1Name));					
				strInput.Append("</td>");
						break;

					case "ImgTxtImg":
					strInput.Append("<td width=\"170px\" height=\"146px\" style=\"{border: 1 solid black; text-align: left; vertical-align: top;}\">");
						strInput.Append(BuildControl.FileSelect(localImgTop1FileInput, localImageFolder, thisData.ImageT1Name));
					strInput.Append("</td>");
					strInput.Append("<td width=\"170px\" height=\"146px\" style=\"{border: 1 solid black; text-align: center; vertical-align: middle;}\">");
						strInput.Append("<textarea style=\"{width:165px; height:140px;}\" name=\"" + localTextTextAreaInput + "\">" + HttpUtility.HtmlEncode(thisData.Text) + "</textarea>");
					strInput.Append("</td>");

						break;

					case "ImgImgImg":
					strInput.Append("<td width=\"170px\"  height=\"146px\" style=\"{border: 1 solid black; text-align: left; vertical-align: top;}\">");
						strInput.Append(BuildControl.FileSelect(localImgTop1FileInput, localImageFolder, thisData.ImageT1Name));
					strInput.Append("</td>");
					strInput.Append("<td width=\"170px\" height=\"146px\" style=\"{border: 1 solid black; text-align: left; vertical-align: top;}\">");
						strInput.Append(BuildControl.FileSelect(localImgTop2FileInput, localImageFolder, thisData.ImageT2Name));
					strInput.Append("</td>");
						break;
				}

				// This part is written for every layout: the right spacer, then a second row whose
				// bottom image selector spans both content columns.
				strInput.Append("<td width=\"108px\" rowspan=\"2\">");
				strInput.Append("</td>");
				strInput.Append("</tr>");
				strInput.Append("<tr>");
				strInput.Append("<td colspan=\"2\" style=\"{border: 1 solid black; text-align: left; vertical-align: top;}\">");
					strInput.Append(BuildControl.FileSelect(localImgBottomFileInput, localImageFolder, thisData.ImageBName));
				strInput.Append("</td>");
				strInput.Append("</tr>");
			strInput.Append("</table>\n");
			strInput.Append("</div>\n");

			return strInput.ToString();
		}

		public static string WizCI_BuildPgEMail(string currentEMail) {
			return "";
		}
	}
}
