using LightInject;
using Newtonsoft.Json;
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Web;
using System.Web.Hosting;
using System.Web.Http;
using System.Web.Http.Dependencies;
using System.Web.SessionState;
using Evvilix.eShop.Lib;
using Evvilix.eShop.Lib.Configuration;
using Evvilix.eShop.Web.Base.Extensions;
using Evvilix.eShop.Web.Base.Plugins;
using Evvilix.eShop.Web.Base.Plugins.Events;
using Evvilix.Fusion.Lib;
using Evvilix.Sys.Lib;
using Evvilix.Sys.Lib.Collection;
using Evvilix.Sys.Lib.Convert;
using Evvilix.Sys.Lib.Log;
using Evvilix.Sys.Lib.Messaging;
using Evvilix.Sys.Lib.Template;
using Evvilix.Sys.Lib.Utils;
using Evvilix.Sys.Lib.Xml;

namespace Evvilix.eShop.Web.Base
{
	/// <summary>
	/// The Evvilix eShop controller object that handles all Evvilix eShop data
	/// classes and routines in a web session
	/// </summary>
	[Serializable]
	public sealed class Main : IDisposable
	{
		/// <summary>
		/// Holds information about authentication in the guest cache
		/// </summary>
		public class AuthenticationCacheEntry
		{
			/// <summary>
			/// Gets or sets the eShopUser
			/// </summary>
			/// <value>User</value>
			public eShopUser User { get; set; }

			/// <summary>
			/// Gets or sets a value indicating whether [import profile supported]
			/// </summary>
			/// <value>
			///   <c>true</c> if [import profile supported]; otherwise, <c>false</c>.
			/// </value>
			public bool ImportProfileSupported { get; set; }
		}
		#region Fields (static)

		/// <summary>
		/// Cache: webuserno -> webuser
		/// </summary>
		private static readonly ZLazyConcurrentDictionary<string, BaseDataClass> GuestWebUserCache =
			new ZLazyConcurrentDictionary<string, BaseDataClass>();

		/// <summary>
		/// Cache: customerno -> customer
		/// </summary>
		private static readonly ZLazyConcurrentDictionary<int, BaseDataClass> GuestCustomerCache =
			new ZLazyConcurrentDictionary<int, BaseDataClass>();

		/// <summary>
		/// Cache: guest WebUser number -> (eShopUser, ImportProfileSupported)
		/// </summary>
		private static readonly ZLazyConcurrentDictionary<string, AuthenticationCacheEntry> GuestAuthenticationCache =
			new ZLazyConcurrentDictionary<string, AuthenticationCacheEntry>();

		#endregion

		#region Fields

		private bool _disposed;

		#endregion

		#region Constructors and Destructors

		/// <summary>
		/// Creates a new Main.
		/// </summary>
		private Main()
		{
			Library = new BaseLibrary();
			Id = Guid.NewGuid().ToString();

			// The constructor always issues a random token, so "hashsalt" exists before any logon,
			// and Logon receives this value.
			SetSecurityToken();
		}

		#endregion

		#region Other public methods

		/// <summary>
		/// Creates a new instance of the main class
		/// </summary>
		/// <returns>Main controller</returns>
		public static Main Create()
		{
			// Creating a Main needs a session. Without an HttpContext or session state, null is
			// returned and nothing is stored.
			if (Domain.Context != null)
			{
				HttpSessionState session = Domain.Context.Session;

				if (session != null)
				{
					// Any previous controller in the session is disposed before it is replaced, so
					// its library does not outlive the swap.
					session["evvilix.main"].DisposeObject();

					var main = new Main();

					session["evvilix.main"] = main;

					// Routine classes are loaded on the shared servers each time a controller is
					// created, not once per application.
					LoadRoutineClasses();

					return main;
				}
			}

			return null;
		}

		#endregion

		#region IDisposable implementation

		/// <summary>
		/// Releases unmanaged resources and performs other cleanup operations before the
		/// <see cref="Main"/> is reclaimed by garbage collection .
		/// </summary>
		public void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		}

		#endregion

		#region Other private methods

		/// <summary>
		/// Does the actual work of releasing the resources of this instance.
		/// </summary>
		/// <param name="disposing">
		/// If this parameter is true, the method is called by its client.
		/// If it is false the method is called by the garbage collector.
		/// </param>
		private void Dispose(bool disposing)
		{
			// Don't dispose more than once
			if (!_disposed)
			{
				// Only an explicit Dispose touches the session. The finalizer may run without an
				// HttpContext, so it skips this step.
				if (disposing)
				{
					// Make sure the current thread no longer uses this instance anymore
					try { Domain.Context?.Session?.Remove("evvilix.main"); }
					catch { }
				}

				// Library is nulled after disposal, so any member used after Dispose throws
				// NullReferenceException.
				Library.DisposeObject();
				Library = null;

				_disposed = true;
			}
		}

		/// <summary>
		/// Releases unmanaged resources and performs other cleanup operations before the
		/// <see cref="Main"/> is reclaimed by garbage collection.
		/// </summary>
		~Main()
		{
			Dispose(false);
		}

		#endregion

		#region Properties

		/// <summary>
		/// Gets the Evvilix eShop library object
		/// </summary>
		/// <value>BaseLibrary</value>
		public BaseLibrary Library { get; private set; }

		/// <summary>
		/// Gets or sets a value indicating whether the objects should have text and picture links that are
		/// clickable and that lead to text/picture maintenance
		/// </summary>
		/// <value>true or false</value>
		public static bool VisualEditMode
		{
			// The value is stored per session as the string "true"; clearing it stores null rather
			// than "false".
			get => (string)HttpContext.Current.Session["visualedit"] == "true";

			set => HttpContext.Current.Session["visualedit"] = value ? "true" : null;
		}

