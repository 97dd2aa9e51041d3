/*
 * One place suggestion: an identifier and the text shown for it.
 */
namespace Alrerel.Models
{
    using Newtonsoft.Json;

    public class PlacesAutoCompletePrediction
    {
        public string Id { get; set; }

        public string Description { get; set; }
    }
}
