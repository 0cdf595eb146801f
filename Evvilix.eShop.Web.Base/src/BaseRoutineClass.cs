using System;
using Evvilix.Sys.Lib.Messaging;
using System.Collections.Generic;

namespace Evvilix.eShop.Web.Base
{
    /// <summary>
    /// Base for component routines. It holds the server and main class, and derived classes
    /// override the request handling.
    /// </summary>
    [Serializable]
    public class BaseRoutineClass : IDisposable
    {
        /// <summary>
        /// Internal constructor for RoutineClass
        /// </summary>
        /// <param name="server">Server of the component</param>
        public BaseRoutineClass( BaseServer server)
        {
            Server = server;
            // A null server throws here. MainClass is taken once and not refreshed later.
            MainClass = Server.MainClass;
        }

        /// <summary>
        /// Reference to the MainClass of the site
        /// </summary>
        public Main MainClass
        {
            get;  private set;
        }
        
        /// <summary>
        /// Reference to the Server class of the component
        /// </summary>
        public BaseServer Server
        {
            get; private set;
        }

        #region IDisposable implementation
        bool m_disposed;

        /// <summary>
        /// Destroy the routineclass and release resources.
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Utillity method to dispose the base routine class.<br/>
        /// This method can be overriden to alow for distruction of other members. Always call back to ancestor methods.
        /// </summary>
        /// <param name="disposing">indicator that method has been called with explicit call from GC.</param>

        protected virtual void Dispose( Boolean disposing)
        {
            // NOTE: due to lack of special ordering of disposal of objects, it MUST be able to handle being rundisposed by the GarbageCollector!
            if(!m_disposed)
            {
                // NOTE: to completely avoid resurrection,
                // be sure to set disposed=true before doing any processing !!!
                m_disposed = true;
            }
        }

        /// <summary>
        /// Destructor for the routineclass<br/>Will call Dispose(false) to notify the class that it is in GC mode, and finally suppress finalize.
        /// </summary>
        ~BaseRoutineClass()
        {
            // Passes false so that derived classes do not touch other managed objects during
            // finalization.
            Dispose(false);
        }
        #endregion


        /// <summary>
        /// If the component is logging on the default version of this function is called to notify the component.<br/>Should be used by components that maintains a cache of userdata to force a callback to the main class userManager component.
        /// </summary>
        public virtual void OnLogonUser()
        {
        }
        /// <summary>
        /// Process a component request. The default version of this method processes component standard calls like purge chache & saveXml.
        /// </summary>
        /// <param name="pageName">Page generation</param>
        /// <param name="errorCode">Returns an error code if the request is not a standard request, or if the standard request could not be processed</param>
        /// <param name="errorMessage">Returns an error message if the request is not a standard request, or if the standard request could not be processed</param>
        /// <returns></returns>
        public virtual bool ProcessRequest(String pageName, ref ErrorCodes errorCode, ref String errorMessage)
        {
            errorCode = ErrorCodes.None;
            errorMessage = String.Empty;
            // False means "not handled". The out values are reset so callers never see stale
            // errors.
            return false;
        }

        public virtual void PostFormValuesToDataClass(BaseDataClass dataClass)
        {
            // Errors are cleared before posting, so only errors raised by this post remain.
            dataClass.ClearFieldErrors();
            var attributes = MainClass.Library.RequestAttributes;

            foreach (KeyValuePair<string, object> kv in attributes)
            {
                string key = null;
                string submodule = null;

                // Form keys may take the form "field¤submodule". The part after the first '¤' is
                // passed as the module name, and any further parts are ignored.
                var parts = kv.Key.Split('¤');
                if (parts.Length > 0)
                {
                    key = parts[0];
                }
                if (parts.Length > 1)
                {
                    submodule =parts[1];
                }
                // Non-string values are posted as an empty string.
                dataClass.bdPostValue(key, kv.Value as String ?? string.Empty, submodule);
            }
        }
    }
}