		/// <summary>
		/// Determines if the current user is logged on as administrator
		/// </summary>
		public static bool AdministratorMode => Domain.MainClass?.Library?.eShopSession?.WebAdminConfiguration != null;

		/// <summary>
		/// Gets the SecurityToken
		/// </summary>
		public string SecurityToken { get; private set; }

		/// <summary>
		/// Gets the Id
		/// </summary>
		public string Id { get; private set; }

		/// <summary>
		/// Gets the script processor
		/// </summary>
		public ScriptProcessor ScriptProcessor => Domain.Resolve<ScriptProcessor>();

		/// <summary>
		/// Gets the configuration server.
		/// </summary>
		public static BaseServer ConfigServer => Domain.Resolve<BaseServer>("ConfigServer");

		/// <summary>
		/// Gets the erp configuration server.
		/// </summary>
		public static ErpBaseServer ErpServer => Domain.Resolve<ErpBaseServer>(Domain.Configuration?.GeneralConfiguration?.ClientType.ToString());
		#endregion

		#region eShop C# API

		#region Routine class manipulation methods

		/// <summary>
		/// Gets the server which should be used for routines supported by <see cref="BaseServer" />
		/// and <see cref="ErpBaseServer" />
		/// </summary>
		/// <param name="routine">The routine name without the type (ex. GetPage not <see cref="BaseServer.rtGetPage" />)</param>
		/// <returns></returns>
		public BaseServer GetServerRoutineClass(string routine)
		{
			// ConfigServer is asked first, so a routine supported by both servers always resolves
			// to ConfigServer.
			if (ConfigServer.IsSupportedRoutine(routine))
				return ConfigServer;

			if (ErpServer.IsSupportedRoutine(routine))
				return ErpServer;

			return null;
		}

		/// <summary>
		/// Gets the name of the routine associated with the specified page.
		/// </summary>
		/// <param name="page">The page name</param>
		/// <returns>Routine name</returns>
		public string GetRoutineNameForPage(string page) => ConfigServer.GetRoutineNameForPage(page)
			?? ErpServer.GetRoutineNameForPage(page);


		/// <summary>
		/// Prepares the routine class associated with the specified page.
		/// </summary>
		/// <param name="page">The page name</param>
		/// <returns>BaseRoutineClass</returns>
		public BaseRoutineClass PrepareRoutineClass(string page)
		{
			BaseRoutineClass routine = null;
			var routineName = GetRoutineNameForPage(page);

			// A routine already in the library's list is reused; a new one is created and cached
			// only when a server supports it. An unknown page returns null.
			if (routineName != null 
				&& !Library.RoutineClassList.TryGetValue(routineName, out routine))
			{
				var serverRoutineClass = GetServerRoutineClass(routineName);

				if (serverRoutineClass != null && serverRoutineClass.IsSupportedRoutine(routineName))
				{
					routine = serverRoutineClass.GetRoutineComponent(routineName);
					Library.RoutineClassList[routineName] = routine;
				}
			}

			return routine;
		}

		/// <summary>
		/// Gets the routine by matching names.
		/// </summary>
		/// <param name="routine">The routine.</param>
		/// <returns>BaseRoutineClass</returns>
		public BaseRoutineClass GetRoutineClassByName(string routine)
		{
			Library.RoutineClassList.TryGetValue(routine, out var rc);
			return rc;
		}

		#endregion

		#region Text/Image handling methods

		/// <summary>
		/// Retrieves a localized text
		/// </summary>
		/// <param name="textName">Text name</param>
		/// <returns>language text</returns>
		public string GetLanguageText(string textName)
			=> GetText(textName).Localized();

		/// <summary>
		/// Returns the text definition associated with the specified name
		/// </summary>
		/// <param name="textName">Text name</param>
		/// <returns>text definition</returns>
		public Text GetText(string textName)
		{
			Text text = null;

			if (Library.CurrentModule != null)
			{
				// Module texts override global texts. Tag records the source, 0 for module and 1
				// for global, and it is written onto the shared Text object, so the last lookup
				// wins.
				text = (Text)Library.CurrentModule.Texts[textName];

				if (text != null)
				{
					text.Tag = 0; //Found in module, not global
				}
			}

			if (text == null)
			{
				text = (Text)Domain.Configuration.Texts[textName];

				if (text != null)
				{
					text.Tag = 1; //Found in global, not module
				}
			}

			return text;
		}

		/// <summary>
		/// Used only for exceptions and page generation error handling.
		/// For template processing use ProcessText instead.
		/// </summary>
		public string GetGlobalLanguageText(string textName)
		{
			string[] userGroups = null;

			if (Library.eShopSession != null && Library.eShopSession.User != null)
			{
				userGroups = Library.eShopSession.User.UserGroups;
			}

			// Unlike GetText, this never looks at the current module and works before any logon,
			// because user groups stay null without a session.
			return Domain.Configuration.Texts.GetText(textName, Library.CurrentCulture, userGroups);
		}

		/// <summary>
		/// Returns the image definition associated with the specified name
		/// </summary>
		/// <param name="pictureId">Image id</param>
		/// <returns>Image definition</returns>
		public Image GetImage(string pictureId)
		{
			Image image = null;

			if (pictureId != null)
			{
				if (Library.CurrentModule != null)
				{
					image = (Image)Library.CurrentModule.Images[pictureId];
				}

				if (image == null)
				{
					image = (Image)Domain.Configuration.Images[pictureId];
				}
			}

			return image;
		}

