/*
 * Login request body; an ExpiresUtc left at its default yields a one-day token.
 */
using System.ComponentModel.DataAnnotations;

namespace Plugin.Api.JwtAuthentication.Models
{
    public class LoginModel
    {
        [Required]
        public string Username { get; set; }

        [Required]
        public string Password { get; set; }

        public System.DateTime ExpiresUtc { get; set; }

        public bool IsProvidedPasswordHashed { get; set; } = false;
    }
}
