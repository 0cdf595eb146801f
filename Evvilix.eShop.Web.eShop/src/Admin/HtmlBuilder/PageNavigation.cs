/*
 * Builds navigation controls for admin pages: tab strips and menus as unordered lists, and sets of
 * wizard, OK, cancel, save and close buttons whose onclick handlers call script functions such as
 * PageNavBack and PageNavCancel. The wizard, OK/cancel, cancel and close sets start with
 * BuildNavBase. BuildNavBase echoes the posted Page_Action and Page_ActionData values back as
 * hidden inputs, so both fields are present in the next post. Buttons come from HtmlInput, anchors
 * and plain elements from HtmlContent, and list markup from HtmlList.
 */
using System;
using System.Collections;
using System.Text;
using System.Web;

namespace Evvilix.eShop.Web.Admin.HtmlBuilder
{
    public class PageNavigation
    {
        /// <summary>
        /// Sorts the caller's ArrayList in place with the default comparer, so tab order comes from
        /// how the elements compare and the list stays reordered afterwards. Each element is cast
        /// to GenericData, and a null or empty list gives an empty string.
        /// </summary>
        public static string BuildTabControl(System.Collections.ArrayList tabs)
        {
            if (tabs == null || tabs.Count == 0)
            {
                return "";
            }

            StringBuilder sb = new StringBuilder();

            tabs.Sort();

            foreach (GenericData tabData in tabs)
            {
                string anchor;
                // Text1 is the visible text, with Name as the fallback when it is empty. Text2 is
                // passed as the second argument of PageNavigate('TabNavigate', ...).
                if (tabData.Text1.Length > 0)
                {
                    anchor = HtmlContent.BuildAnchor("javascript:PageNavigate('TabNavigate', '" + tabData.Text2 + "');", tabData.Text1);
                }
                else
                {
                    anchor = HtmlContent.BuildAnchor("javascript:PageNavigate('TabNavigate', '" + tabData.Text2 + "');", tabData.Name);
                }

                // Each item becomes a span around the anchor, inside an li whose class is
                // NavTabActive when IsSelected1 is true and NavTabInactive otherwise.
                anchor = string.Format("<span>{0}</span>", anchor);

                if (tabData.IsSelected1)
                {
                    sb.Append(HtmlList.BuildListItem(null, "NavTabActive", anchor, null));
                }
                else
                {
                    sb.Append(HtmlList.BuildListItem(null, "NavTabInactive", anchor, null));
                }
            }

            return HtmlList.BuildUnorderedList(null, "NavigateTabs", sb.ToString(), null);
        }

        /// <summary>
        /// Items is read as rows of two columns. Column 0 is compared with SelectedItem by string
        /// equality and passed to the element builders. A non-empty column 1 turns the entry into
        /// an anchor through HtmlContent.BuildAnchor; otherwise the entry becomes a plain element
        /// from BuildParam.
        /// </summary>
        public static string BuildMenuControl(string[,] Items, string SelectedItem, string MenuCss)
        {
            if (Items == null || Items.Length == 0)
            {
                return "";
            }

            StringBuilder sb = new StringBuilder();

            for (int i = Items.GetLowerBound(0); i <= Items.GetUpperBound(0); i += 1)
            {
                string anchor;

                // Class names derive from MenuCss. With "SideMenu", the matching row gets
                // SideMenu_Selected on both its inner element and its li, other rows get
                // SideMenu_UnSelected, and the ul gets SideMenu. A null SelectedItem leaves every
                // row unselected.
                if (SelectedItem != null && Items[i, 0] == SelectedItem)
                {
                    if (Items[i, 1] != null && Items[i, 1].Length > 0)
                    {
                        anchor = HtmlContent.BuildAnchor(null, MenuCss + "_Selected", Items[i, 1], Items[i, 0], null);
                    }
                    else
                    {
                        anchor = HtmlContent.BuildParam(null, MenuCss + "_Selected", Items[i, 0], null);
                    }

                    sb.Append(HtmlList.BuildListItem(null, MenuCss + "_Selected", anchor, null));
                }
                else
                {
                    if (Items[i, 1] != null && Items[i, 1].Length > 0)
                    {
                        anchor = HtmlContent.BuildAnchor(null, MenuCss + "_UnSelected", Items[i, 1], Items[i, 0], null);
                    }
                    else
                    {
                        anchor = HtmlContent.BuildParam(null, MenuCss + "_UnSelected", Items[i, 0], null);
                    }

                    sb.Append(HtmlList.BuildListItem(null, MenuCss + "_UnSelected", anchor, null));
                }
            }

            return HtmlList.BuildUnorderedList(null, MenuCss, sb.ToString(), null);
        }