		/// <summary>
		/// Returns the correct image file for the current culture and user groups.
		/// </summary>
		/// <param name="image">Image</param>
		/// <returns>Image file</returns>
		public ImageFile GetImageFile(Image image)
		{
			if (image == null)
			{
				return null;
			}

			string[] userGroups = null;
			var culture = Library.CurrentCulture;

			if (Library.eShopSession != null)
			{
				// This assumes a session always has a User; a session without one throws here,
				// whereas GetGlobalLanguageText checks for it.
				userGroups = Library.eShopSession.User.UserGroups;
			}

			return image.ImageFiles.GetImageFile(culture, userGroups);
		}
		#endregion

		#region Data class manipulation methods

		/// <summary>
		/// Gets an existing data class object for the specified table.
		/// </summary>
		/// <param name="table">The table name.</param>
		/// <returns>BaseDataClass</returns>
		public BaseDataClass GetDataClassForTable(string table)
		{
			Library.DataClassList.TryGetValue(table, out BaseDataClass dc);

			return dc;
		}


		/// <summary>
		/// Prepares the data class object associated with the specified table
		/// </summary>
		/// <param name="table">Table name</param>
		/// <returns>BaseDataClass</returns>
		public BaseDataClass PrepareDataClassForTable(string table)
		{
			BaseDataClass dc = GetDataClassForTable(table);

			if (dc == null)
			{
				// ConfigServer takes priority over ErpServer for tables both support.
				var server = ConfigServer.IsSupportedComponent(table)
					? ConfigServer
					: ErpServer.IsSupportedComponent(table)
						? ErpServer
						: null;

				if (server != null)
				{
					dc = server.GetDataComponent(table);

					if (dc != null)
					{
						dc.bdInitData();
						Library.DataClassList[table] = dc;
					}
				}
				else
				{
					Logging.Log(LogContent.Warning, "No server class supports this table name", "TableName: " + table);
				}
			}
			else
			{
				// A cached data class is reinitialised on every prepare, so callers always get its
				// initial state rather than leftover data.
				dc.bdInitData();
			}

			return dc;
		}

		/// <summary>
		/// Creates an empty instance for the table class specified, if such a
		/// table class is defined in the library
		/// </summary>
		/// <param name="dataClass">table class name</param>
		/// <returns>instance of table class</returns>
		public BaseDataClass CreateDataClass(string dataClass)
		{
			if (dataClass != null)
			{
				var server = ConfigServer.IsSupportedComponent(dataClass) 
					? ConfigServer 
					: ErpServer.IsSupportedComponent(dataClass) 
						? ErpServer 
						: null;

				if (server != null)
				{
					var dc = server.GetDataComponent(dataClass);

					if (dc != null)
					{
						dc.bdInitData();
						return dc;
					}
				}
			}

			return null;
		}

		/// <summary>
		/// Gets the data class with the specified scope and alias from the library.
		/// </summary>
		/// <param name="scope">The scope. Possible values are page, request, session</param>
		/// <param name="alias">The alias.</param>
		/// <returns>BaseDataClass</returns>
		public BaseDataClass GetDataClass(
			string scope,
			string alias)
		{
			// Data classes share the attribute dictionaries with plain attributes, so the "_$dc$_"
			// prefix keeps the aliases apart; for example alias "webuser" is stored as
			// "_$dc$_webuser".
			var key = "_$dc$_" + alias;
			object dc = null;

			// A null scope searches page, then request, then session and returns the first hit. An
			// unknown scope name returns null.
			if (scope == null)
			{
				if (!Library.PageAttributes.TryGetValue(key, out dc)
					&& !Library.RequestAttributes.TryGetValue(key, out dc))
				{
					Library.SessionAttributes.TryGetValue(key, out dc);
				}
			}
			else if (scope.Equals("page", StringComparison.OrdinalIgnoreCase))
			{
				Library.PageAttributes.TryGetValue(key, out dc);
			}
			else if (scope.Equals("request", StringComparison.OrdinalIgnoreCase))
			{
				Library.RequestAttributes.TryGetValue(key, out dc);
			}
			else if (scope.Equals("session", StringComparison.OrdinalIgnoreCase))
			{
				Library.SessionAttributes.TryGetValue(key, out dc);
			}

			return dc as BaseDataClass;
		}


		/// <summary>
		/// Sets a data class in the library with the specified scope and alias.
		/// </summary>
		/// <param name="scope">The scope: page, request, session</param>
		/// <param name="alias">The alias.</param>
		/// <param name="dataClass">The data class.</param>
		public void SetDataClass(
			string scope,
			string alias,
			BaseDataClass dataClass)
		{
			var key = "_$dc$_" + alias;

			if (scope == null)
			{
				scope = "page";
			}

			// The old entry in that scope is disposed first unless it is shared. Setting the same
			// unshared instance again therefore disposes the object that is about to be stored.
			RemoveDataClass(scope, alias);

			if (scope.Equals("page", StringComparison.OrdinalIgnoreCase))
			{
				Library.PageAttributes[key] = dataClass;
			}
			else if (scope.Equals("request", StringComparison.OrdinalIgnoreCase))
			{
				Library.RequestAttributes[key] = dataClass;
			}
			else if (scope.Equals("session", StringComparison.OrdinalIgnoreCase))
			{
				Library.SessionAttributes[key] = dataClass;
			}
		}


