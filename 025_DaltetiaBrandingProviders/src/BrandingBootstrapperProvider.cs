/*
 * Validates the fetched OEM branding list and throws InvalidOperationException at the first rule
 * that fails. It checks, in order, that exactly one OEM has the default type, that no OEM id
 * appears twice, and that within each OEM all entries sharing a model number agree on
 * architecture, inputs and outputs. Conflicts are printed to the console and attached to the
 * exception data. OEMs with no models only produce a console warning.
 */
namespace Daltetia.Branding.Providers;

using System;
using System.ComponentModel.Composition;
using System.Linq;
using System.Text;
using Properties;

/// <summary>
/// Each import gets a new instance, and each instance gets its own injected provider.
/// </summary>
[Export(typeof(IBrandingBootstrapper))]
[PartCreationPolicy(CreationPolicy.NonShared)]
internal sealed class BrandingBootstrapperProvider : IBrandingBootstrapper
{
    [Import]
    private IOemBrandingInfoProvider _providerFactory;
        
    public void Execute()
    {
        var supportedDevices = _providerFactory.Fetch();
        if(supportedDevices.Count(i => i.OemType == OemType.Default) != 1)
            throw new InvalidOperationException(Resources.DefaultOemExpectedExMsg);
        // Ids are grouped with the default string comparison, so ids that differ only in case
        // count as distinct.
        var duplicateOemIds = supportedDevices.GroupBy(i => i.Id).Where(i => i.Count() > 1);
        if(duplicateOemIds.Any())
        {
            var e = new InvalidOperationException(Resources.DuplicateOemFoundExMsg);
            e.Data.Add(Resources.ReportExDataName, string.Join(",", duplicateOemIds.Select(i => i.Key)));
            throw e;
        }
        var report = new StringBuilder();
        var duplicateModels = supportedDevices.Select(oem =>
                new
                {
                    oem.OemName,
                    oem.OemType,
                    oem.Id,
                    IdenticalModels =
                        from x in oem.SupportedModels
                        group x by x.ModelNumber
                        into g
                        where g.Count() > 1
                        select new
                        {
                            model = g.Key,
                            Devices = g.ToList()
                        }
                })
            .Where(i => i.IdenticalModels.Any()).ToList();
        foreach(var oem in duplicateModels)
        {
            foreach(var modelGroup in oem.IdenticalModels)
            {
                // Example: two entries with model number 5, one 2x2 and one 2x4, form two groups
                // and are reported. Two identical entries form one group and pass. Model numbers
                // are compared only within one OEM.
                var differentModels = modelGroup.Devices.GroupBy(i => new { i.Architecture, i.Inputs, i.Outputs });
                if (differentModels.Count() != 1)
                {
                    report.AppendLine(oem.OemName);
                    report.AppendFormat(Resources.ReportLine1, modelGroup.model);
                    foreach(var device in modelGroup.Devices)
                        report.AppendFormat(Resources.ReportLine2, device.ModelName, device.Architecture, device.Inputs, device.Outputs);
                }
            }
        }
        if (report.Length > 0)
        {
            Console.WriteLine(Resources.ErrorMessage1);
            Console.WriteLine(report.ToString());
            var e = new InvalidOperationException(Resources.ErrorMessage1);
            e.Data.Add(Resources.InvalidOEMExDataItemName, report.ToString());
            throw e;
        }
        // This check is reached only after every error check has passed, and it never throws.
        var noSupportedDevices = supportedDevices.Where(i => i.SupportedModels.Count() == 0);
        if(noSupportedDevices.Any())
            Console.WriteLine(Resources.OemsWithNoDevices, noSupportedDevices.Count(), string.Join(",", noSupportedDevices.Select(i => i.Id)));
    }
}
