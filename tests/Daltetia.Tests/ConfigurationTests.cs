/*
 * Tests the discovery settings sections. The group section has a static default that is used when
 * the configuration file has no section for it. The physical section is read from a throwaway
 * config file that `LoadPhysical` writes and opens through `ConfigurationManager`. Each test
 * instance creates its own temporary folder and deletes it, with all its files, in `Dispose`.
 */
using System;
using System.Configuration;
using System.IO;
using Daltetia.Configuration;
using Xunit;

namespace Daltetia.Tests
{
    /// <summary>Daltetia.Configuration: the discovery settings read from the application's configuration file.</summary>
    public class ConfigurationTests : IDisposable
    {
        /// <summary>
        /// The folder is created in the field initializer, so it exists before any test body runs.
        /// Its GUID name keeps test instances that run in parallel from sharing config files.
        /// </summary>
        readonly string _folder = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"))).FullName;

        public void Dispose() => Directory.Delete(_folder, true);

        PhysicalDeviceDiscoverySection LoadPhysical(string attributes)
        {
            var file = Path.Combine(_folder, Guid.NewGuid().ToString("N") + ".config");
            // The section is registered under `configSections` with its assembly-qualified type
            // name, so the mapped configuration can load the type. The attributes string is
            // spliced in raw, so callers must quote the values themselves.
            File.WriteAllText(file,
                "<?xml version=\"1.0\"?><configuration><configSections>" +
                "<section name=\"PhysicalDeviceDiscovery\" type=\"" + typeof(PhysicalDeviceDiscoverySection).AssemblyQualifiedName + "\" />" +
                "</configSections><PhysicalDeviceDiscovery " + attributes + " /></configuration>");
            var config = ConfigurationManager.OpenMappedExeConfiguration(new ExeConfigurationFileMap { ExeConfigFilename = file }, ConfigurationUserLevel.None);
            return (PhysicalDeviceDiscoverySection)config.GetSection("PhysicalDeviceDiscovery");
        }

        [Fact]
        public void Group_discovery_falls_back_to_defaults_when_the_file_has_no_section()
        {
            var section = GroupDiscoverySection.Default;

            Assert.NotNull(section);
            Assert.Equal(5000, section.LayerSyncProviderLifeTime);
            Assert.False(section.LogReconciler);
            // Reading `Default` a second time returns the very same instance, so it is cached
            // rather than rebuilt on each read.
            Assert.Same(section, GroupDiscoverySection.Default);
        }

        [Fact]
        public void Physical_discovery_reads_its_attributes_and_refuses_a_sync_timeout_outside_1000_to_100000()
        {
            var section = LoadPhysical("discoveryProviderName=\"udp\" supervisorProviderName=\"pnp\" syncTimeout=\"100000\" tracingEnabled=\"true\"");

            Assert.Equal("udp", section.DiscoveryProviderName);
            Assert.Equal("pnp", section.SupervisorProviderName);
            Assert.Equal(100000, section.SyncTimeout);
            // `IdeSyncTimeout` is not among the written attributes, so 4000 is the section's own
            // default.
            Assert.Equal(4000, section.IdeSyncTimeout);
            Assert.True(section.TracingEnabled);
            Assert.False(section.IgnoreSyncTimeout);

            // 999 is one below the accepted lower bound of 1000. The load and the property read
            // both happen inside the lambda, so the exception may come from either one.
            Assert.Throws<ConfigurationErrorsException>(() => LoadPhysical("discoveryProviderName=\"udp\" supervisorProviderName=\"pnp\" syncTimeout=\"999\"").SyncTimeout);
        }
    }
}
