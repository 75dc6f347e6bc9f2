using System.IO;
using Daltetia.Xml;

namespace Daltetia.Dbug
{
    /// <summary>
    /// Reads the debug description of a model and interface number from the embedded resource
    /// "Daltetia.Dbug.Models.{model}.{interface}.xml". A model without such a resource gets an
    /// empty description, so diagnostic callers carry on with no item details.
    /// </summary>
    public sealed class DeviceDebugInfoProvider
    {
        public DeviceDebugInfo Fetch(int modelNo, int interfaceNo)
        {
            string name = string.Format("Daltetia.Dbug.Models.{0}.{1}.xml", modelNo, interfaceNo);
            using (Stream stream = typeof(DeviceDebugInfoProvider).Assembly.GetManifestResourceStream(name))
            {
                DeviceDebugInfo result = stream == null ? null : XmlFile.Deserialize<DeviceDebugInfo>(stream);
                return result ?? new DeviceDebugInfo { ModelNo = modelNo, InterfaceNo = interfaceNo };
            }
        }
    }
}