		/// <summary>
		/// Removes the data class from the library.
		/// </summary>
		/// <param name="scope">The scope: page, request, session</param>
		/// <param name="alias">The alias.</param>
		public void RemoveDataClass(
			string scope,
			string alias)
		{
			var key = "_$dc$_" + alias;

			var dataClass = GetDataClass(scope, alias);

			if (dataClass != null && dataClass.SharedDataClass == false)
			{
				dataClass.DisposeObject();
			}
			
			// Note the asymmetry: an empty scope clears all three scopes, but GetDataClass above
			// treats only null as "all", so "" finds nothing to dispose.
			if (string.IsNullOrEmpty(scope))
			{
				Library.PageAttributes.Remove(key);
				Library.RequestAttributes.Remove(key);
				Library.SessionAttributes.Remove(key);
			}
			else if (scope.Equals("page", StringComparison.OrdinalIgnoreCase))
			{
				Library.PageAttributes.Remove(key);
			}
			else if (scope.Equals("request", StringComparison.OrdinalIgnoreCase))
			{
				Library.RequestAttributes.Remove(key);
			}
			else if (scope.Equals("session", StringComparison.OrdinalIgnoreCase))
			{
				Library.SessionAttributes.Remove(key);
			}
		}

		/// <summary>
		/// Gets the or create set data class.
		/// </summary>
		/// <param name="dataClass">The data class.</param>
		/// <param name="scope">The scope.</param>
		/// <param name="alias">The alias.</param>
		/// <returns>BaseDataClass</returns>
		public BaseDataClass GetOrCreateSetDataClass(
			string dataClass,
			string scope,
			string alias)
		{
			var dc = GetDataClass(scope, alias);

			if (dc == null)
			{
				dc = CreateDataClass(dataClass);

				if (dc != null)
				{
					SetDataClass(scope, alias, dc);
				}
			}

			return dc;
		}
		#endregion

		#region Attribute manipulation methods

		/// <summary>
		/// Retrieves the attribute associated with the specified scope and name
		/// </summary>
		/// <param name="scope">Scope: page, request, session</param>
		/// <param name="name">Attribute name</param>
		/// <returns>attribute object</returns>
		public object GetAttribute(string scope, string name)
		{
			object attribute;

			// A null scope reads page, then request, then session, so a page value hides a session
			// value of the same name.
			if (scope == null)
			{
				if (!Library.PageAttributes.TryGetValue(name, out attribute)
					&& !Library.RequestAttributes.TryGetValue(name, out attribute))
				{
					Library.SessionAttributes.TryGetValue(name, out attribute);
				}
			}
			else if (scope.Equals("page", StringComparison.OrdinalIgnoreCase))
			{
				Library.PageAttributes.TryGetValue(name, out attribute);
			}
			else if (scope.Equals("request", StringComparison.OrdinalIgnoreCase))
			{
				Library.RequestAttributes.TryGetValue(name, out attribute);
			}
			else if (scope.Equals("session", StringComparison.OrdinalIgnoreCase))
			{
				Library.SessionAttributes.TryGetValue(name, out attribute);
			}
			else
			{
				attribute = null;
			}

			return attribute;
		}

		/// <summary>
		/// Gets the attribute cased to a particular type.
		/// </summary>
		/// <typeparam name="T">Type</typeparam>
		/// <param name="scope">The scope: page, request, session.</param>
		/// <param name="name">The name.</param>
		/// <param name="defaultValue">if set to <c>true</c> [default value].</param>
		/// <param name="provider">The provider.</param>
		/// <returns>Generic typed object</returns>
		public T GetAttribute<T>(
			string scope,
			string name,
			T defaultValue = default,
			IFormatProvider provider = null)
		{
			var data = GetAttribute(scope, name);

			if (data != null)
			{
				// The stored value is converted to T and defaultValue is passed along to that
				// conversion; a missing attribute returns defaultValue directly.
				return data.Convert(defaultValue, provider);
			}

			return defaultValue;
		}

		/// <summary>
		/// Retrieves the attribute associated with the specified scope and name,
		/// as a string.
		/// </summary>
		/// <param name="scope">Scope: page, request, session</param>
		/// <param name="name">attribute name</param>
		/// <returns>attribute string</returns>
		[Obsolete("Use GetAttribute<T>")]
		public string GetAttributeStr(string scope, string name) => GetAttribute<string>(scope, name);

		/// <summary>
		/// Sets an attribute with the specified scope and name and value
		/// </summary>
		/// <param name="scope">Scope: page, request, session</param>
		/// <param name="name">attribute name</param>
		/// <param name="value">attribute value</param>
		public void SetAttribute(string scope, string name, object value)
		{
			if (string.IsNullOrEmpty(scope))
			{
				scope = "page";
			}

			if (name != null)
			{
				// The name is removed from all three scopes before it is written, so it lives in
				// at most one scope. A null value therefore deletes it everywhere.
				Library.PageAttributes.Remove(name);
				Library.RequestAttributes.Remove(name);
				Library.SessionAttributes.Remove(name);

				if (value != null)
				{
					if (scope.Equals("page", StringComparison.OrdinalIgnoreCase))
					{
						Library.PageAttributes[name] = value;
					}
					else if (scope.Equals("request", StringComparison.OrdinalIgnoreCase))
					{
						Library.RequestAttributes[name] = value;
					}
					else if (scope.Equals("session", StringComparison.OrdinalIgnoreCase))
					{
						Library.SessionAttributes[name] = value;
					}
				}
			}
		}

		/// <summary>
		/// Removes an attribute with the specified scope and name.
		/// </summary>
		/// <param name="scope">Scope: page, request, session</param>
		/// <param name="name">attribute name</param>
		public void RemoveAttribute(string scope, string name)
		{
			if (name != null)
			{
				if (string.IsNullOrEmpty(scope))
				{
					Library.PageAttributes.Remove(name);
					Library.RequestAttributes.Remove(name);
					Library.SessionAttributes.Remove(name);
				}
				else if (string.Compare(scope, "page", true, CultureInfo.InvariantCulture) == 0)
				{
					Library.PageAttributes.Remove(name);
				}
				else if (string.Compare(scope, "request", true, CultureInfo.InvariantCulture) == 0)
				{
					Library.RequestAttributes.Remove(name);
				}
				else if (string.Compare(scope, "session", true, CultureInfo.InvariantCulture) == 0)
				{
					Library.SessionAttributes.Remove(name);
				}
			}
		}
		#endregion

