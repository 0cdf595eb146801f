/*
 * Declares an exception type derived from ApplicationException that can wrap an inner exception,
 * plus a logging interface.
 */
using System;
using System.Security.AccessControl;
using System.Security.Principal;
using Microsoft.Web.Administration;

namespace Install.CustomActions
{
	public class WebServerException : System.ApplicationException
	{
		public WebServerException(string message) : base(message) { }
		public WebServerException(string message, Exception innerException) : base(message, innerException) { }
	}

	public interface ILogControl
	{
		/// <summary>
		/// Takes a message plus any number of extra argument values.
		/// </summary>
		void Log(String message, params object[] args);
	}
}
