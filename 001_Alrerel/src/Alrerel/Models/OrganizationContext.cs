/*
 * Bundles a user's name, position and organization with an API key, locale and endpoint URL.
 */
namespace Alrerel.Models
{
    public class OrganizationContext
    {
        public string FirstName { get; set; }

        public string LastName { get; set; }
        
        public string Position { get; set; }

        public string Organization { get; set; }

        public string ApiKey { get; set; }

        public string Locale { get; set; }

        public string UrlEndpoint { get; set; }
    }
}