		#region Template and module handling methods

		/// <summary>
		/// Returns the best template to use for processing a module
		/// of the specified name
		/// </summary>
		/// <param name="module">module</param>
		/// <returns>template</returns>
		public string TemplateForModule(Module module)
		{
			string result = null;

			if (module != null)
			{
				var design = Library?.eShopSession?.User?.Design;
				// The implementation is chosen by culture and design; a null design is passed as
				// is.
				ModuleImplementation implementation = module.Implementations.GetBestImplementation(Library.CurrentCulture, design);

				if (implementation != null)
				{
					if (implementation.Type == ImplementationType.ASCX)
					{
						result = EvvilixScriptProvider.GetControlIncludeScript(implementation.FileName);
					}
					else
					{
						var templateFile = Utility.GetFileFromFusion("Templates", implementation.FileName);

						if (templateFile != null)
						{
							try
							{
								// Encoding.Default is the machine's ANSI code page, and the true
								// flag lets a byte order mark override it.
								using (StreamReader reader = (new StreamReader(templateFile, Encoding.Default, true)))
								{
									result = reader.ReadToEnd();
								}
							}
							catch (Exception ex)
							{
								Logging.Log(LogContent.Exception, "TemplateForModule: Unable to read template file. " + ex.Message, ex.ToString());
								result = null;
							}
						}
						else
						{
							Logging.Log(LogContent.Warning, "No such template: " + implementation.FileName);
						}
					}
				}
				else
				{
					Logging.Log(LogContent.Warning, "No implementation for module", "Module: " + module.Name);
				}
			}

			return result;
		}

		/// <summary>
		/// Gets the module matching the specifed page.
		/// </summary>
		/// <param name="page">The page name</param>
		/// <param name="props">The included module properties</param>
		/// <returns>Module definition</returns>
		public Module GetModuleForPage(string page, IDictionary props = null)
		{
			string message = null;
			Module module = null;
			Page pageDef = (Page)Domain.Site.Pages[page];

			if (pageDef != null && pageDef.IncludeModules != null)
			{
				string design = null;

				if (Library.eShopSession != null && Library.eShopSession.User != null)
				{
					design = Library.eShopSession.User.Design;
				}

				// With no signed-in user, the include module is chosen for the design name
				// "ZeroCool".
				IncludeModule includeModule = pageDef.IncludeModules.GetEnabledIncludeModuleForDesign(design ?? "ZeroCool");

				if (includeModule != null)
				{
					module = (Module)Domain.Configuration.Modules[includeModule.Module];
					if (module != null)
					{
						if (props != null)
						{
							// Module properties are copied first and include-module properties
							// second, so for the same name the page's include setting wins.
							foreach (Property prop in module.Props)
							{
								props[prop.Name] = prop.Value;
							}
							foreach (Property prop in includeModule.Props)
							{
								props[prop.Name] = prop.Value;
							}
						}
					}
					else
					{
						message = string.Format("No such module: {0}, page: {1}", includeModule.Module, page);
					}
				}
				else
				{
					message = string.Format("No include module for design: {0}, page: {1}", design, page);
				}
			}
			else
			{
				message = string.Format("No such page: {0}", page);
			}

			// If page resolution fails, a module named exactly like the page is tried. The
			// collected message is logged only when that fallback fails as well.
			if (module == null)
			{
				module = (Module)Domain.Configuration.Modules[page];

				if (module != null)
				{
					if (props != null)
					{
						foreach (Property prop in module.Props)
						{
							props[prop.Name] = prop.Value;
						}
					}
				}
				else
				{
					Logging.Log(LogContent.Warning, message);
				}
			}

			return module;
		}

		/// <summary>
		/// Executes the template module scripting language with the
		/// template associated with the page
		/// </summary>
		/// <param name="page">Page name</param>
		/// <returns>returns execution result of script</returns>
		public string ProcessScript(string page)
		{
			var props = new Hashtable();
			Module module = GetModuleForPage(page, props);

			if (module == null)
			{
				Logging.Log(LogContent.Warning, "No module for page: " + page);
			}

			return ProcessScript(module, props);
		}

		/// <summary>
		/// Process template script
		/// </summary>
		/// <param name="module">Module</param>
		/// <param name="props">The included module props</param>
		/// <returns>Processed script</returns>
		public string ProcessScript(Module module, IDictionary props)
		{
			string result = null;

			ParsedScript parsedScript = GetParsedScript(module);

			if (parsedScript != null)
			{
				ScriptProcessor.ExecuteScript(parsedScript, ref result, props);
			}

			return result;
		}

		/// <summary>
		/// Gets the script associated with the specified module.
		/// </summary>
		/// <param name="module">The module.</param>
		/// <returns>Parsed script</returns>
		public ParsedScript GetParsedScript(Module module)
		{
			ParsedScript parsedScript = null;

			if (module != null && module.Name != null)
			{
				string design = null;

				if (Library.eShopSession != null && Library.eShopSession.User != null)
				{
					design = Library.eShopSession.User.Design;
				}

				// The cache key joins culture, design and module name with no separator, for
				// example "%ps:" + "en-US" + "" + "Cart". Different combinations could produce the
				// same key.
				var key = "%ps:" + Library.CurrentCulture + design + module.Name;

				// Administrators always reparse so edits show at once, but their parse still
				// overwrites the cached entry.
				if (AdministratorMode == false)
				{
					parsedScript = Domain.Cache[key] as ParsedScript;
				}

				// CurrentModule is set even when the script comes from the cache, because GetText
				// and GetImage use it during execution.
				Library.CurrentModule = module;

				if (parsedScript == null)
				{
					string template = TemplateForModule(Library.CurrentModule);

					if (template != null)
					{
						var parser = new ScriptParser(template);
						parsedScript = parser.ParseScript();
						Domain.Cache.Insert(key, parsedScript);
					}
				}

				if (parsedScript != null)
				{
					// The cached ParsedScript is shared, so "module" is reassigned on every use
					// before it runs.
					parsedScript.SetValue("module", Library.CurrentModule);
				}
			}

			return parsedScript;
		}
		#endregion

