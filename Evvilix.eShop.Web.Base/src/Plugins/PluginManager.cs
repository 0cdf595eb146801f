/*
 * Finds plugins through description.json files under ~/Plugins and ~/Themes, copies their dlls
 * into a shadow folder and loads them by assembly name. Each plugin's outcome goes into shared
 * static lists: loaded, unsupported for the running version, or failed. Install state is kept as a
 * per-plugin file under ~/Config/Plugins holding "1" or "0", and changes to it set RestartPending.
 * Initialize fills the lists under the write lock and must run before GetPluginByName,
 * InstalledPlugins or EvvilixPlugin.MapPath can find anything.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Security;
using System.Threading;
using System.Web;
using System.Web.Compilation;
using System.Web.Hosting;
using System.Web.Routing;
using System.Web.UI;
using Evvilix.Sys.Lib.Log;

namespace Evvilix.eShop.Web.Base.Plugins
{
	/// <summary>
	/// A manager for plugins.
	/// </summary>
	public class PluginManager
	{
		// 系统不被信任
		static readonly bool IsMediumTrust;
		// 读写锁
		static readonly ReaderWriterLockSlim Locker;
		// 插件文件夹目录集合
		static readonly DirectoryInfo[] PluginFolders;
		// 影子复制目录
		static readonly DirectoryInfo ShadowCopyFolder;

		/// <summary>
		/// 成功加载的插件集合
		/// </summary>
		public static List<PluginStatement> LoadedPlugins;
		/// <summary>
		/// Plugins whose Supported list lacks the running version; their dlls are never loaded.
		/// </summary>
		public static List<PluginStatement> NotSupportedPlugins;

		/// <summary>
		/// 加入失败的插件
		/// </summary>
		public static List<KeyValuePair<PluginStatement, Exception>> FailedPlugins;

		/// <summary>
		/// Lower-case file-name prefixes of assemblies that IsValidAssemblyFileName refuses to load
		/// as plugin dlls.
		/// </summary>
		static readonly HashSet<string> KnownDlls = new HashSet<string>()
		{
			"evvilix.","payment.","newtonsoft.json.", "lightinject."
		};

		/// <summary>
		/// KnownDlls is initialised before this body runs. Under medium trust the shadow copies go
		/// to ~/App_Data/bin; otherwise they go to the ASP.NET dynamic directory.
		/// </summary>
		static PluginManager()
		{
			//静态构造函数最先执行
			// 中级信任时，IsMediumTrust=true
			IsMediumTrust =
				GetCurrentTrustLevel() == AspNetHostingPermissionLevel.Medium;

			// 创建一个线程安全的读者作者锁
			Locker =
				new ReaderWriterLockSlim();

			// 已加载的插件集合
			LoadedPlugins =
				new List<PluginStatement>();

			NotSupportedPlugins =
				new List<PluginStatement>();

			// 未能加载的插件集合
			FailedPlugins =
				new List<KeyValuePair<PluginStatement, Exception>>();

			// 处默认的插件文件夹外，还可以从主题文件夹加载插件
			PluginFolders =
				new[]
					{
						new DirectoryInfo(HostingEnvironment.MapPath("~/Plugins")),
						new DirectoryInfo(HostingEnvironment.MapPath("~/Themes"))
					};

			ShadowCopyFolder =
				IsMediumTrust
					? new DirectoryInfo(HostingEnvironment.MapPath("~/App_Data/bin"))
					: new DirectoryInfo(AppDomain.CurrentDomain.DynamicDirectory);
		}

		/// <summary>
		/// Matches PluginName ignoring case and returns null when nothing matches; by default only
		/// installed plugins are searched.
		/// </summary>
		public static PluginStatement GetPluginByName(string pluginName, bool includeNotInstalled = false)
		{
			if (includeNotInstalled)
			{
				return LoadedPlugins.FirstOrDefault(x => string.Equals(x.PluginName, pluginName, StringComparison.InvariantCultureIgnoreCase));
			}
			else
			{
				return InstalledPlugins.FirstOrDefault(x => string.Equals(x.PluginName, pluginName, StringComparison.InvariantCultureIgnoreCase));
			}
		}

		/// <summary>
		/// 加载插件
		/// </summary>
		public static void Initialize()
		{
			using (new WriteLockDisposable(Locker))
			{
				// 创建影子复制目录
				Directory.CreateDirectory(ShadowCopyFolder.FullName);

				// 创建插件文件夹
				foreach (var directoryInfo in PluginFolders)
					Directory.CreateDirectory(directoryInfo.FullName);

				// Under medium trust, stale copies are removed before new ones are written.
				EmptyShadowCopyFolderInMediumTrust();

				var currentVersion = Assembly.GetExecutingAssembly().GetName().Version;
				string currentVersionString = $"{currentVersion.Major}.{currentVersion.Minor}";
				//程序执行
				//循环加载程序所使用的各类型插件
				foreach (var plugin in LoadPlugins().OrderBy(x => x.Value.SortOrder))
				{
					try
					{
						// A null Supported list means no version restriction.
						if (plugin.Value.Supported != null)
						{
							if (!plugin.Value.Supported.Any(x => x == currentVersionString))
							{
								// 不支持当前版本
								NotSupportedPlugins.Add(plugin.Value);
								continue;
							}
						}

						//获取插件目录中的所有.dll文件
						var fileInfos = plugin.Key.GetFiles("*.dll");

						//关联的程序集 (first: the main assembly's GetTypes below binds its references, and a failed bind stays failed)
						foreach (var fileInfo in fileInfos.Where(x => !string.Equals(x.Name, plugin.Value.Assembly) && IsValidAssemblyFileName(x) && !IsAssemblyLoaded(x)))
						{
							LoadPluginAssembly(fileInfo, plugin.Value);
						}
						//从程序集中预先加载插件（主程序集）
						LoadPluginAssembly(
							fileInfos.FirstOrDefault(x => string.Equals(x.Name, plugin.Value.Assembly)) ?? throw new Exception($"Plugin main dll ({plugin.Value.Assembly}) is missing."), plugin.Value,
							true);
					}
					catch (Exception ex)
					{
						// Reached when the main dll is missing or something outside
						// LoadPluginAssembly throws; failures inside it are recorded there
						// instead.
						FailedPlugins.Add(new KeyValuePair<PluginStatement, Exception>(plugin.Value, ex));
						// For a plugin that was installed, this writes "0", so it stays
						// uninstalled on later loads.
						MarkPluginAsUninstalled(plugin.Value);
					}
				}
			}
		}

		/// <summary>
		/// 清空
		/// </summary>
		static void EmptyShadowCopyFolderInMediumTrust()
		{
			//不清空
			if (!IsMediumTrust)
			{
				// Under full trust the dynamic directory is left as it is.
				return;
			}

			//遍历影子复制目录中的所有dll文件
			foreach (var file in ShadowCopyFolder.GetFiles("*.dll", SearchOption.AllDirectories))
				//删除每个文件
				try
				{
					// A file that can't be deleted is renamed to a unique .old name and then
					// deleted; if that fails too, it stays in place.
					file.Delete();
				}
				catch (Exception)
				{
					try
					{
						//如果抛出异常，先将其重命名为一个随机生成的文件名，然后再删除这个文件
						var oldFile = $"{file.FullName}-{Guid.NewGuid()}.old";
						file.MoveTo(oldFile);
						File.Delete(oldFile);
					}
					catch (Exception)
					{
					}
				}
		}

		/// <summary>
		/// 指定文件是否已加载
		/// </summary>
		/// <param name="fileInfo">文件路径</param>
		/// <returns>是否已加载</returns>
		static bool IsAssemblyLoaded(FileInfo fileInfo)
		{
			// Compares the file name without extension, ignoring case, to each loaded assembly's
			// simple name: Foo.Bar.dll matches "Foo.Bar, Version=...". Any error counts as not
			// loaded.
			try
			{
				//获取不带路径与后缀的文件名
				var assemblyName = Path.GetFileNameWithoutExtension(fileInfo.FullName);

				//循环判断当前应用程序域中的所有程序集，检查是否存在与指定文件名相同的程序集
				return AppDomain.CurrentDomain.GetAssemblies().Any(ass =>
				{
					var name = ass.FullName.Split(',').FirstOrDefault();
					return name?.Equals(assemblyName, StringComparison.InvariantCultureIgnoreCase) ?? false;
				});
			}
			catch (Exception)
			{
				return false;
			}
		}

		public static List<PluginStatement> InstalledPlugins
		{
			get
			{
				// Builds a new filtered list on every call.
				return LoadedPlugins.Where(x => x.IsInstalled).ToList();
			}
		}

		/// <summary>
		/// 插件配置的存储路径
		/// </summary>
		static string PluginConfigPath
		{
			get
			{
				return HostingEnvironment.MapPath("~/Config/Plugins/");
			}
		}

		/// <summary>
		/// 指定插件是否已安装
		/// </summary>
		/// <param name="statement">插件声明信息</param>
		/// <returns>是否已安装</returns>
		static bool IsPluginInstalled(PluginStatement statement)
		{
			try
			{
				// The file is {SystemName}.config under ~/Config/Plugins, so SystemName must be
				// set before this runs.
				var filePath = GetPluginInstallFilePath(statement);
				// Only a file whose trimmed content is exactly "1" counts as installed; a missing
				// file, "0" or a read error all give false.
				return File.Exists(filePath) && File.ReadAllText(filePath)?.Trim() == "1";
			}
			catch (Exception)
			{
				return false;
			}
		}

		/// <summary>
		/// 获取指定插件的安装文件路径
		/// </summary>
		/// <param name="statement">插件声明信息</param>
		/// <returns>安装文件路径</returns>
		static string GetPluginInstallFilePath(PluginStatement statement)
		{
			//创建指向插件配置文件目录的文件夹
			Directory.CreateDirectory(PluginConfigPath);
			//以安装配置文件的方式返回插件配置的存储路径
			return Path.Combine(PluginConfigPath, $"{statement.SystemName}.config");
		}

		/// <summary>
		/// 标记指定插件已安装
		/// </summary>
		/// <param name="statement">插件声明信息</param>
		public static void MarkPluginAsInstalled(PluginStatement statement)
		{
			// Write errors propagate, and in that case neither the flag nor RestartPending
			// changes.
			File.WriteAllText(GetPluginInstallFilePath(statement), "1");
			statement.IsInstalled = true;
			RestartPending = true;
		}

		/// <summary>
		/// 标记指定插件为未安装
		/// </summary>
		/// <param name="statement">插件声明信息</param>
		public static void MarkPluginAsUninstalled(PluginStatement statement, bool temporary = false)
		{
			// Only an installed plugin is affected. A temporary change flips the in-memory flag
			// without touching the file or RestartPending.
			if (statement.IsInstalled)
			{
				if (!temporary)
				{
					try
					{
						Directory.CreateDirectory(PluginConfigPath);
						// A failed write is ignored, so the file can still hold "1" and the plugin
						// loads as installed next time.
						File.WriteAllText(GetPluginInstallFilePath(statement), "0");
					}
					catch (Exception)
					{

					}
					RestartPending = true;
				}

				statement.IsInstalled = false;
			}
		}

		/// <summary>
		/// 获取或设置一个值，指示应用程序是否正等待重新启动以应用新安装的偏好设置
		/// </summary>
		public static bool RestartPending { get; set; }

		/// <summary>
		/// 将指定程序集中的指定文件重写到另一个程序集
		/// </summary>
		/// <param name="source">源程序集</param>
		/// <param name="destination">目标程序集</param>
		private static void CopyAssembly(string source, string destination)
		{
			try
			{
				File.Copy(source, destination, true);
			}
			catch (Exception)
			{
				// If the overwrite fails and the destination exists, it is moved to a unique .old
				// name and the copy is retried; errors from the retry propagate. A failure with no
				// existing destination is swallowed.
				if (File.Exists(destination))
				{
					//如果目标程序集中存在相同名称的文件，则生成一个过期文件名，并使用这个文件名将原始文件移动一次
					var oldFile = $"{destination}.{Guid.NewGuid()}.old";
					File.Move(destination, oldFile);
					//再复制一次原文件
					File.Copy(source, destination, true);
				}
			}
		}

		/// <summary>
		/// 从指定位置加载程序集
		/// </summary>
		/// <param name="plugin">文件路径</param>
		/// <param name="statement"></param>
		/// <param name="isMainAssembly"></param>
		private static void LoadPluginAssembly(FileInfo plugin, PluginStatement statement, bool isMainAssembly = false)
		{
			if (plugin is null)
			{
				throw new ArgumentNullException(nameof(plugin));
			}

			//如果位置不指向有效的插件程序集
			if (!IsValidAssemblyFileName(plugin))
			{
				// This check also covers the main dll, so a main dll matching a KnownDlls prefix
				// leaves the plugin out of LoadedPlugins.
				return;
			}

			try
			{
				//实例化影子文件目录的文件夹
				var shadowCopyPlugFolder = Directory.CreateDirectory(ShadowCopyFolder.FullName);
				//获取文件的绝对路径
				var shadowCopiedPlug = new FileInfo(Path.Combine(shadowCopyPlugFolder.FullName, plugin.Name));
				//将原始文件复制到影子目录
				CopyAssembly(plugin.FullName, shadowCopiedPlug.FullName);

				if (isMainAssembly)
				{
					// TryLoadAssembly returns null on failure; the next line then throws and the
					// plugin is recorded in FailedPlugins.
					statement.Reference = TryLoadAssembly(shadowCopiedPlug);
					// Dots become dashes: Acme.Shipping.FedExPlugin gives
					// Acme-Shipping-FedExPlugin.
					statement.SystemName = statement.Reference.GetName().Name.Replace(".", "-");

					try
					{
						// Takes the single concrete IPlugin type's name and strips a trailing
						// "Plugin" (6 characters), so FedExPlugin gives FedEx. No such type, or
						// more than one, throws and falls to the catch.
						var pluginName = statement.Reference.GetTypes().Where(t => !t.IsAbstract && typeof(IPlugin).IsAssignableFrom(t)).SingleOrDefault().Name;
						if (pluginName.EndsWith("Plugin"))
						{
							pluginName = pluginName.Substring(0, pluginName.Length - 6);
						}

						statement.PluginName = pluginName;
					}
					catch (Exception)
					{
						// The fallback uses the last dash-separated part of SystemName, so
						// Acme-Shipping-FedExPlugin gives FedEx.
						var tmp = statement.SystemName.Split('-');
						var pluginName = tmp[tmp.Length - 1];
						if (pluginName.EndsWith("Plugin"))
						{
							pluginName = pluginName.Substring(0, pluginName.Length - 6);
						}
						statement.PluginName = pluginName;

					}
					statement.IsInstalled = IsPluginInstalled(statement);
					// This is the original folder, not the shadow copy, so MapPath resolves
					// against the plugin's own files.
					statement.PluginDirectory = Path.GetDirectoryName(plugin.FullName);
					if (!statement.IsInstalled)
					{
						MarkPluginAsUninstalled(statement);
						RestartPending = false;
					}

					if (string.IsNullOrEmpty(statement.ShortName))
					{
						// ShortName has a maxlength of 25!
						var trimmedName = statement.Name?.Replace("Evvilix", "").Trim();
						// Names longer than 22 characters have "Evvilix" removed and, if still too
						// long, are cut to 22 characters plus "...", which keeps them within 25.
						statement.ShortName = statement.Name?.Length > 22 ? (trimmedName.Length > 22 ? trimmedName.Substring(0, 22) + "..." : trimmedName) : statement.Name;
					}

					//在插件程序集中搜寻继承了ZpiderTheme的主题类型
					try
					{
						// The plugin counts as a theme only when exactly one concrete EvvilixTheme
						// type exists; several make SingleOrDefault throw, and that is only
						// logged.
						if (statement.Reference.GetTypes().Where(t => !t.IsAbstract && typeof(EvvilixTheme).IsAssignableFrom(t)).SingleOrDefault() != null)
						{
							statement.Type = PluginType.Theme;
						}
					}
					catch (Exception ex)
					{
						Logging.Log(LogContent.DetailedDebug, ex.Message, ex.ToString());
					}

					//添加到列表中加载的插件
					LoadedPlugins.Add(statement);
				}

				else
				{
					// A dependency dll is loaded and registered, but its result is discarded, so a
					// null here goes unnoticed.
					TryLoadAssembly(shadowCopiedPlug);
				}
			}
			catch (Exception ex)
			{
				//记录至未能加载的插件
				FailedPlugins.Add(new KeyValuePair<PluginStatement, Exception>(statement, ex));
			}
		}

		/// <summary>
		/// 加载插件
		/// </summary>
		/// <returns>已加载的插件集合</returns>
		private static IEnumerable<KeyValuePair<DirectoryInfo, PluginStatement>> LoadPlugins()
		{
			//获取所有插件目录中的配置文件信息
			var descriptionFiles =
				PluginFolders.SelectMany(x => x.GetFiles("description.json", SearchOption.AllDirectories));
			// Runs lazily: each description.json found recursively in the plugin folders yields
			// its containing folder paired with the parsed statement.
			foreach (var descriptionFile in descriptionFiles)
			{
				PluginStatement statement;
				try
				{
					statement = JsonConvert.DeserializeObject<PluginStatement>(File.ReadAllText(descriptionFile.FullName));
				}
				catch (Exception ex)
				{
					// Unreadable or invalid JSON is logged and skipped, and a file that
					// deserialises to null is skipped too.
					Logging.Log(LogContent.DetailedDebug, ex.Message, ex.ToString());
					continue;
				}
				if (statement == null)
				{
					continue;
				}
				yield return new KeyValuePair<DirectoryInfo, PluginStatement>(descriptionFile.Directory, statement);
			}
		}

		/// <summary>
		/// 检查指定文件名是否指向有效的插件程序集
		/// </summary>
		/// <param name="fileInfo">文件路径</param>
		/// <returns>是否有效</returns>
		static bool IsValidAssemblyFileName(FileInfo fileInfo)
		{
			// Lower-casing makes the prefix test case-insensitive, so Newtonsoft.Json.dll is
			// excluded.
			var name = fileInfo.Name.ToLower();
			if (KnownDlls.Any(x => name.StartsWith(x)))
			{
				return false;
			}

			// 暂且认为不含有已知名称的文件都是插件程序
			return true;
		}

		/// <summary>
		/// 尝试从给定的文件路径加载指定文件的程序集
		/// </summary>
		/// <param name="fileInfo">文件路径</param>
		/// <returns>程序集的引用</returns>
		private static Assembly TryLoadAssembly(FileInfo fileInfo)
		{
			try
			{
				//使用程序集名称从指定的文件中读取程序集
				var refersAssembly = Assembly.Load(AssemblyName.GetAssemblyName(fileInfo.FullName));
				// BuildManager accepts added references only before application start, so
				// Initialize has to run in that phase.
				BuildManager.AddReferencedAssembly(refersAssembly);
				return refersAssembly;
			}
			catch (Exception)
			{
				// Any load or registration error yields null instead of an exception.
				return null;
			}
		}

		/// <summary>
		/// 获取或设置一个指定当前信任级别的对象
		/// </summary>
		/// <returns>当前级别</returns>
		private static AspNetHostingPermissionLevel GetCurrentTrustLevel()
		{
			// Demands each level from highest to lowest and returns the first one granted, or None
			// if every demand fails.
			foreach (var item in new[]{ AspNetHostingPermissionLevel.Unrestricted,
									 AspNetHostingPermissionLevel.High,
									 AspNetHostingPermissionLevel.Medium,
									 AspNetHostingPermissionLevel.Low,
									 AspNetHostingPermissionLevel.Minimal })
			{
				try
				{
					new AspNetHostingPermission(item).Demand();
				}
				catch (SecurityException)
				{
					continue;
				}
				return item;
			}

			return AspNetHostingPermissionLevel.None;
		}
	}
}
