/*
 * Exports, through MEF, a server that maps component and routine names to the data and routine
 * classes that serve them, and leaves any name it does not recognise to BaseServer.
 * NameToComponentId turns component names into ComponentID values. GetDataComponent builds a new
 * data class for each listed id, bound to this server. GetRoutineNameForPage sends page names to
 * one of two routine names, which IsSupportedRoutine accepts and GetRoutineComponent turns into an
 * OrderRoutineClass or a ProfileRoutineClass. LoadRoutineClasses prepares those same two routines
 * in the library's routine list.
 */
using Evvilix.eShop.Web.Base;

namespace Evvilix.eShop.Web.Config
{
    using System;
    using System.Collections;
    using System.Collections.Generic;

    using ICollection = System.Collections.ICollection;

    using System.ComponentModel.Composition;
    using Evvilix.eShop.Web.Base;

    /// <summary>
    /// Exporting under contract name "ConfigServer" with type BaseServer lets a MEF composition
    /// container discover this class and create it as a BaseServer.
    /// </summary>
    [Export("ConfigServer", typeof(BaseServer))]
    public class ConfigServer : BaseServer
    {
        /// <summary>
        /// The constructor sets this to an empty string, and the private setter means only this
        /// class can change it.
        /// </summary>
        public string Server { get; private set; }

        /// <summary>
        /// Override @ToString().
        /// </summary>
        /// <returns>Name of class</returns>        
        public override string ToString()
        {
            // This is the same text as the export contract name above.
            return "ConfigServer";
        }

        public ConfigServer()
        {
            Server = string.Empty;
        }

        public override BaseDataClass GetDataComponent(ComponentID compId)
        {
            // Each listed id yields a new data class built with this server and the same id, so
            // repeated calls never share an instance; any other id goes to BaseServer's
            // implementation.
            return compId switch
            {
                ComponentID.MenuComponent => new MenuDataClass(this, compId),
                ComponentID.SupportComponent => new SupportDataClass(this, compId),
                ComponentID.AttributesComponent => new AttributesDataClass(this, compId),
                ComponentID.ShoppingCartComponent => new ShoppingCartDataClass(this, compId),
                ComponentID.QuickOrderComponent => new QuickOrderDataClass(this, compId),
                ComponentID.ProductGroupComponent => new ProductGroupDataClass(this, compId),
                ComponentID.WebUserComponent => new WebUserDataClass(this, compId),
                ComponentID.EvvilixOrderComponent => new EvvilixOrderDataClass(this, compId),
                ComponentID.EvvilixOrderLineComponent => new EvvilixOrderLineDataClass(this, compId),
                ComponentID.DocumentComponent => new DocumentDataClass(this, compId),
                ComponentID.FreightComponent => new FreightDataClass(this, compId),
                ComponentID.CultureComponent => new CultureDataClass(this, compId),
                ComponentID.SearchComponent => new SearchDataClass(this, compId),
                ComponentID.ShowElementComponent => new ShowElementDataClass(this, compId),
                ComponentID.ImageComponent => new ImageDataClass(this, compId),
                _ => base.GetDataComponent(compId),
            };
        } // End of GetDataComponent.


        /// <summary>
        /// Overide Base IsSupportedComponent method.
        /// </summary>
        /// <param name="componentName">Name of component.</param>
        /// <returns>True if supported, otherwise false.</returns>
        public override bool IsSupportedComponent(string componentName)
        {            
            // The match is exact and case-sensitive, so "Menu" is not accepted here and goes to
            // the base check, as does any unlisted name.
            switch (componentName)
            {
                case "webuser":
                case "maingroup":
                case "support":
                case "document":
                case "menu":
                case "creditcard":
                case "shoppingcart":
                case "quickorder":
                case "search":
                case "attributes":
                case "freight":
                case "culture":
                case "showelement":
                case "zpiderorder":
                case "zpiderorderline":
                case "image":
                    return true;
                default:
                    return base.IsSupportedComponent(componentName);
            }
        } // End of IsSupportedComponent.


        /// <summary>
        /// Overide Base IsSupportedRoutine method.
        /// </summary>
        /// <param name="routine">Name of routine.</param>
        /// <returns>True if supported, otherwise false.</returns>
        public override bool IsSupportedRoutine(string routine)
        {
            // Unlike the component check, routine names are compared ordinally and without regard
            // to case, so "ZpiderOrder" is accepted; these are the two names GetRoutineNameForPage
            // returns.
            if (string.Equals(routine, "zpiderorder", StringComparison.OrdinalIgnoreCase)
                ||
                string.Equals(routine, "zpiderprofile", StringComparison.OrdinalIgnoreCase))
            {
                return true;
            }

            return base.IsSupportedRoutine(routine); // Check for implementations in Base class.            
        } // End of IsSupportedRoutine.


