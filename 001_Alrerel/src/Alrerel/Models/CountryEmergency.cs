/*
 * Holds one country's emergency phone number with its name, code and display name.
 */
namespace Alrerel.Models
{
    public class CountryEmergency
    {
        public string Name { get; set; }
        public string Code { get; set; }
        public string Number { get; set; }
        public string DisplayName { get; set; }
    }
}
