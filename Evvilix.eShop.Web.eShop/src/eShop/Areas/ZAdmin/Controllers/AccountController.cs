/*
 * Signs administrators in to the admin area. The GET action prefills the form from a cookie and
 * keeps the return address. The POST action disposes any existing MainClass, logs on through a new
 * Main instance, and then sends "Administrators" members to a local redirect or the dashboard and
 * other signed-in users to main.aspx.
 */
using Humanizer;
using Evvilix.eShop.Web.Base;
using static Evvilix.eShop.Web.Base.Domain;
using Evvilix.Sys.Lib.Cryptography;
using System.ComponentModel.DataAnnotations;
using System.Web.Mvc;

namespace Evvilix.eShop.Web.eShop.Areas.ZAdmin.Controllers
{
    [RouteArea("ZAdmin", AreaPrefix = "z-admin")]
    public class AccountController : Controller
    {
        [Route("Login")]
        [HttpGet]
        public ActionResult Login(string redirect)
        {
            // Username is null when the cookie is absent, which leaves the field empty.
            return View(new EvvilixLoginModel { Username = Request.Cookies["Evvilix.eShop.Customer"]?.Value, Redirect = redirect });
        }

        [Route("Login")]
        public ActionResult Login(EvvilixLoginModel auth)
        {
            if (ModelState.IsValid)
            {
                if (MainClass != null)
                {
                    MainClass.Dispose();
                }

                // The hash input is the lower-cased username followed by the password, so "Bob"
                // with "pw" hashes "bobpw" and the username's case does not change the hash.
                var result = Main.Create().LogonUser(auth.Username, Crypto.GetShaHash(auth.Username.ToLower() + auth.Password));
                if (result == ErrorCodes.None)
                {
                    if (MainClass.Library.eShopSession.User.IsMemberOfGroup("Administrators"))
                    {
                        // IsLocalUrl rejects absolute addresses on other hosts, so only same-site
                        // paths are followed.
                        if (!string.IsNullOrEmpty(auth.Redirect) && Url.IsLocalUrl(auth.Redirect))
                            return Redirect(auth.Redirect);
                        else
                            return RedirectToAction("Index", "Dashboard");
                    }

                    return Redirect(GetApplicationPath("main.aspx"));
                }
                else
                {
                    // Humanizer turns the error code's enum name into spaced words for display.
                    ModelState.AddModelError("", result.ToString().Humanize());
                }
            }

            return View();
        }
    }

    public class EvvilixLoginModel
    {
        [Required]
        public string Username { get; set; }

        public string Password { get; set; }

        public string Redirect { get; set; }
    }
}