        /// <summary>
        /// Renders the hidden action fields, then Back, Next, Finish and Cancel. On the first page
        /// Back is disabled. On the last page Next is disabled and Finish submits; otherwise Next
        /// submits and Finish is disabled. A single-page wizard gets Back and Next disabled, with
        /// Finish as the submit button.
        /// </summary>
        public static string BuildNavWizard(string pageId, string backText, string nextText, string finishText, string cancelText, bool isFirstPage, bool isLastPage)
        {
            StringBuilder sb = new StringBuilder();
            // One two-row array (disabled=true plus onclick) serves every disabled button. Its
            // onclick value is overwritten just before each use, which works because each
            // BuildButton call has already produced its string before the next write.
            string[,] extraProperties = new string[2, 2];
            extraProperties[0, 0] = "disabled";
            extraProperties[0, 1] = "true";
            extraProperties[1, 0] = "onclick";

            // pageId is the Page_ActionData override; an empty pageId keeps the posted value.
            sb.Append(BuildNavBase(pageId));

            if (isFirstPage)
            {
                extraProperties[1, 1] = "javascript:PageNavBack();";
                sb.Append(HtmlInput.BuildButton("Page_Back", "ButtonNavigate", backText, null, extraProperties));
            }
            else
            {
                sb.Append(HtmlInput.BuildButton("Page_Back", "ButtonNavigate", backText, "javascript:PageNavBack();"));
            }

            if (isLastPage)
            {
                extraProperties[1, 1] = "javascript:PageNavNext();";
                sb.Append(HtmlInput.BuildButton("Page_Next", "ButtonNavigate", nextText, null, extraProperties));
                sb.Append(HtmlInput.BuildSubmit("Page_Finish", "ButtonNavigate", finishText, "javascript:PageNavFinish();"));
            }
            else
            {
                sb.Append(HtmlInput.BuildSubmit("Page_Next", "ButtonNavigate", nextText, "javascript:PageNavNext();"));
                extraProperties[1, 1] = "javascript:PageNavFinish();";
                sb.Append(HtmlInput.BuildButton("Page_Finish", "ButtonNavigate", finishText, null, extraProperties));
            }

            // Cancel is always an enabled plain button.
            sb.Append(HtmlInput.BuildButton("Page_Cancel", "ButtonNavigate", cancelText, "javascript:PageNavCancel();"));

            return sb.ToString();
        }

        /// <summary>
        /// Same button logic as BuildNavWizard, with a Close button calling PageNavClose() in place
        /// of Cancel.
        /// </summary>
        public static string BuildNavWizardClose(string pageId, string backText, string nextText, string finishText, string closeText, bool isFirstPage, bool isLastPage)
        {
            StringBuilder sb = new StringBuilder();
            string[,] extraProperties = new string[2, 2];
            extraProperties[0, 0] = "disabled";
            extraProperties[0, 1] = "true";
            extraProperties[1, 0] = "onclick";

            sb.Append(BuildNavBase(pageId));

            if (isFirstPage)
            {
                extraProperties[1, 1] = "javascript:PageNavBack();";
                sb.Append(HtmlInput.BuildButton("Page_Back", "ButtonNavigate", backText, null, extraProperties));
            }
            else
            {
                sb.Append(HtmlInput.BuildButton("Page_Back", "ButtonNavigate", backText, "javascript:PageNavBack();"));
            }

            if (isLastPage)
            {
                extraProperties[1, 1] = "javascript:PageNavNext();";
                sb.Append(HtmlInput.BuildButton("Page_Next", "ButtonNavigate", nextText, null, extraProperties));
                sb.Append(HtmlInput.BuildSubmit("Page_Finish", "ButtonNavigate", finishText, "javascript:PageNavFinish();"));
            }
            else
            {
                sb.Append(HtmlInput.BuildSubmit("Page_Next", "ButtonNavigate", nextText, "javascript:PageNavNext();"));
                extraProperties[1, 1] = "javascript:PageNavFinish();";
                sb.Append(HtmlInput.BuildButton("Page_Finish", "ButtonNavigate", finishText, null, extraProperties));
            }

            sb.Append(HtmlInput.BuildButton("Page_Close", "ButtonNavigate", closeText, "javascript:PageNavClose();"));

            return sb.ToString();
        }

