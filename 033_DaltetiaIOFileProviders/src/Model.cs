/*
 * Model name and id; Json.NET maps ModelId to the JSON key "Model".
 */
using Newtonsoft.Json;

namespace Daltetia.IO.File.Providers
{
    public class Model
    {
        public string Name { get; set; }

        [JsonProperty(PropertyName = "Model")]
        public int ModelId { get; set; }
    }
}
