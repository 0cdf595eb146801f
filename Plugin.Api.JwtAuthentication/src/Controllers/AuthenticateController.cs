/*
 * Issues signed JWTs over Web API. Authenticate sends the credentials as a request message to the
 * eShop.WebUser service and maps every failure to 401 and a locked account to 403. Otherwise it
 * returns a token carrying the user's identity claims with a clamped expiry. WhoAmI echoes those
 * identity fields back to an already authorized caller.
 */
using JWT.Algorithms;
using JWT.Builder;
using System;
using System.Web.Http;
using System.Web.Http.Description;
using Evvilix.eShop.Lib;
using Evvilix.eShop.Web.Base.Plugins.WebApi;
using Evvilix.eShop.Web.Base.Services;
using Evvilix.Sys.Lib.Cryptography;
using Evvilix.Sys.Lib.Log;
using Evvilix.Sys.Lib.Messaging;
using Plugin.Api.JwtAuthentication.Models;
using System.Net;

namespace Plugin.Api.JwtAuthentication.Controllers
{
    [RoutePrefix("api/authenticate")]
    public class AuthenticateController : ApiController
    {
        /// <summary>
        /// Taken once from the injected accessor; it both sends the authenticate request and
        /// supplies the token signing secret.
        /// </summary>
        private readonly eShopClient eShopClient;

        public AuthenticateController(eShopClientAccessor eShopClientAccessor)
        {
            this.eShopClient = eShopClientAccessor.eShopClient;
        }

        [EvvilixAuthorize]
        [HttpGet]
        [Route("whoami")]
        public IHttpActionResult WhoAmI()
        {
            // Returns the same identity fields that Authenticate writes as claims, read from the
            // current principal.
            return Ok(new
            {
                UserId = base.User.UserId(),
                Name = base.User.Name(),
                CustomerNo = base.User.CustomerNo(),
                ContactNo = base.User.ContactNo(),
                ActorNo = base.User.ActorNo(),
                WebUserNo = base.User.WebUserNo(),
                Roles = base.User.UserGroups()
            });
        }

        [HttpPost]
        [Route("")]
        public IHttpActionResult Authenticate(LoginModel login)
        {

            // A missing body, failed data-annotation validation, or an empty username or password
            // ends with 400 before any backend call.
            if (login == null || !ModelState.IsValid || string.IsNullOrEmpty(login.Username) || string.IsNullOrEmpty(login.Password))
            {
                return BadRequest();
            }

            MessageBody body = new MessageBody();
            // The username is lowercased for the lookup and for the hash input, so 'Bob' and 'bob'
            // send the same request.
            body["UserName"] = login?.Username?.ToLowerInvariant();
            // Unless the client flags the password as already hashed, the hash covers the
            // lowercase username followed by the password, e.g. 'bob' and 'pw' hash 'bobpw'.
            body["Password"] = login?.IsProvidedPasswordHashed == true ? login?.Password : Crypto.GetShaHash(login?.Username?.ToLowerInvariant() + login?.Password);

            IMessage msg = this.eShopClient.SendRequestMessage(body, "eShop.WebUser", "Authenticate", 5000);

            // No reply, error code -9150 and any other nonzero code are logged differently, but
            // all three return 401, so the client cannot tell them apart.
            if (msg == null)
            {
                Logging.Log(LogContent.Security, "Logon failed for user '" + login.Username + "'. No response from Fusion Server");
                return StatusCode(HttpStatusCode.Unauthorized);
            }
            else if (msg.Head.ErrorCode == -9150)
            {
                Logging.Log(LogContent.Security, "License troubles. ErrorCode: " + msg.Head.ErrorCode, msg.Head.ErrorMessage, Severity.Alert);
                return StatusCode(HttpStatusCode.Unauthorized);
            }
            else if (msg.Head.ErrorCode != 0)
            {
                Logging.Log(LogContent.Security, "Logon failed for user '" + login.Username + "'. ErrorCode: " + msg.Head.ErrorCode, msg.Head.ErrorMessage);
                return StatusCode(HttpStatusCode.Unauthorized);
            }

            // A requested expiry counts only if it lies in the future, so a default DateTime
            // (MinValue) falls back to one day from now.
            DateTime expires = login.ExpiresUtc > DateTime.UtcNow ? login.ExpiresUtc : DateTime.UtcNow.AddDays(1);

            //One week max.
            if ((expires - DateTime.UtcNow) > TimeSpan.FromDays(7))
            {
                // Example: a request for 30 days ahead is cut to exactly 7 days from now.
                expires = DateTime.UtcNow.AddDays(7);
            }

            eShopUser user = msg.Body["User"] as eShopUser;

            // Only an IsLocked value that converts to 1 blocks the login, and it does so with 403
            // even though the credentials were accepted.
            if (Evvilix.Sys.Lib.Convert.ObjectExtension.Convert<int>(user.IsLocked) == 1)
            {
                Logging.LogInfo($"{login.Username} is locked");
                return StatusCode(HttpStatusCode.Forbidden);
            }

            Logging.LogInfo($"{login.Username} successfully authenticated. Jwt expires {expires}");

            // Signed with HMAC-SHA256, keyed by the connection config's plain-text password, so
            // anything validating these tokens needs that same value.
            string token = new JwtBuilder()
                .WithAlgorithm(new HMACSHA256Algorithm())
                .WithSecret(this.eShopClient.ConnectionConfig.PlainTextPassword)
                .ExpirationTime(expires)
                .AddClaim("UserId", user.UserId)
                .AddClaim("Name", user.Name)
                .AddClaim("Email", user.Email)
                .AddClaim("UserGroups", user.UserGroups)
                .AddClaim("UserGroupsHash", user.UserGroupsHash)
                .AddClaim("CustomerNo", user.CustomerNo)
                .AddClaim("ContactNo", user.ContactNo)
                .AddClaim("WebUserNo", user.WebUserNo)
                .AddClaim("ActorNo", user.ActorNo)
                .Encode();

            return Ok(new LoginResponseModel { Token = token, IsSuccessful = true, ExpiresUtc = expires });
        }
    }
}
