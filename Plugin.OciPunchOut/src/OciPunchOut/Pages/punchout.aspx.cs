/*
 * Renders the OCI hidden form fields for the current session order and then empties the shopping
 * cart. It does nothing unless the session holds a HOOK_URL set at OCI login. It runs the
 * "orderstep1" routine and reads the session order. For every order line it fetches the ERP
 * article once. It then emits one hidden input per configured mapping, named with a 0-based line
 * index, into label_for_inputs. Only the global OciKeyValue list is used here, and
 * Customer-targeted entries yield empty values.
 */
using System;
using System.Globalization;
using System.Web;
using System.Web.UI.WebControls;
using Evvilix.eShop.Web.Base;
using static Evvilix.eShop.Web.Base.Domain;
using Evvilix.eShop.Web.eShop.Pages;
using Evvilix.eShop.Web.Config;
using Evvilix.Fusion.Lib;
using Evvilix.Sys.Lib;
using Evvilix.Sys.Lib.Log;
using Evvilix.Sys.Lib.Messaging;

namespace Plugin.OciPunchOut.Pages;

public class PunchOut : BaseContentPage
{
    /// <summary>
    /// Collects the generated hidden inputs as raw HTML text.
    /// </summary>
    protected Label label_for_inputs;

    protected void Page_Load(object sender, EventArgs e)
    {
        string hookUrl = Session["HOOK_URL"] as string;
        // No hook URL means this is not a punch-out session, so the page renders no fields.
        if (string.IsNullOrEmpty(hookUrl))
        {
            return;
        }

        var erpConfigToUse = OciConfig.Current.OciKeyValue;
        var routineClass = MainClass.PrepareRoutineClass("orderstep1");
        ErrorCodes errorCode = ErrorCodes.NoError;
        string errorMessage = null;
        // A true result means the routine cancelled processing, so no fields are rendered and the
        // cart is kept.
        if (routineClass.ProcessRequest("orderstep1", ref errorCode, ref errorMessage))
        {
            Logging.Log(LogContent.Warning, string.Format("Routine class '{0}' has canceled the processing of page {1}; code {2}, message {3}", routineClass, CurrentPageName, errorCode, errorMessage));
            return;
        }

        ErrorCodes errorCode2 = ErrorCodes.NoError;
        string errorMessage2 = "";
        // Runs the same routine a second time and ignores both its result and its error outputs.
        routineClass.ProcessRequest("orderstep1", ref errorCode2, ref errorMessage2);
        EvvilixOrderDataClass currentDataClass = (EvvilixOrderDataClass)Domain.MainClass.GetDataClass("session", "zpiderorder");
        // Line indexes here start at 0, so the first line yields names such as NEW_ITEM-PRICE[0].
        int currentLine = 0;
        foreach (EvvilixOrderLineDataClass orderLine in (BaseDataClass)currentDataClass.EvvilixOrderLine)
        {
            try
            {
                // The article is looked up once per order line and shared by every mapping for
                // that line; a null table or zero rows is logged per mapping.
                var articleNo = orderLine.bdGetString(2523);
                var article = PuchOutHelpers.FindErpArticle(articleNo);

                foreach (var keyValue in erpConfigToUse)
                {
                    var key = $"{keyValue.Key}[{currentLine}]";
                    string value = string.Empty;
                    switch (keyValue.Value)
                    {
                        // These two reserved values are computed from the line's prices instead of
                        // being read from a column.
                        case "CUSTOMMVA":
                            value = GetCustomMvaForItem(orderLine);
                            break;
                        case "CUSTOMMVAAMOUNT":
                            value = GetCustomMvaAmountForItem(orderLine);
                            break;
                        default:
                            if (keyValue.Target == EvvilixFieldTarget.Static)
                            {
                                value = keyValue.Value;
                                break;
                            }

                            // An empty article number leaves the value empty for every non-static
                            // mapping.
                            if (!string.IsNullOrEmpty(articleNo))
                            {
                                if (article != null && article.Rows.Count > 0)
                                {
                                    var articleLine = article.Rows[0];

                                    try
                                    {
                                        if (keyValue.Target == EvvilixFieldTarget.EvvilixOrderLine)
                                        {
                                            // The mapping's Value is used as a column name on the
                                            // order line; a missing column throws and is logged,
                                            // leaving the value empty.
                                            value = orderLine[keyValue.Value].ToString();
                                        }
                                        else if (keyValue.Target == EvvilixFieldTarget.Article)
                                        {
                                            value = articleLine[keyValue.Value].ToString();
                                        }
                                    }
                                    catch (Exception ex)
                                    {
                                        Logging.LogError(Severity.Severe, ex.Message);
                                    }
                                }
                                else
                                {
                                    Logging.LogError(Severity.Severe, "Fant ingen artikkel med nummer " + articleNo);
                                }
                            }
                            break;
                    }

                    // A MaxLength of 0 disables truncation; with 70, an 85-character name keeps
                    // its first 70 characters, and the trim that follows can shorten it further.
                    if (keyValue.MaxLength > 0 && value.Length > keyValue.MaxLength)
                    {
                        value = value.Substring(0, keyValue.MaxLength);
                    }

                    // Only the value is attribute-encoded; the name comes straight from the
                    // configuration.
                    label_for_inputs.Text += Environment.NewLine + $"<input type='hidden' name='{key}' value='{HttpUtility.HtmlAttributeEncode(value.Trim())}' />";
                }

                // Reached only when the whole line succeeds, so a line that throws leaves the
                // index for the next line to reuse.
                currentLine++;
            }
            catch (Exception ex)
            {
                Logging.LogError(Severity.Severe, ex.Message);
            }
        }

        ShoppingCartLogic lo = new ShoppingCartLogic { MainClass = MainClass };
        // The cart is emptied after the fields are built, whether or not every line succeeded.
        lo.DeleteCart(Evvilix.eShop.Web.Base.CartTypes.ShoppingCart);
    }

    static string GetCustomMvaAmountForItem(EvvilixOrderLineDataClass item)
    {
        // Returns the difference of the two price fields in invariant format, for example 125
        // minus 100 gives "25".
        return (item.bdGetDecimal(2509) - item.bdGetDecimal(2508)).ToString(CultureInfo.InvariantCulture);
    }

    static string GetCustomMvaForItem(EvvilixOrderLineDataClass item)
    {
        // Returns the percentage as a whole number rounded away from zero, for example 112.5 and
        // 100 give 12.5, which becomes "13".
        return ((int)Math.Round(CalculateVat(item.bdGetDecimal(2509), item.bdGetDecimal(2508)), MidpointRounding.AwayFromZero)).ToString(CultureInfo.InvariantCulture);
    }

    internal static decimal CalculateVat(decimal priceIncVat, decimal priceExVat)
    {
        // Guards the division; a zero ex-VAT price yields 0, while negative prices are not checked
        // here.
        if (priceExVat == 0)
        {
            return 0;
        }

        // For example, 125 and 100 give (1.25 - 1) * 100 = 25.
        return (priceIncVat / priceExVat - 1) * 100;
    }
}
