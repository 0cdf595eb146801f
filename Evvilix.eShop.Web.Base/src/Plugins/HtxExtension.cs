/*
 * Base for template extensions run with a ScriptRunContext. Unless overridden, Execute and
 * GetEntity report ProviderNotFound and ExecuteClose does nothing; IsClosingFunction is a plain
 * settable flag.
 */
using Evvilix.Sys.Lib.Template;
using System.Collections;

namespace Evvilix.eShop.Web.Base.Plugins
{
    public abstract class HtxExtension
    {
        public virtual bool IsClosingFunction { get; set; }

        public virtual ProviderRetval Execute( IDictionary attributes, ScriptRunContext context )
        {
            return ProviderRetval.ProviderNotFound;
        }

        public virtual void ExecuteClose( string content, ClosingTagItem item, ScriptRunContext runContext )
        {
        }

        public virtual ProviderRetval GetEntity( EntityItem item, ScriptRunContext runContext )
        {
            return ProviderRetval.ProviderNotFound;
        }

    }
}
