/*
 * Reads the visitor id from the cv_id cookie, or makes a new GUID when it is missing, and writes
 * the cookie back with a one-year expiry. The page-load and logon listeners send this id to the
 * service.
 */
using System;
using System.Web;

namespace Plugin.Clerk
{
    public static class ClerkHelper
    {
        public static string VisitorId
        {
            // https://github.com/clerk/clerk-js/blob/master/src/optimize.ts#L11-L17
            get
            {
                var cookie = HttpContext.Current.Request.Cookies["cv_id"];
                var visitorId = cookie?.Value;

                // The empty check runs first, so cookie.Expires is read only when a cookie exists.
                // An existing id is kept, and only its cookie is reissued when fewer than 30 days
                // remain.
                if (string.IsNullOrEmpty(visitorId) || cookie.Expires - DateTime.Now < TimeSpan.FromDays(30))
                {
                    visitorId = visitorId ?? Guid.NewGuid().ToString();
                    HttpContext.Current.Response.Cookies.Add(new HttpCookie("cv_id", visitorId)
                    {
                        Expires = DateTime.Today.AddDays(365),
                        HttpOnly = true,
                        Secure = HttpContext.Current.Request.IsSecureConnection
                    });
                }


                return visitorId;
            }
        }
    }
}
