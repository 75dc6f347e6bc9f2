/*
 * Builds one initialised GroupModel per group mapping. Create first fetches the group session
 * infos and a prototype layout, and runs a throwaway initializer export over the layout's
 * entities. It then takes the quantised gain and delay values from the prototype's non-EQ-curve
 * entities, which all groups share. Each mapping gets a new GroupModel export initialised with its
 * own curve parameters and session info.
 */
using System.ComponentModel.Composition;
using System.Collections.Generic;
using System.Linq;
using Daltetia.Data;
using Daltetia.ModuleConfig;
using Daltetia.Session;


namespace Daltetia.Host.Infrastructure.Providers
{
    /// <summary>
    /// Exports a function that can initialise the <see cref="GroupModel"/> collection. 
    /// </summary>
    [Export(typeof(GroupsSupervisorProviderBootStrapper))]
    public sealed class GroupsSupervisorProviderBootStrapper
    {
        readonly IGroupSessionInfoProvider _sessionProvider;
        readonly ILayerModelFactory _layerModelFactory;
        readonly ExportFactory<ValueFilterPolicyFactoryProvider> _filterPolicyFactory;
        readonly ExportFactory<GroupToBytePositionMap> _mapProvider;
        readonly AttachedDeviceSupervisors _supervisors;
        readonly ExportFactory<Daltetia.Data.IInitialiseDeviceEntityProvider> _initializerProvider;

        ExportFactory<GroupModel> _groupAutoFac;

        [ImportingConstructor]
        public GroupsSupervisorProviderBootStrapper(
            IGroupSessionInfoProvider sessionProvider,
            ILayerModelFactory layerModelFactory,
            ExportFactory<ValueFilterPolicyFactoryProvider> filterPolicyFactory,
            ExportFactory<GroupToBytePositionMap> mapProvider,
            ExportFactory<GroupModel> groupAutoFac,
            AttachedDeviceSupervisors supervisors,
            ExportFactory<Daltetia.Data.IInitialiseDeviceEntityProvider> initializerProvider)
        {
            _sessionProvider = sessionProvider;
            _layerModelFactory = layerModelFactory;
            _filterPolicyFactory = filterPolicyFactory;
            _mapProvider = mapProvider;
            _groupAutoFac = groupAutoFac;
            _supervisors = supervisors;
            _initializerProvider = initializerProvider;
        }

        public List<GroupModel> Create()
        {
            var sessionInfos = _sessionProvider.Fetch();
            var prototypeLayout = _layerModelFactory.FetchPrototype();

            // The initializer export is disposed as soon as the entities have been parsed.
            using (var initializer = _initializerProvider.CreateExport())
            {
                initializer.Value.Parse(3544, 2, prototypeLayout.AllEntities);
            }
           
            var paramFactory = new GroupCurveParamsFactory(_filterPolicyFactory);
            var tunableProvider = new EntityPickerProvider(prototypeLayout.NonEqCurveEntities);

            // FetchOne is called once for each tunable type, and the resulting value lists are
            // handed to every group.
            var gainQuantizedValues = tunableProvider.FetchOne<Data.InputGain>().QuantisedValues;
            var delayQuantizedValues = tunableProvider.FetchOne<Data.InputDelayTime>().QuantisedValues;

            using (var mapExport = _mapProvider.CreateExport())
            {
                // PLINQ without AsOrdered does not keep the order of Mappings, so the returned
                // list may be ordered differently.
                var groups = mapExport.Value.Mappings
                  .AsParallel()
                  .Select(i =>
                  {
                      // Each group gets its own GroupModel instance from the export factory.
                      var groupModel = _groupAutoFac.CreateExport().Value;
                      var paramList = paramFactory.Create(i.GroupNo, prototypeLayout);

                      // First throws if no session info has the mapping's group number.
                      groupModel.Init(i.GroupNo, gainQuantizedValues, delayQuantizedValues, paramList.AsReadOnly(),
                          sessionInfos.First(s => s.Number == i.GroupNo), _supervisors);
                      return groupModel;
                  })
                  .ToList();

                // ToList has already materialised the groups, so disposing the map export
                // afterwards does not affect them.
                return groups;
            }
        }
    }
}
