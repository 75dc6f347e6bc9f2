/*
 * Loads the OEMs and their supported device models from an embedded XML resource, converts them to
 * internal read-only objects and caches the result in the single shared instance. The constructor
 * fetches at once and picks the default OEM, so a bad resource makes creating the part fail. Later
 * Fetch calls repeat the assembly-name check but return the cached collection.
 */
namespace Daltetia.Branding.Providers;

using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Diagnostics;
using System.Linq;
using System.Reflection;
using System.Security;
using Properties;
using Xml;

[Export(typeof(IOemBrandingInfoProvider))]
[PartCreationPolicy(CreationPolicy.Shared)]
internal sealed class OemBrandingInfoProvider : IOemBrandingInfoProvider
{
    /// <summary>
    /// Null until the first Fetch. Afterwards it holds the same read-only collection for every
    /// caller.
    /// </summary>
    private IEnumerable<IOemInfo> _cachedOemInfos;

    public IOemInfo DefaultOem { get; }

    /// <summary>
    /// Loads the list during construction. First throws InvalidOperationException if no Evtalin
    /// brand exists, so creating this part fails.
    /// </summary>
    public OemBrandingInfoProvider()
    {
        var devices = this.Fetch();
        // If several OEMs have the default type, the first in resource order is chosen. The entry
        // inserted under a debugger comes first but has a different type, so it is never picked.
        this.DefaultOem = devices.First(i => i.OemType == OemType.Default);
    }

    public IEnumerable<IOemInfo> Fetch()
    {
        // Throws SecurityException unless the executing assembly's full name starts with the
        // SecurityChallenge resource string. The check runs on every call, even when the list is
        // already cached.
        if (!Assembly.GetExecutingAssembly().FullName.StartsWith(Resources.SecurityChallenge))
            throw new SecurityException();
        return this._cachedOemInfos ?? (this._cachedOemInfos = this.LoadOemInfos());
    }

    private IEnumerable<IOemInfo> LoadOemInfos()
    {
        using (var stream = GetType().Assembly.GetManifestResourceStream(KeyFormatter(Resources.SupportedDevicesResoureName)))
        {
            var supportedDevices = XmlFile.Deserialize<List<OemInfo>>(stream);
            var list = new List<OemInfoRes>();
            foreach (var device in supportedDevices)
            {
                var deviceModelList = new List<SupportedDeviceModelRes>();
                foreach (var model in device.SupportedModels)
                {
                    deviceModelList.Add(new SupportedDeviceModelRes
                    {
                        Architecture = model.Architecture,
                        Inputs = model.Inputs,
                        ModelName = model.ModelName,
                        ModelNumber = model.ModelNumber,
                        Outputs = model.Outputs
                    });
                }

                list.Add(new OemInfoRes
                {
                    Id = device.Id,
                    Notes = device.Notes,
                    OemName = device.OemName,
                    OemType = device.OemType,
                    Url = device.Url,
                    SupportedModels = deviceModelList
                });
            }

            // With a debugger attached, a "Evtalin.DevUser" entry of type Own is placed first and
            // shares the model list of "evtalin.ownbrand". First throws if that id is missing.
            if (Debugger.IsAttached)
            {
                list.Insert(0, new OemInfoRes
                {
                    Id = $"Evtalin.DevUser",
                    OemName = "Evtalin.DevUser",
                    OemType = OemType.Pseudo,
                    SupportedModels = list.First(i => i.Id == "evtalin.ownbrand").SupportedModels
                });
            }

            // Wrapping a copy as read-only stops callers from adding or removing OEMs in the
            // cached list.
            return list.Cast<IOemInfo>().ToList().AsReadOnly();
        }
    }

    private string KeyFormatter(string resourceName)
    {
        return $"Daltetia.Branding.Providers.Resources.{resourceName}";
    }
}
