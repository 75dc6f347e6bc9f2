using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;
using System.Text.RegularExpressions;
using Daltetia.Data;

namespace Daltetia.Cataloguing.Providers
{
    /// <summary>
    /// Names entity types for the session views from their class names: "HighShelfFreq" reads
    /// "High Shelf Freq", and channel-level instances take their number ("High Shelf Freq 2").
    /// Only entity types of the data model have a display name.
    /// </summary>
    [Export(typeof(IEntityDisplayNameProvider))]
    [PartCreationPolicy(CreationPolicy.Shared)]
    internal sealed class EntityDisplayNameProvider : IEntityDisplayNameProvider
    {
        private static readonly Lazy<Dictionary<string, string>> Words = new Lazy<Dictionary<string, string>>(() =>
            typeof(EntityBase).Assembly.GetTypes()
                .Where(t => t.IsClass && !t.IsAbstract && t.IsSubclassOf(typeof(EntityBase)))
                .GroupBy(t => t.Name)
                .ToDictionary(g => g.Key, g => Regex.Replace(g.Key, "(?<=[a-z0-9])(?=[A-Z])|(?<=[A-Z])(?=[A-Z][a-z])", " ")));

        public bool HasDisplayName(string entityTypeName) =>
            entityTypeName != null && Words.Value.ContainsKey(entityTypeName);

        public string GetDisplayNameFormat(string entityTypeName) =>
            HasDisplayName(entityTypeName) ? Words.Value[entityTypeName] + " {0}" : null;

        public string GetDisplayName(string entityTypeName, int instanceNumber, bool isDeviceLevel = false)
        {
            if (!HasDisplayName(entityTypeName)) return null;
            return isDeviceLevel ? Words.Value[entityTypeName] : string.Format(GetDisplayNameFormat(entityTypeName), instanceNumber);
        }
    }
}
