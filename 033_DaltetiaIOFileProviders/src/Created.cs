/*
 * Holds creation details, all kept as strings; Json.NET omits any property whose value is null.
 */
using Newtonsoft.Json;

namespace Daltetia.IO.File.Providers
{
    [JsonObject(ItemNullValueHandling = NullValueHandling.Ignore)]
    public class Created
    {
        public string By { get; set; }
        public string From { get; set; }
        public string Date { get; set; }
        public string Time { get; set; }
        public string Timestamp { get; set; }
        public string Id { get; set; }
    }
}
