/*
 * Successful login result carrying the signed token and its UTC expiry.
 */
namespace Plugin.Api.JwtAuthentication.Models
{
    public class LoginResponseModel
    {
        public bool IsSuccessful { get; set; }
        public string Token { get; set; }
        public System.DateTime ExpiresUtc { get; set; }
    }
}
