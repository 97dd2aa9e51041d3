/*
 * Holds one signed-in account's access and refresh tokens, expiry value and profile.
 */
namespace Alrerel.Models
{
    public class AuthModel
    {
        public string AccessToken { get; set; }
        public string RefreshToken { get; set; }
        public long ExpiresIn { get; set; }
        public Profile Profile { get; set; }
    }
}
