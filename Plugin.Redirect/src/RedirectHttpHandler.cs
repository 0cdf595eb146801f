/*
 * Sends a permanent (301) redirect when the request's normalized path is in the redirect map. The
 * original query string is appended to the resolved target. If the key has gone, for example after
 * a Rebuild, nothing is written.
 */
using System;
using System.Web;
using System.Web.SessionState;
using Evvilix.eShop.Web.Base.Plugins;

namespace Plugin.Redirect
{
    public class RedirectHttpHandler : IHttpHandler, IRequiresSessionState
    {
        internal RedirectHttpHandler()
        { }

        public bool IsReusable => true;

        public void ProcessRequest(HttpContext context)
        {
            var originalUrl = context.Request.RawUrl;
            if (Redirect.Redirects.TryGetValue(Redirect.PrepareUrlForKey(originalUrl), out var def))
            {
                if (originalUrl.IndexOf('?') > -1)
                {
                    // "/old?id=5" redirects to the resolved target followed by "?id=5".
                    context.Response.RedirectPermanent(def.ToUri() + originalUrl.Substring(originalUrl.IndexOf('?')));
                }
                else
                {
                    context.Response.RedirectPermanent(def.ToUri());
                }
            }
        }
    }
}
