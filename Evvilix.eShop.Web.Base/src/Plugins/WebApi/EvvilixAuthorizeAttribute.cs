/*
 * Web API authentication filter that decodes an HMAC-SHA256 signed JWT from the Authorization
 * header, using the shop connection's password as the shared secret. The payload becomes claims,
 * and if groups were passed to the constructor, one of them must appear among the token's
 * UserGroups. On success the request principal is set. A rejected group check or any exception
 * sets a 401 result with a Bearer challenge; only the exception path is logged.
 */
using JWT;
using JWT.Algorithms;
using JWT.Builder;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Security.Claims;
using System.Threading;
using System.Threading.Tasks;
using System.Web.Http;
using System.Web.Http.Controllers;
using System.Web.Http.Filters;
using System.Web.Http.Results;
using Evvilix.Sys.Lib.Log;

namespace Evvilix.eShop.Web.Base.Plugins.WebApi
{
    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Method)]
    public class EvvilixAuthorizeAttribute : Attribute, IAuthenticationFilter
    {
        /// <summary>
        /// Only one instance of this filter is allowed on a controller or action.
        /// </summary>
        public bool AllowMultiple => false;
        /// <summary>
        /// 函数限定:只有当前会员在该组当中，才可以调用该方法
        /// </summary>
        public HashSet<string> UserGroups { get; }

        public EvvilixAuthorizeAttribute( params string[] UserGroups )
        {
            this.UserGroups = new HashSet<string>( UserGroups );
        }

        public Task AuthenticateAsync( HttpAuthenticationContext context, CancellationToken cancellationToken )
        {
            try
            {
                // A missing Authorization header makes this throw, which leads to the 401 in the
                // catch.
                var token = context.Request.Headers.Authorization.Parameter;

                var payload = new JwtBuilder()
                              .WithAlgorithm( new HMACSHA256Algorithm() ) // symmetric
                              .WithSecret( Domain.eShopClient.ConnectionConfig.PlainTextPassword )
                              .MustVerifySignature()
                              .Decode<Dictionary<string, object>>( token );

                //使用键值对的集合创建一个可声明实体对象
                var userIdentity = new ClaimsIdentity( payload.Where( x => x.Value != null && x.Value as JArray == null ).Select( x => new Claim( x.Key, x.Value?.ToString() ) ),
                                                       "JWT", "Name", "UserGroups" );

                // Each array entry adds one claim per non-empty element, so "UserGroups":
                // ["a","b"] gives two UserGroups claims.
                foreach (var item in payload.Where( x => x.Value is JArray ))
                {
                    foreach (var userFeature in item.Value as JArray)
                    {
                        if (!string.IsNullOrEmpty( userFeature.Value<string>() ))
                        {
                            userIdentity.AddClaim( new Claim( item.Key, userFeature.Value<string>() ) );
                        }
                    }
                }

                var ClaimsPrincipal = new ClaimsPrincipal( userIdentity );
                //Groups小于1时，直接允许
                if (UserGroups.Count > 0 && !UserGroups.Any( x => ClaimsPrincipal.IsInRole( x ) ))
                {
                    // A valid token without a matching group is rejected here without logging.
                    context.ErrorResult = new UnauthorizedResult( new[] { new AuthenticationHeaderValue( "Bearer" ) }, context.Request );
                }
                else
                {
                    context.Principal = ClaimsPrincipal;
                }
            }
            catch (Exception ex)
            {
                Logging.LogError( Severity.Critical, ex.Message );
                context.ErrorResult = new UnauthorizedResult( new[] { new AuthenticationHeaderValue( "Bearer" ) }, context.Request );
            }

            return Task.CompletedTask;
        }

        /// <summary>
        /// Adds nothing; the 401 results set above already carry the Bearer challenge.
        /// </summary>
        public Task ChallengeAsync( HttpAuthenticationChallengeContext context, CancellationToken cancellationToken )
        {
            return Task.CompletedTask;
        }
    }
}