        /// <summary>
        /// Overide Base GetRoutineComponent method.
        /// </summary>
        /// <param name="routineName">Name of routine.</param>
        /// <returns>Routine class for the routine.</returns>
        public override BaseRoutineClass GetRoutineComponent(string routineName)
        {
            // These checks ignore case in the same way as IsSupportedRoutine, so either accepted
            // spelling resolves here, and each call builds a new routine object bound to this
            // server.
            if (string.Equals(routineName, "zpiderorder", StringComparison.OrdinalIgnoreCase))
            {
                return new OrderRoutineClass(this);
            }

            if (string.Equals(routineName, "zpiderprofile", StringComparison.OrdinalIgnoreCase))
            {
                return new ProfileRoutineClass(this);
            }

            return base.GetRoutineComponent(routineName);
        } // End of GetRoutineComponent.


        /// <summary>
        /// Convert component name to id.
        /// </summary>
        /// <param name="name">Component name</param>
        /// <returns>Component id.</returns>
        protected override ComponentID NameToComponentId(string name)
        {
            // Case-sensitive, like IsSupportedComponent. The "zpiderorder" names map to the
            // EvvilixOrder ids, so the page-facing names and the enum names differ on purpose and
            // must not be aligned by renaming one side.
            return name switch
            {
                "support" => ComponentID.SupportComponent,
                "maingroup" => ComponentID.ProductGroupComponent,
                "menu" => ComponentID.MenuComponent,
                "attributes" => ComponentID.AttributesComponent,
                "shoppingcart" => ComponentID.ShoppingCartComponent,
                "quickorder" => ComponentID.QuickOrderComponent,
                "webuser" => ComponentID.WebUserComponent,
                "zpiderorder" => ComponentID.EvvilixOrderComponent,
                "zpiderorderline" => ComponentID.EvvilixOrderLineComponent,
                "document" => ComponentID.DocumentComponent,
                "freight" => ComponentID.FreightComponent,
                "culture" => ComponentID.CultureComponent,
                "search" => ComponentID.SearchComponent,
                "showelement" => ComponentID.ShowElementComponent,
                "image" => ComponentID.ImageComponent,
                _ => base.NameToComponentId(name),
            };
        } // End of NameToComponentId.


        /// <summary>
        /// Overide Base LoadRoutineClasess method.
        /// </summary>
        public override void LoadRoutineClasses()
        {			
            // Because the library's routine list is checked first, a routine that is already
            // listed is not prepared again when this method runs more than once.
            if (!MainClass.Library.RoutineClassList.ContainsKey("zpiderorder"))
            {
                MainClass.PrepareRoutineClass("zpiderorder");
            }

            if (!MainClass.Library.RoutineClassList.ContainsKey("zpiderprofile"))
            {
                MainClass.PrepareRoutineClass("zpiderprofile");
            }
        } // End LoadRoutineClasses.


        public override string GetRoutineNameForPage(string page)
        {
            // Returning here keeps ToLower below from being called on a null page.
            if (page == null)
            {
                return null;
            }

            // Pages are lowercased before matching, so "OrderStep1" and "orderstep1" both give
            // "zpiderorder"; the parameterless ToLower applies the current culture's casing rules.
            switch (page.ToLower())
            {
                case "addtocart":
                case "attestcart":
                case "attestlist":
                case "bonusproducts":
                case "erporderhistory":
                case "erporderstatus":
                case "listorders":
                case "orderhistory":
                case "orderstatus":
                case "orderstep1":
                case "orderstep1a":
                case "orderstep1b":
                case "orderstep1c":
                case "orderstep2":
                case "orderstep2a":
                case "orderstep2b":
                case "orderstep3":
                case "purchasecart":
                case "purchaselist":
                case "quickorder":
                case "saveaspurchase":
                case "shoppingcart":
                case "shoppingcartdetails":
                case "updatebonusproducts":
                case "updatequickorder":
                case "zpiderorder":
                    // The cart, order step, order status and history, purchase list and quick
                    // order pages all go to the order routine.
                    return "zpiderorder";

                case "companyprofile":
                case "contactprofile":
                case "loginprofile":
                case "removecontactprofile":
                case "updatecompanyprofile":
                case "updatecontactprofile":
                case "updatenewcontactprofile":
                case "updatenewuser":
                case "updateuserprofile":
                case "userprofile":
                    // The company, contact, login and user profile pages, and the pages that
                    // update them, go to the profile routine.
                    return "zpiderprofile";

                default:
                    // Any other page is left to the base mapping.
                    return base.GetRoutineNameForPage(page);
            }
        } // End of GetRoutineNameForPage.
    }
}
