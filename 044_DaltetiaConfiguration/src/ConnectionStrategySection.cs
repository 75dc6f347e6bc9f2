using System;
using System.Configuration;
using System.Globalization;

namespace Daltetia.Configuration
{
    /// <summary>
    /// Configuration section for connection strategies.
    /// </summary>
    public sealed class ConnectionStrategySection : ConfigurationSection
    {
        /// <summary>
        /// Gets the default configuration for connection strategies.
        /// </summary>
        /// <value>ConnectionStrategySection or null if no section is found.</value>
        public static ConnectionStrategySection Default => ConfigurationManager.GetSection("ConnectionStrategy") as ConnectionStrategySection;

        /// <summary>
        /// Connection strategy name.
        /// </summary>
        /// <value>Name of the strategy configured in the IoC container</value>
        [ConfigurationProperty("connectionStrategyName", IsRequired = false, DefaultValue = "unspecified")]
        [StringValidator(MinLength = 1, MaxLength = 256)]
        public string ConnectionStrategyName
        {
            // IsRequired is false here, so an omitted attribute in the file reads as
            // "unspecified". Callers must treat that literal as a real strategy name or check for
            // it.
            get { return (string)this["connectionStrategyName"]; }
            set { this["connectionStrategyName"] = value; }
        }

        /// <summary>
        /// Initiation delay time in milliseconds.
        /// </summary>
        [ConfigurationProperty("connectionInitiationDelay", IsRequired = true, DefaultValue = 0)]
        [IntegerValidator()]
        public int ConnectionInitiationDelay
        {
            // The bare IntegerValidator uses int.MinValue to int.MaxValue, so negative delays are
            // accepted. The value is in milliseconds, and the default is 0, meaning no delay.
            get { return Convert.ToInt32(this["connectionInitiationDelay"], CultureInfo.InvariantCulture); }
            set { this["connectionInitiationDelay"] = value; }
        }
    }
}
