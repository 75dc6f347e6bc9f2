/*
 * Pastes equalizer settings copied from an output channel onto an input channel's DSP model. MEF
 * exports it as an IEqPasteProvider for the OutputEqClipboardData and IInputDspModel pair,
 * creating a new instance for each request. Paste casts the clipboard data and the target, pairs
 * source and destination curve parameters by Index, and requires one low shelf and six bells. It
 * then hands each gain, slope or width, and frequency pair to an imported policy provider through
 * Apply. Gain is written through the channel's curve view models, while the other values are
 * assigned directly to the destination entities.
 */
using Daltetia.Data;
using Daltetia.Host.Infrastructure.Providers;
using Daltetia.IO;
using Daltetia.Security;
using Daltetia.Security.Converters;
using Daltetia.TuneDriveModule.Module.ViewModel;
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;
using System.Security.Cryptography.X509Certificates;

namespace Daltetia.TuneDriveModule.Module.Providers
{
    [PartCreationPolicy(CreationPolicy.NonShared)]
    [EqPastePolicy(typeof(OutputEqClipboardData), typeof(IInputDspModel))]
    [Export(typeof(IEqPasteProvider))]
    internal sealed class PasteOutputEq2InputChannel: IEqPasteProvider
    {
        /// <summary>
        /// A factory is used so that each Paste call creates its own policy provider, initializes
        /// it for that paste's source and destination, and disposes it afterwards.
        /// </summary>
        private readonly ExportFactory<IPastePolicyProvider> _copyPastePolicyFactory;
        [ImportingConstructor]
        public PasteOutputEq2InputChannel([Import("Paste.if.both.entities.visible.policy")]ExportFactory<IPastePolicyProvider> copyPastePolicyFactory)
        {
            this._copyPastePolicyFactory = copyPastePolicyFactory;
        }
        /// <summary>
        /// The source must be OutputEqClipboardData and the channel must be IInputDspModel, or the
        /// casts throw InvalidCastException. channelCurves needs a view model for each pasted
        /// index, because the First calls in the gain lambdas throw when none matches.
        /// </summary>
        public void Paste(EqClipboardDataTransferObjectBase source, object channel, IEnumerable<object> channelCurves)
        {
            OutputEqClipboardData pasteData = (OutputEqClipboardData)source;
            IInputDspModel model = (IInputDspModel)channel;
            IReadOnlyList<EntityGroupBase> destinationEqParams = model.EqCurveParameters;
            IsConcealedConverter isConcealConverter = new IsConcealedConverter();
            IDevice device = (IDevice)model.Device;

            // The join pairs curves by Index, so a source curve with no destination at the same
            // index is dropped. A duplicate index on either side produces extra rows. The query is
            // deferred and runs again on each Count, First and foreach.
            var lowShelfValues = from sourceParams in pasteData.EqParameters.OfType<LowShelfEqParameters>()
                                 join destinatinationParam in destinationEqParams.OfType<LowShelfEqParameters>()
                                 on sourceParams.Index equals destinatinationParam.Index
                                 select new { ValuesToPaste = sourceParams.Values, ValuesToModify = destinatinationParam.Values, Index = destinatinationParam.Index };

            // For example, a source low shelf at index 0 and a destination low shelf at index 1
            // join to zero rows, so this throws before any value is changed.
            if (lowShelfValues.Count() != 1) throw new InvalidOperationException("Expecting 1 low shelfs");


            var bellValues = from sourceParams in pasteData.EqParameters.OfType<BellEqParameters>()
                             join destinatinationParam in destinationEqParams.OfType<BellEqParameters>()
                             on sourceParams.Index equals destinatinationParam.Index
                             select new { ValuesToPaste = sourceParams.Values, ValuesToModify = destinatinationParam.Values, Index = destinatinationParam.Index };
            // Exactly six rows are required, which means the later Take(6) visits every bell.
            if (bellValues.Count() != 6) throw new InvalidOperationException("Expecting 6 bell curves");

            using (var copyPastePolicyProvider = _copyPastePolicyFactory.CreateExport())
            {


                // Init is called before any Apply. It receives the source device and user info
                // together with the destination device's OEM brand id.
                copyPastePolicyProvider.Value.Init(isConcealConverter, pasteData.DeviceInfo, pasteData.UserInfo, device.DeviceInfo.OemBrandId);

                var lowShelf = lowShelfValues.First();
                // These wrappers are built once per curve and shared by the three Apply calls that
                // follow.
                EntityPickerProvider lowShelfValuesToPaste = new EntityPickerProvider(lowShelf.ValuesToPaste);
                EntityPickerProvider lowShelfValuesToModify = new EntityPickerProvider(lowShelf.ValuesToModify);


                // The type arguments are the source value and hide entities followed by the
                // destination ones. The two selectors read each hide flag's Value. The gain action
                // ignores valueToModify and writes through the curve view model.
                copyPastePolicyProvider.Value.Apply<EqLowShelfGainOutput, EqLowShelfHideGainOutput, EqLowShelfGainInput, EqLowShelfHideGainInput>(lowShelfValuesToPaste, lowShelfValuesToModify, sourceHide => sourceHide.Value, destinationHide => destinationHide.Value,
                (valueToPaste, valueToModify) =>
                {
                    // First throws if the clipboard holds no flat-state entry for this curve type
                    // and index.
                    var correspondingFlattenedState = pasteData.FlattenedStates.OfType<CurveFlatStateClipboardTransferObject>().First(i => i.Curve == EqCurveType.LowShelf && i.Index == lowShelf.Index);
                    var curveVm = channelCurves.OfType<InputLowShelfResponseCurveParamViewModel>().First(i => i.Index == lowShelf.Index);
                    // A curve stored as flat is restored from its saved state. Otherwise it is
                    // unflattened using the pasted gain value.
                    if (correspondingFlattenedState.IsFlat)
                    {
                        curveVm.FlattenCurve(correspondingFlattenedState);
                    }
                    else
                    {
                        curveVm.UnflattenCurve(valueToPaste.Value);
                    }
                });

                // Slope and frequency have no flat-state handling and are copied by direct
                // assignment.
                copyPastePolicyProvider.Value.Apply<EqLowShelfSlopeOutput, EqLowShelfHideSlopeOutput, EqLowShelfSlopeInput, EqLowShelfHideSlopeInput>(lowShelfValuesToPaste, lowShelfValuesToModify, sourceHide => sourceHide.Value, destinationHide => destinationHide.Value,
                (valueToPaste, valueToModify) => valueToModify.Value = valueToPaste.Value);

                copyPastePolicyProvider.Value.Apply<EqLowShelfFrequencyOutput, EqLowShelfHideFrequencyOutput, EqLowShelfFrequencyInput, EqLowShelfHideFrequencyInput>(lowShelfValuesToPaste, lowShelfValuesToModify, sourceHide => sourceHide.Value, destinationHide => destinationHide.Value,
                (valueToPaste, valueToModify) => valueToModify.Value = valueToPaste.Value);


                foreach (var bell in bellValues.Take(6))
                {
                    // Each bell gets its own pair of pickers, built from the values matched at
                    // that bell's index.
                    EntityPickerProvider bellValuesToPaste = new EntityPickerProvider(bell.ValuesToPaste);
                    EntityPickerProvider bellValuesToModify = new EntityPickerProvider(bell.ValuesToModify);

                    // The bell hide entity types are the same on the source and destination sides,
                    // and gain follows the same flatten or unflatten rule as the low shelf.
                    copyPastePolicyProvider.Value.Apply<BellGainOutput, BellHideGain, BellGainInput, BellHideGain>(bellValuesToPaste, bellValuesToModify, sourceHide => sourceHide.Value, destinationHide => destinationHide.Value,
                    (valueToPaste, valueToModify) =>
                    {
                        var correspondingFlattenedState = pasteData.FlattenedStates.OfType<CurveFlatStateClipboardTransferObject>().First(i => i.Curve == EqCurveType.Bell && i.Index == bell.Index);
                        var curveVm = channelCurves.OfType<InputBellResponseCurveParamViewModel>().First(i => i.Index == bell.Index);
                        if (correspondingFlattenedState.IsFlat)
                        {
                            curveVm.FlattenCurve(correspondingFlattenedState);
                        }
                        else
                        {
                            curveVm.UnflattenCurve(valueToPaste.Value);
                        }
                    });

                    // Width and frequency are assigned directly, in the same way as the low shelf
                    // slope.
                    copyPastePolicyProvider.Value.Apply<BellWidthOutput, BellHideWidth, BellWidthInput, BellHideWidth>(bellValuesToPaste, bellValuesToModify, 
                        sourceHide => sourceHide.Value, destinationHide => destinationHide.Value,
                        (valueToPaste, valueToModify) => valueToModify.Value = valueToPaste.Value);

                    copyPastePolicyProvider.Value.Apply<BellFrequencyOutput, BellHideFrequency, BellFrequencyInput, BellHideFrequency>(bellValuesToPaste, bellValuesToModify, sourceHide => sourceHide.Value, destinationHide => destinationHide.Value,
                    (valueToPaste, valueToModify) => valueToModify.Value = valueToPaste.Value);
                }





            }
        }
    }
}
