/*
 * Tests the start-up branding check by composing the branding assembly with MEF. Two tests use the
 * whole catalog, embedded brand list included. Check removes every part that exports the
 * brand-list contract and composes a Brands instance over the given brands in its place. It then
 * runs IBrandingBootstrapper.Execute, which is expected to throw InvalidOperationException for a
 * bad list, with a report in the exception's Data. Model and Brand fill only the members the check
 * reads and leave the rest null or default.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.ComponentModel.Composition.Hosting;
using System.Linq;
using Daltetia.Branding;
using Xunit;

namespace Daltetia.Tests
{
    /// <summary>
    /// J1 start-up: Daltetia.Branding.Providers, composed by MEF as the Host does, checks the embedded brand
    /// list before the shell is built; a bad list stops the start.
    /// </summary>
    public class BrandingTests
    {
        /// <summary>
        /// The catalog covers the whole assembly that holds OemInfo, including the part exporting
        /// the shipped brand list.
        /// </summary>
        static AssemblyCatalog BrandingCatalog() => new AssemblyCatalog(typeof(Daltetia.Branding.Providers.OemInfo).Assembly);

        sealed class Model : ISupportedDeviceModel
        {
            /// <summary>
            /// The name defaults to "M", so repeated models differ only where a test passes names.
            /// </summary>
            public Model(int number, int inputs, int outputs, string name = "M") { ModelNumber = number; Inputs = inputs; Outputs = outputs; ModelName = name; }
            public DeviceArchitecture Architecture { get; set; }
            public int Inputs { get; }
            public string ModelName { get; }
            public int ModelNumber { get; }
            public int Outputs { get; }
        }

        sealed class Brand : IOemInfo
        {
            /// <summary>
            /// OemName is set to the id, and the model list is the params array as given.
            /// </summary>
            public Brand(string id, OemType type, params ISupportedDeviceModel[] models) { Id = id; OemName = id; OemType = type; SupportedModels = models; }
            public string Id { get; }
            public OemType OemType { get; }
            public string Notes => null;
            public string OemName { get; }
            public IEnumerable<ISupportedDeviceModel> SupportedModels { get; }
            public string Url => null;
        }

        sealed class Brands : IOemBrandingInfoProvider
        {
            readonly IOemInfo[] _brands;
            public Brands(IOemInfo[] brands) { _brands = brands; }
            public IEnumerable<IOemInfo> Fetch() => _brands;
            /// <summary>
            /// First throws InvalidOperationException when the list has no Default brand.
            /// </summary>
            public IOemInfo DefaultOem => _brands.First(b => b.OemType == OemType.Default);
        }

        /// <summary>The Host's branding check, run over the given brand list in place of the embedded one.</summary>
        static void Check(params IOemInfo[] brands)
        {
            // The filter keeps a part only if none of its exports has this contract name. The
            // composed Brands is then the only brand list the bootstrapper can import.
            var listContract = AttributedModelServices.GetContractName(typeof(IOemBrandingInfoProvider));
            var catalog = new FilteredCatalog(BrandingCatalog(), part => part.ExportDefinitions.All(e => e.ContractName != listContract));
            using (var container = new CompositionContainer(catalog))
            {
                container.ComposeExportedValue<IOemBrandingInfoProvider>(new Brands(brands));
                // The container is disposed right after Execute, so each Check call composes from
                // scratch.
                container.GetExportedValue<IBrandingBootstrapper>().Execute();
            }
        }

        [Fact]
        public void Start_up_check_passes_with_the_shipped_brand_list_whose_default_brand_is_evtalin()
        {
            using (var container = new CompositionContainer(BrandingCatalog()))
            {
                container.GetExportedValue<IBrandingBootstrapper>().Execute();

                var defaultOem = container.GetExportedValue<IOemBrandingInfoProvider>().DefaultOem;
                // Comparing one tuple checks id and type together, and a failure shows both
                // values.
                Assert.Equal(("evtalin", OemType.Default), (defaultOem.Id, defaultOem.OemType));
            }
        }

        [Fact]
        public void Brand_list_is_loaded_once_for_all_importers_and_cannot_be_changed()
        {
            using (var container = new CompositionContainer(BrandingCatalog()))
            {
                var first = container.GetExportedValue<IOemBrandingInfoProvider>().Fetch();
                var second = container.GetExportedValue<IOemBrandingInfoProvider>().Fetch();

                // Assert.Same requires the two imports to get the very same enumerable instance,
                // not just equal contents.
                Assert.Same(first, second);
                var list = Assert.IsAssignableFrom<ICollection<IOemInfo>>(first);
                // Add and Clear throwing NotSupportedException shows the shared list is read-only
                // to every importer.
                Assert.Throws<NotSupportedException>(() => list.Add(new Brand("x", OemType.External)));
                Assert.Throws<NotSupportedException>(() => list.Clear());
            }
        }

        [Fact]
        public void List_without_exactly_one_default_brand_stops_the_start()
        {
            // One Default brand plus an External one passes. No Default brand and two Default
            // brands both throw.
            Check(new Brand("evtalin", OemType.Default), new Brand("acme", OemType.External));

            Assert.Throws<InvalidOperationException>(() => Check(new Brand("acme", OemType.External)));
            Assert.Throws<InvalidOperationException>(() => Check(new Brand("evtalin", OemType.Default), new Brand("other", OemType.Default)));
        }

        [Fact]
        public void Repeated_brand_ids_stop_the_start_naming_them_and_ids_differing_in_case_are_distinct()
        {
            // "acme" and "ACME" pass together, so ids are compared case-sensitively.
            Check(new Brand("evtalin", OemType.Default), new Brand("acme", OemType.External), new Brand("ACME", OemType.External));

            var ex = Assert.Throws<InvalidOperationException>(() => Check(
                new Brand("evtalin", OemType.Default), new Brand("acme", OemType.External), new Brand("acme", OemType.Internal),
                new Brand("zed", OemType.External), new Brand("zed", OemType.External)));
            // Each repeated id is reported once, joined by commas. "acme" counts as repeated even
            // though its two entries have different OemTypes.
            Assert.Equal("acme,zed", ex.Data["Report"]);
        }

        [Fact]
        public void Model_number_listed_twice_in_a_brand_with_other_capabilities_stops_the_start_and_identical_repeats_pass()
        {
            // Within a brand, number 100 may repeat when inputs and outputs match, even under
            // other names. Another brand may list 100 with other capabilities.
            Check(new Brand("evtalin", OemType.Default, new Model(100, 8, 8, "A"), new Model(100, 8, 8, "B")),
                new Brand("acme", OemType.External, new Model(100, 4, 16)));

            var ex = Assert.Throws<InvalidOperationException>(() => Check(
                new Brand("evtalin", OemType.Default, new Model(100, 8, 8, "Eight"), new Model(100, 8, 16, "Sixteen"), new Model(200, 2, 2))));
            // The 8/8 and 8/16 entries for 100 clash, so the report names model 100 and the
            // "Sixteen" entry. Unique model 200 stays out of it.
            var report = (string)ex.Data["InvalidOEMConfiguration"];
            Assert.Contains("Model: 100", report);
            Assert.Contains("Sixteen", report);
            Assert.DoesNotContain("200", report);
        }
    }
}
