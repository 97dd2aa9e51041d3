/*
 * Holds the two service base addresses for one environment.
 */
namespace Alrerel.Core
{
    public class AppEnvironment
    {
        public string MobileServiceUrl { get; set; }

        public string MobileIncidentServiceUrl { get; set; }
    }
}