		#region Miscellaneous methods

		/// <summary>
		/// Gets the page name for the current request.
		/// </summary>
		/// <returns>the page name</returns>
		/// <remarks>Use <see cref="Domain.GetCurrentPageName"/> instead</remarks>
		[Obsolete("Use Domain.GetCurrentPageName() instead.")]
		public static string GetPageName() => Domain.GetCurrentPageName();

		/// <summary>
		/// Gets the administrator logon info from the global Confirguration class object.
		/// </summary>
		/// <param name="fWorkingConfigExists">if set to <c>true</c> [f working configuration exists].</param>
		/// <returns>ErrorCodes</returns>
		public static ErrorCodes GetAdminLogonInfo(out bool fWorkingConfigExists)
		{
			var session = new eShopSession(Domain.eShopClient);

			if (session.GetAdminLogonInfo(out fWorkingConfigExists))
			{
				return ErrorCodes.None;
			}

			// The same error as for bad credentials is returned, so callers cannot tell a lookup
			// failure from a refused logon.
			Logging.Log(LogContent.Error, "Failed to get administrator logon data. ");

			//Return same error as for bad credentials
			return ErrorCodes.AccessDenied;
		}

		#region Culture

		/// <summary>
		/// Sets the culture and restart web session if culture changes.
		/// </summary>
		/// <param name="culture">The culture.</param>
		public void SetCulture(string culture)
		{
			//No point in changing the culture if the language is not supported
			Library.CurrentCulture = culture;

			// An unsupported culture is first stored, then replaced by the site default, so the
			// cookie and listeners never see the unsupported value.
			if (!Domain.IsSupportedCulture(culture))
			{
				culture = Library.CurrentCulture = Domain.Site.DefaultCulture;
			}

			var cookie = new HttpCookie("Evvilix.eShop.LastCulture")
			{
				Value = culture,
				Expires = DateTime.Now.AddMonths(6)
			};

			Domain.Context.Response.Cookies.Add(cookie);

			OnChangeLanguage(culture);
		}

		/// <summary>
		/// Invalidates data class filters
		/// </summary>	
		public void InvalidateDataFilters()
		{
			foreach (BaseDataClass bDataClass in Library.DataClassList.Values)
			{
				bDataClass?.bdResetFilterCondition();
			}
		}
		#endregion

		#region Login related methods

		/// <summary>
		/// Called after login when the web user numbers and other user specific configuration data
		/// have been received. Sets the data classes and routines webusernumber and ostr1 attributes.
		/// </summary>
		public void OnLogonUser()
		{
			ConfigServer.OnLogonUser();
			ErpServer.OnLogonUser();

			foreach (BaseDataClass dataClass in Library.DataClassList.Values)
			{
				dataClass?.OnLogonUser();
			}

			foreach (BaseRoutineClass routineClass in Library.RoutineClassList.Values)
			{
				routineClass?.OnLogonUser();
			}
		}

		/// <summary>
		/// Logs in the current user, with the login ID and password provided. A new session
		/// is created and will be valid until the logoff method is called.
		/// </summary>
		/// <param name="loginId">The login identifier.</param>
		/// <param name="password">The password.</param>
		/// <param name="isChainCustomer">if set to <c>true</c> [is chain customer].</param>
		/// <returns>
		/// ErrorCodes.None if the login succeeds, otherwise ErrorCodes.AccessDenied.
		/// </returns>
		public ErrorCodes LogonUser(string loginId, string password, bool isChainCustomer = false)
		{
			var session = new eShopSession(Domain.eShopClient);

			// The pre-login security token is passed to Logon, so it has to be the token this
			// session issued, which the constructor or an earlier SetSecurityToken set.
			if (session.Logon(loginId, password, SecurityToken, isChainCustomer))
			{
				Library.eShopSession = session;

				HttpContext.Current.Response.Cookies.Add(new HttpCookie("Evvilix.eShop.Customer", loginId)
				{
					Expires = DateTime.Now.AddMonths(6)
				});

				// GetWebUser returns null when no row matches, and that null is still stored as
				// Library.WebUser and in session scope.
				Library.WebUser = GetWebUser(WebUserFields.WebuserNo, session.User.WebUserNo);

				OnLogonUser();

				SetDataClass("session", "webuser", Library.WebUser);
				// The token is renewed after logon, so forms rendered before logon carry the old
				// "hashsalt".
				SetSecurityToken();

				CreateSupportDataClass();
				SetDesignOverride();

				Domain.Resolve<IEventPublisher>().Publish<LogonUserEvent>(new LogonUserEvent()
				{
					UserId = session.User.UserId
				});
				return ErrorCodes.None;
			}

			// A failed logon clears any earlier session, so the visitor is left signed out rather
			// than kept as the previous user.
			Library.eShopSession = null;
			Logging.Log(LogContent.Error, "Login failed for " + loginId);
			return ErrorCodes.AccessDenied;
		}

