/*
 * Attribute that carries only a settable Name string.
 */
using System;

namespace Evvilix.eShop.Web.Base.Plugins
{
    public class HtxExtensionAttribute : Attribute
    {
        public string Name { get; set; }
    }
}
