using System.Configuration;

namespace Daltetia.Configuration
{
    /// <summary>
    /// Configuration section for virtual device discovery.
    /// </summary>
    public sealed class VirtualDeviceDiscoverySection : ConfigurationSection
    {
        /// <summary>
        /// Gets the default configuration for virtual device discovery.
        /// </summary>
        /// <value>VirtualDeviceDiscoverySection or null if no section is found.</value>
        public static VirtualDeviceDiscoverySection Default => ConfigurationManager.GetSection("VirtualDeviceDiscovery") as VirtualDeviceDiscoverySection;

        /// <summary>
        /// Provider name for searching of virtual devices.
        /// </summary>
        /// <value>Name of the provider configurated in the IoC container.</value>
        [ConfigurationProperty("discoveryProviderName", IsRequired = true, DefaultValue = "unspecified")]
        [StringValidator(MinLength = 1, MaxLength = 256)]
        public string DiscoveryProviderName
        {
            // The virtual section uses the same attribute names as the physical section but reads
            // its own "VirtualDeviceDiscovery" element. Setting one never affects the other.
            get { return (string)this["discoveryProviderName"]; }
            set { this["discoveryProviderName"] = value; }
        }

        /// <summary>
        /// PnP communication provider name.
        /// </summary>
        /// <value>Name of the provider configurated in the IoC container.</value>
        [ConfigurationProperty("supervisorProviderName", IsRequired = true, DefaultValue = "unspecified")]
        [StringValidator(MinLength = 1, MaxLength = 256)]
        public string SupervisorProviderName
        {
            // The length check is 1 to 256 characters. The "unspecified" default only applies to
            // sections made in code, because IsRequired makes a missing attribute fail when the
            // file is loaded.
            get { return (string)this["supervisorProviderName"]; }
            set { this["supervisorProviderName"] = value; }
        }
    }
}
