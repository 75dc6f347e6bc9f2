/*
 * Loads the component-name list from an XML resource embedded in the assembly and copies each
 * entry into internal read-only objects. Every Fetch call repeats the assembly-name check and
 * reads and deserializes the resource again, because nothing is cached. The shared part calls
 * Fetch once while it is being built.
 */
namespace Daltetia.Branding.Providers;

using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;
using System.Reflection;
using System.Security;
using Properties;
using Xml;

[Export(typeof(IOemComponentNamesProvider))]
[PartCreationPolicy(CreationPolicy.Shared)]
internal sealed class ComponentNamesProvider : IOemComponentNamesProvider
{
    public ComponentNamesProvider()
    {
        // The result is discarded. Running Fetch here makes creating the part fail if the name
        // check or the load throws.
        var componentNames = this.Fetch();
    }

    public IEnumerable<IOemComponentName> Fetch()
    {
        // Throws SecurityException unless the executing assembly's full name starts with the
        // SecurityChallenge resource string.
        if (!Assembly.GetExecutingAssembly().FullName.StartsWith(Resources.SecurityChallenge))
            throw new SecurityException();
        // The resource stream is disposed once the returned list has been built.
        using (var stream = GetType().Assembly.GetManifestResourceStream(KeyFormatter(Resources.EvtalinComponentNamesResoureName)))
        {
            var componentNames = XmlFile.Deserialize<List<OemComponentNames>>(stream);
            var list = new List<OemComponentNameRes>();
            foreach (var device in componentNames)
            {
                var resInfoList = new List<ComponentNameInfoRes>();
                foreach (var name in device.ComponentNames)
                {
                    resInfoList.Add(new ComponentNameInfoRes
                    {
                        Index = name.Index,
                        Name = name.Name
                    });
                }
            
                list.Add(new OemComponentNameRes
                {
                    Id = device.Id,
                    Notes = device.Notes,
                    OemName = device.OemName,
                    Url = device.Url,
                    ComponentNames = resInfoList
                });
            }

            return list;
        }
    }

    /// <summary>
    /// "evtalin.OemComponentNames.xml" becomes
    /// "Daltetia.Branding.Providers.Resources.evtalin.OemComponentNames.xml". Manifest resource
    /// names are case-sensitive.
    /// </summary>
    private string KeyFormatter(string resourceName)
    {
        return $"Daltetia.Branding.Providers.Resources.{resourceName}";
    }
}
