/*
 * Renders the punch-out form fields for the shopping cart, or shows the standard button when the
 * cart is empty. It runs only when the session holds a HOOK_URL. The global field mappings are
 * merged with any customer-specific list for the user's ERP id. Then, per cart item, one hidden
 * input is emitted per mapping with a 1-based item index. Values come from computed VAT, static
 * text, actor data, cart columns or ERP article columns, then pass through unit-code
 * normalization, a default fallback and truncation.
 */
using System;
using System.Data;
using System.Globalization;
using System.Linq;
using System.Web;
using System.Web.UI.WebControls;
using Evvilix.eShop.Web.Base;
using static Evvilix.eShop.Web.Base.Domain;
using Evvilix.eShop.Web.Config;
using Evvilix.eShop.Web.eShop.Controls;
using Evvilix.Sys.Lib.Log;

namespace Plugin.OciPunchOut;

public class oci_button : BaseControl
{
    /// <summary>
    /// Receives the generated hidden inputs as raw HTML text.
    /// </summary>
    protected Label label_for_inputs;
    /// <summary>
    /// Made visible only when the cart has items.
    /// </summary>
    protected Label panel_for_submit;
    /// <summary>
    /// Hidden first and shown only when the cart is empty.
    /// </summary>
    protected Label std_button;

