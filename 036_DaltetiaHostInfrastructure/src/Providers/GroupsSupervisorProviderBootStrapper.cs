/*
 * Builds one GroupModel for each GroupId.All entry, after loading the groups runtime state from
 * the session. A prototype layer layout is fetched and run through an initializer export. The
 * prototype's gain and delay quantised values and the curve parameters built per group id from
 * that layout then go to each model's Init. Create returns the models in GroupId.All order.
 */
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;
using Daltetia.Data;
using Daltetia.Groups.Core;
using Daltetia.Host.Infrastructure.Providers.Groups;

namespace Daltetia.Host.Infrastructure.Providers
{
    [Export(typeof(GroupsSupervisorProviderBootStrapper))]
    public sealed class GroupsSupervisorProviderBootStrapper
    {
        private readonly GroupsRuntime _runtime;
        private readonly ILayerModelFactory _layerModelFactory;
        private readonly ExportFactory<ValueFilterPolicyFactoryProvider> _filterPolicyFactory;
        private readonly ExportFactory<GroupModel> _groupAutoFac;
        private readonly ExportFactory<IInitialiseDeviceEntityProvider> _initializerProvider;

        [ImportingConstructor]
        public GroupsSupervisorProviderBootStrapper(GroupsRuntime runtime, ILayerModelFactory layerModelFactory, ExportFactory<ValueFilterPolicyFactoryProvider> filterPolicyFactory, ExportFactory<GroupModel> groupAutoFac, ExportFactory<IInitialiseDeviceEntityProvider> initializerProvider)
        {
            _runtime = runtime;
            _layerModelFactory = layerModelFactory;
            _filterPolicyFactory = filterPolicyFactory;
            _groupAutoFac = groupAutoFac;
            _initializerProvider = initializerProvider;
        }

        public List<GroupModel> Create()
        {
            // Session loading comes first in Create, ahead of any prototype or model work.
            _runtime.LoadFromSession();

            var prototypeLayout = _layerModelFactory.FetchPrototype();

            // The initializer export is created only for this Parse call and disposed right after
            // it.
            using (var initializer = _initializerProvider.CreateExport())
            {
                initializer.Value.Parse(
                    3544,
                    2,
                    prototypeLayout.AllEntities);
            }

            // The factory takes the filter policy export factory and builds the curve parameters
            // per group id.
            var paramFactory = new GroupCurveParamsFactory(_filterPolicyFactory);
            var picker = new EntityPickerProvider(prototypeLayout.NonEqCurveEntities);
            // Gain and delay quantised values are read once from the prototype and the same
            // instances go to every group model.
            var prototypeGainQuantizedValues = picker.FetchOne<InputGain>().QuantisedValues;
            var prototypeDelayQuantizedValues = picker.FetchOne<InputDelayTime>().QuantisedValues;
            var retval = GroupId.All
                .Select((id) =>
                {
                    // Each group gets a fresh export from the GroupModel export factory.
                    var model = _groupAutoFac.CreateExport().Value;
                    var @params = paramFactory.Create(id.Value, prototypeLayout);
                    // The parameters are passed as a read-only wrapper, so the model can't add to
                    // or remove from the list.
                    model.Init(id.Value, prototypeGainQuantizedValues, prototypeDelayQuantizedValues, @params.AsReadOnly());
                    return model;
                })
                .ToList();

            return retval;
        }
    }
}
