using System.Configuration;

namespace Daltetia.Configuration
{
    /// <summary>
    /// Configuration section that represents the neccessary information for updates.
    /// </summary>
    public sealed class UpdatesSection : ConfigurationSection
    {
        /// <summary>
        /// Gets the default configuration section for the updates functionality.
        /// </summary>
        /// <value>UpdatesSection or null if no section is found.</value>
        public static UpdatesSection Default => ConfigurationManager.GetSection("Updates") as UpdatesSection;

        /// <summary>
        /// The url to check for updates.
        /// </summary>
        [ConfigurationProperty("url", IsRequired = true)]
        public string Url
        {
            // Returns null when the attribute is absent on a section created in code. When the
            // section is loaded from the file, IsRequired makes a missing url attribute fail the
            // load.
            get { return this["url"] as string; }
            set { this["url"] = value; }
        }
        /// <summary>
        /// The user agent suffix to identify the request.
        /// </summary>
        [ConfigurationProperty("useragent", IsRequired = true)]
        public string UserAgent
        {
            // The "as string" cast yields null instead of throwing if the stored value is not a
            // string. Callers appending this suffix to a user agent must handle null.
            get { return this["useragent"] as string; }
            set { this["useragent"] = value; }
        }
    }

    /// <summary>
    /// Configuration section that represents the neccessary information for OEM information.
    /// </summary>
    public sealed class OemSection : ConfigurationSection
    {
        /// <summary>
        /// Gets the default configuration section for the OEM functionality.
        /// </summary>
        /// <value>OemSection or null if no section is found.</value>
        public static OemSection Default => ConfigurationManager.GetSection("Oem") as OemSection;
        
        /// <summary>
        /// The brand name to use for getting an OEM ID.
        /// </summary>
        [ConfigurationPropertyAttribute("seed", IsRequired = true, DefaultValue = "AWMJXUZC")]
        [StringValidatorAttribute(MinLength = 1)]
        public string SeedBrand
        {
            // The validator rejects an empty seed when it is set or loaded. Because of IsRequired,
            // the default only applies to sections that are constructed in code, not read from the
            // file.
            get { return this["seed"] as string; }
            set { this["seed"] = value; }
        }
    }
}
