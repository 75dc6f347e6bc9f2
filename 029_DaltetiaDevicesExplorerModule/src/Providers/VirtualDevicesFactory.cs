/*
 * Builds the virtual device entries offered for one brand. It joins the interface list from a
 * freshly created IDeviceModelFactory with that brand's supported models and any saved session
 * settings. In debug mode every supported interface becomes a DebugVirtualDeviceInfo. Otherwise
 * each supported model appears once, at its highest interface number, as a
 * DefaultVirtualDeviceInfo. Models the brand does not support are skipped in both paths.
 */
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Diagnostics;
using System.Linq;
using Daltetia.Branding;
using Daltetia.Data;
using Daltetia.Session;

namespace Daltetia.Devices.Explorer.Module.Providers
{
    [Export(typeof(VirtualDevicesFactory))]
    [PartCreationPolicy(CreationPolicy.Shared)]
    internal sealed class VirtualDevicesFactory
    {
        private readonly IOemBrandingInfoProvider _oemProvider;
        private readonly ExportFactory<IDeviceModelFactory> _modelFactory;
        private readonly IVirtualDeviceConfigurationSessionProvider _session;

        [ImportingConstructor]
        public VirtualDevicesFactory(IOemBrandingInfoProvider oemProvider, ExportFactory<IDeviceModelFactory> modelFactory, IVirtualDeviceConfigurationSessionProvider session)
        {
            _oemProvider = oemProvider;
            _modelFactory = modelFactory;
            _session = session;
        }

        public IEnumerable<VirtualDeviceInfoBase> FetchAll(string brandId)
        {
            List<IOemInfo> brandingInfo = _oemProvider.Fetch().ToList();

            var virtualDevices = new List<VirtualDeviceInfoBase>();

            IEnumerable<IInterfaceInfo> allModels;

            // The export is disposed when the using block ends, so the interface list is copied
            // with ToList inside it.
            using (var modelFactoryExport = _modelFactory.CreateExport())
            {
                allModels = modelFactoryExport.Value.FetchAllInterfaceInfo().ToList();                           
            }

            // An unknown brand id yields an empty list, but the model factory has already been
            // queried by this point.
            var selectedOemInfo = brandingInfo.FirstOrDefault(i => i.Id == brandId);
            if(selectedOemInfo == null)
                return  new List<VirtualDeviceInfoBase>();

            List<IVirtualDeviceConfigurationState> previousSessionConfigurations = _session.Fetch().ToList();

            if (Debugger.IsAttached || CurrentSessionConfiguration.IsDebugMode)
            {   
                /*show all supported device interfaces, using the DebugVirtualDeviceInfo view model*/
                foreach (var item in allModels)
                {
                    var matchedModel = selectedOemInfo.SupportedModels.FirstOrDefault(i => i.ModelNumber == item.ModelNumber );
                    
                    if(matchedModel == null)
                        continue;

                    // The debug path matches saved settings by model and interface only, without
                    // comparing brand. A null match gives the entry default settings.
                    var matchedSessionConfig = previousSessionConfigurations.FirstOrDefault(i => i.ModelNo == item.ModelNumber && i.InterfaceNo == item.InterfaceNumber);
                     
                    // Initializer values are assigned after the constructor has loaded session
                    // settings. They go through plain internal setters, so nothing is written back
                    // to the session during creation.
                    virtualDevices.Add(new DebugVirtualDeviceInfo(matchedSessionConfig, _session)
                    {
                        InterfaceNo = item.InterfaceNumber,
                        ModelName = matchedModel.ModelName,
                        OemName = selectedOemInfo.OemName,
                        BrandId = brandId,
                        InputChannelCount = matchedModel.Inputs,
                        OutputChannelCount = matchedModel.Outputs,
                        Architecture = matchedModel.Architecture,
                        ModelNumber = item.ModelNumber
                    });
                }
                return virtualDevices;
            }

            /*create one view model per supported model number, for its highest interface number, using DefaultVirtualDeviceInfo*/
            var groupsModels = allModels.GroupBy(i => i.ModelNumber).Select(modelGrp => new { modelGrp, topInterfacNo = modelGrp.Max(x => x.InterfaceNumber) }).Select(a =>
            {                
                return new { a.modelGrp.Key, topInterfacNo = a.topInterfacNo, Remarks = a.modelGrp.First(y => y.InterfaceNumber == a.topInterfacNo).Remarks };
            });

            foreach (var item in groupsModels)
            {                
                var matchedModel = selectedOemInfo.SupportedModels.FirstOrDefault(i => i.ModelNumber == item.Key);

                if (matchedModel == null)
                    continue;

                // Unlike the debug path, saved settings here must also match the brand id.
                var matchedSessionConfig = previousSessionConfigurations.FirstOrDefault(i => i.ModelNo == item.Key && i.InterfaceNo == item.topInterfacNo && i.BrandId == brandId);

                virtualDevices.Add(new DefaultVirtualDeviceInfo(matchedSessionConfig, _session)
                {
                    InterfaceNo = item.topInterfacNo,
                    ModelName = matchedModel.ModelName,
                    OemName = selectedOemInfo.OemName,
                    BrandId = brandId,
                    InputChannelCount = matchedModel.Inputs,
                    OutputChannelCount = matchedModel.Outputs,
                    Architecture = matchedModel.Architecture,
                    ModelNumber = item.Key
                }); 
                      
            }
            return virtualDevices;            
        }
    }
}
