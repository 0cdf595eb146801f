using System;
using System.Web;

namespace Galbemex.Payment.Terminal.Context
{
    /// <summary>
    /// This module restores the session cookie on requests that arrive without one, such as after
    /// redirects through external hosts, so that the shopper's session survives the payment round
    /// trip.
    /// </summary>
    public class PaymentModule: IHttpModule
    {
        #region IHttpModule Members

        public void Init(HttpApplication context) {
            context.BeginRequest += new EventHandler(ApplicationBeginRequestHandler);
        }

        public void Dispose() {
        }

        #endregion IHttpModule Members

        /// <summary>
        /// Sets session identifier with data lose from cloud provider redirects:
        /// 
        /// Session might get reactivated due to cloud redirects, when session cookie is missing.
        /// In that case try to find a context, and revive in context information in new session,
        /// using cookie, that will be sent to browser.
        /// </summary>
        private static void ApplicationBeginRequestHandler(object sender, EventArgs e) {
            HttpContext context = HttpContext.Current;
            if (context == null) {
                return; // something is wrong
            }

            HttpCookieCollection coll = HttpContext.Current.Request.Cookies;
            if (coll == null) {
                return; // nothing to do
            }

            // get active id from cookie
            HttpCookie cookie = coll["ASP.NET_SessionId"];
            // The cookie is set on both the response and the request. Setting it on the request
            // lets session state in this same request load the found session, and setting it on
            // the response lets the browser keep it. Expires set to MinValue makes it a session
            // cookie. Items["Session-Reactivated"] marks that the session was restored for later
            // handlers.
            if (cookie == null) {
                // try to find a context
                TerminalContext terminalContext = TerminalContext.FindTerminalContext(context);
                if (terminalContext != null) {
                    cookie = new HttpCookie("ASP.NET_SessionId") { Value = terminalContext.Id, Expires = DateTime.MinValue, HttpOnly = true };
                    context.Response.Cookies.Set(cookie);
                    context.Request.Cookies.Add(cookie);
                    context.Items["Session-Reactivated"] = "1";
                }
            }
        }
    }
}