		/// <summary>
		/// Logons as a guest user using the eShops default guest account.
		/// </summary>
		/// <returns>Error code</returns>
		public ErrorCodes LogonGuest() => LogonGuest(null);

		/// <summary>
		/// Guest sign-in: when the guest cache is on, one Authenticate request is sent per guest
		/// web user number and its result is shared by every guest session. Any failure in the
		/// factory throws, so no entry is stored and the next guest logon asks the server again.
		/// With the cache off, each guest session signs on by itself.
		/// </summary>
		private bool CachedAuthentication(eShopSession session, string webUserNo)
		{
			if (Domain.Configuration.GeneralConfiguration.UseGuestWebUserCache)
			{
				// The key falls back from the requested number to the active URL's guest user,
				// then the client's guest user, and finally "0", so a null webUserNo still gets a
				// stable cache key.
				var guestWebUser = webUserNo ?? Domain.Site?.ActiveUrl?.GuestWebUser ?? Domain.eShopClient.GuestWebUser ?? "0";

				var authEntry = GuestAuthenticationCache.GetOrAdd(guestWebUser, (guestUserNo) =>
				{
					var body = new MessageBody { ["GuestWebUser"] = guestUserNo };
					var responseAuth = Domain.eShopClient.SendRequestMessage(body, "eShop.WebUser", "Authenticate", 15000);

					if (responseAuth == null)
					{
						Logging.Log(LogContent.Exception, "Logon failed. No response from Fusion Server", null, Severity.Critical);
						throw new Exception("Logon failed. No response from Fusion Server");
					}
					else if (responseAuth.Head.ErrorCode == -9150)
					{
						Logging.Log(LogContent.Exception, "License troubles. ErrorCode: " + responseAuth.Head.ErrorCode, responseAuth.Head.ErrorMessage, Severity.Critical);
						throw new Exception("License troubles.");
					}
					else if (responseAuth.Head.ErrorCode != 0)
					{
						Logging.Log(LogContent.Exception, "Logon failed. ErrorCode: " + responseAuth.Head.ErrorCode, responseAuth.Head.ErrorMessage, Severity.Critical);
						throw new Exception("Logon failed");
					}

					return new AuthenticationCacheEntry
					{
						User = (eShopUser)responseAuth.Body["User"],
						ImportProfileSupported = (bool)responseAuth.Body["SupportImportProfile"]
					};
				});

				// Create a copy since all usage rely on setting user related properties
				if (authEntry != null && authEntry.User != null)
				{
					// The cached user is shared, so each session gets a clone; SetDesignOverride
					// and other per-session changes must never write into the cached instance.
					session.User = authEntry.User.Clone();
					session.ImportProfileSupported = authEntry.ImportProfileSupported;
					return true;
				}

				// An entry with no user is dropped so that the next guest logon authenticates
				// again instead of failing forever.
				GuestAuthenticationCache.TryRemove(guestWebUser, out var _);
				return false;
			}

			return session.Logon(webUserNo);
		}

		/// <summary>
		/// Logs on as guest.
		/// </summary>
		/// <param name="webUserNo">The web user no.</param>
		/// <returns>ErrorCodes</returns>
		public ErrorCodes LogonGuest(string webUserNo)
		{
			// LoginMode 0 never allows a guest logon, so this method returns AccessDenied in that
			// mode.
			var session = new eShopSession(Domain.eShopClient);
			
			// 0 = full access, 1,2,3 = guest access
			if (Domain.Configuration.GeneralConfiguration.LoginMode > 0
			    && CachedAuthentication(session, webUserNo))
			{
				Library.eShopSession = session;
				if (Domain.Configuration.GeneralConfiguration.UseGuestWebUserCache)
				{
					// Cached guest web users and customers are marked SharedDataClass, so
					// RemoveDataClass and a later SetDataClass of the same alias leave them
					// undisposed for the other sessions that hold them.
					Library.WebUser = GuestWebUserCache.GetOrAdd(session.User.UserId, (userId) =>
					{
						// If GetWebUser returns null here, the next line throws and the guest
						// cache stores nothing.
						var dataClass = GetWebUser(WebUserFields.WebuserNo, userId);
						dataClass.SharedDataClass = true;
						return dataClass;
					});

					// The customer cache is keyed by the web user's CustomerNo, so guest web users
					// that point to the same customer share one customer object.
					Library.Customer = GuestCustomerCache.GetOrAdd(Library.WebUser.bdGetInt(WebUserFields.CustomerNo), (customerno) =>
					{
						var cds = Domain.MainClass.CreateDataClass("customer");
						cds.bdSetFilterCondition(CustomerFields.Number, customerno);
						var result = cds.bdRequeryFilterCondition();
						if (result != ErrorCodes.None)
						{
							// A failed requery on the shared customer shuts down the application
							// before throwing; nothing is cached, so the lookup runs again on the
							// next request.
							HostingEnvironment.InitiateShutdown();
							throw new Exception($"customer.bdRequeryFilterCondition() failed with code {result}. Restarting Evvilix eShop.");
						}
						result = cds.bdFetchFirst();
						// The flag is set before the fetch check, yet a failed fetch still throws
						// and the object never enters the cache.
						cds.SharedDataClass = true;
						if (result != ErrorCodes.None)
							throw new Exception($"customer.bdFetchFirst() failed with code {result}");

						return cds;
					});
					SetDataClass("session", "customer", Library.Customer);
				}
				else
				{
					Library.WebUser = GetWebUser(WebUserFields.WebuserNo, session.User.WebUserNo);
				}

				// Guests are flagged after the web user and customer are set, so a throw from the
				// caches above leaves IsGuest unchanged while eShopSession has already been
				// replaced.
				Library.IsGuest = true;
				
				// New way of defining if current user is guest or not
				if (Domain.Configuration.GeneralConfiguration.OpenWebShop)
				{
					SetAttribute("session", "openwebshop", "yes");
				}

				if (Domain.Configuration.GeneralConfiguration.DirectOrder)
				{
					SetAttribute("session", "directorder", "yes");
				}

				// Just keep it so nothing breaks!...
				SetAttribute("session", "guestuser", "yes");

				// The order of steps matches LogonUser: servers and existing data classes are
				// notified before webuser is stored in session scope and before a new security
				// token, support class and design override are set.
				OnLogonUser();

				SetDataClass("session", "webuser", Library.WebUser);
				// A new token after logon means the token issued before logon no longer matches
				// the session's "hashsalt".
				SetSecurityToken();

				CreateSupportDataClass();
				SetDesignOverride();

				Domain.Resolve<IEventPublisher>().Publish<LogonUserEvent>(new LogonUserEvent()
				{
					IsGuest = Library.IsGuest,
					UserId = session.User.UserId
				});

				return ErrorCodes.None;
			}

			Library.eShopSession = null;
			Logging.Log(LogContent.Error, "Login of guest user failed.");
			return ErrorCodes.AccessDenied;
		}