        /// <summary>
        /// The hidden fields keep the posted Page_ActionData unchanged; OK is the submit button and
        /// Cancel a plain button.
        /// </summary>
        public static string BuildNavOkCancel(string okText, string cancelText)
        {
            StringBuilder sb = new StringBuilder();

            sb.Append(BuildNavBase());

            sb.Append(HtmlInput.BuildSubmit("Page_OK", "ButtonNavigate", okText, "javascript:PageNavOK();"));
            sb.Append(HtmlInput.BuildButton("Page_Cancel", "ButtonNavigate", cancelText, "javascript:PageNavCancel();"));

            return sb.ToString();
        }

        /// <summary>
        /// Null or empty text falls back to "Cancel". Unlike the OK/cancel and wizard sets, this
        /// Cancel is a submit button.
        /// </summary>
        public static string BuildNavCancel(string cancelText)
        {
            if (cancelText == null || cancelText.Length == 0)
            {
                cancelText = "Cancel";
            }

            StringBuilder sb = new StringBuilder();

            sb.Append(BuildNavBase());

            sb.Append(HtmlInput.BuildSubmit("Page_Cancel", "ButtonNavigate", cancelText, "javascript:PageNavCancel();"));

            return sb.ToString();
        }

        /// <summary>
        /// Writes no hidden action fields, only a submit button whose click calls
        /// PageNavigate('Save', saveElement), with saveElement placed between the quotes as given.
        /// Null or empty text becomes "Save".
        /// </summary>
        public static string BuildNavSave(string saveText, string saveElement)
        {
            if (saveText == null || saveText.Length == 0)
            {
                saveText = "Save";
            }

            StringBuilder sb = new StringBuilder();

            sb.Append(HtmlInput.BuildSubmit("Page_Save", "ButtonNavigate", saveText, "javascript:PageNavigate('Save', '" + saveElement + "');"));

            return sb.ToString();
        }

        /// <summary>
        /// Reorders the arguments into HtmlInput.BuildButton's id, class, text, onclick order and
        /// always gives a plain button.
        /// </summary>
        public static string BuildNavButton(string Id, string buttonText, string onClick, string cssClass)
        {
            return HtmlInput.BuildButton(Id, cssClass, buttonText, onClick);
        }

        /// <summary>
        /// IsSubmit chooses a submit button over a plain one, with the same argument reordering.
        /// </summary>
        public static string BuildNavButton(string Id, string buttonText, string onClick, string cssClass, bool IsSubmit)
        {
            string buildString;

            if (IsSubmit)
            {
                buildString = HtmlInput.BuildSubmit(Id, cssClass, buttonText, onClick);
            }
            else
            {
                buildString = HtmlInput.BuildButton(Id, cssClass, buttonText, onClick);
            }

            return buildString;
        }

        /// <summary>
        /// Null or empty text falls back to "Close"; the button is a submit that calls
        /// PageNavClose().
        /// </summary>
        public static string BuildNavClose(string closeText)
        {
            if (closeText == null || closeText.Length == 0)
            {
                closeText = "Close";
            }

            StringBuilder sb = new StringBuilder();

            sb.Append(BuildNavBase());

            sb.Append(HtmlInput.BuildSubmit("Page_Close", "ButtonNavigate", closeText, "javascript:PageNavClose();"));

            return sb.ToString();
        }

        /// <summary>
        /// Passing an empty string makes the hidden Page_ActionData echo whatever was posted.
        /// </summary>
        public static string BuildNavBase()
        {
            return BuildNavBase("");
        }
        /// <summary>
        /// Reads Page_Action and Page_ActionData from HttpContext.Current.Request.Params, so it
        /// needs a live request, and a missing value becomes empty. Page_Action is echoed as
        /// posted, while a non-empty actionData replaces the posted Page_ActionData. Example: with
        /// a posted "7", actionData "Step2" writes Step2 and actionData "" writes 7.
        /// </summary>
        public static string BuildNavBase(string actionData)
        {
            StringBuilder sb = new StringBuilder();

            string stringTemp;

            stringTemp = HttpContext.Current.Request.Params.Get("Page_Action");

            if (stringTemp == null)
            {
                stringTemp = "";
            }

            sb.Append(HtmlInput.BuildHidden("Page_Action", null, stringTemp));

            stringTemp = HttpContext.Current.Request.Params.Get("Page_ActionData");

            if (stringTemp == null)
            {
                stringTemp = "";
            }

            if (actionData == null || actionData.Length == 0)
            {
                actionData = stringTemp;
            }

            sb.Append(HtmlInput.BuildHidden("Page_ActionData", null, actionData));

            return sb.ToString();
        }
    }
}
