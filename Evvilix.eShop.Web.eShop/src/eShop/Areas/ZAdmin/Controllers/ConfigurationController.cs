/*
 * Lets administrators edit the shared settings held in Domain.Configuration: general options,
 * product groups, their sort order, and an import of product groups over the message client. Each
 * action changes the configuration objects it reads from Domain.Configuration and then calls
 * SaveConfiguration, which passes false. Commit passes true instead and returns to the referring
 * page. The product-group actions carry PreviewFeature, so they redirect to the dashboard for
 * users without preview features.
 */
using Evvilix.eShop.Lib;
using Evvilix.eShop.Lib.Configuration;
using Evvilix.eShop.Web.Base;
using static Evvilix.eShop.Web.Base.Domain;
using Evvilix.Sys.Lib.Messaging;
using System.Web.Mvc;
using Evvilix.eShop.Lib.Common;


namespace Evvilix.eShop.Web.eShop.Areas.ZAdmin.Controllers
{
    [RouteArea("ZAdmin", AreaPrefix = "z-admin")]
    [RoutePrefix("Configuration")]
    public class ConfigurationController : AdminController
    {
        [Route("Commit")]
        public ActionResult CommitChanges()
        {
            MainClass.Library.eShopSession.SaveAdministratorConfiguration(true);

            // Without a Referer header the user is sent to the dashboard rather than to an empty
            // address.
            return string.IsNullOrEmpty(Request.UrlReferrer?.ToString())
                ? RedirectToAction("Index", "Dashboard")
                : Redirect(Request.UrlReferrer?.ToString());
        }

        [HttpGet]
        [Route("General")]
        public ActionResult General() => View(Domain.Configuration.GeneralConfiguration);

        /// <summary>
        /// Turning off request validation lets fields such as HtmlPart and MailUserPasswordTemplate
        /// carry markup.
        /// </summary>
        [HttpPost]
        [Route("General")]
        [ValidateInput(false)]
        public ActionResult General(GeneralConfiguration update)
        {
            // The posted values are copied field by field onto the object returned here, and that
            // object is what gets saved and shown.
            var config = Domain.Configuration.GeneralConfiguration;

            if (!ModelState.IsValid)
                return View(config);

            // UseHttps changes only over a secure request or when it is already on, so plain HTTP
            // can turn it off but never on.
            if (Request.IsSecureConnection || config.UseHttps)
                config.UseHttps = update.UseHttps;
            config.LoginMode = update.LoginMode;

            config.CreateCustomerYesNo = update.CreateCustomerYesNo;
            config.DirectOrder = update.DirectOrder;

            config.UseGuestWebUserCache = update.UseGuestWebUserCache;

            config.SupportUnitAmount = update.SupportUnitAmount;

            config.DefaultDeliveryDays = update.DefaultDeliveryDays;
            config.SkipDeliveryOnWeekends = update.SkipDeliveryOnWeekends;

            config.AdminEmail = update.AdminEmail;
            config.SenderEmail = update.SenderEmail;
            config.SenderName = update.SenderName;

            config.HtmlPart = update.HtmlPart;
            config.OrderCopy = update.OrderCopy;
            config.OrderCopyEmail = update.OrderCopyEmail;

            config.MailUserPasswordTemplate = update.MailUserPasswordTemplate;

            if (ModelState.IsValid)
            {
                SaveConfiguration();
            }

            return View(Domain.Configuration.GeneralConfiguration);
        }

        [PreviewFeature]
        [Route("ProductGroups/{id:int?}")]
        [HttpGet]
        public ActionResult ProductGroups(int? id)
        {
            // ViewData "item" carries the group selected by id for the edit form.
            if (id != null)
                ViewData["item"] = Domain.Configuration.ProductGroup.ProductGroupItem(id.Value);

            return View(Domain.Configuration.ProductGroup);
        }

        [PreviewFeature]
        [Route("ProductGroups/{id:int}")]
        [HttpPost]
        [ValidateInput(false)]
        public ActionResult UpdateProductGroup(int id, ProductGroupItem update)
        {
            var item = Domain.Configuration.ProductGroup.ProductGroupItem(id);
            // An unknown id changes nothing, but the configuration is still saved and the list is
            // shown again.
            if (item != null)
            {
                item.Enabled = update.Enabled;
                item.Memo = update.Memo;
                item.Title = update.Title;
            }

            SaveConfiguration();

            ViewData["item"] = item;

            // Clearing ModelState makes the form show the saved item's values instead of the
            // posted ones.
            ModelState.Clear();
            return View("ProductGroups", Domain.Configuration.ProductGroup);
        }


        [PreviewFeature]
        [Route("ProductGroups")]
        [HttpPost]
        public ActionResult ProductGroupsUpdateSortOrder()
        {
            // The same form posts both sort orders and the import button; a field "import" equal
            // to "import" switches to the import.
            if (Request.Form["import"] == "import")
            {
                return ProductGroupsImportExisting();
            }

            // Fields named "sort__<id>" carry new positions. For example, "sort__12" = "3" sets
            // group 12's SortOrder to 3. Non-numeric suffixes, unknown ids and non-integer values
            // are skipped.
            var prefix = "sort__";
            foreach (var key in Request.Form.Keys)
            {
                if (key.ToString().StartsWith(prefix) && int.TryParse(key.ToString().Substring(prefix.Length), out var id))
                {
                    var group = Domain.Configuration.ProductGroup.ProductGroupItem(id);
                    if (group != null)
                    {
                        if (int.TryParse(Request.Form[key.ToString()], out var val))
                        {
                            group.SortOrder = val;
                        }

                    }
                }
            }

            SaveConfiguration();

            return View("ProductGroups", Domain.Configuration.ProductGroup);
        }


        private ActionResult ProductGroupsImportExisting()
        {
            // Sends the client type and the current groups to "eShop.Product" and waits up to
            // 25000 ms for GetProductGroups to answer.
            var msg = Domain.eShopClient.CreateRequestMessage("eShop.Product", "GetProductGroups");
            msg.Body["ErpSystem"] = Domain.Configuration.GeneralConfiguration.ClientType;
            msg.Body["ProductGroup"] = Domain.Configuration.ProductGroup;

            var response = Domain.eShopClient.SendRequestMessage(msg, 25000);
            // A null reply or a nonzero error code leaves the configuration unchanged and unsaved.
            if (response != null && response.Head.ErrorCode == 0)
            {
                Domain.Configuration.ProductGroup = response.Body["ProductGroup"] as ProductGroup;
                SaveConfiguration();
            }

            return View("ProductGroups", Domain.Configuration.ProductGroup);
        }


        /// <summary>
        /// Shared save for the edit actions; it passes false, while CommitChanges passes true.
        /// </summary>
        private static void SaveConfiguration()
        {
            MainClass.Library.eShopSession.SaveAdministratorConfiguration(false);
        }
    }
}
