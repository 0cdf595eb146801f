/*
 * Runs an action on each resolved plugin and logs any failure with the plugin type name and
 * expression text, so one failing plugin does not stop the rest.
 */
using System;
using System.Linq.Expressions;
using Evvilix.Sys.Lib.Log;

namespace Evvilix.eShop.Web.Base.Plugins
{
	public static class PluginHelper
	{
		public static void ExecuteForEachPlugin(Expression<Action<IPlugin>> action)
		{
			foreach (var plugin in Domain.ResolveAll<IPlugin>())
			{
				try
				{
					action.Compile()(plugin);
				}
				catch (Exception exp)
				{
					Logging.Log(LogContent.File, $"[{plugin?.GetType().Name}] {action}", exp);
				}
			}
		}
	}
}
