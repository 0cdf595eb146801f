/*
 * Implements the script provider for the template engine. The parser passes it entities, tags,
 * closing tags and include tags. It answers by setting runContext.Result, by appending to
 * runContext.OutputBuilder, or through the ProviderRetval it returns (Ok, SkipAll or
 * SkipToClosing). Built-in names are dispatched by switch, and unknown names fall back to
 * HtxExtension objects resolved as "function-" plus the lower-cased name. Paired tags share state
 * through run-context values written by the opening handler and read by the closing one, such as
 * "<tag index>_alias_", "<alias>_index_", the "set-tag-*" and "meta-tag-*" keys, or the
 * OutputBuilder offset "custom-function-start" that lets a closing tag cut out its body's output.
 * Data classes are created, stored and found through MainClass under aliases that the subst tag
 * can redirect, and public static helpers render lists, links, image and document URLs, file
 * contents and control include markers.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using System.Text;
using System.Web;

using Evvilix.Sys.Lib.Convert;
using Evvilix.Sys.Lib.Collection;
using Evvilix.Sys.Lib.Cryptography;
using Evvilix.Sys.Lib.Log;
using Evvilix.Sys.Lib.Template;
using Evvilix.Sys.Lib.Utils;
using Evvilix.Sys.Lib.Xml;
using Evvilix.eShop.Lib.Configuration;
using Evvilix.eShop.Web.Base.Extensions;
using Evvilix.eShop.Web.Base.Plugins;
using Evvilix.eShop.Web.Base.Plugins.Providers;
using Evvilix.eShop.Web.Base.Services;

using HtxDataClass = Evvilix.eShop.Web.Base.BaseDataClass;

namespace Evvilix.eShop.Web.Base
{
	/// <summary>
	/// Minimal implementation for a <see cref="IScriptProvider"/>.
	/// </summary>
	public class EvvilixScriptProvider : IScriptProvider
	{
		/// <summary>
		/// Marker pair that wraps a control path in an HTML comment; GetControlIncludeScript emits
		/// prefix + path + optional query string + suffix, e.g.
		/// "&lt;!--asp.control[~/Plugins/Search.ascx?q=a]--&gt;".
		/// </summary>
		public const string AspControlPrefix = "<!--asp.control[";
		public const string AspControlSuffix = "]-->";

		/// <summary>
		/// Set once by the constructor; the instance handlers use it for data classes, attributes
		/// and templates, while the static helpers go through Domain.MainClass instead.
		/// </summary>
		public Main MainClass { get; private set; }

		/// <summary>
		/// Creates a new instance of this class with a reference to the main Evvilix object.
		/// </summary>
		/// <param name="mainClass">The main Evvilix object.</param>
		public EvvilixScriptProvider(Main mainClass)
		{
			MainClass = mainClass;
		}

		/// <summary>
		/// Processes a <see cref="EntityItem"/> script item.
		/// </summary>
		/// <param name="runContext">Current script run context.</param>
		/// <param name="item">Current <see cref="EntityItem"/> to process.</param>
		/// <returns>A <see cref="ProviderRetval"/> with the return value of processing this script entity.</returns>
		/// <exception cref="ScriptParserException">Thrown when there was a parameter error processing the entity, such as a missing or incorrect parameter.</exception>
		public ProviderRetval ProcessEntity(EntityItem item, ScriptRunContext runContext)
		{
			// Names are matched case-sensitively, and built-in names win over extensions, so an
			// extension registered as "function-text" is never reached by the "text" entity; a
			// name such as "Text" falls to the default branch.
			switch (item.Name)
			{
				case "valueof": return _EntityValueof(item, runContext);
				case "value": return _EntityValue(item, runContext);
				case "get": return _EntityGet(item, runContext);
				case "iteration": return _EntityIteration(item, runContext);
				case "text": return _EntityText(item, runContext);
				case "styletext": return _EntityStyleText(item, runContext);
				case "image": return _EntityImage(item, runContext);
				case "index": return _EntityIndex(item, runContext);
				case "exist": return _EntityExist(item, runContext);
				case "error": return _EntityError(item, runContext);
				case "errorof": return _EntityErrorof(item, runContext);
				case "script": return _EntityScript(item, runContext);
				case "config": return _EntityConfig(item, runContext);
				case "plugin": return _EntityPlugin(item, runContext);
				default:
					try
					{
						// An extension that an open custom tag stored in the run context (see
						// ExecuteCustomTag) is preferred over a freshly resolved one, so an entity
						// used inside a custom tag's body reaches the same instance as the tag.
						HtxExtension function =
							runContext.GetValue("function-" + item.Name.ToLower()) as HtxExtension
							?? Domain.Resolve<HtxExtension>("function-" + item.Name.ToLower());
						if (function != null)
							return function.GetEntity(item, runContext);
					}
					catch (Exception exception)
					{
						runContext.Result = CreateEvvilixHtmlWarning(exception.Message);
					}

					// When no extension handled the entity, the result becomes the placeholder
					// "?$z:<name>[...]?" so the unresolved entity stays visible in the output.
					runContext.Result = "?$z:" + item.Name + "[...]?";
					return ProviderRetval.Ok;
			}
		}

		/// <summary>
		/// Processes a <see cref="TagItem"/> script item.
		/// </summary>
		/// <param name="runContext">Current script run context.</param>
		/// <param name="item">Current <see cref="TagItem"/> to process.</param>
		/// <param name="attributes">Attributes and their values.</param>
		/// <returns>A <see cref="ProviderRetval"/> with the return value of processing this script.</returns>
		/// <exception cref="ScriptParserException">Thrown when there was a parameter error processing the entity, such as a missing or incorrect parameter.</exception>
		public ProviderRetval ProcessTag(TagItem item, IDictionary attributes, ScriptRunContext runContext)
		{
			// Both "esc" and "escape" go to _TagEscape. Any name not listed, including one that
			// differs only in case, falls through to ExecuteCustomTag.
			switch (item.Name)
			{
				case "webattributes": return _TagWebattributes(attributes, runContext);
				case "prepare": return _TagPrepare(attributes);
				case "unprepare": return _TagUnprepare(attributes);
				case "foreach": return _TagForeach(attributes, runContext);
				case "set": return _TagSet(attributes, runContext);
				case "esc":
				case "escape": return _TagEscape(attributes, runContext);
				case "text": return _TagText(attributes, runContext);
				case "document": return _TagDocument(attributes, runContext);
				case "meta": return _TagMeta(attributes, runContext);
				case "img": return _TagImg(attributes, runContext);
				case "subst": return _TagSubst(attributes);
				case "unsubst": return _TagUnsubst(attributes);
				case "unset": return _TagUnset(attributes);
				case "refresh": return _TagRefresh(attributes);
				case "loop": return _TagLoop(attributes, runContext);
				case "selectlist": return _TagOptionList(attributes, runContext);
				case "insert": return _TagInsert(attributes, runContext);
				case "write": return _TagWrite(attributes, runContext);
				case "ve": return _TagVe(attributes, runContext);
				case "redirect": return _TagRedirect(attributes, runContext);
				case "httpstatus": return _TagHttpStatus(attributes, runContext);
				case "url": return _TagUrl(attributes, runContext);
			}
			return ExecuteCustomTag(item, attributes, runContext);
		}

		/// <summary>
		/// Resolves the extension "function-" plus the lower-cased tag name and runs it. Returns
		/// SkipAll when none is registered. An exception from resolving or from Execute passes
		/// through the inner finally to the outer catch, which puts an administrator warning into
		/// the result and also returns SkipAll.
		/// </summary>
		private static ProviderRetval ExecuteCustomTag(TagItem item, IDictionary attributes, ScriptRunContext runContext)
		{
			try
			{
				HtxExtension function = Domain.Resolve<HtxExtension>("function-" + item.Name.ToLower());
				if (function != null)
				{
					try
					{
						// The output length before the tag runs is the start offset that
						// ExecuteCustomClosingTag later uses to cut the body's output back out of
						// OutputBuilder.
						runContext.SetValue("custom-function-start", runContext.OutputBuilder.Length);
						return function.Execute(attributes, runContext);
					}
					finally
					{
						// This is in finally, so a closing-capable instance is stored even when
						// Execute throws. There is one slot per tag name and a single
						// "custom-function-start" offset, so nested custom tags overwrite each
						// other's entries.
						if (function.IsClosingFunction)
						{
							// Lets remember this so the tags' closing method can have use of it AND we can make sure these are used correcly.
							runContext.SetValue("function-" + item.Name.ToLower(), function);
						}
					}
				}
			}
			catch (Exception exception)
			{
				runContext.Result = CreateEvvilixHtmlWarning(exception.Message);
			}
			return ProviderRetval.SkipAll;
		}

		/// <summary>
		/// Processes a closing <see cref="ClosingTagItem"/> script item.
		/// </summary>
		/// <param name="runContext">Current script run context.</param>
		/// <param name="item">Current <see cref="ClosingTagItem"/> to process.</param>
		/// <param name="hAttributes">Attributes and their values.</param>
		/// <returns>A <see cref="ProviderRetval"/> with the return value of processing this script item.</returns>
		/// <exception cref="ScriptParserException">Thrown when there was a parameter error processing the entity, such as a missing or incorrect parameter.</exception>
		public ProviderRetval ProcessClosingTag(ClosingTagItem item, IDictionary hAttributes, ScriptRunContext runContext)
		{
			// Only these six tags have built-in closing handlers. Every other name, built-in
			// opening tags such as "prepare" included, goes to ExecuteCustomClosingTag, which
			// returns SkipAll when no extension was stored for it.
			switch (item.Name)
			{
				case "webattributes": return _TagWebattributesClose(item, runContext);
				case "foreach": return _TagForeachClose(item, runContext);
				case "loop": return _TagLoopClose(item, runContext);
				case "document": return _TagDocumentClose(runContext);
				case "meta": return _TagMetaClose(runContext);
				case "set": return _TagSetClose(runContext);
			}
			return ExecuteCustomClosingTag(item, runContext);
		}

		/// <summary>
		/// Finds the instance the opening tag stored under "function-&lt;name&gt;". It removes the
		/// output written since the start offset and hands it to ExecuteClose. Example: start 120
		/// and current length 150 cut and pass 30 characters; with no growth the buffer stays null.
		/// </summary>
		private static ProviderRetval ExecuteCustomClosingTag(ClosingTagItem item, ScriptRunContext runContext)
		{
			try
			{
				if (runContext.GetValue("function-" + item.Name.ToLower()) is HtxExtension function)
				{
					// The offset is written before Execute and the instance only afterwards, so
					// whenever an instance is found here the offset key is present for the cast.
					int customStartPoint = (int)runContext.GetValue("custom-function-start");
					int customEndPoint = runContext.OutputBuilder.Length;
					string buffer = null;
					if (customEndPoint > customStartPoint)
					{
						buffer = runContext.OutputBuilder.ToString(customStartPoint, customEndPoint - customStartPoint);
						runContext.OutputBuilder.Remove(customStartPoint, customEndPoint - customStartPoint);
					}

					try
					{
						function.ExecuteClose(buffer, item, runContext);
					}
					finally
					{
						// Unload instance after execution, and remove values;
						runContext.RemoveValue("function-" + item.Name.ToLower());
						// Both keys are cleared even when ExecuteClose throws, so a later tag with
						// the same name starts without a stale instance or offset.
						runContext.RemoveValue("custom-function-start");
					}
				}
				return ProviderRetval.SkipAll;
			}
			catch (Exception exception)
			{
				runContext.Result = CreateEvvilixHtmlWarning(exception.Message);
				return ProviderRetval.SkipAll;
			}
		}

		/// <summary>
		/// Processes a include script item.
		/// </summary>
		/// <param name="runContext">Current script run context.</param>
		/// <param name="item">Current <see cref="IncludeTagItem"/> to process.</param>
		/// <param name="attributes">Attributes and their values.</param>
		/// <param name="props">Parameter properties to assign.</param>
		/// <returns>A <see cref="ProviderRetval"/> with the return value of processing this attribute.</returns>
		public ProviderRetval GetIncludeScript(IncludeTagItem item, IDictionary attributes, ScriptRunContext runContext, IDictionary props)
		{
			// Handles two include forms. With "module" it prepares a parsed template for the
			// module and attaches it to the include item. Otherwise, with "control", it writes an
			// ASP control marker straight into the output. When both attributes are present,
			// "module" takes precedence.
			string controlName = attributes["control"] as string;
			if (attributes["module"] is string moduleName)
			{
				BaseLibrary library = MainClass.Library;
				// For a module name that is not configured, module stays null and the property
				// copying is skipped, but the template lookup below still runs with a null module.
				Module module = Domain.Configuration.Modules[moduleName] as Module;
				if (module != null)
				{
					// For singleform, simpletable and datalines the current module is left as it
					// was. Every other configured module becomes the library's current module
					// while the included script runs.
					if (!moduleName.Equals("singleform", StringComparison.OrdinalIgnoreCase) &&
						!moduleName.Equals("simpletable", StringComparison.OrdinalIgnoreCase) &&
						!moduleName.Equals("datalines", StringComparison.OrdinalIgnoreCase))
					{
						library.CurrentModule = Domain.Configuration.Modules[moduleName] as Module;
					}

					// Module properties are copied first, so include attributes with the same name
					// overwrite them in props.
					foreach (Property moduleProp in module.Props)
						props[moduleProp.Name] = moduleProp.Value;

					foreach (DictionaryEntry attribute in attributes.Cast<DictionaryEntry>())
					{
						try
						{
							string paramKey = attribute.Key as string;
							object paramValue = attribute.Value;
							// Entries with an empty or non-string key, an empty value, or the
							// selector keys "control" and "module" are not passed on as
							// properties.
							if (string.IsNullOrEmpty(paramKey) || string.IsNullOrEmpty(paramValue?.ToString()) ||
								string.Equals(paramKey, "control", StringComparison.OrdinalIgnoreCase) ||
								string.Equals(paramKey, "module", StringComparison.OrdinalIgnoreCase))
							{
								continue;
							}

							props[paramKey] = paramValue;
						}
						catch
						{ }
					}
				}

				// loadOrReload is true when there is no session or the session has no
				// WebAdminConfiguration. In that case the script is built only if the item has
				// none yet, and the cache is consulted first. With admin configuration present,
				// the template is reparsed on every include and the cache entry is replaced.
				bool loadOrReload = library.eShopSession?.WebAdminConfiguration == null;
				if (item.IncludeScript == null || !loadOrReload)
				{
					string connectionIdentifier = library.eShopSession?.User?.Design;
					// The cache key concatenates culture, the user's design and the module name
					// with no separators. Example: "en-US", "Default" and "News" give
					// "%ps:en-USDefaultNews".
					string includeKey = "%ps:" + library.CurrentCulture + connectionIdentifier + (module?.Name ?? moduleName);

					ParsedScript includeScript = null;
					if (loadOrReload)
						includeScript = Domain.Cache[includeKey] as ParsedScript;
					if (includeScript == null)
					{
						string template = MainClass.TemplateForModule(module);
						if (template != null)
						{
							// Parsed templates are cached under the key. When no template exists
							// for the module, nothing is cached and the item's IncludeScript
							// becomes null.
							includeScript = new ScriptParser(template).ParseScript();
							Domain.Cache.Insert(includeKey, includeScript);
						}
					}

					if (includeScript != null)
						includeScript.SetValue("module", library.CurrentModule);

					item.IncludeScript = includeScript;
				}
			}
			else if (!string.IsNullOrEmpty(controlName))
			{
				// Every attribute other than "control" and "module" becomes a query parameter;
				// values that are not strings become null.
				List<KeyValuePair<string, string>> parameters = attributes.Cast<DictionaryEntry>()
																		   .Select(attribute => (attribute, key : attribute.Key as string))
																		   .Select(e => (e, value : e.attribute.Value as string))
																		   .Where(e => !e.Item1.key.Equals("control", StringComparison.OrdinalIgnoreCase) &&
																					   !e.Item1.key.Equals("module", StringComparison.OrdinalIgnoreCase))
																		   .Select(e => new KeyValuePair<string, string>(e.Item1.key, e.value))
																		   .ToList();
				string htmlInclude = GetControlIncludeScript(controlName, parameters);

				// Control includes go directly into OutputBuilder rather than into
				// runContext.Result.
				runContext.OutputBuilder.Append(htmlInclude);
			}
			return ProviderRetval.Ok;
		}

		/// <summary>
		/// Processes a function item.
		/// </summary>
		/// <param name="runContext">Current script run context.</param>
		/// <param name="item">Current <see cref="FunctionItem"/> to process.</param>
		/// <param name="arrParams">Attributes and their values.</param>
		/// <returns>A <see cref="ProviderRetval"/> with the return value of processing this attribute.</returns>
		public ProviderRetval ProcessFunction(FunctionItem item, ArrayList arrParams, ScriptRunContext runContext)
		{
			// Not handled for now.
			return ProviderRetval.Ok;
		}

		/// <summary>
		/// Notifies the end of an inclusion of a script file from an include tag.
		/// </summary>
		/// <param name="includeItem">The include tag item.</param>
		/// <param name="runContext">Current script run context.</param>
		/// <param name="parentScript">Parsed script that the include tag belongs to.</param>
		public void NotifyEndInclude(IncludeTagItem includeItem, ScriptRunContext runContext, ParsedScript parentScript)
		{
			// Restores the module recorded on the parent script, so a module switched by an
			// include does not outlive it. The current module becomes null when the parent never
			// recorded one.
			MainClass.Library.CurrentModule = parentScript.GetValue("module") as Module;
		}

		/// <summary>
		/// Only members of the "Administrators" group see the warning; everyone else gets an empty
		/// string, so failures render invisibly for them. The message is inserted as given.
		/// </summary>
		public static string CreateEvvilixHtmlWarning(string errorMessageHtml) =>
			Domain.MainClass?.Library?.eShopSession?.User?.IsMemberOfGroup("Administrators") == true
				? $"<span class='evvilix-warning'><strong>Warning:</strong> {errorMessageHtml}</span>"
				: string.Empty;

		/// <summary>
		/// Resolves a value through an indirection. The data class named by the specifier (or its
		/// left part) holds in field 2103 a keyword naming another data class and field. That
		/// field's value is formatted by the WebAttribute stored in field 2129, using the library
		/// culture.
		/// </summary>
		private ProviderRetval _EntityValueof(EntityItem item, ScriptRunContext runContext)
		{
			string specifier = item.Specifier;
			if (!string.IsNullOrEmpty(item.LeftSpecifier))
				specifier = item.LeftSpecifier;

			HtxDataClass dataClass = _GetDataClass(null, specifier);
			if (dataClass != null)
			{
				// With a right specifier, nothing is output unless some element of the data class
				// has field 2100 equal to it.
				if (!string.IsNullOrEmpty(item.RightSpecifier) &&
					!dataClass.Any(e => e.bdGetString(2100) == item.RightSpecifier))
				{
					return ProviderRetval.Ok;
				}

				// SplitKeyword yields null or an array whose first two items are used as the data
				// class name and the field index.
				string[] parsedConditionField = Utilities.SplitKeyword(dataClass.bdGetString(2103));
				if (parsedConditionField != null)
				{
					string dataClassName = parsedConditionField[0];
					string fieldIndex = parsedConditionField[1];
					if (dataClassName != null && fieldIndex != null)
					{
						HtxDataClass activeDataClass = _GetDataClass(null, dataClassName);
						if (activeDataClass != null)
						{
							object value = activeDataClass[fieldIndex];

							WebAttribute webAttrib = dataClass.bdGetValue(2129) as WebAttribute;
							if (webAttrib != null)
								runContext.Result = webAttrib.Format(value, MainClass.Library.CultureInfo);
						}
					}
				}
			}

			return ProviderRetval.Ok;
		}

		/// <summary>
		/// Follows the same field-2103 indirection as _EntityValueof but outputs the field's error
		/// code instead of its value.
		/// </summary>
		private ProviderRetval _EntityErrorof(EntityItem item, ScriptRunContext runContext)
		{
			HtxDataClass dataClass = _GetDataClass(null, item.Specifier);
			if (dataClass != null)
			{
				string[] parsedConditionField = Utilities.SplitKeyword(dataClass.bdGetString(2103));
				if (parsedConditionField != null)
				{
					HtxDataClass activeDataClass = _GetDataClass(null, parsedConditionField[0]);
					if (activeDataClass != null)
						runContext.Result = activeDataClass.GetFieldError(parsedConditionField[1]).ToString();
				}
			}
			return ProviderRetval.Ok;
		}

		/// <summary>
		/// The left specifier names the data class and the right one the field. Booleans render as
		/// "T"/"F" and other values are converted to string and trimmed; e.g. " abc " becomes
		/// "abc". A null field value sets the result to null.
		/// </summary>
		private ProviderRetval _EntityValue(EntityItem item, ScriptRunContext runContext)
		{
			HtxDataClass dataClass = _GetDataClass(null, item.LeftSpecifier);
			if (dataClass != null)
			{
				string retval = null;
				var val = dataClass[item.RightSpecifier];
				if (val != null)
				{
					retval = val is bool ? ((bool)val ? "T" : "F") : val.Convert<string>();
				}
				if (retval != null) retval = retval.Trim();
				runContext.Result = retval;
			}
			return ProviderRetval.Ok;
		}

		private ProviderRetval _EntityGet(EntityItem item, ScriptRunContext runContext)
		{
			runContext.Result = MainClass.GetAttribute(item.LeftSpecifier, item.RightSpecifier);
			return ProviderRetval.Ok;
		}

		/// <summary>
		/// Looks up a value stored on the current parsed script; a missing identifier or value
		/// yields a "?Script[...]?" placeholder instead of empty output.
		/// </summary>
		private static ProviderRetval _EntityScript(EntityItem item, ScriptRunContext runContext)
		{
			string identifier = item.Specifier;
			if (!string.IsNullOrEmpty(identifier))
			{
				object scriptValue = runContext.CurrentScript.GetValue(identifier);
				if (scriptValue != null)
					runContext.Result = scriptValue.ToString();
				else
					runContext.Result = $"?Script[{identifier}]?";
			}
			else
				runContext.Result = "?Script[.?.]?";

			return ProviderRetval.Ok;
		}

		/// <summary>
		/// The right specifier picks a PageControl property, compared case-insensitively. Booleans
		/// render as "T"/"F" and numbers via ToString, while an unknown name leaves the result
		/// unchanged. Nothing is output while the data class is missing or its PageControl is null.
		/// </summary>
		private ProviderRetval _EntityIteration(EntityItem item, ScriptRunContext runContext)
		{
			if (item.LeftSpecifier != null && item.RightSpecifier != null)
			{
				string alias = item.LeftSpecifier.ToLower();
				HtxDataClass dataClass = _GetDataClass(null, alias);
				if (dataClass != null && dataClass.PageControl != null)
				{
					string what = item.RightSpecifier;
					if (string.Compare(what, "current", true) == 0)
						runContext.Result = dataClass.PageControl.Current.ToString();
					else if (string.Compare(what, "currentonpage", true) == 0)
						runContext.Result = dataClass.PageControl.CurrentOnPage.ToString();
					else if (string.Compare(what, "nextpagestartoffset", true) == 0)
						runContext.Result = dataClass.PageControl.NextPageStartOffset.ToString();
					else if (string.Compare(what, "currentpagestartoffset", true) == 0)
						runContext.Result = dataClass.PageControl.CurrentPageStartOffset.ToString();
					else if (string.Compare(what, "previouspagestartoffset", true) == 0)
						runContext.Result = dataClass.PageControl.PreviousPageStartOffset.ToString();
					else if (string.Compare(what, "maxpagecount", true) == 0)
						runContext.Result = dataClass.PageControl.MaxPageCount.ToString();
					else if (string.Compare(what, "count", true) == 0)
						runContext.Result = dataClass.PageControl.Count.ToString();
					else if (string.Compare(what, "islastentry", true) == 0)
						runContext.Result = dataClass.PageControl.IsLastEntry ? "T" : "F";
					else if (string.Compare(what, "islastonpage", true) == 0)
						runContext.Result = dataClass.PageControl.IsLastOnPage ? "T" : "F";
					else if (string.Compare(what, "isfirstentry", true) == 0)
						runContext.Result = dataClass.PageControl.IsFirstEntry ? "T" : "F";
					else if (string.Compare(what, "isfirstonpage", true) == 0)
						runContext.Result = dataClass.PageControl.IsFirstOnPage ? "T" : "F";
					else if (string.Compare(what, "currentpage", true) == 0)
						runContext.Result = dataClass.PageControl.CurrentPage.ToString();
					else if (string.Compare(what, "pagecount", true) == 0)
						runContext.Result = dataClass.PageControl.PageCount.ToString();
					else if (string.Compare(what, "isfirstpage", true) == 0)
						runContext.Result = dataClass.PageControl.IsFirstPage ? "T" : "F";
					else if (string.Compare(what, "islastpage", true) == 0)
						runContext.Result = dataClass.PageControl.IsLastPage ? "T" : "F";
				}
			}
			return ProviderRetval.Ok;
		}

		/// <summary>
		/// With a right specifier, the left part is the text id and the lower-cased right part
		/// selects the MakeTextEntity variant; e.g. left "welcome", right "Link" gives id "welcome"
		/// and function "link". Otherwise the whole specifier is the id and function stays null.
		/// </summary>
		private ProviderRetval _EntityText(EntityItem item, ScriptRunContext runContext)
		{
			string textId = item.Specifier;
			string function = null;
			if (item.RightSpecifier != null)
			{
				textId = item.LeftSpecifier;
				function = item.RightSpecifier.ToLower();
			}

			runContext.Result = MakeTextEntity(textId, function);
			return ProviderRetval.Ok;
		}

		private static ProviderRetval _EntityStyleText(EntityItem item, ScriptRunContext runContext)
		{
			runContext.Result = MakeTextEntity(item.Specifier, "styletext");
			return ProviderRetval.Ok;
		}

		private static ProviderRetval _EntityImage(EntityItem item, ScriptRunContext runContext) =>
			ProviderRetval.Ok;

		/// <summary>
		/// Reads the "&lt;specifier&gt;_index_" counter that _TagLoop sets and _TagLoopClose
		/// advances, so the loop alias used as specifier gives the current loop value.
		/// </summary>
		private static ProviderRetval _EntityIndex(EntityItem item, ScriptRunContext runContext)
		{
			if (item.Specifier != null)
			{
				string indexString = item.Specifier + "_index_";
				object indexObject = runContext.GetValue(indexString);
				if (indexObject != null)
					runContext.Result = indexObject.ToString();
			}
			return ProviderRetval.Ok;
		}

		/// <summary>
		/// Outputs "T" when a data class exists for the right specifier (or the whole specifier
		/// when there is none) in the scope named by the left specifier, and "F" otherwise.
		/// </summary>
		private ProviderRetval _EntityExist(EntityItem item, ScriptRunContext runContext)
		{
			if (item.Specifier != null)
			{
				string classQualifier = item.LeftSpecifier;
				string assertion = item.RightSpecifier ?? item.Specifier;
				runContext.Result = _GetDataClass(classQualifier, assertion) == null ? "F" : "T";
			}
			return ProviderRetval.Ok;
		}

		/// <summary>
		/// Two forms. Without a field name, the whole specifier names the data class and its
		/// overall ErrorValue is output. With a field name, the left part names the class and that
		/// field's error code is output.
		/// </summary>
		private ProviderRetval _EntityError(EntityItem item, ScriptRunContext runContext)
		{
			if (item.Specifier != null)
			{
				string fieldName = item.RightSpecifier;
				string dataclassName = item.LeftSpecifier;
				if (string.IsNullOrEmpty(fieldName))
					dataclassName = item.Specifier;

				if (!string.IsNullOrEmpty(dataclassName))
				{
					HtxDataClass activeDataClass = _GetDataClass(null, dataclassName);
					if (activeDataClass != null)
					{
						if (fieldName == null)
							runContext.Result = activeDataClass.ErrorValue.ToString();
						else
						{
							int fieldError = activeDataClass.GetFieldError(fieldName);
							runContext.Result = fieldError.ToString();
						}
					}
				}
			}
			return ProviderRetval.Ok;
		}

		/// <summary>
		/// Reads run-context values. Right specifier "exists" gives "T"/"F", none or "value" gives
		/// the value's text, and any other assertion outputs nothing.
		/// </summary>
		private static ProviderRetval _EntityConfig(EntityItem item, ScriptRunContext runContext)
		{
			string assertion = item.RightSpecifier;
			string settingKey = item.LeftSpecifier ?? item.Specifier;
			if (settingKey != null)
			{
				if (assertion == "exists")
					runContext.Result = runContext.GetValue(settingKey) != null ? "T" : "F";
				else if (assertion is null or "value")
				{
					object settingValue = runContext.GetValue(settingKey);
					if (settingValue != null)
						runContext.Result = settingValue.ToString();
				}
			}
			return ProviderRetval.Ok;
		}

		/// <summary>
		/// When the id equals the user's current design (case-insensitive), the theme plugin
		/// "theme-&lt;id&gt;" answers the property. Otherwise the plugin is found by name:
		/// "enabled" and "isenabled" report "T" only for an installed plugin, and other properties
		/// are read only from installed plugins. The result may be any object.
		/// </summary>
		private ProviderRetval _EntityPlugin(EntityItem item, ScriptRunContext runContext)
		{
			string pluginId = item.LeftSpecifier ?? item.Specifier;
			string property = item.RightSpecifier?.ToLowerInvariant();

			if (string.Equals(pluginId, Domain.MainClass.Library.eShopSession.User.Design, StringComparison.InvariantCultureIgnoreCase))
			{
				runContext.Result = Domain.Resolve<IPlugin>("theme-" + pluginId.ToLower())?.GetProperty<object>(property);
				return ProviderRetval.Ok;
			}

			PluginStatement plugin = PluginManager.GetPluginByName(pluginId, false);
			if (property == "enabled" || property == "isenabled")
				runContext.Result = plugin != null && plugin.IsInstalled ? "T" : "F";
			else
			{
				if (plugin != null && plugin.IsInstalled)
				{
					runContext.Result = Domain.Resolve<IPlugin>(plugin.SystemName)?.GetProperty<object>(property);
				}
			}
			return ProviderRetval.Ok;
		}

		/// <summary>
		/// These keys steer prepare itself and are never applied as filter conditions or
		/// properties. _TagRefresh keeps its own, shorter list.
		/// </summary>
		private bool _IsValidFilterPropertyKey(string key)
		{
			key = key.ToLower();
			return !(key == "alias" || key == "scope" || key == "dataclass" || key == "sortorder" ||
					 key == "maxrows" || key == "startrecord" || key == "sortdirection" || key == "pagesize");
		}

		/// <summary>
		/// Creates a data class, stores it under the alias, applies attributes as filters or
		/// properties, sets sorting and paging, then either starts a new record (NEWENTRY), queries
		/// and fetches the first row, or skips both (QUERY set). Returns Ok when a row or new
		/// record is ready. Returns SkipAll when the query or first fetch fails or QUERY is set,
		/// and SkipToClosing when alias or dataclass is missing, creation fails, or the new record
		/// cannot be initialised.
		/// </summary>
		private ProviderRetval _TagPrepare(IDictionary attributes)
		{
			if (attributes != null)
			{
				string alias = (string)attributes["alias"];
				string dataClassname = (string)attributes["dataclass"];
				string sortOrder = (string)attributes["sortorder"];
				string sortDirection = (string)attributes["sortdirection"];
				string scope = (string)attributes["scope"];

				if (dataClassname != null && alias != null)
				{
					HtxDataClass dataClass = MainClass.CreateDataClass(dataClassname);
					if (dataClass != null)
					{
						// The class is saved before querying, so the alias is registered even when
						// the query finds nothing.
						_SaveDataClass(scope, alias, dataClass);
						foreach (DictionaryEntry attribute in attributes)
						{
							string key = attribute.Key.ToString();
							if (_IsValidFilterPropertyKey(key) && attribute.Value != null)
							{
								if (key.ToLower() != "filter" || !string.IsNullOrEmpty(attribute.Value as string))
								{
									// A leading "-" marks a data class property: "-NEWENTRY" sets
									// property NEWENTRY. Any other key becomes a filter condition,
									// except a "filter" attribute with an empty value, which is
									// ignored.
									if (key[0] == '-')
										dataClass.SetProperty(key.Substring(1), attribute.Value.ToString());
									else
										dataClass.bdSetFilterCondition(key, attribute.Value.ToString());
								}
							}
						}

						if (sortOrder != null)
							dataClass.bdSetSortCondition(sortOrder, sortDirection);

						// Count starts at 0 and is set to the class's Count only after a
						// successful new record or query.
						dataClass.InitPageControl();
						dataClass.PageControl.Count = 0;
						// Paging attributes are converted with 0 as the default value.
						if (attributes["startrecord"] != null)
							dataClass.PageControl.StartRecord = attributes["startrecord"].Convert(0);
						if (attributes["maxrows"] != null)
							dataClass.PageControl.MaxRows = attributes["maxrows"].Convert(0);
						if (attributes["pagesize"] != null)
							dataClass.PageControl.PageSize = attributes["pagesize"].Convert(0);

						if (dataClass.GetProperty("NEWENTRY") != null)
						{
							if ((DataStatus)dataClass.bdInitNewRecord() == DataStatus.OK)
							{
								dataClass.PageControl.Count = dataClass.Count;
								return ProviderRetval.Ok;
							}
							return ProviderRetval.SkipToClosing;
						}
						else if (dataClass.GetProperty("QUERY") == null)
						{
							// Filter requery runs before sort requery, and both must report OK
							// before the first row is fetched.
							if ((DataStatus)dataClass.bdRequeryFilterCondition() == DataStatus.OK && (DataStatus)dataClass.bdRequerySortCondition() == DataStatus.OK)
							{
								dataClass.PageControl.Count = dataClass.Count;
								if ((DataStatus)dataClass.bdFetchFirst() == DataStatus.OK)
									return ProviderRetval.Ok;
							}
						}
						return ProviderRetval.SkipAll;
					}
				}
			}
			return ProviderRetval.SkipToClosing;
		}

		/// <summary>
		/// Removes the stored data class for the alias in the given scope. A missing or empty alias
		/// returns SkipAll.
		/// </summary>
		private ProviderRetval _TagUnprepare(IDictionary attributes)
		{
			if (attributes != null)
			{
				string alias = (string)attributes["alias"];
				string scope = (string)attributes["scope"];

				if (!string.IsNullOrEmpty(alias))
				{
					MainClass.RemoveDataClass(scope, alias);
					return ProviderRetval.Ok;
				}
			}
			return ProviderRetval.SkipAll;
		}

		/// <summary>
		/// Re-applies filters, sorting and paging to a data class already stored under the alias
		/// and requeries it. Unlike prepare, every non-excluded key becomes a filter condition:
		/// there is no "-" property form, and "pagesize", "dataclass" and "filter" are applied as
		/// filters. Returns Ok only when the first row is fetched.
		/// </summary>
		private ProviderRetval _TagRefresh(IDictionary hAttributes)
		{
			if (hAttributes != null)
			{
				string alias = (string)hAttributes["alias"];
				string scope = (string)hAttributes["scope"];
				string sortOrder = (string)hAttributes["sortorder"];
				string sortDirection = (string)hAttributes["sortdirection"];

				if (!string.IsNullOrEmpty(alias))
				{
					HtxDataClass dataClass = _GetDataClass(scope, alias);
					if (dataClass != null)
					{
						foreach (DictionaryEntry attribute in hAttributes)
						{
							string key = attribute.Key.ToString();
							if (key != "alias" && key != "scope" && key != "startrecord" && key != "sortorder" &&
								key != "maxrows" && key != "sortdirection" && attribute.Value != null)
							{
								dataClass.bdSetFilterCondition(key, attribute.Value.ToString());
							}
						}

						if (sortOrder != null)
							dataClass.bdSetSortCondition(sortOrder, sortDirection);

						dataClass.InitPageControl();
						dataClass.PageControl.Count = 0;
						if (hAttributes["startrecord"] != null)
							dataClass.PageControl.StartRecord = hAttributes["startrecord"].Convert(0);
						if (hAttributes["maxrows"] != null)
							dataClass.PageControl.MaxRows = hAttributes["maxrows"].Convert(0);

						if ((DataStatus)dataClass.bdRequeryFilterCondition() == DataStatus.OK && (DataStatus)dataClass.bdRequerySortCondition() == DataStatus.OK)
						{
							dataClass.PageControl.Count = dataClass.Count;
							if ((DataStatus)dataClass.bdFetchFirst() == DataStatus.OK)
								return ProviderRetval.Ok;
						}
					}
				}
			}
			return ProviderRetval.SkipAll;
		}

		/// <summary>
		/// Iterates a data class that prepare, refresh or webattributes already loaded; it does not
		/// query. It positions the cursor at the starting row and records the alias under "&lt;tag
		/// index&gt;_alias_" for _TagForeachClose.
		/// </summary>
		private ProviderRetval _TagForeach(IDictionary attributes, ScriptRunContext runContext)
		{
			if (attributes != null)
			{
				string scope = (string)attributes["scope"];
				string alias = (string)attributes["alias"];
				object maxrows = attributes["maxrows"];
				object maxpages = attributes["maxpages"];
				object pagesize = attributes["pagesize"];
				object startpage = attributes["startpage"];
				object startoffset = attributes["startoffset"];
				int offset = 0;

				if (!string.IsNullOrEmpty(alias))
				{
					HtxDataClass dataClass = _GetDataClass(scope, alias);
					if (dataClass != null)
					{
						dataClass.InitPageControl();
						dataClass.PageControl.Count = dataClass.Count;
						if (maxrows != null)
						{
							// Unparsable values fall back to 32767 (Int16.MaxValue) for maxrows
							// and maxpages and to 20 for pagesize.
							int realMaxRows = maxrows.Convert((int)Int16.MaxValue);
							dataClass.PageControl.MaxRows = realMaxRows;
						}

						if (maxpages != null)
						{
							int realMaxPages = maxpages.Convert((int)Int16.MaxValue);
							dataClass.PageControl.MaxPageCount = realMaxPages;
						}

						if (pagesize != null)
						{
							int realPagesize = pagesize.Convert(20);
							dataClass.PageControl.PageSize = realPagesize;
						}

						// startoffset takes precedence over startpage. A start page of zero or
						// less leaves the offset at 0.
						if (startoffset != null)
						{
							offset = startoffset.Convert(0);
							dataClass.PageControl.Current = offset;
						}
						else if (startpage != null)
						{
							int realStartPage = startpage.Convert(0);
							if (realStartPage > 0)
							{
								dataClass.PageControl.CurrentPage = realStartPage;
								// Current is read back after CurrentPage is set, so PageControl
								// converts the page number into a row offset.
								offset = dataClass.PageControl.Current;
							}
						}

						// Fetches the first row and steps forward offset times. Example: offset 3
						// calls FetchNext three times and ends with cursor 3, so the body runs.
						// With only two rows the cursor stops at 1, and with no rows it stays -1,
						// so both cases return SkipAll.
						int cursor = -1;
						if ((DataStatus)dataClass.bdFetchFirst() == DataStatus.OK)
						{
							cursor = 0;
							while (cursor < offset && (DataStatus)dataClass.bdFetchNext() == DataStatus.OK)
							{
								cursor++;
							}
						}

						if (cursor == offset)
						{
							runContext.SetValue(runContext.CurrentIndex + "_alias_", alias);
							return ProviderRetval.Ok;
						}
					}
				}
			}
			return ProviderRetval.SkipAll;
		}

		/// <summary>
		/// Uses the start tag's index to find the alias recorded by _TagForeach or
		/// _TagWebattributes. The loop ends on the last row of the page. Otherwise PageControl and
		/// the data cursor advance together, and Ok is returned only while both succeed.
		/// </summary>
		private ProviderRetval _TagForeachClose(ClosingTagItem item, ScriptRunContext runContext)
		{
			if (runContext.GetItem(item.StartTag) is TagItem)
			{
				string aliasIndex = item.StartTag + "_alias_";
				string alias = (string)runContext.GetValue(aliasIndex);
				if (alias != null)
				{
					HtxDataClass dataClass = _GetDataClass(null, alias);
					if (dataClass != null)
					{
						if (dataClass.PageControl.IsLastOnPage)
							return ProviderRetval.SkipAll;

						if (dataClass.PageControl.MoveNext())
						{
							if ((DataStatus)dataClass.bdFetchNext() == DataStatus.OK)
								return ProviderRetval.Ok;
						}
					}
				}
			}
			return ProviderRetval.SkipAll;
		}

		/// <summary>
		/// Loads a module's attribute rows once per session into a data class stored under the
		/// alias in "session" scope. Later calls reuse it and requery only in administrator mode. A
		/// failed first query disposes the new class and stores nothing. Returns Ok with the first
		/// row fetched and the alias recorded for the closing tag.
		/// </summary>
		private ProviderRetval _TagWebattributes(IDictionary hAttributes, ScriptRunContext runContext)
		{
			if (hAttributes != null)
			{
				string alias = (string)hAttributes["alias"];
				string moduleName = (string)hAttributes["module"];

				if (alias != null && moduleName != null)
				{
					HtxDataClass dataClass = _GetDataClass("session", alias);
					if (dataClass == null)
					{
						dataClass = MainClass.CreateDataClass("attributes");
						if (dataClass != null)
						{
							dataClass.bdSetFilterCondition(AttributeFields.ModuleName, moduleName);
							if ((DataStatus)dataClass.bdRequeryFilterCondition() == DataStatus.OK)
								_SaveDataClass("session", alias, dataClass);
							else
							{
								Utilities.DisposeObject(dataClass);
								dataClass = null;
							}
						}
					}
					else if (Main.AdministratorMode)
					{
						dataClass.bdSetFilterCondition(AttributeFields.ModuleName, moduleName);
						dataClass.bdRequeryFilterCondition();
					}

					if (dataClass != null && (DataStatus)dataClass.bdFetchFirst() == DataStatus.OK)
					{
						string aliasIndex = runContext.CurrentIndex + "_alias_";
						runContext.SetValue(aliasIndex, alias);
						return ProviderRetval.Ok;
					}
				}
			}
			return ProviderRetval.SkipAll;
		}

		/// <summary>
		/// Advances to the next attribute row and repeats the body while a row is fetched. The
		/// alias is looked up without a scope.
		/// </summary>
		private ProviderRetval _TagWebattributesClose(ClosingTagItem item, ScriptRunContext runContext)
		{
			if (runContext.GetItem(item.StartTag) is TagItem)
			{
				string aliasIndex = item.StartTag + "_alias_";
				string alias = (string)runContext.GetValue(aliasIndex);
				HtxDataClass dataClass = _GetDataClass(null, alias);
				if (dataClass != null && (DataStatus)dataClass.bdFetchNext() == DataStatus.OK)
					return ProviderRetval.Ok;
			}
			return ProviderRetval.SkipAll;
		}

		/// <summary>
		/// Two forms. With "value", the attribute is stored at once. Without it, name, scope and
		/// the current output length are recorded so that _TagSetClose stores the body's rendered
		/// output as the value. These keys are single slots, so only one body capture can be
		/// pending at a time.
		/// </summary>
		private ProviderRetval _TagSet(IDictionary hAttributes, ScriptRunContext runContext)
		{
			if (hAttributes != null)
			{
				string scope = (string)hAttributes["scope"];
				string name = (string)hAttributes["name"];
				object value = hAttributes["value"];

				if (!string.IsNullOrEmpty(name))
				{
					if (value != null)
					{
						MainClass.SetAttribute(scope, name, value);
					}
					else
					{
						runContext.SetValue("set-tag-name", name);
						runContext.SetValue("set-tag-scope", scope);
						runContext.SetValue("set-tag-start", runContext.OutputBuilder.Length);
					}
				}
			}
			return ProviderRetval.Ok;
		}

		/// <summary>
		/// Removes the named attribute from the given scope; a missing name does nothing.
		/// </summary>
		private ProviderRetval _TagUnset(IDictionary hAttributes)
		{
			if (hAttributes != null)
			{
				string scope = (string)hAttributes["scope"];
				string name = (string)hAttributes["name"];

				if (name != null)
				{
					MainClass.RemoveAttribute(scope, name);
				}
			}
			return ProviderRetval.Ok;
		}


		/// <summary>
		/// Cuts the text written since the opening set tag out of the output and stores it under
		/// the recorded name and scope. Example: start 200 and current length 215 store and remove
		/// 15 characters. An empty body stores nothing, so any earlier value stays.
		/// </summary>
		private ProviderRetval _TagSetClose(ScriptRunContext runContext)
		{
			string name = runContext.GetValue("set-tag-name") as string;
			string scope = runContext.GetValue("set-tag-scope") as string;
			object startobj = runContext.GetValue("set-tag-start");
			if (!string.IsNullOrEmpty(name))
			{
				int start = (int)startobj;
				int end = runContext.OutputBuilder.Length;
				if (end > start)
				{
					string value = runContext.OutputBuilder.ToString(start, end - start);
					runContext.OutputBuilder.Remove(start, end - start);
					MainClass.SetAttribute(scope, name, value);
				}
			}
			return ProviderRetval.SkipToClosing;
		}

		/// <summary>
		/// Numeric loop whose counter starts at "start" (default 1) and moves by "step" (default 1)
		/// up to "until" inclusive. The counter lives under "&lt;alias&gt;_index_", which the index
		/// entity reads, while until and step are stored under the tag's index for the closing tag.
		/// The body runs only if the first value is in range: start 5, until 1, step 1 gives
		/// SkipAll, and step 0 never runs.
		/// </summary>
		private static ProviderRetval _TagLoop(IDictionary hAttributes, ScriptRunContext runContext)
		{
			if (hAttributes != null)
			{
				string alias = (string)hAttributes["alias"];
				object until = hAttributes["until"];

				if (alias != null && until != null)
				{
					int iUntil = until.Convert(0);
					int iStart = hAttributes["start"].Convert(1);
					int iStep = hAttributes["step"].Convert(1);

					int iCount = iStart;
					if (iCount <= iUntil && iStep > 0 || iCount >= iUntil && iStep < 0)
					{
						string aliasIndex = runContext.CurrentIndex + "_alias_";
						string untilIndex = runContext.CurrentIndex + "_until_";
						string stepIndex = runContext.CurrentIndex + "_step_";
						string valueIndex = alias + "_index_";

						runContext.SetValue(aliasIndex, alias);
						runContext.SetValue(untilIndex, iUntil);
						runContext.SetValue(stepIndex, iStep);
						runContext.SetValue(valueIndex, iCount);

						return ProviderRetval.Ok;
					}
				}
			}
			return ProviderRetval.SkipAll;
		}

		/// <summary>
		/// Adds the step and repeats the body while the counter stays within until. Example: start
		/// 1, until 10, step 4 runs with 1, 5 and 9; 13 exceeds 10, so SkipAll ends the loop. The
		/// out-of-range value is not stored, so the counter keeps the last value that ran.
		/// </summary>
		private static ProviderRetval _TagLoopClose(ClosingTagItem item, ScriptRunContext runContext)
		{
			if (runContext.GetItem(item.StartTag) is TagItem)
			{
				string aliasString = item.StartTag + "_alias_";
				string untilString = item.StartTag + "_until_";
				string stepString = item.StartTag + "_step_";

				string alias = (string)runContext.GetValue(aliasString);
				if (alias != null)
				{
					string indexString = alias + "_index_";
					object indexObject = runContext.GetValue(indexString);
					if (indexObject != null)
					{
						object untilObject = runContext.GetValue(untilString);
						if (untilObject != null)
						{
							object stepObject = runContext.GetValue(stepString);
							if (stepObject != null)
							{
								int index = (int)indexObject;
								int until = (int)untilObject;
								int step = (int)stepObject;
								index += step;
								if ((step > 0 && index <= until) || (step < 0 && index >= until))
								{
									runContext.SetValue(indexString, index);
									return ProviderRetval.Ok;
								}
							}
						}
					}
				}
			}
			return ProviderRetval.SkipAll;
		}

		/// <summary>
		/// Redirects an alias for the current page. _GetDataClass and _SaveDataClass look up
		/// "_$subst$_&lt;alias&gt;" and use its value as the alias instead. The redirect is applied
		/// once and is not followed further.
		/// </summary>
		private ProviderRetval _TagSubst(IDictionary hAttributes)
		{
			if (hAttributes != null)
			{
				string alias = (string)hAttributes["alias"];
				string use = (string)hAttributes["use"];
				if (!string.IsNullOrEmpty(alias) && !string.IsNullOrEmpty(use))
				{
					string varname = "_$subst$_" + alias;
					MainClass.SetAttribute("page", varname, use);
				}
			}
			return ProviderRetval.Ok;
		}

		private ProviderRetval _TagUnsubst(IDictionary hAttributes)
		{
			if (hAttributes != null)
			{
				string alias = (string)hAttributes["alias"];
				if (!string.IsNullOrEmpty(alias))
				{
					string varname = "_$subst$_" + alias;
					MainClass.RemoveAttribute("page", varname);
				}
			}
			return ProviderRetval.Ok;
		}

		/// <summary>
		/// Renders a list from a data class. Without an alias, SplitKeyword splits the keyword into
		/// alias and keyword. With no keyword the class's default select list is used. Otherwise
		/// the remaining attributes, "type" and "group" included, are passed as parameters to the
		/// keyword's list.
		/// </summary>
		private ProviderRetval _TagOptionList(IDictionary attributes, ScriptRunContext runContext)
		{
			if (attributes != null)
			{
				string alias = (string)attributes["alias"];
				string scope = (string)attributes["scope"];
				string listKeyword = (string)attributes["keyword"];
				string blank = (string)attributes["includeblank"];
				string current = (string)attributes["current"];
				string listType = (string)attributes["type"];
				string listGroup = (string)attributes["group"];

				bool includeBlankOption = false;
				if (!string.IsNullOrEmpty(blank))
				{
					// Only "t", "true", "y", "yes" and "1" (any case) add the blank option; every
					// other value leaves it out.
					includeBlankOption =
						blank.Equals("t", StringComparison.OrdinalIgnoreCase) ||
						blank.Equals("true", StringComparison.OrdinalIgnoreCase) ||
						blank.Equals("y", StringComparison.OrdinalIgnoreCase) ||
						blank.Equals("yes", StringComparison.OrdinalIgnoreCase) ||
						blank.Equals("1", StringComparison.OrdinalIgnoreCase);
				}

				if (string.IsNullOrEmpty(alias))
				{
					string[] parsedListKeyword = Utilities.SplitKeyword(listKeyword);
					if (parsedListKeyword != null)
					{
						alias = parsedListKeyword[0];
						listKeyword = parsedListKeyword[1];
					}
				}

				HtxDataClass dataClass = _GetDataClass(scope, alias);
				if (dataClass != null)
				{
					ListDictionary selectList = new ListDictionary();
					if (string.IsNullOrEmpty(listKeyword))
						dataClass.GetSelectList(selectList);
					else
					{
						ListDictionary parameters = new ListDictionary();
						foreach (DictionaryEntry attribute in attributes)
						{
							string key = (string)attribute.Key;
							if (key != "alias" && key != "scope" && key != "keyword" && key != "includeblank" && key != "current")
								parameters.Add(key, attribute.Value);
						}
						int keywordId = dataClass.GetKeywordId(listKeyword);
						dataClass.GetSelectList(keywordId, parameters, selectList);
					}

					// type "radio" (any case) renders radio inputs named by "group". Any other
					// type renders option elements, and only those honour includeblank.
					if (string.Equals(listType, "radio", StringComparison.OrdinalIgnoreCase))
						runContext.Result = GetHtmlRadioList(selectList, current, listGroup);
					else
						runContext.Result = GetHtmlOptionList(selectList, current, includeBlankOption);
				}
			}
			return ProviderRetval.Ok;
		}

		/// <summary>
		/// Reads a file through GetFileContent, puts its text into the result, and records in page
		/// attribute "__tagTextHasResult" whether the content was non-empty ("true"/"false").
		/// </summary>
		private ProviderRetval _TagText(IDictionary hAttributes, ScriptRunContext runContext)
		{
			string fileArea = hAttributes.Get("filearea", (string)null);
			string location = hAttributes.Get("location", (string)null);
			string path = hAttributes.Get("path", (string)null);
			string dir = hAttributes.Get("dir", (string)null);
			string name = hAttributes.Get("name", (string)null);
			int length = hAttributes.Get("length", -1);

			string fileContent = GetFileContent(fileArea, path, dir, name, location, length);
			MainClass.SetAttribute("page", "__tagTextHasResult", string.IsNullOrEmpty(fileContent) ? "false" : "true");
			runContext.Result = fileContent;

			return ProviderRetval.Ok;
		}

		/// <summary>
		/// Steps run in order: format if given, then transform, then clip or trim. An unrecognised
		/// transform leaves the text unchanged.
		/// </summary>
		private static ProviderRetval _TagWrite(IDictionary hAttributes, ScriptRunContext runContext)
		{
			int length = hAttributes.Get("length", -1);
			string strtowrite = hAttributes.Get<object>("value", null)?.ToString();
			string format = hAttributes.Get("format", (string)null);

			if (!string.IsNullOrEmpty(format))
			{
				// The culture is cloned before the currency symbol is cleared, so the shared
				// library culture is not altered while "C" formats print the number without a
				// symbol.
				var noCurCultureInfo = Domain.MainClass.Library.CultureInfo.Clone() as System.Globalization.CultureInfo;
				noCurCultureInfo.NumberFormat.CurrencySymbol = string.Empty;
				// Every attribute whose key starts with "value" becomes a format argument, taken
				// in the dictionary's enumeration order rather than by name.
				object[] formatparams = hAttributes.Cast<DictionaryEntry>().Where(x => x.Key?.ToString()?.StartsWith("value") == true).Select(x => x.Value).ToArray();

				// A bad format string or too few arguments makes the output an administrator
				// warning instead of text.
				try { strtowrite = string.Format(noCurCultureInfo, format, formatparams).Trim(); }
				catch (Exception fex) { strtowrite = CreateEvvilixHtmlWarning(fex.Message); }
			}

			if (!string.IsNullOrEmpty(strtowrite))
			{
				switch (hAttributes.Get("transform", (string)null)?.ToLower())
				{
					case "lower": case "lowercase": case "tolower": case "tolowercase":
						strtowrite = strtowrite.ToLower();
						break;
					case "upper": case "uppercase": case "toupper": case "touppercase":
						strtowrite = strtowrite.ToUpper();
						break;
					// ucfirst uppercases the first character and lowercases the rest, e.g. "hELLO"
					// becomes "Hello"; a single character is left as is. ucwords does the same per
					// space-separated word, e.g. "jOHN smith" becomes "John Smith".
					case "ucfirst": strtowrite = strtowrite.Length > 1 ? strtowrite.Substring(0, 1).ToUpper() + strtowrite.Substring(1).ToLower() : strtowrite; break;
					case "ucwords": case "ucword":
						strtowrite = string.Join(" ", strtowrite.Split(new[] { ' ' }).Select(x => x.Length > 1 ? x.Substring(0, 1).ToUpper() + x.Substring(1).ToLower() : x));
						break;
					case "escape": case "urlescape": case "urlencode": strtowrite = HttpUtility.UrlEncode(strtowrite); break;
					case "encode": case "htmlencode": strtowrite = HttpUtility.HtmlEncode(strtowrite); break;
					case "unescape": case "urlunescape": case "urlunencode": strtowrite = HttpUtility.UrlDecode(strtowrite); break;
					case "decode": case "htmldecode": strtowrite = HttpUtility.HtmlDecode(strtowrite); break;
				}
			}

			// A length of 0 or more clips the text with HtmlClip and ignores trim. Otherwise
			// "trim" set to "true" or "t" (any case) trims the text.
			runContext.Result = length > -1 ? Utilities.HtmlClip(strtowrite, length) :
				hAttributes.Get("trim", (string)null)?.ToLower() == "true" || hAttributes.Get("trim", (string)null)?.ToLower() == "t" ?
				(string)strtowrite?.Trim() : (string)strtowrite;

			return ProviderRetval.Ok;
		}

		/// <summary>
		/// Records the meta name or property and the output offset in single run-context slots;
		/// _TagMetaClose turns the body's output into the meta value.
		/// </summary>
		private static ProviderRetval _TagMeta(IDictionary hAttributes, ScriptRunContext runContext)
		{
			string name = hAttributes?["name"] as string;
			string property = hAttributes?["property"] as string;
			runContext.SetValue("meta-tag-name", name);
			runContext.SetValue("meta-tag-property", property);
			runContext.SetValue("meta-tag-start", runContext.OutputBuilder.Length);
			return ProviderRetval.Ok;
		}

		/// <summary>
		/// Cuts the body output, stores it as page attribute "__meta&lt;name&gt;", and hands it to
		/// the page builder service. Names map to title, description, keywords, head/header and
		/// foot/footer. Any other name becomes a meta tag, or a meta property when only "property"
		/// was given. Example: keywords "Red  Shoes" add "red" and "shoes".
		/// </summary>
		private ProviderRetval _TagMetaClose(ScriptRunContext runContext)
		{
			string name = runContext.GetValue("meta-tag-name") as string;
			object startobj = runContext.GetValue("meta-tag-start");
			bool isProperty = false;
			if (string.IsNullOrEmpty(name))
			{
				name = runContext.GetValue("meta-tag-property") as string;
				isProperty = true;
			}

			if (!string.IsNullOrEmpty(name))
			{
				int start = (int)startobj;
				int end = runContext.OutputBuilder.Length;
				if (end > start)
				{
					string value = runContext.OutputBuilder.ToString(start, end - start);
					runContext.OutputBuilder.Remove(start, end - start);
					MainClass.SetAttribute("page", "__meta" + name, value);

					IPageBuilderService pageBuilderService = Domain.Resolve<IPageBuilderService>();
					switch (name.ToLowerInvariant())
					{
						case "title": pageBuilderService.AppendTitle(value); break;
						case "description": pageBuilderService.AddDescription(value); break;
						case "keywords":
							foreach (string keyword in value.Split(' ').Where(x => !string.IsNullOrWhiteSpace(x)).Select(x => x.ToLowerInvariant()))
								pageBuilderService.AddKeywords(keyword);
							break;
						case "head": case "header":  pageBuilderService.AppendHeadContent(value); break;
						case "foot": case "footer": pageBuilderService.AppendFootContent(value); break;
						default:
							if (isProperty)
								pageBuilderService.AddMetaProperty(name, value);
							else
								pageBuilderService.AddMeta(name, value);
							break;
					}
				}
			}

			// SkipToClosing is returned whether or not anything was captured.
			return ProviderRetval.SkipToClosing;
		}

		/// <summary>
		/// Outputs an edit link only in visual edit mode. The defaults are the current module name,
		/// load page "PageDetails", the current page and target "_top". The module default is
		/// evaluated before the lookup, so CurrentModule must be set even when "module" is given.
		/// </summary>
		private ProviderRetval _TagVe(IDictionary hAttributes, ScriptRunContext runContext)
		{
			if (Main.VisualEditMode)
			{
				string guid = hAttributes.Get("guid", (string)null);
				string type = hAttributes.Get("type", (string)null);
				string module = hAttributes.Get("module", MainClass.Library.CurrentModule.Name);
				string load = hAttributes.Get("load", "PageDetails");
				string select = hAttributes.Get("itemselected", (string)null);
				string page = hAttributes.Get("page", Domain.GetCurrentPageName());
				string target = hAttributes.Get("target", "_top");

				runContext.Result = VisualEditLink(guid, load, module, page, type, select, target);
			}
			return ProviderRetval.Ok;
		}

		/// <summary>
		/// "page" builds "main.aspx?page=&lt;value&gt;" under the application path, and "url" is
		/// used as given; when both appear, the later one in enumeration wins. Every other
		/// attribute is appended as "&amp;key=value" without encoding. Example: page=home and
		/// lang=en give "&lt;app path&gt;main.aspx?page=home&amp;lang=en".
		/// </summary>
		private static ProviderRetval _TagRedirect(IDictionary hAttributes, ScriptRunContext runContext)
		{
			if (hAttributes != null)
			{
				string url = null;
				string arguments = null;

				foreach (DictionaryEntry attribute in hAttributes)
				{
					string key = (string)attribute.Key;
					if (key.Equals("page", StringComparison.OrdinalIgnoreCase))
						url = Domain.GetApplicationPath("main.aspx?page=") + attribute.Value;
					else if (key.Equals("url", StringComparison.OrdinalIgnoreCase))
						url = attribute.Value as string;
					else
						arguments += $"&{attribute.Key}={attribute.Value}";
				}

				if (!string.IsNullOrEmpty(url))
				{
					// Passing false to Redirect does not end the response, and SkipToClosing is
					// returned instead. Without a page or url nothing happens and Ok is returned.
					HttpContext.Current.Response.Redirect(url + arguments, false);
					return ProviderRetval.SkipToClosing;
				}
			}
			return ProviderRetval.Ok;
		}

		private static ProviderRetval _TagEscape(IDictionary hAttributes, ScriptRunContext runContext)
		{
			if (hAttributes != null)
			{
				string value = hAttributes["value"].Convert<string>();
				if (!string.IsNullOrEmpty(value))
				{
					string mode = hAttributes["mode"].Convert<string>();
					// With no mode, the value is HTML-encoded and apostrophes become "&rsquo;". An
					// unrecognised mode returns the value unchanged, and an empty value writes
					// nothing.
					if (string.IsNullOrEmpty(mode))
					{
						value = HttpUtility.HtmlEncode(value);
						value = value.Replace("'", "&rsquo;");
					}
					else if (string.Equals(mode, "html", StringComparison.OrdinalIgnoreCase))
					{
						value = HttpUtility.HtmlEncode(value);
					}
					else if (string.Equals(mode, "url", StringComparison.OrdinalIgnoreCase))
					{
						value = HttpUtility.UrlEncode(value);
					}
					else if (string.Equals(mode, "js", StringComparison.OrdinalIgnoreCase))
					{
						value = Utility.JsEncode(value);
					}
					else if (string.Equals(mode, "can", StringComparison.OrdinalIgnoreCase) || string.Equals(mode, "canonicalize", StringComparison.OrdinalIgnoreCase))
					{
						value = Linkifyer.CanonicalizeString(value);
					}
					runContext.Result = value;
				}
			}
			return ProviderRetval.Ok;
		}

		/// <summary>
		/// Reads the source-selecting attributes and removes them, so the remaining attributes are
		/// copied onto the img element by ImageTag. "returnsrc" and "async" are read but not
		/// removed, so they also appear as element attributes.
		/// </summary>
		private static ProviderRetval _TagImg(IDictionary hAttributes, ScriptRunContext runContext)
		{
			string pictureId = hAttributes.Get("picture", (string)null);
			string path = hAttributes.Get("path", (string)null);
			string directory = hAttributes.Get("dir", (string)null);
			string name = hAttributes.Get("name", (string)null);
			string source = hAttributes.Get("src", (string)null);
			string fileArea = hAttributes.Get("filearea", (string)null);
			string guid = hAttributes.Get("guid", (string)null);
			string defPictureId = hAttributes.Get("defpicture", (string)null);
			bool returnAbsoluteRef = hAttributes.Get("absolute", false);
			bool buildSourceOnly = hAttributes.Get("returnsrc", false);
			bool asyncMode = hAttributes.Get("async", false);

			hAttributes.Remove("location");
			hAttributes.Remove("picture");
			hAttributes.Remove("path");
			hAttributes.Remove("dir");
			hAttributes.Remove("name");
			hAttributes.Remove("src");
			hAttributes.Remove("filearea");
			hAttributes.Remove("guid");
			hAttributes.Remove("defpicture");
			hAttributes.Remove("absolute");

			runContext.Result = ImageTag(pictureId, path, directory, name, source, fileArea, guid, defPictureId, buildSourceOnly, returnAbsoluteRef, asyncMode, hAttributes);
			return ProviderRetval.Ok;
		}

		/// <summary>
		/// Opens an anchor to the view.aspx URL built by GetDocumentUrl, which requires "location".
		/// Attributes not removed below, "download" included, are copied onto the anchor unencoded.
		/// No URL means no opening tag.
		/// </summary>
		private static ProviderRetval _TagDocument(IDictionary attributes, ScriptRunContext runContext)
		{
			string path = (string)attributes["path"];
			string directory = (string)attributes["dir"];
			string name = (string)attributes["name"];
			string location = (string)attributes["location"];
			string download = (string)attributes["download"];

			string url = GetDocumentUrl(path, directory, name, location, download != null);
			if (url != null)
			{
				StringBuilder openTag = new StringBuilder();
				openTag.AppendFormat("<a href=\"{0}\"", url);

				attributes.Remove("path");
				attributes.Remove("dir");
				attributes.Remove("name");
				attributes.Remove("filearea");
				attributes.Remove("location");
				foreach (DictionaryEntry attribute in attributes)
				{
					openTag.AppendFormat(" {0}=\"{1}\"", attribute.Key, attribute.Value);
				}

				openTag.Append('>');
				runContext.Result = openTag.ToString();
			}
			return ProviderRetval.Ok;
		}

		private static ProviderRetval _TagDocumentClose(ScriptRunContext runContext)
		{
			runContext.Result = "</a>";
			return ProviderRetval.SkipToClosing;
		}

		/// <summary>
		/// A relative file name is joined to the application base directory. A missing file writes
		/// nothing. The file is read with Encoding.Default, with byte-order-mark detection enabled.
		/// </summary>
		private static ProviderRetval _TagInsert(IDictionary attributes, ScriptRunContext runContext)
		{
			string fileName = (string)attributes["file"];
			if (!string.IsNullOrEmpty(fileName))
			{
				if (!FileUtil.IsAbsoultePath(fileName))
					fileName = FileUtil.JoinPath(AppDomain.CurrentDomain.BaseDirectory, fileName);
				if (FileUtil.FileExist(fileName))
				{
					using (System.IO.StreamReader sr = new System.IO.StreamReader(fileName, Encoding.Default, true))
					{
						runContext.Result = sr.ReadToEnd();
					}
				}
			}
			return ProviderRetval.Ok;
		}

		/// <summary>
		/// A missing or non-numeric "code" leaves the response status untouched. Otherwise the
		/// status code and description are set on the current response.
		/// </summary>
		private ProviderRetval _TagHttpStatus(IDictionary attributes, ScriptRunContext runContext)
		{
			int errorCode = 0;
			if (!int.TryParse(attributes["code"] as string, out errorCode))
				return ProviderRetval.Ok;

			string errorMessage = attributes["message"] as string;

			Domain.Context.Response.StatusCode = errorCode;
			Domain.Context.Response.StatusDescription = errorMessage;

			return ProviderRetval.Ok;
		}

		/// <summary>
		/// Builds a URL from the attributes via IUrlProvider; "raw" set to true URL-decodes the
		/// result.
		/// </summary>
		private ProviderRetval _TagUrl(IDictionary hAttributes, ScriptRunContext runContext)
		{
			if (hAttributes.Get("raw", false))
				runContext.Result = HttpUtility.UrlDecode(Domain.Resolve<IUrlProvider>().GetUri(hAttributes));
			else
				runContext.Result = Domain.Resolve<IUrlProvider>().GetUri(hAttributes);

			return ProviderRetval.Ok;
		}

		/// <summary>
		/// Lower-cases the alias, replaces it with any page-level substitute from the subst tag,
		/// and asks MainClass for the data class in the scope. Example: after subst alias="list"
		/// use="products", alias "List" resolves to "products". An empty alias returns null.
		/// </summary>
		private HtxDataClass _GetDataClass(string strScope, string alias)
		{
			if (!string.IsNullOrEmpty(alias))
			{
				alias = alias.ToLower();
				string varname = "_$subst$_" + alias;
				string aliasbase = MainClass.GetAttribute<string>("page", varname, null);
				if (!string.IsNullOrEmpty(aliasbase))
					alias = aliasbase;

				return MainClass.GetDataClass(strScope, alias);
			}
			return null;
		}

		/// <summary>
		/// Applies the same lower-casing and substitution as _GetDataClass, so prepare under a
		/// substituted alias stores the class under the target alias and later lookups find it.
		/// </summary>
		private void _SaveDataClass(string strScope, string strAlias, HtxDataClass dataClass)
		{
			if (!string.IsNullOrEmpty(strAlias))
			{
				strAlias = strAlias.ToLower();
				string varname = "_$subst$_" + strAlias;
				string aliasbase = MainClass.GetAttribute<string>("page", varname, null);
				if (!string.IsNullOrEmpty(aliasbase))
					strAlias = aliasbase;

				MainClass.SetDataClass(strScope, strAlias, dataClass);
			}
		}

		/// <summary>
		/// Keys and values are written unencoded. An entry is selected when its key equals current,
		/// so a key of another type than current never matches. The blank option has value "0" and
		/// is selected when current is empty.
		/// </summary>
		public static string GetHtmlOptionList(IDictionary dict, string current, bool includeBlank)
		{
			StringBuilder strB = new StringBuilder();

			if (includeBlank)
			{
				if (string.IsNullOrEmpty(current))
					strB.AppendLine("<option value=\"0\" selected=\"selected\"></option>\n");
				else
					strB.AppendLine("<option value=\"0\"></option>\n");
			}

			if (dict != null)
			{
				foreach (DictionaryEntry entry in dict)
				{
					if (entry.Key.Equals(current))
						strB.AppendFormat("<option value=\"{0}\" selected=\"selected\">{1}</option>", entry.Key, entry.Value);
					else
						strB.AppendFormat("<option value=\"{0}\">{1}</option>", entry.Key, entry.Value);
				}
			}
			return strB.ToString();
		}

		/// <summary>
		/// Radio ids are the group name plus a running number: "group_0", "group_1" and so on. The
		/// entry matching current is checked; when none matches, the first entry is checked.
		/// Example: keys "A" and "B" with current "C" check "A".
		/// </summary>
		public static string GetHtmlRadioList(IDictionary dict, string current, string groupName)
		{
			StringBuilder retval = new StringBuilder();
			if (dict != null)
			{
				int count = 0;
				bool containsCurrent = dict.Keys.Cast<string>().Any(x => x == current);

				foreach (DictionaryEntry entry in dict)
				{
					string radioId = groupName + '_' + count++;
					retval.AppendFormat("<label for=\"{0}\">", radioId);
					retval.AppendFormat("<input type=\"radio\" name=\"{0}\" value=\"{1}\" id=\"{2}\"", groupName, entry.Key, radioId);

					if (entry.Key.Equals(current) || (!containsCurrent && count == 1))
						retval.Append(" checked=\"checked\"");

					retval.AppendFormat(" /><span>{0}</span></label>\n", entry.Value);
				}
			}

			return retval.ToString();
		}

		/// <summary>
		/// Returns null when loadPage is null. Otherwise it links to the admin page and appends
		/// guid, module, page, type and itemselected as query parameters, unencoded and only when
		/// non-null.
		/// </summary>
		public static string VisualEditLink(string guid, string loadPage, string module, string page, string type, string select, string target = "_top")
		{
			if (loadPage != null)
			{
				StringBuilder strB = new StringBuilder(255);

				strB.Append("<a class=\"ve-link\" href=\"");
				strB.Append(Domain.GetApplicationPath("/admin/admin.aspx?load="));
				strB.Append(loadPage);

				if (guid != null)
				{
					strB.Append("&guid=");
					strB.Append(guid);
				}

				if (module != null)
				{
					strB.Append("&module=");
					strB.Append(module);
				}

				if (page != null)
				{
					strB.Append("&page=");
					strB.Append(page);
				}

				if (type != null)
				{
					strB.Append("&type=");
					strB.Append(type);
				}

				if (select != null)
				{
					strB.Append("&itemselected=");
					strB.Append(select);
				}

				strB.Append("\" target=\"");
				strB.Append(target);

				strB.Append("\"><img id=\"visual-editing\" src=\"");
				strB.Append(Domain.GetApplicationPath("/Images/icon_edit.gif\" style=\"border: 0\" /></a>"));

				return strB.ToString();
			}
			return null;
		}

		/// <summary>
		/// Renders a text by id. func "guid" gives its Guid and "velink" a visual edit link. "link"
		/// gives an anchor when the text has a link, and "styletext" gives the styled localized
		/// text. Every other case gives the plain localized text. Administrators get "?&lt;id&gt;?"
		/// as the fallback for a text without content, others an empty string.
		/// </summary>
		private static string MakeTextEntity(string textId, string func)
		{
			string defaultValue = Domain.MainClass?.Library?.eShopSession?.User?.IsMemberOfGroup("Administrators") == true ?
				"?" + textId + "?" : string.Empty;
			Main main = Domain.MainClass;

			Text text = main.GetText(textId);
			if (text != null)
			{
				if (ObjectExtension.IsEqual(func, "guid"))
					return text.Guid;

				if (ObjectExtension.IsEqual(func, "velink"))
				{
					string loadPage;
					string module;
					string page;

					// Texts with Tag 1 are edited on the "GlobalTexts" admin page without module
					// or page. All others go to "PageDetails" with the current page and module.
					if (text.Tag == 1)
					{
						loadPage = "GlobalTexts";
						module = null;
						page = null;
					}
					else
					{
						loadPage = "PageDetails";
						page = Domain.GetCurrentPageName();
						module = main.Library.CurrentModule != null ? main.Library.CurrentModule.Name : null;
					}

					return !Main.VisualEditMode ? "" : VisualEditLink(text.Guid, loadPage, module, page, "TEXT", text.Name, "_top");
				}

				if (ObjectExtension.IsEqual(func, "link"))
				{
					string cssClass = text.Style != null ? text.Style.TrimStart('.') : null;
					string linkContent = text.Localized(false, defaultValue);

					// A text without a link skips the anchor and falls through to the plain
					// localized text below.
					if (!Link.IsNullOrEmpty(text.Link))
						return LinkAnchor(linkContent, cssClass, text.Link);
				}
				else if (ObjectExtension.IsEqual(func, "styletext"))
					return text.Localized(true, defaultValue);
			}
			else
			{
				// For a missing text, "guid" and "velink" return an empty string.
				if (func == "guid" || func == "velink")
					return string.Empty;
			}

			return text.Localized(false, defaultValue);
		}

		public static string LinkAnchor(string linkContent, string styleClass, Link link)
		{
			IUrlProvider urlProvider = Domain.Resolve<IUrlProvider>();

			StringBuilder buffer = new StringBuilder("<a");
			string url = urlProvider.GetUri(link);
			if (!string.IsNullOrEmpty(url))
				buffer.AppendFormat(" href=\"{0}\"", url);
			if (!string.IsNullOrEmpty(styleClass))
				buffer.AppendFormat(" class=\"{0}\"", styleClass);
			if (!string.IsNullOrEmpty(link.Target))
				buffer.AppendFormat(" target=\"{0}\"", link.Target);

			// "<a" alone is two characters, so a longer buffer means href, class or target was
			// added. Without any of them the content is returned without an anchor.
			if (buffer.Length > 2)
			{
				buffer.AppendFormat(">{0}</a>", linkContent);
				return buffer.ToString();
			}
			else
				return linkContent;
		}

		/// <summary>
		/// Resolves an image URL from the first source present: picture id, guid, fileArea with
		/// name, path/dir/name, then src, then the default picture. In async mode the URL points at
		/// view.aspx. The result is made application-rooted and optionally absolute. With
		/// returnsrc, or when nothing resolves, the URL or null is returned as is. Otherwise an img
		/// element is built, wrapped in the image's link and followed by a visual edit link.
		/// </summary>
		public static string ImageTag(string pictureId, string path = null, string directory = null, string name = null, string source = null, string fileArea = null, string guid = null, string defPictureId = null,
			bool buildSourceOnly = false, bool returnAbsoluteRef = false, bool asyncMode = false, IDictionary attributes = null)
		{
			Image image = null;
			string retval = null;
			bool canFilterWithCache = true;

			Main main = Domain.MainClass;
			if (!string.IsNullOrEmpty(pictureId))
			{
				image = main.GetImage(pictureId);
				ImageFile imageFile = main.GetImageFile(image);
				if (imageFile != null)
				{
					if (asyncMode)
						retval = "view.aspx?img=" + HttpUtility.UrlEncode(imageFile.FileName);
					else
						retval = Utility.GetFileFromFusion("Images", imageFile.FileName);
				}
			}
			else if (!string.IsNullOrEmpty(guid))
			{
				image = Domain.Configuration.GetObjectByGuid(guid) as Image;
				ImageFile imageFile = main.GetImageFile(image);
				if (imageFile != null)
				{
					if (asyncMode)
						retval = "view.aspx?img=" + HttpUtility.UrlEncode(imageFile.FileName);
					else
						retval = Utility.GetFileFromFusion("Images", imageFile.FileName);
				}
			}
			else if (fileArea != null && name != null)
			{
				if (asyncMode)
					retval = "view.aspx?img=" + HttpUtility.UrlEncode(name) + "&type=" + HttpUtility.UrlEncode(fileArea);
				else
					retval = Utility.GetFileFromFusion(fileArea, name);
			}
			else if (path != null || directory != null || name != null)
			{
				path = FileUtil.JoinPath(path, directory);
				path = FileUtil.JoinPath(path, name);

				if (asyncMode)
				{
					// The path-based async URL carries "Config|<path>" encrypted with
					// RijndaelStandard, keyed by the connection configuration password, then
					// URL-encoded.
					string key = Domain.eShopClient.ConnectionConfig.PlainTextPassword;
					using (RijndaelStandard r = new RijndaelStandard(key, 128))
					{
						string buf = FileServerType.Config + "|" + path;
						buf = r.Encrypt(buf);
						retval = "view.aspx?src=" + HttpUtility.UrlEncode(buf);
					}
				}
				else
				{
					retval = Utility.GetFile(FileServerType.Config, path);
				}
			}

			if (retval == null && source != null)
			{
				// src is tried first inside the theme folder, then as given, and each candidate is
				// checked on disk. Neither existing leaves the URL null.
				string sourceInTheme = Domain.ThemeFolderPath + source.TrimStart('/');
				if (System.IO.File.Exists(HttpContext.Current.Server.MapPath(sourceInTheme)))
					retval = sourceInTheme;
				else if (System.IO.File.Exists(HttpContext.Current.Server.MapPath(source)))
					retval = source;
				// Once src is given, cache-prefix stripping is turned off for the rest of this
				// call.
				canFilterWithCache = false;
			}

			if (retval == null && defPictureId != null)
			{
				image = main.GetImage(defPictureId);
				ImageFile imageFile = main.GetImageFile(image);
				if (imageFile != null)
					retval = Utility.GetFileFromFusion("Images", imageFile.FileName);
			}

			if (retval != null && canFilterWithCache && !asyncMode)
			{
				// The file helpers' results are expected to start with the persistent cache path.
				// That prefix is removed and backslashes become forward slashes, turning the file
				// path into a web path.
				retval = retval.Remove(0, Domain.PersistentCache.CachePath.Length);
				retval = retval.Replace('\\', '/');
			}

			if (retval != null && !retval.StartsWith("/"))
				retval = Domain.GetApplicationPath(retval);

			// Resolved against the current request URL, so the scheme and host come from that
			// request.
			if (returnAbsoluteRef && retval != null)
				retval = new Uri(Domain.Context.Request.Url, retval).ToString();

			if (buildSourceOnly || retval == null)
				return retval;

			StringBuilder imageTag = new StringBuilder();

			imageTag.AppendFormat("<img src=\"{0}\"", retval);

			if (attributes != null)
			{
				foreach (DictionaryEntry attribute in attributes)
					imageTag.AppendFormat(" {0}=\"{1}\"", attribute.Key, attribute.Value);
			}

			// The image's own style is written after the copied attributes.
			if (image != null && image.Style != null)
				imageTag.AppendFormat(" style=\"{0}\"", image.Style);
			imageTag.Append(" />");

			if (image != null)
			{
				if (!Link.IsNullOrEmpty(image.Link))
					imageTag = new StringBuilder(LinkAnchor(imageTag.ToString(), null, image.Link));
			}

			if (Main.VisualEditMode && image != null)
			{
				string veLink = VisualEditLink(image.Guid, "PageDetails", main.Library.CurrentModule?.Name, Domain.GetCurrentPageName(), "IMAGE", null, "_top");
				imageTag.Append(veLink);
			}

			return imageTag.ToString();
		}

		/// <summary>
		/// location "http" or "file" selects that server type, and anything else uses Config. With
		/// a fileArea, the file is looked up by name only and path and dir are ignored. A read
		/// failure is logged and leaves the content empty. When no file path is found, the result
		/// is an empty string.
		/// </summary>
		public static string GetFileContent(string fileArea, string path, string dir, string name, string location = null, int length = -1)
		{
			FileServerType location_type;

			if (ObjectExtension.IsEqual(location, "http"))
				location_type = FileServerType.Http;
			else if (ObjectExtension.IsEqual(location, "file"))
				location_type = FileServerType.File;
			else
				location_type = FileServerType.Config;

			string filePath;
			if (string.IsNullOrEmpty(fileArea))
			{
				string buf = FileUtil.JoinPath(path, dir);
				buf = FileUtil.JoinPath(buf, name);
				filePath = Utility.GetFile(location_type, buf);
			}
			else
				filePath = Utility.GetFileFromFusion(fileArea, name);

			string content = string.Empty;
			if (filePath != null)
			{
				try
				{
					using (System.IO.StreamReader sr = new System.IO.StreamReader(filePath, Encoding.Default, true))
					{
						content = sr.ReadToEnd();
					}
				}
				catch (Exception ex)
				{
					Logging.Log(LogContent.Error, "Unable to read from: " + filePath, ex);
				}

				// Content read from the file passes through GetMemoText for the current culture,
				// then through HtmlClip when length is 0 or more.
				content = Utility.GetMemoText(content, Domain.MainClass.Library.CurrentCulture);
				content = length > -1 ? Utilities.HtmlClip(content, length) : content;
			}
			return content;
		}

		/// <summary>
		/// Needs a location and at least one of path, dir or name, otherwise null is returned.
		/// "location|path" is encrypted with RijndaelStandard, keyed by the connection
		/// configuration password, and passed URL-encoded to view.aspx. download adds
		/// "&amp;method=download".
		/// </summary>
		public static string GetDocumentUrl(string path, string dir, string name, string location, bool download)
		{
			if (path != null || dir != null || name != null)
			{
				if (location != null)
				{
					path = FileUtil.JoinPath(path, dir);
					path = FileUtil.JoinPath(path, name);

					string metaInfo;
					using (RijndaelStandard r = new RijndaelStandard(Domain.eShopClient.ConnectionConfig.PlainTextPassword, 128))
					{
						metaInfo = r.Encrypt(location + "|" + path);
					}

					StringBuilder strAddr = new StringBuilder(Domain.GetApplicationPath("view.aspx?src="));
					strAddr.Append(HttpUtility.UrlEncode(metaInfo));

					if (download)
						strAddr.Append("&method=download");

					return strAddr.ToString();
				}
			}
			return null;
		}

		public static string SpanText(string text, string styleName) =>
			$"<span class=\"{styleName}\">{text}</span>";

		/// <summary>
		/// Resolves a control path to an application-relative path and wraps it with its query
		/// string in the control marker. Paths starting with "~/" are kept. Otherwise leading
		/// slashes are trimmed, and paths starting with "Themes" just get "~/". Any other path is
		/// checked on disk in the theme folder, then "Plugins/", then "Plugins/Plugin."; if none
		/// exists, it becomes "~/" + path. An exception yields an administrator warning.
		/// </summary>
		internal static string GetControlIncludeScript(string controlPath, List<KeyValuePair<string, string>> parameters)
		{
			try
			{
				string skinsPath = "~/";
				if (!controlPath.StartsWith(skinsPath))
				{
					controlPath = controlPath.TrimStart('/');
					if (!controlPath.StartsWith("Themes", StringComparison.OrdinalIgnoreCase))
					{
						string skinUrl = "~/" + Domain.ThemeFolderPath + controlPath;
						if (System.IO.File.Exists(HttpContext.Current.Server.MapPath(skinUrl)))
							skinsPath += Domain.ThemeFolderPath;
						else if (System.IO.File.Exists(HttpContext.Current.Server.MapPath("~/Plugins/" + controlPath)))
							skinsPath += "Plugins/";
						else if (System.IO.File.Exists(HttpContext.Current.Server.MapPath("~/Plugins/Plugin." + controlPath)))
							skinsPath += "Plugins/Plugin.";
					}

					controlPath = skinsPath + controlPath;
				}

				string queryStringParamers = null;
				if (parameters != null && parameters.Count > 0)
				{
					// Keys and values are URL-encoded and joined with "&", and the trailing
					// separator is removed. Example: a=1 and b="x y" give "?a=1&b=x+y&", then
					// "?a=1&b=x+y".
					queryStringParamers = parameters.Aggregate("?", (current, parameter) => current +
																							HttpUtility.UrlEncode(parameter.Key) + '=' +
																							HttpUtility.UrlEncode(parameter.Value) + '&');

					// Remove last seperator.
					queryStringParamers = queryStringParamers.Remove(queryStringParamers.Length - 1);
				}

				return AspControlPrefix + controlPath + queryStringParamers + AspControlSuffix;
			}
			catch (Exception ex)
			{
				return CreateEvvilixHtmlWarning($"Unable to include control '{controlPath}'. {ex.Message}.");
			}
		}

		/// <summary>
		/// Forwards with no parameters, so the marker carries no query string.
		/// </summary>
		[Obsolete("Use GetControlIncludeScript(string,List<KeyValuePair<string, string>>) instead.")]
		internal static string GetControlIncludeScript(string controlPath) =>
			GetControlIncludeScript(controlPath, (List<KeyValuePair<string, string>>)null);
	}
}
