/*
 * Request helpers that detect AJAX calls and let administrators or local requests through.
 */
using System;
using System.Web;

using Evvilix.eShop.Lib;
using Evvilix.Sys.Lib.Log;

namespace Evvilix.eShop.Web.Base.Extensions
{
	public static class HttpExtensions
	{
		public static bool IsAjaxRequest(this HttpRequest request)
		{
			// The indexer also searches the query string, form, cookies and server variables, so
			// either a parameter or the header marks an AJAX call.
			return request["X-Requested-With"] == "XMLHttpRequest" ||
				   request.Headers["X-Requested-With"] == "XMLHttpRequest";
		}

		public static bool IsLocalOrAdmin(this HttpRequest request)
		{
			try
			{
				var model = Domain.MainClass;
				if (model != null && model.Library != null && model.Library.eShopSession != null && model.Library.eShopSession.User != null && model.Library.eShopSession.User.IsMemberOfGroup("Administrators"))
				{
					return true;
				}

				return request.IsLocal;
			}
			catch (Exception e)
			{
				// Any failure while checking is logged and results in access being denied.
				Logging.Log(LogContent.Everything, $"Error occurred while evaluating access rights for IP: {request.UserHostAddress}", e);
			}

			return false;
		}
	}
}
