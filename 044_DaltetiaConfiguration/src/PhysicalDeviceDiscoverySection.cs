using System;
                using System.Configuration;
                using System.Globalization;

                namespace Daltetia.Configuration
                {
                                /// <summary>
                                /// Configuration section for physical device discovery.
                                /// </summary>
                                public sealed class PhysicalDeviceDiscoverySection : ConfigurationSection
                                {
                                                /// <summary>
                                                /// Gets the default configuration for physical device discovery.
                                                /// </summary>
                                                /// <value>PhysicalDeviceDiscoverySection or null if no section is found.</value>
                                                public static PhysicalDeviceDiscoverySection Default => ConfigurationManager.GetSection("PhysicalDeviceDiscovery") as PhysicalDeviceDiscoverySection;

                                                /// <summary>
                                                /// Provider name for searching of physical devices.
                                                /// </summary>
                                                /// <value>Name of the provider configurated in the IoC container.</value>
                                                [ConfigurationProperty("discoveryProviderName", IsRequired = true, DefaultValue = "unspecified")]
                                                [StringValidator(MinLength = 1, MaxLength = 256)]
                                                public string DiscoveryProviderName
                                                {
                                                                // The direct cast throws InvalidCastException if the
                                                                // stored value is not a string. The value is a
                                                                // lookup key for the container, so it must match a
                                                                // registered name exactly.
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
                                                                // "unspecified" passes the 1 to 256 length check. A
                                                                // section built in code therefore resolves a
                                                                // provider by that literal name unless this value is
                                                                // set.
                                                                get { return (string)this["supervisorProviderName"]; }
                                                                set { this["supervisorProviderName"] = value; }
                                                }

                                                /// <summary>
                                                /// False (default) to report an error when the requested SyncTimeout is larger than the device supports, true to ignore the error.
                                                /// </summary>
                                                [ConfigurationProperty("ignoreSyncTimeout", IsRequired = false, DefaultValue = false)]
                                                public bool IgnoreSyncTimeout
                                                {
                                                                // Convert.ToBoolean with the invariant culture
                                                                // accepts a stored bool or the strings
                                                                // "True"/"False" in any case. Any other text throws
                                                                // FormatException.
                                                                get { return Convert.ToBoolean(this["ignoreSyncTimeout"], CultureInfo.InvariantCulture); }
                                                                set { this["ignoreSyncTimeout"] = value; }
                                                }

                                                /// <summary>
                                                /// Whether or not Supervisor logging should be enabled.
                                                /// </summary>
                                                [ConfigurationProperty("tracingEnabled", IsRequired = false, DefaultValue =  false)]
                                                public bool TracingEnabled
                                                {
                                                                // This flag is read on every access and is not
                                                                // cached here, so changing it on a live section
                                                                // takes effect on the next read.
                                                                get { return Convert.ToBoolean(this["tracingEnabled"], CultureInfo.InvariantCulture); }
                                                                set { this["tracingEnabled"] = value; }
                                                }

                                                /// <summary>
                                                /// Maximum time in ms to wait for data to arrive when calling "sync" methods.
                                                /// </summary>
                                                [ConfigurationProperty("syncTimeout", IsRequired = false, DefaultValue = 3000)]
                                                [IntegerValidator(MinValue = 1000, MaxValue = 100000, ExcludeRange = false)]
                                                public int SyncTimeout
                                                {
                                                                // The inclusive range is 1000 to 100000 ms, so
                                                                // values such as 999 or 100001 fail validation on
                                                                // load or set. The 3000 default falls inside the
                                                                // range.
                                                                get { return Convert.ToInt32(this["syncTimeout"], CultureInfo.InvariantCulture); }
                                                                set { this["syncTimeout"] = value; }
                                                }

                                                /// <summary>
                                                /// Maximum time in ms to wait for data to arrive when calling "sync" methods used internally by the IDE.
                                                /// </summary>
                                                [ConfigurationProperty("ideSyncTimeout", IsRequired = false, DefaultValue = 4000)]
                                                [IntegerValidator(MinValue = 1000, MaxValue = 100000, ExcludeRange = false)]
                                                public int IdeSyncTimeout
                                                {
                                                                // This value is separate from SyncTimeout and
                                                                // defaults higher, 4000 versus 3000 ms. It uses the
                                                                // same inclusive 1000 to 100000 range.
                                                                get { return Convert.ToInt32(this["ideSyncTimeout"], CultureInfo.InvariantCulture); }
                                                                set { this["ideSyncTimeout"] = value; }
                                                }
                                }
                }
