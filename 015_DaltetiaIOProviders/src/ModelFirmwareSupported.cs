/*
 * Answers whether a device model's firmware is supported, using a table deserialized once from an
 * XML resource embedded in this assembly. MEF shares one instance per container.
 */
using Daltetia.Xml;
using System.ComponentModel.Composition;
using System.Linq;

namespace Daltetia.IO.Providers
{
    [Export(typeof(IModelFirmwareSupported))]
    [PartCreationPolicy(CreationPolicy.Shared)]
    public class ModelFirmwareSupported : IModelFirmwareSupported
    {
        private readonly ModelFirmwareVersionInformation _modelFirmwareVersionInformationList;

        public ModelFirmwareSupported()
        {
            var stream = GetType().Assembly.GetManifestResourceStream(KeyFormatter("model.firmware.version.information.xml"));
            _modelFirmwareVersionInformationList = XmlFile.Deserialize<ModelFirmwareVersionInformation>(stream);
        }

        public bool IsSupported(int modelNumber, int firmwareVersionNumber)
        {
            bool retVal = false;
            // For an unknown model, ?. yields a null int?, and null <= n is false, so the model
            // counts as unsupported. With a minimum of 5, firmware 7 gives true and firmware 4
            // gives false.
            retVal = _modelFirmwareVersionInformationList.DeviceModelFirmwareInformations
                .FirstOrDefault(x => x.ModelNumber == modelNumber)?.MinimumSupportedFirmwareVersion <= firmwareVersionNumber;
            return retVal;
        }

        private string KeyFormatter(string resourceName) => $"Daltetia.IO.Providers.Resources.{resourceName}";
    }
}
