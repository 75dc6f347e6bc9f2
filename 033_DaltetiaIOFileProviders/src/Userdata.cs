using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace Daltetia.IO.File.Providers
{
    /// <summary>
    /// Null properties are left out of the JSON, so an entry without Data is written with only its
    /// Name.
    /// </summary>
    [JsonObject(ItemNullValueHandling = NullValueHandling.Ignore)]
    public class Userdata
    {
        /// <summary>
        /// Human-readable file name. Informational only.
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// (Base64) Encoded code snippet, data file, or container, for example.
        /// </summary>
        public string Data { get; set; }
    }
}
