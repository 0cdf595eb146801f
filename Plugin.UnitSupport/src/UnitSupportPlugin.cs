/*
 * Plugs unit support into the shop. Template properties resolve to the two user controls, to a
 * page-scoped units data class built from the current article's UnitInfo, or to a GUID derived
 * from the article number. The plugin also publishes its script and a route to the backend page,
 * and a separate listener rewrites each positive line unit number before an order is saved.
 */
using System;
using System.Web;
using System.Web.Routing;
using Evvilix.eShop.Web.Base;
using Evvilix.Sys.Lib.Convert;
using Evvilix.eShop.Web.Config;
using System.Globalization;
using Evvilix.eShop.Lib;
using System.Security.Cryptography;
using Evvilix.eShop.Web.Base.Plugins;
using Evvilix.eShop.Web.Base.Plugins.Events;

namespace Plugin.UnitSupport
{
    public class UnitSupportPlugin : EvvilixPlugin
    {
        /// <summary>
        /// Lowercases the alias and looks it up under a prefixed page attribute; when that
        /// attribute is set, its value replaces the alias before the fetch. An empty alias yields
        /// null.
        /// </summary>
        private BaseDataClass GetDataClass(string strScope, string alias)
        {
            if (!string.IsNullOrEmpty(alias))
            {
                alias = alias.ToLower();
                string key = "_$subst$_" + alias;

                string subst = Domain.MainClass.GetAttribute<string>("page", key);
                if (!string.IsNullOrEmpty(subst))
                {
                    alias = subst;
                }

                return Domain.MainClass.GetDataClass(strScope, alias);
            }

            return null;
        }
        public override T GetProperty<T>(string name)
        {
            // Names are matched regardless of case, and unknown names fall through to the base
            // plugin.
            string lowerName = name.ToLower();
            switch (lowerName)
            {
                case "unitselection":
                case "select":
                case "selection":
                    return MapPath("~/UnitSelection.ascx").Convert<T>();
                case "updateamount":
                case "amount":
                    return MapPath("~/UpdateAmount.ascx").Convert<T>();
                case "units":
                    // Registers or removes the page-scoped units data class as a side effect and
                    // returns its name either way. A units list from an earlier article therefore
                    // never lingers, and empty text never reaches the XmlDataClass constructor,
                    // which rejects it.
                    var dataClass = GetDataClass("page", "article");
                    var str = dataClass?["UnitInfo"]?.Convert<string>();
                    if (!string.IsNullOrEmpty(str)) {
                        var xmlDataClass = new XmlDataClass(str);
                        Domain.MainClass.SetDataClass("page", "units", xmlDataClass);
                    } else {
                        Domain.MainClass.RemoveDataClass("page", "units");
                    }
                    return "units".Convert<T>();
                case "guid":
                    var reference = GetDataClass("page", "article");
                    string src = reference?.bdGetString((int)ArticleFields.Number);
                    // Without an article data class, the default value is returned instead of a
                    // GUID.
                    if (reference is null)
                    {
                        return default(T);
                    }
                    return ToGuid(src).Convert<T>();
                default:
                    return base.GetProperty<T>(name);
            }
        }

        public override string[] GetScriptParts()
        {
            return new [] { MapPath("~/UnitSupport.js") };
        }

        public override void RegisterRoutes(RouteCollection routes)
        {
            routes.MapPageRoute("unitsupport-backend", "UnitSupport", MapPath("~/UnitSupport.aspx"));
        }

        /// <summary>
        /// Hashes the UTF-8 bytes with SHA-1 and keeps the first 16 of the 20 digest bytes, so the
        /// same string always maps to the same GUID.
        /// </summary>
        public static Guid ToGuid(string src)
        {
            byte[] stringbytes = System.Text.Encoding.UTF8.GetBytes(src);
            byte[] hashedBytes = new SHA1CryptoServiceProvider().ComputeHash(stringbytes);
            Array.Resize(ref hashedBytes, 16);
            return new Guid(hashedBytes);
        }

    }

public class UnitSupportOnBeforePlaceOrder : IEventListener<PlaceOrderBeforeSaveEvent>
{
    public int Priority => 0;

    public void Handle(PlaceOrderBeforeSaveEvent evvilixEvent)
    {
        var before = (EvvilixOrderDataClass) evvilixEvent.EvvilixOrder;
        foreach (EvvilixOrderLineDataClass line in before.EvvilixOrderLine)
        {
            int unitTypeNo = line.bdGetInt((int)EvvilixOrderLineFields.UnitNo);
            if (unitTypeNo > 0)
            {
                // Each line is put into edit mode, posted and saved on its own. Lines with a unit
                // number of zero or less are left untouched.
                line.bdEditRecord();
                line.bdPostValue("UnitNo", unitTypeNo.ToString(CultureInfo.InvariantCulture));
                line.bdSaveRecord();
            }
        }
    }
}
}
