/*
 * Pastes a copied input-channel EQ onto an output DSP channel. The clipboard's low shelf and bell
 * parameter sets are paired with the channel's sets of equal index, and the paste stops with an
 * exception unless exactly one low shelf and six bells pair up. For each pair, a paste policy
 * created from the imported factory handles gain, then slope or width, then frequency. That policy
 * is initialised once per paste with the source device and user info and the destination's brand
 * id. Gain goes through the channel's curve view models, which flatten or unflatten the curve
 * according to the clipboard's flat state; slope, width and frequency are assigned directly.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;
using Daltetia.Data;
using Daltetia.Host.Infrastructure.Providers;
using Daltetia.IO;
using Daltetia.Security.Converters;
using Daltetia.TuneDriveModule.Module.ViewModel;

namespace Daltetia.TuneDriveModule.Module.Providers
{
    /// <summary>
    /// MEF metadata registers this as the paste provider for an InputEqClipboardData source and an
    /// IOutputDspModel target; NonShared gives each import its own instance.
    /// </summary>
    [Export(typeof(IEqPasteProvider))]
    [EqPastePolicy(typeof(InputEqClipboardData), typeof(IOutputDspModel))]
    [PartCreationPolicy(CreationPolicy.NonShared)]
    internal sealed class PasteInputEq2OutputChannel : IEqPasteProvider
    {
        /// <summary>
        /// Creates one policy export per Paste call, so the values passed to Init belong to that
        /// paste alone.
        /// </summary>
        private readonly ExportFactory<IPastePolicyProvider> _copyPastePolicyFactory;

        /// <summary>
        /// MEF calls this constructor and supplies the factory exported under the quoted contract
        /// name.
        /// </summary>
        [ImportingConstructor]
        public PasteInputEq2OutputChannel([Import("Paste.if.both.entities.visible.policy")]ExportFactory<IPastePolicyProvider> copyPastePolicyFactory)
        {
            // set the members

            _copyPastePolicyFactory = copyPastePolicyFactory;
        }

        /// <summary>
        /// The source must be an InputEqClipboardData and the channel an IOutputDspModel, or the
        /// casts below throw InvalidCastException. The channelCurves must hold view models whose
        /// indices match the pasted curves, or the First lookups inside the gain actions throw.
        /// </summary>
        public void Paste(
            EqClipboardDataTransferObjectBase source, 
            object channel, 
            IEnumerable<object> channelCurves)
        {
            // Cast to the appropriate objects
            var pasteData = (InputEqClipboardData)source;
            // Destination parameter sets, which are joined against the clipboard sets by their
            // Index.
            var channelEqCurveParameters = ((IOutputDspModel)channel).EqCurveParameters;
            // The device only supplies DeviceInfo.OemBrandId, the destination brand passed to the
            // policy's Init.
            var device = (IDevice) ((IOutputDspModel) channel).Device;
            // The converter is used only as the first argument to Init.
            var castConcealedConverter = new IsConcealedConverter();

            // Pair source and destination low shelf parameters by index. Only one low shelf to enumerate
            var lowShelfEnumerable = pasteData.EqParameters
                                              .OfType<LowShelfEqParameters>()
                                              .Join(channelEqCurveParameters.OfType<LowShelfEqParameters>(),
                                                    sourceParams => sourceParams.Index,
                                                    destinatinationParam => destinatinationParam.Index,
                                                    (sourceParams, destinatinationParam) => new
                                                    {
                                                        ValuesToPaste = sourceParams.Values,
                                                        ValuesToModify = destinatinationParam.Values,
                                                        Index = destinatinationParam.Index
                                                    });
            // Join is an inner join, so a clipboard shelf with no destination shelf of the same
            // index drops out, and duplicate indices multiply the pairs. For example, a clipboard
            // shelf at index 0 and a channel shelf at index 1 give zero pairs and throw. The query
            // is deferred, so Count enumerates it here and First enumerates it again later.
            if (lowShelfEnumerable.Count() != 1)
            {
                // Both count checks run before the policy is created or any value is written, so a
                // failed check leaves the channel unchanged.
                throw new InvalidOperationException("Expecting 1 low shelf");
            }

            // Pair source and destination bell parameters by index. First six bells only.
            var bellCurveEnumerable = pasteData.EqParameters
                                               .OfType<BellEqParameters>()
                                               .Join(channelEqCurveParameters.OfType<BellEqParameters>(),
                                                     sourceParams => sourceParams.Index,
                                                     destinatinationParam => destinatinationParam.Index,
                                                     (sourceParams, destinatinationParam) => new
                                                     {
                                                         ValuesToPaste = sourceParams.Values,
                                                         ValuesToModify = destinatinationParam.Values,
                                                         Index = destinatinationParam.Index
                                                     })
                                               .Take(6);
            // Take(6) caps the pairs, so eight matching bells pass the check and only the first
            // six in join order are pasted. Five matching bells throw here instead.
            if (bellCurveEnumerable.Count() != 6)
            {
                throw new InvalidOperationException("Expecting 6 bell curves");
            }

            // The using block disposes the export after the last Apply, which releases this
            // paste's policy instance.
            using (var export = _copyPastePolicyFactory.CreateExport())
            {
                // Initialise the factory with the information being pasted and the information that it is being pasted into This
                //   ensures consistent information is used with regards to Paste If permissions.
                export.Value.Init(castConcealedConverter, pasteData.DeviceInfo, pasteData.UserInfo, device.DeviceInfo.OemBrandId);

                // Apply pre paste checks for low shelf
                var lowShelf = lowShelfEnumerable.First();
                // This pair of pickers is reused for the low shelf gain, slope and frequency
                // calls.
                var lowShelfGainSource = new EntityPickerProvider(lowShelf.ValuesToPaste);
                var lowShelfGainDestinatiion = new EntityPickerProvider(lowShelf.ValuesToModify);

                // The type arguments name the input value, input hide flag, output value and
                // output hide flag types. The two selectors read each side's hide flag as its
                // Value. The last lambda receives the picked source and destination values.
                export.Value.Apply<EqLowShelfGainInput, 
                                   EqLowShelfHideGainInput, 
                                   EqLowShelfGainOutput, 
                                   EqLowShelfHideGainOutput>(lowShelfGainSource, 
                                                             lowShelfGainDestinatiion,
                                                             sourceHide => sourceHide.Value,
                                                             destinationHide => destinationHide.Value,
                                                             (valueToPaste, valueToModify) =>
                                                             {
                                                                 // Looks up the clipboard flat state for the low
                                                                 // shelf by curve type and by the paired index; First
                                                                 // throws if the clipboard holds no such entry.
                                                                 var pasteCurveState = pasteData.FlattenedStates
                                                                                               .OfType<CurveFlatStateClipboardTransferObject>()
                                                                                               .First(i => i.Curve == EqCurveType.LowShelf && i.Index == lowShelf.Index);
                                                                 // Finds the destination low shelf view model with
                                                                 // the same index among the supplied channel curves.
                                                                 var destCurveState = channelCurves.OfType<OutputLowShelfResponseCurveParamViewModel>()
                                                                                                   .First(i => i.Index == lowShelf.Index);
                                                                 // This action never assigns valueToModify. A flat
                                                                 // source flattens the destination through its view
                                                                 // model using the clipboard state, and otherwise the
                                                                 // view model is unflattened with the pasted gain
                                                                 // value.
                                                                 if (pasteCurveState.IsFlat)
                                                                 {
                                                                     destCurveState.FlattenCurve(pasteCurveState);
                                                                 }
                                                                 else
                                                                 {
                                                                     destCurveState.UnflattenCurve(valueToPaste.Value);
                                                                 }
                                                             });

                // Apply pre paste checks for shelf slope
                export.Value.Apply<EqLowShelfSlopeInput, EqLowShelfHideSlopeInput, EqLowShelfSlopeOutput, EqLowShelfHideSlopeOutput>(lowShelfGainSource, lowShelfGainDestinatiion,
                                                                                                                                      sourceHide =>
                                                                                                                                      sourceHide.Value,
                                                                                                                                      destinationHide =>
                                                                                                                                      destinationHide.Value,
                                                                                                                                      (valueToPaste, valueToModify) => valueToModify.Value = valueToPaste.Value);
                // Apply pre paste checks for frequency
                export.Value.Apply<EqLowShelfFrequencyInput, EqLowShelfHideFrequencyInput, EqLowShelfFrequencyOutput, EqLowShelfHideFrequencyOutput>(lowShelfGainSource,
                                                                                                                                                     lowShelfGainDestinatiion, sourceHide => sourceHide.Value,
                                                                                                                                                     destinationHide => destinationHide.Value,
                                                                                                                                                     (valueToPaste, valueToModify) =>
                                                                                                                                                     valueToModify.Value = valueToPaste.Value);

                // Paste for bells
                foreach (var bell in bellCurveEnumerable)
                {
                    // Pre Paste checks for bells.
                    var bellGainSource = new EntityPickerProvider(bell.ValuesToPaste);
                    // Each bell pair gets new pickers, which its gain, width and frequency calls
                    // all share.
                    var bellGainDestination = new EntityPickerProvider(bell.ValuesToModify);
                    // BellHideGain serves as both the input and output hide type, unlike the low
                    // shelf, which uses separate input and output hide types.
                    export.Value.Apply<BellGainInput, BellHideGain, BellGainOutput, BellHideGain>(bellGainSource, bellGainDestination, sourceHide => sourceHide.Value,
                                                                                                  destinationHide => destinationHide.Value,
                                                                                                  (valueToPaste, valueToModify) =>
                                                                                                  {
                                                                                                      // Looks up the clipboard flat state for a Bell curve
                                                                                                      // at this pair's index. The lambda captures the
                                                                                                      // current iteration's bell, and First throws if no
                                                                                                      // entry matches.
                                                                                                      var pasteCurveState = pasteData.FlattenedStates
                                                                                                                                    .OfType<
                                                                                                                                         CurveFlatStateClipboardTransferObject>()
                                                                                                                                    .First(i =>
                                                                                                                                               i.Curve ==
                                                                                                                                               EqCurveType.Bell &&
                                                                                                                                               i.Index ==
                                                                                                                                               bell
                                                                                                                                                   .Index);
                                                                                                      // Finds the destination bell view model whose index
                                                                                                      // equals the pair's index; it is missing only if
                                                                                                      // channelCurves lacks that bell, which makes First
                                                                                                      // throw.
                                                                                                      var destCurveState =
                                                                                                          channelCurves.OfType<
                                                                                                                            OutputBellResponseCurveParamViewModel>()
                                                                                                                       .First(i =>
                                                                                                                                  i.Index ==
                                                                                                                                  bell.Index);
                                                                                                      // Same rule as the low shelf: the clipboard's flat
                                                                                                      // flag chooses between flattening and unflattening
                                                                                                      // with the pasted gain.
                                                                                                      if (pasteCurveState.IsFlat)
                                                                                                      {
                                                                                                          // Flattening takes the whole clipboard state object
                                                                                                          // rather than a single value.
                                                                                                          destCurveState.FlattenCurve(pasteCurveState);
                                                                                                      }
                                                                                                      else
                                                                                                      {
                                                                                                          // Unflattening restores the curve using the pasted
                                                                                                          // gain value as the new gain.
                                                                                                          destCurveState.UnflattenCurve(valueToPaste.Value);
                                                                                                      }
                                                                                                  });
                    // Width is copied value to value through the same pickers once the gain call
                    // has returned.
                    export.Value.Apply<BellWidthInput, BellHideWidth, BellWidthOutput, BellHideWidth>(bellGainSource, bellGainDestination,
                                                                                                      sourceHide => sourceHide.Value,
                                                                                                      destinationHide => destinationHide.Value,
                                                                                                      (valueToPaste, valueToModify) => valueToModify.Value = valueToPaste.Value);
                    // Frequency is the last of the three values pasted for each bell.
                    export.Value.Apply<BellFrequencyInput, BellHideFrequency, BellFrequencyOutput, BellHideFrequency>(bellGainSource, bellGainDestination,
                                                                                                                      sourceHide => sourceHide.Value,
                                                                                                                      destinationHide => destinationHide.Value,
                                                                                                                      (valueToPaste, valueToModify) =>
                                                                                                                      valueToModify.Value =
                                                                                                                          valueToPaste.Value);
                }
            }
        }
    }
}
