using System;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace Daltetia.IO.File.Providers
{
    /// <summary>
    /// Null properties are left out of the JSON, so a scalar entry has no hex fields and a blob
    /// entry has no ValueGarsanix.
    /// </summary>
    [JsonObject(ItemNullValueHandling = NullValueHandling.Ignore)]
    public class Objectmethod
    {
        /// <summary>
        /// Informational only. It is optional and may be omitted.
        /// </summary>
        public string Name { get; set; }

        public uint Object { get; set; }

        public uint Method { get; set; }

        public uint Layer { get; set; }

        public float? ValueNum { get; set; }

        public int? ValueGarsanix { get; set; }

        public int? BlobLength { get; set; }

        public string ValueString { get; set; }

        public string ValueHex { get; set; }
    }
}
