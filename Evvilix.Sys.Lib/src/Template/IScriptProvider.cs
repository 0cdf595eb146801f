/*
 * The contract that template processing calls for include tags, entities, tags, closing tags and
 * functions. Each call returns a ProviderRetval that tells processing how to go on, and
 * NotifyEndInclude reports the end of an include together with its parent script.
 */
using System.Collections;
using System.Collections.Generic;

namespace Evvilix.Sys.Lib.Template
{
    public interface IScriptProvider
    {
        ProviderRetval GetIncludeScript(IncludeTagItem item, IDictionary hAttributes, ScriptRunContext runContext, IDictionary props);
        ProviderRetval ProcessEntity(EntityItem item, ScriptRunContext runContext);
        ProviderRetval ProcessTag(TagItem item, IDictionary attributes, ScriptRunContext runContext);
        ProviderRetval ProcessClosingTag(ClosingTagItem item, IDictionary hAttributes, ScriptRunContext runContext);
        ProviderRetval ProcessFunction(FunctionItem item, ArrayList arrParams, ScriptRunContext runContext);
        void NotifyEndInclude(IncludeTagItem includeItem, ScriptRunContext runContext, ParsedScript parentScript);
    }
}
