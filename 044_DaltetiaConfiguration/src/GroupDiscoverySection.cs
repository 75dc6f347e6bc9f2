using System;
using System.Globalization;
using System.Configuration;

namespace Daltetia.Configuration
{
    /// <summary>
    /// Configuration section for group discovery.
    /// </summary>
    public sealed class GroupDiscoverySection : ConfigurationSection
    {
        /// <summary>
        /// This caches the first result for the life of the AppDomain. Configuration changes made
        /// after the first read of Default are not seen.
        /// </summary>
        private static GroupDiscoverySection _section;
        /// <summary>
        /// Gets the default configuration for group device discovery.
        /// </summary>
        /// <value>GroupDiscoverySection, or a section with default values if no section is found.</value>
        public static GroupDiscoverySection Default
        {
            get
            {
                // The check-then-assign is not synchronized. Concurrent first calls may each
                // create a section, and the last assignment wins.
                if (_section == null)
                {
                    _section = ConfigurationManager.GetSection("GroupDiscovery") as GroupDiscoverySection;
                    if (_section == null)
                    {
                        // Unlike the other sections, Default never returns null. A missing
                        // "GroupDiscovery" section falls back to attribute defaults, so the
                        // lifetime becomes 5000 ms.
                        _section = new GroupDiscoverySection();
                    }
                }

                return _section;
            }
        }
        /// <summary>
        /// Time in ms until a device layer sync provider is released. 
        /// </summary>
        [ConfigurationProperty("layerSyncProviderLifeTime", IsRequired = true, DefaultValue = 5000)]
        public int LayerSyncProviderLifeTime
        {
            // No validator limits this value, so zero or negative lifetimes load without error.
            get { return Convert.ToInt32(this["layerSyncProviderLifeTime"], CultureInfo.InvariantCulture); }
            set { this["layerSyncProviderLifeTime"] = value; }
        }

        /// <summary>
        /// Whether the groups runtime writes its reconciler ticks to the console; off unless the
        /// "logReconciler" attribute says true.
        /// </summary>
        [ConfigurationProperty("logReconciler", IsRequired = false, DefaultValue = false)]
        public bool LogReconciler
        {
            get { return Convert.ToBoolean(this["logReconciler"], CultureInfo.InvariantCulture); }
            set { this["logReconciler"] = value; }
        }
    }
}