    protected void Page_Load(object sender, EventArgs e)
    {
        string hookUrl = Session["HOOK_URL"] as string;
        if (string.IsNullOrEmpty(hookUrl))
        {
            return;
        }

        var erpConfigToUse = OciConfig.Current.OciKeyValue;
        // The ERP user id comes from field 1313, or from field 1319 when that is 0; it keys the
        // customer-specific config.
        int erpUserID = Domain.MainClass.Library.WebUser.bdGetInt(1313);
        if (erpUserID == 0)
        {
            erpUserID = Domain.MainClass.Library.WebUser.bdGetInt(1319);
        }
        int actorId = Domain.MainClass.Library.WebUser.bdGetInt(1312);
        // Global entries whose Key appears in the customer list are dropped and the customer list
        // is appended. For example, global {DESCRIPTION, UNIT} plus customer {UNIT} gives
        // DESCRIPTION followed by the customer's UNIT, so overridden fields move to the end.
        if ((OciConfig.Current.CustomerSpecific != null) && OciConfig.Current.CustomerSpecific.TryGetValue(erpUserID.ToString(), out var customerConfig))
        {
            erpConfigToUse = OciConfig.Current.OciKeyValue
                .Where(x => customerConfig.All(y => y.Key != x.Key))
                .ToList();
            erpConfigToUse.AddRange(customerConfig);
            Logging.LogInfo("Lastet kundespesifik config for {0}", erpUserID);
        }
        else
        {
            Logging.LogInfo("Ingen kundespesifik config for {0}", erpUserID);
        }

        std_button.Visible = false;
        var lo = new ShoppingCartLogic { MainClass = Domain.MainClass };
        var currentDataClass = lo.GetCart(Evvilix.eShop.Web.Base.CartTypes.ShoppingCart);
        // Item indexes start at 1 here, giving names such as NEW_ITEM-PRICE[1].
        int counter = 1;
        if (currentDataClass.Count == 0)
        {
            std_button.Visible = true;
            return;
        }

        label_for_inputs.Visible = true;
        panel_for_submit.Visible = true;
        foreach (ShoppingCartDataClass item in currentDataClass)
        {
            try
            {
                var articleNo = item.bdGetString(1117);
                // Fetched once per cart item and shared by all mappings for that item.
                var article = PuchOutHelpers.FindErpArticle(articleNo);

                foreach (var keyValue in erpConfigToUse)
                {
                    var key = $"{keyValue.Key}[{counter}]";
                    string value = string.Empty;
                    switch (keyValue.Value)
                    {
                        case "CUSTOMMVA":
                            value = GetCustomMvaForItem(item);
                            break;
                        case "CUSTOMMVAAMOUNT":
                            value = GetCustomMvaAmountForItem(item);
                            break;
                        default:
                            if (keyValue.Target == EvvilixFieldTarget.Static)
                            {
                                value = keyValue.Value;
                                break;
                            }

                            // Customer values come from the actor data of this user and actor; a
                            // failure is logged and leaves the value empty.
                            if (keyValue.Target == EvvilixFieldTarget.Customer)
                            {
                                try
                                {
                                    value = Evvilix.eShop.Web.Config.ErpServerCommon.GetActorValue(keyValue.Value, erpUserID, actorId)?.ToString();
                                }
                                catch (Exception ex)
                                {
                                    Logging.LogError(Severity.Severe, ex.Message);
                                }

                                break;
                            }


                            // An empty article number leaves non-static, non-customer values
                            // empty.
                            if (!string.IsNullOrEmpty(articleNo))
                            {
                                if (article != null && article.Rows.Count > 0)
                                {
                                    var articleLine = article.Rows[0];

                                    try
                                    {
                                        if (keyValue.Target == EvvilixFieldTarget.EvvilixOrderLine)
                                        {
                                            // The mapping's Value is used as a cart-item column
                                            // name; a null cell gives a null value, which the
                                            // later steps tolerate.
                                            value = item[keyValue.Value]?.ToString();
                                        }
                                        else if (keyValue.Target == EvvilixFieldTarget.Article && article.Columns.Contains(keyValue.Value))
                                        {
                                            value = articleLine[keyValue.Value]?.ToString();
                                        }
                                        else
                                        {
                                            Logging.LogError(Severity.Severe, "Unable to get value for {0}", keyValue.Value);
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

                    // The unit is trimmed of spaces, commas and periods, upper-cased and mapped to
                    // a unit code. For example "stk." becomes "STK" and then "EA", "Meter" becomes
                    // "MTR", and unmapped units pass through upper-cased.
                    if (String.Equals(keyValue.Key, "NEW_ITEM-UNIT", StringComparison.OrdinalIgnoreCase))
                    {
                        value = value?.Trim(' ', ',', '.').ToUpperInvariant();
                        switch (value)
                        {
                            case "PIECE": value = "PCE"; break;
                            case "M": case "METER": value = "MTR"; break;
                            case "PAR": value = "PR"; break;
                            case "RULL": value = "RL"; break;
                            case "STK": value = "EA"; break;
                            case "SETT": value = "SET"; break;
                            case "PALL": value = "PAL"; break;
                            case "T": case "TIME": case "TIMER": value = "H"; break;
                            case "PAKK": case "PAKKE": case "PAK": value = "PK"; break;
                            case "LITER": value = "L"; break;
                        }

                        // An empty or null unit becomes "EA", so DefaultValue never applies to
                        // this field.
                        if (string.IsNullOrEmpty(value))
                        {
                            value = "EA";
                        }
                    }

                    // The default replaces only values that are null, empty or whitespace.
                    if (string.IsNullOrWhiteSpace(value) && !string.IsNullOrEmpty(keyValue.DefaultValue))
                    {
                        value = keyValue.DefaultValue;
                    }

                    // A MaxLength of 0 disables truncation, and a null value is left as is.
                    if (keyValue.MaxLength > 0 && value?.Length > keyValue.MaxLength)
                    {
                        value = value?.Substring(0, keyValue.MaxLength);
                    }

                    // Single quotes are stripped from the article number so it cannot end the
                    // data-art attribute; the value is attribute-encoded.
                    label_for_inputs.Text += Environment.NewLine + $"<input type='hidden' data-art='{articleNo.Replace("'", "")}' name='{key}' value='{HttpUtility.HtmlAttributeEncode(value?.Trim())}' />";
                }
            }
            catch (Exception ex)
            {
                Logging.LogError(Severity.Severe, ex.Message);
            }

            // Incremented outside the try, so an item that throws still uses up its index.
            counter++;
        }
    }

    internal static decimal CalculateVat(decimal priceIncVat, decimal priceExVat)
    {
        // Yields 0 unless both prices are positive, for example 125 and 100 give 25, while 0 and
        // 100 give 0.
        if (priceIncVat > 0 && priceExVat > 0)
        {
            return (priceIncVat / priceExVat - 1) * 100;
        }

        return 0;
    }

    static string GetCustomMvaAmountForItem(ShoppingCartDataClass item)
    {
        // Returns the difference of fields 1110 and 1111 in invariant format, for example 250
        // minus 200 gives "50".
        return (item.bdGetDecimal(1110) - item.bdGetDecimal(1111)).ToString(CultureInfo.InvariantCulture);
    }

    static string GetCustomMvaForItem(ShoppingCartDataClass item)
    {
        // Returns the percentage as a whole number rounded away from zero, for example 12.5
        // becomes "13".
        return ((int)Math.Round(CalculateVat(item.bdGetDecimal(1110), item.bdGetDecimal(1111)), MidpointRounding.AwayFromZero)).ToString(CultureInfo.InvariantCulture);
    }
}