		private void SetDesignOverride()
		{
			if (!string.IsNullOrEmpty(Domain.Site?.ActiveUrl?.Design))
			{
				Library.eShopSession.User.Design = Domain.Site.ActiveUrl.Design;
			}
			else if (!string.IsNullOrEmpty(Domain.Site?.Design))
			{
				Library.eShopSession.User.Design = Domain.Site.Design;
			}
		}

		private void CreateSupportDataClass() => SetDataClass("session", "support", CreateDataClass("support"));

		/// <summary>
		/// Sets the security token.
		/// </summary>
		/// <param name="values">The values ex. "LogonWebUser", "LogonAsUserNumber", ...</param>
		public void SetSecurityToken(params string[] values)
		{
			// With no values the token is a random GUID. With values it is their plain
			// concatenation, so for example ("LogonWebUser", "42") gives "LogonWebUser42", which
			// is predictable from its inputs.
			if (values == null || values.Length == 0)
			{
				SecurityToken = Guid.NewGuid().ToString();
			}
			else
			{
				SecurityToken = string.Concat(values);
			}

			// The token is mirrored into session scope as "hashsalt" so templates can read it.
			// SetAttribute first removes that name from every scope.
			SetAttribute("session", "hashsalt", SecurityToken);
		}
		#endregion

		#region Template processing engine utility methods

		/// <summary>
		/// Sets the request attribute list with attributes from the HttpContext request object.
		/// </summary>
		public void SetRequestAttributes()
		{
			if (Library.RequestAttributes != null)
			{
				Library.RequestAttributes.Clear();

				var request = HttpContext.Current.Request;

				if (request != null)
				{
					// Keys that are empty or start with "__" are skipped, which leaves out ASP.NET
					// fields like __VIEWSTATE. Query string pairs come first, then form pairs,
					// then route values; the loop writes them in that order, so for a duplicate
					// key the last source wins.
					var attributes = request.QueryString.Cast<string>()
												 .Where(key => !string.IsNullOrEmpty(key) && !key.StartsWith("__"))
												 .Select(key => new
						                         {
							                         Key = key,
							                         Value = request.QueryString[key]
						                         })
												 .Union(request.Form.Cast<string>()
													                .Where(key => !string.IsNullOrEmpty(key) && !key.StartsWith("__"))
													                .Select(key => new
						                                                   {
							                                                   Key = key,
							                                                   Value = request.Form[key]
						                                                   }))
												 .Union(request.RequestContext.RouteData.Values
															   .Select(value => new
								                               {
									                               value.Key,
									                               Value = value.Value.Convert<string>()
								                               }));

					foreach (var attr in attributes)
					{
						Library.RequestAttributes[attr.Key] = attr.Value;
					}

					// "httpMethod" is written last, so it overrides any request field with that
					// name.
					Library.RequestAttributes["httpMethod"] = request.HttpMethod;
				}
			}
		}

		/// <summary>
		/// Loads the list of routine classes.
		/// </summary>
		private static void LoadRoutineClasses()
		{
			ConfigServer.LoadRoutineClasses();
			ErpServer.LoadRoutineClasses();
		}

		/// <summary>
		/// Gets WebUser
		/// </summary>
		/// <param name="field">Field</param>
		/// <param name="oValue">Value</param>
		/// <returns>BaseDataClass</returns>
		private BaseDataClass GetWebUser(
			WebUserFields field,
			object oValue)
		{
			BaseDataClass dataClass = null;

			dataClass = CreateDataClass("webuser");

			if (dataClass != null)
			{
				dataClass.bdSetFilterCondition(field.ToString(), oValue);

				// Filter and fetch must both succeed; on failure the object is disposed and null
				// is returned, so callers must handle a null web user.
				if (dataClass.bdRequeryFilterCondition() != ErrorCodes.None ||
					dataClass.bdFetchFirst() != ErrorCodes.None)
				{
					dataClass.DisposeObject();
					dataClass = null;
				}
			}

			return dataClass;
		}
		#endregion

		#region Event Handlers

		/// <summary>
		/// Called when the language is changed.
		/// </summary>
		/// <param name="culture">The cultute.</param>
		private void OnChangeLanguage(string culture)
		{
			ConfigServer.OnChangeLanguage(culture);
			ErpServer.OnChangeLanguage(culture);

			foreach (BaseDataClass dataClass in Library.DataClassList.Values)
			{
				dataClass?.OnChangeLanguage(culture);
			}
		}
		#endregion
		#endregion
		#endregion
	}
}
